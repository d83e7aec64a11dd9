/*
 * Models a recording module whose settings are a RecorderSettings and whose single input link, In,
 * points at another module. Equality and hashing are left to the base class. The only connection
 * rule shown lets the input take an Encoder and refuses any output.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using SV2.Common;

namespace SV2.Types
{
  [Serializable]
  [DataContract]
  public class Recorder : ModuleBase<RecorderSettings>, IInModule, IEquatable<Recorder>
  {
    public Recorder()
    {
    }

    [DataMember]
    public IModule In { get; set; }

    public static bool operator ==(Recorder left, Recorder right)
    {
      if (ReferenceEquals(left, right))
      {
        return true;
      }

      if ((left is null) || (right is null))
      {
        return false;
      }

      return left.Equals(right);
    }

    public static bool operator !=(Recorder left, Recorder right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as Recorder);
    }

    /// <summary>
    /// Reached when the object is compared as an IModule. After the null, reference and exact-type
    /// checks it hands off to the Recorder overload, so a subclass instance never equals a plain
    /// Recorder.
    /// </summary>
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

      return Equals(other as Recorder);
    }

    public bool Equals(Recorder other)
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

      // The rest of the comparison is left to the base class; this class's own code never examines
      // In.
      return base.Equals(other);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public override string ToString()
    {
      // Appends the connected module's ID, or "None" when In is null.
      return base.ToString() + string.Format(CultureInfo.InvariantCulture,
                           ", Input = {0}",
                                             In?.ModuleID.ToString() ?? "None");
    }

    public override object DeepClone()
    {
      return DeepClone(new Recorder());
    }

    /// <summary>
    /// The In endpoint accepts only Encoder. Out, and any other endpoint value, returns false.
    /// </summary>
    public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
    {
      switch (endPoint)
      {
        case ModuleEndpoint.In:
          {
            return moduleType == typeof(Encoder);
          }
        case ModuleEndpoint.Out:
          {
            return false;
          }
      }

      return false;
    }
  }
}
