/*
 * Parses and queries a 128-byte EDID version 1 base block. SetEdidBuffer checks the header and
 * copies the bytes into the marshaled SEdid layout held in m_oEdidData, and most instance getters
 * then read slices of that struct, so it must succeed before they run. Timing queries turn
 * established bits, two-byte standard codes and 18-byte descriptors into VidParamTiming. They do
 * this through VidParamDmt table lookups, with VidParamGtf as a fallback for some modes.
 * Descriptor-based queries scan the four descriptor slots and classify each by its header. Count
 * methods probe index 0, 1, 2 and so on until a lookup fails.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace EdidParser
{
    /// <summary>
    /// Holds one parsed base block plus the established-timing search order. Derived classes can
    /// override the virtual getters, while the count methods call the Base* variants.
    /// </summary>
    internal class EdidBase
    {
        #region [Definitions]
        #region [EDID V1 ]
        /// <summary>
        /// Sizes and limits of the version 1 layout: 17 established bits are searched, there are 8
        /// two-byte standard codes and 4 descriptor slots of 18 bytes each (72 bytes in all), and
        /// 1990 is the year the manufacture-year byte is added to.
        /// </summary>
        protected enum EEdidVersion1
        {
            ESTABLISHED_MAX_INDEX = 17,
            STANDARD_MAX_INDEX = 8,
            DETAILED_MAX_INDEX = 4,
            DETAILED_DESCRIPTOR_SIZE = 18,
            MANUFACTURE_YEAR_BASE = 1990,
        }

        /// <summary>
        /// Each value is a bit in the 24-bit number formed from the three established-timing bytes,
        /// first byte lowest (see GetEstablishedFromId). Bits 0–7 come from the first byte and 8–15
        /// from the second, and bit 23 is the top bit of the third. 720x400_88 is bit 6 and
        /// 720x400_70 is bit 7. Bits 16–22 have no member, so they are never reported.
        /// </summary>
        public enum EstablishedTiming
        {
            ESTABLISHED_NONE                 = 0x00000000,
            ESTABLISHED_I_800x600_60         = 1 << 0,
            ESTABLISHED_I_800x600_56         = 1 << 1,
            ESTABLISHED_I_640x480_75         = 1 << 2,
            ESTABLISHED_I_640x480_72         = 1 << 3,
            ESTABLISHED_I_640x480_67         = 1 << 4,
            ESTABLISHED_I_640x480_60         = 1 << 5,
            ESTABLISHED_I_720x400_70         = 1 << 7,
            ESTABLISHED_I_720x400_88         = 1 << 6,
            ESTABLISHED_II_1280x1024_75      = 1 << 8,
            ESTABLISHED_II_1024x768_75       = 1 << 9,
            ESTABLISHED_II_1024x768_70       = 1 << 10,
            ESTABLISHED_II_1024x768_60       = 1 << 11,
            ESTABLISHED_II_1024x768_87i      = 1 << 12,
            ESTABLISHED_II_832x624_75        = 1 << 13,
            ESTABLISHED_II_800x600_75        = 1 << 14,
            ESTABLISHED_II_800x600_72        = 1 << 15,
            ESTABLISHED_MANUFACTURER_1152x870_75 = 1 << 23,
        }

        /// <summary>
        /// Marshaled image of the base block in byte order: header, vendor/product bytes, version
        /// and revision, basic info, colour bytes, established bits, standard codes, descriptors,
        /// extension flag and checksum. The ByValArray sizes sum to 128. ByteArrayToStructure fills
        /// it in SetEdidBuffer, and StructureToByteArray turns it back into bytes for the checksum
        /// and GetEdidBuffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 126)]
        protected struct SEdid
        {
            //128 bytes exactly
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] ucHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ucVendProdID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] ucEDIDVer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ucBasicInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ucColorCharact;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ucEstabTiming;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ucStdTiming;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 72)]
            public byte[] ucDetailedTiming;
            public byte ucExtensionFlag;
            public byte ucChecksum;

            /// <summary>
            /// The parameter is never read. Calling this constructor allocates each array at the
            /// length its ByValArray attribute gives, whereas default(SEdid) leaves them null.
            /// </summary>
            public SEdid(int? uselessInt = null)
            {
                this = default;
                ucHeader = new byte[8];
                // EDID_STRING_TERMINATOR is 0x0A, so this array is 10 bytes long, matching its
                // SizeConst; the same holds for ucColorCharact below.
                ucVendProdID = new byte[EDID_STRING_TERMINATOR];
                ucEDIDVer = new byte[2];
                ucBasicInfo = new byte[5];
                ucColorCharact = new byte[EDID_STRING_TERMINATOR];
                ucEstabTiming = new byte[3];
                ucStdTiming = new byte[2 * (int)EEdidVersion1.STANDARD_MAX_INDEX];
                ucDetailedTiming = new byte[(int)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE * (int)EEdidVersion1.DETAILED_MAX_INDEX];
            }
        }

        /// <summary>
        /// The first five bytes of an 18-byte descriptor slot: three signature bytes, the type byte
        /// and the flag byte. IsDescriptorMonitorOfType treats a slot whose signature and flag are
        /// all zero as a monitor descriptor and then reads its type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DetailedDescHeader
        {
            private byte signature0;
            private byte signature1;
            private byte signature2;
            private byte descriptorType;
            private byte flag;

            /// <summary>
            /// Returns a new three-byte array on every get, so changing the returned array does not
            /// alter the struct. The setter reads value[0] to value[2] and needs at least three
            /// bytes.
            /// </summary>
            public byte[] Signature
            {
                get { return new byte[3] { this.signature0, this.signature1, this.signature2 }; }
                set { this.signature0 = value[0]; this.signature1 = value[1]; this.signature2 = value[2]; }
            }
            public byte DescriptorType { get => descriptorType; set => descriptorType = value; }
            public byte Flag { get => flag; set => flag = value; }
        }

        /// <summary>
        /// Explicit 18-byte image of a range-limits descriptor (type 0xFD). It holds the five
        /// header bytes, then one byte each for the vertical and horizontal rate limits and the
        /// maximum pixel clock, followed by secondary-curve bytes. GetMonitorRangeLimits copies
        /// only the rate and clock bytes out of it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = (int)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE)]
        protected struct Edid1RangeLimitsRaw
        {
            //Header
            [FieldOffset(0)]
            private byte auiSignature0;
            [FieldOffset(1)]
            private byte auiSignature1;
            [FieldOffset(2)]
            private byte auiSignature2;
            [FieldOffset(3)]
            private byte uiDescriptorType;
            [FieldOffset(4)]
            private byte uiFlag;
            //Data
            [FieldOffset(5)]
            public byte uiVRateMin;
            [FieldOffset(6)]
            public byte uiVRateMax;
            [FieldOffset(7)]
            public byte uiHRateMin;
            [FieldOffset(8)]
            public byte uiHRateMax;
            [FieldOffset(9)]
            public byte uiMaxPixelClock;
            [FieldOffset(10)]
            public byte uiSecTimingFormulaSup; //bit0
            [FieldOffset(11)]
            public byte uiUnused;
            [FieldOffset(12)]
            public byte uiStartFreqSecCurve;
            [FieldOffset(13)]
            public byte uiCValue;
            /// <summary>
            /// Offsets 14 and 15 are read together as one short, in the platform's byte order.
            /// </summary>
            [FieldOffset(14)]
            public short uiMValue;
            [FieldOffset(16)]
            public byte uiKValue;
            [FieldOffset(17)]
            public byte uiJValue;
            /// <summary>
            /// Builds a new three-element array on each get; the setter needs at least three bytes.
            /// </summary>
            public byte[] AuiSignature { get { return new byte[EdidBase.DetailedDescriptorHeaderSize] { this.auiSignature0, this.auiSignature1, this.auiSignature2 }; } set { this.auiSignature0 = value[0]; this.auiSignature1 = value[1]; this.auiSignature2 = value[2]; } }
            public byte UiDescriptorType { get => uiDescriptorType; set => uiDescriptorType = value; }
            public byte UiFlag { get => uiFlag; set => uiFlag = value; }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SGtfSecFormulaParams
        {
            public uint StartFreqSecCurve;
            public uint CValue;
            public uint MValue;
            public uint KValue;
            public uint JValue;
        }

        /// <summary>
        /// Output of GetMonitorRangeLimits. The four rates are copied from single bytes, so each
        /// lies between 0 and 255, and the maximum pixel clock is that byte scaled by 10,000.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SRangeLimits
        {
            public uint VerticalRateMin;
            public uint VerticalRateMax;
            public uint HorizontalRateMin;
            public uint HorizontalRateMax;
            public uint MinimumPixelClock;
            public uint MaximumPixelClock;
        }
        /// <summary>
        /// One entry of gsc_aoStdByteCodeOverrides. When a standard code's two bytes equal
        /// ByteCode1 and ByteCode2, GetStandardTiming takes OverrideHeight as the vertical size and
        /// OverrideModeType as the DMT list to search.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EdidStandardByteCodeOverride
        {
            public byte ByteCode1;
            public byte ByteCode2;
            public uint OverrideHeight;
            public VidParamDmt.EModeListType OverrideModeType;

            public EdidStandardByteCodeOverride(byte byteCode1, byte byteCode2, uint overrideHeight, VidParamDmt.EModeListType overrideModeType)
            {
                ByteCode1 = byteCode1;
                ByteCode2 = byteCode2;
                OverrideHeight = overrideHeight;
                OverrideModeType = overrideModeType;
            }
        }
        #endregion


        #region [EDID V2 ]
        /// <summary>
        /// Decodes the feature-support byte (basic info byte 4). Every field shares offset 0, so
        /// each property reads the same value and masks its own bits. Bit 0 is GTF, bit 1 preferred
        /// mode, bit 2 standard colour space, bits 3–4 display type, and bits 5, 6 and 7 the
        /// power-saving flags.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1)]
        protected struct SEdid1FeatureSupport
        {
            [FieldOffset(0)]
            private int bGTF;
            [FieldOffset(0)]
            private int bPreferredMode;
            [FieldOffset(0)]
            private int bStandardDefColorSpace;
            [FieldOffset(0)]
            private int uiDisplayType;
            [FieldOffset(0)]
            private int bActiveOFF;
            [FieldOffset(0)]
            private int bSuspend;
            [FieldOffset(0)]
            private int bStanby;

            public int BGTF { get => bGTF & 0b00000001; }
            public int BPreferredMode { get => (bPreferredMode & 0b00000010) >> 1; }
            public int BStandardDefColorSpace { get => (bStandardDefColorSpace & 0b00000100) >> 2; }
            public int UiDisplayType { get => (uiDisplayType & 0b00011000) >> 3; }
            public int BActiveOFF { get => (bActiveOFF & 0b00100000) >> 5; }
            public int BSuspend { get => (bSuspend & 0b01000000) >> 6; }
            public int BStanby { get => (bStanby & 0b10000000) >> 7; }
        }

        /// <summary>
        /// Layout of an extra-standard-timing descriptor: header bytes plus up to six two-byte
        /// standard codes. The constructor allocates the code array and the three-byte signature
        /// array; default leaves both null.
        /// </summary>
        private struct SStandardTiming
        {
            public SStandard?[] aoStandard;
            public byte uiUnused;
            public byte[] auiSignature;
            public byte uiDescriptorType;
            public byte uiFlag;

            public SStandardTiming(int? uselessInt = null)
            {
                this = default;
                aoStandard = new SStandard?[DETAILED_DESCRIPTOR_EXTRA_STD_TIMING_MAX_NBR];
                auiSignature = new byte[DETAILED_DESCRIPTOR_HEADER_SIZE];
            }

            /// <summary>
            /// Taken from the length of the signature array, which is DetailedDescriptorHeaderSize,
            /// so 3.
            /// </summary>
            public static int DETAILED_DESCRIPTOR_HEADER_SIZE = EdidBase.EdidV1DetailedDescHeaderSignature.Length;
            public static int DETAILED_DESCRIPTOR_EXTRA_STD_TIMING_MAX_NBR = 6;

            public enum EDetailedDescType
            {
                DETAILED_DESCRIPTOR_TYPE_DETAILED_TIMING = 0x01,
                DETAILED_DESCRIPTOR_TYPE_MONITOR_SERIAL_NUMBER = 0xFF,
                DETAILED_DESCRIPTOR_TYPE_STRING = 0xFE,
                DETAILED_DESCRIPTOR_TYPE_MONITOR_RANGE_LIMITS = 0xFD,
                DETAILED_DESCRIPTOR_TYPE_MONITOR_NAME = 0xFC,
                DETAILED_DESCRIPTOR_TYPE_EXTRA_COLOR_DATA = 0xFB,
                DETAILED_DESCRIPTOR_TYPE_EXTRA_STD_TIMING = 0xFA
            }
        }

        /// <summary>
        /// One two-byte standard timing code. Byte 0 encodes horizontal active pixels as (value +
        /// 31) × 8. Byte 1 is mapped twice: its low six bits give refresh minus 60 and its top two
        /// bits the aspect-ratio code. Example: 0x81 0x00 gives (129 + 31) × 8 = 1280 pixels,
        /// aspect code 0 and 60 Hz.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 2)]
        public struct SStandard
        {
            #region [Definitions]
            public const int STANDARD_DESCRIPTOR_SIZE = 2;
            /// <summary>
            /// A byte-0 value of 0x01 marks an unused slot, and GetStandardTiming rejects it, as it
            /// does 0.
            /// </summary>
            public const int STANDARD_INVALID_VALUE = 0x01;
            public const int STANDARD_ASPECT_RATIO_1x1_or_16x10 = 0x00;
            public const int STANDARD_ASPECT_RATIO_4x3 = 0x01;
            public const int STANDARD_ASPECT_RATIO_5x4 = 0x02;
            public const int STANDARD_ASPECT_RATIO_16x9 = 0x03;
            public const int STANDARD_REFRESH_BASE_VALUE = 60;
            public const int STANDARD_HACTIVE_MULTIPLICATOR = 8;
            public const int STANDARD_HACTIVE_ADD = 31;
            #endregion
            [FieldOffset(0x00)]
            private byte uiHorizontalActive;
            [FieldOffset(0x01)]
            private byte uiRefreshRate;
            /// <summary>
            /// Shares offset 1 with uiRefreshRate; the two properties below split that byte by
            /// masking.
            /// </summary>
            [FieldOffset(0x01)]
            private byte uiAspectRatio;

            public byte UIHorizontalActive { get => uiHorizontalActive; }
            public byte UIRefreshRate { get => (byte)(uiRefreshRate & 0b00111111); }
            public byte UIAspectRatio { get => (byte)((uiAspectRatio & 0b11000000) >> 6); }
        }

        /// <summary>
        /// Explicit 18-byte image of a text descriptor: five header bytes, then 13 text bytes at
        /// offsets 5–17, exposed as one array through SZEdid1String.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = (int)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE)]
        protected struct SEdidString
        {
            [FieldOffset(5)]
            private byte szEdid1String0;
            [FieldOffset(6)]
            private byte szEdid1String1;
            [FieldOffset(7)]
            private byte szEdid1String2;
            [FieldOffset(8)]
            private byte szEdid1String3;
            [FieldOffset(9)]
            private byte szEdid1String4;
            [FieldOffset(10)]
            private byte szEdid1String5;
            [FieldOffset(11)]
            private byte szEdid1String6;
            [FieldOffset(12)]
            private byte szEdid1String7;
            [FieldOffset(13)]
            private byte szEdid1String8;
            [FieldOffset(14)]
            private byte szEdid1String9;
            [FieldOffset(15)]
            private byte szEdid1String10;
            [FieldOffset(16)]
            private byte szEdid1String11;
            [FieldOffset(17)]
            private byte szEdid1String12;

            [FieldOffset(0)]
            private byte auiSignature0;
            [FieldOffset(1)]
            private byte auiSignature1;
            [FieldOffset(2)]
            private byte auiSignature2;
            [FieldOffset(3)]
            private byte uiDescriptorType;
            [FieldOffset(4)]
            private byte uiFlag;

            /// <summary>
            /// Get builds a new 13-byte array each time. Set needs at least 13 bytes and copies
            /// them back in order.
            /// </summary>
            public byte[] SZEdid1String { get => new byte[EDID_1_X_STRING_MAX_LENGTH] { this.szEdid1String0, this.szEdid1String1, this.szEdid1String2, this.szEdid1String3, this.szEdid1String4, this.szEdid1String5, this.szEdid1String6, this.szEdid1String7, this.szEdid1String8, this.szEdid1String9, this.szEdid1String10, this.szEdid1String11, this.szEdid1String12 }; set { this.szEdid1String0 = value[0]; this.szEdid1String1 = value[1]; this.szEdid1String2 = value[2]; this.szEdid1String3 = value[3]; this.szEdid1String4 = value[4]; this.szEdid1String5 = value[5]; this.szEdid1String6 = value[6]; this.szEdid1String7 = value[7]; this.szEdid1String8 = value[8]; this.szEdid1String9 = value[9]; this.szEdid1String10 = value[10]; this.szEdid1String11 = value[11]; this.szEdid1String12 = value[12]; } }
            public byte[] AuiSignature { get => new byte[DetailedDescriptorHeaderSize] { this.auiSignature0, this.auiSignature1, this.auiSignature2 }; set {  this.auiSignature0 = value[0]; this.auiSignature1 = value[1]; this.auiSignature2 = value[2]; } }
            public byte UiDescriptorType { get => uiDescriptorType; set => uiDescriptorType = value; }
            public byte UiFlag { get => uiFlag; set => uiFlag = value; }
        }
        #endregion
        #endregion

        #region [Constants]
        /// <summary>
        /// Length of the signature part of a descriptor header, and also the length of
        /// EdidV1DetailedDescHeaderSignature.
        /// </summary>
        public const int DetailedDescriptorHeaderSize = 3;
        /// <summary>
        /// An extra-standard-timing descriptor holds six codes, so GetExtraStdTiming divides by
        /// this value and takes the remainder.
        /// </summary>
        public const int DetailedDescriptorExtraStdTimingMaxNumber = 6;
        /// <summary>
        /// Size of one EDID block; GetEdidSizeFromData works in steps of it.
        /// </summary>
        public const uint DefaultSizeOfMSC = 128;
        private const int GTF_MAX_FORMULA_INDEX = 2;
        #endregion
        #region [Static Definition]
        /// <summary>
        /// Fixed eight-byte pattern that the first bytes of the data must equal for IsHeaderValid
        /// to pass.
        /// </summary>
        private static readonly byte[] EdidV1Header = new byte[8] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
        /// <summary>
        /// A descriptor whose first three bytes and flag byte are zero counts as a monitor
        /// descriptor rather than a detailed timing; these arrays hold those expected zero values.
        /// </summary>
        private static readonly byte[] EdidV1DetailedDescHeaderSignature = new byte[DetailedDescriptorHeaderSize] { 0x00, 0x00, 0x00 };
        private static readonly byte[] EdidV1DetailedDescHeaderFlag = new byte[1] { 0x00 };
        #endregion

        #region [Definitions]
        /// <summary>
        /// Values of the descriptor type byte. DetailedTiming also matches any slot whose header is
        /// not a monitor header (see IsDescriptorMonitorOfType).
        /// </summary>
        public enum DetailedDescType
        {
            DetailedTiming = 0x01,
            MonitorSerialNumber = 0xFF,
            String = 0xFE,
            MonitorRangeLimits = 0xFD,
            MonitorName = 0xFC,
            ExtraColorData = 0xFB,
            ExtraStandardTiming = 0xFA
        }

        /// <summary>
        /// Text descriptors hold at most 13 bytes. GetASCIIStringFromDescriptor ends the copied
        /// text at the first 0x0A or 0x09 byte.
        /// </summary>
        public const int EDID_1_X_STRING_MAX_LENGTH = 13;
        public const int EDID_STRING_TERMINATOR = 0x0A;
        public const int EDID_STRING_SEPARATOR = 0x09;
        #endregion


        #region [Attributes]
        /// <summary>
        /// The parsed base block. Its arrays are null until SetEdidBuffer succeeds, and again after
        /// any clear, so getters that index them need a loaded buffer.
        /// </summary>
        protected SEdid m_oEdidData;
        /// <summary>
        /// Number of bytes accepted by the last successful SetEdidBuffer, or 0 after a clear.
        /// IsChecksumValid and GetEdidBuffer use it as the block length.
        /// </summary>
        private uint m_uiEdidBaseSize;
        /// <summary>
        /// Order in which GetEstablished walks the established bits, grouped by resolution. Index N
        /// therefore means the N-th supported mode in this order, not bit N.
        /// </summary>
        protected EstablishedTiming[] m_aeEstablishedSeachOrder = new EstablishedTiming[(int)EEdidVersion1.ESTABLISHED_MAX_INDEX];
        #endregion

        #region [Public Functions]
        /// <summary>
        /// Starts with no data loaded and fills all 17 search-order slots.
        /// </summary>
        public EdidBase()
        {
            // ClearEdidBuffer is virtual, so a derived override runs here before the derived
            // constructor body.
            ClearEdidBuffer();
           
            m_aeEstablishedSeachOrder[0] = EstablishedTiming.ESTABLISHED_I_720x400_70;
            m_aeEstablishedSeachOrder[1] = EstablishedTiming.ESTABLISHED_I_720x400_88;
            m_aeEstablishedSeachOrder[2] = EstablishedTiming.ESTABLISHED_I_640x480_60;
            m_aeEstablishedSeachOrder[3] = EstablishedTiming.ESTABLISHED_I_640x480_67;
            m_aeEstablishedSeachOrder[4] = EstablishedTiming.ESTABLISHED_I_640x480_72;
            m_aeEstablishedSeachOrder[5] = EstablishedTiming.ESTABLISHED_I_640x480_75;
            m_aeEstablishedSeachOrder[6] = EstablishedTiming.ESTABLISHED_I_800x600_56;
            m_aeEstablishedSeachOrder[7] = EstablishedTiming.ESTABLISHED_I_800x600_60;
            m_aeEstablishedSeachOrder[8] = EstablishedTiming.ESTABLISHED_II_800x600_72;
            m_aeEstablishedSeachOrder[9] = EstablishedTiming.ESTABLISHED_II_800x600_75;
            m_aeEstablishedSeachOrder[10] = EstablishedTiming.ESTABLISHED_II_832x624_75;
            m_aeEstablishedSeachOrder[11] = EstablishedTiming.ESTABLISHED_II_1024x768_87i;
            m_aeEstablishedSeachOrder[12] = EstablishedTiming.ESTABLISHED_II_1024x768_60;
            m_aeEstablishedSeachOrder[13] = EstablishedTiming.ESTABLISHED_II_1024x768_70;
            m_aeEstablishedSeachOrder[14] = EstablishedTiming.ESTABLISHED_II_1024x768_75;
            m_aeEstablishedSeachOrder[15] = EstablishedTiming.ESTABLISHED_II_1280x1024_75;
            m_aeEstablishedSeachOrder[16] = EstablishedTiming.ESTABLISHED_MANUFACTURER_1152x870_75;
        }

        /// <summary>
        /// Nulls the arrays and zeroes the size when the object is finalized.
        /// </summary>
        ~EdidBase()
        {
            ClearEdidBuffer();
        }

        /// <summary>
        /// Drops the loaded block by nulling each array and zeroing the scalar fields and the size;
        /// it returns true in every case. After this, getters that index the arrays throw until a
        /// new buffer is set.
        /// </summary>
        public virtual bool ClearEdidBuffer()
        {
            m_oEdidData.ucBasicInfo = null;
            m_oEdidData.ucChecksum = 0;
            m_oEdidData.ucColorCharact = null;
            m_oEdidData.ucDetailedTiming = null;
            m_oEdidData.ucEDIDVer = null;
            m_oEdidData.ucEstabTiming = null;
            m_oEdidData.ucExtensionFlag = 0;
            m_oEdidData.ucHeader = null;
            m_oEdidData.ucStdTiming = null;
            m_oEdidData.ucVendProdID = null;

            m_uiEdidBaseSize = 0;

            return true;
        }

        /// <summary>
        /// Same reset as ClearEdidBuffer but not virtual, so SetEdidBuffer resets exactly these
        /// base fields whatever a derived class overrides.
        /// </summary>
        private bool BaseClearEdidBuffer()
        {
            m_oEdidData.ucBasicInfo = null;
            m_oEdidData.ucChecksum = 0;
            m_oEdidData.ucColorCharact = null;
            m_oEdidData.ucDetailedTiming = null;
            m_oEdidData.ucEDIDVer = null;
            m_oEdidData.ucEstabTiming = null;
            m_oEdidData.ucExtensionFlag = 0;
            m_oEdidData.ucHeader = null;
            m_oEdidData.ucStdTiming = null;
            m_oEdidData.ucVendProdID = null;

            m_uiEdidBaseSize = 0;

            return true;
        }

        /// <summary>
        /// Loads a base block. The old state is cleared first, so a call that fails on size or
        /// header leaves the object empty rather than keeping the previous block. On success only
        /// the first SizeOf&lt;SEdid&gt; bytes are copied, and any extension blocks past them are
        /// ignored here.
        /// </summary>
        public virtual bool SetEdidBuffer(ref byte[] puiEdidData, uint uiEdidDataSize)
        {
            BaseClearEdidBuffer();

            // A buffer too short for the struct is rejected before its header is read.
            if (uiEdidDataSize < Marshal.SizeOf<SEdid>())
            {
                return false;
            }
            // IsHeaderValid compares the first eight bytes with EdidV1Header.
            if (!IsHeaderValid(ref puiEdidData, uiEdidDataSize))
            {
                return false;
            }
            // SubArray trims the data to the struct size before it is marshaled into m_oEdidData.
            m_oEdidData = puiEdidData.SubArray(0, Marshal.SizeOf<SEdid>()).ByteArrayToStructure<SEdid>();
            m_uiEdidBaseSize = (uint)Marshal.SizeOf<SEdid>();
            return true;
        }
        
        /// <summary>
        /// Returns the extension flag byte for version 1 data at index 0, and 0 for any other
        /// version or index. A result of 0 therefore does not tell "no extensions" apart from an
        /// unsupported request.
        /// </summary>
        public uint GetExtBlockType(uint uiBlockIndex = 0)
        {
            uint uiExtensionFlag = 0;
            if (GetVersion() != 1)
            {
                return uiExtensionFlag;
            }
            if (uiBlockIndex != 0)
            {
                //Only 1 ext block type is supported by EDID 1.x
                return uiExtensionFlag;
            }
            uiExtensionFlag = GetExtensionFlag();
            return uiExtensionFlag;
        }
        
        /// <summary>
        /// Returns the uiIndex-th established mode that is both flagged and resolvable, counting in
        /// m_aeEstablishedSeachOrder order. Example: with only the 640x480@60 and 800x600@60 bits
        /// set and VESA-only mode, index 0 fills 640x480@60, index 1 fills 800x600@60 and index 2
        /// returns false. Indexes of 17 or more fail at once.
        /// </summary>
        public virtual bool GetEstablished(uint uiIndex, VidParamTiming poVidParam, bool bVESACompliantOnly = true)
        {
            bool bRes = false;
            uint uiRealIndex = 0;
            uint uiEstablishedIter = 0;
            if (uiIndex < (uint)EEdidVersion1.ESTABLISHED_MAX_INDEX)
            {
                uiEstablishedIter = 0;
                // uiRealIndex counts only hits, so flagged modes rejected by the VESA-only rule or
                // by the lookup do not use up an index.
                while (uiEstablishedIter < (uint)EEdidVersion1.ESTABLISHED_MAX_INDEX && bRes == false)
                {
                    if (GetEstablishedFromId(m_aeEstablishedSeachOrder[uiEstablishedIter], poVidParam, bVESACompliantOnly) == true)
                    {
                        if (uiRealIndex == uiIndex)
                        {
                            bRes = true;
                        }
                        else
                        {
                            uiRealIndex++;
                        }
                    }
                    uiEstablishedIter++;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Function GetEstablishedFromId
        /// Get VESA Established (1,2,3) timings
        /// </summary>		
        /// <returns> bool </returns>
        public bool GetEstablishedFromId(EstablishedTiming eEstablishedIndex, VidParamTiming poVidParam, bool bVESACompliantOnly = true)
        {
            bool bRes = false;

            // Joins the three established bytes into one 24-bit mask, first byte lowest, and goes
            // on only when the requested bit is set. ESTABLISHED_NONE is 0, so it never passes
            // this test.
            if (((m_oEdidData.ucEstabTiming[0] | (m_oEdidData.ucEstabTiming[1] << 8) | (m_oEdidData.ucEstabTiming[2] << 16)) & (int)eEstablishedIndex) != 0)
            {

                switch (eEstablishedIndex)
                {
                    case EstablishedTiming.ESTABLISHED_NONE:
                        bRes = false;
                        break;
                    case EstablishedTiming.ESTABLISHED_I_800x600_60:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 800, 600, 60, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_I_800x600_56:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 800, 600, 56, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_I_640x480_75:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 640, 480, 75, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_I_640x480_72:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 640, 480, 72, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_I_640x480_67:
                        // This mode, like 720x400, 832x624 and 1152x870 below, is refused when
                        // bVESACompliantOnly is true and generated by VidParamGtf otherwise.
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = VidParamGtf.GetVidParam(640, 480, 67, poVidParam);
                        }
                        break;
                    case EstablishedTiming.ESTABLISHED_I_640x480_60:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 640, 480, 60, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_I_720x400_70:
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = VidParamGtf.GetVidParam(720, 400, 70, poVidParam);
                        }
                        break;
                    case EstablishedTiming.ESTABLISHED_I_720x400_88:
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = VidParamGtf.GetVidParam(720, 400, 88, poVidParam);
                        }
                        break;
                    case EstablishedTiming.ESTABLISHED_II_1280x1024_75:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 1280, 1024, 75, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_II_1024x768_75:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 1024, 768, 75, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_II_1024x768_70:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 1024, 768, 70, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_II_1024x768_60:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 1024, 768, 60, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_II_1024x768_87i:
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            // The interlaced 1024x768 bit is looked up with refresh 43 rather than
                            // 87, and only when bVESACompliantOnly is false.
                            bRes = VidParamDmt.GetVidParam(0, poVidParam, 1024, 768, 43, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        }
                        break;
                    case EstablishedTiming.ESTABLISHED_II_832x624_75:
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = VidParamGtf.GetVidParam(832, 624, 75, poVidParam);
                        }
                        break;
                    case EstablishedTiming.ESTABLISHED_II_800x600_75:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 800, 600, 75, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_II_800x600_72:
                        bRes = VidParamDmt.GetVidParam(0, poVidParam, 800, 600, 72, VidParamDmt.EModeListType.LIST_ALL_MODE);
                        break;
                    case EstablishedTiming.ESTABLISHED_MANUFACTURER_1152x870_75:
                        if (bVESACompliantOnly)
                        {
                            bRes = false;
                        }
                        else
                        {
                            bRes = VidParamGtf.GetVidParam(1152, 870, 75, poVidParam);
                        }
                        break;
                    default:
                        bRes = false;
                        break;
                }
            }

            return bRes;
        }

        /// <summary>
        /// Counts consecutive successful GetEstablished indexes from 0. Because GetEstablished
        /// skips unusable bits, this equals the number of flagged modes that resolve. It passes
        /// null for poVidParam.
        /// </summary>
        public virtual uint GetEstablishedCount(bool bVesaCompliantOnly = true)
        {
            uint uiCount = 0;

            while (GetEstablished(uiCount, null, bVesaCompliantOnly))
            {
                uiCount++;
            }
            return uiCount;
        }

        /// <summary>
        /// Decodes standard slot uiIndex (0–7) from the 16 standard-code bytes. pbNative is a
        /// nullable bool passed by ref: if it holds a value, that value is overwritten with false,
        /// and if it is null it stays null.
        /// </summary>
        public virtual bool GetStandard(uint uiIndex, VidParamTiming poVidParam, ref bool? pbNative)
        {
            bool bRes = false;

            if (uiIndex < (uint)EEdidVersion1.STANDARD_MAX_INDEX)
            {
                var aoTmp = ByteArrayToStandardArray(m_oEdidData.ucStdTiming);
                var v1 = aoTmp[uiIndex];
                bRes = GetStandardTiming(ref v1, poVidParam);
            }

            if (pbNative != null)
            {
                pbNative = false;
            }
            return bRes;
        }

        /// <summary>
        /// Non-virtual copy of GetStandard used by GetStandardCount, so the count reflects the base
        /// block's eight slots even when GetStandard is overridden.
        /// </summary>
        public bool BaseGetStandard(uint uiIndex, VidParamTiming poVidParam, ref bool? pbNative)
        {
            bool bRes = false;

            if (uiIndex < (uint)EEdidVersion1.STANDARD_MAX_INDEX)
            {
                var aoTmp = ByteArrayToStandardArray(m_oEdidData.ucStdTiming);
                var v1 = aoTmp[uiIndex];
                bRes = GetStandardTiming(ref v1, poVidParam);
            }

            if (pbNative != null)
            {
                pbNative = false;
            }
            return bRes;
        }

        public virtual uint GetStandardCount()
        {
            uint uiCount = 0;
            bool? pbNative = null;

            // Stops at the first slot that fails. For example, an unused 0x01 0x01 slot at index 2
            // gives a count of 2 even if slots 3–7 hold valid codes.
            while (BaseGetStandard(uiCount, null, ref pbNative))
            {
                uiCount++;
            }
            return uiCount;
        }

        /// <summary>
        /// Reads the uiIndex-th descriptor slot that IsDescriptorMonitorOfType classes as a
        /// detailed timing. The index is counted among those slots only, from 0 to 3. Its 18 bytes
        /// are then converted with EdidUtils.ConvertDetailedDescriptorToVidParam.
        /// </summary>
        public virtual bool GetDetailed(uint uiIndex, VidParamTiming poVidParam)
        {
            if (uiIndex >= (uint)EEdidVersion1.DETAILED_MAX_INDEX)
            {
                return false;
            }

            // GetEdidDescriptorOffset returns uint.MaxValue when fewer than uiIndex + 1 timing
            // slots exist.
            uint offset = GetEdidDescriptorOffset(DetailedDescType.DetailedTiming, uiIndex);
            if (offset == uint.MaxValue)
                return false;
            // Slot offsets are 0, 18, 36 or 54 within the 72-byte descriptor area.
            EdidUtils.SEdidDetailedRaw? sEdidDetailed = m_oEdidData.ucDetailedTiming.SubArray((int)offset, 18).ByteArrayToStructure<EdidUtils.SEdidDetailedRaw>();
            if (sEdidDetailed == null)
            {
                return false;
            }
            var sEdidDetailedRaw = sEdidDetailed.Value;
            if(!EdidUtils.ConvertDetailedDescriptorToVidParam(ref sEdidDetailedRaw, ref poVidParam))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same steps as GetDetailed; GetDetailedCount calls this one.
        /// </summary>
        public virtual bool BaseGetDetailed(uint uiIndex, VidParamTiming poVidParam)
        {
            if (uiIndex >= (uint)EEdidVersion1.DETAILED_MAX_INDEX)
            {
                return false;
            }

            uint offset = GetEdidDescriptorOffset(DetailedDescType.DetailedTiming, uiIndex);
            if (offset == uint.MaxValue)
                return false;
            EdidUtils.SEdidDetailedRaw? sEdidDetailed = m_oEdidData.ucDetailedTiming.SubArray((int)offset, 18).ByteArrayToStructure<EdidUtils.SEdidDetailedRaw>();
            if (sEdidDetailed == null)
            {
                return false;
            }
            var sEdidDetailedRaw = sEdidDetailed.Value;
            if (!EdidUtils.ConvertDetailedDescriptorToVidParam(ref sEdidDetailedRaw, ref poVidParam))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts timing slots from index 0 until one is missing or fails to convert, so the result
        /// lies between 0 and 4. It passes null for poVidParam.
        /// </summary>
        public virtual uint GetDetailedCount()
        {
            uint uiCount = 0;

            while (BaseGetDetailed(uiCount, null))
            {
                uiCount++;
            }
            return uiCount;
        }

        /// <summary>
        /// Finds the first serial-number descriptor (0xFF), takes its 13 text bytes and copies them
        /// into pszSerialNumber through GetASCIIStringFromDescriptor. Returns true only when at
        /// least one character was copied.
        /// </summary>
        public bool GetMonitorSerialNumber(ref byte[] pszSerialNumber, uint uiBufferSize)
        {
            bool res = false;
            uint offset = GetEdidDescriptorOffset(DetailedDescType.MonitorSerialNumber);
            if (offset != uint.MaxValue)
            {
                var sEdidString = m_oEdidData.ucDetailedTiming.SubArray((int)offset, Marshal.SizeOf<SEdidString>()).ByteArrayToStructure<SEdidString>();
                var szEdid1String = sEdidString.SZEdid1String;
                // The caller's buffer must really hold uiBufferSize bytes, because all of them are
                // zeroed before copying.
                res = GetASCIIStringFromDescriptor(ref szEdid1String, EDID_1_X_STRING_MAX_LENGTH, ref pszSerialNumber, uiBufferSize) != 0;
                sEdidString.SZEdid1String = szEdid1String;
            }

            return res;
        }

        /// <summary>
        /// Same as GetMonitorSerialNumber, but for the first 0xFE text descriptor.
        /// </summary>
        public bool GetMonitorString(ref byte[] pszMonitorName, uint uiBufferSize)
        {
            bool res = false;
            uint offset = GetEdidDescriptorOffset(DetailedDescType.String);
            if (offset != uint.MaxValue)
            {
                var sEdidString = m_oEdidData.ucDetailedTiming.SubArray((int)offset, Marshal.SizeOf<SEdidString>()).ByteArrayToStructure<SEdidString>();
                var szEdid1String = sEdidString.SZEdid1String;
                res = GetASCIIStringFromDescriptor(ref szEdid1String, EDID_1_X_STRING_MAX_LENGTH, ref pszMonitorName, uiBufferSize) != 0;
                sEdidString.SZEdid1String = szEdid1String;
            }

            return res;
        }

        /// <summary>
        /// Fills roRangeLimits from the first 0xFD descriptor. When there is none, it returns false
        /// and leaves roRangeLimits unchanged.
        /// </summary>
        public bool GetMonitorRangeLimits(ref SRangeLimits roRangeLimits)
        {
            uint offset = GetEdidDescriptorOffset(DetailedDescType.MonitorRangeLimits);
            
            if(offset == uint.MaxValue)
            {
                return false;
            }
            var oRangeLimits = m_oEdidData.ucDetailedTiming.SubArray((int)offset, Marshal.SizeOf<Edid1RangeLimitsRaw>()).ByteArrayToStructure<Edid1RangeLimitsRaw>();
            roRangeLimits.VerticalRateMin = oRangeLimits.uiVRateMin;
            roRangeLimits.VerticalRateMax = oRangeLimits.uiVRateMax;
            roRangeLimits.HorizontalRateMin = oRangeLimits.uiHRateMin;
            roRangeLimits.HorizontalRateMax = oRangeLimits.uiHRateMax;

            // The byte counts 10 MHz steps, so multiplying by 10 × 1000 gives kHz; for example, 17
            // becomes 170000. MinimumPixelClock is always set to 0.
            roRangeLimits.MaximumPixelClock = oRangeLimits.uiMaxPixelClock * 10u * 1000u;
            roRangeLimits.MinimumPixelClock = 0;
            return true;
        }

        /// <summary>
        /// Same as GetMonitorSerialNumber, but for the first 0xFC name descriptor, and it returns
        /// false early when there is none.
        /// </summary>
        public bool GetMonitorName(ref byte[] pszName, uint uiBufferSize)
        {
            bool res = false;
            uint offset = GetEdidDescriptorOffset(DetailedDescType.MonitorName);
            if(offset == uint.MaxValue)
            {
                return false;
            }
            var sEdidString = m_oEdidData.ucDetailedTiming.SubArray((int)offset, Marshal.SizeOf<SEdidString>()).ByteArrayToStructure<SEdidString>();
            var szEdid1String = sEdidString.SZEdid1String;
            res = GetASCIIStringFromDescriptor(ref szEdid1String, EDID_1_X_STRING_MAX_LENGTH, ref pszName, uiBufferSize) != 0;
            sEdidString.SZEdid1String = szEdid1String;
            return res;
        }

        /// <summary>
        /// Reads code number uiIndex across all extra-standard-timing (0xFA) descriptors, six codes
        /// per descriptor. Example: uiIndex 8 selects the second 0xFA descriptor (8 / 6 = 1) and
        /// its slot 2 (8 % 6).
        /// </summary>
        public bool GetExtraStdTiming(uint uiIndex, VidParamTiming roVidParam)
        {
            uint uiTmpIndex;

            uiTmpIndex = (uiIndex / (uint)DetailedDescriptorExtraStdTimingMaxNumber);
            uint offset = GetEdidDescriptorOffset(DetailedDescType.ExtraStandardTiming, uiTmpIndex);
            if (offset == uint.MaxValue)
            {
                return false;
            }

            uiTmpIndex = (uint)(uiIndex % DetailedDescriptorExtraStdTimingMaxNumber);
            if (uiTmpIndex >= (uint)EEdidVersion1.STANDARD_MAX_INDEX)
            {
                return false;
            }

            // The six codes start right after the five header bytes measured by
            // Marshal.SizeOf<DetailedDescHeader>, which leaves 12 bytes to decode.
            var aoStandard = ByteArrayToStandardArray(m_oEdidData.ucDetailedTiming.SubArray((int)offset + Marshal.SizeOf<DetailedDescHeader>(), SStandard.STANDARD_DESCRIPTOR_SIZE * DetailedDescriptorExtraStdTimingMaxNumber));
            var oStandard = aoStandard[uiTmpIndex];
            return GetStandardTiming(ref oStandard, roVidParam);
        }

        /// <summary>
        /// Turns one standard code into a timing. Width is (byte 0 + 31) × 8, and refresh is the
        /// low six bits of byte 1 plus 60. Height comes from an override entry if both bytes match
        /// one, and from the aspect code otherwise. The mode is then looked up in the DMT list and,
        /// if that fails, generated by VidParamGtf.
        /// </summary>
        private bool GetStandardTiming(ref SStandard? poStandard, VidParamTiming poVidParam)
        {
            bool bRes = false;

            if (poStandard == null)
            {
                return false;
            }

            // A byte 0 of 0x01 (unused slot) or 0 gives no timing.
            if (poStandard.Value.UIHorizontalActive == SStandard.STANDARD_INVALID_VALUE)
            {
                return false;
            }
            if (poStandard.Value.UIHorizontalActive == 0)
            {
                return false;
            }

            uint uiNbrOverridesBytes = (uint)gsc_aoStdByteCodeOverrides.Length;
            uint uiIndex = 0;
            bool bOverrideFound = false;
            uint uiHActive;
            uint uiVActive;
            uint uiRefreshRate;
            VidParamDmt.EModeListType eModeListType = VidParamDmt.EModeListType.LIST_NORMAL_MODE;

            uiHActive = poStandard.Value.UIHorizontalActive;
            uiHActive = (uiHActive + SStandard.STANDARD_HACTIVE_ADD) * SStandard.STANDARD_HACTIVE_MULTIPLICATOR;
            uiRefreshRate = poStandard.Value.UIRefreshRate;
            uiRefreshRate = uiRefreshRate + SStandard.STANDARD_REFRESH_BASE_VALUE;
            uiVActive = 0;

            //Look for standard code overides 
            while (!bOverrideFound && uiIndex < uiNbrOverridesBytes)
            {
                // Rebuilds byte 1 from its two fields so it can be compared with ByteCode2.
                // Example: 0x8B 0xC0 is 1360 pixels, aspect code 3 and 60 Hz. The 16:9 rule would
                // give 1360 × 9 / 16 = 765, but the matching entry sets 768.
                uint uiByteCodeCouple = (uint)((poStandard.Value.UIAspectRatio << 6) | poStandard.Value.UIRefreshRate);
                if ((gsc_aoStdByteCodeOverrides[uiIndex].ByteCode1 == poStandard.Value.UIHorizontalActive) &&
                    (gsc_aoStdByteCodeOverrides[uiIndex].ByteCode2 == uiByteCodeCouple))
                {
                    uiVActive = gsc_aoStdByteCodeOverrides[uiIndex].OverrideHeight;
                    eModeListType = gsc_aoStdByteCodeOverrides[uiIndex].OverrideModeType;
                    bOverrideFound = true;
                }
                uiIndex++;
            }
            if (!bOverrideFound)
            {
                switch (poStandard.Value.UIAspectRatio)
                {
                    case SStandard.STANDARD_ASPECT_RATIO_1x1_or_16x10:
                        // Aspect code 0 means 1:1 before revision 3 and 16:10 from revision 3 on.
                        // For example, a width of 1280 gives a height of 1280 before revision 3
                        // and 800 after.
                        if (GetRevision() < 3)
                        {
                            uiVActive = uiHActive;
                        }
                        else
                        {
                            uiVActive = (uint)((uiHActive * 10) / 16);
                        }
                        break;
                    case SStandard.STANDARD_ASPECT_RATIO_4x3:
                        // Integer division drops any fraction; for example, 1280 × 3 / 4 gives 960
                        // exactly, but a width not divisible by 4 loses the remainder.
                        uiVActive = (uint)((uiHActive * 3) / 4);
                        break;
                    case SStandard.STANDARD_ASPECT_RATIO_5x4:
                        uiVActive = (uint)((uiHActive * 4) / 5);
                        break;
                    case SStandard.STANDARD_ASPECT_RATIO_16x9:
                        uiVActive = (uint)((uiHActive * 9) / 16);
                        break;
                }
            }

            // Without an override, eModeListType stays LIST_NORMAL_MODE.
            bRes = VidParamDmt.GetVidParam(0, poVidParam, (uiHActive), (uiVActive), (uiRefreshRate), eModeListType);
            if (!bRes)
            {
                //Try to generate a valid VESA GTF mode if not found in VESA DMT Table
                bRes = VidParamGtf.GetVidParam((uiHActive), (uiVActive), (uiRefreshRate), poVidParam);
            }

            return bRes;
        }

        /// <summary>
        /// Function GetManufacturerName
        /// </summary>		
        /// <returns> uint </returns>
        public uint GetManufacturerName(ref byte[] pszManufacturerName, uint uiBufferSize)
        {
            (string szManufID, string szManufName)[] gsc_aoMonitorManufacturersID = new (string, string)[] {
        new("MTX", "Matrox Electronic Systems Ltd." ),
        new("AOC", "AOC International (U.S.A.), Ltd." ),
        new("API", "Acer" ),
        new("APP", "Apple Computer, Inc." ),
        new("ACI", "ASUSTek Computer Inc." ),
        new("AST", "AST" ),
        new("MAX", "Maxdata Computer Gmbh" ),
        new("BNQ", "BenQ Corporation" ),
        new("BRG", "Bridge Information Co., Ltd" ),
        new("CPQ", "Compaq" ),
        new("CTX", "CTX - Chuntex Electronic" ),
        new("CPC", "Daewoo" ),
        new("DWE", "Daewoo" ),
        new("DEC", "DEC" ),
        new("DEL", "Dell Computer Corp." ),
        new("DPC", "Delta Electronics, Inc." ),
        new("ECS", "ELITEGROUP Computer Systems" ),
        new("EIZ", "EIZO NANAO" ),
        new("ENC", "EIZO NANAO" ),
        new("NAN", "EIZO NANAO" ),
        new("ELS", "Elsa AG" ),
        new("CCP", "EPSON" ),
        new("EHJ", "EPSON" ),
        new("SEC", "EPSON" ),
        new("FPA", "FUJITSU" ),
        new("FUJ", "FUJITSU" ),
        new("FCM", "Funai Electric Company of Taiwan" ),
        new("GWY", "Gateway" ),
        new("HSL", "Hansol Electronics" ),
        new("HIT", "Hitachi" ),
        new("HTC", "Hitachi" ),
        new("HWP", "Hewlett Packard" ),
        new("HEI", "Hyundai Electronics Industries Co., Ltd" ),
        new("IBM", "IBM" ),
        new("ICL", "Fujitsu ICL" ),
        new("IVM", "Iiyama" ),
        new("IOD", "I-O DATA DEVICE, INC." ),
        new("KDS", "Korea Data Systems" ),
        new("GSM", "LG" ),
        new("MAG", "MAG" ),
        new("MIR", "Miro Computer Products AG" ),
        new("MTC", "MITAC" ),
        new("MEL", "NEC-MITSUBISHI ELECTRIC VISUAL SYSTEMS" ),
        new("MDD", "MODIS" ),
        new("NEC", "NEC" ),
        new("ADI", "ADI" ),
        new("NOK", "NOKIA" ),
        new("OKI", "OKI" ),
        new("PBN", "Packard Bell" ),
        new("MEI", "Panasonic" ),
        new("PHL", "Philips Consumer Electronics Co." ),
        new("PLB", "PLB Monitor, Inc." ),
        new("PGS", "Princeton Graphic Systems" ),
        new("PTS", "Proview Technology Corp." ),
        new("REL", "Relisys" ),
        new("SAM", "Samsung" ),
        new("SDI", "Samsung" ),
        new("STN", "SAMTRON" ),
        new("SIB", "SANYO" ),
        new("SGX", "Silicon Graphics" ),
        new("SML", "Smile International Corp." ),
        new("SNY", "SONY Corporation" ),
        new("SPT", "Sceptre Corporation" ),
        new("STC", "Sampo" ),
        new("TAT", "Tatung" ),
        new("TAX", "Taxan" ),
        new("TEA", "TEAC" ),
        new("TOS", "Toshiba" ),
        new("TTK", "TOTOKU" ),
        new("TRL", "Royal Information Company" ),
        new("TVM", "TVM" ),
        new("UNM", "Unisys" ),
        new("OQI", "ViewSonic" ),
        new("VSC", "ViewSonic" ),
        new("SHP", "Sharp" ),
        new("FIM", "FIMI" ),
        new("NDI", "National Display" ),
        new("WKC", "Wide/Image System" ),
        new("DYS", "Dooyang" ),
        new("CTL", "Chilin" ),
        new("BDS", "Barco" ),
        new("PHL", "Philips Consumer Electronics Co." ),
        new("PPM", "Clinton" ),
        new("NEC", "NEC-MITSUBISHI ELECTRIC VISUAL SYSTEMS" ),
        new("HYC", "Iheeyong" ),
        new(string.Empty, string.Empty)};
            // The local table pairs three-letter IDs with names and ends with an empty-string
            // entry that stops the search. Some IDs appear more than once; the loop stops at the
            // first match, so the earlier entry wins.
            uint uiBufferLength = 0;
            int index = 0;

            // A null buffer returns 0. Otherwise the first byte is set to 0 below, so the buffer
            // needs at least one element.
            if (pszManufacturerName == null)
            {
                return 0;
            }

            pszManufacturerName[0] = 0;
            byte[] szManufacturerID = new byte[4];
            // The ID is decoded into a 4-byte buffer, giving three letters and a terminating zero.
            if (GetManufacturerID(ref szManufacturerID, (uint)szManufacturerID.Length) == 0)
            {
                return 0;
            }

            bool bFound = false;
            int baseManufacturerID = 0;
            // Stops at a match or at the sentinel entry whose ID is empty.
            while (!bFound && gsc_aoMonitorManufacturersID[baseManufacturerID].szManufID != string.Empty)
            {
                index = 0;
                // Measures the ID up to its zero byte, which is normally 3 bytes; this is
                // recomputed for every table entry.
                while (index < szManufacturerID.Length && szManufacturerID[index] != 0)
                {
                    index++;
                }

                if (Encoding.UTF8.GetString(szManufacturerID.SubArray(0, index)).Equals(gsc_aoMonitorManufacturersID[baseManufacturerID].szManufID))
                {
                    // The caller's array reference is replaced with a new array holding the name's
                    // UTF-8 bytes, with no trailing zero added.
                    pszManufacturerName = Encoding.UTF8.GetBytes(gsc_aoMonitorManufacturersID[baseManufacturerID].szManufName);
                    bFound = true;
                }
                baseManufacturerID++;
            }
            if (bFound)
            {
                // Returns the name's byte count, or 0 when the ID is not in the table; in that
                // case the caller's array keeps its first byte zeroed.
                uiBufferLength = (uint)pszManufacturerName.Length;
            }
            return uiBufferLength;
        }

        #region [Static Functions]
        /// <summary>
        /// Measures how much of a buffer is EDID data by counting 128-byte blocks from the start
        /// until the first block made only of zero bytes. Example: a 384-byte buffer whose blocks
        /// are data, zeros, data yields 128. Returns 0 for a null or empty buffer and for a size
        /// that is not a multiple of 128.
        /// </summary>
        public static uint GetEdidSizeFromData(uint uiEdidBufferSize, ref byte[] pauiEdidBuffer)
        {
            uint uiEdidDataSize = 0;

            if (uiEdidBufferSize == 0 || pauiEdidBuffer == null)
            {
                return 0;
            }
            if (uiEdidBufferSize % DefaultSizeOfMSC != 0)
            {
                return 0;
            }
            bool bStopBlock = false;
            for (uint iterEdidBlock = 0; !bStopBlock && iterEdidBlock < uiEdidBufferSize; iterEdidBlock += DefaultSizeOfMSC)
            {
                bool bIsZeroBlock = false;
                // bIsZeroBlock becomes true as soon as a non-zero byte is found, which ends the
                // inner loop early.
                for (uint iterEdidByte = 0; !bIsZeroBlock && iterEdidByte < DefaultSizeOfMSC; iterEdidByte++)
                {
                    if (pauiEdidBuffer[iterEdidBlock + iterEdidByte] != 0)
                    {
                        bIsZeroBlock = true;
                    }
                }
                // A block with data adds 128. A block of zeros ends the scan, so blocks after it
                // are never counted.
                if (bIsZeroBlock)
                {
                    uiEdidDataSize += EdidBase.DefaultSizeOfMSC;
                }
                else
                {
                    bStopBlock = true;
                }
            }
            return uiEdidDataSize;
        }
        #endregion

        /// <summary>
        /// Function GetVersion
        /// Get EDID Standard version
        /// </summary>		
        /// <returns> uint </returns>        
        public uint GetVersion()
        {
            // Byte 0 of ucEDIDVer. It throws if no buffer is loaded, because the array is then
            // null.
            uint version = m_oEdidData.ucEDIDVer[0];
            return version;
        }

        /// <summary>
        /// Function GetRevision
        /// </summary>		
        /// <returns> uint </returns>
        public uint GetRevision()
        {
            // Byte 1 of ucEDIDVer. GetStandardTiming and IsPreferredModeAvailable compare it with
            // 3.
            uint revision = m_oEdidData.ucEDIDVer[1];
            return revision;
        }

        public uint GetExtensionFlag()
        {
            // Raw byte stored just before the checksum; GetExtBlockType returns it for version 1
            // data.
            uint ucExtensionFlag = m_oEdidData.ucExtensionFlag;
            return ucExtensionFlag;
        }

        /// <summary>
        /// Function GetSize 
        /// </summary>		
        /// <returns> uint </returns>
        public virtual uint GetSize()
        {
            // Returns the byte count set by SetEdidBuffer, or 0 if nothing is loaded. Derived
            // classes may override it, which changes the length GetEdidBuffer reports.
            return m_uiEdidBaseSize;
        }
        /// <summary>
        /// Non-virtual form used by IsChecksumValid, so the checksum covers the base block length
        /// even when GetSize is overridden.
        /// </summary>
        public uint BaseGetSize()
        {
            return m_uiEdidBaseSize;
        }
        public uint GetSerialNumber()
        {
            // Bytes 4–7 of the vendor/product area form a little-endian number; for example, 0x78
            // 0x56 0x34 0x12 gives 0x12345678.
            uint sn = ((uint)(this.m_oEdidData.ucVendProdID[4] & 0xFF)) | (this.m_oEdidData.ucVendProdID[5] & 0xFFu) << 8
                | (this.m_oEdidData.ucVendProdID[6] & 0xFFu) << 16 | (this.m_oEdidData.ucVendProdID[7] & 0xFFu) << 24;


            return sn;
        }

        /// <summary>
        /// Function IsChecksumValid
        /// Calculate checksum for an edid structure assuming it contains no errors 
        /// in the edid structure.  
        /// </summary>		
        /// <returns> bool </returns>
        public virtual bool IsChecksumValid()
        {
            // Marshals the struct back to bytes and checks the checksum over BaseGetSize bytes,
            // which is the length accepted by SetEdidBuffer.
            var puiMsc = MarshallHelper.StructureToByteArray(ref this.m_oEdidData);
            return EdidUtils.Is8BitsChecksumValid(BaseGetSize(), ref puiMsc);
        }

        /// <summary>
        /// Function GetManufacturerID
        /// 3-Letter Manufacturer ID
        /// </summary>		
        /// <returns> uint </returns>
        public uint GetManufacturerID(ref byte[] pszManufacturerID, uint uiBufferSize)
        {
            uint uiBufferLength = (uint)0;

            // Needs room for three letters plus a zero byte. A smaller buffer gets nothing written
            // and a return value of 0.
            if (uiBufferSize >= 4)
            {
                // Bytes 0 and 1 form a big-endian 16-bit value holding three 5-bit letter codes,
                // where 1 means 'A'. Example: 0x0421 splits into 1, 1, 1 and decodes to "AAA"; a
                // code of 0 would give byte 64.
                var iIDRaw = (ushort)((this.m_oEdidData.ucVendProdID[0] << 8) | this.m_oEdidData.ucVendProdID[1]);
                pszManufacturerID[0] = (byte)((((uint)iIDRaw >> 10) & 0x1f) - 1 + 65);
                uiBufferLength += 1;
                pszManufacturerID[1] = (byte)((((uint)iIDRaw >> 5) & 0x1f) - 1 + 65);
                uiBufferLength += 1;
                pszManufacturerID[2] = (byte)((iIDRaw & 0x1f) - 1 + 65);
                uiBufferLength += 1;
                pszManufacturerID[3] = (byte)'\0';
            }

            return uiBufferLength;
        }

        public uint GetProductCode()
        {
            uint productCodeLoByte = m_oEdidData.ucVendProdID[2];
            uint productCodeHiByte = m_oEdidData.ucVendProdID[3];
            // The product code is little-endian: byte 2 is the low byte and byte 3 the high byte,
            // so 0x34 0x12 gives 0x1234.
            return (productCodeHiByte << 8) | productCodeLoByte;
        }
        /// <summary>
        /// Writes the three-letter ID, then the product code as four uppercase hex digits, then a
        /// zero byte. It needs uiBufferSize of at least 8 and returns 7, or returns 0 without
        /// writing when the buffer is smaller. Example: ID "AAA" and product 0x1A2B give "AAA1A2B".
        /// </summary>
        public int GetMonitorID(ref byte[] pszMonitorID, uint uiBufferSize)
        {
            int bufferLength = (int)0;
            uint productCode;
            if (uiBufferSize >= 8)
            {
                byte[] pszManufacturerID = new byte[4];
                GetManufacturerID(ref pszManufacturerID, (uint)pszManufacturerID.Length);
                pszMonitorID[0] = pszManufacturerID[0];
                pszMonitorID[1] = pszManufacturerID[1];
                pszMonitorID[2] = pszManufacturerID[2];

                productCode = ((GetProductCode() & 0xf000) >> 12);
                // Digits 0–9 map to '0'–'9' and 10–15 to 'A'–'F' by adding 'A' - 10.
                pszMonitorID[3] = (byte)(productCode + (productCode <= 9 ? '0' : ('A' - 10)));

                productCode = ((GetProductCode() & 0x0f00) >> 8);
                pszMonitorID[4] = (byte)(productCode + (productCode <= 9 ? '0' : ('A' - 10)));

                productCode = ((GetProductCode() & 0x00f0) >> 4);
                pszMonitorID[5] = (byte)(productCode + (productCode <= 9 ? '0' : ('A' - 10)));

                productCode = (GetProductCode() & 0x000f);
                pszMonitorID[6] = (byte)(productCode + (productCode <= 9 ? '0' : ('A' - 10)));

                pszMonitorID[7] = (byte)'\0';
                bufferLength = (int)7;
            }

            return bufferLength;
        }

        /// <summary>
        /// Function GetMonitorID
        /// returns an unique ID
        /// </summary>		
        /// <returns> int </returns>
        public int GetMonitorID()
        {
            // Packs vendor bytes 0–3 into an int, big-endian. A first byte of 0x80 or more makes
            // the result negative.
            return 0 | (this.m_oEdidData.ucVendProdID[0] << 24) | (this.m_oEdidData.ucVendProdID[1] << 16) | (this.m_oEdidData.ucVendProdID[2] << 8) | this.m_oEdidData.ucVendProdID[3];
        }

        /// <summary>
        /// Function GetManufactureWeek 
        /// </summary>		
        /// <returns> uint </returns>
        public uint GetManufactureWeek()
        {
            // Byte 8 of the vendor/product area, returned without scaling.
            return this.m_oEdidData.ucVendProdID[8];
        }

        /// <summary>
        /// Function GetManufactureYear
        /// </summary>		
        /// <returns> uint </returns>
        public uint GetManufactureYear()
        {
            // The stored byte is an offset from MANUFACTURE_YEAR_BASE, so the result is never
            // below that base.
            uint uiManufactureYear = (uint)((uint)this.m_oEdidData.ucVendProdID[9] + ((int)EEdidVersion1.MANUFACTURE_YEAR_BASE));
            return uiManufactureYear;
        }

        /// <summary>
        /// Function IsDigital
        /// </summary>		
        /// <returns> Boolean </returns>
        public bool IsDigital()
        {
            // Bit 7 of the first basic-info byte marks a digital input.
            return (this.m_oEdidData.ucBasicInfo[0] & 0x00000080) != 0;
        }

        /// <summary>
        /// Function IsDFP1x
        /// </summary>		
        /// <returns> Boolean </returns>
        public bool IsDFP1x()
        {
            bool bRes = false;

            if (IsDigital())
            {
                // Bit 0 of the same byte is tested only for digital inputs; analog inputs return
                // false.
                bRes = (this.m_oEdidData.ucBasicInfo[0] & 0x00000001) != 0;
            }
            return bRes;
        }

        public bool IsGtfSupported(uint uiFormulaIndex)
        {
            bool bRes = false;

            // Only formula index 0 is recognised; any other index returns false.
            if (uiFormulaIndex == 0)
            {
                // Wraps the feature byte (basic info byte 4) in a one-byte array and maps it onto
                // SEdid1FeatureSupport to read bit 0.
                bRes = Convert.ToBoolean(new byte[] { m_oEdidData.ucBasicInfo[4] }.ByteArrayToStructure<SEdid1FeatureSupport>().BGTF);
            }
            return bRes;
        }

        public bool IsPreferredModeAvailable()
        {
            bool bRes = false;

            // Version 1 at revision 3 or later reports a preferred mode without reading the
            // feature bit. Earlier data uses bit 1 of the feature byte.
            if (GetVersion() == 1 && GetRevision() >= 3)
            {
                bRes = true;
            }
            else
            {
                bRes = Convert.ToBoolean(new byte[] { m_oEdidData.ucBasicInfo[4] }.ByteArrayToStructure<SEdid1FeatureSupport>().BPreferredMode);
            }
            return bRes;
        }

        public bool IsValid()
        {
            bool bRes = false;

            // Checks the stored header bytes first, and checks the checksum only if the header
            // passes.
            if (IsHeaderValid(ref m_oEdidData.ucHeader, (uint)Marshal.SizeOf(m_oEdidData)))
            {
                bRes = IsChecksumValid();
            }
            return bRes;
        }

        /// <summary>
        /// Get the preferred VESA/GTF timings.		
        /// </summary>
        /// <param name="poVidParam"></param>
        /// <returns>False in case of error.</returns>
        public bool GetPreferredMode(VidParamTiming poVidParam)
        {
            bool bRes = false;

            // The preferred mode is taken to be the first detailed timing slot.
            if (IsPreferredModeAvailable())
            {
                bRes = GetDetailed(0, poVidParam);
            }
            return bRes;
        }
        #endregion
        #region [Private Functions]
        #endregion

        #region [IDetailedDescriptor]

        /// <summary>
        /// Returns the header of descriptor slot uiIndex (0–3) whatever its type, or null for a
        /// larger index. The slice handed to ByteArrayToStructure runs from the slot start to the
        /// end of the 72-byte area.
        /// </summary>
        private DetailedDescHeader? GetEdidDescriptor(uint uiIndex)
        {
            DetailedDescHeader? descriptorReturn = null;

            if (uiIndex < (uint)EEdidVersion1.DETAILED_MAX_INDEX)
            {
                descriptorReturn = m_oEdidData.ucDetailedTiming.SubArray((int)(uiIndex* (uint)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE), (int)(m_oEdidData.ucDetailedTiming.Length - (uiIndex* (uint)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE))).ByteArrayToStructure<DetailedDescHeader>();
            }

            return descriptorReturn;
        }

        /// <summary>
        /// Scans the four slots in order and returns the header of the uiIndex-th slot whose type
        /// matches eType, or null when there are fewer matches.
        /// </summary>
        private DetailedDescHeader? GetEdidDescriptor(DetailedDescType eType, uint uiIndex = 0)
        {
            DetailedDescHeader? descriptorReturn = null;
            uint iter;
            uint iterDescriptorType = 0;

            for (iter = 0; iter < (uint)EEdidVersion1.DETAILED_MAX_INDEX && descriptorReturn==null; iter++)
            {
                DetailedDescHeader curDescriptor = m_oEdidData.ucDetailedTiming.SubArray((int)(iter * (uint)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE), Marshal.SizeOf<DetailedDescHeader>()).ByteArrayToStructure<DetailedDescHeader>();


                if (IsDescriptorMonitorOfType(ref curDescriptor, eType))
                {
                    if (iterDescriptorType == uiIndex)
                    {
                        descriptorReturn = curDescriptor;
                    }
                    else
                    {
                        iterDescriptorType++;
                    }
                }
            }

            return descriptorReturn;
        }

        /// <summary>
        /// Works like the header search above but returns the matching slot's byte offset within
        /// ucDetailedTiming (0, 18, 36 or 54). uint.MaxValue means no such slot, and every caller
        /// checks for it before slicing.
        /// </summary>
        private uint GetEdidDescriptorOffset(DetailedDescType eType, uint uiIndex = 0)
        {
            DetailedDescHeader? descriptorReturn = null;
            uint iter;
            uint iterDescriptorType = 0;

            for (iter = 0; iter < (uint)EEdidVersion1.DETAILED_MAX_INDEX && descriptorReturn == null; iter++)
            {
                DetailedDescHeader curDescriptor = m_oEdidData.ucDetailedTiming.SubArray((int)(iter * (uint)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE), Marshal.SizeOf<DetailedDescHeader>()).ByteArrayToStructure<DetailedDescHeader>();


                if (IsDescriptorMonitorOfType(ref curDescriptor, eType))
                {
                    if (iterDescriptorType == uiIndex)
                    {
                        // Example: with slots holding timing, name, timing and range, a request
                        // for the second DetailedTiming (uiIndex 1) skips slot 0, ignores slot 1
                        // and returns 2 × 18 = 36.
                        return iter * (uint)EEdidVersion1.DETAILED_DESCRIPTOR_SIZE;
                    }
                    else
                    {
                        iterDescriptorType++;
                    }
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// Classes a slot header. If the three signature bytes and the flag are zero, it is a
        /// monitor descriptor and matches when its type byte equals eType. Otherwise it is a
        /// detailed timing and matches only a DetailedTiming request.
        /// </summary>
        private bool IsDescriptorMonitorOfType(ref DetailedDescHeader poDescriptor, DetailedDescType eType)
        {
            bool bRes = true;
            bool bTypeFound = false;
            for (uint iter = 0; bRes && iter < DetailedDescriptorHeaderSize; iter++)
            {
                if (poDescriptor.Signature[iter] != EdidV1DetailedDescHeaderSignature[iter])
                {
                    bRes = false;
                }

            }
            if (bRes)
            {
                bRes = poDescriptor.Flag == EdidV1DetailedDescHeaderFlag[0];
            }
            if (bRes)
            {
                if (poDescriptor.DescriptorType == (byte)eType)
                {
                    bTypeFound = true;
                }
            }
            else if (eType == DetailedDescType.DetailedTiming)
            {
                bTypeFound = true;
            }
            return bTypeFound;
        }

        /// <summary>
        /// Copies up to min(uiEdidStringLength, uiASCIIStringLength) text bytes into
        /// pszASCIIString, stopping before the first 0x0A or 0x09, and returns how many were
        /// copied. Example: "AB" followed by 0x0A gives 2. A null source returns 0 and leaves the
        /// destination untouched.
        /// </summary>
        private uint GetASCIIStringFromDescriptor(ref byte[] pszEdidString, uint uiEdidStringLength, ref byte[] pszASCIIString, uint uiASCIIStringLength)
        {
            uint dataLength = Math.Min(uiEdidStringLength, uiASCIIStringLength);

            uint bufferLength = 0;
            if (pszEdidString != null)
            {
                // The whole destination is zeroed first, so bytes after the copied text are 0. If
                // the copy fills every destination byte, no zero follows it.
                for (uint iter = 0; iter < uiASCIIStringLength; iter++)
                {
                    pszASCIIString[iter] = 0;
                }

                bool bEndFound = false;
                for (uint iter = 0; !bEndFound && iter < dataLength; iter++)
                {
                    if (pszEdidString[iter] != EDID_STRING_TERMINATOR && pszEdidString[iter] != EDID_STRING_SEPARATOR)
                    {
                        pszASCIIString[iter] = pszEdidString[iter];
                        bufferLength++;
                    }
                    else
                    {
                        bEndFound = true;
                    }
                }
            }
            return bufferLength;
        }
        #endregion

        #region [=== Save functions =====]
        /// <summary>
        /// Returns min(uiBufferSize, GetSize()) as the length but replaces the caller's array
        /// reference with the full marshaled struct bytes. A null array or a size of zero returns 0
        /// and leaves puiBuffer as it was.
        /// </summary>
        public virtual uint GetEdidBuffer(uint uiBufferSize, ref byte[] puiBuffer)
        {
            uint uiBufferLength = 0;
            if (puiBuffer != null && uiBufferSize > 0)
            {
                uint size = this.GetSize();
                uiBufferLength = Math.Min(uiBufferSize, size);
                puiBuffer = MarshallHelper.StructureToByteArray(ref m_oEdidData);
            }
            return uiBufferLength;
        }
        #endregion

        #region [=== Protected Functions =====]
        /// <summary>
        /// Returns false only when one of the first eight bytes differs from EdidV1Header. A null
        /// array, or a uiEdidDataSize below eight, skips the comparison and returns true;
        /// SetEdidBuffer checks the size before calling it.
        /// </summary>
        private bool IsHeaderValid(ref byte[] pauiEdidData, uint uiEdidDataSize)
        {
            bool bValidHeader = true;
            if (pauiEdidData != null && uiEdidDataSize >= EdidV1Header.Length)
            {
                for (int i = 0; i < EdidV1Header.Length; i++)
                {
                    if (EdidV1Header[i] != pauiEdidData[i])
                    {
                        bValidHeader = false;
                        break;
                    }
                }
            }
            return bValidHeader;
        }

        /// <summary>
        /// Per-instance table of standard codes whose height and DMT list type are fixed rather
        /// than derived from the aspect code; GetStandardTiming stops at the first entry whose two
        /// bytes match. Example: 0x31 0xD9 is 640 wide, aspect code 3 and 25 + 60 = 85 Hz, and it
        /// is given height 350 instead of 640 × 9 / 16 = 360.
        /// </summary>
        public EdidStandardByteCodeOverride[] gsc_aoStdByteCodeOverrides = new EdidStandardByteCodeOverride[]
        {
            new (0x31, 0xD9,  350, VidParamDmt.EModeListType.LIST_ALL_MODE),    //640x350
            new (0x3B, 0xD9,  400, VidParamDmt.EModeListType.LIST_ALL_MODE),    //720x400
            new (0x4B, 0xC0,  480, VidParamDmt.EModeListType.LIST_ALL_MODE),    //848x480
            new (0x8B, 0xC0,  768, VidParamDmt.EModeListType.LIST_ALL_MODE),    //1360x768
            new (0x8B, 0xFC,  768, VidParamDmt.EModeListType.LIST_ALL_MODE),
            new (0x81, 0x00,  800, VidParamDmt.EModeListType.LIST_NORMAL_MODE), //1280x800
            new (0x90, 0x40, 1050, VidParamDmt.EModeListType.LIST_NORMAL_MODE), //1400x1050
            new (0x95, 0x00,  900, VidParamDmt.EModeListType.LIST_NORMAL_MODE), //1440x900
            new (0xB3, 0x00, 1050, VidParamDmt.EModeListType.LIST_NORMAL_MODE), //1680x1050
            new (0xA9, 0xC0,  900, VidParamDmt.EModeListType.LIST_RB_MODE)      //1600x900_rb
        };

        #endregion

        /// <summary>
        /// Reinterprets each pair of bytes as one SStandard through a pointer cast, so element i
        /// comes from bytes 2i and 2i + 1. An odd trailing byte is ignored, and every element is
        /// non-null.
        /// </summary>
        private static SStandard?[] ByteArrayToStandardArray(byte[] bytes)
        {
            SStandard?[] unmanagedArray = new SStandard?[bytes.Length / 2];
            unsafe
            {
                fixed (byte* realBytes = bytes)
                    for (int i = 0; i < unmanagedArray.Length; i++)
                    {
                        unmanagedArray[i] = ((SStandard*)realBytes)[i];
                    }
            }
            return unmanagedArray;
        }
    }
}
