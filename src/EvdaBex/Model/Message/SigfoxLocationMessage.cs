/*
 * Typed form of one Sigfox location report: device id, time, and the location as a string.
 */
using System;

namespace EvdaBex.Model.Message
{
    public class SigfoxLocationMessage
    {
        public string SigfoxId { get; set; }
        public DateTime Time { get; set; }

        public string ComputedLocation { get; set; }
    }
}
