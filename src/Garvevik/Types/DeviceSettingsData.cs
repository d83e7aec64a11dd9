/*
 * Holds a device's configurable output, network, time and serial-port settings as a protobuf-net
 * contract whose two derived settings types are tagged 1 and 2. The constructor creates every
 * nested settings object and an empty network map. Equality compares each nested object through
 * its own == operator, and compares the network map key by key. Hashing and DeepClone walk the
 * same members and tolerate nulls. Derived types reuse the protected DeepClone to copy these
 * members into their own new instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ProtoBuf;

namespace Garvevik.Types
{
    /// <summary>
    /// This type's own members start at tag 3, leaving tags 1 and 2 for the derived types.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(1, typeof(DecoderSettingsData))]
    [ProtoInclude(2, typeof(EncoderSettingsData))]
    public class DeviceSettingsData : IEquatable<DeviceSettingsData>, IDeepCloneable
    {
        /// <summary>
        /// Builds every nested settings object and an empty network map, so callers can fill
        /// members without null checks. TimeZone keeps its type's default value.
        /// </summary>
        public DeviceSettingsData()
        {
            FriendlyName = string.Empty;

            HdmiAudioOut = new AudioOutData();

            AnalogAudioOut = new AudioOutData();

            HdmiDisplay = new VideoOutData();

            AllNetworkData = new Dictionary<string, NetworkConfigData>();

            NetworkTimeProtocolServer = new NetworkTimeProtocolData();

            RS232Settings = new RS232Data();
        }

        [ProtoMember(3)]
        public string FriendlyName { get; set; }

        [ProtoMember(4)]
        public AudioOutData HdmiAudioOut { get; set; }

        [ProtoMember(5)]
        public AudioOutData AnalogAudioOut { get; set; }

        [ProtoMember(6)]
        public VideoOutData HdmiDisplay { get; set; }

        /// <summary>
        /// Keyed by a network name string. The private setter means outside code fills this map in
        /// place, while DeepClone may replace it.
        /// </summary>
        [ProtoMember(7)]
        public Dictionary<string, NetworkConfigData> AllNetworkData { get; private set; }

        [ProtoMember(8)]
        public NetworkTimeProtocolData NetworkTimeProtocolServer { get; set; }

        [ProtoMember(9)]
        public DeviceTimeZone TimeZone { get; set; }

        [ProtoMember(10)]
        public RS232Data RS232Settings { get; set; }

        public static bool operator ==(DeviceSettingsData? left, DeviceSettingsData? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            // Through Equals(object), so an encoder's or decoder's own fields are compared too.
            return left.Equals((object)right);
        }

        public static bool operator !=(DeviceSettingsData left, DeviceSettingsData right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DeviceSettingsData);
        }

        /// <summary>
        /// FriendlyName is compared with string ==, so here null and empty differ, unlike the
        /// strings in DeviceInfoData. Each nested settings object is compared with the == operator
        /// of its own type.
        /// </summary>
        public bool Equals(DeviceSettingsData? other)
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

            var result = FriendlyName == other.FriendlyName &&
                HdmiAudioOut == other.HdmiAudioOut &&
                AnalogAudioOut == other.AnalogAudioOut &&
                HdmiDisplay == other.HdmiDisplay &&
                NetworkTimeProtocolServer == other.NetworkTimeProtocolServer &&
                TimeZone == other.TimeZone &&
                RS232Settings == other.RS232Settings;

            // The map is checked last, and only if everything else matched. Two null maps are
            // equal, but a null map and a non-null map are not.
            if (result)
            {
                if (AllNetworkData == null)
                {
                    result = other.AllNetworkData == null;
                }
                else
                {
                    // Both maps hold the same network names, and each name's value is equal
                    // under NetworkConfigData's == operator.
                    if (other.AllNetworkData == null || other.AllNetworkData.Count != AllNetworkData.Count)
                    {
                        result = false;
                    }
                    else
                    {
                        // A missing key or an unequal value stops the loop at once. For example,
                        // {"x": a} against {"y": a} fails on the lookup.
                        foreach (var networkSetting in AllNetworkData)
                        {
                            NetworkConfigData targetValue;
                            if (other.AllNetworkData.TryGetValue(networkSetting.Key, out targetValue))
                            {
                                if (networkSetting.Value != targetValue)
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
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the 17/23 scheme over the same members as Equals, skipping null references. The map
        /// adds each key, and each non-null value, in enumeration order.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;

                if (FriendlyName != null)
                {
                    hash = hash * 23 + FriendlyName.GetHashCode();
                }

                if (HdmiAudioOut != null)
                {
                    hash = hash * 23 + HdmiAudioOut.GetHashCode();
                }

                if(AnalogAudioOut != null)
                {
                    hash = hash * 23 + AnalogAudioOut.GetHashCode();
                }

                if(HdmiDisplay != null)
                {
                    hash = hash * 23 + HdmiDisplay.GetHashCode();
                }

                if(NetworkTimeProtocolServer != null)
                {
                    hash = hash * 23 + NetworkTimeProtocolServer.GetHashCode();
                }

                hash = hash * 23 + TimeZone.GetHashCode();

                if(RS232Settings != null)
                {
                    hash = hash * 23 + RS232Settings.GetHashCode();
                }

                if (AllNetworkData != null)
                {
                    foreach (var networkSetting in AllNetworkData)
                    {
                        hash = hash * 23 + networkSetting.Key.GetHashCode();
                        if (networkSetting.Value != null)
                        {
                            hash = hash * 23 + networkSetting.Value.GetHashCode();
                        }
                    }
                }
                
                return hash;
            }
        }

        /// <summary>
        /// Prints "null" for null members. Map entries with a null value are left out, and entries
        /// are appended without separators between them.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            const string cNull = "null";

            stringBuilder.Append("FriendlyName: ").AppendLine(FriendlyName != null ? FriendlyName : cNull);
            stringBuilder.Append("HdmiAudioOut:");
            stringBuilder.Append(HdmiAudioOut != null ? HdmiAudioOut.ToString() : cNull);
            stringBuilder.AppendLine("AnalogAudioOut:");
            stringBuilder.Append(AnalogAudioOut != null ? AnalogAudioOut.ToString() : cNull);
            stringBuilder.AppendLine("HdmiDisplay:");
            stringBuilder.Append(HdmiDisplay != null ? HdmiDisplay.ToString() : cNull);

            if (AllNetworkData != null)
            {
                foreach (var networkSetting in AllNetworkData)
                {
                    if (networkSetting.Key != null && networkSetting.Value != null)
                    {
                        stringBuilder.Append(networkSetting.Key).Append(": ").Append(networkSetting.Value.ToString());
                    }
                }
            }

            stringBuilder.Append("Time zone offset: ").AppendLine(TimeZone.ToString());

            stringBuilder.AppendLine("NetworkTimeProtocolServer:");
            stringBuilder.Append(NetworkTimeProtocolServer != null ? NetworkTimeProtocolServer.ToString() : cNull);

            stringBuilder.AppendLine("RS232 Settings: ");
            stringBuilder.AppendLine(RS232Settings.ToString());

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Virtual, so derived settings types return their own kind by passing the new instance to
        /// the protected overload.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new DeviceSettingsData());
        }

        /// <summary>
        /// Strings are assigned directly, which is enough because strings are immutable. Every
        /// nested object is copied through its own DeepClone, and a null member stays null.
        /// </summary>
        protected DeviceSettingsData DeepClone(DeviceSettingsData obj)
        {
            if (obj == null)
            {
                return null;
            }

            obj.FriendlyName = FriendlyName;

            obj.HdmiAudioOut = HdmiAudioOut != null ? HdmiAudioOut.DeepClone() as AudioOutData : null;

            obj.AnalogAudioOut = AnalogAudioOut != null ? AnalogAudioOut.DeepClone() as AudioOutData : null;

            obj.HdmiDisplay = HdmiDisplay != null ? HdmiDisplay.DeepClone() as VideoOutData : null;

            obj.NetworkTimeProtocolServer = NetworkTimeProtocolServer != null ? NetworkTimeProtocolServer.DeepClone() as NetworkTimeProtocolData : null;

            obj.TimeZone = TimeZone;

            obj.RS232Settings = RS232Settings != null ? RS232Settings.DeepClone() as RS232Data : null;

            // The clone gets a new map with cloned values instead of sharing the source's map. A
            // null source map makes the clone's map null too, replacing the empty one the
            // constructor built.
            if (AllNetworkData != null)
            {
                obj.AllNetworkData = new Dictionary<string, NetworkConfigData>();
                foreach (var networkSetting in AllNetworkData)
                {
                    obj.AllNetworkData.Add(networkSetting.Key, networkSetting.Value != null ? networkSetting.Value.DeepClone() as NetworkConfigData : null);
                }
            }
            else
            {
                obj.AllNetworkData = null;
            }

            return obj;
        }
    }
}
