using System;

namespace SV2.Device.Remoting.Types.Core
{
    /// <summary>
    /// An event of the device object that listeners register handlers with.
    /// </summary>
    public class RemoteEvent<TEventArgs> where TEventArgs : EventArgs
    {
        private event EventHandler<TEventArgs> handlers;

        public void Register(EventHandler<TEventArgs> handler) => handlers += handler;

        public void Unregister(EventHandler<TEventArgs> handler) => handlers -= handler;

        public void Raise(object sender, TEventArgs e) => handlers?.Invoke(sender, e);
    }
}
