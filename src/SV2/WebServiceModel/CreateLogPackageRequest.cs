using ServiceStack;
using SV2.Types;
using System;
using System.Collections.Generic;

namespace SV2.WebServiceModel
{
    /// <summary>
    ///     Response to the CreateLogPackageRequest request.
    /// </summary>
    [Api(Description = "Response to the CreateLogPackageRequest request.")]
    public class CreateLogPackageResponse
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public CreateLogPackageResponse()
        {
            PackagesDetails = new List<PackageDetails>();
        }

        /// <summary>
        ///     Identifies the package; DeleteLogFilesRequest names it in PackageUuids.
        /// </summary>
        [ApiMember(Name = "Uuid", IsRequired = true, Description = "Identifier of the package created.")]
        public Guid Uuid { get; set; }

        /// <summary>
        ///     Path, relative to the unit's address, under which each package file is read with GET.
        /// </summary>
        [ApiMember(Name = "DownloadPath", IsRequired = true, Description = "Path under which the package files are read.")]
        public string DownloadPath { get; set; }

        [ApiMember(Name = "PackagesDetails", IsRequired = true, AllowMultiple = true, Description = "List containing the details of the package created. Each package's detail contains the relative URL where the package can be retrieved via a GET request.")]
        public List<PackageDetails> PackagesDetails { get; set; }

        /// <summary>
        ///     Status of the response.
        /// </summary>
        [ApiMember(Name = "ResponseStatus", IsRequired = true, Description = "Status of the response.")]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    ///     Creates a new log package for retrieval.
    /// </summary>
    [Route("/api/command/create_log_package", "POST", Summary = "Creates a new log package for retrieval.")]
    [Tag("Commands")]
    public class CreateLogPackageRequest : IReturn<CreateLogPackageResponse>
    {
        /// <summary>
        ///     Type of package to create.
        /// </summary>
        [ApiMember(Name = "PackageType", IsRequired = true, Description = "Type of package to create.",
            ParameterType = "model")]
        [ApiAllowableValues("PackageType", typeof(LogFileType))]
        public LogFileType PackageType { get; set; }

        /// <summary>
        ///     Password used to encrypt the log file. Restricted to up to 16 alphanumeric characters.
        /// </summary>
        [ApiMember(Name = "PackagePassword", IsRequired = true,
            Description = "Password used to encrypt the log file. Restricted to up to 16 alphanumeric characters.",
            ParameterType = "model")]
        [ApiAllowableValues("PackagePassword", typeof(string))]
        public string PackagePassword { get; set; }
    }
}
