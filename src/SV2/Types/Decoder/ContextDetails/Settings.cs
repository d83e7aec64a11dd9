using System;
using System.Runtime.Serialization;
using System.Text;
using SV2.Types.Decoder;
using SV2.Types.Decoder.SettingsDetails;
using SV2.Types.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder.ContextDetails
{
    /// <summary>
    /// SetDecoderSettings details
    /// </summary>
    [Serializable]
    [DataContract]
    [ServiceStack.Api(Description = "Decoder Device settings.")]
    public class Settings : IEquatable<Settings>, IDeepCloneable
    {
        /// <summary>
        /// Device Frienldy name.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "FriendlyName", Description = "Device Frienldy name.")]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Device Network settings on Ethernet interface.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "EthernetInterface", Description = "Device Network settings on Ethernet interface.")]
        public EthernetInterface EthernetInterface { get; set; }

        /// <summary>
        /// The audio/video processing pipeline.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "Pipeline", Description = "The audio/video processing pipeline.")]
        public Pipeline Pipeline { get; set; }

        /// <summary>
        /// Device time settings.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "TimeSettings", Description = "Device time settings.")]
        public TimeSettings TimeSettings { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the device can be forced to reboot.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "AllowForceReboot", Description = "Boolean value indicating whether or not the device can be forced to reboot.")]
        public bool AllowForceReboot { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not the power button is disabled.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "DisablePowerButton", Description = "Boolean value indicating whether or not the power button is disabled.")]
        public bool DisablePowerButton { get; set; }

        /// <summary>
        /// Device RS232 settings.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "Rs232", Description = "Device RS232 settings.")]
        public Rs232Settings Rs232 { get; set; }

        /// <summary>
        /// Boolean value indicating whether or not wake-on-LAN is enabled.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "EnableWakeOnLan", Description = "Boolean value indicating whether or not wake-on-LAN is enabled.")]
        public bool EnableWakeOnLan { get; set; }

        /// <summary>
        /// Device Power Recovery policy.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "PowerRecoveryPolicy", Description = "Device Power Recovery policy.")]
        [ServiceStack.ApiAllowableValues("PowerRecoveryPolicy", typeof(PowerRecoveryPolicy))]
        public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; }

        /// <summary>
        /// Boolean value indicating whether the HDCP is enabled or not.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "EnableHDCP", Description = "Boolean value indicating whether the HDCP is enabled or not.")]
        public bool EnableHDCP { get; set; }

        /// <summary>
        /// Value indicating whether the EAP-TLS is enabled or not.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "EnableEapTls", Description = "Value indicating whether the EAP-TLS is enabled or not.")]
        public bool EnableEapTls { get; set; }

        /// <summary>
        /// Value indicating the EAP-TLS version.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ServiceStack.ApiMember(Name = "EapolVersion", Description = "Value indicating the EAP-TLS version.")]
        [ServiceStack.ApiAllowableValues("EapolVersion", typeof(EapolVersion))]
        public EapolVersion EapolVersion { get; set; } = SV2.Types.EapolVersion.Version1;

        /// <summary>
        /// Boolean value indicating indicating whether the hostname is updated with the friendly name or not.
        /// </summary>
        [DataMember]
        [ServiceStack.ApiMember(Name = "RequestFriendlyNameAsHostname", Description = "Boolean value indicating indicating whether the hostname is updated with the friendly name or not.")]
        public bool RequestFriendlyNameAsHostname { get; set; }

        /// <summary>
        /// Returns if the left <see cref="Settings"/> object is equal to the one on right, otherwise it is not.
        /// </summary>
        public static bool operator ==(Settings left, Settings right) { return left?.Equals(right) ?? Equals(right, null); }

        /// <summary>
        /// Returns if the left <see cref="Settings"/> object is not equal to the one on right, otherwise it is.
        /// </summary>
        public static bool operator !=(Settings left, Settings right) { return !(left == right); }

        #region IEquatable Implementation

        /// <summary>
        /// Determines whether the specified <see cref="Settings"/> is equal to the current object.
        /// </summary>
        public bool Equals(Settings other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Nested settings are compared with == so that their own equality operators apply.
            // Each side may be null, and null matches only null.
            return FriendlyName == other.FriendlyName &&
                   EthernetInterface == other.EthernetInterface &&
                   Pipeline == other.Pipeline &&
                   TimeSettings == other.TimeSettings &&
                   AllowForceReboot == other.AllowForceReboot &&
                   DisablePowerButton == other.DisablePowerButton &&
                   Rs232 == other.Rs232 &&
                   EnableWakeOnLan == other.EnableWakeOnLan &&
                   EnableHDCP == other.EnableHDCP &&
                   EnableEapTls == other.EnableEapTls &&
                   (!EnableEapTls || EapolVersion == other.EapolVersion) &&
                   RequestFriendlyNameAsHostname == other.RequestFriendlyNameAsHostname &&
                   PowerRecoveryPolicy == other.PowerRecoveryPolicy;
        }
        #endregion

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object</param>
        /// <returns>
        /// Returns a boolean value indicating whether the specified object equals the current one.
        /// </returns>
        public override bool Equals(object obj) { return Equals(obj as Settings); }

        /// <summary>
        /// Returns the hash code of the current object.
        /// </summary>
        public override int GetHashCode()
        {
            // Every field that Equals compares without a condition is added here, and none beyond
            // them.
            HashCodeBuilder builder = new HashCodeBuilder(0);
            builder.Add(FriendlyName);
            builder.Add(EthernetInterface);
            builder.Add(Pipeline);
            builder.Add(TimeSettings);
            builder.Add(AllowForceReboot);
            builder.Add(DisablePowerButton);
            builder.Add(Rs232);
            builder.Add(EnableWakeOnLan);
            builder.Add(PowerRecoveryPolicy);
            builder.Add(EnableHDCP);
            builder.Add(RequestFriendlyNameAsHostname);
            // EnableEapTls is always hashed, but the version is added only when it is enabled,
            // just as Equals compares it. This keeps the hash the same for settings that differ
            // only in an unused EapolVersion. Change this and the matching condition in Equals
            // together.
            builder.Add(EnableEapTls);
            if (EnableEapTls)
            {
                builder.Add(EapolVersion);
            }
            return (int)builder;
        }

        #region IDeepCloneable implementation

        /// <summary>
        /// Returns an instance of a new object of the current object's type, which is a deep copy of the current object.
        /// </summary>
        public object DeepClone()
        {
            if (this is null) return null;

            // The pipeline is cloned before the object is built, and a null pipeline stays null.
            Pipeline pipeline = Pipeline?.DeepCloneInferred();

            // Each nested settings object is deep-cloned, so changing the copy's network, time,
            // RS232 or pipeline settings never reaches this instance. EapolVersion is copied even
            // while EAP-TLS is off, so the clone keeps the stored value and not the default
            // Version1.
            Settings settings = new Settings
            {
                FriendlyName = this.FriendlyName,
                EthernetInterface = this.EthernetInterface?.DeepCloneInferred(),
                Pipeline = pipeline,
                TimeSettings = this.TimeSettings?.DeepCloneInferred(),
                AllowForceReboot = this.AllowForceReboot,
                DisablePowerButton = this.DisablePowerButton,
                Rs232 = this.Rs232?.DeepCloneInferred(),
                EnableWakeOnLan = this.EnableWakeOnLan,
                PowerRecoveryPolicy = this.PowerRecoveryPolicy,
                EnableHDCP = this.EnableHDCP,
                EnableEapTls = this.EnableEapTls,
                EapolVersion = this.EapolVersion,
                RequestFriendlyNameAsHostname = this.RequestFriendlyNameAsHostname
            };

            return settings;
        }
        #endregion
    }
}
