/*
 * Schedules a device reboot. Process returns false at once, while a thread-pool task waits one
 * second and then runs an external reboot program through DeviceHelper.ExecuteProcess.
 */
namespace SV2.Device.Interface
{
    using System;
    using System.Threading.Tasks;

    using SV2.Types;

    using Utilities.Device.Core;

    internal class RebootCommand : RS232CommandBase
    {
        public RebootCommand()
        {
            CommandAliases.AddRange(new[] { "Reboot" });
        }

        public override bool Process(Pipeline pipeline, IUnitNetwork unitIPAddress, ref bool echo)
        {
            try
            {
                // The task is not awaited. Only an exception thrown while starting it reaches the
                // catch below; failures inside the delay or the process launch are not reported on
                // the serial port.
                Task.Run(async () =>
                {
                    await Task.Delay(1000).ConfigureAwait(false);
                    System.Diagnostics.Process exeProcess = DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty);
                });
            }
            catch (Exception ex)
            {
                SerialPort.WriteLine($"Error: reboot initialization failed. Reboot command processing threw an exception: {ex}\r");
            }

            return false;
        }
    }
}
