using ValvoRix.Models;
using System.Collections.Generic;

namespace ValvoRix
{
    /// <summary>
    /// A group of safety-bus objects, addressed like SM_ParaGroup: the group address is the
    /// 32-register block of the first object, and its parameter index is the start slot.
    /// </summary>
    public class SM_FSoEObjGroup : SM_ItemGroup
    {
        public List<FSoEObjModel> _objList = new List<FSoEObjModel>();

        public override int ModbusAddressOfGroup
        {
            get
            {
                if (Count < 1)
                {
                    return 0;
                }
                return _objList[0].ModbusAddress & 0xFFE0;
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
                return _objList[0].ModbusParaIndex;
            }
        }

        public override int Count
        {
            get { return _objList.Count; }
        }
    }
}
