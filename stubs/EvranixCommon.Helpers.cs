// Stand-in for the EvranixCommon helper library, which cannot be had here: only the time
// conversions that the decoders and encoders call. Every DateTime it returns is UTC.
using System;

namespace EvranixCommon.Helpers
{
    public static class AzTablesTimeHelper
    {
        private static readonly DateTime Y2000 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 0xE10 (3600) gives 2000-01-01 01:00 UTC.
        /// </summary>
        public static DateTime SecondsSinceY2000ToDt(uint seconds)
        {
            return Y2000.AddSeconds(seconds);
        }

        public static uint DtToSecondsSinceY2000(DateTime dt)
        {
            return (uint)(dt - Y2000).TotalSeconds;
        }

        public static DateTime UnixTimeToDt(uint unixTime)
        {
            return UNIX_EPOCH.AddSeconds(unixTime);
        }

        public static uint DtToUnixTime(DateTime dt)
        {
            return (uint)(dt - UNIX_EPOCH).TotalSeconds;
        }

        public static DateTime UnixTimeInMillisecondsToUtcDt(long unixTimeMs)
        {
            return UNIX_EPOCH.AddMilliseconds(unixTimeMs);
        }
    }
}
