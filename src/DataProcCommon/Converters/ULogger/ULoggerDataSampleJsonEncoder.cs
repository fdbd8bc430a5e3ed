/*
 * Builds the device's positional JSON array from a ULoggerMessage. It writes a fixed header of
 * fields, then a nested list with one array per channel, laid out differently for analog and
 * binary channels. Values use the forms that ULoggerJsonDecoderHelper reads back: booleans as 0 or
 * 1, times as hex seconds since 2000, and floats as big-endian hex. EncodeToJsonArrayString only
 * serializes the resulting JArray.
 */
using Comet.Utils.ConvertUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvranixCommon.Helpers;
using EvdaBex.Model.Message;

namespace DataProcCommon.Converters.ULogger
{
    public static class ULoggerDataSampleJsonEncoder
    {

        public static JArray EncodeToJArray(ULoggerMessage msg)
        {
            List<object> channs = new List<object>();
            // Positions in this list are the format, because decoders read fields by index.
            // Reordering or inserting an entry shifts every later field. The channel list is added
            // by reference and filled afterwards.
            List<object> j = new List<object>
            {
                ULoggerDataSampleJsonDecoder.JSON_TYPE, // type
                5,                                      // ver
                msg.Rssi,                               // rssi
                msg.OrderId,                            // orderId
                EncBool(msg.IsAsync),                   // isAsync
                msg.Sn,                                 // sn
                msg.Desc,                               // desc
                msg.Kind,                               // kind
                // Time goes out as local time and the zone in quarter hours, as the decoder reads them.
                EncDt(msg.IsTimezoneSet ? msg.Time.AddMinutes(msg.Timezone) : msg.Time), // datetime
                msg.IsTimezoneSet ? msg.Timezone / 15 : sbyte.MinValue, // seltimezone
                msg.IntervalPowerMode,                  // selaccupowerinteval
                msg.IntervalBatteryMode,                // selbateryinteval
                EncBool(msg.RstOk),                     // resetok
                msg.BufferedModeMaxMessagesCnt,         // maxBufferedMessages
                msg.AStateMask,                         // aStateMask
                msg.AState,                             // aState
                msg.NConf,                              // nConf
                EncBool(msg.AlarmsEvalOffDueTimeLimit), // alarmsOffDueTime
                msg.CustomerUid,                        // uid
                msg.BatteryPercentage,                  // batteryPercentage
                channs                                  // data & alarms
            };

            foreach (var c in msg.Channels)
            {
                List<object> cc;
                // An unknown channel subclass throws instead of writing a channel the reader
                // cannot place.
                if (c is ULoggerAnalogChannel)
                {
                    var ac = (ULoggerAnalogChannel)c;
                    cc = new List<object>();
                    cc.Add(ac.Number);                                      //number
                    // The type slot is 0 for analog and 1 for binary.
                    cc.Add(EncBool(false));                                 //type
                    cc.Add(ac.Quantity);                                    //quantity
                    // A correct reading is written as float hex and a faulty one as the error
                    // pattern. Both fill the same string slot.
                    cc.Add(ac.IsValueCorrect ? EncValue((float)ac.Value) : EncError(ac.ValueError)); //value
                    cc.Add(ac.Unit);                                        //unit
                    cc.Add(ac.DecimalPlaces);                               //decimals
                    cc.Add(new int[] { EncBool(ac.Alarm1), EncBool(ac.Alarm2) });                //alarms
                    cc.Add(new string[] { EncValue((float)ac.Alarm1Limit), EncValue((float)ac.Alarm2Limit) });                //alarmsLimit
                    // 0 means the alarm is off, 1 means on with IsHigherThenLimit false, and 2
                    // means on with it true. For example, Alarm1On true with
                    // Alarm1IsHigherThenLimit true gives 2.
                    cc.Add(new int[] {
                                              ac.Alarm1On ? (ac.Alarm1IsHigherThenLimit ? 2 : 1) : 0,
                                              ac.Alarm2On ? (ac.Alarm2IsHigherThenLimit ? 2 : 1) : 0
                                         });        //alarmsOverUnder
                }
                else if (c is ULoggerBinaryChannel)
                {
                    var b = (ULoggerBinaryChannel)c;
                    cc = new List<object>();
                    cc.Add(b.Number);                                      //number
                    cc.Add(EncBool(true));                                 //type
                    cc.Add(b.Quantity);                                    //quantity
                    // For a binary channel the value slot holds the two state descriptions instead
                    // of a number.
                    cc.Add(new string[] { b.BinDescs0, b.BinDescs1 });     //value
                    cc.Add(EncBool(b.State));                              //state
                    cc.Add(new int[] { EncBool(b.Alarm1), EncBool(b.Alarm2) });                //alarms
                    // Uses the same 0/1/2 coding as the analog alarms, keyed on
                    // ActiveOnStateInHigh.
                    cc.Add(new int[] { b.Alarm1On ? (b.Alarm1ActiveOnStateInHigh ? 2 : 1) : 0,
                                             b.Alarm2On ? (b.Alarm2ActiveOnStateInHigh ? 2 : 1) : 0});        //alarmsHighLow
                }
                else
                {
                    throw new InvalidOperationException("neznamy typ kanalu???");
                }
                channs.Add(cc);
            }

            // The channel list was filled in the loop above, so serialization picks up every
            // channel in the last slot.
            return JArray.FromObject(j);
        }

        public static string EncodeToJsonArrayString(ULoggerMessage msg, Formatting formating = Formatting.Indented)
        {
            return JsonConvert.SerializeObject(EncodeToJArray(msg), formating);
        }

        private static int EncBool(bool state)
        {
            return state ? 1 : 0;
        }

        private static string EncDt(DateTime dt)
        {
            // ParseDatetime reads this back as exactly eight hex characters, taken as a big-endian
            // count of seconds since 2000.
            return Hexa.UIntToString(AzTablesTimeHelper.DtToSecondsSinceY2000(dt));
        }

        private static string EncValue(float value)
        {
            var ba = BitConverter.GetBytes(value);
            // BitConverter follows machine byte order. Reversing gives big-endian on little-endian
            // machines, so 1.0f becomes 3F 80 00 00. DecodeHexFloat reverses the bytes again when
            // reading.
            Array.Reverse(ba);
            return Hexa.ByteArrayToString(ba);
        }

        private static string EncError(byte error)
        {
            // A four-byte pattern with the error code in the first byte. It is written where the
            // float value would go.
            return Hexa.ByteArrayToString(new byte[] { error, 0x00, 0x81, 0xFF });
        }

    }
}
