/*
 * Holds a raw EDID byte buffer: the first block goes to the base class, and each following block
 * becomes an extension block object. Size, checksum and timing queries combine the base result
 * with the extension results. Timing indices form one flat range, with the main block first and
 * then each extension in buffer order. Tiled-topology queries look only at the extensions and take
 * the first one that answers. SetEdidBuffer fills all of this state after clearing any previous
 * state, and equality and hashing compare only the stored raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EdidParser
{
    internal class Edid : EdidBase
    {
        /// <summary>
        /// A copy of the whole input buffer, extension bytes included; Equals, GetHashCode and
        /// GetEdidBuffer read from it.
        /// </summary>
        private List<byte>? edidData = new List<byte>();
        /// <summary>
        /// Extension blocks in buffer order, holding only those that CreateExtensionBlock returned
        /// as non-null.
        /// </summary>
        private List<EDIDExtBlock>? extensionBlocks = new List<EDIDExtBlock>();

        public Edid() : base()
        {
            ClearEdidBuffer();
        }

        ~Edid()
        {
            ClearEdidBuffer();
        }

        public static bool operator ==(Edid first, Edid second)
        {
            // When both sides are null, ReferenceEquals gives true; when only the first is null,
            // the call to Equals is skipped and the result is false.
            return ReferenceEquals(first, second) || (!ReferenceEquals(first, null) && first.Equals(second));
        }

        public static bool operator !=(Edid first, Edid second)
        {
            return !(first == second);
        }

        public override bool Equals(Object? obj)
        {
            // If parameter is null return false.
            if (obj == null || !(obj is Edid))
            {
                return false;
            }

            Edid? other = obj as Edid;

            // Equal when both refer to the same list, or both lists are non-null and hold the same
            // bytes in order; base state and extension blocks are not compared.
            return this.edidData == other.edidData || (this.edidData != null && other.edidData != null && this.edidData.SequenceEqual(other.edidData));
        }

        public override int GetHashCode()
        {
            long value = 0;
            if (edidData != null)
            {
                foreach (Byte element in edidData)
                {
                    // Shifts the running value left by 2, ORs in the value shifted right by 30,
                    // then adds the byte; for bytes 1 then 2 this gives 0→1, then (4|0)+2 = 6.
                    // Because value is a long, bits above bit 31 stay and the final cast keeps
                    // only the low 32.
                    value = (value << 2 | (value >> 30)) + element.GetHashCode();
                }
            }

            return (int)value;
        }

        public override bool ClearEdidBuffer()
        {
            // Resets the base block state first, then empties both lists.
            base.ClearEdidBuffer();
            edidData.Clear();
            extensionBlocks.Clear();
            return true;
        }

        public override bool SetEdidBuffer(ref byte[] buffer, uint bufferSize)
        {
            // Every call starts from an empty object, so a null buffer or a size of zero leaves it
            // cleared and still returns true.
            ClearEdidBuffer();

            if (buffer != null && bufferSize != 0)
            {
                // Bad buffer size.
                if (bufferSize % 128 != 0)
                {
                    return false;
                }

                // Stored before the base parse, so on a later false return edidData still holds
                // the new bytes.
                edidData = new List<byte>(buffer);
                if (!base.SetEdidBuffer(ref buffer, bufferSize))
                {
                    return false;
                }

                // Extensions are parsed only when the buffer is longer than the base block and the
                // extension flag is non-zero.
                if (bufferSize > base.GetSize() && this.GetExtensionFlag() > 0)
                {
                    // Windows reports that there are HDMI(270) extensions, but the Edid only reports the max used extension in the block, so there needs to be some adjustments.
                    if (bufferSize >> 7 != this.GetExtensionFlag() + 1)
                    {
                        return false;
                    }

                    // remainingSize starts at the bytes after the base block and drops by one
                    // extension size each pass, so the loop stops once less than a full extension
                    // is left.
                    for (uint remainingSize = bufferSize - base.GetSize(); remainingSize >= EDIDExtBlock.msc_uiExtDefaultSize; remainingSize -= EDIDExtBlock.msc_uiExtDefaultSize)
                    {
                        // The bytes already consumed give the offset of the current block. If the
                        // base size is 128 and the buffer is 384, the offsets are 128 and then
                        // 256.
                        uint remainedSize = bufferSize - remainingSize;
                        // The slice runs from the offset to the end of the buffer, so the
                        // extension size passed next tells the factory how much of it to use.
                        byte[] data = MarshallHelper.SubArray<byte>(buffer, (int)remainedSize, buffer.Length - (int)remainedSize);
                        EDIDExtBlock? extensionBlock = EDIDExtBlock.CreateExtensionBlock(EDIDExtBlock.msc_uiExtDefaultSize, ref data);
                        // A null result is skipped, so extensionBlocks can hold fewer entries than
                        // the extension flag states.
                        if (extensionBlock != null)
                        {
                            extensionBlocks.Add(extensionBlock);
                        }
                    }
                }
            }

            return true;
        }

        public override uint GetEdidBuffer(uint bufferSize, ref byte[] buffer)
        {
            uint currentBufferSize = 0;
            if (buffer != null)
            {
                // Copies from the start of edidData no more than the caller's bufferSize or
                // GetSize, which counts only the base block and the parsed extensions. Returns the
                // number of bytes copied, which is 0 for a null buffer.
                currentBufferSize = Math.Min(bufferSize, this.GetSize());
                MarshallHelper.SubArray(this.edidData.ToArray(), 0, (int)currentBufferSize).CopyTo(buffer, 0);
            }

            return currentBufferSize;
        }

        public override uint GetSize()
        {
            uint size = base.GetSize();
            foreach (EDIDExtBlock extensionBlock in extensionBlocks)
            {
                size += extensionBlock.GetSize();
            }

            return size;
        }

        public override bool IsChecksumValid()
        {
            bool checksumValid = base.IsChecksumValid();
            // The loop body is empty; the update clause checks each extension in turn after the
            // base block and stops at the first one that is invalid.
            for (int i = 0; checksumValid && i < this.extensionBlocks.Count; checksumValid = this.extensionBlocks[i].IsChecksumValid(), i++)
            {
                // Do nothing.
            }

            return checksumValid;
        }

        // The number of established timings.
        public override uint GetEstablishedCount(bool isVesaCompliantOnly = true)
        {
            // Only the main block is consulted; extensions add no established timings here.
            return base.GetEstablishedCount(isVesaCompliantOnly);
        }

        // Gets a timing provided by an established timing.
        public override bool GetEstablished(uint index, VidParamTiming videoParameters, bool isVesaCompliantOnly = true)
        {
            return base.GetEstablished(index, videoParameters, isVesaCompliantOnly);
        }

        // The number of additional standard timings supported by the main block and any extensions.
        public override uint GetStandardCount()
        {
            uint standardCount = base.GetStandardCount();
            foreach (EDIDExtBlock extensionBlock in this.extensionBlocks)
            {
                standardCount += extensionBlock.GetStandardCount();
            }

            return standardCount;
        }

        // Gets a standard timing.
        public override bool GetStandard(uint index, VidParamTiming videoParameters, ref bool? isNative)
        {
            bool gotStandard = false;
            // Maps a flat index across blocks. With 8 base timings and extensions holding 2 and 3,
            // index 11 becomes 3, then drops to 1 after skipping the first extension, and is read
            // as entry 1 of the second.
            uint standardCount = base.GetStandardCount();
            // Check for main block.
            if (index < standardCount)
            {
                gotStandard = base.GetStandard(index, videoParameters, ref isNative);
            }
            else if (extensionBlocks.Count != 0)
            {
                // Otherwise check if we can get index from an extension.
                uint indexExtension = index - standardCount;
                // Search all available extensions.
                for (int i = 0; !gotStandard && i != extensionBlocks.Count; ++i)
                {
                    // An index past the total matches no block, so gotStandard stays false.
                    EDIDExtBlock? extensionBlock = extensionBlocks[i];

                    // Extension has at least 1 more standard timing, return it.
                    if (extensionBlock != null && indexExtension < extensionBlock.GetStandardCount())
                    {
                        gotStandard = extensionBlock.GetStandard(indexExtension, ref videoParameters, ref isNative);
                    }
                    // Otherwise skip this extension and keep going.
                    else if (extensionBlock != null)
                    {
                        indexExtension -= extensionBlock.GetStandardCount();
                    }
                }
            }

            return gotStandard;
        }

        // The number of additional detailed timings supported by the main block and any extensions.
        public override uint GetDetailedCount()
        {
            // Sums detailed timings over the base block and every parsed extension.
            uint standardCount = base.GetDetailedCount();
            foreach (EDIDExtBlock extensionBlock in this.extensionBlocks)
            {
                standardCount += extensionBlock.GetDetailedCount();
            }

            return standardCount;
        }

        // Gets a detailed timing.
        public override bool GetDetailed(uint index, VidParamTiming videoParameters)
        {
            bool gotStandard = false;
            // Uses the same flat-index mapping as GetStandard, with the base detailed count as the
            // first range.
            uint standardCount = base.GetDetailedCount();
            // Check for main block.
            if (index < standardCount)
            {
                gotStandard = base.GetDetailed(index, videoParameters);
            }
            else if (extensionBlocks.Count != 0)
            {
                // Otherwise check if we can get index from an extension.
                uint indexExtension = index - standardCount;
                // Search all available extensions.
                for (int i = 0; !gotStandard && i != extensionBlocks.Count; ++i)
                {
                    EDIDExtBlock? extensionBlock = extensionBlocks[i];

                    // Extension has at least 1 more detailed timing, return it.
                    if (extensionBlock != null && indexExtension < extensionBlock.GetDetailedCount())
                    {
                        gotStandard = extensionBlock.GetDetailed(indexExtension, ref videoParameters);
                    }
                    // Otherwise skip this extension and keep going.
                    else if (extensionBlock != null)
                    {
                        indexExtension -= extensionBlock.GetDetailedCount();
                    }
                }
            }

            return gotStandard;
        }

        //True if display is part of a tiled topology.
        public bool IsDisplayPartOfTiledTopology()
        {
            bool isDisplayPartOfTiledTopology = false;
            // The update clause asks each extension in order and stops at the first that reports a
            // tiled topology; with no extensions the result is false.
            for (int i = 0; !isDisplayPartOfTiledTopology && i != extensionBlocks.Count; isDisplayPartOfTiledTopology = extensionBlocks[i].IsDisplayPartOfTiledTopology(), i++)
            {
                // Do nothing.
            }

            return isDisplayPartOfTiledTopology;
        }

        // Gets the tiled capabilities of the display.
        public bool GetTiledDisplayCapabilities(ref bool? isSingleEnclosure, ref bool? isBezelInfoAvailable, ref bool? isPartialUseTileLocation,
                                                    ref bool? isSingleUseTileLocation, ref bool? isSingleScaled, ref bool? isSingleCloned)
        {
            bool result = false;
            // The first extension that returns true fills the ref flags and ends the loop.
            for (int i = 0; !result && i != extensionBlocks.Count; result = extensionBlocks[i].GetTiledDisplayCapabilities(ref isSingleEnclosure, ref isBezelInfoAvailable, ref isPartialUseTileLocation,
                                                                                                                ref isSingleUseTileLocation, ref isSingleScaled, ref isSingleCloned), i++)
            {
                // Do nothing.
            }

            // When no extension answered, every flag is set to false rather than left null or
            // unchanged.
            if (!result)
            {
                isSingleEnclosure = false;
                isBezelInfoAvailable = false;
                isPartialUseTileLocation = false;
                isSingleUseTileLocation = false;
                isSingleScaled = false;
                isSingleCloned = false;
            }

            return result;
        }

        // Gets tiled topology information.
        public bool GetTopologyDescription(ref uint displayHorizontalLocationInTopology, ref uint displayVerticalLocationInTopology, ref uint topologyHorizontalSize,
                                                                    ref uint topologyVerticalSize, ref uint tileHorizontalSize, ref uint tileVerticalSize)
        {
            bool result = false;
            // The first extension that returns true supplies the location and size values.
            for (int i = 0; !result && i != extensionBlocks.Count; result = extensionBlocks[i].GetTopologyDescription(ref displayHorizontalLocationInTopology, ref displayVerticalLocationInTopology, ref topologyHorizontalSize,
                ref topologyVerticalSize, ref tileHorizontalSize, ref tileVerticalSize), i++)
            {
                // Do nothing.
            }

            // When no extension answered, every output is zeroed so callers never see stale
            // values.
            if (!result)
            {
                displayHorizontalLocationInTopology = 0;
                displayVerticalLocationInTopology = 0;
                topologyHorizontalSize = 0;
                topologyVerticalSize = 0;
                tileHorizontalSize = 0;
                tileVerticalSize = 0;
            }

            return result;
        }
    }
}
