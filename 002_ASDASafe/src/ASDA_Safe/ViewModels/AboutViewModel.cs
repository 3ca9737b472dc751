/*
 * Gives the about window its title and version, and closes the window when OK is clicked.
 */
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// About window: the application title and version.
    /// </summary>
    public class AboutViewModel : Screen
    {
        public string AppTitle
        {
            get { return GlobalVar.AppTitle; }
        }

        public string Version
        {
            // The version is read from the running assembly's metadata, not from GlobalVar.
            get { return typeof(AboutViewModel).Assembly.GetName().Version.ToString(); }
        }

        public void Click_OK()
        {
            TryClose();
        }
    }
}
