/*
 * Reads and sets the system clock through native calls in UTC, with a fixed offset so callers see
 * and pass GMT+2 time: GetTime adds two hours to the system hour and SetTime takes them off before
 * setting it.
 */
using System;

namespace RALLAZO.Infrastructures {
    public static class Clock {
        #region private fields
        /// <summary>
        /// Offset from UTC, in hours.
        /// </summary>
        private const int GMT_PLUS = 2;

        #endregion

        #region public
        /// <summary>
        /// Gets the GMT+2 time.
        /// </summary>
        /// <returns>GMT+2 time.</returns>
        public static DateTime GetTime() {
            SYSTEMTIME gmtTime = new SYSTEMTIME();
            SafeNativeMethods.GetSystemTime(ref gmtTime);

            // The shifted hour wraps modulo 24, so UTC hour 23 gives 1.
            return new DateTime(gmtTime.wYear, gmtTime.wMonth, gmtTime.wDay, (gmtTime.wHour + GMT_PLUS) % 24, gmtTime.wMinute, gmtTime.wSecond, gmtTime.wMilliseconds);
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="dt">Date time to set.</param>
        public static void SetTime(DateTime dt) {
            SYSTEMTIME gmtTime = new SYSTEMTIME();
            gmtTime.wYear = (ushort)dt.Year;
            gmtTime.wMonth = (ushort)dt.Month;
            gmtTime.wDay = (ushort)dt.Day;
            // Adding 24 keeps the value non-negative before the modulo; hour 1 gives (24+1-2)%24 =
            // 23.
            gmtTime.wHour = (ushort)((24 + dt.Hour - GMT_PLUS) % 24);
            gmtTime.wMinute = (ushort)dt.Minute;
            gmtTime.wSecond = (ushort)dt.Second;
            gmtTime.wMilliseconds = (ushort)dt.Millisecond;
            SafeNativeMethods.SetSystemTime(ref gmtTime);
        }
        #endregion

    }
}
