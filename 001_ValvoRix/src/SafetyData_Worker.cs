/*
 * Builds and checks fixed-size frames exchanged with a safety controller that has two MCUs, A and
 * B. Each request wraps one function code and payload in two 73-byte safety frames, one addressed
 * to each MCU, and joins them into one 151-byte network frame with an identifier, a length and a
 * CRC. The decoders take a 151-byte reply and check the network header and CRC. They split it into
 * the two safety frames and check each frame's IDs, sequence number, length, CRC and function
 * code, including the exception form. They then compare or extract the payload. State is shared
 * across calls: a build stores a fresh sequence number, and the next decode expects that same
 * number in the reply, so each decode must follow its matching build with no other build in
 * between. The error properties are reset at the start of every decode and describe only the
 * latest one.
 */
using System;

namespace ValvoRix
{
    /// <summary>
    /// Every build and every decode overwrites the sequence number and error fields. If two
    /// exchanges are interleaved on one instance, the second build replaces the sequence number
    /// that the first reply is checked against.
    /// </summary>
    public class SafetyData_Worker
    {

        /// <summary>
        /// Overwritten by each failing check and each failing decode. Every prefix begins with
        /// "::", so GetDebugMsg yields text such as "SafetyData_Worker::Decode_FwUpdateRx() :
        /// reason".
        /// </summary>
        private string debugMsg = String.Empty;
        /// <summary>
        /// Set only when Check_Network_Data_Header_CRC fails. ClearError does not reset it, so it
        /// keeps the last network error text even after later successful decodes.
        /// </summary>
        private string errMsg = String.Empty;
        /// <summary>
        /// Called once in every request builder. It must be assigned before any Get_*_NetworkData
        /// call; a null delegate makes that call throw NullReferenceException.
        /// </summary>
        public GetSequenceID_Method getNewSequenceID_Func;
        /// <summary>
        /// Written into byte 2 of both outgoing safety frames, and later compared with byte 2 of
        /// both reply frames by Check_Safety_Data_Header_CRC.
        /// </summary>
        byte sequenceID;
        

        /// <summary>
        /// MCU A's safety frame starts right after the 3-byte network header; MCU B's frame follows
        /// at 3 + 73 = 76.
        /// </summary>
        public const int SAFETY_DATA_START_INDEX = 3;

        /// <summary>
        /// Written as byte 0 of every built network frame, and required as byte 0 of every received
        /// one.
        /// </summary>
        public const byte DATA_IDENTIFER = 0x55;

        /// <summary>
        /// The payload follows the five header bytes of a safety frame: source, destination,
        /// sequence number, length and function code.
        /// </summary>
        public const int SAFETY_PAYLOAD_START_INDEX = 5;

        /// <summary>
        /// Used as the source ID in outgoing safety frames and required as the destination ID in
        /// reply frames. The two MCU IDs take the opposite roles.
        /// </summary>
        public const byte AMIC_ID = 0xF0;
        public const byte MCU_A_ID = 0xF2;
        public const byte MCU_B_ID = 0xF3;

        /// <summary>
        /// Function codes sit at byte 4 of a safety frame. A normal reply repeats the request's
        /// code.
        /// </summary>
        public const byte DOWNLOAD_IMAGE_CODE = 0x5D;
        public const byte SAVING_REQUEST_CODE = 0x55;
        public const byte READ_N_REGISTER_CODE = 0x5A;
        public const byte FW_UPDATE_CODE = 0x5F;

        /// <summary>
        /// An exception reply sets the high bit of the function code. For example, 0x5D becomes
        /// 0x5D + 0x80 = 0xDD.
        /// </summary>
        public const byte EXCEPTION_SHIFT = 0x80;

        public const byte DOWNLOAD_IMAGE_CODE_Excp = DOWNLOAD_IMAGE_CODE + EXCEPTION_SHIFT;
        public const byte SAVING_REQUEST_CODE_Excp = SAVING_REQUEST_CODE + EXCEPTION_SHIFT;
        public const byte READ_N_REGISTER_CODE_Excp = READ_N_REGISTER_CODE + EXCEPTION_SHIFT;
        public const byte FW_UPDATE_CODE_Excp = FW_UPDATE_CODE + EXCEPTION_SHIFT;
        

        /// <summary>
        /// A network frame is 3 header bytes, then two safety frames, then a 2-byte CRC: 3 + 73 +
        /// 73 + 2 = 151.
        /// </summary>
        public const int NETWORK_DATA_HEADER_LEN = 3;
        public const int SAFETY_DATA_HEADER_LEN = 5;
        public const int CRC_LEN = 2;

        public const int NETWORK_DATA_LEN = 151;

        public const int SAFETY_DATA_LEN = 73;

        /// <summary>
        /// This is 73 - 5 - 2 = 66 payload bytes per safety frame.
        /// </summary>
        public const int PAYLOAD_LEN = SAFETY_DATA_LEN - SAFETY_DATA_HEADER_LEN - CRC_LEN;

        public const int MAX_NUM_READ_N_INWORD = 10;




        #region  Network Data Error
        /// <summary>
        /// Set through the out parameter of Check_Network_Data_Header_CRC during
        /// Is_Rx_NetworkData_FormatCorrect.
        /// </summary>
        NETWORK_DATA_ERROR _network_Error;

        public NETWORK_DATA_ERROR Network_Error { get { return _network_Error; } }
        #endregion




        #region Safety Data Error
        /// <summary>
        /// Set by the header checks or by the decode steps. MCU B's value stays NONE when MCU A
        /// fails first, because B is checked after A.
        /// </summary>
        SAFETY_DATA_ERROR _mcu_A_Error;
        SAFETY_DATA_ERROR _mcu_B_Error;

        public SAFETY_DATA_ERROR MCU_A_Error { get { return _mcu_A_Error; } }
        public SAFETY_DATA_ERROR MCU_B_Error { get { return _mcu_B_Error; } }

        /// <summary>
        /// Filled only when a reply carries the exception form of the expected function code. It is
        /// taken from payload bytes 5 and 6.
        /// </summary>
        short _mcu_A_ExceptionCode;
        short _mcu_B_ExceptionCode;

        public short MCU_A_ExceptionCode { get { return _mcu_A_ExceptionCode; } }
        public short MCU_B_ExceptionCode { get { return _mcu_B_ExceptionCode; } }
        #endregion


        /// <summary>
        /// Called at the start of each Decode_* method. It does not touch debugMsg, errMsg or
        /// sequenceID.
        /// </summary>
        void ClearError()
        {
            _network_Error = NETWORK_DATA_ERROR.NONE;
            _mcu_A_Error = SAFETY_DATA_ERROR.NONE;
            _mcu_B_Error = SAFETY_DATA_ERROR.NONE;
            _mcu_A_ExceptionCode = 0;
            _mcu_B_ExceptionCode = 0;
        }

        /// <summary>
        /// Prefixes the runtime type name, so subclasses report under their own name.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        public string GetErrMsg()
        {
            return errMsg;
        }



        /// <summary>
        /// Download Register Data (ex : ParameterImage) : Source > Safety
        /// call this function to get the download image network data for write to safety controller
        /// </summary>
        /// <param name="groupAddrese"></param>
        /// <param name="parameterImage"></param>
        /// <returns></returns>
        public byte[] Get_DownloadImage_NetworkData(int groupAddrese, byte[] parameterImage)
        {
            // Payload layout: bytes 0-1 hold the group address (high byte first), bytes 2-65 hold
            // the image, and unused bytes stay 0.
            byte[] safetyPayLoadData = new byte[PAYLOAD_LEN];

            for (int i = 0; i < safetyPayLoadData.Length; i++)
                safetyPayLoadData[i] = 0;

            //set payload data
            safetyPayLoadData[0] = (byte)((groupAddrese & 0xFF00) >> 8);
            // Only the low 16 bits of groupAddrese are sent, high byte first. 0x1234 gives 0x12
            // then 0x34, and 0x12345 gives 0x23 then 0x45.
            safetyPayLoadData[1] = (byte)(groupAddrese & 0xFF);

            // The image can hold at most 64 bytes (66 - 2); a longer one makes BlockCopy throw
            // ArgumentException, and a null one throws too. A shorter image leaves the trailing
            // payload bytes at 0.
            System.Buffer.BlockCopy(parameterImage, 0, safetyPayLoadData, 2, parameterImage.Length);
           
            // One new sequence number is taken before both frames are built, so MCU A and MCU B
            // carry the same value, and both replies are checked against it.
            sequenceID = getNewSequenceID_Func();

            // Both MCUs receive an identical payload; only the destination ID in byte 1 differs.
            byte[] mcuA_data = Build_SafetyData(MCU_A_ID, DOWNLOAD_IMAGE_CODE, safetyPayLoadData);
            byte[] mcuB_data = Build_SafetyData(MCU_B_ID, DOWNLOAD_IMAGE_CODE, safetyPayLoadData);

            // The result is always 151 bytes: 3 + 73 + 73 + 2.
            return Build_NetworkData(mcuA_data, mcuB_data);
        }



        /// <summary>
        /// Saving Register Data on specific group adderess : Source > Safety
        /// call this function to get the saving network data for write to safety controller
        /// </summary>
        /// <param name="groupAddrese"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public byte[] Get_SavingRequest_NetworkData(int groupAddrese, SAVING_CMD cmd)
        {
            byte[] safetyPayLoadData = new byte[PAYLOAD_LEN];

            for (int i = 0; i < safetyPayLoadData.Length; i++)
                safetyPayLoadData[i] = 0;

            //set payload data
            safetyPayLoadData[0] = (byte)((groupAddrese & 0xFF00) >> 8);
            safetyPayLoadData[1] = (byte)(groupAddrese & 0xFF);
            // Any command other than ACCEPT is encoded as 0.
            safetyPayLoadData[2] = (byte)(cmd == SAVING_CMD.ACCEPT ? 1 : 0);

            sequenceID = getNewSequenceID_Func();

            byte[] mcuA_data = Build_SafetyData(MCU_A_ID, SAVING_REQUEST_CODE, safetyPayLoadData);
            byte[] mcuB_data = Build_SafetyData(MCU_B_ID, SAVING_REQUEST_CODE, safetyPayLoadData);

            // Same sequence-number and framing rules as the download request.
            return Build_NetworkData(mcuA_data, mcuB_data);
        }



        /// <summary>
        /// Read Register Data on specific group adderss (only read 16 Registers ,each Register = 4 byte ) : 
        /// Source > Safety
        ///call this function to get the reading network data for write to safety controller
        /// </summary>
        /// <param name="groupAddrese"></param>
        /// <returns></returns>
        public byte[] Get_ReadGroup_NetworkData(int groupAddrese)
        {
            // The payload carries only the address in bytes 0-1; the reply fills the rest with
            // register values.
            byte[] safetyPayLoadData = new byte[PAYLOAD_LEN];

            for (int i = 0; i < safetyPayLoadData.Length; i++)
                safetyPayLoadData[i] = 0;

            //set payload data
            safetyPayLoadData[0] = (byte)((groupAddrese & 0xFF00) >> 8);
            safetyPayLoadData[1] = (byte)(groupAddrese & 0xFF);
            // Decode_ReadRegister_Rx must be called for this reply before another request is
            // built, or its sequence check fails.
            sequenceID = getNewSequenceID_Func();
            byte[] mcuA_data = Build_SafetyData(MCU_A_ID, READ_N_REGISTER_CODE, safetyPayLoadData);
            byte[] mcuB_data = Build_SafetyData(MCU_B_ID, READ_N_REGISTER_CODE, safetyPayLoadData);
            return Build_NetworkData(mcuA_data, mcuB_data);
        }


        /// <summary>
        /// FW update compare image Flag (flag place at high byte, low byte reserved ) : Source > Safety
        ///call this function to get the reading network data for write to safety controller
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="mcuA_dataArr"></param>
        /// <param name="mcuB_dataArr"></param>
        /// <returns></returns>
        public byte[] Get_FW_Update_NetworkData(UPDATE_CMD_FLAG cmd, byte[] mcuA_dataArr = null, byte[] mcuB_dataArr = null)
        {

            // Each MCU gets its own payload here, because the two MCUs can receive different
            // update data.
            byte[] safetyPayLoadData_A = new byte[PAYLOAD_LEN];
            byte[] safetyPayLoadData_B = new byte[PAYLOAD_LEN];


            for (int i = 0; i < safetyPayLoadData_A.Length; i++)
                safetyPayLoadData_A[i] = 0;

            // The cast keeps only the low 8 bits of the enum value as byte 0 of each payload.
            safetyPayLoadData_A[0] = (byte)cmd;

            safetyPayLoadData_B[0] = (byte)cmd;

            //FW update data : Source > Safety
            if (cmd == UPDATE_CMD_FLAG.DATA || cmd == UPDATE_CMD_FLAG.EOF)
            {
                // Only DATA and EOF carry data. For other commands, bytes 1-65 stay 0. Data starts
                // at byte 1, so at most 65 bytes fit. A 40-byte array fills bytes 1-40, and the
                // loop sets bytes 41-65 to 0xFF.
                if (mcuA_dataArr != null)
                {
                    System.Buffer.BlockCopy(mcuA_dataArr, 0, safetyPayLoadData_A, 1, mcuA_dataArr.Length);
                    // The start index is Length + 1 because the data begins at byte 1. If the
                    // array already fills all 65 bytes, the loop does nothing.
                    for (int i = mcuA_dataArr.Length + 1; i < PAYLOAD_LEN; i++)
                    {
                        safetyPayLoadData_A[i] = 0xFF;
                    }
                }
                else
                {
                    // With no data, every byte after the command flag is padding.
                    for (int i = 1; i < PAYLOAD_LEN; i++)
                    {
                        safetyPayLoadData_A[i] = 0xFF;
                    }
                }

                // MCU B is handled independently, so its data may differ from MCU A's in length
                // and content.
                if (mcuB_dataArr != null)
                {
                    System.Buffer.BlockCopy(mcuB_dataArr, 0, safetyPayLoadData_B, 1, mcuB_dataArr.Length);
                    for (int i = mcuB_dataArr.Length + 1; i < PAYLOAD_LEN; i++)
                    {
                        safetyPayLoadData_B[i] = 0xFF;
                    }
                }
                else
                {
                    for (int i = 1; i < PAYLOAD_LEN; i++)
                    {
                        safetyPayLoadData_B[i] = 0xFF;
                    }
                }
            }

            // As in the other builders, the sequence number is set before either frame is built.
            sequenceID = getNewSequenceID_Func();

            byte[] mcuA_data = Build_SafetyData(MCU_A_ID, FW_UPDATE_CODE, safetyPayLoadData_A);
            byte[] mcuB_data = Build_SafetyData(MCU_B_ID, FW_UPDATE_CODE, safetyPayLoadData_B);
            return Build_NetworkData(mcuA_data, mcuB_data);

        }




        /// <summary>
        /// Is received network data correct format
        /// </summary>
        /// <param name="rx_data"></param>
        /// <returns></returns>
        public Boolean Is_Rx_NetworkData_FormatCorrect(byte[] rx_data)
        {
            try
            {
                // Only an exact 151-byte array is accepted. A null array throws
                // NullReferenceException here, which the catch turns into false.
                if (rx_data.Length != NETWORK_DATA_LEN)
                {
                    throw new Exception("Network Data Length not match.(" +
                        NETWORK_DATA_LEN.ToString() + " byte)");
                }

                // The network error field is written directly. On failure the thrown text already
                // includes the class name and the inner reason.
                if (!Check_Network_Data_Header_CRC(rx_data, out _network_Error))
                {
                    throw new Exception(GetDebugMsg());
                }

                // Both halves are copied out so each can be checked as a standalone 73-byte safety
                // frame with its own CRC.
                byte[] mcuA_RxData = new byte[SAFETY_DATA_LEN];
                byte[] mcuB_RxData = new byte[SAFETY_DATA_LEN];

                System.Buffer.BlockCopy(rx_data, SAFETY_DATA_START_INDEX, mcuA_RxData, 0, SAFETY_DATA_LEN);
                System.Buffer.BlockCopy(rx_data, SAFETY_DATA_START_INDEX + SAFETY_DATA_LEN, mcuB_RxData, 0, SAFETY_DATA_LEN);

                // The replying MCU must be the source. MCU A is checked first, and if it fails,
                // MCU B is never checked.
                if (!Check_Safety_Data_Header_CRC(mcuA_RxData, MCU_A_ID, out _mcu_A_Error))
                {
                    throw new Exception("Check MCU_A Safety Data failed: " + debugMsg);
                }

                if (!Check_Safety_Data_Header_CRC(mcuB_RxData, MCU_B_ID, out _mcu_B_Error))
                {
                    throw new Exception("Check MCU_B Safety Data failed: " + debugMsg);
                }

                return true;

            }
            catch (Exception ex)
            {
                // The prefix replaces any inner debugMsg, so the inner reason survives only
                // through ex.Message.
                debugMsg = "::Is_Rx_Format_Correct() : " + ex.Message;
            }

            return false;

        }

        /// <summary>
        /// Check header and Cyclic Redundancy Check
        /// </summary>
        /// <param name="network_data"></param>
        /// <param name="networkError"></param>
        /// <returns></returns>
        public Boolean Check_Network_Data_Header_CRC(byte[] network_data, out NETWORK_DATA_ERROR networkError)
        {
            // This is set before any check. An array shorter than 3 bytes throws
            // IndexOutOfRangeException, and the method returns false while networkError stays
            // NONE.
            networkError = NETWORK_DATA_ERROR.NONE;
            try
            {
                if (network_data[0] != DATA_IDENTIFER)
                {
                    networkError = NETWORK_DATA_ERROR.ID_Error;
                    throw new Exception("Data Identifer Not match.");
                }

                // The length field is big-endian and must equal the frame size minus the CRC. For
                // a 151-byte frame that is 149 (0x00 0x95), which is what Build_NetworkData
                // writes.
                int len = (network_data[1] << 8) + network_data[2];

                if (network_data.Length - CRC_LEN != len)
                {
                    networkError = NETWORK_DATA_ERROR.Size_Error;
                    throw new Exception("Data Size Not match.");
                }

                // The CRC covers bytes 0-148 and is read from bytes 149-150.
                if (!Check_CRC(network_data, network_data.Length - CRC_LEN))
                {
                    networkError = NETWORK_DATA_ERROR.CRC_Error;
                    throw new Exception("CRC check failed.");
                }


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Check_Network_Data_Header_CRC() : " + ex.Message;
                // Among the shown methods, only this one sets errMsg.
                errMsg = ex.Message;
                return false;
            }
        }



        /// <summary>
        /// Check header and CRC
        /// </summary>
        /// <param name="safety_data"></param>
        /// <param name="sourceID"></param>
        /// <param name="mcuError"></param>
        /// <returns></returns>
        public Boolean Check_Safety_Data_Header_CRC(byte[] safety_data, byte sourceID, out SAFETY_DATA_ERROR mcuError)
        {
            mcuError = SAFETY_DATA_ERROR.NONE;
            try
            {
                // The direction is the reverse of a request: byte 0 must be the MCU that replied,
                // and byte 1 must be AMIC_ID.
                if (safety_data[0] != sourceID)
                {
                    mcuError = SAFETY_DATA_ERROR.SourceID_Error;
                    throw new Exception("Source ID error.");
                }

                if (safety_data[1] != AMIC_ID)
                {
                    mcuError = SAFETY_DATA_ERROR.DestID_Error;
                    throw new Exception("Destination ID error.");
                }

                // The reply must echo the sequence number from the last build on this instance. A
                // stale reply, or a build made in between, fails here.
                if (safety_data[2] != sequenceID)
                {

                    mcuError = SAFETY_DATA_ERROR.SequenceNum_Error;

                    throw new Exception("sequence number error. rx =" + safety_data[2].ToString() +
                       ", sequenceID =" + sequenceID.ToString());
                }
     

                // The length is a single byte and must be 73 - 2 = 71, matching what
                // Build_SafetyData writes into byte 3.
                int len = safety_data[3];
                if (safety_data.Length - CRC_LEN != len)
                {
                    mcuError = SAFETY_DATA_ERROR.DataSize_Error;
                    throw new Exception("Data Size Not match.");
                }


                // The CRC covers bytes 0-70 of the safety frame and is read from bytes 71-72.
                if (!Check_CRC(safety_data, safety_data.Length - CRC_LEN))
                {

                    mcuError = SAFETY_DATA_ERROR.CRC_Error;
                    throw new Exception("CRC check failed.");
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Check_Safety_Data_Header_CRC() : " + ex.Message;
                return false;
            }

        }




        /// <summary>
        /// Download register Data : SR > SU
        /// SU speed read the saving command sent by SR(response data)
        ///  SU --->  SR
        /// </summary>
        /// <param name="groupPayloadData"></param>
        /// <param name="downloadRequestRx"></param>
        /// <returns></returns>
        public Boolean Decode_DownloadRegister_Rx(byte[] groupPayloadData, byte[] downloadRequestRx)
        {
            // Resetting the errors first means a false result leaves only this decode's errors
            // set.
            ClearError();
            try
            {

                if (!Is_Rx_NetworkData_FormatCorrect(downloadRequestRx))
                {
                    throw new Exception("Check Download Image Rx Network Data Format failed : " + GetDebugMsg());
                }

                // Once the format check has passed, the length is 151, so this is (151 - 3 - 2) /
                // 2 = 73, the same as SAFETY_DATA_LEN.
                int safetySize = (downloadRequestRx.Length - NETWORK_DATA_HEADER_LEN - CRC_LEN) / 2;

                byte[] mcuA_RxData = new byte[safetySize];
                byte[] mcuB_RxData = new byte[safetySize];
                System.Buffer.BlockCopy(downloadRequestRx, SAFETY_DATA_START_INDEX, mcuA_RxData, 0, safetySize);
                System.Buffer.BlockCopy(downloadRequestRx, SAFETY_DATA_START_INDEX + safetySize, mcuB_RxData, 0, safetySize);



                // A download reply may carry 0x5D for success or 0xDD for an exception; any other
                // value counts as an unknown function code.
                if (mcuA_RxData[4] != DOWNLOAD_IMAGE_CODE)
                {
                    if (mcuA_RxData[4] == DOWNLOAD_IMAGE_CODE_Excp)
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        // Payload bytes 5 and 6 form a big-endian code: 0x00 0x05 gives 5. A high
                        // byte of 0x80 or more turns negative after the cast to short.
                        _mcu_A_ExceptionCode = (short)(((mcuA_RxData[5] & 0xFF) << 8) + (mcuA_RxData[6] & 0xFF));
                        throw new Exception("Decode MCU_A failed! : Exception Code :" + Get_ASDErrTxt(_mcu_A_ExceptionCode));
                    }
                    else
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode from MCU_A failed! : Receive unknown function code :" + mcuA_RxData[4].ToString());
                    }
                }


                if (mcuB_RxData[4] != DOWNLOAD_IMAGE_CODE)
                {
                    if (mcuB_RxData[4] == DOWNLOAD_IMAGE_CODE_Excp)
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_B_ExceptionCode = (short)(((mcuB_RxData[5] & 0xFF) << 8) + (mcuB_RxData[6] & 0xFF));

                        throw new Exception("Decode MCU_B failed! : Exception Code :" + Get_ASDErrTxt(_mcu_B_ExceptionCode));
                    }
                    else
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_B failed! : Receive unknown function code :" + mcuB_RxData[4].ToString());
                    }

                }




                // Bytes 5-70 of each frame, all 66 payload bytes, are extracted for comparison.
                byte[] mcuA_Data = new byte[PAYLOAD_LEN];
                byte[] mcuB_Data = new byte[PAYLOAD_LEN];
                System.Buffer.BlockCopy(mcuA_RxData, SAFETY_PAYLOAD_START_INDEX, mcuA_Data, 0, mcuA_Data.Length);
                System.Buffer.BlockCopy(mcuB_RxData, SAFETY_PAYLOAD_START_INDEX, mcuB_Data, 0, mcuB_Data.Length);


                // Check_Equal returns false on any length difference, so groupPayloadData must be
                // the full 66-byte payload, for example the one sent in the download request.
                bool isMatchMcu_A = Check_Equal(groupPayloadData, mcuA_Data);
                bool isMatchMcu_B = Check_Equal(groupPayloadData, mcuB_Data);

                if (!isMatchMcu_A)
                {
                    // The first two bytes decide the reason for a mismatch. A different group
                    // address gives Group_NotMatch; otherwise the image content differs. An array
                    // shorter than 2 bytes throws and the decode returns false.
                    if ((groupPayloadData[0] != mcuA_Data[0]) || (groupPayloadData[1] != mcuA_Data[1]))
                    {

                        _mcu_A_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                        throw new Exception("Check Saving Request Rx Safety Data error: MCU A Group Address not match.");
                    }
                    else
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.DownloadData_NoMatch;
                        throw new Exception("Check Download Image Rx Safety Data error: payload of MCU_A are different.");
                    }
                }

                // MCU B is compared only when MCU A matched, because a mismatch on A throws first.
                if (!isMatchMcu_B)
                {
                    if ((groupPayloadData[0] != mcuB_Data[0]) || (groupPayloadData[1] != mcuB_Data[1]))
                    {

                        _mcu_B_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                        throw new Exception("Check Saving Request Rx Safety Data error: MCU B Group Address not match.");
                    }
                    else
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.DownloadData_NoMatch;
                        throw new Exception("Check Download Image Rx Safety Data error: payload of MCU_B are different.");
                    }
                }



                return true;
            }
            catch (Exception ex)
            {
                // The prefix names Decode_CompareParameterImageData rather than this method's own
                // name.
                debugMsg = "::Decode_CompareParameterImageData() : " + ex.Message;
            }

            return false;
        }



        /// <summary>
        /// GroupParameterCheck : SR > SU
        /// SU give save accept/reject and CRC to SR
        /// SU --->  SR
        /// </summary>
        /// <param name="savingRequestRx"></param>
        /// <returns></returns>
        public Boolean Decode_SavingRequestRx(ushort groupAddrese, byte[] savingRequestRx,
            out short crc_A, out short crc_B, out Boolean result_A, out Boolean result_B)
        {


            // The outputs are set before the try, so every failure returns zeros and false.
            crc_A = 0;
            crc_B = 0;
            result_A = false;
            result_B = false;

            ClearError();
            try
            {

                // This check also verifies that the reply echoes the sequence number from the last
                // saving request build.
                if (!Is_Rx_NetworkData_FormatCorrect(savingRequestRx))
                {
                    throw new Exception("Check Saving Request Rx Network Data Format failed : " + GetDebugMsg());
                }

                byte[] mcuA_RxData = new byte[SAFETY_DATA_LEN];
                byte[] mcuB_RxData = new byte[SAFETY_DATA_LEN];

                System.Buffer.BlockCopy(savingRequestRx, SAFETY_DATA_START_INDEX, mcuA_RxData, 0, SAFETY_DATA_LEN);
                System.Buffer.BlockCopy(savingRequestRx, SAFETY_DATA_START_INDEX + SAFETY_DATA_LEN, mcuB_RxData, 0, SAFETY_DATA_LEN);

                // The reply may carry 0x55 for success or 0xD5 for an exception.
                if (mcuA_RxData[4] != SAVING_REQUEST_CODE)
                {
                    if (mcuA_RxData[4] == SAVING_REQUEST_CODE_Excp)
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_A_ExceptionCode = (short)(((mcuA_RxData[5] & 0xFF) << 8) + (mcuA_RxData[6] & 0xFF));
                        throw new Exception("Decode MCU_A failed! : Exception Code :" + Get_ASDErrTxt(_mcu_A_ExceptionCode));
                    }
                    else
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_A failed! : Receive unknown function code :" + mcuA_RxData[4].ToString());
                    }
                }


                if (mcuB_RxData[4] != SAVING_REQUEST_CODE)
                {
                    if (mcuB_RxData[4] == SAVING_REQUEST_CODE_Excp)
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_B_ExceptionCode = (short)(((mcuB_RxData[5] & 0xFF) << 8) + (mcuB_RxData[6] & 0xFF));

                        throw new Exception("Decode MCU_B failed! : Exception Code :" + Get_ASDErrTxt(_mcu_B_ExceptionCode));
                    }
                    else
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_B failed! : Receive unknown function code :" + mcuB_RxData[4].ToString());
                    }

                }




                byte[] mcuA_Data = new byte[PAYLOAD_LEN];
                byte[] mcuB_Data = new byte[PAYLOAD_LEN];
                System.Buffer.BlockCopy(mcuA_RxData, SAFETY_PAYLOAD_START_INDEX, mcuA_Data, 0, mcuA_Data.Length);
                System.Buffer.BlockCopy(mcuB_RxData, SAFETY_PAYLOAD_START_INDEX, mcuB_Data, 0, mcuB_Data.Length);

                // Bytes are swapped before BitConverter reads them on a little-endian host, so
                // payload bytes 0..1 read as big-endian. For example, 0x01 0x02 gives 0x0102.
                byte[] groupBytes = new byte[2] { mcuA_Data[1], mcuA_Data[0] };
                // With the swapped bytes, a payload starting 0x12 0x34 gives group_A = 0x1234.
                int group_A = (int)System.BitConverter.ToUInt16(groupBytes, 0);

                // The full 16-bit ushort value is compared with the decoded 0..65535 value.
                if (groupAddrese != group_A)
                {
                    _mcu_A_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                    throw new Exception("Check Saving Request Rx Safety Data error: MCU A Group Address not match.");
                }



                // The same swap is applied to MCU B's payload bytes 0-1.
                groupBytes[0] = mcuB_Data[1];
                groupBytes[1] = mcuB_Data[0];
                int group_B = (int)System.BitConverter.ToUInt16(groupBytes, 0);

                if (groupAddrese != group_B)
                {
                    _mcu_B_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                    throw new Exception("Check Saving Request Rx Safety Data error: MCU B Group Address not match.");
                }





                // Payload bytes 2 and 3 of MCU A form a big-endian value. 0xAB 0xCD gives 0xABCD,
                // which reads as -21555 in a short.
                groupBytes[1] = mcuA_Data[2];
                groupBytes[0] = mcuA_Data[3];
                crc_A = System.BitConverter.ToInt16(groupBytes, 0);


                // crc_B is also read from MCU A's payload, at bytes 4-5. MCU B's payload is used
                // only for its group-address check.
                groupBytes[1] = mcuA_Data[4];
                groupBytes[0] = mcuA_Data[5];
                crc_B = System.BitConverter.ToInt16(groupBytes, 0);



                // ToBoolean returns true for any nonzero byte. Both results are read from MCU A's
                // payload, at bytes 6 and 7.
                result_A = System.BitConverter.ToBoolean(mcuA_Data, 6);
                result_B = System.BitConverter.ToBoolean(mcuA_Data, 7);


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Decode_SavingRequestRx() : " + ex.Message;
            }

            return false;
        }




        /// <summary>
        /// FW_Update : MF > ST
        /// SU give access result by a flag to PC
        /// SU --->  MF
        /// </summary>
        /// <param name="fwUpdateNetworkRx"></param>
        /// <returns></returns>
        public Boolean Decode_FwUpdateRx(byte[] fwUpdateNetworkRx, out short flag_A, out short flag_B)
        {
            // Zero outputs are set before the try, so callers see 0 on every failure.
            flag_A = 0;
            flag_B = 0;

            ClearError();
            try
            {

                // The reply must echo the sequence number from the last FW update build.
                if (!Is_Rx_NetworkData_FormatCorrect(fwUpdateNetworkRx))
                {
                    throw new Exception("Check FW Update Rx Network Data Format failed : " + GetDebugMsg());
                }

                byte[] mcuA_RxData = new byte[SAFETY_DATA_LEN];
                byte[] mcuB_RxData = new byte[SAFETY_DATA_LEN];

                System.Buffer.BlockCopy(fwUpdateNetworkRx, SAFETY_DATA_START_INDEX, mcuA_RxData, 0, SAFETY_DATA_LEN);
                System.Buffer.BlockCopy(fwUpdateNetworkRx, SAFETY_DATA_START_INDEX + SAFETY_DATA_LEN, mcuB_RxData, 0, SAFETY_DATA_LEN);

                // The reply may carry 0x5F for success or 0xDF for an exception.
                if (mcuA_RxData[4] != FW_UPDATE_CODE)
                {
                    if (mcuA_RxData[4] == FW_UPDATE_CODE_Excp)
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_A_ExceptionCode = (short)(((mcuA_RxData[5] & 0xFF) << 8) + (mcuA_RxData[6] & 0xFF));
                        throw new Exception("Decode MCU_A failed! : Exception Code :" + Get_ASDErrTxt(_mcu_A_ExceptionCode));
                    }
                    else
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_A failed! : Receive unknown function code :" + mcuA_RxData[4].ToString());
                    }
                }


                if (mcuB_RxData[4] != FW_UPDATE_CODE)
                {
                    if (mcuB_RxData[4] == FW_UPDATE_CODE_Excp)
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_B_ExceptionCode = (short)(((mcuB_RxData[5] & 0xFF) << 8) + (mcuB_RxData[6] & 0xFF));

                        throw new Exception("Decode MCU_B failed! : Exception Code :" + Get_ASDErrTxt(_mcu_B_ExceptionCode));
                    }
                    else
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_B failed! : Receive unknown function code :" + mcuB_RxData[4].ToString());
                    }

                }


                // Only byte 0 of each extracted payload is used below.
                byte[] mcuA_Data = new byte[PAYLOAD_LEN];
                byte[] mcuB_Data = new byte[PAYLOAD_LEN];
                System.Buffer.BlockCopy(mcuA_RxData, SAFETY_PAYLOAD_START_INDEX, mcuA_Data, 0, mcuA_Data.Length);
                System.Buffer.BlockCopy(mcuB_RxData, SAFETY_PAYLOAD_START_INDEX, mcuB_Data, 0, mcuB_Data.Length);


                // Each flag is the single payload byte 0 widened to short, so it ranges from 0 to
                // 255. Byte 1 is not read.
                flag_A = mcuA_Data[0];//BootFlag(1byte) + Reserved(1byte)
                flag_B = mcuB_Data[0];//BootFlag(1byte) + Reserved(1byte)


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Decode_FwUpdateRx() : " + ex.Message;
            }

            return false;
        }




        /// <summary>
        /// Decode Read Group Device Safety Data (16 Register once time : 1 register = 4 bytes) 
        /// </summary>
        /// <param name="address"></param>
        /// <param name="uploadRequestRx"></param>
        /// <returns></returns>
        public Boolean Decode_ReadRegister_Rx(int address, byte[] uploadRequestRx, out long[] mcuA_Val, out long[] mcuB_Val)
        {
            ClearError();
            // The arrays are created before the try, so callers always receive 16 entries; on
            // failure every entry stays 0.
            mcuA_Val = new long[16];
            mcuB_Val = new long[16];
            try
            {
                // The reply's sequence number must match the last Get_ReadGroup_NetworkData build.
                if (!Is_Rx_NetworkData_FormatCorrect(uploadRequestRx))
                {
                    throw new Exception("Check Saving Request Rx Network Data Format failed : " + GetDebugMsg());
                }

                byte[] mcuA_RxData = new byte[SAFETY_DATA_LEN];
                byte[] mcuB_RxData = new byte[SAFETY_DATA_LEN];

                System.Buffer.BlockCopy(uploadRequestRx, SAFETY_DATA_START_INDEX, mcuA_RxData, 0, SAFETY_DATA_LEN);
                System.Buffer.BlockCopy(uploadRequestRx, SAFETY_DATA_START_INDEX + SAFETY_DATA_LEN, mcuB_RxData, 0, SAFETY_DATA_LEN);

                // The reply may carry 0x5A for success or 0xDA for an exception.
                if (mcuA_RxData[4] != READ_N_REGISTER_CODE)
                {
                    if (mcuA_RxData[4] == READ_N_REGISTER_CODE_Excp)
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_A_ExceptionCode = (short)(((mcuA_RxData[5] & 0xFF) << 8) + (mcuA_RxData[6] & 0xFF));
                        throw new Exception("Decode MCU_A failed! : Exception Code :" + Get_ASDErrTxt(_mcu_A_ExceptionCode));
                    }
                    else
                    {
                        _mcu_A_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_A failed! : Receive unknown function code :" + mcuA_RxData[4].ToString());
                    }
                }


                if (mcuB_RxData[4] != READ_N_REGISTER_CODE)
                {
                    if (mcuB_RxData[4] == READ_N_REGISTER_CODE_Excp)
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.Return_Excrption;
                        _mcu_B_ExceptionCode = (short)(((mcuB_RxData[5] & 0xFF) << 8) + (mcuB_RxData[6] & 0xFF));

                        throw new Exception("Decode MCU_B failed! : Exception Code :" + Get_ASDErrTxt(_mcu_B_ExceptionCode));
                    }
                    else
                    {
                        _mcu_B_Error = SAFETY_DATA_ERROR.UnknowFunctionCode_Error;
                        throw new Exception("Decode MCU_B failed! : Receive unknown function code :" + mcuB_RxData[4].ToString());
                    }

                }




                // 66 bytes fit exactly: a 2-byte address plus 16 registers of 4 bytes each.
                byte[] mcuA_Data = new byte[PAYLOAD_LEN];
                byte[] mcuB_Data = new byte[PAYLOAD_LEN];
                System.Buffer.BlockCopy(mcuA_RxData, SAFETY_PAYLOAD_START_INDEX, mcuA_Data, 0, mcuA_Data.Length);
                System.Buffer.BlockCopy(mcuB_RxData, SAFETY_PAYLOAD_START_INDEX, mcuB_Data, 0, mcuB_Data.Length);


                // check address match
                byte addressHigh = (byte)(address >> 8);
                // These are bits 8-15 and 0-7 of address; any higher bits are ignored, as in the
                // request builder.
                byte addressLow = (byte)(address & 0xFF);

                // The reply must echo the requested address. MCU A is checked first.
                if (mcuA_Data[0] != addressHigh || mcuA_Data[1] != addressLow)
                {
                    _mcu_A_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                    throw new Exception("Decode MCU_A failed! : Reply group address not match.");
                }

                if (mcuB_Data[0] != addressHigh || mcuB_Data[1] != addressLow)
                {
                    _mcu_B_Error = SAFETY_DATA_ERROR.Group_NotMatch;
                    throw new Exception("Decode MCU_B failed! : Reply group address not match.");
                }


                //read data 16 register = 16 int = 16 x 4 byte, start from data offset by 2
                for (int i = 0; i < 16; i++)
                {

                    // Each register's two 16-bit words arrive in low-then-high order, each
                    // big-endian. Payload bytes 0x00 0x01 0x00 0x02 become {0x01, 0x00, 0x02,
                    // 0x00}, which ToInt32 reads on a little-endian host as 0x00020001 = 131073.
                    byte[] val = new byte[4] {  mcuA_Data[i*4 + 2 + 1 ], 
                                                mcuA_Data[i*4 + 2 + 0 ], 
                                                mcuA_Data[i*4 + 2 + 3 ], 
                                                mcuA_Data[i*4 + 2 + 2 ]  };
                    // The value lies in Int32 range; a negative Int32 stays negative when widened
                    // to long.
                    mcuA_Val[i] = System.BitConverter.ToInt32(val, 0);
                }


                //read data 16 register = 16 int = 16 x 4 byte, start from data offset by 2
                for (int i = 0; i < 16; i++)
                {

                    // MCU B's registers use the same word order, so a matching pair of MCUs yields
                    // equal arrays.
                    byte[] val = new byte[4] {  mcuB_Data[i*4 + 2 + 1 ], 
                                                mcuB_Data[i*4 + 2 + 0 ], 
                                                mcuB_Data[i*4 + 2 + 3 ], 
                                                mcuB_Data[i*4 + 2 + 2 ]  };
                    mcuB_Val[i] = System.BitConverter.ToInt32(val, 0);
                }

                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::Decode_ReadRegister_Rx() : " + ex.Message;
            }

            return false;
        }


        /// <summary>
        /// Looks up the first list entry whose errCode equals the code and returns
        /// "[code]:description". Unknown codes get the default text. Callers pass short codes, so
        /// codes of 0x8000 or more arrive negative.
        /// </summary>
        public string Get_ASDErrTxt(int nErr_ASD)
        {
            string errMsg = "Cmd Parameter Err !Not Supported !";

            int index = GlobalDefine.ASDExceptionList.FindIndex(x => x.errCode == nErr_ASD);
            if (index >= 0)
            {
                errMsg = "[" + GlobalDefine.ASDExceptionList[index].strErrCode + "]:" +
                    GlobalDefine.ASDExceptionList[index].ErrDescription;
            }
            return errMsg;
        }



        /// <summary>
        /// Append Cyclic Redundancy Check
        /// </summary>
        /// <param name="srcArr"></param>
        /// <param name="crcIndex"></param>
        /// <returns></returns>
        public byte[] Append_CRC(byte[] srcArr, int crcIndex)
        {
            // The checksum covers bytes 0 to crcIndex-1. The CRC is written high byte first into
            // srcArr itself, and the same array is returned. srcArr must be at least crcIndex + 2
            // bytes long.
            byte[] dataArr = new byte[crcIndex];
            System.Buffer.BlockCopy(srcArr, 0, dataArr, 0, crcIndex);
            // CRC.ComputeChecksum is the same routine used by Check_CRC, so frames built here pass
            // this class's own checks.
            UInt16 ui16CRC = CRC.ComputeChecksum(dataArr);
            srcArr[crcIndex] = (byte)(ui16CRC >> 8);
            srcArr[crcIndex + 1] = (byte)(ui16CRC & 0xFF);
            return srcArr;
        }


        /// <summary>
        /// Reads the stored CRC, recomputes it over bytes 0 to crcIndex-1, and compares the two.
        /// </summary>
        private Boolean Check_CRC(byte[] srcArr, int crcIndex)
        {
            //CRC at safety Data end
            byte[] crc = new byte[2] { 0x00, srcArr[crcIndex] };
            // Putting the second stored byte first makes ToInt16 read the pair big-endian on a
            // little-endian host. Stored bytes 0x12 0x34 give 0x1234, matching the order
            // Append_CRC writes.
            crc[0] = srcArr[crcIndex + 1];
            UInt16 ui16CRC = (UInt16)System.BitConverter.ToInt16(crc, 0);

            byte[] dataArr = new byte[crcIndex];
            System.Buffer.BlockCopy(srcArr, 0, dataArr, 0, crcIndex);

            UInt16 ui16Computed = CRC.ComputeChecksum(dataArr);

            return (ui16CRC == ui16Computed);
        }

        /// <summary>
        /// Returns true only when both arrays have equal length and equal bytes. A null argument
        /// throws, and the catch turns that into false.
        /// </summary>
        public Boolean Check_Equal(byte[] dataArrA, byte[] dataArrB)
        {

            Boolean ret = true;
            try
            {
                // A length difference forces false, but the loop still runs over A's length.
                if (dataArrA.Length != dataArrB.Length)
                {
                    ret = false;
                }

                // If A is longer than B, the index runs past B and throws; the catch then returns
                // false.
                for (int i = 0; i < dataArrA.Length; i++)
                {
                    if (dataArrA[i] != dataArrB[i])
                    {
                        ret = false;
                        break;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                debugMsg = "::Check_Equal() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Frames the two safety frames with the identifier and length, then appends the CRC over
        /// the first pkgLen bytes.
        /// </summary>
        byte[] Build_NetworkData(byte[] SafetyData_A, byte[] SafetyData_B)
        {
            int pkgLen = NETWORK_DATA_HEADER_LEN + SafetyData_A.Length + SafetyData_B.Length;
            // For two 73-byte frames, pkgLen is 149. Convert.ToByte throws OverflowException above
            // 255, so the high length byte written below is always 0.
            short len = Convert.ToByte(pkgLen); //payload + CRC bytes
            byte[] networkData = new byte[pkgLen + CRC_LEN];
            networkData[0] = DATA_IDENTIFER;
            networkData[1] = (byte)((len >> 8) & 0xFF);
            networkData[2] = (byte)(len & 0xFF);
            System.Buffer.BlockCopy(SafetyData_A, 0, networkData, NETWORK_DATA_HEADER_LEN, SafetyData_A.Length);
            System.Buffer.BlockCopy(SafetyData_B, 0, networkData, NETWORK_DATA_HEADER_LEN + SafetyData_A.Length,
                SafetyData_B.Length);

            // The CRC is written at bytes 149-150, giving the 151-byte frame that the decoders
            // require.
            return Append_CRC(networkData, pkgLen);
        }

        /// <summary>
        /// Builds one outgoing 73-byte safety frame from this instance's current sequence number,
        /// so a builder must set sequenceID first.
        /// </summary>
        byte[] Build_SafetyData(byte destinationID, byte functionCode, byte[] dataPayload)
        {
            byte[] safetyData = new byte[SAFETY_DATA_LEN];

            for (int i = 0; i < safetyData.Length; i++)
                safetyData[i] = 0;


            // Outgoing frames always name AMIC_ID as the source and the chosen MCU as the
            // destination; replies must reverse the two.
            safetyData[0] = AMIC_ID;
            safetyData[1] = destinationID;
            safetyData[2] = this.sequenceID;
            // The length byte counts everything except the CRC: 73 - 2 = 71.
            safetyData[3] = Convert.ToByte(SAFETY_DATA_LEN - CRC_LEN);
            safetyData[4] = functionCode;

            // The payload may be at most 66 bytes; a shorter one leaves the remaining bytes at 0.
            System.Buffer.BlockCopy(dataPayload, 0, safetyData, SAFETY_DATA_HEADER_LEN, dataPayload.Length);

            // The CRC covers bytes 0-70 and is stored at bytes 71-72, high byte first.
            return Append_CRC(safetyData, safetyData.Length - CRC_LEN);
        }
    }





}
