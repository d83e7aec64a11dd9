/*
 * Rebuilds the URI with a new scheme, keeping only scheme and host, so port, path, query and
 * fragment are dropped.
 */
using System;

namespace Utilities.Internal.Shared
{
    internal static class WebHelperExtensions
    {
        public static Uri WithScheme(this Uri uri, string scheme)
        {
            var builder = new UriBuilder(uri) { Scheme = scheme };
            return new Uri(builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host, UriFormat.Unescaped));
        }
    }
}
