using System.Windows.Controls;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// The user enters the new bus address; Next is enabled only for 1 to 254, the range that
    /// SelectProtocol accepts.
    /// </summary>
    public partial class ChangeWyBusAddress : ViewBase
    {
        public CalsariaDevice SelectedDevice { get; }

        public int NewAddress
        {
            get
            {
                return int.TryParse(txtNewAddress.Text, out int address) && address > 0 && address < 255 ? address : 0;
            }
        }

        public ChangeWyBusAddress(WyBus wyBus, CalsariaDevice device)
        {
            InitializeComponent();
            SelectedDevice = device;
            lblDevice.Content = device.DeviceTypeName + " " + device.SerialNumber;
            // The current address is the device service's index 11, the characteristic the change
            // writes.
            var address = device.GetDeviceService()?.GetCharacteristicByIndex(11) as CalsariaCharacteristicUint8;
            lblCurrentAddress.Content = "Current address: " + address?.Value;
            txtNewAddress.Text = address?.Value.ToString() ?? "";
        }

        private void txtNewAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButtonsEnable(NewAddress > 0, true, true, false);
        }
    }
}
