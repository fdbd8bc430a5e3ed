// Stand-in for the Common.NetStandard.Utils library, which cannot be had here: only the member
// that LoraSensorTTNMessageDecoder calls.
using System;

namespace Common.NetStandard.Utils.DateTimeUtils
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime STORE_MIN_DT = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// True only inside the range a table store keeps, 1601-01-01 to 9999-12-31 UTC, so
        /// default(DateTime) is not store-safe.
        /// </summary>
        public static bool IsStoreSafe(this DateTime dt)
        {
            return dt >= STORE_MIN_DT;
        }
    }
}
