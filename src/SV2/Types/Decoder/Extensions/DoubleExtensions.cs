/*
 * Compares doubles either by relative error (the difference divided by the larger operand, with a
 * default tolerance of 0.00025) or by an absolute difference rounded to a given number of
 * decimals.
 */
using System;

namespace SV2.Types.Decoder.Extensions
{
    public static class DoubleExtensions
    {
        public static bool PpmCompare(this double left, double right, double tolerance = 0.00025)
        {
            // For example, 1000 and 1000.2 give 0.2 / 1000.2 ≈ 0.0002, which is under 0.00025, so
            // the result is true.
            var ppmError = Math.Abs(left - right) / Math.Max(left, right);
            return
                ppmError < tolerance;
        }

        public static bool PrecisionCompare(this double left, double right, int decimals)
        {
            var diff = Math.Round(Math.Abs(left - right), decimals);
            return
                diff == 0.0;
        }

        public static bool PpmLessThanCompare(this double left, double right, double tolerance = 0.00025)
        {
            // The difference is signed, so any left at or below a positive right passes.
            var ppmError = (left - right) / Math.Max(left, right);
            return
                ppmError < tolerance;
        }
    }
}
