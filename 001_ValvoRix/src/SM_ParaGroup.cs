/*
 * Holds an ordered list of parameter models and derives the group's Modbus address, start index,
 * modified flag and read-only flag from it. The last two items are special slots: the
 * second-to-last receives a packed build-date and tool-version stamp, and the last receives a CRC
 * checksum computed over the items before them. AddParaModel links each added parameter's
 * callbacks back to those two methods, so a parameter can trigger restamping and checksum
 * recalculation. Methods report failure by returning false and recording the exception message,
 * which GetDebugMsg exposes.
 */
using ValvoRix.Models;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ValvoRix
{
    public class SM_ParaGroup : SM_ItemGroup
    {
        /// <summary>
        /// Optional hooks that, when assigned, replace the local _activate field as the source and
        /// target of IsActivate.
        /// </summary>
        public delegate bool GetActivate();
        public delegate bool SetActivateRule(bool value);
        public GetActivate GetActivateFunc;
        public SetActivateRule SetActivateFunc;
        public List<SM_ParaModel> _paraModelList;
        private string debugMsg = "";
        private bool _activate, _visable;
        public SM_ParaGroup() : base()
        {
            _paraModelList = new List<SM_ParaModel>();
            // Goes through the property, but the hooks are still null here, so this sets
            // _activate.
            this.IsActivate = false;
            this.IsGroupVisable = true;
        }
        public string GetDebugMsg()
        {
            // Returns the type name followed by the last recorded error; later failures overwrite
            // the message and nothing clears it.
            return this.GetType().Name + this.debugMsg;
        }
        public bool AddParaModel(SM_ParaModel para)
        {
            try
            {
                _paraModelList.Add(para);
                // Links the parameter back to this group so it can request a date/version stamp
                // and a checksum recalculation.
                para.UpdateToolVerDate_Func = this.SetUpdateDateToolVer;
                para.UpdateCRC_Func = this.CalculateAndSetCheckSum;
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::AddParaModel() : " + ex.Message;
            }
            return false;
        }
        public override int ModbusAddressOfGroup
        {
            get
            {
                // An empty group reports 0 here and in StartIndexOfGroup.
                if (Count < 1)
                {
                    return 0;
                }
                else
                {
                    // Clears the low five bits to get the 32-address block of the first item, e.g.
                    // 0x1234 becomes 0x1220.
                    return _paraModelList[0].ModbusAddress & 0xFFE0;
                }
            }
        }
        public override int StartIndexOfGroup
        {
            get
            {
                if (Count < 1)
                {
                    return 0;
                }
                else
                {
                    return _paraModelList[0].ModbusParaIndex;
                }
            }
        }
        public bool IsGroupVisable
        {
            get { return _visable; }
            set { _visable = value; }
        }

        public override int Count
        {
            get
            {
                return _paraModelList.Count;
            }
        }

        public bool IsActivate
        {
            get
            {
                if (GetActivateFunc != null)
                {
                    return this.GetActivateFunc();
                }
                else
                {
                    return _activate;
                }
            }
            set
            {
                // When a setter hook exists, its return value is ignored and _activate is left
                // unchanged.
                if (SetActivateFunc != null)
                {
                    this.SetActivateFunc(value);
                }
                else
                {
                    _activate = value;
                }
            }
        }
        /// <summary>
        /// 一般可讀寫參數：只要其中一個更動過，就算是更動過。
        /// </summary>
        public bool IsGroupModified
        {
            get
            {
                Boolean bModified = false;

                // The bound Count - 2 skips the last two items, the stamp and checksum slots, so a
                // group of two or fewer items reports false.
                for (int ii = 0; ii < _paraModelList.Count - 2; ii++)
                {
                    bModified |= _paraModelList[ii].IsModified;
                }
                return bModified;
            }
        }
        /// <summary>
        /// 是否為RO參數，限定成一整個group都是調閱用參數的group。
        /// </summary>
        public bool IsMonitorGroup
        {
            get
            {
                Boolean bMonitor = true;

                // Also skips the last two items; a group of two or fewer items counts as a monitor
                // group because the loop never runs.
                for (int ii = 0; ii < this.Count - 2; ii++)
                {
                    bMonitor = bMonitor & (this._paraModelList[ii].IsReadOnly);
                }

                return bMonitor;
            }
        }
        public int GetDateInfo()
        {
            DateTime now = DateTime.Now;
            int year = int.Parse(now.ToString("yyyy"));
            int month = int.Parse(now.ToString("MM"));
            int day = int.Parse(now.ToString("dd"));

            // Packs the day into bits 0-4, the month into bits 5-8 and the year modulo 1000 from
            // bit 9 upward.
            return ((year % 1000) << 9) + (month << 5) + day;
        }
        public int GetToolVerInfo()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return (version.Major << 12) + (version.Minor << 8) + (version.Build << 4) + (version.Revision);
        }
        public bool SetUpdateDateToolVer()
        {
            try
            {
                // The stamp slot must sit at offset 28 of its 32-address block. A group with fewer
                // than two items also throws here, and in either case the catch returns false.
                if ((_paraModelList[Count - 2].ModbusAddress & 31) != 28)
                {
                    throw (new Exception("Pud not exist."));
                }

                long ldateInfo = GetDateInfo();
                long ltoolInfo = GetToolVerInfo();
                // The date goes above bit 16 and the tool version into the low 16 bits; SettingVal
                // and SettingVal_B get the same value.
                _paraModelList[Count - 2].SettingVal = (ldateInfo << 16) + ltoolInfo;
                
                _paraModelList[Count - 2].SettingVal_B = (ldateInfo << 16) + ltoolInfo;
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SetUpdateDateToolVer() : " + ex.Message;
            }
            return false;
        }
        public bool CalculateAndSetCheckSum()
        {
            try
            {
                // The checksum slot must sit at offset 30 of its 32-address block.
                if ((_paraModelList[Count - 1].ModbusAddress & 31) != 30)
                {
                    throw (new Exception("Pcs not exist."));
                }

                // Fourteen four-byte slots, one per parameter index; slots this group does not
                // cover stay zero.
                byte[] lMcuArr = new byte[14 * 4];

                //Fill 0;
                for (int ii = 0; ii < lMcuArr.Length; ii++)
                {
                    lMcuArr[ii] = 0;
                }
                //Append Byte Array.
                for (int ii = 0; ii < Count - 2; ii++)
                {
                    if (_paraModelList[ii].IsReadOnly)
                    {
                        // Read-only items contribute zero bytes, so their values never affect the
                        // checksum.
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 3] = (byte)0;
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 2] = (byte)0;
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 1] = (byte)0;
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 0] = (byte)0;
                    }
                    else
                    {
                        // Each value is written little-endian at slot ii + StartIndexOfGroup; an
                        // index past slot 13 throws, and the method then returns false.
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 3] =
                            (byte)(_paraModelList[ii].SettingVal >> 24 & 255L);
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 2] =
                            (byte)(_paraModelList[ii].SettingVal >> 16 & 255L);
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 1] =
                            (byte)(_paraModelList[ii].SettingVal >> 8 & 255L);
                        lMcuArr[(ii + StartIndexOfGroup) * 4 + 0] =
                            (byte)(_paraModelList[ii].SettingVal & 255L);
                    }
                }
                // Both setting fields of the last item receive the same checksum.
                this._paraModelList[Count - 1].SettingVal =
                    CRC.ComputeChecksum(lMcuArr);
                this._paraModelList[Count - 1].SettingVal_B =
                   CRC.ComputeChecksum(lMcuArr);
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::CalculateAndSetCheckSum() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Builds the same 56-byte little-endian buffer from mcuArr[0] through mcuArr[13], then
        /// stores the checksum at mcuArr[15]; an array shorter than 16 elements throws, and the
        /// method then returns false.
        /// </summary>
        public bool CalculateAndAppendCheckSum(long[] mcuArr)
        {
            try
            {
                int ilength = 14;
                byte[] lMcuArr = new byte[ilength * 4];

                //Fill 0;
                for (int ii = 0; ii < lMcuArr.Length; ii++)
                {
                    lMcuArr[ii] = 0;
                }
                //Append Byte Array.
                for (int ii = 0; ii < ilength; ii++)
                {
                    lMcuArr[ii * 4 + 3] =
                        (byte)(mcuArr[ii] >> 24 & 255L);
                    lMcuArr[ii * 4 + 2] =
                        (byte)(mcuArr[ii] >> 16 & 255L);
                    lMcuArr[ii * 4 + 1] =
                        (byte)(mcuArr[ii] >> 8 & 255L);
                    lMcuArr[ii * 4 + 0] =
                        (byte)(mcuArr[ii] & 255L);
                }
                //write mcuArr(15).
                mcuArr[15] = CRC.ComputeChecksum(lMcuArr);
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::CalculateAndAppendCheckSum() : " + ex.Message;
            }
            return false;
        }

    }
}
