using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection("GlobalDefine")]
    public class ReportTests : ShippedModel
    {
        /// <summary>
        /// ReportViewModel.Click_ExportReport to .csv: header lines, a blank line, the captions of
        /// the operation mode, then one row per safety parameter (IO mode, the scaling factors left
        /// out) or per FSoE object (FSoE mode, chosen by the bus type parameter).
        /// </summary>
        [Fact]
        public void ReportAsCsvInIoAndFsoeMode()
        {
            SM_Device dev = NewDevice("Axis_1");
            List<byte> checksums = new List<byte>();       // the groups' checksums as read, low byte first
            for (int i = 0; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
            {
                SM_ParaGroup group = dev.ParaWorker.SafeParaGroupList[i];
                group._paraModelList[group.Count - 1].RawVal = 0x1F00 + i;
                checksums.AddRange(new byte[] { (byte)i, 0x1F });
            }
            SM_Repot reporter = new SM_Repot();
            reporter.HeaderInfo.Add("Device Name :," + dev.GetDeviceName());
            reporter.HeaderInfo.Add("CRC :,0x" + dev.GetDeviceCRC(dev.OperationMode).ToString("X"));

            string file = TempFile("io.csv");
            Assert.True(reporter.ExportReport_As_Csv(file, dev), reporter.GetDebugMsg());
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Device Name :,Axis_1", lines[0]);
            Assert.Equal("CRC :,0x" + CRC.ComputeChecksum(checksums.ToArray()).ToString("X"), lines[1]);
            Assert.Equal("", lines[2]);
            Assert.Equal("Name,MCU A Value,MCU B Value,Unit,Acronyms,Description", lines[3]);
            Assert.Equal(dev.ParaWorker.SafeParaGroupList.Sum(g => g.Count - 2) - 6, lines.Length - 4);
            Assert.StartsWith("DSI1_Function,0,0,", lines[4]);

            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[6].SettingVal = 1;
            Assert.Equal(OPERATION_MODE.FSOE_INPUT, dev.OperationMode);
            file = TempFile("fsoe.csv");
            Assert.True(reporter.ExportReport_As_Csv(file, dev), reporter.GetDebugMsg());
            lines = File.ReadAllLines(file);
            Assert.Equal("Name,CoE Address,MCU A Value,MCU B Value,Unit,Acronyms,Description", lines[3]);
            Assert.Equal(dev.ParaWorker.FSoEobjList.Sum(g => g.Count - 2), lines.Length - 4);

            // Rows that cannot all be built (fewer FSoE groups than the report lists) fail the export.
            dev.ParaWorker.FSoEobjList.RemoveAt(35);
            Assert.False(reporter.ExportReport_As_Csv(TempFile("short.csv"), dev));
        }
    }
}
