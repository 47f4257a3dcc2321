/*
 * Shows one characteristic's name, value and unit, with the name labelled by the device's serial
 * number and the service name. UpdateValue and SetDisconnected change state only when the
 * characteristic or device matches by URL. UpdateView then writes the labels, and it shows
 * "<disconnected>" in place of the value until a later matching value arrives.
 */
using System.Windows.Controls;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// One sampled value with its name and unit in the values view. UpdateValue may run on a bus
    /// thread and only stores the value; UpdateView draws it on the UI thread.
    /// </summary>
    public partial class characteristicView : UserControl
    {
        private readonly Characteristic _characteristic;
        private bool _disconnected;

        /// <summary>
        /// Without a characteristic, every other member returns without any effect.
        /// </summary>
        public characteristicView()
        {
            InitializeComponent();
        }

        public characteristicView(Characteristic characteristic) : this()
        {
            _characteristic = characteristic;
            CalsariaCharacteristicBase c = characteristic.CharacteristicObj;
            lblName.Text = c.Service.Device.SerialNumber + " " + c.Service.Name + ": " + characteristic.Name;
            UpdateView();
        }

        public void UpdateValue(CalsariaCharacteristicBase characteristic, CalsariaValueBase value)
        {
            // The URL comparison drops updates that belong to other characteristics.
            if (_characteristic != null && _characteristic.CharacteristicObj.URL == characteristic.URL)
            {
                // A fresh value means the device is reporting again, so the disconnected mark is
                // cleared.
                _disconnected = false;
                _characteristic.UpdateValue(value);
            }
        }

        public void SetDisconnected(CalsariaDevice device)
        {
            // Device URLs are compared, so the disconnect of any other device leaves this view
            // unchanged.
            if (_characteristic != null && _characteristic.CharacteristicObj.Service.Device.URL == device.URL)
            {
                _disconnected = true;
            }
        }

        public void SetSelectedUnit(EDisplayInclinationUnit selectedUnitInclination, EDisplayTemperaturUnit selectedUnitTemperature)
        {
            _characteristic?.setSelectedUnit(selectedUnitInclination, selectedUnitTemperature);
        }

        public void UpdateView()
        {
            if (_characteristic == null)
            {
                return;
            }
            lblValue.Text = _disconnected ? "<disconnected>" : _characteristic.Value;
            lblUnit.Text = _characteristic.Unit;
        }
    }
}
