/*
 * Turns web sensor XML into an MSMessage. WebSensorXmlConverter parses the XML and reports which
 * SOAP method it found, and only MSx is accepted. The verifier's device fields are copied over,
 * and each active channel from 1 to 16 becomes a binary or an analog channel.
 */
using System;
using System.Xml.Serialization;
using EvdaBex.Model.Message;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;
using static WebSensorParser.Verifiers.MSxVerifier;

namespace EvdaBex.Converters.MS
{
    public static class MSXmlDecoder
    {
        public static MSMessage Parse(string xml)
        {
            object ver = WebSensorXmlConverter.Parse(xml, out SoapMethodEnum smEnum); //take only first verifier (in the future there could be several verifiers in one message!

            // Any other SOAP method throws ParseException, so callers only ever get MSx data back.
            if (smEnum == SoapMethodEnum.MSx)
                return Convert(ver as MSxVerifier);
            else
                throw new ParseException("Unkown SOAP method found.");
        }

        private static MSMessage Convert(MSxVerifier ver)
        {
            var retval = new MSMessage
            {
                Sn = ver.PassKey,
                Kind = ver.Device,
                Interval = ver.Timer,
                DeviceTime = ver.Time,

                Name = ver.Name,
                Out = ver.Out,
                Alarms1 = ver.Alarms1,
                Alarms2 = ver.Alarms2,
                Self = ver.Self,
                Acc = ver.Acc,
                Mem = ver.Mem,
            };
            // VerifiedChans is read at indexes 1 to 16, and that index becomes the channel Number.
            for (int i = 1; i <= 16; i++)
            {
                VerifiedChan vc = ver.VerifiedChans[i];
                // Inactive channels are skipped, so Channels can have gaps, e.g. only numbers 1
                // and 5.
                if (vc.RecordActive)
                {
                    MSChannel ch;
                    if (vc.IsBinary)
                        ch = new MSBinaryChannel() { BinDescs0 = vc.BinDesc0, BinDescs1 = vc.BinDesc1, State = vc.State };
                    else
                        ch = new MSAnalogChannel()
                        {
                            Unit = vc.Unit,
                            DecimalPlaces = vc.DecimalPlaces, //can not be call "Decimals", used for e.g. PT1000! 
                            Value = vc.Value, //calculated 
                            IsValueCorrect = vc.IsValueCorrect,
                            ValueError = vc.ValueError,
                        };
                    // The fields both channel types share are set after the subtype is chosen.
                    ch.Number = i;
                    ch.Quantity = vc.Name;
                    ch.Alarm1 = vc.Alarm1;
                    ch.Alarm2 = vc.Alarm2;
                    ch.ModClass = vc.ModClass;

                    retval.Channels.Add(ch);
                }
            }

            return retval;
        }
    }
}
