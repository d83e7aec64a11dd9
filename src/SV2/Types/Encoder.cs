/*
 * Models an encoder stage that takes a single AVProcessor as input and can feed several recorders
 * or streamers listed in Outs. CanConnect checks those endpoint types by exact type, so only
 * Recorder and Streamer closed over one of six specific settings types are valid outputs.
 * Equality, hashing and cloning defer to the base module, which leaves In and Outs out of
 * comparisons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [Serializable]
    [DataContract]
    public class Encoder : ModuleBase<EncoderSettings>, IInModule, IOutModules
    {
        public Encoder()
        {
            // Outs starts empty, while In stays null until it is connected.
            Outs = new List<IModule>();
        }

        #region Properties

        [DataMember]
        public IModule In { get; set; }

        [DataMember]
        public List<IModule> Outs { get; set; }

        #endregion

        #region Operators

        public static bool operator ==(Encoder left, Encoder right)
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
        public static bool operator !=(Encoder left, Encoder right)
        {
            return !(left == right);
        }

        #endregion


        #region Overrides of ModuleBase<EncoderSettings>

        public override bool Equals(Object obj)
        {
            return Equals(obj as Encoder);
        }

        public override bool Equals(IModule other)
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

            return Equals(other as Encoder);
        }
        public bool Equals(Encoder other)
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

            // Only base data is compared, which matches GetHashCode delegating to the base.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Writes None for a missing input and 0 for a null Outs list, so a partly wired
            // encoder still formats.
            return base.ToString()
                   + string.Format(CultureInfo.InvariantCulture, ", Input = {0}, {1} Outputs: {2}", In?.ModuleID.ToString() ?? "None", Outs?.Count ?? 0, FormatIDsFromModuleCollection(Outs));
        }

        public override object DeepClone()
        {
            return DeepClone(new Encoder());
        }
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return (moduleType == typeof(AVProcessor));
                case ModuleEndpoint.Out:
                    // Each generic Streamer closed over a different settings type is a distinct
                    // Type, so every accepted protocol must be listed here; a Streamer over any
                    // other settings type is refused.
                    return ((moduleType == typeof(Recorder)) || (moduleType == typeof(Streamer<RTSPSettings>)) || (moduleType == typeof(Streamer<RTMPSettings>)) ||
                    (moduleType == typeof(Streamer<RTPSettings>)) || (moduleType == typeof(Streamer<SRTSettings>)) || (moduleType == typeof(Streamer<HLSSettings>)) || (moduleType == typeof(Streamer<MPEG2TSSettings>)));
            }

            return false;
        }
        #endregion
    }
}
