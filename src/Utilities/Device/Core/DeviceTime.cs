using System;
using System.Globalization;
using SV2.Types;

namespace Utilities.Device.Core
{
    /// <summary>
    /// The unit's clock.
    /// </summary>
    public static class DeviceTime
    {
        /// <summary>
        /// How far the clock may be from a time set through the network before it is set: a
        /// request reaches the unit some time after it was made.
        /// </summary>
        private static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Sets the system clock to <paramref name="time"/> (UTC) with <c>date</c>; a clock within
        /// <see cref="Tolerance"/> of it is left as it is. A time that is no date throws
        /// InvalidOperationException; <c>date</c> failing throws ExternalProcessException.
        /// </summary>
        public static void SetTime(SystemTime time)
        {
            DateTime utc;
            try
            {
                utc = time.DateTime;
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is NullReferenceException)
            {
                throw new InvalidOperationException($"Not a valid time: {time?.Year}-{time?.Month}-{time?.Day} {time?.Hour}:{time?.Minute}:{time?.Second}.{time?.Millisecond}", e);
            }
            if ((utc - DateTime.UtcNow).Duration() <= Tolerance)
            {
                return;
            }
            var arguments = "-u -s @" + (utc - DateTime.UnixEpoch).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);
            if (DeviceHelper.ExecuteProcess("date", arguments, ProcessStartType.Wait, out _, true, out string error) != 0)
            {
                throw new ExternalProcessException("Setting the clock failed", "date " + arguments, error);
            }
        }
    }
}
