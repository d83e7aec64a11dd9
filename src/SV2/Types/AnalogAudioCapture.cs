/*
 * Describes an analog audio capture module and its settings as data-contract types that compare by
 * value and copy themselves. AnalogAudioCapture derives from ModuleBase, typed by the settings
 * class, and adds a capture port number and a list of downstream modules.
 * AnalogAudioCaptureSettings holds only a user action, which defaults to Stop. Each type has a
 * public DeepClone that builds a fresh instance and hands it to a protected overload to fill in
 * the fields. CanConnect limits which module types may be wired to the output side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace SV2.Types
{
    #region AnalogAudioCapture
    [Serializable]
    [DataContract]
    public class AnalogAudioCapture : ModuleBase<AnalogAudioCaptureSettings>, IOutModules, IEquatable<AnalogAudioCapture> 
    {
        /// <summary>
        /// Outs starts as an empty list so a new module has somewhere to add connections; ToString
        /// still handles a null Outs.
        /// </summary>
        public AnalogAudioCapture() => Outs = new List<IModule>();

        #region serializable
        [DataMember]
        public int PortIndex { get; set; }
        [DataMember]
        public List<IModule> Outs { get; set; }
        #endregion

        #region equality
        // ReSharper disable once UnusedMember.Global
        public static bool operator ==(AnalogAudioCapture? left, AnalogAudioCapture? right)
        {
            // The same reference, including both being null, counts as equal; otherwise both must
            // be non-null before the typed Equals is used.
            if (ReferenceEquals(left, right)) return true;

            return left is not null && right is not null && left.Equals(right);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool operator !=(AnalogAudioCapture? left, AnalogAudioCapture? right) => !(left == right);

        public override bool Equals(object? obj) => Equals(obj as AnalogAudioCapture);

        /// <summary>
        /// Reached through the IModule view. An object of another runtime type, even a subclass, is
        /// never equal, and a same-type object goes on to the typed comparison.
        /// </summary>
        public override bool Equals(IModule? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;

            return Equals(other as AnalogAudioCapture);
        }

        public bool Equals(AnalogAudioCapture? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (GetType() != other.GetType()) return false;

            // Only the base-class state and PortIndex decide equality. The Outs list is not
            // compared, so two captures wired to different outputs can still be equal.
            return base.Equals(other) && PortIndex == other.PortIndex;
        }
        
        /// <summary>
        /// The hash comes from PortIndex alone. Equal objects must share PortIndex, so they always
        /// hash alike, and objects that differ only in base state simply collide.
        /// </summary>
        public override int GetHashCode() => PortIndex.GetHashCode();

        /// <summary>
        /// Invariant culture keeps the text the same in every locale, and a null Outs prints a
        /// count of 0. For example, port 2 with three outputs appends ", Port index = 2, 3 Outputs:
        /// " followed by the formatted IDs.
        /// </summary>
        public override string ToString() => base.ToString() +
                                             string.Format(CultureInfo.InvariantCulture,
                                                        ", Port index = {0}, {1} Outputs: {2}",
                                                        PortIndex,
                                                        Outs?.Count.ToString() ?? "0",
                                                        FormatIDsFromModuleCollection(Outs));
        #endregion

        #region deep clone

        public override object DeepClone() => DeepClone(new AnalogAudioCapture());

        #endregion

        #region can connect
        /// <summary>
        /// Only the output side accepts connections, and only to exactly AudioProcessorSource or
        /// AnalogAudioOutput. Type equality is exact, so subclasses of those are refused, and the
        /// In endpoint or any other value returns false.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.Out:
                    return moduleType == typeof(AudioProcessorSource) || moduleType == typeof(AnalogAudioOutput);
                case ModuleEndpoint.In:
                    break;
            }
            return false;
        }
        #endregion

        // clones added members
        // cloning must be defined such that source and clone don't share any references
        // i.e. cloned object can be changed without affecting the source
        protected AnalogAudioCapture DeepClone(AnalogAudioCapture obj)
        {
            // The cast makes the compiler use the typed == operator, which returns true through
            // ReferenceEquals when obj is null, so a null target yields null.
            if (obj == (AnalogAudioCapture)null)
                return null;

            // Base state is copied into the target first, then this class's own field.
            base.DeepClone(obj);
            obj.PortIndex = PortIndex;

            return obj;
        }
    }
    #endregion

    #region AnalogAudioCaptureSettings
    [Serializable]
    [DataContract]
    public class AnalogAudioCaptureSettings : IEquatable<AnalogAudioCaptureSettings>,
        IDeepCloneable
    {
        /// <summary>
        /// New settings default to Stop, so an instance that has not been deserialized or assigned
        /// still has a defined action.
        /// </summary>
        public AnalogAudioCaptureSettings() => UserAction = UserAction.Stop;

        #region serializable
        [DataMember]
        public UserAction UserAction { get; set; }
        #endregion

        #region equality
        // ReSharper disable once UnusedMember.Global
        public static bool operator ==(AnalogAudioCaptureSettings? left, AnalogAudioCaptureSettings? right)
        {
            if (ReferenceEquals(left, right)) return true;

            return left is not null && right is not null && left.Equals(right);
        }

        // ReSharper disable once UnusedMember.Global
        public static bool operator !=(AnalogAudioCaptureSettings? left, AnalogAudioCaptureSettings? right) => !(left == right);

        public override bool Equals(object? obj) => Equals(obj as AnalogAudioCaptureSettings);

        public bool Equals(AnalogAudioCaptureSettings? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The exact type check means a derived settings object never equals a plain one, even
            // with the same UserAction.
            if (GetType() != other.GetType()) return false;

            return UserAction == other.UserAction;
        }

        public override int GetHashCode() => UserAction.GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "User action = {0}", UserAction);
        #endregion

        #region deep clone

        /// <summary>
        /// Virtual so that a subclass can create its own type while reusing the protected overload
        /// to copy UserAction.
        /// </summary>
        public virtual object DeepClone() => DeepClone(new AnalogAudioCaptureSettings());

        #endregion

        // clones added members
        // cloning must be defined such that source and clone don't share any references
        // i.e. cloned object can be changed without affecting the source
        protected AnalogAudioCaptureSettings DeepClone(AnalogAudioCaptureSettings obj)
        {
            if (obj == (AnalogAudioCaptureSettings)null)
                return null;

            obj.UserAction = UserAction;

            return obj;
        }
    }
    #endregion
}
