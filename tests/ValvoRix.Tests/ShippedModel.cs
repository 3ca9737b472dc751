using System;
using System.IO;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>
    /// Devices of the shipped model data (002_ASDASafe/Data), loaded as MainDialogViewModel does at
    /// start (data folder, then the supported-device list), and a temp folder for the files a test
    /// writes. Tests using it share GlobalDefine.iniManager, so they run in the "GlobalDefine"
    /// collection.
    /// </summary>
    public class ShippedModel : IDisposable
    {
        public const string Model = "ACS3-SF0301";
        public const string Config = "V1000";

        public readonly string TempFolder = Path.Combine(Path.GetTempPath(), "dev_" + Guid.NewGuid().ToString("N"));

        public ShippedModel()
        {
            Directory.CreateDirectory(TempFolder);
        }

        public void Dispose()
        {
            Directory.Delete(TempFolder, true);
        }

        /// <summary>A new device of the shipped model, named as AddDevice names it.</summary>
        public SM_Device NewDevice(string name)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AlteVex.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            GlobalDefine.iniManager.SetDataFolderPath(Path.Combine(root, "002_ASDASafe", "Data"));
            Assert.True(GlobalDefine.iniManager.LoadSupportDeviceInfo(), GlobalDefine.iniManager.GetDebugMsg());
            SM_Device dev = new SM_Device(Model, Config);
            Assert.True(dev.SetDeviceName(name), dev.GetDebugMsg());
            return dev;
        }

        public string TempFile(string name)
        {
            return Path.Combine(TempFolder, name);
        }
    }
}
