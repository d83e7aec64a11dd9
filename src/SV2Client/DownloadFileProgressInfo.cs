/*
 * Holds one fixed set of progress values: a local and a remote path, a byte count, byte total and
 * percentage for one file, the same three values overall, and an index and a count.
 */
namespace SV2Client;

public class DownloadFileProgressInfo
{
    public readonly string LocalFilePath;
    public readonly string RemoteFilePath;
    public readonly long FileTotalBytesToReceive;
    public readonly long FileBytesReceived;
    public readonly int FileProgressPercentage;
    public readonly long TotalBytesToReceive;
    public readonly long TotalBytesReceived;
    public readonly int TotalProgressPercentage;
    public readonly int Index;
    public readonly int Count;

    /// <summary>
    /// Copies each argument into its matching readonly field without checks, so nothing ties either
    /// percentage to its byte counts; callers must pass values that agree.
    /// </summary>
    public DownloadFileProgressInfo(string localFilePath, string remoteFilePath, long fileTotalBytesToReceive, long fileBytesReceived, int fileProgressPercentage, long totalBytesToReceive, long totalBytesReceived, int totalProgressPercentage, int index, int count)
    {
        this.LocalFilePath = localFilePath;
        this.RemoteFilePath = remoteFilePath;
        this.FileTotalBytesToReceive = fileTotalBytesToReceive;
        this.FileBytesReceived = fileBytesReceived;
        this.FileProgressPercentage = fileProgressPercentage;
        this.TotalBytesToReceive = totalBytesToReceive;
        this.TotalBytesReceived = totalBytesReceived;
        this.TotalProgressPercentage = totalProgressPercentage;
        this.Index = index;
        this.Count = count;
    }
}
