/*
 * Saves and opens project archives through SM_ProjectFile_Worker. The process's current directory
 * is switched to the test's temp folder around each export and import. NewProject builds a project
 * from shipped-model devices, and Export and Import wrap the worker's calls. Import returns
 * whatever project ImportProjectFile leaves in its out parameter; the tests expect null for a
 * wrong password or a refused device.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>
    /// Project files as MainDialogViewModel saves, opens and compares them. SM_ProjectFile_Worker
    /// builds the archive in &lt;cwd&gt;\Project\temp, so the tests work in their temp folder.
    /// </summary>
    [Collection("GlobalDefine")]
    public class ProjectFileTests : ShippedModel
    {
        private readonly SM_ProjectFile_Worker worker = new SM_ProjectFile_Worker();

        private void InTempFolder(System.Action action)
        {
            // The current directory is process-wide; the finally block restores it even when an
            // assertion inside the action throws.
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(TempFolder);
            try { action(); }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        private void Export(SM_Project_Worker prj, string file)
        {
            InTempFolder(() => Assert.True(worker.ExportProjectFile(file, prj, "V1.0.0.0"), worker.GetDebugMsg()));
        }

        private SM_Project_Worker Import(string file, string password)
        {
            SM_Project_Worker prj = null;
            // ImportProjectFile's return value is not checked; only the out project matters here.
            InTempFolder(() => worker.ImportProjectFile(file, out prj, password));
            return prj;
        }

        private SM_Project_Worker NewProject(string name, params string[] devices)
        {
            SM_Project_Worker prj = new SM_Project_Worker() { ProjectName = name };
            foreach (string device in devices) prj.Add_Device(NewDevice(device));
            return prj;
        }

        [Fact]
        public void ProjectWithPasswordSavesAndOpens()
        {
            SM_Project_Worker prj = NewProject("Line_A", "Axis_1", "Axis_2");
            prj.projectPassword = "1234";
            // Each device gets a distinct change: a parameter, a DSI assignment and a deceleration
            // method. These must all survive the round trip.
            prj.devList[0].ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO]._paraModelList[2].SettingVal = 500;
            prj.devList[1].DIOWorker.Set_DSIFunction(2, DSI_CODE.SS1);
            prj.devList[1].DecCalculateMethod = DEC_CAL_METHOD.DEC_TIME;
            string file = TempFile("line.sprj");
            Export(prj, file);

            // A password-protected project fails the check with an empty password, and an import
            // with the wrong password yields no project.
            Assert.False(worker.CheckProjectPassword(file, string.Empty));
            Assert.Null(Import(file, "4321"));
            Assert.True(worker.CheckProjectPassword(file, "1234"));
            SM_Project_Worker opened = Import(file, "1234");
            Assert.True(opened != null, worker.GetDebugMsg());

            Assert.Equal("Line_A", opened.ProjectName);
            Assert.Equal(new[] { "Axis_1", "Axis_2" }, opened.devList.Select(d => d.GetDeviceName()));
            Assert.Equal(DEC_CAL_METHOD.DEC_TIME, opened.devList[1].DecCalculateMethod);
            for (int i = 0; i < 2; i++)
            {
                List<string> difference = new List<string>();
                Assert.True(opened.devList[i].ParaWorker.CompareParaWorkerWith(prj.devList[i].ParaWorker, PAR_SURCE_TYPE.SETTING_VALUE, PAR_SURCE_TYPE.SETTING_VALUE, ref difference));
                // Identical devices give one row with "No difference" in both value columns.
                Assert.Equal(",No difference,No difference", Assert.Single(difference));
            }
            // The staging folder under the temp folder is gone after export and import.
            Assert.False(Directory.Exists(Path.Combine(TempFolder, "Project", "temp")));
        }

        /// <summary>A device whose information has a blank configuration is not added: the file is refused.</summary>
        [Fact]
        public void DeviceWithBlankConfigurationIsRefused()
        {
            string file = TempFile("blank.sprj");
            Export(NewProject("Line_C", "Axis_1"), file);
            // Device entries in the archive are numbered from Dev1. This blanks the Configuration
            // value of the first device and saves the archive in place.
            using (ZipFile zip = ZipFile.Read(file))
            {
                string info = new StreamReader(zip["Dev1/DeviceInfo.ini"].OpenReader()).ReadToEnd();
                zip.UpdateEntry("Dev1/DeviceInfo.ini", info.Replace("Configuration=" + Config, "Configuration="));
                zip.Save();
            }
            Assert.Null(Import(file, string.Empty));
        }

        /// <summary>MainDialogViewModel.ProjectCompare_Click: open a file, list the device names side by side.</summary>
        [Fact]
        public void CompareProjectsListsTheDeviceNames()
        {
            string file = TempFile("other.sprj");
            Export(NewProject("Line_B", "Axis_9"), file);
            // A project saved without a password accepts the empty password.
            Assert.True(worker.CheckProjectPassword(file, string.Empty));
            SM_Project_Worker other = Import(file, string.Empty);
            Assert.True(other != null, worker.GetDebugMsg());

            List<string> rows = new List<string>();
            Assert.True(NewProject("Line_A", "Axis_1", "Axis_2").CompareProjectWorkerWith(other, ref rows));
            // One header row, then one row per device position up to the longer list. Line_B has
            // one device, so row 2 ends with an empty second name.
            Assert.Equal(new[] { "Project Name :, Line_A,Line_B", "Device [1],Axis_1,Axis_9", "Device [2],Axis_2," }, rows);
        }
    }
}
