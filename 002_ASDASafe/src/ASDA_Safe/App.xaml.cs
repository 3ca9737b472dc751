using System.Windows;

namespace ASDA_Safe
{
    /// <summary>
    /// The application: the Bootstrapper shows MainDialogViewModel at startup.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            new Bootstrapper();
        }
    }
}
