/*
 * Builds a one-line readable summary of the encoder settings, with every value formatted under the
 * invariant culture.
 */
using System;
using System.Globalization;

namespace SV2.Types {

	public partial class EncoderVideoSettings {

		/// <summary>
		/// Fields gated by UseFrameSize print "n/a" when it is off, and a null FrameSize prints
		/// "missing!". A null GOP or rate control prints "Missing!" rather than throwing.
		/// </summary>
		public override string ToString() =>
			
			String.Format(CultureInfo.InvariantCulture,
					"Frame size = [{0}], Scaling = {1}, Pivot = {2}, Flip = {3}, Pixel Format = {4}, Target bitrate = {5}, Force CAVLC = {6}, kb/s, Profile = {7}, GOP = [{8}], Rate control = [{9}] Fps divider = {10}",
					(UseFrameSize ? FrameSize?.ToString() ?? "missing!" : "n/a"),
					(UseFrameSize ? ScalingType.ToString() : "n/a"),
					(UseFrameSize ? Pivot.ToString() : "n/a"),
					(UseFrameSize ? Flip.ToString() : "n/a"),
					(UsePixelFormat ? PixelFormat.ToString() : "not specified"),
					TargetBitrate,					
					ForceCAVLC,
					Profile,
					GOP?.ToString() ?? "Missing!",
					RateControl?.ToString() ?? "Missing!",
					FrameRateDivider);
	}
}
