/*
 * Extends ParentNode with a notification flag and raises property-change events for observers.
 * Setting HasActiveNotification turns null into false and ignores unchanged values; otherwise it
 * stores the value, raises the event, logs, and calls the overridable SetNodeNotification hook.
 * updateHasActiveNotification only stores the flag and raises the event. ValueUpdated and
 * UnitUpdated let callers announce changes to Value and Unit.
 */
using Serilog;

namespace priteTec
{
    public class NodeWithNotification
                : ParentNode,
                  System.ComponentModel.INotifyPropertyChanged
    {
        private bool _hasActiveNotification = false;

        public event
                System.ComponentModel.PropertyChangedEventHandler
                PropertyChanged;

        public bool? HasActiveNotification
        {
            get { return _hasActiveNotification; }
            set { setHasActiveNotification(value); }
        }

        public NodeWithNotification()
        {
        }

        protected virtual void SetNodeNotification(bool isEnabled)
        {
        }

        public void updateHasActiveNotification(bool isEnabled)
        {
            _hasActiveNotification = isEnabled;
            NotifyPropertyChanged("HasActiveNotification");
        }

        private void setHasActiveNotification(bool? value)
        {
            // Null counts as false, so assigning null while the flag is already false returns
            // without any event.
            if (!value.HasValue)
            {
                value = false;
            }

            if (value == _hasActiveNotification)
            {
                return;
            }

            _hasActiveNotification = value.Value;
            NotifyPropertyChanged("HasActiveNotification");
            Log.Information($"Set notification of {ToString()} to {value}");
            // Runs after the event and the log, so overrides see the flag already stored.
            SetNodeNotification(_hasActiveNotification);
        }

        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new(info));
        }

        public void ValueUpdated()
        {
            PropertyChanged?.Invoke(this, new("Value"));
        }

        public void UnitUpdated()
        {
            PropertyChanged?.Invoke(this, new("Value"));
            PropertyChanged?.Invoke(this, new("Unit"));
        }
    }
}
