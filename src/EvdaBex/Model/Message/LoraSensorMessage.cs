/*
 * Holds one LoRa uplink after it has been turned into typed values. Network-level fields (source
 * network, device identifiers, frame port and counter, radio settings) sit beside fields taken
 * from the payload. Per-gateway reception metadata and per-channel readings are kept in two nested
 * lists. The source network reuses the enum declared on LoraSensorRawMessage, so both models share
 * one set of network values. There is no logic here; whatever fills the object decides which
 * fields are set.
 */
using System;
using EvdaBex.Model.RawMessage;

namespace EvdaBex.Model.Message
{
    public class LoraSensorMessage
    {
        /// <summary>
        /// The enum's zero member, TTN, is what this property holds when nothing is assigned.
        /// </summary>
        public LoraSensorRawMessage.SourceNetworkEnum SourceNetwork { get; set; }
        public int Sn { get; set; }
        public DateTime Time { get; set; }
        public bool TimeGWError { get; set; }
        public DateTime ArrivalUtcTime { get; set; }
        public string DeviceId { get; set; }
        public string DevEui { get; set; }
        public string JoinEui { get; set; }
        public string DevAddr { get; set; }
        public string Data { get; set; }
        
        public int FramePort { get; set; }
        public int FrameCounter { get; set; }
        public int UpLnkMsgRxCount { get; set; }
        /// <summary>
        /// This list has no initializer, so it is null until assigned. UpLnkMsgRxCount is a
        /// separate property, and nothing here keeps it equal to this list's Count.
        /// </summary>
        public System.Collections.Generic.List<UplinkMessageRxMetadata> UplnkMsgRxList { get; set; }

        public int LoraBandwidth { get; set; }
        public int LoraSpreadFactor { get; set; }
        public string LoraCodingRate { get; set; }
        /// <summary>
        /// Kept as a string, the same type as the frequency field in the raw TTN settings.
        /// </summary>
        public string LoraFrequency { get; set; }

        //Data Content
        public byte MsgUp { get; set; }
        public byte FrmCnt { get; set; }
        public bool OFFButtonEn { get; set; }
        public byte Bat { get; set; }
        public byte Kind { get; set; }
        public bool LastConfSource { get; set; }
        public byte NConf { get; set; }
        public bool RemoteDis { get; set; }
        public bool AuditTrailMode { get; set; }
        public bool RFPwrMax { get; set; }
        public bool DisplayServiceScreen { get; set; }  
        public bool Period { get; set; }
        public bool Button { get; set; }
        public bool ExtPWR { get; set; }
        public bool RstOK { get; set; }

        public bool IsSeaLevelPress { get; set; }
        
        public System.Collections.Generic.List<Channel> Channels { get; set; }

        public class UplinkMessageRxMetadata
        {
            public string GatewayEui { get; set; }
            public DateTime Time { get; set; }
            public int Rssi { get; set; }
            public double Snr { get; set; }
            public DateTime ReceivedAt { get; set; }
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            /// <summary>
            /// Nullable, so a missing altitude can be stored as null. The raw TTN location altitude
            /// is a non-nullable double.
            /// </summary>
            public int? Altitude { get; set; }

            public bool ForwardedViaPacketbroker { get; set; }
            public string PacketbrokerForwarderTenantId { get; set; }
        }

        public class Channel
        {
            public byte ChNum { get; set; }
            public bool Enabled { get; set; }
            public bool Error { get; set; }
            public bool A1 { get; set; }
            public bool A2 { get; set; }

            public double Value { get; set; }

            public int BinDesc0Index { get; set; }
            /// <summary>
            /// BinDesc1Index starts at 1 and BinDesc0Index at 0, so a new Channel refers to
            /// descriptions 0 and 1 until either is set.
            /// </summary>
            public int BinDesc1Index { get; set; } = 1;
        }
    }
}
