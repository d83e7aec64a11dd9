/*
 * Writes a fixed usage summary of the serial commands to the port, one carriage-return-terminated
 * line per call, without reading the pipeline, the parameter or the echo flag.
 */
using SV2.Types;

namespace SV2.Device.Interface;

internal class HelpCommand : RS232CommandBase
{
    public HelpCommand()
    {
        CommandAliases.Add("Help");
        CommandAliases.Add("?");
    }

    public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
    {
        SerialPort.WriteLine($"Commands usage (not case sensitive):\r");
        // EchoCommand accepts only On or Off, ignoring case; any other value only produces an
        // error line.
        SerialPort.WriteLine($"Echo (or E) [On/Off]\r");
        SerialPort.WriteLine($"    Echo the passed-in content written to the port back to the sender\r");
        SerialPort.WriteLine($"    ex: Echo On\r");
        // Keep this text in line with the commands StartRS232Thread registers.
        SerialPort.WriteLine($"List Streamers (or LS)\r");
        SerialPort.WriteLine($"    List each streamer module's GUID, enabled state, friendly name, and URL.\r");
        SerialPort.WriteLine($"Enable Streamer (or ES) [streamer module GUID]\r");
        SerialPort.WriteLine($"Disable Streamer (or DS) [Streamer module GUID]\r");
        SerialPort.WriteLine($"List Recorders (or LR)\r");
        SerialPort.WriteLine($"    List each recorder module's GUID, enabled state, recording path, \r");
        SerialPort.WriteLine($"    file name prefix and file format\r");
        // The brackets differ between ER and DR, but both take the same argument: a recorder
        // ModuleID or an exact, case-sensitive FileNamePrefix, as matched by EnableRecorderCommand
        // and DisableRecorderCommand.
        SerialPort.WriteLine($"Enable Recorder (or ER) [GUID or FileNamePrefix]\r");
        SerialPort.WriteLine($"Disable Recorder (or DR) (GUID or FileNamePrefix)\r");
        // Help does not list itself; the aliases Help and ? are registered in the constructor.
        SerialPort.WriteLine($"Reboot\r");
        // echo must be false in order to avoid writing and comparing all subsequent echoed commands
        return false;
    }
}
