namespace EdidParser
{
   /// <summary>
   /// Base for one extension block of a display's identification data. Subclasses come only from
   /// CreateExtensionBlock, and every query uses the block the caller passed in.
   /// </summary>
   public abstract class EDIDExtBlock
    {
        #region interface

        public abstract EType GetExtensionType();
        public abstract uint GetSize();
        public abstract bool IsChecksumValid();

        /// <summary>
        /// Gets the standard at the specified index.
        /// </summary>
        /// <param name="uiIndex">Index in the available list.</param>
        /// <param name="poVidParam">The vidparam to set the founded information in.</param>
        /// <returns>true if standard is found.</returns>
        public abstract bool GetStandard(uint uiIndex, ref VidParamTiming poVidParam,ref bool ? pbNative);

        /// <summary>
        /// Gets the number of standards available.
        /// </summary>
        /// <returns>The number of standards.</returns>
        public abstract uint GetStandardCount();

        public abstract uint GetDetailedCount();

        public abstract bool GetDetailed(uint uiIndex, ref VidParamTiming poVidParam);
        #endregion
        /// <summary>
        /// Tries the CEA-861 parser first and DisplayID second, so a buffer both would accept
        /// becomes a CEA block. Returns null when neither accepts the buffer, so callers must check
        /// before use.
        /// </summary>
        public static EDIDExtBlock CreateExtensionBlock(uint uiBufferSize, ref byte[] paui8Buffer)
        {
      
            EDIDExtBlock poEdidExtBlock = null;


            if (EdidExtBlockCEA861.IsSupported(uiBufferSize, ref paui8Buffer))
            {

               poEdidExtBlock = new EdidExtBlockCEA861(uiBufferSize, ref paui8Buffer);

            }
            else if (EdidExtBlockDisplayID.IsSupported(uiBufferSize, ref paui8Buffer))
            {
                poEdidExtBlock = new EdidExtBlockDisplayID(uiBufferSize, ref paui8Buffer);
            }
            else
            {
                return null;
            }
    

            return poEdidExtBlock;
        }

        #region DisplayID
        /// <summary>
        /// Determines whether the display is part of a tiled topology.
        /// </summary>
        /// <returns>true if the display is part fo a tiled topology.</returns>
        public virtual bool IsDisplayPartOfTiledTopology()
        {
            return false;
        }

        /// <summary>
        /// Gets the tiled display standard.
        /// </summary>
        /// <param name="pbSingleEnclosure">if true the display part of single physical enclosure.</param>
        /// <param name="pbBezelInfoAvailable">If true the display end up with pixel data.</param>
        /// <param name="pbPartialUseTileLocation">if true then pucTileLocation[0] and pucTileLocation[1] are in-use.</param>
        /// <param name="pbSingleUseTileLocation">if true then pucTileLocation[0] is in-use.</param>
        /// <param name="pbSingleScaled">if true then Intel SDVO Panning mode feature are supported.</param>
        /// <param name="pbSingleCloned">if true the multiple timing are advertised but only the first one are used.</param>
        /// <returns>true if the information are found.</returns>
        public virtual bool GetTiledDisplayCapabilities(
          ref bool? pbSingleEnclosure,
          ref bool? pbBezelInfoAvailable,
          ref bool? pbPartialUseTileLocation,
          ref bool? pbSingleUseTileLocation,
          ref bool? pbSingleScaled,
          ref bool? pbSingleCloned)
        {
            // Only outputs that already hold a value are overwritten with false. A null argument
            // means the caller did not ask for that item, and it stays null.
            if (pbSingleEnclosure.HasValue)
                pbSingleEnclosure = false;
            if (pbBezelInfoAvailable.HasValue)
                pbBezelInfoAvailable = false;
            if (pbPartialUseTileLocation.HasValue)
                pbPartialUseTileLocation = false;
            if (pbSingleUseTileLocation.HasValue)
                pbSingleUseTileLocation = false;
            if (pbSingleScaled.HasValue)
                pbSingleScaled = false;
            if (pbSingleCloned.HasValue)
                pbSingleCloned = false;

            // The base class knows no tiled topology, so this always reports false.
            return false;
        }

        /// <summary>
        /// Gets the topology description.
        /// </summary>
        /// <param name="ruiDisplayHorizontalLocationInTopology">The display horizontal location (0,0 is the top left) in the topology.</param>
        /// <param name="ruiDisplayVerticalLocationInTopology">The display vertical location (0,0 is the top left) in the topology.</param>
        /// <param name="ruiTopologyHorizontalSize">topology size in this display's natural orientation.</param>
        /// <param name="ruiTopologyVerticalSize">topology size in this display's natural orientation.</param>
        /// <param name="ruiTileHorizontalSize">tile size in this display's natural orientation.</param>
        /// <param name="ruiTileVerticalSize">tile size in this display's natural orientation.</param>
        /// <returns>true if the description is available.</returns>
        public virtual bool GetTopologyDescription(
            ref uint ruiDisplayHorizontalLocationInTopology,
            ref uint ruiDisplayVerticalLocationInTopology,
            ref uint ruiTopologyHorizontalSize,
            ref uint ruiTopologyVerticalSize,
            ref uint ruiTileHorizontalSize,
            ref uint ruiTileVerticalSize)
        {
            // All outputs are zeroed so the caller never reads leftover values, even though the
            // return is always false here.
            ruiDisplayHorizontalLocationInTopology = 0x0;
            ruiDisplayVerticalLocationInTopology = 0x0;
            ruiTopologyHorizontalSize = 0x0;
            ruiTopologyVerticalSize = 0x0;
            ruiTileHorizontalSize = 0x0;
            ruiTileVerticalSize = 0x0;

            return false;
        }

        #endregion


        protected EDIDExtBlock()
        {
 
        }
        // --- Edid Extension Block minimum Information ---
        public static uint msc_uiExtDefaultSize = 0x80; // default size of the edid extension block is 128 bytes.
        // --- Edid Extension Offsets  ---

        // Edid extension block data's (does not differ by the one described by Edid 1.3) :
        public enum EExtension_Offsets
        {
            /// <summary>
            /// Byte 0 of every extension block holds its type tag, which is compared against EType
            /// values.
            /// </summary>
            OFFSET_TAG = 0x000,  // 0x00 : EDID Extension tag
            /// <summary>
            /// The last byte of a 128-byte block (0x7F = 127) is the checksum.
            /// </summary>
            OFFSET_CHECKSUM = 0x7F,  // 0x7f : Checksum
        };

        // Valid extension type define by standard :
        public enum EType
        {
            /// <summary>
            /// Values match the tag byte at OFFSET_TAG. CEA-861 blocks are recognised by the value
            /// 0x2.
            /// </summary>
            EdidExtType_Unknown = 0x0,     // Unknown Extension Type
            EdidExtType_CEA = 0x2,    // CEA 861x Extension
            EdidExtType_VTB = 0x10,   // Video Timing Block Extension
            EdidExtType_DI = 0x40,    // Display Information Extension
            EdidExtType_LS = 0x50,    // Localized String Extension
            EdidExtType_DPVL = 0x60,    // Digital Packet Video Link Extension
            EdidExtType_DisplayID = 0x70,    // Display Device Data Block Extension (MFT ID3h).
            EdidExtType_Map = 0xF0,    // Extension Block Map
            EdidExtType_Custom = 0xFF    // Vendor Custom data
        };




    };
}
