/*
 * Raw envelopes for each message source. RawMessageBase gives all of them one Source property,
 * serialized under the key source. Each subclass constructor sets Source to that class's
 * SOURCE_NAME constant, so an envelope names its own kind when written as JSON. RawMessageDeviceId
 * and RawMessageSigfoxId inherit nothing and hold a single id, so they can read just that id from
 * a message. The Sigfox envelopes use camelCase JsonProperty names and a uint Time; the others
 * carry DeviceId, ArrivalUtcDt and a Data or Xml body string.
 */
using System;
using Newtonsoft.Json;

namespace EvdaBex.Model.RawMessage
{
    public class RawMessageBase
    {
        /// <summary>
        /// Pins the JSON key to lowercase source, whatever the C# property name is.
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }
    }
    public class RawMessageDeviceId
    {
        public string DeviceId { get; set; }

    }
    public class SigfoxLocationRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "SigFoxLocation";

        [JsonProperty("sigfoxId")]
        public string SigfoxId { get; set; }

        /// <summary>
        /// Time is a uint, so it holds 0 to 4,294,967,295 and no negative number.
        /// </summary>
        [JsonProperty("time")]
        public uint Time { get; set; }

        /// <summary>
        /// Declared as object, so Newtonsoft keeps whatever JSON appears here (a JObject for a JSON
        /// object) and callers must inspect its type. SigfoxLocationMessage holds ComputedLocation
        /// as a string instead.
        /// </summary>
        [JsonProperty("computedLocation")]
        public object ComputedLocation { get; set; }

        public SigfoxLocationRawMessage()
        {
            Source = SOURCE_NAME;
        }
    }

    public class RawMessageSigfoxId
    {
        [JsonProperty("sigfoxId")]
        public string SigfoxId { get; set; }

    }

    public class SigfoxRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "SigFox";

        [JsonProperty("sigfoxId")]
        public string SigfoxId { get; set; }

        [JsonProperty("time")]
        public uint Time { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("seqNumber")]
        public int SeqNumber { get; set; }

        [JsonProperty("ack")]
        public bool Ack { get; set; }

        public SigfoxRawMessage()
        {
            Source = SOURCE_NAME;
        }
    }


    /// <summary>
    /// Same fields as ULoggerRawMessage, ULoggerSimIdRawMessage, WebSensor2RawMessage and
    /// WifiSensorRawMessage; only SOURCE_NAME differs, so Source is what tells them apart.
    /// </summary>
    public class ULoggerLocationRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "ULoggerLocation";

        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }

        public ULoggerLocationRawMessage()
        {
            Source = SOURCE_NAME;
        }
    }

    public class ULoggerRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "ULogger";

        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }

        public ULoggerRawMessage()
        {
            Source = SOURCE_NAME;
        }
    }

    public class ULoggerSimIdRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "ULoggerSimId";

        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }

        public ULoggerSimIdRawMessage()
        {
            Source = SOURCE_NAME;
        }
    }

    #region WebSensor2
    public class WebSensor2RawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "WebSensor2";

        public WebSensor2RawMessage()
        {
            Source = SOURCE_NAME;
        }
        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }
    }
    #endregion


    #region WebSensor
    /// <summary>
    /// Unlike WebSensor2RawMessage, which holds a Data string, this envelope keeps its body as Xml.
    /// </summary>
    public class WebSensorRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "WebSensor";

        public WebSensorRawMessage()
        {
            Source = SOURCE_NAME;
        }
        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Xml { get; set; }
    }
    #endregion


    #region WifiSensor
    public class WifiSensorRawMessage : RawMessageBase
    {
        public const string SOURCE_NAME = "WifiSensor";

        public WifiSensorRawMessage()
        {
            Source = SOURCE_NAME;
        }
        public string DeviceId { get; set; }
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }
    }
    #endregion
}
