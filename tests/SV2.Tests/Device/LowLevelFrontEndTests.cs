/*
 * Exercises LowLevelFrontEnd on device 0. Each test builds at least one front end and most open a
 * session with StartSession, then read port data, events, the passthrough monitor or the power
 * recovery policy. Each front end is disposed, through using or explicitly, so the one-session
 * device is free for the next one. Session-bound properties throw until StartSession has run. The
 * event test subscribes before calling StartEventsMonitoring, and the power recovery test works
 * without opening a session.
 */
using System;
using System.Threading.Tasks;
using SV2.Device.Interface;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Device
{
    /// <summary>
    /// LowLevelFrontEnd over the native device stand-in (stubs/device), as the device Program
    /// brings it up. The device allows one session at a time, so every test class that opens it
    /// belongs to the "Device" collection and runs alone.
    /// </summary>
    [Collection("Device")]
    public class LowLevelFrontEndTests
    {
        [Fact]
        public void BringUpReadsTheDeviceAndItsAudioPorts()
        {
            // Index 0 is the first device; indices from DeviceCount upward are refused, as the
            // refusal test shows.
            using var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            lowLevelFrontEnd.StartSession();

            Assert.Equal("SV2SIM000001", lowLevelFrontEnd.DeviceInformation.m_szSerialNumber);
            Assert.Equal(2u, lowLevelFrontEnd.DeviceInformation.m_uiVinCount);
            Assert.Equal(CPUConfiguration.SingleNoInternal, lowLevelFrontEnd.CPUConfiguration);
            // Port indices count per direction: inputs 2 and 3 are analog and input 4 is the
            // microphone, while output 2 is analog and output 1 carries DisplayPort audio.
            Assert.Equal(new[] { 2, 3 }, lowLevelFrontEnd.AnalogAudioInputPortIndices);
            Assert.Equal(4, lowLevelFrontEnd.MicrophoneInputPortIndex);
            Assert.Equal(new[] { 2 }, lowLevelFrontEnd.AnalogAudioOutputPortIndices);
            Assert.Equal(1, lowLevelFrontEnd.DisplayPortAudioPortIndex);
            // The analog inputs' gain ranges are their own (-12..+12 dB), not those of the HDMI inputs.
            Assert.Equal(Tuple.Create(0, 100, -12.0, 12.0), lowLevelFrontEnd.GainRangesByInputPortIndex[2]);
            // Each tuple reads as (lowest level, highest level, lowest dB, highest dB), so the
            // microphone spans 0..40 dB over the same 0..100 level scale.
            Assert.Equal(Tuple.Create(0, 100, 0.0, 40.0), lowLevelFrontEnd.GainRangesByInputPortIndex[4]);
            // 96 kHz is left out of the microphone's formats.
            Assert.Equal(new[] { NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo22050Hz, NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo44100Hz, NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz },
                lowLevelFrontEnd.SupportedMicrophoneCaptureFormats);
            Assert.Equal(NativeMethods.Xmsl_AudioFormat.XmslAudioFormat_16BitStereo48000Hz, lowLevelFrontEnd.PreferredAnalogInputCaptureFormat);

            // GetAwaiter().GetResult() blocks this synchronous test and rethrows the task's own
            // exception instead of an AggregateException.
            var thermometers = lowLevelFrontEnd.RetrieveThermometersAsync().GetAwaiter().GetResult();
            Assert.True(thermometers.Item1.IsSuccess);
            // Item2 is a List, so ConvertAll keeps its order: the chip thermometer comes first,
            // which is the one the range check on index 0 reads.
            Assert.Equal(new[] { SubDeviceType.Sv2Chip, SubDeviceType.Fpga }, thermometers.Item2.ConvertAll(t => t.Type));
            Assert.InRange(thermometers.Item2[0].Temperature, 30.0, 90.0);
        }

        [Fact]
        public async Task InputSignalEventReachesInputSignalChangedAsOneHdmiReport()
        {
            // RunContinuationsAsynchronously keeps the awaiting test code off the event thread
            // that calls TrySetResult.
            var detected = new TaskCompletionSource<InputSignalChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            lowLevelFrontEnd.InputSignalChanged += (sender, e) =>
            {
                // Reports for other inputs are ignored; only HDMI input 0 completes the wait.
                if (e.InputPortIndex == 0)
                {
                    // TrySetResult, not SetResult, because input 0 may be reported more than once
                    // and a second SetResult would throw.
                    detected.TrySetResult(e);
                }
            };
            lowLevelFrontEnd.StartSession();
            // Monitoring starts only after the handler is attached and the session is open, so the
            // first report cannot be missed.
            lowLevelFrontEnd.StartEventsMonitoring();

            // Caps the wait at 10 s; WaitAsync throws TimeoutException if no report for input 0
            // arrives.
            var signal = await detected.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(AVCombination.AudioAndVideo, signal.DetectionPerformed);
            Assert.True(signal.IsVideoSignalPresent);
            Assert.Equal(1920, signal.VideoParameters.Mode.FrameSize.Width);
            Assert.Equal(1080, signal.VideoParameters.Mode.FrameSize.Height);
            Assert.Equal(148500, signal.VideoParameters.PixelClock);
            Assert.True(signal.IsAudioSignalPresent);
            Assert.Equal(48000, signal.AudioParameters.SamplingRate);
            // The parameters pushed by the event must equal those queried afterwards, so both
            // paths report the same signal.
            Assert.Equal(signal.VideoParameters, await lowLevelFrontEnd.GetVideoInputSignalParametersAsync(0));
        }

        [Fact]
        public void PassthroughMonitorIsReadFromItsEdid()
        {
            using var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            lowLevelFrontEnd.StartSession();

            lowLevelFrontEnd.GetPassthroughInformation(0, out bool isCapable, out string model, out string manufacturer, out VideoMode preferredMode);
            // Discards skip the model and mode of port 1; only capability and manufacturer are
            // checked for it.
            lowLevelFrontEnd.GetPassthroughInformation(1, out bool otherIsCapable, out _, out string otherManufacturer, out _);

            Assert.True(isCapable);
            Assert.Equal("Dell Computer Corp.", manufacturer);
            Assert.Equal("SV2 Monitor", model);
            Assert.Equal(1920, preferredMode.FrameSize.Width);
            Assert.Equal(1080, preferredMode.FrameSize.Height);
            Assert.Equal(60, preferredMode.FrameRate.Numerator);
            Assert.False(preferredMode.IsInterlaced);
            Assert.False(otherIsCapable);
            // A port without a passthrough monitor yields an empty manufacturer, not null.
            Assert.Equal(string.Empty, otherManufacturer);
        }

        [Fact]
        public void SessionDataBeforeStartSessionAndUnknownDevicesAreRefused()
        {
            // DeviceCount is one past the last valid index, so it is the smallest index refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LowLevelFrontEnd(LowLevelFrontEnd.DeviceCount));

            using var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            // Session data is unavailable before StartSession, and the exception message names the
            // property that was read.
            var e = Assert.Throws<InvalidOperationException>(() => lowLevelFrontEnd.AnalogAudioInputPortIndices);
            Assert.Contains(nameof(LowLevelFrontEnd.AnalogAudioInputPortIndices), e.Message);
            Assert.Throws<InvalidOperationException>(() => lowLevelFrontEnd.GainRangesByInputPortIndex);
        }

        [Fact]
        public void DisposeEndsTheSessionSoTheDeviceOpensAgain()
        {
            var first = new LowLevelFrontEnd(0);
            first.StartSession();
            first.StartEventsMonitoring();
            // Dispose is called explicitly so the session ends before the second front end opens
            // the same device.
            first.Dispose();

            using var second = new LowLevelFrontEnd(0);
            // This open succeeds only because Dispose ended the first session.
            second.StartSession();
            Assert.NotEqual(IntPtr.Zero, second.SessionHandle);

            // A second start on the open session keeps it and its port data.
            var handle = second.SessionHandle;
            second.StartSession();
            Assert.Equal(handle, second.SessionHandle);
        }

        [Fact]
        public void PowerRecoveryPolicyGoesToTheBoardAndNotSetIsRefused()
        {
            using var lowLevelFrontEnd = new LowLevelFrontEnd(0);
            // Read without StartSession, so the policy is reachable without a session; the value
            // is kept to restore it at the end.
            var initial = lowLevelFrontEnd.GetPowerRecoveryPolicy();

            Assert.True(lowLevelFrontEnd.SetPowerRecoveryPolicy(PowerRecoveryPolicy.AlwaysOn));
            Assert.Equal(PowerRecoveryPolicy.AlwaysOn, lowLevelFrontEnd.GetPowerRecoveryPolicy());
            // NotSet is refused with false and leaves the stored AlwaysOn in place.
            Assert.False(lowLevelFrontEnd.SetPowerRecoveryPolicy(PowerRecoveryPolicy.NotSet));
            Assert.Equal(PowerRecoveryPolicy.AlwaysOn, lowLevelFrontEnd.GetPowerRecoveryPolicy());

            // Puts back the policy read at the start, so the board is left as the test found it.
            lowLevelFrontEnd.SetPowerRecoveryPolicy(initial);
        }
    }
}
