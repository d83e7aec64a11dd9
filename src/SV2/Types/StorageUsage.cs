/*
 * Reports a storage area's label, its total size, and two free-space figures: available and total.
 * All values are passed to the constructor. Equality compares all four values exactly, the hash
 * folds them in the same order, and DeepClone copies them through the private setters into a new
 * instance.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;

namespace SV2.Types
{
    [Serializable] 
    [DataContract]
    public class StorageUsage 
    {
        /// <summary>
        /// Takes the sizes as given; nothing checks that either free-space figure is at most the
        /// total size.
        /// </summary>
        public StorageUsage(string label, long totalSize, long availableFreeSpace, long totalFreeSpace)
        {
            Label = label;
            TotalSize = totalSize;
            AvailableFreeSpace = availableFreeSpace;
            TotalFreeSpace = totalFreeSpace;
        }

        #region [Properties]
        [DataMember]
        public string Label { get; private set; }

        [DataMember]
        public long TotalSize { get; private set; }

        [DataMember]
        public long AvailableFreeSpace { get; private set; }

        [DataMember]
        public long TotalFreeSpace { get; private set; }
        #endregion

        /// <summary>
        /// Used by DeepClone(); leaves Label null and the sizes at 0.
        /// </summary>
        public StorageUsage()
        {
        }

        #region [Equality]
        public static bool operator ==(StorageUsage left, StorageUsage right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (((object)left == null) || ((object)right == (StorageUsage)null))
            {
                return false;
            }

            return left.Equals(right);
        }
        public static bool operator !=(StorageUsage left, StorageUsage right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as StorageUsage);
        public bool Equals(StorageUsage other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            return this.Label == other.Label && this.TotalSize == other.TotalSize && this.AvailableFreeSpace == other.AvailableFreeSpace
                && this.TotalFreeSpace == other.TotalFreeSpace;
        }

        public override int GetHashCode()
        {
            var hashDontChange = (this.Label?.GetHashCode() ?? 0);
            // long.GetHashCode folds the 64-bit value into an int before it is added, so sizes
            // beyond the int range still contribute.
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (this.TotalSize.GetHashCode());
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (this.AvailableFreeSpace.GetHashCode());
            hashDontChange = ((hashDontChange << 2) | (hashDontChange >> 30)) + (this.TotalFreeSpace.GetHashCode());
            return hashDontChange;
        }
        #endregion

        /// <summary>
        /// Writes into the given instance, reaching its private setters from within the class, and
        /// returns it.
        /// </summary>
        public StorageUsage DeepClone(StorageUsage obj)
        {
            obj.Label = Label;
            obj.TotalSize = TotalSize;
            obj.AvailableFreeSpace = AvailableFreeSpace;
            obj.TotalFreeSpace = TotalFreeSpace;
            return obj;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new StorageUsage());
        }
    }
}
