/*
 * Pipeline module that shows one VideoLayout on a video output port chosen by PortIndex. Equality,
 * hash and deep copy each add PortIndex to what ModuleBase handles, so two outputs on different
 * ports never compare equal. The only link it accepts is a VideoLayout on its input.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The LocalVideoOut Pipeline module: shows a VideoLayout on a video output port.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The LocalVideoOut Pipeline module.")]
    public class LocalVideoOut : ModuleBase<LocalVideoOutSettings>, IInModule
    {
        [DataMember]
        public int PortIndex { get; set; }

        [DataMember]
        public IModule In { get; set; }

        /// <summary>
        /// Checks the exact runtime type, then the base comparison, then the port index; In is not
        /// compared.
        /// </summary>
        public override bool Equals(IModule other) => other is LocalVideoOut local && GetType() == other.GetType() && base.Equals(other) && PortIndex == local.PortIndex;

        public override bool Equals(object obj) => Equals(obj as IModule);

        /// <summary>
        /// Adding PortIndex keeps the hash in line with Equals, because equal objects share both
        /// the base hash and the port. For example, a base hash of 40 and port 1 give 41.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode() + PortIndex;

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", Port index = {0}, Input = {1}", PortIndex, In?.ModuleID.ToString() ?? "None");
        }

        public override object DeepClone()
        {
            var obj = (LocalVideoOut)DeepClone(new LocalVideoOut());
            // PortIndex is set after the base fill, so the copy keeps the same port.
            obj.PortIndex = PortIndex;
            return obj;
        }

        /// <summary>
        /// An Out endpoint always gives false, since this module has no outputs.
        /// </summary>
        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType) => endPoint == ModuleEndpoint.In && moduleType == typeof(VideoLayout);
    }
}
