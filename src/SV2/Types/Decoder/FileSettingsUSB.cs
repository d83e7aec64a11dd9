/*
 * USB variant of the file-reader settings with no members beyond the base. Equality, hash and text
 * all defer to the base, so two USB settings match when name, path and loop flag match. A USB
 * object never equals a local-storage object with the same values, because the runtime types
 * differ.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
	[ApiAttribute(Description="The USB settings of the FileReader Pipeline module.")]
	[DataContract]
    [Serializable]
	public class FileSettingsUSB : FileSettingsBase, IEquatable<FileSettingsUSB>
        , IDeepCloneable
    {
		public FileSettingsUSB()
		{
		}

		#region Operators

		public static bool operator ==(FileSettingsUSB left, FileSettingsUSB right)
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

		public static bool operator !=(FileSettingsUSB left, FileSettingsUSB right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as FileSettingsUSB);
		}

		#endregion

		#region IEquatable<FileSettingsUSB> Interface

		public bool Equals(FileSettingsUSB other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			if (this.GetType() != other.GetType())
			{
				return false;
			}

			var areEqual = base.Equals(other);
			return areEqual;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		public override string ToString()
		{
			return base.ToString();
		}

		#endregion

		#region IDeepCloneable

		/// <summary>
		/// Creates a FileSettingsUSB so the clone keeps the derived type, then copies the base
		/// values into it.
		/// </summary>
		public override object DeepClone()
		{
			return this.DeepClone(new FileSettingsUSB());
		}

		/// <summary>
		/// Forwards obj to the base helper, which copies name, path and loop flag, and returns it
		/// typed; a null target gives null.
		/// </summary>
		protected FileSettingsUSB DeepClone(FileSettingsUSB obj)
		{
			if (obj is null)
			{
				return null;
			}
			base.DeepClone(obj);
			return obj;
		}

		#endregion
	}
}
