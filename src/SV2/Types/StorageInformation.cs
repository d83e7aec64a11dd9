/*
 * Describes a storage partition: its identifier, label, file system, vendor, model and type, and
 * whether it is mounted and has credentials set. Values arrive through the constructor and are
 * read-only from outside the class. The parameterless constructor and private setters are what
 * DeepClone uses to build a copy. Equality compares all nine values, and the hash folds them in
 * the same order.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable] 
    [DataContract]
    public class StorageInformation: IDeepCloneable
    {
        /// <summary>
        /// Stores every argument exactly as given, with no null or format checks.
        /// </summary>
        public StorageInformation(string id, string partitionLabel, string fileSystemType, string fileSystemVersion, 
            string vendor, string model, StorageType type, bool isMounted, bool credentialsSet)
        {
            Id = id;
            PartitionLabel = partitionLabel;
            FileSystemType = fileSystemType;
            FileSystemVersion = fileSystemVersion;
            Vendor = vendor;
            Model = model;
            Type = type;
            IsMounted = isMounted;
            CredentialsSet = credentialsSet;
        }

        #region [Properties]
        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string PartitionLabel { get; private set; }

        [DataMember]
        public string FileSystemType { get; private set; }

        [DataMember]
        public string FileSystemVersion { get; private set; }

        [DataMember]
        public string Vendor { get; private set; }

        [DataMember]
        public string Model { get; private set; }

        [DataMember]
        public StorageType Type { get; private set; }

        [DataMember]
        public bool IsMounted { get; private set; }

        [DataMember]
        public bool CredentialsSet { get; private set; }
        #endregion

        /// <summary>
        /// Used by DeepClone(); leaves every string null and both flags false.
        /// </summary>
        public StorageInformation()
        {
        }

        #region [Equals]
        public static bool operator ==(StorageInformation left, StorageInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only reached when the references differ, so a single null side here means unequal.
            if (((object)left == null) || ((object)right == (StorageInformation)null))
            {
                return false;
            }

            return left.Equals(right);
        }
        public static bool operator !=(StorageInformation left, StorageInformation right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as StorageInformation);
        public bool Equals(StorageInformation other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Strings compare by value with ==, so two null labels are equal, while null never
            // equals an empty string.
            return this.Id == other.Id && this.PartitionLabel == other.PartitionLabel && this.FileSystemType == other.FileSystemType
                && this.FileSystemVersion == other.FileSystemVersion && this.Vendor == other.Vendor && this.Model == other.Model
                && this.Type == other.Type && this.IsMounted == other.IsMounted && this.CredentialsSet == other.CredentialsSet;
        }

        public override int GetHashCode()
        {
            var hashDontChange = (this.Id?.GetHashCode() ?? 0);
            // The ?? 0 applies to the whole sum, so when this string is null the running value
            // becomes 0 and whatever was hashed before it drops out. For example, a null
            // PartitionLabel leaves 0 after this step regardless of Id.
            hashDontChange = (((hashDontChange << 2) | (hashDontChange >> 30)) + (this.PartitionLabel?.GetHashCode())) ?? 0;
            hashDontChange = (((hashDontChange << 2) | (hashDontChange >> 30)) + (this.FileSystemType?.GetHashCode())) ?? 0;
            hashDontChange = (((hashDontChange << 2) | (hashDontChange >> 30)) + (this.FileSystemVersion?.GetHashCode())) ?? 0;
            hashDontChange = (((hashDontChange << 2) | (hashDontChange >> 30)) + (this.Vendor?.GetHashCode())) ?? 0;
            hashDontChange = (((hashDontChange << 2) | (hashDontChange >> 30)) + (this.Model?.GetHashCode())) ?? 0;
            // Non-nullable fields need no null handling and always add to the running value.
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + this.Type.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + this.IsMounted.GetHashCode();
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + this.CredentialsSet.GetHashCode();
            return hashDontChange;
        }
        #endregion

        /// <summary>
        /// Sets the private setters of the given instance, which is allowed because it is the same
        /// class, and returns that instance.
        /// </summary>
        public StorageInformation DeepClone(StorageInformation obj)
        {
            obj.Id = Id;
            obj.PartitionLabel = PartitionLabel;
            obj.FileSystemType = FileSystemType;
            obj.FileSystemVersion = FileSystemVersion;
            obj.Vendor = Vendor;
            obj.Model = Model;
            obj.Type = Type;
            obj.IsMounted = IsMounted;
            obj.CredentialsSet = CredentialsSet;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new StorageInformation());
        }
    }
}
