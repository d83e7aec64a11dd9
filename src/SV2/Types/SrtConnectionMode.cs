namespace SV2.Types
{
    /// <summary>
    /// SRT connection mode; the numbers are those of the native library's SRT modes.
    /// </summary>
    public enum SrtConnectionMode
    {
        Listener = 1,
        Caller = 2,
        RendezVous = 3
    }
}
