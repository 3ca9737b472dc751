/*
 * Shows a device's function nodes as tabs and docks the unit-calculation function beside them as a
 * panel that is always active. The constructor sorts the device node's FUNCTION children: the
 * ID_UnitCal child's attached view model is activated in the conductor, and every other function
 * node goes into FunctionItems. Tab changes are passed to the optional device-change callback.
 * Clicking the panel header toggles the panel between a collapsed width of 30 and an expanded
 * width of 540, and EnableDrog and UnitGridWidth follow from that width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ASDA_Safe.Models;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    public class FunctionContainerViewModel : Conductor<object>.Collection.AllActive, IDisposable
    {
        #region Member

        private readonly RegisterChangeDeviceNodeFunc NotifyChangeDeviceFunc;
        private NodeModel _selectFunction;
        private bool disposed = false;

        public BindableCollection<NodeModel> FunctionItems
        {
            get { return _functionItems; }
            set { _functionItems = value; }
        }

        public NodeModel SelectFunction
        {
            get
            {
                return _selectFunction;
            }
            set
            {
                // Null values, the current value and non-function nodes are all ignored, so a
                // binding can never clear the selection or select a device node.
                if ((_selectFunction != value) && (value != null) && (value.ItemType == NodeType.FUNCTION))
                {
                    _selectFunction = value;
                    NotifyOfPropertyChange(() => SelectFunction);
                }
            }
        }

        #endregion Menber

        #region View Variable

        private BindableCollection<NodeModel> _functionItems = new BindableCollection<NodeModel>();
        private int _unitCalFormWidth = 30;
        private GridLength _unitWidth = new GridLength(30, GridUnitType.Auto);

        /// <summary>
        /// pDeviceNode must not be null, because its Children are read directly. Child order is
        /// kept in FunctionItems. If pDevChange is null, tab changes are simply not reported.
        /// </summary>
        public FunctionContainerViewModel(NodeModel pDeviceNode, RegisterChangeDeviceNodeFunc pDevChange = null)
        {
            _functionItems.Clear();
            for (int i = 0; i < pDeviceNode.Children.Count; i++)
            {
                if (pDeviceNode.Children[i].ItemType == NodeType.FUNCTION)
                {
                    if (pDeviceNode.Children[i].FunctionType == FUNC_ID.ID_UnitCal)
                    {
                        // Because the conductor is AllActive, this view model stays active next to
                        // the tabs rather than being listed among them.
                        ActivateItem(pDeviceNode.Children[i].AttachedViewModel);
                    }
                    else
                    {
                        _functionItems.Add(pDeviceNode.Children[i]);
                    }
                }
            }

            NotifyChangeDeviceFunc = pDevChange;
        }

        #region Event

        public void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is checked. It is forwarded only if it is a function node
            // and a callback was given.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is NodeModel)
            {
                if ((e.AddedItems[0] as NodeModel).ItemType == NodeType.FUNCTION)
                {
                    if (NotifyChangeDeviceFunc != null)
                        NotifyChangeDeviceFunc((e.AddedItems[0] as NodeModel));
                }
            }
        }

        public void Header_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Only the exact minimum of 30 counts as collapsed. Any other width, such as 540,
            // collapses the panel to 30.
            if (_unitCalFormWidth == MinUnitCalFormWidth)
            {
                EnableUnitSetting(true);
            }
            else
            {
                EnableUnitSetting(false);
            }
        }

        #endregion

        public int MinUnitCalFormWidth { get { return 30; } }

        public int MaxUnitCalFormWidth { get { return 540; } }

        public int UnitCalFormWidth
        {
            get { return _unitCalFormWidth; }
            set
            {
                _unitCalFormWidth = value;
                // The grid width is rebuilt from the new value so the two stay in step, and both
                // properties are notified.
                _unitWidth = new GridLength(_unitCalFormWidth, GridUnitType.Auto);
                NotifyOfPropertyChange(() => UnitCalFormWidth);
                NotifyOfPropertyChange(() => UnitGridWidth);
            }
        }

        public bool EnableDrog
        {
            get
            {
                // Dragging is allowed at every width except the collapsed minimum.
                if (_unitCalFormWidth == MinUnitCalFormWidth)
                    return false;
                return true;
            }
        }

        public GridLength UnitGridWidth
        {
            get { return _unitWidth; }
            set
            {
                _unitWidth = value;
                NotifyOfPropertyChange(() => UnitGridWidth);
            }
        }

        public void EnableUnitSetting(bool enable)
        {
            UnitCalFormWidth = enable ? MaxUnitCalFormWidth : MinUnitCalFormWidth;
            // The UnitCalFormWidth setter does not notify EnableDrog, so it has to be raised here
            // after the width changes.
            NotifyOfPropertyChange(() => EnableDrog);
        }

        ~FunctionContainerViewModel()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This only sets the flag and releases nothing, so later calls, including the one from
            // the finalizer, do nothing.
            if (!this.disposed)
            {
                disposed = true;
            }
        }
        #endregion
    }
}
