/*
 * Declares a DELETE request answered with a Result, where Criteria selects how deletion happens
 * and PackageUuids can list the packages concerned.
 */
using System;
using System.Collections.Generic;
using ServiceStack;
using SV2.Types;

namespace SV2.WebServiceModel
{
    [Route("/api/command/files/log_files", "DELETE", Summary = "Deletes the content of the existing log files.")]
    [Tag("Commands")]
    public class DeleteLogFilesRequest : IReturn<Result>
    {
        [ApiMember(Name = "Criteria", IsRequired = true,
            Description = "Indicates how deletion is to occur and what gets deleted.")]
        [ApiAllowableValues("Criteria", typeof(LogDeletionCriteria))]
        public LogDeletionCriteria Criteria { get; set; }

        /// <summary>
        /// Not marked IsRequired, so it may be absent; by its description it only matters when
        /// Criteria is Delete.
        /// </summary>
        [ApiMember(Name = "PackageUuids", AllowMultiple = true,
            Description = "The packages to delete when Criteria is Delete.")]
        public List<Guid> PackageUuids { get; set; }
    }
}
