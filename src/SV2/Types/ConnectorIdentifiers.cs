/*
 * Holds the identifier strings for four HDMI inputs and four analog audio inputs, and maps a
 * numeric port index to one of them. GetIdentifierForPort and SetIdentifierForPort share one index
 * layout that depends on the isDualEncoder flag, so callers must pass the same flag to both for a
 * read to return what a write stored. Equality, hashing, ToString and DeepClone all work over the
 * same eight properties. The == operator handles identical references and nulls itself and
 * otherwise defers to Equals.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    [DataContract]
    [Serializable]
    public class ConnectorIdentifiers : IEquatable<ConnectorIdentifiers>, IDeepCloneable
    {
        /// <summary>
        /// Backing fields for the analog inputs. They start empty and their setters replace null
        /// with an empty string, so they never hold null once an instance is constructed.
        /// </summary>
        private string analogAudioInput1 = String.Empty;
        private string analogAudioInput2 = String.Empty;
        private string analogAudioInput3 = String.Empty;
        private string analogAudioInput4 = String.Empty;

        public ConnectorIdentifiers()
        {
            // Chained assignment runs right to left, so all eight properties start as empty
            // strings. The HDMI properties have plain auto setters and, unlike the analog ones,
            // can later be set to null.
            AnalogAudioInput4 = AnalogAudioInput3 = AnalogAudioInput2 = AnalogAudioInput1 = InputHDMI4 = InputHDMI3 = InputHDMI2 = InputHDMI1 = String.Empty;
        }

        [DataMember]
        public string InputHDMI1 { get; set; }

        [DataMember]
        public string InputHDMI2 { get; set; }

        [DataMember]
        public string InputHDMI3 { get; set; }

        [DataMember]
        public string InputHDMI4 { get; set; }

        /// <summary>
        /// IsRequired = false lets serialized data leave this member out. The setter turns an
        /// explicit null into an empty string.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string AnalogAudioInput1
        {
            get => analogAudioInput1;
            set => analogAudioInput1 = value ?? String.Empty;
        }

        [DataMember(IsRequired = false)]
        public string AnalogAudioInput2
        {
            get => analogAudioInput2;
            set => analogAudioInput2 = value ?? String.Empty;
        }

        [DataMember(IsRequired = false)]
        public string AnalogAudioInput3
        {
            get => analogAudioInput3;
            set => analogAudioInput3 = value ?? String.Empty;
        }

        [DataMember(IsRequired = false)]
        public string AnalogAudioInput4
        {
            get => analogAudioInput4;
            set => analogAudioInput4 = value ?? String.Empty;
        }

        public static bool operator ==(ConnectorIdentifiers left, ConnectorIdentifiers right)
        {
            // This also covers both operands being null, which compare equal.
            if(ReferenceEquals(left, right))
            {
                return true;
            }

            // Exactly one side can be null here, since the reference check above already caught
            // the both-null case.
            if(ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ConnectorIdentifiers left, ConnectorIdentifiers right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Maps a port index to its identifier. With isDualEncoder false, indexes 0 to 3 return
        /// InputHDMI1 to InputHDMI4, 4 to 7 return AnalogAudioInput1 to AnalogAudioInput4, and 8
        /// returns the literal "Microphone". With isDualEncoder true, 0 and 1 are HDMI1 and HDMI2,
        /// 2 and 3 are AnalogAudioInput1 and AnalogAudioInput2, and 4 is "Microphone". For example,
        /// index 2 gives AnalogAudioInput1 on a dual encoder but InputHDMI3 otherwise.
        /// </summary>
        public string GetIdentifierForPort(int portIndex, bool isDualEncoder)
        {
            switch(portIndex)
            {
                case 0:
                    return InputHDMI1;
                case 1:
                    return InputHDMI2;
                case 2:
                    return isDualEncoder ? AnalogAudioInput1 : InputHDMI3;
                case 3:
                    return isDualEncoder ? AnalogAudioInput2 : InputHDMI4;
                case 4:
                    return isDualEncoder ? "Microphone" : AnalogAudioInput1;
                case 5:
                    // Indexes 5 to 8 exist only in the non-dual layout. On a dual encoder they
                    // break out of the switch and return the empty string below.
                    if (!isDualEncoder)
                        return AnalogAudioInput2;
                    break;
                case 6:
                    if (!isDualEncoder)
                        return AnalogAudioInput3;
                    break;
                case 7:
                    if (!isDualEncoder)
                        return AnalogAudioInput4;
                    break;
                case 8:
                    if (!isDualEncoder)
                        return "Microphone";
                    break;
            }

            // Reached for any index outside the layout, including negative indexes and
            // dual-encoder indexes above 4.
            return String.Empty;
        }

        /// <summary>
        /// Stores an identifier using the same index layout as GetIdentifierForPort. The microphone
        /// port (4 on a dual encoder, 8 otherwise) has no stored value, so writes to it and to any
        /// other unmapped index do nothing. A null identifier stays null for HDMI ports but becomes
        /// empty for analog ports.
        /// </summary>
        public void SetIdentifierForPort(int portIndex, string identifier, bool isDualEncoder)
        {
            switch(portIndex)
            {
                case 0:
                    InputHDMI1 = identifier;
                    break;
                case 1:
                    InputHDMI2 = identifier;
                    break;
                case 2:
                    if(isDualEncoder)
                    {
                        AnalogAudioInput1 = identifier;
                    }
                    else
                    {
                        InputHDMI3 = identifier;
                    }
                    break;
                case 3:
                    if(isDualEncoder)
                    {
                        AnalogAudioInput2 = identifier;
                    }
                    else
                    {
                        InputHDMI4 = identifier;
                    }
                    break;
                case 4:
                    if(!isDualEncoder)
                    {
                        AnalogAudioInput1 = identifier;
                    }
                    break;
                case 5:
                    if (!isDualEncoder)
                        AnalogAudioInput2 = identifier;
                    break;
                case 6:
                    if (!isDualEncoder)
                        AnalogAudioInput3 = identifier;
                    break;
                case 7:
                    if (!isDualEncoder)
                        AnalogAudioInput4 = identifier;
                    break;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConnectorIdentifiers);
        }

        public bool Equals(ConnectorIdentifiers other)
        {
            if(other is null)
            {
                return false;
            }

            if(ReferenceEquals(this, other))
            {
                return true;
            }

            // An instance of a derived type never equals one of another runtime type, even when
            // all values match.
            if(GetType() != other.GetType())
            {
                return false;
            }

            // String == compares ordinally and case-sensitively, and treats two nulls as equal.
            return InputHDMI1 == other.InputHDMI1 &&
                   InputHDMI2 == other.InputHDMI2 &&
                   InputHDMI3 == other.InputHDMI3 &&
                   InputHDMI4 == other.InputHDMI4 &&
                   AnalogAudioInput1 == other.AnalogAudioInput1 &&
                   AnalogAudioInput2 == other.AnalogAudioInput2 &&
                   AnalogAudioInput3 == other.AnalogAudioInput3 &&
                   AnalogAudioInput4 == other.AnalogAudioInput4;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left two bits, ORs in the value shifted right 30,
            // and adds the next property's hash. For example, a running value of 5 becomes 20 plus
            // the next hash. Addition wraps on overflow in the default unchecked context.
            int hash = InputHDMI1?.GetHashCode() ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + InputHDMI2?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + InputHDMI3?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + InputHDMI4?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + AnalogAudioInput1?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + AnalogAudioInput2?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + AnalogAudioInput3?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + AnalogAudioInput4?.GetHashCode()) ?? 0;

            return hash;
        }

        public override string ToString()
        {
            // Invariant culture keeps the output the same on every machine. All eight values are
            // shown in single quotes.
            return string.Format(
                CultureInfo.InvariantCulture,
                "InputHDMI1 = '{0}', InputHDMI2 = '{1}', InputHDMI3 = '{2}', InputHDMI4 = '{3}', AnalogAudioInput1 = '{4}', AnalogAudioInput2 = '{5}', AnalogAudioInput3 = '{6}', AnalogAudioInput4 = '{7}'",
                InputHDMI1,
                InputHDMI2,
                InputHDMI3,
                InputHDMI4,
                AnalogAudioInput1,
                AnalogAudioInput2,
                AnalogAudioInput3,
                AnalogAudioInput4);
        }

        /// <summary>
        /// Builds a fresh instance and fills it through the protected overload, which a derived
        /// type can also call to copy these members into its own instance.
        /// </summary>
        public virtual object DeepClone()
        {
            var obj = new ConnectorIdentifiers();
            DeepClone(obj);
            return obj;
        }

        /// <summary>
        /// Copies all eight properties onto obj and returns it, or returns null when obj is null.
        /// Strings are immutable, so sharing the references still gives an independent copy.
        /// </summary>
        protected ConnectorIdentifiers DeepClone(ConnectorIdentifiers obj)
        {
            if (obj is null)
            {
                return null;
            }
            
            obj.InputHDMI1 = InputHDMI1;
            obj.InputHDMI2 = InputHDMI2;
            obj.InputHDMI3 = InputHDMI3;
            obj.InputHDMI4 = InputHDMI4;
            obj.AnalogAudioInput1 = AnalogAudioInput1;
            obj.AnalogAudioInput2 = AnalogAudioInput2;
            obj.AnalogAudioInput3 = AnalogAudioInput3;
            obj.AnalogAudioInput4 = AnalogAudioInput4;

            return obj;
        }
    }
}
