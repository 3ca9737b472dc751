/*
 * Represents one node of a project tree (a project, device or function node) for WPF binding, and
 * keeps its display state in step with the attached device and view model. A project node takes
 * device nodes through AddDevice, and a device node takes function nodes through AddFunc. Both go
 * through AddChild, which sets Parent and binds the child's NodeErrorEventFunc to the parent's
 * CheckChildrenError. Header, WordColor and NodeVisibility are computed on every read from the
 * attached device, the attached view model and the parent device's operation mode, so RefreshNode
 * and InfoDeviceRefreshNodes raise change notifications to make bindings re-read them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Linq.Expressions;
using Caliburn.Micro;

namespace ASDA_Safe.Models
{
    public class NodeModel : INotifyPropertyChanged
    {
        #region Event & Delegate
        /// <summary>
        /// Signature of NodeErrorEventFunc. AddChild points that field at the parent's
        /// CheckChildrenError, so invoking it makes the parent recompute its own error flag.
        /// </summary>
        public delegate void NodeErrorEvent();
        public NodeErrorEvent NodeErrorEventFunc;
        public delegate void NodeRefreshEvent();
        /// <summary>
        /// AddDevice sets this on each device node it adds, bound to that device node's
        /// InfoDeviceRefreshNodes.
        /// </summary>
        public NodeRefreshEvent NodeRefreshChildrenFunc;
        #endregion

        #region MemberVar
        /// <summary>
        /// Last failure text written by the catch blocks. GetDebugMsg prefixes it with the class
        /// name, e.g. "NodeModel::AddChild() :Node is null".
        /// </summary>
        private string debugMsg;
        private string _header;
        /// <summary>
        /// Backing flag for HasError. For a node with children it becomes the OR of the children's
        /// flags whenever CheckChildrenError runs.
        /// </summary>
        private bool _hasError = false;
        public NodeModel Parent = null;
        private NodeType _itemType = NodeType.NONE;
        /// <summary>
        /// Selects which function a FUNCTION node stands for; Header, IsSelected, NodeVisibility
        /// and RefreshNode branch on it. It stays ID_NONE unless a caller sets it.
        /// </summary>
        public FUNC_ID FunctionType = FUNC_ID.ID_NONE;
        private bool _isSelected;
        /// <summary>
        /// Device object for a device node, which Header casts to ValvoRix.SM_Device. Function
        /// nodes read it through their Parent in NodeVisibility.
        /// </summary>
        private Object _attachDevice = null;
        private BindableCollection<NodeModel> _children = new BindableCollection<NodeModel>();
        #endregion

        #region AccessFunc
        public string GetDebugMsg()
        {
            return (this.GetType().Name + debugMsg);
        }

        /// <summary>
        /// The getter rewrites _header from current state on every read. A name given through the
        /// setter is therefore replaced for nodes with an attached device or one of the three
        /// resource-backed function IDs, while other nodes keep the set name.
        /// </summary>
        public string Header
        {
            get
            {
                // Device nodes show the device name plus connection state, e.g. a device whose
                // GetDeviceName returns "D1" and that is offline reads "D1 (offline)".
                if (this.AttachDevice != null)
                    _header = ((ValvoRix.SM_Device)_attachDevice).GetDeviceName() + (((ValvoRix.SM_Device)_attachDevice).OnlineMode ? " (online)" : " (offline)");

                if (this.ItemType == NodeType.FUNCTION)
                {
                    if (this.FunctionType == FUNC_ID.ID_PARALIST)
                        _header = (string)Application.Current.Resources["StrParaListHeader"];

                    if (this.FunctionType == FUNC_ID.ID_FSOE)
                        _header = (string)Application.Current.Resources["StrFSoEListHeader"];

                    if (this.FunctionType == FUNC_ID.ID_DEVICE_INFO)
                        _header = (string)Application.Current.Resources["StrDeviceOverviewHeader"];
                }
                
                // A leading asterisk marks an enabled function with unsaved edits. The asterisk is
                // never stored in _header, so it disappears on the next read once IsAnyModified or
                // EnableFunc turns false.
                if ((this.ItemType == NodeType.FUNCTION) && (this.AttachedViewModel is ASDA_Safe.ViewModels.FunctionBaseViewModel))
                {
                    ASDA_Safe.ViewModels.FunctionBaseViewModel func_offline = this.AttachedViewModel as ASDA_Safe.ViewModels.FunctionBaseViewModel;
                    if (func_offline.IsAnyModified && func_offline.EnableFunc)
                        return ("*" + _header);
                    else
                        return _header;
                }
                else
                    return _header;
            }
            set
            {
                _header = value;
                // WordColor is raised as well, so both bindings refresh together.
                OnPropertyChanged(() => Header);
                OnPropertyChanged(() => WordColor);
            }
        }
        
        public Uri IconPath { get; set; }

        /// <summary>
        /// Called with a function's error state: the node sets its own flag, then asks its parent
        /// to recompute. Propagation stops at the parent, because CheckChildrenError sets HasError
        /// directly instead of calling the parent's own NodeErrorEventFunc.
        /// </summary>
        public void FuncErrorHandle(bool bError)
        {
            this.HasError = bError;
            // AddChild sets Parent and NodeErrorEventFunc together, so a node added through it has
            // a delegate to call here.
            if (this.Parent != null)
                this.NodeErrorEventFunc();
        }

        /// <summary>
        /// Recomputes this node's flag as the OR of all children: one child in error is enough for
        /// true, and no children gives false.
        /// </summary>
        private void CheckChildrenError()
        {
            bool bError = false;
            for(int i = 0; i < this._children.Count; i++)
            {
                if(this._children[i].HasError)
                    bError = true;
            }
            this.HasError = bError;
        }

        /// <summary>
        /// Black by default. A function node with a FunctionBaseViewModel is red on error,
        /// otherwise gray when its function is disabled, and a device node is red on error. Project
        /// nodes, and function nodes without such a view model, stay black even with an error.
        /// </summary>
        public Brush WordColor
        {
            get
            {
                Brush returnBrush = Brushes.Black;

                if ( (this.ItemType == NodeType.FUNCTION) && (this.AttachedViewModel is ASDA_Safe.ViewModels.FunctionBaseViewModel) )
                {
                    ASDA_Safe.ViewModels.FunctionBaseViewModel func_offline = this.AttachedViewModel as ASDA_Safe.ViewModels.FunctionBaseViewModel;

                    if (_hasError)
                        returnBrush = Brushes.Red;
                    else
                    {
                        if (!func_offline.EnableFunc)
                            returnBrush = Brushes.Gray;
                    }
                }
                else if ((this.ItemType == NodeType.DEVICE) && (_hasError))
                    returnBrush = Brushes.Red;
                
                return returnBrush;
            }
        }

        public bool HasError
        {
            get 
            {
                return _hasError;
            }
            set 
            {
                this._hasError = value;
                // WordColor depends on _hasError, so its binding is refreshed along with HasError.
                OnPropertyChanged(() => WordColor);
                OnPropertyChanged(() => HasError);
            }
        }

        /// <summary>
        /// Setting the type raises no change notification; bindings on Header, WordColor or
        /// NodeVisibility see the new type only after RefreshNode.
        /// </summary>
        public NodeType ItemType
        {
            get
            {
                return this._itemType;
            }
            set
            {
                this._itemType = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Deselecting a DIO function node turns off its DIOViewModel's auto refresh, so
                // auto refresh does not continue after the node loses selection.
                if (this.FunctionType == FUNC_ID.ID_DIO)
                {
                    if (!_isSelected)
                    {
                        ASDA_Safe.ViewModels.DIOViewModel func_offline;
                        func_offline = this.AttachedViewModel as ASDA_Safe.ViewModels.DIOViewModel;
                        if (func_offline != null)
                            func_offline.IsAutoRefresh = false;
                    }
                }
                this.OnPropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Project nodes, device nodes and the device info function are Visible. Other function
        /// nodes depend on the parent device's OperationMode, and they stay Visible if the parent
        /// has no SM_Device attached.
        /// </summary>
        public System.Windows.Visibility NodeVisibility
        {
            get
            {
                System.Windows.Visibility tmpVisibility = System.Windows.Visibility.Visible;
                
                if ( (this._itemType == NodeType.FUNCTION) && (this.FunctionType != FUNC_ID.ID_DEVICE_INFO) )
                {
                    // Parent is dereferenced here, so a function node must already have been added
                    // under a device before this property is read.
                    ValvoRix.SM_Device paretDev = this.Parent.AttachDevice as ValvoRix.SM_Device;
                    if (paretDev != null)
                    {
                        if(this.FunctionType == FUNC_ID.ID_PARALIST)
                        {
                            // The parameter list is always shown when GlobalVar.Is_RD is set, and
                            // otherwise only in OP_STANDARD.
                            if(GlobalVar.Is_RD)
                                tmpVisibility = System.Windows.Visibility.Visible;
                            else
                                tmpVisibility = (paretDev.OperationMode == ValvoRix.OPERATION_MODE.OP_STANDARD) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        }
                        else if (this.FunctionType == FUNC_ID.ID_UnitCal)
                        {
                            // Hidden rather than Collapsed: the unit calculator node is never
                            // shown but still takes up its layout space.
                            tmpVisibility = System.Windows.Visibility.Hidden;
                        }
                        else if (this.FunctionType == FUNC_ID.ID_FSOE)
                        {
                            // The FSoE list appears only in OP_SAVE_WITHOUT_SRA, unlike the
                            // remaining functions, which need OP_STANDARD.
                            tmpVisibility = (paretDev.OperationMode == ValvoRix.OPERATION_MODE.OP_SAVE_WITHOUT_SRA) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            tmpVisibility = (paretDev.OperationMode == ValvoRix.OPERATION_MODE.OP_STANDARD) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        }
                    }
                }
                return tmpVisibility;
            }
        }

        public Screen AttachedViewModel { get; set; }

        public BindableCollection<NodeModel> Children
        {
            get
            {
                return this._children;
            }
            // Replacing the collection does not set Parent or NodeErrorEventFunc on its items;
            // only AddChild does that.
            set
            {
                this._children = value;
            }
        }

        public Object AttachDevice
        {
            get
            {
                return _attachDevice;
            }
            set
            {
                _attachDevice = value;
            }
        }
        #endregion

        #region ClassConstructor
        /// <summary>
        /// Header is set before any handler can subscribe, so that notification reaches no one.
        /// attachDev goes straight to the field, and a null argument leaves AttachDevice null.
        /// </summary>
        public NodeModel(string name, NodeType type, Object attachDev = null)
        {
            this.Header = name;
            this.ItemType = type;
            this.AttachedViewModel = null;
            this.IsSelected = false;
            if (attachDev != null)
            {
                this._attachDevice = attachDev;
            }
        }
        #endregion

        #region DataOperation
        /// <summary>  
        ///  add node into project  
        /// </summary>  
        /// <param name="pChild">  must be device node  </param>
        /// <returns>true / false</returns>
        public bool AddDevice(NodeModel pChild)
        {
            // Both type checks and an AddChild failure throw into the local catch, so every
            // failure ends as false with a logged message. A null pChild already fails at the
            // ItemType check.
            try
            {
                if (this.ItemType != NodeType.PROJECT)
                    throw new Exception("Can not add device. Parent is not project type.");

                if (pChild.ItemType != NodeType.DEVICE)
                    throw new Exception("Can not add device. Added node is not device tpye.");

                // AddChild leaves its reason in debugMsg, which is rethrown here, so the final
                // logged text nests both, e.g. "::AddDevice() :::AddChild() :...".
                if(!AddChild(pChild))
                    throw new Exception(debugMsg);
                
                // Device nodes are the only nodes given a refresh delegate here; calling it
                // refreshes the device and every function under it through InfoDeviceRefreshNodes.
                pChild.NodeRefreshChildrenFunc = new NodeRefreshEvent(pChild.InfoDeviceRefreshNodes);
                return (true);
            }
            catch (System.Exception ex)
            {
                debugMsg = "::AddDevice() :" + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            return (false);
        }

        /// <summary>  
        ///  remove node in project  
        /// </summary>  
        /// <param name="pDeviceNode">  must be device node  </param>
        /// <returns>true / false</returns>
        public bool RemoveDevice(NodeModel pDeviceNode)
        {
            try
            {
                if (this.ItemType != NodeType.PROJECT)
                    throw new Exception("Can not remove device. Parent is not project type.");
                
                if (pDeviceNode.ItemType != NodeType.DEVICE)
                    throw new Exception("Can not remove device. Assigned node is not device tpye.");

                // Each function's view model is disposed before the children are dropped, walking
                // from the last child down to the first.
                for (int i = (pDeviceNode.Children.Count - 1); i >= 0; i--)
                {
                    if(pDeviceNode.Children[i].AttachedViewModel is ASDA_Safe.ViewModels.FunctionBaseViewModel)
                        (pDeviceNode.Children[i].AttachedViewModel as ASDA_Safe.ViewModels.FunctionBaseViewModel).Dispose();
                }
                pDeviceNode.Children.Clear();
                // Removal is by reference, and the removed device's Parent and
                // NodeRefreshChildrenFunc are left as they were.
                this.Children.Remove(pDeviceNode);
                return (true);
            }
            catch (System.Exception ex)
            {
                debugMsg = "::RemoveDevice() :" + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            return (false);
        }

        /// <summary>  
        ///  add child node into device   
        /// </summary>  
        /// <param name="pChild">  must be function node</param>
        /// <returns>true / false</returns>
        public bool AddFunc(NodeModel pChild)
        {
            // Same checks and error path as AddDevice, but for a device parent and a function
            // child; no refresh delegate is assigned to the function node.
            try
            {
                if (this.ItemType != NodeType.DEVICE)
                    throw new Exception("Can not add device. Parent is not device type.");

                if (pChild.ItemType != NodeType.FUNCTION)
                    throw new Exception("Can not add device. Added node is not function tpye.");

                if (!AddChild(pChild))
                    throw new Exception(debugMsg);

                return (true);
            }
            catch (System.Exception ex)
            {
                debugMsg = "::AddFunc() :" + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            return (false);
        }
        #endregion

        #region LowLevelOperation
        /// <summary>  
        ///  add child into parent node  
        /// </summary>  
        /// <param name="pChild">  child node </param>
        /// <returns>true / false</returns>
        public bool AddChild(NodeModel pChild)
        {
            // No type check is made here, and adding the same child twice lists it twice. Parent
            // and the error delegate are set after Add and replace any previous parent link and
            // delegate on the child.
            try
            {
                if (pChild == null)
                    throw new Exception("Node is null");

                this._children.Add(pChild);
                pChild.Parent = this;
                pChild.NodeErrorEventFunc = new NodeErrorEvent(CheckChildrenError);
                return (true);
            }
            catch (System.Exception ex)
            {
                debugMsg = "::AddChild() :" + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            return (false);
        }

        /// <summary>
        /// When this node or its parent is a device, this refreshes that device node and all of its
        /// children, including this node. Otherwise it does nothing.
        /// </summary>
        public void InfoDeviceRefreshNodes()
        {
            NodeModel devNode = (this.ItemType == NodeType.DEVICE) ? this : this.Parent;
            if (devNode != null && devNode.ItemType == NodeType.DEVICE)
            {
                devNode.RefreshNode();
                for (int i = 0; i < devNode.Children.Count; i++)
                    devNode.Children[i].RefreshNode();
            }
        }


        /// <summary>
        /// Lets the attached view model update its controls, then raises the three computed
        /// properties so bindings re-read them; Header then picks up the device's current online
        /// state and the modified marker.
        /// </summary>
        public void RefreshNode()
        {
            if(this.AttachedViewModel is ASDA_Safe.ViewModels.FunctionBaseViewModel)
                (this.AttachedViewModel as ASDA_Safe.ViewModels.FunctionBaseViewModel).UpdateUIComponment();

            // The unit calculator node is updated by its FunctionType rather than by the
            // FunctionBaseViewModel test above.
            if (this.FunctionType == FUNC_ID.ID_UnitCal)
                (this.AttachedViewModel as ASDA_Safety.ViewModels.UnitCalculatorViewModel).UpdateUIComponment();

            this.OnPropertyChanged(() => WordColor);
            this.OnPropertyChanged(() => Header);
            this.OnPropertyChanged(() => NodeVisibility);
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>  
        /// Property changed inform mechanim  
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a lambda such as () =&gt; Header and raises PropertyChanged with the member's
        /// name, here "Header". Nothing is raised when there are no subscribers or when the body is
        /// not a member access.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            if (this.PropertyChanged != null)
            {
                MemberExpression me = propertyName.Body as MemberExpression;
                if (me != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(me.Member.Name));
                }
            }
        }
        #endregion
    }
}
