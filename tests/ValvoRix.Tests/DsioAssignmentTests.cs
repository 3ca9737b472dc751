/*
 * Checks SM_DSIO_Worker's assignment of safety functions to input and output channels on a device
 * built offline from the shipped model, with no simulator. Channels are numbered from 1: channel 1
 * reads item 0 of the DSIO group, and Axis_1 has 4 inputs and 6 outputs. Functions are read back
 * from the configuration values with an error flag for A/B differences.
 */
using System.Collections.Generic;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>
    /// Shares the "GlobalDefine" xUnit collection, so these tests do not run in parallel with the
    /// other classes in it.
    /// </summary>
    [Collection("GlobalDefine")]
    public class DsioAssignmentTests : ShippedModel
    {
        /// <summary>
        /// DIOAssignViewModel: a function set on an input and an output (SetSpecifiedDSI/DSO), read
        /// back as the combo boxes read it, then cleared by code (ClearSpecifiedDSI/DSO).
        /// </summary>
        [Fact]
        public void AssignReadBackAndClear()
        {
            SM_DSIO_Worker dio = NewDevice("Axis_1").DIOWorker;
            Assert.Equal(4, dio.DI_Count);
            Assert.Equal(6, dio.DO_Count);
            Assert.True(dio.Set_DSIFunction(3, DSI_CODE.SS1), dio.GetDebugMsg());
            Assert.True(dio.Set_DSOFunction(2, DSO_CODE.SS1), dio.GetDebugMsg());
            Assert.True(dio.Is_DSIO_Modified);

            DSI_CODE dsi;
            DSO_CODE dso;
            bool hasError;
            Assert.True(dio.Get_DSIFunction(3, out dsi, PAR_SURCE_TYPE.CONFIG, out hasError));
            Assert.Equal(DSI_CODE.SS1, dsi);
            Assert.False(hasError);
            Assert.True(dio.Get_DSOFunction(2, out dso, PAR_SURCE_TYPE.CONFIG, out hasError));
            Assert.Equal(DSO_CODE.SS1, dso);
            // The in-use list names every channel that holds the given function; here only input
            // 3.
            Assert.Equal(new List<ushort> { 3 }, dio.GetDSI_CODE_InUsedList(DSI_CODE.SS1));

            // Clearing by function frees every channel holding it, leaving NON on both MCUs.
            dio.ClearSelectedDSIFunc(DSI_CODE.SS1);
            dio.ClearSelectedDSOFunc(DSO_CODE.SS1);
            Assert.Empty(dio.GetDSI_CODE_InUsedList(DSI_CODE.SS1));
            DSO_CODE dsoA, dsoB;
            Assert.True(dio.Get_DSO_AB(2, out dsoA, out dsoB));
            Assert.Equal(DSO_CODE.NON, dsoA);
            Assert.Equal(DSO_CODE.NON, dsoB);
        }

        /// <summary>A channel the model does not have is refused; MCUs holding different functions are flagged.</summary>
        [Fact]
        public void UnknownChannelRefusedAndMcuDifferenceFlagged()
        {
            SM_Device dev = NewDevice("Axis_1");
            // Channel 9 is past the model's 4 inputs; the refusal message names the channel.
            Assert.False(dev.DIOWorker.Set_DSIFunction(9, DSI_CODE.STO));
            Assert.Contains("DSI9", dev.DIOWorker.GetDebugMsg());

            // Only MCU B's value for input 1 is changed. The read still returns A's STO but sets
            // hasError because the MCUs differ.
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.DSIO]._paraModelList[0].SettingVal_B = (long)DSI_CODE.SS2;
            DSI_CODE dsi;
            bool hasError;
            Assert.True(dev.DIOWorker.Get_DSIFunction(1, out dsi, PAR_SURCE_TYPE.CONFIG, out hasError));
            Assert.Equal(DSI_CODE.STO, dsi);
            Assert.True(hasError);
        }
    }
}
