/*
 * Typed model of one WiFi sensor message. It has a header (JSON type and version, OrderId, message
 * type and cache) and device parameters with two timestamps, each paired with its own time-zone
 * int. Sn is kept as a string, while every other model here with an Sn uses an int. The channel
 * list holds WifiSensorChannel subclasses, and the only one declared is an analog channel with the
 * same alarm limit fields as the ULogger analog channel.
 */
using System;
using System.Collections.Generic;

namespace EvdaBex.Model.Message
{
    public class WifiSensorMessage
    {
        //Header

        public int JsonType { get; set; }
        public int JsonVersion { get; set; }
        /// <summary>
        /// Unsigned 32-bit, unlike the int OrderId of the ULogger base, so values above
        /// 2,147,483,647 (up to 4,294,967,295) fit.
        /// </summary>
        public UInt32 OrderId { get; set; }
        public int MsgType { get; set; }
        public int MsgCache { get; set; }

        //Device parameters

        public string Sn { get; set; }
        public string Desc { get; set; }
        public int Kind { get; set; }
        public int AStateReg { get; set; }
        public int AStateMask { get; set; }
        public int NConf { get; set; }
        public string ConfID { get; set; }
        public int Interval { get; set; }
        public DateTime TimeDeviceSent { get; set; }
        public int TimeDeviceSentTimeZone { get; set; }
        public DateTime TimeDeviceSample { get; set; }
        public int TimeDeviceSampleTimeZone { get; set; }
        /// <summary>
        /// A single validity flag covers both TimeDeviceSent and TimeDeviceSample.
        /// </summary>
        public bool TimeDeviceIsValid { get; set; }
        public int RssiNow { get; set; }
        public int RssiSample { get; set; }
        public string LocalIP { get; set; }

        /// <summary>
        /// Not initialized, so it is null until assigned, unlike WebSensorMessage.Channels.
        /// </summary>
        public List<WifiSensorChannel> Channels { get; set; }
    }

    #region Channels

    public abstract class WifiSensorChannel
    {
        public int Number { get; set; }
        public string Quantity { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        /// <summary>
        /// level 1, to be stored to DB
        /// </summary>
        public bool Alarm1On { get; set; }
        /// <summary>
        /// level 1, to be stored to DB
        /// </summary>
        public bool Alarm2On { get; set; }
    }

    public class WifiSensorAnalogChannel : WifiSensorChannel
    {
        public string Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public double Value { get; set; }
        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }
        public double Alarm1Limit { get; set; }
        public double Alarm2Limit { get; set; }
        public bool Alarm1IsHigherThenLimit { get; set; }
        public bool Alarm2IsHigherThenLimit { get; set; }
    }

    #endregion
}
