/*
 * Lists the bus's wire interfaces so the user can choose which to use, and stores the choice as
 * JSON in the settings. The previously saved URL list is read once in the constructor.
 * refreshInterface rebuilds the wrapped entries from the bus, sorts them by port type and
 * preselects those whose URL was saved. When interfaces are added or removed, the bus's interface
 * status event triggers a rebuild on the UI thread. Next writes the selected URLs back before
 * moving on.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Calsaria.WyBus;

namespace priteTec
{
    /// <summary>
    /// Wraps one interface with a selected flag for list binding. Image decodes the Base64 icon
    /// again on every read.
    /// </summary>
    public class lstInterface
    {
        private CalsariaInterface _itf;
        private bool _selected;
        public lstInterface(CalsariaInterface itf, bool selected)
        {
            _itf = itf;
            _selected = selected;
        }
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public CalsariaInterface Interface { get { return _itf; } }
        public string TypeName { get { return _itf.InterfaceTypeName; } }
        public string Name { get { return _itf.Description; } }
        public string Url { get { return _itf.URL; } }
        public BitmapImage Image { get { return Utils.Base64ToBitmapImage(_itf.Icon); } }
    }

    /// <summary>
    /// Interaction logic for SelectInterfaces.xaml
    /// </summary>
    public partial class SelectInterfaces : ViewBase
    {
        private WyBus _wyBus;
        private List<lstInterface> _interfaces = new List<lstInterface>();
        private List<string>? _selInterfaces;

        public SelectInterfaces(WyBus wyBus)
        {
            InitializeComponent();
            _wyBus = wyBus;
            _wyBus.LeaveAddedBtDeviceConnected(true);
            try
            {
                // Malformed JSON or a missing setting leaves the saved list empty instead of
                // failing.
                _selInterfaces = JsonSerializer.Deserialize<List<string>>(garbeLioWindow.Settings.SelectedInterface);
            }
            catch (JsonException)
            {
            }
            catch (ArgumentNullException)
            {
            }

            if (_selInterfaces == null)
                _selInterfaces = new List<string>();
            refreshInterface();
            _wyBus.OnInterfaceStatus += _wyBus_onInterfaceStatus;
        }

        private void refreshInterface()
        {
            _interfaces = new List<lstInterface>();
            foreach (var itf in _wyBus.Interfaces)
            {
                // Only interfaces with IsCalsariaWire set are offered.
                if (itf.IsCalsariaWire)
                {
                    _interfaces.Add(new lstInterface(itf, _selInterfaces.Contains(itf.URL)));
                }                
            }
            // List.Sort is not stable, so interfaces with the same port type may come out in any
            // order among themselves.
            _interfaces.Sort(delegate (lstInterface itf1, lstInterface itf2)
            {
                int t1 = getInterfaceSortPriority(itf1);
                int t2 = getInterfaceSortPriority(itf2);
                if (t1 > t2)
                    return 1;
                else if (t1 < t2) 
                    return -1;                
                return 0;
            });

            lstInterfaces.ItemsSource = null;
            lstInterfaces.ItemsSource = _interfaces;
            // Preselection comes from the URLs loaded in the constructor, not from the list's
            // selection before the rebuild.
            foreach (lstInterface itf in _interfaces)
            {
                if (itf.Selected)
                {
                    lstInterfaces.SelectedItems.Add(itf);
                }
            }            
        }

        private void _wyBus_onInterfaceStatus(CalsariaInterface itf, EInterfaceStatus status)
        {
            Utils.RunOnUIThread(() =>
            {
                // Other status changes leave the list as it is.
                if (status == EInterfaceStatus.Added || status == EInterfaceStatus.Removed)
                {
                    refreshInterface();
                }             
            });
        }

        private static int getInterfaceSortPriority(lstInterface itf)
        {
            List<EPortType> order = new List<EPortType>
            {
                EPortType.IFPT_None,
                EPortType.IFPT_Ethernet,
                EPortType.IFPT_Ble,
                EPortType.IFPT_USBFTDI,
                EPortType.IFPT_Wifi,
                EPortType.IFPT_USBLinux,
                EPortType.IFPT_XBee,
                EPortType.IFPT_WEBServer,
                EPortType.IFPT_MessageRouter,
                EPortType.IFPT_MesseageRouterLink,
                EPortType.IFPT_MesseageRouterLink, 
                EPortType.IFPT_UDP,
                EPortType.IFPT_Modbus,
                EPortType.IFPT_Inter,                
            };
            int pos = order.IndexOf(itf.Interface.InterfaceType);
            // Types missing from the order list get 255 and sort after every listed type. Listed
            // types sort by position, so Ethernet at 1 comes before Ble at 2.
            return pos < 0 ? 0xff : pos;
        }        

        public List<CalsariaInterface> SelectedInterfaces
        {
            get
            {
                return lstInterfaces.SelectedItems.Cast<lstInterface>().Select(d => d.Interface).ToList();
            }
        }

        public override void Next()
        {
            // Only the URLs are stored, in the same form the constructor reads back on the next
            // visit.
            string selInterfaces = JsonSerializer.Serialize(lstInterfaces.SelectedItems.Cast<lstInterface>().Select(itf => itf.Interface.URL).ToList());
            garbeLioWindow.Settings.SelectedInterface = selInterfaces;
            base.Next();
        }
    }
}
