// Stand-in for the web-sensor XML parser library (WebSensorParser), which cannot be had here. Its
// XML layout is this stand-in's own: the root element names the SoapMethodEnum member, and each
// verifier member is one child element of the same name, read by XmlSerializer (see README.md).
// Only the members that WebSensorXmlDecoder and MSXmlDecoder read are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using WebSensorParser.Verifiers;

namespace WebSensorParserNetStd.Converters
{
    public enum SoapMethodEnum
    {
        DataRecHx10, DataRecHx20, DataRec8xxx, DataRec85x0, DataRec8800, DataRecP2520,
        DataRecHx23, DataRecHx201, DataRec8xx3, DataRecP8xxxBinIn, MSx
    }

    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }

    public class Quantity
    {
        public string Name { get; set; }
        public string BinDesc0 { get; set; }
        public string BinDesc1 { get; set; }
        /// <summary>
        /// The unit used when GetQU gets no unit code; null for a binary quantity.
        /// </summary>
        public string UnitCode { get; set; }
    }

    public class Unit
    {
        public string Name { get; set; }
        public int DecimalPlaces { get; set; }
    }

    public class QuantityUnit
    {
        public Quantity Quantity { get; set; }
        public Unit Unit { get; set; }
    }

    public static class WebSensorXmlConverter
    {
        private static readonly Dictionary<SoapMethodEnum, Type> VERIFIER_TYPES = new Dictionary<SoapMethodEnum, Type>
        {
            [SoapMethodEnum.DataRecHx10] = typeof(HxxxxVerifier),
            [SoapMethodEnum.DataRecHx20] = typeof(HxxxxVerifier),
            [SoapMethodEnum.DataRec8xxx] = typeof(TxxxxVerifier),
            [SoapMethodEnum.DataRec85x0] = typeof(P85xxVerifier),
            [SoapMethodEnum.DataRec8800] = typeof(P8xxxVerifier),
            [SoapMethodEnum.DataRecP2520] = typeof(P2520Verifier),
            [SoapMethodEnum.DataRecHx23] = typeof(HxxxxCO2Verifier),
            [SoapMethodEnum.DataRecHx201] = typeof(HxxxxCO2Verifier),
            [SoapMethodEnum.DataRec8xx3] = typeof(TxxxxCO2Verifier),
            [SoapMethodEnum.DataRecP8xxxBinIn] = typeof(P8xxxBinInVerifier),
            [SoapMethodEnum.MSx] = typeof(MSxVerifier),
        };

        private static readonly Dictionary<string, Quantity> QUANTITIES = new Dictionary<string, Quantity>
        {
            ["Temp"] = new Quantity { Name = "Temperature", UnitCode = "C" },
            ["P8xTemp"] = new Quantity { Name = "Temperature", UnitCode = "C" },
            ["RelHum"] = new Quantity { Name = "Relative humidity", UnitCode = "RH" },
            ["DewPoint"] = new Quantity { Name = "Dew point", UnitCode = "C" },
            ["Press"] = new Quantity { Name = "Pressure", UnitCode = "hPa" },
            ["CO2"] = new Quantity { Name = "CO2", UnitCode = "ppm" },
            ["RelayOut"] = new Quantity { Name = "Relay", BinDesc0 = "Off", BinDesc1 = "On" },
            ["BinIn"] = new Quantity { Name = "Binary input", BinDesc0 = "Open", BinDesc1 = "Closed" },
        };

        private static readonly Dictionary<string, Unit> UNITS = new Dictionary<string, Unit>
        {
            ["C"] = new Unit { Name = "°C", DecimalPlaces = 1 },
            ["F"] = new Unit { Name = "°F", DecimalPlaces = 1 },
            ["RH"] = new Unit { Name = "%RH", DecimalPlaces = 1 },
            ["hPa"] = new Unit { Name = "hPa", DecimalPlaces = 1 },
            ["ppm"] = new Unit { Name = "ppm", DecimalPlaces = 0 },
        };

        /// <summary>
        /// Returns the verifier of the method that the root element names.
        /// </summary>
        public static object Parse(string xml, out SoapMethodEnum method)
        {
            string root = XDocument.Parse(xml).Root.Name.LocalName;
            if (!Enum.TryParse(root, out method))
                throw new ParseException("Unknown SOAP method: " + root);
            var serializer = new XmlSerializer(VERIFIER_TYPES[method], new XmlRootAttribute(root));
            using (var reader = new StringReader(xml))
                return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Looks the quantity and unit codes up; with no unit code, the quantity's own unit.
        /// </summary>
        public static QuantityUnit GetQU(string quantityCode, string unitCode = null)
        {
            if (!QUANTITIES.TryGetValue(quantityCode, out Quantity quantity))
                throw new ParseException("Unknown quantity code: " + quantityCode);
            unitCode = unitCode ?? quantity.UnitCode;
            Unit unit = null;
            if (unitCode != null && !UNITS.TryGetValue(unitCode, out unit))
                throw new ParseException("Unknown unit code: " + unitCode);
            return new QuantityUnit { Quantity = quantity, Unit = unit };
        }
    }
}

namespace WebSensorParser.Verifiers
{
    public abstract class VerifierBase
    {
        public int PassKey { get; set; }
        public int Device { get; set; }
        public int Timer { get; set; }
        /// <summary>
        /// Alarm masks, bit n for the slot or channel n+1.
        /// </summary>
        public ushort AlarmsLo { get; set; }
        public ushort AlarmsHi { get; set; }
    }

    public class TxHxDiag
    {
        public enum QuantityEnum { Temperature, Humidity, CompQuant, Pressure, CO2 }

        [XmlElement("Quantity")]
        public List<QuantityEnum> Quantities { get; set; } = new List<QuantityEnum>();
        public bool HasBinInputs { get; set; }

        public bool HasQuantity(QuantityEnum quantity)
        {
            return Quantities.Contains(quantity);
        }
    }

    public class TxxxxVerifier : VerifierBase
    {
        public TxHxDiag Diag { get; set; } = new TxHxDiag();
        public string TempU { get; set; }
        public double Temp { get; set; }
        public double RelHum { get; set; }
        public string CompType { get; set; }
        public double CompQuant { get; set; }
        public string PressureU { get; set; }
        public double Pressure { get; set; }
    }

    public class HxxxxVerifier : TxxxxVerifier
    {
        public bool Re1 { get; set; }
        public bool Re2 { get; set; }
        public bool In1 { get; set; }
        public bool In2 { get; set; }
        public bool In3 { get; set; }
    }

    public class TxxxxCO2Verifier : TxxxxVerifier
    {
        public double CO2 { get; set; }
    }

    public class HxxxxCO2Verifier : TxxxxCO2Verifier
    {
        public bool Re1 { get; set; }
        public bool Re2 { get; set; }
    }

    public class P85xxVerifier : VerifierBase
    {
        public P85xxDiag Diag { get; set; } = new P85xxDiag();
        public string TempU { get; set; }
        public double Temp1 { get; set; }
        public double Temp2 { get; set; }
        public double Temp3 { get; set; }
        public double Temp4 { get; set; }

        public class P85xxDiag
        {
            [XmlElement("Channel")]
            public List<int> Channels { get; set; } = new List<int>();

            public bool HasChannel(int chNum)
            {
                return Channels.Contains(chNum);
            }
        }
    }

    /// <summary>
    /// The channel of the P8xxx, P8xxx binary-input and P2520 verifiers.
    /// </summary>
    public class VerifiedChannel
    {
        public int ChNum { get; set; }
        public string QCode { get; set; }
        public string UCode { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public int DecPlaces { get; set; }
        public double Value { get; set; }
        public bool IsBinary { get; set; }
        public string BinDesc0 { get; set; }
        public string BinDesc1 { get; set; }
        public bool State { get; set; }
        public bool AlarmLo { get; set; }
        public bool AlarmHi { get; set; }
    }

    public abstract class ChanListVerifier : VerifierBase
    {
        [XmlArrayItem("VerifiedChan")]
        public List<VerifiedChannel> VerifiedChans { get; set; } = new List<VerifiedChannel>();
    }

    public class P8xxxVerifier : ChanListVerifier
    {
    }

    public class P8xxxBinInVerifier : ChanListVerifier
    {
    }

    public class P2520Verifier : ChanListVerifier
    {
    }

    public class MSxVerifier : VerifierBase
    {
        public DateTime Time { get; set; }
        public string Name { get; set; }
        public bool Out { get; set; }
        public ushort Alarms1 { get; set; }
        public ushort Alarms2 { get; set; }
        public bool Self { get; set; }
        public bool Acc { get; set; }
        public int Mem { get; set; }
        public VerifiedChanTable VerifiedChans { get; set; } = new VerifiedChanTable();

        public class VerifiedChan
        {
            public int ChNum { get; set; }
            public bool RecordActive { get; set; }
            public bool IsBinary { get; set; }
            public string Name { get; set; }
            public string Unit { get; set; }
            public int DecimalPlaces { get; set; }
            public double Value { get; set; }
            public bool IsValueCorrect { get; set; }
            public byte ValueError { get; set; }
            public string BinDesc0 { get; set; }
            public string BinDesc1 { get; set; }
            public bool State { get; set; }
            public bool Alarm1 { get; set; }
            public bool Alarm2 { get; set; }
            public byte ModClass { get; set; }
        }

        public class VerifiedChanTable
        {
            [XmlElement("VerifiedChan")]
            public List<VerifiedChan> Items { get; set; } = new List<VerifiedChan>();

            /// <summary>
            /// Channel chNum, 1 to 16; one the XML leaves out reads as not RecordActive.
            /// </summary>
            public VerifiedChan this[int chNum]
            {
                get { return Items.FirstOrDefault(x => x.ChNum == chNum) ?? new VerifiedChan { ChNum = chNum }; }
            }
        }
    }
}
