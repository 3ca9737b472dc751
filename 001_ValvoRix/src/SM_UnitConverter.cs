/*
 * Converts between raw pulse values and engineering values for a device, using six motor-scaling
 * parameters taken from the parameter worker. Rotary motors use ratios of those scaling
 * parameters. Linear motors use a single factor N1, which is the device's raw value when it came
 * from the device and 250000 otherwise. Index 2 of the list also sets the precision mode, and both
 * conversions report failure through their bool result.
 */
using ValvoRix.Models;
using System;
using System.Collections.Generic;

namespace ValvoRix
{
    public class SM_UnitConverter
    {
        SM_Para_Worker pParaWorker;
        #region debug
        string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        #region public function
        /// <summary>
        /// Holds entries 0 to 5 of the MOTOR_SCALING group. The conversions read indexes 0, 1, 2, 4
        /// and 5, and PrecisionType reads and writes index 2.
        /// </summary>
        private List<SM_ParaModel> _scaleFactorGroupList;
        public List<SM_ParaModel> ScaleFactorGroupList
        {
            get
            {
                return _scaleFactorGroupList;
            }
            set
            {
                _scaleFactorGroupList = value;
            }
        }
        /// <summary>
        /// Precision is stored in the index 2 setting: 1000 reads as Float and any other value as
        /// Integer. Setting Float writes 1000, and setting anything else writes 1.
        /// </summary>
        public PrecisionItem PrecisionType
        {
            get
            {
                if(_scaleFactorGroupList[2].SettingVal == 1000)
                {
                    return PrecisionItem.Float;
                }
                else
                {
                    return PrecisionItem.Integer;
                }
            }
            set
            {
                if(value == PrecisionItem.Float)
                {
                    _scaleFactorGroupList[2].SettingVal = 1000;
                }
                else
                {
                    _scaleFactorGroupList[2].SettingVal = 1;
                }
            }
        }
        public PrecisionItem GetPrecisionType()
        {
            return PrecisionType;
        }
        /// <summary>
        /// Micro-units per pulse, computed as 1,000,000 / N1. With the default N1 = 250000 the
        /// result is 4. If N1 is taken from a device-read value of 500000, it is 2. A device value
        /// of 0 makes the division throw.
        /// </summary>
        public decimal LinearScaling
        {
            get
            {
                decimal N1 = 250000;
                if (_scaleFactorGroupList != null)
                {
                    if (pParaWorker.SafeParaGroupList[(int)SAFETY_PARA_GROUP.MOTOR_SCALING]._paraModelList[0].isRawfromDevice)
                        N1 = ScaleFactorGroupList[0].RawVal;
                }

                return 1000000.0m / N1;
            }
        }
        /// <summary>
        /// The same N1 that LinearScaling divides by, returned without the division.
        /// </summary>
        public long LinearN1
        {
            get
            {
                long N1 = 250000;
                if (_scaleFactorGroupList != null)
                {
                    if (pParaWorker.SafeParaGroupList[(int)SAFETY_PARA_GROUP.MOTOR_SCALING]._paraModelList[0].isRawfromDevice)
                        N1 = ScaleFactorGroupList[0].RawVal;
                }

                return N1;
            }
        }
        #endregion

        #region private function
        #endregion

        #region func.
        public SM_UnitConverter(SM_Para_Worker pParaWorker)
        {
            this.pParaWorker = pParaWorker;
            InitialScaleFactorGroupList();
        }
        /// <summary>
        /// Starts a fresh list on each call. If the group has fewer than six entries, the exception
        /// is caught, the list is left partly filled and false is returned.
        /// </summary>
        public bool InitialScaleFactorGroupList()
        {
            try
            {
                _scaleFactorGroupList = new List<SM_ParaModel>();
                _scaleFactorGroupList.Clear();
                for(int i = 0; i <= 5; i++)
                {
                    _scaleFactorGroupList.Add(pParaWorker.SafeParaGroupList[(int)SAFETY_PARA_GROUP.MOTOR_SCALING]._paraModelList[i]);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::AddResParaGroupList() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Pulse values read or write directly to driver， 
        /// use this function to convert to engineering units
        /// </summary>
        /// <param name="pulseVal"></param>
        /// <param name="scaledVal"></param>
        /// <param name="isVelocity"></param>
        /// <returns></returns>
        public bool ConvertPulseToScaling(in long pulseVal, out decimal scaledVal, bool isVelocity = false)
        {
            scaledVal = 0;
            // Zero returns at once without touching the scaling parameters, so a zero pulse
            // succeeds even when a scaling factor is 0.
            if (pulseVal == 0)
                return true;
            bool result = false;
            decimal tempScaledVal = 0.0m;
            try
            {
                if (pParaWorker.GetMotorTypeEvent() == MOTOR_TYPE.Rotary)
                {
                    // Velocity divides by 60 and leaves out factor 0, while position divides by
                    // factor 0. For example, with pulse 262144, factor 0 = 131072 and factors 1,
                    // 2, 4 and 5 all 1, position gives 2. A zero factor or a decimal overflow
                    // throws, which leaves scaledVal at 0 and returns false.
                    if (isVelocity)
                        tempScaledVal = (decimal)pulseVal * (decimal)ScaleFactorGroupList[4].SettingVal *
                                        (decimal)ScaleFactorGroupList[5].SettingVal /
                                        60.0m / (decimal)ScaleFactorGroupList[1].SettingVal /
                                        (decimal)ScaleFactorGroupList[2].SettingVal;
                    else
                        tempScaledVal = (decimal)pulseVal * (decimal)ScaleFactorGroupList[4].SettingVal *
                                        (decimal)ScaleFactorGroupList[5].SettingVal /
                                        (decimal)ScaleFactorGroupList[1].SettingVal /
                                        (decimal)ScaleFactorGroupList[0].SettingVal /
                                        (decimal)ScaleFactorGroupList[2].SettingVal;
                }
                else
                {
                    // Linear velocity is passed through unchanged. Position works out to pulse /
                    // N1; for example, 500000 pulses with N1 = 250000 gives 2.
                    if (isVelocity)
                        tempScaledVal = (decimal)pulseVal;
                    else
                        tempScaledVal = (decimal)pulseVal * LinearScaling / 1000000.0m;
                }
                scaledVal = tempScaledVal;
                result = true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ConvertPulseToScaling() : " + ex.Message;
            }
            return result;
        }
        /// <summary>
        /// use this function to convert user set engineering values to pulse and write to driver.
        /// </summary>
        /// <param name="scaledVal"></param>
        /// <param name="pulseVal"></param>
        /// <param name="isVelocity"></param>
        /// <returns></returns>
        public bool ConvertScaledToPulse(in decimal scaledVal, out long pulseVal, bool isVelocity = false)
        {
            pulseVal = 0;
            bool result = false;
            decimal tempPulseVal = 0.0m;
            try
            {
                if (pParaWorker.GetMotorTypeEvent() == MOTOR_TYPE.Rotary)
                {
                    // This is the exact inverse of ConvertPulseToScaling's rotary formulas: the
                    // factors that divide there multiply here, and the reverse.
                    if (isVelocity)
                        tempPulseVal = scaledVal * 60.0m * (decimal)ScaleFactorGroupList[1].SettingVal *
                                        (decimal)ScaleFactorGroupList[2].SettingVal /
                                        (decimal)ScaleFactorGroupList[4].SettingVal /
                                        (decimal)ScaleFactorGroupList[5].SettingVal;
                    else
                        tempPulseVal = scaledVal * (decimal)ScaleFactorGroupList[0].SettingVal *
                                        (decimal)ScaleFactorGroupList[1].SettingVal *
                                        (decimal)ScaleFactorGroupList[2].SettingVal /
                                        (decimal)ScaleFactorGroupList[4].SettingVal /
                                        (decimal)ScaleFactorGroupList[5].SettingVal;
                }
                else
                {
                    // Linear position becomes scaled × N1; for example, 2 with N1 = 250000 gives
                    // 500000 pulses.
                    if (isVelocity)
                        tempPulseVal = scaledVal;
                    else
                        tempPulseVal = scaledVal * 1000000.0m / LinearScaling;
                }
                // The cast drops the fractional part toward zero, so 2.9 becomes 2 and −2.9
                // becomes −2. A result outside the long range throws, giving pulseVal 0 and false.
                pulseVal = (long)tempPulseVal;
                result = true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ConvertScaledToPulse() : " + ex.Message;
            }
            return result;
        }
        #endregion
    }
}
