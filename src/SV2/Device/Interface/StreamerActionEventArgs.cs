/*
 * Event data pairing a module ID, passed to ModuleEventArgs, with a flag stored as IsActive from
 * the isProcessing argument.
 */
namespace SV2.Device.Interface
{
    using System;
    using SV2.Types;

    public class StreamerActionEventArgs : ModuleEventArgs
    {
        public StreamerActionEventArgs(Guid moduleID, bool isProcessing)
            : base(moduleID)
        {
            this.IsActive = isProcessing;
        }

        public bool IsActive { get; set; }
    }
}
