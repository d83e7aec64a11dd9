using Garvevik.Types;
using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// Asks for the role of one user; Username fills the {Username} path segment.
    /// </summary>
    [ProtoContract]
    [Route("/api/users/{Username}", HttpMethods.Get)]
    public class GetUserRoleRequest : IReturn<GetUserRoleRequestResponse>
    {
        [ProtoMember(1)]
        public string Username { get; set; }
    }

    [ProtoContract]
    public class GetUserRoleRequestResponse
    {
        [ProtoMember(1)]
        public UserRole Role { get; set; }
    }
}
