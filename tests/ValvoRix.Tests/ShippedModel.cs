using System;
using System.IO;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>A temporary folder of its own for the files a test writes, deleted after the test.</summary>
    public class TempFolderTest : IDisposable
    {
        public readonly string TempFolder = Path.Combine(Path.GetTempPath(), "valvorix_" + Guid.NewGuid().ToString("N"));

        public TempFolderTest()
        {
            Directory.CreateDirectory(TempFolder);
        }

        public void Dispose()
        {
            Directory.Delete(TempFolder, true);
        }

        public string TempFile(string name)
        {
            return Path.Combine(TempFolder, name);
        }
    }

    /// <summary>
    /// Devices of the shipped model data (002_ASDASafe/Data), loaded as MainDialogViewModel does at
    /// start (data folder, then the supported-device list). Tests using it share
    /// GlobalDefine.iniManager, so they run in the "GlobalDefine" collection or in the simulator
    /// collection, which runs alone.
    /// </summary>
    public class ShippedModel : TempFolderTest
    {
        public const string Model = "ACS3-SF0301";
        public const string Config = "V1001";

        /// <summary>The repository folder, the one holding AlteVex.sln, above the test assembly.</summary>
        public static string RepoFolder()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AlteVex.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            return root;
        }

        public static string DataFolder()
        {
            return Path.Combine(RepoFolder(), "002_ASDASafe", "Data");
        }

        /// <summary>A new device of the shipped model, named as AddDevice names it.</summary>
        public SM_Device NewDevice(string name)
        {
            GlobalDefine.iniManager.SetDataFolderPath(DataFolder());
            Assert.True(GlobalDefine.iniManager.LoadSupportDeviceInfo(), GlobalDefine.iniManager.GetDebugMsg());
            SM_Device dev = new SM_Device(Model, Config);
            Assert.True(dev.SetDeviceName(name), dev.GetDebugMsg());
            return dev;
        }
    }
}
