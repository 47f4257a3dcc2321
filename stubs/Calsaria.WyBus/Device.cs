// Stand-in for Calsaria.WyBus (see Enums.cs): interfaces, scan ranges, firmware and the simulated
// devices.
using System.Text.Json;

namespace Calsaria.WyBus
{
    public class CalsariaInterface
    {
        public EPortType InterfaceType { get; }
        public string InterfaceTypeName { get; }
        public string Description { get; }
        public string URL { get; }
        public string Icon => WyBus.BlankIcon;
        public bool IsWireless => InterfaceType == EPortType.Bluetooth || InterfaceType == EPortType.BluetoothLE || InterfaceType == EPortType.Wyblue;
        public bool IsRs485 => InterfaceType.ToString().StartsWith("RS485") || InterfaceType.ToString().Contains("MODBUS") || InterfaceType == EPortType.USBSERIAL;
        public bool IsCalsariaWire => !IsWireless;

        internal CalsariaInterface(EPortType interfaceType, string interfaceTypeName, string description, string url)
        {
            InterfaceType = interfaceType;
            InterfaceTypeName = interfaceTypeName;
            Description = description;
            URL = url;
        }
    }

    public abstract class CalsariaScanRange
    {
        public CalsariaInterface Interface { get; }

        protected CalsariaScanRange(CalsariaInterface itf)
        {
            Interface = itf;
        }

        internal abstract bool Covers(CalsariaDevice device);
    }

    /// <summary>
    /// Addresses from min to max of the standard or the extended protocol.
    /// </summary>
    public abstract class CalsariaScanRangeAddresses : CalsariaScanRange
    {
        private readonly bool _extended;

        public int Min { get; }
        public int Max { get; }

        protected CalsariaScanRangeAddresses(CalsariaInterface itf, int min, int max, bool extended) : base(itf)
        {
            Min = min;
            Max = max;
            _extended = extended;
        }

        internal override bool Covers(CalsariaDevice device) => device.ExtendedProtocol == _extended && device.Address >= Min && device.Address <= Max;
    }

    public class CalsariaScanRangeStandardSystem : CalsariaScanRangeAddresses
    {
        public CalsariaScanRangeStandardSystem(CalsariaInterface itf, int min, int max) : base(itf, min, max, false)
        {
        }
    }

    public class CalsariaScanRangeBlueSystem32 : CalsariaScanRangeAddresses
    {
        public CalsariaScanRangeBlueSystem32(CalsariaInterface itf, int min, int max) : base(itf, min, max, true)
        {
        }
    }

    /// <summary>
    /// Wireless ranges: the simulated wireless device is reached only through its hub on the cable.
    /// </summary>
    public class CalsariaScanRangeBle : CalsariaScanRange
    {
        public CalsariaScanRangeBle(CalsariaInterface itf) : base(itf)
        {
        }

        internal override bool Covers(CalsariaDevice device) => false;
    }

    public class CalsariaScanRangeBT : CalsariaScanRange
    {
        public CalsariaScanRangeBT(CalsariaInterface itf) : base(itf)
        {
        }

        internal override bool Covers(CalsariaDevice device) => false;
    }

    /// <summary>
    /// A firmware file (*.wyf): JSON with deviceType, version and created.
    /// </summary>
    public class CalsariaFirmware
    {
        public EDeviceType DeviceType { get; }
        public CalsariaVersion Version { get; }
        public DateTime Created { get; }

        internal CalsariaFirmware(EDeviceType deviceType, CalsariaVersion version, DateTime created)
        {
            DeviceType = deviceType;
            Version = version;
            Created = created;
        }

        internal static CalsariaFirmware Parse(string text)
        {
            try
            {
                using var json = JsonDocument.Parse(text);
                var root = json.RootElement;
                return new CalsariaFirmware(Enum.Parse<EDeviceType>(root.GetProperty("deviceType").GetString()),
                    new CalsariaVersion(root.GetProperty("version").GetString()), root.GetProperty("created").GetDateTime());
            }
            catch (Exception e) when (!(e is CalsariaException))
            {
                throw new CalsariaException(CalsariaException.ERROR_INVALID_FIRMWARE, "invalid firmware file: " + e.Message);
            }
        }
    }

    public class CalsariaDevice
    {
        private static int _nextId;
        private readonly List<CalsariaService> _services = new List<CalsariaService>();
        private readonly HashSet<EDeviceFeature> _features;
        private readonly CalsariaCharacteristicUint8 _busAddress;
        private readonly CalsariaCharacteristic<string> _firmwareVersion;

        internal WyBus Bus { get; }
        internal bool ExtendedProtocol { get; }

        /// <summary>
        /// The bus address is the device service's index 11, so writing it moves the device.
        /// </summary>
        internal int Address => _busAddress.Value;

        /// <summary>
        /// The hub through which a wireless device is reached: it is found with its hub and goes
        /// with it. The device itself stays top-level, so ParentDevice is null.
        /// </summary>
        internal CalsariaDevice Hub { get; init; }

        public int DeviceId { get; } = Interlocked.Increment(ref _nextId);
        public EDeviceType DeviceType { get; }
        public string DeviceTypeName { get; }
        public string SerialNumber { get; }
        public string HardwareRevision { get; }
        /// <summary>
        /// The device service's index 9, so a firmware update changes both.
        /// </summary>
        public CalsariaVersion FirmwareVersion => new CalsariaVersion(_firmwareVersion.Value);
        public CalsariaInterface Interface { get; }
        public CalsariaDevice ParentDevice => null;
        public string Icon => WyBus.BlankIcon;
        public EDeviceConnectionState DeviceConnectionState { get; private set; } = EDeviceConnectionState.Created;
        public bool IsConnected => DeviceConnectionState == EDeviceConnectionState.Connected;
        public string URL => Interface.URL + "/" + SerialNumber;
        public string URLphysical => Interface.URL + "/" + (ExtendedProtocol ? "ext/" : "std/") + Address;
        public IReadOnlyList<CalsariaService> Services => _services;

        internal CalsariaDevice(WyBus bus, CalsariaInterface itf, EDeviceType deviceType, string deviceTypeName, string serialNumber,
            byte address, bool extendedProtocol, string firmwareVersion, byte hardwareRevision, params EDeviceFeature[] features)
        {
            Bus = bus;
            Interface = itf;
            DeviceType = deviceType;
            DeviceTypeName = deviceTypeName;
            SerialNumber = serialNumber;
            ExtendedProtocol = extendedProtocol;
            HardwareRevision = ((char)('A' + hardwareRevision - 1)).ToString();
            _features = new HashSet<EDeviceFeature>(features);

            var rw = ECharacteristicPermission.ReadWrite;
            var read = ECharacteristicPermission.Read;
            var device = new CalsariaService(this, EServiceType.DEVICE_SERVICE, "Device", 1);
            device.Add(1, "Name", "", rw, deviceTypeName);
            device.Add(3, "Hardware revision", "", read, hardwareRevision);
            device.Add(new CalsariaCharacteristicUint8(device, 6, "Log level", "#0:Off;1:Error;2:Warning;3:Info;4:Debug", rw, 3));
            _firmwareVersion = device.Add(9, "Firmware version", "", read, firmwareVersion);
            _busAddress = device.Add(new CalsariaCharacteristicUint8(device, 11, "WyBus address", "", rw, address));
            var messages = 0;
            device.Add(12, "Debug text", "", read, "").Simulate = _ => $"debug message {++messages} from {serialNumber}";
            device.Add(14, "Firmware article number", "", read, 123456789UL);
            device.Add(16, "User data", "", rw, new byte[] { 0x01, 0x02, 0xFF });
            _services.Add(device);
        }

        internal void AddValueService(EValueSrvChannelType channel, EChannelType channelType, string channelName, double value, Func<object, object> simulate)
        {
            _services.Add(new CalsariaValueService(this, channel, channelType, channelName, value, simulate));
        }

        internal void AddService(CalsariaService service) => _services.Add(service);

        public bool HasFeature(EDeviceFeature feature) => _features.Contains(feature);

        public bool IsFirmwareUpdateable(CalsariaFirmware firmware) => firmware.DeviceType == DeviceType;

        public CalsariaService GetDeviceService() => _services.FirstOrDefault(s => s.ServiceType == EServiceType.DEVICE_SERVICE);

        public CalsariaValueService GetValueServiceByChannelType(EValueSrvChannelType channel) =>
            _services.OfType<CalsariaValueService>().FirstOrDefault(s => s.Channel == channel);

        public CalsariaRevMeasService GetRevMeasService() => _services.OfType<CalsariaRevMeasService>().FirstOrDefault();

        public CalsariaZeromaticService GetZeromaticService() => _services.OfType<CalsariaZeromaticService>().FirstOrDefault();

        public void Connect()
        {
            if (IsConnected)
            {
                return;
            }
            SetState(EDeviceConnectionState.Connecting);
            SetState(EDeviceConnectionState.Connected);
            Bus.RaiseConnectCompleted(this);
        }

        public void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            SetState(EDeviceConnectionState.disconnecting);
            foreach (var service in _services)
            {
                service.DisableNotification();
            }
            SetState(EDeviceConnectionState.Disconnected);
            Bus.RaiseDisconnectCompleted(this);
        }

        internal void SetState(EDeviceConnectionState state)
        {
            var previous = DeviceConnectionState;
            DeviceConnectionState = state;
            Bus.RaiseConnectionState(this, state, previous);
        }

        public override string ToString() => DeviceTypeName + " " + SerialNumber;
    }
}
