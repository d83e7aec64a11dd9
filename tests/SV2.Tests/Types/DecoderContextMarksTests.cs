/*
 * Checks that UpdateFromAndFillResponse uses marks to answer only what changed. A caller passes
 * the mark map from its last response back in. The unit then leaves out generic information that
 * is unchanged and sends it again once an interface address changes.
 */
using EthernetInterfaceInformation = SV2.Types.EthernetInterfaceInformation;
using SV2.Types.Decoder;
using SV2.Types.Decoder.ContextDetails;
using SV2.Types.Decoder.Extensions;
using Xunit;

namespace SV2.Tests.Types
{
    public class DecoderContextMarksTests
    {
        /// <summary>
        /// Builds a context as a unit would report it, with only the first Ethernet interface's
        /// IPv4 address set.
        /// </summary>
        private static Context Read(string ipv4Address) => new Context
        {
            Info = new Information { GenericInformation = new GenericInformation { EthernetInterface1 = new EthernetInterfaceInformation { Ipv4Address = ipv4Address } } },
        };

        [Fact]
        public void UnitAnswersAnUnchangedInterfaceOnceAndAChangedOneAgain()
        {
            // The cache starts with a boot mark and empty information, so the first report counts
            // as new.
            var cache = new Context { MarkMap = new MarkMap { { MarkMap.GeneralBootKey, 1 } }, Info = new Information() };

            var first = cache.UpdateFromAndFillResponse(Read("127.0.0.2"), new MarkMap());
            // Passing back the marks from the first response says the caller already has that
            // state; the unchanged address is then left out.
            var again = cache.UpdateFromAndFillResponse(Read("127.0.0.2"), first.MarkMap);
            var moved = cache.UpdateFromAndFillResponse(Read("127.0.0.9"), again.MarkMap);

            Assert.NotNull(first.Info.GenericInformation);
            Assert.Null(again.Info?.GenericInformation);
            // Nothing changed, so the marks handed back match the previous ones.
            Assert.Equal(first.MarkMap, again.MarkMap);
            Assert.Equal("127.0.0.9", moved.Info.GenericInformation.EthernetInterface1.Ipv4Address);
        }
    }
}
