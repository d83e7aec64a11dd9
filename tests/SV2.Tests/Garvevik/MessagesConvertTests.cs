/*
 * Round-trips upload and settings responses through ContextDataProtobufTests.RoundTrip. It checks
 * that a list of results keeps each entry's subtype and detail fields. It also checks that decoder
 * settings keep their type and their map keyed by stream ID.
 */
using Garvevik.Types;
using Garvevik.WebServiceModel;
using Xunit;

namespace SV2.Tests.Garvevik
{
    public class MessagesConvertTests
    {
        [Fact]
        public void UploadResultsCrossTheWireWithTheirSubtypesAndDetails()
        {
            var response = new EndFileUploadResponse();
            response.Results.Add(new DeviceResult("SN1", ResultValue.Success, ResultSource.Encoder));
            // The second result is a low-level stream failure with an error code cast from 3 and a
            // text detail.
            response.Results.Add(new LowLevelStreamResult("SN1", (LowLevelErrorCode)3, ResultSource.Encoder, DecodeStreamId.Stream1, "no space"));

            var copy = ContextDataProtobufTests.RoundTrip(response).Results;

            Assert.Equal(2, copy.Count);
            // A single failed entry is enough to make the collection not a complete success.
            Assert.False(copy.IsCompleteSuccess());
            // The failure was added last, so the list must keep its order through the round trip.
            var failure = Assert.IsType<LowLevelStreamResult>(System.Linq.Enumerable.Last(copy));
            Assert.Equal((LowLevelErrorCode)3, failure.Error);
            Assert.Equal("no space", failure.Details);
            Assert.Equal("SN1", failure.SerialNumber);
        }

        [Fact]
        public void DefaultSettingsOfADecoderKeepTheirTypeAndStreamsByStreamId()
        {
            var settings = new DecoderSettingsData { FriendlyName = "Decoder", EnableFailsafe = true };
            // An entry holding default stream data still has to come back under its key.
            settings.StreamDataByStreamId[DecodeStreamId.Stream1] = new DecodeStreamData();
            var response = new GetDeviceSettingsRequestResponse
            {
                Settings = settings,
                Result = new Result(ResultValue.Success, ResultSource.Uninitialized),
            };

            var copy = ContextDataProtobufTests.RoundTrip(response);

            var copySettings = Assert.IsType<DecoderSettingsData>(copy.Settings);
            Assert.Equal(settings, copySettings);
            Assert.True(copySettings.StreamDataByStreamId.ContainsKey(DecodeStreamId.Stream1));
            // Result is used as a bool here; a Success value must convert to true after the round
            // trip.
            Assert.True(copy.Result);
        }
    }
}
