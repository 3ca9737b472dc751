/*
 * Shows details for one alarm chosen from a list of formatted alarm codes built from
 * GlobalDefine.AlarmInfoList. A selection, whether made in the UI or through SetDisplayAlarmInfo,
 * becomes the AlarmKey by dropping the dot. Setting the key rebuilds the troubleshooting
 * collection and raises change notifications so that the code, name and description are read
 * again. The name, the description and the numbered reason and handle texts are all looked up
 * through GlobalVar.LoadMessage, using keys formed from AlarmKey plus a suffix.
 */
using ASDA_Safe;
using ValvoRix;
using Caliburn.Micro;
using System;
using System.Xaml;

namespace ASDA_Safety.ViewModels
{
    public class AlarmInfoViewModel : Screen
    {
        #region Properties

        string AlarmKey
        {
            get
            {
                return _alarmKey;
            }
            set
            {
                _alarmKey = value;
                RefreshAlarmTroubleShooting();
                NotifyOfPropertyChange(() => AlarmCode);
                NotifyOfPropertyChange(() => AlarmName);
                NotifyOfPropertyChange(() => AlarmDescription);
                NotifyOfPropertyChange(() => SelectedAlarmCode);
                AlarmTroubleShooting.Refresh();
            }
        }
        public string AlarmCode
        {
            get
            {
                // A key is split before its last character, so "AL123" is shown as "AL12.3". An
                // empty key yields an empty string.
                if (AlarmKey != string.Empty)
                {
                    return AlarmKey.Substring(0, AlarmKey.Length - 1) + "." + AlarmKey.Substring(AlarmKey.Length - 1, 1);
                }
                else
                {
                    return "";
                }
            }
        }
        public string AlarmName
        {
            get { return GlobalVar.LoadMessage(AlarmKey + "-Name", ""); }
        }
        public string AlarmDescription
        {
            get { return GlobalVar.LoadMessage(AlarmKey + "-Content", ""); }
        }
        public BindableCollection<TroubleShootingItem> AlarmTroubleShooting { get; set; }
        public BindableCollection<string> AlarmCodeList { get; set; }

        #endregion

        #region Member

        string _alarmKey = string.Empty;
        string _selectedAlarmCode = string.Empty;

        #endregion

        #region Method

        public AlarmInfoViewModel()
        {
            AlarmTroubleShooting = new BindableCollection<TroubleShootingItem>();
            InitialGUIComponent();
        }

        void InitialGUIComponent()
        {
            AlarmCodeList = new BindableCollection<string>();
            AlarmCodeList.Clear();
            // The leading empty entry stands for "no alarm". SetDisplayAlarmInfo(0) matches it.
            AlarmCodeList.Add("");
            for (int i = 0; i < GlobalDefine.AlarmInfoList.Count; i++)
            {
                // The code is written in upper-case hex, so 0x123 gives key "AL123" and list entry
                // "AL12.3". This is the same form that AlarmCode and SetDisplayAlarmInfo produce,
                // so that string comparison against this list works.
                string alarmKey = "AL" + Convert.ToString(GlobalDefine.AlarmInfoList[i].alarmCode, 16).ToUpper();
                string alarmCode = alarmKey.Substring(0, alarmKey.Length - 1) + "." + alarmKey.Substring(alarmKey.Length - 1, 1);
                AlarmCodeList.Add(alarmCode);
            }
        }

        public string SelectedAlarmCode
        {
            get
            {
                return _selectedAlarmCode;
            }
            set
            {
                _selectedAlarmCode = value;
                // AL.60 -> AL60
                AlarmKey = _selectedAlarmCode.Replace(".", "");
                // refresh alarm info
                RefreshAlarmInfoByAlarmKey(AlarmKey);
            }
        }

        void RefreshAlarmInfoByAlarmKey(string alarmKey)
        {
            RefreshAlarmTroubleShooting();
            NotifyOfPropertyChange(() => AlarmCode);
            NotifyOfPropertyChange(() => AlarmName);
            NotifyOfPropertyChange(() => AlarmDescription);
            NotifyOfPropertyChange(() => SelectedAlarmCode);
            AlarmTroubleShooting.Refresh();
        }

        public void SetDisplayAlarmInfo(int alarmCode)
        {
            // For a code that is not in AlarmCodeList, the key is still set and its details show,
            // but the loop finds no match and SelectedAlarmCode keeps its previous value.
            AlarmKey = alarmCode != 0 ? "AL" + Convert.ToString(alarmCode, 16).ToUpper() : "";
            string alarmCodeFormat = AlarmKey != string.Empty ? AlarmKey.Substring(0, AlarmKey.Length - 1) + "." + AlarmKey.Substring(AlarmKey.Length - 1, 1) : "";

            for (int i = 0; i < AlarmCodeList.Count; i++)
            {
                if (alarmCodeFormat == AlarmCodeList[i])
                {
                    SelectedAlarmCode = AlarmCodeList[i];
                    break;
                }
            }
        }


        void RefreshAlarmTroubleShooting()
        {
            AlarmTroubleShooting.Clear();
            // An empty key leaves the troubleshooting list empty.
            if (AlarmKey == string.Empty)
            {
                return;
            }

            int i = 0;
            // Reads Reason_0, Reason_1 and so on until a lookup returns "". Numbering must
            // therefore be contiguous: a gap ends the list, and any later reasons are not shown.
            string strReason = GlobalVar.LoadMessage(AlarmKey + "-Reason_" + i.ToString(), "");
            while (strReason != "")
            {
                string strHandle = GetHandleString(i);
                AlarmTroubleShooting.Add(new TroubleShootingItem() { ReasonStr = strReason, HandleStr = strHandle });
                i++;
                strReason = GlobalVar.LoadMessage(AlarmKey + "-Reason_" + i.ToString(), "");
            }
        }

        private string GetHandleString(int reasnoIndex)
        {
            string result = string.Empty;
            int i = 0;
            // For key "AL123" and reason 0, this reads "AL123-Handle_0.0", then "-Handle_0.1" and
            // so on until a lookup returns "". Each line is followed by "\n", so the result ends
            // with a newline, or is empty when there are no lines.
            string strHandle = GlobalVar.LoadMessage(AlarmKey + "-Handle_" + reasnoIndex.ToString() + "." + i.ToString(), "");
            while (strHandle != "")
            {
                result += strHandle + "\n";
                i++;
                strHandle = GlobalVar.LoadMessage(AlarmKey + "-Handle_" + reasnoIndex.ToString() + "." + i.ToString(), "");
            }
            return result;
        }

        #endregion
    }
}
