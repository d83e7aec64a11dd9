/*
 * Checks how a ResultCollection sums up its results. This covers success and failure checks,
 * filtering by outer and inner source, and the empty case. It also covers the two ResultHelper
 * methods that wrap a low-level result under an outer source.
 */
using System.Linq;
using Garvevik.Types;
using Xunit;

namespace SV2.Tests.Garvevik
{
    public class ResultCollectionTests
    {
        [Fact]
        public void MixOfSuccessAndNestedLowLevelFailureIsNeitherCompleteSuccessNorTotalFailure()
        {
            var lowLevel = new LowLevelResult("SN1", (LowLevelErrorCode)5, ResultSource.Encoder);
            // The wrapper takes Reboot as its outer source and keeps the low-level result as its
            // inner one; its value becomes Error.
            var nested = ResultHelper.NestInDeviceResult(lowLevel, ResultSource.Reboot);
            var results = new ResultCollection(new DeviceResult("SN1", ResultValue.Success, ResultSource.Encoder));
            results.Add(nested);

            Assert.Equal(ResultValue.Error, nested.Value);
            Assert.Same(lowLevel, nested.InnerResult);
            Assert.True(results.IsSuccessPresent());
            Assert.True(results.IsFailurePresent());
            Assert.False(results.IsCompleteSuccess());
            Assert.False(results.IsTotalFailure());
            // Filter takes an outer and an inner source. Only the nested result has outer Reboot
            // and inner Encoder, so it is the single match; no entry matches Encoder twice.
            Assert.Same(nested, results.Filter(ResultSource.Reboot, ResultSource.Encoder).Single());
            Assert.Empty(results.Filter(ResultSource.Encoder, ResultSource.Encoder));
            // Removing the nested failure leaves only the success, so what remains is a complete
            // success.
            Assert.True(results.FilterOut(ResultSource.Reboot, ResultSource.Encoder).IsCompleteSuccess());
        }

        [Fact]
        public void EmptyCollectionCountsAsSuccessAndAsTotalFailure()
        {
            // An empty collection meets both "all succeeded" and "all failed", as the next
            // assertions show, but has no failure present.
            var results = new ResultCollection();

            Assert.True(results.IsSuccessPresent());
            Assert.True(results.IsCompleteSuccess());
            Assert.True(results.IsTotalFailure());
            Assert.False(results.IsFailurePresent());
            Assert.Equal("No result", results.ToString());
        }

        [Fact]
        public void NestingALowLevelResultKeepsItsErrorUnderTheOuterSource()
        {
            var inner = new LowLevelResult("SN1", (LowLevelErrorCode)2, ResultSource.Encoder);

            // Unlike NestInDeviceResult, this keeps a LowLevelResult. The inner error code is
            // kept, the value becomes Failure and the source becomes Reboot.
            var outer = ResultHelper.NestInLowLevelResult(inner, ResultSource.Reboot);

            Assert.Equal(inner.Error, outer.Error);
            Assert.Equal(ResultValue.Failure, outer.Value);
            Assert.Equal(ResultSource.Reboot, outer.Source);
            Assert.Equal("SN1", outer.SerialNumber);
            // The implicit bool conversion of a Failure result gives false.
            Assert.False(outer);
        }
    }
}
