/*
 * Defines a text line pipeline module that acts as a video source and sends its output to the
 * VideoPanel modules listed in Outs. Connection checks admit only a VideoPanel at the output
 * endpoint. Equality and hashing defer entirely to the base module, and the string form appends
 * the output count and IDs to the base text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using ServiceStack;
using SV2.Types.Utilities;


namespace SV2.Types.Decoder
{
    /// <summary>
    /// The Textline Pipeline module.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The Textline Pipeline module.")]
    public class TextLine : ModuleBase<TextLineSettings>, IVideoSource, IOutModules
    {
        #region Equality Members

        public static bool operator ==(TextLine left, TextLine right) => left?.Equals(right) ?? ReferenceEquals(right, null);


        public static bool operator !=(TextLine left, TextLine right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as TextLine);

        public override bool Equals(IModule other) => Equals(other as TextLine);

        /// <summary>
        /// Checks identity first, then null, then defers to the base module comparison; the cast
        /// selects the ModuleBase&lt;TextLineSettings&gt; overload.
        /// </summary>
        public bool Equals(TextLine other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return base.Equals((ModuleBase<TextLineSettings>)other);
        }

        /// <summary>
        /// Defers to the base hash to stay consistent with Equals, which also defers to the base.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        public override string ToString()
        {
            // A null Outs reports a count of 0; with two connected outputs the text ends with
            // "Outputs (2) = " followed by their formatted IDs.
            return base.ToString() +
                string.Format(CultureInfo.InvariantCulture, $"Outputs ({Outs?.Count ?? 0}) = { FormatIDsFromModuleCollection(Outs) }");
        }

        #endregion

        #region IDeepCloneable Support

        public override object DeepClone() => DeepClone(new TextLine());


        #endregion

        #region Properties

        [DataMember]
        [ApiMember(Name = "Outs", Description = "A collection of modules connected at the output of this module. The TextLine.Outs can be one or many VideoPanel modules.", AllowMultiple = true)]
        public List<IModule> Outs { get; set; } = new List<IModule>();


        #endregion

        #region Constructors

        public TextLine()
        {
        }

        #endregion

        #region MulticastSourceBase Overrides

        /// <summary>
        /// Compares the type exactly, so only VideoPanel itself qualifies, not a type derived from
        /// it; an In endpoint is refused whatever the type.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType) => endPoint == ModuleEndpoint.Out && moduleType == typeof(VideoPanel);


        #endregion
    }
}
