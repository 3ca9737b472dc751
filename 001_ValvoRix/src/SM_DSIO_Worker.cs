using ValvoRix.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvoRix
{
    /// <summary>
    /// Safety DI/DO assignment over the DSIO parameter group: every item of display type DI_Setting
    /// is one safety input channel, every DO_Setting item one safety output channel, in group
    /// order and numbered from 1. An item holds the function code of the channel (DSI_CODE or
    /// DSO_CODE), MCU A in the value and MCU B in the _B value. ONLINE reads the values read from
    /// the device; any other source reads the setting values. The live states come from the hidden
    /// MONITOR group: item 0 the inputs, item 1 the outputs, bit 0 for channel 1. Methods report
    /// failure by returning false and leaving the reason in debugMsg.
    /// </summary>
    public class SM_DSIO_Worker
    {
        #region debug
        private string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        private SM_Para_Worker pParaWorker;

        public SM_DSIO_Worker(SM_Para_Worker pParaWorker)
        {
            this.pParaWorker = pParaWorker;
        }

        private SM_ParaGroup DSIOGroup
        {
            get { return pParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.DSIO]; }
        }

        private const int DSI_STATE_INDEX = 0;
        private const int DSO_STATE_INDEX = 1;

        private SM_ParaGroup MonitorGroup
        {
            get { return pParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.MONITOR]; }
        }

        private List<SM_ParaModel> GetChannelList(ParaAppType type)
        {
            return DSIOGroup._paraModelList.FindAll(p => p.DisplayType == type);
        }

        private SM_ParaModel GetChannel(ParaAppType type, ushort index)
        {
            List<SM_ParaModel> channels = GetChannelList(type);
            if (index < 1 || index > channels.Count)
                throw new Exception((type == ParaAppType.DI_Setting ? "DSI" : "DSO") + index.ToString() + " does not exist.");
            return channels[index - 1];
        }

        public ushort DI_Count
        {
            get { return (ushort)GetChannelList(ParaAppType.DI_Setting).Count; }
        }

        public ushort DO_Count
        {
            get { return (ushort)GetChannelList(ParaAppType.DO_Setting).Count; }
        }

        /// <summary>
        /// True while an assignment has been changed and not yet downloaded or read back.
        /// </summary>
        public bool Is_DSIO_Modified
        {
            get { return DSIOGroup.IsGroupModified; }
        }

        /// <summary>
        /// Reads the live input and output states from the device.
        /// </summary>
        public bool UpdateAllDSIOInfo()
        {
            if (pParaWorker.ReadParaGroupImage(MonitorGroup)) return true;
            debugMsg = "::UpdateAllDSIOInfo() : " + pParaWorker.GetDebugMsg();
            return false;
        }

        /// <summary>
        /// Whether the input was active on the MCU at the last UpdateAllDSIOInfo.
        /// </summary>
        public bool Get_DSI_Status(ushort index, MCU_Type mcu, out bool isActive)
        {
            isActive = false;
            try
            {
                GetChannel(ParaAppType.DI_Setting, index);
                SM_ParaModel states = MonitorGroup._paraModelList[DSI_STATE_INDEX];
                isActive = (((mcu == MCU_Type.A ? states.RawVal : states.RawVal_B) >> (index - 1)) & 1) == 1;
                return true;
            }
            catch (Exception ex) { debugMsg = "::Get_DSI_Status() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Whether the output was switched on at the last UpdateAllDSIOInfo.
        /// </summary>
        public bool Get_DSO_Control(ushort index, out bool isOn)
        {
            isOn = false;
            try
            {
                GetChannel(ParaAppType.DO_Setting, index);
                isOn = ((MonitorGroup._paraModelList[DSO_STATE_INDEX].RawVal >> (index - 1)) & 1) == 1;
                return true;
            }
            catch (Exception ex) { debugMsg = "::Get_DSO_Control() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// The function codes (T is DSI_CODE or DSO_CODE) of the channel on MCU A and B.
        /// </summary>
        private bool GetChannelAB<T>(ParaAppType type, ushort index, out T mcuA, out T mcuB, PAR_SURCE_TYPE sourceType)
        {
            mcuA = default(T);
            mcuB = default(T);
            try
            {
                SM_ParaModel channel = GetChannel(type, index);
                mcuA = (T)Enum.ToObject(typeof(T), sourceType == PAR_SURCE_TYPE.ONLINE ? channel.RawVal : channel.SettingVal);
                mcuB = (T)Enum.ToObject(typeof(T), sourceType == PAR_SURCE_TYPE.ONLINE ? channel.RawVal_B : channel.SettingVal_B);
                return true;
            }
            catch (Exception ex) { debugMsg = "::GetChannelAB() : " + ex.Message; }
            return false;
        }

        private bool SetChannel(ParaAppType type, ushort index, long code)
        {
            try
            {
                SM_ParaModel channel = GetChannel(type, index);
                channel.SettingVal = code;
                channel.SettingVal_B = code;
                return true;
            }
            catch (Exception ex) { debugMsg = "::SetChannel() : " + ex.Message; }
            return false;
        }

        /// <summary>
        /// Frees (NON = 0) every channel that holds the function on either MCU.
        /// </summary>
        private void ClearChannels(ParaAppType type, long code)
        {
            foreach (SM_ParaModel channel in GetChannelList(type))
            {
                if (channel.SettingVal == code || channel.SettingVal_B == code)
                {
                    channel.SettingVal = 0;
                    channel.SettingVal_B = 0;
                }
            }
        }

        #region DSI
        public bool Get_DSI_AB(ushort index, out DSI_CODE mcuA, out DSI_CODE mcuB, PAR_SURCE_TYPE sourceType = PAR_SURCE_TYPE.SETTING)
        {
            return GetChannelAB(ParaAppType.DI_Setting, index, out mcuA, out mcuB, sourceType);
        }

        /// <summary>
        /// The function of MCU A; hasError tells that MCU B holds another one.
        /// </summary>
        public bool Get_DSIFunction(ushort index, out DSI_CODE code, PAR_SURCE_TYPE sourceType, out bool hasError)
        {
            DSI_CODE codeB;
            bool result = Get_DSI_AB(index, out code, out codeB, sourceType);
            hasError = code != codeB;
            return result;
        }

        public bool Set_DSIFunction(ushort index, DSI_CODE code)
        {
            return SetChannel(ParaAppType.DI_Setting, index, (long)code);
        }

        public void ClearSelectedDSIFunc(DSI_CODE code)
        {
            ClearChannels(ParaAppType.DI_Setting, (long)code);
        }

        /// <summary>
        /// The input numbers whose MCU A setting holds the function.
        /// </summary>
        public List<ushort> GetDSI_CODE_InUsedList(DSI_CODE code)
        {
            List<ushort> inUsed = new List<ushort>();
            List<SM_ParaModel> channels = GetChannelList(ParaAppType.DI_Setting);
            for (int i = 0; i < channels.Count; i++)
            {
                if (channels[i].SettingVal == (long)code) inUsed.Add((ushort)(i + 1));
            }
            return inUsed;
        }

        /// <summary>
        /// The input function names, one per code value, in value order.
        /// </summary>
        public List<string> Get_DSI_ItemList()
        {
            return Enum.GetValues(typeof(DSI_CODE)).Cast<DSI_CODE>().Distinct().Select(c => c.ToString()).ToList();
        }
        #endregion

        #region DSO
        public bool Get_DSO_AB(ushort index, out DSO_CODE mcuA, out DSO_CODE mcuB, PAR_SURCE_TYPE sourceType = PAR_SURCE_TYPE.SETTING)
        {
            return GetChannelAB(ParaAppType.DO_Setting, index, out mcuA, out mcuB, sourceType);
        }

        public bool Get_DSOFunction(ushort index, out DSO_CODE code, PAR_SURCE_TYPE sourceType, out bool hasError)
        {
            DSO_CODE codeB;
            bool result = Get_DSO_AB(index, out code, out codeB, sourceType);
            hasError = code != codeB;
            return result;
        }

        public bool Set_DSOFunction(ushort index, DSO_CODE code)
        {
            return SetChannel(ParaAppType.DO_Setting, index, (long)code);
        }

        public void ClearSelectedDSOFunc(DSO_CODE code)
        {
            ClearChannels(ParaAppType.DO_Setting, (long)code);
        }

        public List<string> Get_DSO_ItemList()
        {
            return Enum.GetValues(typeof(DSO_CODE)).Cast<DSO_CODE>().Distinct().Select(c => c.ToString()).ToList();
        }
        #endregion
    }
}
