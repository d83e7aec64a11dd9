// Sign-in stand-in (the device's user accounts are outside the tree): one user, whose name and
// password the host program is given, holding the permissions it is given.
namespace ServiceStack.Auth
{
    public class SingleUserAuthProvider
    {
        private readonly string userName;
        private readonly string password;
        private readonly string[] permissions;

        public SingleUserAuthProvider(string userName, string password, params string[] permissions)
        {
            this.userName = userName;
            this.password = password;
            this.permissions = permissions;
        }

        /// <summary>The user's session when name and password are the user's; null otherwise.</summary>
        public AuthUserSession Authenticate(string userName, string password)
        {
            if (string.IsNullOrEmpty(this.userName) || userName != this.userName || password != this.password)
            {
                return null;
            }
            return new AuthUserSession { UserName = userName, Permissions = permissions.ToList(), IsAuthenticated = true };
        }
    }
}
