using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ValvoRix
{
    /// <summary>
    /// Library-wide data: the ini files of the data folder, the alarm list and the exception codes
    /// of the safety module.
    /// </summary>
    public static class GlobalDefine
    {
        public static IniManager iniManager = new IniManager();
        public static List<AlarmInfo> AlarmInfoList = new List<AlarmInfo>();
        public static List<ASDExceptionItem> ASDExceptionList = new List<ASDExceptionItem>();

        /// <summary>
        /// Application group numbers: 0..19 safety groups (P), 20..60 safety-bus object groups
        /// (O), 61..79 and 83 hidden groups (H), 80..82 reserved.
        /// </summary>
        public static GROUP_TYPE GetGroupType(int groupIndex)
        {
            if (groupIndex < 20) { return GROUP_TYPE.SAFE; }
            if (groupIndex < 61) { return GROUP_TYPE.FSOE; }
            if (groupIndex < 80 || groupIndex == 83) { return GROUP_TYPE.HIDDEN; }
            return GROUP_TYPE.REVERSE;
        }

        /// <summary>
        /// The safety group of a safety function; SLS has two groups, SLS1 comes first.
        /// </summary>
        public static SAFE_GROUP_NAME TransTo_PARA_GROUP_FUNCTION(SAFETY_FUNCTION function)
        {
            return (SAFE_GROUP_NAME)Enum.Parse(typeof(SAFE_GROUP_NAME), function == SAFETY_FUNCTION.SLS ? "SLS1" : function.ToString());
        }
    }

    /// <summary>
    /// One exception code of the safety module, from the ASD_EXCPTION section of SysMessage.ini.
    /// </summary>
    public class ASDExceptionItem
    {
        public int errCode;
        public string strErrCode;
        public string ErrDescription;
    }

    /// <summary>
    /// The ini files of the data folder: SupportDevice.ini, and for the chosen model and
    /// configuration Model\&lt;model&gt;\&lt;cfg&gt;\ Config.pcf, ParaType.ini, SysMessage.ini,
    /// Unit.ini and AlarmInf.ini. Loaders return false and keep the reason for GetDebugMsg.
    /// </summary>
    public class IniManager
    {
        private string debugMsg = string.Empty;
        private string dataFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");

        public IniWorker ConfigWorker { get; private set; }
        public IniWorker ParaTypeWorker { get; private set; }
        public IniWorker SysMessageWorker { get; private set; }
        public IniWorker UnitWorker { get; private set; }
        public IniWorker SupportDeviceList { get; private set; }

        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        public void SetDataFolderPath(string path)
        {
            dataFolderPath = path;
        }

        public bool LoadSupportDeviceInfo()
        {
            try
            {
                SupportDeviceList = new IniWorker(Path.Combine(dataFolderPath, "SupportDevice.ini"));
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadSupportDeviceInfo() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Also fills GlobalDefine.AlarmInfoList (one AlarmInf.ini section per alarm: HEX code,
        /// Name0, Content0, ErrorRelease) and GlobalDefine.ASDExceptionList (keys "&lt;code&gt;.0").
        /// </summary>
        public bool LoadModelData(string modelName, string configVersion)
        {
            string folder = Path.Combine(dataFolderPath, "Model", modelName, configVersion);
            try
            {
                ConfigWorker = new IniWorker(Path.Combine(folder, "Config.pcf"));
                ParaTypeWorker = new IniWorker(Path.Combine(folder, "ParaType.ini"));
                SysMessageWorker = new IniWorker(Path.Combine(folder, "SysMessage.ini"));
                UnitWorker = new IniWorker(Path.Combine(folder, "Unit.ini"));
                IniWorker alarmWorker = new IniWorker(Path.Combine(folder, "AlarmInf.ini"));

                GlobalDefine.AlarmInfoList.Clear();
                foreach (IniSection section in alarmWorker.ContentList)
                {
                    GlobalDefine.AlarmInfoList.Add(new AlarmInfo()
                    {
                        alarmCode = int.Parse(alarmWorker.ReadString(section.SectionName, "HEX", ""), NumberStyles.HexNumber),
                        Name = alarmWorker.ReadString(section.SectionName, "Name0", ""),
                        desceiption = alarmWorker.ReadString(section.SectionName, "Content0", ""),
                        errorRelease = alarmWorker.ReadInteger(section.SectionName, "ErrorRelease", 0) == 1
                    });
                }

                GlobalDefine.ASDExceptionList.Clear();
                StringCollection keys = new StringCollection();
                SysMessageWorker.ReadSection("ASD_EXCPTION", keys);
                foreach (string key in keys)
                {
                    if (key.EndsWith(".0"))
                    {
                        string code = key.Substring(0, key.Length - 2);
                        GlobalDefine.ASDExceptionList.Add(new ASDExceptionItem()
                        {
                            errCode = int.Parse(code),
                            strErrCode = code,
                            ErrDescription = SysMessageWorker.ReadString("ASD_EXCPTION", key, "")
                        });
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadModelData() : " + folder + " : " + ex.Message;
            }
            return false;
        }
    }
}
