/*
 * Lets the user edit a characteristic's unmapped value, then hides itself and reports the outcome
 * through the callback given to Show. Show must run before either button handler, since both use
 * the stored node and clear it afterward.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for BufferValueInput.xaml
    /// </summary>
    public partial class BufferValueInput : System.Windows.Controls.UserControl
    {
        private DeviceCharacteristicNode _editedCharacteristic;

        /// <summary>
        /// Gets whether OK was pressed and, after a failed write, an error message; it may be null,
        /// hence the ?. calls.
        /// </summary>
        private Action<bool, string> _onClose;
        
        public BufferValueInput()
        {
            InitializeComponent();
        }
        
        public void Show(DeviceCharacteristicNode editedCharacteristic, System.Action<bool, string> onClose = null)
        {
            _editedCharacteristic = editedCharacteristic;
            _onClose = onClose;

            lblSetCharName.Text = _editedCharacteristic.Name;
            txtSetCharValue.Text = _editedCharacteristic.Characteristic.UnmappedValue;
            txtSetCharValue.Focus();
            
            Visibility = Visibility.Visible;
        }

        private void btnWriteOk_Click(object sender, RoutedEventArgs e)
        {
            // Hiding comes first, so the control closes whether or not the write succeeds.
            Visibility = Visibility.Hidden;

            string newValue = txtSetCharValue.Text;

            if (_editedCharacteristic.Write(newValue))
            {
                _onClose?.Invoke(true, null);
            }
            else
            {
                Calsaria.WyBus.CalsariaCharacteristicBase characteristic = _editedCharacteristic.Characteristic.CharacteristicObj;
                // The flag stays true on failure too; only the non-null message, naming service,
                // characteristic and device serial number, marks it.
                _onClose?.Invoke(true,
                    $"write value \"{newValue}\" to characteristic {characteristic.Service.Name}.{characteristic.Name} on device {characteristic.Service.Device.SerialNumber} failed");
            }

            _editedCharacteristic = null;
        }

        private void btnWriteCancel_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;

            // Cancel writes nothing and reports false with no message.
            _onClose?.Invoke(false, null);

            _editedCharacteristic = null;
        }
    }
}
