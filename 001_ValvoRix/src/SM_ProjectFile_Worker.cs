/*
 * Packs a project and its devices into one zip archive and unpacks such an archive back into a new
 * project. On export, a scratch folder under the working directory is filled with ProjectInfo.ini
 * and one Dev1..DevN folder per device, each holding DeviceInfo.ini and Par.spar; that folder is
 * then zipped, with the project password applied when it is not blank. Import runs the other way:
 * it unzips into the same scratch folder, reads DeviceCount from ProjectInfo.ini and rebuilds each
 * device from its Par.spar and DeviceInfo.ini. Failures are caught, recorded in debugMsg and
 * reported as false.
 */
using System;
using System.Linq;
using Ionic.Zip;
using System.IO;

namespace ValvoRix
{
    public class SM_ProjectFile_Worker
    {
        #region debug
        /// <summary>
        /// Holds the text of the most recent failure from any method here. Each failing step
        /// overwrites it, and the public methods put it inside their own exception text before
        /// storing their own message.
        /// </summary>
        string debugMsg = string.Empty;
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        #region public function

        public bool ExportProjectFile(string filePath, SM_Project_Worker pPrj, string swVer)
        {
            // Export and import both use this scratch folder and clear it before they start, so
            // leftovers from an earlier run cannot end up in the archive or be read back as
            // devices.
            string tempPath = System.IO.Directory.GetCurrentDirectory() + "\\Project" + "\\temp";
            try
            {
                if (Directory.Exists(tempPath))
                {
                    DeleteFolderAll(tempPath);
                }
                Directory.CreateDirectory(tempPath);
                // ProjectInfo.ini goes in first. Its DeviceCount key is the only thing import uses
                // to decide how many Dev folders to read.
                if (!ExportProjectFile_V0001(tempPath + "\\ProjectInfo.ini", swVer, pPrj))
                    throw new Exception("Export Project failed:" + GetDebugMsg());
                for (int devIdx = 0; devIdx < pPrj.devList.Count; devIdx++)
                {
                    // Folder names count from 1 (device index 0 goes to Dev1) to match the import
                    // loop, which runs from 1 to DeviceCount. The error messages below show the
                    // 0-based index.
                    string tempfilePath = tempPath + "\\Dev" + (devIdx + 1);
                    Directory.CreateDirectory(tempfilePath);
                    if (!ExportDeviceFile_V0002(tempfilePath + "\\DeviceInfo.ini", swVer, pPrj.devList[devIdx]))
                        throw new Exception("Export Device " + devIdx + "-" + pPrj.devList[devIdx].GetDeviceName() + "failed:" + GetDebugMsg());
                    SM_ParaFile_Worker pWorker = new SM_ParaFile_Worker();
                    // A device that has ever had its parameters uploaded is saved with its ONLINE
                    // parameter values. Otherwise its SETTING values are saved. Both cases write
                    // the same Par.spar path.
                    if (pPrj.devList[devIdx].ParaWorker.IsEverUploadPara)
                    {
                        if (!pWorker.Export_File_As_Spar(tempfilePath + "\\Par.spar", pPrj.devList[devIdx], swVer, PAR_SURCE_TYPE.ONLINE))
                            throw new Exception("Expoert Device " + devIdx + "-" + pPrj.devList[devIdx].GetDeviceName() + "failed:" + GetDebugMsg());
                    }
                    else
                    {
                        if (!pWorker.Export_File_As_Spar(tempfilePath + "\\Par.spar", pPrj.devList[devIdx], swVer, PAR_SURCE_TYPE.SETTING))
                            throw new Exception("Expoert Device " + devIdx + "-" + pPrj.devList[devIdx].GetDeviceName() + "failed:" + GetDebugMsg());
                    }
                }
                FileInfo pfile = new FileInfo(filePath);
                if (pfile.Exists)
                {
                    pfile.Delete();
                }
                // The archive holds the whole scratch folder. A blank or whitespace-only project
                // password produces an archive with no password.
                if (!CompressionFile(tempPath, filePath, pPrj.projectPassword))
                    throw new Exception("Generate project file failed:" + GetDebugMsg());
                DeleteFolderAll(tempPath);
                return true;
            }
            catch (Exception ex)
            {
                // On any failure the partly built scratch folder is removed as well. The output
                // file may already have been deleted by then.
                debugMsg = "::ExportProjectFile() : " + ex.Message;
                DeleteFolderAll(tempPath);
            }
            return false;
        }

        /// <summary>
        /// Returns the zip library's verdict on the password. Any exception during the check also
        /// gives false with its message recorded, so false can mean a wrong password or a file that
        /// could not be checked.
        /// </summary>
        public bool CheckProjectPassword(string filePath, string pwd)
        {
            try
            {
                return ZipFile.CheckZipPassword(filePath, pwd);

            }
            catch (Exception ex)
            {
                debugMsg = "::CheckProjectPassword() : " + ex.Message;
            }
            return false;
        }

        public bool ImportProjectFile(string filePath, out SM_Project_Worker pPrj, string filePwd)
        {
            // The out parameter must be assigned before anything can throw. On failure it is reset
            // to null at the end, so callers get either a complete project or null.
            pPrj = new SM_Project_Worker();
            string tempPath = System.IO.Directory.GetCurrentDirectory() + "\\Project" + "\\temp";
            try
            {
                if (Directory.Exists(tempPath))
                {
                    DeleteFolderAll(tempPath);
                }
                Directory.CreateDirectory(tempPath);
                if (!DeCompressionFile(tempPath, filePath, filePwd))
                    throw new Exception("Parse project file failed:" + GetDebugMsg());
                string ProjectInfoFilePath = tempPath + "\\ProjectInfo.ini";
                // A missing ProjectInfo.ini means the archive does not have the layout that export
                // produces, so the import stops here.
                if (!File.Exists(ProjectInfoFilePath))
                    throw new Exception("File corruption. Unable to parse project information");
                IniLoader fileHandler = new IniLoader(ProjectInfoFilePath);
                string secName;
                secName = "ProjectInfo";
                pPrj.ProjectName = fileHandler.ReadString(secName, "ProjectName", "");
                // DeviceCount defaults to 0. If the key is missing, the loop is skipped and the
                // import succeeds with a project that has no devices.
                int targetDevCount = fileHandler.ReadInteger(secName, "DeviceCount", 0);
                for (int devIdx = 1; devIdx <= targetDevCount; devIdx++)
                {
                    string tempPath_Dev = tempPath + "\\Dev" + devIdx;
                    SM_ParaFile_Worker pWorker = new SM_ParaFile_Worker();
                    string modelName, modelCfgVer;
                    // The model name and configuration version come from Par.spar first because
                    // SM_Device needs them in its constructor, before any parameters can be loaded
                    // into it.
                    if (!pWorker.GetModelNameCfgVer(tempPath_Dev + "\\Par.spar", out modelName, out modelCfgVer))
                        throw new Exception("Expoert Device " + devIdx + " failed:" + GetDebugMsg());
                    SM_Device tempDev = new SM_Device(modelName, modelCfgVer);
                    // Parameters are loaded before DeviceInfo.ini is read. The name, model and
                    // configuration values from DeviceInfo.ini are therefore applied on top of a
                    // fully built device.
                    if (!pWorker.Import_Spar_File(tempPath_Dev + "\\Par.spar", ref tempDev))
                        throw new Exception("Expoert Device " + devIdx + " failed:" + GetDebugMsg());
                    if (!ImportDeviceInfoFile(tempPath_Dev + "\\DeviceInfo.ini", ref tempDev))
                        throw new Exception("File corruption. Unable to parse device " + devIdx + " information.");
                    // Devices are added in folder order, so the device order of the exported
                    // project is kept.
                    if (!pPrj.Add_Device(tempDev))
                        throw new Exception("Load device " + devIdx + " failed :" + pPrj.GetDebugMsg());
                }
                if (Directory.Exists(tempPath))
                {
                    DeleteFolderAll(tempPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ImportProjectFile() : " + ex.Message;
            }
            if (Directory.Exists(tempPath))
            {
                DeleteFolderAll(tempPath);
            }
            // Devices already added during a failed import are dropped along with the project
            // object.
            pPrj = null;
            return false;
        }

        #endregion

        #region private function

        /// <summary>
        /// Deletes the folder's files, then each subfolder with its contents, then the folder
        /// itself. That last delete is non-recursive, so it only works once the first two steps
        /// have emptied the folder. A missing folder makes GetFiles throw, which gives false.
        /// </summary>
        private bool DeleteFolderAll(string folderPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(folderPath);
                foreach (FileInfo fi in dir.GetFiles())
                {
                    fi.Delete();
                }

                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    di.Delete(true);
                }
                Directory.Delete(folderPath);
                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::DeleteFolderAll() : " + ex.Message; 
            }
            return false;
        }

        /// <summary>
        /// filePath is the folder to pack and zipPath is the archive to write. If the folder does
        /// not exist, an archive with no entries is still saved and reported as success.
        /// </summary>
        public bool CompressionFile(string filePath, string zipPath, string password = "")
        {
            bool result = false;

            using (ZipFile zip = new ZipFile(zipPath))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        // set the password if not blank.
                        zip.Password = password;
                    }
                    if (Directory.Exists(filePath))
                    {
                        // one file per entry, nothing special.
                        zip.AddDirectory(filePath);
                    }
                    zip.Save();
                    zip.Dispose();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    debugMsg = "::CompressionFile() : " + ex.Message;
                }
                finally
                {
                    zip.Dispose();
                }
            }
            return result;
        }
        /// <summary>
        /// filePath is the destination folder and zipPath is the archive to read. The password is
        /// set only when it is not blank, so a blank password fails on an encrypted archive.
        /// </summary>
        public bool DeCompressionFile(string filePath, string zipPath, string password = "")
        {
            bool result = false;

            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(password))
                    {
                        // set the password if not blank.
                        zip.Password = password;
                    }
                    // The trailing separator matters for the prefix check below. With base
                    // C:\w\temp\, an entry named ..\temp2\a resolves to C:\w\temp2\a and is
                    // rejected. Without the separator, C:\w\temp would be a prefix of that path
                    // and the entry would pass.
                    string baseFullPath = Path.GetFullPath(filePath);
                    if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        baseFullPath += Path.DirectorySeparatorChar;
                    // Every entry is checked before ExtractAll runs. If any entry resolves outside
                    // the destination folder, nothing is extracted and the method returns false.
                    foreach (ZipEntry entry in zip)
                    {
                        string entryFullPath = Path.GetFullPath(Path.Combine(baseFullPath, entry.FileName));
                        if (!entryFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                            throw new Exception("Invalid entry path: " + entry.FileName);
                    }
                    zip.ExtractAll(filePath);
                    zip.Dispose();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    if(zip != null)
                        zip.Dispose();
                    debugMsg = "::DeCompressionFile() : " + ex.Message;
                }
            }
            return result;
        }

        private bool ExportDeviceFile_V0001(string filePath, string swVer, SM_Device pDev)
        {
            try
            {
                if (!(new System.IO.FileInfo(filePath)).Exists)
                {
                    File.Create(filePath).Close();
                }
                else
                {
                    FileStream pFile = new FileStream(filePath, FileMode.Truncate, FileAccess.ReadWrite);
                    pFile.Close();
                }
                IniLoader fileHandler = new IniLoader(filePath);
                string secName;
                secName = "FileInfo";
                fileHandler.WriteString(secName, "DeviceFileVersion", "V0001");
                fileHandler.WriteString(secName, "SoftwareVersion", swVer);
                secName = "DeviceInfo";
                fileHandler.WriteString(secName, "DeviceName", pDev.GetDeviceName());
                fileHandler.WriteString(secName, "ModelName", pDev.SelectedModelName);
                secName = "FunctionEnable";
                for (int i = 0; i < Enum.GetNames(typeof(SAFETY_FUNCTION)).Length - 1; i++)
                {
                    fileHandler.WriteInteger(secName, ((SAFETY_FUNCTION)i).ToString(),
                        pDev.ParaWorker.SafeParaGroupList[(int)GlobalDefine.TransTo_PARA_GROUP_FUNCTION((SAFETY_FUNCTION)i)].IsActivate ? 1 : 0);
                }
                fileHandler.UpdateFile();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportDeviceFile_V0001() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Writes a device's descriptive data in version V0002 INI form. ImportDeviceInfoFile
        /// selects the reader from the DeviceFileVersion key, so the version string and the key
        /// names must stay in step with ImportDeviceInfoFile_V0002.
        /// </summary>
        private bool ExportDeviceFile_V0002(string filePath, string swVer, SM_Device pDev)
        {
            try
            {
                // The file is created or truncated so it is empty before IniLoader opens it. As a
                // result, keys from an earlier file at this path cannot carry over.
                if (!(new System.IO.FileInfo(filePath)).Exists)
                {
                    File.Create(filePath).Close();
                }
                else
                {
                    FileStream pFile = new FileStream(filePath, FileMode.Truncate, FileAccess.ReadWrite);
                    pFile.Close();
                }
                IniLoader fileHandler = new IniLoader(filePath);
                string secName;
                secName = "FileInfo";
                fileHandler.WriteString(secName, "DeviceFileVersion", "V0002");
                fileHandler.WriteString(secName, "SoftwareVersion", swVer);
                secName = "DeviceInfo";
                fileHandler.WriteString(secName, "DeviceName", pDev.GetDeviceName());
                fileHandler.WriteString(secName, "ModelName", pDev.SelectedModelName);
                fileHandler.WriteString(secName, "FWver", pDev.FirmwareVersionStr);
                fileHandler.WriteString(secName, "Configuration", pDev.ConfigVerStr);
                // The enum is stored as its integer value. ImportDeviceInfoFile_V0002 casts that
                // integer back, so reordering DEC_CAL_METHOD would change how older files are
                // read.
                fileHandler.WriteInteger(secName, "DecCalMethod", (int)pDev.DecCalculateMethod);
                fileHandler.UpdateFile();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportDeviceFile_V0002() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Dispatches on the DeviceFileVersion key. A missing key or an unknown version throws an
        /// exception with an empty message, so only the method prefix ends up in debugMsg.
        /// </summary>
        private bool ImportDeviceInfoFile(string filePath, ref SM_Device pDev)
        {
            try
            {
                if (!(new System.IO.FileInfo(filePath)).Exists)
                {
                    throw new Exception(filePath + ": file not exist");
                }
                IniLoader fileHandler = new IniLoader(filePath);
                string secName;
                secName = "FileInfo";
                string deviceFilerVersion = fileHandler.ReadString(secName, "DeviceFileVersion", "");
                if (deviceFilerVersion == "V0001")
                    return ImportDeviceInfoFile_V0001(fileHandler, ref pDev);
                else if (deviceFilerVersion == "V0002")
                    return ImportDeviceInfoFile_V0002(fileHandler, ref pDev);
                else
                    throw new Exception();
            }
            catch (Exception ex)
            {
                debugMsg = "::ImportDeviceInfoFile_V0001() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Applies only the model name and device name. If either setter rejects its value, the
        /// device's own debug message becomes the failure text.
        /// </summary>
        private bool ImportDeviceInfoFile_V0001(IniLoader fileHandler, ref SM_Device pDev)
        {
            try
            {
                if (fileHandler == null)
                {
                    throw new Exception("fileHandler is null.");
                }
                string secName;

                secName = "DeviceInfo";
                if (!pDev.SetSelectedModelName(fileHandler.ReadString(secName, "ModelName", "")))
                {
                    throw new Exception(pDev.GetDebugMsg());
                }
                if (!pDev.SetDeviceName(fileHandler.ReadString(secName, "DeviceName", "")))
                {
                    throw new Exception(pDev.GetDebugMsg());
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ImportDeviceInfoFile_V0001() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Reads the V0002 layout. Compared with V0001, it also requires a non-blank Configuration
        /// value. A missing DecCalMethod key becomes enum value 0.
        /// </summary>
        private bool ImportDeviceInfoFile_V0002(IniLoader fileHandler, ref SM_Device pDev)
        {
            try
            {
                if (fileHandler == null)
                {
                    throw new Exception("fileHandler is null.");
                }
                string secName;
                secName = "DeviceInfo";
                if (!pDev.SetSelectedModelName(fileHandler.ReadString(secName, "ModelName", "")))
                {
                    throw new Exception(pDev.GetDebugMsg());
                }
                if (!pDev.SetDeviceName(fileHandler.ReadString(secName, "DeviceName", "")))
                {
                    throw new Exception(pDev.GetDebugMsg());
                }
                pDev.ConfigVerStr = fileHandler.ReadString(secName, "Configuration", "");
                if (pDev.ConfigVerStr == "") {
                    throw new Exception("Configuration filed is blank.");
                }
                pDev.DecCalculateMethod = (DEC_CAL_METHOD)fileHandler.ReadInteger(secName, "DecCalMethod", 0);
                // The unit selector is refreshed last, after the model name, configuration and
                // calculation method on the device have been set.
                pDev.ParaWorker.unitSelecter.UpdateUserUnit();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ImportDeviceInfoFile_V0002() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Writes ProjectInfo.ini, truncating or creating it first like the device writer does.
        /// ProjectName and DeviceCount sit in the ProjectInfo section, which ImportProjectFile
        /// reads. The FileInfo section records the format version and the software version.
        /// </summary>
        private bool ExportProjectFile_V0001(string filePath, string swVer, SM_Project_Worker pPrj)
        {
            try
            {
                if (!(new System.IO.FileInfo(filePath)).Exists)
                {
                    File.Create(filePath).Close();
                }
                else
                {
                    FileStream pFile = new FileStream(filePath, FileMode.Truncate, FileAccess.ReadWrite);
                    pFile.Close();
                }
                IniLoader fileHandler = new IniLoader(filePath);
                string secName;
                secName = "FileInfo";
                fileHandler.WriteString(secName, "ProjectFileVersion", "V0001");
                fileHandler.WriteString(secName, "SoftwareVersion", swVer);
                secName = "ProjectInfo";
                fileHandler.WriteString(secName, "ProjectName", pPrj.ProjectName);
                fileHandler.WriteInteger(secName, "DeviceCount", pPrj.devList.Count);
                fileHandler.UpdateFile();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportProjectFile_V0001() : " + ex.Message;
            }
            return false;
        }

        #endregion
    }
}
