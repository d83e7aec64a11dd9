/*
 * Declares a GET request naming a file, answered with its size as a 64-bit long.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/size", "GET")]
    public class FileSizeRequest : IReturn<FileSizeResponse>
    {
        public string FileName { get; set; }
    }

    public class FileSizeResponse
    {
        public long Size { get; set; }
    }
}
