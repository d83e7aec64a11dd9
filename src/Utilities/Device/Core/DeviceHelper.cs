using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Utilities.Device.Core
{
    /// <summary>
    /// Runs the operating-system tools the device uses (mount, eject, udevadm, sync...).
    /// </summary>
    public static class DeviceHelper
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts a command line (fileName and its arguments, run by /bin/sh, so that quoted
        /// arguments keep their spaces) and, with ProcessStartType.Wait, waits for it at most timeout.
        /// Returns true when the process ran and ended in time; its exit code, standard output and
        /// (when readErrorOutput) standard error are handed back. A process still running at the
        /// timeout is killed.
        /// </summary>
        public static bool ExecuteProcess(string fileName, string arguments, ProcessStartType startType, out string output,
            bool readErrorOutput, out string errorMessage, TimeSpan timeout, out int exitCode)
        {
            output = string.Empty;
            errorMessage = string.Empty;
            exitCode = -1;
            var startInfo = new ProcessStartInfo("/bin/sh")
            {
                ArgumentList = { "-c", $"{fileName} {arguments}" },
                UseShellExecute = false,
                RedirectStandardOutput = startType == ProcessStartType.Wait,
                RedirectStandardError = startType == ProcessStartType.Wait && readErrorOutput,
            };
            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
            if (startType == ProcessStartType.NoWait)
            {
                process.Dispose();
                return true;
            }
            using (process)
            {
                Task<string> standardOutput = process.StandardOutput.ReadToEndAsync();
                Task<string> standardError = readErrorOutput ? process.StandardError.ReadToEndAsync() : Task.FromResult(string.Empty);
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    process.Kill(true);
                    errorMessage = $"{fileName} did not end within {timeout}";
                    return false;
                }
                process.WaitForExit();
                output = standardOutput.Result;
                errorMessage = standardError.Result;
                exitCode = process.ExitCode;
                return true;
            }
        }

        /// <summary>
        /// Runs a process and returns its exit code (-1 when it could not run or timed out).
        /// </summary>
        public static int ExecuteProcess(string fileName, string arguments, ProcessStartType startType, out string output,
            bool readErrorOutput, out string errorMessage)
        {
            ExecuteProcess(fileName, arguments, startType, out output, readErrorOutput, out errorMessage, DefaultTimeout, out int exitCode);
            return exitCode;
        }

        public static int ExecuteProcess(string fileName, string arguments = "", ProcessStartType startType = ProcessStartType.Wait)
        {
            return ExecuteProcess(fileName, arguments, startType, out _, false, out _);
        }

        /// <summary>
        /// Starts a process without waiting for it and returns it; null, with the failure logged,
        /// when it could not start.
        /// </summary>
        public static Process ExecuteProcess(string fileName, string arguments)
        {
            try
            {
                return Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = false });
            }
            catch (Exception e)
            {
                Log.Error($"{fileName} could not start: {e.Message}");
                return null;
            }
        }
    }
}
