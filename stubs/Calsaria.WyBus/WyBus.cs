// Stand-in for the device bus library Calsaria.WyBus, which no registry serves: only what priteTec
// calls, over one simulated cable-bound RS485 interface with three simulated devices (a ZEROTRONIC
// inclinometer and a WyblueConnect hub on standard addresses, a BlueLEVEL on an extended one). The
// hub reaches one wireless ZEROTRONIC BT. No real bus is opened.
namespace Calsaria.WyBus
{
    public class WyBusConfig
    {
        public string instanceName;
        public string iniFile;
        public Action<ELogLevel, string> onLogMessage;
    }

    public class WyBus
    {
        /// <summary>
        /// A blank 1x1 PNG, the icon of every simulated interface and device.
        /// </summary>
        internal const string BlankIcon = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=";

        private readonly WyBusConfig _config;
        private readonly List<CalsariaInterface> _interfaces = new List<CalsariaInterface>();
        private readonly List<CalsariaDevice> _simulated = new List<CalsariaDevice>();
        private readonly List<CalsariaDevice> _devices = new List<CalsariaDevice>();
        private readonly Random _random = new Random();
        private volatile bool _cancel;

#pragma warning disable CS0067 // the simulated devices have no keys, and the interface is never added or removed
        public event Action<ClrCalsariaTriggerMessage> OnKeyPressed;
        public event Action<int> OnProgressUpdate;
        public event Action<CalsariaDevice, CalsariaService, CalsariaCharacteristicBase, CalsariaValueBase> OnCharacteristicChanged;
        public event Action<CalsariaDevice, int> OnConnectDeviceCompleted;
        public event Action<CalsariaDevice, int> OnDisconnectDeviceCompleted;
        public event Action<CalsariaDevice, EDeviceConnectionState, EDeviceConnectionState> OnDeviceConnectionState;
        public event Action<int, object> OnScanCompleted;
        public event Action<CalsariaInterface, EInterfaceStatus> OnInterfaceStatus;
#pragma warning restore CS0067

        public string Version => "simulation 1.0.0";

        public IReadOnlyList<CalsariaInterface> Interfaces => _interfaces;

        public List<CalsariaDevice> Devices
        {
            get
            {
                lock (_devices)
                {
                    return new List<CalsariaDevice>(_devices);
                }
            }
        }

        public WyBus(WyBusConfig config)
        {
            _config = config;
            var rs485 = new CalsariaInterface(EPortType.RS485DCUSBSERIAL, "RS485 USB", "Simulated RS485 interface", "sim://rs485/1");
            _interfaces.Add(rs485);

            void addZerotronic(CalsariaDevice zerotronic, double angle, double temperature)
            {
                zerotronic.AddValueService(EValueSrvChannelType.Chanel1, EChannelType.CHANNEL_TYPE_ANGLE_X, "Angle X", angle, Wander(angle, 0.00002));
                zerotronic.AddValueService(EValueSrvChannelType.Chanel2, EChannelType.CHANNEL_TYPE_TEMPERATURE, "Temperature", temperature, Wander(temperature, 0.05));
                zerotronic.AddService(new CalsariaRevMeasService(zerotronic));
                zerotronic.AddService(new CalsariaZeromaticService(zerotronic));
                _simulated.Add(zerotronic);
            }

            addZerotronic(new CalsariaDevice(this, rs485, EDeviceType.Zerotronic, "ZEROTRONIC", "3010417", 3, false, "2.4.0.0", 2,
                EDeviceFeature.SetAddress, EDeviceFeature.CHARACTERISTIC_FEATURE_MASK_2), 0.0012, 21.5);

            var blueLevel = new CalsariaDevice(this, rs485, EDeviceType.BlueLevel, "BlueLEVEL", "2050033", 105, true, "5.1.0.0", 1,
                EDeviceFeature.SetAddress);
            blueLevel.AddValueService(EValueSrvChannelType.Chanel1, EChannelType.CHANNEL_TYPE_ANGLE_X, "Angle X", -0.0305, Wander(-0.0305, 0.0001));
            blueLevel.AddValueService(EValueSrvChannelType.Chanel2, EChannelType.CHANNEL_TYPE_TEMPERATURE, "Temperature", 23.0, Wander(23.0, 0.05));
            _simulated.Add(blueLevel);

            var hub = new CalsariaDevice(this, rs485, EDeviceType.WyblueConnect, "WyblueConnect", "4070012", 20, false, "1.3.0.0", 1);
            _simulated.Add(hub);
            var wyblue = new CalsariaInterface(EPortType.Wyblue, "Wyblue", "Simulated wireless link of the WyblueConnect", "sim://wyblue/1");
            addZerotronic(new CalsariaDevice(this, wyblue, EDeviceType.ZerotronicBt, "ZEROTRONIC BT", "3020188", 1, false, "2.4.0.0", 1,
                EDeviceFeature.CHARACTERISTIC_FEATURE_MASK_2) { Hub = hub }, -0.0004, 22.0);

            Log(ELogLevel.Information, $"WyBus {Version} started ({config.instanceName}, ini {config.iniFile})");
        }

        /// <summary>
        /// Simulated readings: a random walk around the centre that stays within spread*10 of it.
        /// </summary>
        private Func<object, object> Wander(double centre, double spread) => value =>
        {
            double next = (double)value + (_random.NextDouble() - 0.5) * spread;
            return Math.Abs(next - centre) > spread * 10 ? centre : next;
        };

        /// <summary>
        /// Runs on the caller's thread: progress 0 to 100 over the addresses of all ranges, each
        /// device found on a covered address (and each wireless device its hub reaches) added and
        /// raised as discovered (and, on a cable, connected), then OnScanCompleted with 0, or 1 when
        /// cancelled. A finished scan removes the devices on the scanned interfaces it did not find.
        /// </summary>
        public void ScanDevices(List<CalsariaScanRange> ranges)
        {
            _cancel = false;
            var found = new List<CalsariaDevice>();
            OnProgressUpdate?.Invoke(0);
            for (int i = 0; i < ranges.Count && !_cancel; i++)
            {
                foreach (var device in _simulated.Where(d => d.Interface == ranges[i].Interface && ranges[i].Covers(d)))
                {
                    found.Add(device);
                    Add(device);
                    foreach (var reached in _simulated.Where(d => d.Hub == device))
                    {
                        Add(reached);
                    }
                }
                Thread.Sleep(300);
                OnProgressUpdate?.Invoke(100 * (i + 1) / ranges.Count);
            }
            if (!_cancel)
            {
                foreach (var device in Devices.Where(d => !found.Contains(d) && ranges.Any(r => r.Interface == d.Interface)))
                {
                    Remove(device);
                }
            }
            OnScanCompleted?.Invoke(_cancel ? 1 : 0, null);
        }

        private void Add(CalsariaDevice device)
        {
            lock (_devices)
            {
                if (_devices.Contains(device))
                {
                    return;
                }
                _devices.Add(device);
            }
            Log(ELogLevel.Information, $"Device {device} found at {device.URLphysical}");
            device.SetState(EDeviceConnectionState.Discovered);
            if (!device.Interface.IsWireless)
            {
                device.SetState(EDeviceConnectionState.Connected);
            }
        }

        /// <summary>
        /// The device stops sampling and is raised as removed, and so are the devices its hub reaches.
        /// </summary>
        private void Remove(CalsariaDevice device)
        {
            lock (_devices)
            {
                _devices.Remove(device);
            }
            Log(ELogLevel.Information, $"Device {device} not found");
            foreach (var service in device.Services)
            {
                service.DisableNotification();
            }
            device.SetState(EDeviceConnectionState.Removed);
            foreach (var reached in Devices.Where(d => d.Hub == device))
            {
                Remove(reached);
            }
        }

        public void CancelPendingCommand()
        {
            _cancel = true;
        }

        public CalsariaFirmware LoadFirmwareBuffer(string text) => CalsariaFirmware.Parse(text);

        /// <summary>
        /// Sends the firmware with progress 0 to 100 and leaves the device on its version, which its
        /// firmware version characteristic then reads.
        /// </summary>
        public void FirmwareUpdate(CalsariaDevice device, CalsariaFirmware firmware)
        {
            if (!device.IsConnected || !device.IsFirmwareUpdateable(firmware))
            {
                throw new CalsariaException(CalsariaException.ERROR_INVALID_FIRMWARE, $"firmware {firmware.DeviceType} {firmware.Version} does not fit {device}");
            }
            for (int progress = 0; progress <= 100; progress += 10)
            {
                OnProgressUpdate?.Invoke(progress);
                Thread.Sleep(200);
            }
            device.GetDeviceService().GetCharacteristicByIndex(9).Write(firmware.Version.ToString());
            Log(ELogLevel.Information, $"Firmware of {device} updated to {firmware.Version}");
        }

        public void LeaveAddedBtDeviceConnected(bool leaveConnected)
        {
            Log(ELogLevel.Debug, "Leave added BT devices connected: " + leaveConnected);
        }

        public void SetWyDcpTunnellingEnabled(bool enabled)
        {
            Log(ELogLevel.Debug, "WyDCP tunnelling enabled: " + enabled);
        }

        public void LogInfo(string message) => Log(ELogLevel.Information, message);

        private void Log(ELogLevel level, string message) => _config.onLogMessage?.Invoke(level, message);

        internal void RaiseCharacteristicChanged(CalsariaCharacteristicBase characteristic, CalsariaValueBase value) =>
            OnCharacteristicChanged?.Invoke(characteristic.Service.Device, characteristic.Service, characteristic, value);

        internal void RaiseConnectionState(CalsariaDevice device, EDeviceConnectionState state, EDeviceConnectionState previous) =>
            OnDeviceConnectionState?.Invoke(device, state, previous);

        internal void RaiseConnectCompleted(CalsariaDevice device) => OnConnectDeviceCompleted?.Invoke(device, 0);

        internal void RaiseDisconnectCompleted(CalsariaDevice device) => OnDisconnectDeviceCompleted?.Invoke(device, 0);
    }
}
