/*
 * Requests a log package of one LogFileType and is answered with the shared
 * CreateLogPackageResponse.
 */
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/shared/create_log_package", "POST")]
    public class CreateSharedLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        public LogFileType PackageType { get; set; }
    }
}
