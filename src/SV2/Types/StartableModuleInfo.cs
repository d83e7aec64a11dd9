/*
 * Carries a module's ID, type text, name and a UserAction. Equality covers all four fields, and
 * copying goes field by field into a supplied instance.
 */
using System;
using System.Runtime.Serialization;
using SV2.Common;

namespace SV2.Types
{
  [Serializable]
  [DataContract]
  public class StartableModuleInfo : IEquatable<StartableModuleInfo>, IDeepCloneable
  {
    [DataMember]
    public Guid ModuleID { get; set; }

    [DataMember]
    public string ModuleType { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public UserAction UserAction { get; set; }

    public static bool operator ==(StartableModuleInfo left, StartableModuleInfo right)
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

    public static bool operator !=(StartableModuleInfo left, StartableModuleInfo right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as StartableModuleInfo);
    }

    public bool Equals(StartableModuleInfo other)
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

      // All four fields must match, and string fields compare by value, so two separately built
      // infos for the same module are equal.
      return ((ModuleID == other.ModuleID) &&
              (ModuleType == other.ModuleType) &&
              (Name == other.Name) &&
              (UserAction == other.UserAction));
    }

    public override int GetHashCode()
    {
      unchecked
      {
        int hash = ModuleID.GetHashCode();
        // Null strings are not dereferenced; the null-conditional operator passes null on to
        // Append instead.
        hash = hash.Append(ModuleType?.GetHashCode());
        hash = hash.Append(Name?.GetHashCode());
        hash = hash.Append(UserAction.GetHashCode());

        return hash;
      }
    }

    /// <summary>
    /// Overwrites all four properties of obj and returns that same instance. obj must not be null,
    /// because it is dereferenced without a check.
    /// </summary>
    public StartableModuleInfo DeepClone(StartableModuleInfo obj)
    {
      obj.ModuleID = ModuleID;
      obj.ModuleType = ModuleType;
      obj.Name = Name;
      obj.UserAction = UserAction;
      return obj;
    }

    public virtual object DeepClone()
    {
      var result = new StartableModuleInfo();
      return DeepClone(result);
    }
  }
}
