using System.Windows;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Tab indices of the alarm screen; current alarms is index zero.
    /// </summary>
    internal enum ALARM_TAB
    {
        CURRENT_ALARM = 0,
        ALARM_HISTORY
    }
}
