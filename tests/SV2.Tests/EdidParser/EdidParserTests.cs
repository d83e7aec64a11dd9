/*
 * Checks that EDID bytes built by EdidBuilder are decoded into a manufacturer name, a monitor name
 * and detailed timing modes. Some tests use the EdidParser wrapper, which reads the buffer in its
 * constructor and exposes the preferred mode. Others load the same bytes into an Edid object with
 * SetEdidBuffer, then read timings by index. Those tests show the order of timings: the base
 * block's timing comes first, then the timing from a CEA or DisplayID extension.
 */
using EdidParser;
using SV2.Device.Core;
using Xunit;

namespace SV2.Tests.EdidParser
{
    public class EdidParserTests
    {
        [Fact]
        public void MonitorNameVendorAndPreferredModeComeFromBaseBlockWithCeaExtension()
        {
            // Two 128-byte blocks; byte 126 of the base block is set to 1, so the parser must also
            // read the CEA block that follows.
            byte[] edid = EdidBuilder.Concat(
                EdidBuilder.BaseBlock(EdidBuilder.Dtd1080p60(), "DELL TEST", 1),
                EdidBuilder.CeaBlock(EdidBuilder.Dtd(7425, 1280, 370, 720, 30, 110, 40, 5, 5)));

            var parser = new global::EdidParser.EdidParser(edid);

            Assert.True(parser.IsValid);
            // The expected name is looked up from the vendor ID that the builder writes into base
            // bytes 8 and 9.
            Assert.Equal("Dell Computer Corp.", parser.ManufacturerName);
            // The name descriptor stores the text plus a newline, padded with spaces to 13 bytes,
            // so the parser has to strip both to return the bare name.
            Assert.Equal("DELL TEST", parser.ModelName);
            VidParamTimingGeneric mode = parser.PreferredMode;
            Assert.Equal(1920u, mode.GetHorizontalActive());
            Assert.Equal(1080u, mode.GetVerticalActive());
            // The DTD stores the clock in 10 kHz units: 14850 × 10,000 = 148,500,000 Hz.
            Assert.Equal(148500000u, mode.GetPixelClockInHz());
            // Derived from the totals: 148,500,000 / ((1920 + 280) × (1080 + 45)) = 148,500,000 /
            // 2,475,000 = 60.
            Assert.Equal(60u, mode.GetVerticalRateInHz());
            Assert.Equal(88u, mode.GetHorizontalFrontPorch());
            // Back porch is blank minus sync offset minus sync width: 280 − 88 − 44 = 148.
            Assert.Equal(148u, mode.GetHorizontalBackPorch());
            Assert.Equal(4u, mode.GetVerticalFrontPorch());
            // Same rule vertically: 45 − 4 − 5 = 36.
            Assert.Equal(36u, mode.GetVerticalBackPorch());
            // The builder sets the DTD flag byte to 0x1E, which its own comment gives as digital
            // separate sync with positive H and V.
            Assert.True(mode.IsHorizontalPolarityPositive());
            Assert.False(mode.IsInterlaced());
        }

        [Fact]
        public void CeaExtensionAddsItsDetailedTimingAfterTheBaseOne()
        {
            byte[] edid = EdidBuilder.Concat(
                EdidBuilder.BaseBlock(EdidBuilder.Dtd1080p60(), "DELL TEST", 1),
                EdidBuilder.CeaBlock(EdidBuilder.Dtd(7425, 1280, 370, 720, 30, 110, 40, 5, 5)));
            var edidInfo = new Edid();
            Assert.True(edidInfo.SetEdidBuffer(ref edid, (uint)edid.Length));

            // One timing comes from the base block and one from the CEA block.
            Assert.Equal(2u, edidInfo.GetDetailedCount());
            var second = new VidParamTimingGeneric();
            // Index 1 is the CEA block's 1280×720 timing, so extension timings follow the base
            // one.
            Assert.True(edidInfo.GetDetailed(1, second));
            Assert.Equal(1280u, second.GetHorizontalActive());
            Assert.Equal(720u, second.GetVerticalActive());
        }

        [Fact]
        public void VerticalSyncOffsetAndWidthTakeTheirTwoHighBitsAboveTheLowNibble()
        {
            // Front porch 20 and sync 18 need the high bits of byte 11.
            byte[] edid = EdidBuilder.BaseBlock(EdidBuilder.Dtd(14850, 1920, 280, 1080, 45, 88, 44, 20, 18), "WIDE SYNC", 0);

            var mode = new global::EdidParser.EdidParser(edid).PreferredMode;

            // 20 is 0x14: the low nibble 4 sits in byte 10, and the high bits (1) are in bits 3–2
            // of byte 11.
            Assert.Equal(20u, mode.GetVerticalFrontPorch());
            // 18 is 0x12: the low nibble 2 sits in byte 10, and the high bits (1) are in bits 1–0
            // of byte 11.
            Assert.Equal(18u, mode.GetVerticalSync());
            // 45 − 20 − 18 = 7, which only holds if both high bits were read.
            Assert.Equal(7u, mode.GetVerticalBackPorch());
        }

        /// <summary>
        /// Runs once with the tiled-topology block first and once with the timing block first,
        /// inside one DisplayID section. Both orders must give the same results.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisplayIdBlocksAreAllReadWhateverTheirOrder(bool topologyFirst)
        {
            byte[] timing = EdidBuilder.DisplayIdType1Timing(14850, 1920, 280, 88, 44, 1080, 45, 4, 5);
            byte[] topology = EdidBuilder.DisplayIdTiledTopology(1920, 1080);
            byte[] edid = EdidBuilder.Concat(
                EdidBuilder.BaseBlock(EdidBuilder.Dtd1080p60(), "TILED", 1),
                topologyFirst ? EdidBuilder.DisplayIdBlock(topology, timing) : EdidBuilder.DisplayIdBlock(timing, topology));
            var edidInfo = new Edid();
            Assert.True(edidInfo.SetEdidBuffer(ref edid, (uint)edid.Length));

            Assert.True(edidInfo.IsDisplayPartOfTiledTopology());
            Assert.Equal(2u, edidInfo.GetDetailedCount());
            var fromDisplayId = new VidParamTimingGeneric();
            Assert.True(edidInfo.GetDetailed(1, fromDisplayId));
            Assert.Equal(1920u, fromDisplayId.GetHorizontalActive());
            // 280 − 88 − 44 = 148; this only holds if each stored minus-one value was restored.
            Assert.Equal(148u, fromDisplayId.GetHorizontalBackPorch());
        }
    }
}
