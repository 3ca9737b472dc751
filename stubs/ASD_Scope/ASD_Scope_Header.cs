// Stands in for the drive maker's native communication library (ASD_SCOPE.ASD_Scope_Header, a P/Invoke
// wrapper around a vendor DLL), which is not available. This replacement does the real transport: a
// Modbus TCP client over sockets, one connection per numbered "port". It offers the three functions the
// application calls (ASD_StartDLL, ASD_StopDLL, Free_All_Port) and what DeviceCOMM needs: open and close
// a port to an IP address and TCP port, receive timeout, station (unit) id, read holding registers
// (function 0x03), the forward request that carries a safety frame to the safety module through the drive,
// and the text of the last error of a port.
//
// Forward request (function FWD_FUNCTION_CODE), request and reply alike:
//   [fc][address type][address][length hi][length lo][length bytes of data]
// An exception reply is [fc | 0x80][exception code], as for every Modbus function.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ASD_SCOPE
{
    public static class ASD_Scope_Header
    {
        #region Return codes
        public const int ASD_OK = 0;
        private const int ASD_ERR_PARAM = 1;           // bad argument (IP address, station, buffer)
        private const int ASD_ERR_NOT_OPEN = 2;        // port not open
        private const int ASD_ERR_CONNECT = 3;         // TCP connection could not be made
        private const int ASD_ERR_SOCKET = 4;          // connection broken while sending or receiving
        public const int ASD_ERR_TIMEOUT = 5;          // no reply within the receive timeout
        public const int ASD_ERR_EXCEPTION = 6;        // the drive answered with a Modbus exception
        private const int ASD_ERR_REPLY = 7;           // reply with another function code or malformed
        public const int ASD_ERR_RECV_SIZE = 8;        // reply data length differs from its length field
        public const int ASD_ERR_ADDR_TYPE = 9;        // forward reply names another address type
        public const int ASD_ERR_ADDR = 10;            // forward reply names another address
        #endregion

        private const byte FC_READ_HOLDING_REGISTERS = 0x03;
        private const byte FWD_FUNCTION_CODE = 0x64;
        private const int DEFAULT_RECV_TIMEOUT_MS = 1000;
        private const int CONNECT_TIMEOUT_MS = 2000;
        private const byte DEFAULT_STATION = 0xFF;

        private class PortEntry
        {
            public Socket socket;
            public string ip;
            public int tcpPort;
            public int recvTimeoutMs = DEFAULT_RECV_TIMEOUT_MS;
            public byte station = DEFAULT_STATION;
            public ushort transactionID;
        }

        private static readonly object tableLock = new object();
        private static readonly Dictionary<int, PortEntry> ports = new Dictionary<int, PortEntry>();
        private static readonly Dictionary<int, string> lastError = new Dictionary<int, string>();

        /// <summary>Initialises the library: an empty port table and no error texts.</summary>
        public static bool ASD_StartDLL()
        {
            Free_All_Port();
            lock (tableLock) lastError.Clear();
            return true;
        }

        /// <summary>Releases the library: every port is closed.</summary>
        public static bool ASD_StopDLL()
        {
            Free_All_Port();
            return true;
        }

        public static void Free_All_Port()
        {
            List<int> ids;
            lock (tableLock) ids = new List<int>(ports.Keys);
            foreach (int id in ids) ASD_ClosePort(id);
        }

        /// <summary>
        /// Opens port portId as a TCP connection to ip:tcpPort. A port already open to the same
        /// address is kept; one open to another address is closed first.
        /// </summary>
        public static int ASD_OpenTcpPort(int portId, string ip, int tcpPort)
        {
            IPAddress addr;
            if (ip == null || !IPAddress.TryParse(ip, out addr) || addr.AddressFamily != AddressFamily.InterNetwork)
                return SetError(portId, ASD_ERR_PARAM, "Invalid IP address \"" + ip + "\".");
            if (tcpPort <= 0 || tcpPort > 65535)
                return SetError(portId, ASD_ERR_PARAM, "Invalid TCP port " + tcpPort + ".");

            PortEntry entry = GetPort(portId);
            if (entry != null)
            {
                lock (entry)
                {
                    if (entry.socket != null && entry.ip == ip && entry.tcpPort == tcpPort)
                        return SetError(portId, ASD_OK, "");
                }
                ASD_ClosePort(portId);
            }

            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult ar = s.BeginConnect(addr, tcpPort, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                {
                    s.Close();
                    return SetError(portId, ASD_ERR_CONNECT, "Connect to " + ip + ":" + tcpPort + " timed out.");
                }
                s.EndConnect(ar);
                s.NoDelay = true;
            }
            catch (Exception ex)
            {
                s.Close();
                return SetError(portId, ASD_ERR_CONNECT, "Connect to " + ip + ":" + tcpPort + " failed: " + ex.Message);
            }

            lock (tableLock) ports[portId] = new PortEntry { socket = s, ip = ip, tcpPort = tcpPort };
            return SetError(portId, ASD_OK, "");
        }

        /// <summary>Closes the port; closing a port that is not open is no error.</summary>
        public static int ASD_ClosePort(int portId)
        {
            PortEntry entry;
            lock (tableLock)
            {
                if (ports.TryGetValue(portId, out entry)) ports.Remove(portId);
            }
            if (entry != null)
            {
                lock (entry) CloseSocket(entry);
            }
            return SetError(portId, ASD_OK, "");
        }

        public static bool ASD_IsPortOpen(int portId)
        {
            PortEntry entry = GetPort(portId);
            if (entry == null) return false;
            lock (entry) return entry.socket != null;
        }

        public static int ASD_SetRecvTimeout(int portId, int sec, int usec)
        {
            long ms = (long)sec * 1000 + usec / 1000;
            if (sec < 0 || usec < 0 || ms <= 0 || ms > int.MaxValue)
                return SetError(portId, ASD_ERR_PARAM, "Invalid receive timeout " + sec + " s " + usec + " us.");
            PortEntry entry = GetPort(portId);
            if (entry == null) return SetError(portId, ASD_ERR_NOT_OPEN, "Port " + portId + " is not open.");
            lock (entry) entry.recvTimeoutMs = (int)ms;
            return SetError(portId, ASD_OK, "");
        }

        public static int ASD_SetStation(int portId, int station)
        {
            if (station < 0 || station > 255)
                return SetError(portId, ASD_ERR_PARAM, "Invalid station " + station + ".");
            PortEntry entry = GetPort(portId);
            if (entry == null) return SetError(portId, ASD_ERR_NOT_OPEN, "Port " + portId + " is not open.");
            lock (entry) entry.station = (byte)station;
            return SetError(portId, ASD_OK, "");
        }

        /// <summary>Modbus function 0x03: reads count registers from address into values.</summary>
        public static int ASD_ReadHoldingRegs(int portId, int address, int count, ushort[] values, out int exceptionCode)
        {
            exceptionCode = 0;
            if (count < 1 || count > 125 || values == null || values.Length < count || address < 0 || address > 0xFFFF)
                return SetError(portId, ASD_ERR_PARAM, "Invalid register read request.");

            byte[] pdu = { FC_READ_HOLDING_REGISTERS, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count };
            byte[] reply;
            int ret = Transact(portId, pdu, out reply, out exceptionCode);
            if (ret != ASD_OK) return ret;

            if (reply.Length < 2 || reply[1] != reply.Length - 2)
                return SetError(portId, ASD_ERR_RECV_SIZE, "Read registers: reply size " + reply.Length + " does not match its byte count.");
            if (reply[1] != count * 2)
                return SetError(portId, ASD_ERR_RECV_SIZE, "Read registers: " + reply[1] + " bytes received, " + (count * 2) + " expected.");
            for (int i = 0; i < count; i++) values[i] = (ushort)((reply[2 + i * 2] << 8) | reply[3 + i * 2]);
            return SetError(portId, ASD_OK, "");
        }

        /// <summary>
        /// Forward request: sends txLen bytes of txData to the target (addrType, addr) inside the drive
        /// and copies the data of the reply into rxData (rxLen bytes).
        /// </summary>
        public static int ASD_ForwardData(int portId, byte addrType, byte addr, byte[] txData, int txLen,
            byte[] rxData, out int rxLen, out int exceptionCode)
        {
            rxLen = 0;
            exceptionCode = 0;
            if (txData == null || txLen < 0 || txLen > txData.Length || txLen > 247 || rxData == null)
                return SetError(portId, ASD_ERR_PARAM, "Invalid forward request.");

            byte[] pdu = new byte[5 + txLen];
            pdu[0] = FWD_FUNCTION_CODE;
            pdu[1] = addrType;
            pdu[2] = addr;
            pdu[3] = (byte)(txLen >> 8);
            pdu[4] = (byte)txLen;
            Buffer.BlockCopy(txData, 0, pdu, 5, txLen);

            byte[] reply;
            int ret = Transact(portId, pdu, out reply, out exceptionCode);
            if (ret != ASD_OK) return ret;

            if (reply.Length < 5 || ((reply[3] << 8) | reply[4]) != reply.Length - 5)
                return SetError(portId, ASD_ERR_RECV_SIZE, "Forward: reply size " + reply.Length + " does not match its length field.");
            if (reply[1] != addrType)
                return SetError(portId, ASD_ERR_ADDR_TYPE, "Forward: reply address type " + reply[1] + ", " + addrType + " sent.");
            if (reply[2] != addr)
                return SetError(portId, ASD_ERR_ADDR, "Forward: reply address " + reply[2] + ", " + addr + " sent.");
            if (reply.Length - 5 > rxData.Length)
                return SetError(portId, ASD_ERR_RECV_SIZE, "Forward: reply of " + (reply.Length - 5) + " bytes exceeds the buffer.");

            rxLen = reply.Length - 5;
            Buffer.BlockCopy(reply, 5, rxData, 0, rxLen);
            return SetError(portId, ASD_OK, "");
        }

        /// <summary>Text of the last error on the port ("" after a success).</summary>
        public static string ASD_GetErrMsg(int portId)
        {
            string msg;
            lock (tableLock) return lastError.TryGetValue(portId, out msg) ? msg : "";
        }

        #region Transport

        private static PortEntry GetPort(int portId)
        {
            PortEntry entry;
            lock (tableLock) return ports.TryGetValue(portId, out entry) ? entry : null;
        }

        private static int SetError(int portId, int code, string msg)
        {
            lock (tableLock) lastError[portId] = msg;
            return code;
        }

        private static void CloseSocket(PortEntry entry)
        {
            if (entry.socket == null) return;
            try { entry.socket.Close(); } catch (Exception) { }
            entry.socket = null;
        }

        /// <summary>
        /// One Modbus TCP transaction on the port's station. Replies to earlier transactions (which
        /// timed out) are skipped by their transaction id. A broken connection closes the port.
        /// </summary>
        private static int Transact(int portId, byte[] pdu, out byte[] reply, out int exceptionCode)
        {
            reply = null;
            exceptionCode = 0;
            PortEntry entry = GetPort(portId);
            if (entry == null) return SetError(portId, ASD_ERR_NOT_OPEN, "Port " + portId + " is not open.");

            lock (entry)
            {
                if (entry.socket == null) return SetError(portId, ASD_ERR_NOT_OPEN, "Port " + portId + " is not open.");

                ushort tid = ++entry.transactionID;
                byte[] adu = new byte[7 + pdu.Length];
                adu[0] = (byte)(tid >> 8);
                adu[1] = (byte)tid;
                adu[4] = (byte)((pdu.Length + 1) >> 8);
                adu[5] = (byte)(pdu.Length + 1);
                adu[6] = entry.station;
                Buffer.BlockCopy(pdu, 0, adu, 7, pdu.Length);

                try
                {
                    // Leftovers of a reply that came after its timeout are dropped first.
                    while (entry.socket.Available > 0) entry.socket.Receive(new byte[entry.socket.Available]);
                    entry.socket.Send(adu);
                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(entry.recvTimeoutMs);
                    while (true)
                    {
                        byte[] header = new byte[7];
                        if (!Receive(entry.socket, header, deadline))
                            return SetError(portId, ASD_ERR_TIMEOUT, "No reply from " + entry.ip + ":" + entry.tcpPort + " within " + entry.recvTimeoutMs + " ms.");
                        int len = (header[4] << 8) | header[5];
                        if (len < 2 || len > 254) throw new InvalidOperationException("invalid Modbus TCP header.");
                        byte[] body = new byte[len - 1];
                        if (!Receive(entry.socket, body, deadline))
                            return SetError(portId, ASD_ERR_TIMEOUT, "Incomplete reply from " + entry.ip + ":" + entry.tcpPort + " within " + entry.recvTimeoutMs + " ms.");
                        if (((header[0] << 8) | header[1]) != tid || header[6] != entry.station) continue;   // stale reply

                        reply = body;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    CloseSocket(entry);
                    return SetError(portId, ASD_ERR_SOCKET, "Communication with " + entry.ip + ":" + entry.tcpPort + " failed: " + ex.Message);
                }

                if (reply[0] == (pdu[0] | 0x80) && reply.Length >= 2)
                {
                    exceptionCode = reply[1];
                    return SetError(portId, ASD_ERR_EXCEPTION, "Modbus exception " + exceptionCode + " on function 0x" + pdu[0].ToString("X2") + ".");
                }
                if (reply[0] != pdu[0])
                    return SetError(portId, ASD_ERR_REPLY, "Reply with function 0x" + reply[0].ToString("X2") + " to function 0x" + pdu[0].ToString("X2") + ".");
            }
            return ASD_OK;
        }

        /// <summary>Fills buf completely; false on timeout. Throws when the peer closed the connection.</summary>
        private static bool Receive(Socket s, byte[] buf, DateTime deadline)
        {
            int got = 0;
            while (got < buf.Length)
            {
                int waitMs = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (waitMs <= 0 || !s.Poll(waitMs * 1000, SelectMode.SelectRead)) return false;
                int n = s.Receive(buf, got, buf.Length - got, SocketFlags.None);
                if (n == 0) throw new InvalidOperationException("connection closed by the drive.");
                got += n;
            }
            return true;
        }
        #endregion
    }
}
