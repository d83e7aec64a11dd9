/*
 * Recognises generic streamer modules and extracts their protocol settings. IsAStreamerModule
 * accepts any closed Streamer<T>. GetBaseSettings tries six known settings types in turn and
 * returns the matching instance's Settings as the shared base type. GetHLSSettings handles only
 * the HLS case.
 */
using System;
using SV2;

namespace SV2.Types
{
    public static class StreamerHelper
    {
        public static bool IsAStreamerModule(IModule module)
        {
            if (module is null)
            {
                // A null module is logged and reported as not a streamer instead of throwing.
                Console.WriteLine("StreamerHelper.IsAStreamerModule: module is null.");
                return false;
            }

            Type type = module.GetType();

            // A subclass of Streamer<X> fails this check, because its own runtime type is not
            // constructed from Streamer<>.
            return type.IsConstructedGenericType
                   && type.GetGenericTypeDefinition() == typeof(Streamer<>);
        }

        /// <summary>
        /// Returns `Settings` field when it exists on a `Streamer<T>` instance.
        /// </summary>
        public static StreamingProtocolSettingsBase? GetBaseSettings(IModule streamer)
        {
            
            if (streamer is Streamer<MPEG2TSSettings> mpeg2ts)
                return mpeg2ts.Settings;

            if (streamer is Streamer<SRTSettings> srt)
                return srt.Settings;

            if (streamer is Streamer<RTPSettings> rtp)
                return rtp.Settings;

            if (streamer is Streamer<RTMPSettings> rtmp)
                return rtmp.Settings;

            if (streamer is Streamer<RTSPSettings> rtsp)
                return rtsp.Settings;

            if (streamer is Streamer<HLSSettings> hls)
                return hls.Settings;

            // A null module, a non-streamer, or a Streamer<T> with any other T all reach this
            // null.
            return null;
        }

        /// <summary>
        /// Returns `Settings` field when it exists on a `Streamer<HLSSettings>` instance.
        /// </summary>
        public static HLSSettings? GetHLSSettings(IModule streamer) =>
            (streamer as Streamer<HLSSettings>)?.Settings;
    }
}
