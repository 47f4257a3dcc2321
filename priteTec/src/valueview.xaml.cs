/*
 * Shows live values for the chosen characteristics, one characteristicView row each, stacked in
 * the layoutValues grid. Value changes from WyBus go to every row, and disconnect events mark the
 * rows. A 500 ms timer redraws all rows, and a unit change pushes the new units to each row and
 * redraws it at once. Resizing caps each row's height so that up to seven rows share the page
 * height. Back detaches the bus handlers and stops the timer before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for valueview.xaml
    /// </summary>
    public partial class ValueView : ViewBase
    {
        private const int channelCountInView = 7;
        List<characteristicView> _channels = new List<characteristicView>();
        private WyBus _wyBus;
        private System.Windows.Threading.DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// This constructor builds four empty rows only; it sets no bus and no timer.
        /// </summary>
        public ValueView()
        {
            InitializeComponent();
            addCharacteristic(new characteristicView());
            addCharacteristic(new characteristicView());
            addCharacteristic(new characteristicView());
            addCharacteristic(new characteristicView());
        }

        public ValueView(WyBus wyBus, List<Characteristic> selectedCharacteristics)
        {
            InitializeComponent();

            _wyBus = wyBus;
            // Each selected characteristic gets its own row, in list order.
            _channels = new List<characteristicView>();
            foreach (Characteristic ch in selectedCharacteristics)
            {
                addCharacteristic(new characteristicView(ch));
            }

            _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            // A 500 ms interval redraws the rows twice a second.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            _dispatcherTimer.Start();

            _wyBus.OnCharacteristicChanged += _wyBus_onCharacteristicChanged;
            _wyBus.OnDeviceConnectionState += _wyBus_onDeviceConnectionState;
        }

        private void addCharacteristic(characteristicView vw)
        {
            // Each view gets a new grid row, placed at the last row index, and is also kept in
            // _channels for the bus handlers.
            layoutValues.RowDefinitions.Add(new RowDefinition());
            layoutValues.Children.Add(vw);
            Grid.SetRow(vw, layoutValues.RowDefinitions.Count - 1);
            _channels.Add(vw);
        }

        /// <summary>
        /// Every change is offered to every row; characteristicView.UpdateValue receives the
        /// characteristic with each value.
        /// </summary>
        private void _wyBus_onCharacteristicChanged(CalsariaDevice device, CalsariaService service, CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            foreach (characteristicView ch in _channels)
            {
                ch.UpdateValue(characteristic, value);
            }
        }

        private void _wyBus_onDeviceConnectionState(CalsariaDevice device, EDeviceConnectionState connectionState, EDeviceConnectionState prevConnectionState)
        {
            Utils.RunOnUIThread(() =>
            {
                // Both Disconnected and disconnecting mark the rows; every other state is ignored
                // here.
                if (connectionState == EDeviceConnectionState.Disconnected || connectionState == EDeviceConnectionState.disconnecting)
                {
                    foreach (characteristicView ch in _channels)
                    {
                        ch.SetDisconnected(device);
                    }
                }
            });
        }

        private void LayoutValues_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Worked example: with 3 rows and an ActualHeight of 600, the divisor is min(7, 3) =
            // 3, giving 200 * 0.90 = 180 per row. With 10 rows and a height of 700, the divisor is
            // 7, giving 90, so rows beyond the seventh go past the visible height. The height used
            // is the page's, not the grid's.
            int channelCountInView = Math.Min(ValueView.channelCountInView, _channels.Count);
            double maxheight = ActualHeight / channelCountInView;
            maxheight = maxheight * 0.90;
            foreach (UIElement element in layoutValues.Children)
            {
                if (element is characteristicView)
                {
                    characteristicView view = element as characteristicView;
                    view.MaxHeight = maxheight;
                }
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            foreach (UIElement element in layoutValues.Children)
            {
                if (element is characteristicView)
                {
                    characteristicView view = element as characteristicView;
                    view.UpdateView();
                }
            }
        }

        public override void Back()
        {
            // Unsubscribing and stopping the timer before leaving stops value updates and redraws
            // from reaching this page after navigation; a new page is built on the next visit.
            _wyBus.OnCharacteristicChanged -= _wyBus_onCharacteristicChanged;
            _wyBus.OnDeviceConnectionState -= _wyBus_onDeviceConnectionState;
            _dispatcherTimer.Stop();
            base.Back();
        }

        /// <summary>
        /// Each row gets both units and is redrawn at once, rather than waiting for the next timer
        /// tick.
        /// </summary>
        protected override void onUnitChanged()
        {
            foreach (UIElement element in layoutValues.Children)
            {
                if (element is characteristicView)
                {
                    characteristicView view = element as characteristicView;

                    view.SetSelectedUnit(SelectedUnitInclination, SelectedUnitTemperature);
                    view.UpdateView();
                }
            }
        }

    }
}
