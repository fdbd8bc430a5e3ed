/*
 * Tests the two XML decoders. Each reads a document whose root element names the SOAP method and
 * whose PassKey, Device and Timer elements become serial number, kind and interval. WebSensor
 * methods are checked by rendering every channel into one line with Describe, so channel
 * numbering, quantity names, units, invalid-value marks and alarm flags are compared at once. The
 * MS decoder is checked field by field, and each decoder must refuse the other's root.
 */
using System;
using System.Globalization;
using System.Linq;
using EvdaBex.Converters.MS;
using EvdaBex.Converters.WebSensor;
using EvdaBex.Model.Message;
using WebSensorParserNetStd.Converters;
using Xunit;

namespace Tests
{
    public class XmlDecoderTests
    {
        /// <summary>
        /// Builds the common envelope and inserts body after Timer, inside the root element named
        /// by root.
        /// </summary>
        static string Xml(string root, string body)
        {
            return $"<{root}><PassKey>12345678</PassKey><Device>7</Device><Timer>60</Timer>{body}</{root}>";
        }

        /// <summary>
        /// "number:quantity=value unit", "!" for an invalid value, L and H for the alarms.
        /// </summary>
        static string Describe(WebSensorMessage msg)
        {
            // Channels are rendered in list order, using InvariantCulture so the decimal point
            // does not depend on the machine's culture. A binary channel shows BinDescs1 when
            // State is true and BinDescs0 otherwise.
            return string.Join(" ", msg.Channels.Select(ch =>
                $"{ch.Number}:{ch.Quantity}="
                + (ch is WebSensorAnalogChannel a
                    ? a.Value.ToString(CultureInfo.InvariantCulture) + a.Unit + (a.IsValueCorrect ? "" : "!")
                    : ((WebSensorBinaryChannel)ch).State ? ((WebSensorBinaryChannel)ch).BinDescs1 : ((WebSensorBinaryChannel)ch).BinDescs0)
                + (ch.Alarm1 ? " L" : "") + (ch.Alarm2 ? " H" : "")));
        }

        /// <summary>
        /// In the fixed-layout methods, Diag selects which quantities become channels, and each
        /// quantity keeps its own channel number, so absent quantities leave gaps; pressure and CO2
        /// both take 4, and the relays take 5 and 6. The values -999.9 and -9998 must stay as sent
        /// but be marked invalid. TempU F makes both temperature and dew point read °F. In
        /// DataRec85x0 the Channel list keeps Temp1 and Temp3 and drops Temp2. In DataRec8800,
        /// channels sent as 2 then 1 come out in number order. Names and units in the P methods are
        /// used as sent.
        /// </summary>
        [Theory]
        [InlineData("DataRecHx10", "<Diag><Quantity>Temperature</Quantity><Quantity>Humidity</Quantity><HasBinInputs>true</HasBinInputs></Diag>"
            + "<TempU>C</TempU><Temp>21.5</Temp><RelHum>45</RelHum><Re1>true</Re1><In2>true</In2><AlarmsLo>1</AlarmsLo><AlarmsHi>32</AlarmsHi>",
            "1:Temperature=21.5°C L 2:Relative humidity=45%RH 5:Relay 1=On 6:Relay 2=Off 7:Binary input 1=Open 8:Binary input 2=Closed H 9:Binary input 3=Open")]
        [InlineData("DataRec8xxx", "<Diag><Quantity>Temperature</Quantity><Quantity>CompQuant</Quantity><Quantity>Pressure</Quantity></Diag>"
            + "<TempU>F</TempU><Temp>-999.9</Temp><CompType>DewPoint</CompType><CompQuant>50.1</CompQuant><PressureU>hPa</PressureU><Pressure>1013.2</Pressure><AlarmsHi>8</AlarmsHi>",
            "1:Temperature=-999.9°F! 3:Dew point=50.1°F 4:Pressure=1013.2hPa H")]
        [InlineData("DataRec85x0", "<Diag><Channel>1</Channel><Channel>3</Channel></Diag><TempU>C</TempU><Temp1>10</Temp1><Temp2>20</Temp2><Temp3>30</Temp3><AlarmsHi>4</AlarmsHi>",
            "1:Temperature=10°C 3:Temperature=30°C H")]
        [InlineData("DataRec8800", "<VerifiedChans><VerifiedChan><ChNum>2</ChNum><QCode>RelHum</QCode><Value>40</Value></VerifiedChan>"
            + "<VerifiedChan><ChNum>1</ChNum><QCode>Temp</QCode><UCode>F</UCode><Value>71.6</Value></VerifiedChan></VerifiedChans><AlarmsLo>2</AlarmsLo>",
            "1:Temperature=71.6°F 2:Relative humidity=40%RH L")]
        [InlineData("DataRecP2520", "<VerifiedChans><VerifiedChan><ChNum>1</ChNum><Name>Current</Name><Unit>mA</Unit><DecPlaces>2</DecPlaces><Value>12.5</Value><AlarmHi>true</AlarmHi></VerifiedChan></VerifiedChans>",
            "1:Current=12.5mA H")]
        [InlineData("DataRecHx23", "<Diag><Quantity>Temperature</Quantity><Quantity>CO2</Quantity></Diag><TempU>C</TempU><Temp>22</Temp><CO2>650</CO2><Re2>true</Re2>",
            "1:Temperature=22°C 4:CO2=650ppm 5:Relay 1=Off 6:Relay 2=On")]
        [InlineData("DataRec8xx3", "<Diag><Quantity>CO2</Quantity></Diag><CO2>-9998</CO2><AlarmsLo>8</AlarmsLo>",
            "4:CO2=-9998ppm! L")]
        [InlineData("DataRecP8xxxBinIn", "<VerifiedChans><VerifiedChan><ChNum>1</ChNum><IsBinary>true</IsBinary><Name>Door</Name><BinDesc0>shut</BinDesc0><BinDesc1>ajar</BinDesc1><State>true</State><AlarmLo>true</AlarmLo></VerifiedChan>"
            + "<VerifiedChan><ChNum>2</ChNum><Name>T</Name><Unit>C</Unit><DecPlaces>1</DecPlaces><Value>5</Value></VerifiedChan></VerifiedChans>",
            "1:Door=ajar L 2:T=5C")]
        public void WebSensorXmlDecodesEachMethod(string method, string body, string channels)
        {
            var msg = WebSensorXmlDecoder.Parse(Xml(method, body));
            Assert.Equal((12345678, 7, 60), (msg.Sn, msg.Kind, msg.Interval));
            Assert.Equal(channels, Describe(msg));
        }

        [Fact]
        public void MsXmlDecodesActiveChannels()
        {
            // Channel 2 has no RecordActive element and is left out, so positions 0 and 1 hold
            // channel numbers 1 and 3.
            var msg = MSXmlDecoder.Parse(Xml("MSx", "<Time>2024-01-01T00:00:00Z</Time><Name>Store</Name><Out>true</Out><Alarms1>5</Alarms1><Alarms2>0</Alarms2><Acc>true</Acc><Mem>42</Mem>"
                + "<VerifiedChans><VerifiedChan><ChNum>1</ChNum><RecordActive>true</RecordActive><Name>T1</Name><Unit>C</Unit><DecimalPlaces>1</DecimalPlaces><Value>4.5</Value><IsValueCorrect>true</IsValueCorrect><Alarm1>true</Alarm1><ModClass>2</ModClass></VerifiedChan>"
                + "<VerifiedChan><ChNum>2</ChNum><Name>T2</Name></VerifiedChan>"
                + "<VerifiedChan><ChNum>3</ChNum><RecordActive>true</RecordActive><IsBinary>true</IsBinary><Name>Door</Name><BinDesc0>shut</BinDesc0><BinDesc1>open</BinDesc1><State>true</State></VerifiedChan></VerifiedChans>"));
            // DeviceTime is compared with an Unspecified DateTime. DateTime equality compares
            // ticks only, so whatever Kind the decoder assigns for the trailing Z does not matter.
            Assert.Equal((12345678, 60, new DateTime(2024, 1, 1), "Store", true, (ushort)5, true, 42), (msg.Sn, msg.Interval, msg.DeviceTime, msg.Name, msg.Out, msg.Alarms1, msg.Acc, msg.Mem));
            Assert.Equal(new[] { 1, 3 }, msg.Channels.Select(ch => ch.Number));
            var an = Assert.IsType<MSAnalogChannel>(msg.Channels[0]);
            Assert.Equal(("T1", 4.5, true, true, (byte)2), (an.Quantity, an.Value, an.IsValueCorrect, an.Alarm1, an.ModClass));
            var bin = Assert.IsType<MSBinaryChannel>(msg.Channels[1]);
            Assert.Equal(("Door", "open", true), (bin.Quantity, bin.BinDescs1, bin.State));
        }

        [Fact]
        public void EachDecoderRefusesTheOthersMethod()
        {
            // Both decoders throw ParseException with this exact text for a method they do not
            // handle.
            Assert.Equal("Unkown SOAP method found.", Assert.Throws<ParseException>(() => WebSensorXmlDecoder.Parse(Xml("MSx", ""))).Message);
            Assert.Equal("Unkown SOAP method found.", Assert.Throws<ParseException>(() => MSXmlDecoder.Parse(Xml("DataRec8xxx", ""))).Message);
        }
    }
}
