/*
 * Parses one vendor-specific data block from a byte buffer and turns the short video codes found
 * in it into a list of CEA-861 video codes. IsSupported checks the buffer's size and its
 * three-byte identifier. The constructor calls it first, reads the fixed header, and only when the
 * header's video-present bit is set does it move past the optional latency bytes to read the video
 * section and its code list. EnumCea861Vic then hands out the stored codes by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace EdidParser
{
    /// <summary>
    /// After construction, a rejected buffer leaves both lists empty, so EnumCea861Vic returns 0
    /// for every index.
    /// </summary>
    internal class Hdmi1xVsdb
    {
        /// <summary>
        /// Several private fields share one byte offset so that each can act as its own bit field.
        /// Its property applies a mask and a shift to pick out its bits, so none of the raw fields
        /// should be read directly.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 8)]
        struct SHdmi1xVsdbHeader
        {
            [FieldOffset(0)]
            private byte aui8IeeeOui0;
            [FieldOffset(1)]
            private byte aui8IeeeOui1;
            [FieldOffset(2)]
            private byte aui8IeeeOui2;
            /// <summary>
            /// Offsets 3 and 4 each hold two nibbles. B and D come from the low nibble, and A and C
            /// from the high nibble. For example, a byte 3 of 0x21 gives A=2 and B=1.
            /// </summary>
            [FieldOffset(3)]
            private byte ui8PhysAddrB;
            [FieldOffset(3)]
            private byte ui8PhysAddrA;
            [FieldOffset(4)]
            private byte ui8PhysAddrD;
            [FieldOffset(4)]
            private byte ui8PhysAddrC;
            /// <summary>
            /// Byte 5 packs single-bit flags at bits 0 and 3 through 7, plus a two-bit reserved
            /// field at bits 1 and 2.
            /// </summary>
            [FieldOffset(5)]
            private byte bDualDvi;
            [FieldOffset(5)]
            private byte aui8Reserved1;
            [FieldOffset(5)]
            private byte bDcY444;
            [FieldOffset(5)]
            private byte bDc30Bits;
            [FieldOffset(5)]
            private byte bDc36Bits;
            [FieldOffset(5)]
            private byte bDc48Bits;
            [FieldOffset(5)]
            private byte bSupportAi;
            [FieldOffset(6)]
            private byte ui8MaxTmdsClk;
            /// <summary>
            /// Byte 7 holds four single-bit flags at bits 0 through 3, a reserved bit at 4, and the
            /// presence flags for video, interlaced latency and latency at bits 5, 6 and 7.
            /// </summary>
            [FieldOffset(7)]
            private byte bCnc0;
            [FieldOffset(7)]
            private byte bCnc1;
            [FieldOffset(7)]
            private byte bCnc2;
            [FieldOffset(7)]
            private byte bCnc3;
            [FieldOffset(7)]
            private byte aui8Reserved2;
            [FieldOffset(7)]
            private byte bHdmiVideoPresent;
            [FieldOffset(7)]
            private byte bInterLatencyPresent;
            [FieldOffset(7)]
            private byte bLatencyPresent;
            /// <summary>
            /// Unlike the other properties, this setter writes the whole byte 7, so it changes
            /// every flag that shares that offset.
            /// </summary>
            public byte BLatencyPresent { get { return (byte)((this.bLatencyPresent & 0x80) >> 7); } set { bLatencyPresent = value; } }

            /// <summary>
            /// Returns a new array on each call, built from offsets 0 to 2 in that order.
            /// IsSupported compares it against msc_aui8IeeOuiHdmi1x.
            /// </summary>
            public byte[] Aui8IeeeOui { get { return new byte[] { this.aui8IeeeOui0, this.aui8IeeeOui1, aui8IeeeOui2 }; } }
            public byte Ui8PhysAddrB { get { return (byte)(this.ui8PhysAddrB & 0x0F); } }
            public byte Ui8PhysAddrA { get { return (byte)((this.ui8PhysAddrA & 0xF0) >> 4); } }
            public byte Ui8PhysAddrD { get { return (byte)(this.ui8PhysAddrD & 0x0F); } }
            public byte Ui8PhysAddrC { get { return (byte)((this.ui8PhysAddrC & 0xF0) >> 4); } }

            public byte BDualDvi { get { return (byte)(this.bDualDvi & 0x01); } }
            public byte Aui8Reserved1 { get { return (byte)((this.aui8Reserved1 & 0x06) >> 1); } }
            public byte BDcY444 { get { return (byte)((this.bDcY444 & 0x08) >> 3); } }
            public byte BDc30Bits { get { return (byte)((this.bDc30Bits & 0x10) >> 4); } }
            public byte BDc36Bits { get { return (byte)((this.bDc36Bits & 0x20) >> 5); } }
            public byte BDc48Bits { get { return (byte)((this.bDc48Bits & 0x40) >> 6); } }
            public byte BSupportAi { get { return (byte)((this.bSupportAi & 0x80) >> 7); } }

            public byte Ui8MaxTmdsClk { get { return ui8MaxTmdsClk; } }

            public byte BCnc0 { get { return (byte)(this.bCnc0 & 0x01); } }
            public byte BCnc1 { get { return (byte)((this.bCnc1 & 0x02) >> 1); } }
            public byte BCnc2 { get { return (byte)((this.bCnc2 & 0x04) >> 2); } }
            public byte BCnc3 { get { return (byte)((this.bCnc3 & 0x08) >> 3); } }
            public byte Aui8Reserved2 { get { return (byte)((this.aui8Reserved2 & 0x10) >> 4); } }
            public byte BHdmiVideoPresent { get { return (byte)((this.bHdmiVideoPresent & 0x20) >> 5); } }
            public byte BInterLatencyPresent { get { return (byte)((this.bInterLatencyPresent & 0x40) >> 6); } }

        }

        /// <summary>
        /// Two bytes read right after the header and any latency bytes. UiVicLen, the top three
        /// bits of byte 1, limits the code list to at most 7 entries.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 2)]
        struct SHdmi1cVsdbVideo
        {
            [FieldOffset(0)]
            private byte aui8Reserved1;
            [FieldOffset(0)]
            private byte eImageSize;
            [FieldOffset(0)]
            private byte e3dMultiPresent;
            [FieldOffset(0)]
            private byte b3dPresent;
            [FieldOffset(1)]
            private byte ui3dLen;
            [FieldOffset(1)]
            private byte uiVicLen;

            public byte Aui8Reserved1 { get { return (byte)(this.aui8Reserved1 & 0x07); } }
            public byte EImageSize { get { return (byte)((this.eImageSize & 0x18) >> 3); } }
            public byte E3dMultiPresent { get { return (byte)((this.e3dMultiPresent & 0x60) >> 5); } }
            public byte B3dPresent { get { return (byte)((this.b3dPresent & 0x80) >> 7); } }
            public byte Ui3dLen { get { return (byte)(this.ui3dLen & 0x1F); } }

            public byte UiVicLen { get { return (byte)((this.uiVicLen & 0xE0) >> 5); } }
        }


        /// <summary>
        /// The identifier that offsets 0 to 2 must match exactly, in this order, for IsSupported to
        /// accept the buffer.
        /// </summary>
        static readonly byte[] msc_aui8IeeOuiHdmi1x = { 0x03, 0x0C, 0x00 };

        private SHdmi1xVsdbHeader m_poHeader;
        private SHdmi1cVsdbVideo m_poVideo;

        private List<byte> m_daui8RawData;

        private List<byte> m_daui8Vic;
        
        /// <summary>
        /// If validation fails, the constructor returns early and leaves the empty lists created
        /// above.
        /// </summary>
        internal Hdmi1xVsdb(UInt32 uiBufferSize, ref byte[] paui8Buffer)
        {
            m_daui8RawData = new List<byte>();
            m_daui8Vic = new List<byte>();


            if (IsSupported(uiBufferSize, ref paui8Buffer) == false)
            {
                return;
            }

            m_daui8RawData = new List<byte>(paui8Buffer);
            
            byte[] abuf = m_daui8RawData.ToArray();

            m_poHeader = MarshallHelper.ByteArrayToStructure<SHdmi1xVsdbHeader>(abuf);


            // Only when video is present does the code work out where the video section starts. It
            // begins at the 8-byte header and adds 2 bytes for each latency flag that is set. For
            // example, a byte 7 of 0xA0 sets both the latency and video bits, which puts the
            // section at 10.
            if (Convert.ToBoolean(m_poHeader.BHdmiVideoPresent) == true)
            {
                UInt32 uiPosition = 0;
                uiPosition += (UInt32)Marshal.SizeOf(default(SHdmi1xVsdbHeader));
                uiPosition += (UInt32)(Convert.ToBoolean(m_poHeader.BLatencyPresent) ? 2 : 0);
                uiPosition += (UInt32)(Convert.ToBoolean(m_poHeader.BInterLatencyPresent) ? 2 : 0);



                // The video section needs two bytes. In the 0xA0 example, the buffer size must be
                // at least 12 before the code reads it.
                if ((uiPosition + Marshal.SizeOf(default(SHdmi1cVsdbVideo))) <= uiBufferSize)
                {
                    m_poVideo = MarshallHelper.ByteArrayToStructure<SHdmi1cVsdbVideo>(MarshallHelper.SubArray<byte>(abuf, (int)uiPosition,
                        (int)(abuf.Length - uiPosition)));

                    // If byte 11 were 0x40, UiVicLen would be 2. The codes would then sit at
                    // offsets 12 and 13, and the buffer size would need to be at least 14.
                    if (m_poVideo.UiVicLen > 0)
                    {
                        uiPosition += (UInt32)Marshal.SizeOf(default(SHdmi1cVsdbVideo));
                        if ((uiPosition + m_poVideo.UiVicLen) <= uiBufferSize)
                        {
                            UInt32 uiI = 0;
                            for (uiI = 0; uiI < m_poVideo.UiVicLen; uiI++)
                            {
                                byte ui8HdmiVic = (byte)m_daui8RawData[(int)(uiPosition + uiI)];
                                byte ui8Cea861Vic = 0;

                                // Short codes 1 to 4 map to the fixed CEA-861 numbers 95, 94, 93
                                // and 98. Since every stored value is nonzero, a return of 0 from
                                // EnumCea861Vic can mark the end of the list.
                                switch (ui8HdmiVic)
                                {
                                    case 1:
                                        ui8Cea861Vic = 95;
                                        break;
                                    case 2:
                                        ui8Cea861Vic = 94;
                                        break;
                                    case 3:
                                        ui8Cea861Vic = 93;
                                        break;
                                    case 4:
                                        ui8Cea861Vic = 98;
                                        break;
                                    // Any other short code returns from the constructor at once.
                                    // Codes mapped before it stay in m_daui8Vic, and the ones
                                    // after it are never read.
                                    default:
                                        //unknown resolution, skip the ext block
                                        return;
                                }

                                if (ui8Cea861Vic != 0)
                                {
                                    m_daui8Vic.Add(ui8Cea861Vic);
                                }
                            }
                        }
                    }
                }
            }
        }

        ~Hdmi1xVsdb()
        {

        }

        /// <summary>
        /// Returns the stored code at the index, or 0 when the index is at or past the end of the
        /// list. Callers can count up from 0 until they get 0.
        /// </summary>
        public UInt32 EnumCea861Vic(UInt32 uiVicIndex)
        {
            UInt32 uiResult = 0;
            if (uiVicIndex < m_daui8Vic.Count)
            {
                uiResult = m_daui8Vic[(int)uiVicIndex];
            }
            return uiResult;
        }

        /// <summary>
        /// The checks run in this order: the buffer must hold at least the 8-byte header, must be
        /// no more than 31 bytes, must not be null, and must match the identifier. A null buffer of
        /// valid size therefore fails only at the third check.
        /// </summary>
        public static Boolean IsSupported(UInt32 uiBufferSize, ref byte[] paui8Buffer)
        {
            if (uiBufferSize < Marshal.SizeOf(default(SHdmi1xVsdbHeader)))
            {
                return false;
            }

            if (uiBufferSize > 31)
            {
                return false;
            }

            if (paui8Buffer == null)
            {
                return false;
            }

            // The header is read from the start of the buffer only so that its first three bytes
            // can be compared. None of its other fields are checked here.
            SHdmi1xVsdbHeader oHeader = MarshallHelper.ByteArrayToStructure<SHdmi1xVsdbHeader>(paui8Buffer);
            if (!msc_aui8IeeOuiHdmi1x.SequenceEqual(oHeader.Aui8IeeeOui))
            {
                return false;
            }

            return true;
        }
    }
}
