/*
 * Adds a readiness flag, a server URL and a session protocol string to the inherited module
 * handle. None of them can change after construction.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;

    public class XMSLNetServerEventArgs : XMSLModuleEventArgs
    {
        public XMSLNetServerEventArgs(ulong moduleHandle, bool isReady, string serverURL, string sessionProtocol)
            : base(moduleHandle)
        {
            IsReady = isReady;
            ServerURL = serverURL;
            SessionProtocol = sessionProtocol;
        }

        public bool IsReady { get; private set; }

        public string ServerURL { get; private set; }

        public string SessionProtocol { get; private set; }
    }
}
