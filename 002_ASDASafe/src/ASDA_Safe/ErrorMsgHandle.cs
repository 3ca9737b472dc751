/*
 * Turns a device's error state into text for the user: a description of the error and a suggested
 * way to handle it. GetDevErrMessage chooses between the parameter-error text and the
 * communication-error text using IsCommError. GetDevCommErrMessage and GetDevErrHandleMessage
 * check sources in the same order: forward error, then network data error, then MCU A, then MCU B.
 * Only the first source that is not NO_ERROR is reported. All text comes from
 * GlobalVar.LoadMessage, so a missing resource falls back to the built-in English text or to the
 * lookup key itself.
 */
using ValvoRix;
using ASDA_Safe;
using System;

namespace ASDA_Safe
{
    public static class ErrorMsgHandle
    {
        /// <summary>
        /// Compared with MCU_A/MCU_B_ExceptionCode only when that MCU reports MCU_REG_ERROR.
        /// </summary>
        public const Int16 SON_Protection = 9;
        public const Int16 Download_Failed = 98;

        public static string GetDevErrMessage(SM_Device pDev)
        {
            if (pDev == null)
            {
                return string.Empty;
            }

            if (!pDev.IsCommError)
            {
                return ErrorMsgHandle.GetDevParaErrMsg(pDev);
            }
            else
            {
                return ErrorMsgHandle.GetDevCommErrMessage(pDev);
            }
        }

        /// <summary>
        /// Returns advice that follows the same priority as GetDevCommErrMessage, so the advice
        /// matches the description shown with it. A parameter error (IsCommError false) always gets
        /// the noise-check advice. A communication error where every checked field is NO_ERROR
        /// returns an empty string.
        /// </summary>
        public static string GetDevErrHandleMessage(SM_Device pDev)
        {
            string errorMsg = string.Empty;

            if (pDev == null)
            {
                return string.Empty;
            }

            if (!pDev.IsCommError)
            {
                errorMsg = GlobalVar.LoadMessage("msgNoiseHandle", "Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle", "After checking that there are no abnormalities, download the parameters again.");
            }
            else
            {
                if (pDev.Comm.ForwordErrorCode != FORWARD_ERROR.NO_ERROR)
                {
                    // This depends on the enum's numeric order: forward codes below
                    // REC_TIMEOUT_OCCUR get connection advice, and REC_TIMEOUT_OCCUR or higher get
                    // noise advice.
                    if (pDev.Comm.ForwordErrorCode < FORWARD_ERROR.REC_TIMEOUT_OCCUR)
                    {
                        errorMsg = GlobalVar.LoadMessage("msgConnectAbnormalHandle","Please check whether the connection is abnormal.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                    }
                    else
                    {
                        errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                    }
                }
                else if (pDev.ParaWorker.packageHandler.Network_Error != NETWORK_DATA_ERROR.NO_ERROR)
                {
                    errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                }
                else if (pDev.ParaWorker.packageHandler.MCU_A_Error != SAFETY_DATA_ERROR.NO_ERROR)
                {
                    // For a register error, the exception code picks the advice: 9 asks for servo
                    // off, 98 asks to download again, and any other code gets noise advice. Other
                    // MCU A error kinds also get noise advice.
                    if (pDev.ParaWorker.packageHandler.MCU_A_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR)
                    {
                        if (pDev.ParaWorker.packageHandler.MCU_A_ExceptionCode == SON_Protection)
                        {
                            errorMsg = GlobalVar.LoadMessage("msgServoOffHandle","Please servo off, then download the parameters again.");
                        }
                        else if (pDev.ParaWorker.packageHandler.MCU_A_ExceptionCode == Download_Failed)
                        {
                            errorMsg = GlobalVar.LoadMessage("msgDownloadHandle","Please download the parameters again.");
                        }
                        else
                        {
                            errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                        }
                    }
                    else
                    {
                        errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                    }
                }
                else if (pDev.ParaWorker.packageHandler.MCU_B_Error != SAFETY_DATA_ERROR.NO_ERROR)
                {
                    if (pDev.ParaWorker.packageHandler.MCU_B_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR)
                    {
                        if (pDev.ParaWorker.packageHandler.MCU_B_ExceptionCode == SON_Protection)
                        {
                            errorMsg = GlobalVar.LoadMessage("msgServoOffHandle","Please servo off, then download the parameters again.");
                        }
                        else if (pDev.ParaWorker.packageHandler.MCU_B_ExceptionCode == Download_Failed)
                        {
                            errorMsg = GlobalVar.LoadMessage("msgDownloadHandle","Please download the parameters again.");
                        }
                        else
                        {
                            errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                        }
                    }
                    else
                    {
                        errorMsg = GlobalVar.LoadMessage("msgNoiseHandle","Please check whether there is any noise interference in the environment.") + "\n" + GlobalVar.LoadMessage("msgNoAbnormalDownloadHandle","After checking that there are no abnormalities, download the parameters again.");
                    }
                }
            }

            return errorMsg;
        }

        /// <summary>
        /// Builds each key from the enum's numeric value and uses the same string as the fallback.
        /// For example, a forward code whose value is 5 looks up "FORWARD_ERROR.5" and shows that
        /// key as-is if no resource defines it.
        /// </summary>
        public static string GetDevCommErrMessage(SM_Device pDev)
        {
            string errorMsg = string.Empty;

            if (pDev == null)
            {
                return errorMsg;
            }

            if (pDev.Comm.ForwordErrorCode != FORWARD_ERROR.NO_ERROR)
            {
                if (pDev.Comm.ForwordErrorCode == FORWARD_ERROR.MODBUS_RESP_ERROR)
                {
                    // For a Modbus response error, the ModbusErrorCode text is added in brackets
                    // after the message, as in "<message>:[<code>]".
                    errorMsg = GlobalVar.LoadMessage("FORWARD_ERROR." + ((int)pDev.Comm.ForwordErrorCode).ToString(), "FORWARD_ERROR." + ((int)pDev.Comm.ForwordErrorCode).ToString()) + ":[" + pDev.Comm.ModbusErrorCode.ToString() + "]";
                }
                else
                {
                    errorMsg = GlobalVar.LoadMessage("FORWARD_ERROR." + ((int)pDev.Comm.ForwordErrorCode).ToString(), "FORWARD_ERROR." + ((int)pDev.Comm.ForwordErrorCode).ToString()
                   );
                }
            }
            else if (pDev.ParaWorker.packageHandler.Network_Error != NETWORK_DATA_ERROR.NO_ERROR)
            {
                errorMsg = GlobalVar.LoadMessage("NETWORK_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.Network_Error).ToString(), "NETWORK_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.Network_Error).ToString()
                    );
            }
            else if (pDev.ParaWorker.packageHandler.MCU_A_Error != SAFETY_DATA_ERROR.NO_ERROR)
            {
                // Servo-on protection (register error with exception code 9) gets a fixed message
                // in place of the generic key. Other register errors add the exception code in
                // brackets, and non-register errors show the key text alone.
                if ((pDev.ParaWorker.packageHandler.MCU_A_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR) && (pDev.ParaWorker.packageHandler.MCU_A_ExceptionCode == SON_Protection))
                {
                    errorMsg = GlobalVar.LoadMessage("msgServoOnProtect", "Cannot download parameters when servo on.");
                }
                else if (pDev.ParaWorker.packageHandler.MCU_A_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR)
                {
                    errorMsg = GlobalVar.LoadMessage("SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_A_Error).ToString(), "SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_A_Error).ToString())
                     + ":[" + pDev.ParaWorker.packageHandler.MCU_A_ExceptionCode.ToString() + "]";
                }
                else
                {
                    errorMsg = GlobalVar.LoadMessage("SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_A_Error).ToString(), "SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_A_Error).ToString()
                       );
                }

            }
            else if (pDev.ParaWorker.packageHandler.MCU_B_Error != SAFETY_DATA_ERROR.NO_ERROR)
            {
                // Same handling as MCU A, reached only when MCU A reports NO_ERROR.
                if ((pDev.ParaWorker.packageHandler.MCU_B_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR) && (pDev.ParaWorker.packageHandler.MCU_B_ExceptionCode == SON_Protection))
                {
                    errorMsg = GlobalVar.LoadMessage("msgServoOnProtect", "Cannot download parameters when servo on.");
                }
                else if (pDev.ParaWorker.packageHandler.MCU_B_Error == SAFETY_DATA_ERROR.MCU_REG_ERROR)
                {
                    errorMsg = GlobalVar.LoadMessage("SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_B_Error).ToString(), "SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_B_Error).ToString())
                     + ":[" + pDev.ParaWorker.packageHandler.MCU_B_ExceptionCode.ToString() + "]";
                }
                else
                {
                    errorMsg = GlobalVar.LoadMessage("SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_B_Error).ToString(), "SAFETY_DATA_ERROR." + ((int)pDev.ParaWorker.packageHandler.MCU_B_Error).ToString()
                       );
                }
            }

            // Stays empty when every checked source is NO_ERROR.
            return errorMsg;
        }

        public static string GetDevParaErrMsg(SM_Device pDev)
        {
            if (pDev == null)
            {
                return string.Empty;
            }

            // The key comes from the numeric value of ParaWorker.ParaError, in the form
            // "PARA_ERROR.<n>", with the key itself as the fallback.
            return GlobalVar.LoadMessage("PARA_ERROR." + ((int)pDev.ParaWorker.ParaError).ToString(), "PARA_ERROR." + ((int)pDev.ParaWorker.ParaError).ToString());

        }

    }
}
