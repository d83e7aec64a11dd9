/*
 * Models the pipeline module that gathers video panels and feeds local video outputs, with a list
 * of modules at each end. Equality, hashing, cloning and the leading part of ToString come from
 * ModuleBase<VideoLayoutSettings>. This class adds the two connection lists, a type check before
 * the base comparison, and the CanConnect rule for which module types attach at each end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "The VideoLayout Pipeline module.")]
    public class VideoLayout : ModuleBase<VideoLayoutSettings>, IInModules, IOutModules, IEquatable<VideoLayout>
    {
        #region IInModules Impl

        [DataMember]
        [ApiMember(Name = nameof(Ins), Description = "A collection of modules connected at the input of this module. The VideoLayout.Ins can be one or many VideoPanel modules.", AllowMultiple = true)]
        public List<IModule> Ins { get; set; } = new List<IModule>();

        #endregion // IInModules Impl

        #region IEquatable<VideoLayout>

        public static bool operator ==(VideoLayout left, VideoLayout right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(VideoLayout left, VideoLayout right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoLayout);
        }

        /// <summary>
        /// Any IModule that is not a VideoLayout casts to null and so compares unequal.
        /// </summary>
        public override bool Equals(IModule obj)
        {
            return Equals(obj as VideoLayout);
        }

        public bool Equals(VideoLayout other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // The base comparison alone decides; Ins and Outs are not compared in this class.
            return base.Equals(other);
        }

        #endregion

        #region IModule Impl

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // Requires exact types: VideoPanel on the input side and LocalVideoOut on the output
            // side. A subclass of either is refused, unlike VideoPanel's input check, which
            // accepts any IVideoSource.
            return (endPoint == ModuleEndpoint.In && moduleType == typeof(VideoPanel)) ||
                (endPoint == ModuleEndpoint.Out && moduleType == typeof(LocalVideoOut));
        }

        public override object DeepClone()
        {
            // Hands a fresh VideoLayout to the base DeepClone, which fills it and returns it.
            return DeepClone(new VideoLayout());
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // A null list prints a count of 0. The connected modules are listed through
            // FormatIDsFromModuleCollection.
            return $"{base.ToString()}, " +
                $"Inputs ({Ins?.Count ?? 0}) = {FormatIDsFromModuleCollection(Ins)}" +
                $"Outputs ({Outs?.Count ?? 0}) = {FormatIDsFromModuleCollection(Outs)}";
        }

        #endregion // IModule Impl

        #region IOutModules Impl

        [DataMember]
        [ApiMember(Name = nameof(Outs), Description = "A collection of modules connected at the output of this module. The VideoLayout.Outs can be one or many LocalVideoOut modules.", AllowMultiple = true)]
        public List<IModule> Outs { get; set; } = new List<IModule>();

        #endregion // IOutModules Impl
    }
}
