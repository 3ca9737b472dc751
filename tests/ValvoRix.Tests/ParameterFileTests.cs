/*
 * Round-trips .spar parameter files through SM_ParaFile_Worker. A shipped-model device gets an STO
 * delay setting (STO item 2) and is exported with its setting values. The file's header is then
 * read for the model name and configuration, and the file is imported into a device built from
 * those. That device is copied or compared against a workspace device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ValvoRix;
using ValvoRix.Models;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>Parameter files (.spar) as ParaListViewModel saves, opens and compares them.</summary>
    [Collection("GlobalDefine")]
    public class ParameterFileTests : ShippedModel
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so this worker is not shared
        /// between tests.
        /// </summary>
        private readonly SM_ParaFile_Worker parFileWorker = new SM_ParaFile_Worker();

        private SM_ParaModel StoDelay(SM_Device dev)
        {
            return dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO]._paraModelList[2];
        }

        /// <summary>
        /// Every call writes the same axis.spar path, overwriting any earlier export.
        /// </summary>
        private string ExportWithStoDelay(long delay)
        {
            SM_Device dev = NewDevice("Axis_1");
            StoDelay(dev).SettingVal = delay;
            string file = TempFile("axis.spar");
            Assert.True(parFileWorker.Export_File_As_Spar(file, dev, "V1.0.0.0", PAR_SURCE_TYPE.SETTING_VALUE), parFileWorker.GetDebugMsg());
            return file;
        }

        /// <summary>OpenParameterFile_Click: model and configuration checked, file read into a new device, settings copied.</summary>
        [Fact]
        public void ParameterFileRoundTrip()
        {
            string file = ExportWithStoDelay(500);
            SM_Device dev = NewDevice("Axis_2");
            string modelName, cfgVer;
            Assert.True(parFileWorker.GetModelNameCfgVer(file, out modelName, out cfgVer), parFileWorker.GetDebugMsg());
            Assert.Equal(dev.SelectedModelName, modelName);
            Assert.Equal(dev.ConfigVerStr, cfgVer);

            // The device is built from the file's own model and configuration; it is passed by
            // ref, so the import may replace it.
            SM_Device tmpDev = new SM_Device(modelName, cfgVer);
            Assert.True(parFileWorker.Import_Spar_File(file, ref tmpDev), parFileWorker.GetDebugMsg());
            Assert.True(dev.ParaWorker.CopyParaSettingVal(tmpDev.ParaWorker), dev.ParaWorker.GetDebugMsg());
            Assert.Equal(500, StoDelay(dev).SettingVal);
            // The workspace device was created as Axis_2; after the copy it carries Axis_1, the
            // name of the exported device.
            Assert.Equal("Axis_1", dev.GetDeviceName());
        }

        /// <summary>
        /// A file of another configuration fails the check ParaListViewModel makes, and no device
        /// can be built for it (no model data).
        /// </summary>
        [Fact]
        public void FileOfAnotherConfigurationIsRefused()
        {
            string file = ExportWithStoDelay(500);
            byte[] data = File.ReadAllBytes(file);
            Encoding.ASCII.GetBytes("V1002").CopyTo(data, 64);   // configuration name in the main header
            File.WriteAllBytes(file, data);

            string modelName, cfgVer;
            // The header read still succeeds after the change; only building a device for the
            // unknown configuration fails, with a message naming it.
            Assert.True(parFileWorker.GetModelNameCfgVer(file, out modelName, out cfgVer));
            Assert.Equal(Model, modelName);
            Assert.NotEqual(Config, cfgVer);
            Exception ex = Assert.ThrowsAny<Exception>(() => new SM_Device(modelName, cfgVer));
            Assert.Contains("V1002", ex.Message);
        }

        /// <summary>CompareParameterWithFile_Click: the file's settings against the workspace settings.</summary>
        [Fact]
        public void CompareParametersWithFile()
        {
            string file = ExportWithStoDelay(500);
            SM_Device dev = NewDevice("Axis_1");
            StoDelay(dev).SettingVal = 700;
            string modelName, cfgVer;
            Assert.True(parFileWorker.GetModelNameCfgVer(file, out modelName, out cfgVer));
            SM_Device tmpDev = new SM_Device(modelName, cfgVer);
            Assert.True(parFileWorker.Import_Spar_File(file, ref tmpDev), parFileWorker.GetDebugMsg());

            List<string> compareResultList = new List<string>();
            Assert.True(dev.ParaWorker.CompareParaWorkerWith(tmpDev.ParaWorker, PAR_SURCE_TYPE.SETTING_VALUE, PAR_SURCE_TYPE.SETTING_VALUE, ref compareResultList), dev.ParaWorker.GetDebugMsg());
            // Only the STO delay differs, giving one row: "[P2 - 02]", the parameter name, then
            // the workspace value 700 and the file value 500.
            Assert.Equal("[P2 - 02]" + StoDelay(dev).ParaName + " MCU A Value,700,500", Assert.Single(compareResultList));
        }
    }
}
