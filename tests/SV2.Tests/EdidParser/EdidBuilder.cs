namespace SV2.Tests.EdidParser
{
    /// <summary>
    /// Builds EDID blocks byte by byte for the tests: a base block with one detailed timing and a
    /// monitor-name descriptor, a CEA-861 extension, a DisplayID extension.
    /// </summary>
    internal static class EdidBuilder
    {
        /// <summary>18-byte detailed timing descriptor (EDID 1.3 layout).</summary>
        public static byte[] Dtd(int pixelClock10kHz, int hActive, int hBlank, int vActive, int vBlank,
            int hSyncOffset, int hSyncWidth, int vSyncOffset, int vSyncWidth)
        {
            return new byte[]
            {
                (byte)pixelClock10kHz, (byte)(pixelClock10kHz >> 8),
                (byte)hActive, (byte)hBlank, (byte)(((hActive >> 8) << 4) | (hBlank >> 8)),
                (byte)vActive, (byte)vBlank, (byte)(((vActive >> 8) << 4) | (vBlank >> 8)),
                (byte)hSyncOffset, (byte)hSyncWidth,
                (byte)(((vSyncOffset & 0xF) << 4) | (vSyncWidth & 0xF)),
                (byte)(((hSyncOffset >> 8) << 6) | ((hSyncWidth >> 8) << 4) | ((vSyncOffset >> 4) << 2) | (vSyncWidth >> 4)),
                0x35, 0x1E, 0x21, 0, 0,
                0x1E // digital separate sync, positive H and V
            };
        }

        public static byte[] Dtd1080p60() => Dtd(14850, 1920, 280, 1080, 45, 88, 44, 4, 5);

        public static byte[] BaseBlock(byte[] dtd, string monitorName, int extensionCount)
        {
            byte[] b = new byte[128];
            new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }.CopyTo(b, 0);
            // "DEL": 5-bit letters D=4, E=5, L=12, big endian.
            b[8] = 0x10; b[9] = 0xAC;
            b[10] = 0x34; b[11] = 0x12;
            b[16] = 1; b[17] = 30;
            b[18] = 1; b[19] = 3;
            b[20] = 0x80;
            b[21] = 53; b[22] = 30; b[23] = 120; b[24] = 0x0A;
            for (int i = 38; i < 54; i++) b[i] = 1;
            dtd.CopyTo(b, 54);
            byte[] name = new byte[18];
            name[3] = 0xFC;
            byte[] text = System.Text.Encoding.ASCII.GetBytes((monitorName + "\n").PadRight(13, ' '));
            Array.Copy(text, 0, name, 5, 13);
            name.CopyTo(b, 72);
            b[93] = 0x10;
            b[111] = 0x10;
            b[126] = (byte)extensionCount;
            return Checksum(b, 127);
        }

        /// <summary>CEA-861 revision 3 block with one video data block (VIC 16) and one DTD.</summary>
        public static byte[] CeaBlock(byte[] dtd)
        {
            byte[] b = new byte[128];
            b[0] = 0x02; b[1] = 3; b[2] = 6; b[3] = 0x01;
            b[4] = (2 << 5) | 1; b[5] = 0x80 | 16;
            dtd.CopyTo(b, 6);
            return Checksum(b, 127);
        }

        /// <summary>DisplayID 1.2 block holding the given data blocks one after another.</summary>
        public static byte[] DisplayIdBlock(params byte[][] dataBlocks)
        {
            byte[] b = new byte[128];
            b[0] = 0x70; b[1] = 0x12; b[3] = 0; b[4] = 0;
            int offset = 5;
            foreach (byte[] block in dataBlocks)
            {
                block.CopyTo(b, offset);
                offset += block.Length;
            }
            b[2] = (byte)(offset - 5);
            // Section checksum over bytes 1 .. length + 5, then the block checksum.
            int sum = 0;
            for (int i = 1; i < offset; i++) sum += b[i];
            b[offset] = (byte)(256 - sum % 256);
            return Checksum(b, 127);
        }

        /// <summary>Type I detailed timing data block (tag 3) with one 20-byte descriptor.</summary>
        public static byte[] DisplayIdType1Timing(int pixelClock10kHz, int hActive, int hBlank, int hSyncOffset, int hSyncWidth,
            int vActive, int vBlank, int vSyncOffset, int vSyncWidth)
        {
            byte[] d = new byte[23];
            d[0] = 3; d[1] = 0; d[2] = 20;
            int clock = pixelClock10kHz - 1;
            d[3] = (byte)clock; d[4] = (byte)(clock >> 8); d[5] = (byte)(clock >> 16);
            d[6] = 0x80;
            WriteUInt16(d, 7, hActive - 1); WriteUInt16(d, 9, hBlank - 1);
            WriteUInt16(d, 11, (hSyncOffset - 1) | 0x8000); WriteUInt16(d, 13, hSyncWidth - 1);
            WriteUInt16(d, 15, vActive - 1); WriteUInt16(d, 17, vBlank - 1);
            WriteUInt16(d, 19, (vSyncOffset - 1) | 0x8000); WriteUInt16(d, 21, vSyncWidth - 1);
            return d;
        }

        /// <summary>Tiled display topology data block (tag 0x12, 22-byte payload): 2x1 tiles of the given size.</summary>
        public static byte[] DisplayIdTiledTopology(int tileWidth, int tileHeight)
        {
            byte[] d = new byte[25];
            d[0] = 0x12; d[1] = 0; d[2] = 22;
            d[3] = 0x80;
            d[4] = 0x10;
            WriteUInt16(d, 7, tileWidth - 1); WriteUInt16(d, 9, tileHeight - 1);
            return d;
        }

        public static byte[] Concat(params byte[][] blocks) => blocks.SelectMany(x => x).ToArray();

        private static void WriteUInt16(byte[] d, int offset, int value)
        {
            d[offset] = (byte)value;
            d[offset + 1] = (byte)(value >> 8);
        }

        private static byte[] Checksum(byte[] b, int at)
        {
            int sum = 0;
            for (int i = 0; i < at; i++) sum += b[i];
            b[at] = (byte)(256 - sum % 256);
            return b;
        }
    }
}
