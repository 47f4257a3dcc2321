/*
 * Builds the tree node for one device service, holding the child characteristic nodes shown to the
 * user and the service's icon and display name. The constructor filters the service's
 * characteristics against 64-bit keys that pack a channel type, a service type and a
 * characteristic index. It takes the standard or advanced hidden list from the settings and picks
 * specialised node classes for serial-number, hardware-revision and firmware-article
 * characteristics. Afterwards the node passes value updates and unit changes to its children,
 * finding them by characteristic URL. It also reads and clears their active-notification flags and
 * switches notification on the service through the inherited notification hook.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Serilog;
using Calsaria.WyBus;
using Calsaria.Units;

namespace priteTec
{
    public class ServiceNode : NodeWithNotification
    {
         CalsariaService _service;

        private BitmapImage _image;

        private string _serviceName = "";

        /// <summary>
        /// Each key is (channel or 0xFFFF) &lt;&lt; 32 | (service type or 0xFFFF) &lt;&lt; 16 |
        /// characteristic index, where 0xFFFF in an upper part matches any channel or any service.
        /// For example, the first entry hides index 0 in every service, and the entries with 3 in
        /// the top part hide value-service indexes 5 to 9 only for channel type 3.
        /// </summary>
        private List<ulong> _hiddenCharacteristicsStd = new List<ulong>
        {
            //SERVICE_ID + CHARACTERISTIC
            (0xFFFFLU << 32) | (0xFFFFLU << 16) | 0x0000LU, //Invalid Characteristic
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x0002LU, //LoginUsername
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x0005LU, //CT_Device_StartupSequence
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x0006LU, //ProductID
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x0007LU, //ProductDescription
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x0008LU, //FeaturesMask
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x000ALU, //RunningTime
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x000CLU, //DeviceConfigurationMask
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x000FLU, //LeafIDiPad
            (0xFFFFLU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0004LU,
            (0xFFFFLU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x000ALU,
            (0xFFFFLU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x000BLU,
            (3LU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0005LU,
            (3LU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0006LU,
            (3LU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0007LU,
            (3LU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0008LU,
            (3LU << 32) | ((ulong)EServiceType.VALUE_SERVICE << 16)| 0x0009LU,
        };

        /// <summary>
        /// In advanced mode only one characteristic is hidden: device-service index 0x0A on any
        /// channel.
        /// </summary>
        private List<ulong> _hiddenCharacteristicsAdvanced = new List<ulong>
        {
            //SERVICE_ID + CHARACTERISTIC
            (0xFFFFLU << 32) | ((ulong)EServiceType.DEVICE_SERVICE << 16)| 0x000ALU,
        };


        /// <summary>
        /// Keys use the same layout; a match turns the child into a
        /// DeviceCharacteristicNodeSerialNr.
        /// </summary>
        private List<ulong> _serialNrCharacteristics = new List<ulong>
        {
            //SERVICE_ID + CHARACTERISTIC
            (0xFFFFLU << 32) | (0xFFFFLU << 16) | 0x0000LU,
            (0xFFFFLU << 32) | (0x12LU << 16)| 0x0002LU,
            (0xFFFFLU << 32) | (0x13LU << 16)| 0x0001LU,
        };

        /// <summary>
        /// Icons shared by all nodes, one per service type. Types not listed here keep the generic
        /// service image.
        /// </summary>
        private static Dictionary<EServiceType, BitmapImage> _serviceImageMap = new Dictionary<EServiceType, BitmapImage>
        {
            { EServiceType.DEVICE_SERVICE, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/deviceService.png")) },
            { EServiceType.VALUE_SERVICE, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/valueService.png")) },
            { EServiceType.VALUE_SERVICE_SAMPLING, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/valueService.png")) },
            { EServiceType.TRIGGER_DEVICE, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/triggerService.png")) },
            { EServiceType.TRIGGER_REMOTECONTROL, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/triggerService.png")) },
            { EServiceType.TRIGGER_TIMERCONTROL, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/triggerService.png")) },
            { EServiceType.BATTERY_SERVICE, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/batteryService.png")) },
            { EServiceType.LICENCEMANAGER, new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/licenceService.png")) },

        };


        /// <summary>
        /// Child nodes in the order shown; only the constructor fills this collection.
        /// </summary>
        public ObservableCollection<DeviceCharacteristicNode> Characteristics { get; set; }
        public string Name
        {
            get
            {
                return _serviceName;
            }
        }

        public CalsariaService Service
        {
            get { return _service; }
        }

        public string Url
        {
            get { return _service?.URL; }
        }

        public EServiceType ServiceType { get { return _service.ServiceType; } }

        public BitmapImage Image
        {
            get { return _image; }
        }

        public ServiceNode(CalsariaService service, CancellationToken token)
        {
            // The list is chosen once per node, so a settings change affects only nodes built
            // afterwards.
            List<ulong> hiddenCharacteristics = (garbeLioWindow.Settings.AdvancedEnabled) ? _hiddenCharacteristicsAdvanced : _hiddenCharacteristicsStd;
            _service = service;

            _image = new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/service.png"));

            if (_serviceImageMap.ContainsKey(_service.ServiceType))
            {
                _image = _serviceImageMap[_service.ServiceType];
            }


            try
            {
                this.Characteristics = new ObservableCollection<DeviceCharacteristicNode>();
                foreach (CalsariaCharacteristicBase calsariaCharacteristic in service.Characteristics)
                {
                    // Each characteristic gets two lookup keys: one with both upper parts set to
                    // 0xFFFF and one with this service's type. For example, index 0 gives
                    // 0xFFFF_FFFF_0000, which is in the standard list, so that characteristic is
                    // skipped.
                    ulong charHiddenStd = 0xFFFFLU << 32 | (0xFFFFLU <<16)| calsariaCharacteristic.CharacteristicIndex;
                    ulong charHiddenAdvanced = 0x0000FFFF00000000LU | ((ulong)service.ServiceType << 16) | calsariaCharacteristic.CharacteristicIndex;


                    if (!(hiddenCharacteristics.Contains(charHiddenStd)) && !hiddenCharacteristics.Contains(charHiddenAdvanced))
                    {
                        if (service.IsValueService)
                        {
                            // Value services get a third key that uses the real channel type
                            // instead of 0xFFFF, matching the channel-specific entries.
                            ulong standardChannelCharacteristic = ((ulong)((CalsariaValueService)service).ChannelType.Value << 32) | ((ulong)service.ServiceType << 16) | calsariaCharacteristic.CharacteristicIndex;
                            if (hiddenCharacteristics.Contains(standardChannelCharacteristic))
                            {
                                continue;
                            }
                        }
                        DeviceCharacteristicNode characteristicNode = new DeviceCharacteristicNode(calsariaCharacteristic, token);

                        // The icon follows the last angle or temperature characteristic reached
                        // here, even one skipped further down, and it overrides the per-type
                        // image.
                        if(characteristicNode.Characteristic.IsAngleCharacteristic)
                        {
                             _image = new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/valueServiceAngle.png"));
                        }
                        else if(characteristicNode.Characteristic.IsTemperatureCharacteristic)
                        {
                            _image = new BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/valueServiceTemperature.png"));
                        }

                        // Later checks override earlier ones. Device-service index 3 or 13 becomes
                        // a hardware-revision node and index 14 a firmware-article node, whatever
                        // the serial-number check chose.
                        if (_serialNrCharacteristics.Contains(charHiddenStd) || _serialNrCharacteristics.Contains(charHiddenAdvanced))
                        {
                            characteristicNode = new DeviceCharacteristicNodeSerialNr(calsariaCharacteristic, token);
                        }
                        if(service.ServiceType == EServiceType.DEVICE_SERVICE)
                        {

                            if(calsariaCharacteristic.CharacteristicIndex == 3 || calsariaCharacteristic.CharacteristicIndex == 13)
                            {
                                characteristicNode = new DeviceCharacteristicNodeHardwareRevision(calsariaCharacteristic, token);
                            }

                        }
                        if(service.ServiceType == EServiceType.DEVICE_SERVICE && calsariaCharacteristic.CharacteristicIndex == 14)
                        {
                            characteristicNode = new DeviceCharacteristicNodeFirmwareArticleNr(calsariaCharacteristic, token);
                        }
                        
                        // The name is reassigned for every characteristic that passes the filter
                        // but depends only on the service, so it stays empty when none passes.
                        if(garbeLioWindow.Settings.AdvancedEnabled)
                        {
                            if(service.ServiceType == EServiceType.VALUE_SERVICE)
                            {
                                CalsariaValueService valueService = (CalsariaValueService)service;
                                _serviceName = _service.Name + ": " + valueService.ChannelName.Value;
                            }
                            else
                            {
                                _serviceName = _service.Name ?? "";
                            }
                        }
                        else
                        {
                            if(service.ServiceType == EServiceType.DEVICE_SERVICE)
                            {
                                _serviceName = "Properties";
                                // In standard mode, device-service index 11 is dropped unless the
                                // device reports CHARACTERISTIC_FEATURE_MASK_2.
                                if (calsariaCharacteristic.CharacteristicIndex == 11 && service.Device.HasFeature(EDeviceFeature.CHARACTERISTIC_FEATURE_MASK_2) == false)
                                {
                                    continue;
                                }
                            }
                            else if(service.ServiceType == EServiceType.VALUE_SERVICE)
                            {
                                CalsariaValueService valueService = (CalsariaValueService)service;
                                _serviceName = "Value: " + valueService.ChannelName.Value;
                            }
                            else
                            {
                                _serviceName = _service.Name ?? "";
                            }
                        }

                        Characteristics.Add(characteristicNode);
                        // Cancellation is checked only after a characteristic has been added. The
                        // OperationCanceledException it raises is not caught by the
                        // CalsariaExceptionBase handler below.
                        token.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (CalsariaExceptionBase)
            {
                // On a Calsaria error the node keeps the children added so far. If the device is
                // connected, the error is only logged. If it is disconnected and the token is not
                // CancellationToken.None, a requested cancellation is rethrown; otherwise the
                // error is swallowed.
                if (_service.Device.DeviceConnectionState == EDeviceConnectionState.Connected)
                {
                    Serilog.Log.Error("CalsariaException while creating service node: " + service.URL);
                }
                else
                {
                    if (token != CancellationToken.None)
                    {
                        token.ThrowIfCancellationRequested();
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by characteristic URL that returns the first match, or null if none
        /// matches.
        /// </summary>
        public DeviceCharacteristicNode getCharacteristicNode(Characteristic characteristic)
        {
            foreach (DeviceCharacteristicNode characteristicNode in Characteristics)
            {
                if (characteristicNode.Characteristic.CharacteristicObj.URL == characteristic.CharacteristicObj.URL)
                {
                    return characteristicNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects, in tree order, the children whose HasActiveNotification flag is set.
        /// </summary>
        public List<Characteristic> GetCharacteristicInSampling()
        {
            List<Characteristic> sampledCharacteristics = new List<Characteristic>();
            foreach(DeviceCharacteristicNode characteristicNode in Characteristics)
            {
                if(characteristicNode.HasActiveNotification == true)
                {
                    sampledCharacteristics.Add(characteristicNode.Characteristic);
                }
            }
            return sampledCharacteristics;
        }

        /// <summary>
        /// Only the flags are cleared; nothing here disables notification on the device.
        /// </summary>
        public void ResetCharacteristicsInSampling()
        {
            foreach (DeviceCharacteristicNode characteristicNode in Characteristics)
            {
                characteristicNode.HasActiveNotification = false ;
            }
        }
        /// <summary>
        /// Every node with a matching URL is updated.
        /// </summary>
        public void UpdateValue(CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            foreach (DeviceCharacteristicNode characteristicNode in Characteristics)
            {
                if (characteristicNode.Characteristic.CharacteristicObj.URL == characteristic.URL)
                {
                    characteristicNode.UpdateValue(value);
                }
            }
        }

        /// <summary>
        /// Enabling first connects the device if needed, and a failing Connect is not caught here.
        /// A CalsariaException from enabling or disabling is logged and swallowed, so the caller is
        /// not told. Disabling never connects.
        /// </summary>
        protected override void SetNodeNotification(bool isEnabled)
        {
            if (isEnabled)
            {
                if (!Service.Device.IsConnected)
                {
                    Service.Device.Connect();
                }
                try
                {
                    Log.Debug("enable notification on service " + Service.URL);
                    Service.EnableNotification(10u);
                }
                catch (CalsariaException)
                {
                    Log.Error("enable notification on service " + Service.URL + " has failed");
                }
                return;
            }
            try
            {
                Log.Debug("disable notification on service " + Service.URL);
                Service.DisableNotification();
            }
            catch (CalsariaException)
            {
                Log.Error("disable notification on service " + Service.URL + " has failed");
            }
        }

        /// <summary>
        /// Passes both units to every child; the service node itself stores no unit.
        /// </summary>
        public void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            foreach (DeviceCharacteristicNode deviceCharacteristicNode in Characteristics)
            {
                deviceCharacteristicNode.setSelectedUnit(selectedUnitInclination, selectedUnitTemperature);
            }
        }

        /// <summary>
        /// Name is empty when no characteristic passed the filter.
        /// </summary>
        public override string ToString()
        {
            return "Service node " + Name + " of device " + Service.Device.SerialNumber;
        }
    }
}
