using Garvevik.Types;
using ProtoBuf;
using ServiceStack;

namespace Garvevik.WebServiceModel
{
    /// <summary>
    /// Changes a user's access code (password); Username fills the {Username} path segment.
    /// </summary>
    [ProtoContract]
    [Route("/api/users/{Username}", HttpMethods.Patch)]
    public class SetUserAccessCodeRequest : IReturn<Result>
    {
        [ProtoMember(1)]
        public string Username { get; set; }

        [ProtoMember(2)]
        public string AccessCode { get; set; }
    }
}
