namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// The HDCP content stream type of a protected input.
    /// </summary>
    public class PrivateHDCPStreamIDType
    {
        public int Type { get; set; }
    }
}
