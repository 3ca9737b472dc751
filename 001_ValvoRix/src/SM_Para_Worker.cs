/*
 * Holds the safety parameter tables of a drive's safety monitor and moves them to and from the
 * device. The constructor fills visible (P), hidden (H) and FSoE object (O) groups from ini
 * sections and adds three reserved groups H80-H82. It then stamps update date, tool version and
 * checksum, creates the unit helpers and computes scaled values. Download and saving methods build
 * a 64-byte group image, send it through the DeviceCOMM given to SetDevCOMM and check the decoded
 * reply; read methods fill RawVal/RawVal_B from the two-MCU group image. Methods that talk to the
 * device take ComLock and log their Tx/Rx bytes in infoList, and failing methods return false with
 * the reason left in debugMsg.
 */
using ValvoRix.Models;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ValvoRix
{
    /// <summary>
    /// Each parameter carries an A and a B value, one per MCU (SettingVal/SettingVal_B for the
    /// tool's settings, RawVal/RawVal_B for values read back), and the methods below read, copy,
    /// compare and check both halves.
    /// </summary>
    public class SM_Para_Worker
    {
        #region ------------------- Define -------------------

        /// <summary>
        /// Callback type that returns the motor type.
        /// </summary>
        public delegate MOTOR_TYPE GetMotorTypeFunc();
        /// <summary>
        /// The constructor stores the caller's function here; this class never invokes it, so it
        /// stays null when none is passed or when bInitial is false.
        /// </summary>
        public GetMotorTypeFunc GetMotorTypeEvent;

        /// <summary>
        /// Number of P, H and O groups created by LoadDefaultParaFromIniManager; a reload resets it
        /// to zero first, and the reserved H80-H82 groups are not counted.
        /// </summary>
        public int totalGroupCount;
        /// <summary>
        /// Assigned only through SetDevCOMM. The read paths test it for null, while the download
        /// and saving paths call it directly, so SetDevCOMM must run before any of them.
        /// </summary>
        private DeviceCOMM pDevCOMM; // COMM.cs

        /* member class */
        public SM_UnitWorker unitSelecter;
        /// <summary>
        /// Both unit helpers receive this worker and are built by the constructor only after the
        /// parameter lists exist; unitScaling does the pulse/scaled conversions used by the scaling
        /// methods at the end of the class, so it must exist before any of them run.
        /// </summary>
        public SM_UnitConverter unitScaling;

        /// <summary>
        /// Written only by the group-based SavingGroupRequest when an ACCEPT fails a CRC check; it
        /// keeps that value until another such failure overwrites it.
        /// </summary>
        private Parameter_Error _paraError;
        /// <summary>
        /// Visible safety groups from Capacity entries starting with P, in section order; the
        /// scaling methods index this list by a parameter's AppGroupIndex to find its exponent
        /// entry.
        /// </summary>
        private List<SM_ParaGroup> _safeGroupList;
        /// <summary>
        /// One object group per O entry; its FSoEObjModel entries also carry a CoE address string
        /// and are filled only by ReadFSoEGroupImage.
        /// </summary>
        private List<SM_FSoEObjGroup> _FSoEobjList;
        /// <summary>
        /// Groups from H entries; they are stamped, checksummed and copied like safe groups, but
        /// the compare, scaling and modified-check methods do not look at them.
        /// </summary>
        private List<SM_ParaGroup> _hideGroupList;
        /// <summary>
        /// Rebuilt by AddResParaGroupList with 16 fixed entries per group and no ini input; the
        /// stamp and copy methods do not touch these groups.
        /// </summary>
        private List<SM_ParaGroup> _resParaGroupList;     // H80 - H82

        /// <summary>
        /// The constructor sets it false; no method in this class sets it true.
        /// </summary>
        public bool IsEverUploadPara;      // identify SafetyMonitor is upload the parameter from motor driver

        #endregion ------------------- Define -------------------

        #region ------------------- Get Method -------------------

        /// <summary>
        /// Last failure reason. Each catch block overwrites it with a "::Method() : message" text,
        /// so GetDebugMsg returns, for example, "SM_Para_Worker::SetDevCOMM() : " followed by the
        /// exception message.
        /// </summary>
        private string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        /// <summary>
        /// Trace of the current device exchange: most transactions clear it first and then append
        /// Tx and Rx byte dumps, which GetInfoMsg joins into one string.
        /// </summary>
        private List<string> infoList = new List<string>();
        /// <summary>
        /// Builds outgoing frames and decodes replies; SetDevCOMM gives it the device's
        /// sequence-number source.
        /// </summary>
        public SafetyData_Worker packageHandler = new SafetyData_Worker();

        public Parameter_Error ParaError => _paraError; // SM_Para_Worker-Saving 
        /// <summary>
        /// Setters replace whole lists. The methods here assume each safe or hidden group has the
        /// ini layout, with its last two entries being the update date/tool version and the
        /// checksum.
        /// </summary>
        public List<SM_ParaGroup> SafeParaGroupList { get => _safeGroupList; set => _safeGroupList = value; }
        public List<SM_FSoEObjGroup> FSoEobjList { get => _FSoEobjList; set => _FSoEobjList = value; }  // SafetyDataIO
        public List<SM_ParaGroup> HiddenParaGroupList { get => _hideGroupList; set => _hideGroupList = value; }
        public List<SM_ParaGroup> ResParaGroupList { get => _resParaGroupList; set => _resParaGroupList = value; }

        #endregion ------------------- Get Method --------------------

        /// <summary>
        /// Taken by each method that exchanges a frame with the device, so that one thread's Tx, Rx
        /// and infoList dump are not mixed with another thread's.
        /// </summary>
        private readonly object ComLock = new object();

        /// <summary>
        /// With bInitial false the constructor returns at once, leaving every list, both unit
        /// helpers and GetMotorTypeEvent null.
        /// </summary>
        public SM_Para_Worker(bool bInitial = true, GetMotorTypeFunc getMotorTypeFunc = null)
        {
            if (!bInitial) return;

            IsEverUploadPara = false;
            GetMotorTypeEvent = getMotorTypeFunc;

            // The order matters: groups are loaded before H80-H82 are added and before stamping,
            // and each step that returns false becomes an exception carrying GetDebugMsg, so a
            // broken ini file aborts construction.
            if (!LoadDefaultParaFromIniManager()) throw new Exception(GetDebugMsg());
            if (!AddResParaGroupList()) throw new Exception(GetDebugMsg());
            if (!UpdateParaGroupToolVerDateCRC()) throw new Exception(GetDebugMsg());  // Update DateTime and Tool Version for CRC check

            // Created only after the lists are filled, because both helpers receive this worker;
            // UpdateAllScaledParaVal below needs unitScaling to exist.
            unitSelecter = new SM_UnitWorker(this);
            unitScaling = new SM_UnitConverter(this);

            if (!UpdateAllScaledParaVal()) throw new Exception(GetDebugMsg()); // Update Scaling Parameter Value
            unitSelecter.UpdateUserUnit(); //  Update display unit
        }

        #region ------------------- Public Methods -------------------

        /// <summary>
        /// Set device communication for communication with drvier
        /// </summary>
        /// <param name="pDevCom"></param>
        /// <returns></returns>
        public bool SetDevCOMM(DeviceCOMM pDevCom)
        {
            try
            {
                // A previous connection that is still online is disconnected before the
                // replacement is stored; the new device is stored as passed, online or not.
                if (pDevCOMM != null && pDevCOMM.CheckOnline()) pDevCOMM.DisConnect(); // Com port switch
                pDevCOMM = pDevCom;
                // The frame builder then draws sequence IDs from the new device, so every frame
                // built after this call uses its counter.
                packageHandler.getNewSequenceID_Func = new GetSequenceID_Method(pDevCOMM.GetSequenceID);
                return true;
            }
            catch (Exception ex) { debugMsg = "::SetDevCOMM() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// string list based debug
        /// </summary>
        /// <returns></returns>
        public string GetInfoMsg()
        {
            // Each entry ends with a newline, the last one included; an empty log gives an empty
            // string.
            string strMsg = "";
            for (int i = 0; i < infoList.Count; i++) strMsg += infoList[i] + "\n";
            return strMsg;
        }

        /// <summary>
        /// Append byte array data to string list
        /// </summary>
        /// <param name="arr"></param>
        private void AddByteArrInfo(byte[] arr)
        {
            // Builds two aligned lines, index headers and byte values, each five characters per
            // byte; for example {0x0A, 0xFF} gives "  [000][001]" and "  0x0a,0xff,".
            string strMsg = "  ";
            string strMsg2 = "  ";
            for (int i = 0; i < arr.Length; i++)
            {
                strMsg += "[" + string.Format("{0:000}", i) + "]";
                strMsg2 += "0x" + string.Format("{0:X2}", arr[i]) + ",";
            }
            infoList.Add(strMsg);
            // ToLower turns the upper-case X2 hex digits into lower case; the index line has no
            // letters to change.
            infoList.Add(strMsg2.ToLower());
        }

        #endregion -------------------  Public Methods --------------------

        #region Settings

        /// <summary>
        /// Load parameter from *.ini file
        /// </summary>
        /// <returns></returns>
        public bool LoadDefaultParaFromIniManager()
        {
            try
            {
                // All three lists are replaced with new ones, so a reload discards earlier groups
                // and any values edited in them; _resParaGroupList is left as it is.
                _safeGroupList = new List<SM_ParaGroup>();
                _safeGroupList.Clear();
                _FSoEobjList = new List<SM_FSoEObjGroup>();
                _FSoEobjList.Clear();
                _hideGroupList = new List<SM_ParaGroup>();
                _hideGroupList.Clear();
                totalGroupCount = 0;

                StringCollection sectionList = new StringCollection();
                // The entry names of the Capacity section each select a Config_<name> section that
                // is read below.
                GlobalDefine.iniManager.ConfigWorker.ReadSection("Capacity", sectionList);
                for (int parametersSetIdx = 0; parametersSetIdx < sectionList.Count; parametersSetIdx++)
                {
                    if (parametersSetIdx < 3) continue; // First three item are fw version info

                    int paraSetCount = 0;
                    paraSetCount = GlobalDefine.iniManager.ConfigWorker.ReadInteger("Capacity", sectionList[parametersSetIdx].ToString(), 0);

                    // For example an entry named P1 reads section Config_P1; its key names become
                    // the parameter identifiers (curPara) used for the lookups in the message,
                    // unit and type ini files.
                    string curSectionName = "Config_" + sectionList[parametersSetIdx].ToString();
                    StringCollection paraNameList = new StringCollection();
                    GlobalDefine.iniManager.ConfigWorker.ReadSection(curSectionName, paraNameList);

                    string[] arrByVat; // split [mem],[val] i.e.  7.0,3.3.0.0
                    string[] arrBySemicolon;

                    // IndexOf(...) == 0 means the name starts with that letter: P gives a visible
                    // safety group, H a hidden group, O an FSoE object group. Any other name is
                    // read but produces no group.
                    if (sectionList[parametersSetIdx].ToString().IndexOf("P") == 0)
                    {
                        // A new group is appended and then filled through the last index, so
                        // parameters land in the order their keys appear in the section.
                        _safeGroupList.Add(new SM_ParaGroup() { IsGroupVisable = false });
                        totalGroupCount++;
                        for (int paraIdx = 0; paraIdx < paraNameList.Count; paraIdx++)
                        {
                            #region -------- Get parameter mate data --------

                            string curPara = paraNameList[paraIdx].ToString();

                            // The value string is a run of markers (5) to (14) with one field
                            // between each pair. A missing marker makes IndexOf return -1, so
                            // Substring or Parse throws and the whole load fails.
                            string strVal = GlobalDefine.iniManager.ConfigWorker.ReadString(curSectionName, curPara, "");

                            // The field after (5) is the group address and the one after (6) the
                            // parameter address; for example "(5)2(6)3(7)" gives 2 and 3.
                            int groupAddress = int.Parse(strVal.Substring(strVal.IndexOf("(5)") + "(5)".Length, strVal.IndexOf("(6)") - strVal.IndexOf("(5)") - "(5)".Length));
                            int paraAddress = int.Parse(strVal.Substring(strVal.IndexOf("(6)") + "(6)".Length, strVal.IndexOf("(7)") - strVal.IndexOf("(6)") - "(6)".Length));

                            // The fields after (8), (9) and (10) are the raw maximum, minimum and
                            // default, parsed as long so that 32-bit unsigned limits fit.
                            long max_Val = long.Parse(strVal.Substring(strVal.IndexOf("(8)") + "(8)".Length, strVal.IndexOf("(9)") - strVal.IndexOf("(8)") - "(8)".Length));
                            long min_Val = long.Parse(strVal.Substring(strVal.IndexOf("(9)") + "(9)".Length, strVal.IndexOf("(10)") - strVal.IndexOf("(9)") - "(9)".Length));
                            long def_Val = long.Parse(strVal.Substring(strVal.IndexOf("(10)") + "(10)".Length, strVal.IndexOf("(11)") - strVal.IndexOf("(10)") - "(10)".Length));

                            // The fields after (11) and (12) become AttributeCode1 and
                            // AttributeCode2.
                            int appIndex = int.Parse(strVal.Substring(strVal.IndexOf("(11)") + "(11)".Length, strVal.IndexOf("(12)") - strVal.IndexOf("(11)") - "(11)".Length));
                            int appItem = int.Parse(strVal.Substring(strVal.IndexOf("(12)") + "(12)".Length, strVal.IndexOf("(13)") - strVal.IndexOf("(12)") - "(12)".Length));

                            long step_Val = long.Parse(strVal.Substring(strVal.IndexOf("(13)") + "(13)".Length, strVal.IndexOf("(14)") - strVal.IndexOf("(13)") - "(13)".Length));

                            // Keys missing from the type ini read as 0. ExponentPara gives the
                            // index of another entry in the same group whose setting is a
                            // power-of-ten exponent, and 0 means the parameter has none.
                            int toolApp = GlobalDefine.iniManager.ParaTypeWorker.ReadInteger("ParaAppType", curPara, 0); // <toolAppType, enum ParaAppType > toolApp = int , ahdle app info in UI
                            int exponentIdx = GlobalDefine.iniManager.ParaTypeWorker.ReadInteger("ExponentPara", curPara, 0);// ExponentIndex

                            #endregion -------- Get parameter mate data --------

                            // The default goes both to the constructor and to RawDefVal, and both
                            // raw values are reset to default. ModbusAddress packs the two address
                            // fields, so each group spans 32 addresses with two per parameter:
                            // group 2, parameter 3 gives 0x3000 + (2<<5) + (3<<1) = 0x3046. A
                            // toolApp value not defined in ParaAppType maps to NONE.
                            _safeGroupList[_safeGroupList.Count - 1].AddParaModel(new ValvoRix.Models.SM_ParaModel(def_Val)
                            {
                                Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", curPara + ".0", ""), // SM_PARA C4.0 ...
                                ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", curPara, ""), // FUN_PARA_NAME C4 Max speed limit,AT DC group invalid,
                                Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", curPara, ""),
                                RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""), // SM-UNIT C4=N.M
                                RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""),
                                AppIndexName = curPara,
                                ModbusAddress = 0x3000 + (groupAddress << 5) + (paraAddress << 1),
                                RawMaxVal = max_Val,
                                RawMinVal = min_Val,
                                RawDefVal = def_Val,
                                AttributeCode1 = appIndex, // Filter Info
                                AttributeCode2 = appItem,   // Filter Info
                                RawVal = default, // raw default
                                RawVal_B = default,
                                DisplayType = Enum.IsDefined(typeof(ParaAppType), toolApp) ? (ParaAppType)(Enum.ToObject(typeof(ParaAppType), toolApp)) : ParaAppType.NONE,
                                ExponentIndex = exponentIdx
                            });
                        }
                    }
                    else if (sectionList[parametersSetIdx].ToString().IndexOf("H") == 0)
                    {
                        // Hidden groups are built like safety groups but without DisplayType or
                        // ExponentIndex, so those keep the model's defaults.
                        _hideGroupList.Add(new SM_ParaGroup() { IsGroupVisable = false });
                        totalGroupCount++;
                        for (int paraIdx = 0; paraIdx < paraNameList.Count; paraIdx++)
                        {
                            #region -------- Get parameter mate data --------

                            string curPara = paraNameList[paraIdx].ToString();

                            string strVal = GlobalDefine.iniManager.ConfigWorker.ReadString(curSectionName, curPara, "");

                            int groupAddress = int.Parse(strVal.Substring(strVal.IndexOf("(5)") + "(5)".Length, strVal.IndexOf("(6)") - strVal.IndexOf("(5)") - "(5)".Length));
                            int paraAddress = int.Parse(strVal.Substring(strVal.IndexOf("(6)") + "(6)".Length, strVal.IndexOf("(7)") - strVal.IndexOf("(6)") - "(6)".Length));

                            long max_Val = long.Parse(strVal.Substring(strVal.IndexOf("(8)") + "(8)".Length, strVal.IndexOf("(9)") - strVal.IndexOf("(8)") - "(8)".Length));
                            long min_Val = long.Parse(strVal.Substring(strVal.IndexOf("(9)") + "(9)".Length, strVal.IndexOf("(10)") - strVal.IndexOf("(9)") - "(9)".Length));
                            long def_Val = long.Parse(strVal.Substring(strVal.IndexOf("(10)") + "(10)".Length, strVal.IndexOf("(11)") - strVal.IndexOf("(10)") - "(10)".Length));

                            int appIndex = int.Parse(strVal.Substring(strVal.IndexOf("(11)") + "(11)".Length, strVal.IndexOf("(12)") - strVal.IndexOf("(11)") - "(11)".Length));
                            int appItem = int.Parse(strVal.Substring(strVal.IndexOf("(12)") + "(12)".Length, strVal.IndexOf("(13)") - strVal.IndexOf("(12)") - "(12)".Length));

                            long step_Val = long.Parse(strVal.Substring(strVal.IndexOf("(13)") + "(13)".Length, strVal.IndexOf("(14)") - strVal.IndexOf("(13)") - "(13)".Length));
                            #endregion -------- Get parameter mate data --------

                            // As for P entries, RotaryUnit and RawUnit are both read from the same
                            // SM-UNIT key, so they start out equal.
                            _hideGroupList[_hideGroupList.Count - 1].AddParaModel(new ValvoRix.Models.SM_ParaModel(def_Val)
                            {
                                Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", curPara + ".0", ""),// SM_PARA H80.0 Reversed 20180316UpdateDate
                                ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", curPara, ""),// FUN_PARA_NAME H80,Reserved.
                                Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", curPara, ""),
                                RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""),// SM-UNIT H80=N.M
                                RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""),
                                AppIndexName = curPara,
                                ModbusAddress = 0x3000 + (groupAddress << 5) + (paraAddress << 1),
                                RawMaxVal = max_Val,
                                RawMinVal = min_Val,
                                RawDefVal = def_Val,
                                AttributeCode1 = appIndex, // Filter Info
                                AttributeCode2 = appItem,   // Filter Info
                                RawVal = default,// raw default
                                RawVal_B = default,
                            });
                        }
                    }
                    else if (sectionList[parametersSetIdx].ToString().IndexOf("O") == 0)
                    {
                        // FSoE groups hold FSoEObjModel entries in _objList instead of parameter
                        // models. This class never stamps, downloads or compares them; only
                        // ReadFSoEGroupImage fills them.
                        _FSoEobjList.Add(new SM_FSoEObjGroup());
                        totalGroupCount++;
                        for (int paraIdx = 0; paraIdx < paraNameList.Count; paraIdx++)
                        {
                            #region -------- Get parameter mate data --------

                            string curPara = paraNameList[paraIdx].ToString();

                            string strVal = GlobalDefine.iniManager.ConfigWorker.ReadString(curSectionName, curPara, "");

                            int groupAddress = int.Parse(strVal.Substring(strVal.IndexOf("(5)") + "(5)".Length, strVal.IndexOf("(6)") - strVal.IndexOf("(5)") - "(5)".Length));
                            int paraAddress = int.Parse(strVal.Substring(strVal.IndexOf("(6)") + "(6)".Length, strVal.IndexOf("(7)") - strVal.IndexOf("(6)") - "(6)".Length));

                            long max_Val = long.Parse(strVal.Substring(strVal.IndexOf("(8)") + "(8)".Length, strVal.IndexOf("(9)") - strVal.IndexOf("(8)") - "(8)".Length));
                            long min_Val = long.Parse(strVal.Substring(strVal.IndexOf("(9)") + "(9)".Length, strVal.IndexOf("(10)") - strVal.IndexOf("(9)") - "(9)".Length));
                            long def_Val = long.Parse(strVal.Substring(strVal.IndexOf("(10)") + "(10)".Length, strVal.IndexOf("(11)") - strVal.IndexOf("(10)") - "(10)".Length));

                            int appIndex = int.Parse(strVal.Substring(strVal.IndexOf("(11)") + "(11)".Length, strVal.IndexOf("(12)") - strVal.IndexOf("(11)") - "(11)".Length));
                            int appItem = int.Parse(strVal.Substring(strVal.IndexOf("(12)") + "(12)".Length, strVal.IndexOf("(13)") - strVal.IndexOf("(12)") - "(12)".Length));

                            long step_Val = long.Parse(strVal.Substring(strVal.IndexOf("(13)") + "(13)".Length, strVal.IndexOf("(14)") - strVal.IndexOf("(13)") - "(13)".Length));

                            #endregion -------- Get parameter mate data --------

                            // Entries are added to _objList directly rather than through
                            // AddParaModel, and they add a CoE_ADDRESS lookup from the message
                            // ini.
                            _FSoEobjList[_FSoEobjList.Count - 1]._objList.Add(new ValvoRix.Models.FSoEObjModel()
                            {

                                Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", curPara + ".0", ""), // SM_PARA C4.0 ...
                                ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", curPara, ""), // FUN_PARA_NAME C4 Max speed limit,AT DC group invalid,
                                Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", curPara, ""),
                                RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""), // SM-UNIT C4=N.M
                                RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", curPara, ""),
                                AppIndexName = curPara,
                                ModbusAddress = 0x3000 + (groupAddress << 5) + (paraAddress << 1),
                                RawMaxVal = max_Val,
                                RawMinVal = min_Val,
                                RawDefVal = def_Val,
                                AttributeCode1 = appIndex, // Filter Info
                                AttributeCode2 = appItem,   // Filter Info
                                CoEAddressStr = GlobalDefine.iniManager.SysMessageWorker.ReadString("CoE_ADDRESS", curPara, ""),
                                RawVal = default, // raw default
                                RawVal_B = default,
                            });
                        }
                    }
                }
                // Reached only when every section has parsed. A failure part way through returns
                // false with the lists already replaced and only partly filled.
                return true;
            }
            catch (Exception ex) { debugMsg = "::LoadDefaultParaFromIniManager() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Add H80 - H82,
        /// reserved for demo RevPro EEprom erase
        /// </summary>
        /// <returns></returns>
        public bool AddResParaGroupList()
        {
            try
            {
                // Rebuilt from scratch on each call; no ini data is used.
                _resParaGroupList = new List<SM_ParaGroup>();
                _resParaGroupList.Clear();


                #region -------- H80 - H82 --------

                // Three groups, g = 80, 81 and 82, each with 16 entries: indices 0-13 reserved, 14
                // the update date/tool version and 15 the checksum. This matches the 16-slot group
                // image used by the read and download code.
                for (int g = 80; g < 83; g++)
                {
                    _resParaGroupList.Add(new SM_ParaGroup() { IsGroupVisable = false });
                    int i = 0;
                    for (i = 0; i <= 13; i++)
                    {
                        //Id idx 0
                        _resParaGroupList[_resParaGroupList.Count - 1].AddParaModel(new ValvoRix.Models.SM_ParaModel(0)
                        {

                            Description = "Reversed",
                            ParaName = "Reversed",
                            Symbol = "",
                            RotaryUnit = "",
                            RawUnit = "",
                            AppIndexName = "H" + g.ToString() + " - " + string.Format("{0:00}", i),
                            ModbusAddress = 0x3000 + (g << 5) + (i << 1),
                            RawMaxVal = 0xFFFFFFFF,
                            RawMinVal = 0x00000000,
                            RawDefVal = 0x00000000,
                            AttributeCode1 = 0xE080,
                            AttributeCode2 = 0x0000,
                            RawVal = default,// raw default
                            RawVal_B = default,
                        });
                    }

                    //Update Date/ Tool Version
                    i = 14;
                    // Entry 14 has the same 32-bit range as the reserved ones; for g = 80 it sits
                    // at 0x3000 + (80<<5) + (14<<1) = 0x3A1C, after entries 0-13 at 0x3A00 to
                    // 0x3A1A.
                    _resParaGroupList[_resParaGroupList.Count - 1].AddParaModel(new ValvoRix.Models.SM_ParaModel(0)
                    {

                        Description = "Update Date/Tool Version",
                        ParaName = "Pud/Ptv",
                        Symbol = "",
                        RotaryUnit = "",
                        RawUnit = "",
                        AppIndexName = "H" + g.ToString() + " - " + string.Format("{0:00}", i),
                        ModbusAddress = 0x3000 + (g << 5) + (i << 1),
                        RawMaxVal = 0xFFFFFFFF,
                        RawMinVal = 0x00000000,
                        RawDefVal = 0x00000000,
                        AttributeCode1 = 0xE080,
                        AttributeCode2 = 0x0000,
                        RawVal = default,// raw default
                        RawVal_B = default,
                    });

                    //Check Sum
                    i = 15;
                    // The checksum entry is limited to 16 bits (0 to 0xFFFF), which matches the
                    // two checksum bytes the image builders send. RawVal and RawVal_B are not set
                    // here, so they keep the model's defaults.
                    _resParaGroupList[_resParaGroupList.Count - 1].AddParaModel(new ValvoRix.Models.SM_ParaModel(0)
                    {
                        AppIndexName = "H" + g.ToString() + " - " + string.Format("{0:00}", i),
                        ParaName = "Pcs",
                        ModbusAddress = 0x3000 + (g << 5) + (i << 1),
                        Symbol = "",
                        RotaryUnit = "N/A",
                        RawUnit = "N/A",
                        RawMaxVal = 0xFFFF,
                        RawMinVal = 0x0000,
                        RawDefVal = 0x0000,
                        Description = "Check Sum",
                        AttributeCode1 = 0xC080,
                        AttributeCode2 = 0x0000
                    });
                }
                #endregion -------- H80 - H82 --------

                return true;
            }
            catch (Exception ex) { debugMsg = "::AddResParaGroupList() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Update group parameter update date / tool version
        /// </summary>
        /// <returns></returns>
        public bool UpdateParaGroupToolVerDateCRC()
        {
            // groupIdx is declared outside the try so the error text can name the failing group;
            // the number is its index within whichever list, safe or hidden, was being walked.
            int groupIdx = 0;
            try
            {
                #region -------- Safety Parameters --------
                for (groupIdx = 0; groupIdx < _safeGroupList.Count; groupIdx++)
                {
                    // The stamp comes first and the checksum second, the same order
                    // DownloadParaGroup and DownloadParaGroupArray use.
                    if (!_safeGroupList[groupIdx].SetUpdateDateToolVer()) throw new Exception(debugMsg); // Update date
                    if (!_safeGroupList[groupIdx].CalculateAndSetCheckSum()) throw new Exception(debugMsg); // Update CRC
                }
                #endregion -------- Safety Parameters --------

                #region -------- H80 - H82 parameters --------
                for (groupIdx = 0; groupIdx < _hideGroupList.Count; groupIdx++)
                {
                    if (!_hideGroupList[groupIdx].SetUpdateDateToolVer()) throw new Exception(debugMsg); // Update date
                    if (!_hideGroupList[groupIdx].CalculateAndSetCheckSum()) throw new Exception(debugMsg); // Update CRC
                }
                #endregion -------- H80 - H82 parameters --------

                return true;
            }
            catch (Exception ex) { debugMsg = "::UpdateParaGroupToolVerDateCRC() : group " + groupIdx.ToString() + ":" + ex.Message; }
            return false;
        }

        /// <summary>
        /// Copy setting value from another SM_Para_Worker, not include group visibility
        /// </summary>
        /// <param name="pTarget"></param>
        /// <returns></returns>
        public bool CopyParaSettingVal(SM_Para_Worker pTarget)
        {
            string strMsg = "";
            try
            {
                // Walks this worker's groups and reads the same group and parameter index from
                // pTarget, so both must share the ini layout. A shorter pTarget throws an index
                // error, and false is returned after some values are already copied. The date and
                // checksum entries are skipped, so this worker keeps its own stamp.
                for (int groupIdx = 0; groupIdx < _safeGroupList.Count; groupIdx++)
                {
                    for (int paraIdx = 0; paraIdx < _safeGroupList[groupIdx].Count - 2; paraIdx++) // skip ud and cs
                    {
                        // Only SettingVal and SettingVal_B are assigned; online (raw) values are
                        // not copied.
                        SafeParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal = pTarget.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal;
                        SafeParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal_B = pTarget.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal_B;
                    }
                }

                for (int groupIdx = 0; groupIdx < _hideGroupList.Count; groupIdx++)
                {
                    for (int paraIdx = 0; paraIdx < _hideGroupList[groupIdx].Count - 2; paraIdx++) // skip ud and cs
                    {
                        _hideGroupList[groupIdx]._paraModelList[paraIdx].SettingVal = pTarget.HiddenParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal;
                        _hideGroupList[groupIdx]._paraModelList[paraIdx].SettingVal_B = pTarget.HiddenParaGroupList[groupIdx]._paraModelList[paraIdx].SettingVal_B;
                    }
                }

                if (strMsg != "") throw new Exception(strMsg);
                return true;
            }
            catch (Exception ex) { debugMsg = "::CopyParaSettingVal() : " + ex.Message; }
            return false;
        }
        #endregion

        #region Download

        /// <summary>
        /// Download parameter into drvier
        /// </summary>
        /// <param name="groupAddrese"></param>
        /// <param name="mcu_A"></param>
        /// <returns></returns>
        public bool DownloadParaGroupArray(int groupAddrese, long[] mcu_A)
        {
            // Sends a 16-slot image built by the caller for the group at groupAddrese. Slots 0-13
            // are used as given, slot 14 is overwritten with the current stamp, and the temporary
            // group's CalculateAndAppendCheckSum then works on the same array, so mcu_A is changed
            // in place for the caller.
            try
            {
                // Entered inside the try; both the success path and the path after the catch
                // release it before returning.
                System.Threading.Monitor.Enter(ComLock);
                #region ---------- Get Update Date / Tool Version and Check Sum ----------
                SM_ParaGroup tempParaGroup = new SM_ParaGroup(); // used for calculate CRC

                // A fresh SM_ParaGroup is used only for its date, tool-version and checksum
                // helpers and carries no parameter data.
                int UpdateDate = tempParaGroup.GetDateInfo();
                int ToolVersion = tempParaGroup.GetToolVerInfo();

                // The date goes in the upper 16 bits and the tool version in the lower 16; for
                // example date 0x1234 and version 0x0056 give 0x12340056.
                mcu_A[14] = ((UpdateDate << 16) + ToolVersion);

                if (!tempParaGroup.CalculateAndAppendCheckSum(mcu_A)) throw new Exception(tempParaGroup.GetDebugMsg());
                #endregion ---------- Get Update Date / Tool Version and Check Sum ----------

                // 64-byte image in the word layout of BuildParameterImageData(long[]).
                byte[] Local_Image_Data = BuildParameterImageData(mcu_A); // Get parameter image
                infoList.Add("Parameter Image Data:");
                AddByteArrInfo(Local_Image_Data);

                byte[] tNetData = packageHandler.Get_DownloadImage_NetworkData(groupAddrese, Local_Image_Data);
                infoList.Add("Network Data:");
                AddByteArrInfo(tNetData);

                // Every device exchange in this class waits 100 ms before sending.
                System.Threading.Thread.Sleep(100);

                #region -------- Download to driver --------
                byte[] rData;
                // The device's reply arrives in rData; when sending fails, the message includes
                // both the COMM debug text and the DLL error text.
                if (!pDevCOMM.CMD_Fordward_To_SM(tNetData.Length, tNetData, out rData))
                    throw new Exception("Send Download Image failed: " + pDevCOMM.GetDebugMsg() + "\nComm:" + pDevCOMM.GetDllErrMsg());
                #endregion -------- Download to driver --------

                infoList.Add("Network Data Rx:");
                AddByteArrInfo(rData);

                // Expected echo: the 16-bit group address big-endian in bytes 0-1, followed by the
                // 64-byte image, 66 bytes in all; address 0x3040 gives 0x30, 0x40. It is passed to
                // Decode_DownloadRegister_Rx together with the reply.
                byte[] Local_Network_Data = new byte[Local_Image_Data.Length + 2]; // (Image)2 + Address(2)
                Local_Network_Data[0] = (byte)((groupAddrese & 0xFF00) >> 8);
                Local_Network_Data[1] = (byte)((groupAddrese & 0x00FF));
                Buffer.BlockCopy(Local_Image_Data, 0, Local_Network_Data, 2, Local_Image_Data.Length);

                if (!packageHandler.Decode_DownloadRegister_Rx(Local_Network_Data, rData))
                    throw new Exception(packageHandler.GetDebugMsg());

                System.Threading.Monitor.Exit(ComLock);
                return true;
            }
            catch (Exception ex) { debugMsg = "::DownloadParaGroupArray(" + groupAddrese.ToString() + ") : " + ex.Message; }
            System.Threading.Monitor.Exit(ComLock);
            return false;
        }

        /// <summary>
        /// Download parameter into driver
        /// </summary>
        /// <param name="pGroup"></param>
        /// <returns></returns>
        public bool DownloadParaGroup(SM_ParaGroup pGroup)
        {
            // Returns true at once, without contacting the device.
            if (pGroup.IsMonitorGroup) return true; // Monitor group have no setting value

            try
            {
                System.Threading.Monitor.Enter(ComLock);

                // Unlike the array variant, this one clears infoList first, so the log holds only
                // this download.
                infoList.Clear();
                // The stamp and checksum are written into the group itself before the image is
                // built, so after the call the group's last two SettingVal entries are the values
                // that were sent.
                if (!pGroup.SetUpdateDateToolVer()) throw new Exception("Append Update Data and Tool version failed! :" + pGroup.GetDebugMsg());
                if (!pGroup.CalculateAndSetCheckSum()) throw new Exception("Append Check Sum failed! :" + pGroup.GetDebugMsg());

                byte[] Local_Image_Data = BuildParameterImageData(pGroup);

                infoList.Add("Parameter Image Data:");
                AddByteArrInfo(Local_Image_Data);

                // ModbusAddressOfGroup addresses both the outgoing frame and the expected echo
                // built below.
                byte[] tNetData = packageHandler.Get_DownloadImage_NetworkData(pGroup.ModbusAddressOfGroup, Local_Image_Data);
                infoList.Add("Network Data:");
                AddByteArrInfo(tNetData);

                System.Threading.Thread.Sleep(100);

                byte[] rData;
                if (!pDevCOMM.CMD_Fordward_To_SM(tNetData.Length, tNetData, out rData))
                    throw new Exception("Send Download Image failed: " + pDevCOMM.GetDebugMsg() + "\nComm:" + pDevCOMM.GetDllErrMsg());
                infoList.Add("Network Data Rx:");
                AddByteArrInfo(rData);

                byte[] Local_Network_Data = new byte[Local_Image_Data.Length + 2]; // (Image)2 + Address(2)
                Local_Network_Data[0] = (byte)((pGroup.ModbusAddressOfGroup & 0xFF00) >> 8);
                Local_Network_Data[1] = (byte)((pGroup.ModbusAddressOfGroup & 0x00FF));
                Buffer.BlockCopy(Local_Image_Data, 0, Local_Network_Data, 2, Local_Image_Data.Length);

                if (!packageHandler.Decode_DownloadRegister_Rx(Local_Network_Data, rData))
                    throw new Exception(packageHandler.GetDebugMsg());

                System.Threading.Monitor.Exit(ComLock);
                return true;
            }
            catch (Exception ex) { debugMsg = "::DownloadParaGroup(" + pGroup._paraModelList[0].AppGroupIndex.ToString() + ") : " + ex.Message; }

            // Released here for each failure caught after Enter.
            System.Threading.Monitor.Exit(ComLock);

            return false;
        }

        /// <summary>
        /// Request driver to save / revert data
        /// </summary>
        /// <param name="groupAddress"></param>
        /// <param name="saving"></param>
        /// <returns></returns>
        public bool SavingGroupRequest(int groupAddress, bool saving)
        {
            // true asks the device to accept the downloaded group and false to revert it; only the
            // ACCEPT case has its CRC results checked below.
            SAVING_CMD cmd = saving ? SAVING_CMD.ACCEPT : SAVING_CMD.REVERT;
            try
            {
                System.Threading.Monitor.Enter(ComLock);
                infoList.Clear();
                byte[] Local_Network_Data = packageHandler.Get_SavingRequest_NetworkData(groupAddress, cmd); // Send Request
                infoList.Add("Saving Request Tx");
                AddByteArrInfo(Local_Network_Data);

                System.Threading.Thread.Sleep(100);

                byte[] rData;
                if (!pDevCOMM.CMD_Fordward_To_SM(Local_Network_Data.Length, Local_Network_Data, out rData))
                    throw new Exception("Send Saving Request failed: " + pDevCOMM.GetDebugMsg() + "\nComm:" + pDevCOMM.GetDllErrMsg());
                infoList.Add("Saving Request Rx");
                AddByteArrInfo(rData);

                bool MCU_A_CRC_OK; // CRC info, SM_ParaGroup() will get this CRC 
                bool MCU_B_CRC_OK; // CRC info, SM_ParaGroup() will get this CRC 
                short MCU_Calculation_A;
                short MCU_Calculation_B;

                // The address is cast to UInt16, so only its low 16 bits take part in decoding.
                if (!packageHandler.Decode_SavingRequestRx((UInt16)groupAddress, rData,
                    out MCU_Calculation_A, out MCU_Calculation_B,
                    out MCU_A_CRC_OK, out MCU_B_CRC_OK))
                    throw new Exception("Decode Saving Request Rx failed : " + packageHandler.GetDebugMsg());

                // For ACCEPT both flags are tested before throwing, so one message can name MCU_A
                // and MCU_B together. A REVERT succeeds once the reply decodes, whatever the flags
                // say.
                if (cmd == SAVING_CMD.ACCEPT)
                {
                    string strMsg = "";
                    if (!MCU_A_CRC_OK) strMsg += "MCU_A check CRC failed. \n ";
                    if (!MCU_B_CRC_OK) strMsg += "MCU_B check CRC failed. \n ";
                    if (strMsg != "") throw new Exception(strMsg);
                }

                System.Threading.Monitor.Exit(ComLock);
                return true; // Boths MCUs had the same CRC
            }
            catch (Exception ex) { debugMsg = "::SavingGroupRequest( Address:" + groupAddress.ToString() + ") : " + ex.Message; }
            System.Threading.Monitor.Exit(ComLock);

            return false;
        }

        /// <summary>
        /// Request driver to save / revert data
        /// </summary>
        /// <param name="pGroup"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public bool SavingGroupRequest(SM_ParaGroup pGroup, SAVING_CMD cmd)
        {
            // Besides each MCU's own CRC flag, the ACCEPT path compares each MCU's calculated
            // checksum with the checksum stored in the group's last entry.
            try
            {
                System.Threading.Monitor.Enter(ComLock);
                infoList.Clear();
                byte[] Local_Network_Data = packageHandler.Get_SavingRequest_NetworkData(pGroup.ModbusAddressOfGroup, cmd); // Send Request
                infoList.Add("Saving Request Tx");
                AddByteArrInfo(Local_Network_Data);

                System.Threading.Thread.Sleep(100);

                byte[] rData;
                if (!pDevCOMM.CMD_Fordward_To_SM(Local_Network_Data.Length, Local_Network_Data, out rData))
                    throw new Exception("Send Saving Request failed: " + pDevCOMM.GetDebugMsg() + "\nComm:" + pDevCOMM.GetDllErrMsg());
                infoList.Add("Saving Request Rx");
                AddByteArrInfo(rData);

                bool MCU_A_CRC_OK; // CRC info, SM_ParaGroup() will get this CRC 
                bool MCU_B_CRC_OK; // CRC info, SM_ParaGroup() will get this CRC 
                short MCU_Calculation_A;
                short MCU_Calculation_B;

                if (!packageHandler.Decode_SavingRequestRx((UInt16)pGroup.ModbusAddressOfGroup, rData,
                    out MCU_Calculation_A, out MCU_Calculation_B,
                    out MCU_A_CRC_OK, out MCU_B_CRC_OK))
                    throw new Exception("Decode Saving Request Rx failed : " + packageHandler.GetDebugMsg());

                if (cmd == SAVING_CMD.ACCEPT) // 20180207UpdateDate
                {
                    string strMsg = "";
                    // Each failing check overwrites _paraError, so the last failure in the order A
                    // flag, B flag, A match, B match is the one kept; a failed A flag plus a B
                    // mismatch leaves Saving_MCUB_CRC_NotMatch.
                    if (!MCU_A_CRC_OK) { _paraError = Parameter_Error.Saving_MCUA_CRC_Error; strMsg += "MCU_A check CRC failed. \n "; }
                    if (!MCU_B_CRC_OK) { _paraError = Parameter_Error.Saving_MCUB_CRC_Error; strMsg += "MCU_B check CRC failed. \n "; }
                    // The stored checksum is a long in 0..0xFFFF and is cast to short to compare
                    // with the decoded short value; for example 0xFFFF becomes -1 and equals an
                    // MCU value of -1.
                    if (((short)pGroup._paraModelList[pGroup._paraModelList.Count - 1].SettingVal) != MCU_Calculation_A) { _paraError = Parameter_Error.Saving_MCUA_CRC_NotMatch; strMsg += "Configuration tool & MCU_A CRC not match. \n "; }
                    if (((short)pGroup._paraModelList[pGroup._paraModelList.Count - 1].SettingVal_B) != MCU_Calculation_B) { _paraError = Parameter_Error.Saving_MCUB_CRC_NotMatch; strMsg += "Configuration tool & MCU_B CRC not match. \n "; }
                    if (strMsg != "") throw new Exception(strMsg);
                }
                System.Threading.Monitor.Exit(ComLock);
                return true; // Boths MCUs had the same CRC
            }
            catch (Exception ex)
            {
                // The group number in the message comes from the first entry's AppGroupIndex.
                debugMsg = "::SavingGroupRequest(" + pGroup._paraModelList[0].AppGroupIndex.ToString() + ") : " + ex.Message;
            }

            System.Threading.Monitor.Exit(ComLock);
            return false;
        }
        #endregion

        #region ------------------- Read Parameter Image -------------------

        /// <summary>
        /// Copy the online (raw) values of the group into its setting values
        /// </summary>
        /// <param name="pGroup"></param>
        /// <returns></returns>
        public bool SyncGroupSettingVal_wtih_OnlineVal(SM_ParaGroup pGroup)
        {
            try
            {
                // Covers every entry, the update date and checksum included, and clears each
                // IsModified flag. The copied values are whatever RawVal holds, even if the group
                // was never read from the device.
                for (int i = 0; i < pGroup.Count; i++)
                {
                    pGroup._paraModelList[i].SettingVal = pGroup._paraModelList[i].RawVal;
                    pGroup._paraModelList[i].SettingVal_B = pGroup._paraModelList[i].RawVal_B;
                    pGroup._paraModelList[i].IsModified = false;
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::SyncGroupSettingVal_wtih_OnlineVal() g  = " + pGroup._paraModelList[0].AppGroupIndex.ToString() + " failed : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Copy the online (raw) value of one parameter into its setting value
        /// </summary>
        /// <param name="pGroup"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SyncParaSettingVal_wtih_OnlineVal(SM_ParaGroup pGroup, int index)
        {
            try
            {
                // Only the upper bound is tested; a negative index throws from the list and is
                // caught the same way, returning false.
                if (index >= pGroup.Count) throw new Exception("Index " + index.ToString() + " out of range.");

                pGroup._paraModelList[index].SettingVal = pGroup._paraModelList[index].RawVal;
                pGroup._paraModelList[index].SettingVal_B = pGroup._paraModelList[index].RawVal_B;
                pGroup._paraModelList[index].IsModified = false;

                return true;
            }
            catch (Exception ex) { debugMsg = "::SyncParaSettingVal_wtih_OnlineVal() g  = " + pGroup._paraModelList[0].AppGroupIndex.ToString() + "-" + index.ToString() + " failed : " + ex.Message; }
            return false;
        }

        #region ---------- Read Parameter ----------

        /// <summary>
        /// Read parameter 14,15 (UD, CS) which had been prepared in EEPROM
        /// </summary>
        /// <param name="modbusAddress">modbusAddress</param>
        /// <param name="mcu_A">Out GroupImage MCU_A</param>
        /// <param name="mcu_B">Out GroupImage MCU_B</param>
        /// <returns></returns>
        public bool ReadRegisterGroup(int modbusAddress, out long[] mcu_A, out long[] mcu_B)
        {
            // The outputs are allocated before the try, so they are assigned even if an exception
            // is thrown before decoding; on success the decoder replaces them.
            mcu_A = new long[16];
            mcu_B = new long[16];
            try
            {
                // The null check sits inside the try after Enter, so the Exit after the catch
                // stays balanced.
                System.Threading.Monitor.Enter(ComLock);
                if (pDevCOMM == null) throw new Exception("Communication is null");

                infoList.Clear();
                byte[] Local_Network_Data = packageHandler.Get_ReadGroup_NetworkData(modbusAddress);
                infoList.Add("Read Group Tx");
                AddByteArrInfo(Local_Network_Data);

                System.Threading.Thread.Sleep(100);

                byte[] rData;
                if (!pDevCOMM.CMD_Fordward_To_SM(Local_Network_Data.Length, Local_Network_Data, out rData))
                    throw new Exception("Send Saving Request failed: " + pDevCOMM.GetDebugMsg() + "\nComm:" + pDevCOMM.GetDllErrMsg());
                infoList.Add("Read Group Rx");
                AddByteArrInfo(rData);

                // The decoder splits the reply into the A and B images; the callers below read
                // slot 14 as the update stamp and slot 15 as the checksum.
                if (!packageHandler.Decode_ReadRegister_Rx(modbusAddress, rData, out mcu_A, out mcu_B))
                    throw new Exception("Decode Read N Rx failed: " + packageHandler.GetDebugMsg());

                System.Threading.Monitor.Exit(ComLock);
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadRegister() : " + ex.Message; }

            System.Threading.Monitor.Exit(ComLock);
            return false;
        }

        /// <summary>
        /// Read FSoE Group image from driver
        /// </summary>
        /// <param name="fGroup"></param>
        /// <returns></returns>
        public bool ReadFSoEGroupImage(SM_FSoEObjGroup fGroup)
        {
            // This method takes no lock of its own; the exchange inside ReadRegisterGroup is
            // locked there.
            long[] mcu_A = new long[16];
            long[] mcu_B = new long[16];
            try
            {
                if (pDevCOMM == null) throw new Exception("Communication is null");
                // ReadRegisterGroup clears the log again, so afterwards it holds only the read
                // frames.
                infoList.Clear();

                if (!ReadRegisterGroup(fGroup.ModbusAddressOfGroup, out mcu_A, out mcu_B))
                {
                    throw new Exception("ReadRegister failed :" + GetDebugMsg());
                }
                // Maps the 16 image slots onto the object list: the last two objects take slots 14
                // and 15, and each other object takes slot i + StartIndexOfGroup. With 9 objects
                // and StartIndexOfGroup 3, objects 0-6 read slots 3-9.
                for (int i = 0; i < fGroup._objList.Count; i++)
                {
                    if (i == fGroup._objList.Count - 2) // 9-2=7 Update Date
                    {
                        fGroup._objList[i].RawVal = mcu_A[14];
                        fGroup._objList[i].RawVal_B = mcu_B[14];
                    }
                    else if (i == fGroup._objList.Count - 1) // 9-1=8 Check Sum
                    {
                        fGroup._objList[i].RawVal = mcu_A[15];
                        fGroup._objList[i].RawVal_B = mcu_B[15];
                    }
                    else
                    {
                        fGroup._objList[i].RawVal = mcu_A[i + fGroup.StartIndexOfGroup];
                        fGroup._objList[i].RawVal_B = mcu_B[i + fGroup.StartIndexOfGroup];
                    }
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadFSoEGroupImage() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Read parameter from driver
        /// </summary>
        /// <param name="pGroup"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool ReadPara(SM_ParaGroup pGroup, int index)
        {
            long[] mcu_A = new long[16];
            long[] mcu_B = new long[16];
            try
            {
                if (pDevCOMM == null) throw new Exception("Communication is null");

                // The whole group image is read, but only the entry at index is updated; the other
                // entries keep their RawVal.
                if (index >= pGroup.Count) throw new Exception("Index " + index.ToString() + " out of range.");

                infoList.Clear();

                if (!ReadRegisterGroup(pGroup.ModbusAddressOfGroup, out mcu_A, out mcu_B))
                {
                    throw new Exception("ReadRegister failed :" + GetDebugMsg());
                }

                // As in ReadParaGroupImage, the update date and checksum come from slots 14 and
                // 15; the other entries are offset by StartIndexOfGroup.
                int slot = index == pGroup.Count - 2 ? 14 : index == pGroup.Count - 1 ? 15 : index + pGroup.StartIndexOfGroup;
                pGroup._paraModelList[index].RawVal = mcu_A[slot];
                pGroup._paraModelList[index].RawVal_B = mcu_B[slot];
                // Marks this entry's raw values as read from the device.
                pGroup._paraModelList[index].isRawfromDevice = true;

                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadPara() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Read parameter from driver
        /// </summary>
        /// <param name="pGroup"></param>
        /// <returns></returns>
        public bool ReadParaGroupImage(SM_ParaGroup pGroup)
        {
            long[] mcu_A = new long[16];
            long[] mcu_B = new long[16];
            try
            {
                if (pDevCOMM == null) throw new Exception("Communication is null");
                infoList.Clear();

                if (!ReadRegisterGroup(pGroup.ModbusAddressOfGroup, out mcu_A, out mcu_B))
                {
                    throw new Exception("ReadRegister failed :" + GetDebugMsg());
                }
                // Every entry gets new raw values and isRawfromDevice. The layout must keep i +
                // StartIndexOfGroup below 14 for all but the last two entries, or they would read
                // the stamp and checksum slots or past the array.
                for (int i = 0; i < pGroup._paraModelList.Count; i++)
                {
                    if (i == pGroup._paraModelList.Count - 2) // 9-2=7 Update Date
                    {
                        pGroup._paraModelList[i].RawVal = mcu_A[14];
                        pGroup._paraModelList[i].RawVal_B = mcu_B[14];
                        pGroup._paraModelList[i].isRawfromDevice = true;
                    }
                    else if (i == pGroup._paraModelList.Count - 1) // 9-1=8 Check Sum
                    {
                        pGroup._paraModelList[i].RawVal = mcu_A[15];
                        pGroup._paraModelList[i].RawVal_B = mcu_B[15];
                        pGroup._paraModelList[i].isRawfromDevice = true;
                    }
                    else
                    {
                        pGroup._paraModelList[i].RawVal = mcu_A[i + pGroup.StartIndexOfGroup];
                        pGroup._paraModelList[i].RawVal_B = mcu_B[i + pGroup.StartIndexOfGroup];
                        pGroup._paraModelList[i].isRawfromDevice = true;
                    }
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ReadParaGroupImage() : " + ex.Message; }
            return false;
        }
        #endregion ---------- Read Parameter ----------
        #endregion ------------------- Read Parameter Image -------------------

        #region ------------------- Parameter Tools -------------------

        /// <summary>
        /// Build parameter modbus network data
        /// </summary>
        /// <param name="ImageArr"></param>
        /// <returns></returns>
        private byte[] BuildParameterImageData(long[] ImageArr)
        {
            // Builds a 64-byte image from 16 slots. Slots 0-13 fill bytes 0-55, four bytes each,
            // low 16-bit half first and each half big-endian, so 0x12345678 becomes 56 78 12 34.
            byte[] paraImage = new byte[64];

            long temp = 0;
            for (int i = 0; i < 14; i++)
            {
                temp = ImageArr[i];
                paraImage[i * 4] = (byte)(((temp >> 8) & 0x000000FF));
                paraImage[i * 4 + 1] = (byte)(((temp >> 0) & 0x000000FF));
                paraImage[i * 4 + 2] = (byte)(((temp >> 24) & 0x000000FF));
                paraImage[i * 4 + 3] = (byte)(((temp >> 16) & 0x000000FF));
            }

            // Slot 14 (date and tool version) is written fully big-endian at bytes 56-59, so
            // 0x12340056 becomes 12 34 00 56.
            temp = ImageArr[14];
            paraImage[paraImage.Length - 8] = (byte)(((temp >> 24) & 0x000000FF));
            paraImage[paraImage.Length - 7] = (byte)(((temp >> 16) & 0x000000FF));
            paraImage[paraImage.Length - 6] = (byte)(((temp >> 8) & 0x000000FF));
            paraImage[paraImage.Length - 5] = (byte)(((temp >> 0) & 0x000000FF));
            // Only the low 16 bits of slot 15 (checksum) go to bytes 60-61, big-endian; bytes
            // 62-63 stay zero.
            temp = ImageArr[15];
            paraImage[paraImage.Length - 4] = (byte)(((temp >> 8) & 0x000000FF));
            paraImage[paraImage.Length - 3] = (byte)(((temp >> 0) & 0x000000FF));

            return paraImage;
        }

        /// <summary>
        /// Build parameter modbus network data
        /// </summary>
        /// <param name="pGroup"></param>
        /// <returns></returns>
        private byte[] BuildParameterImageData(SM_ParaGroup pGroup)
        {
            byte[] paraImage = new byte[64];
            int tempVal = 0;
            for (int i = 0; i < paraImage.Length; i++) paraImage[i] = 0; // reset
            // Entries 0 to Count-3 go to slot paraIdx + StartIndexOfGroup, in the same half-word
            // order as the array version; slots the group does not cover stay zero. The slots must
            // stay below 14, or the date bytes written afterwards overwrite them.
            for (int paraIdx = 0; paraIdx < pGroup._paraModelList.Count - 2; paraIdx++)
            {
                // Read-only entries are sent as zero instead of their setting.
                if (pGroup._paraModelList[paraIdx].IsReadOnly)
                {
                    tempVal = 0; // ReadOnly
                }
                else
                {
                    // The long setting is cast to int, which keeps its low 32 bits; a setting of
                    // 100 (0x64) fills its four bytes as 00 64 00 00.
                    tempVal = ((int)pGroup._paraModelList[paraIdx].SettingVal);
                }
                paraImage[(paraIdx + pGroup.StartIndexOfGroup) * 4] = (byte)(((tempVal >> 8) & 0x000000FF));
                paraImage[(paraIdx + pGroup.StartIndexOfGroup) * 4 + 1] = (byte)(((tempVal >> 0) & 0x000000FF));
                paraImage[(paraIdx + pGroup.StartIndexOfGroup) * 4 + 2] = (byte)(((tempVal >> 24) & 0x000000FF));
                paraImage[(paraIdx + pGroup.StartIndexOfGroup) * 4 + 3] = (byte)(((tempVal >> 16) & 0x000000FF));
            }
            // The second-to-last entry is written big-endian at bytes 56-59, like slot 14 of the
            // array version.
            tempVal = ((int)pGroup._paraModelList[pGroup._paraModelList.Count - 2].SettingVal); // Update Date
            paraImage[paraImage.Length - 8] = (byte)(((tempVal >> 24) & 0x000000FF));
            paraImage[paraImage.Length - 7] = (byte)(((tempVal >> 16) & 0x000000FF));
            paraImage[paraImage.Length - 6] = (byte)(((tempVal >> 8) & 0x000000FF));
            paraImage[paraImage.Length - 5] = (byte)(((tempVal >> 0) & 0x000000FF));
            // Only the low 16 bits of the last entry are sent, at bytes 60-61.
            tempVal = ((int)pGroup._paraModelList[pGroup._paraModelList.Count - 1].SettingVal); // Tool Version and Check Sum
            paraImage[paraImage.Length - 4] = (byte)(((tempVal >> 8) & 0x000000FF));
            paraImage[paraImage.Length - 3] = (byte)(((tempVal >> 0) & 0x000000FF));

            return paraImage;
        }
        #endregion ------------------- Parameter Tools -------------------

        #region ------------------- Compare Para Worker-------------------
        /// <summary>
        /// Compare difference between two SM_Para_Worker
        /// </summary>
        /// <param name="pTarget"></param>
        /// <param name="targetType"></param>
        /// <param name="workspaceType"></param>
        /// <param name="differenceList"></param>
        /// <returns></returns>
        public bool CompareParaWorkerWith(SM_Para_Worker pTarget, PAR_SURCE_TYPE targetType, PAR_SURCE_TYPE workspaceType, ref List<string> differenceList)
        {
            // Cleared before the try, so after a failure the list holds only the rows made up to
            // the error.
            differenceList.Clear();
            try
            {
                int tempMax = 0;
                int tempParaMax = 0;
                // Only safe groups are compared. The walk runs up to the larger group count so
                // that groups present on one side only are reported. Each row is comma-separated
                // as name, this worker's value, pTarget's value.
                tempMax = Math.Max(this.SafeParaGroupList.Count, pTarget.SafeParaGroupList.Count);
                for (int groupIdx = 0; groupIdx < tempMax; groupIdx++)
                {
                    if (groupIdx >= this.SafeParaGroupList.Count)
                    {
                        // This worker lacks the group, so "Not Exist" goes in the second field;
                        // the next branch puts it in the third field for a group pTarget lacks.
                        differenceList.Add("Group " + groupIdx.ToString() + ",Not Exist,");
                        continue;
                    }
                    if (groupIdx >= pTarget.SafeParaGroupList.Count)
                    {
                        differenceList.Add("Group " + groupIdx.ToString() + ",,Not Exist");
                        continue;
                    }
                    tempParaMax = Math.Max(this.SafeParaGroupList[groupIdx].Count, pTarget.SafeParaGroupList[groupIdx].Count);
                    for (int paraIdx = 0; paraIdx < tempParaMax; paraIdx++)
                    {
                        if (paraIdx >= this.SafeParaGroupList[groupIdx].Count)
                        {
                            // The name comes from the side that has the parameter, with "Not
                            // Exist" in the column of the side that lacks it.
                            differenceList.Add("[" + pTarget.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].AppIndexName + "]"
                                + pTarget.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].ParaName + ",Not Exist,");
                            continue;
                        }
                        if (paraIdx >= pTarget.SafeParaGroupList[groupIdx].Count)
                        {
                            differenceList.Add("[" + this.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].AppIndexName + "]"
                                + this.SafeParaGroupList[groupIdx]._paraModelList[paraIdx].ParaName + ",,Not Exist");
                            continue;
                        }
                        // workspaceType goes with this worker's model and targetType with
                        // pTarget's, which fixes the column order of each row. A failed item
                        // comparison aborts the whole comparison.
                        if (!CompareParaItem(this.SafeParaGroupList[groupIdx]._paraModelList[paraIdx], pTarget.SafeParaGroupList[groupIdx]._paraModelList[paraIdx], workspaceType, targetType, differenceList))
                        {
                            throw new Exception("Compare parameter failed : P" + groupIdx.ToString() + "-" + paraIdx.ToString() + ":" + GetDebugMsg());
                        }
                    }
                }

                // A single ",No difference,No difference" row marks equality, so on success the
                // caller receives at least one row.
                if (differenceList.Count == 0)
                {
                    differenceList.Add(",No difference,No difference");
                }

                return true;
            }
            catch (Exception ex) { debugMsg = "::CompareParaWorkerWith() : " + ex.Message; }

            return false;
        }

        /// <summary>
        /// Compare parameter difference between two SM_Para_Model
        /// </summary>
        /// <param name="Para_1"></param>
        /// <param name="Para_2"></param>
        /// <param name="Type_1"></param>
        /// <param name="Type_2"></param>
        /// <param name="differentInfo"></param>
        /// <returns></returns>
        private bool CompareParaItem(SM_ParaModel Para_1, SM_ParaModel Para_2, PAR_SURCE_TYPE Type_1, PAR_SURCE_TYPE Type_2, List<string> differentInfo)
        {
            try
            {
                // Entries with AppParaIndex 14 or 15 (update stamp and checksum) are never
                // reported.
                if (Para_1.AppParaIndex == 14 || Para_1.AppParaIndex == 15) return true;

                // ONLINE picks the value read from the device (RawVal); any other source type
                // picks the edited SettingVal. A and B are compared separately, so one parameter
                // can yield two rows, each using the same source choice for its display string.
                long Val_1 = Type_1 == PAR_SURCE_TYPE.ONLINE ? Para_1.RawVal : Para_1.SettingVal;
                long Val_2 = Type_2 == PAR_SURCE_TYPE.ONLINE ? Para_2.RawVal : Para_2.SettingVal;

                if (Val_1 != Val_2)
                {
                    differentInfo.Add("[" + Para_1.AppIndexName + "]" + Para_1.ParaName + " MCU A Value,"
                    + (Type_1 == PAR_SURCE_TYPE.ONLINE ? Para_1.RawValStr : Para_1.SettingValStr) + ","
                    + (Type_2 == PAR_SURCE_TYPE.ONLINE ? Para_2.RawValStr : Para_2.SettingValStr));
                }
                Val_1 = Type_1 == PAR_SURCE_TYPE.ONLINE ? Para_1.RawVal_B : Para_1.SettingVal_B;
                Val_2 = Type_2 == PAR_SURCE_TYPE.ONLINE ? Para_2.RawVal_B : Para_2.SettingVal_B;

                if (Val_1 != Val_2)
                {
                    differentInfo.Add("[" + Para_1.AppIndexName + "]" + Para_1.ParaName + " MCU B Value,"
                    + (Type_1 == PAR_SURCE_TYPE.ONLINE ? Para_1.RawValStr_B : Para_1.SettingValStr_B) + ","
                    + (Type_2 == PAR_SURCE_TYPE.ONLINE ? Para_2.RawValStr_B : Para_2.SettingValStr_B));
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::CompareParaItem() : " + ex.Message; }
            return false;
        }
        #endregion ------------------- Compare Para Worker-------------------

        #region ------------------- Save / Revert -------------------

        /// <summary>
        /// True when any safe group reports IsGroupModified. Hidden and reserved groups are not
        /// checked, and an empty list gives false.
        /// </summary>
        public bool IsSafeParaModified()
        {
            bool isModified = false;
            for (int groupIdx = 0; groupIdx < SafeParaGroupList.Count; groupIdx++)
            {
                isModified |= SafeParaGroupList[groupIdx].IsGroupModified;
            }
            return isModified;
        }


        /// <summary>
        /// Go through parameter in the ini table, make sure all scaled range is updated
        /// </summary>
        /// <returns></returns>
        public bool UpdateAllScaledParaRange()
        {
            // Only DST, VEL and ACC parameters have scaled forms, and the date and checksum
            // entries are skipped. The first failure stops the walk, with earlier parameters
            // already updated.
            try
            {
                for (int groupIdx = 0; groupIdx < SafeParaGroupList.Count; groupIdx++)
                {
                    for (int paraIdx = 0; paraIdx < SafeParaGroupList[groupIdx]._paraModelList.Count - 2; paraIdx++) // minus 2, skip UD and CS
                    {
                        if (SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.DST ||
                             SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.VEL ||
                             SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.ACC)
                        {
                            if (!ApplyScalingToScaledParaRange(SafeParaGroupList[groupIdx]._paraModelList[paraIdx]))
                                throw new Exception("Re-scaling parameter range failed : " + GetDebugMsg());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::UpdateAllScaledParaRange() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Go through parameter in the ini table, make sure all scaled value is updated
        /// </summary>
        /// <returns></returns>
        public bool ApplyScalingToAllSettingVal()
        {
            // Goes from scaled to raw: converts each DST/VEL/ACC ScaledVal back into SettingVal
            // and SettingVal_B, the reverse of UpdateAllScaledParaVal.
            try
            {
                for (int groupIdx = 0; groupIdx < SafeParaGroupList.Count; groupIdx++)
                {
                    for (int paraIdx = 0; paraIdx < SafeParaGroupList[groupIdx]._paraModelList.Count - 2; paraIdx++) // minus 2, skip UD and CS
                    {
                        if (SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.DST ||
                            SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.VEL ||
                            SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.ACC)
                        {
                            if (!ApplyScalingToSettingVal(SafeParaGroupList[groupIdx]._paraModelList[paraIdx]))
                                throw new Exception("Re-scaling parameter failed : " + GetDebugMsg());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ApplyScalingToAllSettingVal() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Go through parameter in the ini table, make sure all scaled value is updated
        /// </summary>
        /// <returns></returns>
        public bool UpdateAllScaledParaVal()
        {
            // Goes from raw to scaled: recomputes ScaledVal from SettingVal for each DST/VEL/ACC
            // parameter. The constructor calls it right after creating unitScaling.
            try
            {
                for (int groupIdx = 0; groupIdx < SafeParaGroupList.Count; groupIdx++)
                {
                    for (int paraIdx = 0; paraIdx < SafeParaGroupList[groupIdx]._paraModelList.Count - 2; paraIdx++) // minus 2, skip UD and CS
                    {
                        if (SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.DST ||
                            SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.VEL ||
                            SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.ACC)
                        {
                            if (!ApplyScalingToScaledParaVal(SafeParaGroupList[groupIdx]._paraModelList[paraIdx]))
                                throw new Exception("Re-scaling parameter failed : " + GetDebugMsg());

                            if (SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UnitType == UnitType.ACC)
                            {
                                SafeParaGroupList[groupIdx]._paraModelList[paraIdx].UpdateAccValueEvent();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::UpdateAllScaledParaVal() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Update ScaledMaxVal and ScaledMinVal
        /// </summary>
        /// <param name="paraModel"></param>
        /// <returns></returns>
        private bool ApplyScalingToScaledParaRange(SM_ParaModel paraModel)
        {
            // VEL limits pass true as the converter's last argument and DST/ACC limits pass false.
            // Any other unit type leaves the limits unchanged and still returns true. A failed
            // conversion of the maximum leaves the minimum untouched.
            decimal tempScaled = 0;
            try
            {
                if (paraModel.UnitType == UnitType.VEL)
                {
                    if (unitScaling.ConvertPulseToScaling(paraModel.RawMaxVal, out tempScaled, true)) paraModel.ScaledMaxVal = tempScaled;
                    else throw new Exception(unitScaling.GetDebugMsg());
                    if (unitScaling.ConvertPulseToScaling(paraModel.RawMinVal, out tempScaled, true)) paraModel.ScaledMinVal = tempScaled;
                    else throw new Exception(unitScaling.GetDebugMsg());
                }
                else if (paraModel.UnitType == UnitType.DST ||
                    paraModel.UnitType == UnitType.ACC)
                {
                    if (unitScaling.ConvertPulseToScaling(paraModel.RawMaxVal, out tempScaled, false)) paraModel.ScaledMaxVal = tempScaled;
                    else throw new Exception(unitScaling.GetDebugMsg());
                    if (unitScaling.ConvertPulseToScaling(paraModel.RawMinVal, out tempScaled, false)) paraModel.ScaledMinVal = tempScaled;
                    else throw new Exception(unitScaling.GetDebugMsg());
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ApplyScalingToScaledParaRange() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Update ScaledVal
        /// </summary>
        /// <param name="paraModel"></param>
        /// <returns></returns>
        private bool ApplyScalingToScaledParaVal(SM_ParaModel paraModel)
        {
            decimal tempScaled = 0;
            long tempVal = 0;
            try
            {
                // A nonzero ExponentIndex names another entry in the same safety group whose
                // setting is a power of ten; exponent setting 2 and SettingVal 15 give 15 * 100 =
                // 1500 before pulse conversion. The group is found by AppGroupIndex, which must
                // equal its position in SafeParaGroupList.
                if (paraModel.ExponentIndex != 0)
                {
                    // Only the A setting is scaled; SettingVal_B does not enter ScaledVal.
                    int exponent = (int)Math.Pow(10, SafeParaGroupList[paraModel.AppGroupIndex]._paraModelList[paraModel.ExponentIndex].SettingVal);
                    tempVal = paraModel.SettingVal * exponent;
                }
                else
                {
                    tempVal = paraModel.SettingVal;
                }

                if (paraModel.UnitType == UnitType.VEL)
                {
                    if (unitScaling.ConvertPulseToScaling(tempVal, out tempScaled, true))
                        paraModel.ScaledVal = tempScaled;
                    else
                        throw new Exception(unitScaling.GetDebugMsg());
                }
                else if (paraModel.UnitType == UnitType.DST ||
                    paraModel.UnitType == UnitType.ACC)
                {
                    if (unitScaling.ConvertPulseToScaling(tempVal, out tempScaled, false))
                        paraModel.ScaledVal = tempScaled;
                    else
                        throw new Exception(unitScaling.GetDebugMsg());
                }

                // Runs after ScaledVal is set, so the ACC update sees the new value.
                if (paraModel.UnitType == UnitType.ACC)
                {
                    paraModel.UpdateAccValueEvent();
                }

                return true;
            }
            catch (Exception ex) { debugMsg = "::ApplyScalingToScaledParaVal() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Update SettingVal
        /// </summary>
        /// <param name="paraModel"></param>
        /// <returns></returns>
        private bool ApplyScalingToSettingVal(SM_ParaModel paraModel)
        {
            long tempPulse = 0;
            decimal tempScaled = default;
            try
            {
                // Converts ScaledVal back to pulses and writes the same result to both MCU
                // settings, so any earlier difference between A and B is lost.
                tempScaled = paraModel.ScaledVal;
                if (paraModel.UnitType == UnitType.VEL)
                {
                    if (unitScaling.ConvertScaledToPulse(tempScaled, out tempPulse, true))
                    {
                        paraModel.SettingVal = tempPulse;
                        paraModel.SettingVal_B = tempPulse;
                    }
                    else
                        throw new Exception(unitScaling.GetDebugMsg());
                }
                else if (paraModel.UnitType == UnitType.DST ||
                    paraModel.UnitType == UnitType.ACC)
                {
                    if (unitScaling.ConvertScaledToPulse(tempScaled, out tempPulse, false))
                    {
                        paraModel.SettingVal = tempPulse;
                        paraModel.SettingVal_B = tempPulse;
                    }
                    else
                        throw new Exception(unitScaling.GetDebugMsg());
                }
                // The exponent divides after conversion, undoing the multiply in
                // ApplyScalingToScaledParaVal. Integer division truncates: 1550 pulses with
                // exponent 2 give 1550 / 100 = 15, and B is then set equal to A again.
                if (paraModel.ExponentIndex != 0)
                {
                    // The exponent entry's own SettingVal is read at call time, so it must hold
                    // its final value before the parameters that depend on it are converted.
                    int exponent = (int)Math.Pow(10, SafeParaGroupList[paraModel.AppGroupIndex]._paraModelList[paraModel.ExponentIndex].SettingVal);
                    paraModel.SettingVal = paraModel.SettingVal / exponent;
                    paraModel.SettingVal_B = paraModel.SettingVal;
                }
                return true;
            }
            catch (Exception ex) { debugMsg = "::ApplyScalingToSettingVal() : " + ex.Message; }
            return false;
        }
    }
    #endregion ------------------- Save / Revert -------------------
}
