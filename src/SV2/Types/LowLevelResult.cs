namespace SV2.Types
{
    /// <summary>
    /// The result of a call into the native device library: a success when the library returned
    /// success, else a failure whose details name the return code unless given.
    /// </summary>
    public class LowLevelResult : Result
    {
        public LowLevelResult(LowLevelReturnCode returnCode)
            : this(returnCode, null, null)
        {
        }

        public LowLevelResult(LowLevelReturnCode returnCode, string source)
            : this(returnCode, source, null)
        {
        }

        public LowLevelResult(LowLevelReturnCode returnCode, string source, string details)
            : base(returnCode == LowLevelReturnCode.Success ? ResultValue.Success : ResultValue.Failure, source, details ?? returnCode.ToString())
        {
        }
    }
}
