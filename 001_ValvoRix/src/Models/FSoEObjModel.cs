/*
 * Shows a parameter as a read-only row in the item model that editable parameters also use. When
 * built from an SM_ParaModel, the setting, scaled and raw-text getters read that model on each
 * access, while name, units and limits are copied once in the constructor. Built without one, the
 * getters fall back to the item's own Raw values. Setters for editing state drop their input, so a
 * view writing back changes nothing; only JumpTime and JumpSpeed keep their own state.
 */
using System;
using ValvoRix;

namespace ValvoRix.Models
{
    public class FSoEObjModel : SM_ItemModel
    {
        /// <summary>
        /// Source model, null after the parameterless constructor; each delegating getter checks it
        /// to choose between this model and the inherited Raw values.
        /// </summary>
        private SM_ParaModel fakeFSoEobj;
        private string _CoEAddressStr;
        /// <summary>
        /// _accSpeed backs JumpSpeed and starts at zero; _accTime backs JumpTime and starts at 1000
        /// until a caller assigns one.
        /// </summary>
        private decimal _accSpeed;
        private long _accTime = 1000;

        public FSoEObjModel()
        {
        }

        public FSoEObjModel(SM_ParaModel parModel, string coeAddressStr)
        {
            fakeFSoEobj = parModel;
            ParaName = parModel.ParaName;
            RotaryUnit = parModel.RotaryUnit;
            // RawUnit is set from RotaryUnit here, not LinearUnit, and nothing in this class
            // changes it afterwards.
            RawUnit = parModel.RotaryUnit;
            RawMinVal = parModel.RawMinVal;
            RawMaxVal = parModel.RawMaxVal;
            RawDefVal = parModel.RawDefVal;
            CoEAddressStr = coeAddressStr;
        }

        public override string RawValStr
        {
            get
            {
                string result;
                if (IsHex)
                {
                    if (Is32Bit)
                    {
                        // Narrowed to 32 bits, so a negative value keeps eight digits: -1 gives 0xFFFFFFFF.
                        result = "0x" + $"{(int)(fakeFSoEobj != null ? fakeFSoEobj.RawVal : RawVal):X8}".ToUpper();
                    }
                    else
                    {
                        // The 16-bit form casts to short and keeps only the low 16 bits in the
                        // default unchecked context: a raw value of 0x12345 shows as 0x2345, and
                        // -1 as 0xFFFF.
                        result = "0x" + $"{(short)(fakeFSoEobj != null ? fakeFSoEobj.RawVal : RawVal):X4}".ToUpper();
                    }
                }
                else
                {
                    // Decimal text uses the value as it is, with no 16- or 32-bit narrowing, so -1
                    // prints as -1 whatever Is32Bit says.
                    result = (fakeFSoEobj != null ? fakeFSoEobj.RawVal : RawVal).ToString();
                }
                return result;
            }
        }

        public string CoEAddressStr
        {
            get { return _CoEAddressStr; }
            set { _CoEAddressStr = value; }
        }

        public override bool IsModified
        {
            get { return false; }
            set { }
        }

        public override string ParaMark { get { return string.Empty; } }

        public override long SettingVal
        {
            // With no source model, the setting value falls back to RawVal; the _B variants below
            // follow the same rule.
            get { return fakeFSoEobj != null ? fakeFSoEobj.SettingVal : RawVal; }
            set { }
        }

        public override string SettingValStr
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.SettingValStr : RawValStr; }
            set { }
        }

        public override long SettingVal_B
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.SettingVal_B : RawVal; }
            set { }
        }

        public override string SettingValStr_B
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.SettingValStr_B : RawValStr; }
            set { }
        }

        public override bool IsReadOnly
        {
            get { return true; }
            set { }
        }

        public override decimal ScaledMaxVal
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.ScaledMaxVal : RawMaxVal; }
            set { }
        }

        public override decimal ScaledMinVal
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.ScaledMinVal : RawMinVal; }
            set { }
        }

        public override string ScaledMaxStr
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.ScaledMaxStr : RawMaxStr; }
        }

        public override string ScaledMinStr
        {
            get { return fakeFSoEobj != null ? fakeFSoEobj.ScaledMinStr : RawMinStr; }
        }

        public override bool IsSettingValError
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Unlike the other value members, these two are plain stored properties and are not read
        /// from the source model.
        /// </summary>
        public override decimal ScaledVal {get;set;}
        public override string ScaledValStr {get;set;}

        public override long JumpTime
        {
            get { return _accTime; }
            // Both notices are raised so that a view bound to JumpTimeStr refreshes along with the
            // number.
            set { _accTime = value; OnPropertyChanged(()=> JumpTime); OnPropertyChanged(()=> JumpTimeStr); }
        }

        public override string JumpTimeStr
        {
            get
            {
                string result;
                if (IsHex)
                {
                    if (Is32Bit)
                    {
                        result = "0x" + $"{(int)JumpTime:X8}".ToUpper();
                    }
                    else
                    {
                        result = "0x" + $"{(short)JumpTime:X4}".ToUpper();
                    }
                }
                else if (Is32Bit)
                {
                    if (IsUnsigned)
                    {
                        result = ((uint)JumpTime).ToString();
                    }
                    else
                    {
                        result = ((int)JumpTime).ToString();
                    }
                }
                else if (IsUnsigned)
                {
                    result = ((ushort)JumpTime).ToString();
                }
                else
                {
                    result = ((short)JumpTime).ToString();
                }
                return result;
            }
        }

        public override decimal JumpSpeed
        {
            get { return _accSpeed; }
            set { _accSpeed = value; OnPropertyChanged(()=> JumpSpeed); OnPropertyChanged(()=> JumpSpeedStr); }
        }

        public override string JumpSpeedStr
        {
            get
            {
                string result;
                // JumpSpeed is a decimal, so these casts drop the fraction toward zero (12.7 shows
                // as 12 or 0x0000000C). When the value doesn't fit the target type they throw
                // OverflowException rather than wrapping, so a speed of -1 with IsUnsigned set
                // throws.
                if (IsHex)
                {
                    if (Is32Bit)
                    {
                        result = "0x" + $"{(int)JumpSpeed:X8}".ToUpper();
                    }
                    else
                    {
                        result = "0x" + $"{(short)JumpSpeed:X4}".ToUpper();
                    }
                }
                else if (Is32Bit)
                {
                    if (IsUnsigned)
                    {
                        result = ((uint)JumpSpeed).ToString();
                    }
                    else
                    {
                        result = ((int)JumpSpeed).ToString();
                    }
                }
                else if (IsUnsigned)
                {
                    result = ((ushort)JumpSpeed).ToString();
                }
                else
                {
                    result = ((short)JumpSpeed).ToString();
                }
                return result;
            }
        }
    }
}
