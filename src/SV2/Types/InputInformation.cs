namespace SV2.Types
{
    /// <summary>
    /// One input port of the unit and the media it carries.
    /// </summary>
    public class InputInformation
    {
        public int PortIndex { get; set; }
        public AVCombination AVSupport { get; set; } = AVCombination.None;
    }
}
