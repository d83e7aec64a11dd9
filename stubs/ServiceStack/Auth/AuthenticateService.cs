// Stand-in for the ServiceStack framework's sign-in service, which the host serves beside the
// application's services: GET /auth answers the signed-in caller's session (401 when not signed in).
namespace ServiceStack.Auth
{
    public class AuthenticateService : Service
    {
        [Authenticate]
        public AuthenticateResponse Get(Authenticate request)
        {
            var session = SessionAs<AuthUserSession>();
            return new AuthenticateResponse { UserName = session.UserName, Permissions = session.Permissions };
        }
    }
}
