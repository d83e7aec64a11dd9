using System;
using System.Text.RegularExpressions;

namespace Utilities.Internal.Shared
{
    internal static class UncPathHelper
    {
        /// <summary>
        /// Converts a windows styled host and share UNC path to one expected by UnxUtils for example
        /// \\host\share becomes //host/share. <br />
        /// </summary>
        /// <param name="uncPath">The UNC path in windows format e.g. \\host\share</param>
        /// <returns>The UNC path in a format expected by UnxUtils e.g. //host/share</returns>
        public static string ConvertWindowsFormatToSambaFormat(string uncPath)
        {
            if (uncPath == null)
            {
                throw new ArgumentNullException("uncPath");
            }

            string host;
            string share;
            Extract(uncPath, out host, out share);

            host = ConvertWindowsHostnameToSambaHostName(host);

            return "//" + host + "/" + share;
        }

        public static void Extract(string uncPath, out string hostName, out string shareName)
        {
            if (uncPath == null)
            {
                throw new ArgumentNullException("uncPath");
            }

            // Brackets are removed so "\\[fe80::1]\share" yields the bare host "fe80::1".
            uncPath = uncPath.Replace("\\", "/").Replace("[", string.Empty).Replace("]", string.Empty);

            // The lazy group stops at the first '/' after the "//", so the host cannot contain a
            // slash. The share keeps everything after it, including deeper path parts.
            var hostAndShare = Regex.Match(uncPath, "^//(.*?)/(.*)");
            if (!hostAndShare.Success || hostAndShare.Groups.Count != 3)
            {
                throw new ArgumentException("Invalid UNC path", "uncPath");
            }

            // Host and share are lower-cased, so a case-sensitive share name loses its original
            // case.
            hostName = hostAndShare.Groups[1].Value.ToLower();
            shareName = hostAndShare.Groups[2].Value.ToLower();
        }

        /// <summary>
        /// Converts a hostname to one that smbtree/net-use understands. This method mainly deals with IPV6.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <returns>The converted host name to be understood by the net-use command and smbtree.</returns>
        public static string ConvertWindowsHostnameToSambaHostName(string hostName)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }

            // Turns fe80--210-5ff-fe92-d923 into fe80::210:5ff:fe92:d923
            if (hostName.Contains(".ipv6-literal.net"))
            {
                // In this literal form, '-' stands for ':' and 's' stands for '%'; both are
                // turned back.
                hostName = hostName.Replace(".ipv6-literal.net", string.Empty).Replace("-", ":").Replace("s", "%");
            }

            return hostName;
        }
    }
}
