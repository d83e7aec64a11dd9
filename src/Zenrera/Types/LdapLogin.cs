/*
 * Defines two serializable credential records: one pairs a user with a token and an expiry value,
 * the other pairs a user with a password. Each compares by value across all of its string fields.
 * Each hashes those same fields, so equal instances give equal hash codes. Each copies itself
 * field by field through a cloning pair, where the parameterless overload creates the target.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public partial class LdapLogin : IEquatable<LdapLogin>, IDeepCloneable
    {
        [DataMember(Name="user")]
        public string User { get; set; }
        
        [DataMember(Name="token")]
        public string Token { get; set; }
        
        [DataMember(Name="exp_min")]
        public string Exp_min { get; set; }
        
        /// <summary>
        /// Uses ordinal string equality on each field, so two instances whose fields are all null
        /// are equal.
        /// </summary>
        public bool Equals(LdapLogin other)
        {
            if (other == null) return false;
            return this.User == other.User && this.Exp_min == other.Exp_min && this.Token == other.Token;
        }
        /// <summary>
        /// Overwrites the passed instance and returns it, and a null argument throws
        /// NullReferenceException. Strings are immutable, so sharing them gives an independent
        /// copy.
        /// </summary>
        public LdapLogin DeepClone(LdapLogin obj) 
        {
            obj.User = this.User;
            obj.Token = this.Token;
            obj.Exp_min = this.Exp_min;
            return obj;
        }
        
        public virtual object DeepClone() { return DeepClone(new LdapLogin()); }
        
        public override int GetHashCode()
        {
            // Combines the same fields that Equals compares, in a different order; with all fields
            // null the result is 0.
            int result = this.Token != null ? this.Token.GetHashCode() : 0;
            result = result * 31 + (this.User != null ? this.User.GetHashCode() : 0);
            result = result * 31 + (this.Exp_min != null ? this.Exp_min.GetHashCode() : 0);
            return result;
        }
    }
}

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public partial class Login : IEquatable<Login>, IDeepCloneable
    {
        [DataMember(Name="user")]
        public string User { get; set; }
        
        [DataMember(Name="password")]
        public string Password { get; set; }
        
        public bool Equals(Login other)
        {
            if (other == null) return false;
            return this.User == other.User && this.Password == other.Password;
        }
        public Login DeepClone(Login obj) 
        {
            obj.User = this.User;
            obj.Password = this.Password;
            return obj;
        }
        
        public virtual object DeepClone() { return DeepClone(new Login()); }
        
        public override int GetHashCode()
        {
            int result = this.Password != null ? this.Password.GetHashCode() : 0;
            result = result * 31 + (this.User != null ? this.User.GetHashCode() : 0);
            return result;
        }
    }
}
