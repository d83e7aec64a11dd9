using ProtoBuf;
using System;
using System.Linq;

namespace Garvevik.Types
{
    /// <summary>
    /// Information about a device configuration from the device manager
    /// 
    /// The device manager service includes
    /// 1. general device info (version numbers etc.) used for identifying individual devices
    /// 2. device settings used for configuring devices
    /// 3. general network configuration
    /// 4. device statistics (temperatures, video and audio capture resolutions etc.)
    /// </summary>
    [ProtoContract]
    public class ContextData : IEquatable<ContextData>, IDeepCloneable
    {
        /// <summary>
        /// Only General is created here. Info, Settings and Statistics stay null until they are
        /// assigned.
        /// </summary>
        public ContextData()
        {
            this.General = new GeneralData();
        }

        /// <summary>
        /// Device information as defined by the device manager (identification info for individual devices on the network)
        /// </summary>
        [ProtoMember(1)]
        public DeviceInfoData Info { get; set; }

        /// <summary>
        /// Device settings as defined by the device manager (configuration used for configuring individual devices on the network)
        /// </summary>
        [ProtoMember(2)]
        public DeviceSettingsData Settings { get; set; }

        /// <summary>
        /// General network configuration 
        /// </summary>
        [ProtoMember(3)]
        public GeneralData General { get; set; }

        /// <summary>
        /// Device statistics as defined by the device manager
        /// </summary>
        [ProtoMember(4)]
        public DeviceStatistics[] Statistics { get; set; }

        public static bool operator ==(ContextData left, ContextData right)
        {
            if (Object.ReferenceEquals(left, null))
            {
                return Object.ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(ContextData left, ContextData right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ContextData);
        }

        public bool Equals(ContextData other)
        {
            if (other == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // == on arrays compares references, so Statistics is left out here and compared
            // element by element below.
            var ret = this.Info == other.Info &&
                   this.Settings == other.Settings &&
                   this.General == other.General;
            if (ret)
            {
                // A null array equals only another null array. An empty array does not equal null.
                if (this.Statistics == null)
                {
                    ret = (other.Statistics == null);
                }
                else
                {
                    // compare arrays
                    if (other.Statistics == null)
                    {
                        ret = false;
                    }
                    else
                    {
                        // SequenceEqual needs the same length and pairwise Equals in the same
                        // order. Two empty arrays are equal.
                        ret = this.Statistics.SequenceEqual(other.Statistics);
                    }
                }
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;

                if (this.Info != null)
                {
                    hash = hash * 23 + this.Info.GetHashCode();
                }

                if (this.Settings != null)
                {
                    hash = hash * 23 + this.Settings.GetHashCode();
                }

                if (this.General != null)
                {
                    hash = hash * 23 + this.General.GetHashCode();
                }

                // Elements are mixed in array order, so reordering them changes the hash. Null
                // elements, an empty array and a null array all add nothing.
                if (this.Statistics != null)
                {
                    foreach (var stat in this.Statistics)
                    {
                        if (stat != null)
                        {
                            hash = hash * 23 + stat.GetHashCode();
                        }
                    }
                }

                return hash;
            }
        }


        public virtual object DeepClone()
        {
            return DeepClone(new ContextData());
        }

        protected ContextData DeepClone(ContextData obj)
        {
            if (obj == null)
                return null;

            // Each nested object is cloned on its own, so the copy shares no mutable state with
            // the source. Null members stay null.
            obj.General = this.General != null ? this.General.DeepClone() as GeneralData : null;
            obj.Info = this.Info != null ? this.Info.DeepClone() as DeviceInfoData : null;
            obj.Settings = this.Settings != null ? this.Settings.DeepClone() as DeviceSettingsData : null;
            if (this.Statistics != null)
            {
                // The new array has the same length, and null slots stay null at the same index.
                // Changing the clone's array never touches the original.
                obj.Statistics = new DeviceStatistics[this.Statistics.Length];
                for (int i = 0; i < this.Statistics.Length; i++)
                {
                    var h = this.Statistics[i];
                    obj.Statistics[i] = h != null ? h.DeepClone() as DeviceStatistics : null;
                }
            }
            else
            {
                obj.Statistics = null;
            }
            return obj;
        }
    }



}
