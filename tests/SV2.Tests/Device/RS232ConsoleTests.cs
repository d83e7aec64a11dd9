/*
 * Runs the device's RS232 console the way the device program does, and also checks how one console
 * command matches a typed line. The constructor starts a session, builds the controller, starts
 * event monitoring and applies the default pipeline, in that order. It then launches the cable
 * script, opens the port at the link path the script was given, and starts the console thread. A
 * background task copies everything the console writes into a shared buffer. Each test sends lines
 * through the cable's input, and Type polls that buffer for the answer. Dispose takes everything
 * down in the reverse order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SV2.Device;
using SV2.Device.Interface;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Device
{
    /// <summary>
    /// The RS232 console as the device Program joins it: the default pipeline applied, the port
    /// named by --serial opened on one end of the serial-cable stand-in (stubs/serial, socat) and
    /// the console thread started; the test types on the cable's other end.
    /// </summary>
    [Collection("Device")]
    public class RS232ConsoleTests : IDisposable
    {
        /// <summary>
        /// The front end for device index 0. Only one session can be open at a time, so Dispose
        /// must release it for the next test.
        /// </summary>
        private readonly LowLevelFrontEnd lowLevelFrontEnd = new LowLevelFrontEnd(0);
        private readonly PipelineController controller;
        private readonly Pipeline pipeline;
        private readonly Process cable;
        /// <summary>
        /// Everything the console has written so far, filled by the reader task. Every access locks
        /// on this object because the reader task and Type run on different threads.
        /// </summary>
        private readonly StringBuilder received = new StringBuilder();
        private readonly SerialPort serialPort;
        /// <summary>
        /// Cancelling this token is the only way the console thread is told to stop. Dispose
        /// cancels it before joining the thread.
        /// </summary>
        private readonly CancellationTokenSource consoleStop = new CancellationTokenSource();
        private readonly Thread console;

        public RS232ConsoleTests()
        {
            lowLevelFrontEnd.StartSession();
            controller = Program.CreatePipelineController(lowLevelFrontEnd);
            lowLevelFrontEnd.StartEventsMonitoring();
            pipeline = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller).Item1;

            string link = Path.Combine(Path.GetTempPath(), $"sv2-serial-{Guid.NewGuid():N}");
            string script = Path.Combine(RepositoryRoot(), "stubs", "serial", "cable.sh");
            // Both standard streams are redirected. Input carries what the test types, and output
            // carries what the console answers.
            cable = Process.Start(new ProcessStartInfo("sh", $"\"{script}\" \"{link}\"") { RedirectStandardInput = true, RedirectStandardOutput = true });
            _ = Task.Run(() =>
            {
                int c;
                // Read returns -1 once the cable's output closes, for example after Dispose kills
                // the process. That ends the loop, and with it the reader task.
                while ((c = cable.StandardOutput.Read()) >= 0)
                {
                    lock (received) { received.Append((char)c); }
                }
            });
            // The script is handed the link path, and the port can be opened only once that path
            // exists. The loop checks up to 100 times, 50 ms apart, which is about 5 s. If the
            // path never appears, the code goes on and OpenSerialPort meets the missing path.
            for (int i = 0; i < 100 && !File.Exists(link); i++)
            {
                Thread.Sleep(50);
            }
            serialPort = Program.OpenSerialPort(link);
            console = controller.StartRS232Thread(consoleStop.Token, serialPort);
        }

        public void Dispose()
        {
            // The thread is cancelled and joined before the port is disposed, so the port is never
            // closed while the console thread may still be using it.
            consoleStop.Cancel();
            console.Join();
            serialPort.Dispose();
            cable.Kill();
            cable.Dispose();
            lowLevelFrontEnd.Dispose();
        }

        /// <summary>
        /// Climbs up from the test binaries' folder, one parent at a time, until it reaches a
        /// folder that contains SV2.sln. The script path is resolved from that folder.
        /// </summary>
        private static string RepositoryRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "SV2.sln")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        /// <summary>
        /// Types a line and Enter, and returns what the console answers up to the expected text.
        /// </summary>
        private string Type(string line, string expected)
        {
            // The buffer length is taken before the line is written. Because of this, only output
            // produced after this line was sent is searched, and earlier answers cannot satisfy
            // the wait.
            int start;
            lock (received) { start = received.Length; }
            // The line is ended with a carriage return, the Enter key on a terminal. Flush pushes
            // it through to the cable right away.
            cable.StandardInput.Write(line + "\r");
            cable.StandardInput.Flush();
            // Polls up to 100 times at 50 ms intervals, about 5 s in all. It returns the whole
            // answer from the start offset as soon as the expected text appears anywhere in it.
            for (int i = 0; i < 100; i++)
            {
                lock (received)
                {
                    string answer = received.ToString(start, received.Length - start);
                    if (answer.Contains(expected))
                    {
                        return answer;
                    }
                }
                Thread.Sleep(50);
            }
            // Assert.Fail throws, so the return that follows is never reached. The failure message
            // carries everything received since the line was sent.
            lock (received) { Assert.Fail($"No '{expected}' after '{line}' in: {received.ToString(start, received.Length - start)}"); }
            return null;
        }

        [Fact]
        public async Task DisableStreamerStopsItThroughTheControllerAndListsItDisabled()
        {
            var streamer = pipeline.Modules.OfType<Streamer<RTSPSettings>>().Single(s => s.Settings.PathSuffix == "S1");
            // Continuations run asynchronously, so the test does not resume on the thread that
            // raised the controller's event. TrySetResult keeps only the first pipeline if the
            // event fires more than once.
            var changed = new TaskCompletionSource<Pipeline>(TaskCreationOptions.RunContinuationsAsynchronously);
            controller.UpdateSettingsChangedAutonomously += (sender, e) => changed.TrySetResult(e.Pipeline);

            // The command names the streamer by its GUID. Waiting for the confirmation line,
            // ending in the carriage return, shows that the console has handled the command.
            Type($"DS {streamer.ModuleID}", $"Disabling Streamer: {streamer.ModuleID}\r");

            // If the controller never reports the change, WaitAsync fails the test after 10 s.
            var applied = await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(UserAction.Stop, applied.Modules.OfType<Streamer<RTSPSettings>>().Single(s => s.ModuleID == streamer.ModuleID).Settings.UserAction);
            Assert.Equal(UserAction.Stop, controller.GetUserAction(streamer.ModuleID).Item2);
            Assert.Empty((await controller.GetVideoInputInfo(0, CancellationToken.None)).StreamDescriptions);
            // Echo on: the typed line comes back, and the listing has its header.
            Type("E On", ">");
            // Waiting for the streamer's path suffix followed by a carriage return means the
            // listing has reached the end of that streamer's line.
            string listing = Type("LS", $"/{streamer.Settings.PathSuffix}\r");
            Assert.StartsWith("LS>", listing);
            Assert.Contains("Listing Streamers:", listing);
            Assert.Contains($"GUID: {streamer.ModuleID}, Disabled, {streamer.Settings.FriendlyName}, rtsp://", listing);
        }

        [Fact]
        public async Task EnableRecorderByPrefixStartsItAndListsItEnabled()
        {
            // The recorder is added to a deep clone, so the fixture's pipeline object is left
            // unchanged. The clone is what the controller applies.
            var withRecorder = (Pipeline)pipeline.DeepClone();
            var recorder = new Recorder();
            recorder.Settings.RecordingPath = "msd0";
            recorder.Settings.FileNamePrefix = "rec1";
            // The recorder starts out stopped, so the Start seen in the last assertion can only
            // come from the ER command.
            recorder.Settings.UserAction = UserAction.Stop;
            withRecorder.Modules.Add(recorder);
            withRecorder.Connect(withRecorder.Modules.OfType<SV2.Types.Encoder>().First(), recorder);
            await controller.ApplyChangesAsync(withRecorder, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), true, false, null, null, false);

            // The argument is the recorder's FileNamePrefix, not its GUID. The console also
            // accepts a prefix to pick a recorder.
            Type("ER rec1", "Enabling Recorder: rec1\r");
            string listing = Type("LR", "\r\n");

            // Element 1 of the split is the text after the first line feed, which is the
            // recorder's line. Its expected form includes the double space before the recording
            // path.
            Assert.Equal($"GUID: {recorder.ModuleID}, Enabled,  msd0, rec1, {recorder.Settings.FileFormat}\r", listing.Split('\n')[1]);
            Assert.Equal(UserAction.Start, controller.GetUserAction(recorder.ModuleID).Item2);
        }

        [Fact]
        public void WrongCommandsAndParametersAreAnsweredAsErrors()
        {
            Type("Foo", "Error: Unknown command\r");
            Type("Echo", "Error: Missing parameter\r");
            Type("E Maybe", "Error: Invalid parameter\r");
            Type("ES", "Error: Missing parameter\r");
            // A freshly made GUID cannot belong to any module, so no streamer is found.
            Type($"DS {Guid.NewGuid()}", "Error: No streamer module found with the specified GUID\r");
            Type("ER x", "Error: No recorder module found with the specified GUID or FileNamePrefix\r");
        }
    }

    /// <summary>
    /// How a received line is matched to a command and what its parameter is.
    /// </summary>
    public class RS232CommandMatchTests
    {
        /// <summary>
        /// The alias may be the short or the long form, in any letter case. It must be followed by
        /// a space or by the end of the text. Exactly one space is dropped after the alias: "DS
        /// 1234" leaves " 1234". "DSX 1234" and a partial alias such as "Disable 1234" do not
        /// match, and then Parameter stays empty.
        /// </summary>
        [Theory]
        [InlineData("DS", true, "")]
        [InlineData("disable streamer", true, "")]
        [InlineData("Disable Streamer 1234", true, "1234")]
        [InlineData("ds 1234 5", true, "1234 5")]
        [InlineData("DS  1234", true, " 1234")]
        [InlineData("DSX 1234", false, "")]
        [InlineData("Disable 1234", false, "")]
        public void CommandMatchesItsAliasesIgnoringCaseAndTakesTheRestAsParameter(string text, bool match, string parameter)
        {
            var command = new DisableStreamerCommand { Text = text };

            Assert.Equal(match, command.IsAMatch());
            Assert.Equal(parameter, command.Parameter);
        }
    }
}
