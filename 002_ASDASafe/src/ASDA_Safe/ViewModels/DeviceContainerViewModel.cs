/*
 * Keeps the list of device nodes taken from a project node's children and tracks which device is
 * selected. UpdateProject rebuilds the list and selects the last child. SetFocusNode moves the
 * selection to a device, or, for a function node, to its parent device and that device's function
 * container. Clicking a header finds the device by its header text and passes that device's
 * selected function to the callback supplied at construction.
 */
namespace ASDA_Safe.ViewModels
{
    #region - Using Directives -
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Models;
    using Caliburn.Micro;

    #endregion

    public class DeviceContainerViewModel : Screen
    {
        /// <summary>
        /// Optional callback passed to the constructor; it is null when the default argument is
        /// used.
        /// </summary>
        private RegisterChangeDeviceNodeFunc NotifyChangeDeviceFunc;
        private string debugMsg;
        #region change log
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion
        #region - Binding Members -
        private BindableCollection<NodeModel> _deviceItems = new BindableCollection<NodeModel>();
        public BindableCollection<NodeModel> DeviceItems
        {
            get
            {
                return _deviceItems;
            }
            set
            {
                this._deviceItems = value;
                this.NotifyOfPropertyChange(() => this.DeviceItems);
            }
        }

        private NodeModel _selectdevice;
        /// <summary>
        /// Ignores null, the current node and any node whose ItemType is not DEVICE, so the
        /// selection can only move to another device.
        /// </summary>
        public NodeModel SelectDevice
        {
            get
            {
                return _selectdevice;
            }
            set
            {
                if (!object.ReferenceEquals(_selectdevice, value) && value != null)
                {
                    if (value.ItemType != NodeType.DEVICE)
                    { return; }
                    this._selectdevice = value;
                    this.NotifyOfPropertyChange(() => this.SelectDevice);
                }

            }
        }

        #endregion
        #region - Functions -  

        /// <summary>
        /// Both arguments are optional; with no project node the list stays empty. A failed update
        /// is logged and shown, not thrown.
        /// </summary>
        public DeviceContainerViewModel(NodeModel pProjectNode = null, RegisterChangeDeviceNodeFunc pDevChange = null)
        {
            NotifyChangeDeviceFunc = pDevChange;
            if (!UpdateProject(pProjectNode))
            {
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgUpdateProjectInfoNG", "Error occurred during update project information."),GlobalVar.AppTitle,MessageBoxButton.OK,MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Clears the list and the selection field directly, without a notification, so the
        /// setter's same-reference check cannot block reselecting a node. A project with three
        /// children ends with the third one selected. On an exception the error is logged and shown
        /// here, and the constructor then reports its own message as well.
        /// </summary>
        public bool UpdateProject(NodeModel pProjectNode)
        {
            try
            {
                DeviceItems.Clear();
                this._selectdevice = null;
                if (pProjectNode != null)
                {
                    for (int i = 0; i < pProjectNode.Children.Count; i++)
                    {
                        this.DeviceItems.Add(pProjectNode.Children[i]);
                    }
                    if (pProjectNode.Children.Count > 0)
                    { SelectDevice = this.DeviceItems[pProjectNode.Children.Count - 1]; }
                }
                return true;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::UpdateProject()" + ex.Message;
                GlobalVar.LogAndShowError(GetDebugMsg());
            }
            return false;
        }

        public void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Matches by header text, so every device with that header fires the callback; each
        /// matched device's AttachedViewModel is cast to FunctionContainerViewModel.
        /// </summary>
        public void Header_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {

            if (e.Source is TextBlock)
            {
                for (int i = 0; i < _deviceItems.Count; i++)
                {
                    if (_deviceItems[i].Header == ((TextBlock)e.Source).Text)
                    {
                        //Load relate view by index
                        NotifyChangeDeviceFunc(((FunctionContainerViewModel)_deviceItems[i].AttachedViewModel).SelectFunction);
                    }
                }
            }
        }

        /// <summary>
        /// Null is ignored, and node types other than FUNCTION and DEVICE do nothing.
        /// </summary>
        public void SetFocusNode(NodeModel focusNode)
        {
            if (focusNode == null)
            { return; }
            if (focusNode.ItemType == NodeType.FUNCTION)
            {
                for (int i = 0; i < this._deviceItems.Count; i++)
                {
                    // Compared by reference, so only a parent that is one of the listed device
                    // nodes gets selected.
                    if (this._deviceItems[i] == focusNode.Parent)
                    {
                        this.SelectDevice = focusNode.Parent;
                        ((FunctionContainerViewModel)this._deviceItems[i].AttachedViewModel).SelectFunction = focusNode;
                    }
                }

                // Runs for any function node, even one whose parent is not in the list; attached
                // view models that are not FunctionBaseViewModel are skipped.
                FunctionBaseViewModel baseModel = (focusNode.AttachedViewModel as FunctionBaseViewModel);
                if (baseModel != null)
                {
                    baseModel.UpdateUIComponment();
                }
            }
            else if (focusNode.ItemType == NodeType.DEVICE)
            {
                SelectDevice = focusNode;
            }
        }
        #endregion
    }
}
