/*
 * Writes one serial line per streamer module in the pipeline: its ID, an enabled or disabled label
 * from UserAction, and its friendly name. For RTSP and HLS streamers it adds a URL. The URL host
 * comes from IUnitNetwork.GetUnitAddress, given the streamer's chosen network interface and IPv6
 * flag. Process always returns false.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System.Linq;

    using StreamerHelper = SV2.Types.StreamerHelper;

    internal class ListStreamersCommand : RS232CommandBase
    {
        /// <summary>
        /// The two labels have equal length so the columns after them align.
        /// </summary>
        private const string EnabledText = "Enabled,  ";
        private const string DisabledText = "Disabled, ";

        public ListStreamersCommand()
        {
            CommandAliases.AddRange(new[] { "List Streamers", "LS" });
        }

        public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
        {
            // Unlike ListRecordersCommand, there is no "none found" message. With no streamers and
            // echo off, nothing at all is written.
            if (echo)
            {
                SerialPort.WriteLine("Listing Streamers:\r");
            }

            // Streamer types outside the six checked below pass this filter but produce no line.
            foreach (var module in pipeline.Modules.Where(m => StreamerHelper.IsAStreamerModule(m)))
            {
                if (module is Streamer<RTSPSettings> streamer1)
                {
                    SerialPort.Write($"GUID: {streamer1.ModuleID}, ");
                    SerialPort.Write(streamer1.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.Write($"{streamer1.Settings.FriendlyName}, rtsp://");
                    SerialPort.Write($"{unitIPAddress.GetUnitAddress(streamer1.Settings.NetworkInterface, streamer1.Settings.IsNetworkInterfaceIPv6)}");
                    SerialPort.WriteLine($":{streamer1.Settings.RTSPPort}/{streamer1.Settings.PathSuffix}\r");
                }
                else if (module is Streamer<RTPSettings> streamer2)
                {
                    // RTP, MPEG2-TS, SRT and RTMP streamers show only their friendly name, with no
                    // URL.
                    SerialPort.Write($"GUID: {streamer2.ModuleID}, ");
                    SerialPort.Write(streamer2.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.WriteLine($"{streamer2.Settings.FriendlyName}\r");
                }
                else if (module is Streamer<MPEG2TSSettings> streamer3)
                {
                    SerialPort.Write($"GUID: {streamer3.ModuleID}, ");
                    SerialPort.Write(streamer3.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.WriteLine($"{streamer3.Settings.FriendlyName}\r");
                }
                else if (module is Streamer<SRTSettings> streamer4)
                {
                    SerialPort.Write($"GUID: {streamer4.ModuleID}, ");
                    SerialPort.Write(streamer4.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.WriteLine($"{streamer4.Settings.FriendlyName}\r");
                }
                else if (module is Streamer<HLSSettings> streamer5)
                {
                    SerialPort.Write($"GUID: {streamer5.ModuleID}, ");
                    SerialPort.Write(streamer5.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.Write($"{streamer5.Settings.FriendlyName}, http://");
                    SerialPort.Write($"{unitIPAddress.GetUnitAddress(streamer5.Settings.NetworkInterface, streamer5.Settings.IsNetworkInterfaceIPv6)}");
                    SerialPort.WriteLine($"/live/{streamer5.Settings.HlsMaster}\r");
                }
                else if (module is Streamer<RTMPSettings> streamer6)
                {
                    SerialPort.Write($"GUID: {streamer6.ModuleID}, ");
                    SerialPort.Write(streamer6.Settings.UserAction == UserAction.Start ? EnabledText : DisabledText);
                    SerialPort.WriteLine($"{streamer6.Settings.FriendlyName}\r");
                }
            }

            return false;
        }
    }
}
