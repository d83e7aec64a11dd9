/*
 * Holds seven data-contract members (host, port, base_dn, user_filter, bind_user, bind_password,
 * secure) with value equality, a field-folding hash and a copy routine. Equals compares all seven
 * and GetHashCode uses the same seven, so equal instances hash alike; DeepClone() feeds a new
 * instance to DeepClone(obj).
 */
using System;
using System.Runtime.Serialization;
using Zenrera.Types;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class Ldap : IEquatable<Ldap>, IDeepCloneable
    {
        /// <summary>
        /// Explicit Names fix the serialized keys to these lowercase forms, independent of the
        /// property names.
        /// </summary>
        [DataMember(Name = "host")]
        public string Host { get; set; }
        [DataMember(Name = "port")]
        public int Port { get; set; }
        [DataMember(Name = "base_dn")]
        public string Base_dn { get; set; }
        [DataMember(Name = "user_filter")]
        public string User_filter { get; set; }
        [DataMember(Name = "bind_user")]
        public string Bind_user { get; set; }
        [DataMember(Name = "bind_password")]
        public string Bind_password { get; set; }
        [DataMember(Name = "secure")]
        public bool Secure { get; set; }

        public static bool operator ==(Ldap left, Ldap right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Ldap left, Ldap right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Ldap);
        }

        public bool Equals(Ldap other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Runtime types must match exactly, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return Host == other.Host && Port == other.Port && Base_dn == other.Base_dn && User_filter == other.User_filter && Bind_user == other.Bind_user && Bind_password == other.Bind_password && Secure == other.Secure;
        }

        public override int GetHashCode()
        {
            // A null string field makes the int? sum null and ?? 0 resets the hash to 0; the Port
            // and Secure lines have no such reset. Example: all strings null and Port 389 gives 0
            // after Bind_user, then 389, then 0 again at Bind_password, so only Secure's hash
            // remains.
            int hash = Host?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Base_dn?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + User_filter?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Bind_user?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Port.GetHashCode();
            hash = ((hash << 2 | hash >> (32 - 2)) + Bind_password?.GetHashCode()) ?? 0;
            hash = (hash << 2 | hash >> (32 - 2)) + Secure.GetHashCode();
            return hash;
        }

        /// <summary>
        /// obj must not be null; every member is assigned, including the value-type Port and
        /// Secure, and obj is returned.
        /// </summary>
        public Ldap DeepClone(Ldap obj)
        {
            obj.Host = this.Host;
            obj.Base_dn = this.Base_dn;
            obj.User_filter = this.User_filter;
            obj.Bind_user = this.Bind_user;
            obj.Bind_password = this.Bind_password;
            obj.Secure = this.Secure;
            obj.Port = this.Port;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new Ldap());
        }
    }
}
