using System;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Splash window shown while the main window starts; it closes itself a short time after the main
    /// window is shown.
    /// </summary>
    public class SplashViewModel : Screen
    {
        private readonly DispatcherTimer closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public SplashViewModel()
        {
            // Closing the splash while it is the only window (the main window not shown yet, e.g.
            // behind a start-up message box) would end the application.
            closeTimer.Tick += (sender, e) =>
            {
                if (Application.Current.Windows.Count > 1)
                {
                    closeTimer.Stop();
                    TryClose();
                }
            };
            closeTimer.Start();
        }

        /// <summary>
        /// Read from the assembly: the splash is shown before GlobalVar.AppTitle is set.
        /// </summary>
        public string Version
        {
            get { return typeof(SplashViewModel).Assembly.GetName().Version.ToString(); }
        }
    }
}
