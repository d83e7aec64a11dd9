/*
 * Wraps a single authentication-method string, serialized as "auth_method". It has value equality,
 * a matching hash and a copy into a new instance.
 */
namespace Zenrera.Types
{
	using System;
	using System.Runtime.Serialization;
  using SV2.Types.Utilities;
	using global::ServiceStack;

	//<summary>Authentication method.</summary>
    [Serializable, DataContract]
    public class AuthenticationMethod : IEquatable<AuthenticationMethod>, IDeepCloneable
    {
        [DataMember(Name = "auth_method")]
        public string Auth_method { get; set; }

        public bool Equals(AuthenticationMethod other)
        {
            // Null is unequal; otherwise the strings are compared by ordinal value.
            if (other == null)
                return false;

            return
            (
                this.Auth_method == other.Auth_method
            );
        }

        /// <summary>
        /// Fills and returns the passed instance; a null argument throws.
        /// </summary>
        public AuthenticationMethod DeepClone(AuthenticationMethod obj)
        {
            obj.Auth_method = this.Auth_method;
            return obj;
        }
        public virtual object DeepClone()
        {
            return DeepClone(new AuthenticationMethod());
        }

        public override int GetHashCode()
        {
            // A null method hashes to 0, the same hash an equal null peer gets.
            int hash = (Auth_method != null ? Auth_method.GetHashCode() : 0);
            return hash;
        }
    }
}
