/*
 * Builds the rows of a safety object table for one device and exposes them to a data-bound view,
 * plus a DataGrid cell behavior that moves focus when Enter is pressed. The constructor stores the
 * device and calls BuildFSoEObjList. That method adds one connection-state output row taken from a
 * parameter group, then the rows of each device object group after index 0. Outside RD mode it
 * leaves out the last two rows of each group. On failure, the reason goes into debugMsg and an
 * error popup is shown. UpdateObjectDesceiption relabels rows from localized text, and
 * UpdateUIComponment re-raises RawValColor after the device's upload state changes.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ASDA_Safe.ViewModels
{
    public class FSoEObjectViewModel : Screen
    {
        #region Parameter
        private string debugMsg = string.Empty;
        /// <summary>
        /// Prefixes the class name to whatever context the last failure stored in debugMsg.
        /// </summary>
        public string GetDebugMsg() { return GetType().Name + debugMsg; }

        public BindableCollection<FSoEObjModel> _objList = new BindableCollection<FSoEObjModel>();
        private FSoEObjModel _selectedObj = new FSoEObjModel();

        private SM_Device dev;
        #endregion

        #region Public Method/Function
        /// <summary>
        /// Constructor
        /// </summary>
        public FSoEObjectViewModel(SM_Device pDev)
        {
            try
            {
                dev = pDev;

                // BuildFSoEObjList signals failure only by returning false and leaving its reason
                // in debugMsg. The throw routes that into the catch below, which overwrites
                // debugMsg with the constructor context. The view model is still created, possibly
                // with an empty list.
                if (!BuildFSoEObjList())
                    throw new Exception(this.GetDebugMsg());
            }
            catch (Exception ex)
            {
                GlobalVar.LogAndPopupError(
                    GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."),
                    GlobalVar.LoadMessage("StrFSoEListHeader", "FSoE object list") + "\n" +
                    GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."), "");

                debugMsg = "::FSoEObjectViewModel() :" + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }

        /// <summary>
        /// Property - SelectedObject 選擇單列結構
        /// </summary>
        public FSoEObjModel SelectedObject
        {
            get { return _selectedObj; }
            set
            {
                _selectedObj = value;
                // Raises the change notification so the bound grid's selection stays in step.
                NotifyOfPropertyChange(() => SelectedObject);
            }
        }

        /// <summary>
        /// Property - ObjectList FSoE資料結構
        /// </summary>
        public BindableCollection<FSoEObjModel> ObjectList
        {
            get { return _objList; }
            set
            {
                _objList = value;
                NotifyOfPropertyChange(() => ObjectList);
            }
        }

        /// <summary>
        /// Raw values are drawn transparent, and so hidden, until the device has uploaded
        /// parameters at least once. The view only re-reads this when UpdateUIComponment raises the
        /// notification.
        /// </summary>
        public Brush RawValColor
        {
            get
            {
                if (dev.ParaWorker.IsEverUploadPara == false)
                    return Brushes.Transparent;
                else
                    return Brushes.Black;
            }
        }
        #endregion

        #region Private Method/Function
        /// <summary>
        /// 根據讀取參數，建立FSoE資料結構
        /// 
        /// FSOE相關的資料初始化
        /// 根據OP參數群組去區分，包含輸入、輸出還有連線資訊
        /// </summary>
        private bool BuildFSoEObjList()
        {
            try
            {
                if (dev == null)
                    throw new Exception("Device is null.");

                # region 輸出
                // Assigns the field rather than ObjectList, so no change notification is raised
                // here.
                _objList = new BindableCollection<FSoEObjModel>();
                _objList.Clear();

                //連線狀態-Output
                _objList.Add(new FSoEObjModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[8], "0x3810.1"));
                #endregion

                #region 輸入
                if (GlobalVar.Is_RD)
                {
                    // Group index 0 is skipped in both modes; only groups from index 1 contribute
                    // rows.
                    for (int i = 1; i < dev.ParaWorker.FSoEobjList.Count; i++)
                    {
                        for (int j = 0; j < dev.ParaWorker.FSoEobjList[i]._objList.Count; j++)
                        {
                            _objList.Add(dev.ParaWorker.FSoEobjList[i]._objList[j]);
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < dev.ParaWorker.FSoEobjList.Count; i++)
                    {
                        // Each group adds Count - 2 rows. For example, a group of 6 objects adds
                        // rows 0 to 3, and a group with 2 or fewer objects adds none.
                        for (int j = 0; j < (dev.ParaWorker.FSoEobjList[i]._objList.Count - 2); j++)
                        {
                            //非RD模式，不加入最後兩個參數
                            _objList.Add(dev.ParaWorker.FSoEobjList[i]._objList[j]);
                        }
                    }
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::BuildFSoEObjList() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Task: Update FSOE Object Text
        /// Date: 2020-05-13
        /// </summary>
        public void UpdateObjectDesceiption()
        {
            {
                string key;

                for (int i = 0; i < ObjectList.Count; i++)
                {
                    // Builds the resource key from the row's parameter name, so a row named X is
                    // looked up as StrX. Its current description is passed as the default text.
                    key = "Str" + ObjectList[i].ParaName;
                    ObjectList[i].Description = GlobalVar.LoadMessage(key, ObjectList[i].Description);
                }
            }

            // Refresh resets the collection so bound views re-read every row after the description
            // changes.
            ObjectList.Refresh();
        }

        /// <summary>
        /// Task: Update UI Component
        /// Date: 2021-01-07
        /// </summary>
        public void UpdateUIComponment()
        {
            // RawValColor has no backing field, so this notification is the only way the view
            // learns the upload state changed.
            NotifyOfPropertyChange(() => RawValColor);
        }

        #endregion
    }

    /// <summary>
    /// Attached to DataGrid cells so that pressing Enter inside an editing TextBox moves keyboard
    /// focus to the next element.
    /// </summary>
    public class EnterKeyUpdateBehavior : System.Windows.Interactivity.Behavior<DataGridCell>
    {
        protected override void OnAttached()
        {
            if (this.AssociatedObject != null)
            {
                base.OnAttached();
                this.AssociatedObject.KeyDown += new System.Windows.Input.KeyEventHandler(AssociatedObject_KeyDown);
            }
        }

        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.KeyDown -= new System.Windows.Input.KeyEventHandler(AssociatedObject_KeyDown);
                base.OnDetaching();
            }
        }

        void AssociatedObject_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // OriginalSource is the element that actually received the key, such as the TextBox
            // hosted in the cell. Keys from any other element are ignored.
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null && e.Key == System.Windows.Input.Key.Return && e.Key == System.Windows.Input.Key.Return)
            {
                textBox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
        }
    }
}
