namespace SV2.WebServiceModel.Private
{
    /// <summary>
    /// The HDCP content stream type of a protected input.
    /// </summary>
    public class HDCPStreamIDType
    {
        public int Type { get; set; }
    }
}
