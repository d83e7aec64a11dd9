/*
 * Parses a DisplayID extension block of an EDID and exposes its detailed timings and tiled-display
 * topology through the EDIDExtBlock overrides. IsSupported checks the raw buffer first. The
 * constructor then copies the buffer, walks the chain of 3-byte data-block headers starting at
 * offset 5, and stores the headers of Type I, Type II and tiled-topology blocks in a dictionary
 * keyed by tag. ExtractDetailedTimings finds each stored header's position in the copy and casts
 * its payload into lists of raw timing structs. GetDetailed converts one raw entry on demand, and
 * the topology getters read bytes of the first stored topology block. When the constructor returns
 * before ExtractDetailedTimings, the timing lists stay empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace EdidParser
{
    /// <summary>
    /// Holds a private copy of the extension bytes plus the headers and raw timings derived from
    /// it. Nothing in this class changes them after the constructor, apart from GetDetailed writing
    /// a converted entry back to the same slot.
    /// </summary>
    public class EdidExtBlockDisplayID : EDIDExtBlock
    {
        /// <summary>
        /// Three-byte header in front of every data block: the tag in byte 0, the revision and a
        /// reserved field sharing byte 1, and the payload length in byte 2. The length does not
        /// include these 3 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 3)]
        private struct SDataBlockHeader
        {
            /// <summary>
            /// Several fields share an offset so that each property can mask its own bit range out
            /// of the same raw byte.
            /// </summary>
            [FieldOffset(0)] private byte uiTag;
            [FieldOffset(1)] private byte uiRevision;
            [FieldOffset(1)] private byte uiReserved;
            [FieldOffset(2)] private byte uiLength;

            public byte UiTag => uiTag;
            /// <summary>
            /// The revision is the low 3 bits of byte 1, while the reserved value is bits 3-7 of
            /// the same byte. For example, byte 1 = 0x09 gives revision 1 and reserved 1.
            /// </summary>
            public byte UiRevision => (byte)(uiRevision & 7);
            public byte UiReserved => (byte)((uiReserved & 248) >> 3);
            public byte UiLength => uiLength;
        }
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 20)]
        private struct SDisplayIdType1DetailedRaw
        {
            [FieldOffset(0)] private uint uiPixelClock;
            [FieldOffset(0)] private uint uiAspectRatio;
            [FieldOffset(0)] private uint uiReserved;
            [FieldOffset(0)] private uint bInterlaced;
            [FieldOffset(0)] private uint ui3DStereo;
            [FieldOffset(0)] private uint bPreferredDetailedTiming;

            [FieldOffset(4)] private uint uiHActive;
            [FieldOffset(4)] private uint uiHBlanking;

            [FieldOffset(8)] private uint uiHSyncOffset;
            [FieldOffset(8)] private uint bHSyncPolarity;
            [FieldOffset(8)] private uint uiHSyncWidth;

            [FieldOffset(12)] private uint uiVActive;
            [FieldOffset(12)] private uint uiVBlanking;

            [FieldOffset(16)] private uint uiVSyncOffset;
            [FieldOffset(16)] private uint bVSyncPolarity;
            [FieldOffset(16)] private uint uiVSyncWidth;

            /// <summary>
            /// Word 0 packs the pixel clock in bits 0-23, the aspect ratio in bits 24-26, reserved
            /// in bit 27, interlaced in bit 28, stereo in bits 29-30 and the preferred flag in bit
            /// 31.
            /// </summary>
            public uint UiPixelClock => uiPixelClock & 16777215;
            public uint UiAspectRatio => (uiAspectRatio & 117440512) >> 24;
            public uint UiReserved => (uiReserved & 134217728) >> 27;
            public uint BInterlaced => (bInterlaced & 268435456) >> 28;
            public uint Ui3DStereo => (ui3DStereo & 1610612736) >> 29;
            public uint BPreferredDetailedTiming => (bPreferredDetailedTiming & 2147483648) >> 31;
            /// <summary>
            /// Words 1 and 3 hold the active count in their low 16 bits and the blanking count in
            /// their high 16 bits. Words 2 and 4 hold the sync offset in bits 0-14, the polarity in
            /// bit 15 and the sync width in bits 16-31. Every value is stored minus one.
            /// </summary>
            public uint UiHActive => uiHActive & 65535;
            public uint UiHBlanking => (uiHBlanking & 4294901760) >> 16;
            public uint UiHSyncOffset => uiHSyncOffset & 32767;
            public uint BHSyncPolarity => (bHSyncPolarity & 32768) >> 15;
            public uint UiHSyncWidth => (uiHSyncWidth & 4294901760) >> 16;
            public uint UiVActive => uiVActive & 65535;
            public uint UiVBlanking => (uiVBlanking & 4294901760) >> 16;
            public uint UiVSyncOffset => uiVSyncOffset & 32767;
            public uint BVSyncPolarity => (bVSyncPolarity & 32768) >> 15;
            public uint UiVSyncWidth => (uiVSyncWidth & 4294901760) >> 16;
        }
        /// <summary>
        /// An 11-byte Type II detailed timing descriptor read byte by byte. Fields that share an
        /// offset split one byte into bit ranges, and the properties extract those ranges.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 11)]
        private struct SDisplayIdType2DetailedRaw
        {
            [FieldOffset(0)] private byte uiPixelClock0;
            [FieldOffset(1)] private byte uiPixelClock1;
            [FieldOffset(2)] private byte uiPixelClock2;

            [FieldOffset(3)] private byte uiReserved1;
            [FieldOffset(3)] private byte bVSyncPolarity;
            [FieldOffset(3)] private byte bHSyncPolarity;
            [FieldOffset(3)] private byte bInterlaced;
            [FieldOffset(3)] private byte ui3DStereo;
            [FieldOffset(3)] private byte bPreferredDetailedTiming;

            [FieldOffset(4)] private byte uiHActiveLow;
            [FieldOffset(5)] private byte uiHActiveHigh;
            [FieldOffset(5)] private byte uiHBlanking;

            [FieldOffset(6)] private byte uiHSyncWidth;
            [FieldOffset(6)] private byte uiHSyncOffset;

            [FieldOffset(7)] private byte uiVActiveLow;
            [FieldOffset(8)] private byte uiVActiveHigh;
            [FieldOffset(8)] private byte uiReserved2;

            [FieldOffset(9)] private byte uiVBlanking;

            [FieldOffset(10)] private byte uiVSyncWidth;
            [FieldOffset(10)] private byte uiVSyncOffset;

            /// <summary>
            /// Returns a new three-byte array on each call. ConvertDetailedType2ToVidParam
            /// assembles a 24-bit clock from it, with byte 0 as the least significant.
            /// </summary>
            public byte[] UiPixelClock => new byte[3] { uiPixelClock0, uiPixelClock1, uiPixelClock2 };
            public byte UiReserved1 => (byte)(uiReserved1 & 3);
            public byte BVSyncPolarity => (byte)((bVSyncPolarity & 4) >> 2);
            public byte BHSyncPolarity => (byte)((bHSyncPolarity & 8) >> 3);
            public byte BInterlaced => (byte)((bInterlaced & 16) >> 4);
            public byte Ui3DStereo => (byte)((ui3DStereo & 96) >> 5);
            public byte BPreferredDetailedTiming => (byte)((bPreferredDetailedTiming & 128) >> 7);
            public byte UiHActiveLow => uiHActiveLow;
            /// <summary>
            /// Horizontal active is 9 bits: a full low byte plus bit 0 of byte 5. Bits 1-7 of byte
            /// 5 hold the horizontal blanking.
            /// </summary>
            public byte UiHActiveHigh => (byte)(uiHActiveHigh & 1);
            public byte UiHBlanking => (byte)((uiHBlanking & 0xFE) >> 1);
            /// <summary>
            /// Byte 6 packs the horizontal sync width in its low nibble and the sync offset in its
            /// high nibble. Byte 10 uses the same layout for the vertical values.
            /// </summary>
            public byte UiHSyncWidth => (byte)(uiHSyncWidth & 15);
            public byte UiHSyncOffset => (byte)((uiHSyncOffset & 240) >> 4);
            public byte UiVActiveLow => uiVActiveLow;
            /// <summary>
            /// Vertical active is 12 bits: the low byte at offset 7 plus the low nibble of byte 8.
            /// </summary>
            public byte UiVActiveHigh => (byte)(uiVActiveHigh & 15);
            public byte UiReserved2 => (byte)((uiReserved2 & 240) >> 4);
            public byte UiVBlanking => uiVBlanking;
            public byte UiVSyncWidth => (byte)(uiVSyncWidth & 15);
            public byte UiVSyncOffset => (byte)((uiVSyncOffset & 240) >> 4);
        }

        /// <summary>
        /// A single capability byte of the tiled topology block. It holds the single-tile behaviour
        /// in bits 0-2, the partial-tile behaviour in bits 3-4, reserved in bit 5, the bezel-info
        /// flag in bit 6 and the single-enclosure flag in bit 7.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        private struct SDisplayIdTopologyCapabilities
        {
            [FieldOffset(0)] private byte ui8SingleTileBehavior;
            [FieldOffset(0)] private byte ui8PartialTileBehavior;
            [FieldOffset(0)] private byte ui8Reserved1;
            [FieldOffset(0)] private byte b8BezelInfoAvailable;
            [FieldOffset(0)] private byte b8SingleEnclosure;

            public byte Ui8SingleTileBehavior => (byte)(ui8SingleTileBehavior & 7);
            public byte Ui8PartialTileBehavior => (byte)((ui8PartialTileBehavior & 24) >> 3);
            public byte Ui8Reserved1 => (byte)((ui8Reserved1 & 32) >> 5);
            public byte B8BezelInfoAvailable => (byte)((b8BezelInfoAvailable & 64) >> 6);
            public byte B8SingleEnclosure => (byte)((b8SingleEnclosure & 128) >> 7);
        }


        /// <summary>
        /// Number of bytes counted around the payload length byte. IsSupported, the constructor and
        /// the section checksum all add it to the value at OFFSET_EXT_LENGTH to get the section
        /// size.
        /// </summary>
        private static uint msc_uiDisplayIDMandatorySize = 5;
        /// <summary>
        /// Byte positions inside the extension buffer. Byte 0 is the block tag that IsSupported
        /// checks.
        /// </summary>
        private enum EDisplayID_Offsets
        {
            OFFSET_REVISION = 1,
            OFFSET_EXT_LENGTH = 2,
            OFFSET_EXT_COUNT = 4,
            OFFSET_FIRST_DATA_BLOCK = 5
        };
        /// <summary>
        /// VERSION_MAX and REVISION_MAX are OR'd in IsSupported, giving 18 as the highest accepted
        /// revision byte. REVISION_1 and REVISION_2 are the limits for data-block header revisions
        /// in the constructor.
        /// </summary>
        private enum EDisplayID_Revisions
        {
            VERSION_1 = 16,
            REVISION_1 = 1,
            REVISION_2 = 2,
            VERSION_MAX = 16,
            REVISION_MAX = 2
        };
        /// <summary>
        /// Tag values read from byte 0 of a data-block header. Only Type I, Type II and tiled
        /// topology are stored. The other listed tags are skipped without checks, and an unlisted
        /// nonzero tag is skipped the same way.
        /// </summary>
        private enum EDisplayID_DataBlockTags
        {
            DATABLOCKTAG_PRODUCT_IDENTIFICATION = 0,
            DATABLOCKTAG_DISPLAY_PARAMETERS,
            DATABLOCKTAG_COLOR_CHARACTERISTICS,
            DATABLOCKTAG_TYPE_I_TIMING_DETAILED,
            DATABLOCKTAG_TYPE_II_TIMING_DETAILED,
            DATABLOCKTAG_TYPE_III_TIMING_SHORT,
            DATABLOCKTAG_TYPE_IV_TIMING_DMT_ID_CODE,
            DATABLOCKTAG_VESA_TIMING_STANDARD,
            DATABLOCKTAG_CEA_TIMING_STANDARD,
            DATABLOCKTAG_VIDEO_TIMING_RANGE_LIMITS,
            DATABLOCKTAG_PRODUCT_SERIAL_NUMBER,
            DATABLOCKTAG_GENERAL_PURPOSE_ASCII_STR,
            DATABLOCKTAG_DISPLAY_DEVICE_DATA,
            DATABLOCKTAG_INTERFACE_POWER_SEQUENCING,
            DATABLOCKTAG_TRANSFER_CHARACTERISTICS,
            DATABLOCKTAG_DISPLAY_INTERFACE,
            DATABLOCKTAG_STEREO_DISPLAY_INTERFACE,
            DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY = 18,
            DATABLOCKTAG_VENDOR_SPECIFIC = 127,
            DATABLOCKTAG_CEA = 129,
        };
        /// <summary>
        /// Byte positions of topology fields, counted from the start of the topology block's 3-byte
        /// header. The capability byte at 3 is therefore the first payload byte.
        /// </summary>
        private enum EDisplayID_DataBlockTopologyOffsets
        {
            TOPOLOGY_CAPABILITES_OFFSET = 3,
            TOPOLOGY_SIZE_LSB_OFFSET = 4,
            TOPOLOGY_LOCATION_LSB_OFFSET = 5,
            TOPOLOGY_LOCATION_SIZE_MSB_OFFSET = 6,
            TOPOLOGY_TILE_HSIZE_LSB_OFFSET = 7,
            TOPOLOGY_TILE_HSIZE_MSB_OFFSET = 8,
            TOPOLOGY_TILE_VSIZE_LSB_OFFSET = 9,
            TOPOLOGY_TILE_VSIZE_MSB_OFFSET = 10
        };
        /// <summary>
        /// Checks, in order, that the buffer is big enough to hold a default-size extension, is
        /// non-null, starts with 112, and has a valid 8-bit checksum over uiBufferSize bytes. It
        /// then checks the revision byte and the declared section length, and validates a second
        /// checksum over the section. Any failed check returns false without throwing.
        /// </summary>
        public static bool IsSupported(uint uiBufferSize, ref byte[] paui8Buffer)
        {
            if (uiBufferSize < msc_uiExtDefaultSize)
            {
                return false;
            }
            if (paui8Buffer == null)
            {
                return false;
            }
            // The null check comes first so that indexing here cannot throw on a null array.
            if (paui8Buffer[0] != 112)
            {
                return false;
            }
            if (!EdidUtils.Is8BitsChecksumValid(uiBufferSize, ref paui8Buffer))
            {
                return false;
            }
            // VERSION_MAX | REVISION_MAX is 16 | 2 = 18, so a revision byte above 18 is rejected.
            if (paui8Buffer[(int)EDisplayID_Offsets.OFFSET_REVISION] > (byte)(EDisplayID_Revisions.VERSION_MAX | EDisplayID_Revisions.REVISION_MAX))
            {
                return false;
            }
            // The declared section must fit within the default extension size minus two bytes. For
            // example, a length byte of 121 gives 121 + 5 = 126 bytes.
            if (paui8Buffer[(int)EDisplayID_Offsets.OFFSET_EXT_LENGTH] + msc_uiDisplayIDMandatorySize > msc_uiExtDefaultSize - 2)
            {
                return false;
            }
            // Drops byte 0 so that the second checksum covers the section, which starts at the
            // revision byte. With a length byte of 121, it sums the 126 bytes at offsets 1 through
            // 126.
            var pui8Buffer = MarshallHelper.SubArray(paui8Buffer, 1, paui8Buffer.Length - 1);
            if (!EdidUtils.Is8BitsChecksumValid((uint)(paui8Buffer[(int)EDisplayID_Offsets.OFFSET_EXT_LENGTH] + msc_uiDisplayIDMandatorySize), ref pui8Buffer))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copy of the first uiBufferSize input bytes. This field is set only when the constructor
        /// gets past both early returns, and every getter that reads bytes uses it.
        /// </summary>
        List<byte> m_daui8EdidExtBuffer;
        /// <summary>
        /// Per tag, the headers found during the walk, in buffer order. Only the Type I, Type II
        /// and tiled-topology tags are ever added.
        /// </summary>
        Dictionary<EDisplayID_DataBlockTags, List<SDataBlockHeader>> m_mapDataBlockHeader = new Dictionary<EDisplayID_DataBlockTags, List<SDataBlockHeader>>();
        List<SDisplayIdType1DetailedRaw> m_daoType1DetailedRaw = new List<SDisplayIdType1DetailedRaw>();
        List<SDisplayIdType2DetailedRaw> m_daoType2DetailedRaw = new List<SDisplayIdType2DetailedRaw>();
        EType m_eType;
        uint m_uiRevision;

        /// <summary>
        /// Returns early and leaves the fields at their defaults when IsSupported fails or the
        /// buffer is shorter than the declared section.
        /// </summary>
        internal EdidExtBlockDisplayID(uint uiBufferSize, ref byte[] paui8Buffer)
        {
            if (!IsSupported(uiBufferSize, ref paui8Buffer))
            {
                return;
            }

            m_eType = EType.EdidExtType_DisplayID;
            m_uiRevision = paui8Buffer[(int)EDisplayID_Offsets.OFFSET_REVISION];

            uint uiExtSize = paui8Buffer[(int)EDisplayID_Offsets.OFFSET_EXT_LENGTH] + msc_uiDisplayIDMandatorySize;
            if (uiBufferSize < uiExtSize)
            {
                return;
            }

            // Copies the input so that later changes to the caller's array cannot affect parsing
            // or the getters.
            m_daui8EdidExtBuffer = new List<byte>(MarshallHelper.SubArray(paui8Buffer, 0, (int)uiBufferSize));
            int iDataBlockOffset = (int)EDisplayID_Offsets.OFFSET_FIRST_DATA_BLOCK;
            // The walk starts at offset 5 and reads 3 bytes at a time as a header. A tag of 0 ends
            // the walk.
            SDataBlockHeader oDataBlockHeader = MarshallHelper.ByteArrayToStructure<SDataBlockHeader>(MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), iDataBlockOffset, Marshal.SizeOf<SDataBlockHeader>()));
            while (oDataBlockHeader.UiTag != 0)
            {
                switch ((EDisplayID_DataBlockTags)oDataBlockHeader.UiTag)
                {
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED:
                        {
                            // For any stored tag, a header that fails its checks returns from the
                            // constructor altogether. This skips the rest of the walk and
                            // ExtractDetailedTimings, so the timing lists stay empty even for
                            // blocks already recorded.
                            if (oDataBlockHeader.UiRevision >= (byte)EDisplayID_Revisions.REVISION_2)
                            { return; }
                            if (oDataBlockHeader.UiLength == 0)
                            { return; }
                            if (oDataBlockHeader.UiLength % 20 != 0)
                            { return; }

                            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED))
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED].Add(oDataBlockHeader);
                            }
                            else
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED] = new List<SDataBlockHeader>() { oDataBlockHeader };
                            }
                            break;
                        }
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED:
                        {
                            // Type II blocks are accepted only with header revision 0, and their
                            // length must be a nonzero multiple of 11.
                            if (oDataBlockHeader.UiRevision >= (byte)EDisplayID_Revisions.REVISION_1)
                            { return; }
                            if (oDataBlockHeader.UiLength == 0)
                            { return; }
                            if (oDataBlockHeader.UiLength % 11 != 0)
                            { return; }

                            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED))
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED].Add(oDataBlockHeader);
                            }
                            else
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED] = new List<SDataBlockHeader>() { oDataBlockHeader };
                            }
                            break;
                        }
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY:
                        {
                            if (oDataBlockHeader.UiRevision != 0)
                            { return; }
                            // Topology blocks must have revision 0 and a payload of exactly 22
                            // bytes.
                            if (oDataBlockHeader.UiLength != 22)
                            { return; }

                            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY))
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].Add(oDataBlockHeader);
                            }
                            else
                            {
                                m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY] = new List<SDataBlockHeader>() { oDataBlockHeader };
                            }
                            break;
                        }
                    // These tags are skipped without checking their revision or length. The walk
                    // still advances past them by their declared length.
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_PRODUCT_IDENTIFICATION: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_DISPLAY_PARAMETERS: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_COLOR_CHARACTERISTICS: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_III_TIMING_SHORT: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_IV_TIMING_DMT_ID_CODE: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_VESA_TIMING_STANDARD: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_CEA_TIMING_STANDARD: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_VIDEO_TIMING_RANGE_LIMITS: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_PRODUCT_SERIAL_NUMBER: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_GENERAL_PURPOSE_ASCII_STR: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_DISPLAY_DEVICE_DATA: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_INTERFACE_POWER_SEQUENCING: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_TRANSFER_CHARACTERISTICS: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_DISPLAY_INTERFACE: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_STEREO_DISPLAY_INTERFACE: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_VENDOR_SPECIFIC: break;
                    case EDisplayID_DataBlockTags.DATABLOCKTAG_CEA: break;
                }

                // The next header begins after this block's 3-byte header and its payload. A block
                // at offset 5 with length 20 moves the walk to offset 28.
                iDataBlockOffset += oDataBlockHeader.UiLength + Marshal.SizeOf<SDataBlockHeader>();
                // Stops when a full 3-byte header would not fit in the buffer. This lets a buffer
                // without a zero tag still end the walk.
                if (m_daui8EdidExtBuffer.Count < iDataBlockOffset + Marshal.SizeOf<SDataBlockHeader>())
                {
                    break;
                }

                oDataBlockHeader = MarshallHelper.ByteArrayToStructure<SDataBlockHeader>(MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), iDataBlockOffset, Marshal.SizeOf<SDataBlockHeader>()));
            }
            // Runs only after a walk with no rejected stored block. It fills the raw timing lists
            // from the recorded headers.
            ExtractDetailedTimings();

        }

        ~EdidExtBlockDisplayID()
        {
        }

        public override EType GetExtensionType() { return m_eType; }
        public uint GetRevision() { return m_uiRevision; }
        /// <summary>
        /// Returns the number of bytes copied in the constructor, which is uiBufferSize and not the
        /// declared section length.
        /// </summary>
        public override uint GetSize() { return (uint)m_daui8EdidExtBuffer.Count; }
        /// <summary>
        /// Recomputes the 8-bit checksum over the whole stored copy, not over the section checked
        /// by the second test in IsSupported.
        /// </summary>
        public override bool IsChecksumValid()
        {
            byte[] daui8Buffer = m_daui8EdidExtBuffer.ToArray();
            return EdidUtils.Is8BitsChecksumValid((uint)m_daui8EdidExtBuffer.Count, ref daui8Buffer);
        }
        public override uint GetStandardCount() { return 0; }
        public override bool GetStandard(uint uiIndex, ref VidParamTiming poVidParam, ref bool? pbNative) { return false; }
        public override uint GetDetailedCount() { return (uint)(m_daoType1DetailedRaw.Count + m_daoType2DetailedRaw.Count); }
        public override bool GetDetailed(uint uiIndex, ref VidParamTiming poVidParam)
        {
            bool bRet = false;
            if (uiIndex >= GetDetailedCount())
            {
                return false;
            }
            if (uiIndex < m_daoType1DetailedRaw.Count)
            {
                SDisplayIdType1DetailedRaw? oType1DetailedRaw = m_daoType1DetailedRaw.ElementAt((int)uiIndex);
                if (!ConvertDetailedType1ToVidParam(ref oType1DetailedRaw, ref poVidParam))
                {
                    return false;
                }

                // Puts the value back at the same position after the by-ref conversion, so the
                // order of the list is kept.
                m_daoType1DetailedRaw.RemoveAt((int)uiIndex);
                m_daoType1DetailedRaw.Insert((int)uiIndex, oType1DetailedRaw.Value);
                bRet = true;
            }
            else if (uiIndex - m_daoType1DetailedRaw.Count < m_daoType2DetailedRaw.Count)
            {
                int iType2Index = (int)uiIndex - m_daoType1DetailedRaw.Count;
                SDisplayIdType2DetailedRaw? oType2DetailedRaw = m_daoType2DetailedRaw.ElementAt(iType2Index);
                if (!ConvertDetailedType2ToVidParam(ref oType2DetailedRaw, ref poVidParam))
                {
                    return false;
                }
                m_daoType2DetailedRaw.RemoveAt(iType2Index);
                m_daoType2DetailedRaw.Insert(iType2Index, oType2DetailedRaw.Value);
                bRet = true;
            }
            return bRet;
        }
        private uint ExtractDetailedTimings()
        {
            uint uiRet = 0;
            SDataBlockHeader? oDataBlockHeader = null;
            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED))
            {
                for (byte i = 0; i < m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED].Count; ++i)
                {
                    oDataBlockHeader = m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_I_TIMING_DETAILED].ElementAt((int)i);
                    if (!oDataBlockHeader.HasValue)
                    {
                        return 0;
                    }
                    var oSDataBlockHeader = oDataBlockHeader.Value;
                    uint uiNumDescriptor = oSDataBlockHeader.UiLength / (uint)Marshal.SizeOf<SDisplayIdType1DetailedRaw>();
                    var iHeaderOffset = oDataBlockHeader.Value;
                    // The header struct does not keep its position, so the position is found again
                    // by searching the buffer for the header's bytes.
                    uint uiHeaderOffset = GetHeaderOffset(ref iHeaderOffset);
                    // Skips a block whose descriptors would run past the end of the buffer. The
                    // sum is done in long so that it cannot overflow.
                    if ((long)uiHeaderOffset + Marshal.SizeOf<SDataBlockHeader>() + (long)Marshal.SizeOf<SDisplayIdType1DetailedRaw>() * uiNumDescriptor > m_daui8EdidExtBuffer.Count)
                    {
                        continue;
                    }
                    // The descriptors begin right after the 3-byte header.
                    var daoType1DetailedRaw = ByteArrayToSDisplayIdType1DetailedRawArray(MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), (int)uiHeaderOffset + Marshal.SizeOf<SDataBlockHeader>(), Marshal.SizeOf<SDisplayIdType1DetailedRaw>() * (int)uiNumDescriptor));
                    for (byte j = 0; j < uiNumDescriptor && j < daoType1DetailedRaw.Length; ++j)
                    {
                        m_daoType1DetailedRaw.Add(daoType1DetailedRaw[j]);
                    }
                    // Adds the declared count even when fewer structs were appended in the loop
                    // above.
                    uiRet += uiNumDescriptor;
                }
            }
            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED))
            {
                for (byte i = 0; i < m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED].Count; ++i)
                {
                    oDataBlockHeader = m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TYPE_II_TIMING_DETAILED].ElementAt((int)i);
                    if (!oDataBlockHeader.HasValue)
                    {
                        return 0;
                    }
                    var oSDataBlockHeader = oDataBlockHeader.Value;
                    uint uiNumDescriptor = oSDataBlockHeader.UiLength / (uint)Marshal.SizeOf<SDisplayIdType2DetailedRaw>();
                    var iHeaderOffset = oDataBlockHeader.Value;
                    uint uiHeaderOffset = GetHeaderOffset(ref iHeaderOffset);
                    if ((long)uiHeaderOffset + Marshal.SizeOf<SDataBlockHeader>() + (long)Marshal.SizeOf<SDisplayIdType2DetailedRaw>() * uiNumDescriptor > m_daui8EdidExtBuffer.Count)
                    {
                        continue;
                    }
                    var daoType2DetailedRaw = ByteArrayToSDisplayIdType2DetailedRawArray(MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), (int)uiHeaderOffset + Marshal.SizeOf<SDataBlockHeader>(), Marshal.SizeOf<SDisplayIdType2DetailedRaw>() * (int)uiNumDescriptor));
                    for (byte j = 0; j < uiNumDescriptor && j < daoType2DetailedRaw.Length; ++j)
                    {
                        m_daoType2DetailedRaw.Add(daoType2DetailedRaw[j]);
                    }

                    uiRet += uiNumDescriptor;
                }
            }
            return uiRet;
        }
        /// <summary>
        /// Descriptor fields store their value minus one, so each is incremented before being
        /// stored in poVidParam. A raw zero for active width, active height or pixel clock is
        /// rejected, and poVidParam is only written once those checks pass. Returns false on a null
        /// argument.
        /// </summary>
        private bool ConvertDetailedType1ToVidParam(ref SDisplayIdType1DetailedRaw? poType1DetailedRaw, ref VidParamTiming poVidParam)
        {
            bool bRet = false;

            if (poVidParam == null)
            {
                return false;
            }

            if (poType1DetailedRaw == null)
            {
                return false;
            }

            if (poType1DetailedRaw.Value.UiHActive == 0)
            { return false; }
            if (poType1DetailedRaw.Value.UiVActive == 0)
            { return false; }
            if (poType1DetailedRaw.Value.UiPixelClock == 0)
            { return false; }

            // The clock is stored in units of 10 kHz. A raw value of 14849 gives (14849 + 1) × 10
            // = 148500 kHz.
            poVidParam.SetPixelClockInKiloHz((poType1DetailedRaw.Value.UiPixelClock + 1) * 10);
            poVidParam.SetInterlaced(Convert.ToBoolean(poType1DetailedRaw.Value.BInterlaced));
            poVidParam.SetHorizontalActive(poType1DetailedRaw.Value.UiHActive + 1);
            poVidParam.SetHorizontalFrontPorch(poType1DetailedRaw.Value.UiHSyncOffset + 1);
            poVidParam.SetHorizontalSync(poType1DetailedRaw.Value.UiHSyncWidth + 1);
            // The back porch is the blanking minus the sync and front porch already set. With raw
            // blanking 279, offset 87 and width 43, it is 280 − 44 − 88 = 148.
            poVidParam.SetHorizontalBackPorch(poType1DetailedRaw.Value.UiHBlanking + 1 - poVidParam.GetHorizontalSync() - poVidParam.GetHorizontalFrontPorch());
            poVidParam.SetHorizontalPolarityPositive(Convert.ToBoolean(poType1DetailedRaw.Value.BHSyncPolarity));
            poVidParam.SetVerticalActive(poType1DetailedRaw.Value.UiVActive + 1);
            poVidParam.SetVerticalFrontPorch(poType1DetailedRaw.Value.UiVSyncOffset + 1);
            poVidParam.SetVerticalSync(poType1DetailedRaw.Value.UiVSyncWidth + 1);
            poVidParam.SetVerticalBackPorch(poType1DetailedRaw.Value.UiVBlanking + 1 - poVidParam.GetVerticalSync() - poVidParam.GetVerticalFrontPorch());
            poVidParam.SetVerticalPolarityPositive(Convert.ToBoolean(poType1DetailedRaw.Value.BVSyncPolarity));
            // The rates are computed after every timing field is set, because the VidParamTiming
            // compute methods read those fields from the object.
            uint uiPixelRate = poVidParam.ComputeHorizontalRateInHz();
            poVidParam.SetHorizontalRateInHz(uiPixelRate);
            uint uiRefreshRate = poVidParam.ComputeVerticalRateInHz();
            poVidParam.SetVerticalRateInHz(uiRefreshRate);
            poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_DDC);

            bRet = true;

            return bRet;
        }
        private bool ConvertDetailedType2ToVidParam(ref SDisplayIdType2DetailedRaw? poType2DetailedRaw, ref VidParamTiming poVidParam)
        {
            bool bRet = false;

            if (poVidParam == null)
            {
                return false;
            }

            if (poType2DetailedRaw == null)
            {
                return false;
            }

            // The 9-bit horizontal active and the 12-bit vertical active are built from a low byte
            // plus high bits. For example, low 0xEF with high 0 gives 239.
            uint uiExtendedHActive = (uint)(poType2DetailedRaw.Value.UiHActiveLow & 255) | (((uint)poType2DetailedRaw.Value.UiHActiveHigh & 255) << 8);
            uint uiExtendedVActive = (uint)(poType2DetailedRaw.Value.UiVActiveLow & 255) | (((uint)poType2DetailedRaw.Value.UiVActiveHigh & 255) << 8);
            // Builds a 24-bit clock from three bytes, least significant first, in 10 kHz units
            // like Type I.
            uint uiExtendedPixelClock = ((uint)poType2DetailedRaw.Value.UiPixelClock[0] & 255) | (((uint)poType2DetailedRaw.Value.UiPixelClock[1] & 255) << 8) | (((uint)poType2DetailedRaw.Value.UiPixelClock[2] & 255) | 0) << 16;

            if (uiExtendedHActive == 0)
            { return false; }
            if (uiExtendedVActive == 0)
            { return false; }
            if (uiExtendedPixelClock == 0)
            { return false; }

            poVidParam.SetPixelClockInKiloHz((uiExtendedPixelClock + 1) * 10);
            poVidParam.SetInterlaced(Convert.ToBoolean(poType2DetailedRaw.Value.BInterlaced));
            // A raw value of 239 gives (239 + 1) × 8 = 1920 pixels. The horizontal porch, sync and
            // blanking values are multiplied by 8 in the same way.
            poVidParam.SetHorizontalActive((uiExtendedHActive + 1) * 8);
            poVidParam.SetHorizontalFrontPorch((poType2DetailedRaw.Value.UiHSyncOffset + 1u) * 8);
            poVidParam.SetHorizontalSync((poType2DetailedRaw.Value.UiHSyncWidth + 1u) * 8);
            poVidParam.SetHorizontalBackPorch((poType2DetailedRaw.Value.UiHBlanking + 1u) * 8 - poVidParam.GetHorizontalSync() - poVidParam.GetHorizontalFrontPorch());
            poVidParam.SetHorizontalPolarityPositive(Convert.ToBoolean(poType2DetailedRaw.Value.BHSyncPolarity));
            // Vertical values are in lines, so they are not multiplied by 8.
            poVidParam.SetVerticalActive(uiExtendedVActive + 1);
            poVidParam.SetVerticalFrontPorch(poType2DetailedRaw.Value.UiVSyncOffset + 1u);
            poVidParam.SetVerticalSync(poType2DetailedRaw.Value.UiVSyncWidth + 1u);
            poVidParam.SetVerticalBackPorch(poType2DetailedRaw.Value.UiVBlanking + 1u - poVidParam.GetVerticalSync() - poVidParam.GetVerticalFrontPorch());
            poVidParam.SetVerticalPolarityPositive(Convert.ToBoolean(poType2DetailedRaw.Value.BVSyncPolarity));
            uint uiPixelRate = poVidParam.ComputeHorizontalRateInHz();
            poVidParam.SetHorizontalRateInHz(uiPixelRate);
            uint uiRefreshRate = poVidParam.ComputeVerticalRateInHz();
            poVidParam.SetVerticalRateInHz(uiRefreshRate);
            poVidParam.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_DDC);

            bRet = true;

            return bRet;
        }
        /// <summary>
        /// True when the walk stored at least one tiled-topology header.
        /// </summary>
        public override bool IsDisplayPartOfTiledTopology()
        {
            bool bRet = false;
            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY) && m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].Count > 0)
            {
                bRet = true;
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Reads the capability byte of the first stored topology block. Each ref argument is
        /// written only if the caller passes it non-null, so passing null skips that output.
        /// Returns false when there is no topology block.
        /// </summary>
        public override bool GetTiledDisplayCapabilities(ref bool? pbSingleEnclosure, ref bool? pbBezelInfoAvailable, ref bool? pbPartialUseTileLocation, ref bool? pbSingleUseTileLocation, ref bool? pbSingleScaled, ref bool? pbSingleCloned)
        {
            bool bRet = false;
            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY))
            {
                if (m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].Count > 0)
                {
                    var iHeaderOffset = m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].ElementAt(0);
                    uint uiHeaderOffset = GetHeaderOffset(ref iHeaderOffset);
                    // The capability byte sits 3 bytes after the header start, which is the first
                    // payload byte.
                    var oTopologyCapabilities = MarshallHelper.ByteArrayToStructure<SDisplayIdTopologyCapabilities>(MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), (int)(uiHeaderOffset + (uint)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_CAPABILITES_OFFSET), Marshal.SizeOf<SDisplayIdTopologyCapabilities>()));
                    if (pbSingleEnclosure != null)
                    {
                        pbSingleEnclosure = Convert.ToBoolean(oTopologyCapabilities.B8SingleEnclosure);
                    }
                    if (pbBezelInfoAvailable != null)
                    {
                        pbBezelInfoAvailable = Convert.ToBoolean(oTopologyCapabilities.B8BezelInfoAvailable);
                    }
                    // Partial use is reported only for a value of 1. Any other value of the 2-bit
                    // field gives false.
                    if (pbPartialUseTileLocation != null)
                    {
                        pbPartialUseTileLocation = (oTopologyCapabilities.Ui8PartialTileBehavior == 1);
                    }
                    // Values 1, 2 and 3 set exactly one of location, scaled and cloned. Any other
                    // value leaves all three false.
                    switch (oTopologyCapabilities.Ui8SingleTileBehavior)
                    {
                        case 1:
                            {
                                if (pbSingleUseTileLocation != null)
                                {
                                    pbSingleUseTileLocation = true;
                                }
                                if (pbSingleScaled != null)
                                {
                                    pbSingleScaled = false;
                                }
                                if (pbSingleCloned != null)
                                {
                                    pbSingleCloned = false;
                                }
                                break;
                            }
                        case 2:
                            {
                                if (pbSingleUseTileLocation != null)
                                {
                                    pbSingleUseTileLocation = false;
                                }
                                if (pbSingleScaled != null)
                                {
                                    pbSingleScaled = true;
                                }
                                if (pbSingleCloned != null)
                                {
                                    pbSingleCloned = false;
                                }
                                break;
                            }
                        case 3:
                            {
                                if (pbSingleUseTileLocation != null)
                                {
                                    pbSingleUseTileLocation = false;
                                }
                                if (pbSingleScaled != null)
                                {
                                    pbSingleScaled = false;
                                }
                                if (pbSingleCloned != null)
                                {
                                    pbSingleCloned = true;
                                }
                                break;
                            }
                        default:
                            {
                                if (pbSingleUseTileLocation != null)
                                {
                                    pbSingleUseTileLocation = false;
                                }
                                if (pbSingleScaled != null)
                                {
                                    pbSingleScaled = false;
                                }
                                if (pbSingleCloned != null)
                                {
                                    pbSingleCloned = false;
                                }
                                break;
                            }
                    }
                    bRet = true;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Decodes the first stored topology block: tile location and topology size in tiles, each
        /// split across a shared high byte, and tile size from two 16-bit little-endian fields. The
        /// sizes are stored minus one. Returns false without writing any ref argument when no
        /// topology block was stored.
        /// </summary>
        public override bool GetTopologyDescription(ref uint ruiDisplayHorizontalLocationInTopology, ref uint ruiDisplayVerticalLocationInTopology, ref uint ruiTopologyHorizontalSize, ref uint ruiTopologyVerticalSize, ref uint ruiTileHorizontalSize, ref uint ruiTileVerticalSize)
        {
            bool bRet = false;
            if (m_mapDataBlockHeader.ContainsKey(EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY) && m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].Count > 0)
            {
                var iHeaderOffset = m_mapDataBlockHeader[EDisplayID_DataBlockTags.DATABLOCKTAG_TILE_DISPLAY_TOPOLOGY].ElementAt(0);
                uint uiHeaderOffset = GetHeaderOffset(ref iHeaderOffset);

                // The horizontal location takes the high nibble of the location byte as bits 0-3
                // and bits 2-3 of the shared byte as bits 4-5. A location byte of 0x10 with a
                // shared byte of 0 gives location (1, 0).
                ruiDisplayHorizontalLocationInTopology = (uint)(((m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_LSB_OFFSET) & 0xF0) >> 4) | ((m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_SIZE_MSB_OFFSET) & 0x0C) << 2));
                ruiDisplayVerticalLocationInTopology = (uint)(m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_LSB_OFFSET) & 0x0F | ((m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_SIZE_MSB_OFFSET) & 0x03) << 4));
                // The horizontal size takes the high nibble of the size byte plus bits 6-7 of the
                // shared byte moved to bits 4-5, then adds one. A size byte of 0x10 gives 2 tiles
                // across.
                ruiTopologyHorizontalSize = (uint)(((m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_SIZE_LSB_OFFSET) & 0xF0) >> 4) | ((m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_SIZE_MSB_OFFSET) & 0xC0) >> 2));
                ruiTopologyHorizontalSize += 1;
                // The vertical size takes the low nibble plus bits 4-5 of the shared byte kept in
                // place, then adds one. A size byte of 0x10 gives 1 tile down.
                ruiTopologyVerticalSize = (uint)(m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_SIZE_LSB_OFFSET) & 0x0F | m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_LOCATION_SIZE_MSB_OFFSET) & 0x30);
                ruiTopologyVerticalSize += 1;
                // The tile size is a 16-bit little-endian value plus one. Bytes 0x7F and 0x07 give
                // 1919 + 1 = 1920.
                ruiTileHorizontalSize = (uint)(m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_TILE_HSIZE_LSB_OFFSET) | (uint)((uint)m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_TILE_HSIZE_MSB_OFFSET) << 8));
                ruiTileHorizontalSize += 1;
                ruiTileVerticalSize = (uint)(m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_TILE_VSIZE_LSB_OFFSET) | (uint)((uint)m_daui8EdidExtBuffer.ElementAt((int)uiHeaderOffset + (int)EDisplayID_DataBlockTopologyOffsets.TOPOLOGY_TILE_VSIZE_MSB_OFFSET) << 8));
                ruiTileVerticalSize += 1;

                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Turns the header back into its 3 bytes and returns the first match position reported by
        /// ByteArrayHelper.Locate on the stored buffer.
        /// </summary>
        private uint GetHeaderOffset(ref SDataBlockHeader poHeader)
        {
            return (uint)ByteArrayHelper.Locate(m_daui8EdidExtBuffer.ToArray(), MarshallHelper.StructureToByteArray(ref poHeader))[0];
        }
        /// <summary>
        /// Reads consecutive 20-byte descriptors directly from the pinned array. Trailing bytes
        /// that do not fill a whole descriptor are ignored.
        /// </summary>
        private SDisplayIdType1DetailedRaw[] ByteArrayToSDisplayIdType1DetailedRawArray(byte[] bytes)
        {
            SDisplayIdType1DetailedRaw[] structure = new SDisplayIdType1DetailedRaw[bytes.Length / Marshal.SizeOf<SDisplayIdType1DetailedRaw>()];
            // fixed pins the array so that the pointer stays valid while the structs are copied
            // out.
            unsafe
            {
                fixed (byte* sp1 = bytes)
                    for (int i = 0; i < structure.Length; i++)
                    {
                        structure[i] = ((SDisplayIdType1DetailedRaw*)sp1)[i];
                    }
            }
            return structure;
        }
        private SDisplayIdType2DetailedRaw[] ByteArrayToSDisplayIdType2DetailedRawArray(byte[] bytes)
        {
            SDisplayIdType2DetailedRaw[] structure = new SDisplayIdType2DetailedRaw[bytes.Length / Marshal.SizeOf<SDisplayIdType2DetailedRaw>()];
            unsafe
            {
                fixed (byte* sp1 = bytes)
                    for (int i = 0; i < structure.Length; i++)
                    {
                        structure[i] = ((SDisplayIdType2DetailedRaw*)sp1)[i];
                    }
            }
            return structure;
        }
    }
}
