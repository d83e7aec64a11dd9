/*
 * Generic stream-content module for files, whose address is read from its settings. It takes part
 * in no pipeline links, because CanConnect always returns false.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// Stream content read from a file on the storage its settings type names.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "A file reader of stream content.")]
    public class FileReader<TSettings> : ModuleBase<TSettings>, IStreamContent where TSettings : FileSettingsBase, new()
    {
        /// <summary>
        /// Gives null when Settings is null.
        /// </summary>
        public Uri Uri => Settings?.Uri;

        /// <summary>
        /// The type test uses the closed generic type, so readers with different settings types
        /// never compare equal.
        /// </summary>
        public override bool Equals(IModule other) => other is FileReader<TSettings> && base.Equals(other);

        public override bool Equals(object obj) => Equals(obj as IModule);

        public override int GetHashCode() => base.GetHashCode();

        public override object DeepClone() => DeepClone(new FileReader<TSettings>());

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType) => false;
    }
}
