using Caliburn.Micro;
using System.Windows;
using ValvoRix;
using System.Windows.Threading;
using ASDA_Safety.Models;

namespace ASDA_Safe.Models
{
    /// <summary>
    /// On/Off item
    /// </summary>
    public enum Control_Item { OFF = 0, ON = 1 }

    /// <summary>
    /// Released/Activated item
    /// </summary>
    public enum Status_Item { Released = 0, Activated = 1 };
    
    /// <summary>
    /// Kinds of nodes in the project tree, one level per value.
    /// </summary>
    public enum NodeType { NONE = 0, 
                           PROJECT = 1, 
                           DEVICE = 2, 
                           FUNCTION = 3
    };

    /// <summary>
    /// Function ID
    /// </summary>
    public enum FUNC_ID
    {
        /// <summary>
        /// Identifies a page of the project tree (node function type, jump target); the safety
        /// groups are indexed by SAFE_GROUP_NAME, not by these values.
        /// </summary>
        ID_NONE = 0, ID_DEVICE_INFO = 1, ID_STO = 2, ID_SS1 = 3,
        ID_SS2 = 4, ID_SOS = 5, ID_SLS = 6, ID_SSM = 7, ID_SMS = 8, ID_SLI = 9, ID_SLP = 10,
        ID_SDI = 11, ID_SBT = 12, ID_SBC = 13, ID_DIO = 14, ID_PARALIST = 15, ID_FSOE = 16, ID_UnitCal = 17
    };
}
