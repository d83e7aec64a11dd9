/*
 * Defines a module that takes its input from one Encoder and streams it with the protocol set by
 * its settings type.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    /// <summary>
    /// Streams the output of one Encoder with the protocol its settings type names.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Streamer<T> : ModuleBase<T>, IInModule where T : StreamingProtocolSettingsBase, new()
    {
        [DataMember]
        public IModule In { get; set; }

        public override bool Equals(IModule other) => other is Streamer<T> && GetType() == other.GetType() && base.Equals(other);

        public override bool Equals(object obj) => Equals(obj as IModule);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", Input = {0}", In?.ModuleID.ToString() ?? "None");
        }

        /// <summary>
        /// The new streamer's own ID and settings are replaced by this ID and a settings copy; In
        /// is not copied and stays null.
        /// </summary>
        public override object DeepClone() => DeepClone(new Streamer<T>());

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // Comparing Type objects with == accepts Encoder itself but no type derived from it.
            return endPoint == ModuleEndpoint.In && moduleType == typeof(Encoder);
        }
    }
}
