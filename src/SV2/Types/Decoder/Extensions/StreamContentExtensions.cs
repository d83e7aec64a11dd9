/*
 * Classifies stream content as a network receiver or file reader by its exact closed generic type,
 * and extracts receiver settings.
 */
namespace SV2.Types.Decoder.Extensions
{
    public static class StreamContentExtensions
    {
        /// <summary>
        /// True only for NetReceiver over the RTSP, RTP, MP2TS or SRT settings types; a NetReceiver
        /// over any other settings type returns false.
        /// </summary>
        public static bool IsNetReceiver(this IStreamContent streamContent)
        {
            return streamContent is NetReceiver<NetReceiverSettingsRTSP> ||
                streamContent is NetReceiver<NetReceiverSettingsRTP> ||
                streamContent is NetReceiver<NetReceiverSettingsMP2TS> ||
                streamContent is NetReceiver<NetReceiverSettingsSRT>;
        }

        public static bool IsFileReader(this IStreamContent streamContent)
        {
            return streamContent is FileReader<FileSettingsLocalStorage> || streamContent is FileReader<FileSettingsUSB>;
        }

        /// <summary>
        /// Returns the Settings of whichever of the four receiver types matches, typed as the
        /// shared base, or null for anything else, including null content.
        /// </summary>
        public static NetReceiverSettingsBase NetReceiverSettings(this IStreamContent streamContent)
        {
            NetReceiverSettingsBase netReceiverSettings = null;
            if (streamContent is NetReceiver<NetReceiverSettingsMP2TS> mp2)
            {
                netReceiverSettings = mp2.Settings;
            }
            else if (streamContent is NetReceiver<NetReceiverSettingsSRT> srt)
            {
                netReceiverSettings = srt.Settings;
            }
            else if (streamContent is NetReceiver<NetReceiverSettingsRTSP> rtsp)
            {
                netReceiverSettings = rtsp.Settings;
            }
            else if (streamContent is NetReceiver<NetReceiverSettingsRTP> rtp)
            {
                netReceiverSettings = rtp.Settings;
            }

            return netReceiverSettings;
        }

    }
}
