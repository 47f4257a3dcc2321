/*
 * A wizard page that chooses which address-based bus protocols to scan and the address range for
 * each, then turns that choice into scan ranges. The constructor loads the four range bounds from
 * the shared settings and substitutes defaults for out-of-range values. It restores the checkbox
 * state only when a cable-bound interface is among the selected ones. Next parses the text boxes
 * back into the same fields and stores them with a protocol bitmask before advancing.
 * GetScanRanges builds ranges from those fields and the checkboxes, so it uses whatever the
 * constructor or Next last stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Calsaria.WyBus;
using Serilog;

namespace priteTec
{
    /// <summary>
    /// Interaction logic for SelectProtocol.xaml
    /// </summary>
    public partial class SelectProtocol : ViewBase
    {
        /// <summary>
        /// The numeric values double as bit flags: Std is 1 and Ext is 2, so a SelectedProtocols
        /// value of 3 means both were chosen.
        /// </summary>
        public enum EProtocolSelection {None, Std, Ext};

        /// <summary>
        /// Current bounds of the standard and extended ranges. setWyBusAddress keeps them within 1
        /// to 254, and GetScanRanges reads them.
        /// </summary>
        int _minAddressStd;
        int _maxAddressStd;
        int _minAddressExt;
        int _maxAddressExt;

        WyBus _wyBus;
        /// <summary>
        /// Interfaces chosen earlier in the wizard. Both interface checks and the scan-range loop
        /// iterate this list.
        /// </summary>
        List<CalsariaInterface> _selectedInterfaces;

        public SelectProtocol(WyBus wyBus, List<CalsariaInterface> selectedInterfaces, HashSet<EProtocolSelection> protocolSelection)
        {
            InitializeComponent();
            _wyBus = wyBus;
            _selectedInterfaces = selectedInterfaces;
            // The default applies when the stored value is not between 1 and 254. For example, a
            // stored 0 for the standard start becomes 1.
            setWyBusAddress(ref _minAddressStd, garbeLioWindow.Settings.StdAddressStart, 1);
            setWyBusAddress(ref _maxAddressStd, garbeLioWindow.Settings.StdAddressEnd, 60);
            setWyBusAddress(ref _minAddressExt, garbeLioWindow.Settings.ExtAddressStart, 100);
            setWyBusAddress(ref _maxAddressExt, garbeLioWindow.Settings.ExtAddressEnd, 120);

            // The tunnelling option appears only when tunnelling or advanced mode is enabled in
            // settings and at least one RS485DCUSBSERIAL interface is selected; otherwise it is
            // collapsed.
            chkAllowTunneledWyDCP.Visibility = (((garbeLioWindow.Settings.TunneledWyDcpEnabled) || (garbeLioWindow.Settings.AdvancedEnabled))
                                                    && HasRs485DcInterfaceSelected()) ? Visibility.Visible : Visibility.Collapsed;

            txtStdStart.Text = _minAddressStd.ToString();
            txtStdEnd.Text = _maxAddressStd.ToString();
            txtExtStart.Text = _minAddressExt.ToString();
            txtExtEnd.Text = _maxAddressExt.ToString();

            // All boxes start cleared, so with no cable-bound interface both protocols stay
            // unselected whatever the saved settings say.
            chkUseStdAddress.IsChecked = false;
            chkUseExtAddress.IsChecked = false;
            chkAllowTunneledWyDCP.IsChecked = false;
            brdHelpText.Visibility = Visibility.Visible;

            if (HasRs485InterfaceSelected())
            {
                lblProtocolHelp.Text = "You have selected a cable-bound interface. For devices via cable, a search range must be specified for the device addresses";
                // Bit test against the saved bitmask. The tunnelling box is restored only together
                // with the standard protocol.
                if ((garbeLioWindow.Settings.SelectedProtocols & (int)EProtocolSelection.Std) > 0)
                {
                    chkUseStdAddress.IsChecked = true;
                    chkAllowTunneledWyDCP.IsChecked = garbeLioWindow.Settings.TunneledWyDcpEnabled;
                }
                if ((garbeLioWindow.Settings.SelectedProtocols & (int)EProtocolSelection.Ext) > 0)
                {
                    chkUseExtAddress.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one selected interface has any of the listed serial or RS485
        /// port types, and false for an empty list.
        /// </summary>
        public bool HasRs485InterfaceSelected()
        {
            foreach (CalsariaInterface calsariaInterface in _selectedInterfaces)
            {
                if (calsariaInterface.InterfaceType == EPortType.MODBUSUSBSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.WBUSMODBUSUSBSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.USBSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.RS485DCUSBSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.RS485DCBLESERIAL ||
                    calsariaInterface.InterfaceType == EPortType.RS485ISO5Ch4GSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.RS485DCARDSERIAL ||
                    calsariaInterface.InterfaceType == EPortType.RS485ISO5MINISERIAL)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A narrower check, used only for the tunnelling checkbox visibility, that matches
        /// RS485DCUSBSERIAL alone.
        /// </summary>
        private bool HasRs485DcInterfaceSelected()
        {
            foreach (CalsariaInterface calsariaInterface in _selectedInterfaces)
            {
                if (calsariaInterface.InterfaceType == EPortType.RS485DCUSBSERIAL)
                {
                    return true;
                }
            }
            return false;
        }
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Accepts 1 to 254; 0, 255 and negative values fall back to the default. For example,
        /// address 255 with default 60 stores 60.
        /// </summary>
        public void setWyBusAddress(ref int value, int address, int defaultValue)
        {
            if ((0 < address) && (address < 255))
            {
                value = address;
            }
            else
            {
                value = defaultValue;
            }
        }
        /// <summary>
        /// byte.Parse limits the input to 0 to 255. "300" throws OverflowException and "abc" throws
        /// FormatException, and Next catches both. "0" parses and then falls back to the default.
        /// </summary>
        public void setWyBusAddress(ref int value, string addressString, int defaultValue)
        {
            int address = byte.Parse(addressString);
            setWyBusAddress(ref value, address, defaultValue);
        }

        public override void Next()
        {
            // Each field is written to Settings as soon as it parses. A FormatException or an
            // OverflowException (a number above 255) part way through leaves the earlier fields updated but unsaved, and returns without advancing
            // the wizard.
            try
            {
                setWyBusAddress(ref _minAddressStd, txtStdStart.Text, 1);
                garbeLioWindow.Settings.StdAddressStart = _minAddressStd;
                setWyBusAddress(ref _maxAddressStd, txtStdEnd.Text, 60);
                garbeLioWindow.Settings.StdAddressEnd = _maxAddressStd;
                setWyBusAddress(ref _minAddressExt, txtExtStart.Text, 100);
                garbeLioWindow.Settings.ExtAddressStart = _minAddressExt;
                setWyBusAddress(ref _maxAddressExt, txtExtEnd.Text, 120);
                garbeLioWindow.Settings.ExtAddressEnd = _maxAddressExt;
                garbeLioWindow.Settings.TunneledWyDcpEnabled = chkAllowTunneledWyDCP.IsChecked.Value;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                Log.Error("Wrong value in application proeprties");
                return;
            }
            // Bitmask built from the checkboxes; with both boxes checked it becomes 1 | 2 = 3.
            int selectedProtocols = 0;
            if (chkUseStdAddress.IsChecked.GetValueOrDefault())
            {
                selectedProtocols |= (int)EProtocolSelection.Std;
            }
            if (chkUseExtAddress.IsChecked.GetValueOrDefault())
            {
                selectedProtocols |= (int)EProtocolSelection.Ext;
            }
            garbeLioWindow.Settings.TunneledWyDcpEnabled = chkAllowTunneledWyDCP.IsChecked.Value;
            garbeLioWindow.Settings.SelectedProtocols = selectedProtocols;
            // Saving happens only on this success path; the early return in the catch block skips
            // it.
            garbeLioWindow.Settings.Save();
            base.Next();
        }

        /// <summary>
        /// Also switches tunnelling on the bus, but only when advanced mode is on and the box is
        /// checked. For each interface it adds a standard range, an extended range or both,
        /// according to the checkboxes, plus a BLE and a BT range for wireless interfaces. For
        /// example, two wired interfaces with both boxes checked yield four ranges.
        /// </summary>
        public List<CalsariaScanRange> GetScanRanges()
        {
            _wyBus.SetWyDcpTunnellingEnabled(garbeLioWindow.Settings.AdvancedEnabled && chkAllowTunneledWyDCP.IsChecked.Value);
            List<CalsariaScanRange> calsariaScanRanges = new List<CalsariaScanRange>();
            foreach (CalsariaInterface calsariaInterface in _selectedInterfaces)
            {
                if (chkUseStdAddress.IsChecked.GetValueOrDefault())
                {
                    calsariaScanRanges.Add(new CalsariaScanRangeStandardSystem(calsariaInterface, _minAddressStd, _maxAddressStd));
                }
                if (chkUseExtAddress.IsChecked.GetValueOrDefault())
                {
                    calsariaScanRanges.Add(new CalsariaScanRangeBlueSystem32(calsariaInterface, _minAddressExt, _maxAddressExt));
                }
                if (calsariaInterface.IsWireless)
                {
                    calsariaScanRanges.Add(new CalsariaScanRangeBle(calsariaInterface));
                    calsariaScanRanges.Add(new CalsariaScanRangeBT(calsariaInterface));
                }
            }
            return calsariaScanRanges;
        }
    }
}
