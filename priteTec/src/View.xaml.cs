/*
 * Hosts one wizard page inside a frame that has Next, Back and Cancel buttons, two unit pickers
 * and a trigger indicator. The constructor gives the page the navigation callbacks and its own
 * enabledButtons method, so after that the page decides which buttons are enabled and whether the
 * unit pickers show. Button clicks go straight to the page's Next, Back and Cancel. The pickers
 * are filled from fixed lists and start on the page's current units, and a new selection is
 * written back through the page's unit properties. triggerReceived shows the indicator, and a
 * one-shot timer hides it again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calsaria.WyBus;
using Calsaria.Units;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : Canvas
    {
        ViewBase _pg;
        System.Windows.Threading.DispatcherTimer _hideTimer;
        const int triggerVisibleDuration = 1;

        public View(ViewBase pg, ViewBase.onNextClick onNext, ViewBase.onBackClick onBack, ViewBase.onCancelClick onCancel, bool unitSelectionAvailable)
        {
            InitializeComponent();

            // setWizard calls enabledButtons straight away, and that sets the buttons and pickers,
            // so these controls must already exist from InitializeComponent.
            pg.setWizard(onNext, onBack, onCancel, enabledButtons, unitSelectionAvailable);
            pg.Init();

            btnCancel.Content = "Cancel";
            pnlContent.Content = pg;
            _pg = pg;

            var angleUnits = new ObservableCollection<AngleUnitEntry>();
            angleUnits.Add(new AngleUnitEntry(EDisplayInclinationUnit.deg, "xx°xx'xx\""));
            angleUnits.Add(new AngleUnitEntry(EDisplayInclinationUnit.mm_m, "mm/m"));
            // The micro-unit and radian entries are offered only when AdvancedEnabled is set;
            // otherwise the list holds just deg and mm/m.
            if (garbeLioWindow.Settings.AdvancedEnabled)
            {
                angleUnits.Add(new AngleUnitEntry(EDisplayInclinationUnit.um_m, "um/m"));
                angleUnits.Add(new AngleUnitEntry(EDisplayInclinationUnit.rad, "rad"));
                angleUnits.Add(new AngleUnitEntry(EDisplayInclinationUnit.mRad, "mRad"));
            }
            cmbUnitAngle.ItemsSource = angleUnits;

            // A unit is preselected only when exactly one entry matches. For example, if the
            // stored unit is um_m but AdvancedEnabled is off, nothing matches and the picker
            // starts with no selection.
            var selectedAngleUnits = angleUnits.Where(d => d.Unit == _pg.SelectedUnitInclination).ToList();
            if (selectedAngleUnits.Count == 1)
            {
                cmbUnitAngle.SelectedIndex = angleUnits.IndexOf(selectedAngleUnits[0]);
            }

            var temperatureUnits = new ObservableCollection<TemperatureUnitEntry>();
            temperatureUnits.Add(new TemperatureUnitEntry(EDisplayTemperaturUnit.celcius, "°C"));
            temperatureUnits.Add(new TemperatureUnitEntry(EDisplayTemperaturUnit.fahrenheit, "°F"));
            cmbUnitTemperature.ItemsSource = temperatureUnits;
            var selectedTemperatureUnits = temperatureUnits.Where(d => d.Unit == _pg.SelectedUnitTemperature).ToList();
            if (selectedTemperatureUnits.Count == 1)
            {
                cmbUnitTemperature.SelectedIndex = temperatureUnits.IndexOf(selectedTemperatureUnits[0]);
            }

            // The timer is created here but not started; each Tick stops it, so it fires once per
            // Start.
            imgTrigger.Visibility = Visibility.Hidden;
            _hideTimer = new System.Windows.Threading.DispatcherTimer();
            _hideTimer.Interval = TimeSpan.FromSeconds(triggerVisibleDuration);
            _hideTimer.Tick += (object sender, EventArgs e) =>
            {
                _hideTimer.Stop();
                imgTrigger.Visibility = Visibility.Hidden;
            };
        }

        public void triggerReceived()
        {
            imgTrigger.Visibility = Visibility.Visible;
            // Stopping and then starting restarts the interval, so a run of triggers keeps the
            // image visible until one second after the last one.
            _hideTimer.Stop();
            _hideTimer.Start();
        }

        /// <summary>
        /// The page calls this through its ViewBase.enabledButtons delegate. unitSelection shows or
        /// hides the labels and pickers as a group; Hidden keeps their layout space.
        /// </summary>
        private void enabledButtons(bool next, bool back, bool cancel, bool unitSelection)
        {
            Utils.RunOnUIThread(() =>
            {
                btnNext.IsEnabled = next;
                btnBack.IsEnabled = back;
                btnCancel.IsEnabled = cancel;
                // This puts back the text that BtnCancel_Click changes to "Canceling ...".
                btnCancel.Content = "Cancel";
                lblUnitAngle.Visibility = (unitSelection ? Visibility.Visible : Visibility.Hidden);
                cmbUnitAngle.Visibility = (unitSelection ? Visibility.Visible : Visibility.Hidden);
                lblUnitTemperature.Visibility = (unitSelection ? Visibility.Visible : Visibility.Hidden);
                cmbUnitTemperature.Visibility = (unitSelection ? Visibility.Visible : Visibility.Hidden);
            });
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button blocks repeat clicks until the page calls enabledButtons again,
            // which also restores the text.
            btnCancel.Content = "Canceling ...";
            btnCancel.IsEnabled = false;
            _pg.Cancel();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            _pg.Back();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            _pg.Next();
        }

        private void CmbUnitAngle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type check also skips a null SelectedItem, as when the selection is cleared.
            if (cmbUnitAngle.SelectedItem is AngleUnitEntry unitEntry)
            {
                _pg.SelectedUnitInclination = unitEntry.Unit;
            }
        }

        private void CmbUnitTemperature_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbUnitTemperature.SelectedItem is TemperatureUnitEntry unitEntry)
            {
                _pg.SelectedUnitTemperature = unitEntry.Unit;
            }
        }

    }
}
