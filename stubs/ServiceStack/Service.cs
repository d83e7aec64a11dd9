// Stand-in for the ServiceStack framework (host side): the base of a service class. The host
// creates one instance per request and hands it the request and the signed-in session.
using ServiceStack.Auth;

namespace ServiceStack
{
    public class Service
    {
        /// <summary>The request being served.</summary>
        public IRequest Request { get; internal set; }

        internal AuthUserSession Session { get; set; }

        /// <summary>The caller's session: the signed-in user's, or an empty one when not signed in.</summary>
        public T SessionAs<T>() where T : AuthUserSession, new() => Session as T ?? new T();
    }
}
