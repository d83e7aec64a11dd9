/*
 * Declares a parameterless GET answered with a DockerStatus and an array of installed entries,
 * each a serializable name and version.
 */
using ServiceStack;
using System;
using System.Runtime.Serialization;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/docker/status", verbs: "GET")]
    public class DockerStatusRequest : IReturn<DockerStatusResponse>
    {
    }

    [Serializable]
    [DataContract]
    public class InstalledDocker
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string Version;
    }

    public class DockerStatusResponse
    {
        public DockerStatus Status { get; set; }
        /// <summary>
        /// No default array is assigned, so this is null unless the handler sets it.
        /// </summary>
        public InstalledDocker[] InstalledDockerList { get; set; }
    }
}
