// Part of the drive simulator, which stands in for the servo drive with its safety module (a device).
// This file is the drive: a Modbus TCP server on 127.0.0.1 answering its holding registers (function 0x03)
// and the forward function that passes safety frames to the module (SafetyModule), under DriveModel.Sync.
// Tests start it in-process: new DriveServer().Start(0) listens on a free port, given by Port.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DriveSimulator
{
    /// <summary>
    /// Unlike the real drive, which is a separate device reached at its own network address, this
    /// server listens only on the loopback address. Of the drive's parameters it holds just three
    /// registers (drive alarm, P1.100 and station id), and a read that touches any other address
    /// gives exception 2. It handles only function 0x03 and the forward function 0x64, and any
    /// other function code gives exception 1.
    /// </summary>
    public class DriveServer : IDisposable
    {
        public DriveModel Model { get; }
        public int Port { get; private set; }

        private readonly SafetyModule module;
        private readonly List<Socket> clients = new List<Socket>();
        private TcpListener listener;
        private bool stopped;

        public DriveServer(DriveModel model = null)
        {
            Model = model ?? new DriveModel();
            module = new SafetyModule(Model);
        }

        /// <summary>Starts listening on 127.0.0.1:tcpPort (0 = a free port).</summary>
        public void Start(int tcpPort)
        {
            listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "DriveSimulator accept" }.Start();
        }

        /// <summary>Stops listening and drops every connection.</summary>
        public void Stop()
        {
            lock (clients)
            {
                stopped = true;
                if (listener != null) listener.Stop();
                foreach (Socket c in clients) c.Close();
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    lock (clients)
                    {
                        if (stopped)    // accepted while Stop ran: drop it as well
                        {
                            client.Close();
                            return;
                        }
                        clients.Add(client);
                    }
                    new Thread(() => ClientLoop(client)) { IsBackground = true, Name = "DriveSimulator client" }.Start();
                }
            }
            catch (Exception) { }   // listener stopped
        }

        private void ClientLoop(Socket client)
        {
            try
            {
                byte[] header = new byte[7];
                while (ReadExact(client, header))
                {
                    int len = (header[4] << 8) | header[5];
                    if (header[2] != 0 || header[3] != 0 || len < 2 || len > 254) break;  // not Modbus TCP
                    byte[] pdu = new byte[len - 1];
                    if (!ReadExact(client, pdu)) break;

                    byte[] reply = HandleRequest(header[6], pdu);
                    if (reply == null) continue;   // another station: no answer

                    byte[] adu = new byte[7 + reply.Length];
                    Buffer.BlockCopy(header, 0, adu, 0, 4);
                    adu[4] = (byte)((reply.Length + 1) >> 8);
                    adu[5] = (byte)(reply.Length + 1);
                    adu[6] = header[6];
                    Buffer.BlockCopy(reply, 0, adu, 7, reply.Length);
                    client.Send(adu);
                }
            }
            catch (Exception) { }   // connection dropped
            lock (clients) clients.Remove(client);
            client.Close();
        }

        private static bool ReadExact(Socket s, byte[] buf)
        {
            int got = 0;
            while (got < buf.Length)
            {
                int n = s.Receive(buf, got, buf.Length - got, SocketFlags.None);
                if (n == 0) return false;
                got += n;
            }
            return true;
        }

        /// <summary>The reply PDU to a request PDU for unit id unit, or null when the drive does not answer.</summary>
        private byte[] HandleRequest(byte unit, byte[] pdu)
        {
            lock (Model.Sync)
            {
                if (unit != Model.Station && unit != DriveMap.STATION_WILDCARD) return null;
                switch (pdu[0])
                {
                    case DriveMap.FC_READ_HOLDING_REGISTERS: return ReadHoldingRegisters(pdu);
                    case DriveMap.FWD_FUNCTION_CODE: return Forward(pdu);
                }
                return Exception(pdu[0], DriveMap.EXC_ILLEGAL_FUNCTION);
            }
        }

        private byte[] ReadHoldingRegisters(byte[] pdu)
        {
            if (pdu.Length != 5) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_VALUE);
            int address = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            if (count < 1 || count > 125) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_VALUE);

            byte[] reply = new byte[2 + count * 2];
            reply[0] = pdu[0];
            reply[1] = (byte)(count * 2);
            for (int i = 0; i < count; i++)
            {
                ushort value;
                if (!Model.ReadRegister(address + i, out value)) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_ADDRESS);
                reply[2 + i * 2] = (byte)(value >> 8);
                reply[3 + i * 2] = (byte)value;
            }
            return reply;
        }

        /// <summary>[fc][address type][address][length hi][length lo][data]: data goes to the safety module.</summary>
        private byte[] Forward(byte[] pdu)
        {
            if (pdu.Length < 5 || ((pdu[3] << 8) | pdu[4]) != pdu.Length - 5) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_VALUE);
            if (pdu[1] != DriveMap.FWD_ADDR_TYPE || pdu[2] != DriveMap.FWD_ADDR) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_ADDRESS);

            byte[] data = new byte[pdu.Length - 5];
            Buffer.BlockCopy(pdu, 5, data, 0, data.Length);
            if (!SafetyModule.IsEnvelopeCorrect(data)) return Exception(pdu[0], DriveMap.EXC_ILLEGAL_VALUE);

            byte[] answer = module.Process(data);
            byte[] reply = new byte[5 + answer.Length];
            Buffer.BlockCopy(pdu, 0, reply, 0, 3);
            reply[3] = (byte)(answer.Length >> 8);
            reply[4] = (byte)answer.Length;
            Buffer.BlockCopy(answer, 0, reply, 5, answer.Length);
            return reply;
        }

        private static byte[] Exception(byte functionCode, byte code)
        {
            return new byte[] { (byte)(functionCode | 0x80), code };
        }
    }
}
