using System;
using System.Windows.Threading;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Splash window shown while the main window starts; it closes itself after a short time.
    /// </summary>
    public class SplashViewModel : Screen
    {
        private readonly DispatcherTimer closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public SplashViewModel()
        {
            closeTimer.Tick += (sender, e) =>
            {
                closeTimer.Stop();
                TryClose();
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
