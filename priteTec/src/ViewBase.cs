/*
 * Base for wizard pages: it stores the host's next, back and cancel callbacks and its
 * button-enabling callback. Next, Back and Cancel call those callbacks when they are set. The
 * Available properties report which callbacks were supplied. The unit properties read and write
 * garbeLioWindow.Settings directly and then call the onUnitChanged hook, which subclasses can
 * override to react.
 */
using System.Windows;
using System.Windows.Controls;
using Calsaria.WyBus;

namespace priteTec
{
    public class ViewBase : Canvas
    {
        public delegate void onNextClick();
        public delegate void onBackClick();
        public delegate void onCancelClick();
        /// <summary>
        /// Same signature as View.enabledButtons, which is what the host passes in.
        /// </summary>
        public delegate void enabledButtons(bool next, bool back, bool cancel, bool unitSelection);

        onNextClick _onNext;
        onBackClick _onBack;
        onCancelClick _onCancel;
        enabledButtons _enabledButtons;

        public EDisplayInclinationUnit SelectedUnitInclination
        {
            get
            {
                return garbeLioWindow.Settings.InclinationUnit;
            }
            set
            {
                // The setting is stored before onUnitChanged runs, so an override that reads the
                // getter sees the new unit.
                garbeLioWindow.Settings.InclinationUnit = value;
                onUnitChanged();
            }
        }

        public EDisplayTemperaturUnit SelectedUnitTemperature
        {
            get
            {
                return garbeLioWindow.Settings.TemperatureUnit;
            }
            set
            {
                garbeLioWindow.Settings.TemperatureUnit = value;
                onUnitChanged();
            }
        }

        public virtual void Init()
        {
        }

        public void setWizard(onNextClick onNext, onBackClick onBack, onCancelClick onCancel, enabledButtons enabledButtons, bool unitSelectionAvailable)
        {
            // The delegates are stored first because the Available properties read them for the
            // initial button state.
            setButtonDelegates(onNext, onBack, onCancel);
            _enabledButtons = enabledButtons;
            // A null callback disables its button. For example, passing null for onBack gives
            // BackAvailable false, so Back starts disabled.
            _enabledButtons?.Invoke(NextAvailable, BackAvailable, CancelAvailable, unitSelectionAvailable);
        }

        /// <summary>
        /// Replacing the callbacks here does not refresh the buttons; call SetButtonsEnable
        /// afterwards when their state should change.
        /// </summary>
        public void setButtonDelegates(onNextClick onNext, onBackClick onBack, onCancelClick onCancel)
        {
            _onNext = onNext;
            _onBack = onBack;
            _onCancel = onCancel;
        }

        public void SetButtonsEnable(bool next, bool back, bool cancel, bool unitSelection)
        {
            _enabledButtons?.Invoke(next, back, cancel, unitSelection);
        }

        public bool NextAvailable
        {
            get
            {
                return _onNext != null;
            }
        }
        public bool BackAvailable
        {
            get
            {
                return _onBack != null;
            }
        }
        public bool CancelAvailable
        {
            get
            {
                return _onCancel != null;
            }
        }

        /// <summary>
        /// When no callback was supplied, this does nothing.
        /// </summary>
        public virtual void Next()
        {
            _onNext?.Invoke();
        }

        public virtual void Back()
        {
            _onBack?.Invoke();
        }
        public virtual void Cancel()
        {
            _onCancel?.Invoke();
        }

        protected virtual void onUnitChanged()
        {

        }
    }
}
