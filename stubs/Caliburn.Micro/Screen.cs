// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): Screen, the base of the application's view
// models (activation, parent, closing its window). Written from the application's calls.
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// A view model with a life cycle: it is activated when its window is shown or when a
    /// conductor activates it, and deactivated (closed) when its window closes.
    /// </summary>
    public class Screen : PropertyChangedBase
    {
        private bool isActive;
        private Window window;
        private bool isDialog;

        /// <summary>
        /// The object that owns this screen: the conductor that activated it, or whatever the
        /// application sets.
        /// </summary>
        public object Parent { get; set; }

        /// <summary>
        /// Closes the window the WindowManager opened for this screen. For a dialog a given
        /// dialogResult becomes the result of ShowDialog; without one ShowDialog returns false.
        /// A screen that has no window of its own has nothing to close.
        /// </summary>
        public void TryClose(bool? dialogResult = null)
        {
            if (window == null)
            {
                return;
            }
            if (isDialog && dialogResult.HasValue)
            {
                window.DialogResult = dialogResult;
            }
            else
            {
                window.Close();
            }
        }

        /// <summary>
        /// Called when the screen stops being active; close is true when it will not come back
        /// (its window closed).
        /// </summary>
        protected virtual void OnDeactivate(bool close)
        {
        }

        internal bool IsActive
        {
            get { return isActive; }
        }

        internal void Activate()
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            ActivateChildren();
        }

        internal void Deactivate(bool close)
        {
            if (!isActive)
            {
                return;
            }
            isActive = false;
            DeactivateChildren(close);
            OnDeactivate(close);
        }

        internal virtual void ActivateChildren()
        {
        }

        internal virtual void DeactivateChildren(bool close)
        {
        }

        /// <summary>
        /// Called by the WindowManager: the screen is shown in this window until it closes.
        /// </summary>
        internal void AttachWindow(Window owner, bool dialog)
        {
            window = owner;
            isDialog = dialog;
            owner.Closed += (sender, e) =>
            {
                if (window == owner)
                {
                    window = null;
                }
                Deactivate(true);
            };
        }
    }
}
