/*
 * Event data carrying a Pipeline, set in the constructor and read-only afterwards.
 */
namespace SV2.Device.Interface
{
    using System;
    using SV2.Types;

    public class UpdatePipelineEventArgs : EventArgs
    {
        public UpdatePipelineEventArgs(Pipeline pipeline)
        {
            Pipeline = pipeline;
        }

        public Pipeline Pipeline { get; private set; }
    }
}
