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
                DeviceCOMM comm = sim.Link(new DeviceCOMM());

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
                Assert.True(Directory.Exists(Path.Combine(ShippedModel.DataFolder(), "Model", ShippedModel.Model, fwVerStr)), fwVerStr);
            }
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
                comm = sim.Link(new DeviceCOMM());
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
        /// with the error cleared, and its reply decodes.
        /// </summary>
        [Fact]
        public void DriveExceptionIsReportedAndClearedByTheNextForward()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                DeviceCOMM comm = sim.Link(new DeviceCOMM());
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
