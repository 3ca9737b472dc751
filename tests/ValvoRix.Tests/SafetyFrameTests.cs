/*
 * Checks SafetyData_Worker's request frames and reply decoding against replies assembled byte by
 * byte in this class. Reply lays out a 151-byte frame holding two 73-byte MCU sections, each
 * carrying its own CRC, then a CRC over the whole frame. The worker's sequence source always
 * returns 7, the sequence every test reply carries. The tests cover read, download, saving and
 * firmware-update frames, and the CRC, identifier, group and exception-code refusals.
 */
using System;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection("GlobalDefine")]
    public class SafetyFrameTests
    {
        /// <summary>
        /// The group goes out high byte first, as 0x30, 0x20, both in requests and in reply
        /// payloads.
        /// </summary>
        private const int Group = 0x3020;
        /// <summary>
        /// xunit builds a new class instance per test, so each test gets its own worker and error
        /// state.
        /// </summary>
        private readonly SafetyData_Worker worker = new SafetyData_Worker() { getNewSequenceID_Func = () => 7 };

        /// <summary>
        /// A reply after the frame layout: identifier, length 149, the MCU A and MCU B frames
        /// (source, destination 0xF0, sequence, length 71, function code, 66-byte payload, CRC),
        /// then the network CRC, each CRC high byte first.
        /// </summary>
        private static byte[] Reply(byte sequence, byte codeA, byte[] payloadA, byte codeB, byte[] payloadB)
        {
            // Length 149 covers bytes 0 to 148, and the network CRC fills bytes 149 and 150; byte
            // 1 stays zero.
            byte[] rx = new byte[151];
            rx[0] = 0x55;
            rx[2] = 149;
            for (int m = 0; m < 2; m++)
            {
                // Each section is 71 CRC-covered bytes plus 2 CRC bytes, so MCU A starts at 3 and
                // MCU B at 76.
                int start = 3 + 73 * m;
                rx[start] = (byte)(m == 0 ? 0xF2 : 0xF3);
                rx[start + 1] = 0xF0;
                rx[start + 2] = sequence;
                rx[start + 3] = 71;
                rx[start + 4] = m == 0 ? codeA : codeB;
                Buffer.BlockCopy(m == 0 ? payloadA : payloadB, 0, rx, start + 5, 66);
                // The section CRC is written before the network CRC, so the network CRC covers it.
                PutCrc(rx, start, 71);
            }
            PutCrc(rx, 0, 149);
            return rx;
        }

        /// <summary>
        /// Writes the CRC of data[start..start+length) just past that range, high byte first; for
        /// start 0 and length 149 it fills bytes 149 and 150.
        /// </summary>
        private static void PutCrc(byte[] data, int start, int length)
        {
            byte[] part = new byte[length];
            Buffer.BlockCopy(data, start, part, 0, length);
            ushort crc = CRC.ComputeChecksum(part);
            data[start + length] = (byte)(crc >> 8);
            data[start + length + 1] = (byte)crc;
        }

        private static byte[] Payload(params byte[] head)
        {
            byte[] payload = new byte[66];
            Buffer.BlockCopy(head, 0, payload, 0, head.Length);
            return payload;
        }

        [Fact]
        public void RequestsAreBuiltAndRepliesDecoded()
        {
            byte[] read = worker.Get_ReadGroup_NetworkData(Group);
            // 0x95 is 149; a request reverses the reply's source and destination, sending 0xF0 to
            // 0xF2 and 0xF3.
            Assert.Equal(new byte[] { 0x55, 0x00, 0x95, 0xF0, 0xF2, 7, 71, 0x5A, 0x30, 0x20 }, new ArraySegment<byte>(read, 0, 10));
            Assert.Equal(new byte[] { 0xF0, 0xF3, 7, 71, 0x5A }, new ArraySegment<byte>(read, 76, 5));
            Assert.True(worker.Is_Rx_NetworkData_FormatCorrect(Reply(7, 0x5A, Payload(), 0x5A, Payload())));

            // Register 0 = 0x00020001 (low word first), register 1 = -2.
            byte[] regs = Payload(0x30, 0x20, 0x00, 0x01, 0x00, 0x02, 0xFF, 0xFE, 0xFF, 0xFF);
            long[] a, b;
            // Each register is two words, low word first: 0x0001 then 0x0002 gives 0x00020001 =
            // 131073, and 0xFFFE then 0xFFFF gives 0xFFFFFFFE, read as -2.
            Assert.True(worker.Decode_ReadRegister_Rx(Group, Reply(7, 0x5A, regs, 0x5A, regs), out a, out b));
            Assert.Equal(new long[] { 131073, -2 }, new[] { a[0], a[1] });
            Assert.Equal(131073, b[0]);

            byte[] image = new byte[64];
            image[3] = 0x2A;
            byte[] download = worker.Get_DownloadImage_NetworkData(Group, image);
            byte[] expected = new byte[66];
            // Bytes 8 to 73 of the request are MCU A's payload; image[3] shows up at payload index
            // 5, and the reply echoes that payload under code 0x5D.
            Buffer.BlockCopy(download, 8, expected, 0, 66);
            Assert.Equal(0x2A, expected[5]);
            Assert.True(worker.Decode_DownloadRegister_Rx(expected, Reply(7, 0x5D, expected, 0x5D, expected)));

            byte[] saving = worker.Get_SavingRequest_NetworkData(Group, SAVING_CMD.CONFIRM);
            Assert.Equal(new byte[] { 0x55, 0x30, 0x20, 1 }, new[] { saving[7], saving[8], saving[9], saving[10] });
            short crcA, crcB;
            bool resA, resB;
            // From this answer the test expects crcA 0x1234 and crcB 0xABCD, both high byte first,
            // and resA true; MCU B's section carries only the group.
            byte[] answer = Payload(0x30, 0x20, 0x12, 0x34, 0xAB, 0xCD, 1, 0);
            Assert.True(worker.Decode_SavingRequestRx(Group, Reply(7, 0x55, answer, 0x55, Payload(0x30, 0x20)), out crcA, out crcB, out resA, out resB));
            Assert.Equal(0x1234, crcA);
            Assert.Equal(unchecked((short)0xABCD), crcB);
            Assert.True(resA);
            Assert.False(resB);

            // A firmware update frame keeps its command flag when an MCU gets no data.
            byte[] update = worker.Get_FW_Update_NetworkData(UPDATE_CMD_FLAG.EOF, new byte[] { 0xAB }, null);
            // The EOF flag 0x0E comes first in each payload, followed by the data, with 0xFF where
            // no data is given (MCU B at 76 + 5 = 81).
            Assert.Equal(new byte[] { 0x0E, 0xAB, 0xFF }, new ArraySegment<byte>(update, 8, 3));
            Assert.Equal(new byte[] { 0x0E, 0xFF }, new ArraySegment<byte>(update, 81, 2));
        }

        [Fact]
        public void BadCrcAndWrongIdentifierAreRefused()
        {
            worker.Get_ReadGroup_NetworkData(Group);
            byte[] rx = Reply(7, 0x5A, Payload(0x30, 0x20), 0x5A, Payload(0x30, 0x20));
            // Flips the low byte of the network CRC.
            rx[150] ^= 1;
            long[] a, b;
            Assert.False(worker.Decode_ReadRegister_Rx(Group, rx, out a, out b));
            Assert.Equal(NETWORK_DATA_ERROR.CRC_Error, worker.Network_Error);

            // ID_Error is expected here even though the CRC no longer matches either.
            rx[0] = 0x56;
            Assert.False(worker.Decode_ReadRegister_Rx(Group, rx, out a, out b));
            Assert.Equal(NETWORK_DATA_ERROR.ID_Error, worker.Network_Error);
        }

        /// <summary>
        /// A reply naming another group is refused for that MCU; an exception function code (code +
        /// 0x80) carries the module's exception code, here 98 (refused while servo on), and is
        /// reported as MCU_REG_ERROR.
        /// </summary>
        [Fact]
        public void WrongGroupAndExceptionRepliesAreRefused()
        {
            worker.Get_ReadGroup_NetworkData(Group);
            long[] a, b;
            // Only MCU A's payload names the other group, 0x3040.
            Assert.False(worker.Decode_ReadRegister_Rx(Group, Reply(7, 0x5A, Payload(0x30, 0x40), 0x5A, Payload(0x30, 0x20)), out a, out b));
            Assert.Equal(SAFETY_DATA_ERROR.Group_NotMatch, worker.MCU_A_Error);
            Assert.Equal(SAFETY_DATA_ERROR.NO_ERROR, worker.MCU_B_Error);

            // 0xDA is 0x5A + 0x80, and payload byte 1 carries the exception code.
            Assert.False(worker.Decode_ReadRegister_Rx(Group, Reply(7, 0x5A, Payload(0x30, 0x20), 0xDA, Payload(0x00, 98)), out a, out b));
            Assert.Equal(SAFETY_DATA_ERROR.MCU_REG_ERROR, worker.MCU_B_Error);
            Assert.Equal(98, worker.MCU_B_ExceptionCode);
            Assert.Equal(0, a[0]);
        }
    }
}
