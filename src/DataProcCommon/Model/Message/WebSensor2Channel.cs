/*
 * Data shapes for the channels of a message. An abstract base holds the number, Quant, two type
 * codes and two pairs of alarm flags shared by every channel. Two subclasses add either an analog
 * reading with its correctness flag and error byte, or a binary state with two description
 * strings.
 */
namespace DataProcCommon.Model.Message
{
    public abstract class WebSensor2Channel
    {
        public int Nr { get; set; }
        public string Quant { get; set; }
        public int TypeChStat { get; set; }
        public int TypeChDyn { get; set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        public bool Alarm1On { get; set; }
        public bool Alarm2On { get; set; }
    }

    /// <summary>
    /// Analog channel: Value is read together with IsValueCorrect and ValueError, and the two
    /// Higher flags are stored per alarm beside the base class flags.
    /// </summary>
    public class WebSensor2AnalogChannel : WebSensor2Channel
    {
        public string Unit { get; set; }
        public int Dec { get; set; }
        public double Value { get; set; }
        public bool IsValueCorrect { get; set; }
        public byte ValueError { get; set; }
        public bool Alarm1IsHigherThenLimit { get; set; }
        public bool Alarm2IsHigherThenLimit { get; set; }
    }

    /// <summary>
    /// Binary channel: State picks between the BinDescs0 and BinDescs1 texts, and per-alarm flags
    /// give the active level.
    /// </summary>
    public class WebSensor2BinaryChannel : WebSensor2Channel
    {
        public string BinDescs0 { get; set; }
        public string BinDescs1 { get; set; }
        public bool State { get; set; }
        public bool Alarm1ActiveOnStateInHigh { get; set; }
        public bool Alarm2ActiveOnStateInHigh { get; set; }
    }
}
