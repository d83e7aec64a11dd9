/*
 * Holds one input-detection report (port, status, width, height, frame rate and scanning),
 * serialized under lowercase DataMember names. Equality compares all six properties, and the hash
 * combines them with XOR, using 0 for a null Status or Scanning. Cloning copies each property into
 * a target object; the parameterless overload supplies a new instance and returns it typed as
 * object.
 */
using System;
using System.Xml.Serialization;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using Garvevik.WebServiceModel;

namespace Zenrera.Types.Shared
{
    [Serializable, DataContract]
    public class InputDetect
        : IEquatable<InputDetect>, IDeepCloneable
    {
        [DataMember(Name="port")]
        public int Port { get; set; }

        [DataMember(Name="status")]
        public string Status { get; set; }

        [DataMember(Name="width")]
        public int Width { get; set; }

        [DataMember(Name="height")]
        public int Height { get; set; }

        [DataMember(Name="framerate")]
        public int Framerate { get; set; }

        [DataMember(Name="scanning")]
        public string Scanning { get; set; }

        /// <summary>
        /// For strings == is ordinal value equality, so two reports match only if every field
        /// matches exactly, case included.
        /// </summary>
        public bool Equals(InputDetect other)
        {
            if (other == null) return false;
            return true
                   && Port == other.Port
                   && Status == other.Status
                   && Width == other.Width
                   && Height == other.Height
                   && Framerate == other.Framerate
                   && Scanning == other.Scanning;
        }

        public override int GetHashCode() =>
            Port.GetHashCode()
            ^ (Status?.GetHashCode() ?? 0)
            ^ Width.GetHashCode()
            ^ Height.GetHashCode()
            ^ Framerate.GetHashCode()
            ^ (Scanning?.GetHashCode() ?? 0);
        /// <summary>
        /// Writes into the caller's obj and returns that same reference; the two strings are shared
        /// by reference, and because .NET strings are immutable, later changes on the source only
        /// replace its own references.
        /// </summary>
        public InputDetect DeepClone(InputDetect obj)
        {
            obj.Port = Port;
            obj.Status = Status;
            obj.Width = Width;
            obj.Height = Height;
            obj.Framerate = Framerate;
            obj.Scanning = Scanning;
            return obj;
        }

        public virtual object DeepClone() => DeepClone(new InputDetect());
    }
}
