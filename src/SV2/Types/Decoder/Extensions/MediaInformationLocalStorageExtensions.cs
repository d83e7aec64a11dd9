/*
 * Returns the last path segment of a URI after dropping the query and fragment and decoding
 * percent-escapes, either whole or without its extension.
 */
using System;
using System.IO;

namespace SV2.Types.Decoder.Extensions
{
    public static class MediaInformationLocalStorageExtensions
    {
        public static string GetFileName(this Uri uri)
        {
            var leftPart = Uri.UnescapeDataString(uri.GetLeftPart(UriPartial.Path));
            // FileInfo is used only to split off the final segment.
            var fileInfo = new FileInfo(leftPart);
            return fileInfo.Name;
        }

        public static string GetFriendlyName(this Uri uri)
        {
            var leftPart = Uri.UnescapeDataString(uri.GetLeftPart(UriPartial.Path));
            var fileInfo = new FileInfo(leftPart);
            return Path.GetFileNameWithoutExtension(fileInfo.Name);
        }
    }
}
