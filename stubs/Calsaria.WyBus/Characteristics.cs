// Stand-in for Calsaria.WyBus (see Enums.cs): the characteristics of the simulated devices and the
// values they report.
using System.Globalization;

namespace Calsaria.WyBus
{
    public class CalsariaValueBase
    {
        public object ValueObj { get; }
        public EValueStatus Status { get; }
        public bool isValid => Status == EValueStatus.VALUE_STATUS_VALID;

        public CalsariaValueBase(object value)
        {
            ValueObj = value;
            var number = value is double || value is float ? Convert.ToDouble(value) : 0.0;
            Status = double.IsPositiveInfinity(number) ? EValueStatus.VALUE_STATUS_POSITIVE_INFINITIY
                : double.IsNegativeInfinity(number) ? EValueStatus.VALUE_STATUS_NEGATIVE_INFINITIY
                : double.IsNaN(number) ? EValueStatus.VALUE_STATUS_INVALID
                : EValueStatus.VALUE_STATUS_VALID;
        }

        /// <summary>
        /// Floating point values are written with at most the given number of decimals.
        /// </summary>
        public string ToString(int digits)
        {
            switch (ValueObj)
            {
                case double d: return d.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
                case float f: return f.ToString("0." + new string('#', digits), CultureInfo.InvariantCulture);
                case byte[] bytes: return BitConverter.ToString(bytes);
                default: return Convert.ToString(ValueObj, CultureInfo.InvariantCulture);
            }
        }

        public override string ToString() => ToString(6);
    }

    public abstract class CalsariaCharacteristicBase
    {
        private Timer _notification;
        private readonly object _sync = new object();
        protected object _value;

        public string Name { get; }
        public string Unit { get; }
        public CalsariaService Service { get; }
        public ushort CharacteristicIndex { get; }
        public ECharacteristicPermission Permission { get; }
        public abstract ECharacteristicType CharacteristicType { get; }
        public string URL => Service.URL + "/" + CharacteristicIndex;
        public string URLphysical => Service.Device.URLphysical + "/" + Service.Handle + "/" + CharacteristicIndex;

        /// <summary>
        /// The device's next reading from the current value; without it a reading repeats the value.
        /// </summary>
        internal Func<object, object> Simulate;
        internal Action<object> OnWritten;

        protected CalsariaCharacteristicBase(CalsariaService service, ushort index, string name, string unit, ECharacteristicPermission permission, object value)
        {
            Service = service;
            CharacteristicIndex = index;
            Name = name;
            Unit = unit;
            Permission = permission;
            _value = value;
        }

        /// <summary>
        /// The last value known, without asking the device.
        /// </summary>
        public CalsariaValueBase Get()
        {
            CheckConnected();
            return new CalsariaValueBase(_value);
        }

        /// <summary>
        /// Asks the device for a fresh value.
        /// </summary>
        public CalsariaValueBase Read()
        {
            CheckConnected();
            Sample();
            return new CalsariaValueBase(_value);
        }

        /// <summary>
        /// Converts the value to the characteristic's type; a value that does not convert throws.
        /// </summary>
        public void Write(object value)
        {
            CheckConnected();
            object converted;
            try
            {
                converted = typeof(byte[]) == ValueType ? (byte[])value : Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                throw new CalsariaException(CalsariaException.ERROR_WRONG_TYPE, $"{value} does not fit characteristic {URL} ({CharacteristicType})");
            }
            lock (_sync)
            {
                _value = converted;
            }
            OnWritten?.Invoke(converted);
            Changed();
        }

        /// <summary>
        /// Sends fresh values every period (ms) until DisableNotification; 0 takes the device's own
        /// rate of one a second, and no simulated device samples faster than every 100 ms.
        /// </summary>
        public void EnableNotification(uint period = 0)
        {
            CheckConnected();
            var ms = period == 0 ? 1000 : (int)Math.Max(100, period);
            lock (_sync)
            {
                _notification?.Dispose();
                _notification = new Timer(_ =>
                {
                    try
                    {
                        Sample();
                        Changed();
                    }
                    catch (CalsariaException)
                    {
                        // The device went away between two samples.
                    }
                }, null, ms, ms);
            }
        }

        public void DisableNotification()
        {
            lock (_sync)
            {
                _notification?.Dispose();
                _notification = null;
            }
        }

        protected abstract Type ValueType { get; }

        private void Sample()
        {
            lock (_sync)
            {
                if (Simulate != null)
                {
                    _value = Simulate(_value);
                }
            }
        }

        private void Changed() => Service.Device.Bus.RaiseCharacteristicChanged(this, new CalsariaValueBase(_value));

        private void CheckConnected()
        {
            if (!Service.Device.IsConnected)
            {
                throw new CalsariaException(CalsariaException.ERROR_NOT_CONNECTED, $"device {Service.Device.SerialNumber} is not connected");
            }
        }
    }

    public class CalsariaCharacteristic<T> : CalsariaCharacteristicBase
    {
        private static readonly Dictionary<Type, ECharacteristicType> _types = new Dictionary<Type, ECharacteristicType>
        {
            { typeof(byte), ECharacteristicType.CHARACTERISTIC_TYPE_U8 },
            { typeof(ushort), ECharacteristicType.CHARACTERISTIC_TYPE_U16 },
            { typeof(uint), ECharacteristicType.CHARACTERISTIC_TYPE_U32 },
            { typeof(ulong), ECharacteristicType.CHARACTERISTIC_TYPE_U64 },
            { typeof(sbyte), ECharacteristicType.CHARACTERISTIC_TYPE_S8 },
            { typeof(short), ECharacteristicType.CHARACTERISTIC_TYPE_S16 },
            { typeof(int), ECharacteristicType.CHARACTERISTIC_TYPE_S32 },
            { typeof(long), ECharacteristicType.CHARACTERISTIC_TYPE_S64 },
            { typeof(float), ECharacteristicType.CHARACTERISTIC_TYPE_FLOAT },
            { typeof(double), ECharacteristicType.CHARACTERISTIC_TYPE_DOUBLE },
            { typeof(string), ECharacteristicType.CHARACTERISTIC_TYPE_STRING },
            { typeof(byte[]), ECharacteristicType.CHARACTERISTIC_TYPE_BLOB },
        };

        public CalsariaCharacteristic(CalsariaService service, ushort index, string name, string unit, ECharacteristicPermission permission, T value)
            : base(service, index, name, unit, permission, value)
        {
        }

        public T Value => (T)_value;

        public override ECharacteristicType CharacteristicType => _types[typeof(T)];

        protected override Type ValueType => typeof(T);
    }

    public class CalsariaCharacteristicUint8 : CalsariaCharacteristic<byte>
    {
        public CalsariaCharacteristicUint8(CalsariaService service, ushort index, string name, string unit, ECharacteristicPermission permission, byte value)
            : base(service, index, name, unit, permission, value)
        {
        }
    }
}
