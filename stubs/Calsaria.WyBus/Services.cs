// Stand-in for Calsaria.WyBus (see Enums.cs): the services of the simulated devices.
namespace Calsaria.WyBus
{
    public class CalsariaService
    {
        protected readonly List<CalsariaCharacteristicBase> _characteristics = new List<CalsariaCharacteristicBase>();

        public CalsariaDevice Device { get; }
        public EServiceType ServiceType { get; }
        public string Name { get; }
        public int Handle { get; }
        public string URL => Device.URL + "/" + Handle;
        public bool IsValueService => ServiceType == EServiceType.VALUE_SERVICE;
        public IReadOnlyList<CalsariaCharacteristicBase> Characteristics => _characteristics;

        internal CalsariaService(CalsariaDevice device, EServiceType serviceType, string name, int handle)
        {
            Device = device;
            ServiceType = serviceType;
            Name = name;
            Handle = handle;
        }

        internal C Add<C>(C characteristic) where C : CalsariaCharacteristicBase
        {
            _characteristics.Add(characteristic);
            return characteristic;
        }

        internal CalsariaCharacteristic<T> Add<T>(ushort index, string name, string unit, ECharacteristicPermission permission, T value) =>
            Add(new CalsariaCharacteristic<T>(this, index, name, unit, permission, value));

        public CalsariaCharacteristicBase GetCharacteristicByIndex(int index) => _characteristics.FirstOrDefault(c => c.CharacteristicIndex == index);

        public void EnableNotification(uint period = 0)
        {
            foreach (var characteristic in _characteristics)
            {
                characteristic.EnableNotification(period);
            }
        }

        public void DisableNotification()
        {
            foreach (var characteristic in _characteristics)
            {
                characteristic.DisableNotification();
            }
        }
    }

    /// <summary>
    /// One measuring channel: index 3 holds the value, radians for an angle and °C for a temperature.
    /// </summary>
    public class CalsariaValueService : CalsariaService
    {
        public EValueSrvChannelType Channel { get; }
        public CalsariaCharacteristicUint8 Mode { get; }
        public CalsariaCharacteristicUint8 ChannelType { get; }
        public CalsariaCharacteristic<double> Value { get; }
        public CalsariaCharacteristic<string> ChannelName { get; }
        public CalsariaCharacteristic<uint> SamplingTime { get; }

        internal CalsariaValueService(CalsariaDevice device, EValueSrvChannelType channel, EChannelType channelType, string channelName, double value, Func<object, object> simulate)
            : base(device, EServiceType.VALUE_SERVICE, "Value " + (int)channel, 0x10 + (int)channel)
        {
            Channel = channel;
            var rw = ECharacteristicPermission.ReadWrite;
            Mode = Add(new CalsariaCharacteristicUint8(this, 1, "Mode", "#0:continuous;4:raw", rw, 0));
            ChannelType = Add(new CalsariaCharacteristicUint8(this, 2, "Channel type", "", ECharacteristicPermission.Read, (byte)channelType));
            Value = Add(3, "Value", channelType == EChannelType.CHANNEL_TYPE_TEMPERATURE ? "°C" : "rad", ECharacteristicPermission.Read, value);
            Value.Simulate = simulate;
            ChannelName = Add(4, "Channel name", "", rw, channelName);
            SamplingTime = Add(5, "Sampling time", "ms", rw, 1000u);
            Add(6, "Offset", channelType == EChannelType.CHANNEL_TYPE_TEMPERATURE ? "°C" : "rad", rw, 0.0f);
        }
    }

    /// <summary>
    /// Timed reversal measurement: writing an interval starts the countdown; at zero a measurement
    /// runs, the odometer counts it and the position turns. An interval of 1 runs one measurement.
    /// </summary>
    public class CalsariaRevMeasService : CalsariaService
    {
        public CalsariaCharacteristicUint8 Status { get; }
        public CalsariaCharacteristic<uint> Interval { get; }
        public CalsariaCharacteristic<uint> Countdown { get; }
        public CalsariaCharacteristic<uint> Odometer { get; }
        public CalsariaCharacteristicUint8 Position { get; }
        public CalsariaCharacteristic<uint> CountdownUpdatePeriode { get; }

        internal CalsariaRevMeasService(CalsariaDevice device) : base(device, EServiceType.REVMEAS_SERVICE, "Reversal measurement", 0x20)
        {
            var rw = ECharacteristicPermission.ReadWrite;
            Status = Add(new CalsariaCharacteristicUint8(this, 1, "Status", "#0:disabled;1:measuring;2:rotating;3:calculating;4:repeating;5:error", ECharacteristicPermission.Read, 1));
            Interval = Add(2, "Interval", "s", rw, 0u);
            Countdown = Add(3, "Countdown", "s", ECharacteristicPermission.Read, 0u);
            Odometer = Add(4, "Odometer", "", ECharacteristicPermission.Read, 0u);
            Position = Add(new CalsariaCharacteristicUint8(this, 5, "Position", "#0:normal;1:reversed", ECharacteristicPermission.Read, 0));
            CountdownUpdatePeriode = Add(6, "Countdown update period", "ms", rw, 5000u);
            Interval.OnWritten = interval => Countdown.Write(interval);
            Countdown.Simulate = value =>
            {
                var countdown = (uint)value;
                if (countdown > 1)
                {
                    return countdown - 1;
                }
                if (countdown == 1)
                {
                    Odometer.Write(Odometer.Value + 1);
                    Position.Write(1 - Position.Value);
                    if (Interval.Value == 1)
                    {
                        Interval.Write(0u);
                    }
                    return Interval.Value;
                }
                return 0u;
            };
        }
    }

    public class CalsariaZeromaticService : CalsariaService
    {
        internal CalsariaZeromaticService(CalsariaDevice device) : base(device, EServiceType.ZEROMATIC_SERVICE, "ZEROMATIC", 0x21)
        {
            Add(1, "Zero offset", "rad", ECharacteristicPermission.Read, 0.0);
        }
    }
}
