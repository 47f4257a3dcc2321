/*
 * Shows the connected device's type, revision and current firmware, and lets the user pick one of
 * the supplied firmware images. The first image is preselected. In advanced mode a combo box of
 * all versions replaces the read-only version label. The chosen image is kept in SelectedFirmware,
 * and its version and creation time are shown.
 */
using System.Windows;
using System.Windows.Controls;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for firmwareUpdateView.xaml
    /// </summary>
    public partial class firmwareUpdateView : ViewBase
    {
        private WyBus _wyBus;
        private CalsariaDevice _dev;
        /// <summary>
        /// Combo box items are added in this list's order, so a combo index is also an index into
        /// this list.
        /// </summary>
        private List<CalsariaFirmware> _firmware;
        private CalsariaFirmware? _selectedFirmware;
        public CalsariaFirmware? SelectedFirmware
        {
            get
            {
                return _selectedFirmware;
            }
        }
        public firmwareUpdateView(WyBus wyBus, CalsariaDevice dev, List<CalsariaFirmware> firmware)
        {
            InitializeComponent();
            _wyBus = wyBus;
            _dev = dev;
            _firmware = firmware;

            lblCurrentDeviceType.Content = dev.DeviceTypeName + " (Rev. " + dev.HardwareRevision + ")";
            lblCurrentVersion.Content = dev.FirmwareVersion;
            // Advanced mode shows the version combo box for picking any image. Otherwise only the
            // label with the selected, first version is visible.
            if (garbeLioWindow.Settings.AdvancedEnabled)
            {
                lblVersion.Visibility = Visibility.Hidden;
                cmbVersion.Visibility = Visibility.Visible;
            }
            else
            {
                lblVersion.Visibility = Visibility.Visible;
                cmbVersion.Visibility = Visibility.Hidden;
            }
            cmbVersion.Items.Clear();
            foreach (CalsariaFirmware item in firmware)
            {
                cmbVersion.Items.Add(item.Version.ToString());
            }
            // The list must hold at least one entry because index 0 is read. The direct call to
            // selectFirmware sets SelectedFirmware even when no selection event arrives.
            cmbVersion.SelectedIndex = 0;            
            selectFirmware(0);
            imgDevice.Source = Utils.Base64ToBitmapImage(dev.Icon);
            SetButtonsEnable(false, true, true, false);
        }

        private void selectFirmware(int index)
        {
            _selectedFirmware = _firmware[index];
            lblVersion.Content = _selectedFirmware.Version.ToString();
            DateTime dt = _selectedFirmware.Created;
            // Invariant culture keeps the day.month.year layout independent of the user's regional
            // settings.
            lblCreated.Content = dt.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        private void cmbVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox c = sender as ComboBox;
            int index = c.SelectedIndex;
            selectFirmware(index);
        }
    }
}
