/*
 * Describes a device's hardware type, firmware revision, serial number, HDMI output EDID bytes and
 * per-port network status. It is serialized with protobuf-net, which also carries the two derived
 * info types through include tags 1 and 2. Derived types compare, hash and clone by first running
 * the base logic here and then adding their own members. Equality treats null and empty strings as
 * the same, but compares the EDID bytes and the port map entry by entry. DeepClone copies the EDID
 * into a new array and calls DeepClone on each NetworkStatus instead of sharing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// This type's own members start at tag 3, so they don't clash with the include tags 1 and 2
    /// used for the derived types.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1, typeof(DecoderInfoData))]
    [ProtoInclude(2, typeof(EncoderInfoData))]
    public class DeviceInfoData : IEquatable<DeviceInfoData>, IDeepCloneable
    {
        /// <summary>
        /// Used for default construction and by DeepClone. It starts both strings empty, the EDID
        /// as a zero-length array and the port map empty, so none of them is null on a new
        /// instance.
        /// </summary>
        public DeviceInfoData()
            :this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// DeviceType starts as Unknown, and derived constructors overwrite it after this runs.
        /// </summary>
        protected DeviceInfoData(string firmwareRevision, string serialNumber)
        {
            DeviceType = DeviceType.Unknown;

            FirmwareRevision = firmwareRevision;
            
            SerialNumber = serialNumber;
            
            HdmiOutEdid = new byte[0];

            NetworkStatusByPort = new Dictionary<NetworkPort, NetworkStatus>();
        }

        /// <summary>
        /// Contains the hardware type of the device
        /// </summary>
        [ProtoMember(3)]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Contains the firmware version of the device
        /// </summary>
        [ProtoMember(4)]
        public string FirmwareRevision { get; set; }

        [ProtoMember(5)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Contains the Extended Display Identification Data of the HDMI output of the device
        /// </summary>
        [ProtoMember(6)]
        public byte[] HdmiOutEdid { get; set; }

        /// <summary>
        /// The setter is private, so outside code and DeepClone fill the map built in the
        /// constructor instead of replacing it.
        /// </summary>
        [ProtoMember(7)]
        public Dictionary<NetworkPort,NetworkStatus> NetworkStatusByPort { get; private set; }

        public static bool operator ==(DeviceInfoData? left, DeviceInfoData? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            // Through Equals(object), so an encoder's or decoder's own fields are compared too.
            return left.Equals((object)right);
        }

        public static bool operator !=(DeviceInfoData left, DeviceInfoData right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceInfoData);
        }

        /// <summary>
        /// Returns false for null, for a different runtime type, or when any field differs.
        /// </summary>
        public bool Equals(DeviceInfoData? other)
        {
            if (other is null)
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

            var result = this.DeviceType == other.DeviceType;

            // Null and empty firmware strings are treated as equal. For example, (null, "")
            // passes, while ("a", "") fails.
            if(string.IsNullOrEmpty(this.FirmwareRevision))
            {
                result = result && string.IsNullOrEmpty(other.FirmwareRevision);
            }
            else
            {
                result = result && this.FirmwareRevision == other.FirmwareRevision;
            }

            // Serial numbers follow the same rule that null equals empty. They are checked only
            // after the earlier fields have matched.
            if(result)
            {
                if(string.IsNullOrEmpty(this.SerialNumber))
                {
                    result = string.IsNullOrEmpty(other.SerialNumber);
                }
                else
                {
                    result = this.SerialNumber == other.SerialNumber;
                }
            }

            // EDIDs match when both are null, or when both hold the same bytes in the same order.
            // One null and one present, even a zero-length array, is a mismatch.
            if(result && this.HdmiOutEdid != null)
            {
                if(other.HdmiOutEdid != null)
                {
                    result = this.HdmiOutEdid.SequenceEqual(other.HdmiOutEdid);
                }
                else
                {
                    result = false;
                }
            }
            else if(other.HdmiOutEdid != null)
            {
                result = false;
            }

            // Both maps hold the same ports, and each port's status is equal under NetworkStatus's
            // == operator.
            result = result && this.NetworkStatusByPort.Count == other.NetworkStatusByPort.Count;

            // Equal counts, plus every key of this map being found in the other, means the two key
            // sets are identical. For example, {A, B} against {A, C} stops at B.
            if(result)
            {
                foreach (var networkStatus in this.NetworkStatusByPort)
                {
                    NetworkStatus targetValue;
                    if (other.NetworkStatusByPort.TryGetValue(networkStatus.Key, out targetValue))
                    {
                        if (networkStatus.Value != targetValue)
                        {
                            result = false;
                            break;
                        }
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the 17/23 scheme, skipping any null string or null status.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;

                hash = hash * 23 + DeviceType.GetHashCode();

                if (FirmwareRevision != null)
                {
                    hash = hash * 23 + FirmwareRevision.GetHashCode();
                }

                if (SerialNumber != null)
                {
                    hash = hash * 23 + SerialNumber.GetHashCode();
                }

                if (HdmiOutEdid != null)
                {
                    // Only the 32-bit value in bytes 12 to 15 is mixed in, read in the machine's
                    // byte order by BitConverter. An EDID shorter than 16 bytes adds nothing.
                    // Other bytes never affect the hash, which stays consistent with the byte-wise
                    // equality check.
                    if(HdmiOutEdid.Length >= 16)
                    {
                        var vendorInfo = BitConverter.ToInt32(HdmiOutEdid, 12);
                        hash = hash * 23 + vendorInfo;
                    }
                }

                // Each port adds its key and, when present, its status hash, in the dictionary's
                // enumeration order.
                foreach (var networkStatus in this.NetworkStatusByPort)
                {
                    hash = hash * 23 + networkStatus.Key.GetHashCode();
                    if (networkStatus.Value != null)
                    {
                        hash = hash * 23 + networkStatus.Value.GetHashCode();
                    }
                }


                return hash;
            }
        }

        /// <summary>
        /// EDID bytes print as two-digit uppercase hex, each followed by a space, so bytes 0 and
        /// 255 become "00 FF ". The port entries follow on the same line.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("DeviceType: ").AppendLine(DeviceType.ToString());
            stringBuilder.Append("FirmwareRevision: ").AppendLine(FirmwareRevision);
            stringBuilder.Append("SerialNumber: ").AppendLine(SerialNumber);
            stringBuilder.Append("HdmiOutEdid: ");
            if (HdmiOutEdid != null)
            {
                foreach (var edidByte in HdmiOutEdid)
                {
                    stringBuilder.Append(edidByte.ToString("X2")).Append(" ");
                }
            }

            stringBuilder.Append("NetworkStatus: ");
            foreach (var networkPortNetworkStatus in this.NetworkStatusByPort)
            {
                stringBuilder.Append(networkPortNetworkStatus.Key).Append(": ");
                stringBuilder.Append(networkPortNetworkStatus.Value != null ? networkPortNetworkStatus.Value.ToString() : "null ");
            }

            stringBuilder.AppendLine();
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Virtual, so derived types return their own kind. They pass their new instance to the
        /// protected overload below to copy the base members.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new DeviceInfoData());
        }

        protected DeviceInfoData DeepClone(DeviceInfoData obj)
        {
            if(obj == null)
            {
                return null;
            }
            else
            {
                obj.DeviceType = this.DeviceType;

                obj.FirmwareRevision = FirmwareRevision;
                obj.SerialNumber = SerialNumber;

                // Copies into a new array of the same length, so the clone's bytes are independent
                // of the source.
                if(HdmiOutEdid != null)
                {
                    obj.HdmiOutEdid = new byte[HdmiOutEdid.Length];
                    Array.Copy(HdmiOutEdid, obj.HdmiOutEdid, HdmiOutEdid.Length);
                }
                else
                {
                    obj.HdmiOutEdid = null;
                }

                // Clears the target map first, so any entries already in it are replaced rather
                // than merged. Null statuses stay null.
                obj.NetworkStatusByPort.Clear();
                foreach (var networkStatus in this.NetworkStatusByPort)
                {
                    obj.NetworkStatusByPort.Add(networkStatus.Key, networkStatus.Value != null ? networkStatus.Value.DeepClone() as NetworkStatus : null);
                }
            }

            return obj;
        }
    }
}
