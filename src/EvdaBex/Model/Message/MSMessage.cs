/*
 * Typed model of one MS reading: header values plus a list of channels. Each channel is either
 * analog (unit, decimal places, value, error byte) or binary (two description strings and a
 * state), and both kinds derive from the abstract MSChannel. Readers have to check each channel's
 * runtime type to get at its value.
 */
using System;
using System.Collections.Generic;

namespace EvdaBex.Model.Message
{
    public class MSMessage
    {
        public int Sn { get; set; }
        public int Kind { get; set; }

        public int Interval { get; set; }
        public DateTime DeviceTime { get; set; }
        public string Name { get; set; }
        public bool Out { get; set; }
        public UInt16 Alarms1 { get; set; }
        public UInt16 Alarms2 { get; set; }
        public bool Self { get; set; }
        public bool Acc { get; set; }
        public int Mem { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new MSMessage never has a null Channels, though the public
        /// setter can still replace it with null.
        /// </summary>
        public List<MSChannel> Channels { get; set; } 
        = new List<MSChannel>();
    }


    public abstract class MSChannel
    {
        public int Number { get; set; }
        public string Quantity { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        public byte ModClass { get; set; }
    }

    public class MSAnalogChannel : MSChannel
    {
        public string Unit { get; set; }
        public int DecimalPlaces { get; set; }
        public double Value { get; set; }

        /// <summary>
        /// IsValueCorrect and ValueError are independent fields; nothing in this class ties one to
        /// the other.
        /// </summary>
        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }
    }
    public class MSBinaryChannel : MSChannel
    {
        public string BinDescs0 { get; set; }
        public string BinDescs1 { get; set; }
        public bool State { get; set; }
    }


}
