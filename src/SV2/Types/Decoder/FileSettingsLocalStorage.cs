/*
 * Local-storage variant of the file-reader settings that adds no members of its own. Equality,
 * hashing and text output defer to the base after this type's own exact-type check. DeepClone
 * builds a new instance and has the base helper fill it.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
	[ApiAttribute(Description="The LocalStorage settings of the FileReader Pipeline module.")]
	[DataContract]
    [Serializable]
	public class FileSettingsLocalStorage : FileSettingsBase, IEquatable<FileSettingsLocalStorage>
        , IDeepCloneable
    {
		public FileSettingsLocalStorage()
		{
		}

		#region Operators

		public static bool operator ==(FileSettingsLocalStorage left, FileSettingsLocalStorage right)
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

		public static bool operator !=(FileSettingsLocalStorage left, FileSettingsLocalStorage right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as FileSettingsLocalStorage);
		}

		#endregion

		#region IEquatable<FileSettingsLocalStorage> Interface

		/// <summary>
		/// The runtime type is checked here first; base.Equals then repeats the null, reference and
		/// type checks before comparing the shared properties.
		/// </summary>
		public bool Equals(FileSettingsLocalStorage other)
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
		/// Overrides the abstract base clone; the new instance goes through the typed overload,
		/// which hands the copying to the base helper.
		/// </summary>
		public override object DeepClone()
		{
			return this.DeepClone(new FileSettingsLocalStorage());
		}

		/// <summary>
		/// Has nothing of its own to copy, so it forwards obj to the base helper and returns it
		/// typed; a null target gives null.
		/// </summary>
		protected FileSettingsLocalStorage DeepClone(FileSettingsLocalStorage obj)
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
