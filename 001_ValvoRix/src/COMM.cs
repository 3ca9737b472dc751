using ASD_SCOPE;
using System;

namespace ValvoRix
{
    /// <summary>
    /// The link to one drive: a Modbus TCP port of the communication library (ASD_Scope_Header),
    /// numbered by ComPortID. It reads the few drive registers the connect sequence needs and
    /// forwards the 151-byte safety frames to the safety module through the drive. All traffic of
    /// one instance goes through one lock, because several pollers share a device.
    /// </summary>
    public class DeviceCOMM
    {
        #region ------------------- Define -------------------

        /// <summary>
        /// Drive registers: drive parameter Pg.nnn is register (g &lt;&lt; 8) + nnn. The drive
        /// simulator (stubs/DriveSimulator) answers the same numbers.
        /// </summary>
        private const int REG_DRIVE_ALARM = 0x0001;      // P0.001 drive alarm code
        private const int REG_P1_100 = 0x0164;           // P1.100 safety card setting, X = lowest hex digit
        private const int REG_STATION_ID = 0x0300;       // P3.000 station id of the drive

        /// <summary>
        /// Forward request target inside the drive: the safety module. The function code itself
        /// is ASD_Scope_Header.FWD_FUNCTION_CODE.
        /// </summary>
        private const byte FWD_ADDR_TYPE = 0x01;
        private const byte FWD_ADDR = 0x01;

        /// <summary>Unit id the drive answers whatever its station; the default StationID.</summary>
        private const short STATION_WILDCARD = 0xFF;

        private const int FW_VERSION_GROUP_ADDRESS = 0x3000 + ((61 + (int)HIDE_GROUP_NAME.FW_VERSION) << 5);

        private readonly object commLock = new object();
        private readonly object sequenceLock = new object();
        private byte sequenceID = 0;
        private readonly SafetyData_Worker packageHandler = new SafetyData_Worker();

        private string _ipAddress = string.Empty;
        private FORWARD_ERROR _forwordErrorCode = FORWARD_ERROR.NONE;
        private int _modbusErrorCode = 0;
        private string dllErrMsg = string.Empty;

        #endregion ------------------- Define -------------------

        #region ------------------- Get Method -------------------

        private string debugMsg = "";
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        /// <summary>
        /// Text of the last error of the communication library or the link; empty after a
        /// success.
        /// </summary>
        public string GetDllErrMsg()
        {
            return dllErrMsg;
        }

        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value ?? string.Empty; }
        }
        public int Port { get; set; } = 502;
        public short StationID { get; set; } = STATION_WILDCARD;
        public int ComPortID { get; set; }

        public FORWARD_ERROR ForwordErrorCode
        {
            get { return _forwordErrorCode; }
        }
        public int ModbusErrorCode
        {
            get { return _modbusErrorCode; }
        }

        #endregion ------------------- Get Method --------------------

        public DeviceCOMM()
        {
            packageHandler.getNewSequenceID_Func = new GetSequenceID_Method(GetSequenceID);
        }

        #region ------------------- Public Methods -------------------

        /// <summary>
        /// Port number of an IP address: the IPv4 address as a 32-bit number, so the same address
        /// always gives the same port and different addresses never share one. 0 for text that is
        /// no IPv4 address.
        /// </summary>
        public int ConvertIPToPortID(string ip)
        {
            System.Net.IPAddress addr;
            if (ip == null || !System.Net.IPAddress.TryParse(ip, out addr) || addr.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return 0;
            byte[] b = addr.GetAddressBytes();
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        /// <summary>
        /// Opens the port to IPAddress:Port and sets StationID on it. A port already open to the
        /// same address is kept.
        /// </summary>
        public bool Connect()
        {
            lock (commLock)
            {
                int ret = ASD_Scope_Header.ASD_OpenTcpPort(ComPortID, IPAddress, Port);
                if (ret == ASD_Scope_Header.ASD_OK) ret = ASD_Scope_Header.ASD_SetStation(ComPortID, StationID);
                return CheckDll(ret, "Connect");
            }
        }

        /// <summary>Closes the port; true also when it was not open.</summary>
        public bool DisConnect()
        {
            lock (commLock)
            {
                return CheckDll(ASD_Scope_Header.ASD_ClosePort(ComPortID), "DisConnect");
            }
        }

        /// <summary>True when the port is open and the drive answers a read of its alarm register.</summary>
        public bool CheckOnline()
        {
            lock (commLock)
            {
                if (!ASD_Scope_Header.ASD_IsPortOpen(ComPortID))
                {
                    dllErrMsg = "Port " + ComPortID.ToString() + " is not open.";
                    return false;
                }
                ushort alarm;
                return ReadRegister(REG_DRIVE_ALARM, out alarm, "CheckOnline");
            }
        }

        /// <summary>Receive timeout of the port, in seconds plus microseconds.</summary>
        public bool Set_RecvTimeOut(int sec, int usec)
        {
            lock (commLock)
            {
                return CheckDll(ASD_Scope_Header.ASD_SetRecvTimeout(ComPortID, sec, usec), "Set_RecvTimeOut");
            }
        }

        /// <summary>Station id used on the port from now on.</summary>
        public bool Set_Station(short id)
        {
            lock (commLock)
            {
                return CheckDll(ASD_Scope_Header.ASD_SetStation(ComPortID, id), "Set_Station");
            }
        }

        /// <summary>Reads the drive's own station id, asking with the wildcard unit id.</summary>
        public bool ReadStationID_fromDrive(out short id)
        {
            id = 0;
            lock (commLock)
            {
                ushort value = 0;
                bool isRead = CheckDll(ASD_Scope_Header.ASD_SetStation(ComPortID, STATION_WILDCARD), "ReadStationID_fromDrive") &&
                    ReadRegister(REG_STATION_ID, out value, "ReadStationID_fromDrive");
                ASD_Scope_Header.ASD_SetStation(ComPortID, StationID);     // back to the station in use
                id = (short)value;
                return isRead;
            }
        }

        /// <summary>
        /// Reads drive parameter P1.100; ok when its X digit enables the safety module
        /// (1 IO, 2 FSoE, 3 FSoE + normal DI, 4 FSoE + safety DI).
        /// </summary>
        public bool IsDriveSettingSafetyCardCorrect(out bool ok)
        {
            ok = false;
            lock (commLock)
            {
                ushort value;
                if (!ReadRegister(REG_P1_100, out value, "IsDriveSettingSafetyCardCorrect")) return false;
                int x = value & 0x000F;
                ok = (x >= 1 && x <= 4);
                return true;
            }
        }

        /// <summary>
        /// Firmware version of the safety module: item 0 of the hidden group FW_VERSION, read
        /// from MCU A with a read-group frame.
        /// </summary>
        public bool ReadSafetyFwVer(out long ver)
        {
            ver = 0;
            lock (commLock)
            {
                byte[] tx = packageHandler.Get_ReadGroup_NetworkData(FW_VERSION_GROUP_ADDRESS);
                byte[] rx;
                if (!CMD_Fordward_To_SM(tx.Length, tx, out rx)) return false;

                long[] mcu_A, mcu_B;
                if (!packageHandler.Decode_ReadRegister_Rx(FW_VERSION_GROUP_ADDRESS, rx, out mcu_A, out mcu_B))
                {
                    dllErrMsg = packageHandler.GetDebugMsg();
                    debugMsg = "::ReadSafetyFwVer() : " + dllErrMsg;
                    return false;
                }
                ver = mcu_A[0];
                return true;
            }
        }

        /// <summary>One number per request, the same for both MCU frames; wraps after 255.</summary>
        public byte GetSequenceID()
        {
            lock (sequenceLock)
            {
                return ++sequenceID;
            }
        }

        /// <summary>
        /// Forwards a safety frame to the safety module through the drive and returns its reply.
        /// False only when the exchange itself failed; ForwordErrorCode and ModbusErrorCode then
        /// say how. Checking the reply frame is the caller's job.
        /// </summary>
        public bool CMD_Fordward_To_SM(int len, byte[] tx, out byte[] rx)
        {
            rx = new byte[0];
            lock (commLock)
            {
                _forwordErrorCode = FORWARD_ERROR.NONE;
                _modbusErrorCode = 0;

                byte[] buffer = new byte[256];
                int rxLen, exceptionCode;
                int ret = ASD_Scope_Header.ASD_ForwardData(ComPortID, FWD_ADDR_TYPE, FWD_ADDR, tx, len, buffer, out rxLen, out exceptionCode);
                if (ret == ASD_Scope_Header.ASD_OK && rxLen == len)
                {
                    rx = new byte[rxLen];
                    Buffer.BlockCopy(buffer, 0, rx, 0, rxLen);
                    dllErrMsg = string.Empty;
                    return true;
                }

                dllErrMsg = ASD_Scope_Header.ASD_GetErrMsg(ComPortID);
                switch (ret)
                {
                    case ASD_Scope_Header.ASD_OK:
                        _forwordErrorCode = FORWARD_ERROR.Incorrect_Receive_Size;
                        dllErrMsg = "Forward reply of " + rxLen.ToString() + " bytes, " + len.ToString() + " expected.";
                        break;
                    case ASD_Scope_Header.ASD_ERR_TIMEOUT: _forwordErrorCode = FORWARD_ERROR.TimeOut; break;
                    case ASD_Scope_Header.ASD_ERR_EXCEPTION:
                        _forwordErrorCode = FORWARD_ERROR.Return_MB_Function_Code;
                        _modbusErrorCode = exceptionCode;
                        break;
                    case ASD_Scope_Header.ASD_ERR_RECV_SIZE: _forwordErrorCode = FORWARD_ERROR.Incorrect_Receive_Size; break;
                    case ASD_Scope_Header.ASD_ERR_ADDR_TYPE: _forwordErrorCode = FORWARD_ERROR.ErrorTransmissionAddrType; break;
                    case ASD_Scope_Header.ASD_ERR_ADDR: _forwordErrorCode = FORWARD_ERROR.ErrorTransmissionAddr; break;
                    default: _forwordErrorCode = FORWARD_ERROR.Unexpected_Communication_Failed; break;
                }
                debugMsg = "::CMD_Fordward_To_SM() : " + _forwordErrorCode.ToString() + ": " + dllErrMsg;
                return false;
            }
        }

        #endregion ------------------- Public Methods -------------------

        #region ------------------- Private Methods -------------------

        /// <summary>Reads one drive register on the port's station.</summary>
        private bool ReadRegister(int address, out ushort value, string caller)
        {
            ushort[] values = new ushort[1];
            int exceptionCode;
            int ret = ASD_Scope_Header.ASD_ReadHoldingRegs(ComPortID, address, 1, values, out exceptionCode);
            _modbusErrorCode = exceptionCode;
            value = values[0];
            return CheckDll(ret, caller);
        }

        /// <summary>True for ASD_OK; otherwise keeps the library's error text.</summary>
        private bool CheckDll(int ret, string caller)
        {
            if (ret == ASD_Scope_Header.ASD_OK)
            {
                dllErrMsg = string.Empty;
                return true;
            }
            dllErrMsg = ASD_Scope_Header.ASD_GetErrMsg(ComPortID);
            debugMsg = "::" + caller + "() : " + dllErrMsg;
            return false;
        }

        #endregion ------------------- Private Methods -------------------
    }
}
