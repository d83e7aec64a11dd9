/*
 * Builds contexts and settings to check the value equality that decides whether a context counts
 * as changed. Contexts go through a protobuf round trip first, so they are compared as separate
 * object graphs.
 */
using Garvevik.Types;
using Garvevik.WebServiceModel;
using Xunit;

namespace SV2.Tests.Garvevik
{
    /// <summary>
    /// The monitor drops a context equal to the last one: equality must hold for an unchanged
    /// context read again and fail for one that changed.
    /// </summary>
    public class ContextEqualityTests
    {
        [Fact]
        public void ContextReadAgainWithItsResultIsEqualAndOneWithAnotherResultIsNot()
        {
            // Each call builds and deserializes a fresh context, so the first assertion compares
            // two distinct objects by value. The only thing that can differ between calls is the
            // result value.
            ContextData Read(ResultValue value) => ContextDataProtobufTests.RoundTrip(new ContextRequestResponse
            {
                ContextData = new ContextData { Info = new EncoderInfoData { SerialNumber = "SN1", Result = new DeviceResult("SN1", value, ResultSource.Encoder) } },
            }).ContextData;

            Assert.Equal(Read(ResultValue.Success), Read(ResultValue.Success));
            Assert.NotEqual(Read(ResultValue.Success), Read(ResultValue.Failure));
        }

        [Fact]
        public void MapsWithAnExtraEntryOnEitherSideAreNotEqual()
        {
            var settings = new DeviceSettingsData { FriendlyName = "Room" };
            // DeepClone gives a separate copy, so the entry added to it leaves the original map
            // unchanged.
            var more = (DeviceSettingsData)settings.DeepClone();
            more.AllNetworkData["eth1"] = new NetworkConfigData { AdapterName = "eth1" };
            var info = new DeviceInfoData { SerialNumber = "SN1" };
            var moreInfo = (DeviceInfoData)info.DeepClone();
            moreInfo.NetworkStatusByPort[(NetworkPort)1] = new NetworkStatus(true, 1000, NetworkDuplex.Unknown);

            // Both orders are asserted, so an extra key on either side must make the maps unequal.
            Assert.NotEqual(settings, more);
            Assert.NotEqual(more, settings);
            Assert.NotEqual(info, moreInfo);
            Assert.NotEqual(moreInfo, info);
        }
    }
}
