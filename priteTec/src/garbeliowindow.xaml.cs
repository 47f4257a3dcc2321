/*
 * Hosts a wizard-style main window that brings up a WyBus instance, loads firmware files in the
 * background and walks the user from interface and protocol selection through a device search to
 * the device list. Every screen change goes through SetState, which hands the work to
 * Utils.RunOnUIThread and replaces the single view in pnlView with a page wrapped in a View that
 * carries the next, back and cancel handlers. Startup either builds its own WyBus on a worker
 * thread or adopts one passed in; both paths meet in wyBusInitialized. Firmware updates and
 * address changes run as tasks and then return to the device list. On close, the window waits for
 * the loader, stops sampling and disconnects wireless devices.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;
using MelviRia;
using Calsaria.WyBus;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace priteTec
{
    public partial class garbeLioWindow
    {
        /// <summary>
        /// Combined with the file version and the Settings flags to build the window title in
        /// Initialize.
        /// </summary>
        private string _applicationName = "priteTec";
        /// <summary>
        /// Holds only a relative default name until Initialize turns it into a full path under the
        /// common application data folder. Settings.FirmwareFilesFolder can then replace it.
        /// </summary>
        private string _firmwareFilesFolder = @"\firmware";
        private string _applicationVersion = "";
        /// <summary>
        /// Filled from the interface page in nextInInterface and passed to the protocol page.
        /// </summary>
        private List<CalsariaInterface> _selectedInterfaces = new List<CalsariaInterface>();
        /// <summary>
        /// The ranges handed to DevicesView.SearchDevices. They come from the protocol page, or
        /// from nextInInterface when no protocol applies.
        /// </summary>
        private List<CalsariaScanRange> _scanRanges = new List<CalsariaScanRange>();
        /// <summary>
        /// A set, so several interfaces that allow the same protocol contribute it only once.
        /// </summary>
        private HashSet<SelectProtocol.EProtocolSelection> _protocolSelection = new HashSet<SelectProtocol.EProtocolSelection>();
        /// <summary>
        /// Filled by the background loader while the wizard is already running. The same list
        /// object is given to DevicesView when that page is first created.
        /// </summary>
        private List<CalsariaFirmware> _firmwareList = new List<CalsariaFirmware>();

        // Viewmodes for sampling channels
        public enum EViewMode
        {
            ValueView,
            TreeView
        };

        /// <summary>
        /// Static, so it is shared by every window instance. It is assigned in Initialize before
        /// any other member reads it.
        /// </summary>
        public static garbeLioSettings Settings;
        /// <summary>
        /// Wizard steps. Each value maps to one case in SetState, which builds or reuses the page
        /// for that step.
        /// </summary>
        private enum EState
        {
            Init,
            SelectInterface,
            SelectProtocol,
            SearchDevices,
            DevicesView,
            ValueView,
            FirmwareUpdateInfo,
            FirmwareUpdate,
            ChangeWyBusAddress,
            ZeromaticConifg
        };

        /// <summary>
        /// Only changed inside the SetState callback, and only used there and in its log line.
        /// </summary>
        private EState _state = EState.Init;
        private Calsaria.WyBus.WyBus _wyBus;
        /// <summary>
        /// Set by OnWindowClosing and polled by the firmware loader task between files.
        /// </summary>
        private bool _closing = false;
        /// <summary>
        /// Kept so OnWindowClosing can wait for the loader to finish before tearing down.
        /// </summary>
        private Task _fwLoadTask = null;
        private string _strIniFile = "";

        /// <summary>
        /// Created once by createDevicesView and reused afterwards, so it stays null until the
        /// first search or device view. Several states read its SelectedDevice and assume it
        /// exists.
        /// </summary>
        private DevicesView _pageDevices = null;
        /// <summary>
        /// Shared by the Init and FirmwareUpdate states. The firmware progress handler also writes
        /// to it.
        /// </summary>
        private Busy _pageBusy = null;
        private delegate void ProgressDelegate(int progress);

        public garbeLioWindow()
        {
            // The closing handler is attached before InitializeComponent runs.
            Closing += OnWindowClosing;

            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the window is used. It resolves paths, sets the title and then
        /// starts the WyBus, either on a new thread or directly when an instance is supplied.
        /// </summary>
        public void Initialize(garbeLioSettings settings, Calsaria.WyBus.WyBus wyBusInstance)
        {
            Width = 850;
            Height = 700;

            Settings = settings;

            // Creates a WPF Application object when the window is hosted without one. The
            // constructor registers itself as Application.Current.
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application();
            }
            _pageBusy = new Busy("");
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            _applicationVersion = version.FileVersion;

            // define the path to the firmware release
            _firmwareFilesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", version.ProductName,  _firmwareFilesFolder.TrimStart('\\'));
            //wyBus ini directory
            string iniDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calsaria", version.ProductName, "config");
            try
            {
                // CreateDirectory does nothing if the folder already exists. If it fails,
                // _strIniFile stays empty and that empty value is passed to WyBusConfig.iniFile.
                Directory.CreateDirectory(iniDir);
                _strIniFile = Path.Combine(iniDir, "wyBus.ini");
            }
            catch (Exception ex)
            {
                _strIniFile = "";
                Log.Error("Create config directory failed. {0}", ex.Message);
            }

            Title = _applicationName + "  " + _applicationVersion + (Settings.AdvancedEnabled ? " (Advanced)" : "");
            Title = Title + (Settings.TunneledWyDcpEnabled ? " + tunneled WyDCP" : "");

            // A configured folder replaces the computed default completely; the two are not
            // merged.
            if (Settings.FirmwareFilesFolder != null)
            {
                _firmwareFilesFolder= Settings.FirmwareFilesFolder;
                Log.Information($"Default firmware file filder is updated to: <{_firmwareFilesFolder}>");
            }

            if (wyBusInstance == null)
            {
                // we will call initWyBus and load of firmware file async.
                var config = new WyBusConfig();
                config.instanceName = "garbeLio";
                config.iniFile = _strIniFile;
                // Forwards WyBus log messages to Serilog. Any ELogLevel value not listed below
                // keeps the Information default.
                config.onLogMessage = (ELogLevel lv, string message) =>
                {
                    LogEventLevel level = LogEventLevel.Information;
                    switch (lv)
                    {
                        case ELogLevel.Verbose:
                            level = LogEventLevel.Verbose;
                            break;
                        case ELogLevel.Debug:
                            level = LogEventLevel.Debug;
                            break;
                        case ELogLevel.Information:
                            level = LogEventLevel.Information;
                            break;
                        case ELogLevel.Warning:
                            level = LogEventLevel.Warning;
                            break;
                        case ELogLevel.Error:
                            level = LogEventLevel.Error;
                            break;
                    }
                    Serilog.Log.Logger.Write(level, message);
                };

                // WyBus construction runs on its own thread. Meanwhile SetState(Init) shows the
                // busy page; __initWyBus then continues through wyBusInitialized.
                Thread procInitWyBus = new Thread(() => __initWyBus(config));
                procInitWyBus.Start();

                SetState(EState.Init);
            }
            else
            {
                // A supplied instance skips the busy screen and goes straight to firmware loading
                // and interface selection.
                _wyBus = wyBusInstance;
                wyBusInitialized();
            }
        }

        /// <summary>
        /// Recursively reads every *.wyf file below fwPath into _firmwareList. It returns false
        /// when the folder is missing or the window starts closing, and true otherwise, even if no
        /// file loaded.
        /// </summary>
        private bool loadFwFolder(string fwPath)
        {
            if (!Directory.Exists(fwPath))
            {
                return false;
            }

            Log.Information("Loading firmware files from directory: " + fwPath);
            var files = Directory.GetFiles(fwPath, "*.wyf", SearchOption.AllDirectories);
            foreach (var f in files)
            {
                // The flag is checked before each file, so a close stops the loader after the
                // current file. OnWindowClosing's Wait therefore does not block for the whole
                // folder.
                if (_closing)
                    return false;

                // A bad or unreadable file is logged and skipped, so the remaining files still
                // load. Exception types not named below are not caught here.
                try // reading could raise an IOException and loading a CalsariaException (for example fw-file is invalid
                {
                    string json = File.ReadAllText(f);
                    var fw = _wyBus.LoadFirmwareBuffer(json);
                    _firmwareList.Add(fw);

                    Log.Information(
                        $"Device firmware {Path.GetFileName(f)} loaded. Device: {fw.DeviceType}, Version: {fw.Version.ToString()}");
                }
                catch (CalsariaException e)
                {
                    Log.Error("Load firmware {0} faile with error {1}", f, e.ErrorCode);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Log.Error("Read firmware {0} failed with error {1}", f, e.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs inside _fwLoadTask. Success is logged only when loadFwFolder returns true.
        /// </summary>
        public void loadFirmwareFiles()
        {
            Log.Information("Loading firmware: " + _firmwareFilesFolder);

            if (loadFwFolder(_firmwareFilesFolder))
            {
                Log.Information("Firmware from folder " + _firmwareFilesFolder + " loaded");
            }
        }

        private void setStatusInfo(string info)
        {
            lblStatus.Content = info;
        }

        /// <summary>
        /// Wraps pg in a new View with the navigation handlers and makes it the only child of
        /// pnlView. A null handler is passed through for steps that offer no such action.
        /// </summary>
        private void SetWizardView(ViewBase pg, string infoText, ViewBase.onNextClick onNext, ViewBase.onBackClick onBack,
                              ViewBase.onCancelClick onCancel, bool unitSelectionAvailable)
        {
            Log.Information($"SetWizardView: {infoText}", onNext, onBack, onCancel);
            var view = new View(pg, onNext, onBack, onCancel, unitSelectionAvailable);
            DockPanel.SetDock(view, Dock.Top);
            pnlView.Children.Clear();
            pnlView.Children.Add(view);

            setStatusInfo(infoText);
        }


        /// <summary>
        /// The interface step is shown only when at least one RS485 or wireless interface exists.
        /// Otherwise the wizard goes straight to the device list without a search.
        /// </summary>
        private void setInterfaceSelection()
        {
            if (_wyBus.Interfaces.Any(x => x.IsRs485 || x.IsWireless))
            {
                SetState(EState.SelectInterface);
            }
            else
            {
                SetState(EState.DevicesView);
            }
        }

        /// <summary>
        /// Next handler of the interface page. It turns the chosen interfaces into the protocol
        /// choices offered by the protocol page.
        /// </summary>
        private void nextInInterface(SelectInterfaces pageSelectInterfaces)
        {
            _selectedInterfaces = pageSelectInterfaces.SelectedInterfaces;
            // Choosing nothing skips scanning and shows the device list.
            if (_selectedInterfaces.Count == 0)
            {
                SetState(EState.DevicesView);
                return;
            }

            _protocolSelection.Clear();
            // Each port type adds its protocols to the set. PORT_USB adds only Std, the other
            // listed types add Ext and Std, and unlisted types add nothing. For example, one USB
            // and one TCP/IP interface give {Std, Ext}.
            foreach (var itf in _selectedInterfaces)
            {
                switch (itf.InterfaceType)
                {
                    case EPortType.PORT_SERIAL_BASE:
                    case EPortType.PORT_SERIAL_IRDA:
                    case EPortType.PORT_SERIAL_HEADSET_USB:
                    case EPortType.PORT_SERIAL_INTEGRATED:
                    case EPortType.PORT_SERIAL_GENERIC:
                    case EPortType.PORT_WYOPTOUSB:
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Ext);
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Std);
                        break;

                    case EPortType.PORT_USB:
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Std);
                        break;
                    case EPortType.PORT_HID_HEADSET:
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Ext);
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Std);
                        break;

                    case EPortType.PORT_TCPIP:
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Ext);
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Std);
                        break;

                    case EPortType.PORT_BLUETOOTH_MOBILE_APP:
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Ext);
                        _protocolSelection.Add(SelectProtocol.EProtocolSelection.Std);
                        break;
                }
            }
            // With no protocol from any port type, each wireless interface gets one BLE and one
            // Bluetooth scan range instead. Non-wireless interfaces add no range.
            if (_protocolSelection.Count == 0)
            {
                // SelectScanRange
                _scanRanges.Clear();
                foreach (var iff in _selectedInterfaces)
                {
                    if (iff.IsWireless)
                    {
                        _scanRanges.Add(new CalsariaScanRangeBle(iff));
                        _scanRanges.Add(new CalsariaScanRangeBT(iff));
                    }
                }
            }
            // Reached in both cases. SetState then decides whether the protocol page is shown.
            SetState(EState.SelectProtocol);
        }

        /// <summary>
        /// Next handler of the protocol page. The page's scan ranges replace _scanRanges; an empty
        /// result means no search and goes to the device list.
        /// </summary>
        private void nextSearchDevices(SelectProtocol pageSelectProtocol)
        {

            _scanRanges = pageSelectProtocol.GetScanRanges();
            if (_scanRanges.Count == 0)
            {
                SetState(EState.DevicesView);
                return;
            }
            SetState(EState.SearchDevices);
        }

        /// <summary>
        /// Builds the device page once and wires its buttons to wizard states. Later calls only
        /// clear SelectedDevice so a new search or return starts without a selection.
        /// </summary>
        private void createDevicesView()
        {
            if (_pageDevices == null)
            {
                // Call BACK!
                var functions = new GuiFunctions();
                functions._valueView = (() =>
                {
                    SetState(EState.ValueView);
                });
                // The callback's arguments are ignored. The firmware step reads the device and
                // firmware from _pageDevices instead.
                functions._firmwareUpdate = ((_, _) => {
                    SetState(EState.FirmwareUpdateInfo);
                });
                functions._wyBusAddress = (_) =>
                {
                    SetState(EState.ChangeWyBusAddress);
                };
                functions._info = () =>
                {
                    ShowAbout();
                };
                functions._exit = () =>
                {
                    Close();
                };

                // suche nach neuen devices
                functions._searchDevices = () =>
                {
                    setInterfaceSelection();
                };
                functions._searchDevicesFinished = () =>
                    {
                        SetState(EState.DevicesView);
                    };
                functions._zeromaticConfig = () =>
                {
                    SetState(EState.ZeromaticConifg);
                };

                // Leads to the same state as _valueView above.
                functions._samplingSelection = () =>
                {
                    SetState(EState.ValueView);
                };

                _pageDevices = new DevicesView(_wyBus, _firmwareList);
                _pageDevices.GuiFunctions = functions;
                return;
            }
            _pageDevices.SelectedDevice = null;
        }

        /// <summary>
        /// Switches the wizard to newState inside Utils.RunOnUIThread. Callers include worker
        /// threads, such as the firmware update and address change tasks.
        /// </summary>
        private void SetState(EState newState)
        {
            Utils.RunOnUIThread(() =>
            {
                Log.Information($"SetState: {_state} -> {newState}");

                _state = newState;
                switch (_state)
                {
                    case EState.Init:
                        _pageBusy.setInfo("Initialize WyBus ...");
                        SetWizardView(_pageBusy, "Inizialize ...", null, null, null, false);

                        break;

                    // The back button appears only when a device page already exists. On the first
                    // pass after startup there is nothing to go back to.
                    case EState.SelectInterface:
                        var pageSelectInterfaces = new SelectInterfaces(_wyBus);
                        SetWizardView(pageSelectInterfaces,
                            "Select interface(s) to scan",
                            () => { nextInInterface(pageSelectInterfaces); },
                            (_pageDevices != null) ? () => SetState(EState.DevicesView) : null,
                            null, 
                            false);
                        break;

                    case EState.SelectProtocol:
                        var pageSelectProtocol = new SelectProtocol(_wyBus, _selectedInterfaces, _protocolSelection);
                        // Without an RS485 interface there is no protocol to choose. The state
                        // falls through to SearchDevices and uses the _scanRanges left by
                        // nextInInterface.
                        if (pageSelectProtocol.HasRs485InterfaceSelected())
                        {
                            SetWizardView(pageSelectProtocol,
                           "Select protocol to scan",
                           () => { nextSearchDevices(pageSelectProtocol); },
                           () => { setInterfaceSelection(); },
                           null,
                           false);
                        }
                        else
                        {
                            SetState(EState.SearchDevices);
                        }

                        break;

                    case EState.SearchDevices:
                        // The device page itself shows the search progress and results, so it is
                        // created or reset before SearchDevices starts.
                        createDevicesView();

                        SetWizardView(_pageDevices,
                                              "Searching Devices",
                                              null,
                                              null,
                                              null,
                                              false);
                        _pageDevices.SearchDevices(_scanRanges);
                        break;

                    case EState.DevicesView:
                        createDevicesView();
                        SetWizardView(_pageDevices,
                                              "Devices",
                                              null,
                                              null,
                                              null,
                                              true);
                        break;

                    case EState.ValueView:
                        // Shows the characteristics that the device page reports as sampling.
                        var pageValueView = new ValueView(_wyBus, _pageDevices.GetCharacteristicInSampling());
                        SetWizardView(pageValueView,
                                              "Show sampled values ...",
                                              null,
                                              () => SetState(EState.DevicesView),
                                              null,
                                              true);

                        break;

                    // Next sets FirmwareUpdate first so the busy page is up, then starts the
                    // update task. The task later switches back to DevicesView. Back and cancel
                    // leave without updating.
                    case EState.FirmwareUpdateInfo:
                        var pageFwView = new firmwareUpdateView(_wyBus, _pageDevices.SelectedDevice, _pageDevices.SelectedDeviceFirmware);
                        SetWizardView(pageFwView,
                                              "Firmware update",
                                              () => { SetState(EState.FirmwareUpdate);    // NEXT
                                                startFwUpdate(_pageDevices.SelectedDevice, pageFwView.SelectedFirmware); },
                                              () => { SetState(EState.DevicesView); },   // BACK
                                              () => { SetState(EState.DevicesView); },   // CANCEL
                                              false);
                        break;

                    case EState.FirmwareUpdate:
                        _pageBusy.setInfo("Updating Firmware ...");
                        // Clears any progress text left from an earlier use of the shared busy
                        // page.
                        _pageBusy.setProgressText("");
                        SetWizardView(_pageBusy, "Updating Firmware ...", null, null, null, false);
                        break;

                    case EState.ChangeWyBusAddress:
                        var pageChngWyBusAddress = new ChangeWyBusAddress(_wyBus, _pageDevices.SelectedDevice);
                        // Next shows the device list at once and runs the address write in the
                        // background. That task sets DevicesView again once it finishes.
                        SetWizardView(pageChngWyBusAddress,
                                                "Change WyBus-Address",
                                                () => { SetState(EState.DevicesView);   // next  
                                                    startChangeWyBusAddress(pageChngWyBusAddress.SelectedDevice, pageChngWyBusAddress.NewAddress); },
                                                () => { SetState(EState.DevicesView); },   // back
                                                () => { SetState(EState.DevicesView); },   // cancel
                                                false);
                        break;

                    case EState.ZeromaticConifg:
                        var pageZeromaticConfig = new ZeromaticConfig(_wyBus, _pageDevices.SelectedDevice);
                        SetWizardView(pageZeromaticConfig,
                                               "ZEROMATIC Configuration",
                                                null,
                                                () => { SetState(EState.DevicesView); },   // back  
                                                null,
                                                false);
                        break;
                }
            });
        }

        /// <summary>
        /// Runs on the thread started in Initialize. The busy page is updated and its buttons
        /// disabled before the WyBus constructor runs.
        /// </summary>
        private void __initWyBus(WyBusConfig config)
        {
            _pageBusy.setProgress(1);
            _pageBusy.SetButtonsEnable(false, false, false, false);

            _wyBus = new Calsaria.WyBus.WyBus(config);
            wyBusInitialized();
        }

        /// <summary>
        /// Common continuation of both startup paths. Firmware loading starts as a task and is not
        /// awaited, so interface selection may appear before all files are in _firmwareList.
        /// </summary>
        private void wyBusInitialized()
        {
            _pageBusy.setInfo("Loading firmware files...");
            _fwLoadTask = Task.Run(() => loadFirmwareFiles());

            setInterfaceSelection();

            // Forwards every key-press trigger to each View currently in pnlView. Exceptions from
            // the views are logged rather than left to escape the handler.
            _wyBus.OnKeyPressed += (ClrCalsariaTriggerMessage msg) =>
            {
                Utils.RunOnUIThread(() =>
                {
                    try
                    {
                        foreach (var c in pnlView.Children)
                        {
                            (c as View)?.triggerReceived();
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception in trigger handler! " + e.Message +"\n" + e.ToString());
                    }
                });
            };
        }

     
        private void startFwUpdate(CalsariaDevice device, CalsariaFirmware fw)
        {
            // Runs the update off the calling thread so the busy page can keep receiving progress.
            Task.Run(() => __startFwUpdate(device, fw));
        }

        private void __startFwUpdate(CalsariaDevice device, CalsariaFirmware fw)
        {
            // The progress handler is attached only for the duration of this update and removed
            // after it returns or a CalsariaExceptionBase is caught. Other exception types are not
            // caught here.
            _wyBus.OnProgressUpdate += _wyBus_onWyBusFwUpdateProgress;
            try
            {
                _wyBus.FirmwareUpdate(device, fw);
                _pageDevices.SetPushInfo("Firmware update successfully done");
            }
            catch (CalsariaExceptionBase)
            {
                _pageDevices.SetPushInfo($"Firmware update has FAILED. Please close calsariaSOFT3 and start again");
            }
            _wyBus.OnProgressUpdate -= _wyBus_onWyBusFwUpdateProgress;
            // The device list comes back whether the update succeeded or threw a
            // CalsariaExceptionBase.
            SetState(EState.DevicesView);
        }

        /// <summary>
        /// Receives progress values from WyBus during an update and passes each one to the busy
        /// page through Utils.RunOnUIThread.
        /// </summary>
        private void _wyBus_onWyBusFwUpdateProgress(int progress)
        {
            Utils.RunOnUIThread(() =>
            {
                // prevent race condition
                if (_pageBusy != null)
                    _pageBusy.setProgress(progress);
            });
        }

        private delegate void AsynchFirmwareUpdateDelegate();
        private delegate void AsynchStartSamplingDelegate();
        private delegate void AsynchStopSamplingDelegate();

        private delegate void AsynchInitDelegate();
        private delegate void AsynchloadFirmwareArchiveDelegate();
        
        private delegate void AsynchChangeWyBusAddressDelegate(CalsariaDevice selectedDevice, int newAddress);

        /// <summary>
        /// Runs the write as a task. The caller has already switched to DevicesView.
        /// </summary>
        private void startChangeWyBusAddress(CalsariaDevice selectedDevice, int newWyBusAddress)
        {
            Task.Run(() => __startChangeWyBusAddress(selectedDevice,  newWyBusAddress));
        }

        private void __startChangeWyBusAddress(CalsariaDevice selectedDevice, int newWyBusAddress)
        {
            // A disconnected device only gets a message. The method returns before the final
            // SetState, and the view is already DevicesView from the next handler.
            if (!selectedDevice.IsConnected)
            {
                _pageDevices.SetPushInfo("ERROR: Change wyBus Address failed. Device " +selectedDevice.SerialNumber +" not connected!");
                return;
            }

            try
            {
                bool written = false;
                var channel = selectedDevice.GetDeviceService();
                if (channel != null)
                {
                    // The address is written only when the device service exists and index 11 is a
                    // CalsariaCharacteristicUint8.
                    CalsariaCharacteristicUint8? chr = channel.GetCharacteristicByIndex(11) as CalsariaCharacteristicUint8;

                    if (chr != null)
                    {
                        chr.Write(newWyBusAddress);
                        written = true;
                    }
                }
                // One message covers both failure cases where no write happens: the device has no
                // device service, or index 11 is not a Uint8 characteristic.
                _pageDevices.SetPushInfo(written ? $"WyBus Address of device {selectedDevice.SerialNumber} changed to {newWyBusAddress}" : "ERROR: Change wyBus Address failed!");
            }
            catch (CalsariaException)
            {
                _pageDevices.SetPushInfo($"ERROR: Change wyBus Address failed!");
            }
            // Reached after success or a caught CalsariaException, so the list is refreshed either
            // way.
            SetState(EState.DevicesView);
        }

        /// <summary>
        /// The order matters. _closing is set first so the loader stops at its next file, then the
        /// wait lets it finish before sampling is stopped and devices are disconnected.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            _closing = true;    // Close this application

            if(_fwLoadTask != null)
            {
                // Blocks the closing call until the current firmware file has been processed.
                _fwLoadTask.Wait();
            }

            if (_wyBus != null)
            {
                // stop all sampling
                if (_pageDevices != null)
                {
                    // Turns off notifications for every characteristic that is still sampling
                    // before devices are disconnected.
                    foreach (var c in _pageDevices.GetCharacteristicInSampling())
                    {
                        c.CharacteristicObj.DisableNotification();
                    }
                }

                // Disconnect any connected devices for wireless interfaces
                foreach (var dev in _wyBus.Devices)
                {
                    try
                    {
                        // BT Classic does not report connection state, but it will error if no device is open.
                        if (dev.Interface.IsWireless)
                        {
                            // Errors from this call are swallowed, so one failing device does not
                            // stop the others or the close.
                            dev.Disconnect();
                        }
                    }
                    catch (CalsariaExceptionBase) { }
                }
            }
            // The device page gets its own cleanup last, after sampling and connections are
            // handled.
            _pageDevices?.Closing();
        }

        /// <summary>
        /// Only changes the shared Settings flag. The title set in Initialize is not updated.
        /// </summary>
        private void setTrace(bool trace)
        {
            Settings.AdvancedEnabled = trace;
        }

        private void ShowAbout()
        {
            // Opens the about dialog modally with the application version, the WyBus version and
            // the installed UI culture. It relies on _wyBus already existing, which holds once the
            // device page's callbacks are reachable.
            var about = new MelviRia.MelviRia(_applicationName, _applicationVersion, "CALSARIA",
                _wyBus.Version, CultureInfo.InstalledUICulture);
            about.ShowDialog();
        }
    }
}
