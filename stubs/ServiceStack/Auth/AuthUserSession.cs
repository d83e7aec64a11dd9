// Stand-in for the ServiceStack framework (host side): a caller's session.
namespace ServiceStack.Auth
{
    public class AuthUserSession
    {
        public string UserName { get; set; }

        public List<string> Permissions { get; set; } = new List<string>();

        public bool IsAuthenticated { get; set; }
    }
}
