/*
 * Presents one device characteristic as a tree node for the UI. The constructor builds the wrapper
 * through Characteristic.create and decides writability from the connection state, the permission
 * and a standard-mode read-only list. Read, Write and UpdateValue pass through to the wrapper and
 * then call ValueUpdated, and setSelectedUnit calls UnitUpdated after the unit switch, so each
 * notification follows the change it announces. SetNodeNotification turns bus notifications on or
 * off, connecting the device first when needed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

using Calsaria.WyBus;

using Serilog;
using System;
using System.Threading;

namespace priteTec
{
    public class DeviceCharacteristicNode : NodeWithNotification
    {
        private bool _isWritable;

        protected Characteristic _characteristic;

        public string Name { get { return _characteristic.Name; } }

        public string Description { get { return _characteristic.Description; } }

        public UInt16 Index { get { return _characteristic.CharacteristicObj.CharacteristicIndex; } }

        public virtual string Value { get { return _characteristic.Value; } }

        public virtual string Unit { get { return _characteristic.Unit; } }

        public Characteristic Characteristic { get { return _characteristic; } }

        public bool? IsConnected { get { return _characteristic.CharacteristicObj.Service.Device.IsConnected; } }

        /// <summary>
        /// False while disconnected; in advanced mode every characteristic may be sampled,
        /// otherwise only index 3 of a value service.
        /// </summary>
        public bool? IsSamplingAllowed
        {
            get
            {
                if (!_characteristic.CharacteristicObj.Service.Device.IsConnected)
                {
                    return false;
                }
                if (IsAdvancedVisible)
                {
                    return true;
                }

                if (_characteristic.CharacteristicObj.Service.ServiceType == EServiceType.VALUE_SERVICE)
                {
                    if (Index == 3)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool? IsWritable
        {
            get { return _isWritable; }
            set { setIsWritable(value, true, true); }
        }
        /// <summary>
        /// Read from the settings on every access, so a change applies the next time it is queried,
        /// while the constructor reads the same setting only once.
        /// </summary>
        public bool IsAdvancedVisible
        {
            get
            {
                return garbeLioWindow.Settings.AdvancedEnabled;
            }

        }

        public DeviceCharacteristicNode(CalsariaCharacteristicBase characteristic, CancellationToken token)
        {

            _characteristic = Characteristic.create(characteristic, token);

            if (characteristic.Service.Device.IsConnected)
            {

                IsWritable = characteristic.Permission == ECharacteristicPermission.ReadWrite;



                // The key puts the service type in the upper 16 bits and the index in the lower
                // ones, so service type 2 with index 5 gives 0x20005. In standard mode a key
                // listed in _readonlyCharacteristicsStd stays read-only even with ReadWrite
                // permission.
                uint characteristicIndexKey = ((uint)characteristic.Service.ServiceType << 16) | characteristic.CharacteristicIndex;
                if (!garbeLioWindow.Settings.AdvancedEnabled && _readonlyCharacteristicsStd.Contains(characteristicIndexKey))
                {
                    IsWritable = false;
                    return;
                }
            }
            else
            {
                IsWritable = false;
            }


        }

        private List<uint> _readonlyCharacteristicsStd = new List<uint>() { 0x10001 };



        /// <summary>
        /// A null value counts as false, and PropertyChanged is raised only when the flag really
        /// changes, so repeated assignments from the constructors cause no extra notifications.
        /// </summary>
        void setIsWritable(bool? value, bool updateChildren, bool updateParent)
        {
            if (!value.HasValue)
            {
                value = false;
            }
            if (value == _isWritable) return;

            _isWritable = (bool)value;

            NotifyPropertyChanged("IsWritable");

        }

        /// <summary>
        /// The wrapper's Read logs bus errors itself, so ValueUpdated is raised even after a failed
        /// read.
        /// </summary>
        public void Read()
        {
            _characteristic.Read();
            ValueUpdated();
        }

        public bool Write(string value)
        {
            bool result = _characteristic.Write(value);
            ValueUpdated();
            return result;
        }

        public void UpdateValue(CalsariaValueBase value)
        {
            _characteristic.UpdateValue(value);
            ValueUpdated();
        }

        protected virtual void OnNodeChecked(bool isChecked)
        {
            ;
        }

        /// <summary>
        /// Enabling connects a disconnected device first; if that fails, it logs and returns
        /// without enabling. Disabling never connects. Bus errors are logged and not rethrown, so
        /// callers get no failure signal.
        /// </summary>
        protected override void SetNodeNotification(bool isEnabled)
        {
            CalsariaCharacteristicBase c = _characteristic.CharacteristicObj;
            if (isEnabled)
            {
                if (!c.Service.Device.IsConnected)
                {
                    try
                    {
                        c.Service.Device.Connect();
                    }
                    catch (CalsariaException)
                    {
                        Log.Error("Conntect device " + c.URL + " has failed");
                        return;
                    }
                }
                try
                {
                    c.EnableNotification();
                }
                catch (CalsariaException)
                {
                    Log.Error("Enable notification on characteristic " + c.URL + " has failed");
                }
            }
            else
            {
                try
                {
                    c.DisableNotification();
                }
                catch (CalsariaException)
                {
                    Log.Error("Disable notification on characteristic " + c.URL + " has failed");
                }
            }

        }

        public void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            _characteristic.setSelectedUnit(selectedUnitInclination, selectedUnitTemperature);
            UnitUpdated();
        }

        public override string ToString()
        {
            return string.Format("Characteristic node {0} of device {1} -> {2} ({3})",
                Name, _characteristic.CharacteristicObj.Service.Device.SerialNumber, _characteristic.CharacteristicObj.Service.Name, _characteristic.CharacteristicObj.Service.ServiceType);
        }



    }
}
