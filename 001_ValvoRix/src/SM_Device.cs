using ValvoRix.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ValvoRix
{
    /// <summary>
    /// One safety module of the project: its parameters (built from the model data of the model and
    /// configuration it was created for), its DI/DO assignment, its communication link and the
    /// device information shown by the pages. Name and serial number are kept in the hidden groups
    /// PRODUCT_ALIAS_1/2 and SERIAL_NO as ASCII text, 4 characters per item, first character in the
    /// high byte, so they travel to and from the drive with those groups. Methods report failure by
    /// returning false and leaving the reason in debugMsg.
    /// </summary>
    public class SM_Device
    {
        #region debug
        private string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        #region Components
        public SM_Para_Worker ParaWorker { get; }
        public SM_DSIO_Worker DIOWorker { get; }
        public DeviceCOMM Comm { get; }
        public DEV_INF DevInf { get; }
        #endregion

        #region Device information
        public string SelectedModelName { get; }
        public string ConfigVerStr { get; set; }
        public string ProductDescript { get; set; }

        /// <summary>
        /// One value per SAFETY_FUNCTION (0 = not supported, 1/2 = variant), from the
        /// SupportFunctionList key of the model's section in the supported-device list.
        /// </summary>
        public int[] SupportFunctionList { get; }

        /// <summary>
        /// Kept in DevInf: taken from the configuration name ("V" + 4 hex digits) when the device
        /// is built, replaced by the version in an imported parameter file or read from the drive.
        /// </summary>
        public int FirmwareVersion
        {
            get { return DevInf.nFW_Ver; }
        }
        public string FirmwareVersionStr
        {
            get { return "V" + FirmwareVersion.ToString("X4"); }
        }

        public string SerialNumber
        {
            get { return DecodeText(GetTextItems(HIDE_GROUP_NAME.SERIAL_NO)); }
        }

        public MOTOR_TYPE MotorType { get; set; } = MOTOR_TYPE.Rotary;

        /// <summary>
        /// Whether the model lets the user choose a linear motor: SupportMotorType=1 in the model's
        /// section of the supported-device list.
        /// </summary>
        public bool isSupportMotorType { get; }

        public DEC_CAL_METHOD DecCalculateMethod { get; set; }

        /// <summary>
        /// Follows the bus type parameter (RATIO group, item 6: 0 digital safe inputs, 1 FSoE), so
        /// it changes as soon as that setting is changed or loaded.
        /// </summary>
        public OPERATION_MODE OperationMode
        {
            get { return (OPERATION_MODE)ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[BUS_TYPE_INDEX].SettingVal; }
        }
        private const int BUS_TYPE_INDEX = 6;
        #endregion

        #region Connection state
        public bool OnlineMode { get; set; }
        public ushort authorityLevel { get; set; }

        /// <summary>
        /// True when the last exchange failed in the link or in the safety packets, rather than on
        /// a parameter rule.
        /// </summary>
        public bool IsCommError
        {
            get
            {
                return Comm.ForwordErrorCode != FORWARD_ERROR.NONE
                    || ParaWorker.packageHandler.Network_Error != NETWORK_DATA_ERROR.NONE
                    || ParaWorker.packageHandler.MCU_A_Error != SAFETY_DATA_ERROR.NONE
                    || ParaWorker.packageHandler.MCU_B_Error != SAFETY_DATA_ERROR.NONE;
            }
        }
        #endregion

        /// <summary>
        /// Loads the model data of modelName/configVersion and builds the device from it. Throws
        /// when the model data cannot be loaded or does not fit the parameter layout.
        /// </summary>
        public SM_Device(string modelName, string configVersion)
        {
            if (!GlobalDefine.iniManager.LoadModelData(modelName, configVersion))
                throw new Exception("Load model data " + modelName + " " + configVersion + " failed: " + GlobalDefine.iniManager.GetDebugMsg());

            SelectedModelName = modelName;
            ConfigVerStr = configVersion;
            ProductDescript = GlobalDefine.iniManager.SupportDeviceList.ReadString(modelName, "Descript", "");

            isSupportMotorType = GlobalDefine.iniManager.SupportDeviceList.ReadInteger(modelName, "SupportMotorType", 0) == 1;
            SupportFunctionList = new int[Enum.GetNames(typeof(SAFETY_FUNCTION)).Length];
            string[] supportList = GlobalDefine.iniManager.SupportDeviceList.ReadString(modelName, "SupportFunctionList", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < supportList.Length && i < SupportFunctionList.Length; i++)
            {
                SupportFunctionList[i] = int.Parse(supportList[i].Trim());
            }

            DevInf = new DEV_INF();
            int fwVer;
            if (configVersion.StartsWith("V") && int.TryParse(configVersion.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out fwVer))
                DevInf.nFW_Ver = fwVer;

            ParaWorker = new SM_Para_Worker(true, () => MotorType);
            DIOWorker = new SM_DSIO_Worker(ParaWorker);
            Comm = new DeviceCOMM();
            if (!ParaWorker.SetDevCOMM(Comm)) throw new Exception(ParaWorker.GetDebugMsg());
        }

        #region Name and model
        public string GetDeviceName()
        {
            return DecodeText(GetTextItems(HIDE_GROUP_NAME.PRODUCT_ALIAS_1, HIDE_GROUP_NAME.PRODUCT_ALIAS_2));
        }

        /// <summary>
        /// A name is 1 to 27 letters, digits or underscores and must fit the product alias items.
        /// </summary>
        public bool IsVaildDeviceName(string name)
        {
            try
            {
                if (name == null || name.Length < 1 || name.Length > 27)
                    throw new Exception("Device name length : 1 ~ 27.");
                if (!Regex.IsMatch(name, @"^\w+$", RegexOptions.ECMAScript))
                    throw new Exception("Device name accepts letters, digits and underscore only.");
                if (name.Length > GetTextItems(HIDE_GROUP_NAME.PRODUCT_ALIAS_1, HIDE_GROUP_NAME.PRODUCT_ALIAS_2).Count * 4)
                    throw new Exception("Device name does not fit the product alias.");
                return true;
            }
            catch (Exception ex) { debugMsg = "::IsVaildDeviceName(" + name + ") : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Writes the name into the product alias items (both MCUs); changed items are marked
        /// modified, so the name is downloaded with those groups.
        /// </summary>
        public bool SetDeviceName(string name)
        {
            try
            {
                if (!IsVaildDeviceName(name)) throw new Exception(GetDebugMsg());
                EncodeText(GetTextItems(HIDE_GROUP_NAME.PRODUCT_ALIAS_1, HIDE_GROUP_NAME.PRODUCT_ALIAS_2), name);
                return true;
            }
            catch (Exception ex) { debugMsg = "::SetDeviceName() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Only a supported model, and only the one whose parameters this device holds, is taken.
        /// </summary>
        public bool SetSelectedModelName(string modelName)
        {
            try
            {
                if (!GlobalDefine.iniManager.SupportDeviceList.SectionExist(modelName))
                    throw new Exception("Model " + modelName + " is not supported.");
                if (modelName != SelectedModelName)
                    throw new Exception("The parameters of this device belong to model " + SelectedModelName + ".");
                return true;
            }
            catch (Exception ex) { debugMsg = "::SetSelectedModelName() : " + ex.Message; }
            return false;
        }
        #endregion

        #region Device functions
        /// <summary>
        /// CRC over the checksums read from the device: every safety group's, and in FSoE mode every
        /// FSoE object group's as well (16 bits each, low byte first).
        /// </summary>
        public int GetDeviceCRC(OPERATION_MODE mode)
        {
            List<byte> checksums = new List<byte>();
            foreach (SM_ParaGroup group in ParaWorker.SafeParaGroupList)
            {
                AddChecksum(checksums, group._paraModelList[group.Count - 1].RawVal);
            }
            if (mode == OPERATION_MODE.FSOE_INPUT)
            {
                foreach (SM_FSoEObjGroup group in ParaWorker.FSoEobjList)
                {
                    AddChecksum(checksums, group._objList[group.Count - 1].RawVal);
                }
            }
            return CRC.ComputeChecksum(checksums.ToArray());
        }

        /// <summary>
        /// A group checksum (16 bits) added to the list, low byte first.
        /// </summary>
        private void AddChecksum(List<byte> checksums, long pcs)
        {
            checksums.Add((byte)(pcs & 0xFF));
            checksums.Add((byte)((pcs >> 8) & 0xFF));
        }

        /// <summary>
        /// Uploads every safety, hidden and FSoE group: the values read become the setting values,
        /// the raw values count as read from the device, and the scaled values and units follow.
        /// Stops at the first group that cannot be read.
        /// </summary>
        public bool ReadAllGroup()
        {
            try
            {
                List<SM_ParaGroup> groups = new List<SM_ParaGroup>(ParaWorker.SafeParaGroupList);
                groups.AddRange(ParaWorker.HiddenParaGroupList);
                foreach (SM_ParaGroup group in groups)
                {
                    if (!ParaWorker.ReadParaGroupImage(group)) throw new Exception(ParaWorker.GetDebugMsg());
                    if (!ParaWorker.SyncGroupSettingVal_wtih_OnlineVal(group)) throw new Exception(ParaWorker.GetDebugMsg());
                }
                foreach (SM_FSoEObjGroup group in ParaWorker.FSoEobjList)
                {
                    if (!ParaWorker.ReadFSoEGroupImage(group)) throw new Exception(ParaWorker.GetDebugMsg());
                }
                ParaWorker.IsEverUploadPara = true;
                if (!ParaWorker.UpdateAllScaledParaVal()) throw new Exception(ParaWorker.GetDebugMsg());
                ParaWorker.unitSelecter.UpdateUserUnit();
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadAllGroup() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// The module's firmware version, item 0 of the hidden group FW_VERSION, becomes the
        /// device's FirmwareVersion.
        /// </summary>
        public bool ReadFirmwareVersion()
        {
            try
            {
                SM_ParaGroup group = ReadHiddenGroup(HIDE_GROUP_NAME.FW_VERSION, true);
                DevInf.nFW_Ver = (int)group._paraModelList[0].RawVal;
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadFirmwareVersion() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Reads the hidden groups SERIAL_NO and GENERAL (model name); SerialNumber then shows the
        /// module's serial number.
        /// </summary>
        public bool ReadSerialNumberAndModelName()
        {
            try
            {
                ReadHiddenGroup(HIDE_GROUP_NAME.SERIAL_NO, true);
                ReadHiddenGroup(HIDE_GROUP_NAME.GENERAL, true);
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadSerialNumberAndModelName() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Reads the bus type parameter (RATIO group, item 6) that OperationMode follows.
        /// </summary>
        public bool ReadOperationMode()
        {
            try
            {
                SM_ParaGroup group = ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO];
                if (!ParaWorker.ReadParaGroupImage(group)) throw new Exception(ParaWorker.GetDebugMsg());
                if (!ParaWorker.SyncParaSettingVal_wtih_OnlineVal(group, BUS_TYPE_INDEX)) throw new Exception(ParaWorker.GetDebugMsg());
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadOperationMode() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Drops what the module holds downloaded but not saved: a cancelling saving request for
        /// every safety group.
        /// </summary>
        public bool ClearParaState()
        {
            try
            {
                foreach (SM_ParaGroup group in ParaWorker.SafeParaGroupList)
                {
                    if (!ParaWorker.SavingGroupRequest(group, SAVING_CMD.CANCEL)) throw new Exception(ParaWorker.GetDebugMsg());
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ClearParaState() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Hook mode: the module holds a current alarm in MCU A or B (item 0 of the hidden group
        /// ALARM, which is read fresh) that an alarm reset cannot release (AlarmInf.ini ErrorRelease=0,
        /// or an alarm the model data does not know).
        /// </summary>
        public bool IsSafetyModuleHookMode(out bool isHook)
        {
            isHook = false;
            try
            {
                SM_ParaGroup group = ReadHiddenGroup(HIDE_GROUP_NAME.ALARM, false);
                isHook = IsHookAlarm(group._paraModelList[0].RawVal) || IsHookAlarm(group._paraModelList[0].RawVal_B);
                return true;
            }
            catch (Exception ex) { debugMsg = "::IsSafetyModuleHookMode() : " + ex.Message; }
            return false;
        }

        private static bool IsHookAlarm(long alarmCode)
        {
            return alarmCode != 0 && !GlobalDefine.AlarmInfoList.Exists(info => info.alarmCode == alarmCode && info.errorRelease);
        }

        /// <summary>
        /// Reads the hidden group ALARM: item 0 the current alarm, items 1..5 the history, newest
        /// first (RawVal MCU A, RawVal_B MCU B).
        /// </summary>
        public bool ReadAlarmHistory()
        {
            try
            {
                ReadHiddenGroup(HIDE_GROUP_NAME.ALARM, false);
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadAlarmHistory() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Leaves the device offline and closes its link; the link may already be closed.
        /// </summary>
        public void ReleaseDevice()
        {
            OnlineMode = false;
            Comm.DisConnect();
        }
        #endregion

        #region Passwords and service commands
        /// <summary>
        /// Group address of the module's service commands: a download image to it carries the
        /// command in slot 0 and its arguments in slots 1..13; the module echoes it when done or
        /// answers an exception code.
        /// </summary>
        private const int SERVICE_COMMAND_ADDRESS = 0x3FE0;
        private const int CMD_ALARM_RESET = 1;
        private const int CMD_FAULT_RECORDS_CLEAR = 2;
        private const int CMD_PARAMETER_RESET = 3;
        private const int CMD_SAFETY_POSITION_CLEAR = 4;
        private const int CMD_LOGIN = 0x10;
        /// <summary>Exception code of a login whose password does not match.</summary>
        private const short EXC_PASSWORD_MISMATCH = 80;

        /// <summary>
        /// Whether the module holds passwords: item 0 of the hidden group PASSWORD_1 is NOT_SET
        /// when none is stored, otherwise the level the link is logged in at (SUCCESS before a
        /// login). NULL when the status cannot be read.
        /// </summary>
        public bool ReadPasswordStatus(out PWD_STATE state)
        {
            state = PWD_STATE.NULL;
            try
            {
                SM_ParaGroup group = ReadHiddenGroup(HIDE_GROUP_NAME.PASSWORD_1, false);
                state = (PWD_STATE)group._paraModelList[0].RawVal;
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadPasswordStatus() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Stores the passwords of levels 1..3 in the module: each one as ASCII text in slots 0..1
        /// of its PASSWORD group (high byte first), downloaded and saved. The passwords never enter
        /// the workspace.
        /// </summary>
        public bool WritePassword(string[] passwords)
        {
            try
            {
                HIDE_GROUP_NAME[] groups = { HIDE_GROUP_NAME.PASSWORD_1, HIDE_GROUP_NAME.PASSWORD_2, HIDE_GROUP_NAME.PASSWORD_3 };
                for (int i = 0; i < groups.Length; i++)
                {
                    long[] image = new long[16];
                    PackText(passwords[i], image, 0, 2);
                    int address = HiddenGroup(groups[i]).ModbusAddressOfGroup;
                    if (!ParaWorker.DownloadParaGroupArray(address, image)) throw new Exception(ParaWorker.GetDebugMsg());
                    if (!ParaWorker.SavingGroupRequest(address, true)) throw new Exception(ParaWorker.GetDebugMsg());
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::WritePassword() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// The module checks the password of the level (login command: slot 1 level, slots 2..3
        /// the password as in WritePassword). A mismatch, exception 80 in a reply that came through,
        /// returns true with authEqual false.
        /// </summary>
        public bool Login(string password, int level, out bool authEqual)
        {
            authEqual = false;
            long[] args = new long[16];
            args[1] = level;
            PackText(password, args, 2, 2);
            if (SendServiceCommand(CMD_LOGIN, args))
            {
                authEqual = true;
                return true;
            }
            return Comm.ForwordErrorCode == FORWARD_ERROR.NONE &&
                (ParaWorker.packageHandler.MCU_A_ExceptionCode == EXC_PASSWORD_MISMATCH || ParaWorker.packageHandler.MCU_B_ExceptionCode == EXC_PASSWORD_MISMATCH);
        }

        /// <summary>Restores the default parameters; the module then raises alarm 0x5C10. Refused (98) while servo on.</summary>
        public bool ParameterReset()
        {
            return SendServiceCommand(CMD_PARAMETER_RESET, new long[16]);
        }

        /// <summary>Clears the stored safety positions. Refused (98) while servo on.</summary>
        public bool SafetyPositionClear()
        {
            return SendServiceCommand(CMD_SAFETY_POSITION_CLEAR, new long[16]);
        }

        /// <summary>Clears the current alarm of both MCUs.</summary>
        public bool AlarmReset()
        {
            return SendServiceCommand(CMD_ALARM_RESET, new long[16]);
        }

        /// <summary>Clears the alarm history of both MCUs.</summary>
        public bool FaultRecordsClear()
        {
            return SendServiceCommand(CMD_FAULT_RECORDS_CLEAR, new long[16]);
        }

        private bool SendServiceCommand(int command, long[] image)
        {
            image[0] = command;
            if (ParaWorker.DownloadParaGroupArray(SERVICE_COMMAND_ADDRESS, image)) return true;
            debugMsg = "::SendServiceCommand(" + command.ToString() + ") : " + ParaWorker.GetDebugMsg();
            return false;
        }

        /// <summary>Reads a hidden group, optionally taking the values read as setting values; throws on failure.</summary>
        private SM_ParaGroup ReadHiddenGroup(HIDE_GROUP_NAME name, bool sync)
        {
            SM_ParaGroup group = HiddenGroup(name);
            if (!ParaWorker.ReadParaGroupImage(group)) throw new Exception(ParaWorker.GetDebugMsg());
            if (sync && !ParaWorker.SyncGroupSettingVal_wtih_OnlineVal(group)) throw new Exception(ParaWorker.GetDebugMsg());
            return group;
        }

        /// <summary>Text as ASCII, 4 characters per slot from slot first on, first character in the high byte.</summary>
        private static void PackText(string text, long[] image, int first, int count)
        {
            for (int i = 0; i < count * 4; i++)
            {
                image[first + i / 4] = (image[first + i / 4] << 8) + (i < text.Length ? (byte)text[i] : 0);
            }
        }
        #endregion

        #region Hidden group text
        private SM_ParaGroup HiddenGroup(HIDE_GROUP_NAME name)
        {
            return ParaWorker.HiddenParaGroupList[(int)name];
        }

        /// <summary>
        /// The items of the groups that carry data, in order; the update date and checksum items at
        /// the end of each group are left out.
        /// </summary>
        private List<SM_ParaModel> GetTextItems(params HIDE_GROUP_NAME[] groups)
        {
            List<SM_ParaModel> items = new List<SM_ParaModel>();
            foreach (HIDE_GROUP_NAME name in groups)
            {
                SM_ParaGroup group = HiddenGroup(name);
                for (int i = 0; i < group.Count - 2; i++) items.Add(group._paraModelList[i]); // skip ud and cs
            }
            return items;
        }

        private string DecodeText(List<SM_ParaModel> items)
        {
            StringBuilder text = new StringBuilder();
            foreach (SM_ParaModel item in items)
            {
                for (int shift = 24; shift >= 0; shift -= 8)
                {
                    char c = (char)((item.SettingVal >> shift) & 0xFF);
                    if (c == '\0') return text.ToString();
                    text.Append(c);
                }
            }
            return text.ToString();
        }

        private void EncodeText(List<SM_ParaModel> items, string text)
        {
            long[] values = new long[items.Count];
            PackText(text, values, 0, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                items[i].SettingVal = values[i];
                items[i].SettingVal_B = values[i];
            }
        }
        #endregion
    }
}
