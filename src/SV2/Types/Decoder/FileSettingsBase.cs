/*
 * Holds the display name, file path and no-loop flag shared by file-reader settings, and exposes
 * the path as a file URI on localhost. Equality compares those three properties only when both
 * objects have the same runtime type. The hash combines the same three through HashCodeBuilder, so
 * equal objects hash alike. Derived classes implement DeepClone by creating their own instance and
 * passing it to the protected helper, which copies the three values.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using SV2.Types.Utilities;
using System.Globalization;
using ServiceStack;

namespace SV2.Types.Decoder
{
	[ApiAttribute(Description = "The base settings of a FileReader Pipeline module.")]
	[DataContract]
	[Serializable]
	public abstract class FileSettingsBase : IEquatable<FileSettingsBase>, IStreamIdentity
        , IDeepCloneable
    {
		#region IStreamIdentity

		[DataMember]
		[ApiMemberAttribute(Name = "FriendlyName", Description = "The friendly name of the stream.")]
		public string FriendlyName { get; set; }

		/// <summary>
		/// Built anew on each access, so it always reflects the current FilePath.
		/// </summary>
		public Uri Uri => new UriBuilder { Scheme = "file", Host = "localhost", Path = this.FilePath }.Uri;

        public Uri PrettyUri => this.Uri;

        [DataMember]
		[ApiMemberAttribute(Name = "FilePath", Description = "The file path location.")]
		public string FilePath { get; set; }

		#endregion

		#region Operators

		public static bool operator ==(FileSettingsBase left, FileSettingsBase right)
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

		public static bool operator !=(FileSettingsBase left, FileSettingsBase right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as FileSettingsBase);
		}

		#endregion

		#region IEquatable<FileSettingsBase> Interface

		/// <summary>
		/// Objects of different derived types, such as local-storage and USB settings with the same
		/// path, are never equal because the exact runtime types must match; strings compare by
		/// value.
		/// </summary>
		public bool Equals(FileSettingsBase other)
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

			var areEqual = this.FriendlyName == other.FriendlyName;
			areEqual = areEqual && this.FilePath == other.FilePath;
			areEqual = areEqual && this.NoLoop == other.NoLoop;
			return areEqual;
		}

		/// <summary>
		/// Hashes the same three properties that Equals compares, so equal objects get equal
		/// hashes; the builder converts implicitly to the int returned.
		/// </summary>
		public override int GetHashCode()
		{
            HashCodeBuilder hashBuilder = new HashCodeBuilder(0);
            hashBuilder.Add(this.FriendlyName);
            hashBuilder.Add(this.FilePath);
            hashBuilder.Add(this.NoLoop, null);
			return hashBuilder;
		}

		/// <summary>
		/// Blank or whitespace-only values print as None, e.g. "FriendlyName = None, FilePath =
		/// a.mp4, NoLoop file = false".
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "FriendlyName = {0}, FilePath = {1}, NoLoop file = {2}", string.IsNullOrWhiteSpace(this.FriendlyName) ? "None" : this.FriendlyName,
                string.IsNullOrWhiteSpace(this.FilePath) ? "None" : this.FilePath, this.NoLoop ? "true" : "false");
		}

#endregion

#region IDeepCloneable

		public abstract object DeepClone();

		/// <summary>
		/// Copies each stored property into obj and returns it, or returns null for a null target;
		/// the strings are immutable, so sharing them keeps the copy independent.
		/// </summary>
		protected FileSettingsBase DeepClone(FileSettingsBase obj)
		{
			if (obj is null)
			{
				return null;
			}
			obj.FriendlyName = this.FriendlyName;
			obj.FilePath = this.FilePath;
			obj.NoLoop = this.NoLoop;
			return obj;
		}

#endregion
		
		/// <summary>
		/// False by default, which means the file is played in a loop.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "NoLoop", Description = "Boolean value indicating whether or not the FileReader should play the file in loop. Default is false (always loop).")]
		public bool NoLoop { get; set; } = false;
	}
}
