/*
 * A WPF view that shows and edits the device's timed reversal measurement settings and the channel
 * 1 gate time. The constructor takes the services from the device, builds the notification list
 * and calls enter. enter connects, reads current values, fills the text boxes, enables
 * notifications and subscribes to the bus change event. Back calls leave, which undoes those
 * steps. Bus changes and text edits all end in updateControlVisibility. It checks the text boxes
 * with textToSeconds and textToGatetime against the interval and gate time limits, and the write
 * buttons use the same parsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Calsaria.WyBus;
using Serilog;
using System.Windows.Controls;

namespace priteTec
{
    public partial class ZeromaticConfig : ViewBase
    {
        /// <summary>
        /// Bus whose OnCharacteristicChanged event is subscribed in enter and unsubscribed in
        /// leave.
        /// </summary>
        WyBus _wyBus;
        CalsariaDevice _device;
        CalsariaValueService _valueService;
        CalsariaRevMeasService _revMeasService;
        CalsariaZeromaticService _zeromaticService;
        /// <summary>
        /// The same list drives EnableNotification in enter and DisableNotification in leave, so
        /// both cover exactly the same characteristics.
        /// </summary>
        List<CalsariaCharacteristicBase> _charToRegister;

        /// <summary>
        /// Keys are the enum ordinals 0 to 5; updateValues shows the raw number for any status not
        /// in this map.
        /// </summary>
        private Dictionary<int, string> stateNames = new Dictionary<int, string>()
        {
            {(int)ZeromaticStates.Disabled, "Timed reversal measurement disabled"},
            {(int)ZeromaticStates.Sleep, "Measuring"},
            {(int)ZeromaticStates.Rotating, "Reversal measurement pending"},
            {(int)ZeromaticStates.Calculating, "Calculating"},
            {(int)ZeromaticStates.Repeating, "RM repeate"},
            {(int)ZeromaticStates.Error, "ZEROMATIC Error"}
        };

        /// <summary>
        /// Ordinals follow declaration order, Disabled = 0 up to Error = 5, and are compared
        /// directly with the raw status value.
        /// </summary>
        private enum ZeromaticStates
        {
            Disabled,
            Sleep,
            Rotating,
            Calculating,
            Repeating,
            Error
        }

        /// <summary>
        /// An interval of 0 is accepted apart from this minimum; 600 s displays as "10m" and 604800
        /// s as "7d".
        /// </summary>
        private const int minInterval = 600;          // in seconds
        private const int maxInterval = 7 * 24 * 3600; // in seconds = 1 week
        /// <summary>
        /// Gate time bounds in milliseconds; unparsable text becomes 0 in textToGatetime and so
        /// falls below the minimum.
        /// </summary>
        private const uint minGateTime = 250;          // in msec
        private const uint maxGateTime = 8000;          // in msec


        public ZeromaticConfig(WyBus wyBus, CalsariaDevice dev)
        {
            InitializeComponent();
            _wyBus = wyBus;
            _device = dev;
            // The gate time shown and written is this channel's SamplingTime.
            _valueService = dev.GetValueServiceByChannelType(EValueSrvChannelType.Chanel1);
            _revMeasService = dev.GetRevMeasService();
            _zeromaticService = dev.GetZeromaticService();
            // The not-supported hint stays collapsed until updateControlVisibility finds a W201
            // adaptor parent.
            pnlRmNotSupported.Visibility = System.Windows.Visibility.Collapsed;
            pnlPushInfo.Visibility = System.Windows.Visibility.Hidden;
            _charToRegister = new List<CalsariaCharacteristicBase>()
            {
                _revMeasService.Status,
                _revMeasService.Interval,
                _revMeasService.Countdown,
                _revMeasService.Odometer,
                _revMeasService.Position,
                _valueService.SamplingTime
            };

            // enter runs last because it uses the services and the notification list assigned
            // above.
            enter();
        }

        /// <summary>
        /// React on changed characteristics from WyBus.
        /// </summary>
        private void _wyBus_onCharacteristicChanged(CalsariaDevice device, CalsariaService service, CalsariaCharacteristicBase characteristic, CalsariaValueBase valueObj)
        {
            // Bus events can arrive off the UI thread, so the control updates are dispatched to
            // it.
            Utils.RunOnUIThread(() =>
            {
                updateValues();
                updateControlVisibility();
            });
        }


        /// <summary>
        /// update values of the user interface
        /// </summary>
        private void updateValues()
        {
            if (stateNames.ContainsKey(_revMeasService.Status.Value))
                lblStatus.Text = stateNames[_revMeasService.Status.Value];
            else
                lblStatus.Text = _revMeasService.Status.Value.ToString();
            // Countdown seconds shown as unit text, e.g. 3725 becomes "1h 2m 5s".
            lblCountdown.Content = secondsToText((int)_revMeasService.Countdown.Value);
            lblOdo.Content = _revMeasService.Odometer.Value;
            lblPos.Content = _revMeasService.Position.Value;
        }

        /// <summary>
        /// Update visibility and content of the controls.
        /// To be executed e.g. if focus is lost or new values arrived.
        /// </summary>
        private void updateControlVisibility()
        {
            // Settings are editable only while the status is Sleep or Calculating; in any other
            // state both panels are disabled.
            if ((_revMeasService.Status.Value == (byte)ZeromaticStates.Sleep) || (_revMeasService.Status.Value == (byte)ZeromaticStates.Calculating)) { 
                panelConfig.IsEnabled = true;
                // With a W201_Adaptor parent the hint is shown and the manual reversal measurement
                // panel stays disabled.
                if((_device.ParentDevice != null) && (_device.ParentDevice.DeviceType == (EDeviceType.W201_Adaptor))) {
                    pnlRmNotSupported.Visibility = System.Windows.Visibility.Visible;
                    panelExecuteRm.IsEnabled = false;
                }
                else
                    panelExecuteRm.IsEnabled = true;
                // Unparsable text gives -1, which fails the check below.
                int intervalNew = textToSeconds(txtInterval.Text);
                // Valid means 0 or 600 to 604800 seconds, e.g. "5m" = 300 is rejected and "0" is
                // accepted.
                bool intervalValid = ((intervalNew >= minInterval) || (intervalNew == 0)) && (intervalNew <= maxInterval);
                if (intervalValid)
                {
                    pnlPushInfo.Visibility = System.Windows.Visibility.Hidden;
                    txtInterval.Background = Brushes.White;
                    btnRunWriteInterval.IsEnabled = (_revMeasService.Status.Value != 8);
                }
                else
                {
                    // Both checks share one hint panel. The interval hint is written first and the
                    // gate time hint only into a hidden panel, so when both fields are invalid the
                    // interval hint stays.
                    lblPushInfo.Content = "Please enter an interval of 0" + " or " + secondsToText(minInterval) + " to " + secondsToText(maxInterval);
                    pnlPushInfo.Visibility = System.Windows.Visibility.Visible;
                    txtInterval.Background = Brushes.Red;
                    btnRunWriteInterval.IsEnabled = false;
                }
                // Non-numeric or negative text parses to 0 and is rejected by the range check.
                uint gatetime = textToGatetime(txtGateTime.Text);
                if ((gatetime >= minGateTime) && (gatetime <= maxGateTime))
                {
                    // The interval hint stays while the interval is invalid.
                    if (intervalValid)
                        pnlPushInfo.Visibility = System.Windows.Visibility.Hidden;
                    txtGateTime.Background = Brushes.White;
                    btnRunWriteGatetime.IsEnabled = true;
                }
                else
                {
                    if (pnlPushInfo.Visibility == System.Windows.Visibility.Hidden)
                    {
                        lblPushInfo.Content = "Please enter a gatetime between " + minGateTime.ToString() + " and " + maxGateTime.ToString();
                        pnlPushInfo.Visibility = System.Windows.Visibility.Visible;
                    }
                    txtGateTime.Background = Brushes.Red;
                    btnRunWriteGatetime.IsEnabled = false; 
                }
                // Uses the device's stored interval, not the text box, so unsaved edits do not
                // change this title.
                string interval = _revMeasService.Interval.Value == 0 ? "OFF" : "on";
                lbl_statusTitle.Content = "ZEROMATIC status: Time triggered reversal measurement is " + interval;
            }
            else
            {
                panelConfig.IsEnabled = false;
                panelExecuteRm.IsEnabled = false;
            }
        }

        /// <summary>
        /// convert text containg datetime with d for day, h for hour, m for minute and s for second.
        /// e.g.: converts "1d 20h 34m 0s" to 167640
        /// </summary>
        public static int textToSeconds(string stime)
        {
            // Missing units count as 0; if a unit appears twice, the last one wins.
            uint sday = 0, shour = 0, smin = 0, ssec = 0;

            // Splits on single spaces, so a double space yields an empty element that reaches the
            // fallback branch.
            string[] elements = stime.Split(' ');

            try
            {
                foreach (string txtElement in elements)
                {
                    // An element without a known unit letter, e.g. "5x", falls through to the
                    // fallback.
                    if (txtElement.EndsWith("d"))
                        sday = uint.Parse(txtElement.TrimEnd('d'));
                    else if (txtElement.EndsWith("h"))
                        shour = uint.Parse(txtElement.TrimEnd('h'));
                    else if (txtElement.EndsWith("m"))
                        smin = uint.Parse(txtElement.TrimEnd('m'));
                    else if (txtElement.EndsWith("s"))
                        ssec = uint.Parse(txtElement.TrimEnd('s'));
                    else
                    {
                        try
                        {
                            // The fallback parses the whole input, not the element: "900" gives
                            // 900 seconds, but "1h 30" or an empty string gives -1.
                            return int.Parse(stime);
                        }
                        catch
                        {
                            return -1;
                        }
                    }
                }
                // Sums the parts, e.g. "2h 5m" = 2*3600 + 5*60 = 7500.
                return (int)sday * 24 * 3600 + (int)shour * 3600 + (int)smin * 60 + (int)ssec;
            }
            catch (FormatException)
            {
                return -1;
            }
            catch (OverflowException)
            {
                return -1;
            }
        }


        /// convert text containg int or uint
        public static uint textToGatetime(string gatetime)
        {
            try
            {
                // uint.Parse rejects a sign and non-digit text, and both cases return 0.
                return uint.Parse(gatetime);
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
        }

        /// <summary>
        /// convert seconds into text
        /// e.g.: converts 167640 into "1d 20h 34m 0s"
        /// </summary>
        public static string secondsToText(int seconds)
        {
            // Zero and negatives, including the -1 from a failed parse, display as "0".
            if (seconds <= 0)
                return "0";
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            string s = "";
            // Zero parts are left out, e.g. 3600 gives "1h" and 90061 gives "1d 1h 1m 1s".
            if (t.Days != 0)
                s += $"{t.Days}d ";
            if (t.Hours != 0)
                s += $"{t.Hours}h ";
            if (t.Minutes != 0)
                s += $"{t.Minutes}m ";
            if (t.Seconds != 0)
                s += $"{t.Seconds}s ";
            // Trim removes the trailing space left by the last part.
            return s.Trim();
        }



        public override void Back()
        {
            // leave runs first so the handler is removed and notifications are off before the base
            // navigation.
            leave();
            base.Back();
        }


        private void enter()
        {
            // Connect comes before the reads below, which query the device.
            _device.Connect();
            //do the reading to get rid of outdated values on the device.
            _revMeasService.Status.Read(); //read status
            _revMeasService.Interval.Read();
            _revMeasService.Countdown.Read();
            _valueService.SamplingTime.Read();

            //if the ZEROMATIC sends the countdown update period then configure it to update every second
            try
            {
                // Requests a countdown update every 1000 ms while the view is open; leave sets
                // 5000 again. Failures are ignored so the view still opens.
                _revMeasService.CountdownUpdatePeriode.Write(1000);
            }
            catch { }

            updateValues();
            // Text boxes are filled only here; later bus events refresh labels only, so typed
            // edits are not overwritten.
            txtGateTime.Text = _valueService.SamplingTime.Value.ToString();
            txtInterval.Text = secondsToText((int)_revMeasService.Interval.Value);

            foreach (var characteristic in _charToRegister)
                characteristic.EnableNotification(0);
            updateControlVisibility();
            // Subscribes after the initial fill, so incoming events work on already populated
            // controls.
            _wyBus.OnCharacteristicChanged += _wyBus_onCharacteristicChanged;
        }


        private void leave()
        {
            try
            {
                _revMeasService.CountdownUpdatePeriode.Write(5000);
            }
            catch { }
            // The handler is removed before notifications are disabled.
            _wyBus.OnCharacteristicChanged -= _wyBus_onCharacteristicChanged;
            foreach (var characteristic in _charToRegister)
                characteristic.DisableNotification();
        }


        private void btnRunRM_Click(object sender, RoutedEventArgs e)
        {
            // Writes the fixed value 1 to the interval characteristic, independent of the interval
            // text box.
            _revMeasService.Interval.Write(1);
        }



        private void btnRunWriteInterval_Click(object sender, RoutedEventArgs evt)
        {
            // Any non-negative result is written, even an out-of-range one; the button's enabled
            // state from updateControlVisibility keeps those back.
            int interval = textToSeconds(txtInterval.Text);
            if (interval >= 0)
            {
                try
                {
                    this._revMeasService.Interval.Write(interval);
                }
                catch (Exception ex)
                {
                    // Write failures are only logged; the UI shows nothing.
                    Log.Error("Error while writing ZEROMATIC RM interval: " + ex.Message);
                }
            }
        }


        private void txtInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            int interval = textToSeconds(txtInterval.Text);
            // Only positive results are reformatted, e.g. "3600" becomes "1h"; 0 and invalid text
            // stay as typed.
            if (interval > 0)
            {
                txtInterval.Text = secondsToText(interval);
            }
            updateControlVisibility();
        }


        private void txtInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            // updateControlVisibility reads this service, so validation is skipped until the
            // constructor has assigned it.
            if (_revMeasService != null)
                updateControlVisibility();
        }


        private void txtGatetime_LostFocus(object sender, RoutedEventArgs e)
        {
            updateControlVisibility();
        }


        private void txtGatetime_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_revMeasService != null)
                updateControlVisibility();
        }


        private void btnRunWriteGatetime_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the range check so an out-of-range gate time is never written, whatever the
            // button state.
            uint gatetime = textToGatetime(txtGateTime.Text);
            if ((gatetime >= minGateTime) && (gatetime <= maxGateTime))
                this._valueService.SamplingTime.Write(gatetime);
        }
    }
}
