// Stand-in for the ServiceStack framework (host side): what a service reads of its request.
namespace ServiceStack
{
    public interface IRequest
    {
        /// <summary>The caller's IP address.</summary>
        string RemoteIp { get; }
    }
}
