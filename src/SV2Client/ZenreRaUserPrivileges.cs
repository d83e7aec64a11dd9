/*
 * Extends the base privileges for one account with a user name, password and default-admin flag.
 * UpdatePrivilege sets every permission flag from a single admin bit and copies the credentials,
 * while equality, hashing and ToString build on the base versions with the added fields, masking
 * the password in text.
 */
using System;

namespace SV2Client
{
    public sealed class ZenreRaUserPrivileges : UserPrivileges
    {
        /// <summary>
        /// Every permission flag starts false until UpdatePrivilege runs.
        /// </summary>
        internal ZenreRaUserPrivileges()
        {
            // Set default privileges
            this.IsAdmin = false;
            this.CanDoBasicEdit = false;
            this.CanReboot = false;
        }

        public string UserName { get; set; }

        public bool IsDefaultAdmin { get; internal set; }

        public string Password { get; set; }

        public static bool operator ==(ZenreRaUserPrivileges left, ZenreRaUserPrivileges right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(ZenreRaUserPrivileges left, ZenreRaUserPrivileges right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ZenreRaUserPrivileges);
        }

        /// <summary>
        /// One admin flag sets IsAdmin, CanDoBasicEdit and CanReboot together, so no partial
        /// privilege results; credentials must be non-null, since its name and password are read
        /// directly.
        /// </summary>
        public void UpdatePrivilege(bool isAdmin, bool isDefaultAdmin, SV2.Types.Credentials credentials)
        {
            this.IsAdmin = isAdmin;
            CanDoBasicEdit = isAdmin;
            CanReboot = isAdmin;
            UserName = credentials.UserName;
            Password = credentials.Password;
            IsDefaultAdmin = isDefaultAdmin;
        }

        public bool Equals(ZenreRaUserPrivileges other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (this.GetType() != other.GetType())
                return false;

            // Base privilege fields must match as well as name, password and default-admin flag.
            bool baseOk = base.Equals(other);
            return (Password == other.Password && 
                    UserName == other.UserName && 
                    IsDefaultAdmin == other.IsDefaultAdmin) &&
                    baseOk;
        }

        /// <summary>
        /// Mixes the base hash with the same fields Equals compares, counting a null name or
        /// password as 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var baseHashCode = base.GetHashCode();
                baseHashCode = ((baseHashCode << 2) | (baseHashCode >> 30)) + (UserName?.GetHashCode() ?? 0);
                baseHashCode = ((baseHashCode << 2) | (baseHashCode >> 30)) + (Password?.GetHashCode() ?? 0);
                baseHashCode = ((baseHashCode << 2) | (baseHashCode >> 30)) + IsDefaultAdmin.GetHashCode();
                return baseHashCode;
            }
        }

        /// <summary>
        /// The password always shows as seven asterisks, whatever its value.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + $"DefaultAdmin {IsDefaultAdmin}Username: {UserName} Password: *******";
        }
    }
}
