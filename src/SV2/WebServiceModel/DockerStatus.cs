namespace SV2.WebServiceModel
{
    /// <summary>
    /// State of the Docker installation on the unit.
    /// </summary>
    public enum DockerStatus
    {
        Unavailable
    }
}
