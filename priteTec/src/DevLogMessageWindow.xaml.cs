/*
 * Shows a device's debug log messages in a window and lets the user change the device's log level.
 * Open runs on a background task. It looks up the debug-log and log-level characteristics by fixed
 * index, subscribes to the bus's characteristic-changed event and turns on notification. Each
 * matching notification is timestamped, appended to the text box and can also be forwarded to the
 * bus log. The level combo box writes the chosen level back to the device. Window_Closing
 * unsubscribes and turns notification off, and Open also calls it when setup fails.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Serilog;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for LogMessageWindow.xaml
    /// </summary>
    public partial class LogMessageWindow : Window
    {
        /// <summary>
        /// These are the fixed positions of the debug-log and log-level characteristics inside the
        /// device service, passed to GetCharacteristicByIndex.
        /// </summary>
        private const ushort DebugLogCharacteristicIndex = 12;
        private const ushort LogLevelCharacteristicIndex = 6;

        private WyBus _wyBus;
        private CalsariaDevice _calsariaDevice;
        /// <summary>
        /// Set in Open. It stays null if the service or the characteristic is missing, which
        /// Window_Closing and the change handler check for.
        /// </summary>
        private CalsariaCharacteristicBase? _logCharacteristic;
        private CalsariaCharacteristicUint8? _logLevelCharacteristic;
        private IList<LogLevelEntry> _logLevels;
        public LogMessageWindow(WyBus wyBus, CalsariaDevice calsariaDevice)
        {
            InitializeComponent();
            _wyBus = wyBus;
            _calsariaDevice = calsariaDevice;
            // Each entry's list position equals its level value, so a level read from the device
            // can be used directly as the combo box's SelectedIndex, and a selected entry's value
            // can be written back.
            _logLevels = new List<LogLevelEntry>()
            {
                new LogLevelEntry("Off", 0),
                new LogLevelEntry("Error", 1),
                new LogLevelEntry("Warning", 2),
                new LogLevelEntry("Info", 3),
                new LogLevelEntry("Debug", 4),
            };

            cmbLoglevel.ItemsSource = _logLevels;

            Title = "Debug messages: " + calsariaDevice.SerialNumber;
        }

        /// <summary>
        /// Device access runs off the UI thread. onFinished and Show run on the UI thread only once
        /// the log-level characteristic is found. If it is missing, or anything throws, the window
        /// is not shown, onFinished is not called and the debug notification is released again.
        /// </summary>
        public void Open(Action onFinished)
        {
            Task.Run(() =>
            {
                try
                {
                    CalsariaService? service = _calsariaDevice.GetDeviceService();
                    if (service != null)
                    {
                        _logCharacteristic = service.GetCharacteristicByIndex(DebugLogCharacteristicIndex);
                        if (_logCharacteristic != null)
                        {
                            // The handler is attached before notification is enabled, so changes
                            // raised right after enabling already reach it.
                            _wyBus.OnCharacteristicChanged += _wyBus_OnCharacteristicChanged;
                            _logCharacteristic.EnableNotification();
                        }
                    }

                    // This is looked up even when the debug-log characteristic was not found, and
                    // only this one decides whether the window opens. A characteristic that is not
                    // an unsigned 8-bit one counts as missing through the as cast.
                    _logLevelCharacteristic = service?.GetCharacteristicByIndex(LogLevelCharacteristicIndex) as CalsariaCharacteristicUint8;
                    if (_logLevelCharacteristic != null)
                        Utils.RunOnUIThread(() =>
                        {
                            // If this raises CmbLoglevel_SelectionChanged, the entry's value
                            // already equals the device value there, so nothing is written back.
                            cmbLoglevel.SelectedIndex = _logLevelCharacteristic.Value;
                            onFinished();
                            Show();
                        });
                    else
                        Window_Closing(this, new CancelEventArgs());
                }
                catch (Exception ex)
                {
                    Log.Error("Error while enable notification for debug messages of device " + _calsariaDevice.SerialNumber + ": " +  ex.Message);
                    Window_Closing(this, new CancelEventArgs());
                }
            });
        }

        private void _wyBus_OnCharacteristicChanged(CalsariaDevice device, CalsariaService service, CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            Utils.RunOnUIThread(() =>
            {
                // The bus event reports changes of any characteristic, so the URL comparison keeps
                // only the debug-log one. The work sits inside the UI-thread callback because the
                // text box must be touched there.
                if (_logCharacteristic != null && _logCharacteristic.URL == characteristic.URL)
                {
                    string timestamp = DateTime.Now.ToString("dd.MM.yyyy H:mm:ss") + ": ";
                    string logMsg = value.ToString().Trim();
                    string[] logLines = logMsg.Split("\n");
                    // Every line is indented by the timestamp's width, and the next line then
                    // overwrites the first line's indent with the timestamp itself. For the lines
                    // a and b, the text becomes the timestamp followed by a, then a new line with
                    // as many spaces as the timestamp is long, then b.
                    string msg = string.Join(Environment.NewLine, logLines.Select(line => new string(' ', timestamp.Length) + line));
                    msg = timestamp + msg.Substring(timestamp.Length);
                    txtMessages.AppendText(msg + Environment.NewLine);
                    if (chkRouteMsgToLog.IsChecked == true)
                    {
                        _wyBus.LogInfo("device log " + device.SerialNumber + "::" + msg);
                    }
                }
            });
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtMessages.Text = "";
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CmbLoglevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used.
            LogLevelEntry levelEntry = e.AddedItems[0] as LogLevelEntry;
            if (levelEntry != null && _logLevelCharacteristic != null)
            {
                try
                {
                    // Skipping equal values keeps programmatic selection changes from writing to
                    // the device.
                    if (_logLevelCharacteristic.Value != levelEntry.Value)
                        _logLevelCharacteristic.Write(levelEntry.Value);
                }
                catch (CalsariaException)
                {
                    // On a failed write the error is logged and the box is reset. If that reset
                    // raises this handler again, the values match and nothing more is written.
                    Log.Error($"Can not set log level {levelEntry.Value} on device {_calsariaDevice.SerialNumber}");
                    // The box goes back to the level the device still has.
                    cmbLoglevel.SelectedIndex = _logLevelCharacteristic.Value;
                }
            }
        }

        private void txtMessagesChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest appended message in view.
            txtMessages.ScrollToEnd();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Open's background task also calls this directly when setup fails, so it has to cope
            // with a null _logCharacteristic.
            _wyBus.OnCharacteristicChanged -= _wyBus_OnCharacteristicChanged;
            if (_logCharacteristic != null)
                _logCharacteristic.DisableNotification();
        }

        private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtMessages.Text);
        }
    }
}
