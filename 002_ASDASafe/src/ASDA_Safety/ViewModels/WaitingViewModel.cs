using Caliburn.Micro;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// Waiting window model created by the main dialog; the waiting state itself is shown through
    /// MainDialogViewModel.IsWaiting.
    /// </summary>
    public class WaitingViewModel : Screen
    {
    }
}
