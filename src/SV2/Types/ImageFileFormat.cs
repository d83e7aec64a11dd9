namespace SV2.Types
{
    /// <summary>
    /// Image file format of snapshots.
    /// </summary>
    public enum ImageFileFormat
    {
        Unknown = -1,
        Png = 0,
        Jpeg = 1,
        Bitmap = 2
    }
}
