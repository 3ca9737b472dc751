/*
 * Holds one device parameter for the tool: the user-set value, a feedback value from the drive
 * side, and text forms of both parsed and formatted as hex or decimal according to the inherited
 * width, sign and hex flags. Changing SettingVal marks the item modified and, when the host has
 * assigned both delegates, calls the version/date refresh and then the CRC refresh, throwing if
 * either reports failure. Limits, range errors and acceleration values are shown in scaled form;
 * the precision delegate, read on every formatting call, decides between three-decimal and floored
 * integer text. For ACC items, the Update*Event methods keep ScaledVal, JumpSpeed and JumpTime
 * consistent through the relation ScaledVal = JumpSpeed × 1000 / JumpTime.
 */
using System;
using ValvoRix;

namespace ValvoRix.Models
{
    // Device Parameter (Set only)
    public class SM_ParaModel : SM_ItemModel
    {
        /// <summary>
        /// Assigned by the host; SettingVal's setter calls it before the CRC callback, and a false
        /// result makes the setter throw.
        /// </summary>
        public delegate bool Update_ToolVer_Date();
        public Update_ToolVer_Date UpdateToolVerDate_Func;

        /// <summary>
        /// Called right after the version/date callback; a false result makes the SettingVal setter
        /// throw.
        /// </summary>
        public delegate bool Update_CRC();
        public Update_CRC UpdateCRC_Func;

        /// <summary>
        /// When unassigned, every scaled text property falls back to floored integer output.
        /// </summary>
        public delegate PrecisionItem Get_CurrentPrecisionType();
        public Get_CurrentPrecisionType Get_CurrentPrecisionTypeFunc;

        /// <summary>
        /// Backs IsModified and ParaMark; it is set only by the IsModified setter, which
        /// SettingVal's setter calls on every real change.
        /// </summary>
        private bool _isModified = false;

        //Settings
        private Int64 _settingVar = 0;
        private Int64 _settingVar_B = 0;  //for feedback value in drive side.
        //InError
        private Boolean _isSettingValError = false;  

        /// <summary>
        /// Returns "*" while the item is modified and an empty string otherwise.
        /// </summary>
        public override string ParaMark   //e.g: Corresponsing "IsModified"
        {
            get
            {
                if (_isModified)
                {
                    return "*";
                }
                return "";
            }
        }

        public override Boolean IsModified  // "*", included all tool's item.
        {
            get
            {
                return _isModified;
            }
            set
            {   
                // Also raises a change for ParaName, so anything bound to the name refreshes
                // whenever the modified flag flips.
                _isModified = value;
                OnPropertyChanged(() => IsModified);
                OnPropertyChanged(() => ParaName);

            }
        }

        /// <summary>
        /// These initial Int32 bounds are overwritten only by the parameterless constructor; an
        /// item built with an initial setting keeps them.
        /// </summary>
        private decimal _scaledMaxVal = Int32.MaxValue;  //for 比值顯示
        private decimal _scaledMinVal = Int32.MinValue;  //for 比值顯示
        /// <summary>
        /// Starts at 1000, so before any event runs, the conversion factor 1000 / JumpTime is 1.
        /// </summary>
        private Int64 _jumpTime = 1000;
        private decimal _jumpSpeed;

        public SM_ParaModel()
        {
            // Copies the raw limits as they are at this point in construction; later changes to
            // RawMaxVal/RawMinVal are not copied here.
            _scaledMaxVal = this.RawMaxVal;
            _scaledMinVal = this.RawMinVal;
        }

        public SM_ParaModel(Int64 initSettingVal)
        {
            _settingVar = initSettingVal;
            _settingVar_B = initSettingVal;  //Init for avoid saving factor validation fail.
        }

        public override Int64 SettingVal
        {
            get
            {
                // Values above UInt32.MaxValue are returned untouched; all others are
                // reinterpreted as 32-bit according to IsUnsigned, e.g. a stored 4294967295 reads
                // back as -1 when signed.
                if (_settingVar > UInt32.MaxValue) //value is int32.MaxValue
                {
                    return _settingVar;
                }
                else
                {
                    if (this.IsUnsigned)
                    {
                        return (UInt32)_settingVar;
                    }
                    else
                    {
                        return (Int32)_settingVar;
                    }
                }
            }
            set
            {
                //because signal binding update source only when the data is changed
                if (_settingVar == value)
                {
                    return;
                }

                // The value and the modified flag are already updated when a callback failure
                // throws below, and in that case no change notifications are raised.
                _settingVar = value;
                this.IsModified = true;   //for "*"

                //update CRC
                if (UpdateToolVerDate_Func != null &&
                    UpdateCRC_Func != null)
                {
                    /*因為ID14和ID15會變動，導致其它ID計算CRC錯誤*/
                    if (this.AppParaIndex != 14 &&
                        this.AppParaIndex != 15)
                    {
                        if (!UpdateToolVerDate_Func()) //20160513 添加，執行Update Tool Version Date時如果為false,則觸發Exception
                        {
                            throw new Exception("Update ToolVer & Date of P" + AppGroupIndex.ToString() + "-" + AppParaIndex.ToString() + " failed.");
                        }

                        if (!UpdateCRC_Func()) //20160513 添加，當CRC檢查失敗後觸發Exception
                        {
                            throw new Exception("Update CRC of P" + AppGroupIndex.ToString() + "-" + AppParaIndex.ToString() + " failed.");
                        }
                    }
                }

                OnPropertyChanged(() => SettingVal);
                OnPropertyChanged(() => SettingValStr);
                OnPropertyChanged(() => IsSettingValError);
            }
        }

        public override String SettingValStr
        {
            get
            {
                String val_str;

                if (this.IsHex)
                {
                    if (this.Is32Bit)
                    {
                        // The value is cast to the field width before formatting, e.g. 65535 in a
                        // 16-bit field becomes (Int16)-1 and prints as "0xFFFF".
                        val_str = "0x" + String.Format("{0:X8}", (Int32)this.SettingVal).ToUpper();
                    }
                    else
                    {
                        val_str = "0x" + String.Format("{0:X4}", (Int16)this.SettingVal).ToUpper();
                    }
                }
                else
                {
                    if (this.Is32Bit)
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt32)this.SettingVal).ToString();
                        }
                        else
                        {
                            val_str = ((Int32)this.SettingVal).ToString();
                        }
                    }
                    else
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt16)this.SettingVal).ToString();
                        }
                        else
                        {
                            val_str = ((Int16)this.SettingVal).ToString();
                        }
                    }
                    val_str = SettingVal.ToString();
                }

                return val_str;
            }
            set
            {
                // Assignments to a read-only item are ignored silently.
                if (!this.IsReadOnly)
                {
                    // Only a lowercase "0x" marks hex, and the text after the first one is parsed,
                    // e.g. "0xFFFFFFFF" becomes 4294967295, which the getter then reports as -1
                    // for a signed item; any other text is parsed as decimal, so "0XFF" or bare
                    // "FF" throws a FormatException.
                    if (this.IsHex && (value.IndexOf("0x") != -1))
                    {
                        String str = value.Substring(value.IndexOf("0x") + 2);

                        this.SettingVal = Int64.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        this.SettingVal = Int64.Parse(value);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same 32-bit reinterpretation as SettingVal.
        /// </summary>
        public override Int64 SettingVal_B
        {
            get
            {
                if (_settingVar_B > UInt32.MaxValue) //value is int32.MaxValue
                {
                    return _settingVar_B;
                }
                else
                {
                    if (this.IsUnsigned)
                    {
                        return (UInt32)_settingVar_B;
                    }
                    else
                    {
                        return (Int32)_settingVar_B;
                    }
                }
            }
            set
            {
                // Unlike SettingVal, this setter has no equality check, does not set the modified
                // flag and runs no CRC callbacks; it always raises both notifications.
                _settingVar_B = value;

                OnPropertyChanged(() => SettingVal_B);
                OnPropertyChanged(() => SettingValStr_B);
            }
        }

        public override string SettingValStr_B
        {
            get
            {
                String val_str;

                if (this.IsHex)
                {
                    if (this.Is32Bit)
                    {
                        val_str = "0x" + String.Format("{0:X8}", (Int32)this.SettingVal_B).ToUpper();
                    }
                    else
                    {
                        val_str = "0x" + String.Format("{0:X4}", (Int16)this.SettingVal_B).ToUpper();
                    }
                }
                else
                {
                    if (this.Is32Bit)
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt32)this.SettingVal_B).ToString();
                        }
                        else
                        {
                            val_str = ((Int32)this.SettingVal_B).ToString();
                        }
                    }
                    else
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt16)this.SettingVal_B).ToString();
                        }
                        else
                        {
                            val_str = ((Int16)this.SettingVal_B).ToString();
                        }
                    }
                    val_str = SettingVal_B.ToString();
                }

                return val_str;
            }
            set
            {
                if (!this.IsReadOnly)
                {
                    if (this.IsHex && (value.IndexOf("0x") != -1))
                    {
                        String str = value.Substring(value.IndexOf("0x") + 2);

                        this.SettingVal_B = Int64.Parse(str, System.Globalization.NumberStyles.HexNumber);
                    }
                    else
                    {
                        this.SettingVal_B = Int64.Parse(value);
                    }
                }
            }
        }


        /// <summary>
        /// For DEFAULT unit items the raw maximum wins over the stored scaled value.
        /// </summary>
        public override decimal ScaledMaxVal
        {
            get
            {
                if (UnitType == UnitType.DEFAULT)
                {
                    return RawMaxVal;
                }
                return _scaledMaxVal;
            }
            set
            {
                _scaledMaxVal = value;

                OnPropertyChanged(() => ScaledMaxVal);
                OnPropertyChanged(() => ScaledMaxStr);

            }
        }

        public override decimal ScaledMinVal
        {
            get
            {
                if (UnitType == UnitType.DEFAULT)
                {
                    return RawMinVal;
                }
                return _scaledMinVal;
            }
            set
            {
                _scaledMinVal = value;

                OnPropertyChanged(() => ScaledMinVal);
                OnPropertyChanged(() => ScaledMinStr);

            }
        }

        //Modify format for Float type ps value.
        public override String ScaledMaxStr
        {
            get
            {
                // Formats the stored field rather than the ScaledMaxVal getter, so a DEFAULT item
                // is not switched to its raw maximum here; e.g. 12.3456 gives "12.346" at Float
                // precision and "12" otherwise.
                if (Get_CurrentPrecisionTypeFunc != null &&
                    Get_CurrentPrecisionTypeFunc() == PrecisionItem.Float)
                {
                    return _scaledMaxVal.ToString("f3");  //20160430 modify for float 3 decimal
                }
                return Math.Floor(_scaledMaxVal).ToString();
            }
        }

        //Modify format for Float type ps value.
        public override String ScaledMinStr
        {
            get
            {
                if (Get_CurrentPrecisionTypeFunc != null &&
                    Get_CurrentPrecisionTypeFunc() == PrecisionItem.Float)
                {
                    return _scaledMinVal.ToString("f3");  //20160430 modify for float 3 decimal
                }
                // Math.Floor rounds toward negative infinity, so a scaled minimum of -2.5 shows as
                // "-3".
                return Math.Floor(_scaledMinVal).ToString();
            }
        }

        public override bool IsSettingValError
        {
            get
            {
                // The flag only adds errors; setting it to false does not hide a value outside
                // [RawMinVal, RawMaxVal], e.g. 120 with a raw maximum of 100 still reports true.
                if (_isSettingValError ||
                    (this.SettingVal > this.RawMaxVal) ||
                    (this.SettingVal < this.RawMinVal))
                {
                    return true;
                }

                return false;
            }
            set
            {
                _isSettingValError = value;
                OnPropertyChanged(() => IsSettingValError);
            }
        }

        private decimal _scaledVal;

        public override decimal ScaledVal
        {
            get
            {
                return _scaledVal;
            }
            // Raises no change notification, so bindings on ScaledVal or ScaledValStr are not told
            // when the jump events update it.
            set
            {
                _scaledVal = value;
            }

        }

        /// <summary>
        /// Resets JumpTime to 1000 first, so the computed speed equals ScaledVal, e.g. a ScaledVal
        /// of 500 gives a JumpSpeed of 500.
        /// </summary>
        public void UpdateAccValueEvent()
        {
            if(UnitType != UnitType.ACC)
            {
                return;
            }
            JumpTime = 1000;
            JumpSpeed = ((_scaledVal * _jumpTime)/ 1000);
        }

        /// <summary>
        /// Derives the acceleration from speed and time, e.g. a JumpSpeed of 50 over a JumpTime of
        /// 100 gives 500; a JumpTime of 0 makes the decimal division throw DivideByZeroException.
        /// </summary>
        public void UpdateJumpSpeedEvent()
        {
            if (UnitType != UnitType.ACC)
            {
                return;
            }
            ScaledVal = _jumpSpeed * 1000 / _jumpTime;
        }

        /// <summary>
        /// Uses the same formula and the same zero-time rule as UpdateJumpSpeedEvent.
        /// </summary>
        public void UpdateJumoTimeEvent()
        {
            if (UnitType != UnitType.ACC)
            {
                return;
            }
            ScaledVal = _jumpSpeed * 1000 / _jumpTime;
        }

        public override String ScaledValStr  
        {
            get
            {
                if (Get_CurrentPrecisionTypeFunc != null &&
                    Get_CurrentPrecisionTypeFunc() == PrecisionItem.Float)
                {
                    return _scaledVal.ToString("f3");  //20160430 modify for float 3 decimal
                }
                return Math.Floor(_scaledVal).ToString();
            }

            // Text written here is discarded; ScaledVal is changed only through its own setter or
            // the jump events.
            set
            {
            }

        }

        public override Int64 JumpTime
        {
            get
            {
                return _jumpTime;
            }
            set
            {
                _jumpTime = value;
                OnPropertyChanged(() => JumpTime );
                OnPropertyChanged(() => JumpTimeStr);
            }
        }

        public override String JumpTimeStr
        {
            get
            {
                String val_str;

                // Values are cast to the field width, e.g. a JumpTime of 70000 in an unsigned
                // 16-bit item prints as 4464.
                if (this.IsHex)
                {
                    if (this.Is32Bit)
                    {
                        val_str = "0x" + String.Format("{0:X8}", (Int32)this.JumpTime).ToUpper();
                    }
                    else
                    {
                        val_str = "0x" + String.Format("{0:X4}", (Int16)this.JumpTime).ToUpper();
                    }
                }
                else
                {
                    if (this.Is32Bit)
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt32)this.JumpTime).ToString();
                        }
                        else
                        {
                            val_str = ((Int32)this.JumpTime).ToString();
                        }
                    }
                    else
                    {
                        if (this.IsUnsigned)
                        {
                            val_str = ((UInt16)this.JumpTime).ToString();
                        }
                        else
                        {
                            val_str = ((Int16)this.JumpTime).ToString();
                        }
                    }
                }

                return val_str;
            }
        }

        public override decimal JumpSpeed
        {
            get
            {
                return _jumpSpeed;
            }
            set
            {
                _jumpSpeed = value;
                OnPropertyChanged(() => JumpSpeed);
                OnPropertyChanged(() => JumpSpeedStr);
            }
        }

        public override String JumpSpeedStr
        {
            get
            {
                // Reads the JumpSpeed property and uses the same precision rule as the other
                // scaled text, e.g. 33.3333 gives "33.333" or "33".
                if (Get_CurrentPrecisionTypeFunc != null &&
                    Get_CurrentPrecisionTypeFunc() == PrecisionItem.Float)
                {
                    return JumpSpeed.ToString("f3");  //20160430 modify for float 3 decimal
                }
                return Math.Floor(JumpSpeed).ToString();
            }
        }

    } //ValvoRix.Models.SM_ParaModel
}
