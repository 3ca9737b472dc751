using System;
using ValvoRix;
using ValvoRix.Models;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection("GlobalDefine")]
    public class DeviceModelTests : ShippedModel
    {
        /// <summary>
        /// A device as ProjectDisplayerViewModel.AddDeviceProcess creates it: the groups of the
        /// model, default settings, user units and scaled values of the shipped scaling (M3 = 360,
        /// so 10 rpm are 60 degree/s); a changed parameter marks its group and renews the checksum.
        /// </summary>
        [Fact]
        public void NewDeviceOfTheShippedModel()
        {
            SM_Device dev = NewDevice("Axis_1");
            Assert.True(dev.SetSelectedModelName(Model), dev.GetDebugMsg());
            SM_Para_Worker para = dev.ParaWorker;
            Assert.Equal(Enum.GetNames(typeof(SAFE_GROUP_NAME)).Length, para.SafeParaGroupList.Count);
            Assert.Equal(Enum.GetNames(typeof(HIDE_GROUP_NAME)).Length, para.HiddenParaGroupList.Count);
            Assert.Equal("Axis_1", dev.GetDeviceName());
            Assert.Equal("V1001", dev.FirmwareVersionStr);
            Assert.Equal(2, dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1]);
            Assert.Equal(OPERATION_MODE.IO_INPUT, dev.OperationMode);

            SM_ParaGroup ss2 = para.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS2];
            SM_ParaModel speed = ss2._paraModelList[0];
            Assert.Equal(speed.RawDefVal, speed.SettingVal);
            Assert.Equal(60m, speed.ScaledVal);
            para.unitSelecter.SelectedID = 2;
            Assert.Equal("degree/s", speed.UserUnit);
            Assert.False(ss2.IsGroupModified);

            long checksum = ss2._paraModelList[ss2.Count - 1].SettingVal;
            speed.SettingVal = 20;
            Assert.True(para.UpdateAllScaledParaVal(), para.GetDebugMsg());
            Assert.Equal(120m, speed.ScaledVal);
            Assert.True(ss2.IsGroupModified);
            Assert.NotEqual(checksum, ss2._paraModelList[ss2.Count - 1].SettingVal);
        }

        /// <summary>
        /// Names are 1 to 27 letters, digits or underscores (DeviceInfoViewModel.DeviceNameChanged
        /// keeps the old name when one is refused); a model other than the device's is refused.
        /// </summary>
        [Fact]
        public void InvalidNameAndOtherModelAreRefused()
        {
            SM_Device dev = NewDevice("Axis_1");
            Assert.False(dev.IsVaildDeviceName("Axis 1"));
            Assert.False(dev.SetDeviceName(new string('A', 28)));
            Assert.Contains("1 ~ 27", dev.GetDebugMsg());
            Assert.Equal("Axis_1", dev.GetDeviceName());
            Assert.False(dev.SetSelectedModelName("ACS3-SF0000"));
            Assert.Equal(Model, dev.SelectedModelName);
        }
    }
}
