/*
 * Shows the devices known to a WyBus instance as a WPF tree of device, service and characteristic
 * nodes, and drives scan, connect, disconnect, value editing and sampling from it. Bus events and
 * user actions do not rebuild the tree themselves; they post requests through updateDeviceTree. A
 * background worker, started on Loaded, waits on an AutoResetEvent and hands each rebuild to the
 * UI thread with a fresh cancellation token, so a newer request cancels a rebuild still in
 * progress. Each rebuild saves the expanded services and sampled characteristics from the old
 * nodes, recreates all nodes from the bus device list, and reapplies both. The tree selection
 * decides which toolbar buttons are enabled and which firmware is offered. Long operations show a
 * blocking panel that the bus completion events hide again.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Calsaria.WyBus;
using Calsaria.Units;

namespace priteTec
{
    public partial class DevicesView : ViewBase
    {
        /// <summary>
        /// Bus whose Devices list the tree is built from and whose events, subscribed in the
        /// constructor, drive the refreshes.
        /// </summary>
        private WyBus _wyBus;

        private const string MIN_BLUELEVEL_VERSION = "5.0.30.0";
        /// <summary>
        /// Cap on wireless devices connected under a top-level CalsariaConnect node; checked only
        /// when a connect is started in connectDisconnect.
        /// </summary>
        private const int MAX_CONCURRENT_BT_CONNECTIONS = 6;
        /// <summary>
        /// Top-level nodes of the tree and the list bound to trvDevices.ItemsSource; the lookup
        /// helpers below search it depth first.
        /// </summary>
        private List<DeviceNode> _deviceNodes = new List<DeviceNode>();
        /// <summary>
        /// Cancel caption from the XAML, restored at each search because BtnCancel_Click replaces
        /// it with a progress text.
        /// </summary>
        private string _cancelButtonText = "";

        /// <summary>
        /// Firmware catalog passed in at construction; getFirmwareForDevice filters it for each
        /// selected device.
        /// </summary>
        private List<CalsariaFirmware> _firmwareList;
        private CalsariaFirmware _selectedFirmware;

        /// <summary>
        /// Host callbacks for navigation such as scan, exit and firmware update; every call goes
        /// through ?., so with no host set those buttons do nothing.
        /// </summary>
        public GuiFunctions GuiFunctions { get; set; }

        /// <summary>
        /// Device of the selected tree node, or null when the selection is not a device node; set
        /// in TrvDevices_SelectedItemChanged.
        /// </summary>
        public CalsariaDevice SelectedDevice { get; set; }
        /// <summary>
        /// Updateable firmware for SelectedDevice, newest first.
        /// </summary>
        public List<CalsariaFirmware> SelectedDeviceFirmware { get; set; }
        /// <summary>
        /// Selected characteristic node, or null; drives the notification toolbar button.
        /// </summary>
        private DeviceCharacteristicNode _selectedCharacteristicNode;
   
        /// <summary>
        /// Task running __updateDeviceWorker, started in pnlDevicesView_Loaded.
        /// </summary>
        private Task _activeRefreshTask;

        public DevicesView(WyBus wyBus, List<CalsariaFirmware> firmwareList)
        {
            InitializeComponent();

            _wyBus = wyBus;
            _firmwareList = firmwareList;
            _cancelButtonText = btnCancel.Content as string;
            pnlSearchingPending.Visibility = Visibility.Hidden;
            pnlEnterValue.Visibility = Visibility.Hidden;
            pnlEnterBufferValue.Visibility = Visibility.Hidden;
            pnlShowInfo.Visibility = Visibility.Hidden;
            pnlConnectPending.Visibility = Visibility.Hidden;
            trvDevices.IsEnabled = true;
            btnFirmwareUpdate.IsEnabled = false;
            btnSetNewAddress.IsEnabled = false;
            btnZeromatic.IsEnabled = false;
            // Nothing is selected yet, so connect stays disabled with the Connect caption.
            setConnectable(false);

            pnlPushInfo.Visibility = Visibility.Collapsed;
            btnValueView.IsEnabled = false;

            // Hides the blocking panel and enables the tree and button panel.
            blockingProcessPending(false, "");

            // The worker is not yet running here; the event stays signaled, so this first request
            // is served once the worker starts waiting.
            updateDeviceTree(null, "create gui");

            updateNotificationButtonState();

            _wyBus.OnProgressUpdate += _wyBus_onSearchProgressUpdate;
            _wyBus.OnCharacteristicChanged += _wyBus_onCharacteristicChanged;
            _wyBus.OnConnectDeviceCompleted += _wyBus_onConnectDeviceCompleted;
            _wyBus.OnDisconnectDeviceCompleted += _wyBus_onDisconnectDeviceCompleted;
            // Connection-state handling is removed for the duration of a scan and added back in
            // scanComplete.
            _wyBus.OnDeviceConnectionState += _wyBus_onDeviceConnectionState;
        }

        public override void Init()
        {
            // Only posts a request; the rebuild itself runs when the worker picks it up.
            updateDeviceTree(null, "view recreated");
        }

        public void SetPushInfo(string text)
        {
            // Marshaled to the UI thread so callers on any thread, such as the value-panel
            // callbacks, can use it.
            Utils.RunOnUIThread(() =>
            {
                pnlPushInfo.Visibility = Visibility.Visible;
                lblPushInfo.Text = text;
            });
        }

        /// <summary>
        /// Unlike SetPushInfo this touches the controls directly, so it must be called on the UI
        /// thread.
        /// </summary>
        public void HidePushInfo()
        {
            pnlPushInfo.Visibility = Visibility.Collapsed;
            lblPushInfo.Text = "";
        }

        /// <summary>
        /// connectable only enables or disables the button; showConnect picks caption and icon,
        /// true for Connect and false for Disconnect.
        /// </summary>
        private void setConnectable(bool connectable, bool showConnect = true)
        {
            btnConnect.IsEnabled = connectable;
            if (showConnect)
            {
                btnConnectName.Text = "Connect";
                btnConnectImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/connect.png"));
            }
            else
            {
                btnConnectName.Text = "Disconnect";
                btnConnectImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/disconnect.png"));
            }
        }

        /// <summary>
        /// Without a selected characteristic the button is hidden and reset to the enable icon;
        /// otherwise it is shown only when sampling is allowed and offers the opposite of the
        /// current notification state.
        /// </summary>
        private void updateNotificationButtonState()
        {
            if (_selectedCharacteristicNode == null)
            {
                btnNotificationImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/enableNotification.png"));
                btnNotification.Visibility = Visibility.Hidden;
                btnNotificationName.Text = "";
                return;
            }
            btnNotification.Visibility = _selectedCharacteristicNode.IsSamplingAllowed == true ? Visibility.Visible : Visibility.Hidden;
            if (_selectedCharacteristicNode.HasActiveNotification == true)
            {
                btnNotificationImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/disableNotification.png"));
                btnNotificationName.Text = "disable";
            }
            else
            {
                btnNotificationImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/priteTec;component/images/enableNotification.png"));
                btnNotificationName.Text = "enable";
            }
        }

        /// <summary>
        /// Only the top-level items of the tree are expanded here.
        /// </summary>
        private void expandDeviceNodes()
        {
            if (trvDevices.ItemsSource == null)
            {
                return;
            }
            foreach (DeviceNode d in trvDevices.ItemsSource)
            {
                d.IsExpanded = true;
            }
        }

        /// <summary>
        /// Set by Closing and BtnExit_Click; once true, updateDeviceTree ignores requests and the
        /// worker loop ends at its next wake-up.
        /// </summary>
        private bool _closing = false;

        private void updateDeviceTree(CalsariaDevice deviceToExpand, string reasonLog)
        {
            if (_closing)
            {
                Log.Debug($"closing, skip device tree request: {reasonLog}");
                return;
            }
            Log.Debug($"device tree request: {reasonLog}");
            // Cancelling first makes a running rebuild stop at its next
            // ThrowIfCancellationRequested check, so the newer request replaces it instead of
            // waiting behind it.
            _refreshControl?.Cancel();
            // An AutoResetEvent holds at most one pending signal: three requests posted while the
            // worker is busy lead to one further rebuild, not three.
            _refreshRequest.Set();
        }

        /// <summary>
        /// Signaled by updateDeviceTree and Closing; resets itself as the worker wakes.
        /// </summary>
        AutoResetEvent _refreshRequest = new AutoResetEvent(false);
        /// <summary>
        /// Source of the rebuild that was started last; replaced each time the worker wakes, so
        /// updateDeviceTree always cancels the latest one.
        /// </summary>
        CancellationTokenSource? _refreshControl = null;
        /// <summary>
        /// Runs on a pool thread for the life of the view: waits for a request, creates a new token
        /// and hands the rebuild to the UI thread, since the tree controls may only be touched
        /// there.
        /// </summary>
        private void __updateDeviceWorker()
        {
            try
            {
                while (!_closing)
                {
                    _refreshRequest.WaitOne();
                    // Closing signals the event only to wake the loop; this check stops it before
                    // another rebuild is dispatched.
                    if (_closing)
                    {
                        break;
                    }
                    _refreshControl = new CancellationTokenSource();
                    var token = _refreshControl.Token;

                    Utils.RunOnUIThread(() =>
                    {
                        try
                        {
                            // A cancel arrives here as OperationCanceledException from the token
                            // checks in the rebuild and only ends that one rebuild.
                            __updateDeviceTreeInBackground(token);
                        }
                        catch (OperationCanceledException)
                        {
                            Log.Debug("device tree refresh canceled");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in updateDeviceWorker: {ex.Message}\n{ex.ToString()}");
            }
            Log.Information("device tree refresh worker stopped");
        }

        /// <summary>
        /// Stops the running rebuild, then wakes the worker so it sees _closing and leaves its
        /// loop.
        /// </summary>
        public void Closing()
        {
            _refreshControl?.Cancel();
            try
            {
                _closing = true;
                _refreshRequest.Set();
            }
            catch 
            { }
        }

        /// <summary>
        /// Characteristics that had active notifications before a rebuild; reapplied to the new
        /// nodes and then emptied.
        /// </summary>
        List<Characteristic> _charsInSampling = new List<Characteristic>();

        /// <summary>
        /// Call only on UI thread
        /// </summary>
        private void __updateDeviceTreeInBackground(CancellationToken token)
        {
            // only called on UI Thread!!
            Log.Debug("Update device tree");
            // Read from the old nodes before _deviceNodes is cleared, so the expansion can be
            // restored afterwards.
            List<string> expandedServiceUrls = GetExpandedServiceUrls();

            // Taken only when empty: if a rebuild was canceled after this point, the next one
            // keeps this earlier snapshot instead of reading the half-built tree.
            if (_charsInSampling.Count == 0) //needed to restore sampling selection after new wylerconnect
            {
                _charsInSampling = GetCharacteristicInSampling();
            }
            // The old nodes are dropped here; the rest of the method rebuilds them from
            // _wyBus.Devices.
            _deviceNodes.Clear();

            //bring parents first (e.g. ethernet hub)
            List<CalsariaDevice> tempDevices = new List<CalsariaDevice>(_wyBus.Devices);
            // false sorts before true, so devices without a parent come first: [child of hub, hub]
            // becomes [hub, child], and the hub's node exists when the child looks it up. OrderBy
            // is stable, so the bus order is kept otherwise.
            tempDevices = tempDevices.OrderBy(x => x.ParentDevice != null).ToList();
            DeviceNode? rootNode = null;
            // Only the first CalsariaConnect or WyblueConnect device becomes the root node. The
            // loop below skips every device of those types.
            foreach (CalsariaDevice device in tempDevices)
            {
                var deviceType = device.DeviceType;
                if (deviceType == EDeviceType.CalsariaConnect || deviceType == EDeviceType.WyblueConnect)
                {
                    rootNode = new DeviceNode(device, token); //for wyblue connected devices we create wyblueconnect as root node
                    _deviceNodes.Add(rootNode);
                    break;
                }
            }
            // Checkpoint between the two passes; a cancel here leaves _deviceNodes holding at most
            // the root node.
            token.ThrowIfCancellationRequested();


            foreach (var device in tempDevices)
            {
                var deviceType = device.DeviceType;
                if (deviceType == EDeviceType.CalsariaConnect || deviceType == EDeviceType.WyblueConnect)
                {
                    continue;
                }
                // Removed devices stay in the bus list but get no node.
                if (device.DeviceConnectionState == EDeviceConnectionState.Removed)
                {
                    continue;
                }

                DeviceNode? parentNode = null;
                if (device.ParentDevice != null)
                {
                    // Searched by URL among the nodes built so far, nested ones included; a parent
                    // that got no node, for example a Removed one, gives null and the device takes
                    // the else branch.
                    parentNode = _getDeviceNode(device.ParentDevice.URL);
                }
                if (parentNode != null)
                {
                    parentNode.AddDevice(device, token);
                }
                else
                {
                    var interfaceType = device.Interface.InterfaceType;
                    // Wireless devices without a parent node are hung under the connect root node,
                    // not added at top level, when there is one.
                    if (rootNode != null && (interfaceType == EPortType.Bluetooth || interfaceType == EPortType.BluetoothLE || interfaceType == EPortType.Wyblue))
                    {
                        rootNode.AddDevice(device, token);
                    }
                    else
                    {
                        // Wired devices, and wireless ones when there is no connect root, become
                        // top-level nodes.
                        _deviceNodes.Add(new DeviceNode(device, token));
                    }
                }
                token.ThrowIfCancellationRequested();
            }

            // Sorted by serial number, then reordered with DeviceNode.CompareParentNodes, whose
            // rules live in DeviceNode.
            _deviceNodes = _deviceNodes.OrderBy(o => o.SerialNumber).ToList();
            _deviceNodes.Sort(DeviceNode.CompareParentNodes);
            // Clearing first makes the TreeView regenerate its items; assigning the same list
            // instance again would not count as a change.
            trvDevices.ItemsSource = null;
            trvDevices.ItemsSource = _deviceNodes;
            // New nodes show their values in the selected units.
            onUnitChanged();

            // Each saved characteristic is matched against the new nodes; ones whose device no
            // longer has a node are dropped.
            foreach (Characteristic characteristic in _charsInSampling)
            {
                DeviceCharacteristicNode charNode = getCharacteristicNode(characteristic);
                if (charNode != null)
                {
                    charNode.updateHasActiveNotification(true);
                }
                token.ThrowIfCancellationRequested();
            }
            // Cleared only after every restore has passed its check, so a canceled rebuild leaves
            // the snapshot for the next one.
            _charsInSampling = new List<Characteristic>();

            foreach (string serviceUrl in expandedServiceUrls)
            {
                ServiceNode serviceNode = _getServiceNode(serviceUrl);
                if (serviceNode != null)
                {
                    serviceNode.IsExpanded = true;
                }
                token.ThrowIfCancellationRequested();
            }
            // Device nodes are expanded last, whatever the saved service state was.
            expandDeviceNodes();
            Log.Debug("Device tree is updated");
        }

        /// <summary>
        /// Collects from the current top-level nodes; each DeviceNode reports its own subtree.
        /// </summary>
        public List<Characteristic> GetCharacteristicInSampling()
        {
            List<Characteristic> result = new List<Characteristic>();
            foreach (DeviceNode d in _deviceNodes)
            {
                result.AddRange(d.GetCharacteristicInSampling());
            }
            return result;
        }

        /// <summary>
        /// Service URLs that are expanded in the current tree, gathered from each top-level node's
        /// subtree.
        /// </summary>
        public List<string> GetExpandedServiceUrls()
        {
            List<string> result = new List<string>();
            foreach (DeviceNode d in _deviceNodes)
            {
                result.AddRange(d.GetExpandedServiceUrls());
            }
            return result;
        }

        /// <summary>
        /// Counts only wireless, connected devices that are direct children of a top-level
        /// CalsariaConnect node. Devices under a WyblueConnect node are not counted.
        /// </summary>
        public List<CalsariaDevice> GetConnectedBtDevicesOnCalsariaConnect()
        {
            List<CalsariaDevice> result = new List<CalsariaDevice>();
            foreach (DeviceNode d in _deviceNodes)
            {
                if (d.DeviceType == EDeviceType.CalsariaConnect)
                {
                    foreach (ParentNode child in d.Children)
                    {
                        if (child is DeviceNode)
                        {
                            DeviceNode childDevice = child as DeviceNode;
                            bool isWireless = childDevice.Device.Interface.IsWireless;
                            // & evaluates both sides; a child counts only when it is both
                            // connected and wireless.
                            if (childDevice.Device.IsConnected & isWireless)
                            {
                                result.Add(childDevice.Device);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes one node without a full rebuild; runs on the UI thread because it rebinds the
        /// tree.
        /// </summary>
        private void _deviceRemoved(CalsariaDevice device)
        {
            Utils.RunOnUIThread(() =>
            {
                DeviceNode node = _getDeviceNode(device.URL);
                if (node != null)
                {
                    // A device nested under another node is removed from that node's children.
                    if (!_deviceNodes.Remove(node))
                    {
                        foreach (DeviceNode parent in _deviceNodes)
                        {
                            parent.Children.Remove(node);
                        }
                    }
                    // Rebinding is needed because _deviceNodes is a plain list that raises no
                    // change notifications.
                    trvDevices.ItemsSource = null;
                    trvDevices.ItemsSource = _deviceNodes;
                }
            });
        }

        /// <summary>
        /// Matches by URL, checking each top-level node before searching inside it; returns the
        /// first hit or null.
        /// </summary>
        private DeviceNode _getDeviceNode(string url)
        {
            foreach (DeviceNode node in _deviceNodes)
            {
                if (node.Device.URL == url)
                {
                    return node;
                }
                DeviceNode child = node.GetDeviceNode(url);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as the URL overload but matches by DeviceId, for bus events that carry the
        /// device object.
        /// </summary>
        private DeviceNode _getDeviceNode(CalsariaDevice device)
        {
            foreach (DeviceNode node in _deviceNodes)
            {
                if (node.Device.DeviceId == device.DeviceId)
                {
                    return node;
                }
                DeviceNode child = node.GetDeviceNode(device);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// First service node with this URL under any top-level node, or null.
        /// </summary>
        private ServiceNode _getServiceNode(string serviceUrl)
        {
            foreach (DeviceNode node in _deviceNodes)
            {
                ServiceNode serviceNode = node.GetServiceNode(serviceUrl);
                if (serviceNode != null)
                {
                    return serviceNode;
                }
            }
            return null;
        }

        /// <summary>
        /// First node holding the characteristic, or null when no current node does.
        /// </summary>
        public DeviceCharacteristicNode getCharacteristicNode(Characteristic characteristic)
        {
            foreach (DeviceNode node in _deviceNodes)
            {
                DeviceCharacteristicNode charNode = node.getCharacteristicNode(characteristic);
                if (charNode != null)
                {
                    return charNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes a changed value into the matching node on the UI thread; values for devices
        /// without a node are dropped.
        /// </summary>
        private void _wyBus_onCharacteristicChanged(CalsariaDevice device, CalsariaService service, CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            Utils.RunOnUIThread(() =>
            {
                DeviceNode node = _getDeviceNode(device);
                if (node == null)
                {
                    return;
                }
                node.UpdateValue(characteristic, value);
            });
        }

        /// <summary>
        /// ret is only logged; success and failure both hide the blocking panel and request a
        /// rebuild.
        /// </summary>
        private void _wyBus_onConnectDeviceCompleted(CalsariaDevice device, int ret)
        {
            Log.Information($"Connect device has completed with error {ret}");
            blockingProcessPending(false, "");
            updateDeviceTree(null, "device connect completed");
        }

        private void _wyBus_onDisconnectDeviceCompleted(CalsariaDevice device, int ret)
        {
            Log.Information($"Disconnect device has completed with error {ret}");
            blockingProcessPending(false, "");
            updateDeviceTree(null, "device disconnect completed");
        }

        /// <summary>
        /// Starts a scan with the progress panel shown and the tree and buttons disabled; state
        /// events are unhooked so devices found during the scan do not each request a rebuild.
        /// </summary>
        public void SearchDevices(List<CalsariaScanRange> scanRanges)
        {
            Log.Debug("Start searching for devices ...");
            _wyBus.OnDeviceConnectionState -= _wyBus_onDeviceConnectionState;
            btnPanel.IsEnabled = false;
            pnlSearchingPending.Visibility = Visibility.Visible;
            trvDevices.IsEnabled = false;
            prgProgress.Value = 0;
            btnCancel.Content = _cancelButtonText;
            // Hooked for each scan and unhooked in scanComplete, so repeated searches do not stack
            // handlers.
            _wyBus.OnScanCompleted += scanComplete;
            if (scanRanges.Count > 0)
            {
                Task.Run(() =>
                {
                    _wyBus.ScanDevices(scanRanges);
                });
                return;
            }
            // With no ranges no scan runs and the completion path is taken at once with result 0,
            // which also unhooks OnScanCompleted and restores the controls.
            scanComplete(0, null);
        }

        private void _wyBus_onSearchProgressUpdate(int intPercentage)
        {
            Utils.RunOnUIThread(() =>
            {
                prgProgress.Value = intPercentage;
            });
        }

        /// <summary>
        /// Serves both real scans and the empty-range case; the controls are re-enabled and the
        /// host is told before connection-state events are hooked again.
        /// </summary>
        private void scanComplete(int result, object scanCookie)
        {
            _wyBus.OnScanCompleted -= scanComplete;
            Utils.RunOnUIThread(() =>
            {
                Log.Debug($"Device search process has finished with return code {result} ...");
                pnlSearchingPending.Visibility = Visibility.Hidden;
                trvDevices.IsEnabled = true;
                btnPanel.IsEnabled = true;
                GuiFunctions?.SearchDevicesFinished();
                _wyBus.OnDeviceConnectionState += _wyBus_onDeviceConnectionState;
            });
        }

        /// <summary>
        /// Discovered, Connected and Disconnected request a full rebuild; Removed prunes the node
        /// in place; other states are only logged.
        /// </summary>
        private void _wyBus_onDeviceConnectionState(CalsariaDevice device, EDeviceConnectionState connectionState, EDeviceConnectionState prevConnectionState)
        {
            Log.Debug($"device connection state received: {device}-> {connectionState}");
            if (connectionState == EDeviceConnectionState.Discovered)
            {
                updateDeviceTree(device, "new device " + device.SerialNumber + " discovered");
                return;
            }
            if (connectionState == EDeviceConnectionState.Connected || connectionState == EDeviceConnectionState.Disconnected)
            {
                updateDeviceTree(device, "connection state " + device.SerialNumber + " connected/disconnected");
                return;
            }
            if (connectionState == EDeviceConnectionState.Removed)
            {
                _deviceRemoved(device);
            }
        }

        /// <summary>
        /// Asks the bus to cancel its pending command; the caption change is only feedback and is
        /// reset at the next search.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _wyBus.CancelPendingCommand();
            Utils.RunOnUIThread(() =>
            {
                btnCancel.Content = "canceling ...";
            });
        }

        /// <summary>
        /// Stops value updates to the tree and turns later refresh requests into no-ops before
        /// handing over to the host.
        /// </summary>
        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            _wyBus.OnCharacteristicChanged -= _wyBus_onCharacteristicChanged;
            _closing = true;
            GuiFunctions?.Exit();
        }

        private void BtnValueView_Click(object sender, RoutedEventArgs e)
        {
            GuiFunctions?.SamplingSelection();
        }

        private void BtnFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                GuiFunctions?.FirmwareUpdate(SelectedDevice, _selectedFirmware);
            }
        }

        private void BtnSetNewAddress_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                GuiFunctions?.WyBusAddress(SelectedDevice);
            }
        }

        /// <summary>
        /// Resets every selection-dependent control first, then enables what the new selection
        /// allows; a selection that is not a device node leaves connect disabled.
        /// </summary>
        private void TrvDevices_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedDevice = null;
            btnFirmwareUpdate.IsEnabled = false;
            btnSetNewAddress.IsEnabled = false;
            btnZeromatic.IsEnabled = false;
            HidePushInfo();

            _selectedCharacteristicNode = e.NewValue as DeviceCharacteristicNode;
            updateNotificationButtonState();

            DeviceNode deviceNode = e.NewValue as DeviceNode;
            if (deviceNode == null)
            {
                setConnectable(false);
                return;
            }
            CalsariaDevice device = deviceNode.Device;
            SelectedDevice = device;
            // A device with a parent never gets the connect button.
            if (device.ParentDevice != null)
            {
                setConnectable(false);
            }
            else if (device.Interface.IsWireless && device.DeviceType != EDeviceType.CalsariaConnect && device.DeviceType != EDeviceType.WyblueConnect)
            {
                // The button is enabled; Discovered or Disconnected shows Connect, any other
                // state, such as Connected, shows Disconnect.
                setConnectable(true, device.DeviceConnectionState == EDeviceConnectionState.Discovered || device.DeviceConnectionState == EDeviceConnectionState.Disconnected);
            }
            else
            {
                setConnectable(false);
            }

            if (device.HasFeature(EDeviceFeature.SetAddress) && device.IsConnected)
            {
                btnSetNewAddress.IsEnabled = true;
            }
            // Under a WyBusHub parent the address button is always enabled and the Zeromatic
            // button stays off; elsewhere Zeromatic follows the device type.
            if (device.ParentDevice != null && device.ParentDevice.DeviceType == EDeviceType.WyBusHub)
            {
                btnSetNewAddress.IsEnabled = true;
            }
            else
            {
                btnZeromatic.IsEnabled = device.DeviceType == EDeviceType.Zerotronic || device.DeviceType == EDeviceType.ZerotronicBt;
            }

            // Empty for BlueLevel devices below MIN_BLUELEVEL_VERSION; otherwise newest first.
            SelectedDeviceFirmware = getFirmwareForDevice(device);
            // Same old-firmware test as in getFirmwareForDevice, skipping Discovered and
            // Connecting devices; a match shows a notice and leaves the firmware button disabled.
            if (device.DeviceType == EDeviceType.BlueLevel
                && device.DeviceConnectionState != EDeviceConnectionState.Discovered
                && device.DeviceConnectionState != EDeviceConnectionState.Connecting
                && Version.Parse(device.FirmwareVersion.ToString()) < new Version(MIN_BLUELEVEL_VERSION))
            {
                SetPushInfo($"Attention: The device {device.SerialNumber} is running an old firmware version ({device.FirmwareVersion}) and can not be updated with the garbeLio. For firmware updates ship it to  CALSARIA AG. Please contact a sales agent.");
                return;
            }

            // With any candidate the button follows the advanced setting; when the first, newest
            // entry is newer than the device's firmware it is enabled anyway and announced.
            if (SelectedDeviceFirmware.Count() > 0)
            {
                btnFirmwareUpdate.IsEnabled = garbeLioWindow.Settings.AdvancedEnabled;
                CalsariaFirmware latestFirmware = SelectedDeviceFirmware.First();
                if (latestFirmware.Version.IsNewerThan(device.FirmwareVersion))
                {
                    SetPushInfo("New version Available! Version " + latestFirmware.Version.ToString());
                    btnFirmwareUpdate.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Returns the firmware the device accepts, sorted by Version.Number descending so First()
        /// is the newest; old BlueLevel devices get an empty list.
        /// </summary>
        private List<CalsariaFirmware> getFirmwareForDevice(CalsariaDevice dev)
        {
            if (dev.DeviceType == EDeviceType.BlueLevel
                && dev.DeviceConnectionState != EDeviceConnectionState.Discovered
                && dev.DeviceConnectionState != EDeviceConnectionState.Connecting
                && Version.Parse(dev.FirmwareVersion.ToString()) < new Version(MIN_BLUELEVEL_VERSION))
            {
                return new List<CalsariaFirmware>();
            }
            return _firmwareList
                .Where(fw => dev.IsFirmwareUpdateable(fw))
                .OrderByDescending(fw => fw.Version.Number)
                .ToList();
        }

        private void menuUpdate_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                DeviceCharacteristicNode charNode = menuItem.DataContext as DeviceCharacteristicNode;
                if (charNode != null)
                {
                    // The owning device gets a Connect call before the Read is issued.
                    charNode.Characteristic.CharacteristicObj.Service.Device.Connect();
                    charNode.Read();
                }
            }
        }

        /// <summary>
        /// Toggles one characteristic; the value-view button is then enabled when at least one
        /// characteristic in the tree is in sampling.
        /// </summary>
        private void menuEnableNotification_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                DeviceCharacteristicNode charNode = menuItem.DataContext as DeviceCharacteristicNode;
                if (charNode != null)
                {
                    charNode.HasActiveNotification = !charNode.HasActiveNotification;
                }
            }
            btnValueView.IsEnabled = GetCharacteristicInSampling().Count > 0;
        }

        /// <summary>
        /// Same toggle for a whole service node; how it reaches its characteristics is up to
        /// ServiceNode.
        /// </summary>
        private void menuEnableNotificationService_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                ServiceNode serviceNode = menuItem.DataContext as ServiceNode;
                if (serviceNode != null)
                {
                    serviceNode.HasActiveNotification = !serviceNode.HasActiveNotification;
                }
            }
            btnValueView.IsEnabled = GetCharacteristicInSampling().Count > 0;
        }

        /// <summary>
        /// Only for connected devices; the tree and buttons stay blocked until the log window calls
        /// back from Open.
        /// </summary>
        private void menuShowLog_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                DeviceNode deviceNode = menuItem.DataContext as DeviceNode;
                if (deviceNode != null)
                {
                    if (!deviceNode.Device.IsConnected)
                    {
                        return;
                    }
                    blockingProcessPending(true, "Open debug log window " + deviceNode.Device.SerialNumber + " ...");
                    LogMessageWindow logWindow = new LogMessageWindow(_wyBus, deviceNode.Device);
                    logWindow.Open(() =>
                    {
                        blockingProcessPending(false, "");
                    });
                }
            }
        }

        /// <summary>
        /// Opens an input panel only for writable characteristics: blob and large-buffer types get
        /// the buffer panel, the rest the plain one. Any message the panel returns is shown as push
        /// info, whatever ok is.
        /// </summary>
        private void showSetValueDialog(object sender)
        {
            DeviceCharacteristicNode charNode = sender as DeviceCharacteristicNode;
            if (charNode == null)
            {
                return;
            }
            var permission = charNode.Characteristic.CharacteristicObj.Permission;
            if (permission == ECharacteristicPermission.Write || permission == ECharacteristicPermission.ReadWrite)
            {
                CalsariaCharacteristicBase characteristic = charNode.Characteristic.CharacteristicObj;
                if (characteristic.CharacteristicType == ECharacteristicType.CHARACTERISTIC_TYPE_BLOB || characteristic.CharacteristicType == ECharacteristicType.LargeBuffer)
                {
                    pnlEnterBufferValue.Show(charNode, (ok, msg) =>
                    {
                        if (msg != null)
                        {
                            SetPushInfo(msg);
                        }
                    });
                    return;
                }
                pnlEnterValue.Show(charNode, (ok, msg) =>
                {
                    if (msg != null)
                    {
                        SetPushInfo(msg);
                    }
                });
            }
        }

        private void menuSetValue_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                showSetValueDialog(menuItem.DataContext);
            }
        }

        private void menuInfo_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                // The clicked item is passed as ParentNode; a data context of another type arrives
                // as null.
                pnlShowInfo.Show(menuItem.DataContext as ParentNode, null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HidePushInfo();
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            GuiFunctions?.Info();
        }

        private void BtnListDevices_Click(object sender, RoutedEventArgs e)
        {
            GuiFunctions?.SearchDevices();
        }

        private void btnZeromatic_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedDevice != null)
            {
                GuiFunctions?.ZeromaticConfig();
            }
        }

        /// <summary>
        /// Opens the manual through the shell's default handler; a failure to start it is ignored.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "https://www.vendor.example/manuals/Manual%20garbeLio.PDF";
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A double-click on a characteristic name toggles sampling, only when sampling is allowed;
        /// the button states are refreshed either way.
        /// </summary>
        private void charNodeNameMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                DeviceCharacteristicNode charNode = (sender as TextBlock).DataContext as DeviceCharacteristicNode;
                if (charNode != null && charNode.IsSamplingAllowed == true)
                {
                    charNode.HasActiveNotification = !charNode.HasActiveNotification;
                }
                btnValueView.IsEnabled = GetCharacteristicInSampling().Count > 0;
                updateNotificationButtonState();
            }
        }

        /// <summary>
        /// A double-click on a value opens the same edit panel as the context menu.
        /// </summary>
        private void charNodeValueMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                TextBlock textBlock = sender as TextBlock;
                if (textBlock != null)
                {
                    showSetValueDialog(textBlock.DataContext);
                }
            }
        }

        /// <summary>
        /// Shows or hides the blocking panel and disables the tree and button panel while it is up;
        /// marshaled so the bus completion handlers can call it.
        /// </summary>
        private void blockingProcessPending(bool isPending, string txt = "")
        {
            Utils.RunOnUIThread(() =>
            {
                pnlConnectPending.Visibility = isPending ? Visibility.Visible : Visibility.Hidden;
                trvDevices.IsEnabled = !isPending;
                btnPanel.IsEnabled = !isPending;
                txtConnectingDevice.Content = txt;
            });
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            connectDisconnect(sender);
        }

        /// <summary>
        /// Same toggle as the context menu, applied to the characteristic selected in the tree.
        /// </summary>
        private void btnNotification_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedCharacteristicNode != null)
            {
                _selectedCharacteristicNode.HasActiveNotification = !_selectedCharacteristicNode.HasActiveNotification;
            }
            btnValueView.IsEnabled = GetCharacteristicInSampling().Count > 0;
            updateNotificationButtonState();
        }

        /// <summary>
        /// Acts on the tree selection, not on sender, so toolbar and context menu share it.
        /// Connected devices are disconnected, Discovered or Disconnected ones connected, other
        /// states such as Connecting do nothing. The bus call runs on the thread pool and the
        /// blocking panel stays up until the matching completion event.
        /// </summary>
        private void connectDisconnect(object sender)
        {
            DeviceNode deviceNode = trvDevices.SelectedItem as DeviceNode;
            if (deviceNode == null || deviceNode.Device == null)
            {
                return;
            }
            if (deviceNode.Device.DeviceConnectionState == EDeviceConnectionState.Connected)
            {
                Log.Information($"Disconnect device {deviceNode.Device}");
                Task.Run(() =>
                {
                    deviceNode.Device.Disconnect();
                });
                blockingProcessPending(true, "Disconnect device " + deviceNode.Device.SerialNumber + " ...");
                // The node's sampling flags are cleared at once, before the disconnect completes.
                deviceNode.ResetCharacteristicsInSampling();
                return;
            }
            if (deviceNode.Device.DeviceConnectionState == EDeviceConnectionState.Discovered || deviceNode.Device.DeviceConnectionState == EDeviceConnectionState.Disconnected)
            {
                bool isBtDevice = deviceNode.Device.Interface.IsWireless;
                // The limit counts only devices under a CalsariaConnect node. With 6 such devices
                // connected, a seventh wireless device is refused.
                int btConnections = GetConnectedBtDevicesOnCalsariaConnect().Count;
                Log.Debug($"Connect to device {deviceNode.Device.SerialNumber}, is BT device {isBtDevice}, current bt connections {btConnections}");
                // Wired devices skip the limit.
                if (isBtDevice && btConnections >= MAX_CONCURRENT_BT_CONNECTIONS)
                {
                    SetPushInfo($"It is not possible to connect more than {MAX_CONCURRENT_BT_CONNECTIONS} bluetooth devices at the same time.");
                    return;
                }
                Log.Information($"Connect to device {deviceNode.Device}");
                Task.Run(() =>
                {
                    deviceNode.Device.Connect();
                });
                blockingProcessPending(true, "Connecting to device " + deviceNode.Device.SerialNumber + " ...");
            }
        }

        /// <summary>
        /// Applies the selected inclination and temperature units to every top-level node; the
        /// rebuild also calls it so new nodes show the current units.
        /// </summary>
        protected override void onUnitChanged()
        {
            foreach (DeviceNode node in _deviceNodes)
            {
                node.setSelectedUnit(SelectedUnitInclination, SelectedUnitTemperature);
            }
        }

        /// <summary>
        /// Starts the refresh worker, which then serves any request posted earlier, such as the
        /// constructor's.
        /// </summary>
        private void pnlDevicesView_Loaded(object sender, RoutedEventArgs e)
        {
            _activeRefreshTask = Task.Run(() =>
            {
                __updateDeviceWorker();
            });
        }

        private void onMenuConnectDisconnect_Click(object sender, RoutedEventArgs e)
        {
            connectDisconnect(sender);
        }

        /// <summary>
        /// Mirrors the toolbar connect button in the menu item named menuConnectDisconnect, so both
        /// offer the action for the same selections.
        /// </summary>
        private void StackPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu contextMenu = (sender as StackPanel)?.ContextMenu;
            if (contextMenu == null)
            {
                return;
            }
            MenuItem connectItem = contextMenu.Items.OfType<MenuItem>().FirstOrDefault(mi => mi.Name == "menuConnectDisconnect");
            if (connectItem != null)
            {
                connectItem.IsEnabled = btnConnect.IsEnabled;
            }
        }
    }
}
