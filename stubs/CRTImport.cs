// STAND-IN: a small managed replacement of the two C runtime calls (msvcrt srand/rand and _time64)
// that the course manager imported; the C runtime itself is Windows-only.
using System;

namespace GARVATRO.CourseManager
{
    public static class CRTImport
    {
        private static uint next = 1;

        public static void srand(uint seed)
        {
            next = seed;
        }

        /// <summary>
        /// The next value of the linear congruential generator, 0 to 32767.
        /// </summary>
        public static int rand()
        {
            next = next * 214013u + 2531011u;
            return (int)((next >> 16) & 0x7FFF);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; timer (a C pointer, 0 for none) is not written.
        /// </summary>
        public static long _time64(long timer)
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
