using System;
using System.Threading;

namespace DALREMEX
{
    /// <summary>
    /// The "_" value of each request, as a page's script sends it: milliseconds since 1970 at
    /// the first request, then one more on each request, so no two requests look the same.
    /// </summary>
    public static class CountNumber
    {
        private static long number = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;

        public static long Number
        {
            get { return Interlocked.Increment(ref number); }
        }
    }
}
