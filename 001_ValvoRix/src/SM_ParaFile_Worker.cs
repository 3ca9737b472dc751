/*
 * Writes a device's parameter model to a binary SPAR file and reads one back into an existing
 * device. Export writes these parts in order: the main header, a section table of absolute
 * offsets, a sub header, an online value section when asked for, the setting value section and a
 * configuration section. It then reopens the file and appends a checksum trailer. Import checks
 * the header, picks a reader by file version, walks the section table and seeks to each section by
 * its recorded offset. The parSourceType field is set at the start of an export and read later by
 * the size and section-table code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

using ValvoRix.Models;

namespace ValvoRix
{
    /// <summary>
    /// Keeps no device data of its own; every method works on a stream and an SM_Device passed in.
    /// Failures are reported as a false return plus a text in debugMsg. Outer methods turn an inner
    /// false into an exception that carries the inner GetDebugMsg text, so the final message chains
    /// every level that failed.
    /// </summary>
    public class SM_ParaFile_Worker
    {
        #region Components
        /// <summary>
        /// Count of PAR_FILE_SECTION names less two, computed once per instance. A table written
        /// for ONLINE declares this many sections and one written for SETTING declares one fewer.
        /// The import readers test the declared count for equality with this value to decide
        /// whether an online entry sits in the table.
        /// </summary>
        private int SPAR_SECTION_NUM = Enum.GetNames(typeof(PAR_FILE_SECTION)).Count() - 2;
        #endregion

        #region Attributes
        /// <summary>
        /// Source of the export in progress. GetSectionSize and Save_Block_SecInfo read it to size
        /// the section table and to include or leave out the online section, so it must be set
        /// before either runs. Nothing resets it after an export, so it keeps the last export's
        /// value.
        /// </summary>
        private PAR_SURCE_TYPE parSourceType = PAR_SURCE_TYPE.SETTING;

        /// <summary>
        /// Text of the most recent failure, stored with a leading "::Method() : " tag by whichever
        /// catch ran last; a later success does not clear it.
        /// </summary>
        public string debugMsg = "";
        #endregion

        #region Functions
        /// <summary>
        /// Prefixes the runtime class name. A header failure during export therefore ends up as
        /// "SM_ParaFile_Worker::Export_File_As_Spar() : Write Main Header failed:
        /// SM_ParaFile_Worker::Save_Block_Head() : ..." once the outer catch stores its own text
        /// over the inner one.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + this.debugMsg;
        }

        /// <summary>
        /// 將裝置內容複製至SPAR檔
        /// </summary>
        /// <returns></returns>
        public bool Export_File_As_Spar(string exportPath, SM_Device pDev, string toolVerInfo, PAR_SURCE_TYPE saveType = PAR_SURCE_TYPE.SETTING)
        {
            // Declared outside the try so the catch can close whichever stream is open when a step
            // fails. Each Save_Block_* step returns false instead of throwing; a false is raised
            // here as an exception so that a single catch records the chained message.
            FileStream fs = null;
            try
            {
                // Must come first: the section count, the table length and every later offset
                // depend on this field, and all of them are computed during the writes that
                // follow.
                this.parSourceType = saveType;

                // FileMode.Create empties an existing file. The sections follow in this order:
                // main header (0x1002 form), section table, sub header, online values only for
                // ONLINE, setting values always, configuration. A failure partway leaves the
                // partly written file on disk; nothing here deletes it.
                fs = new FileStream(exportPath, FileMode.Create);

                //Main Header Section
                if (!Save_Block_Head_V1002(fs,pDev,toolVerInfo))
                    throw new Exception("Write Main Header failed: " + GetDebugMsg());

                //Section Info Section
                if (!Save_Block_SecInfo(fs, pDev))
                    throw new Exception("Write Section Info failed: " + GetDebugMsg());

                //Sub Header Section
                if (!Save_Block_SubHead(fs, pDev))
                    throw new Exception("Write Sub Header failed: " + GetDebugMsg());

                //Online Parameter Section
                if (this.parSourceType == PAR_SURCE_TYPE.ONLINE)
                    if (!Save_Block_Values(fs, pDev, PAR_SURCE_TYPE.ONLINE))
                        throw new Exception("Write Value Section failed: " + GetDebugMsg());

                //Setting Parameter Section
                if (!Save_Block_Values(fs, pDev, PAR_SURCE_TYPE.SETTING))
                    throw new Exception("Write Value Section failed: " + GetDebugMsg());

                //Configuration Section
                if (!Save_Block_Config(fs, pDev))
                    throw new Exception("Write Configuration Section failed: " + GetDebugMsg());

                // Closing flushes every section before the checksum pass. The stream reopened for
                // ReadWrite starts at position zero, so Append_File_CRC reads the file from its
                // first byte.
                fs.Close();

                //檔案寄檢查碼
                fs = new FileStream(exportPath, FileMode.Open, FileAccess.ReadWrite);
                // Must follow all section writes, because the checksum covers every byte already
                // in the file and the trailer is added after them.
                if (!Append_File_CRC(fs))
                    throw new Exception("Append CRC to file failed: " + GetDebugMsg());

                fs.Close();

                // True only once the checksum trailer is written and the stream closed.
                return true;
            }
            catch (Exception ex)
            {
                // Records only the outer message, which already carries the inner step's debug
                // text, then closes the open stream and falls through to return false.
                debugMsg = "::Export_File_As_Spar() : " + ex.Message;
                if (fs != null) { fs.Close(); }
            }

            return false;
        }

        /// <summary>
        /// Writes the 0x1001 main header: hash code, version code, device fields, a 32-character
        /// tool info field and 80 reserved bytes. Export calls Save_Block_Head_V1002 instead. This
        /// layout keeps reserved the area where 0x1002 stores the model name and configuration
        /// version.
        /// </summary>
        private bool Save_Block_Head(FileStream file, SM_Device pDev, string toolVerInfo)
        {
            try
            {
                // BinaryWriter writes at the stream's current position, and every writer here and
                // in Write_Blank_To_File shares that position, so fields land one after another in
                // call order.
                BinaryWriter writer = new BinaryWriter(file);

                //HASHCODE                                              //0x6810
                writer.Write((System.Int16)0x6810);

                //FILE VERSION CODE                                     //0x1001
                writer.Write((System.Int16)0x1001);

                //RESERVED                                              //0x0000
                Write_Blank_To_File(file, 2);

                //DEVICE INFOMATION
                writer.Write(pDev.DevInf.Seried_ID);                    //Series ID
                writer.Write(pDev.DevInf.nDev2);                        //Model Type  
                writer.Write((System.Int16)1);                          //Module Number of Unit
                Write_Blank_To_File(file, 2);                           //RESERVED  


                // The tool info field holds 32 characters. Longer text is cut to its first 32
                // characters; shorter text is followed by zero bytes. Example: an 8-character
                // string writes 8 characters and then 24 zero bytes.
                char[] toolInfo = toolVerInfo.ToCharArray();
                if (toolInfo.Length >= 32)
                {
                    for (int ii = 0; ii < 32; ii++)
                    {
                        writer.Write(toolInfo[ii]);
                    }
                }
                else
                {
                    writer.Write(toolInfo);
                    // The pad count is in characters. It equals the byte count only when every
                    // character encodes to a single byte in the writer's default UTF-8 encoding.
                    Write_Blank_To_File(file, 32 - toolInfo.Length);
                }
                // These 80 bytes take the place of the 16-byte model name, the 16-byte
                // configuration version and the 48 reserved bytes of the 0x1002 layout, so both
                // versions keep the same total header length.
                Write_Blank_To_File(file, 80);                          //RESERVED

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_Head() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the 0x1002 main header used by export. Up to the tool info it matches
        /// Save_Block_Head. After that it stores the selected model name and the configuration
        /// version string, each in a 16-byte field, followed by 48 reserved bytes. Read_Block_Head
        /// and GetModelNameCfgVer expect the two strings at offsets 48 and 64.
        /// </summary>
        private bool Save_Block_Head_V1002(FileStream file, SM_Device pDev, string toolVerInfo)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(file);

                //HASHCODE                                              //0x6810
                writer.Write((System.Int16)0x6810);

                //FILE VERSION CODE                                     //0x1002
                writer.Write((System.Int16)0x1002);

                //RESERVED                                              //0x0000
                Write_Blank_To_File(file, 2);

                //DEVICE INFOMATION
                writer.Write(pDev.DevInf.Seried_ID);                    //Series ID
                writer.Write(pDev.DevInf.nDev2);                        //Model Type  
                writer.Write((System.Int16)1);                          //Module Number of Unit
                Write_Blank_To_File(file, 2);                           //RESERVED  

                // Same 32-character rule as the 0x1001 header: text is cut at 32 characters or
                // padded with zero bytes up to 32.
                char[] toolInfo = toolVerInfo.ToCharArray();
                if (toolInfo.Length >= 32)
                {
                    for (int ii = 0; ii < 32; ii++)
                    {
                        writer.Write(toolInfo[ii]);
                    }
                }
                else
                {
                    writer.Write(toolInfo);
                    Write_Blank_To_File(file, 32 - toolInfo.Length);
                }

                //DEVICE INFOMATION v1002
                char[] modelName = pDev.SelectedModelName.ToCharArray();
                writer.Write(modelName);
                Write_Blank_To_File(file, 16 - modelName.Length);       //Model Name

                // Same 16-character rule for the configuration version text.
                char[] cfgVerInfo = pDev.ConfigVerStr.ToCharArray();
                writer.Write(cfgVerInfo);
                Write_Blank_To_File(file, 16 - cfgVerInfo.Length);      //Configuration Version


                // Brings the header to the 128 bytes that GetSectionSize reports for
                // MAIN_HEADER_SEC and that Read_Block_Head consumes.
                Write_Blank_To_File(file, 48);                          //RESERVED

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_Head() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the section table. A 16-byte preamble holds the SID, the table length, the
        /// section count and 8 reserved bytes. One 16-byte entry follows for each later section:
        /// SID as Int16, absolute offset as Int32, 10 reserved bytes. Offsets are running sums of
        /// GetSectionSize, so they stay correct only while those sizes equal what the Save_Block_*
        /// methods actually write.
        /// </summary>
        private bool Save_Block_SecInfo(FileStream file, SM_Device pDev)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(file);

                writer.Write((System.Int16)PAR_FILE_SECTION.SECTION_INFO_SEC);    //SID
                // GetSectionSize returns int, so the length goes out as a 4-byte Int32.
                writer.Write(GetSectionSize(PAR_FILE_SECTION.SECTION_INFO_SEC, pDev));//Section Length

                // The same test decides whether the online entry is written below. An ONLINE table
                // therefore has four entries (sub header, online, setting, configuration) and a
                // SETTING table three.
                System.Int16 nSecNum = this.parSourceType == PAR_SURCE_TYPE.ONLINE ? (System.Int16)SPAR_SECTION_NUM : (System.Int16)(SPAR_SECTION_NUM - 1);
                writer.Write(nSecNum);                                  //Total number of sections

                Write_Blank_To_File(file, 8);                           //RESERVED

                // Sizes of every section that can precede an entry. The online size is 0 for
                // SETTING exports, so later offsets skip a section that is not written.
                int nMainHeaderByte = GetSectionSize(PAR_FILE_SECTION.MAIN_HEADER_SEC, pDev);
                int nSectionInfoByte = GetSectionSize(PAR_FILE_SECTION.SECTION_INFO_SEC, pDev);
                int nSubHeaderByte = GetSectionSize(PAR_FILE_SECTION.SUB_HEADER_SEC, pDev);
                int nOnlineParaByte = this.parSourceType == PAR_SURCE_TYPE.ONLINE ? GetSectionSize(PAR_FILE_SECTION.PARA_SEC_DEVICE, pDev) : 0;
                int nSettingParaByte = GetSectionSize(PAR_FILE_SECTION.PARA_SEC_TOOL, pDev);

                //Sub Header Section
                writer.Write((System.Int16)PAR_FILE_SECTION.SUB_HEADER_SEC);    //SID
                // The sub header starts right after the main header and this table. Example with a
                // declared count of 3: the table is 16 + 3×16 = 64 bytes, so this offset is 128 +
                // 64 = 192.
                writer.Write(nMainHeaderByte + nSectionInfoByte);       //Section Offset
                Write_Blank_To_File(file, 10);                           //RESERVED

                //Online Parameter Section
                if (this.parSourceType == PAR_SURCE_TYPE.ONLINE)
                {
                    writer.Write((System.Int16)PAR_FILE_SECTION.PARA_SEC_DEVICE);    //SID
                    // Online values start right after the 144-byte sub header.
                    writer.Write(nMainHeaderByte + nSectionInfoByte + nSubHeaderByte);
                    Write_Blank_To_File(file, 10);                           //RESERVED
                }

                //Setting Parameter Section
                writer.Write((System.Int16)PAR_FILE_SECTION.PARA_SEC_TOOL);    //SID
                // When nOnlineParaByte is 0, the setting section moves up into the place the
                // online section would have taken. Example with a count of 3: 192 + 144 = 336.
                writer.Write(nMainHeaderByte + nSectionInfoByte + nSubHeaderByte + nOnlineParaByte);//Section Offset
                Write_Blank_To_File(file, 10);                           //RESERVED

                // Configuration Section
                writer.Write((System.Int16)PAR_FILE_SECTION.CONFIG_SEC);    //SID
                // The configuration section follows the setting section. Example with a count of 3
                // and 20 value records: setting size 208 + 20×16 = 528, so the offset is 336 + 528
                // = 864.
                writer.Write(nMainHeaderByte + nSectionInfoByte + nSubHeaderByte + nOnlineParaByte + nSettingParaByte);//Section Offset
                Write_Blank_To_File(file, 10);                           //RESERVED

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_SecInfo() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the sub header, for which GetSectionSize reports 144 bytes. It holds a 16-byte
        /// section head, a sub-flag of 1, 4 reserved bytes, the firmware version twice and 112
        /// reserved bytes.
        /// </summary>
        private bool Save_Block_SubHead(FileStream file, SM_Device pDev)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(file);

                writer.Write((System.Int16)PAR_FILE_SECTION.SUB_HEADER_SEC);    //SID
                writer.Write(GetSectionSize(PAR_FILE_SECTION.SUB_HEADER_SEC, pDev));//Section Length
                Write_Blank_To_File(file, 10);                           //RESERVED 

                // Read_Block_SubHeader_FV1001 rejects the file unless this reads back as 1.
                writer.Write((System.Int32)0x00000001);                 //Sub-Flag
                Write_Blank_To_File(file, 4);                           //RESERVED 

                // The same value fills both firmware slots. On import both slots are read into
                // nFW_Ver, and the second read is the value that remains.
                writer.Write(pDev.FirmwareVersion);                     //MN1 Firmware (FSoE)
                writer.Write(pDev.FirmwareVersion);                     //MN2 Firmware (FSoE)
                Write_Blank_To_File(file, 112);                          //RESERVED 

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_SubHead() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes one value section for either the online (device) or setting (tool) values. After
        /// a 48-byte head come 16 bytes of counts and a table of per-group item counts padded past
        /// a multiple of 8 entries. Then comes one 16-byte record per item: group number, parameter
        /// number, value A and value B as high/low words, and 4 reserved bytes. Records run through
        /// safety groups, then FSoE groups, then hidden groups. Read_Block_Para_FV1001 relies on
        /// that order.
        /// </summary>
        private bool Save_Block_Values(FileStream file, SM_Device pDev, PAR_SURCE_TYPE sourceType)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(file);

                // SID and length follow the sourceType argument rather than parSourceType, so one
                // export can write both value sections with the same method.
                writer.Write((System.Int16)(sourceType == PAR_SURCE_TYPE.ONLINE ? PAR_FILE_SECTION.PARA_SEC_DEVICE : PAR_FILE_SECTION.PARA_SEC_TOOL));    //SID

                writer.Write(GetSectionSize(sourceType == PAR_SURCE_TYPE.ONLINE ? PAR_FILE_SECTION.PARA_SEC_DEVICE : PAR_FILE_SECTION.PARA_SEC_TOOL, pDev));//Section Length

                Write_Blank_To_File(file, 10);                           //RESERVED

                writer.Write((System.Int16)0x0001);                     //Number of submodule

                Write_Blank_To_File(file, 14);                           //RESERVED

                writer.Write((System.Int16)0x0000);                     //Slot Number

                // Start address stored in the head: 16 + ceil((141+1)/16)×16 = 16 + 144 = 160,
                // plus 16 per group. Example: 3 safety, 2 FSoE and 1 hidden group give 160 + 6×16
                // = 256. The import readers read this field and discard it.
                int nStartAddress = 16 + Convert.ToInt16(Math.Ceiling((141.0 + 1.0) / 16)) * 16
                    + (pDev.ParaWorker.SafeParaGroupList.Count + pDev.ParaWorker.FSoEobjList.Count + pDev.ParaWorker.HiddenParaGroupList.Count) * 16;
                writer.Write(nStartAddress);                            //Start Address

                Write_Blank_To_File(file, 10);                           //RESERVED

                writer.Write((System.Int16)0x0000);                     //SID MSB
                writer.Write((System.Int16)0x0000);                     //SID LSB
                writer.Write((System.Int16)0x0007);                     //IO data objects per slot = 7
                writer.Write((System.Int16)0x0000);                     //Number of safety communication object


                // These three counts tell the reader how many entries of the count table that
                // follows belong to each kind of group.
                writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList.Count);    //Number of parameter group for Standard Safety
                writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList.Count);          //Number of parameter group for FSoE
                writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList.Count);  //Number of parameter group for Hidden
                writer.Write((System.Int16)0x0001);                     //Number of submodule

                // One Int16 per group in safety, FSoE, hidden order, matching the order of the
                // records further down.
                for (int ii = 0; ii < pDev.ParaWorker.SafeParaGroupList.Count; ii++)
                {
                    writer.Write((System.Int16)(pDev.ParaWorker.SafeParaGroupList[ii].Count));//Parameter data objects per parameter group
                }
                for (int ii = 0; ii < pDev.ParaWorker.FSoEobjList.Count; ii++)
                {
                    writer.Write((System.Int16)(pDev.ParaWorker.FSoEobjList[ii].Count));//FSoE data objects per parameter group
                }
                for (int ii = 0; ii < pDev.ParaWorker.HiddenParaGroupList.Count; ii++)
                {
                    writer.Write((System.Int16)(pDev.ParaWorker.HiddenParaGroupList[ii].Count));//Hidden data objects per parameter group
                }
                {
                    // Pads the count table with (8 − n%8)×2 zero bytes for n groups. Example: 5
                    // groups take 10 bytes and get 6 more to reach 16; 8 groups take 16 bytes and
                    // get a further 16. Read_Block_Para_FV1001 skips 16 − (n%8)×2 bytes, which is
                    // the same number in every case.
                    int nTotalGroupSize = pDev.ParaWorker.SafeParaGroupList.Count + pDev.ParaWorker.FSoEobjList.Count + pDev.ParaWorker.HiddenParaGroupList.Count;
                    Write_Blank_To_File(file, (8 - (nTotalGroupSize % 8)) * 2);//RESERVED
                }

                for (int ii = 0; ii < pDev.ParaWorker.SafeParaGroupList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList.Count; jj++)
                    {
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AppGroupIndex);  //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AppParaIndex);   //Parameter number
                        // ONLINE records carry RawVal and RawVal_B; SETTING records carry
                        // SettingVal and SettingVal_B.
                        System.Int64 nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawVal : pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].SettingVal);
                        // Each value is split into two 16-bit words, high word first, each written
                        // little-endian. Example: 0x00012345 gives high 0x0001 and low 0x2345.
                        // Only the low 32 bits of the Int64 reach the file. The reader rebuilds
                        // the value as ReadUInt16()<<16 plus ReadUInt16(), an unsigned 32-bit
                        // result.
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));                                //Scaled parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));                                        //Scaled parameter value low word

                        nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawVal_B : pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].SettingVal_B);
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));                                //Indirect parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));                                        //Indirect parameter value low word
                        // Completes the 16-byte record: 2 + 2 + 4 + 4 + 4.
                        Write_Blank_To_File(file, 4);                       //RESERVED 
                    }
                }

                for (int ii = 0; ii < pDev.ParaWorker.FSoEobjList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.FSoEobjList[ii].Count; jj++)
                    {
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AppGroupIndex);    //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AppParaIndex);   //Parameter number
                        // For SETTING, the FSoE record writes RawDefVal into both value slots;
                        // only ONLINE writes the object's RawVal and RawVal_B.
                        System.Int64 nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawVal : pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawDefVal);
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));//Scaled parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));        //Scaled parameter value low word

                        nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawVal_B : pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawDefVal);
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));//Indirect parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));        //Indirect parameter value low word
                        Write_Blank_To_File(file, 4);                           //RESERVED 
                    }
                }

                for (int ii = 0; ii < pDev.ParaWorker.HiddenParaGroupList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList.Count; jj++)
                    {
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AppGroupIndex);    //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AppParaIndex);     //Parameter number
                        System.Int64 nBuf = 0;
                        // Hidden groups whose list index lies from HIDE_GROUP_NAME.PASSWORD_1 to
                        // PASSWORD_3 get both values written as zero, whatever the source. Their
                        // group and parameter numbers are still written, so the record count and
                        // order stay the same.
                        if (ii >= (int)HIDE_GROUP_NAME.PASSWORD_1 && ii <= (int)HIDE_GROUP_NAME.PASSWORD_3)
                            nBuf = 0;
                        else
                            nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawVal : pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].SettingVal);
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));//Scaled parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));        //Scaled parameter value low word

                        if (ii >= (int)HIDE_GROUP_NAME.PASSWORD_1 && ii <= (int)HIDE_GROUP_NAME.PASSWORD_3)
                            nBuf = 0;
                        else
                            nBuf = (sourceType == PAR_SURCE_TYPE.ONLINE ? pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawVal_B : pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].SettingVal_B);
                        writer.Write((System.Int16)((nBuf & 0xFFFF0000) >> 16));//Indirect parameter value high word
                        writer.Write((System.Int16)(nBuf & 0x0000FFFF));        //Indirect parameter value low word
                        Write_Blank_To_File(file, 4);                           //RESERVED 
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_Values() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Writes the configuration section, which holds per-item limits and attributes instead of
        /// values. Its head and count table follow the value section, and each item record is 48
        /// bytes. A record holds group, parameter, Modbus address, max, min and default as high/low
        /// words, and two attribute codes. It ends with a 16-byte symbolic address and 10 reserved
        /// bytes. Groups run safety, FSoE, hidden, as in the value sections.
        /// </summary>
        private bool Save_Block_Config(FileStream file, SM_Device pDev)
        {
            try
            {
                BinaryWriter writer = new BinaryWriter(file);

                writer.Write((System.Int16)PAR_FILE_SECTION.CONFIG_SEC);    //SID
                writer.Write(GetSectionSize(PAR_FILE_SECTION.CONFIG_SEC, pDev));//Section Length

                Write_Blank_To_File(file, 10);                           //RESERVED 
                writer.Write((System.Int16)0x0001);                     //Number of submodule
                Write_Blank_To_File(file, 14);                           //RESERVED

                writer.Write((System.Int16)0x0000);                     //Slot Number
                // Same 160-byte base as the value section but 48 bytes per group. Example: 3
                // safety, 2 FSoE and 1 hidden group give 160 + 6×48 = 448.
                int nStartAddress = 16 + Convert.ToInt16(Math.Ceiling((141.0 + 1.0) / 16)) * 16
                    + (pDev.ParaWorker.SafeParaGroupList.Count + pDev.ParaWorker.FSoEobjList.Count + pDev.ParaWorker.HiddenParaGroupList.Count) * 16 * 3;
                writer.Write(nStartAddress);                            //Start Address
                Write_Blank_To_File(file, 10);                           //RESERVED 

                writer.Write((System.Int16)0x0007);                     //IO data objects per slot = 7
                writer.Write((System.Int16)0x0000);                     //Number of safety communication object
                writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList.Count);    //Number of parameter group for Standard Safety
                writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList.Count);          //Number of parameter group for FSoE
                writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList.Count);  //Number of parameter group for Hidden
                writer.Write((System.Int16)0x0001);                     //Number of submodule

                // These 4 bytes sit after the counts, where the value section writes nothing
                // extra. Both kinds of section still reach 64 bytes before the count table,
                // because the value section writes its two SID words here instead.
                Write_Blank_To_File(file, 4);                           //RESERVED 

                for (int ii = 0; ii < pDev.ParaWorker.SafeParaGroupList.Count; ii++)
                {
                    writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii].Count);//Parameter data objects per parameter group
                }
                for (int ii = 0; ii < pDev.ParaWorker.FSoEobjList.Count; ii++)
                {
                    writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii].Count);//FSoE data objects per parameter group
                }
                for (int ii = 0; ii < pDev.ParaWorker.HiddenParaGroupList.Count; ii++)
                {
                    writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii].Count);//Hidden data objects per parameter group
                }
                // Same padding rule as in Save_Block_Values: (8 − n%8)×2 zero bytes after the n
                // group counts.
                Write_Blank_To_File(file, (8 - ((pDev.ParaWorker.SafeParaGroupList.Count + pDev.ParaWorker.FSoEobjList.Count + pDev.ParaWorker.HiddenParaGroupList.Count) % 8)) * 2);//RESERVED 

                for (int ii = 0; ii < pDev.ParaWorker.SafeParaGroupList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList.Count; jj++)
                    {
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AppGroupIndex);    //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AppParaIndex);     //Parameter number
                        // Unlike value records, configuration records carry the Modbus address,
                        // and the limits take the place of the live values.
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].ModbusAddress);    //Modbus address
                        // Limits use the same high/low word split as values. Example: a max of
                        // 0x00010000 is written as high 0x0001 and low 0x0000.
                        writer.Write((System.Int16)((pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawMaxVal & 0xFFFF0000) >> 16));    //Max. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawMaxVal & 0x0000FFFF));           //Max. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawMinVal & 0xFFFF0000) >> 16));    //Min. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawMinVal & 0x0000FFFF));           //Min. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawDefVal & 0xFFFF0000) >> 16));   //Default value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].RawDefVal & 0x0000FFFF));          //Default value low word
                        // Attribute codes are cast to Int16, so only their low 16 bits are kept.
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AttributeCode1);   //Property value high word
                        writer.Write((System.Int16)pDev.ParaWorker.SafeParaGroupList[ii]._paraModelList[jj].AttributeCode2);   //Property value low word

                        // 16 zero bytes stand for the symbolic address and 10 more pad the record.
                        // In total 3×2 + 3×4 + 2×2 + 16 + 10 = 48 bytes, the per-item size
                        // GetSectionSize uses.
                        Write_Blank_To_File(file, 16);                          //Symbolic Address
                        Write_Blank_To_File(file, 10);
                    }
                }

                for (int ii = 0; ii < pDev.ParaWorker.FSoEobjList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.FSoEobjList[ii].Count; jj++)
                    {
                        // FSoE records are taken from each group's _objList using the object's own
                        // limits and attributes, in the same 48-byte layout.
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AppGroupIndex); //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AppParaIndex);  //Parameter number
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].ModbusAddress);   //Modbus address
                        writer.Write((System.Int16)((pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawMaxVal & 0xFFFF0000) >> 16));   //Max. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawMaxVal & 0x0000FFFF));          //Max. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawMinVal & 0xFFFF0000) >> 16));   //Min. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawMinVal & 0x0000FFFF));          //Min. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawDefVal & 0xFFFF0000) >> 16));  //Default value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.FSoEobjList[ii]._objList[jj].RawDefVal & 0x0000FFFF));         //Default value low word
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AttributeCode1);  //Property value high word
                        writer.Write((System.Int16)pDev.ParaWorker.FSoEobjList[ii]._objList[jj].AttributeCode2);  //Property value low word

                        Write_Blank_To_File(file, 16);                          //Symbolic Address
                        Write_Blank_To_File(file, 10);
                    }
                }

                for (int ii = 0; ii < pDev.ParaWorker.HiddenParaGroupList.Count; ii++)
                {
                    for (int jj = 0; jj < pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList.Count; jj++)
                    {
                        // Hidden records keep their real limits and defaults, the password groups
                        // included; only the value sections zero those groups.
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AppGroupIndex);    //Parameter group number
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AppParaIndex);     //Parameter number
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].ModbusAddress);    //Modbus address
                        writer.Write((System.Int16)((pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawMaxVal & 0xFFFF0000) >> 16));    //Max. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawMaxVal & 0x0000FFFF));           //Max. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawMinVal & 0xFFFF0000) >> 16));    //Min. value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawMinVal & 0x0000FFFF));           //Min. value low word
                        writer.Write((System.Int16)((pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawDefVal & 0xFFFF0000) >> 16));   //Default value high word
                        writer.Write((System.Int16)(pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].RawDefVal & 0x0000FFFF));          //Default value low word
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AttributeCode1);   //Property value high word
                        writer.Write((System.Int16)pDev.ParaWorker.HiddenParaGroupList[ii]._paraModelList[jj].AttributeCode2);   //Property value low word

                        Write_Blank_To_File(file, 16);                          //Symbolic Address
                        Write_Blank_To_File(file, 10);                          //RESERVED 
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Save_Block_Config() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// 取得SPAR指定段數長度
        /// </summary>
        /// <param name="sec"></param>
        /// <param name="pDev"></param>
        /// <returns></returns>
        private int GetSectionSize(PAR_FILE_SECTION sec, SM_Device pDev)
        {
            // Returns the byte length of a section, or −1 for an unhandled section value or an
            // exception. Item totals are summed first: nOutputSize counts safety plus hidden items
            // and nFSoEsize counts FSoE items. The two are always added together below.
            int nSize = -1;
            try
            {
                int nOutputSize = 0;
                int nFSoEsize = 0;
                for (int ii = 0; ii < pDev.ParaWorker.SafeParaGroupList.Count; ii++)
                {
                    nOutputSize += pDev.ParaWorker.SafeParaGroupList[ii].Count;
                }
                for (int ii = 0; ii < pDev.ParaWorker.FSoEobjList.Count; ii++)
                {
                    nFSoEsize += pDev.ParaWorker.FSoEobjList[ii].Count;
                }
                for (int ii = 0; ii < pDev.ParaWorker.HiddenParaGroupList.Count; ii++)
                {
                    nOutputSize += pDev.ParaWorker.HiddenParaGroupList[ii].Count;
                }

                switch (sec)
                {
                    case PAR_FILE_SECTION.MAIN_HEADER_SEC:
                        {
                            // The 128-byte header that both header writers produce and
                            // Read_Block_Head consumes.
                            nSize = 128;//固定大小
                        }break;
                    case PAR_FILE_SECTION.SECTION_INFO_SEC:
                        {
                            // 16-byte preamble plus one 16-byte entry per section. There is one
                            // entry fewer unless parSourceType is ONLINE, so the result depends on
                            // the export in progress.
                            nSize = 16 + (this.parSourceType == PAR_SURCE_TYPE.ONLINE ? SPAR_SECTION_NUM : SPAR_SECTION_NUM - 1) * 16;
                        }break;
                    case PAR_FILE_SECTION.SUB_HEADER_SEC:
                        {
                            // 16-byte section head plus a 128-byte body.
                            nSize = 128 + 16;//固定大小
                        }break;
                    case PAR_FILE_SECTION.PARA_SEC_DEVICE:
                    case PAR_FILE_SECTION.PARA_SEC_TOOL:
                        {
                            // 48 + 16 + ceil(142/16)×16 = 48 + 16 + 144 = 208 bytes of fixed head,
                            // plus 16 per item. Example: 20 items give 208 + 320 = 528. Both value
                            // sections have this size.
                            nSize = 48 + (16 + Convert.ToInt16(Math.Ceiling((141.0 + 1.0) / 16)) * 16 + (nOutputSize + nFSoEsize) * 16);
                        }
                        break;
                    case PAR_FILE_SECTION.CONFIG_SEC:
                        {
                            // The same 208-byte fixed part, plus 48 per item to match the
                            // configuration record. Example: 20 items give 208 + 960 = 1168.
                            nSize = 48 + (16 + Convert.ToInt16(Math.Ceiling((141.0 + 1.0) / 16)) * 16 + (nOutputSize + nFSoEsize) * 16 * 3);
                        }
                        break;
                    default:
                        nSize = -1;
                        break;
                }

                return nSize;
            }
            catch (Exception ex)
            {
                debugMsg = "::GetSectionSize() : " + ex.Message;
            }

            // Also −1 when the sums throw, for example on a null ParaWorker; the catch leaves the
            // reason in debugMsg.
            return -1;
        }

        /// <summary>
        /// Writes nByteSize zero bytes one at a time at the stream's position. A count of zero or
        /// less writes nothing. Stream exceptions are not caught here and reach the catch of the
        /// calling Save_Block_* method.
        /// </summary>
        private void Write_Blank_To_File(FileStream file, int nByteSize)
        {
            BinaryWriter writer = new BinaryWriter(file);

            for (int ii = 0; ii < nByteSize; ii++)
            {
                writer.Write((System.Byte)0x00);
            }
        }
        #endregion


        #region Functions_Import
        /// <summary>
        /// 將SPAR檔匯入至裝置內
        /// </summary>
        public bool Import_Spar_File(string importPath, ref SM_Device importDev)
        {
            // Opened before the try, so a failure to open reaches the caller as an exception
            // rather than as false.
            var file = new FileStream(importPath, FileMode.Open);
            try
            {
                System.Int16 nFileVersion = 0;//檔案版號

                //Main Header Section
                DEV_INF pDevInf = new DEV_INF();
                string modelName;
                string cfgVer;
                if (!Read_Block_Head(file, pDevInf, out nFileVersion, out modelName, out cfgVer))
                    throw new Exception("Read Main Header failed: " + GetDebugMsg());

                //確認檔案檔頭
                if (pDevInf.Seried_ID != 0)
                    throw new Exception("Unrecognizable Seried ID.");

                //依檔案版號讀內容
                if(nFileVersion == 0x1001)//依照類型看要讀SubHeader ,前處理,後處理, FSOE 
                {
                    // Both versions use the same section reader. Values are written into the
                    // groups already held by importDev.ParaWorker and matched by position, so the
                    // device must already hold at least as many groups and items, in the file's
                    // order.
                    if (!Read_Block_Info_FV1001(file, importDev))
                        throw new Exception(GetDebugMsg());
                }
                else if (nFileVersion == 0x1002)
                {
                    // 0x1002 files additionally have their setting values converted to scaled
                    // values inside Read_Block_Info_FV1002.
                    if (!Read_Block_Info_FV1002(file, importDev))
                        throw new Exception(GetDebugMsg());
                }
                else
                {
                    throw new Exception("Unrecognizable File Version.");
                }

                file.Close();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Import_Spar_File() : " + ex.Message;
            }

            // Shared exit for every failure after opening: the catch has recorded the reason, and
            // the stream is closed here before returning false.
            file.Close();
            return false;
        }

        /// <summary>
        /// Reads only the start of a file to report its model name and configuration version
        /// without importing it. For 0x1001 files it returns fixed strings, because that layout
        /// keeps only reserved bytes where the names would be. For 0x1002 files both strings are
        /// read from their 16-byte fields with the zero padding removed.
        /// </summary>
        public bool GetModelNameCfgVer(string importPath, out string modelName, out string cfgVer)
        {
            modelName = string.Empty;
            cfgVer = string.Empty;
            FileStream file = null;

            try
            {
                file = new FileStream(importPath, FileMode.Open);
                BinaryReader reader = new BinaryReader(file); 

                //確認檔案檔頭
                if (reader.ReadInt16() != 0x6810)
                    throw new Exception("File Code Incorrect.");

                // Any version other than 0x1001 is read with the 0x1002 layout; no other version
                // is rejected here.
                System.Int16 nFileVersion = reader.ReadInt16();
                
                if(nFileVersion == 0x1001)
                {
                    modelName = "ACS3-SF0301";
                    cfgVer = "V1001";
                    file.Close();
                    return true;
                }

                // Four bytes are already read, so skipping 44 lands at offset 48, where the model
                // name starts; the configuration version follows at offset 64.
                Jump_Blank(file, 44);
                
                char[] modelName_buf = reader.ReadChars(16);
                // Removes the zero bytes Write_Blank_To_File used as padding. Read_Block_Head
                // keeps them.
                modelName = new string(modelName_buf).Replace("\0", "");

                char[] cfgVer_buf = reader.ReadChars(16);
                cfgVer = new string(cfgVer_buf).Replace("\0", "");

                file.Close();

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::GetModelNameCfgVer() : " + ex.Message;
                // The stream is null only when the constructor itself threw; otherwise it is
                // closed here before returning false.
                if (file != null) { file.Close(); }
            }

            return false;
        }

        /// <summary>
        /// 讀取檔頭訊息，確認檔頭代碼及檔頭版本
        /// </summary>
        private bool Read_Block_Head(FileStream file, DEV_INF pDevInf, out System.Int16 fileVer, out string modelName, out string cfgVer)
        {
            // Out values are set up front so they are defined on every return path. fileVer is set
            // to 0 again on failure.
            fileVer = 0;
            modelName = string.Empty;
            cfgVer = string.Empty;

            try
            {
                BinaryReader reader = new BinaryReader(file);

                //確認檔案檔頭
                if (reader.ReadInt16() != 0x6810)
                    throw new Exception("File Code Incorrect.");

                fileVer = reader.ReadInt16(); //檔案版號

                Jump_Blank(file, 2);//RESERVED  0x0000

                // Three Int16 device fields are read from bytes 6 to 11 into pDevInf, which the
                // caller owns. Import_Spar_File then checks pDevInf.Seried_ID.
                pDevInf.nDev1 = reader.ReadInt16();
                pDevInf.nDev0 = reader.ReadInt16();
                pDevInf.nDev2 = reader.ReadInt16();

                Jump_Blank(file, 2);//RESERVED

                Jump_Blank(file, 2);//RESERVED
                // Skips the 32-character tool info; together with the four reserved bytes before
                // it, this puts the stream at offset 48.
                Jump_Blank(file, 32);

                // In the 0x1002 layout these 32 bytes are the model name and configuration
                // version. In 0x1001 they fall inside the reserved area. Zero padding is kept in
                // both strings.
                char[] modelName_buf = reader.ReadChars(16);
                modelName = new string(modelName_buf);

                char[] cfgVer_buf = reader.ReadChars(16);
                cfgVer = new string(cfgVer_buf);

                // Leaves the stream at offset 128, the start of the section table, where the
                // Read_Block_Info_* methods begin reading.
                Jump_Blank(file, 48);

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_Head() : " + ex.Message;
            }
            fileVer = 0;
            return false;
        }

        /// <summary>
        /// Parses the section table from the current position, just after the main header. It then
        /// seeks to the sub header and to one value section by the offsets recorded there. When the
        /// declared count equals SPAR_SECTION_NUM, an online entry is expected, and the online
        /// section is read in place of the setting section. Each entry's SID is checked, so a
        /// misordered table fails here.
        /// </summary>
        private bool Read_Block_Info_FV1001(FileStream file, SM_Device pDev)
        {
            int nSubHeader_INDEX = 0;
            int nOnlinePara_INDEX = 0;
            int nSettingPara_INDEX = 0;
            int nConfigAddress;

            try
            {
                BinaryReader reader = new BinaryReader(file);

                //Section 0
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.SECTION_INFO_SEC)
                    throw new Exception("Section 0 SID incorrected.");

                // Table length is read and discarded; entries are read at fixed 16-byte steps.
                reader.ReadInt32();
                // The declared count decides whether an online entry sits between the sub header
                // and setting entries, as written by Save_Block_SecInfo.
                System.Int16 nTotalSection = reader.ReadInt16();
                Jump_Blank(file, 8);

                //Sub-Header
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.SUB_HEADER_SEC)
                    throw new Exception("Sub Header Section SID incorrected.");
                // Absolute offset of the sub header, used with Seek below; each entry's 10
                // reserved bytes are skipped after its offset.
                nSubHeader_INDEX = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Online Parameter Section
                if (nTotalSection == SPAR_SECTION_NUM)
                {
                    if (reader.ReadInt16() != (int)PAR_FILE_SECTION.PARA_SEC_DEVICE)
                        throw new Exception("Parameter Section SID incorrected.");
                    nOnlinePara_INDEX = reader.ReadInt32();
                    Jump_Blank(file, 10);
                }

                //Setting Parameter Section
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.PARA_SEC_TOOL)
                    throw new Exception("Parameter Section SID incorrected.");
                // The setting offset is always read, even when the online section is the one
                // loaded.
                nSettingPara_INDEX = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Configuration Section
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.CONFIG_SEC)
                    throw new Exception("Configuration Section SID incorrected.");
                nConfigAddress = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Sub-Header Section
                if (!Read_Block_SubHeader_FV1001(file, nSubHeader_INDEX, pDev.DevInf))
                    throw new Exception("Read Sub Header Section failed: " + GetDebugMsg());

                //Parameter Section
                if (nTotalSection == SPAR_SECTION_NUM)
                {
                    // With online values present, they are read as ONLINE and the setting section
                    // is not read. Otherwise the setting section is read as SETTING. Either way
                    // the values go into the device's existing groups.
                    if (!Read_Block_Para_FV1001(file, nOnlinePara_INDEX, pDev.ParaWorker.SafeParaGroupList, pDev.ParaWorker.FSoEobjList, pDev.ParaWorker.HiddenParaGroupList, PAR_SURCE_TYPE.ONLINE))
                        throw new Exception("Read Online Parameter Value Section failed: " + GetDebugMsg());
                }
                else
                {
                    if (!Read_Block_Para_FV1001(file, nSettingPara_INDEX, pDev.ParaWorker.SafeParaGroupList, pDev.ParaWorker.FSoEobjList, pDev.ParaWorker.HiddenParaGroupList, PAR_SURCE_TYPE.SETTING))
                        throw new Exception("Read Setting Parameter Value Section failed: " + GetDebugMsg());
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_Info_FV1001() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Same table walk and value read as Read_Block_Info_FV1001; the two writers differ only in
        /// the main header. Afterwards UpdateAllScaledParaVal converts the imported values, and a
        /// false from it fails the import.
        /// </summary>
        private bool Read_Block_Info_FV1002(FileStream file, SM_Device pDev)
        {
            int nSubHeader_INDEX = 0;
            int nOnlinePara_INDEX = 0;
            int nSettingPara_INDEX = 0;
            int nConfigAddress;

            try
            {
                BinaryReader reader = new BinaryReader(file);

                //Section 0
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.SECTION_INFO_SEC)
                    throw new Exception("Section 0 SID incorrected.");

                reader.ReadInt32();
                // Same count rule as the 0x1001 reader: equality with SPAR_SECTION_NUM means an
                // online entry follows the sub header entry.
                System.Int16 nTotalSection = reader.ReadInt16();
                Jump_Blank(file, 8);

                //Sub-Header
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.SUB_HEADER_SEC)
                    throw new Exception("Sub Header Section SID incorrected.");
                nSubHeader_INDEX = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Online Parameter Section
                if (nTotalSection == SPAR_SECTION_NUM)
                {
                    if (reader.ReadInt16() != (int)PAR_FILE_SECTION.PARA_SEC_DEVICE)
                        throw new Exception("Parameter Section SID incorrected.");
                    nOnlinePara_INDEX = reader.ReadInt32();
                    Jump_Blank(file, 10);
                }

                //Setting Parameter Section
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.PARA_SEC_TOOL)
                    throw new Exception("Parameter Section SID incorrected.");
                nSettingPara_INDEX = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Configuration Section
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.CONFIG_SEC)
                    throw new Exception("Configuration Section SID incorrected.");
                nConfigAddress = reader.ReadInt32();
                Jump_Blank(file, 10);

                //Sub-Header Section
                if (!Read_Block_SubHeader_FV1001(file, nSubHeader_INDEX, pDev.DevInf))
                    throw new Exception("Read Sub Header Section failed: " + GetDebugMsg());

                //Parameter Section
                if (nTotalSection == SPAR_SECTION_NUM)
                {
                    if (!Read_Block_Para_FV1001(file, nOnlinePara_INDEX, pDev.ParaWorker.SafeParaGroupList, pDev.ParaWorker.FSoEobjList, pDev.ParaWorker.HiddenParaGroupList, PAR_SURCE_TYPE.ONLINE))
                        throw new Exception("Read Online Parameter Value Section failed: " + GetDebugMsg());
                }
                else
                {
                    if (!Read_Block_Para_FV1001(file, nSettingPara_INDEX, pDev.ParaWorker.SafeParaGroupList, pDev.ParaWorker.FSoEobjList, pDev.ParaWorker.HiddenParaGroupList, PAR_SURCE_TYPE.SETTING))
                        throw new Exception("Read Setting Parameter Value Section failed: " + GetDebugMsg());
                }

                // Runs after the values are stored, so the scaled values are derived from the
                // file's contents.
                if(!pDev.ParaWorker.UpdateAllScaledParaVal())
                    throw new Exception("Convert SettingVal to Scaled Value failed: " + GetDebugMsg());

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_Info_FV1001() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Sub-Header Section
        /// </summary>
        private bool Read_Block_SubHeader_FV1001(FileStream file, int startAddress, DEV_INF pDevInf)
        {
            // Seeks to the absolute offset from the section table, so the result does not depend
            // on where the table walk left the stream.
            try
            {
                file.Seek(startAddress, SeekOrigin.Begin);

                BinaryReader reader = new BinaryReader(file);

                //SubHeaderSec
                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.SUB_HEADER_SEC)
                    throw new Exception("SID incorrected.");
                // Section length is read and discarded; the 10 reserved bytes of the section head
                // are skipped next.
                reader.ReadInt32();
                Jump_Blank(file, 10);
                // Must be 1, as Save_Block_SubHead writes it; any other value fails the import.
                if (reader.ReadInt32() != 0x00000001)
                    throw new Exception("Sub Header Section : Sub-Flag Incoeerct.");

                Jump_Blank(file, 4);
                // Both firmware slots are read into nFW_Ver. The second read replaces the first,
                // so the second slot's value is kept.
                pDevInf.nFW_Ver = reader.ReadInt32();
                pDevInf.nFW_Ver = reader.ReadInt32();

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_SubHeader_FV1001() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Configuration Section
        /// </summary>
        private bool Read_Block_Config_FV1001(FileStream file, int startAddress, List<SM_ParaGroup> pParaGroupList, List<SM_FSoEObjGroup> pObjGroupList, List<SM_ParaGroup> pHiddenGroupList)
        {
            // Builds new groups from a configuration section and appends them to the three lists
            // passed in, so existing entries stay ahead of them. Each record yields a group
            // number, parameter number, Modbus address, limits, default and two attribute codes.
            // Names, symbols and units come from ini lookups keyed by a string built from the two
            // numbers.
            try
            {
                file.Seek(startAddress, SeekOrigin.Begin);

                BinaryReader reader = new BinaryReader(file);

                if (reader.ReadInt16() != (int)PAR_FILE_SECTION.CONFIG_SEC)
                    throw new Exception("SID incorrected.");

                // The length, an Int16 and the 8 skipped bytes together cover the section head
                // written by Save_Block_Config.
                reader.ReadInt32();
                reader.ReadInt16();

                Jump_Blank(file, 8);

                //Module Unit Number
                if (reader.ReadInt16() != 0x0001)
                    throw new Exception("Module RawUnit Number Error.");
                // Submodule count must be 1; the 14 reserved bytes after it are skipped.
                Jump_Blank(file, 14);

                // Slot number and start address are read and discarded.
                reader.ReadInt16();
                reader.ReadInt32();
                Jump_Blank(file, 10);

                reader.ReadInt16();//IO資料
                reader.ReadInt16();

                System.Int16 nNumOfSafeParaGroup_PerSlot = reader.ReadInt16();
                System.Int16 nNumOfObjGroup_PerSlot = reader.ReadInt16();
                System.Int16 nNumOfHiddenParaGroup_PerSlot = reader.ReadInt16();

                // Covers the submodule count and the 4 reserved bytes Save_Block_Config writes
                // after the three group counts.
                Jump_Blank(file, 6);

                // Arrays are sized by the group counts read from the file. A negative count throws
                // here and the catch returns false.
                System.Int16[] nNumOfSafeParas_PerGroup = new Int16[nNumOfSafeParaGroup_PerSlot];
                System.Int16[] nNumOfObjs_PerGroup = new Int16[nNumOfObjGroup_PerSlot];
                System.Int16[] nNumOfHiddenParas_PerGroup = new Int16[nNumOfHiddenParaGroup_PerSlot];

                //讀取參數群組數的長度
                for (int ii = 0; ii < nNumOfSafeParaGroup_PerSlot; ii++)
                {
                    nNumOfSafeParas_PerGroup[ii] = reader.ReadInt16();
                }
                for (int ii = 0; ii < nNumOfObjGroup_PerSlot; ii++)
                {
                    nNumOfObjs_PerGroup[ii] = reader.ReadInt16();
                }
                for (int ii = 0; ii < nNumOfHiddenParaGroup_PerSlot; ii++)
                {
                    nNumOfHiddenParas_PerGroup[ii] = reader.ReadInt16();
                }

                //填滿以讀取完，因要滿8格
                int nBlankSize = 16 - ((nNumOfSafeParaGroup_PerSlot + nNumOfObjGroup_PerSlot + nNumOfHiddenParaGroup_PerSlot) % 8) * 2;
                // 16 − (n%8)×2 equals the writer's (8 − n%8)×2. Example: 5 groups skip 6 bytes and
                // 8 groups skip 16.
                Jump_Blank(file, nBlankSize);

                //讀取參數內容
                for (int ii = 0; ii < nNumOfSafeParaGroup_PerSlot; ii++)
                {
                    // A new visible group is appended for each safety group, and that group's
                    // items are added to the last group in the list.
                    pParaGroupList.Add(new SM_ParaGroup() { IsGroupVisable = true });
                    for (int jj = 0; jj < nNumOfSafeParas_PerGroup[ii]; jj++)
                    {
                        Int32 nGroupIndex = reader.ReadInt16();
                        Int32 nParaIndex = reader.ReadInt16();
                        Int32 nModbusAddress = reader.ReadInt16();
                        // Max and default are rebuilt in Int64 from two unsigned words. Example:
                        // words 0x0001 and 0x2345 give 0x12345 = 74565.
                        Int64 nRawMaxVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawMinVal = ((reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawDefVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());

                        int nAttribute1 = reader.ReadInt16();
                        int nAttribute2 = reader.ReadInt16();

                        // Skips the symbolic address and the reserved tail, keeping the 48-byte
                        // record stride.
                        Jump_Blank(file, 16);
                        Jump_Blank(file, 10);

                        // Lookup key: group 3, parameter 5 give "P3 - 05", and the description
                        // uses "P3 - 05.0". FSoE keys start with O and hidden keys with H. A
                        // missing key yields an empty string.
                        string paraMapName = "P" + nGroupIndex.ToString() + " - " + string.Format("{0:00}", nParaIndex);

                        // The model is constructed from the default value, and both live values
                        // start at 0.
                        pParaGroupList[pParaGroupList.Count - 1].AddParaModel(new SM_ParaModel(nRawDefVal)
                        {
                            Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", paraMapName + ".0", ""),
                            ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", paraMapName, ""),
                            Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", paraMapName, ""),
                            RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            AppIndexName = paraMapName,
                            ModbusAddress = nModbusAddress,
                            RawMaxVal = nRawMaxVal,
                            RawMinVal = nRawMinVal,
                            RawDefVal = nRawDefVal,
                            AttributeCode1 = nAttribute1,
                            AttributeCode2 = nAttribute2,
                            RawVal = 0,
                            RawVal_B = 0
                        });
                    }
                }

                for (int ii = 0; ii < nNumOfObjGroup_PerSlot; ii++)
                {
                    // FSoE groups are appended without a visibility flag, and objects are added
                    // straight to _objList.
                    pObjGroupList.Add(new SM_FSoEObjGroup());
                    for (int jj = 0; jj < nNumOfObjs_PerGroup[ii]; jj++)
                    {
                        Int32 nGroupIndex = reader.ReadInt16();
                        Int32 nParaIndex = reader.ReadInt16();
                        Int32 nModbusAddress = reader.ReadInt16();

                        Int64 nRawMaxVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawMinVal = ((reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawDefVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());

                        int nAttribute1 = reader.ReadInt16();
                        int nAttribute2 = reader.ReadInt16();

                        Jump_Blank(file, 16);
                        Jump_Blank(file, 10);

                        string paraMapName = "O" + nGroupIndex.ToString() + " - " + string.Format("{0:00}", nParaIndex);

                        // CoEAddressStr is looked up only for FSoE objects, under the CoE_ADDRESS
                        // section.
                        pObjGroupList[pObjGroupList.Count - 1]._objList.Add(new FSoEObjModel()
                        {
                            Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", paraMapName + ".0", ""),
                            ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", paraMapName, ""),
                            Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", paraMapName, ""),
                            RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            AppIndexName = paraMapName,
                            ModbusAddress = nModbusAddress,
                            RawMaxVal = nRawMaxVal,
                            RawMinVal = nRawMinVal,
                            RawDefVal = nRawDefVal,
                            AttributeCode1 = nAttribute1,
                            AttributeCode2 = nAttribute2,
                            CoEAddressStr = GlobalDefine.iniManager.SysMessageWorker.ReadString("CoE_ADDRESS", paraMapName, ""),
                            RawVal = 0,
                            RawVal_B = 0
                        });
                    }
                }

                for (int ii = 0; ii < nNumOfHiddenParaGroup_PerSlot; ii++)
                {
                    // Hidden groups are appended marked not visible; their items are built like
                    // safety items.
                    pHiddenGroupList.Add(new SM_ParaGroup() { IsGroupVisable = false });
                    for (int jj = 0; jj < nNumOfHiddenParas_PerGroup[ii]; jj++)
                    {
                        Int32 nGroupIndex = reader.ReadInt16();
                        Int32 nParaIndex = reader.ReadInt16();
                        Int32 nModbusAddress = reader.ReadInt16();
                        Int64 nRawMaxVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawMinVal = ((reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        Int64 nRawDefVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());

                        int nAttribute1 = reader.ReadInt16();
                        int nAttribute2 = reader.ReadInt16();

                        Jump_Blank(file, 16);
                        Jump_Blank(file, 10);

                        string paraMapName = "H" + nGroupIndex.ToString() + " - " + string.Format("{0:00}", nParaIndex);

                        pHiddenGroupList[pHiddenGroupList.Count - 1].AddParaModel(new SM_ParaModel(nRawDefVal)
                        {
                            Description = GlobalDefine.iniManager.SysMessageWorker.ReadString("SM_PARA", paraMapName + ".0", ""),
                            ParaName = GlobalDefine.iniManager.SysMessageWorker.ReadString("FUN_PARA_NAME", paraMapName, ""),
                            Symbol = GlobalDefine.iniManager.SysMessageWorker.ReadString("SYMBOL", paraMapName, ""),
                            RotaryUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            RawUnit = GlobalDefine.iniManager.UnitWorker.ReadString("SM-UNIT", paraMapName, ""),
                            AppIndexName = paraMapName,
                            ModbusAddress = nModbusAddress,
                            RawMaxVal = nRawMaxVal,
                            RawMinVal = nRawMinVal,
                            RawDefVal = nRawDefVal,
                            AttributeCode1 = nAttribute1,
                            AttributeCode2 = nAttribute2,
                            RawVal = 0,
                            RawVal_B = 0
                        });
                    }
                }

                // Returns true only after every group and record in the section has been read.
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_Config_FV1001() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Online/Setting Parameter Section
        /// </summary>
        private bool Read_Block_Para_FV1001(FileStream file, int startAddress, List<SM_ParaGroup> pParaGroupList, List<SM_FSoEObjGroup> pObjGroupList, List<SM_ParaGroup> pHiddenGroupList, PAR_SURCE_TYPE sourceType)
        {
            // Reads one value section at an absolute offset and stores each record by position:
            // record jj of group ii goes to item jj of group ii. The group and parameter numbers
            // in the file are read and ignored, so the lists must already hold the file's groups
            // in the same order. Too few groups or items throw an index exception, and the method
            // then returns false.
            try
            {
                file.Seek(startAddress, SeekOrigin.Begin);

                BinaryReader reader = new BinaryReader(file);

                // The expected SID follows sourceType, so asking for ONLINE at an offset that
                // holds a setting section fails here.
                if (reader.ReadInt16() != (int)(sourceType == PAR_SURCE_TYPE.ONLINE ? PAR_FILE_SECTION.PARA_SEC_DEVICE : PAR_FILE_SECTION.PARA_SEC_TOOL))
                    throw new Exception("SID incorrected.");

                // Length and an Int16 are read and discarded, then 8 bytes, which together cover
                // the 16-byte section head.
                reader.ReadInt32();
                reader.ReadInt16();

                Jump_Blank(file, 8);

                //Module Unit Number
                if (reader.ReadInt16() != 0x0001)
                    throw new Exception("Module RawUnit Number Error.");
                Jump_Blank(file, 14);

                // Slot number and start address are read and discarded, as in the configuration
                // reader.
                reader.ReadInt16();
                reader.ReadInt32();
                Jump_Blank(file, 10);

                reader.ReadInt16();//SID MSB
                reader.ReadInt16();//SID LSB
                reader.ReadInt16();//IO Data Object
                reader.ReadInt16();//Safety Communication Object

                System.Int16 nNumOfSafeParaGroup_PerSlot = reader.ReadInt16();      //每個模組的符合IEC安規之參數群組數 (Group Level)
                System.Int16 nNumOfObjGroup_PerSlot = reader.ReadInt16();           //每個FSoE Master的物件群組數 (Group Level)
                System.Int16 nNumOfHiddenParaGroup_PerSlot = reader.ReadInt16();    //每個模組的隱藏參數的參數群組數 (Group Level)

                reader.ReadInt16();//Number of submodule

                System.Int16[] nNumOfSafeParaInGroup = new Int16[nNumOfSafeParaGroup_PerSlot];      //每個符合IEC安規之群組的參數數 (Parameter Object Level)
                System.Int16[] nNumOfObjInGroup = new Int16[nNumOfObjGroup_PerSlot];                //每個FSoE Master的各物件群組的物件數 (Parameter Object Level)
                System.Int16[] nNumOfParaInHiddenGroup = new Int16[nNumOfHiddenParaGroup_PerSlot];  //每個隱藏群組的參數數 (Parameter Object Level)

                //讀取參數群組數的長度
                for (int ii = 0; ii < nNumOfSafeParaGroup_PerSlot; ii++)
                {
                    nNumOfSafeParaInGroup[ii] = reader.ReadInt16();
                }
                for (int ii = 0; ii < nNumOfObjGroup_PerSlot; ii++)
                {
                    nNumOfObjInGroup[ii] = reader.ReadInt16();
                }
                for (int ii = 0; ii < nNumOfHiddenParaGroup_PerSlot; ii++)
                {
                    nNumOfParaInHiddenGroup[ii] = reader.ReadInt16();
                }

                //填滿以讀取完，因要滿8格                
                int nBlankSize = 16 - ((nNumOfSafeParaGroup_PerSlot + nNumOfObjGroup_PerSlot + nNumOfHiddenParaGroup_PerSlot) % 8) * 2;
                // Same padding formula as the configuration reader, equal to what
                // Save_Block_Values writes.
                Jump_Blank(file, nBlankSize);

                //SafeIO
                for (int ii = 0; ii < nNumOfSafeParaGroup_PerSlot; ii++)//向下一群組
                {
                    for (int jj = 0; jj < nNumOfSafeParaInGroup[ii]; jj++)
                    {
                        reader.ReadInt16();//AppGroupIndex
                        reader.ReadInt16();//AppParaIndex
                        Int64 nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        // Safety items receive SettingVal and SettingVal_B whatever sourceType is,
                        // so online values also land in the setting fields.
                        pParaGroupList[ii]._paraModelList[jj].SettingVal = nVal;
                        nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        pParaGroupList[ii]._paraModelList[jj].SettingVal_B = nVal;
                        // Every item that is not read-only is flagged modified; read-only items
                        // get false.
                        pParaGroupList[ii]._paraModelList[jj].IsModified = !pParaGroupList[ii]._paraModelList[jj].IsReadOnly;

                        Jump_Blank(file, 4);
                    }
                }

                //FSoE
                for (int ii = 0; ii < nNumOfObjGroup_PerSlot; ii++)//向下一群組
                {
                    for (int jj = 0; jj < nNumOfObjInGroup[ii]; jj++)
                    {
                        reader.ReadInt16();//AppGroupIndex
                        reader.ReadInt16();//AppParaIndex
                        Int64 nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        // FSoE objects receive RawVal and RawVal_B rather than setting fields.
                        pObjGroupList[ii]._objList[jj].RawVal = nVal;
                        nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        pObjGroupList[ii]._objList[jj].RawVal_B = nVal;

                        Jump_Blank(file, 4);
                    }
                }

                //Hidden
                for (int ii = 0; ii < nNumOfHiddenParaGroup_PerSlot; ii++)//向下一群組
                {
                    for (int jj = 0; jj < nNumOfParaInHiddenGroup[ii]; jj++)
                    {
                        reader.ReadInt16();//AppGroupIndex
                        reader.ReadInt16();//AppParaIndex
                        Int64 nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        // Hidden items are filled like safety items. Password groups were written
                        // as zeros, so they come back as zeros.
                        pHiddenGroupList[ii]._paraModelList[jj].SettingVal = nVal;
                        nVal = (((Int64)reader.ReadUInt16() << 16) + reader.ReadUInt16());
                        pHiddenGroupList[ii]._paraModelList[jj].SettingVal_B = nVal;
                        pHiddenGroupList[ii]._paraModelList[jj].IsModified = !pHiddenGroupList[ii]._paraModelList[jj].IsReadOnly;

                        Jump_Blank(file, 4);
                    }
                }

                // Returns true after the last hidden record; bytes after the section are not read.
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::Read_Block_Para_FV1001() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Advances by reading and discarding nByteSize bytes. Reaching the end first throws
        /// EndOfStreamException, which the calling reader's catch turns into false. A count of zero
        /// or less skips nothing.
        /// </summary>
        private void Jump_Blank(FileStream file, int nByteSize)
        {
            BinaryReader reader = new BinaryReader(file);

            for (int ii = 0; ii < nByteSize; ii++)
            {
                reader.ReadByte();
            }
        }
        #endregion


        #region Functions_CRC
        private bool Append_File_CRC(FileStream file)
        {
            try
            {
                BinaryReader reader = new BinaryReader(file);
                // Reads to the end, so the checksum covers every section byte and nothing after
                // them.
                byte[] buf = reader.ReadBytes((int)file.Length);

                ushort result = CRC.ComputeChecksum(buf);
                // {0:X8} zero-pads the 16-bit result to 8 upper-case hex digits, so the trailer
                // text is always 14 characters.
                string crcCode = "@Code:" + string.Format("{0:X8}", result);

                BinaryWriter writer = new BinaryWriter(file);
                // Places the writer at the end of the file explicitly before writing the trailer.
                writer.Seek((int)file.Length, SeekOrigin.Begin);
                // BinaryWriter.Write(string) puts a length prefix before the text. For 14
                // characters that is one byte of value 14 followed by 14 bytes, so the trailer
                // adds 15 bytes.
                writer.Write(crcCode);

                return true;
            }
            catch(Exception ex)
            {
                debugMsg = "::Append_File_CRC() : " + ex.Message;
            }

            return false;
        }

        private bool Check_File_CRC(FileStream file)
        {
            try
            {
                BinaryReader reader = new BinaryReader(file);
                // Length − 6 − 8 − 1 stops just before the trailer's length-prefix byte, so buf
                // holds exactly the bytes that were checksummed when writing.
                byte[] buf = reader.ReadBytes((int)file.Length - "@Code:".Length - 8 - 1);
                // The byte skipped is the length prefix that BinaryWriter.Write(string) placed
                // before the text.
                reader.ReadByte();//因 "/r" 只 1 byte，而String 為2 Byte，會讀不到
                string chkStr = new string(reader.ReadChars("@Code:".Length + 8));

                //確認檔案檔頭
                if (!chkStr.Contains("@Code:"))
                    throw new Exception("CRC not found.");

                ushort result = CRC.ComputeChecksum(buf);

                // Compared as text, so the digits must match the {0:X8} format used when writing,
                // including upper case and zero padding.
                if (chkStr.Substring("@Code:".Length) != string.Format("{0:X8}", result))
                    throw new Exception("CRC not correct.");

                return true;
            }
            catch(Exception ex)
            {
                debugMsg = "::Check_File_CRC() : " + ex.Message;
            }

            return false;
        }
        #endregion
    }
}
