/*
 * Builds the device overview page: a device-info panel, read-only FSoE station number and
 * fsoeSRACRC fields, an editable diagnosis parameter, a bus-type radio group and unit settings.
 * Each of these is activated as a child screen and wired to the base class's refresh and error
 * handlers. The bus choice controls both the FSoE group visibility and whether the diagnosis
 * parameter counts as enabled. Changing the motor type writes it to the device, reapplies scaling
 * to all setting values and calls the optional RefreshScalingHandle.
 */
namespace ASDA_Safe.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Caliburn.Micro;
    public class DeviceOverviewViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Visible only in SAFETY_FSOE operation mode; DisplayBusSetting raises its change when the
        /// bus radio moves.
        /// </summary>
        public System.Windows.Visibility FSoEgroupVis
        {
            get
            {
                if (dev.OperationMode != ValvoRix.OPERATION_MODE.SAFETY_FSOE)
                { return Visibility.Hidden; }
                else
                { return Visibility.Visible; }
            }
        }
        public delegate void RefreshScaling();
        /// <summary>
        /// Optional callback run after scaling is reapplied; if it is null the call is skipped.
        /// </summary>
        public RefreshScaling RefreshScalingHandle;
        public DeviceInfoViewModel deviceInfoDisplayer;
        ParaEditBoxViewModel fsoeStationNumber;
        ParaEditBoxViewModel fsoeSRACRC;
        public UnitViewModel unitSetting;
        ParaRadioViewModel BusType;
        ParaEditBoxViewModel diagnosisPara;
        /// <summary>
        /// The appearance image is looked up by the selected model name; a missing file leaves
        /// DeviceAppearanceImg null.
        /// </summary>
        public DeviceOverviewViewModel(ValvoRix.SM_Device pDev, int unitScalingVer = 0) :
            base(pDev)
        {
            SetDeviceAppearanceImg(pDev.SelectedModelName);
            this.unitScalingVer = unitScalingVer;
        }
        /// <summary>
        /// ORs the error flags of the child views; entries in ParaSettingList and diagnosisPara
        /// count only while enabled, so a diagnosis error is ignored once FSoE is chosen. An
        /// exception is logged and reported as no error.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool hasErr = false;
            try
            {
                if (deviceInfoDisplayer != null)
                {
                    hasErr |= deviceInfoDisplayer.HasError;
                }
                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        hasErr |= ParaSettingList[i].HasError && ParaSettingList[i].IsEnable;
                    }
                }
                if (fsoeStationNumber != null)
                {
                    hasErr |= fsoeStationNumber.HasError;
                }
                if (diagnosisPara != null)
                {
                    hasErr |= diagnosisPara.HasError && diagnosisPara.IsEnable;
                }
                if (unitSetting != null)
                {
                    hasErr |= unitSetting.HasError;
                }
                return hasErr;
            }
            catch (Exception ex)
            {

                this.debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        /// <summary>
        /// ParaSettingList is cleared before diagnosisPara and BusType are added, so running
        /// initialization again does not duplicate them.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                //Device info setup
                deviceInfoDisplayer = new DeviceInfoViewModel(dev);
                deviceInfoDisplayer.RefreshEventFunc = RefreshAllFuncStatusHandle;
                deviceInfoDisplayer.ErrorEventFunc = ErrorHandle;
                ActivateItem(deviceInfoDisplayer);
                ParaSettingList.Clear();
                //Diagnosis setup
                int paraNameWidth = 120;
                // The station number and the FSoE object are shown read-only, but they still
                // report errors and refreshes through the base handlers.
                fsoeStationNumber = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)ValvoRix.SAFE_GROUP_NAME.RATIO]._paraModelList[7]);
                fsoeStationNumber.SetParaNameWidth(paraNameWidth);
                fsoeStationNumber.SetParaUnitVisibility(false);
                fsoeStationNumber.IsEnable = true;
                fsoeStationNumber.IsParaReadOnly = true;
                fsoeStationNumber.ParItemErrorEventFunc = ErrorHandle;
                fsoeStationNumber.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(fsoeStationNumber);

                fsoeSRACRC = new ParaEditBoxViewModel(dev.ParaWorker.FSoEobjList[0]._objList[6]);
                fsoeSRACRC.SetParaNameWidth(paraNameWidth);
                fsoeSRACRC.SetParaUnitVisibility(false);
                fsoeSRACRC.IsEnable = true;
                fsoeSRACRC.IsParaReadOnly = true;
                fsoeSRACRC.ParItemErrorEventFunc = ErrorHandle;
                fsoeSRACRC.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(fsoeSRACRC);

                // The only editable field here, with a wider name column (180 instead of 120);
                // DisplayBusSetting later switches its IsEnable.
                diagnosisPara = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)ValvoRix.SAFE_GROUP_NAME.RATIO]._paraModelList[8]);
                diagnosisPara.SetParaNameWidth(180);
                diagnosisPara.SetParaUnitVisibility(false);
                diagnosisPara.IsEnable = true;
                diagnosisPara.ParItemErrorEventFunc = ErrorHandle;
                diagnosisPara.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ParaSettingList.Add(diagnosisPara);
                ActivateItem(diagnosisPara);
                //Bus Type setup
                BusType = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)ValvoRix.SAFE_GROUP_NAME.RATIO]._paraModelList[6]);
                BusType.AddRadioItem("Activated via Digital Safe Inputs");
                BusType.AddRadioItem("Activated via FSoE");
                BusType.ParItemErrorEventFunc = ErrorHandle;
                BusType.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                BusType.SetChangeItemFunc(DisplayBusSetting);
                BusType.SetSelectedRadio((int)dev.OperationMode);
                ParaSettingList.Add(BusType);
                ActivateItem(BusType);
                //Unit Setting
                unitSetting = new UnitViewModel(dev);
                unitSetting.RefreshEventFunc = RefreshAllFuncStatusHandle;
                unitSetting.ErrorEventFunc = ErrorHandle;
                ActivateItem(unitSetting);
                // Set only after every child view has been built; UpdateUIComponment returns early
                // until then.
                EnableFunc = true;
                return true;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::InitialUICompoment() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        /// <summary>
        /// Does nothing until the function is enabled; otherwise it pushes the motor type and every
        /// child view's display, then recomputes the modified state.
        /// </summary>
        public override void UpdateUIComponment()
        {
            if (!_enableFunc)
            { return; }
            CurrentMotorType = (int)dev.MotorType;
            NotifyOfPropertyChange(() => CurrentMotorType);
            if (deviceInfoDisplayer != null)
            {
                deviceInfoDisplayer.UpdateDisplay();
            }
            if (fsoeStationNumber != null)
            {
                fsoeStationNumber.UpdateParaDisplay();
            }
            if (fsoeSRACRC != null)
            {
                fsoeSRACRC.UpdateParaDisplay();
            }
            if (BusType != null)
            {
                BusType.UpdateParaDisplay();
            }
            if (diagnosisPara != null)
            {
                diagnosisPara.UpdateParaDisplay();
            }
            if (unitSetting != null)
            {
                unitSetting.RefreshUnitComboxItems();
                unitSetting.UpdateUIComponment();
            }
            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            // The modified state is recomputed on every refresh, and IsOffline is re-announced
            // because it is read live from the device.
            IsAnyModified = CheckAnyModified();
            NotifyOfPropertyChange(() => IsOffline);
        }
        /// <summary>
        /// ORs DIOAssign, every ParaSettingList entry and deviceInfoDisplayer. An exception, for
        /// example deviceInfoDisplayer still being null before initialization, is logged and
        /// reported as unmodified.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            bool isMod = false;
            try
            {
                if (DIOAssign != null)
                {
                    isMod |= DIOAssign.Is_Modified;
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }
                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        isMod |= ParaSettingList[i].Is_Modified;
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }
                isMod |= deviceInfoDisplayer.IsAnyModified;
                return isMod;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::CheckAnyModified() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        private int unitScalingVer;
        Uri _deviceImg;
        /// <summary>
        /// If the file is missing, the image stays as it was and the method still returns true;
        /// only an exception returns false.
        /// </summary>
        private bool SetDeviceAppearanceImg(string model_name)
        {
            try
            {
                string file_path = System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\Appearance\" + model_name + ".png";

                if (System.IO.File.Exists(file_path))
                {
                    _deviceImg = new Uri(file_path);
                    NotifyOfPropertyChange(() => DeviceAppearanceImg);
                }
                return true;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::SetDeviceAppearanceImg() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        public Uri DeviceAppearanceImg
        {
            get { return _deviceImg; }
        }
        /// <summary>
        /// Index 0 enables diagnosisPara and any other index disables it, which also removes it
        /// from the error check.
        /// </summary>
        private void DisplayBusSetting(int index)
        {
            NotifyOfPropertyChange(() => FSoEgroupVis);
            diagnosisPara.IsEnable = (index == 0) ? true : false;
        }
        /// <summary>
        /// Collapsed, so it takes no layout space, when the device does not support a motor type.
        /// </summary>
        public Visibility MotorTypeVis
        {
            get { if (!dev.isSupportMotorType)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting CurrentMotorType from the combo box already writes the device and reapplies
        /// scaling when the index changes. The rest runs only when unitSetting's motor type differs
        /// from the new index; it then copies the device's type into unitSetting and reapplies
        /// scaling again.
        /// </summary>
        public void MotorTypeChanged(object sender, TextCompositionEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            CurrentMotorType = cb.SelectedIndex;
            if(unitSetting.MotorType == this.CurrentMotorType)
                return;

            unitSetting.MotorType = (int)dev.MotorType;
            dev.ParaWorker.ApplyScalingToAllSettingVal();
            if (RefreshScalingHandle != null)
            {
                RefreshScalingHandle();
            }
            
        }
        public bool IsOffline
        {
            get { return !dev.OnlineMode; }
        }
        int _currentMotorType;
        /// <summary>
        /// The integer is cast straight to MOTOR_TYPE, so index n stands for enum value n. Setting
        /// the same value returns at once.
        /// </summary>
        public int CurrentMotorType
        {
            get { return _currentMotorType;  }
            set
            {
                if (_currentMotorType == value)
                    return;
                _currentMotorType = value;
                dev.MotorType = (ValvoRix.MOTOR_TYPE)value;
                NotifyOfPropertyChange(() => CurrentMotorType);
                // UpdateUIComponment reads dev.MotorType back into this property, and because it
                // now matches, that inner set returns at once instead of recursing.
                UpdateUIComponment();

                unitSetting.MotorType = (int)dev.MotorType;
                dev.ParaWorker.ApplyScalingToAllSettingVal();
                if (RefreshScalingHandle != null)
                {
                    RefreshScalingHandle();
                }
            }
        }
    }
}
