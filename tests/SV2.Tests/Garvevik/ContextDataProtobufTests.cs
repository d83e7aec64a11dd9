/*
 * Sends web-service messages through a protobuf-net round trip. It checks that subtypes held in
 * base-typed fields, map entries and value equality survive it. RoundTrip is also used by the
 * other test classes in this folder, so their checks run on deserialized copies.
 */
using System.IO;
using Garvevik.Types;
using Garvevik.WebServiceModel;
using ProtoBuf;
using Xunit;

namespace SV2.Tests.Garvevik
{
    public class ContextDataProtobufTests
    {
        /// <summary>
        /// Works wholly in memory. The position is reset to 0 after Serialize, because the stream
        /// is left at its end and Deserialize would otherwise start reading there.
        /// </summary>
        internal static T RoundTrip<T>(T value)
        {
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, value);
            stream.Position = 0;
            return Serializer.Deserialize<T>(stream);
        }

        [Fact]
        public void EncoderContextKeepsItsDerivedInfoSettingsAndStatistics()
        {
            // Info is filled with an EncoderInfoData, so the copy must come back as that subtype
            // and not as its base.
            var info = new EncoderInfoData { FirmwareRevision = "2.1", SerialNumber = "SN42", HdmiInVideoPresent = true, StreamAddress = "rtsp://127.0.0.1/live" };
            info.HdmiInVideoMode.FrameSize = new Size { Width = 1920, Height = 1080 };
            info.HdmiInVideoMode.FrameRate = 59.94;
            // The map key is an enum value cast from 1; the entry must come back under the same
            // key.
            info.NetworkStatusByPort[(NetworkPort)1] = new NetworkStatus(true, 1000, NetworkDuplex.Unknown);
            var settings = new EncoderSettingsData { FriendlyName = "Room 1" };
            settings.Recording.BaseName = "lecture";
            settings.Recording.DelayedStartTime = new SystemTime(new System.DateTime(2024, 5, 6, 7, 8, 9, 10));
            var context = new ContextData
            {
                Info = info,
                Settings = settings,
                Statistics = new DeviceStatistics[] { new EncoderStatistics { CpuUsage = 12.5f, Mark = 7 }, new DecoderStatistics { Mark = 8 } },
            };
            context.General.SettingsMark = 5;
            context.General.Time = new SystemTime(new System.DateTime(2024, 1, 2, 3, 4, 5));

            var copy = RoundTrip(new ContextRequestResponse { ContextData = context }).ContextData;

            var copyInfo = Assert.IsType<EncoderInfoData>(copy.Info);
            // DeviceType is never assigned in this test, so the Encoder value has to come from the
            // EncoderInfoData type itself.
            Assert.Equal(DeviceType.Encoder, copyInfo.DeviceType);
            Assert.Equal("SN42", copyInfo.SerialNumber);
            Assert.Equal(info.HdmiInVideoMode, copyInfo.HdmiInVideoMode);
            Assert.Equal(1000, copyInfo.NetworkStatusByPort[(NetworkPort)1].Speed);
            Assert.IsType<EncoderSettingsData>(copy.Settings);
            Assert.Equal(context.Settings, copy.Settings);
            // The array mixes encoder and decoder statistics, so each element must keep its own
            // subtype and its place in the array.
            Assert.IsType<EncoderStatistics>(copy.Statistics[0]);
            Assert.IsType<DecoderStatistics>(copy.Statistics[1]);
            Assert.Equal(context.Statistics, copy.Statistics);
            Assert.Equal(context.General, copy.General);
        }

        [Fact]
        public void InfosThatDifferOnlyInDeviceTypeAreNotEqual()
        {
            var encoder = new DeviceInfoData { DeviceType = DeviceType.Encoder, SerialNumber = "SN1" };
            var decoder = new DeviceInfoData { DeviceType = DeviceType.Decoder, SerialNumber = "SN1" };

            // Only DeviceType differs, so equality of ContextData must compare that field through
            // Info.
            Assert.NotEqual(new ContextData { Info = encoder }, new ContextData { Info = decoder });
        }
    }
}
