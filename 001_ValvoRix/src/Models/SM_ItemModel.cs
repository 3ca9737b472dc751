/*
 * Holds the fields shared by parameters and safety-bus objects and derives the rest from a few of
 * them. Indexes come from AppIndexName and ModbusAddress, flags are read and written as bits of
 * AttributeCode1, the unit kind comes from RotaryUnit, and raw values are formatted according to
 * the hex and 32-bit flags. Subclasses supply the setting, scaled and jump values through the
 * abstract members and raise change notices through OnPropertyChanged. No derived property is
 * cached, so each one follows its source at once.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using ValvoRix;

namespace ValvoRix.Models
{
    /// <summary>
    /// Common base of a parameter (SM_ParaModel) and a safety-bus object (FSoEObjModel).
    /// AppIndexName ("P3 - 05": type letter, group, " - ", index) gives AppGroupIndex and
    /// AppParaIndex; the Modbus address (0x3000 + 32 * group + 2 * index) gives ModbusGroupIndex
    /// and ModbusParaIndex. The flags are bits of AttributeCode1, so they travel with it through
    /// the pcf file: read-only 0x8000, volatile 0x2000, unsigned 0x0200, 32-bit 0x0100, hex 0x0080.
    /// UnitType follows the rotary unit: "%" torque, ".../s^2" or "rpm/s" acceleration, ".../s" or
    /// "rpm" velocity, "PUU" or "pulse" position, anything else DEFAULT.
    /// </summary>
    public abstract class SM_ItemModel : INotifyPropertyChanged
    {
        private const int ATTR_READ_ONLY = 0x8000;
        private const int ATTR_VOLATILE = 0x2000;
        private const int ATTR_UNSIGNED = 0x0200;
        private const int ATTR_32BIT = 0x0100;
        private const int ATTR_HEX = 0x0080;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a lambda such as () =&gt; RawVal and sends its member name. A body that is not a
        /// plain member access throws InvalidCastException. The handler is copied to a local first,
        /// so an unsubscribe between the null check and the call cannot make it null.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }

        public string AppIndexName { get; set; }
        public string ParaName { get; set; }
        public string Description { get; set; }
        public string Symbol { get; set; }
        public string RotaryUnit { get; set; }
        public string RawUnit { get; set; }
        public string UserUnit { get; set; }
        public int ModbusAddress { get; set; }
        public int AttributeCode1 { get; set; }
        public int AttributeCode2 { get; set; }
        public long RawMaxVal { get; set; }
        public long RawMinVal { get; set; }
        public long RawDefVal { get; set; }
        public long RawVal { get; set; }
        public long RawVal_B { get; set; }
        public ParaAppType DisplayType { get; set; }
        public int ExponentIndex { get; set; }
        public bool isRawfromDevice { get; set; }

        public int AppGroupIndex
        {
            // For "P3 - 05" the '-' is at position 3, so Substring(1, 2) gives "3 ", which is
            // trimmed to 3. A name with no '-' makes the length negative and throws, and so does a
            // null name.
            get { return int.Parse(AppIndexName.Substring(1, AppIndexName.IndexOf('-') - 1).Trim()); }
        }

        public int AppParaIndex
        {
            // Everything after the '-' is trimmed and parsed, so " 05" gives 5.
            get { return int.Parse(AppIndexName.Substring(AppIndexName.IndexOf('-') + 1).Trim()); }
        }

        public int ModbusGroupIndex
        {
            // For 0x306A (group 3, index 5): 0x306A - 0x3000 = 0x6A = 106, and 106 >> 5 = 3.
            get { return (ModbusAddress - 0x3000) >> 5; }
        }

        public int ModbusParaIndex
        {
            // For 0x306A: 0x306A & 31 = 10, and 10 >> 1 = 5. This works because 0x3000 is a
            // multiple of 32. It holds only for indexes 0 to 15, since 2 * 16 reaches the next
            // group.
            get { return (ModbusAddress & 31) >> 1; }
        }

        public string ModbusAddressStr
        {
            get { return "0x" + String.Format("{0:X4}", ModbusAddress); }
        }

        private bool GetAttribute(int bit)
        {
            return (AttributeCode1 & bit) != 0;
        }

        private void SetAttribute(int bit, bool value)
        {
            // Only the given bit changes. All other bits of AttributeCode1 are kept, including
            // bits that have no property here.
            AttributeCode1 = value ? (AttributeCode1 | bit) : (AttributeCode1 & ~bit);
        }

        public virtual bool IsReadOnly
        {
            get { return GetAttribute(ATTR_READ_ONLY); }
            set { SetAttribute(ATTR_READ_ONLY, value); }
        }

        public bool IsVolatile
        {
            get { return GetAttribute(ATTR_VOLATILE); }
            set { SetAttribute(ATTR_VOLATILE, value); }
        }

        public bool IsUnsigned
        {
            get { return GetAttribute(ATTR_UNSIGNED); }
            set { SetAttribute(ATTR_UNSIGNED, value); }
        }

        public bool Is32Bit
        {
            get { return GetAttribute(ATTR_32BIT); }
            set { SetAttribute(ATTR_32BIT, value); }
        }

        public bool IsHex
        {
            get { return GetAttribute(ATTR_HEX); }
            set { SetAttribute(ATTR_HEX, value); }
        }

        public UnitType UnitType
        {
            get
            {
                // A null unit counts as empty and gives DEFAULT. The matches are case-sensitive,
                // so "RPM" is also DEFAULT.
                string unit = (RotaryUnit ?? string.Empty).Trim();
                if (unit == "%") { return UnitType.TRQ; }
                // Acceleration is tested before velocity because "rpm/s" also ends with "/s" and
                // would otherwise become VEL.
                if (unit.EndsWith("/s^2") || unit == "rpm/s") { return UnitType.ACC; }
                if (unit.EndsWith("/s") || unit == "rpm") { return UnitType.VEL; }
                if (unit == "PUU" || unit == "pulse") { return UnitType.POS; }
                return UnitType.DEFAULT;
            }
        }

        /// <summary>
        /// Raw unit for a linear motor: velocity and acceleration in mm, the rest as on a rotary
        /// motor.
        /// </summary>
        public string LinearUnit
        {
            get
            {
                if (UnitType == UnitType.VEL) { return "mm/s"; }
                if (UnitType == UnitType.ACC) { return "mm/s^2"; }
                // Position, torque and any other unit pass RotaryUnit through unchanged.
                return RotaryUnit;
            }
        }

        /// <summary>
        /// Raw values as text: hex with at least 8 (32-bit) or 4 digits, otherwise decimal.
        /// </summary>
        private string FormatRawStr(long value)
        {
            if (IsHex)
            {
                // The casts fix the width and show negatives in two's complement. For example, -1
                // gives 0xFFFF, or 0xFFFFFFFF when 32-bit. A 16-bit value above 0xFFFF keeps only
                // its low 16 bits.
                return "0x" + (Is32Bit ? String.Format("{0:X8}", (Int32)value) : String.Format("{0:X4}", (Int16)value)).ToUpper();
            }
            return value.ToString();
        }

        /// <summary>
        /// This property is virtual, so a subclass can show RawVal its own way. The B, max and min
        /// texts always use FormatRawStr.
        /// </summary>
        public virtual string RawValStr { get { return FormatRawStr(RawVal); } }
        public string RawValStr_B { get { return FormatRawStr(RawVal_B); } }
        public string RawMaxStr { get { return FormatRawStr(RawMaxVal); } }
        public string RawMinStr { get { return FormatRawStr(RawMinVal); } }

        public abstract bool IsModified { get; set; }
        public abstract string ParaMark { get; }
        public abstract long SettingVal { get; set; }
        public abstract string SettingValStr { get; set; }
        public abstract long SettingVal_B { get; set; }
        public abstract string SettingValStr_B { get; set; }
        public abstract decimal ScaledMaxVal { get; set; }
        public abstract decimal ScaledMinVal { get; set; }
        public abstract string ScaledMaxStr { get; }
        public abstract string ScaledMinStr { get; }
        public abstract bool IsSettingValError { get; set; }
        public abstract decimal ScaledVal { get; set; }
        public abstract string ScaledValStr { get; set; }
        public abstract long JumpTime { get; set; }
        public abstract string JumpTimeStr { get; }
        public abstract decimal JumpSpeed { get; set; }
        public abstract string JumpSpeedStr { get; }
    }
}
