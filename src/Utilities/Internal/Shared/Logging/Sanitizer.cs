using System;

namespace Utilities.Internal.Shared.Logging
{
    /// <summary>
    /// Text of values fit for a log: without the secrets they may carry.
    /// </summary>
    public static class Sanitizer
    {
        /// <summary>
        /// The URI without its user information (name and password).
        /// </summary>
        public static string GetSanitizedUri(Uri uri)
        {
            if (uri == null)
            {
                return string.Empty;
            }
            return string.IsNullOrEmpty(uri.UserInfo) ? uri.ToString() : new UriBuilder(uri) { UserName = string.Empty, Password = string.Empty }.Uri.ToString();
        }
    }
}
