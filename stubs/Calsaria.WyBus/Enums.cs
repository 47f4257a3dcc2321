// Stand-in for the device bus library Calsaria.WyBus, which no registry serves: the enums and small
// types that priteTec names.
namespace Calsaria.WyBus
{
    public enum ELogLevel { Verbose, Debug, Information, Warning, Error }

    public enum EPortType
    {
        Simulation,
        PORT_SERIAL_BASE, PORT_SERIAL_IRDA, PORT_SERIAL_HEADSET_USB, PORT_SERIAL_INTEGRATED, PORT_SERIAL_GENERIC,
        PORT_WYOPTOUSB, PORT_USB, PORT_HID_HEADSET, PORT_TCPIP, PORT_BLUETOOTH_MOBILE_APP,
        Bluetooth, BluetoothLE, Wyblue,
        MODBUSUSBSERIAL, WBUSMODBUSUSBSERIAL, USBSERIAL, RS485DCUSBSERIAL, RS485DCBLESERIAL, RS485ISO5Ch4GSERIAL,
        RS485DCARDSERIAL, RS485ISO5MINISERIAL,
        IFPT_None, IFPT_Ethernet, IFPT_Ble, IFPT_USBFTDI, IFPT_Wifi, IFPT_USBLinux, IFPT_XBee, IFPT_WEBServer,
        IFPT_MessageRouter, IFPT_MesseageRouterLink, IFPT_UDP, IFPT_Modbus, IFPT_Inter,
    }

    public enum EInterfaceStatus { Added, Removed }

    public enum EDeviceConnectionState
    {
        Created,
        Discovered,
        Connecting,
        Connected,
        disconnecting,
        Disconnected,
        LostConnection,
        Idle,
        Removed,
    }

    public static class EDeviceConnectionState_txt
    {
        public static string Get(EDeviceConnectionState state)
        {
            switch (state)
            {
                case EDeviceConnectionState.Created: return "created";
                case EDeviceConnectionState.Discovered: return "discovered";
                case EDeviceConnectionState.Connecting: return "connecting";
                case EDeviceConnectionState.Connected: return "connected";
                case EDeviceConnectionState.disconnecting: return "disconnecting";
                case EDeviceConnectionState.Disconnected: return "disconnected";
                case EDeviceConnectionState.LostConnection: return "connection lost";
                case EDeviceConnectionState.Idle: return "idle";
                default: return "removed";
            }
        }
    }

    public enum EDeviceType
    {
        Zerotronic, ZerotronicBt, BlueLevel, CalsariaConnect, WyblueConnect, WyBusHub, Wymon, MAC484, Wytron, W201_Adaptor,
    }

    public enum EDeviceFeature { SetAddress, CHARACTERISTIC_FEATURE_MASK_2 }

    /// <summary>
    /// DeviceCharacteristicNode's key 0x10001 is the device service (1) with index 1.
    /// </summary>
    public enum EServiceType
    {
        DEVICE_SERVICE = 1,
        VALUE_SERVICE = 2,
        VALUE_SERVICE_SAMPLING = 3,
        TRIGGER_DEVICE = 4,
        TRIGGER_REMOTECONTROL = 5,
        TRIGGER_TIMERCONTROL = 6,
        BATTERY_SERVICE = 7,
        LICENCEMANAGER = 8,
        REVMEAS_SERVICE = 0x20,
        ZEROMATIC_SERVICE = 0x21,
    }

    /// <summary>
    /// Angle X, Y, Z and temperature are 0 to 3, the channel types DeviceNode shows in standard mode.
    /// </summary>
    public enum EChannelType
    {
        CHANNEL_TYPE_ANGLE_X = 0,
        CHANNEL_TYPE_ANGLE_Y = 1,
        CHANNEL_TYPE_ANGLE_Z = 2,
        CHANNEL_TYPE_TEMPERATURE = 3,
    }

    /// <summary>
    /// The value service by its channel number on the device.
    /// </summary>
    public enum EValueSrvChannelType { Chanel1 = 1, Chanel2 = 2 }

    public enum ECharacteristicType
    {
        CHARACTERISTIC_TYPE_U8, CHARACTERISTIC_TYPE_U16, CHARACTERISTIC_TYPE_U32, CHARACTERISTIC_TYPE_U64,
        CHARACTERISTIC_TYPE_S8, CHARACTERISTIC_TYPE_S16, CHARACTERISTIC_TYPE_S32, CHARACTERISTIC_TYPE_S64,
        CHARACTERISTIC_TYPE_FLOAT,
        CHARACTERISTIC_TYPE_DOUBLE,
        CHARACTERISTIC_TYPE_STRING,
        CHARACTERISTIC_TYPE_BLOB,
        LargeBuffer,
    }

    public enum ECharacteristicPermission
    {
        Read,
        Write,
        ReadWrite,
    }

    public enum EValueStatus
    {
        VALUE_STATUS_VALID,
        VALUE_STATUS_INVALID,
        VALUE_STATUS_POSITIVE_INFINITIY,
        VALUE_STATUS_NEGATIVE_INFINITIY,
    }

    public class CalsariaExceptionBase : Exception
    {
        public CalsariaExceptionBase(string message) : base(message)
        {
        }
    }

    public class CalsariaException : CalsariaExceptionBase
    {
        public const int ERROR_NOT_CONNECTED = -1;
        public const int ERROR_WRONG_TYPE = -2;
        public const int ERROR_INVALID_FIRMWARE = -3;

        public int ErrorCode { get; }

        public CalsariaException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// A key press on a device; the simulated devices have no keys.
    /// </summary>
    public class ClrCalsariaTriggerMessage
    {
    }

    public class CalsariaSerialNr
    {
        private readonly ulong _number;

        public CalsariaSerialNr(ulong number)
        {
            _number = number;
        }

        public override string ToString() => _number.ToString("D7");
    }

    public class calsariaFwArticleNr
    {
        private readonly ulong _number;

        public calsariaFwArticleNr(ulong number)
        {
            _number = number;
        }

        /// <summary>
        /// Article numbers are written in groups, e.g. 123456789 as 123.456.789.
        /// </summary>
        public override string ToString() => _number.ToString("#,0", new System.Globalization.NumberFormatInfo { NumberGroupSeparator = "." });
    }

    /// <summary>
    /// A firmware version a.b.c.d; Number orders versions.
    /// </summary>
    public class CalsariaVersion
    {
        private readonly Version _version;

        public CalsariaVersion(string text)
        {
            _version = Version.Parse(text);
        }

        public ulong Number => ((ulong)(uint)_version.Major << 48) | ((ulong)(uint)_version.Minor << 32) | ((ulong)(uint)Math.Max(0, _version.Build) << 16) | (uint)Math.Max(0, _version.Revision);

        public bool IsNewerThan(CalsariaVersion other) => Number > other.Number;

        public override string ToString() => _version.ToString();
    }
}
