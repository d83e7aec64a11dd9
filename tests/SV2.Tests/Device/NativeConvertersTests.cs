/*
 * Tests that RecorderSettings.ToNative turns each managed file format into the native writer
 * format, with MPEG2TS becoming RAW, sets the module type to Dst_WriteFile, and that ToManaged
 * gives back the same format.
 */
using SV2.Device.Interface;
using SV2.Types;
using Xunit;

namespace SV2.Tests.Device
{
    public class NativeConvertersTests
    {
        [Theory]
        [InlineData(RecordingFileFormat.MP4, NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MP4)]
        [InlineData(RecordingFileFormat.MOV, NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_MOV)]
        [InlineData(RecordingFileFormat.MPEG2TS, NativeMethods.Xmsl_VideoFileFormat.XmslVidFileFmt_RAW)]
        public void RecorderFileFormatReachesTheFileWriterAndReadsBack(RecordingFileFormat format, NativeMethods.Xmsl_VideoFileFormat expected)
        {
            var settings = new RecorderSettings { FileFormat = format, RecordingPath = "/media/storage/msd0", FileNamePrefix = "rec" };

            var native = settings.ToNative(new Size { Width = 1920, Height = 1080 }, PixelFormat.YUV420_8bits);

            Assert.Equal(expected, native.m_eFileFormat);
            Assert.Equal(NativeMethods.Xmsl_ModuleType.Dst_WriteFile, native.m_oParamHdr.m_eType);
            Assert.Equal(format, native.ToManaged().FileFormat);
        }
    }
}
