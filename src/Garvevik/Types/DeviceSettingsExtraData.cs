/*
 * Holds extra device settings, namely network-share credentials stored as protobuf member 1. It is
 * deep-copied through IDeepCloneable by a protected overload that fills a supplied instance.
 */
namespace Garvevik.Types
{
    [ProtoBuf.ProtoContract]
    public class DeviceSettingsExtraData : IDeepCloneable
    {
        public DeviceSettingsExtraData()
        {
        }

        [ProtoBuf.ProtoMember(1)]
        public Credentials NetworkShareCredentials { get; set; }

        public virtual object DeepClone()
        {
            return DeepClone(new DeviceSettingsExtraData());
        }

        protected DeviceSettingsExtraData DeepClone(DeviceSettingsExtraData obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Null credentials stay null in the copy, because the new instance's property starts
            // unset.
            if (NetworkShareCredentials != null)
            {
                obj.NetworkShareCredentials = NetworkShareCredentials.DeepClone() as Credentials;
            }

            return obj;
        }
    }
}
