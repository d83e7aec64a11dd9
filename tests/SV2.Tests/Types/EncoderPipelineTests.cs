/*
 * Builds an encoder pipeline by hand and checks it with Validate. The pipeline has video and audio
 * capture feeding processor sources, a processor, an encoder and an RTSP streamer. Each rule test
 * breaks one thing in a valid pipeline and expects that rule among the violations. Other tests
 * cover Connect and Disconnect, and freezing for JSON. Freezing swaps module links for markers; a
 * frozen pipeline cannot be validated until it is unfrozen.
 */
using System;
using System.Linq;
using ServiceStack;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Types
{
    public class EncoderPipelineTests
    {
        // Capture -> processor sources -> processor -> encoder -> RTSP streamer, as the device's
        // factory-default pipeline is joined.
        private static Pipeline Build()
        {
            // Modules go into the Modules list before Connect links them; the list and the links
            // have to agree for validation to pass.
            var pipeline = new Pipeline();
            var videoCapture = new VideoCapture();
            var audioCapture = new AudioCapture();
            var videoSource = new VideoProcessorSource();
            var audioSource = new AudioProcessorSource();
            var processor = new AVProcessor();
            var encoder = new Encoder();
            var streamer = new Streamer<RTSPSettings>();
            pipeline.Modules.AddRange(new IModule[] { videoCapture, audioCapture, videoSource, audioSource, processor, encoder, streamer });
            pipeline.Connect(videoCapture, videoSource);
            pipeline.Connect(videoSource, processor);
            pipeline.Connect(audioCapture, audioSource);
            pipeline.Connect(audioSource, processor);
            pipeline.Connect(processor, encoder);
            pipeline.Connect(encoder, streamer);
            return pipeline;
        }

        /// <summary>
        /// Returns the first module of that type; each type used with it appears once in the built
        /// pipeline unless a test adds another.
        /// </summary>
        private static T Module<T>(Pipeline pipeline) => pipeline.Modules.OfType<T>().First();

        [Fact]
        public void JoinedPipelineIsValid()
        {
            // The argument is the HDCP flag, which the NotHDCPCompatible case sets to true; an
            // empty list means no rule is broken.
            Assert.Empty(Build().Validate(false));
        }

        /// <summary>
        /// Each case breaks one rule. The assertion only asks for that rule to be present, since
        /// one change may break other rules as well.
        /// </summary>
        [Theory]
        [InlineData(PipelineRule.UniqueModuleID)]
        [InlineData(PipelineRule.UniqueCapturePort)]
        [InlineData(PipelineRule.AllModulesReferenced)]
        [InlineData(PipelineRule.NeedsRecorderOrStreamer)]
        [InlineData(PipelineRule.VideoCapturePixelFormatAllowed)]
        [InlineData(PipelineRule.IFrameIntervalTooHighForFmp4Option)]
        [InlineData(PipelineRule.NotHDCPCompatible)]
        public void EachBrokenRuleIsReported(PipelineRule rule)
        {
            var pipeline = Build();
            var encoder = Module<Encoder>(pipeline);
            var hdcp = false;
            switch (rule)
            {
                case PipelineRule.UniqueModuleID:
                    // Two modules with the same ID.
                    Module<AudioCapture>(pipeline).ModuleID = Module<VideoCapture>(pipeline).ModuleID;
                    break;
                case PipelineRule.UniqueCapturePort:
                    // A second video capture on the same port. It is also left unlinked, which is
                    // one reason the test uses Contains.
                    pipeline.Modules.Add(new VideoCapture { PortIndex = Module<VideoCapture>(pipeline).PortIndex });
                    break;
                case PipelineRule.AllModulesReferenced:
                    // Removed from the list only, so the encoder still links to a module the
                    // pipeline no longer lists.
                    pipeline.Modules.Remove(Module<Streamer<RTSPSettings>>(pipeline));
                    break;
                case PipelineRule.NeedsRecorderOrStreamer:
                    // Unlinking before removing leaves only one fault: no recorder or streamer
                    // after the encoder.
                    pipeline.DisconnectAndRemove(Module<Streamer<RTSPSettings>>(pipeline));
                    break;
                case PipelineRule.VideoCapturePixelFormatAllowed:
                    // YUV400_8bits must be among the pixel formats that validation rejects for
                    // video capture.
                    Module<VideoCapture>(pipeline).Settings.PixelFormat = PixelFormat.YUV400_8bits;
                    break;
                case PipelineRule.IFrameIntervalTooHighForFmp4Option:
                    var recorder = new Recorder();
                    recorder.Settings.Fmp4Requested = true;
                    // A linked recorder asks for fMP4, and an I-frame interval of 181 must be
                    // reported as too high for that option.
                    encoder.Settings.Video.GOP.IFrameInterval = 181;
                    pipeline.Modules.Add(recorder);
                    pipeline.Connect(encoder, recorder);
                    break;
                case PipelineRule.NotHDCPCompatible:
                    var rtmp = new Streamer<RTMPSettings>();
                    pipeline.Modules.Add(rtmp);
                    pipeline.Connect(encoder, rtmp);
                    // Validation runs with the HDCP flag on, and the rule must be reported once an
                    // RTMP streamer is linked to the encoder.
                    hdcp = true;
                    break;
            }

            var violations = pipeline.Validate(hdcp);

            Assert.Contains(violations, p => p.Rule == rule);
        }

        [Fact]
        public void ConnectFollowsCanConnectAndDisconnectUnlinksBothEnds()
        {
            var pipeline = Build();
            var processor = Module<AVProcessor>(pipeline);
            var encoder = Module<Encoder>(pipeline);
            var streamer = Module<Streamer<RTSPSettings>>(pipeline);

            // A capture only feeds processor sources, a streamer has no output, and a source
            // already linked to its processor takes no second output.
            Assert.Throws<ArgumentException>(() => pipeline.Connect(Module<VideoCapture>(pipeline), encoder));
            Assert.Throws<ArgumentException>(() => pipeline.Connect(streamer, encoder));
            Assert.Throws<InvalidOperationException>(() => pipeline.Connect(Module<VideoProcessorSource>(pipeline), processor));

            // Disconnect must clear both ends: the streamer's input and the encoder's output list.
            pipeline.Disconnect(encoder, streamer);

            Assert.Null(streamer.In);
            Assert.Empty(encoder.Outs);
            // Disconnecting a pair that is no longer linked throws rather than doing nothing.
            Assert.Throws<InvalidOperationException>(() => pipeline.Disconnect(encoder, streamer));
        }

        [Fact]
        public void FrozenPipelineSurvivesJsonAndThawsToTheSameLinks()
        {
            var pipeline = Build();
            // The freeze is done on a clone, so the live original can be compared with the thawed
            // result below.
            var frozen = (Pipeline)pipeline.DeepClone();
            // Freezing replaces linked module references with ModuleMarker entries that hold the
            // linked module's type name.
            frozen.FreezeForSerialization();

            // Serialized to JSON and back with ServiceStack; the markers and the frozen flag must
            // survive.
            var back = frozen.ToJson().FromJson<Pipeline>();
            // A copy of a frozen pipeline keeps the linked modules' type names.
            var copy = (Pipeline)frozen.DeepClone();
            Assert.Equal(nameof(AVProcessor), ((ModuleMarker)Module<Encoder>(copy).In).ModuleType);

            Assert.True(back.IsFrozen);
            Assert.IsType<ModuleMarker>(Module<Encoder>(back).In);
            // Assert.Throws needs this exact type: validating a pipeline that still holds markers
            // fails with a plain Exception.
            Assert.Throws<Exception>(() => back.Validate(false));
            // Unfreezing turns each marker back into the matching module instance from the
            // pipeline's own list.
            back.UnfreezeFromSerialization();
            Assert.Equal(pipeline, back);
            // The links point at the same instances that are in back.Modules, not at copies.
            Assert.Same(Module<AVProcessor>(back), Module<Encoder>(back).In);
            Assert.Same(Module<Streamer<RTSPSettings>>(back), Module<Encoder>(back).Outs.Single());
            Assert.Empty(back.Validate(false));
        }
    }
}
