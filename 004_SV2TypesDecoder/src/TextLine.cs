using ServiceStack;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The Textline Pipeline module.
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "The Textline Pipeline module.")]
    public class TextLine : ModuleBase<TextLineSettings>, IVideoSource, IEquatable<TextLine>
    {
        #region IEquatable

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static bool operator ==(TextLine left, TextLine right)
        {
            return left?.Equals(right) ?? right is null;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>Not of ==.</returns>
        public static bool operator !=(TextLine left, TextLine right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TextLine);
        }

        /// <summary>
        /// Determines whether the specified <see cref="IModule" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="IModule" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="IModule" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(IModule other)
        {
            // The cast gives null for any other module type, and Equals(TextLine) returns false
            // for null.
            return Equals(other as TextLine);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TextLine"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="TextLine"/> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="TextLine"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(TextLine other)
        {
            // If they are the same instance, they are equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null)
            {
                return false;
            }

            // Only the base module state is compared. Outs is ignored, so modules that differ only
            // in their connections are equal.
            return base.Equals(other);
        }

        /// <summary>
        /// Returns a 32-bit integer that is used to hash this instance.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            // ToString on the base may not end with a separator, so the outputs text is added
            // directly after it.
            return base.ToString() + $"Outputs ({Outs?.Count ?? 0}) = {FormatIDsFromModuleCollection(Outs)}";
        }

        /// <summary>
        /// A collection of modules connected at the output of this module.
        /// The TextLine.Outs can be one or many VideoPanel modules.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Outs), Description = "A collection of modules connected at the output of this module. The TextLine.Outs can be one or many VideoPanel modules.", AllowMultiple = true)]
        public List<IModule> Outs { get; set; } = new List<IModule>();

        #region IDeepCloneable
        /// <inheritdoc/>
        public override object DeepClone()
        {
            // Outs is not copied here, so the clone carries only what the base DeepClone copies.
            return DeepClone(new TextLine());
        }

        /// <inheritdoc/>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // A text line can only output to VideoPanel modules.
            if (endPoint == ModuleEndpoint.Out && moduleType == typeof(VideoPanel))
                return true;

            return false;
        }
        #endregion
    }
}
