/*
 * Lists every Recorder module in the pipeline on the serial port, one line each. A line holds the
 * ID, an enabled or disabled label taken from UserAction, the recording path, the file-name prefix
 * and the file format. With no recorder it writes only "No recorder". Process always returns false
 * and never changes echo.
 */
namespace SV2.Device.Interface
{
    using SV2.Types;
    using System.Linq;

    internal class ListRecordersCommand : RS232CommandBase
    {
        public ListRecordersCommand()
        {
            CommandAliases.AddRange(new[] { "List Recorders", "LR" });
        }

        public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
        {
            if (pipeline.Modules.Any(m => m is Recorder))
            {
                // The header line appears only when echo is set. The recorder lines are written
                // either way.
                if (echo)
                {
                    SerialPort.WriteLine("Listing Recorders:\r");
                }

                foreach (Recorder? module in pipeline.Modules.Where(m => m is Recorder).Select(m => m as Recorder))
                {
                    if (module != null)
                    {
                        SerialPort.Write($"GUID: {module.ModuleID}, ");
                        // Both labels are ten characters, "Enabled," plus two spaces against
                        // "Disabled," plus one, so the path column lines up.
                        SerialPort.Write(module.Settings.UserAction == UserAction.Start ? "Enabled,  " : "Disabled, ");
                        SerialPort.Write($"{module.Settings.RecordingPath}, {module.Settings.FileNamePrefix}");
                        SerialPort.WriteLine($", {module.Settings.FileFormat}\r");
                    }
                }
            }
            else
            {
                SerialPort.WriteLine("No recorder\r");
            }

            return false;
        }
    }
}
