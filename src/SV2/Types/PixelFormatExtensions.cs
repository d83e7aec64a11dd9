/*
 * Ranks pixel formats by an integer score so that two formats can be compared.
 * IsPixelFormatSubOptimal reports whether format scores strictly higher than referenceFormat.
 */
namespace SV2.Types
{
    /// <summary>
    /// Pixel format helpers
    /// </summary>
    public static class PixelFormatExtensions
    {
        /// <summary>
        /// Indicates whether or not format scores higher than referenceFormat
        /// </summary>
        public static bool IsPixelFormatSubOptimal(this PixelFormat format, PixelFormat referenceFormat)
        {
            // Equal formats score the same and return false.
            int referenceScore = GetPixelFormatScore(referenceFormat);
            int formatScore = GetPixelFormatScore(format);

            return referenceScore < formatScore;
        }

        /// <summary>
        /// Gets a simple bitwise integer score to easily compare indicated format to each others
        /// </summary>
        private static int GetPixelFormatScore(PixelFormat format)
        {
            // Unknown, and any value without a case, keeps chroma at 0 and scores 0, below every
            // listed format.
            int chroma = 0;
            int bitDepth = 0;

            switch (format)
            {
                case PixelFormat.YUV400_8bits:
                    chroma = 8192;
                    bitDepth = 0;
                    break;

                case PixelFormat.YUV400_10bits:
                    chroma = 8192;
                    bitDepth = 1;
                    break;

                case PixelFormat.YUV420_8bits:
                    chroma = 9216;
                    bitDepth = 0;
                    break;

                case PixelFormat.YUV420_10bits:
                    chroma = 9216;
                    bitDepth = 1;
                    break;

                case PixelFormat.YUV422_8bits:
                    chroma = 9472;
                    bitDepth = 0;
                    break;

                case PixelFormat.YUV444_8bits:
                    chroma = 10752;
                    bitDepth = 0;
                    break;

                case PixelFormat.Unknown:
                    break;
            }

            // None of the chroma values has its lowest bit set, so OR-ing in bitDepth adds it. For
            // example, YUV420_10bits gives 9216 | 1 = 9217. Scores then rise from YUV400_8bits
            // (8192) to YUV444_8bits (10752). YUV422_8bits (9472) against a YUV420_10bits
            // reference (9217) therefore counts as sub-optimal.
            return chroma | bitDepth;
        }
    }
}
