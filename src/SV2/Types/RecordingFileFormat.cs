namespace SV2.Types
{
    /// <summary>
    /// Container of recorded files.
    /// </summary>
    public enum RecordingFileFormat
    {
        MP4 = 0,
        MOV = 1,
        MPEG2TS = 2
    }
}
