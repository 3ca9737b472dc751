// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): IWindowManager and WindowManager, which show a
// view model in a window (modal or not). Written from the application's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// The application only registers the WindowManager under this interface in its container and
    /// calls the WindowManager itself, so it carries no members.
    /// </summary>
    public interface IWindowManager
    {
    }

    /// <summary>
    /// Finds the view of a view model (FooViewModel -> FooView), binds it to the model and shows it
    /// in a window: a Window view is shown as it is, any other view is wrapped in a new Window.
    /// A Screen is activated when shown and deactivated (closed) when its window closes.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Shows the model's view as a modal dialog owned by the active window and returns the
        /// dialog result. context must be null (views have no variants); settings are not applied.
        /// </summary>
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Window window = CreateWindow(rootModel, true, context);
            ActivateModel(rootModel);
            return window.ShowDialog();
        }

        /// <summary>
        /// Shows the model's view in a modeless window.
        /// </summary>
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Window window = CreateWindow(rootModel, false, context);
            ActivateModel(rootModel);
            window.Show();
        }

        /// <summary>
        /// Shows the root view model as the application's main window.
        /// </summary>
        internal void ShowMainWindow(object rootModel)
        {
            Window window = CreateWindow(rootModel, false, null);
            if (Application.Current != null)
            {
                Application.Current.MainWindow = window;
            }
            ActivateModel(rootModel);
            window.Show();
        }

        private static void ActivateModel(object rootModel)
        {
            Screen screen = rootModel as Screen;
            if (screen != null)
            {
                screen.Activate();
            }
        }

        private static Window CreateWindow(object rootModel, bool isDialog, object context)
        {
            if (rootModel == null)
            {
                throw new ArgumentNullException("rootModel");
            }
            if (context != null)
            {
                throw new NotSupportedException("A view context is not supported; pass null.");
            }
            UIElement view = ViewLocator.LocateForModel(rootModel);
            ViewModelBinder.Bind(rootModel, view);

            Window window = view as Window;
            bool wrapped = window == null;
            if (wrapped)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    window.Title = Application.Current.MainWindow.Title;
                }
            }
            if (isDialog && window.Owner == null)
            {
                Window owner = FindOwner(window);
                if (owner != null)
                {
                    window.Owner = owner;
                    if (wrapped)
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                }
            }

            Screen screen = rootModel as Screen;
            if (screen != null)
            {
                screen.AttachWindow(window, isDialog);
            }
            return window;
        }

        /// <summary>
        /// The active visible window of the application, else its main window when visible.
        /// </summary>
        private static Window FindOwner(Window window)
        {
            if (Application.Current == null)
            {
                return null;
            }
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible && w != window);
            if (owner == null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible && Application.Current.MainWindow != window)
            {
                owner = Application.Current.MainWindow;
            }
            return owner;
        }
    }
}
