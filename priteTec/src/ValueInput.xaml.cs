/*
 * Edits the value of one device characteristic in a popup. Show fills in the name, unit and
 * current raw value, shows the float shortcut buttons for float or double types, and shows an enum
 * combo box when the characteristic has a value map. The OK and shortcut buttons pass a string to
 * writeAndClose, which hides the control, writes the value and reports through the stored
 * callback, while Cancel reports without writing. Show must run before any button handler, because
 * the handlers use the fields it sets.
 */
using System;
using Calsaria.WyBus;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace priteTec;

public partial class ValueInput : UserControl
{
    /// <summary>
    /// Set by Show and cleared after each write or cancel, so it must be non-null whenever a button
    /// is pressed.
    /// </summary>
    DeviceCharacteristicNode _editedCharacteristic = null;
    /// <summary>
    /// Receives (true, null) after a successful write, (true, error text) after a failed one, and
    /// (false, null) on cancel.
    /// </summary>
    Action<bool,string> _onClose = null;
    public ValueInput()
    {
        InitializeComponent();
    }

    public void Show( DeviceCharacteristicNode editedCharacteristic, Action<bool, string> onClose = null)
    {
        _editedCharacteristic = editedCharacteristic;
        _onClose = onClose;
        CalsariaCharacteristicBase c = _editedCharacteristic.Characteristic.CharacteristicObj;
        lblSetCharName.Text = _editedCharacteristic.Name;
        txtSetCharValue.Text = _editedCharacteristic.Characteristic.UnmappedValue;
        lblSetCharUnit.Text = _editedCharacteristic.Unit;

        // float shortcuts shown only for float characteristics
        pnlFloatShortcuts.Visibility = ( c.CharacteristicType == ECharacteristicType.CHARACTERISTIC_TYPE_FLOAT 
            || c.CharacteristicType == ECharacteristicType.CHARACTERISTIC_TYPE_DOUBLE
            ) ? Visibility.Visible : Visibility.Collapsed;

        // should we render enum box ?
        if (_editedCharacteristic.Characteristic.UnitToValueMap != null)
        {   // enum
            pnlEnum.Visibility = Visibility.Visible;
            var vals = new List<ComboBoxItemData>();
            foreach (var v in _editedCharacteristic.Characteristic.UnitToValueMap)
            {
                // Map keys become the combo values and map values the displayed text, so picking
                // an entry puts the key, not the label, into the text box.
                vals.Add( new ComboBoxItemData() { Txt = v.Value, Value = v.Key});
            }
            cmbEnumValue.ItemsSource = vals;
            cmbEnumValue.DisplayMemberPath = "Txt";
            cmbEnumValue.SelectedValuePath = "Value";
            // Preselects the entry whose key equals the current raw value.
            cmbEnumValue.SelectedValue = _editedCharacteristic.Characteristic.UnmappedValue;
        }
        else
        {   // float/...
            pnlEnum.Visibility = Visibility.Collapsed;
        }

        Visibility = Visibility.Visible;
        txtSetCharValue.Focus();
    }

    private void cmbEnumValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox cmb)
        {
            var sel = cmb.SelectedValue;
            if ( sel == null )
            {
                // With nothing selected the text box is cleared, so OK then writes an empty
                // string.
                txtSetCharValue.Text = "";
                return;
            }
            txtSetCharValue.Text = sel.ToString();
        }
    }

    private void writeAndClose(string value)
    {
        // Hidden before the write, so the control is already gone when the callback runs.
        Visibility = Visibility.Hidden;
        if (_editedCharacteristic.Write(value))
        {
            _onClose?.Invoke(true, null);
        }
        else
        {
            CalsariaCharacteristicBase c = _editedCharacteristic.Characteristic.CharacteristicObj;
            _onClose?.Invoke(true, $"write value \"{value}\" to characteristic {c.Service.Name}.{c.Name} on device {c.Service.Device.SerialNumber} failed");
        }
        _editedCharacteristic = null;
    }

    private void btnInfinityValue_Click(object sender, RoutedEventArgs e)
    {
        writeAndClose("Infinity");
    }

    private void btnNegInfinityValue_Click(object sender, RoutedEventArgs e)
    {
        writeAndClose("-Infinity");
    }
    private void btnNanValue_Click(object sender, RoutedEventArgs e)
    {
        writeAndClose("NaN");
    }

    private void btnWriteOk_Click(object sender, RoutedEventArgs e)
    {
        writeAndClose(txtSetCharValue.Text);
    }

    private void btnWriteCancel_Click(object sender, RoutedEventArgs e)
    {
        // Cleared before hiding, as in writeAndClose, and the callback gets false with no message.
        _editedCharacteristic = null;
        Visibility = Visibility.Hidden;
        _onClose?.Invoke(false, null);
    }
}
