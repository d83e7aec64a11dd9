/*
 * Base event data holding an unsigned 64-bit module handle, set once. The file, return-code and
 * net-server event args here derive from it.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System;

    public class XMSLModuleEventArgs : EventArgs
    {
        public XMSLModuleEventArgs(ulong moduleHandle)
        {
            ModuleHandle = moduleHandle;
        }

        public ulong ModuleHandle { get; private set; }
    }
}
