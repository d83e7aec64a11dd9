/*
 * Declares a body-less POST request answered directly with a DockerStatus value.
 */
using ServiceStack;

namespace SV2.WebServiceModel
{
    [Route("/api/updater/docker/install", verbs: "POST")]
    public class InstallDockerRequest : IReturn<DockerStatus>
    {
    }
}
