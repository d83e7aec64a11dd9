/*
 * Holds an authentication flag with a user name and password for data-contract serialization,
 * compared by value across all three fields. GetHashCode mixes the flag with both strings using a
 * shift-and-add step. DeepClone copies all three values into a new instance or one supplied by the
 * caller.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class UserInfo :  IEquatable<UserInfo>, IDeepCloneable
    {
        #region Properties
        [DataMember()]
        public bool Authetication { get; set; }

        [DataMember()]
        public string User { get; set; }

        [DataMember()]
        public string Password { get; set; }
        #endregion

        #region IEquatable overrides

        #region Operators

        public static bool operator ==(UserInfo left, UserInfo right)
        {
            // ReferenceEquals covers the same instance and the case where both sides are null
            // before Equals is called.
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;

            return left.Equals(right);
        }

        public static bool operator !=(UserInfo left, UserInfo right)
        {
            return !(left == right);
        }
        #endregion

        public override bool Equals(object obj) => Equals(obj as UserInfo);

        public bool Equals(UserInfo other)
        {
            if (other is null) return false;

            if (ReferenceEquals(this, other)) return true;

            if (GetType() != other.GetType()) return false;

            // Strings are compared by value and ordinally, so user names that differ only in case
            // are unequal.
            return (Authetication == other.Authetication && User == other.User && Password == other.Password);
        }


        public override int GetHashCode()
        {
            // A bool hashes to 1 for true and 0 for false, so the running hash starts at 1 or 0.
            int hash = Authetication.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + User?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + Password?.GetHashCode() ?? 0;
            return hash;
        }
        #endregion

        #region DeepClone
        public UserInfo DeepClone(UserInfo obj)
        {
            // obj must be non-null. Sharing the string references still keeps the copy
            // independent, because strings are immutable.
            obj.Authetication = Authetication;
            obj.User = User;
            obj.Password = Password;
            return obj;
        }

        public virtual object DeepClone()
        {
            return this.DeepClone(new UserInfo());
        }
        #endregion
    }
}
