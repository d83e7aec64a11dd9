using System.Net;
using ServiceStack;

namespace SV2.WebServiceModel.LocalStorage
{
    /// <summary>
    ///     Reads part N (zero-based) of a file of the local storage: the raw bytes, with their MD5
    ///     in the header Content-MD5 as dash-separated hex.
    /// </summary>
    [Route("/api/decoder/localStorage/{Filename}/{PartN}", "GET", Summary = "Reads part N of a file of the local storage.")]
    [Tag("Local storage")]
    public class GetPartNRequest : IReturn<HttpWebResponse>
    {
        public string Filename { get; set; }

        public int PartN { get; set; }
    }
}
