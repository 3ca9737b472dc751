/*
 * Declares a two-value result enum and delegate signatures for callbacks on going online, device
 * or node changes, and page jumps.
 */
using ValvoRix;
using ASDA_Safe.Models;

namespace ASDA_Safe.ViewModels
{
    public enum Result_ID
    {
        ID_CANCEL = 0,
        /// <summary>
        /// Implicitly takes the value 1.
        /// </summary>
        ID_OK,
    }
    public delegate void RegisterGoOnline();
    public delegate void RegisterChangeDeviceFunc(SM_Device newDevice);
    public delegate void RegisterChangeDeviceNodeFunc(NodeModel newNode);
    public delegate void RegisterJumpToNodeFunc(SM_Device selecedDevice, FUNC_ID selectedFun);
    public delegate void JumpPageEvent(FUNC_ID fun_id);
}
