// Part of the drive simulator, which stands in for the servo drive with its safety module (a device).
// This file is the safety module: it answers the 151-byte frames the drive forwards to it
// (0x5D download image, 0x55 saving request, 0x5A read group), one 73-byte frame per MCU, from DriveModel,
// and the service commands downloaded to SERVICE_COMMAND (alarm reset, fault records clear, parameter
// reset, safety position clear, login).
using System;
using System.Collections.Generic;
using System.Text;

namespace DriveSimulator
{
    /// <summary>An exception reply of one MCU (function code + 0x80, code in payload bytes 0..1).</summary>
    public class ModuleException : Exception
    {
        public readonly int Code;

        public ModuleException(int code, string message) : base(message)
        {
            Code = code;
        }
    }

    public class SafetyModule
    {
        public const int NETWORK_DATA_LEN = 151;
        public const int SAFETY_DATA_LEN = 73;
        public const int PAYLOAD_LEN = 66;
        public const byte DATA_IDENTIFIER = 0x55;
        public const byte HOST_ID = 0xF0;
        public static readonly byte[] MCU_ID = { 0xF2, 0xF3 };

        public const byte DOWNLOAD_IMAGE_CODE = 0x5D;
        public const byte SAVING_REQUEST_CODE = 0x55;
        public const byte READ_N_REGISTER_CODE = 0x5A;
        public const byte EXCEPTION_SHIFT = 0x80;

        public const int GROUP_BASE = 0x3000;
        public const int GROUP_LAST = 0x3FE0;
        public const int FIRST_HIDDEN_GROUP = GROUP_BASE + 61 * 0x20;      // hidden groups apply on download
        public const int GROUP_FW_VERSION = GROUP_BASE + (61 + 15) * 0x20; // hidden group FW_VERSION, slot 0
        public const int GROUP_GENERAL = GROUP_BASE + 61 * 0x20;            // model name, slots 0..3
        public const int GROUP_PASSWORD_1 = GROUP_BASE + (61 + 3) * 0x20;   // PASSWORD_1..3 follow
        public const int GROUP_ENC_OTHER = GROUP_BASE + (61 + 10) * 0x20;   // safety positions, slots 0..1
        public const int GROUP_SERIAL_NO = GROUP_BASE + (61 + 12) * 0x20;   // serial number, slots 0..3
        public const int GROUP_ALARM = GROUP_BASE + (61 + 13) * 0x20;       // slot 0 current, 1..5 history

        // Service commands: an image downloaded to SERVICE_COMMAND, slot 0 the command, 1..13 arguments.
        public const int SERVICE_COMMAND = 0x3FE0;
        public const uint CMD_ALARM_RESET = 1;
        public const uint CMD_FAULT_RECORDS_CLEAR = 2;
        public const uint CMD_PARAMETER_RESET = 3;          // factory images back, alarm 0x5C10 afterwards
        public const uint CMD_SAFETY_POSITION_CLEAR = 4;
        public const uint CMD_LOGIN = 0x10;                 // slot 1 level, slots 2..3 password text
        public const uint ALARM_PARAMETER_RESET = 0x5C10;
        public const int EXC_SERVO_ON_PROTECTION = 9;       // download of a safety group while servo on
        public const int EXC_PASSWORD_MISMATCH = 80;
        public const int EXC_NOT_AVAILABLE_SERVO_ON = 98;   // parameter reset / position clear while servo on
        public const uint PWD_NOT_SET = 0x99;               // password status when none is stored

        private readonly DriveModel model;

        public SafetyModule(DriveModel model)
        {
            this.model = model;
        }

        /// <summary>True when the envelope (identifier, length field, CRC) of a forwarded frame is right.</summary>
        public static bool IsEnvelopeCorrect(byte[] data)
        {
            return data.Length == NETWORK_DATA_LEN && data[0] == DATA_IDENTIFIER &&
                ((data[1] << 8) | data[2]) == NETWORK_DATA_LEN - 2 && Crc16.Check(data, NETWORK_DATA_LEN - 2);
        }

        /// <summary>Answers a request envelope (checked by IsEnvelopeCorrect) with a reply envelope.</summary>
        public byte[] Process(byte[] request)
        {
            byte[][] payloads = new byte[2][];
            byte[] codes = new byte[2];
            byte[] sequence = new byte[2];
            for (int mcu = 0; mcu < 2; mcu++)
            {
                byte[] frame = new byte[SAFETY_DATA_LEN];
                Buffer.BlockCopy(request, 3 + mcu * SAFETY_DATA_LEN, frame, 0, SAFETY_DATA_LEN);
                byte[] payload = new byte[PAYLOAD_LEN];
                Buffer.BlockCopy(frame, 5, payload, 0, PAYLOAD_LEN);
                sequence[mcu] = frame[2];
                codes[mcu] = frame[4];
                try
                {
                    if (frame[0] != HOST_ID || frame[1] != MCU_ID[mcu] || frame[3] != SAFETY_DATA_LEN - 2 || !Crc16.Check(frame, SAFETY_DATA_LEN - 2))
                        throw new ModuleException(DriveMap.EXC_ILLEGAL_VALUE, "frame header or CRC error");
                    payloads[mcu] = Handle(mcu, frame[4], payload);
                }
                catch (ModuleException ex)
                {
                    codes[mcu] = (byte)(frame[4] | EXCEPTION_SHIFT);
                    payloads[mcu] = new byte[PAYLOAD_LEN];
                    payloads[mcu][0] = (byte)(ex.Code >> 8);
                    payloads[mcu][1] = (byte)ex.Code;
                }
            }

            // A saving reply carries both MCUs' results: [group][own CRC][other CRC][own OK][other OK].
            if (codes[0] == SAVING_REQUEST_CODE && codes[1] == SAVING_REQUEST_CODE)
            {
                for (int mcu = 0; mcu < 2; mcu++)
                {
                    payloads[mcu][4] = payloads[1 - mcu][2];
                    payloads[mcu][5] = payloads[1 - mcu][3];
                    payloads[mcu][7] = payloads[1 - mcu][6];
                }
            }

            byte[] reply = new byte[NETWORK_DATA_LEN];
            reply[0] = DATA_IDENTIFIER;
            reply[1] = (byte)((NETWORK_DATA_LEN - 2) >> 8);
            reply[2] = (byte)(NETWORK_DATA_LEN - 2);
            for (int mcu = 0; mcu < 2; mcu++)
            {
                int start = 3 + mcu * SAFETY_DATA_LEN;
                reply[start] = MCU_ID[mcu];
                reply[start + 1] = HOST_ID;
                reply[start + 2] = sequence[mcu];
                reply[start + 3] = SAFETY_DATA_LEN - 2;
                reply[start + 4] = codes[mcu];
                Buffer.BlockCopy(payloads[mcu], 0, reply, start + 5, PAYLOAD_LEN);
                Crc16.Append(reply, start, SAFETY_DATA_LEN - 2);
            }
            Crc16.Append(reply, 0, NETWORK_DATA_LEN - 2);
            return reply;
        }

        /// <summary>One MCU's answer to one request payload; the reply payload or a ModuleException.</summary>
        private byte[] Handle(int mcu, byte code, byte[] payload)
        {
            int group = (payload[0] << 8) | payload[1];
            if (code != DOWNLOAD_IMAGE_CODE && code != SAVING_REQUEST_CODE && code != READ_N_REGISTER_CODE)
                throw new ModuleException(DriveMap.EXC_ILLEGAL_FUNCTION, "unknown function code");
            if (group < GROUP_BASE || group > GROUP_LAST || (group & 0x1F) != 0)
                throw new ModuleException(DriveMap.EXC_ILLEGAL_ADDRESS, "no such group");

            McuState state = model.Mcu[mcu];
            byte[] reply = new byte[PAYLOAD_LEN];
            reply[0] = payload[0];
            reply[1] = payload[1];

            if (code == READ_N_REGISTER_CODE)
            {
                uint[] image = ReadImage(mcu, group);
                for (int i = 0; i < 16; i++)
                {
                    reply[2 + i * 4] = (byte)(image[i] >> 8);
                    reply[3 + i * 4] = (byte)image[i];
                    reply[4 + i * 4] = (byte)(image[i] >> 24);
                    reply[5 + i * 4] = (byte)(image[i] >> 16);
                }
            }
            else if (code == DOWNLOAD_IMAGE_CODE)
            {
                uint[] image = new uint[16];
                for (int i = 0; i < 14; i++)
                {
                    int b = 2 + i * 4;
                    image[i] = ((uint)payload[b + 2] << 24) | ((uint)payload[b + 3] << 16) | ((uint)payload[b] << 8) | payload[b + 1];
                }
                image[14] = ((uint)payload[58] << 24) | ((uint)payload[59] << 16) | ((uint)payload[60] << 8) | payload[61];
                image[15] = ((uint)payload[62] << 8) | payload[63];
                if (group == SERVICE_COMMAND) ServiceCommand(state, image);
                else if (group < FIRST_HIDDEN_GROUP && model.ServoOn) throw new ModuleException(EXC_SERVO_ON_PROTECTION, "servo on");
                else if (group >= FIRST_HIDDEN_GROUP && PasswordLevel(group) < 0) state.Saved[group] = image;
                else state.Pending[group] = image;
                Buffer.BlockCopy(payload, 0, reply, 0, PAYLOAD_LEN);
            }
            else
            {
                uint[] image;
                bool hasPending = state.Pending.TryGetValue(group, out image);
                if (!hasPending) image = state.GetSaved(group);
                ushort crc = ImageChecksum(image);
                bool ok = crc == (image[15] & 0xFFFF);
                if (payload[2] == 1 && ok && hasPending)
                {
                    if (PasswordLevel(group) >= 0) model.Passwords[PasswordLevel(group)] = ImageText(image, 0, 2);
                    else state.Saved[group] = image;
                }
                state.Pending.Remove(group);
                reply[2] = (byte)(crc >> 8);
                reply[3] = (byte)crc;
                reply[6] = (byte)(ok ? 1 : 0);
            }
            return reply;
        }

        /// <summary>What a read of the group returns: the saved image, with the module's own values filled in.</summary>
        private uint[] ReadImage(int mcu, int group)
        {
            McuState state = model.Mcu[mcu];
            uint[] image = (uint[])state.GetSaved(group).Clone();
            switch (group)
            {
                case GROUP_FW_VERSION: image[0] = model.FirmwareVersion; break;
                case GROUP_GENERAL: TextImage(model.ModelName, image, 0, 4); break;
                case GROUP_SERIAL_NO: TextImage(model.SerialNumber, image, 0, 4); break;
                case GROUP_ALARM:
                    image[0] = state.AlarmCurrent;
                    Array.Copy(state.AlarmHistory, 0, image, 1, state.AlarmHistory.Length);
                    break;
            }
            if (PasswordLevel(group) >= 0)      // the password itself is never read back
            {
                image[0] = model.Passwords[PasswordLevel(group)] == null ? PWD_NOT_SET : (uint)model.AuthorityLevel;
                image[1] = 0;
            }
            return image;
        }

        /// <summary>Carries out a service command for one MCU, or throws its exception.</summary>
        private void ServiceCommand(McuState state, uint[] image)
        {
            switch (image[0])
            {
                case CMD_ALARM_RESET:
                    state.AlarmCurrent = 0;
                    break;
                case CMD_FAULT_RECORDS_CLEAR:
                    Array.Clear(state.AlarmHistory, 0, state.AlarmHistory.Length);
                    break;
                case CMD_PARAMETER_RESET:
                    if (model.ServoOn) throw new ModuleException(EXC_NOT_AVAILABLE_SERVO_ON, "servo on");
                    state.Pending.Clear();
                    foreach (int group in new List<int>(state.Saved.Keys))
                    {
                        if (group < FIRST_HIDDEN_GROUP) state.Saved.Remove(group);
                    }
                    Array.Clear(model.Passwords, 0, model.Passwords.Length);
                    model.AuthorityLevel = 0;
                    state.RaiseAlarm(ALARM_PARAMETER_RESET);
                    break;
                case CMD_SAFETY_POSITION_CLEAR:
                    if (model.ServoOn) throw new ModuleException(EXC_NOT_AVAILABLE_SERVO_ON, "servo on");
                    uint[] positions = state.GetSaved(GROUP_ENC_OTHER);
                    positions[0] = 0;
                    positions[1] = 0;
                    break;
                case CMD_LOGIN:
                    int level = (int)image[1];
                    if (level < 1 || level > 3 || model.Passwords[level - 1] == null || model.Passwords[level - 1] != ImageText(image, 2, 2))
                        throw new ModuleException(EXC_PASSWORD_MISMATCH, "password mismatch");
                    model.AuthorityLevel = level;
                    break;
                default:
                    throw new ModuleException(DriveMap.EXC_ILLEGAL_VALUE, "unknown service command");
            }
        }

        /// <summary>0..2 for the groups PASSWORD_1..3, else -1.</summary>
        private static int PasswordLevel(int group)
        {
            int k = (group - GROUP_PASSWORD_1) / 0x20;
            return group >= GROUP_PASSWORD_1 && k < 3 ? k : -1;
        }

        /// <summary>ASCII text in count slots from first on, 4 characters per slot, first in the high byte, up to a 0.</summary>
        private static string ImageText(uint[] image, int first, int count)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < count * 4; i++)
            {
                char c = (char)((image[first + i / 4] >> (24 - 8 * (i % 4))) & 0xFF);
                if (c == '\0') break;
                text.Append(c);
            }
            return text.ToString();
        }

        private static void TextImage(string text, uint[] image, int first, int count)
        {
            for (int i = 0; i < count * 4; i++)
            {
                image[first + i / 4] = (image[first + i / 4] << 8) | (i < text.Length ? (byte)text[i] : 0u);
            }
        }

        /// <summary>Group checksum: CRC over slots 0..13, each packed little-endian.</summary>
        public static ushort ImageChecksum(uint[] image)
        {
            byte[] data = new byte[14 * 4];
            for (int i = 0; i < 14; i++)
            {
                data[i * 4] = (byte)image[i];
                data[i * 4 + 1] = (byte)(image[i] >> 8);
                data[i * 4 + 2] = (byte)(image[i] >> 16);
                data[i * 4 + 3] = (byte)(image[i] >> 24);
            }
            return Crc16.Compute(data, 0, data.Length);
        }
    }
}
