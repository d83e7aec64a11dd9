namespace SV2.Types
{
    /// <summary>
    /// Return code of the native media library (libxmsl). Success is 0; the other spellings of
    /// success used across the tree are the same member. The stand-in in stubs/device returns
    /// these numbers.
    /// </summary>
    public enum LowLevelReturnCode
    {
        Success = 0,
        XMSL_RC_OK = Success,
        XmslRc_Success = Success,
        XmslOk = Success,
        XmslReturnCode_Success = Success,
        SUCCESS = Success,
        OK = Success,
        None = Success,

        Fail = 1,
        XMSL_RC_ERROR = Fail,

        ParameterInvalid = 2,
        ParameterError = ParameterInvalid,
        InvalidInputParameters = ParameterInvalid,

        XmslInvalidHandleParameter = 3,
        Destroyed_not_valid_handle = XmslInvalidHandleParameter,

        InvalidModuleState = 4,
        NoStream = 5,
        XmslRc_NoVideo = 6,
        NoMemory = 7,
        BufferNull = 8,
    }
}
