using ValvoRix;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Safety groups of the STO and SBC pages (SafeParaGroupList indexes).
    /// </summary>
    public enum FuncIndexMap { STO = (int)SAFE_GROUP_NAME.STO, SBC_Settings = (int)SAFE_GROUP_NAME.SBC };

    /// <summary>
    /// Safety group of the SS2 page.
    /// </summary>
    public enum SAFETY_FUNC { SS2_FUNC = (int)SAFE_GROUP_NAME.SS2 };

    /// <summary>
    /// Safety groups of the two SLS channels (SLS page).
    /// </summary>
    public enum ParaGroupCode { SLS = (int)SAFE_GROUP_NAME.SLS1, SLS_2 = (int)SAFE_GROUP_NAME.SLS2 };

    /// <summary>
    /// Safety groups of the two SLS channels (SLS page with ramp monitoring).
    /// </summary>
    public enum FunctionCode { SLSR_1 = (int)SAFE_GROUP_NAME.SLS1, SLSR_2 = (int)SAFE_GROUP_NAME.SLS2 };

    /// <summary>
    /// Item indexes of the SS2 group. SS2_CHECK_SELECT, SS2_ACKNOWLEDGE_BEHAVIOR and the stop mode
    /// hold radio indexes (0, 1).
    /// </summary>
    public enum SAFTY_SS2_PARA
    {
        SS2_VELOCITY_LIMIT = 0, SS2_SOS_TIMER = 1, SS2_MONITOR_DELTATIME = 2, SS2_MONITOR_DECELERATION = 3,
        SS2_OVERSPEED_THRESHOLD = 4, SS2_DECELERATION_DELAY = 5, SS2_CHECK_SELECT = 6, SS2_ACKNOWLEDGE_BEHAVIOR = 7,
        SS2_ERROR_RECATION = 9, SS2_MONITOR_DELTATIME_EXPONENT = 10
    };

    /// <summary>
    /// Item index shared by the stop-by-drive/controller choice of the SS1 and SS2 groups.
    /// </summary>
    public enum SAFETY_COMMON_PARA { COMMON_StopMode = 8 };

    /// <summary>
    /// SupportFunctionList index (SAFETY_FUNCTION order) of the SS2 page's variant.
    /// </summary>
    public enum SUPPORT_FUNC_INDEX { SAFE_P2 = (int)SAFETY_FUNCTION.SS2 };

    /// <summary>
    /// Item indexes of the SLS1 (SLSR_1_...) and SLS2 (SLSR_2_...) groups, which share one layout.
    /// SLSR_DEC_CAL_METHOD is the unit exponent of the deceleration item.
    /// </summary>
    public enum SafeParaCode
    {
        SLSR_1_SPEED = 0, SLSR_1_STOP_MODE = 1, SLSR_1_STOP_DECSPEED_CONFIRM = 2, SLSR_1_STOP_TARGETSPEED = 3,
        SLSR_1_STOP_TIME = 4, SLSR_1_ERROR_REACTION = 5, SLSR_1_CALCULATION_EXPONENT = 6, SLSR_DEC_CAL_METHOD = 7,
        SLSR_1_STOP_DECSPEED_CONFIRM_OPP = 8, SLSR_1_BLOCK = 9,
        SLSR_2_SPEED = 0, SLSR_2_STOP_MODE = 1, SLSR_2_STOP_DECSPEED_CONFIRM = 2, SLSR_2_STOP_TARGETSPEED = 3,
        SLSR_2_STOP_TIME = 4, SLSR_2_ERROR_REACTION = 5, SLSR_2_CALCULATION_EXPONENT = 6,
        SLSR_2_STOP_DECSPEED_CONFIRM_OPP = 8, SLSR_2_BLOCK = 9
    };

    /// <summary>
    /// Item indexes of the SLI group and of the SLP group, which share the first five positions.
    /// </summary>
    public enum PARA_ID_FUC
    {
        SLISpeedLimit = 0, SLIDelayTime = 1, SLIHysteresis = 2, SLIErrorReaction = 3, SLIUnitExponent = 4,
        SLPAngleValue = 0, SLPLowerLimit = 1, SLPHysteresis = 2, SLPErrorReaction = 3, SLPUnitExponent = 4,
        SLPHomeSensorValid = 5
    };

    /// <summary>
    /// Item index in the hidden MONITOR group.
    /// </summary>
    public enum PARA_ID_HIDDEN { Origin_Current_STO_Status = 2 };

    /// <summary>
    /// Item indexes of the SSM group.
    /// </summary>
    public enum Para_Item { SSM_VelocityLimit = 0, SSM_PositionLimit = 1 };

    /// <summary>
    /// Value of an SBC switch (STO and SS1 "with SBC"); 0 is "without SBC".
    /// </summary>
    public enum STO_SWITCH { ENABLE = 1717567489 };

    /// <summary>
    /// Values of an error reaction (STO or SS1).
    /// </summary>
    public enum SAFESWITCH { STO_0 = 1715470337, SS1_1 = 1716519169 };
}

namespace SM3_Server.ParaCenter
{
    /// <summary>
    /// Item indexes and values of the STO group (page 4) and the SBC group (page 12).
    /// </summary>
    public static class SafeParaCenter
    {
        public enum PAGE4_PARAM_INDEX { PARAM_INDEX_0 = 0, PARAM_INDEX_1 = 1, PARAM_INDEX_2 = 2 };

        public enum PAGE12_PARAM_INDEX { PARAM_INDEX_1 = 1 };

        /// <summary>
        /// Restart radio values (item 0) and SBC switch values (item 1, 0 = without SBC).
        /// </summary>
        public enum PARAM_SAFE_STO { SAFE_STO_ACK_AUTO = 0, SAFE_STO_ACK_MUNAL = 1, SAFE_STO_SBC = 1717567489, SAFE_STO = 0 };

        public enum PARAM_SBC_DEDICATE { PARAM_INDEX_SBC_ENABLE = 1 };
    }
}

namespace ConfigSoftware.Models
{
    /// <summary>
    /// Safety groups of the SOS and SMS pages (SafeParaGroupList indexes).
    /// </summary>
    public enum PARAGROUP
    {
        STO = (int)SAFE_GROUP_NAME.STO, SS1_F = (int)SAFE_GROUP_NAME.SS1, SOS = (int)SAFE_GROUP_NAME.SOS,
        SMS = (int)SAFE_GROUP_NAME.SMS
    };

    /// <summary>
    /// Item indexes of the SMS group.
    /// </summary>
    public enum PARAMETER_GROUP_SMS { OvsepeedThreshold = 0, RampdownVelocityLimit = 1, ErrorHandle = 2 };

    /// <summary>
    /// Item indexes of the SOS group.
    /// </summary>
    public enum PARAMETER_GROUP_SOS
    {
        SOS_Velocity_Threshold = 0, SOS_Position_Threshold = 1, SOS_Stable_Duration = 2, SOS_UserPosition_Exp = 3
    };
}

namespace ASDA_Safety.Models
{
    /// <summary>
    /// One-based: SLPH - 1 is the SLP group in SafeParaGroupList.
    /// </summary>
    public enum SafeParaGroupType { SLPH = (int)SAFE_GROUP_NAME.SLP + 1 };

    /// <summary>
    /// One-based: FeedbackAB - 1 is the hidden ENC_OTHER group in HiddenParaGroupList.
    /// </summary>
    public enum HiddenParaGroupType { FeedbackAB = (int)HIDE_GROUP_NAME.ENC_OTHER + 1 };

    /// <summary>
    /// One-based item positions in the FeedbackAB group.
    /// </summary>
    public enum FeedbackABParaType { SafeHomePosition = 1, HomingErrorStatus = 2 };
}
