/*
 * Builds a default Pipeline of capture, processing, encoding and streaming modules from the
 * device's input and output descriptions and its front-end capabilities. The local IP address, or
 * a random dotted address when none is found, supplies two parts that go into each RTSP streamer's
 * multicast addresses. Each input that supports audio and video gets a full wired chain: its video
 * and audio captures feed their processor sources, which feed the AV processor, then the encoder
 * and the streamer. Analog audio inputs, the microphone and analog audio outputs are added as
 * modules without connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AppShared;
using SV2.Types;
using Encoder = SV2.Types.Encoder;
using Utilities.Device.Core;
using Utilities.Internal.Shared;

namespace SV2.Device.Interface
{
	internal static class DefaultFlexiblePipeline
	{
		private static readonly LoggerExt Log =
			new LoggerExt(
				NLog.LogManager.GetCurrentClassLogger(),
				"C:\\Jenkins\\jenkinssv2\\workspace\\SV2-4.17.00\\SV2_Build-W_Garvevik_AppLayer-dotnet-core-builduser-test\\SV2.Device.Interface\\Pipeline\\DefaultFlexiblePipeline.cs");

		public static Pipeline Create(
			InputInformation[] inputInformations,
			OutputInformation[] outputInformations,
			LowLevelFrontEnd lowLevelFrontEnd)
		{
			string ipAddress = IPAddressHelper.LocalIP?.ToString();

			if (ipAddress == null)
			{
				// assign a random IP address when no local address is available
				DateTime now = DateTime.Now;
				Random random = new Random(now.Millisecond);

				string localIp = string.Empty;
				for (int i = 0; i < 4; ++i)
				{
					// Next(254) returns 0 to 253, so adding one keeps each octet between 1 and
					// 254.
					localIp += (random.Next(254) + 1).ToString();
					if (i < 3)
						localIp += ".";
				}

				ipAddress = localIp;
			}

			var pipeline = new Pipeline();

			foreach (var inputInformation in inputInformations.Where(i => i.AVSupport.HasFlag(AVCombination.AudioAndVideo)))
			{
				var portIndex = inputInformation.PortIndex;

				var videoCapture = new VideoCapture
				{
					PortIndex = portIndex
				};
				videoCapture.Settings.UserAction = UserAction.Start;

				var audioCapture = new AudioCapture
				{
					PortIndex = portIndex
				};
				audioCapture.Settings.UserAction = UserAction.Start;

				var videoProcessorSource = new VideoProcessorSource();
				videoProcessorSource.Settings.SynchronizationGroupID = 0;

				var audioProcessorSource = new AudioProcessorSource();

				var avProcessor = new AVProcessor();

				var encoder = new Encoder();

				var videoStreamer = new Streamer<RTSPSettings> ();
				// Each port gets its own block of six ports, so port index 2 gets base port 15012
				// and path suffix "S3".
				videoStreamer.Settings.BasePort = 15000 + (portIndex * 6);
				videoStreamer.Settings.PathSuffix = "S" + (portIndex + 1);
				ushort[] bytes = new ushort[8];
				string ip32 = "20";
				string ip10 = "10";
				// When the address parses as IPv6, its first two values, cast to byte, replace the
				// defaults. Otherwise the third and fourth parts of a dotted IPv4 address are
				// used, and "20" and "10" stay if the split does not give four parts.
				if (IPAddressStringHelper.TryGetIPv6AddressBytes(ipAddress, bytes))
				{
					ip32 = ((byte)bytes[1]).ToString();
					ip10 = ((byte)bytes[0]).ToString();
				}
				else
				{
					var split = ipAddress.Split('.');
					if (split.Length == 4)
					{
						ip32 = split[2];
						ip10 = split[3];
					}
				}
				videoStreamer.Settings.MulticastAddress = $"239.{portIndex}.{ip32}.{ip10}";
				videoStreamer.Settings.IPv6MulticastAddress = $"ff05::{portIndex}:{ip32}:{ip10}";
				videoStreamer.Settings.FriendlyName = $"RTSP, on port {videoStreamer.Settings.BasePort}";

				pipeline.Modules.AddRange(new List<IModule>
				{
					videoCapture,
					audioCapture,
					videoProcessorSource,
					audioProcessorSource,
					avProcessor,
					encoder,
					videoStreamer
				});

				// The video and audio branches join at the AV processor, which is the only module
				// connected to the encoder.
				pipeline.Connect(videoCapture, videoProcessorSource);
				pipeline.Connect(videoProcessorSource, avProcessor);
				pipeline.Connect(audioCapture, audioProcessorSource);
				pipeline.Connect(audioProcessorSource, avProcessor);
				pipeline.Connect(avProcessor, encoder);
				pipeline.Connect(encoder, videoStreamer);
			}

			foreach (var analogAudioInputPortIndex in lowLevelFrontEnd.AnalogAudioInputPortIndices)
			{
				var analogAudioCapture = new AnalogAudioCapture
				{
					PortIndex = analogAudioInputPortIndex
				};

				pipeline.Modules.Add(analogAudioCapture);
			}

			if (lowLevelFrontEnd.HasMicrophoneInput)
			{
				var microphoneCapture = new MicrophoneCapture
				{
					PortIndex = lowLevelFrontEnd.MicrophoneInputPortIndex,
					Settings =
					{
						SamplingFormat =
							lowLevelFrontEnd.SupportedMicrophoneCaptureFormats?[0].ToManaged() ??
							AudioSamplingFormat.Unknown
					}
				};

				pipeline.Modules.Add(microphoneCapture);
			}

			var index = 0;
			// Only outputs whose audio type is analog get an output module.
			foreach (var outputInformation in outputInformations.Where(info =>
				info.AudioOutputType == AudioSignalType.Analog))
			{
				var analogAudioOutput = new AnalogAudioOutput
				{
					PortIndex = outputInformation.PortIndex
				};

				pipeline.Modules.Add(analogAudioOutput);
				++index;
			}

			return pipeline;
		}
	}
}
