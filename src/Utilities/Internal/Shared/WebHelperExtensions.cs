using System;

namespace Utilities.Internal.Shared
{
    internal static class WebHelperExtensions
    {
        /// <summary>
        /// Given a Url, changes the scheme to the one specified and keeps only the scheme and host.
        /// This method is useful if one gets back an HTTPS URL from the UPnP device.
        /// </summary>
        /// <param name="uri">The URL to be changed.</param>
        /// <param name="scheme">The scheme to use.</param>
        /// <returns>The URL with the specified scheme.</returns>
        public static Uri WithScheme(this Uri uri, string scheme)
        {
            var builder = new UriBuilder(uri);
            builder.Scheme = scheme;
            return new Uri(builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host, UriFormat.Unescaped));
        }
    }
}
