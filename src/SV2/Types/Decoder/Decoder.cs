/*
 * Models the Decoder node of a device pipeline: one input module and any number of output modules,
 * with equality, text form and deep copy built on ModuleBase. CanConnect decides which module
 * types may sit on each side: a PlayList or StreamScheduler on the input, and a VideoPanel or
 * LocalAudioOut on the outputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace SV2.Types.Decoder
{
    /// <summary>
    /// The Decoder Pipeline module: decodes what a PlayList or StreamScheduler feeds it and sends
    /// the pictures to VideoPanels and the sound to LocalAudioOuts.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "The Decoder Pipeline module.")]
    public class Decoder : ModuleBase<DecoderSettings>, IInModule, IOutModules, IVideoSource
    {
        [DataMember]
        public IModule In { get; set; }

        [DataMember]
        public List<IModule> Outs { get; set; } = new List<IModule>();

        /// <summary>
        /// The exact runtime type must match, so a subclass never equals a plain Decoder. In and
        /// Outs are not compared here.
        /// </summary>
        public override bool Equals(IModule other) => other is Decoder && GetType() == other.GetType() && base.Equals(other);

        public override bool Equals(object obj) => Equals(obj as IModule);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString()
        {
            // With no input and a null Outs list the added text reads ", Input = None, 0 Outputs:
            // " followed by whatever the formatter gives.
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", Input = {0}, {1} Outputs: {2}", In?.ModuleID.ToString() ?? "None", Outs?.Count ?? 0, FormatIDsFromModuleCollection(Outs));
        }

        /// <summary>
        /// A new empty Decoder is handed to the base DeepClone to fill; In and Outs are not set in
        /// this method.
        /// </summary>
        public override object DeepClone() => DeepClone(new Decoder());

        public override bool CanConnect(ModuleEndpoint endPoint, Type moduleType)
        {
            switch (endPoint)
            {
                case ModuleEndpoint.In:
                    return moduleType == typeof(PlayList) || moduleType == typeof(StreamScheduler);
                case ModuleEndpoint.Out:
                    return moduleType == typeof(VideoPanel) || moduleType == typeof(LocalAudioOut);
            }
            // Any other endpoint value gives false.
            return false;
        }
    }
}
