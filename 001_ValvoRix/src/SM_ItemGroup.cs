/*
 * Abstract base exposing a group's Modbus base address, start index and item count.
 */
using ValvoRix.Models;

namespace ValvoRix
{
    public abstract class SM_ItemGroup
    {
        public abstract int ModbusAddressOfGroup { get; }
        public abstract int StartIndexOfGroup { get; }
        public abstract int Count { get; }
    }
}
