/*
 * Carries a user name and password as a serializable value with equality, hashing and deep
 * copying. Equals treats null and empty strings as the same for both fields. The == operator
 * defers to Equals whenever the left operand is not null. ToString never includes the password.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;

namespace SV2.Types
{
    /// <summary>
    /// The user's credential information.
    /// </summary>
    [DataContract]
    [Serializable]
#pragma warning disable CS8775
    [Api(Description = "The user's credential information.")]
#pragma warning restore CS8775
    public class Credentials : IEquatable<Credentials>, IDeepCloneable
    {
        /// <summary>
        /// A single shared instance, created with both strings empty.
        /// </summary>
        public static readonly Credentials Empty = new Credentials();

        public Credentials()
        {
            UserName = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// Stores the arguments as given, so either property may be null here, unlike with the
        /// parameterless constructor.
        /// </summary>
        public Credentials(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        /// <summary>
        /// The user name.
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "UserName", Description = "The user name.", IsRequired = false)]
#pragma warning restore CS8775
        public string UserName { get; set; }

        /// <summary>
        /// The user password.
        /// </summary>
        [DataMember]
#pragma warning disable CS8775
        [ApiMember(Name = "Password", Description = "The user password.", IsRequired = false)]
#pragma warning restore CS8775
        public string Password { get; set; }

        public static bool operator ==(Credentials left, Credentials right)
        {
            // With a null left operand, the result depends only on whether right is also null.
            // Otherwise Equals decides, and it returns false for a null right operand.
            if(ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(Credentials left, Credentials right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Credentials);
        }

        public bool Equals(Credentials other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }

            // The user name is checked first, and Password only when the names match. For either
            // field, null and empty count as equal, so new Credentials(null, null) equals
            // Credentials.Empty. Any other value must match ordinally.
            bool areEqual = false;
            if (string.IsNullOrEmpty(UserName))
            {
                areEqual = string.IsNullOrEmpty(other.UserName);
            }
            else
            {
                areEqual = UserName == other.UserName;
            }

            if (areEqual)
            {
                if (string.IsNullOrEmpty(Password))
                {
                    areEqual = string.IsNullOrEmpty(other.Password);
                }
                else
                {
                    areEqual = Password == other.Password;
                }
            }
            return areEqual;
        }

        public override int GetHashCode()
        {
            int hash = UserName?.GetHashCode() ?? 0;
            // Shifts the user name hash left two bits, ORs in that hash shifted right 30, and adds
            // the password hash. A null field contributes 0.
            hash = ((hash << 2) | (hash >> 30)) + (Password?.GetHashCode() ?? 0);

            return hash;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            
            // AppendLine adds a line break after each entry, so the result ends with a newline.
            builder.Append("UserName: ").AppendLine(UserName);

            builder.AppendLine("Password: not displayed");

            return builder.ToString();
        }

        public virtual object DeepClone()
        {
            return DeepClone(new Credentials());
        }

        /// <summary>
        /// Copies both strings onto obj and returns it, or returns null when obj is null.
        /// </summary>
        protected Credentials DeepClone(Credentials obj)
        {
            if (obj is null)
            {
                return null;
            }
            
            obj.UserName = UserName;
            obj.Password = Password;

            return obj;
        }
    }
}
