/*
 * Raw MS envelope: the constructor sets Source to "MS", and the body stays an unparsed Xml string.
 */
using System;

namespace EvdaBex.Model.RawMessage
{
    public class MSRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "MS";

        public MSRawMessage()
        {
            Source = SOURCE_NAME;
        }
        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Xml { get; set; }
    }
}
