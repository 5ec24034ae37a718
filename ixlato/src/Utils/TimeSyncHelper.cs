/*
 * Sets the Windows system clock by turning a DateTime into UTC, packing it into a SYSTEMTIME
 * layout and calling the Win32 SetSystemTime; failure is reported through the bool result and an
 * error message instead of an exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace _ixlato.Utils
{
    /// <summary>
    /// 系统时间设置辅助类。
    /// </summary>
    public static class TimeSyncHelper
    {
        /// <summary>
        /// Eight 16-bit fields in SYSTEMTIME order; sequential layout keeps the marshalled layout
        /// matching.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public short Year;
            public short Month;
            public short DayOfWeek;
            public short Day;
            public short Hour;
            public short Minute;
            public short Second;
            public short Milliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetSystemTime(ref SystemTime systemTime);

        /// <summary>
        /// 以UTC时间更新系统时间。
        /// </summary>
        public static bool TryApplySystemTime(DateTime utcDateTime, out string errorMessage)
        {
            // ToUniversalTime treats Unspecified values as local time, so only values marked Utc
            // pass through unchanged.
            utcDateTime = utcDateTime.Kind == DateTimeKind.Utc ? utcDateTime : utcDateTime.ToUniversalTime();

            var systemTime = new SystemTime
            {
                Year = (short)utcDateTime.Year,
                Month = (short)utcDateTime.Month,
                Day = (short)utcDateTime.Day,
                Hour = (short)utcDateTime.Hour,
                Minute = (short)utcDateTime.Minute,
                Second = (short)utcDateTime.Second,
                Milliseconds = (short)utcDateTime.Millisecond
            };

            if (!SetSystemTime(ref systemTime))
            {
                // SetLastError = true lets GetLastWin32Error return the failing call's code, and
                // Win32Exception turns that code into readable text.
                var exception = new Win32Exception(Marshal.GetLastWin32Error());
                errorMessage = exception.Message;
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}
