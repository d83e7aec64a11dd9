/*
 * Carries a user name and password for login requests as a protobuf-net contract, with equality,
 * hashing, text output and copying. Equality goes through the operators into Equals(Credentials),
 * which compares the name and then the password, treating null and empty strings alike. ToString
 * prints the user name but not the password. The type declares IDeepCloneable but not IEquatable.
 */
using ProtoBuf;
using System;
using System.Text;

namespace Garvevik.Types
{

    /// <summary>
    /// Credentials used for login requests
    /// </summary>
    [ProtoContract]
    public class Credentials : IDeepCloneable
    {
        /// <summary>
        /// A new instance starts with empty strings rather than null in both fields.
        /// </summary>
        public Credentials()
        {
            this.UserName = string.Empty;
            this.Password = string.Empty;
        }

        [ProtoMember(1)]
        public string UserName { get; set; }

        [ProtoMember(2)]
        public string Password { get; set; }

        public static bool operator ==(Credentials left, Credentials right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Credentials left, Credentials right)
        {
            return ! (left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Credentials);
        }

        public bool Equals(Credentials other)
        {
            if (other == null)
            {
                return false;
            }
            
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            
            // The exact runtime types must match, so a derived instance never equals a base one.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            
            bool ret = false;
            // String.IsNullOrEmpty lets null and "" match each other. A non-empty name must match
            // exactly, using ordinal, case-sensitive string equality.
            if (String.IsNullOrEmpty(this.UserName))
            {
                ret = String.IsNullOrEmpty(other.UserName);
            }
            else
            {
                ret = this.UserName == other.UserName;
            }

            // The password is checked only once the names agree; otherwise the result stays false.
            if (ret)
            {
                if (String.IsNullOrEmpty(this.Password))
                {
                    ret = String.IsNullOrEmpty(other.Password);
                }
                else
                {
                    ret = this.Password == other.Password;
                }
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                // Each non-null field multiplies the running value by 23 and adds its string hash;
                // a null field leaves the value unchanged.
                if (! ReferenceEquals(null, this.UserName))
                    hash = hash * 23 + this.UserName.GetHashCode();
                if (! ReferenceEquals(null, this.Password))
                    hash = hash * 23 + this.Password.GetHashCode();

                return hash;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("UserName: ").AppendLine(this.UserName);
            // The password text is never written, only a fixed placeholder line.
            sb.AppendLine("Password: not displayed");
            return sb.ToString();
        }

        public virtual object DeepClone() {
            return DeepClone(new Credentials());
        }

        protected Credentials DeepClone(Credentials obj) {
            if (obj == null)
                return null;

            // Strings are immutable, so sharing the references gives an independent copy.
            obj.UserName = this.UserName;
            obj.Password = this.Password;

            return obj;
        }
    }
}
