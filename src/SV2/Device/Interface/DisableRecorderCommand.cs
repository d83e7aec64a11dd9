/*
 * Stops every recorder module in the pipeline whose ModuleID text or FileNamePrefix equals the
 * command parameter, by setting its UserAction to Stop. It then writes one confirmation or error
 * line to the serial port.
 */
using System.Linq;
using SV2.Types;

namespace SV2.Device.Interface;

internal class DisableRecorderCommand : RS232CommandBase
{
    public DisableRecorderCommand()
    {
        CommandAliases.Add("Disable Recorder");
        CommandAliases.Add("DR");
    }

    public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
    {
        var found = false;
        if (Parameter != string.Empty)
        {
            // Recorders are filtered by type before the cast, so the null check below only guards
            // against null entries.
            foreach (var recorderModule in pipeline.Modules.Where(m => m is Recorder).Select(m => m as Recorder))
            {
                // Matching is exact and case-sensitive, and the loop does not stop at the first
                // hit, so every recorder sharing a prefix is stopped.
                if (recorderModule != null && (recorderModule.ModuleID.ToString() == Parameter || recorderModule.Settings.FileNamePrefix == Parameter))
                {
                    recorderModule.Settings.UserAction = UserAction.Stop;
                    found = true;
                }
            }
            if (found)
            {
                SerialPort.WriteLine($"Disabling Recorder: {Parameter}\r");
            }
            else
            {
                SerialPort.WriteLine("Error: No recorder module found with the specified GUID or FileNamePrefix\r");
            }
        }
        else
        {
            SerialPort.WriteLine("Error: Missing parameter\r");
        }
        // True only when at least one recorder matched; an empty parameter or no match returns
        // false.
        return found;
    }
}
