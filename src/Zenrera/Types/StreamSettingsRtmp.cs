/*
 * Holds six data-contract members (url, key, authentication, user, password, status) with value
 * equality, a hash and a copy routine. DeepClone() passes a new instance to DeepClone(obj), which
 * copies all six.
 */
using System;
using System.Runtime.Serialization;

namespace Zenrera.Types
{
    [Serializable]
    [DataContract]
    public class StreamSettingsRtmp : IEquatable<StreamSettingsRtmp>, IDeepCloneable
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
        [DataMember(Name = "key")]
        public string Key { get; set; }
        [DataMember(Name = "authentication")]
        public bool Authentication { get; set; }
        [DataMember(Name = "user")]
        public string User { get; set; }
        [DataMember(Name = "password")]
        public string Password { get; set; }
        [DataMember(Name = "status")]
        public string Status { get; set; }

        public static bool operator ==(StreamSettingsRtmp left, StreamSettingsRtmp right)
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

        public static bool operator !=(StreamSettingsRtmp left, StreamSettingsRtmp right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamSettingsRtmp);
        }

        public bool Equals(StreamSettingsRtmp other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // All six members take part in equality, Url included.
            return other.Url == Url && other.Key == Key && other.Authentication == Authentication && other.User == User && other.Password == Password && other.Status == Status;
        }

        public override int GetHashCode()
        {
            // The hash is built from Key twice, then Authentication, User, Password and Status;
            // Url takes no part, so instances differing only in Url hash alike while Equals still
            // tells them apart. A null string makes the int? sum null and ?? 0 resets to 0,
            // dropping earlier steps.
            int hash = Key?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Key?.GetHashCode()) ?? 0;
            // This bool line has no ??, so it always adds to the shifted value.
            hash = (hash << 2 | hash >> (32 - 2)) + Authentication.GetHashCode();
            hash = ((hash << 2 | hash >> (32 - 2)) + User?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Password?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> (32 - 2)) + Status?.GetHashCode()) ?? 0;
            return hash;
        }

        /// <summary>
        /// obj must not be null; every member is assigned and obj is returned.
        /// </summary>
        public StreamSettingsRtmp DeepClone(StreamSettingsRtmp obj)
        {
            obj.Url = this.Url;
            obj.Key = this.Key;
            obj.Authentication = this.Authentication;
            obj.User = this.User;
            obj.Password = this.Password;
            obj.Status = this.Status;
            return obj;
        }

        /// <summary>
        /// Without an override, a subclass clone comes back as a plain StreamSettingsRtmp.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new StreamSettingsRtmp());
        }
    }
}
