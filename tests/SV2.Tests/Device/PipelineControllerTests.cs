/*
 * Drives PipelineController through the calls the device Program makes, on an open session of
 * device 0. xUnit builds a new instance per test, so each test gets its own session, controller
 * and applied default pipeline, and Dispose closes the session before the next test in the Device
 * collection. Tests act through the controller's public methods. Where the device would have to
 * act, they reach private members by reflection: RaiseDeviceEvent fires front-end events, and
 * NativeHandleOf reads the native handle kept per module, which shows whether a module was
 * recreated. Module and StreamerOf find modules of the running pipeline by input port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SV2.Device;
using SV2.Device.Interface;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Device
{
    /// <summary>
    /// PipelineController over the native device stand-in, joined as the device Program joins it:
    /// created on the open session, events forwarded, the factory-default pipeline applied (an
    /// RTSP stream per HDMI input).
    /// </summary>
    [Collection("Device")]
    public class PipelineControllerTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the front end exists when
        /// StartSession is called; Dispose is the only place it is released.
        /// </summary>
        private readonly LowLevelFrontEnd lowLevelFrontEnd = new LowLevelFrontEnd(0);
        private readonly PipelineController controller;
        private readonly Pipeline pipeline;
        private readonly AggregateResult applyResult;

        public PipelineControllerTests()
        {
            // Steps run in a fixed order: session open, controller created on it, event
            // monitoring, then the default pipeline, so the controller is in place before the
            // first device event.
            lowLevelFrontEnd.StartSession();
            controller = Program.CreatePipelineController(lowLevelFrontEnd);
            lowLevelFrontEnd.StartEventsMonitoring();
            (pipeline, applyResult) = Program.ApplyDefaultPipeline(lowLevelFrontEnd, controller);
            // Waits up to 10 s for the first input detection, so every test starts with the inputs
            // already detected.
            Assert.True(controller.WaitForInitialInputDetectionToCompleteAsync(TimeSpan.FromSeconds(10)));
        }

        public void Dispose() => lowLevelFrontEnd.Dispose();

        /// <summary>
        /// Single throws when the pipeline holds none or several modules of type T on that port, so
        /// each lookup also asserts there is exactly one.
        /// </summary>
        private T Module<T>(int portIndex) where T : class, IModule =>
            pipeline.Modules.OfType<T>().Single(m => Pipeline.GetCapturePortIndex(m) == portIndex);

        /// <summary>
        /// Streamers are matched by path suffix: port 0 is S1 and port 1 is S2, the same paths as
        /// the /S1 and /S2 URIs checked below.
        /// </summary>
        private Streamer<RTSPSettings> StreamerOf(int portIndex) =>
            pipeline.Modules.OfType<Streamer<RTSPSettings>>().Single(s => s.Settings.PathSuffix == $"S{portIndex + 1}");

        [Fact]
        public async Task StartAppliesTheDefaultPipelineWithAStreamPerInput()
        {
            // Only sources starting with LocalPreview_ may fail in the default apply; any other
            // failed result breaks the test.
            Assert.DoesNotContain(applyResult.Results, r => !r.IsSuccess && !r.Source.StartsWith("LocalPreview_"));

            var streams = await controller.GetStreamPrivateInformationListAsync();

            Assert.Equal(PipelineController.GlobalDeviceNetChannelPort, streams.GlobalDeviceNetChannelPort);
            // OrderBy makes the comparison independent of the order the controller lists the
            // streams.
            Assert.Equal(new[] { "/S1", "/S2" }, streams.StreamsPrivateInformation.Select(s => s.Uri.AbsolutePath).OrderBy(p => p));
            Assert.All(streams.StreamsPrivateInformation, s => Assert.Equal("rtsp", s.Uri.Scheme));
        }

        [Fact]
        public async Task InputChangeRecreatesTheCaptureOfThatPortOnly()
        {
            // IDs are taken before the event, so the check below compares the same two modules.
            Guid capture0 = Module<VideoCapture>(0).ModuleID, capture1 = Module<VideoCapture>(1).ModuleID;
            // Lets capture 0 run 600 ms before input 1 changes, so a recreated capture 1 trails it
            // by more than the 400 ms threshold below.
            await Task.Delay(600);

            // The device reports a new mode on input 1.
            var mode = new VideoParameters { Mode = new VideoMode { FrameSize = new Size { Width = 1920, Height = 1080 }, FrameRate = new FrameRate { Numerator = 30, Denominator = 1 } } };
            // Feeds the controller a 1920x1080 at 30/1 mode for port 1 without involving the
            // device.
            RaiseDeviceEvent(nameof(LowLevelFrontEnd.InputSignalChanged), new InputSignalChangedEventArgs(1, true, mode));

            ModuleStatistics[] statistics = null;
            // Polls every 100 ms for at most 50 rounds (about 5 s), stopping once both captures
            // report and capture 0 has run over 400_000 us longer, e.g. 700 ms against 150 ms
            // after the restart. The loop always runs at least once, so statistics is set.
            for (int i = 0; i < 50; i++)
            {
                await Task.Delay(100);
                statistics = await controller.GetModuleStatisticsAsync(CancellationToken.None);
                var started = statistics.Where(s => s.ModuleID == capture0 || s.ModuleID == capture1).ToDictionary(s => s.ModuleID, s => s.TimeSinceModuleStart);
                if (started.Count == 2 && started[capture0] - started[capture1] > 400_000)
                {
                    break;
                }
            }
            // The last statistics read are checked; if either capture is absent, the dictionary
            // lookup throws before the assert runs.
            var time = statistics.ToDictionary(s => s.ModuleID, s => s.TimeSinceModuleStart);
            Assert.True(time[capture0] - time[capture1] > 400_000, $"capture 0 ran {time[capture0]} us, capture 1 {time[capture1]} us");
            // Frame rate 30 shows the controller took the reported mode for port 1.
            Assert.Equal(30, (await controller.GetVideoInputInfo(1, CancellationToken.None)).VideoMode.FrameRate.Numerator);
        }

        /// <summary>
        /// Raises one of the front end's events as its event thread would.
        /// </summary>
        private void RaiseDeviceEvent<T>(string eventName, T e) where T : EventArgs =>
            ((EventHandler<T>)typeof(LowLevelFrontEnd).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lowLevelFrontEnd))(lowLevelFrontEnd, e);

        /// <summary>
        /// Reads the controller's private xmslInstanceDataByModuleID dictionary. It returns the
        /// Handle property of the module's entry, or 0 when the entry is null, so a changed
        /// non-zero value means a new native instance.
        /// </summary>
        private ulong NativeHandleOf(Guid moduleID)
        {
            var instances = (System.Collections.IDictionary)typeof(PipelineController)
                .GetField("xmslInstanceDataByModuleID", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            // Holds the dictionary's lock while reading, so the read does not overlap other code
            // that locks the same object.
            lock (instances)
            {
                var data = instances[moduleID];
                return data == null ? 0 : (ulong)data.GetType().GetProperty("Handle").GetValue(data);
            }
        }

        [Fact]
        public async Task FailedStreamerIsReportedStoppedAndRecreated()
        {
            var streamer = StreamerOf(0);
            // The handle before the failure tells the old native instance from its replacement.
            ulong failedHandle = NativeHandleOf(streamer.ModuleID);
            var stopped = new TaskCompletionSource<StreamerEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            controller.NetServerStateChanged += (sender, e) =>
            {
                // Matches only this streamer's stop report: inactive and without a server URL.
                if (e.ModuleID == streamer.ModuleID && !e.IsActive && string.IsNullOrEmpty(e.ServerURL))
                {
                    stopped.TrySetResult(e);
                }
            };

            // Reports a failure of that native handle with the Fail code, as the front end's event
            // thread would.
            RaiseDeviceEvent(nameof(LowLevelFrontEnd.StoppedOnFailure), new XMSLModuleReturnCodeEventArgs(failedHandle, LowLevelReturnCode.Fail));

            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Waits up to 5 s while the entry is empty (0) or still holds the failed handle; the
            // is var pattern takes one reading for both checks.
            for (int i = 0; i < 50 && NativeHandleOf(streamer.ModuleID) is var handle && (handle == 0 || handle == failedHandle); i++)
            {
                await Task.Delay(100);
            }
            Assert.NotEqual(failedHandle, NativeHandleOf(streamer.ModuleID));
            Assert.NotEqual(0ul, NativeHandleOf(streamer.ModuleID));
        }

        [Fact]
        public async Task UserActionStopsAndStartsAStreamer()
        {
            var streamer = StreamerOf(1);
            // Both default streamers must be listed as startable before one is stopped.
            Assert.Equal(2, controller.GetStartableModulesInfo().Count(m => m.ModuleID == StreamerOf(0).ModuleID || m.ModuleID == streamer.ModuleID));
            Pipeline changed = null;
            // changed is set inside the handler; reading it right after SetUserAction relies on
            // the event being raised before that call returns.
            controller.UpdateSettingsChangedAutonomously += (sender, e) => changed = e.Pipeline;

            Assert.True(controller.SetUserAction(streamer.ModuleID, UserAction.Stop).IsSuccess);

            Assert.Equal(UserAction.Stop, controller.GetUserAction(streamer.ModuleID).Item2);
            // A stopped streamer drops out of input 1's stream descriptions.
            Assert.Empty((await controller.GetVideoInputInfo(1, CancellationToken.None)).StreamDescriptions);
            Assert.Equal(UserAction.Stop, changed.Modules.OfType<Streamer<RTSPSettings>>().Single(s => s.ModuleID == streamer.ModuleID).Settings.UserAction);

            Assert.True(controller.SetUserAction(streamer.ModuleID, UserAction.Start).IsSuccess);
            // Starting it again brings back exactly one stream description.
            Assert.Single((await controller.GetVideoInputInfo(1, CancellationToken.None)).StreamDescriptions);
        }

        /// <summary>
        /// Applies the running pipeline with a recorder added on the first encoder.
        /// </summary>
        private async Task<(Recorder, AggregateResult)> ApplyWithARecorderAsync(bool isRecordingSupported, bool disableRecording)
        {
            // DeepClone leaves the test's pipeline untouched, so Module and StreamerOf still see
            // the running one.
            var withRecorder = (Pipeline)pipeline.DeepClone();
            var recorder = new Recorder();
            recorder.Settings.RecordingPath = "msd0";
            withRecorder.Modules.Add(recorder);
            // The recorder is fed by the first encoder in module order.
            withRecorder.Connect(withRecorder.Modules.OfType<Encoder>().First(), recorder);
            // The two flags come from the caller; the remaining arguments are empty dictionaries,
            // null or false.
            var result = await controller.ApplyChangesAsync(withRecorder, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), isRecordingSupported, disableRecording, null, null, false);
            return (recorder, result);
        }

        [Fact]
        public async Task RecorderStaysStoppedByUserActionWhileRecordingIsUnsupported()
        {
            var (recorder, _) = await ApplyWithARecorderAsync(false, false);

            // The Start request is accepted as a success, yet the recorder's action stays Stop, as
            // the next assert shows.
            Assert.True(controller.SetUserAction(recorder.ModuleID, UserAction.Start).IsSuccess);

            Assert.Equal(UserAction.Stop, controller.GetUserAction(recorder.ModuleID).Item2);
        }

        [Fact]
        public async Task RecorderLeftOutWhileRecordingIsDisabledIsNoConnectionFailure()
        {
            var (_, result) = await ApplyWithARecorderAsync(true, true);

            // The recorder left out because recording is disabled must not surface as a failed
            // ConnectPipelineFollowingReference step.
            Assert.DoesNotContain(result.Results, r => !r.IsSuccess && r.Source == "ConnectPipelineFollowingReference");
        }

        [Fact]
        public void UserActionOnAModuleThatIsNoStreamerOrRecorderIsRefused()
        {
            // An unknown ID and an existing capture module are refused alike: only streamers and
            // recorders take user actions.
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetUserAction(Guid.NewGuid(), UserAction.Stop).Value);
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetUserAction(Module<VideoCapture>(0).ModuleID, UserAction.Stop).Value);
        }

        [Fact]
        public void AudioLevelsAreSetAndReadBackWithinTheirRanges()
        {
            // Uses the first analog ports the front end reports, so the test follows the device's
            // port layout.
            int analogInput = lowLevelFrontEnd.AnalogAudioInputPortIndices[0];
            int analogOutput = lowLevelFrontEnd.AnalogAudioOutputPortIndices[0];

            Assert.True(controller.SetInputGain(analogInput, 75).IsSuccess);
            Assert.True(controller.SetInputMute(analogInput, true).IsSuccess);
            Assert.True(controller.SetOutputVolume(analogOutput, 40).IsSuccess);
            Assert.True(controller.SetOutputMute(analogOutput, true).IsSuccess);

            Assert.True(controller.GetInputGainAndMute(analogInput, out int gain, out double gainInDb, out bool inputMuted).IsSuccess);
            // Gain 75 on the 0..100 scale of the -12..+12 dB analog range reads back as 6.0 dB, as
            // a linear mapping gives: -12 + 75 × 24 / 100 = 6.
            Assert.Equal((75, 6.0, true), (gain, gainInDb, inputMuted));
            Assert.True(controller.GetOutputVolumeAndMute(analogOutput, out int volume, out _, out bool outputMuted).IsSuccess);
            Assert.Equal((40, true), (volume, outputMuted));
        }

        [Fact]
        public void AudioLevelsOutsideTheirPortOrRangeAreRefused()
        {
            // The HDMI input 0 carries audio, but its level is not the unit's to set.
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetInputGain(0, 50).Value);
            // 101 lies one past the 0..100 level scale.
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetInputGain(lowLevelFrontEnd.AnalogAudioInputPortIndices[0], 101).Value);
            // Output 0 is no analog output, so its volume is refused.
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetOutputVolume(0, 50).Value);
            // -1 lies one below the 0..100 scale.
            Assert.Equal(ResultValue.ParameterOutOfAllowableRange, controller.SetOutputVolume(lowLevelFrontEnd.AnalogAudioOutputPortIndices[0], -1).Value);
        }

        [Fact]
        public async Task StatusReportsModuleStatisticsAndTheVideoInput()
        {
            // Gives the capture time to process buffers before the byte and buffer counts are
            // checked.
            await Task.Delay(200);
            var statistics = await controller.GetModuleStatisticsAsync(CancellationToken.None);
            var input = await controller.GetVideoInputInfo(0, CancellationToken.None);

            var capture = statistics.Single(s => s.ModuleID == Module<VideoCapture>(0).ModuleID);
            Assert.Equal("VideoCapture", capture.ModuleType);
            Assert.True(capture.BuffersProcessedCount > 0 && capture.BytesProcessedCount > 0);
            // A streamer's statistics carry the type name NetServer.
            Assert.Contains(statistics, s => s.ModuleID == StreamerOf(0).ModuleID && s.ModuleType == "NetServer");
            Assert.True(input.IsVideoPresent && input.IsStarted);
            Assert.Equal(1920, input.VideoMode.FrameSize.Width);
            Assert.Single(input.StreamDescriptions);
        }

        [Fact]
        public void InputFrameIsGrabbedToAnImageFile()
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), $"grab-{Guid.NewGuid()}.jpg");
            try
            {
                Assert.True(controller.GrapVideoInputFrame(0, path, ImageFileFormat.Jpeg).IsSuccess);
                // FF D8 is the JPEG start-of-image marker, so the file holds a JPEG.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(path).Take(2));
                // Port 7 has no capture module, and the grab is refused with that specific value.
                Assert.Equal(ResultValue.VideoCaptureModuleWithPortIndexNotFound, controller.GrapVideoInputFrame(7, path, ImageFileFormat.Jpeg).Value);
            }
            finally
            {
                // File.Delete does not throw when the file is missing, so cleanup works even if
                // the grab failed.
                File.Delete(path);
            }
        }

        [Fact]
        public async Task PipelineBreakingARuleIsRefusedAndTheRunningOneKept()
        {
            var invalid = (Pipeline)pipeline.DeepClone();
            // The running pipeline already has a capture on port 0, so a second one breaks a
            // pipeline rule.
            invalid.Modules.Add(new VideoCapture { PortIndex = 0 });

            var result = await controller.ApplyChangesAsync(invalid, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), true, false, null, null, false);

            // The violations come back as the single result; nothing else was attempted.
            Assert.IsType<PipelineViolationsResult>(Assert.Single(result.Results));
            Assert.False(result.IsSuccess);
            // Both streams of the running pipeline are still there after the refusal.
            Assert.Equal(2, (await controller.GetStreamPrivateInformationListAsync()).StreamsPrivateInformation.Count());
        }

        [Fact]
        public async Task AnInterfaceChangeSeenByARefusedApplyRecreatesTheStreamsOnTheNext()
        {
            // The handle before either apply shows later whether the streamer was recreated.
            ulong streamerHandle = NativeHandleOf(StreamerOf(0).ModuleID);
            // A different IPv4 address stands for the interface change.
            var moved = new EthernetInterfaceInformation { Ipv4Address = "127.0.0.9" };
            var invalid = (Pipeline)pipeline.DeepClone();
            invalid.Modules.Add(new VideoCapture { PortIndex = 0 });

            // The refused apply already carries the new interface information.
            Assert.False((await controller.ApplyChangesAsync(invalid, new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), true, false, moved, null, false)).IsSuccess);
            // A valid apply with the same interface information follows.
            await controller.ApplyChangesAsync((Pipeline)pipeline.DeepClone(), new EncoderLocalPreview(), new Dictionary<string, Credentials>(),
                new Dictionary<string, Credentials>(), true, false, moved, null, false);

            // A new native handle shows the stream was recreated, even though the refused apply
            // saw the change first.
            Assert.NotEqual(streamerHandle, NativeHandleOf(StreamerOf(0).ModuleID));
        }
    }
}
