/*
 * Adds a LowLevelReturnCode to the inherited module handle. Both values are read-only once
 * constructed.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;

    public class XMSLModuleReturnCodeEventArgs : XMSLModuleEventArgs
    {
        public XMSLModuleReturnCodeEventArgs(ulong moduleHandle, LowLevelReturnCode returnCode)
            : base(moduleHandle)
        {
            ReturnCode = returnCode;
        }

        public LowLevelReturnCode ReturnCode { get; private set; }
    }
}
