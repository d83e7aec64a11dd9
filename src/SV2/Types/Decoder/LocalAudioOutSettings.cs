/*
 * Describes one local audio output by index, enable and mute flags, and a volume level that starts
 * at 50. Equals compares all four values for objects of the same runtime type. GetHashCode
 * combines the same four through HashCodeBuilder. DeepClone copies them into a fresh instance
 * through a protected helper.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using SV2.Types.Utilities;
using ServiceStack;

namespace SV2.Types.Decoder
{
	[ApiAttribute(Description = "The settings of the LocalAudioOut Pipeline module.")]
	[DataContract]
	[Serializable]
	public class LocalAudioOutSettings : IEquatable<LocalAudioOutSettings>
        , IDeepCloneable
    {
		#region Operators

		public static bool operator ==(LocalAudioOutSettings left, LocalAudioOutSettings right)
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

		public static bool operator !=(LocalAudioOutSettings left, LocalAudioOutSettings right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as LocalAudioOutSettings);
		}

		#endregion

		#region IEquatable<LocalAudioOutSettings> Interface

		public bool Equals(LocalAudioOutSettings other)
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

			// All four properties must match; evaluation stops at the first mismatch.
			var areEqual = this.OutputIndex == other.OutputIndex;
			areEqual = areEqual && this.Enable == other.Enable;
			areEqual = areEqual && this.Mute == other.Mute;
			areEqual = areEqual && this.VolumeLevel == other.VolumeLevel;
			return areEqual;
		}

		/// <summary>
		/// Uses the same four values as Equals so that equal objects hash alike; VolumeLevel is
		/// widened to long, which holds every uint value without loss.
		/// </summary>
		public override int GetHashCode()
		{
			HashCodeBuilder hashBuilder = new HashCodeBuilder(0);
			hashBuilder.Add(this.OutputIndex);
			hashBuilder.Add(this.Enable, null);
			hashBuilder.Add(this.Mute, null);
			hashBuilder.Add((long)this.VolumeLevel);
			return hashBuilder;
		}

		/// <summary>
		/// Prints e.g. "OutputIndex = 1, Enable = True, Mute = False, VolumeLevel = 50"; bools
		/// appear capitalized here, unlike the lowercase text of the file settings.
		/// </summary>
		public override string ToString() => $"OutputIndex = {OutputIndex}, Enable = {Enable}, Mute = {Mute}, VolumeLevel = {VolumeLevel}";

		#endregion

		#region IDeepCloneable

		/// <summary>
		/// Virtual, so a subclass can return its own type; this version fills a new
		/// LocalAudioOutSettings through the helper.
		/// </summary>
		public virtual object DeepClone()
		{
			return this.DeepClone(new LocalAudioOutSettings());
		}

		/// <summary>
		/// Copies all four value-typed properties, so the clone shares no state with the source; a
		/// null target gives null.
		/// </summary>
		protected LocalAudioOutSettings DeepClone(LocalAudioOutSettings obj)
		{
			if (obj is null)
			{
				return null;
			}
			obj.OutputIndex = this.OutputIndex;
			obj.Enable = this.Enable;
			obj.Mute = this.Mute;
			obj.VolumeLevel = this.VolumeLevel;
			return obj;
		}

		#endregion
		
		[DataMember]
		[ApiMemberAttribute(Name = "OutputIndex", Description = "The audio output index.", IsRequired = true)]
		public int OutputIndex { get; set; }

		[DataMember]
		[ApiMemberAttribute(Name = "Enable", Description = "Boolean value indicating whether or not the audio output is enabled.", IsRequired = true)]
		public bool Enable { get; set; }

		[DataMember]
		[ApiMemberAttribute(Name = "Mute", Description = "Boolean value indicating whether or not the audio output is muted.")]
		public bool Mute { get; set; }
		
		/// <summary>
		/// Unsigned, so a negative volume cannot be stored; a new instance starts at 50.
		/// </summary>
		[DataMember]
		[ApiMemberAttribute(Name = "VolumeLevel", Description = "The volume level of this audio output. This value must be between 0 and 100. Default is 50.")]
		public uint VolumeLevel { get; set; } = 50;
	}
}
