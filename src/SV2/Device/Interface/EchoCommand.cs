/*
 * Sets the caller's echo flag from an On or Off parameter, and writes an error line when the
 * parameter is missing or holds anything else.
 */
using SV2.Types;

namespace SV2.Device.Interface;

internal class EchoCommand : RS232CommandBase
{
    public EchoCommand()
    {
        CommandAliases.Add("Echo");
        CommandAliases.Add("E");
    }

    public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
    {
        if (Parameter != string.Empty)
        {
            // Compared ignoring case under the current culture: "on", "ON" and "On" all turn echo
            // on, while "yes" leaves the flag as it was and reports an invalid parameter.
            if (string.Equals("On", Parameter, System.StringComparison.CurrentCultureIgnoreCase))
            {
                echo = true;
            }
            else if (string.Equals("Off", Parameter, System.StringComparison.CurrentCultureIgnoreCase))
            {
                echo = false;
            }
            else
            {
                SerialPort.WriteLine("Error: Invalid parameter\r");
            }
        }
        else
        {
            SerialPort.WriteLine("Error: Missing parameter\r");
        }
        // echo must be false in order to avoid writing and comparing all subsequent echoed commands
        return false;
    }
}
