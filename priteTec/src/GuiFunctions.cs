/*
 * Lets other code trigger GUI actions through GuiFunctions: a GUI component assigns handlers to
 * its public delegate fields, and each method forwards its call, with any device or firmware
 * arguments, to the matching field. A field left unassigned turns its method into a silent no-op,
 * so calls made before wiring are dropped rather than failing. InfoItem and ComboBoxItemData are
 * plain string pairs.
 */
using Calsaria.WyBus;

namespace priteTec
{
    public class GuiFunctions
    {
        public delegate void SettingsDelegate();
        public delegate void SamplingViewDelegate();
        /// <summary>
        /// Public and reassignable: plain assignment replaces any earlier handler, while += would
        /// chain several handlers on one call.
        /// </summary>
        public SamplingViewDelegate? _valueView = null;
        public delegate void FirmwareUpdateDelegate(CalsariaDevice dev, CalsariaFirmware firmware);
        /// <summary>
        /// Receives the device and firmware exactly as passed to FirmwareUpdate; neither argument
        /// is checked for null here.
        /// </summary>
        public FirmwareUpdateDelegate? _firmwareUpdate = null;
        public delegate void WyBusAddressDelegate(CalsariaDevice dev);
        public WyBusAddressDelegate? _wyBusAddress = null;
        public GuiFunctions()
        {

        }

        #region Gui-functions triggered by OsComm. Delegates are implemented in the calling GUI component

        public void SamplingView()
        {
            // The null-conditional reads the field once, so a handler cleared between the check
            // and the call does not throw.
            _valueView?.Invoke();
        }

        public void FirmwareUpdate(CalsariaDevice dev, CalsariaFirmware firmware)
        {
            _firmwareUpdate?.Invoke(dev, firmware);
        }

        public void WyBusAddress(CalsariaDevice dev)
        {
            _wyBusAddress?.Invoke(dev);
        }

        public void AbsRel()
        {
            _absRel?.Invoke();
        }

        public void Switchbox()
        {
            _switchbox?.Invoke();
        }

        public void Info()
        {
            _info?.Invoke();
        }

        public void Exit()
        {
            _exit?.Invoke();
        }

        public void SearchDevices()
        {
            _searchDevices?.Invoke();
        }

        public void SearchDevicesFinished()
        {
            _searchDevicesFinished?.Invoke();
        }

        public void ZeromaticConfig()
        {
            _zeromaticConfig?.Invoke();
        }

        public void SamplingSelection()
        {
            _samplingSelection?.Invoke();
        }

        public delegate void AbsRelDelegate();
        public AbsRelDelegate? _absRel = null;

        public delegate void SwitchboxDelegate();
        public SwitchboxDelegate? _switchbox = null;

        public delegate void InfoDelegate();
        public InfoDelegate? _info = null;

        public delegate void ExitDelegate();
        public ExitDelegate? _exit = null;

        public delegate void SearchDevicesDelegate();
        public SearchDevicesDelegate? _searchDevices = null;

        public delegate void SearchDevicesFinishedDelegate();
        public SearchDevicesFinishedDelegate? _searchDevicesFinished = null;

        /// <summary>
        /// Reuses SettingsDelegate, the only use of that type here; ZeromaticConfig invokes it.
        /// </summary>
        public SettingsDelegate? _zeromaticConfig = null;

        public delegate void SamplingSelectionDelegate();
        public SamplingSelectionDelegate? _samplingSelection = null;
        #endregion
    }

    public class InfoItem
    {
        /// <summary>
        /// Non-nullable strings with no initializer, so they stay null until set.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ComboBoxItemData
    {
        /// <summary>
        /// Like InfoItem, both strings stay null until assigned.
        /// </summary>
        public string Txt { get; set; }
        public string Value { get; set; }
    }
}
