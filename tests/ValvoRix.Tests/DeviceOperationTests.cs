/*
 * Runs SM_Device's operations against a SimulatorFixture. Each test seeds register blocks in the
 * two simulated MCUs, links a shipped-model device to the simulator through Online, and calls the
 * operations. It then checks both the device's parameter models and what the simulator stored.
 * Mcu[0] feeds the A-side values (RawVal, SettingVal) and Mcu[1] the B-side values (the _B
 * members), as the alarm asserts show. Each test ends by releasing the device inside the using
 * block that disposes the simulator.
 */
using System.Collections.Generic;
using ValvoRix;
using ValvoRix.Models;
using Xunit;

namespace ValvoRix.Tests
{
    /// <summary>
    /// The device operations of SM_Device, called as the view models call them, through
    /// SM_Para_Worker and DeviceCOMM to the simulator.
    /// </summary>
    [Collection(SimulatorFixture.Collection)]
    public class DeviceOperationTests : ShippedModel
    {
        /// <summary>
        /// Each group's registers start at 0x3000 plus 0x20 per group index, so group index 2 would
        /// start at 0x3040; this is the STO block.
        /// </summary>
        private const int STO = 0x3000 + 0x20 * (int)SAFE_GROUP_NAME.STO;

        /// <summary>A device of the shipped model linked to the simulator, as GoOnlineProcess links it.</summary>
        private SM_Device Online(SimulatorFixture sim)
        {
            // The device comes from the shipped model with no simulator yet, so it must be linked
            // before Connect.
            SM_Device dev = NewDevice("Axis_1");
            sim.Link(dev.Comm);
            // On failure the assert message is the communication layer's own error text rather
            // than the device's debug message.
            Assert.True(dev.Comm.Connect(), dev.Comm.GetDllErrMsg());
            return dev;
        }

        /// <summary>
        /// Writing the same value to both MCUs keeps A and B equal, so any later A/B comparison
        /// sees no difference unless a test writes one side only.
        /// </summary>
        private static void SetBoth(SimulatorFixture sim, int group, int slot, uint value)
        {
            sim.Model.Mcu[0].GetSaved(group)[slot] = value;
            sim.Model.Mcu[1].GetSaved(group)[slot] = value;
        }

        /// <summary>CommViewModel.GoOnlineProcess, then the upload of all groups.</summary>
        [Fact]
        public void ConnectLoginAndUpload()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                // All three password levels are set, so the status read later is neither NULL nor
                // NOT_SET, and "2222" matches level 2.
                new string[] { "1111", "2222", "3333" }.CopyTo(sim.Model.Passwords, 0);
                SetBoth(sim, STO, 2, 500);
                SetBoth(sim, 0x3000 + 0x20 * (int)SAFE_GROUP_NAME.RATIO, 6, 1);
                // Group index 20, slot 0, is read back below as the first FSoE object's raw value.
                SetBoth(sim, 0x3000 + 0x20 * 20, 0, 0x1234);
                SM_Device dev = Online(sim);

                Assert.True(dev.ReadFirmwareVersion(), dev.GetDebugMsg());
                // The simulator's firmware version is expected to equal the model's configuration
                // version.
                Assert.Equal(dev.ConfigVerStr, dev.FirmwareVersionStr);
                bool isHook;
                Assert.True(dev.IsSafetyModuleHookMode(out isHook), dev.GetDebugMsg());
                Assert.False(isHook);
                Assert.True(dev.ReadSerialNumberAndModelName(), dev.GetDebugMsg());
                Assert.Equal(sim.Model.SerialNumber, dev.SerialNumber);
                Assert.True(dev.ClearParaState(), dev.GetDebugMsg());
                PWD_STATE state;
                Assert.True(dev.ReadPasswordStatus(out state), dev.GetDebugMsg());
                Assert.False(state == PWD_STATE.NULL || state == PWD_STATE.NOT_SET);
                bool authEqual;
                Assert.True(dev.Login("2222", 2, out authEqual), dev.GetDebugMsg());
                Assert.True(authEqual);
                Assert.True(dev.ReadOperationMode(), dev.GetDebugMsg());
                Assert.Equal(OPERATION_MODE.FSOE_INPUT, dev.OperationMode);

                // The values read back depend on what both MCUs hold: the STO slot written by
                // SetBoth shows up as both SettingVal and SettingVal_B.
                Assert.True(dev.ReadAllGroup(), dev.GetDebugMsg());
                Assert.True(dev.ParaWorker.IsEverUploadPara);
                SM_ParaModel item = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO]._paraModelList[2];
                Assert.Equal(500, item.SettingVal);
                Assert.Equal(500, item.SettingVal_B);
                Assert.Equal(0x1234, dev.ParaWorker.FSoEobjList[0]._objList[0].RawVal);
                dev.ReleaseDevice();
            }
        }

        /// <summary>
        /// DownloadAllViewModel: download the modified groups, then confirm (the module's checksums
        /// must match the tool's) or cancel; what a later read returns changes only on confirm.
        /// </summary>
        [Fact]
        public void DownloadAllThenConfirmOrCancel()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                SM_Device dev = Online(sim);
                SM_Para_Worker worker = dev.ParaWorker;
                // Setting a value marks its group modified, so DownloadAndSave sends exactly the
                // STO, SS1 and SLS1 groups.
                worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO]._paraModelList[2].SettingVal = 700;
                worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0].SettingVal = 3000;
                worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SLS1]._paraModelList[0].SettingVal = 1200;
                Assert.True(DownloadAndSave(worker, SAVING_CMD.CONFIRM), worker.GetDebugMsg());
                // After a confirm, MCU B's saved block holds the new value.
                Assert.Equal(700u, sim.Model.Mcu[1].GetSaved(STO)[2]);
                // The confirm path re-reads the image and syncs, which is how the B-side setting
                // gets the downloaded 3000.
                Assert.Equal(3000, worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0].SettingVal_B);

                // Upload again, by a device that took nothing from this one: the factory scaling applies.
                dev.ReleaseDevice();
                dev = Online(sim);
                worker = dev.ParaWorker;
                Assert.True(dev.ReadAllGroup(), dev.GetDebugMsg());
                Assert.Equal(700, worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO]._paraModelList[2].SettingVal);
                // The stored 1200 is reported as a scaled 7200 by the fresh device's model
                // scaling.
                Assert.Equal(7200m, worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SLS1]._paraModelList[0].ScaledVal);

                worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0].SettingVal = 10;
                worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SLS1]._paraModelList[0].SettingVal = 1000;
                Assert.True(DownloadAndSave(worker, SAVING_CMD.CANCEL), worker.GetDebugMsg());
                Assert.Empty(sim.Model.Mcu[0].Pending);     // every downloaded group got its cancel
                Assert.True(worker.ReadParaGroupImage(worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]), worker.GetDebugMsg());
                // After the cancel, the module still holds 3000 from the earlier confirm, not the
                // 10 that was just sent.
                Assert.Equal(3000, worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0].RawVal);

                sim.Model.ServoOn = true;
                // With servo on, the simulator rejects the write: MCU A reports a register error
                // with exception code 9, and the device marks a communication error.
                Assert.False(worker.DownloadParaGroup(worker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]));
                Assert.Equal(SAFETY_DATA_ERROR.MCU_REG_ERROR, worker.packageHandler.MCU_A_Error);
                Assert.Equal(9, worker.packageHandler.MCU_A_ExceptionCode);
                Assert.True(dev.IsCommError);
                dev.ReleaseDevice();
            }
        }

        /// <summary>DownloadGroups and SavingGroup of DownloadAllViewModel, for the safety groups.</summary>
        private static bool DownloadAndSave(SM_Para_Worker worker, SAVING_CMD cmd)
        {
            // Save commands go only to groups that were actually downloaded, and only after every
            // download succeeded. The first failure returns false and leaves the remaining groups
            // untouched.
            List<SM_ParaGroup> downloaded = new List<SM_ParaGroup>();
            foreach (SM_ParaGroup group in worker.SafeParaGroupList)
            {
                if (!group.IsGroupModified) continue;
                if (!worker.DownloadParaGroup(group)) return false;
                downloaded.Add(group);
            }
            foreach (SM_ParaGroup group in downloaded)
            {
                if (!worker.SavingGroupRequest(group, cmd)) return false;
                // A cancel skips the read-back because the module's values did not change.
                if (cmd == SAVING_CMD.CANCEL) continue;
                // On confirm, the group image is re-read and the setting values are synced with
                // the online values so the tool and the module agree.
                if (!worker.ReadParaGroupImage(group) || !worker.SyncGroupSettingVal_wtih_OnlineVal(group)) return false;
            }
            return true;
        }

        /// <summary>PasswordSettingViewModel and LogInViewModel.</summary>
        [Fact]
        public void PasswordsAndLogin()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                SM_Device dev = Online(sim);
                PWD_STATE state;
                Assert.True(dev.ReadPasswordStatus(out state), dev.GetDebugMsg());
                Assert.Equal(PWD_STATE.NOT_SET, state);

                // Three passwords of different lengths (2, 3 and 8 characters) go one per level;
                // the third is stored in the simulator's Passwords[2].
                Assert.True(dev.WritePassword(new string[] { "01", "345", "67890123" }), dev.GetDebugMsg());
                Assert.Equal("67890123", sim.Model.Passwords[2]);
                Assert.True(dev.ReadPasswordStatus(out state), dev.GetDebugMsg());
                Assert.Equal(PWD_STATE.SUCCESS, state);

                bool authEqual;
                // Login succeeds as a call even on a mismatch; authEqual carries the result. "345"
                // is the level 2 password, so it does not match at level 3.
                Assert.True(dev.Login("345", 3, out authEqual), dev.GetDebugMsg());
                Assert.False(authEqual);
                Assert.True(dev.Login("67890123", 3, out authEqual), dev.GetDebugMsg());
                Assert.True(authEqual);
                Assert.True(dev.ReadPasswordStatus(out state), dev.GetDebugMsg());
                Assert.Equal(PWD_STATE.LEVEL_3, state);
                dev.ReleaseDevice();
            }
        }

        /// <summary>AlarmViewModel: current alarm and history of MCU A and B, reset, history clear.</summary>
        [Fact]
        public void AlarmsResetAndClear()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                // Alarms are raised before connecting, so the first read already sees them. MCU A
                // gets two alarms and MCU B one.
                sim.Model.Mcu[0].RaiseAlarm(0x5E01);
                sim.Model.Mcu[0].RaiseAlarm(0x5D01);
                sim.Model.Mcu[1].RaiseAlarm(0x5D02);
                SM_Device dev = Online(sim);
                bool isHook;
                Assert.True(dev.IsSafetyModuleHookMode(out isHook), dev.GetDebugMsg());
                Assert.False(isHook);
                // No other read happens between IsSafetyModuleHookMode and these asserts, so that
                // check refreshes this alarm list. Slot 0 holds the latest alarm of each MCU.
                List<SM_ParaModel> alarm = dev.ParaWorker.HiddenParaGroupList[13]._paraModelList;
                Assert.Equal(0x5D01, alarm[0].RawVal);
                Assert.Equal(0x5D02, alarm[0].RawVal_B);
                Assert.Equal(0x5E01, alarm[2].RawVal);
                Assert.Equal(0, alarm[2].RawVal_B);

                // After a reset, slot 0 is zero on both MCUs and A's 0x5D01 moves into the history
                // at slot 1.
                Assert.True(dev.AlarmReset(), dev.GetDebugMsg());
                Assert.True(dev.IsSafetyModuleHookMode(out isHook), dev.GetDebugMsg());
                Assert.Equal(0, alarm[0].RawVal + alarm[0].RawVal_B);
                Assert.Equal(0x5D01, alarm[1].RawVal);

                // Clearing the fault records empties the history slots of both MCUs.
                Assert.True(dev.FaultRecordsClear(), dev.GetDebugMsg());
                Assert.True(dev.IsSafetyModuleHookMode(out isHook), dev.GetDebugMsg());
                Assert.Equal(0, alarm[1].RawVal + alarm[2].RawVal + alarm[1].RawVal_B);

                // An alarm that a reset cannot release puts the module in hook mode.
                sim.Model.Mcu[1].RaiseAlarm(0x5C11);
                Assert.True(dev.IsSafetyModuleHookMode(out isHook), dev.GetDebugMsg());
                Assert.True(isHook);
                dev.ReleaseDevice();
            }
        }

        /// <summary>
        /// FactoryResetViewModel.ClickReset (serial number, reset, then the alarms until 0x5C10; an
        /// upload then shows the model defaults) and MainDialogViewModel.SafetyPositionClear_Click; a
        /// reset is refused with 98 while servo on.
        /// </summary>
        [Fact]
        public void ParameterResetAndSafetyPositionClear()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                // Hidden groups follow the 61 safety-group slots, so a hidden group's block is at
                // index 61 plus its hidden index.
                int encOther = 0x3000 + 0x20 * (61 + (int)HIDE_GROUP_NAME.ENC_OTHER);
                // The position value is checked to be zero on MCU B after SafetyPositionClear.
                SetBoth(sim, encOther, 0, 123456);
                SetBoth(sim, 0x3000 + 0x20 * (int)SAFE_GROUP_NAME.RATIO, 0, 10000);
                // Servo is on before connecting, so the first reset is refused with
                // SERVO_ON_DISABLE_ACTION and code 98.
                sim.Model.ServoOn = true;
                SM_Device dev = Online(sim);
                Assert.True(dev.ReadSerialNumberAndModelName(), dev.GetDebugMsg());

                Assert.False(dev.ParameterReset());
                Assert.Equal(SAFETY_DATA_ERROR.SERVO_ON_DISABLE_ACTION, dev.ParaWorker.packageHandler.MCU_A_Error);
                Assert.Equal(98, dev.ParaWorker.packageHandler.MCU_A_ExceptionCode);

                sim.Model.ServoOn = false;
                Assert.True(dev.ParameterReset(), dev.GetDebugMsg());
                // The reset leaves 0x5C10 in MCU A's slot 0 and in MCU B's slot 1.
                Assert.True(dev.ReadAlarmHistory(), dev.GetDebugMsg());
                Assert.Equal(0x5C10, dev.ParaWorker.HiddenParaGroupList[13]._paraModelList[0].RawVal);
                Assert.Equal(0x5C10, dev.ParaWorker.HiddenParaGroupList[13]._paraModelList[1].RawVal_B);

                Assert.True(dev.ReadAllGroup(), dev.GetDebugMsg());
                SM_ParaModel ratio = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0];
                // The 10000 seeded before the reset is replaced by the model's default on both
                // MCUs.
                Assert.Equal(ratio.RawDefVal, ratio.SettingVal);
                Assert.Equal(ratio.RawDefVal, ratio.SettingVal_B);

                Assert.True(dev.SafetyPositionClear(), dev.GetDebugMsg());
                Assert.Equal(0u, sim.Model.Mcu[1].GetSaved(encOther)[0]);
                dev.ReleaseDevice();
            }
        }

        /// <summary>
        /// DIOViewModel's DI/DO monitor (UpdateAllDSIOInfo, then each row's state) and
        /// ParaMonitorViewModel.ShowMonitorValue on a hidden item: live values of the MONITOR group;
        /// then one item read alone.
        /// </summary>
        [Fact]
        public void MonitorsReadLiveValues()
        {
            using (SimulatorFixture sim = new SimulatorFixture())
            {
                SM_Device dev = Online(sim);
                // The monitor block's address is taken from the group itself rather than computed
                // from the group index.
                int monitor = dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.MONITOR].ModbusAddressOfGroup;
                sim.Model.Mcu[0].GetSaved(monitor)[0] = 0x05;   // DSI1 and DSI3 active on MCU A
                sim.Model.Mcu[1].GetSaved(monitor)[0] = 0x01;   // only DSI1 on MCU B
                sim.Model.Mcu[0].GetSaved(monitor)[1] = 0x02;   // DSO2 on
                Assert.True(dev.DIOWorker.UpdateAllDSIOInfo(), dev.DIOWorker.GetDebugMsg());
                bool state;
                // DSI n is bit n-1 of slot 0: 0x05 sets bits 0 and 2, so DSI3 is on for A, while
                // B's 0x01 leaves DSI3 off.
                Assert.True(dev.DIOWorker.Get_DSI_Status(3, MCU_Type.MASTER, out state));
                Assert.True(state);
                Assert.True(dev.DIOWorker.Get_DSI_Status(3, MCU_Type.SLAVER, out state));
                Assert.False(state);
                // DSO states come from MCU A's slot 1: 0x02 is bit 1, so DSO2 is on and DSO1 is
                // off.
                Assert.True(dev.DIOWorker.Get_DSO_Control(2, out state));
                Assert.True(state);
                Assert.True(dev.DIOWorker.Get_DSO_Control(1, out state));
                Assert.False(state);

                SM_ParaModel par = dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.MONITOR]._paraModelList[2];
                SetBoth(sim, monitor, 2, 1);
                // AppGroupIndex counts from the start of all groups; subtracting 61 gives the
                // position in HiddenParaGroupList.
                Assert.True(dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[par.AppGroupIndex - 61]), dev.ParaWorker.GetDebugMsg());
                Assert.Equal("1", par.RawValStr);

                // One item alone (ReadPara): the checksum comes from slot 15, as in a group read.
                SM_ParaGroup sto = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.STO];
                SetBoth(sim, STO, 15, 0x4321);
                // Count - 1 is the last item of the group, which maps to slot 15.
                Assert.True(dev.ParaWorker.ReadPara(sto, sto.Count - 1), dev.ParaWorker.GetDebugMsg());
                Assert.Equal(0x4321, sto._paraModelList[sto.Count - 1].RawVal);
                dev.ReleaseDevice();
            }
        }
    }
}
