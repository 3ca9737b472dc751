/*
 * Holds process-wide settings and helpers: data paths, language, title, message output, localized
 * text lookup and app.config access. Display, logging and the waiting form go through delegates
 * that other code registers at runtime. Until a setter has been called, the matching calls do
 * nothing. LoadMessage reads strings from the WPF application's resources, and the configuration
 * helpers read and write appSettings.
 */
using System;
using System.IO;
using System.Configuration;
using System.Windows;

namespace ASDA_Safe
{
    public static class GlobalVar
    {
        public delegate void DisplayMessage(string message);
        public delegate void ShowWaitingForm(bool enable);

        public static bool Is_RD = false;
        public static Culture LangSW = Culture.EN;
        public static string AppTitle = string.Empty;
        public static string SysEnter = Environment.NewLine;
        /// <summary>
        /// Built from the working directory when the type is first used, not from the executable's
        /// folder. A working directory of C:\App gives C:\App\Data and C:\App\Data\Model.
        /// ModelFolderPath depends on this field being initialized first, which its earlier
        /// position in the class guarantees.
        /// </summary>
        public static string DataFolderPath = Directory.GetCurrentDirectory() + "\\Data";
        public static string ModelFolderPath = DataFolderPath + "\\Model";
        /// <summary>
        /// SetConfigurationValue opens this path's .config file.
        /// </summary>
        public static string FileName = System.Windows.Forms.Application.ExecutablePath;

        /// <summary>
        /// Every caller checks these for null, so unset delegates just drop output.
        /// </summary>
        private static DisplayMessage displayFunc;
        private static DisplayMessage logFunc;
        private static ShowWaitingForm showWatingFunc;

        public static void SetDisplayFunction(DisplayMessage func)
        {
            displayFunc = new DisplayMessage(func);
        }

        public static void SetLogFunction(DisplayMessage func)
        {
            logFunc = new DisplayMessage(func);
        }


        public static void SetWatingFormFunction(ShowWaitingForm func)
        {
            showWatingFunc = new ShowWaitingForm(func);
        }

        public static void EnableWaitingForm(bool enable)
        {
            if (showWatingFunc != null)
            {
                showWatingFunc(enable);
            }
        }

        /// <summary>
        /// Adds a timestamp and sends the text only to the display, not to the log.
        /// </summary>
        public static void ShowMessage(string message)
        {
            if (displayFunc != null)
            {
                displayFunc(GetTimeInfo() + message);
            }
        }

        /// <summary>
        /// Logs errMsg and detailMsg joined with no separator, then shows a blocking dialog. The
        /// dialog has a Details section, plus a Handle section when handleMsg is not empty.
        /// </summary>
        public static void LogAndPopupError(string errMsg, string detailMsg, string handleMsg = "")
        {
            if (handleMsg == "")
            {
                LogAndShowError(errMsg + detailMsg);
                MessageBox.Show(errMsg + "\n[" + LoadMessage("msgDetails", "Details") + "]:\n" + detailMsg, AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                LogAndShowError(errMsg + detailMsg + handleMsg);
                MessageBox.Show(errMsg + "\n\n[" + LoadMessage("msgDetails", "Details") + "]:\n" + detailMsg + "\n\n[" + LoadMessage("msgHandle", "Handle") + "]:\n" + handleMsg, AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        public static void LogAndShowInfo(string message)
        {
            // The log delegate gets the text without a time. The display gets it with one, for
            // example "-<short date>-14:05:09-[Info] :text\n".
            string log = "[Info] :" + message + "\n";
            if (logFunc != null)
            {
                logFunc(log);
            }
            if (displayFunc != null)
            {
                displayFunc(GetTimeInfo() + log);
            }
        }

        public static void LogAndShowError(string message)
        {
            string log = "[Error]:" + message + "\n";
            if (logFunc != null)
            {
                logFunc(log);
            }
            if (displayFunc != null)
            {
                displayFunc((GetTimeInfo() + log));
            }
        }

        /// <summary>
        /// Debug text goes only to the log, never to the display.
        /// </summary>
        public static void LogDebug(string message)
        {
            string log = "[Debug]:" + message + "\n";
            if (logFunc != null)
            {
                logFunc(log);
            }
        }

        public static string GetTimeInfo()
        {
            // The date part uses the current culture's short date format.
            return "-" + DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToString("HH:mm:ss") + "-";
        }

        public static string LoadMessage(string key, string defaultStr)
        {
            try
            {
                // A resource whose value is the string "Empty" counts as missing. A resource that
                // is not a string fails the cast, and the catch returns defaultStr.
                if ((Application.Current.TryFindResource(key) != null) && ((string)Application.Current.TryFindResource(key) != "Empty"))
                {
                    return (string)Application.Current.TryFindResource(key);
                }
                else
                { 
                    return defaultStr;
                }
            }
            catch (Exception)
            {
            }

            return defaultStr;
        }

        public static string GetConfigurationValue(string key)
        {
            // The AppSettings indexer returns null when the key is absent.
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        public static void SetConfigurationValue(string key,string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(FileName);
            // The key must already exist in appSettings, or Settings[key] is null and the
            // assignment throws.
            configuration.AppSettings.Settings[key].Value = value;
            configuration.Save(ConfigurationSaveMode.Modified);
            // Refreshing the cached section lets the next GetConfigurationValue read the value
            // just saved.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
