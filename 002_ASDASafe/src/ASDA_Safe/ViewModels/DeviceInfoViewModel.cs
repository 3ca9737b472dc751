/*
 * Shows one device's serial number, description, configuration version, model and name, and lets
 * the user rename it. The constructor keeps the device and builds a firmware version edit box as
 * the conductor's active child item; any failure is logged and shown as a popup. A typed name goes
 * through DeviceNameChanged, which validates it, stores it on the device, marks the alias
 * parameter as modified and raises RefreshEventFunc so that other views can update. ErrorEventFunc
 * is raised on every HasError assignment, and the asterisk in the title comes from scanning the
 * modified flags of the alias parameter groups.
 */
using System;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using ValvoRix;
using ValvoRix.Models;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace ASDA_Safe.ViewModels
{
    public class DeviceInfoViewModel : Conductor<object>.Collection.OneActive
    {
        /// <summary>
        /// If InitialComponent fails, the object is still constructed, with fwVersion left null;
        /// UpdateDisplay checks for that case.
        /// </summary>
        public DeviceInfoViewModel(ValvoRix.SM_Device pDev)
        {
            try
            {
                //initial var
                sourceDevice = pDev;

                if (!InitialComponent())
                {
                    throw new Exception(GetDebugMsg());
                }
            }
            catch (Exception e)
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."),
                    "Device Information" + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."), "");

                // This overwrites the message set by InitialComponent, although that message
                // survives inside e.Message because the thrown exception carries it.
                debugMsg = "::DeviceInfoViewModel() :" + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }

        private ParaEditBoxViewModel fwVersion;

        public string DeviceNameToolTip { get; set; }

        private bool hasError;

        /// <summary>
        /// 取是否有任何參數被改過
        /// </summary>
        public bool IsAnyModified
        {
            get
            {
                return CheckIsDeviceNameModified();
            }
        }

        public string DeviceName_title
        {
            get
            {
                //Display as Device Name. Overall dirty flag(*)
                string localeString = GlobalVar.LoadMessage("tbxDeviceName", "Device Name");

                //有任何一個參數被改過的時候才會顯示 * 號
                return (CheckIsDeviceNameModified() ? "*" + localeString : localeString);
            }
        }

        public Brush DeviceNameWordColor
        {
            get
            {
                return (hasError ? Brushes.Red : Brushes.Black);
            }
        }

        public bool HasError
        {
            get { return hasError; }
            // ErrorEventFunc runs on every assignment, even when the value is unchanged, and it
            // runs before the bindings are notified.
            set
            {
                hasError = value;

                if (ErrorEventFunc != null)
                {
                    ErrorEventFunc();
                }

                NotifyOfPropertyChange(() => HasError);
                NotifyOfPropertyChange(() => DeviceNameWordColor);
            }
        }

        private SM_Device sourceDevice;

        public string SerialNumber
        {
            get { return sourceDevice.SerialNumber; }
        }

        /// <summary>
        /// 取產品描述資訊
        /// </summary>
        public string DeviceDescript
        {
            get { return sourceDevice.ProductDescript; }
        }

        public string ConfigVer
        {
            get { return sourceDevice.ConfigVerStr; }
        }

        public string DeviceName
        {
            get { return sourceDevice.GetDeviceName(); }
            set
            {
                // The boolean result of SetDeviceName is ignored here; the getter reads the name
                // back from the device, so the displayed value is whatever the device stored.
                sourceDevice.SetDeviceName(value);

                // we must update this info to MainView after change.
                if (RefreshEventFunc != null)
                {
                    RefreshEventFunc();
                }

                NotifyOfPropertyChange(() => DeviceName);
            }
        }

        public string ModelName
        {
            get { return sourceDevice.SelectedModelName; }
        }

        /// <summary>
        /// 取每個class除錯用的訊息
        /// </summary>
        /// <returns></returns>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        private string debugMsg = string.Empty;

        /// <summary>
        /// 取文字長度
        /// </summary>
        public int TextWidth
        {
            get { return 130; }
        }

        public int TextWidth_2
        {
            get { return 150; }
        }

        /// <summary>
        /// 初始化元件
        /// </summary>
        /// <returns></returns>
        private bool InitialComponent()
        {
            try
            {
                // fw version
                fwVersion = new ParaEditBoxViewModel(sourceDevice.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.FW_VERSION]._paraModelList[0], false);
                fwVersion.SetParaNameWidth(TextWidth_2);
                fwVersion.SetParaUnitVisibility(false);
                fwVersion.SetEditBoxWidth(180);
                fwVersion.IsEnable = true;
                // Activating the box makes it the single active item of this OneActive conductor.
                this.ActivateItem(fwVersion);

                return true;
            }
            catch (Exception e)
            {
                debugMsg = "::InitialComponent() : " + e.Message;
            }
            return false;
        }

        /// <summary>
        /// 更新畫面
        /// </summary>
        public void UpdateDisplay()
        {
            NotifyOfPropertyChange(() => DeviceName_title);

            if (fwVersion != null)
            {
                fwVersion.UpdateParaDisplay();
            }

            //self
            NotifyOfPropertyChange(() => SerialNumber);
            NotifyOfPropertyChange(() => DeviceName);
        }

        public Visibility OptionalItemVis
        {
            get { return Visibility.Visible; }
        }

        public void DeviceNameChanged(object sender, TextCompositionEventArgs e)
        {
            // The error state is cleared before validating, so a valid name removes any earlier
            // red colour and tooltip.
            HasError = false;
            DeviceNameToolTip = null;
            NotifyOfPropertyChange(() => DeviceNameToolTip);

            TextBox txb = sender as TextBox;
            string newName = txb.Text;
            try
            {
                // If validation or saving fails, the tooltip is set, the error is logged, HasError
                // becomes true, and the method returns without touching DeviceName.
                if (!sourceDevice.IsVaildDeviceName(newName))
                {
                    throw new Exception(sourceDevice.GetDebugMsg());
                }

                //保存Device Name
                if (!sourceDevice.SetDeviceName(newName))
                {
                    throw new Exception(sourceDevice.GetDebugMsg());
                }
            }
            catch (Exception ex)
            {
                DeviceNameToolTip = GlobalVar.LoadMessage("msgInvalidDevieName", "Invalid device name");
                NotifyOfPropertyChange(() => DeviceNameToolTip);

                debugMsg = "::DeviceNameChanged()" + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());

                HasError = true;
                return;
            }

            //可能包含一些文字上的處理
            DeviceName = sourceDevice.GetDeviceName();

            // The alias modified flag is set only while the box has keyboard focus;
            // CheckIsDeviceNameModified then returns true and the title gains its asterisk.
            if (txb.IsFocused == true)
            {
                sourceDevice.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.PRODUCT_ALIAS_1]._paraModelList[0].IsModified = true;//Adjust modified flag
            }

            NotifyOfPropertyChange(() => DeviceName_title);

            if (RefreshEventFunc != null)
            {
                RefreshEventFunc();
            }
        }

        public void DeviceName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //檢查<DeviceName>是否有違法的字元
            System.Text.RegularExpressions.Regex reg = new Regex("^\\w+$");
            if (!reg.IsMatch(e.Text))
            {
                e.Handled = true;//忽略其他即不作處理
            }
        }

        public void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A TextBox does not raise PreviewTextInput for the space key, so spaces are blocked
            // here instead.
            e.Handled = (e.Key == Key.Space);//忽略空白鍵
        }

        /// <summary>
        /// 檢查Device Name是否有被改過
        /// </summary>
        /// <returns></returns>
        private bool CheckIsDeviceNameModified()
        {
            // The loop relies on the enum's integer order and scans every group from
            // PRODUCT_ALIAS_1 to PRODUCT_ALIAS_2 inclusive, stopping at the first modified
            // parameter.
            for (int i = (int)HIDE_GROUP_NAME.PRODUCT_ALIAS_1; i <= (int)HIDE_GROUP_NAME.PRODUCT_ALIAS_2; ++i)
            {
                for (int j = 0; j < sourceDevice.ParaWorker.HiddenParaGroupList[i].Count; ++j)
                {
                    if (sourceDevice.ParaWorker.HiddenParaGroupList[i]._paraModelList[j].IsModified)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both callbacks are public fields set by the owner; either may be null and is checked
        /// before it is invoked.
        /// </summary>
        public delegate void ErrorEvent();
        public ErrorEvent ErrorEventFunc;

        public delegate void RefreshEvent();
        public RefreshEvent RefreshEventFunc;
    }
}
