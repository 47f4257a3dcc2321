/*
 * Wraps one bus characteristic and keeps its last value as display text. The static create factory
 * picks a plain, angle or temperature wrapper. The constructor reads the value once and parses a
 * unit string starting with '#' into a code-to-label map. Get, Read, Write and UpdateValue all
 * store their result in _value through the virtual ConvertValue, which subclasses override for
 * unit conversion, and Value maps that text through the label map when one exists. Bus errors are
 * logged rather than thrown, so a failed access leaves the previous text in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;


using Calsaria.WyBus;
using Serilog;
using System.Text.Json;
using System.Diagnostics;

namespace priteTec
{
    public class Characteristic
    {

        protected CalsariaCharacteristicBase _characteristic;
        public string Name { get; set; }

        private string _value;

        public string Value
        {
            get
            {
                string result = _value;
                if (_unitToValueMap != null && _unitToValueMap.ContainsKey(result))
                {
                    return _unitToValueMap[result];
                }
                return result;
            }

        }

        private string _unit;
        private string _description;

        protected Dictionary<string, string> _unitToValueMap;

        public Dictionary<string, string> UnitToValueMap { get { return _unitToValueMap; } }

        public string UnmappedValue { get { return _value; } }

        public virtual string Unit
        {
            get { return _unit; }
        }

        public string Description
        {
            get { return _description; }
        }

        public virtual bool IsAngleCharacteristic
        {
            get { return false; }
        }

        public virtual bool IsTemperatureCharacteristic
        {
            get { return false; }
        }

        public CalsariaCharacteristicBase CharacteristicObj
        {
            get { return _characteristic; }
        }

        /// <summary>
        /// Get runs before _unit is read, so the first ConvertValue call happens while no label map
        /// exists; ConvertValue does not use the map, so the order does not change the stored text.
        /// </summary>
        public Characteristic(CalsariaCharacteristicBase characteristic, CancellationToken token)
        {
            _unitToValueMap = null;

            _characteristic = characteristic;
            this.Name = _characteristic.Name;

            Get(token);

            _unit = _characteristic.Unit;
            //check if special
            if (_unit.Length > 0 && _unit[0] == '#')
            {
                _unitToValueMap = new Dictionary<string, string>();
                //we have special format -> string like "#0:VERTICAL;7:COUNTER"
                foreach (string x in _unit.Substring(1).Split(';'))
                {
                    // Example: "#0:VERTICAL;7:COUNTER" yields {"0": "VERTICAL", "7": "COUNTER"},
                    // so a stored value "7" displays as COUNTER and Unit becomes empty; a repeated
                    // code keeps its last label.
                    var e = x.Split(':');
                    _unitToValueMap[e[0]] = e[1];
                }

                _unit = "";
            }

        }


        /// <summary>
        /// Only characteristic index 3 of a value service whose Mode has bit value 4 clear gets a
        /// specialised wrapper: angle X, Y or Z channels become AngleCharacteristic, temperature
        /// channels TemperatureCharacteristic. Example: Mode 5 gives 5 &amp; 4 = 4, so a plain
        /// Characteristic is returned; Mode 3 gives 0 and the channel type decides. Everything else
        /// is a plain Characteristic.
        /// </summary>
        public static Characteristic create(CalsariaCharacteristicBase characteristic, CancellationToken token)
        {
            CalsariaService s = characteristic.Service;

            if (s.ServiceType == EServiceType.VALUE_SERVICE)
            {
                CalsariaValueService v = (CalsariaValueService)s;

                if (characteristic.CharacteristicIndex == 3)
                {
                    if ((v.Mode.Value & 4) != 4)
                    {
                        Debug.WriteLine("but now create");

                        if (v.ChannelType.Value == (uint)EChannelType.CHANNEL_TYPE_ANGLE_X ||
                            v.ChannelType.Value == (uint)EChannelType.CHANNEL_TYPE_ANGLE_Y ||
                            v.ChannelType.Value == (uint)EChannelType.CHANNEL_TYPE_ANGLE_Z)
                            return new AngleCharacteristic(characteristic, token);
                        if (v.ChannelType.Value == (uint)EChannelType.CHANNEL_TYPE_TEMPERATURE)
                            return new TemperatureCharacteristic(characteristic, token);
                    }
                }
            }
            return new Characteristic(characteristic, token);
        }

        /// <summary>
        /// Reads through the characteristic's Get and returns the stored text. On a bus error while
        /// connected, the error is logged. While disconnected and given a real token, a cancelled
        /// token throws OperationCanceledException; otherwise the failure passes silently. In every
        /// error case _value keeps its previous text.
        /// </summary>
        public string Get(CancellationToken token)
        {
            try
            {
                _value = ConvertValue(_characteristic.Get());
            }
            catch (CalsariaException)
            {
                if (_characteristic.Service.Device.DeviceConnectionState == EDeviceConnectionState.Connected)
                {
                    Log.Error("Exception while getting the value of characteristic " + _characteristic.URL);
                }
                else if (token != CancellationToken.None)
                {
                    token.ThrowIfCancellationRequested();
                }
            }
            return _value;
        }

        /// <summary>
        /// Same storing path as Get but through the characteristic's Read; a bus error is only
        /// logged and the old text stays.
        /// </summary>
        public void Read()
        {

            try
            {

                CalsariaValueBase value = _characteristic.Read();

                _value = ConvertValue(value);

            }
            catch (CalsariaException)
            {
                Log.Error("Exception while reading the value of characteristic " + _characteristic.URL);
            }

        }

        /// <summary>
        /// Applies a value pushed from outside. Infinity statuses and invalid values get fixed
        /// texts and skip ConvertValue, so subclasses never convert them; only the remaining values
        /// are converted.
        /// </summary>
        public void UpdateValue(CalsariaValueBase value)
        {

            if (value.Status == EValueStatus.VALUE_STATUS_POSITIVE_INFINITIY)
            {
                _value = Double.PositiveInfinity.ToString();

            }
            else if (value.Status == EValueStatus.VALUE_STATUS_NEGATIVE_INFINITIY)
            {
                _value = Double.NegativeInfinity.ToString();
            }
            else if (!value.isValid)
            {

                _value = "<no valid value>";
            }
            else
            {
                _value = ConvertValue(value);
            }
        }

        /// <summary>
        /// Returns "" for null without touching _description. Otherwise _description becomes the
        /// runtime type name without its "System." prefix (System.Double gives Double), and the
        /// value is formatted by its own ToString(6).
        /// </summary>
        public virtual string ConvertValue(CalsariaValueBase value)
        {
            if (value == null)
            {
                return "";
            }
            _description = value.ValueObj.GetType().ToString().Replace("System.", "");
            if (_characteristic.CharacteristicType == ECharacteristicType.CHARACTERISTIC_TYPE_BLOB)
            {
                if (value.ValueObj is byte[])
                {
                    byte[] bytes = value.ValueObj as byte[];
                    // A blob is shown as text only if every byte is printable ASCII (32 to 126) or
                    // tab, line feed or carriage return; a single other byte switches to the hex
                    // dump, and an empty array passes All and yields "".
                    if (bytes.All(b => (b >= 32 && b <= 126) || b == 9 || b == 10 || b == 13))
                    {
                        return Encoding.ASCII.GetString(bytes);
                    }
                    else
                    {
                        return toHexDump(bytes);
                    }

                }

                return value.ToString(6);
            }

            return value.ToString(6);
        }

        /// <summary>
        /// Each line holds an 8-digit hex offset, up to bytesPerLine two-digit hex bytes, then the
        /// same bytes as characters with non-printable ones shown as '.'. Example: 10 bytes with
        /// the default 8 give lines at offsets 00000000 and 00000008; the second has 2 bytes, so 6
        /// × 3 = 18 spaces keep its character column aligned.
        /// </summary>
        private string toHexDump(byte[] data, int bytesPerLine = 8)
        {
            if (data == null)
                return "<null>";

            int length = data.Length;
            var sb = new StringBuilder((length + 15) / 16 * (bytesPerLine * 3 + 8)); // grobe Vorschätzung

            for (int i = 0; i < length; i += bytesPerLine)
            {
                // 1) Eine Zeile „abschneiden“:
                //    - Skip(i) zieht die ersten i Bytes ab
                //    - Take(bytesPerLine) nimmt nur die nächsten bytesPerLine Bytes (oder bis zum Ende)
                //    - ToArray() macht daraus ein byte[]
                byte[] chunk = data.Skip(i).Take(bytesPerLine).ToArray();

                // 2) Offset links ausgeben (8 Stellen Hex)
                sb.Append(i.ToString("X8"));
                sb.Append("  ");

                // 3) Hex-Werte ausgeben (jedes Byte zweistellig hex + ein Leerzeichen)
                foreach (byte b in chunk)
                {
                    sb.Append(b.ToString("X2"));
                    sb.Append(' ');
                }

                // 4) Falls weniger als bytesPerLine Bytes in der Zeile sind, mit Leerzeichen auffüllen
                //    (damit die ASCII-Spalte sauber untereinander steht)
                int paddingCount = (bytesPerLine - chunk.Length);
                sb.Append(new string(' ', paddingCount * 3));

                sb.Append(' ');

                foreach (byte b in chunk)
                {
                    sb.Append((char)((b >= 32 && b <= 126) ? b : (byte)'.'));
                }

                sb.Append('\n');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses the text by the characteristic's data type, writes it and re-reads, so _value
        /// shows what the device now holds. Returns true only after a successful write; unparsable
        /// text, a logged bus error or an unlisted type give false. Integer types parse with the
        /// current culture, float and double with the invariant one. A number out of range, such as
        /// "300" for U8, throws OverflowException, which is not caught here.
        /// </summary>
        public bool Write(string value)
        {
            try
            {
                object val = null;
                switch (_characteristic.CharacteristicType)
                {
                    case ECharacteristicType.CHARACTERISTIC_TYPE_U8:
                        val = byte.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_U16:
                        val = UInt16.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_U32:
                        val = UInt32.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_U64:
                        val = UInt64.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_S8:
                        val = sbyte.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_S16:
                        val = Int16.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_S32:
                        val = Int32.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_S64:
                        val = Int64.Parse(value); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_FLOAT:
                        val = Single.Parse(value, NumberFormatInfo.InvariantInfo); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_DOUBLE:
                        val = Double.Parse(value, NumberFormatInfo.InvariantInfo); break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_STRING:
                        val = value; break;
                    case ECharacteristicType.CHARACTERISTIC_TYPE_BLOB:
                        val = Encoding.UTF8.GetBytes(value); break;
                    default:
                        break;
                }
                if (val != null)
                {
                    _characteristic.Write(val);
                    Get(CancellationToken.None);
                    return true;
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CalsariaException)
            {
                Log.Error("failed to write the characteristic");
            }
            return false;
        }

        /// <summary>
        /// Does nothing for plain characteristics; the angle and temperature subclasses override it
        /// to switch their display unit and re-read.
        /// </summary>
        public virtual void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {

        }
    }




}
