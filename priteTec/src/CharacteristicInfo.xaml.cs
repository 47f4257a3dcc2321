/*
 * Shows a panel of name/value rows for a selected device or device characteristic node, each row
 * copyable to the clipboard. Show fills the list from the node and makes the control visible, the
 * copy handler reads the row bound to the clicked button, and the close button hides the control
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace priteTec
{
    public partial class CharacteristicInfo : UserControl
    {
        private Action? _onOk = null;

        public CharacteristicInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null node returns before anything changes, and any other node type matches no case, so
        /// the list and visibility keep their earlier state while the stored callback is still
        /// replaced.
        /// </summary>
        public void Show(ParentNode? node, Action? onOk = null)
        {
            if (node == null) return;
            _onOk = onOk;

            switch (node)
            {
                case DeviceNode deviceNode:
                    var items = new List<InfoItem>();
                    items.Add(new InfoItem() { Name = "Name", Value = deviceNode.Device.DeviceTypeName });
                    items.Add(new InfoItem() { Name = "Url", Value = deviceNode.Device.URL });
                    items.Add(new InfoItem() { Name = "Url (physical)", Value = deviceNode.Device.URLphysical });
                    lstCharacteristicInfoList.ItemsSource = items;
                    Visibility = Visibility.Visible;
                    break;

                case DeviceCharacteristicNode devCharNode:
                    var characteristicItems = new List<InfoItem>();
                    characteristicItems.Add(new InfoItem() { Name = "Name", Value = devCharNode.Name });
                    characteristicItems.Add(new InfoItem() { Name = "Unit", Value = devCharNode.Unit });
                    characteristicItems.Add(new InfoItem() { Name = "Url", Value = devCharNode.Characteristic.CharacteristicObj.URL });
                    characteristicItems.Add(new InfoItem() { Name = "Url (physical)", Value = devCharNode.Characteristic.CharacteristicObj.URLphysical });

                    // The handle and index rows are added only when advanced mode is on in the
                    // shared settings, giving four rows without it and six with it.
                    if (garbeLioWindow.Settings.AdvancedEnabled)
                    {
                        characteristicItems.Add(new InfoItem() { Name = "Service Handle", Value = devCharNode.Characteristic.CharacteristicObj.Service.Handle.ToString()});
                        characteristicItems.Add(new InfoItem() { Name = "Characteristic Index", Value = devCharNode.Characteristic.CharacteristicObj.CharacteristicIndex.ToString()});
                    }

                    lstCharacteristicInfoList.ItemsSource = characteristicItems;
                    Visibility = Visibility.Visible;
                    break;
            }
        }

        private async void btnInfoCopy_click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (button.DataContext is InfoItem dataItem)
                {
                    // The button's DataContext is the row it was templated for; after the copy the
                    // label shows for 1.5 seconds, and a second click during that wait starts its
                    // own delay.
                    var itemIndex = lstCharacteristicInfoList.Items.IndexOf(dataItem);
                    if (lstCharacteristicInfoList.Items[itemIndex] is InfoItem item)
                    {
                        Clipboard.SetText(item.Value);
                        lblCopied.Visibility = Visibility.Visible;
                        await Task.Delay(1500);
                        lblCopied.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hidden, unlike Collapsed, keeps the control's layout space; Show makes it visible
            // again.
            this.Visibility = Visibility.Hidden;
        }
    }
}
