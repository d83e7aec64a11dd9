using System;
using System.Linq;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Contains helper methods for dealing with common Active Directory constructs.
    /// References:
    /// http://support.microsoft.com/kb/843967
    /// http://msdn.microsoft.com/en-us/library/cc223779.aspx
    /// </summary>
    internal static class ADUtils
    {
        /// <summary>
        /// Returns <see langword="true"/> if the passed in string is parsed in to DomainName\UserName or UserName@DomainName format.
        /// </summary>
        public static bool IsDomainUser(string name)
        {
            // Each separator is tested on its own, so "a@b" or "a\b" counts, while "a@b@c" fails
            // the '@' test because it splits into three parts.
            return (name?.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries).Length == 2) || (name?.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Length == 2);
        }

        /// <summary>
        /// Extracts the UserName from a logon name in DomainName\UserName or UserName@DomainName format.
        /// </summary>
        public static string UserNameFragment(string name)
        {
            if (name?.Contains("@") ?? false)
            {
                // The part before the first '@' is the user; anything after a second '@' is
                // dropped.
                return name.Split(new[] { '@' }, StringSplitOptions.None)[0];
            }
            else if (name?.Contains("\\") ?? false)
            {
                // A name ending in a backslash, such as "DOM\", yields an empty user name here.
                return name.Split(new[] { '\\' }, StringSplitOptions.None)[1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Extracts the domain name part of the logon name in DomainName\UserName or UserName@DomainName format.
        /// Returns empty string if no domain is passed.
        /// </summary>
        public static string DomainNameFragment(string name)
        {
            if (name?.Contains("@") ?? false)
            {
                return name.Split(new[] { '@' }, StringSplitOptions.None)[1];
            }
            else if (name?.Contains("\\") ?? false)
            {
                return name.Split(new[] { '\\' }, StringSplitOptions.None)[0];
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts the UserName@DomainName format to DomainName\UserName format.
        /// </summary>
        public static string ToDownLevelLogonName(string name)
        {
            string domainName = DomainNameFragment(name);
            if (domainName?.Contains(".") ?? false)
            {
                string[] domainParts = domainName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (domainParts.Length > 1)
                {
                    domainName = domainParts[0];
                }

                return domainName + "\\" + UserNameFragment(name);
            }

            return string.IsNullOrEmpty(domainName) ? domainName : domainName + "\\" + UserNameFragment(name);
        }

        /// <summary>
        /// Converts the domain name from fully qualified domain name (FQDN) format to distinguished name format.
        /// </summary>
        public static string ToDistinguishedName(string name)
        {
            // Empty labels are kept, so "a..b" gives "dc=a,dc=,dc=b". A null name throws here.
            var parts = new System.Collections.Generic.List<string>(name.Split(new[] { '.' }, StringSplitOptions.None));
            parts = parts.Select((x) => "dc=" + x).ToList();
            return string.Join(",", parts).ToLowerInvariant();
        }

        /// <summary>
        /// Converts the DN to a FQDN formated domain.
        /// </summary>
        public static string ToFQDNName(string name)
        {
            if (name?.ToLowerInvariant().Contains("dc=") ?? false)
            {
                // Everything before the first "dc=" is dropped, so "cn=x,DC=corp,DC=com" becomes
                // "corp.com".
                var parts = new System.Collections.Generic.List<string>(name.Substring(name.ToLowerInvariant().IndexOf("dc=")).Split(',', StringSplitOptions.None));
                // Each part is assumed to start with the three characters "dc="; a part such as
                // "ou=y" that follows a dc component is still trimmed by three characters.
                parts = parts.Select((x) => x.Substring(3)).ToList();
                return string.Join(".", parts).ToLowerInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// Escape special characters used in LDAP search filters so that the filter does not
        /// cause an LDAPSearchException. The use of this function is encouraged by the .NET developer documentation.
        /// </summary>
        public static string EscapeLdapSearchFilter(string searchFilter)
        {
            // Characters are escaped as backslash plus two hex digits, so "a*b" becomes "a\2ab".
            // Other characters pass through unchanged.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            char[] charArray = searchFilter.ToCharArray();
            foreach (char character in charArray)
            {
                switch (character)
                {
                    case '\\':
                        sb.Append(@"\5c");
                        break;
                    case '*':
                        sb.Append(@"\2a");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\u0000':
                        sb.Append(@"\00");
                        break;
                    case '/':
                        sb.Append(@"\2f");
                        break;
                    default:
                        sb.Append(character);
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
