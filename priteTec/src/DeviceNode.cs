/*
 * DeviceNode wraps a CalsariaDevice as a tree view node. Its constructor builds ServiceNode
 * children from the device's services, and AddDevice attaches nested DeviceNode children. Most
 * methods walk Children recursively and dispatch on whether each child is a ServiceNode or a
 * DeviceNode, either to find a node, to collect sampling characteristics or expanded service URLs,
 * or to push values and display units down the tree. Display properties read the wrapped device's
 * current state on every get, so ConnectionStatusUpdated must be called to raise PropertyChanged
 * before bindings refresh. Static comparison methods define sibling order, with service nodes
 * before device nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// Class for Device nodes in MainWindow tree view
    /// </summary>
    
    public class DeviceNode : ParentNode, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Assigned once in the constructor; every display property below reads through it, so they
        /// reflect the device's live state rather than a snapshot.
        /// </summary>
        private CalsariaDevice _device;
        /// <summary>
        /// Holds both ServiceNode and nested DeviceNode children, which is why the recursive
        /// methods below test each child's type.
        /// </summary>
        public ObservableCollection<ParentNode> Children { get; set; }
        #endregion

        #region Properties      
        public CalsariaDevice Device => _device;
        public string SerialNumber => _device.SerialNumber;
        public EDeviceType DeviceType => _device.DeviceType;
        public string DeviceTypeName => _device.DeviceTypeName;
        /// <summary>
        /// Reads through the Device property, which returns the same object as _device.
        /// </summary>
        public bool? IsConnected => Device.IsConnected;
        public bool IsCreated => _device.DeviceConnectionState == EDeviceConnectionState.Created;
        /// <summary>
        /// Wraps the state text from EDeviceConnectionState_txt in parentheses; it is computed on
        /// each read and only refreshed in the UI by ConnectionStatusUpdated.
        /// </summary>
        public string ConnectionStatus => "(" + EDeviceConnectionState_txt.Get(_device.DeviceConnectionState) + ")";
        #endregion
        #region EventHandler

        /// <summary>
        /// Only ConnectionStatusUpdated raises this event; IsCreated, Image and the identity
        /// properties never send notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        public Visibility ConnectionStatusImageVisibility
        {
            get
            {
                // A simulation interface shows the status image in every connection state; any
                // other interface shows it only while Connected.
                if (_device.Interface.InterfaceType == EPortType.Simulation)
                    return Visibility.Visible;
                else if (_device.DeviceConnectionState == EDeviceConnectionState.Connected)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }
        public string? ConnectionStatusImg
        {
            get
            {
                // Connected maps to the connected icon, and Created, Disconnected, LostConnection
                // and Idle map to the disconnected icon; any other state yields null, so the
                // binding receives no image path.
                if (_device.DeviceConnectionState == EDeviceConnectionState.Connected)
                    return "images/connected.png";
                else if (_device.DeviceConnectionState == EDeviceConnectionState.Created ||
                         _device.DeviceConnectionState == EDeviceConnectionState.Disconnected ||
                         _device.DeviceConnectionState == EDeviceConnectionState.LostConnection ||
                         _device.DeviceConnectionState == EDeviceConnectionState.Idle)
                    return "images/disconnected.png";
                else
                    return null;
            }
        }
        /// <summary>
        /// Decodes the device's base64 icon on every read, producing a new BitmapImage each time
        /// the binding asks.
        /// </summary>
        public BitmapImage Image => Utils.Base64ToBitmapImage(_device.Icon);

        /// <summary>
        /// The cancellation token is handed to each ServiceNode and checked after each service. A
        /// cancelled token makes the constructor throw, so no partially built node is returned.
        /// </summary>
        public DeviceNode(CalsariaDevice dev, System.Threading.CancellationToken token)
        {
            _device = dev;
            IsExpanded = true;
            Children = new ObservableCollection<ParentNode>();          
            foreach (CalsariaService service in _device.Services)
            {
                // The static setting is read once per service, so it decides the filtering while
                // the node is being built.
                if (!garbeLioWindow.Settings.AdvancedEnabled)
                {
                    // With advanced mode off, only device services and some value services are
                    // added; any other service type is skipped entirely.
                    if (service.ServiceType == EServiceType.DEVICE_SERVICE)
                    {
                        Children.Add(new ServiceNode(service, token));
                    }
                    else if (service.ServiceType == EServiceType.VALUE_SERVICE)
                    {
                        // Value services are cast to CalsariaValueService; with advanced
                        // mode off, only channel types 0 to 3 are listed and all others are left
                        // out of the tree.
                        byte channelType = ((CalsariaValueService)service).ChannelType.Value;
                        if (channelType == 0 || channelType == 1 ||
                           channelType == 2 || channelType == 3)
                        {
                            Children.Add(new ServiceNode(service, token));
                        }
                    }
                }
                else
                {
                    // With advanced mode on, every service is added regardless of its type or
                    // channel.
                    Children.Add(new ServiceNode(service, token));
                }
                // The check runs after each service is handled, so cancellation is noticed between
                // services and raises OperationCanceledException out of the constructor.
                token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Appends without checking for an existing node for the same device and without
        /// re-sorting; the child's services are built with the same token.
        /// </summary>
        public void AddDevice(CalsariaDevice childDev, System.Threading.CancellationToken token)
        {
            Children.Add(new DeviceNode(childDev, token));
        }

        /// <summary>
        /// Get Child DeviceNode with a specific URL
        /// </summary>
        public DeviceNode? GetDeviceNode(string url)
        {
            // Unlike the overload that takes a device, this search looks only at direct children
            // and does not descend into nested devices. It returns the first match, or null when
            // none matches.
            foreach (var child in Children)
            {
                if (child is DeviceNode)
                {
                    var deviceNode = child as DeviceNode;
                    if (deviceNode.Device.URL == url)
                    {
                        return deviceNode;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Get Child DeviceNode of a specific device
        /// </summary>
        public DeviceNode? GetDeviceNode(CalsariaDevice device)
        {
            // Searches depth-first by DeviceId: each child device's whole subtree is searched
            // before the next sibling is tested, and the first match in that order is returned.
            foreach (var child in Children)
            {
                if (child is DeviceNode)
                {
                    var deviceNode = child as DeviceNode;
                    if (deviceNode.Device.DeviceId == device.DeviceId)
                    {
                        return deviceNode;
                    }
                    else
                    {
                        var node = deviceNode.GetDeviceNode(device);
                        if (node != null)
                            return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get Child ServiceNode with a specific URL
        /// </summary>
        public ServiceNode? GetServiceNode(string serviceUrl)
        {
            // Searches depth-first, so services under a nested device are tried before later
            // siblings. If URLs repeat, the first one found in this order wins; null is returned
            // when there is no match.
            foreach (var child in Children)
            {
                if (child is DeviceNode)
                {
                    ServiceNode node = (child as DeviceNode).GetServiceNode(serviceUrl);
                    if (node != null)
                        return node;
                }
                if (child is ServiceNode)
                {
                    var serviceNode = child as ServiceNode;
                    if (serviceNode.Url == serviceUrl)
                    {
                        return serviceNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get Child Characteristic with a specicic Characteristic
        /// </summary>
        public DeviceCharacteristicNode? getCharacteristicNode(Characteristic characteristic)
        {
            // Delegates to nested devices and to services in child order and returns the first
            // non-null result, or null if none is found.
            foreach (var child in Children)
            {
                if (child is DeviceNode)
                {
                    DeviceCharacteristicNode node = (child as DeviceNode).getCharacteristicNode(characteristic);
                    if (node != null)
                        return node;
                }
                if (child is ServiceNode)
                {
                    DeviceCharacteristicNode node = (child as ServiceNode).getCharacteristicNode(characteristic);
                    if (node != null)
                        return node;                   
                }
            }
            return null;
        }

        /// <summary>
        /// Gathers sampling characteristics from the whole subtree, appending them in child order;
        /// the result is an empty list when nothing is sampling.
        /// </summary>
        public List<Characteristic> GetCharacteristicInSampling()
        {
            List<Characteristic> charsInSampling = new List<Characteristic>();
            foreach (var child in Children)
            {
                if (child is ServiceNode)
                {
                    var node = child as ServiceNode;
                    charsInSampling.AddRange(node.GetCharacteristicInSampling());
                }
                if (child is DeviceNode)
                {
                    DeviceNode deviceNode = child as DeviceNode;
                    charsInSampling.AddRange(deviceNode.GetCharacteristicInSampling());
                }
            }
            return charsInSampling;
        }

        public void ResetCharacteristicsInSampling()
        {
            foreach (var child in Children)
            {
                if (child is ServiceNode)
                {
                    (child as ServiceNode).ResetCharacteristicsInSampling();
                }
                if (child is DeviceNode)
                {
                    (child as DeviceNode).ResetCharacteristicsInSampling();
                }
            }
        }

        /// <summary>
        /// Only expanded ServiceNode URLs are collected. A nested device's own expansion state is
        /// not recorded, but its subtree is searched whether or not it is expanded.
        /// </summary>
        public List<string> GetExpandedServiceUrls()
        {
            List<string> returnList = new List<string>();
            foreach (var child in Children)
            {
                if (child is ServiceNode)
                {
                    ServiceNode node = child as ServiceNode;
                    if (node.IsExpanded)
                    {
                        returnList.Add(node.Url);
                    }
                }
                if (child is DeviceNode)
                {
                    DeviceNode deviceNode = child as DeviceNode;
                    returnList.AddRange(deviceNode.GetExpandedServiceUrls());
                }
            }
            return returnList;
        }
        /// <summary>
        /// Forwards the update to every service and nested device without stopping early; each
        /// ServiceNode decides whether the characteristic belongs to it.
        /// </summary>
        public void UpdateValue(CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            foreach (var child in Children)
            {
                if (child is ServiceNode)
                {
                    (child as ServiceNode).UpdateValue(characteristic, value);
                }
                if (child is DeviceNode)
                {
                    (child as DeviceNode).UpdateValue(characteristic, value);
                }
            }
        }

        /// <summary>
        /// Service nodes sort before device nodes. Two services are compared by CompareServiceNodes
        /// and two devices by CompareDeviceNodes; a service against any other node returns -1. The
        /// remaining pairs are compared as characteristic nodes by index.
        /// </summary>
        public static int CompareParentNodes(ParentNode node1, ParentNode node2)
        {
            if (node1 is DeviceNode && node2 is DeviceNode)
                return CompareDeviceNodes(node1 as DeviceNode, node2 as DeviceNode);                
            else if (node1 is DeviceNode && node2 is ServiceNode)
                return 1;
            else if (node1 is ServiceNode && node2 is DeviceNode)
                return -1;
            else if (node1 is ServiceNode && node2 is ServiceNode)
                return CompareServiceNodes(node1 as ServiceNode, node2 as ServiceNode);
            else if (node1 is ServiceNode)
                return -1;
            else
                return CompareCharacteristicNodes(node1 as DeviceCharacteristicNode, node2 as DeviceCharacteristicNode);
        }
        /// <summary>
        /// Devices are ranked in three groups: Wymon or MAC484 first, Wytron second and all other
        /// types last, with ties broken by String.Compare on the serial number. For example, a
        /// Wytron against a MAC484 returns 1, so the MAC484 sorts first; a Wymon against a MAC484
        /// falls into the same group and is compared by serial.
        /// </summary>
        public static int CompareDeviceNodes(DeviceNode node1, DeviceNode node2)
        {
            if ( node1.DeviceType == EDeviceType.Wymon || node1.DeviceType == EDeviceType.MAC484)
            {
                if (node2.DeviceType == EDeviceType.Wymon || node2.DeviceType == EDeviceType.MAC484)
                    return String.Compare( node1.SerialNumber, node2.SerialNumber);
                else
                    return -1;
            }
            else if (node1.DeviceType == EDeviceType.Wytron)
            {
                if (node2.DeviceType == EDeviceType.Wytron)
                    return String.Compare(node1.SerialNumber, node2.SerialNumber);
                else if (node2.DeviceType == EDeviceType.Wymon || node2.DeviceType == EDeviceType.MAC484)
                    return 1;
                else
                    return -1;
            }
            else if (node2.DeviceType == EDeviceType.Wymon || node2.DeviceType == EDeviceType.MAC484 || node2.DeviceType == EDeviceType.Wytron)
                return 1;
            else return String.Compare(node1.SerialNumber, node2.SerialNumber);
        }
        /// <summary>
        /// Device services come first, then value services, then the rest, each group ordered by
        /// Name.
        /// </summary>
        public static int CompareServiceNodes(ServiceNode node1, ServiceNode node2)
        {
            // Example: a value service against a device service returns 1, so the device service
            // sorts first; two services of other types fall through to the final name comparison.
            if (node1.ServiceType == EServiceType.DEVICE_SERVICE)
            {
                if (node2.ServiceType == EServiceType.DEVICE_SERVICE)
                    return String.Compare(node1.Name, node2.Name);
                else
                    return -1;
            }
            else if (node1.ServiceType == EServiceType.VALUE_SERVICE)
            {
                if (node2.ServiceType == EServiceType.VALUE_SERVICE)
                    return String.Compare(node1.Name, node2.Name);
                else if (node2.ServiceType == EServiceType.DEVICE_SERVICE)
                    return 1;
                else
                    return -1;
            }
            else if (node2.ServiceType == EServiceType.DEVICE_SERVICE || node2.ServiceType == EServiceType.VALUE_SERVICE)
                return 1;
            else
                return String.Compare(node1.Name, node2.Name);
        }
        /// <summary>
        /// Orders characteristic nodes by ascending Index and returns 0 for equal indices, so their
        /// relative order is left to the sort.
        /// </summary>
        public static int CompareCharacteristicNodes(DeviceCharacteristicNode node1, DeviceCharacteristicNode node2)
        {
            if (node1.Index < node2.Index)
                return -1;
            else if (node1.Index > node2.Index)
                return 1;
            else 
                return 0;
        }            
        /// <summary>
        /// Pushes both units to every service and nested device, so the whole subtree switches its
        /// display units together.
        /// </summary>
        public void setSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            foreach (var child in Children)
            {
                if (child is ServiceNode)
                {
                    (child as ServiceNode).setSelectedUnit(selectedUnitInclination, selectedUnitTemperature);
                }
                if (child is DeviceNode)
                {
                    (child as DeviceNode).setSelectedUnit(selectedUnitInclination, selectedUnitTemperature);
                }
            }
        }
        /// <summary>
        /// Raises change notifications for the four connection-dependent properties. Callers must
        /// invoke this after the device's state changes, because those properties hold no stored
        /// values of their own to trigger a refresh.
        /// </summary>
        public void ConnectionStatusUpdated()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatusImageVisibility)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatusImg)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));

        }
        public override string ToString()
        {         
            // Identifies the node by the device's serial number, which is useful in debugging
            // output and logs.
            return "Device node of device " + this.Device.SerialNumber;            
        }
    }
}
