// Stand-in for the ServiceStack framework: its sign-in service's request (GET /auth: the session
// of the signed-in caller) and response.
namespace ServiceStack
{
    [Route("/auth")]
    public class Authenticate : IReturn<AuthenticateResponse>
    {
    }

    public class AuthenticateResponse
    {
        public string UserName { get; set; }

        public List<string> Permissions { get; set; }
    }
}
