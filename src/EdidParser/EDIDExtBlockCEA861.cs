/*
 * Parses a 128-byte CEA-861 EDID extension block into lists of video codes and raw detailed timing
 * descriptors, then serves them through the EDIDExtBlock query methods. The constructor checks the
 * buffer with IsSupported, keeps a private copy of the first 128 bytes, and runs
 * ExtractStandardTimings and then ExtractDetailedTimings once. After that, the standard and
 * detailed queries read only the lists those two calls fill. Standard codes come from Video,
 * vendor-specific, vendor-specific video, YCbCr 4:2:0 capability map and YCbCr 4:2:0 video data
 * blocks, which the two GetDataBlockOffset overloads find by walking the data block collection.
 * Codes are stored as short video descriptor values and are decoded to a VIC by ExtractSvdCodeInfo
 * only when GetStandard or IsSupportedSvd needs one.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace EdidParser
{
    /// <summary>
    /// An instance whose buffer fails IsSupported is still constructed, but it stays empty: type
    /// Unknown, size 0, no standards and no detailed timings.
    /// </summary>
    public class EdidExtBlockCEA861 : EDIDExtBlock
    {
        // --- Cea 861 Edid inheritanced  ---
        private const uint msc_uiCeaExtDefaultSize = 0x80;
        /// <summary>
        /// Private copy of the block: 128 bytes once IsSupported passes, otherwise empty. Every
        /// offset search in this class indexes into it.
        /// </summary>
        private List<byte> m_daui8EdidExtBuffer;
        /// <summary>
        /// Stays EdidExtType_Unknown unless the constructor accepts the buffer.
        /// </summary>
        private EDIDExtBlock.EType m_eType;
        /// <summary>
        /// Byte 1 of the block. GetDataBlockOffset refuses to search data blocks when it is below
        /// 3, so blocks of revision 0, 1 or 2 yield only detailed timings.
        /// </summary>
        private uint m_uiRevision;
        /// <summary>
        /// Raw Detailed Resolution.
        /// </summary>
        private List<EdidUtils.SEdidDetailedRaw> m_dapoDetailedTimingRaw;
        /// <summary>
        /// Array of supported video codes.
        /// </summary>
        private List<uint> m_dauiVideoCodes;
        /// <summary>
        /// Array of supported YCbCr 4:2:0 video codes.
        /// </summary>
        private List<uint> m_daui420VideoCodes;

        /// <summary>
        /// One data block header byte, read through two overlapping fields at offset 0: the low 5
        /// bits are the payload length and the top 3 bits are the tag. For example 0x43 gives tag 2
        /// (Video) and length 3, and 0xE2 gives tag 7 (extended tag) and length 2.
        /// </summary>
        [StructLayout(LayoutKind.Explicit,Size = 1)]
        private struct SDataBlockHeader
        {
            [FieldOffset(0)]
            private byte uiLength;
            [FieldOffset(0)]
            private byte uiTag;
            public byte UILength
            {
                get
                {
                    return (byte)(uiLength & 0x1F); // & 0b00011111
                }
            } // 5bits
            public byte UITag { get { return (byte)((uiTag & 0xE0) >> 5); } } // 3 bits
        };

        /// <summary>
        /// Values of the 3-bit tag in SDataBlockHeader; only Video, Vendor specific and Use
        /// extended tag are searched in this class.
        /// </summary>
        private enum ECea861_DataBlockTags
        {
            DATABLOCKTAG_RESERVED_1 = 0x00,  // reserved
            DATABLOCKTAG_AUDIO = 0x01,  // Audio data block
            DATABLOCKTAG_VIDEO = 0x02,  // Video data block
            DATABLOCKTAG_VENDOR_SPECIFIC = 0x03,  // Vendor data block
            DATABLOCKTAG_SPEAKER_ALLOCATION = 0x04,  // Speaker Allocation Datablock
            DATABLOCKTAG_VESA_DTC = 0x05,  // VESA Extended timing codes
            DATABLOCKTAG_RESERVED2 = 0x06,  // reserved
            DATABLOCKTAG_USE_EXTENDED_TAG = 0x07   // Data block using extended tag format
        };

        /// <summary>
        /// Extended tag codes, held in the first payload byte of a tag 7 block; only
        /// vendor-specific video, YCbCr 4:2:0 video and YCbCr 4:2:0 capability map are searched.
        /// </summary>
        private enum ECea861_DataBlockExtTags
        {
            DATABLOCKEXTTAG_VIDEO_CAPABILITY = 0x00,  // Video capability data block
            DATABLOCKEXTTAG_VENDOR_SPECIFIC_VIDEO = 0x01,  // Vendor Specific video data block
            DATABLOCKEXTTAG_VESA_DISP_DEV = 0x02,  // VESA Video Display Device data block
            DATABLOCKEXTTAG_VESA_VIDEO_TIMING = 0x03,  // VESA Video Timing Block Extension
            DATABLOCKEXTTAG_COLORIMETRY = 0x05,  // Colorimetry data block
            DATABLOCKEXTTAG_VIDEO_FORMAT_PREF = 0x0D,  // Video Format Preference data Block
            DATABLOCKEXTTAG_YCBCR_420 = 0x0E,  // YCBCR 420 Video data block
            DATABLOCKEXTTAG_YCBCR_420_CAPABILITY = 0x0F,  // YCBCR 420 Capability map Datablock
            DATABLOCKEXTTAG_VENDOR_SPECIFIC_AUDIO = 0x11,  // Vendor-specific Audio data block
            DATABLOCKEXTTAG_INFO_FRAME = 0x20   // Infoframe data blockf
        };

        /// <summary>
        /// REVISION_MAX and REVISION_CODE_BLOCKS_MIN share the value 3; IsSupported uses the first
        /// as the upper bound for byte 1.
        /// </summary>
        private enum ECea861_Revisions
        {
            REVISION_1 = 0x1,
            REVISION_2 = 0x2,
            REVISION_3 = 0x3,
            REVISION_MAX = 0x3,
            REVISION_CODE_BLOCKS_MIN = 0x3
        };

        private enum ECea861_Offsets
        {
            OFFSET_TAG = 0x0,   // CEA 861 Rev tag
            OFFSET_REVISION = 0x1,   // Revision (1,2 or 3)
            /// <summary>
            /// Byte 2 marks both where the detailed descriptors start and where the data block
            /// collection, which begins at byte 4, ends.
            /// </summary>
            OFFSET_DETAILED_DESCRIPTOR_OFFSET = 0x2,   // > 0x80 width rev 1 and 2 floating after
            // 0x02 : DTD offset
            OFFSET_NATIVE_TIMING_COUNT = 0x3,   // Number of native timings in the DTD
            OFFSET_DATA = 0x4,   // 0x04 : Start of data block
            OFFSET_CHECKSUM = 0x7F   // 0x7f : Checksum
        };
        /// <summary>
        /// Accepts a buffer only when all of these hold: a declared size of at least 128 bytes, a
        /// non-null buffer, a tag byte equal to the CEA type, a revision byte of at most 3, and a
        /// valid 8-bit checksum. CreateExtensionBlock calls it to choose this class, and the
        /// constructor calls it again.
        /// </summary>
        public static bool IsSupported(uint uiBufferSize, ref byte[] paui8Buffer)
        {
            // Check the buffer size.
            if (uiBufferSize < msc_uiCeaExtDefaultSize)
            {
                return false;
            }

            // If buffer is null.
            if (paui8Buffer == null)
            {
                return false;
            }

            // Byte 0 must hold the CEA extension tag, 0x02.
            if (paui8Buffer[0x0] != (uint)EDIDExtBlock.EType.EdidExtType_CEA)
            {
                return false;
            }

            // take in account the 0x00 revision case. rev 3 = 0x03
            if (paui8Buffer[0x1] > (uint)ECea861_Revisions.REVISION_MAX)
            {
                return false;
            }

            // The checksum helper receives the caller's uiBufferSize rather than 0x80, so the
            // checked span follows what the caller declares.
            if (!EdidUtils.Is8BitsChecksumValid(uiBufferSize, ref paui8Buffer))
            {
                return false;
            }

            return true;
        }
      
        /// <summary>
        /// CreateExtensionBlock constructs this only after IsSupported has passed, but the check is
        /// repeated below so that direct construction is covered too.
        /// </summary>
        internal EdidExtBlockCEA861(uint uiBufferSize, ref byte[] paui8Buffer)
        {
            // Fields start empty before validation, so a rejected buffer still leaves every list
            // non-null and every count at 0.
            m_daui8EdidExtBuffer = new List<byte>();
            m_eType = EDIDExtBlock.EType.EdidExtType_Unknown;
            m_uiRevision = 0x0;
            m_dapoDetailedTimingRaw = new List<EdidUtils.SEdidDetailedRaw>();
            m_dauiVideoCodes = new List<uint>();
            m_daui420VideoCodes = new List<uint>();

            if (!IsSupported(uiBufferSize, ref paui8Buffer))
            {
                return;
            }
            // EDID Size must be msc_uiCeaExtDefaultSize
            // EXTENSION Size must be msc_uiCeaExtDefaultSize
            m_eType = EDIDExtBlock.EType.EdidExtType_CEA;
            // The revision must be set before the extraction calls, because GetDataBlockOffset
            // reads it through GetRevision. Only the first 128 bytes are copied, and anything past
            // them in a longer caller buffer is ignored.
            m_uiRevision = paui8Buffer[(int)EdidExtBlockCEA861.ECea861_Offsets.OFFSET_REVISION];
            // Copy the buffer in its entirety.
            m_daui8EdidExtBuffer = new List<byte>(MarshallHelper.SubArray(paui8Buffer, 0, (int)msc_uiCeaExtDefaultSize));

            // Standard extraction runs first. Its count return value is not kept, because the
            // lists themselves hold the result.
            ExtractStandardTimings();

            // Detailed extraction does not depend on the standard lists; it reads byte 2 and the
            // descriptors that follow it.
            ExtractDetailedTimings();
    
        }


        ~EdidExtBlockCEA861()
        {

        }
        public override EDIDExtBlock.EType GetExtensionType()
        {
            return m_eType;
        }
        private uint GetRevision() { return m_uiRevision; }

        /// <summary>
        /// Gives 128 for an accepted block and 0 for a rejected one, because the buffer list is
        /// filled only after IsSupported passes.
        /// </summary>
        public override uint GetSize()
        {
            return (uint)m_daui8EdidExtBuffer.Count;
        }
        /// <summary>
        /// Returns false without checking when the block was rejected. The list is copied to an
        /// array for the ref parameter and then rebuilt from that array, so it reflects whatever
        /// the helper left there.
        /// </summary>
        public override bool IsChecksumValid()
        {
            var bIsValid = false;

            if (m_daui8EdidExtBuffer.Count == msc_uiCeaExtDefaultSize)
            {
                var aui8TempBuffer = m_daui8EdidExtBuffer.ToArray();
              
                bIsValid = EdidUtils.Is8BitsChecksumValid(
                    (uint)m_daui8EdidExtBuffer.Count,
                    ref aui8TempBuffer);
                m_daui8EdidExtBuffer = new List<byte>(aui8TempBuffer);
            }

            return bIsValid;
        }


        /// <summary>
        /// Indices from 0 to the video count minus 1 address m_dauiVideoCodes, and the rest address
        /// m_daui420VideoCodes. A code in both lists is counted twice, once as 4:2:0.
        /// </summary>
        public override uint GetStandardCount()
        {

            return (uint)(m_dauiVideoCodes.Count + m_daui420VideoCodes.Count);
        }
        /// <summary>
        /// Decodes the stored code at uiIndex to a VIC and fills poVidParam from it. For example,
        /// with video codes [0x10, 0x04] and 4:2:0 codes [0x61], index 2 gives uiTemp 0 and code
        /// 0x61, which is VIC 97, with the 4:2:0 color space flag set.
        /// </summary>
        public override bool GetStandard(uint uiIndex, ref VidParamTiming poVidParam, ref bool? pbNative)
        {
            if (uiIndex >= GetStandardCount())
            {
                return false;
            }

            if (poVidParam == null)
            {
                return false;
            }

            poVidParam.ClearData();

            // A null pbNative stays null here and in ExtractSvdCodeInfo; only a caller that passes
            // a value gets the native flag back.
            if (pbNative.HasValue)
                pbNative = false;

            var uiVIC = (uint)(0);
            var bIs420 = false;

            if (uiIndex < (uint)m_dauiVideoCodes.Count)
            {
                // ExtractSvdCodeInfo rejects codes 0, 0x80, 0xFE and above, so the method returns
                // false for them before any VIC lookup.
                if (!ExtractSvdCodeInfo(m_dauiVideoCodes[(int)(uiIndex)], ref uiVIC, ref pbNative)) 
                    return false;
            }
            else
            {
                // Subtracting the video count turns the shared index into a position in the 4:2:0
                // list.
                var uiTemp = (int)(uiIndex) - m_dauiVideoCodes.Count;


                // make sure the temp value is good.
                if (uiTemp >= 0 && uiTemp < m_daui420VideoCodes.Count)
                {
                    if (!ExtractSvdCodeInfo(m_daui420VideoCodes[uiTemp], ref uiVIC, ref pbNative)) return false;
                    bIs420 = true;
                }
            }



            if (uiVIC == 0)
            {
                // Unable to find standard information from CEA Vsdb Block.
                return false;
            }

            // The 4:2:0 flag is applied after the lookup, even when the lookup reports failure;
            // the return value is the lookup's own result.
            var bUpdated = VidParamCea.GetVidParamFromVic(uiVIC, poVidParam);

            poVidParam.Set420ColorSpace(bIs420);
            return bUpdated;
        }

        public override uint GetDetailedCount() { return (uint)m_dapoDetailedTimingRaw.Count; }


        /// <summary>
        /// The index is a position in m_dapoDetailedTimingRaw, which follows the order the
        /// descriptors appear in the block. Converting the raw descriptor is left to EdidUtils.
        /// </summary>
        public override bool GetDetailed(uint uiIndex, ref VidParamTiming poVidParam)
        {
            if (uiIndex >= m_dapoDetailedTimingRaw.Count)
            {
                return false;
            }

            if (poVidParam == null)
            {
                return false;
            }

            poVidParam.ClearData();

            // Created from CEA block. This is not a native EDID Detailed Timing.

            var poDetailedTiming = m_dapoDetailedTimingRaw[(int)uiIndex];

            if ((object)poDetailedTiming == null)
            {
                return false;
            }

            return EdidUtils.ConvertDetailedDescriptorToVidParam(ref poDetailedTiming, ref poVidParam); ;
        }

        /// <summary>
        /// Fills m_dauiVideoCodes and m_daui420VideoCodes in five passes. Each pass walks every
        /// matching data block by increasing index until GetDataBlockOffset returns 0.
        /// dauiModesFound records, in order, every code seen in the first three passes, supported
        /// or not, because the 4:2:0 capability map in pass four addresses codes by their position
        /// in it.
        /// </summary>
        private uint ExtractStandardTimings()
        {

            var dauiModesFound = new List<uint>();
            var uiStandardIndex = (uint)(0);
            uint uiVideoDataBlockLength = 0x0;
            // Offset of the VIDEO svd block.
            // SVD usually specify resolution with VIC or NTSC/PAL stuff.

            var uiOffset = GetDataBlockOffset(
                EdidExtBlockCEA861.ECea861_DataBlockTags.DATABLOCKTAG_VIDEO,
                uiStandardIndex++,
                ref uiVideoDataBlockLength);

            

            // Pass one: every payload byte of each Video data block is one short video descriptor.
            // Supported codes are added once each, and duplicates are compared on the raw byte, so
            // 0x10 and 0x90, which both decode to VIC 16, are both kept.
            while (uiOffset != 0x0)
            {
                for (uint uiCurrent = 0; uiCurrent < uiVideoDataBlockLength; uiCurrent++)
                {
                    var uiValueIndex = uiOffset + uiCurrent;
                    // GetDataBlockOffset has already checked that the payload fits in the buffer,
                    // so this index stays in range.
                    var uiCurrentSvdCode = m_daui8EdidExtBuffer[(int)uiValueIndex];

                    // Check for supported mode and add then to the supported mode list.
                    if (IsSupportedSvd(uiCurrentSvdCode))
                    {
                        if (!m_dauiVideoCodes.Contains(uiCurrentSvdCode))
                        {
                            m_dauiVideoCodes.Add(uiCurrentSvdCode);
                        }
                    }
                    // Appended unconditionally, so positions in dauiModesFound match the
                    // descriptor order even when a code is unsupported.
                    dauiModesFound.Add(uiCurrentSvdCode);

                }
                uiOffset = GetDataBlockOffset(
                    EdidExtBlockCEA861.ECea861_DataBlockTags.DATABLOCKTAG_VIDEO,
                    uiStandardIndex++,
                    ref uiVideoDataBlockLength);
            }

          
         

            // These resets are needed because each search starts again at index 0 for a new tag.
            uiStandardIndex = 0x0;
            uiVideoDataBlockLength = 0x0;
            // HDMI 1.x specification specifc extraction.

            uiOffset = GetDataBlockOffset(
                EdidExtBlockCEA861.ECea861_DataBlockTags.DATABLOCKTAG_VENDOR_SPECIFIC,
                uiStandardIndex++,
                ref uiVideoDataBlockLength);

            // Pass two: vendor-specific blocks. The buffer from the payload onward is copied into
            // an array the size of the whole buffer, with the remaining bytes left zero, and
            // handed to Hdmi1xVsdb along with the payload length.
            while (uiOffset != 0x0)
            {
                var temp = new byte[m_daui8EdidExtBuffer.Count];
                MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), (int)uiOffset, m_daui8EdidExtBuffer.Count - (int)uiOffset).CopyTo(temp, 0);

                if (Hdmi1xVsdb.IsSupported(uiVideoDataBlockLength, ref temp))
                {
                    var poVsdb = new Hdmi1xVsdb(uiVideoDataBlockLength, ref temp);
                    var uiOffsetStandard = (uint)0x0;
                    // EnumCea861Vic is called with increasing indices, and a return of 0 ends the
                    // enumeration. Each value is recorded in dauiModesFound after the Video data
                    // block codes.
                    var uiNewStandard = poVsdb.EnumCea861Vic(uiOffsetStandard++);

                    while (uiNewStandard != 0x0)
                    {
                        dauiModesFound.Add(uiNewStandard);
                        if (IsSupportedSvd(uiNewStandard))
                        {
                            if (!m_dauiVideoCodes.Contains(uiNewStandard))
                            {
                                m_dauiVideoCodes.Add(uiNewStandard);
                            }
                        }
                        uiNewStandard = poVsdb.EnumCea861Vic(uiOffsetStandard++);
                    }
                }

                uiOffset = GetDataBlockOffset(
                    EdidExtBlockCEA861.ECea861_DataBlockTags.DATABLOCKTAG_VENDOR_SPECIFIC,
                    uiStandardIndex++,
                    ref uiVideoDataBlockLength);

            }

            uiStandardIndex = 0x0;
            uiVideoDataBlockLength = 0x0;
            // HDMI 1.x specification Vendor specifc extraction.
            uiOffset = GetDataBlockOffset(
                EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_VENDOR_SPECIFIC_VIDEO,
                uiStandardIndex++,
                ref uiVideoDataBlockLength);

            // Pass three repeats pass two for extended-tag vendor-specific video blocks; the
            // offset and length here exclude the extended tag byte.
            while (uiOffset != 0x0)
            {

                var temp = new byte[m_daui8EdidExtBuffer.Count];
                MarshallHelper.SubArray(m_daui8EdidExtBuffer.ToArray(), (int)uiOffset, m_daui8EdidExtBuffer.Count - (int)uiOffset).CopyTo(temp, 0);

                if (Hdmi1xVsdb.IsSupported(uiVideoDataBlockLength, ref temp))
                {
                    var poVsdb = new Hdmi1xVsdb(uiVideoDataBlockLength, ref temp);
                    var uiOffsetStandard = (uint)0x0;
                    var uiNewStandard = poVsdb.EnumCea861Vic(uiOffsetStandard++);

                    while (uiNewStandard != 0x0)
                    {
                        dauiModesFound.Add(uiNewStandard);
                        if (IsSupportedSvd(uiNewStandard))
                        {
                            if (!m_dauiVideoCodes.Contains(uiNewStandard))
                            {
                                m_dauiVideoCodes.Add(uiNewStandard);
                            }
                        }
                        uiNewStandard = poVsdb.EnumCea861Vic(uiOffsetStandard++);
                    }
                }

                uiOffset = GetDataBlockOffset(
                    EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_VENDOR_SPECIFIC_VIDEO,
                    uiStandardIndex++,
                    ref uiVideoDataBlockLength);
            }

            // Video 420 capability map.

            uiStandardIndex = 0x0;
            uiVideoDataBlockLength = 0x0;
            // HDMI 1.x 420 specification capablity bitmap.

            uiOffset = GetDataBlockOffset(
                EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_YCBCR_420_CAPABILITY,
                uiStandardIndex++,
                ref uiVideoDataBlockLength);

            // Pass four: the YCbCr 4:2:0 capability map. It must run after passes one to three,
            // because it reads dauiModesFound and m_dauiVideoCodes.
            while (uiOffset != 0x0)
            {
             
                // A map with no bytes after the extended tag marks every code collected so far in
                // m_dauiVideoCodes as 4:2:0.
                if (uiVideoDataBlockLength == 0)
                {
                    // All capability map are 420.
                    m_daui420VideoCodes.AddRange(m_dauiVideoCodes);
                }
                else
                {
                    for (uint uiCurrent = 0; uiCurrent < uiVideoDataBlockLength; uiCurrent++)
                    {
                        var uiValueIndex = uiOffset + uiCurrent;
                        var uiCurrentSvdCodeMask = m_daui8EdidExtBuffer[(int)uiValueIndex];

                        // Bits are read least significant first: bit b of map byte n selects
                        // dauiModesFound[n * 8 + b]. For example, map bytes 0x05 and 0x01 select
                        // positions 0, 2 and 8, and positions past the end of dauiModesFound are
                        // skipped.
                        for (uint uiCurrentBit = 0; uiCurrentBit < 8; uiCurrentBit++)
                        {
                            if (((uiCurrentSvdCodeMask & (0x0000001 << (int)uiCurrentBit)) >> (int)uiCurrentBit) == 0x1)
                            {
                                var uiIndex = uiCurrent * 8 + uiCurrentBit;
                                if (uiIndex < dauiModesFound.Count)
                                {
                                    var uiSvdCode = dauiModesFound[(int)uiIndex];
                                    if (IsSupportedSvd(uiSvdCode))
                                    {
                                        if (!m_daui420VideoCodes.Contains(uiSvdCode))
                                        {
                                            m_daui420VideoCodes.Add(uiSvdCode);
                                        }
                                    }
                                }
                            }
                        }


                    }
                }
     
                uiOffset = GetDataBlockOffset(
                    EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_YCBCR_420_CAPABILITY,
                    uiStandardIndex++,
                    ref uiVideoDataBlockLength);
            }


    

            uiStandardIndex = 0x0;
            uiVideoDataBlockLength = 0x0;

            // HDMI 1.x 420 specification.
            uiOffset = GetDataBlockOffset(
               EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_YCBCR_420,
               uiStandardIndex++,
               ref uiVideoDataBlockLength);

            // Offset of the VIDEO svd block.
            // SVD usually specify resolution with VIC or NTSC/PAL stuff.

            while (uiOffset != 0x0)
            {
                // Pass five: each payload byte of a YCbCr 4:2:0 video block is a short video
                // descriptor. Supported codes join the 4:2:0 list once each and are not recorded
                // in dauiModesFound.
                for (uint uiCurrent = 0; uiCurrent < uiVideoDataBlockLength; uiCurrent++)
                {
                    var uiValueIndex = uiOffset + uiCurrent;
                    var uiCurrentSvdCode = m_daui8EdidExtBuffer[(int)uiValueIndex];

                    // Check for supported mode and add then to the supported mode list.
                    if (IsSupportedSvd(uiCurrentSvdCode))
                    {
                        if (!m_daui420VideoCodes.Contains(uiCurrentSvdCode))
                        {
                            m_daui420VideoCodes.Add(uiCurrentSvdCode);
                        }
                    }

                }

                uiOffset = GetDataBlockOffset(
                EdidExtBlockCEA861.ECea861_DataBlockExtTags.DATABLOCKEXTTAG_YCBCR_420,
                uiStandardIndex++,
                ref uiVideoDataBlockLength);
            }

            return GetStandardCount();
        }
        /// <summary>
        /// Asks GetDetailedTimingsOffset for descriptors 0, 1, 2 and so on, and marshals each
        /// returned offset into an SEdidDetailedRaw until it returns 0. The sub-array runs from the
        /// offset to the end of the buffer, and GetDetailedTimingsOffset has already checked that a
        /// full descriptor fits there.
        /// </summary>
        private uint ExtractDetailedTimings()
        {
            var uiDetailedTimingIndex = (uint)0x0;
            var uiOffset = GetDetailedTimingsOffset(uiDetailedTimingIndex++);
            while (uiOffset != 0x0)
            {
       
                var poDescriptor =    MarshallHelper.ByteArrayToStructure<EdidUtils.SEdidDetailedRaw>(
                         MarshallHelper.SubArray<byte>(m_daui8EdidExtBuffer.ToArray(), (int)uiOffset,
                                                m_daui8EdidExtBuffer.Count - (int) uiOffset));
                      

                m_dapoDetailedTimingRaw.Add(poDescriptor);
                uiOffset = GetDetailedTimingsOffset(uiDetailedTimingIndex++);
            }

            return (uint)m_dapoDetailedTimingRaw.Count;
        }
        /// <summary>
        /// Computes where descriptor number uiDetailedTimingIndex starts, or returns 0 when there
        /// is none. Descriptors are packed back to back from the offset in byte 2, and their count
        /// is capped so that none reaches the checksum byte at 0x7F.
        /// </summary>
        private uint GetDetailedTimingsOffset(uint uiDetailedTimingIndex)
        {
            var uiOffset            = (uint)m_daui8EdidExtBuffer[(int)(EdidExtBlockCEA861.ECea861_Offsets.OFFSET_DETAILED_DESCRIPTOR_OFFSET)];
            var uiDetailedTimingSize = (uint)Marshal.SizeOf(default(EdidUtils.SEdidDetailedRaw));
            // If byte 2 is 0, index 0 gets offset 0, which callers read as no descriptor, so such
            // a block has no detailed timings.
            if (uiOffset >= msc_uiCeaExtDefaultSize || uiOffset >= (uint)m_daui8EdidExtBuffer.Count || uiDetailedTimingSize == 0)
            {
                return 0x0;
            }
            // The 1 reserves the checksum byte. For example, if byte 2 holds 0x20 and the
            // descriptor structure is 18 bytes, (128 - 32 - 1) / 18 = 5, so indices 0 to 4 are
            // allowed and index 4 starts at 32 + 4 * 18 = 104.
            var uiMaxDetailedDescriptorCount    = (uint)((msc_uiCeaExtDefaultSize- uiOffset - 1) / uiDetailedTimingSize);

            if (uiDetailedTimingIndex >= uiMaxDetailedDescriptorCount)
            {
                return 0x0;
            }
            var uiDetailedDescriptorOffset = uiOffset + uiDetailedTimingIndex * uiDetailedTimingSize;

            if (uiDetailedDescriptorOffset + uiDetailedTimingSize > (uint)m_daui8EdidExtBuffer.Count)
            {
                return 0x0;
            }

            // A descriptor whose first two bytes are both zero ends the list, and no descriptor
            // after it is returned. In EDID these bytes hold the pixel clock, and zero marks a
            // descriptor that is not a timing.
            if (m_daui8EdidExtBuffer[(int)(uiDetailedDescriptorOffset)] == 0x0 &&
                m_daui8EdidExtBuffer[(int)(uiDetailedDescriptorOffset + 1)] == 0x0)
            {
                return 0x0;
            }
            return uiDetailedDescriptorOffset;
        }
        /// <summary>
        /// Get the offset of the CTA Data Block tag base on the tag value of the index.
        /// </summary>
        /// <param name="eDataBlockTag">eDataBlockTag Values to check with.</param>
        /// <param name="uiDataBlockIndex"> Index of the value to extract.</param>
        /// <param name="puiDataBlockLenght">Size of the data block associate with the tag.</param>
        /// <returns>offset of the data block or 0x0 if nothing is found.</returns>
        private uint GetDataBlockOffset(EdidExtBlockCEA861.ECea861_DataBlockTags eDataBlockTag, uint uiDataBlockIndex, ref uint puiDataBlockLenght)
        {

            var uiOffset           = (uint)0x0;
            puiDataBlockLenght      = (uint)0x0;
            // Walks the headers from byte 4 up to the offset in byte 2, counting blocks whose tag
            // matches. It returns the payload start and length of the match numbered
            // uiDataBlockIndex, or 0 if there is none. For example, a 0x43 header at byte 4 is a
            // Video block of length 3 with payload in bytes 5 to 7, so index 0 of the Video tag
            // returns 5, and the next header would be read at byte 8.
            var uiRevison           = GetRevision();

            // Check version to make sure DTD are supported.
            if (uiRevison < (uint)EdidExtBlockCEA861.ECea861_Revisions.REVISION_3) { return 0x0; }

            var uiEndOfDataOffset   = (uint)m_daui8EdidExtBuffer[(int)(EdidExtBlockCEA861.ECea861_Offsets.OFFSET_DETAILED_DESCRIPTOR_OFFSET)];
            // Values from 0 to 4 leave no room for any data block.
            if (uiEndOfDataOffset<=(uint)EdidExtBlockCEA861.ECea861_Offsets.OFFSET_DATA)
                {
                return 0x0; // Block not usable.
            }
            // Clamping keeps the header walk inside the buffer list.
            if (uiEndOfDataOffset > (uint)m_daui8EdidExtBuffer.Count)
            {
                uiEndOfDataOffset = (uint)m_daui8EdidExtBuffer.Count;
            }

            // -1 for the checksum value.
            var uiIndex    = (uint)EdidExtBlockCEA861.ECea861_Offsets.OFFSET_DATA;
            var uiFoundValueIndex = (uint)0x0;
            // Search for the index th data block that have the specific tag.
            while (uiOffset == 0x0 && uiIndex < uiEndOfDataOffset)
            {
                var psDataBlockHeader = MarshallHelper.ByteArrayToStructure<EdidExtBlockCEA861.SDataBlockHeader>(MarshallHelper.SubArray<byte>(m_daui8EdidExtBuffer.ToArray(), (int)uiIndex, 1));


                var usLength = psDataBlockHeader.UILength;

                // The bound is checked against the buffer length, not against byte 2. A block that
                // would run past the buffer ends the walk, so blocks after it are not searched.
                if (uiIndex + 1u + usLength > (uint)m_daui8EdidExtBuffer.Count)
                {
                    break;
                }

                if (psDataBlockHeader.UITag == (byte) eDataBlockTag)
                {
                    // Compare the data block value with the wanted index.
                    if (uiDataBlockIndex == uiFoundValueIndex)
                    {
                        uiOffset = uiIndex + 1; // We need to add 1 because block header is size 1 beside the length.
                        puiDataBlockLenght = usLength;
                    }
                    // Counted only for matching tags, so uiDataBlockIndex numbers the blocks of
                    // this tag alone, in the order they appear.
                    uiFoundValueIndex++;
                }

                // Increment the data search.
                uiIndex += usLength + 1u;
            }

            return uiOffset;
        }
        /// <summary>
        /// Finds the tag 7 block numbered uiDataBlockIndex among those whose first payload byte
        /// equals eDataBlockExtTag, and returns the offset and length that follow that byte. For
        /// example, a 0xE2 header at byte 0x10 with byte 0x11 equal to 0x0E gives offset 0x11 and
        /// length 2 from the first overload, and offset 0x12 and length 1 here for the YCbCr 4:2:0
        /// video tag.
        /// </summary>
        private uint GetDataBlockOffset(EdidExtBlockCEA861.ECea861_DataBlockExtTags eDataBlockExtTag, uint uiDataBlockIndex, ref uint puiDataBlockLenght)
        {
            var uiOffset        = (uint)0x0;
            puiDataBlockLenght  = (uint)0x0;
            // Used Extended Tag search for all the available Use Extended Tag blocks.
            var uiIndex    = (uint)0x0;
            var uiLen      = (uint)0x0; // Converted tag size.
            var uiFoundValueIndex = (uint)0x0;

            uint uiOffsetExtTag;
            // uiIndex counts every tag 7 block, while uiFoundValueIndex counts only those with the
            // wanted extended tag. The scan stops at the first tag 7 block of length 0, which has
            // no extended tag byte, and any blocks after it are not searched.
            while (((uiOffsetExtTag = GetDataBlockOffset(EdidExtBlockCEA861.ECea861_DataBlockTags.DATABLOCKTAG_USE_EXTENDED_TAG, uiIndex++, ref uiLen)) != 0x0) && (uiOffset == 0x0 && uiLen > 0x0))
            {

                if (m_daui8EdidExtBuffer[(int)(uiOffsetExtTag)] == (uint)eDataBlockExtTag)
                {
                    // Compare the data block value with the wanted index.
                    if (uiDataBlockIndex == uiFoundValueIndex)
                    {
                        uiOffset = uiOffsetExtTag + 1;
                        // The extended tag byte is excluded from the length, so an extended block
                        // with nothing after its tag gives length 0 with a valid offset. Pass four
                        // of ExtractStandardTimings relies on that case.
                        puiDataBlockLenght = uiLen - 1;
                    }
                    uiFoundValueIndex++;
                }
            }

            return uiOffset;
        }
        /// <summary>
        /// Extract Vic from the short video descriptor bitfield.
        /// </summary>
        /// <param name="uiSvdCode"> short video descriptor bitfield. (always less than 254)</param>
        /// <param name="puiVic">For native 0 is returned.(7 bits length) check CEA861 VicMode enum.</param>
        /// <param name="pbNative">extraction from a SDTV native code.</param>
        private bool ExtractSvdCodeInfo(uint uiSvdCode, ref uint puiVic, ref bool ? pbNative)
        {
            // Decodes one short video descriptor value by range. Values 0x01 to 0x7F give the
            // value itself as the VIC. Values 0x81 to 0xC0 give the low 7 bits (1 to 64) with the
            // native flag set. Values 0xC1 to 0xFD give the whole value as the VIC. Values 0,
            // 0x80, and 0xFE and above return false with VIC 0. For example, 0x90 gives VIC 16 as
            // native, and 0xC1 gives VIC 193.
            var bFound = false;
            var uiVicFounded = (uint)0x0;
            var bNativeFlagFounded = false;


            if (uiSvdCode > 0x0)
            {
                if (uiSvdCode >= 0x01 && uiSvdCode <= 0x40)
                {
                    // IT Vesa mode like 800x600 etc.
                    uiVicFounded = (uiSvdCode & 0x7F);
                    bNativeFlagFounded = false;
                    bFound = true;
                }
                else if (uiSvdCode >= 0x41 && uiSvdCode <= 0x7F)
                {
                    uiVicFounded = (uiSvdCode & 0x7F);
                    bNativeFlagFounded = false;
                    bFound = true;
                }
                else if (uiSvdCode == 0x80)
                {
                    // No VIC information.
                    // HDTV mode interlaced 39 with VIC = 0.
                    uiVicFounded = 0x0;
                    bNativeFlagFounded = false;
                }
                else if (uiSvdCode >= 0x81 && uiSvdCode <= 0xC0)
                {
                    uiVicFounded = (uiSvdCode & 0x7F);
                    bNativeFlagFounded = true;
                    bFound = true;
                }
                else if (uiSvdCode >= 0xC1 && uiSvdCode <= 0xFD)
                {
                    uiVicFounded = uiSvdCode;
                    bNativeFlagFounded = false;

                    bFound = true;
                }
                else if (uiSvdCode == 0xFE)
                {
                    // Unconfirmed code, nothing to extract.
                }
            }

            // puiVic is always written, as 0 when nothing was decoded, while pbNative is written
            // only when the caller passed a value.
            puiVic = uiVicFounded;
            if (pbNative != null)
                pbNative = (bNativeFlagFounded);
          

            return bFound;
        }
        private bool IsSupportedSvd(uint uiSvd)
        {
            // A code counts as supported only if it decodes to a non-zero VIC that
            // VidParamCea.IsVicSupported accepts. The native flag is not needed here, so bNative
            // is passed as null and stays null.
            var bFound = false;
            uint uiVic = (uint)0x0; // name compatibility.
            bool? bNative = null;


            
            if ( !ExtractSvdCodeInfo(uiSvd, ref uiVic, ref bNative))
            {
                return false;
            }

            // Video Mode aren't supported.
            if ( uiVic == 0x0)
            {
                return false;
            }


            var pVid = VidParamCea.IsVicSupported(uiVic);




            bFound = pVid;

            if (!bFound) { return false; }

       

            if (!bFound)
            {
                return false;
            }


            return true;
        }
    }
}
