using System;
using System.IO;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection(SimulatorFixture.Collection)]
    public class DeviceCommTests
    {
        /// <summary>
        /// The link part of CommViewModel.GoOnlineProcess: the station comes from the drive (asked
        /// with the default wildcard station) and P1.100 decides whether the module is enabled.
        /// </summary>
        [Fact]
        public void GoOnlineAtLinkLevel()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                sim.Model.Station = 7;
                DeviceCOMM comm = sim.NewComm();

                Assert.True(comm.Connect(), comm.GetDllErrMsg());
                Assert.True(comm.CheckOnline(), comm.GetDllErrMsg());
                Assert.True(comm.Set_RecvTimeOut(0, 2000000));
                short stationID;
                Assert.True(comm.ReadStationID_fromDrive(out stationID), comm.GetDllErrMsg());
                Assert.Equal(7, stationID);
                Assert.True(comm.Set_Station(stationID));
                comm.StationID = stationID;

                bool isSettingCheck;
                Assert.True(comm.IsDriveSettingSafetyCardCorrect(out isSettingCheck), comm.GetDllErrMsg());
                Assert.True(isSettingCheck);
                sim.Model.P1_100 = 0x0010;     // X digit 0: safety module disabled
                Assert.True(comm.IsDriveSettingSafetyCardCorrect(out isSettingCheck), comm.GetDllErrMsg());
                Assert.False(isSettingCheck);

                Assert.True(comm.Set_RecvTimeOut(0, 500000));
                Assert.True(comm.DisConnect());
                Assert.False(comm.CheckOnline());
            }
        }

        /// <summary>
        /// AddDeviceViewModel.ReadFwVersion: the version read from the module names a configuration
        /// folder of the shipped model data. (AddDevice leaves Port at its default 502; the test
        /// points it at the simulator.)
        /// </summary>
        [Fact]
        public void ReadSafetyFirmwareVersionNamesAConfigFolder()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                DeviceCOMM comm = new DeviceCOMM();
                comm.IPAddress = SimulatorFixture.IP;
                comm.ComPortID = comm.ConvertIPToPortID(SimulatorFixture.IP);
                comm.Port = sim.Port;

                Assert.True(comm.Connect(), comm.GetDllErrMsg());
                long ver;
                Assert.True(comm.ReadSafetyFwVer(out ver), comm.GetDllErrMsg());
                Assert.True(comm.DisConnect());

                string fwVerStr = "V" + string.Format("{0:X4}", ver).ToUpper();
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "AlteVex.sln"))) root = Path.GetDirectoryName(root);
                Assert.True(Directory.Exists(Path.Combine(root, "002_ASDASafe", "Data", "Model", "ACS3-SF0301", fwVerStr)), fwVerStr);
            }
        }

        /// <summary>
        /// Safety frames built and decoded by SafetyData_Worker as SM_Para_Worker does: a read
        /// decodes; a download followed by a cancelled saving request leaves the group as it was,
        /// one followed by an accepted request (the module's CRCs matching the image's) is what a
        /// later read returns, in both MCUs.
        /// </summary>
        [Fact]
        public void DownloadAndSavingRequestChangeWhatIsRead()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                DeviceCOMM comm = sim.NewComm();
                Assert.True(comm.Connect(), comm.GetDllErrMsg());
                SafetyData_Worker frames = new SafetyData_Worker { getNewSequenceID_Func = comm.GetSequenceID };
                int group = 0x3000 + 0x20 * (int)SAFE_GROUP_NAME.STO;
                long[] before = ReadGroup(comm, frames, group);

                SM_ParaGroup tempParaGroup = new SM_ParaGroup();
                long[] image = new long[16];
                image[0] = 1234;
                image[3] = -5;
                image[14] = (tempParaGroup.GetDateInfo() << 16) + tempParaGroup.GetToolVerInfo();
                Assert.True(tempParaGroup.CalculateAndAppendCheckSum(image));

                DownloadImage(comm, frames, group, image);
                Forward(comm, frames.Get_SavingRequest_NetworkData(group, SAVING_CMD.CANCEL));
                Assert.Equal(before, ReadGroup(comm, frames, group));

                DownloadImage(comm, frames, group, image);
                byte[] rx = Forward(comm, frames.Get_SavingRequest_NetworkData(group, SAVING_CMD.ACCEPT));
                short crc_A, crc_B;
                bool ok_A, ok_B;
                Assert.True(frames.Decode_SavingRequestRx((ushort)group, rx, out crc_A, out crc_B, out ok_A, out ok_B), frames.GetDebugMsg());
                Assert.True(ok_A && ok_B);
                Assert.Equal((short)image[15], crc_A);
                Assert.Equal((short)image[15], crc_B);
                Assert.Equal(image, ReadGroup(comm, frames, group));
                comm.DisConnect();
            }
        }

        private static byte[] Forward(DeviceCOMM comm, byte[] tx)
        {
            byte[] rx;
            Assert.True(comm.CMD_Fordward_To_SM(tx.Length, tx, out rx), comm.GetDllErrMsg());
            return rx;
        }

        private static long[] ReadGroup(DeviceCOMM comm, SafetyData_Worker frames, int group)
        {
            long[] mcu_A, mcu_B;
            Assert.True(frames.Decode_ReadRegister_Rx(group, Forward(comm, frames.Get_ReadGroup_NetworkData(group)), out mcu_A, out mcu_B), frames.GetDebugMsg());
            Assert.Equal(mcu_A, mcu_B);
            return mcu_A;
        }

        /// <summary>The image laid out as SM_Para_Worker.BuildParameterImageData does, sent and its echo checked.</summary>
        private static void DownloadImage(DeviceCOMM comm, SafetyData_Worker frames, int group, long[] image)
        {
            byte[] payload = new byte[SafetyData_Worker.PAYLOAD_LEN];
            payload[0] = (byte)(group >> 8);
            payload[1] = (byte)group;
            for (int i = 0; i < 14; i++)
            {
                payload[2 + i * 4] = (byte)(image[i] >> 8);
                payload[3 + i * 4] = (byte)image[i];
                payload[4 + i * 4] = (byte)(image[i] >> 24);
                payload[5 + i * 4] = (byte)(image[i] >> 16);
            }
            for (int i = 0; i < 4; i++) payload[58 + i] = (byte)(image[14] >> (24 - 8 * i));
            payload[62] = (byte)(image[15] >> 8);
            payload[63] = (byte)image[15];

            byte[] parameterImage = new byte[64];
            Buffer.BlockCopy(payload, 2, parameterImage, 0, 64);
            byte[] rx = Forward(comm, frames.Get_DownloadImage_NetworkData(group, parameterImage));
            Assert.True(frames.Decode_DownloadRegister_Rx(payload, rx), frames.GetDebugMsg());
        }

        /// <summary>
        /// No listener: Connect fails with the library's text. The drive going away mid-session: the
        /// forward fails with a forward error. DisConnect is true twice.
        /// </summary>
        [Fact]
        public void LostDriveGivesForwardAndConnectErrors()
        {
            DeviceCOMM comm;
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                comm = sim.NewComm();
                Assert.True(comm.Connect(), comm.GetDllErrMsg());
            }

            SafetyData_Worker frames = new SafetyData_Worker { getNewSequenceID_Func = comm.GetSequenceID };
            byte[] rx;
            Assert.False(comm.CMD_Fordward_To_SM(SafetyData_Worker.NETWORK_DATA_LEN, frames.Get_ReadGroup_NetworkData(0x3000), out rx));
            Assert.Contains(comm.ForwordErrorCode, new[] { FORWARD_ERROR.REC_TIMEOUT_OCCUR, FORWARD_ERROR.Unexpected_Communication_Failed });
            Assert.NotEqual(string.Empty, comm.GetDllErrMsg());
            Assert.True(comm.DisConnect());
            Assert.True(comm.DisConnect());

            Assert.False(comm.Connect());
            Assert.NotEqual(string.Empty, comm.GetDllErrMsg());
        }

        /// <summary>
        /// A frame the drive refuses gives a Modbus exception with its code; the next forward starts
        /// with the error cleared.
        /// </summary>
        [Fact]
        public void DriveExceptionIsReportedAndClearedByTheNextForward()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                DeviceCOMM comm = sim.NewComm();
                Assert.True(comm.Connect(), comm.GetDllErrMsg());
                SafetyData_Worker frames = new SafetyData_Worker { getNewSequenceID_Func = comm.GetSequenceID };
                byte[] tx = frames.Get_ReadGroup_NetworkData(0x3000);
                tx[150] ^= 0xFF;    // network CRC broken
                byte[] rx;

                Assert.False(comm.CMD_Fordward_To_SM(tx.Length, tx, out rx));
                Assert.Equal(FORWARD_ERROR.MODBUS_RESP_ERROR, comm.ForwordErrorCode);
                Assert.Equal(3, comm.ModbusErrorCode);

                tx = frames.Get_ReadGroup_NetworkData(0x3000);
                Assert.True(comm.CMD_Fordward_To_SM(tx.Length, tx, out rx), comm.GetDllErrMsg());
                Assert.Equal(FORWARD_ERROR.NO_ERROR, comm.ForwordErrorCode);
                long[] mcu_A, mcu_B;
                Assert.True(frames.Decode_ReadRegister_Rx(0x3000, rx, out mcu_A, out mcu_B), frames.GetDebugMsg());
                comm.DisConnect();
            }
        }
    }
}
