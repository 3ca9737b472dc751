/*
 * Keeps a project's name, optional password and ordered list of devices. It also offers device
 * add, remove and release, plus a side-by-side listing of device names against another project.
 * Methods catch their own exceptions, return false and leave the reason in debugMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvoRix
{
    public class SM_Project_Worker
    {
        #region debug
        string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        #region public variable
        /// <summary>
        /// An empty string means no password. The export passes this value to the zip step, which
        /// skips encryption only for blank text.
        /// </summary>
        public string projectPassword = "";
        public bool hasPassword
        {
            get
            {
                return projectPassword.Length > 0;
            }
        }
        #endregion
        #region main function

        public List<SM_Device> devList = new List<SM_Device>();
        public string ProjectName;
        public SM_Project_Worker()
        {
            ProjectName = GetDefaultProjectName();
        }

        /// <summary>
        /// Releases every device before emptying the list. If a release throws, the remaining
        /// devices are neither released nor removed, and the method returns false.
        /// </summary>
        public bool ReleaseProject()
        {
            try
            {
                for (int i = 0; i < devList.Count; i++)
                {
                    devList[i].ReleaseDevice();
                }
                devList.Clear();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ReleaseProject() : " + ex.Message;
            }
            return false;
        }

        #endregion
        #region private function

        private string GetDefaultProjectName()
        {
            return "Project";
        }

        /// <summary>
        /// A null device is skipped, yet the call still reports success.
        /// </summary>
        public bool Add_Device(SM_Device addedDevice)
        {
            try
            {
                if (addedDevice != null)
                {
                    devList.Add(addedDevice);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Add_Device() : " + ex.Message;
            }
            return false;
        }

        public bool Delete_Device(SM_Device deletedDevice)
        {
            try
            {
                if (deletedDevice != null)
                {
                    devList.Remove(deletedDevice);
                }
                deletedDevice.ReleaseDevice();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Delete_Device() : " + ex.Message;
            }
            return false;
        }
        
        #endregion

        #region For project Compare

        /// <summary>
        /// Builds comma-separated rows of the form label, this value, target value. The device rows
        /// run to the longer list's length, with empty cells where one side has no device. For
        /// example, two devices here against one in the target gives the rows "Device [1],A,X" and
        /// "Device [2],B,".
        /// </summary>
        public bool CompareProjectWorkerWith(SM_Project_Worker pTarget, ref List<string> differenceList)
        {
            try
            {
                differenceList.Clear();
                differenceList.Add("Project Name :, " + ProjectName + "," + pTarget.ProjectName);
                for (int i = 0; i < Math.Max(devList.Count, pTarget.devList.Count); i++)
                {
                    string tempDifferenceStr = "Device [" + (i + 1) + "],";
                    tempDifferenceStr += devList.Count > i ? (devList[i].GetDeviceName() + ",") : ",";
                    tempDifferenceStr += pTarget.devList.Count > i ? (pTarget.devList[i].GetDeviceName()) : "";
                    differenceList.Add(tempDifferenceStr);
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::CompareProjectWorkerWith() : " + ex.Message;
            }
            return false;
        }

        #endregion
    }
}
