/*
 * Models the pipeline module that places one video source into a video layout, with a single
 * module at each end. Equality, hashing and cloning come from ModuleBase<VideoPanelSettings>.
 * CanConnect fixes which module types may attach to In and Out, pairing with VideoLayout's own
 * rule that accepts VideoPanel inputs.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    [DataContract]
    [Serializable]
    [Api(Description = "A VideoPanel Pipeline module.")]
    public class VideoPanel : ModuleBase<VideoPanelSettings>, IInModule, IOutModule, IEquatable<VideoPanel>
    {
        /// <summary>
        /// Holds one module, not a list, so assigning another replaces it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(In), Description = "The module connected at the input of this module. The VideoPanel.In can be either a Decoder or TextLine module.")]
        public IModule In { get; set; }

        [DataMember]
        [ApiMember(Name = nameof(Out), Description = "The module connected at the output of this module. The VideoPanel.Out can be a VideoLayout module.")]
        public IModule Out { get; set; }

        #region IEquatable<VideoPanel> 

        public static bool operator ==(VideoPanel left, VideoPanel right)
        {
            return left?.Equals(right) ?? ReferenceEquals(right, null);
        }

        public static bool operator !=(VideoPanel left, VideoPanel right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoPanel);
        }

        public override bool Equals(IModule obj)
        {
            return Equals(obj as VideoPanel);
        }

        public bool Equals(VideoPanel other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // Equality is left to the base comparison; In and Out are not compared in this class.
            return base.Equals(other);
        }

        #endregion // IEquatable<VideoPanel> 

        #region IModule Impl

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            // The input accepts any type assignable to IVideoSource, including subclasses and
            // derived interfaces. The output accepts exactly VideoLayout.
            return (endPoint == ModuleEndpoint.In && typeof(IVideoSource).GetTypeInfo().IsAssignableFrom(moduleType.GetTypeInfo())) ||
                   (endPoint == ModuleEndpoint.Out && moduleType == typeof(VideoLayout));
        }

        public override object DeepClone()
        {
            return DeepClone(new VideoPanel());
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // In and Out print through their own ToString, and a null one prints as empty.
            return $"{base.ToString()}, " +
                $"Input = {In}, " +
                $"Output = {Out}";
        }

        #endregion // IModule Impl
    }
}
