/*
 * Verifies that two responses with identical Status, Version and ID compare equal and hash alike.
 */
using SV2.WebServiceModel;
using Xunit;

namespace SV2.Tests.WebServiceModel
{
    public class ProviderUpdateInfoResponseTests
    {
        [Fact]
        public void EqualResponsesHashAlike()
        {
            var a = new ProviderUpdateInfoResponse { Status = "Ready", Version = "1.2", ID = 7 };
            var b = new ProviderUpdateInfoResponse { Status = "Ready", Version = "1.2", ID = 7 };

            Assert.Equal(a, b);
            // Hash-based collections need equal objects to share a hash code.
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
        }
    }
}
