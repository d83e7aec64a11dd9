/*
 * Names a file for deletion; the wildcard route puts the whole remaining path into FileName.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/delete", "DELETE")]
    [Route("/api/updater/delete/{FileName*}")]
    public class DeleteUpdaterFileRequest : IReturn<string>
    {
        public string FileName { get; set; }
    }
}
