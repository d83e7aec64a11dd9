namespace SV2.Device.Remoting.Utils.Core
{
    /// <summary>
    /// Hands the web service the device object. The device program creates the object in the
    /// same process and sets it here before the service starts.
    /// </summary>
    public static class WebServiceUtils
    {
        public static RemoteDevice RemoteDevice { get; set; }

        /// <summary>
        /// Whether the device object is there to call.
        /// </summary>
        public static bool EnsureInitDone() => RemoteDevice != null;

        /// <summary>
        /// The device object lives in this process: there is no link to rebuild.
        /// </summary>
        public static void ResetRemoting()
        {
        }
    }
}
