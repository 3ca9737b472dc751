/*
 * Shared enums, small data structs and one callback delegate for the ValvoRix library: password
 * states, frame and forwarding error codes, parameter-file sections, group names, safety
 * input/output function codes, firmware-update flags and alarm/device records. Many enums give one
 * value several names, so a switch cannot use two aliases of the same value as separate case
 * labels (duplicate case error), and Enum.ToString on an aliased value may print any of its names.
 * Members without an explicit value are numbered upward from the one before, so inserting a member
 * renumbers everything after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValvoRix
{
    #region Delegate
    /// <summary>
    /// Parameterless callback that yields one Byte; no method here uses it.
    /// </summary>
    public delegate Byte GetSequenceID_Method();
    #endregion Delegate

    #region Public Enums
    /// <summary>
    /// LEVEL_1..LEVEL_3 share the numbers 1..3 with Authority; NULL and NOT_SET are aliases of 0xFF
    /// and 0x99, outside that level range.
    /// </summary>
    public enum PWD_STATE : int
    {
        DEF = 0x99,
        NONE = 0xFF,
        SUCCESS = 0,
        LEVEL_1 = 1,
        LEVEL_2 = 2,
        LEVEL_3 = 3,
        NULL = NONE,
        NOT_SET = DEF
    }

    /// <summary>
    /// Codes run 0..5 and then jump to 0x0A (10), so 6..9 have no name; the last three members only
    /// alias earlier codes.
    /// </summary>
    public enum FORWARD_ERROR : int
    {
        NONE = 0,
        TimeOut = 1,
        Return_MB_Function_Code = 2,
        Incorrect_Receive_Size = 3,
        ErrorTransmissionAddrType = 4,
        ErrorTransmissionAddr = 5,
        Unexpected_Communication_Failed = 0x0A,
        NO_ERROR = NONE,
        REC_TIMEOUT_OCCUR = TimeOut,
        MODBUS_RESP_ERROR = Return_MB_Function_Code,
    }

    /// <summary>
    /// Values are not contiguous, so enumerate them with Enum.GetValues rather than a numeric
    /// range.
    /// </summary>
    public enum PAR_FILE_SECTION : int
    {
        MAIN_HEADER_SEC = 0xFFFF,
        SECTION_INFO_SEC = 0,
        SUB_HEADER_SEC = 1,
        PARA_SEC_DEVICE = 1004,
        PARA_SEC_TOOL = 1014,
        CONFIG_SEC = 1006
    }

    public enum MOTOR_TYPE : int
    {
        Rotary = 0,
        Linear = 1,
        MT_R = Rotary,
        MT_L = Linear
    }

    public enum Parameter_Error : int
    {
        NONE = 0,
        Saving_MCUA_CRC_Error = 1,
        Saving_MCUB_CRC_Error = 2,
        Saving_MCUA_CRC_NotMatch = 3,
        Saving_MCUB_CRC_NotMatch = 4,
    }

    /// <summary>
    /// Only two distinct values exist: REVERT and SAVE_TO_RAM equal 0, CONFIRM and SAVE_TO_EEPROM
    /// equal 1.
    /// </summary>
    public enum SAVING_CMD : int
    {
        CANCEL = 0,
        ACCEPT = 1,
        REVERT = CANCEL,
        CONFIRM = ACCEPT,
        SAVE_TO_EEPROM = ACCEPT,
        SAVE_TO_RAM = CANCEL
    }

    /// <summary>
    /// Remote Drive Parameter File Name Byte Index
    /// </summary>
    internal enum CONFIG_ID : int
    {
        /// <summary>
        /// Indexes come in high/low pairs, high word first at the even index (MAX 0/1, VAL 14/15);
        /// slots 8..13 are three DESC words followed by three UNIT words.
        /// </summary>
        MAX_H_WORD = 0,
        MAX_L_WORD = 1,
        MIN_H_WORD = 2,
        MIN_L_WORD = 3,
        DEF_H_WORD = 4,
        DEF_L_WORD = 5,
        ATTR_H_WORD = 6,
        ATTR_L_WORD = 7,
        DESC_1_WORD = 8,
        DESC_2_WORD = 9,
        DESC_3_WORD = 10,
        UNIT_1_UNIT = 11,
        UNIT_2_UNIT = 12,
        UNIT_3_UNIT = 13,
        VAL_H_WORD = 14,
        VAL_L_WORD = 15,
    };

    public enum MCU_TYPE : int
    {
        MCU_A = 0,
        MCU_B = 1,
    }

    // 201201 以comment方式紀錄分類與ParaCat參數組的關係。
    public enum GROUP_TYPE : int    // 0 ~ 3, Base on HL ParaCat
    {
        /// <summary>
        /// Values span 0..3; SAFE_PARA and SAFE_HIDDEN are aliases rather than extra groups.
        /// </summary>
        REVERSE = 0,        // {Reserved, Reserved, Reserved, Reserved, Reserved, Reserved, Reserved, Reserved}
        SAFE = 1, 	        // {FSOE_INPUT, ICT, SAFE_OUTPUT, SS1_time, SS2_time, SOS, SMS, SSM,
        //  SLI, SDI, SLP, SBC, Delay_time, SLS_1, SLS_2, SBT}
        FSOE = 2, 	        // {Product name, Firmware version, Drive S/N, Slave S/N}
        HIDDEN = 3, 	    // {Control wd, Start wd, Reset time, La loop block, pulse/step, QIP offset, 
        //  Induction coding, General input, I/O polarity, Feedback scaling ratio, 
        //  Encoder, Vel limit, Stop mode, Overload}
        SAFE_PARA = SAFE,
        SAFE_HIDDEN = HIDDEN,
    }

    public enum HIDE_GROUP_NAME : int    //20110822: move from UI_ViewModel -> Library
    {
        /// <summary>
        /// Implicitly numbered 0..19, from GENERAL to ICT.
        /// </summary>
        GENERAL = 0,
        PRODUCT_ALIAS_1,
        PRODUCT_ALIAS_2,
        PASSWORD_1,
        PASSWORD_2,
        PASSWORD_3,
        QIP_1,
        QIP_2,
        QIP_3,
        QIP_4,
        ENC_OTHER,
        CFG_TOOL,
        SERIAL_NO,
        ALARM,
        MONITOR,
        FW_VERSION,
        T1,
        T2,
        DRIVE_SERIAL,
        ICT,
    };

    public enum SAFE_GROUP_NAME : int    //20110822: move from UI_ViewModel -> Library
    {
        /// <summary>
        /// Implicitly numbered 0..14; RATIO is 1, the value SAFETY_PARA_GROUP.MOTOR_SCALING reuses.
        /// </summary>
        DSIO,
        RATIO,
        STO,
        SS1,
        SS2,
        SOS,
        SLS1,
        SLS2,
        SMS,
        SSM,
        SLI,
        SDI,
        SLP,
        SBC,
        SBT
    };

    /// <summary>
    /// Other name of the motor scaling group, SAFE_GROUP_NAME.RATIO.
    /// </summary>
    public enum SAFETY_PARA_GROUP : int
    {
        MOTOR_SCALING = (int)SAFE_GROUP_NAME.RATIO
    };

    /// <summary>
    /// 與韌體一模一樣的順序, 韌體的 "泛型"
    /// </summary>
    public enum FSOE_GROUP_NAME : int    //20110822: move from UI_ViewModel -> Library
    {
        /// <summary>
        /// Thirty-six members numbered 0..35, from CTRL_WD_START_WD (0) to SBT (35); adding or
        /// removing one renumbers everything that follows it.
        /// </summary>
        CTRL_WD_START_WD,   //([0] DSIO)
        DSIO,      //add
        ACK,
        STO,
        SS1_1,
        SS1_2,
        SS1_3,
        SS1_4,
        SS2_1,
        SS2_2,
        SS2_3,
        SS2_4,
        SOS_1,
        SOS_2,
        SOS_3,
        SOS_4,
        SLS_1,
        SLS_2,
        SLS_3,
        SLS_4,
        SMS,    //add
        SSM_1,
        SSM_2,
        SSM_3,
        SSM_4,
        SLI_1,
        SLI_2,
        SLI_3,
        SLI_4,
        SDI,    //add
        SLP_1,
        SLP_2,
        SLP_3,
        SLP_4,
        SBC,
        SBT
    };

    /// <summary>
    /// Only two values, 0 and 1; each has three names.
    /// </summary>
    public enum PAR_SURCE_TYPE : int   //20110822: move from UI_ViewModel -> Library 
    {
        ONLINE = 0,
        SETTING = 1,
        ONLINE_VALUE = ONLINE,
        SETTING_VALUE = SETTING,
        /// <summary>
        /// CONFIG is the value configured in the tool, SM the value read from the safety module.
        /// </summary>
        CONFIG = SETTING,
        SM = ONLINE
    };

    public enum OPERATION_MODE : int
    {
        /// <summary>
        /// Three distinct values (0, 1, 2); CONFIG is the only name for 2.
        /// </summary>
        IO_INPUT = 0,
        FSOE_INPUT = 1,
        MODE_DI_Control = IO_INPUT,
        OP_STANDARD = IO_INPUT,
        SAFETY_FSOE = FSOE_INPUT,
        OP_SAVE_WITHOUT_SRA = FSOE_INPUT,
        CONFIG = 2
    };

    public enum DSI_CODE : int
    {
        /// <summary>
        /// Primary codes run 0..17; several aliases with different meanings share one code, e.g.
        /// SLS1_EN and SLSR1_TRAV are both 5, and DSI2 is 3, the same as SS2.
        /// </summary>
        NON = 0,
        STO = 1,
        SS1 = 2,
        SS2 = 3,
        SOS = 4,
        SLS_1 = 5,
        SLS_2 = 6,
        SLI = 7,
        SDI_Fwd = 8,
        SDI_Bwd = 9,
        SLP = 10,
        SBC = 11,
        SBT = 12,
        SP = 13,
        S_ON = 14,
        DSI_SSM_INP1 = 15,
        SLPH = 16,
        SAFE_HOME = 17,
        None = NON,
        DSI_None = NON,
        DSI2 = SS2,
        SLS1_EN = SLS_1,
        SLS2_EN = SLS_2,
        SLSR1_TRAV = SLS_1,
        SLSR2_TRAV = SLS_2,
        DSI_SLP_Enable = SLP,
        DSI_SLI_Enable = SLI,
        SDI_OFF = SDI_Fwd,
        SDI_OFF_RESET = SDI_Bwd,
        SB_RESET = SBC,
        /// <summary>
        /// The homing input; choosing it also claims DSI4 and DSO6 for SAFE_HOME.
        /// </summary>
        DSIGBSE = SLPH,
        HomeSensor = SAFE_HOME,
        DSI_HomeSensor = SAFE_HOME
    };

    public enum DSO_CODE : int
    {
        /// <summary>
        /// Primary codes run 0..16; the numbering differs from DSI_CODE (for example, SLS is 7 here
        /// and SLS_1 is 5 there), so never cast one enum to the other.
        /// </summary>
        NON = 0,
        STO = 1,
        SS1 = 2,
        SS2 = 3,
        SOS = 4,
        SDI_Fwd = 5,
        SDI_Bwd = 6,
        SLS = 7,
        SLP = 8,
        SLI = 9,
        SSM = 10,
        SMS = 11,
        SBT = 12,
        SP = 13,
        SLPH = 14,
        SAFE_HOME = 15,
        /// <summary>
        /// Offered as pairs of outputs (DSO1+2, DSO3+4 ...).
        /// </summary>
        INTERLOCK = 16,
        None = NON,
        NULL = NON,
        DSO_None = NON,
        dSSO = SS1,
        DSO2 = SS2,
        SLS_R = SLS,
        SLSR_OUT = SLS,
        DSO_SLPValid = SLP,
        DSO_SLI_valid = SLI,
        DSO_SSM1 = SSM,
        SDI_OFF_DIAGNOSTIC = SDI_Fwd,
        SDI_OFF_RESET_DIAGNOSTIC = SDI_Bwd,
        HomingComplete = SAFE_HOME,
        DSO_HOME_SENSOR = SAFE_HOME
    };

    public enum UPDATE_FLAG : int
    {
        /// <summary>
        /// ALARM is 0x0A and NONE 0xFF; DISCARD_AND_REUPDATE_Rx shares 0x0D with
        /// UPDATE_CMD_FLAG.DISCARD_AND_REUPDATE.
        /// </summary>
        ENTER_UPDATE_MODE = 0x00,
        UPDATE_MODE = 0x01,
        BANK_MODE = 0x02,
        REBOOT = 0x03,
        ALARM = 0x0A,
        NONE = 0xFF,

        DISCARD_AND_REUPDATE_Rx = 0x0D,   //msg recive from drive.
    };

    public enum UPDATE_CMD_FLAG : int
    {
        /// <summary>
        /// DATA is 0x0F and EOF 0x0E; values are not in declaration order.
        /// </summary>
        CHECK_STATE = 0x00,
        START_UPDATE = 0x01,
        DATA = 0x0f,
        EOF = 0x0E,
        START_BANKING = 0x02,
        CANCEL_CMD_1 = 0x0B,
        CANCEL_CMD_2 = 0x0C,
        DISCARD_AND_REUPDATE = 0x0D,
    };

    public enum NETWORK_DATA_ERROR : int
    {
        NONE = 0,
        ID_Error = 1,
        Size_Error = 2,
        CRC_Error = 3,
        NO_ERROR = NONE
    }

    public enum SAFETY_DATA_ERROR : int
    {
        /// <summary>
        /// Codes 7 and 10 are unnamed; the last four members only alias 0 and 11.
        /// </summary>
        NONE = 0,
        SourceID_Error = 1,
        DestID_Error = 2,
        SequenceNum_Error = 3,
        DataSize_Error = 4,
        UnknowFunctionCode_Error = 5,
        CRC_Error = 6,
        Group_NotMatch = 8,
        DownloadData_NoMatch = 9,
        Return_Excrption = 11,
        NO_ERROR = NONE,
        /// <summary>
        /// An exception reply of the module; its code tells which (9 servo on, 98 refused).
        /// </summary>
        MCU_REG_ERROR = Return_Excrption,
        SERVO_ON_DISABLE_ACTION = Return_Excrption,
        Password_Exception = Return_Excrption,
    }

    public enum PrecisionItem : int
    {
        /// <summary>
        /// SM_ParaModel compares against Float (1) to choose three-decimal text; every other value
        /// gives floored integer text.
        /// </summary>
        Integer = 0,
        Float = 1,
        None = Integer,
        Rough = Integer,
        Precise = Float,
        DECIMAL_3 = Float,
    }

    public enum DEC_CAL_METHOD : int
    {
        DEC = 0,
        DEC_TIME = 1,
        DEC_Cal_Method_Normal = DEC,
        deceleration_speed_mode = DEC,
        CAC_BY_TIME_155 = DEC_TIME,
    }

    public enum UnitType : int
    {
        /// <summary>
        /// SM_ParaModel treats DEFAULT (4) as "unscaled" and returns raw limits, and only ACC (2)
        /// enables its jump speed and jump time conversions.
        /// </summary>
        POS = 0,
        VEL = 1,
        ACC = 2,
        TRQ = 3,
        DEFAULT = 4,
        DST = POS,
        /// <summary>
        /// Unit of the jump speed of an acceleration item, a velocity.
        /// </summary>
        Position = VEL
    }

    public struct UnitItem
    {
        /// <summary>
        /// One unit string per UnitType quantity; in a default-initialised struct all four are
        /// null.
        /// </summary>
        public String Pos_Unit;
        public String Vel_Unit;
        public String Acc_Unit;
        public String Trq_Unit;
    }

    public enum Factor : int
    {
        N1 = 0,
        N2 = 1,
        N3 = 2,
        M1 = 3,
        M2 = 4,
        M3 = 5,
    }

    public enum Authority : int
    {
        /// <summary>
        /// Numbered 0..3, with Hook at 0.
        /// </summary>
        Hook = 0,
        Level_1 = 1,
        Level_2 = 2,
        Level_3 = 3
    }

    public enum MCU_Type : int
    {
        /// <summary>
        /// Same 0/1 numbering as MCU_TYPE under different names; MASTER and SLAVER are aliases.
        /// </summary>
        A = 0,
        B = 1,
        MASTER = A,
        SLAVER = B
    }

    //for xsl file.
    public struct TroubleShootingItem
    {
        public String Reason;
        /// <summary>
        /// The struct holds a reference to the list, so copying the struct shares one list between
        /// the copies.
        /// </summary>
        public List<String> HandleList;
    }

    public struct AlarmInfo
    {
        /// <summary>
        /// Plain record with public fields; a default value has alarmCode 0 and null strings.
        /// </summary>
        public int alarmCode;
        public String Name;
        public String desceiption;
        public Boolean errorRelease;
    }

    public struct AlarmCultureInfo   //20151029 mark for alarm xsl data.
    {
        public String culture;
        public String Name;
        public String Content;
        /// <summary>
        /// Copies of this struct share one TroubleShootingList instance.
        /// </summary>
        public List<TroubleShootingItem> TroubleShootingList; 
    }

    //20150607 add new device type.
    public struct DeviceInfo
    {
        public String devModelName;
        public String devDescription;
        /// <summary>
        /// Copies share the same array; the struct does not define what each index means.
        /// </summary>
        public Boolean[] supportFunctionList;
    }

    public enum SAFETY_FUNCTION : int
    {
        /// <summary>
        /// Numbered 0..11 with STO at 0, unlike DSI_CODE and DSO_CODE where STO is 1.
        /// </summary>
        STO = 0,
        SS1 = 1,
        SS2 = 2,
        SOS = 3,
        SLS = 4,
        SMS = 5,
        SSM = 6,
        SLI = 7,
        SDI = 8,
        SLP = 9,
        SBC = 10,
        SBT = 11,
    }

    public enum ParaAppType : int
    {
        /// <summary>
        /// Values run 0..16; NONE, DI and DO only alias 0, 1 and 2, and numbering resumes at 9 with
        /// SAFESWITCH1.
        /// </summary>
        Default = 0,

        DI_Setting = 1,
        DO_Setting = 2,
        EditBox = 3,
        CheckBox = 4,
        RadioBool = 5,
        RadioVal = 6,
        ErrorAct = 7,
        ScalExp = 8,
        NONE = Default,
        DI = DI_Setting,
        DO = DO_Setting,
        SAFESWITCH1 = 9,
        SAFESWITCH2 = 10,
        SAFESWITCH3 = 11,
        U16ASCII = 12,
        U32ASCII = 13,
        STR = 14,
        DEC = 15,
    }

    public struct ExceptionItem
    {
        /// <summary>
        /// The code is kept as text, not as a number.
        /// </summary>
        public String exceptionCode;
        public String exceptionInfo;
    }
    #endregion Public Enums
}//namespace
