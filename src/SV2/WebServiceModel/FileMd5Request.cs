/*
 * Declares a GET request naming a file, answered with its MD5 sum as a string.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/md5", "GET")]
    public class FileMd5Request : IReturn<FileMd5Response>
    {
        public string  FileName { get; set; }
    }

    public class FileMd5Response
    {
        public string Md5Sum { get; set; }
    }
}
