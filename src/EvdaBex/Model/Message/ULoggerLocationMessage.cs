/*
 * Typed location report carrying the ULoggerMessageBase header plus Sn, time, time zone and the
 * location data as an unparsed string.
 */
using System;

namespace EvdaBex.Model.Message
{

    public class ULoggerLocationMessage : ULoggerMessageBase
    {
        public int Sn { get; set; }
        public DateTime Time { get; set; }
        public bool IsTimezoneSet { get; set; }
        public int Timezone { get; set; }

        public string LocationData { get; set; }
    }
}
