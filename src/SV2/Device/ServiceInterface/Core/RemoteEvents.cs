using System;
using ServiceStack;
using SV2.Device.Remoting.Types.Core;

namespace SV2.Device.ServiceInterface.Core
{
    /// <summary>
    /// Derives from MarshalByRefObject so the remote component calls these handler methods through
    /// a proxy, and listeners subscribed in this process receive the raised events locally.
    /// </summary>
    public class RemoteEvents : MarshalByRefObject
    {
        public event EventHandler<InfoChangedEventArgs> InfoChanged;
        public event EventHandler<StatisticsCreatedEventArgs> StaticticsCreated;
        public event EventHandler<SettingsChangedEventArgs> SettingsChangedAutonomously;
        public event EventHandler<LogChangedEventArgs> LogChanged;

        public void InfoChangedEventHandler(object sender, InfoChangedEventArgs e)
        {
            // With no subscribers, the notification is dropped without error; the other three
            // handlers follow the same rule.
            if (InfoChanged != null)
            {
                InfoChanged(sender, e);
            }
        }

        public void StatisticsCreatedEventHandler(object sender, StatisticsCreatedEventArgs e)
        {
            if (StaticticsCreated != null)
            {
                StaticticsCreated(sender, e);
            }
        }

        public void SettingsChangedAutonomouslyEventHandler(object sender, SettingsChangedEventArgs e)
        {
            if (SettingsChangedAutonomously != null)
            {
                SettingsChangedAutonomously(sender, e);
            }
        }

        public void LogChangedEventHandler(object sender, LogChangedEventArgs e)
        {
            if (LogChanged != null)
            {
                LogChanged(sender, e);
            }
        }

        /// <summary>
        /// This is the way that the lifetime of an object registered via Remoting.RemotingServices.Marshal is managed – simply return null. This object will now last for the life of the process.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
