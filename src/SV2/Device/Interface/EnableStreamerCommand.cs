/*
 * Handles the serial command that starts one streamer module. It mirrors DisableStreamerCommand
 * step for step, except that the matching module's settings UserAction is set to Start. IsAMatch
 * must run before Process, since only it fills Parameter. Process returns true, and writes a
 * confirmation, only when a streamer whose ID text equals Parameter was found among the six
 * handled Streamer<T> types.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System.Linq;

    using StreamerHelper = SV2.Types.StreamerHelper;

    internal class EnableStreamerCommand : RS232CommandBase
    {
        public EnableStreamerCommand()
        {
            CommandAliases.AddRange(new[] { "Enable Streamer", "ES" });
        }

        public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
        {
            bool result = false;
            // Parameter is empty both for a bare "ES" and when IsAMatch never ran. Either case
            // ends in the missing-parameter error and a false result.
            if (Parameter != string.Empty)
            {
                foreach (var module in pipeline.Modules.Where(m => StreamerHelper.IsAStreamerModule(m)))
                {
                    // The comparison is ordinal and case-sensitive, so "ABC" will not match an ID
                    // whose ToString gives "abc".
                    if (module.ModuleID.ToString() == Parameter)
                    {
                        // A streamer of a settings type not listed here is skipped. It does not
                        // produce an error on its own; only the overall not-found message follows.
                        if (module is Streamer<RTSPSettings> streamer1)
                        {
                            streamer1.Settings.UserAction = UserAction.Start;
                            result = true;
                        }
                        else if (module is Streamer<RTPSettings> streamer2)
                        {
                            streamer2.Settings.UserAction = UserAction.Start;
                            result = true;
                        }
                        else if (module is Streamer<MPEG2TSSettings> streamer3)
                        {
                            streamer3.Settings.UserAction = UserAction.Start;
                            result = true;
                        }
                        else if (module is Streamer<SRTSettings> streamer4)
                        {
                            streamer4.Settings.UserAction = UserAction.Start;
                            result = true;
                        }
                        else if (module is Streamer<HLSSettings> streamer5)
                        {
                            streamer5.Settings.UserAction = UserAction.Start;
                            result = true;
                        }
                        else if (module is Streamer<RTMPSettings> streamer6)
                        {
                            streamer6.Settings.UserAction = UserAction.Start;
                            result = true;
                        }

                        // Only the first matching module is started, even if several share the
                        // same ID text.
                        if (result)
                        {
                            break;
                        }
                    }
                }

                if (result)
                {
                    SerialPort.WriteLine($"Enabling Streamer: {Parameter}\r");
                }
                else
                {
                    SerialPort.WriteLine("Error: No streamer module found with the specified GUID\r");
                }
            }
            else
            {
                SerialPort.WriteLine("Error: Missing parameter\r");
            }

            // Returns false for a missing parameter, an unknown ID or an unhandled streamer type.
            return result;
        }
    }
}
