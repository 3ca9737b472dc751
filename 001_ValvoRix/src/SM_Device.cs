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
        public string SelectedModelName { get; private set; }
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
                SelectedModelName = modelName;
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
                long pcs = group._paraModelList[group.Count - 1].RawVal;
                checksums.Add((byte)(pcs & 0xFF));
                checksums.Add((byte)((pcs >> 8) & 0xFF));
            }
            if (mode == OPERATION_MODE.FSOE_INPUT)
            {
                foreach (SM_FSoEObjGroup group in ParaWorker.FSoEobjList)
                {
                    long pcs = group._objList[group.Count - 1].RawVal;
                    checksums.Add((byte)(pcs & 0xFF));
                    checksums.Add((byte)((pcs >> 8) & 0xFF));
                }
            }
            return CRC.ComputeChecksum(checksums.ToArray());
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
            for (int i = 0; i < items.Count; i++)
            {
                long val = 0;
                for (int j = i * 4; j < i * 4 + 4; j++)
                {
                    val = (val << 8) + (j < text.Length ? (byte)text[j] : 0);
                }
                items[i].SettingVal = val;
                items[i].SettingVal_B = val;
            }
        }
        #endregion
    }
}
