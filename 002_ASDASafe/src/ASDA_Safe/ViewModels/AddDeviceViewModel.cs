/*
 * Backs a dialog for adding a device to a project. Model names come from the sections of the
 * supported-device list, and the subfolders under that model's data folder fill the config list.
 * The device name and IP address are checked as the user types, and the error flags drive both the
 * red or black text brushes and the CanClickOK guard. On OK, offline mode closes at once;
 * otherwise the dialog connects to the device, reads its safety firmware version and, unless Is_RD
 * is set, requires that version to match a config folder name. The caller reads SelectedResult
 * after the dialog closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

using Caliburn.Micro;

using static ASDA_Safe.GlobalVar;
using System.Linq.Expressions;

using static ValvoRix.GlobalDefine;
using ValvoRix;
using System.Threading;

namespace ASDA_Safe.ViewModels
{
    public class AddDeviceViewModel : Conductor<object>
    {
        /// <summary>
        /// Holds the message of the last exception caught in ReadFwVersion, so that Click_OK can
        /// log it after a failed read.
        /// </summary>
        private string debugMsg = string.Empty;

        /// <summary>
        /// Prefixes the type name to the stored message, giving text such as
        /// "AddDeviceViewModel::ReadFwVersion() :Failed to establish connection. ..." for the debug
        /// log.
        /// </summary>
        public string GetDebugMsg()
        {
            return base.GetType().Name + debugMsg;
        }


        //v---Model NameList---v//
        public BindableCollection<ComboBoxItem> ModelNameItems { get; set; }

        private int _modelIndex;
        public int ModelIndex
        {
            get
            {
                return _modelIndex;
            }
            set
            {
                _modelIndex = value;
                // The selected model's name is the section to read, and its "Descript" key becomes
                // the description; a missing key yields an empty string.
                DeviceDescript = iniManager.SupportDeviceList.ReadString(ModelNameItems[_modelIndex].Name, "Descript", "");
                NotifyOfPropertyChange(() => ModelIndex);

                //Update ModelConfigList
                UpdateConfigList();
            }
        }

        // #########Update ModelConfigList########
        private string _deviceDescript;
        public string DeviceDescript
        {
            get
            {
                return _deviceDescript;
            }
            set
            {
                _deviceDescript = value;
                NotifyOfPropertyChange(() => DeviceDescript);
                
            }
        }

        public BindableCollection<ComboBoxItem> ConfigItems { get; set; }

        private int _configIndex;
        public int ConfigIndex
        {
            get
            {
                return _configIndex;
            }
            set
            {
                _configIndex = value;
                NotifyOfPropertyChange(() => ConfigIndex);

            }
        }

        // #########Initial list##########//

        private void InitialModelNameList()
        {
            // Each section becomes one item, with its position in ContentList as its ID, so IDs
            // match the list order.
            ModelNameItems.Clear();
            for (ushort i = 0; i < iniManager.SupportDeviceList.ContentList.Count; i++)
            {
                ModelNameItems.Add(new ComboBoxItem()
                {
                    Name = iniManager.SupportDeviceList.ContentList[i].SectionName,
                    ID = i
                });
            }
            // Setting the property rather than the field reads the description and fills the
            // config list for the first model. This needs at least one section, because the setter
            // indexes ModelNameItems.
            ModelIndex = 0;
        }

        private void UpdateConfigList()
        {
            ConfigItems.Clear();
            // The config folder is DataFolderPath\Model\<model name>. When it does not exist, the
            // config list is left empty and ConfigIndex keeps its old value.
            string ConfigPath = GlobalVar.DataFolderPath + @"\Model\" + ModelNameItems[ModelIndex].Name;
            if (!Directory.Exists(ConfigPath))
            {
                return;
            }
            string[] expectedVers = Directory.GetDirectories(ConfigPath);
            for (ushort i = 0; i < expectedVers.Length; i++)
            {
                // Only the last path segment is kept, so a folder ...\Model\X\V01A2 appears as
                // "V01A2". CheckFwVerSupport compares these names with the firmware string.
                ConfigItems.Add(new ComboBoxItem()
                {
                    Name = expectedVers[i].Substring(expectedVers[i].LastIndexOf("\\") + 1),
                    ID = i
                });
            }
            // Selects the last folder found; a model folder with no subfolders gives -1.
            ConfigIndex = ConfigItems.Count - 1;
        }

        private bool hasDeviceNameError;
        public bool HasDeviceNameError
        {
            get { return hasDeviceNameError; }
            set
            {
                hasDeviceNameError = value;
                NotifyOfPropertyChange(() => HasDeviceNameError);
                NotifyOfPropertyChange(()=> DeviceNameWordColor);
                // CanClickOK is computed from both error flags, so each flag's setter must raise
                // it again for the OK button to refresh.
                NotifyOfPropertyChange(() => CanClickOK);

            }
        }
        private bool hasIPError;
        public bool HasIPError
        {
            get { return hasIPError; }
            set
            {
                hasIPError = value;
                NotifyOfPropertyChange(() => HasIPError);
                NotifyOfPropertyChange(() => IPForegroundColor);
                NotifyOfPropertyChange(() => CanClickOK);
            }
        }

        public Brush DeviceNameWordColor
        {
            get
            {
                if (hasDeviceNameError)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }
        public Brush IPForegroundColor
        {
            get
            {
                if (hasIPError)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Black;
                }
            }
            
        }


        private bool _useOffLine;
        public bool UseOffLine
        {
            get
            {
                return _useOffLine;
            }
            set
            {
                _useOffLine = value;
                // The visibility of the config selector depends on this flag, so it is raised
                // here.
                NotifyOfPropertyChange(() => ConfigSelectVis);
            }
        }


        private Result_ID _result;
        public Result_ID SelectedResult
        {
            get
            {
                return _result;
            }
        }

        /// <summary>
        /// The project whose device list IsDuplicateIP searches; when it is null, no duplicate
        /// check is made.
        /// </summary>
        private SM_Project_Worker pProject;

        public string _deviceName;
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                NotifyOfPropertyChange(() => DeviceName);
            }
        }
        public string DeviceNameToolTip{ get; set; }

        /// <summary>
        /// By this point the field initializer has already loaded IPAddress from the configuration,
        /// so the default address is checked at once. pProject is assigned before the duplicate
        /// check because IsDuplicateIP reads it.
        /// </summary>
        public AddDeviceViewModel(in SM_Project_Worker pProject)
        {
            ModelNameItems = new BindableCollection<ComboBoxItem>();
            ConfigItems = new BindableCollection<ComboBoxItem>();
            InitialModelNameList();
            UpdateConfigList();
            this.pProject = pProject;


            if (!IsValidIP(IPAddress))
            {
                HasIPError = true;
            }
            if (IsDuplicateIP(IPAddress))
            {
                HasIPError = true;
            }
        }

        public string _ipAddress = GlobalVar.GetConfigurationValue("IP");
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                NotifyOfPropertyChange(() => IPAddress);
            }
        }

        public Visibility ConfigSelectVis
        {
            get
            {
                // Is_RD always shows the config selector; otherwise the selector is shown only in
                // offline mode.
                if (Is_RD)
                {
                    return Visibility.Visible;
                }
                if (_useOffLine == false)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }


        public bool CanClickOK
        {
            get
            {
                // Caliburn.Micro pairs this property with Click_OK by name, so OK is enabled only
                // while both the name and the IP are error-free.
                return !HasDeviceNameError && !HasIPError;
            }
        }

        //v----Active Event---v//
        public void Click_OK()
        {
            // Offline mode needs no connection, so no firmware check is made and the config chosen
            // by the user stands.
            if (UseOffLine)
            {
                _result = Result_ID.ID_OK;
                TryClose();
                return;
            }

            // A failed read shows the popup and writes the exception text saved by ReadFwVersion
            // to the debug log. The dialog then stays open.
            if (!ReadFwVersion(out string FwVerStr))
            {
                LogAndPopupError(GlobalVar.LoadMessage("msgConnectNG", "connect failed"), GlobalVar.LoadMessage("msgFirmwareVersionFailed", "Read firmware version failed."), GlobalVar.LoadMessage("msgConnectAbnormalHandle", "Please check whether the connection is abnormal."));
                LogDebug(GetDebugMsg());
                return;
            }
            else
            {
                if (!Is_RD)
                {
                    // The firmware must match a config folder of the current model; on a match,
                    // CheckFwVerSupport also selects that config.
                    if (!CheckFwVerSupport(FwVerStr))
                    {
                        LogAndPopupError(GlobalVar.LoadMessage("msgConnectNG", "connect failed"), GlobalVar.LoadMessage("msgUnsupportedFW", "Unsupported firmware version."), "");
                        return;
                    }
                }
            }
            _result = Result_ID.ID_OK;
            TryClose();
        }

        private bool ReadFwVersion(out string FwVerStr)
        {
            FwVerStr = string.Empty;
            try
            {
                DeviceCOMM COMM = new DeviceCOMM();
                COMM.IPAddress = IPAddress;
                // Both the address and the port ID derived from it are set before connecting.
                COMM.ComPortID = COMM.ConvertIPToPortID(IPAddress);

                bool isConnected = COMM.Connect();
                // Makes up to four attempts in all, one initial and three retries 500 ms apart, so
                // a dead device blocks the calling thread for at least 1.5 s.
                for (ushort i = 0; !isConnected && i < 3; i++)
                {
                    Thread.Sleep(500);
                    isConnected = COMM.Connect();
                }
                if (isConnected == false)
                {
                    throw new Exception("Failed to establish connection. " + COMM.GetDllErrMsg());
                }

                if (!COMM.ReadSafetyFwVer(out long intFWversion))
                {
                    string errMsg = COMM.GetDllErrMsg();
                    COMM.DisConnect();
                    throw new Exception("Read Firmware Version failed " + errMsg);
                }

                // Reached only on success; a failed firmware read disconnects above.
                COMM.DisConnect();
                // Formats the version as at least four uppercase hex digits after a "V". For
                // example, 418 (0x1A2) becomes "V01A2", and 0x12345 becomes "V12345".
                FwVerStr = "V" + string.Format("{0:X4}", intFWversion).ToUpper();
                return true;
            }
            catch(Exception ex)
            {
                // Every failure ends here and returns false with FwVerStr still empty; only the
                // message is kept.
                debugMsg = ("::ReadFwVersion() :" + ex.Message);
            }

            return false;
        }
        private bool CheckFwVerSupport(string fwVerStr)
        {
            // Makes an exact, case-sensitive string comparison. The first matching folder wins and
            // becomes the selected config.
            for (int i = 0; i < ConfigItems.Count; i++)
            {
                if (fwVerStr == ConfigItems[i].Name)
                {
                    ConfigIndex = i;
                    return true;
                }
            }
            return false;
        }

        public void Click_Cancel()
        {
            _result = Result_ID.ID_CANCEL;
            TryClose();
        }


        //v----Device Name Event----v//
        public void DeviceNameChanged(object sender, TextCompositionEventArgs e)
        {
            // Both flags are reset first, so a name that becomes valid clears an earlier error.
            HasDeviceNameError = false;
            DeviceNameToolTip = null;
            string newName = (sender as TextBox).Text;
            if (!IsVaildDeviceName(newName))
            {
                DeviceNameToolTip = GlobalVar.LoadMessage("msgInvalidDevieName", "Invalid device name");
                HasDeviceNameError = true;
            }
            // DeviceNameToolTip is an auto-property that raises no change notice of its own, so
            // the notice is raised here.
            NotifyOfPropertyChange(() => DeviceNameToolTip);
            DeviceName = newName;
          
        }

        public bool IsVaildDeviceName(string inputName)
        {
            try
            {
                // Accepts lengths of 1 to 27. A longer or empty name throws, and a null name
                // throws on Length; both are caught and give false.
                if (inputName.Length > 27 || inputName.Length <= 0)
                {
                    throw new System.Exception("Devcie Name Length : 1 ~ 27.");
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        //only accept word characters (letters, digits and underscore)
        public void DeviceName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each piece of typed text must consist only of such characters; a piece that fails
            // the match is marked handled and never reaches the box.
            string sCon = @"^\w+$";
            Regex re = new Regex(sCon);
            if (!re.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        //v----IP Address TextBox Event----v//
        public void IP_TextChanged(object sender, TextCompositionEventArgs e)
        {
            HasIPError = false;

            // Checks the bound IPAddress rather than the sender's text. It returns early so that
            // the "invalid" tooltip is not replaced, and only well-formed addresses go on to the
            // duplicate check.
            if (!IsValidIP(IPAddress))
            {
                HasIPError = true;
                return;
            }   
            
            if(IsDuplicateIP(IPAddress))
            {
                HasIPError = true;
            }
        }

        public void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //block space can't press 
            e.Handled = e.Key == System.Windows.Input.Key.Space;
        }

        private string _IPcommTipStr = string.Empty;
        public string IPAddrTipStr
        {
            get
            {
                return _IPcommTipStr;
            }
            set
            {
                _IPcommTipStr = value;
                NotifyOfPropertyChange(() => IPAddrTipStr);
            }
        }


        private bool IsValidIP(string strIP)
        {
            bool isIP = false;
            try
            {
                // The pattern is anchored, so the whole text must be four dot-separated groups of
                // one to three digits; the Split and the range checks do the rest. A part that
                // fails to parse throws, is caught, and leaves the address invalid.
                if (Regex.IsMatch(strIP, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$"))
                {
                    string[] ipArray = strIP.Split('.');
                    if (ipArray.Length == 4)
                    {
                        if (int.Parse(ipArray[0]) < 256 & int.Parse(ipArray[1]) < 256 & int.Parse(ipArray[2]) < 256 & int.Parse(ipArray[3]) < 256)
                        {
                            isIP = true;
                        }
                        else
                        {
                            isIP = false;
                        }
                    }
                    else
                    {
                        isIP = false;
                    }
                }
            }
            catch(Exception)
            {
            }

            if (isIP == false)
            {
                // The tooltip is set only on failure; a valid address leaves the earlier tooltip
                // text in place.
                IPAddrTipStr = GlobalVar.LoadMessage("msgInvalidIP", "Invalid IP Address.");
            }
            return isIP;
        }

        //Check if the entered IP is duplicated with the current Devices in Project.
        private bool IsDuplicateIP(string strIP)
        {
            if (pProject == null)
            {
                return false;
            }

            for (int i = 0; i < pProject.devList.Count; i++)
            {

                if (strIP == pProject.devList[i].Comm.IPAddress)
                {
                    this.IPAddrTipStr = GlobalVar.LoadMessage("msgDuplicateIP", "This Address conflicts with the following devices:");
                    this.IPAddrTipStr += pProject.devList[i].GetDeviceName();
                    return true;
                }
            }
            return false;
        }
    }
}
