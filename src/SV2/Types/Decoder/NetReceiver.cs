/*
 * Generic stream-content module for network sources; its settings type must also be an
 * IStreamIdentity, and Uri reads through to those settings. It links to no other module, because
 * CanConnect always returns false.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Stream content received from the network with the protocol its settings type names.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "A network receiver of stream content.")]
    public class NetReceiver<TSettings> : ModuleBase<TSettings>, IStreamContent where TSettings : NetReceiverSettingsBase, IStreamIdentity, new()
    {
        /// <summary>
        /// Gives null when Settings is null.
        /// </summary>
        public Uri Uri => Settings?.Uri;

        /// <summary>
        /// The type test uses the closed generic type, so receivers with different settings types
        /// never compare equal.
        /// </summary>
        public override bool Equals(IModule other) => other is NetReceiver<TSettings> && base.Equals(other);

        public override bool Equals(object obj) => Equals(obj as IModule);

        public override int GetHashCode() => base.GetHashCode();

        public override object DeepClone() => DeepClone(new NetReceiver<TSettings>());

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType) => false;
    }
}
