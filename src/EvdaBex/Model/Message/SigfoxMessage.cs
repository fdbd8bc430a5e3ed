/*
 * Typed form of one Sigfox uplink. It holds transport fields (id, times, sequence number, ack),
 * fields taken from the payload, and a list of SigfoxMessageChannel readings.
 */
using System;
using System.Collections.Generic;

namespace EvdaBex.Model.Message
{
    public class SigfoxMessage
    {
        public string SigfoxId { get; set; }
        public DateTime Time { get; set; }
        public DateTime ArrivalUtcTime { get; set; }
        public string Source { get; set; }
        public string Data { get; set; }

        public int SeqNumber { get; set; }
        public bool Ack { get; set; }

        //Data Content
        public byte MsgUp { get; set; }
        public byte FrmCnt { get; set; }
        public byte Bat { get; set; }
        public bool RstOK { get; set; }
        public bool StConf { get; set; }
        public bool ChConf { get; set; }
        public byte Kind { get; set; }

        public bool IsSeaLevelPress { get; set; }
        /// <summary>
        /// No initializer, so it is null until assigned.
        /// </summary>
        public List<SigfoxMessageChannel> Channels { get; set; }
    }

    public class SigfoxMessageChannel
    {
        public byte ChNum { get; set; }
        public bool Enabled { get; set; }
        public bool Error { get; set; }
        public bool A1 { get; set; }
        public bool A2 { get; set; }

        public double Value { get; set; }

        public int RawCounterValue { get; set; }

        public int BinDesc0Index { get; set; }
        /// <summary>
        /// Defaults to 1 while BinDesc0Index defaults to 0, the same as the LoRa channel class.
        /// </summary>
        public int BinDesc1Index { get; set; } = 1;
    }
}
