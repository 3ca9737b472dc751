/*
 * Keeps a project tree for the UI: a project root node, one node per device, and under each device
 * a set of function pages, each tied to its own view model. The tree is rebuilt from the project
 * worker's device list, and devices can later be added or removed one at a time, with the worker
 * and the child device container kept in step. Selection flows through CurrentNode, which marks
 * the node, derives CurrentDevice from it and focuses the page in the device container;
 * CurrentDevice in turn forwards every change to the registered device-change callback. Page view
 * models call back into this class to jump to another page or rescale values, and the refresh
 * methods walk every device and page to update text and controls. Failures inside the private
 * builders are caught and stored in debugMsg, which GetDebugMsg prefixes with the class name for
 * message boxes and logs.
 */
using ASDA_Safety;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ASDA_Safe.Models;

using ValvoRix;
using ASDA_Safety.ViewModels;



namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// As an AllActive conductor it keeps its activated items active alongside it; the device
    /// container is the only item activated here.
    /// </summary>
    public class ProjectDisplayerViewModel : Conductor<object>.Collection.AllActive
    {

        /// <summary>
        /// Text of the last caught failure, each starting with "::" and the method name. A new
        /// failure overwrites it rather than appending, and nothing resets it after a success.
        /// </summary>
        private string debugMsg = "";

        /// <summary>
        /// Outbound device-change callback, called by the CurrentDevice setter and by
        /// ChangeCurrentNodeTo. It stays null until the end of the constructor, and both call sites
        /// check it for null.
        /// </summary>
        private RegisterChangeDeviceFunc NotifyChangeDeviceFunc;

        /// <summary>
        /// Backing list for TreeList; UpdateProject clears it and adds only the project root node,
        /// so the bound view shows one root or nothing.
        /// </summary>
        public BindableCollection<NodeModel> _treeList = new BindableCollection<NodeModel>();

        /// <summary>
        /// Run after a device is added through the dialog with the offline option off; when it is
        /// null that step is skipped.
        /// </summary>
        public RegisterGoOnline GoOnlineFunc;

        /// <summary>
        /// Child view model for the focused device and page. It receives SetFocusNode on each
        /// selection of a device or function node and UpdateProject after the tree changes, and it
        /// calls NotifyChangeDevice when a node is picked inside it.
        /// </summary>
        private DeviceContainerViewModel deviceContainerDisplayer;

        /// <summary>
        /// Used only by OpenProjectInfo; AddDevice_Click shows its dialog through a new
        /// WindowManager instead.
        /// </summary>
        private WindowManager _windowManager = new WindowManager();

        /// <summary>
        /// Project data source: BuildRootNodeProjectTree reads its ProjectName and devList, and
        /// adding or removing a device updates its device list after the tree.
        /// </summary>
        public SM_Project_Worker pProjectWorker;

        /// <summary>
        /// Project root of the tree; its Children are the device nodes, and each device node's
        /// Children are its function pages. It is null before a project is built, after
        /// ClearRootNode succeeds, and when the worker is null.
        /// </summary>
        private NodeModel rootNode;

        /// <summary>
        /// Selected node; normally written through CurrentNode so selection flags and CurrentDevice
        /// stay in step, except that BuildRootNodeProjectTree clears it directly.
        /// </summary>
        private NodeModel _currentNode;

        /// <summary>
        /// Device of the selected node. It is public, so writing the field directly skips the
        /// callback that the CurrentDevice setter makes.
        /// </summary>
        public SM_Device _currentDevice;

        /// <summary>
        /// Maps the selection to its device node: a function page gives its Parent, a device node
        /// gives itself, and a project node or no selection gives null.
        /// </summary>
        public NodeModel GetCurrentDeviceNode()
        {
            NodeModel ret = null;
            if (_currentNode != null)
            {
                if (_currentNode.ItemType == NodeType.FUNCTION)
                {
                    ret = _currentNode.Parent;
                }
                else if (_currentNode.ItemType == NodeType.DEVICE)
                {
                    ret = _currentNode;
                }
            }

            return ret;
        }

        // Current the Selected Node
        public NodeModel CurrentNode
        {
            // Ignores null and the node that is already current, so re-selecting a node raises
            // nothing. Otherwise the old node is deselected and the new one selected; for a
            // function page or device node CurrentDevice is derived and the device container
            // focuses the node. A project node is only marked selected: CurrentDevice keeps its
            // old value and the container is not told.
            set
            {
                if (_currentNode != value && value != null)
                {
                    if (_currentNode != null)
                    {
                        _currentNode.IsSelected = false;
                    }

                    _currentNode = value;
                    _currentNode.IsSelected = true;
                    if (_currentNode.ItemType == NodeType.FUNCTION)
                    {
                        // The device is read from the parent device node's AttachDevice, so a
                        // function page must already have a Parent when it is selected.
                        CurrentDevice = (SM_Device)_currentNode.Parent.AttachDevice;
                        deviceContainerDisplayer.SetFocusNode(this._currentNode);
                        
                    }
                    else if (_currentNode.ItemType == NodeType.DEVICE)
                    {
                        CurrentDevice = (SM_Device)_currentNode.AttachDevice;
                        deviceContainerDisplayer.SetFocusNode(this._currentNode);
                    }
                }
            }
            get
            {
                return this._currentNode;
            }
        }

        // Current the Selected Device
        public SM_Device CurrentDevice
        {
            // Stores the value and calls the callback every time, even when the device is
            // unchanged or null, so the null set at the start of a rebuild is reported once the
            // callback is registered.
            set
            {
                _currentDevice = value;
                if (NotifyChangeDeviceFunc != null)
                {
                    NotifyChangeDeviceFunc(value);
                }
            }
            get
            {
                return this._currentDevice;
            }
        }

        /// <summary>
        /// Example: after ClearRootNode fails with message m, this returns
        /// "ProjectDisplayerViewModel::ClearRootNode() :m". Only the latest failure is included.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        /// <summary>
        /// Assigning a new collection raises the change notification so bound views pick it up;
        /// UpdateProject instead clears and refills the existing collection, which needs no
        /// property notification.
        /// </summary>
        public BindableCollection<NodeModel> TreeList
        {
            set
            {
                this._treeList = value;
                this.NotifyOfPropertyChange(() => TreeList);
            }
            get
            {
                return this._treeList;
            }
        }

        /// <summary>
        /// deviceContainerDisplayer is created before the tree is built, because selecting a page
        /// while building focuses it there. The tree is built before NotifyChangeDeviceFunc is
        /// assigned, so device changes raised while building are not forwarded to
        /// pChangeDeviceFunc.
        /// </summary>
        public ProjectDisplayerViewModel(SM_Project_Worker pPrj = null, RegisterChangeDeviceFunc pChangeDeviceFunc = null)
        {
            // The container gets NotifyChangeDevice so that a node picked inside it is routed back
            // through CurrentNode.
            deviceContainerDisplayer = new DeviceContainerViewModel(null, new RegisterChangeDeviceNodeFunc(NotifyChangeDevice));
            this.ActivateItem(deviceContainerDisplayer);

            if (pPrj != null)
            {
                pProjectWorker = pPrj;
                // A failed build is shown and logged but the constructor goes on, leaving rootNode
                // null or partly built. The tree is not put into TreeList here; only UpdateProject
                // does that.
                if (!BuildRootNodeProjectTree())
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgBuildProjectTreeError", "Error occur when building project tree."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    // The debug text goes to the log only; UpdateProject shows it in the message
                    // box as well.
                    GlobalVar.LogDebug(GetDebugMsg());
                }
            }

            this.NotifyChangeDeviceFunc = pChangeDeviceFunc;
        }
        /// <summary>
        /// Logs when the garbage collector finalizes the instance; it releases nothing.
        /// </summary>
        ~ProjectDisplayerViewModel()
        {
            GlobalVar.LogAndShowInfo("~ProjectDisplayerViewModel()");
        }

        /// <summary>
        /// Removes every device from rootNode and then drops the root, returning true at once when
        /// rootNode is already null. If a RemoveDevice call fails, the loop stops, rootNode keeps
        /// the devices not yet removed, debugMsg gets the root node's own message, and false is
        /// returned.
        /// </summary>
        private bool ClearRootNode()
        {
            try
            {
                if (rootNode != null)
                {
                    GlobalVar.LogAndShowInfo("Clear project : " + this.rootNode.Header);
                    // Walking from the last index down keeps the indices still to visit valid if
                    // RemoveDevice takes the child out of Children.
                    for (int i = rootNode.Children.Count - 1; i >= 0; i--)
                    {
                        if (!rootNode.RemoveDevice(rootNode.Children[i]))
                        {
                            throw new Exception(rootNode.GetDebugMsg());                  
                        }
                    }
                }

                // Reached only when every removal succeeded, so the next build starts from an
                // empty tree.
                rootNode = null;
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ClearRootNode() :" + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the tree for a new or reloaded project and publishes it. A failed build is
        /// reported with its debug text but does not stop the method: whatever rootNode holds,
        /// possibly null or a partial tree, is still shown and passed to the device container.
        /// Returns false only when an exception reaches the catch here.
        /// </summary>
        public bool UpdateProject(SM_Project_Worker pPrjWorker)
        {
            try
            {
                // The worker is replaced before the build and stays replaced even if the build
                // fails.
                pProjectWorker = pPrjWorker;
                if (!BuildRootNodeProjectTree())
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgBuildProjectTreeError", "Error occur when building project tree.") + "\n" + GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Clearing and refilling keeps the same collection instance bound to the view.
                TreeList.Clear();
                if (rootNode != null)
                {
                    TreeList.Add(rootNode);
                }


                // The container receives the same root, possibly null, so its view matches the
                // tree.
                deviceContainerDisplayer.UpdateProject(rootNode);
                return true;
            }
            catch (Exception ex)
            {                
                debugMsg = "::UpdateProject() :" + ex.Message;
            }
            return false;
        }
       
        /// <summary>
        /// Clears the old tree, resets the selection, and builds a root plus one device subtree per
        /// entry of pProjectWorker.devList, in list order. It stops at the first device that fails,
        /// leaving rootNode with the devices added so far. With no worker it succeeds and leaves
        /// rootNode null.
        /// </summary>
        private bool BuildRootNodeProjectTree()
        {
            try
            {
                // init
                if (!ClearRootNode())
                {
                    // debugMsg already holds ClearRootNode's failure, so rethrowing it nests the
                    // text; the stored message then reads "::BuildRootNodeProjectTree()
                    // :::ClearRootNode() :m".
                    throw new Exception(this.debugMsg);
                }
                // Cleared directly, bypassing the setter, so no node from the old tree can make a
                // later CurrentNode assignment in this build be skipped as unchanged.
                _currentNode = null;
                // Goes through the setter, so a registered callback hears that no device is
                // selected.
                CurrentDevice = null;


                // With no worker nothing more is built, rootNode stays null, and UpdateProject
                // will leave TreeList empty.
                if (pProjectWorker != null)
                {
                    // Add project root
                    rootNode = new NodeModel(pProjectWorker.ProjectName, NodeType.PROJECT, null);
                    // Images are located under Data\Picture in the process's current working
                    // directory, not the executable's folder.
                    rootNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Project.png");

                    // Add devices root
                    for (int i = 0; i < pProjectWorker.devList.Count; i++)
                    {
                        // Each AddDeviceNode call also selects that device's Device Overview page,
                        // so during the loop the selection moves to each new device in turn.
                        if (!this.AddDeviceNode(pProjectWorker.devList[i]))
                        {
                            // Example: when device Device_1 fails, debugMsg ends up as
                            // "::BuildRootNodeProjectTree() :" followed by the loaded error text,
                            // "Device_1", a newline, and "ProjectDisplayerViewModel::
                            // AddDeviceNode()" with the inner message.
                            throw new Exception(GlobalVar.LoadMessage("msgAddDeviceError", "Error occur when adding device.") + pProjectWorker.devList[i].GetDeviceName() + "\n" + this.GetDebugMsg()); 
                        }
                    }

                    // for Device preview focus UI component--Select the First Function page.
                    if (rootNode.Children.Count > 0)
                    {
                        // The cast holds because AddDeviceNode attaches a
                        // FunctionContainerViewModel to every device node and sets its
                        // SelectFunction to the Device Overview page. With one device this page is
                        // already current and the setter does nothing; with several, the selection
                        // moves back from the last device to the first.
                        this.CurrentNode = ((FunctionContainerViewModel)rootNode.Children[0].AttachedViewModel).SelectFunction;
                    }
                    
                }
                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::BuildRootNodeProjectTree() :" + ex.Message;              
            }
            return false;
        }

        /// <summary>
        /// Builds the device node and its pages for one device, attaches it under rootNode, and
        /// selects its Device Overview page; rootNode must already exist. Pages are added in a
        /// fixed order: Device Overview, then each supported safety function from STO to SBC as
        /// below, then DI/DO, Parameter List, FSoE Object Overview and Unit Calculator. Any failure
        /// is caught, stored in debugMsg and returned as false; a node that failed before AddDevice
        /// never enters the tree.
        /// </summary>
        private bool AddDeviceNode(SM_Device addedDevice)
        {
            try
            {
                // 1-1 : Device_0
                NodeModel addNode = new NodeModel(addedDevice.GetDeviceName(), NodeType.DEVICE, addedDevice);
                addNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Drive.png");

                // Device Information
                NodeModel infodevice = new NodeModel("Device Overview", NodeType.FUNCTION, null);
                infodevice.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Gears.bmp");
                // The overview view model is created with 0 as its second argument.
                DeviceOverviewViewModel deviceInfoVM = new DeviceOverviewViewModel(addedDevice, 0);
                infodevice.AttachedViewModel = deviceInfoVM;
                // Error and refresh callbacks of each page's view model point at that page's own
                // node, so those events are handled by the node.
                deviceInfoVM.SFuncRefreshEventFunc = infodevice.InfoDeviceRefreshNodes;
                deviceInfoVM.SFuncErrorEventFunc = infodevice.FuncErrorHandle;
                // Both scaling hooks of the overview page call UpdateFuncBaseVMScaling, which
                // rescales the function pages of the device found from the current selection, not
                // necessarily this device.
                deviceInfoVM.unitSetting.AllFuncBaseVMAutoScalingEventFunc = new UnitViewModel.AllFuncBaseVMAutoScalingEvent(UpdateFuncBaseVMScaling);
                deviceInfoVM.RefreshScalingHandle = new DeviceOverviewViewModel.RefreshScaling(this.UpdateFuncBaseVMScaling);

                // FUNC_ID tags are how ChangeCurrentNodeTo and the parameter import and export
                // locate a page.
                infodevice.FunctionType = FUNC_ID.ID_DEVICE_INFO;
                if (!addNode.AddFunc(infodevice))
                {
                    throw new Exception(addNode.GetDebugMsg()); 
                }


                // STO
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.STO] > 0)
                {
                    NodeModel stoNode = new NodeModel("STO", NodeType.FUNCTION, null);
                    stoNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    STOViewModel stoVM = new STOViewModel(addedDevice);
                    stoNode.AttachedViewModel = stoVM;
                    stoNode.FunctionType = FUNC_ID.ID_STO;

                    stoVM.SFuncErrorEventFunc = stoNode.FuncErrorHandle;
                    stoVM.SFuncRefreshEventFunc = stoNode.InfoDeviceRefreshNodes;

                    if (!addNode.AddFunc(stoNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    // EnableFunc is set only after the page has been added; a failed AddFunc
                    // throws before reaching it.
                    stoVM.EnableFunc = true;
                }

                // SS1
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] > 0)
                {
                    NodeModel ss1Node = new NodeModel("SS1", NodeType.FUNCTION, null);
                    ss1Node.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SS1ViewModel ss1VM = new SS1ViewModel(addedDevice);
                    ss1Node.AttachedViewModel = ss1VM;
                    ss1Node.FunctionType = FUNC_ID.ID_SS1;

                    ss1VM.SFuncErrorEventFunc = ss1Node.FuncErrorHandle;
                    ss1VM.SFuncRefreshEventFunc = ss1Node.InfoDeviceRefreshNodes;
                    // Pages that can send the user to another page get ChangeCurrentNodeTo as
                    // their jump callback: SS1, SS2, SLS, SMS, SLP, SLI and SBT do, while STO,
                    // SOS, SSM, SDI and SBC get none.
                    ss1VM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                    if (!addNode.AddFunc(ss1Node))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    ss1VM.EnableFunc = true;
                }

                // SS2
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SS2] > 0)
                {
                    NodeModel ss2Node = new NodeModel("SS2", NodeType.FUNCTION, null);
                    ss2Node.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SS2ViewModel ss2VM = new SS2ViewModel(addedDevice);
                    ss2Node.AttachedViewModel = ss2VM;
                    ss2Node.FunctionType = FUNC_ID.ID_SS2;

                    ss2VM.SFuncErrorEventFunc = ss2Node.FuncErrorHandle;
                    ss2VM.SFuncRefreshEventFunc = ss2Node.InfoDeviceRefreshNodes;
                    ss2VM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                    if (!addNode.AddFunc(ss2Node))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    ss2VM.EnableFunc = true;
                }

                // SOS
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SOS] > 0)
                {
                    NodeModel sosNode = new NodeModel("SOS", NodeType.FUNCTION, null);
                    sosNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SOSViewModel sosVM = new SOSViewModel(addedDevice);
                    sosNode.AttachedViewModel = sosVM;
                    sosNode.FunctionType = FUNC_ID.ID_SOS;

                    sosVM.SFuncErrorEventFunc = sosNode.FuncErrorHandle;
                    sosVM.SFuncRefreshEventFunc = sosNode.InfoDeviceRefreshNodes;

                    if (!addNode.AddFunc(sosNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    sosVM.EnableFunc = true;
                }

                // SLS
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SLS] > 0)
                {
                    NodeModel slsNode = new NodeModel("SLS", NodeType.FUNCTION, null);
                    slsNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    // An entry of exactly 1 gives an SLSViewModel and any larger value an
                    // SLSRViewModel; both use FUNC_ID.ID_SLS and the title SLS, so lookups by ID
                    // reach whichever one was built. Example: an entry of 2 builds the
                    // SLSRViewModel page.
                    if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SLS] == 1)
                    {
                        SLSViewModel slsVM = new SLSViewModel(addedDevice);
                        slsNode.AttachedViewModel = slsVM;
                        slsNode.FunctionType = FUNC_ID.ID_SLS;

                        slsVM.SFuncErrorEventFunc = slsNode.FuncErrorHandle;
                        slsVM.SFuncRefreshEventFunc = slsNode.InfoDeviceRefreshNodes;
                        slsVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                        if (!addNode.AddFunc(slsNode))
                        {
                            throw new Exception(addNode.GetDebugMsg());
                        }
                        slsVM.EnableFunc = true;
                    }
                    else
                    {
                        SLSRViewModel slsVM = new SLSRViewModel(addedDevice);
                        slsNode.AttachedViewModel = slsVM;
                        slsNode.FunctionType = FUNC_ID.ID_SLS;

                        slsVM.SFuncErrorEventFunc = slsNode.FuncErrorHandle;
                        slsVM.SFuncRefreshEventFunc = slsNode.InfoDeviceRefreshNodes;
                        slsVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                        if (!addNode.AddFunc(slsNode))
                        {
                            throw new Exception(addNode.GetDebugMsg());
                        }
                        slsVM.EnableFunc = true;
                    }

                    
                }

                // SMS
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SMS] > 0)
                {
                    NodeModel smsNode = new NodeModel("SMS", NodeType.FUNCTION, null);
                    smsNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SMSViewModel smsVM = new SMSViewModel(addedDevice);
                    smsNode.AttachedViewModel = smsVM;
                    smsNode.FunctionType = FUNC_ID.ID_SMS;

                    smsVM.SFuncErrorEventFunc = smsNode.FuncErrorHandle;
                    smsVM.SFuncRefreshEventFunc = smsNode.InfoDeviceRefreshNodes;
                    smsVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                    if (!addNode.AddFunc(smsNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    smsVM.EnableFunc = true;
                }

                // SSM
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SSM] > 0)
                {
                    NodeModel ssmNode = new NodeModel("SSM", NodeType.FUNCTION, null);
                    ssmNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SSMViewModel ssmVM = new SSMViewModel(addedDevice);
                    ssmNode.AttachedViewModel = ssmVM;
                    ssmNode.FunctionType = FUNC_ID.ID_SSM;

                    ssmVM.SFuncErrorEventFunc = ssmNode.FuncErrorHandle;
                    ssmVM.SFuncRefreshEventFunc = ssmNode.InfoDeviceRefreshNodes;

                    if (!addNode.AddFunc(ssmNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    ssmVM.EnableFunc = true;
                }

                // SLP
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SLP] > 0)
                {
                    NodeModel slpNode = new NodeModel("SLP", NodeType.FUNCTION, null);
                    slpNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    // As with SLS, an entry of 1 gives an SLPViewModel and any larger value an
                    // SLPHViewModel, both tagged FUNC_ID.ID_SLP.
                    if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SLP] == 1)
                    {
                        SLPViewModel slpVM = new SLPViewModel(addedDevice);
                        slpNode.AttachedViewModel = slpVM;
                        slpNode.FunctionType = FUNC_ID.ID_SLP;

                        slpVM.SFuncErrorEventFunc = slpNode.FuncErrorHandle;
                        slpVM.SFuncRefreshEventFunc = slpNode.InfoDeviceRefreshNodes;
                        slpVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                        if (!addNode.AddFunc(slpNode))
                        {
                            throw new Exception(addNode.GetDebugMsg());
                        }
                        slpVM.EnableFunc = true;
                    }
                    else
                    {
                        SLPHViewModel slpVM = new SLPHViewModel(addedDevice);
                        slpNode.AttachedViewModel = slpVM;
                        slpNode.FunctionType = FUNC_ID.ID_SLP;

                        slpVM.SFuncErrorEventFunc = slpNode.FuncErrorHandle;
                        slpVM.SFuncRefreshEventFunc = slpNode.InfoDeviceRefreshNodes;
                        slpVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                        if (!addNode.AddFunc(slpNode))
                        {
                            throw new Exception(addNode.GetDebugMsg());
                        }
                        slpVM.EnableFunc = true;
                    }
                    
                }

                // SDI
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SDI] > 0)
                {
                    NodeModel sdiNode = new NodeModel("SDI", NodeType.FUNCTION, null);
                    sdiNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SDIViewModel sdiVM = new SDIViewModel(addedDevice);
                    sdiNode.AttachedViewModel = sdiVM;
                    sdiNode.FunctionType = FUNC_ID.ID_SDI;

                    sdiVM.SFuncErrorEventFunc = sdiNode.FuncErrorHandle;
                    sdiVM.SFuncRefreshEventFunc = sdiNode.InfoDeviceRefreshNodes;

                    if (!addNode.AddFunc(sdiNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    sdiVM.EnableFunc = true;
                }

                // SLI
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SLI] > 0)
                {
                    NodeModel sliNode = new NodeModel("SLI", NodeType.FUNCTION, null);
                    sliNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SLIViewModel sliVM = new SLIViewModel(addedDevice);
                    sliNode.AttachedViewModel = sliVM;
                    sliNode.FunctionType = FUNC_ID.ID_SLI;

                    sliVM.SFuncErrorEventFunc = sliNode.FuncErrorHandle;
                    sliVM.SFuncRefreshEventFunc = sliNode.InfoDeviceRefreshNodes;
                    sliVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;

                    if (!addNode.AddFunc(sliNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    sliVM.EnableFunc = true;
                }

                //SBT
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SBT] > 0)
                {
                    NodeModel sbtNode = new NodeModel("SBT", NodeType.FUNCTION, null);
                    sbtNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SBTViewModel sbtVM = new SBTViewModel(addedDevice);
                    sbtNode.AttachedViewModel = sbtVM;
                    sbtNode.FunctionType = FUNC_ID.ID_SBT;

                    sbtVM.SFuncErrorEventFunc = sbtNode.FuncErrorHandle;
                    sbtVM.SFuncRefreshEventFunc = sbtNode.InfoDeviceRefreshNodes;
                    sbtVM.SFuncJumpPageEventFunc = this.ChangeCurrentNodeTo;
                    if (!addNode.AddFunc(sbtNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    sbtVM.EnableFunc = true;
                }

                // SBC
                if (addedDevice.SupportFunctionList[(int)SAFETY_FUNCTION.SBC] > 0)
                {
                    NodeModel sbcNode = new NodeModel("SBC", NodeType.FUNCTION, null);
                    sbcNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Setting.png");
                    SBCViewModel sbcVM = new SBCViewModel(addedDevice);
                    sbcNode.AttachedViewModel = sbcVM;
                    sbcNode.FunctionType = FUNC_ID.ID_SBC;

                    sbcVM.SFuncErrorEventFunc = sbcNode.FuncErrorHandle;
                    sbcVM.SFuncRefreshEventFunc = sbcNode.InfoDeviceRefreshNodes;

                    if (!addNode.AddFunc(sbcNode))
                    {
                        throw new Exception(addNode.GetDebugMsg());
                    }
                    sbcVM.EnableFunc = true;
                }

                // DI & DO
                NodeModel diNode = new NodeModel("DI/DO", NodeType.FUNCTION, null);
                // This page and the three after it are added to every device regardless of
                // SupportFunctionList.
                diNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\DIO.bmp");
                DIOViewModel diVM = new DIOViewModel(addedDevice);
                diNode.AttachedViewModel = diVM;
                diNode.FunctionType = FUNC_ID.ID_DIO;

                if (!addNode.AddFunc(diNode))
                {
                    throw new Exception(addNode.GetDebugMsg());
                }

                // Para-List
                NodeModel paraListNode = new NodeModel("Parameter List", NodeType.FUNCTION, null);
                paraListNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\ParaList.png");
                ParaListViewModel paraListVM = new ParaListViewModel(addedDevice);
                paraListNode.AttachedViewModel = paraListVM;
                paraListNode.FunctionType = FUNC_ID.ID_PARALIST;

                // Of the last four pages only the parameter list gets a callback; the DI/DO, FSoE
                // and Unit Calculator pages are wired to nothing.
                paraListVM.ParaListRefreshEventFunc = paraListNode.InfoDeviceRefreshNodes;
                if (!addNode.AddFunc(paraListNode))
                {
                    throw new Exception(addNode.GetDebugMsg());
                }

                // FSoE Object Overview
                NodeModel FSoEObjNode = new NodeModel("FSoE Object Overview", NodeType.FUNCTION, null);
                FSoEObjNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\ParaList.png");
                FSoEObjectViewModel FSoEObjVM = new FSoEObjectViewModel(addedDevice);
                FSoEObjNode.AttachedViewModel = FSoEObjVM;
                FSoEObjNode.FunctionType = FUNC_ID.ID_FSOE;

                if (!addNode.AddFunc(FSoEObjNode))
                {
                    throw new Exception(addNode.GetDebugMsg());
                }

                // UnitCalculator
                NodeModel UnitCalcuNode = new NodeModel("Unit Calculator", NodeType.FUNCTION, null);
                UnitCalcuNode.IconPath = new Uri(System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\ParaList.png");
                UnitCalculatorViewModel UnitCalcuVM = new UnitCalculatorViewModel(addedDevice);
                UnitCalcuNode.AttachedViewModel = UnitCalcuVM;
                UnitCalcuNode.FunctionType = FUNC_ID.ID_UnitCal;

                if (!addNode.AddFunc(UnitCalcuNode))
                {
                    throw new Exception(addNode.GetDebugMsg());
                }


                // UI componment
                FunctionContainerViewModel deviceContainerVM = new FunctionContainerViewModel(addNode, new RegisterChangeDeviceNodeFunc(NotifyChangeDevice));
                // The device node's view model is a FunctionContainerViewModel built around this
                // node; BuildRootNodeProjectTree casts to this type, and its NotifyChangeDevice
                // callback routes page picks back into CurrentNode.
                addNode.AttachedViewModel = deviceContainerVM;

                // When rootNode is null this raises a NullReferenceException, which the catch
                // below turns into a false result.
                if (!rootNode.AddDevice(addNode))
                {
                    throw new Exception(rootNode.GetDebugMsg());
                }

                // Selecting the new overview page makes this device current and notifies the
                // registered callback, if any; the setter reads the device through
                // infodevice.Parent.
                deviceContainerVM.SelectFunction = infodevice;
                this.CurrentNode = infodevice;

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = ":: AddDeviceNode()" + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Shows the add-device dialog modally with a suggested name made from the current device
        /// count; with three devices in devList the default is "Device_3".
        /// </summary>
        public void AddDevice_Click()
        {
            AddDeviceViewModel AddDeviceform;
            try
            { 
                AddDeviceform = new AddDeviceViewModel(this.pProjectWorker);
                AddDeviceform.DeviceName = "Device_" + pProjectWorker.devList.Count.ToString();
                new WindowManager().ShowDialog(AddDeviceform);

                // Only ID_OK goes on. The add then runs through Dispatcher.Invoke at ContextIdle
                // priority, which first lets the dispatcher handle its higher-priority work, such
                // as layout and rendering after the dialog closes, and waits until
                // AddDeviceProcess finishes.
                if (AddDeviceform.SelectedResult != Result_ID.ID_OK)
                {
                    return;
                }

                // Refresh UI
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { AddDeviceProcess(AddDeviceform); }),
                                                                                    System.Windows.Threading.DispatcherPriority.ContextIdle, null);
            }
            catch (Exception ex)
            {
                // Exceptions caught here are logged and shown rather than thrown further.
                GlobalVar.LogAndShowInfo(ex.Message);
            }
        }

        /// <summary>
        /// Creates the device from the dialog's choices: model and config names come from the items
        /// at the selected indices, and the config name is used both as the constructor's version
        /// and as ConfigVerStr. The tree node is built before the device is added to
        /// pProjectWorker, so a device whose node fails is shown as an error and never enters the
        /// project.
        /// </summary>
        public void AddDeviceProcess(AddDeviceViewModel AddDeviceform)
        {
            string model_name = AddDeviceform.ModelNameItems[AddDeviceform.ModelIndex].Name;
            string selected_version = AddDeviceform.ConfigItems[AddDeviceform.ConfigIndex].Name;

            SM_Device newDevice;
            newDevice = new SM_Device(model_name, selected_version);
            newDevice.SetDeviceName(AddDeviceform.DeviceName);
            newDevice.ProductDescript = AddDeviceform.DeviceDescript;
            newDevice.ConfigVerStr = selected_version;
            newDevice.SetSelectedModelName(model_name);
            newDevice.Comm.IPAddress = AddDeviceform.IPAddress;

            // Update UI
            if (!this.AddDeviceNode(newDevice))
            {
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgAddDeviceError", "Error occur when adding device.") + newDevice.GetDeviceName() + "\n" + this.GetDebugMsg(), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            this.pProjectWorker.Add_Device(newDevice);
            // The container is told of the changed tree; the new device's overview page was
            // already selected by AddDeviceNode.
            this.deviceContainerDisplayer.UpdateProject(this.rootNode);

            if (AddDeviceform.UseOffLine == false)
            {
                if (this.GoOnlineFunc != null)
                {
                    this.GoOnlineFunc();
                }
            }
        }
        /// <summary>
        /// Calls UpdateScaling on every FunctionBaseViewModel page of each device node whose device
        /// equals CurrentDevice; other page types are skipped. Unlike UpdateFuncBaseVMScaling, the
        /// device is found from CurrentDevice rather than the selected node, and nothing happens
        /// when rootNode is null or no device node matches.
        /// </summary>
        public void Update_FunctionVM_Scaling()
        {
            if (rootNode != null)
            {
                for (int i = 0; i < rootNode.Children.Count; i++)
                {
                    if (rootNode.Children[i].AttachDevice == this.CurrentDevice)
                    {
                        for (int j = 0; j < rootNode.Children[i].Children.Count; j++)
                        {
                            FunctionBaseViewModel functionBaseViewModel = rootNode.Children[i].Children[j].AttachedViewModel as FunctionBaseViewModel;
                            if (functionBaseViewModel != null)
                            {
                                functionBaseViewModel.UpdateScaling();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes every device node and page and asks each page view model of a known type to
        /// update its controls. Each type is tested with its own "as" cast, so a view model is
        /// updated once for each of these types it is an instance of.
        /// </summary>
        public void Refresh_UI_Componment_Click()
        {
            if (rootNode != null)
            {
                for (int i = 0; i < rootNode.Children.Count; i++)
                {
                    rootNode.Children[i].RefreshNode();
                    for (int j = 0; j < rootNode.Children[i].Children.Count; j++)
                    {
                        rootNode.Children[i].Children[j].RefreshNode();
                        FunctionBaseViewModel functionBaseViewModel = rootNode.Children[i].Children[j].AttachedViewModel as FunctionBaseViewModel;
                        if (functionBaseViewModel != null)
                        {
                            functionBaseViewModel.UpdateUIComponment();
                        }
                        DIOViewModel diomodel = rootNode.Children[i].Children[j].AttachedViewModel as DIOViewModel;
                        if (diomodel != null)
                        {
                            diomodel.UpdateUIComponment();
                        }

                        ParaListViewModel paraListModel = rootNode.Children[i].Children[j].AttachedViewModel as ParaListViewModel;
                        if (paraListModel != null)
                        {
                            paraListModel.UpdateUIComponment();
                        }

                        FSoEObjectViewModel FSoEObjListModel = rootNode.Children[i].Children[j].AttachedViewModel as FSoEObjectViewModel;
                        if (FSoEObjListModel != null)
                        {
                            FSoEObjListModel.UpdateUIComponment();
                        }

                        UnitCalculatorViewModel UnitCalcuModel = rootNode.Children[i].Children[j].AttachedViewModel as UnitCalculatorViewModel;
                        if (UnitCalcuModel != null)
                        {
                            UnitCalcuModel.UpdateUIComponment();
                        }
                    }
                }
            }

            // If the current page is no longer Visible after the refresh, selection falls back to
            // the Device Overview page of CurrentDevice, a page every device has.
            if (this.CurrentNode != null && this.CurrentNode.NodeVisibility != Visibility.Visible)
            {
                this.ChangeCurrentNodeTo(this.CurrentDevice, FUNC_ID.ID_DEVICE_INFO);
            }
        }

        /// <summary>
        /// Same walk as Refresh_UI_Componment_Click, except that parameter list and FSoE object
        /// pages reload their descriptions instead of their controls; it ends with the same
        /// fallback to Device Overview.
        /// </summary>
        public void Refresh_UI_Language_Click()
        {
            if (rootNode != null)
            {
                for (int i = 0; i < rootNode.Children.Count; i++)
                {
                    rootNode.Children[i].RefreshNode();
                    for (int j = 0; j < rootNode.Children[i].Children.Count; j++)
                    {
                        rootNode.Children[i].Children[j].RefreshNode();
                        FunctionBaseViewModel functionBaseViewModel = rootNode.Children[i].Children[j].AttachedViewModel as FunctionBaseViewModel;
                        if (functionBaseViewModel != null)
                        {
                            functionBaseViewModel.UpdateUIComponment();
                        }
                        DIOViewModel diomodel = rootNode.Children[i].Children[j].AttachedViewModel as DIOViewModel;
                        if (diomodel != null)
                        {
                            diomodel.UpdateUIComponment();
                        }

                        ParaListViewModel paraListModel = rootNode.Children[i].Children[j].AttachedViewModel as ParaListViewModel;
                        if (paraListModel != null)
                        {
                            paraListModel.UpdateParaDesceiption();
                        }

                        FSoEObjectViewModel FSoEObjListModel = rootNode.Children[i].Children[j].AttachedViewModel as FSoEObjectViewModel;
                        if (FSoEObjListModel != null)
                        {
                            FSoEObjListModel.UpdateObjectDesceiption();
                        }

                        UnitCalculatorViewModel UnitCalcuModel = rootNode.Children[i].Children[j].AttachedViewModel as UnitCalculatorViewModel;
                        if (UnitCalcuModel != null)
                        {
                            UnitCalcuModel.UpdateUIComponment();
                        }
                    }
                }
            }

            if (this.CurrentNode != null && this.CurrentNode.NodeVisibility != Visibility.Visible)
            {
                this.ChangeCurrentNodeTo(this.CurrentDevice, FUNC_ID.ID_DEVICE_INFO);
            }
        }

        /// <summary>
        /// Performs the same updates as Refresh_UI_Language_Click but without the final fallback,
        /// so a selected page that is no longer Visible stays selected.
        /// </summary>
        public void RefreshParaListFSoEListLang()
        {
            if (rootNode != null)
            {
                for (int i = 0; i < rootNode.Children.Count; i++)
                {
                    rootNode.Children[i].RefreshNode();
                    for (int j = 0; j < rootNode.Children[i].Children.Count; j++)
                    {
                        rootNode.Children[i].Children[j].RefreshNode();
                        FunctionBaseViewModel functionBaseViewModel = rootNode.Children[i].Children[j].AttachedViewModel as FunctionBaseViewModel;
                        if (functionBaseViewModel != null)
                        {
                            functionBaseViewModel.UpdateUIComponment();
                        }
                        DIOViewModel diomodel = rootNode.Children[i].Children[j].AttachedViewModel as DIOViewModel;
                        if (diomodel != null)
                        {
                            diomodel.UpdateUIComponment();
                        }

                        ParaListViewModel paraListModel = rootNode.Children[i].Children[j].AttachedViewModel as ParaListViewModel;
                        if (paraListModel != null)
                        {
                            paraListModel.UpdateParaDesceiption();
                        }

                        FSoEObjectViewModel FSoEObjListModel = rootNode.Children[i].Children[j].AttachedViewModel as FSoEObjectViewModel;
                        if (FSoEObjListModel != null)
                        {
                            FSoEObjListModel.UpdateObjectDesceiption();
                        }

                        UnitCalculatorViewModel UnitCalcuModel = rootNode.Children[i].Children[j].AttachedViewModel as UnitCalculatorViewModel;
                        if (UnitCalcuModel != null)
                        {
                            UnitCalcuModel.UpdateUIComponment();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a device in three steps, tree, project worker, then device container, stopping
        /// at the first failure with a message box and the root node's debug text in the log; steps
        /// already done are not undone. rootNode must be set.
        /// </summary>
        public void RemoveDevice_Click(NodeModel deletedNode)
        {
            if (!rootNode.RemoveDevice(deletedNode))
            {
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDeleteDeviceError", "Error occur when deleting device."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                GlobalVar.LogDebug(rootNode.GetDebugMsg());
                return;
            }
            if (!pProjectWorker.Delete_Device((SM_Device)deletedNode.AttachDevice))
            {
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDeleteDeviceError", "Error occur when deleting device."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                GlobalVar.LogDebug(rootNode.GetDebugMsg());
                return;
            }
            // UI --Refresh
            if (!deviceContainerDisplayer.UpdateProject(rootNode))
            {
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDeleteDeviceError", "Error occur when deleting device."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                GlobalVar.LogDebug(rootNode.GetDebugMsg());
                return;
            }


            // The first remaining device node becomes current; with none left the project root is
            // selected and CurrentDevice is set to null, because the CurrentNode setter leaves
            // CurrentDevice unchanged for a project node.
            if (rootNode.Children.Count > 0)
            {
                this.CurrentNode = rootNode.Children[0];
                // Setting CurrentDevice again notifies the callback even when the first device
                // node was already current, a case the CurrentNode setter ignores.
                this.CurrentDevice = (SM_Device)rootNode.Children[0].AttachDevice;
            }
            else
            {
                this.CurrentNode = rootNode;
                this.CurrentDevice = null;
            }
        }

        /// <summary>
        /// Target of the Device Overview scaling hooks: runs AllFuncParaAutoScaling on every
        /// FunctionBaseViewModel page under the device of the current selection. The current node
        /// must be a device node or function page, since GetCurrentDeviceNode is called for each
        /// loop test and item and returns null otherwise.
        /// </summary>
        private void UpdateFuncBaseVMScaling()
        {
            for (int j = 0; j < GetCurrentDeviceNode().Children.Count; j++)
            {
                FunctionBaseViewModel functionBaseViewModel = GetCurrentDeviceNode().Children[j].AttachedViewModel as FunctionBaseViewModel;
                if (functionBaseViewModel != null)
                {
                    functionBaseViewModel.AllFuncParaAutoScaling();
                }
            }
        }

        /// <summary>
        /// Looks through the given node's pages for the first Parameter List page whose view model
        /// is a ParaListViewModel, lets it open a parameter file, then refreshes every page's
        /// controls. A null node returns without refreshing; a node without such a page still
        /// triggers the refresh.
        /// </summary>
        public void ImportParFileToDevice_Click(NodeModel selectedNode)
        {
            if (selectedNode == null)
            {
                return;
            }

            for (int i = 0; i < selectedNode.Children.Count; i++)
            {
                if (selectedNode.Children[i].FunctionType == FUNC_ID.ID_PARALIST)
                {
                    ParaListViewModel paraListVM = selectedNode.Children[i].AttachedViewModel as ParaListViewModel;
                    if (paraListVM != null)
                    {
                        paraListVM.OpenParameterFile_Click();
                        break;
                    }
                }
            }
            this.Refresh_UI_Componment_Click();
        }

        /// <summary>
        /// Opens the project information dialog for the current worker, passing false as its second
        /// argument; after OK the root node's header is copied again from the worker's ProjectName.
        /// rootNode must exist.
        /// </summary>
        public void OpenProjectInfo()
        {
            NewProjectViewModel prjInfoVM = new NewProjectViewModel(this.pProjectWorker, false);
            _windowManager.ShowDialog(prjInfoVM);
            if (prjInfoVM.SelectedResult == Result_ID.ID_OK)
            {
                this.rootNode.Header = this.pProjectWorker.ProjectName;
            }
        }

        public void NodePreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens the project dialog when the clicked TextBlock shows the project's name. The match
        /// is by text only, so any TextBlock with that text, such as a device given the same name,
        /// opens it too; other senders are ignored.
        /// </summary>
        public void TextNodePreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.TextBlock textBlock = sender as System.Windows.Controls.TextBlock;
            if (textBlock != null && textBlock.Text == this.pProjectWorker.ProjectName)
            {
                this.OpenProjectInfo();
            }
        }

        /// <summary>
        /// Calls SaveParameterFile_Click on every Parameter List page of the given node, not only
        /// the first; AddDeviceNode creates one such page per device. No refresh follows.
        /// </summary>
        public void ExportParFileFromDevice_Click(NodeModel selectedNode)
        {
            if (selectedNode == null)
            {
                return;
            }

            for (int i = 0; i < selectedNode.Children.Count; i++)
            {
                if (selectedNode.Children[i].FunctionType == FUNC_ID.ID_PARALIST)
                {
                    ParaListViewModel paraListVM = selectedNode.Children[i].AttachedViewModel as ParaListViewModel;
                    if (paraListVM != null)
                    {
                        paraListVM.SaveParameterFile_Click();
                    }
                }
            }
        }
        /// <summary>
        /// Callback given to the device container and to each FunctionContainerViewModel. It routes
        /// their choice through CurrentNode, which calls SetFocusNode on the container again; if
        /// the same node is reported back in turn, the setter's equality check ends the loop.
        /// </summary>
        public void NotifyChangeDevice(NodeModel newNode)
        {
            this.CurrentNode = newNode;
        }

        /// <summary>
        /// Jump target for page view models and the refresh fallbacks: finds the first device node
        /// attached to the given device and selects its page with the given FUNC_ID. An unknown
        /// device changes nothing.
        /// </summary>
        public void ChangeCurrentNodeTo(SM_Device selecedDevice, FUNC_ID selectedFun)
        {
            if (rootNode != null)
            {
                for (int i = 0; i < rootNode.Children.Count; i++)
                {
                    if (rootNode.Children[i].AttachDevice == selecedDevice)
                    {
                        NodeModel deviceNode = rootNode.Children[i];
                        // The inner loop has no break, so with several pages of one ID the last
                        // wins; AddDeviceNode makes one page per ID, SLS and SLP included.
                        for (int j = 0; j < deviceNode.Children.Count; j++)
                        {
                            if (deviceNode.Children[j].FunctionType == selectedFun)
                            {
                                this.CurrentNode = deviceNode.Children[j];
                            }
                        }
                        // Called directly after the search, so the callback fires even when no
                        // page matched, and may fire twice when the CurrentNode setter already
                        // reported the change.
                        if (NotifyChangeDeviceFunc != null)
                        {
                            this.NotifyChangeDeviceFunc(selecedDevice);
                        }
                        break;
                    }
                }
            }
        }
    }
}
