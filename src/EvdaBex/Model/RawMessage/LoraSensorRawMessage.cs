/*
 * Raw shapes for LoRa uplinks as they arrive. LoraSensorRawMessage is the envelope: its
 * constructor stamps Source with SOURCE_NAME, and it carries the device id, arrival time, payload
 * string and source network. The CRA and TTN classes mirror each network's JSON. Each is split
 * into a small base holding only the payload or the device identifiers, and a subclass with the
 * full body, so the base type can read just that part. The TTN classes have no JsonProperty
 * attributes, so their snake_case property names are the JSON keys.
 */
using System;

namespace EvdaBex.Model.RawMessage
{
    public class LoraSensorRawMessage : RawMessageBase
    {
        /// <summary>
        /// The constructor copies this into Source, which RawMessageBase serializes under the key
        /// source.
        /// </summary>
        public const string SOURCE_NAME = "LoraSensor";

        /// <summary>
        /// The explicit values 0 and 1 fix the number stored for each network, so reordering the
        /// members would not change them. TTN, as 0, is what an unset property holds.
        /// </summary>
        public enum SourceNetworkEnum
        {
            TTN = 0,
            CRA = 1
        }

        public LoraSensorRawMessage()
        {
            Source = SOURCE_NAME;
        }
        public string DeviceId { get; set; }
        public int CometSN { get; set; }

        /// <summary>
        /// A plain DateTime set by whoever builds the envelope; nothing here enforces
        /// DateTimeKind.Utc.
        /// </summary>
        public DateTime ArrivalUtcDt { get; set; }
        public string Data { get; set; }
        public SourceNetworkEnum SourceNetwork { get; set; }

    }

    #region LoraSensor - CRA

    public class LoraSensorCRORawMessageDataOnly
    {
        public string Data { get; set; }
    }

    public class LoraSensorCRORawMessage : LoraSensorCRORawMessageDataOnly
    {
        public string Type { get; set; }
        public string Tech { get; set; }
        public System.Collections.Generic.List<string> Tags { get; set; }
        public InnerData DecodedData { get; set; }

        public class InnerDataIngressBasics
        {
            public string EUI { get; set; }
            public int Fcnt { get; set; }
        }

        public class InnerData : InnerDataIngressBasics
        {
            public string Cmd { get; set; }
            public long Ts { get; set; }
            public int Port { get; set; }
            /// <summary>
            /// Freq is a long here, the TTN settings keep frequency as a string, and
            /// LoraSensorMessage stores LoraFrequency as a string.
            /// </summary>
            public long Freq { get; set; }
            public string Dr { get; set; }
            public bool Ack { get; set; }
            public System.Collections.Generic.List<Gw> Gws { get; set; }
            /// <summary>
            /// An int here while LoraSensorMessage.Bat is a byte, so only values 0 to 255 fit there
            /// unchanged.
            /// </summary>
            public int Bat { get; set; }
            public string Data { get; set; }
        }

        public class Gw
        {
            public int Rssi { get; set; }
            public double Snr { get; set; }
            public string Gweui { get; set; }
            public int Ant { get; set; }
        }
    }

    #endregion

    #region LoraSensor - TTN

    public class LoraSensorTTNRawMessageDeviceIdOnly
    {
        public EndDeviceIds end_device_ids { get; set; }
        public class EndDeviceIds
        {
            public string device_id { get; set; }
            public string dev_eui { get; set; }
            public string join_eui { get; set; }
            public string dev_addr { get; set; }
        }
    }

    public class LoraSensorTTNRawMessage : LoraSensorTTNRawMessageDeviceIdOnly
    {
        /// <summary>
        /// DateTimeOffset keeps the offset given in the JSON timestamp, unlike the DateTime fields
        /// of LoraSensorMessage.
        /// </summary>
        public DateTimeOffset received_at { get; set; }
        public UplinkMessage uplink_message { get; set; }

        public class UplinkMessage
        {
            public int f_port { get; set; }
            public int f_cnt { get; set; }
            public string frm_payload { get; set; }
            /// <summary>
            /// received_at appears on the message, on uplink_message and on each rx_metadata entry,
            /// giving three levels of receive time.
            /// </summary>
            public DateTimeOffset received_at { get; set; }
            public System.Collections.Generic.List<RxMetadata> rx_metadata { get; set; }
            public Settings settings { get; set; }

            public class RxMetadata
            {
                public GatewayIds gateway_ids { get; set; }
                public DateTimeOffset time { get; set; }
                /// <summary>
                /// A double here but an int in UplinkMessageRxMetadata.Rssi, so a value such as
                /// -97.0 must be converted to -97, and any fraction is lost.
                /// </summary>
                public double rssi { get; set; }
                public double snr { get; set; }
                public DateTimeOffset received_at { get; set; }
                public Location location { get; set; }
                /// <summary>
                /// When an entry has no packet_broker key, deserialization leaves this null.
                /// </summary>
                public PacketBroker packet_broker { get; set; }

                public class PacketBroker
                {
                    public string forwarder_tenant_id { get; set; }
                    public string forwarder_gateway_eui { get; set; }
                    public string forwarder_gateway_id { get; set; }
                }

                public class GatewayIds
                {
                    public string eui { get; set; }
                }

                public class Location
                {
                    public string latitude { get; set; }
                    public string longitude { get; set; }
                    /// <summary>
                    /// Non-nullable, so a missing altitude reads as 0 rather than null, while
                    /// UplinkMessageRxMetadata.Altitude is an int?.
                    /// </summary>
                    public double altitude { get; set; }
                }
            }

            public class Settings
            {
                public DataRate data_rate { get; set; }
                public string frequency { get; set; }

                public class DataRate
                {
                    public Lora lora { get; set; }

                    public class Lora
                    {
                        public int bandwidth { get; set; }
                        public int spreading_factor { get; set; }
                        public string coding_rate { get; set; }
                    }
                }
            }
        }
    }

    #endregion

}
