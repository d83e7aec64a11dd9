/*
 * Event data carrying the Guid of the module concerned, fixed at construction.
 */
using System;

namespace SV2.Device.Interface
{
    public class ModuleEventArgs : EventArgs
    {
        public ModuleEventArgs(Guid moduleID)
        {
            ModuleID = moduleID;
        }

        public Guid ModuleID { get; private set; }
    }
}
