/*
 * Two enums: ReadLevel lists read scopes numbered 0 to 9 in declaration order, and RHR_TYPE gives
 * each device parameter an explicit id.
 */
namespace EL3100Config
{
    public enum ReadLevel
    {
        ReadAll,
        ReadSocket1,
        ReadSocket2,
        ReadSocket3,
        ReadNetworkParameters,
        ReadServer,
        ReadServer2,
        ReadEventServer,
        ReadSplitterCFG,
        ReadSMSParameters
    }
    /// <summary>
    /// The query builders cast these ids to one byte, so every value must stay within 0 to 255; the
    /// ids run from 0x00 to 0x23, then 0x2F, with RHR_NULL at 0xFF.
    /// </summary>
    public enum RHR_TYPE : int
    {
        RHR_DevType = 0x0,
        RHR_SN = 0x1,
        RHR_FW = 0x2,
        RHR_Mode = 0x3,
        RHR_ConnectionStructs = 0x4,
        RHR_DNS = 0x5,
        RHR_AuthParams = 0x6,
        RHR_TransparentParams = 0x7,
        RHR_Clock = 0x8,
        RHR_ShedulerParams = 0x9,
        RHR_IMEI = 0xA,
        RHR_OPName = 0xB,
        RHR_SignalLevel = 0xC,
        RHR_Disconnect = 0xD,
        RHR_Reboot = 0xE,
        RHR_ReconnectTo = 0xF,
        RHR_ReadFlash = 0x10,
        RHR_FormatFlash = 0x11,
        RHR_SetPassword = 0x12,
        RHR_ICCID = 0x13,
        RHR_ConfigPassword = 0x14,
        RHR_Login = 0x15,
        RHR_ADC = 0x16,
        RHR_ReservedCSDParams = 0x17,
        RHR_PerformConnection = 0x18,
        RHR_GetConnectionStatus = 0x19,
        RHR_EnableConfigMode = 0x1A,
        RHR_Identification = 0x1B,
        RHR_USARTTimeout = 0x1C,
        RHR_ConnectionEnabled = 0x1D,
        RHR_IdentificationString = 0x1E,
        RHR_SMSCenterNumber = 0x1F,
        RHR_Unlock = 0x20,
        RHR_InterfaceActivityTime = 0x21,
        RHR_GPRSClass = 0x22,
        RHR_DeviceStatus2 = 0x23,
        RHR_SMS_NOTIFICATION_PARAMS = 0x2F,
        RHR_NULL = 0xFF
    }
}
