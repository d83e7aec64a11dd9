/*
 * Holds HLS streaming settings on top of the shared protocol base. It adds the master playlist
 * name, the master encoder module ID and the bitrate ladder options. Equals, GetHashCode,
 * DeepClone and ToString each run the base logic first and then handle these fields. Equality and
 * hashing skip LadderLevelSettings while UseAutoLadderConfiguration is true.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using System.Globalization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class HLSSettings : StreamingProtocolSettingsBase, IEquatable<HLSSettings>
    {

        [DataMember]
        public bool UseAutoLadderConfiguration { get; set; } = true;

        [DataMember]
        public int MaxLadderLevel { get; set; } = 0;

        [DataMember]
        public HLSLadderLevelSettings LadderLevelSettings { get; set; } = new HLSLadderLevelSettings();

        /// <summary>
        /// Sets Protocol to HLS, so every instance reports this protocol, including the empty
        /// targets that DeepClone fills.
        /// </summary>
        public HLSSettings() : base()
        {
            Protocol = StreamingProtocol.HLS;
        }

        [DataMember]
        public string HlsMaster { get; set; }

        [DataMember]
        public Guid MasterEncoderModuleID { get; set; }

        /// <summary>
        /// Nulls are handled here so that Equals is only called on a non-null left operand; two
        /// nulls count as equal.
        /// </summary>
        public static bool operator ==(HLSSettings left, HLSSettings right)
        {

            if ((left is null) && (right is null))
            {
                return true;
            }
            if (left is null || right is null)
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(HLSSettings left, HLSSettings right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as HLSSettings);
        public bool Equals(HLSSettings other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // HLSSettings, even when the field values agree.
            if (GetType() != other.GetType())
            {
                return false;
            }
            var ret = base.Equals(other) &&
                HlsMaster == other.HlsMaster &&
                MasterEncoderModuleID == other.MasterEncoderModuleID &&
                UseAutoLadderConfiguration == other.UseAutoLadderConfiguration &&
                MaxLadderLevel == other.MaxLadderLevel;
            // In automatic ladder mode the per-level settings are ignored. Both flags are already
            // known to be equal here, so checking this side's flag is enough.
            if(ret && !this.UseAutoLadderConfiguration)
            {
                ret = this.LadderLevelSettings == other.LadderLevelSettings;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running value left two places, ORs in the value shifted right
            // 30 places, and adds the next field's hash. The ladder settings join only in manual
            // mode, as in Equals.
            int hashCode = base.GetHashCode();

            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.UseAutoLadderConfiguration.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + HlsMaster?.GetHashCode() ?? 0;
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.MasterEncoderModuleID.GetHashCode();
            hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.MaxLadderLevel.GetHashCode();
            if(!UseAutoLadderConfiguration)
            {
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.LadderLevelSettings?.GetHashCode() ?? 0;
            }
            return hashCode;
        }

        public override string ToString()
        {
            var ret =  base.ToString() + string.Format(System.Globalization.CultureInfo.InvariantCulture, " HLS Master Name {0} {1} Ladders mode, nb ladders {2}", HlsMaster, UseAutoLadderConfiguration ? "Auto" : "Manual", MaxLadderLevel);
            return ret;
        }


        public override object DeepClone()
        {
            return DeepClone(new HLSSettings());
        }

        /// <summary>
        /// A unit address containing a colon is treated as an IPv6 literal and wrapped in brackets.
        /// With HlsMaster "main", for example, the result ends in "/live/main.html".
        /// </summary>
        public override string GetStreamURL(string unitAddress)
        {
            if (unitAddress.Contains(":"))
            {
                return "http://[" + unitAddress + "]/live/" + HlsMaster + ".html";
            }
            else
            {
                return "http://" + unitAddress + "/live/" + HlsMaster + ".html";
            }
        }

        /// <summary>
        /// Fills an instance supplied by the caller so subclasses can reuse the copying; the ladder
        /// settings are cloned rather than shared, and a null target returns null.
        /// </summary>
        protected HLSSettings DeepClone(HLSSettings obj)
        {
            if (obj == null)
            {
                return null;
            }
            base.DeepClone(obj);

            obj.HlsMaster = this.HlsMaster;
            obj.MasterEncoderModuleID = this.MasterEncoderModuleID;
            obj.MaxLadderLevel = this.MaxLadderLevel;
            obj.UseAutoLadderConfiguration = this.UseAutoLadderConfiguration;
            obj.LadderLevelSettings = this.LadderLevelSettings?.DeepClone() as HLSLadderLevelSettings;
            return obj;
        }
    }
}
