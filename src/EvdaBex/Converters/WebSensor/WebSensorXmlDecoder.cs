/*
 * Turns a sensor's XML message into a WebSensorMessage. Parse hands the XML to
 * WebSensorXmlConverter.Parse, which returns a verifier object and reports the SOAP method through
 * an out parameter. The method decides which Convert overload receives the verifier, cast to its
 * concrete type. Each overload copies PassKey, Device and Timer into Sn, Kind and Interval, then
 * adds one channel per reported quantity, relay or binary input. Quantity and unit names are
 * resolved through GetQU wherever the verifier supplies only codes. Alarm flags are read from bits
 * of AlarmsLo and AlarmsHi at positions tied to each channel.
 */
using System;
using System.Linq;
using Comet.Utils.ConvertUtils;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;

namespace EvdaBex.Converters.WebSensor
{
    public static class WebSensorXmlDecoder
    {
        /// <summary>
        /// Entry point, and the only public member. The method reported by the converter selects
        /// the overload. Two pairs of methods share a verifier type: Hx10/Hx20 and Hx23/Hx201. Each
        /// case relies on the converter returning the verifier type paired with that method,
        /// because `as` yields null on a mismatch.
        /// </summary>
        public static Model.Message.WebSensorMessage Parse(string xml)
        {
            // The out value is filled by the same call that parses the XML, so the switch below
            // needs no second pass over the text.
            var output = WebSensorXmlConverter.Parse(xml, out var method);
            switch (method)
            {
                case SoapMethodEnum.DataRecHx10:
                case SoapMethodEnum.DataRecHx20:
                    return Convert(output as HxxxxVerifier);
                case SoapMethodEnum.DataRec8xxx:
                    return Convert(output as TxxxxVerifier);
                case SoapMethodEnum.DataRec85x0:
                    return Convert(output as P85xxVerifier);
                case SoapMethodEnum.DataRec8800:
                    return Convert(output as P8xxxVerifier);
                case SoapMethodEnum.DataRecP2520:
                    return Convert(output as P2520Verifier);
                case SoapMethodEnum.DataRecHx23:
                case SoapMethodEnum.DataRecHx201:
                    return Convert(output as HxxxxCO2Verifier);
                case SoapMethodEnum.DataRec8xx3:
                    return Convert(output as TxxxxCO2Verifier);
                case SoapMethodEnum.DataRecP8xxxBinIn:
                    return Convert(output as P8xxxBinInVerifier);
                default:
                    // Any SOAP method without a case here, including one the converter recognises
                    // but this switch does not list, ends as a ParseException rather than an empty
                    // message.
                    throw new ParseException("Unkown SOAP method found.");
            }
        }

        /// <summary>
        /// Builds up to four temperature channels, numbered 1 to 4. A channel is added only when
        /// Diag.HasChannel reports it, so absent channels leave gaps in the numbering. All four
        /// share the quantity code "P8xTemp" and the single unit code TempU.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(P85xxVerifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            for (var index = 1; index <= 4; index++)
            {
                if (!ver.Diag.HasChannel(index)) continue;
                double value;
                // Maps the loop index to the matching Temp property. The default branch cannot be
                // reached while the loop runs from 1 to 4; it exists only so that value is
                // definitely assigned.
                switch (index)
                {
                    case 1:
                        value = ver.Temp1;
                        break;
                    case 2:
                        value = ver.Temp2;
                        break;
                    case 3:
                        value = ver.Temp3;
                        break;
                    case 4:
                        value = ver.Temp4;
                        break;
                    default:
                        throw new InvalidOperationException("programmer typo error");
                }

                var info = WebSensorXmlConverter.GetQU("P8xTemp", ver.TempU);
                // Values strictly outside -999.8 to 999.8 are marked incorrect but still added.
                // For example, -999.9 gives IsValueCorrect false, while 999.8 itself gives true.
                // Alarm bits are zero-based, so channel 3 reads bit 2 of AlarmsLo and AlarmsHi.
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = index,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = value,
                    IsValueCorrect = !(value < -999.8) && !(value > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(index - 1),
                    Alarm2 = ver.AlarmsHi.GetBit(index - 1)
                };
                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Builds analog channels for channel numbers 1 to 5, taken from VerifiedChans by ChNum.
        /// Each channel carries its own quantity and unit codes, so GetQU is called per channel.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(P8xxxVerifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            for (var chNum = 1; chNum <= 5; chNum++)
            {
                // Searches by number rather than by position. A missing number is skipped and
                // leaves a gap, a duplicate number keeps only the first match, and any ChNum
                // outside 1 to 5 is never picked up.
                var chan = ver.VerifiedChans.Where(x => x.ChNum == chNum).FirstOrDefault();
                if (chan is null) continue;
                var info = WebSensorXmlConverter.GetQU(chan.QCode, chan.UCode);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = chNum,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = chan.Value,
                    IsValueCorrect = !(chan.Value < -999.8) && !(chan.Value > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(chNum - 1),
                    Alarm2 = ver.AlarmsHi.GetBit(chNum - 1)
                };
                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Channels are taken in VerifiedChans order, each with its own number, name, unit, decimal
        /// places and alarm flags. No GetQU lookup is made, so the verifier alone supplies the
        /// descriptive texts.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(P8xxxBinInVerifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            foreach (var chan in ver.VerifiedChans)
            {
                Model.Message.WebSensorChannel ch;
                // IsBinary decides the channel type. Binary channels carry a state and two state
                // descriptions; analog channels carry a value, unit and range check.
                if (chan.IsBinary)
                {
                    ch = new Model.Message.WebSensorBinaryChannel
                    {
                        Number = chan.ChNum,
                        Quantity = chan.Name,
                        BinDescs0 = chan.BinDesc0,
                        BinDescs1 = chan.BinDesc1,
                        State = chan.State,
                        Alarm1 = chan.AlarmLo,
                        Alarm2 = chan.AlarmHi
                    };
                }
                else
                {
                    // The same -999.8 to 999.8 range check as the other analog channels. An
                    // out-of-range value is kept and only flagged.
                    ch = new Model.Message.WebSensorAnalogChannel
                    {
                        Number = chan.ChNum,
                        Quantity = chan.Name,
                        Unit = chan.Unit,
                        DecimalPlaces = chan.DecPlaces,
                        Value = chan.Value,
                        IsValueCorrect = !(chan.Value < -999.8) && !(chan.Value > 999.8),
                        ValueError = 0,
                        Alarm1 = chan.AlarmLo,
                        Alarm2 = chan.AlarmHi
                    };
                }

                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Every verified channel becomes an analog channel, in list order and with its own ChNum,
        /// copied field by field with no GetQU lookup.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(P2520Verifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            foreach (var chan in ver.VerifiedChans)
            {
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = chan.ChNum,
                    Quantity = chan.Name,
                    Unit = chan.Unit,
                    DecimalPlaces = chan.DecPlaces,
                    Value = chan.Value,
                    IsValueCorrect = !(chan.Value < -999.8) && !(chan.Value > 999.8),
                    ValueError = 0,
                    Alarm1 = chan.AlarmLo,
                    Alarm2 = chan.AlarmHi
                };

                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Channel numbers are fixed: temperature 1, humidity 2, computed quantity 3, pressure 4.
        /// Each is added only when Diag lists that quantity, so a sensor without humidity yields
        /// channels 1, 3 and 4. Each alarm bit is the channel number minus one.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(TxxxxVerifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Temperature))
            {
                //Temperature can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("Temp", ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 1,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.Temp,
                    IsValueCorrect = !(ver.Temp < -999.8) && !(ver.Temp > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(0),
                    Alarm2 = ver.AlarmsHi.GetBit(0)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Humidity))
            {
                //Humidity can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("RelHum");
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 2,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.RelHum,
                    IsValueCorrect = !(ver.RelHum < -999.8) && !(ver.RelHum > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(1),
                    Alarm2 = ver.AlarmsHi.GetBit(1)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.CompQuant))
            {
                //CompQuant can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU(ver.CompType, ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 3,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.CompQuant,
                    IsValueCorrect = !(ver.CompQuant < -999.8) && !(ver.CompQuant > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(2),
                    Alarm2 = ver.AlarmsHi.GetBit(2)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Pressure))
            {
                //Pressure can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("Press", ver.PressureU);
                // Only the lower limit is checked here. A pressure such as 1013.2 stays correct
                // even though it exceeds the 999.8 limit applied to the other quantities.
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 4,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.Pressure,
                    IsValueCorrect = !(ver.Pressure < -999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(3),
                    Alarm2 = ver.AlarmsHi.GetBit(3)
                };
                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Produces the same four optional analog channels as the Txxxx overload. It then always
        /// adds two relay channels, numbered 5 and 6. When Diag reports binary inputs, three more
        /// channels follow, numbered 7 to 9.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(HxxxxVerifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Temperature))
            {
                //Temperature can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("Temp", ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 1,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.Temp,
                    IsValueCorrect = !(ver.Temp < -999.8) && !(ver.Temp > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(0),
                    Alarm2 = ver.AlarmsHi.GetBit(0)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Humidity))
            {
                //Humidity can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("RelHum");
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 2,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.RelHum,
                    IsValueCorrect = !(ver.RelHum < -999.8) && !(ver.RelHum > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(1),
                    Alarm2 = ver.AlarmsHi.GetBit(1)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.CompQuant))
            {
                //CompQuant can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU(ver.CompType, ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 3,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.CompQuant,
                    IsValueCorrect = !(ver.CompQuant < -999.8) && !(ver.CompQuant > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(2),
                    Alarm2 = ver.AlarmsHi.GetBit(2)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Pressure))
            {
                //Pressure can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("Press", ver.PressureU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 4,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.Pressure,
                    IsValueCorrect = !(ver.Pressure < -999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(3),
                    Alarm2 = ver.AlarmsHi.GetBit(3)
                };
                ret.Channels.Add(ch);
            }

            //ALSO RELAYS ARE BINARY
            //Hx has always 2
            var relayInfo = WebSensorXmlConverter.GetQU("RelayOut");
            // Relays are added whatever Diag says, and their alarms are always false. Each name is
            // the RelayOut quantity name plus a space and the relay number; relay 2 becomes
            // channel 6.
            for (var relayNum = 1; relayNum <= 2; relayNum++)
            {
                // Picks Re1 or Re2 by loop index. The throw branch cannot run while the loop stays
                // within 1 to 2.
                var relayState = relayNum == 1 ? ver.Re1 :
                    relayNum == 2 ? ver.Re2 :
                    throw new InvalidOperationException();
                var chBinaryRelay = new Model.Message.WebSensorBinaryChannel
                {
                    Number = 4 + relayNum, //4 + 1-2
                    Quantity = $"{relayInfo.Quantity.Name} {relayNum}",
                    BinDescs0 = relayInfo.Quantity.BinDesc0,
                    BinDescs1 = relayInfo.Quantity.BinDesc1,
                    State = relayState,
                    Alarm1 = false,
                    Alarm2 = false
                };
                ret.Channels.Add(chBinaryRelay);
            }

            // Binary inputs go after the relays, so input n becomes channel 6 + n. Their alarm
            // bits start at bit 4, right after pressure's bit 3: input 1 reads bit 4 and input 3
            // reads bit 6.
            if (ver.Diag.HasBinInputs)
            {
                //only if in diag
                var binInputInfo = WebSensorXmlConverter.GetQU("BinIn");
                //ALSO BINARY INPUTS
                for (var binIn = 1; binIn <= 3; binIn++)
                {
                    var binInputState = binIn == 1 ? ver.In1 :
                        binIn == 2 ? ver.In2 :
                        binIn == 3 ? ver.In3 :
                        throw new InvalidOperationException();
                    var chBinaryInput = new Model.Message.WebSensorBinaryChannel
                    {
                        Number = 6 + binIn,
                        Quantity = $"{binInputInfo.Quantity.Name} {binIn}",
                        BinDescs0 = binInputInfo.Quantity.BinDesc0,
                        BinDescs1 = binInputInfo.Quantity.BinDesc1,
                        State = binInputState,
                        Alarm1 = ver.AlarmsLo.GetBit(3 + binIn),
                        Alarm2 = ver.AlarmsHi.GetBit(3 + binIn)
                    };
                    ret.Channels.Add(chBinaryInput);
                }
            }

            return ret;
        }

        /// <summary>
        /// Same layout as the Txxxx overload, except that channel 4 holds CO2 instead of pressure.
        /// It also shares the same alarm bits 0 to 3 for channels 1 to 4.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(TxxxxCO2Verifier ver)
        {
            var ret = new Model.Message.WebSensorMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer
            };

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Temperature))
            {
                //Temperature can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("Temp", ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 1,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.Temp,
                    IsValueCorrect = !(ver.Temp < -999.8) && !(ver.Temp > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(0),
                    Alarm2 = ver.AlarmsHi.GetBit(0)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.Humidity))
            {
                //Humidity can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU("RelHum");
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 2,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.RelHum,
                    IsValueCorrect = !(ver.RelHum < -999.8) && !(ver.RelHum > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(1),
                    Alarm2 = ver.AlarmsHi.GetBit(1)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.CompQuant))
            {
                //CompQuant can be omitted in the Diag!
                var info = WebSensorXmlConverter.GetQU(ver.CompType, ver.TempU);
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 3,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.CompQuant,
                    IsValueCorrect = !(ver.CompQuant < -999.8) && !(ver.CompQuant > 999.8),
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(2),
                    Alarm2 = ver.AlarmsHi.GetBit(2)
                };
                ret.Channels.Add(ch);
            }

            if (ver.Diag.HasQuantity(TxHxDiag.QuantityEnum.CO2))
            {
                //CO2 can be omitted in the Diag!

                var info = WebSensorXmlConverter.GetQU("CO2");
                // The CO2 check has only a lower bound, at a different threshold from the other
                // quantities. A reading of -9998 is marked incorrect, -9997 is correct, and there
                // is no upper limit.
                var ch = new Model.Message.WebSensorAnalogChannel
                {
                    Number = 4,
                    Quantity = info.Quantity.Name,
                    Unit = info.Unit.Name,
                    DecimalPlaces = info.Unit.DecimalPlaces,
                    Value = ver.CO2,
                    IsValueCorrect = ver.CO2 >= -9997,
                    ValueError = 0,
                    Alarm1 = ver.AlarmsLo.GetBit(3),
                    Alarm2 = ver.AlarmsHi.GetBit(3)
                };
                ret.Channels.Add(ch);
            }

            return ret;
        }

        /// <summary>
        /// Adds relay channels 5 and 6 to the CO2 sensor's analog channels. It does not add the
        /// binary inputs that the Hxxxx overload adds.
        /// </summary>
        private static Model.Message.WebSensorMessage Convert(HxxxxCO2Verifier ver)
        {
            // The cast makes overload resolution pick the TxxxxCO2 method. Passing ver uncast
            // would select this same overload and recurse without end.
            var ret = Convert((TxxxxCO2Verifier)ver);

            //ALSO RELAYS ARE BINARY
            //Hx has always 2
            var relayInfo = WebSensorXmlConverter.GetQU("RelayOut");
            // Same relay construction as in the Hxxxx overload: names from the RelayOut quantity
            // with a number suffix, fixed channels 5 and 6, and no alarms.
            for (var relayNum = 1; relayNum <= 2; relayNum++)
            {
                var relayState = relayNum == 1 ? ver.Re1 :
                    relayNum == 2 ? ver.Re2 :
                    throw new InvalidOperationException();
                var chBinaryRelay = new Model.Message.WebSensorBinaryChannel
                {
                    Number = 4 + relayNum, //4 + 1-2
                    Quantity = $"{relayInfo.Quantity.Name} {relayNum}",
                    BinDescs0 = relayInfo.Quantity.BinDesc0,
                    BinDescs1 = relayInfo.Quantity.BinDesc1,
                    State = relayState,
                    Alarm1 = false,
                    Alarm2 = false
                };
                ret.Channels.Add(chBinaryRelay);
            }

            return ret;
        }
    }
}
