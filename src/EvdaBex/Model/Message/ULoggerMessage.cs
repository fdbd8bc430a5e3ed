/*
 * Typed models for ULogger devices. An abstract header (JsonType, JsonVersion, OrderId) is shared
 * by the data message, the SimId message and the location message. In the channel hierarchy,
 * analog channels carry two alarm limits with a flag each, and binary channels carry a state with
 * a flag per alarm. ULoggerUpsertOnlinePars inherits from nothing and stands apart from the
 * message types. Channels is not initialized, so it is null until set.
 */
using System;
using System.Collections.Generic;

namespace EvdaBex.Model.Message
{
    public abstract class ULoggerMessageBase
    {
        public int JsonType { get; set; }
        public int JsonVersion { get; set; }
        public int OrderId { get; set; }
    }

    public class ULoggerMessage : ULoggerMessageBase
    {
        public int Rssi { get; set; }
        /// <summary>
        /// buffer count
        /// </summary>
        public int MsgCntInBuffer { get; set; }
        public bool IsAsync { get; set; }


        public int Sn { get; set; }
        public string Desc { get; set; }
        public int Kind { get; set; }
        public DateTime Time { get; set; }
        public DateTime TimeNow { get; set; }
        /// <summary>
        /// A separate flag, so a Timezone of 0 can be told apart from one that was never set.
        /// </summary>
        public bool IsTimezoneSet { get; set; }
        public int Timezone { get; set; }
        public int IntervalPowerMode { get; set; }
        public int IntervalBatteryMode { get; set; }
        public bool RstOk { get; set; }

        public int BufferedModeMaxMessagesCnt { get; set; }
        public int AStateMask { get; set; }
        public int AState { get; set; }
        public int NConf { get; set; }
        public string ConfIdHexStr { get; set; }
        public int RemConfFlags { get; set; }
        public int DebugNumber { get; set; }
        public bool AlarmsEvalOffDueTimeLimit { get; set; }

        public string CustomerUid { get; set; }
        /// <summary>
        /// Stored as a byte, so values 0 to 255 fit; no range check is made here.
        /// </summary>
        public byte BatteryPercentage { get; set; }

        public List<ULoggerChannel> Channels { get; set; }
    }


    public class ULoggerUpsertOnlinePars
    {
        public string CurCConfIdHexStr { get; set; }
        /// <summary>
        /// Nullable, so a missing state is null rather than 0. InsCAttempt1 defaults to 0 instead.
        /// </summary>
        public byte? InsCState { get; set; }
        public int InsCAttempt1 { get; set; }
    }

    /// <summary>
    /// Alarm1/Alarm2 and Alarm1On/Alarm2On are four independent flags; nothing in this class
    /// derives one pair from the other.
    /// </summary>
    public abstract class ULoggerChannel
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
    public class ULoggerAnalogChannel : ULoggerChannel
    {
        public string Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public double Value { get; set; }

        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }

        /// <summary>
        /// Each limit has a matching bool flag below. The values are stored as given, and no
        /// comparison with Value is made in this class.
        /// </summary>
        public double Alarm1Limit { get; set; }
        public double Alarm2Limit { get; set; }

        public bool Alarm1IsHigherThenLimit { get; set; }
        public bool Alarm2IsHigherThenLimit { get; set; }

    }

    public class ULoggerBinaryChannel : ULoggerChannel
    {
        public string BinDescs0 { get; set; }
        public string BinDescs1 { get; set; }
        public bool State { get; set; }


        /// <summary>
        /// One flag per alarm level, stored as given; State is not compared with them here.
        /// </summary>
        public bool Alarm1ActiveOnStateInHigh { get; set; }
        public bool Alarm2ActiveOnStateInHigh { get; set; }
    }

    /// <summary>
    /// Shares the base header but has no channels. It carries the SimId string together with time
    /// and configuration fields.
    /// </summary>
    public class ULoggerSimIdMessage : ULoggerMessageBase
    {
        public int Rssi { get; set; }
        /// <summary>
        /// buffer count
        /// </summary>
        public int MsgCntInBuffer { get; set; }


        public int Sn { get; set; }
        public DateTime Time { get; set; }
        public DateTime TimeNow { get; set; }
        public bool IsTimezoneSet { get; set; }
        public int Timezone { get; set; }
        public int NConf { get; set; }
        public string ConfIdHexStr { get; set; }
        public int RemConfFlags { get; set; }

        public int ChoosedDataJsonVersion { get; set; }
        //SimId
        public string SimId { get; set; }
    }
}
