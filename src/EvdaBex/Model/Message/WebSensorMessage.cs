/*
 * Typed model of one WebSensor reading: Sn, Kind, Interval and local IP, plus a list of channels.
 * Each channel is an analog or binary subclass of the abstract WebSensorChannel.
 */
using System.Collections.Generic;

namespace EvdaBex.Model.Message
{
    public class WebSensorMessage
    {
        public int Sn { get; set; }
        public int Kind { get; set; }

        public int Interval { get; set; }
        public string LocalIP { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new WebSensorMessage never has a null Channels, though the
        /// setter can still replace it.
        /// </summary>
        public List<WebSensorChannel> Channels { get; set; } 
            = new List<WebSensorChannel>();
    }

    #region Channels

    /// <summary>
    /// Unlike the ULogger and Wifi channel bases, this base has no Alarm1On/Alarm2On fields.
    /// </summary>
    public abstract class WebSensorChannel
    {
        public int Number { get; set; }
        public string Quantity { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
    }

    public class WebSensorAnalogChannel : WebSensorChannel
    {
        public string Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public double Value { get; set; }
        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }
    }

    public class WebSensorBinaryChannel : WebSensorChannel
    {
        public string BinDescs0 { get; set; }
        public string BinDescs1 { get; set; }
        public bool State { get; set; }
    }

    #endregion

}
