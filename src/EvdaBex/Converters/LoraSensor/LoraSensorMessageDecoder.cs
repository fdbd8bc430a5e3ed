/*
 * Decodes LoRa sensor raw messages into LoraSensorMessage. LoraSensorMessageDecoder picks the
 * decoder from SourceNetwork: TTN goes to LoraSensorTTNMessageDecoder and CRA to
 * LoraSensorCROMessageDecoder. The CRO path reads the outer JSON envelope, then the JSON text
 * nested in its Data field. LoraSensorDataDecoder turns the hex payload into the message, and the
 * CRO decoder then copies the timestamp, counters, EUI and gateway metadata onto it. It also
 * splits the data-rate string into spreading factor, bandwidth and coding rate. DecodeEUI is a
 * lighter path that only validates and returns the device EUI and frame counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using EvranixCommon.Helpers;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;
using EvranixCommon.Consts;
using System.Text.RegularExpressions;
using Comet.Utils.ConvertUtils;
using static EvranixCommon.Consts.LoraSensorConsts;
using static EvdaBex.Model.Message.SigfoxMessage;

namespace EvdaBex.Converters.LoraSensor
{
    /// <summary>
    /// This object is a facade for LoraSensorTTNMessageDecoder and LoraSensorCROMessageDecoder,
    /// it calls appropriate underlying object according to message.SourceNetwork
    /// </summary>
    public static class LoraSensorMessageDecoder
    {
#region DECODE
        /// <summary>
        /// msg.SourceNetwork
        /// </summary>
        /// <param name="rawMsg"></param>
        /// <returns></returns>
        /// <exception cref="DecodingException"></exception>                
        public static LoraSensorMessage Decode(LoraSensorRawMessage rawMsg, out DevSpec devSpec)
        {
            // A null message fails before any decoder runs, so callers always get
            // ArgumentNullException rather than a failure inside a decoder.
            if (rawMsg == null)
                throw new ArgumentNullException("rawMsg");

            switch (rawMsg.SourceNetwork)
            {
                case LoraSensorRawMessage.SourceNetworkEnum.TTN: return LoraSensorTTNMessageDecoder.Decode(rawMsg, out devSpec);
                case LoraSensorRawMessage.SourceNetworkEnum.CRA: return LoraSensorCROMessageDecoder.Decode(rawMsg, out devSpec);
                // Any SourceNetwork value other than TTN and CRA, including values added to the
                // enum later, ends here.
                default: throw new NotImplementedException(string.Format("{0}.{1} Uknown msg.SourceNetwork: {2}", nameof(LoraSensorMessageDecoder), nameof(Decode), rawMsg.SourceNetwork));
            }
        }
#endregion DECODE
    }

    public static class LoraSensorCROMessageDecoder
    {
        /// <summary>
        /// Exactly eight hex byte pairs (16 hex digits) with nothing around them, e.g.
        /// "0011AABBCCDDEEFF". Either case of letter is accepted.
        /// </summary>
        private const string EUI_REGEX_PATTERN = @"^([a-fA-F0-9]{2}){8}$";

        public static (string devEUI, int fCnt) DecodeEUI(LoraSensorCRORawMessageDataOnly rawEUI)
        {
            if (rawEUI?.Data == null)
                throw new ArgumentNullException();

            try
            {
                // Only the basic ingress fields are deserialized, so this check can run without
                // decoding the whole payload.
                var euiDataObj = JsonConvert.DeserializeObject<LoraSensorCRORawMessage.InnerDataIngressBasics>(rawEUI.Data);
                if (euiDataObj?.EUI == null)
                    throw new Exception("Ivalid raw message format (1)");

                if (!Regex.IsMatch(euiDataObj?.EUI, EUI_REGEX_PATTERN))
                    throw new Exception("Ivalid raw message format (2)");

                if (euiDataObj == null || euiDataObj.Fcnt == null)
                    throw new Exception("Ivalid raw message format (3)");

                return (euiDataObj.EUI, euiDataObj.Fcnt);
            }
            catch (Exception e)
            {
                // Every failure inside the try, including JSON parse errors, is rethrown as a
                // plain Exception whose message starts with the class and method name.
                throw new Exception(nameof(LoraSensorCROMessageDecoder) + "." + nameof(DecodeEUI) + ": " + e.Message);
            }
        }

        ///<summary>
        /// This method decodes LoraSensorRawDataFromCRO-msg.Data (MessageSamples\data-sample-input.json) into internal LoraSensorMessage format 
        ///</summary>
        ///<exception cref="DecodingException"></exception>            
        public static LoraSensorMessage Decode(LoraSensorRawMessage rawMsg, out DevSpec devSpec)
        {
            if (rawMsg?.Data == null)
                throw new ArgumentNullException(nameof(rawMsg.Data));

            //[1] parse data as JSON to "raw" message (it contains encoded bytes in hexadecimal string format)
            LoraSensorCRORawMessage msg = JsonConvert.DeserializeObject<LoraSensorCRORawMessage>(rawMsg.Data);
            // The envelope's Data is itself a JSON string, so it is deserialized a second time to
            // reach the hex payload, timestamp and gateways.
            msg.DecodedData = JsonConvert.DeserializeObject<LoraSensorCRORawMessage.InnerData>(msg.Data);

            //[2] decode encoded "data" to "decoded" message via LoraSensorDataDecoder
            LoraSensorMessage decodedMsg = LoraSensorDataDecoder.DecodeFromHexString(msg.DecodedData.Data, out devSpec);

            //[3] map other common properties from raw onto decoded message
            decodedMsg.SourceNetwork = LoraSensorRawMessage.SourceNetworkEnum.CRA;
            // The serial number comes from the raw wrapper (CometSN), not from the network
            // payload.
            decodedMsg.Sn = rawMsg.CometSN;

            // Ts is read as Unix time in milliseconds.
            decodedMsg.Time = AzTablesTimeHelper.UnixTimeInMillisecondsToUtcDt(msg.DecodedData.Ts);
            decodedMsg.ArrivalUtcTime = rawMsg.ArrivalUtcDt;
            decodedMsg.Data = msg.Data;
            decodedMsg.FramePort = msg.DecodedData.Port;
            decodedMsg.FrameCounter = msg.DecodedData.Fcnt;
            decodedMsg.DeviceId = null;
            decodedMsg.DevEui = msg.DecodedData.EUI;
            decodedMsg.JoinEui = null;
            decodedMsg.DevAddr = null;
            // At least one gateway is required. The throw comes after the other fields are set,
            // but the message is not returned.
            if (msg.DecodedData.Gws == null || msg.DecodedData.Gws.Count == 0)
                throw new Exception("msg.DecodedData.Gws is null or empty");

            //take top 3 SNR messages, use descending sort
            decodedMsg.UpLnkMsgRxCount = msg.DecodedData.Gws.Count;
            decodedMsg.UplnkMsgRxList = new List<LoraSensorMessage.UplinkMessageRxMetadata>();
            // UpLnkMsgRxCount keeps the full gateway count, while only the three best are listed.
            // For example, SNRs 5, -2, 9 and 7 give a count of 4 and a list of 9, 7, 5.
            foreach (var gw in msg.DecodedData.Gws.OrderByDescending(x => x.Snr).Take(3))
            {
                var dm = new LoraSensorMessage.UplinkMessageRxMetadata()
                {
                    GatewayEui = gw.Gweui,
                    Time = decodedMsg.Time,
                    Rssi = gw.Rssi,
                    Snr = gw.Snr,

                    ReceivedAt = decodedMsg.Time,
                    Latitude = null,
                    Longitude = null,
                    Altitude = null,
                };
                decodedMsg.UplnkMsgRxList.Add(dm);
            }

            // Expects a string such as "SF7 BW125 4/5": spreading factor, bandwidth, then coding
            // rate, separated by single spaces.
            string pattern = @"^SF[0-9]{1,2} BW[0-9]{1,6} [1-9]/[1-9]$";
            string drStr = msg.DecodedData.Dr;
            if (!Regex.IsMatch(drStr, pattern))
                throw new Exception("invalid dr format: " + drStr);

            var arr = drStr.Split(' ');
            // Substring(2) drops the "SF" prefix, so "SF7" gives 7.
            if (!int.TryParse(arr[0].Substring(2, arr[0].Length - 2), out int dr_sf))
                throw new Exception("invalid dr format, failed to get sf int: " + drStr);

            if (!int.TryParse(arr[1].Substring(2, arr[1].Length - 2), out int dr_bw))
                throw new Exception("invalid dr format, failed to get sf int: " + drStr);
            // The bandwidth number is scaled by 1000, so "BW125" becomes 125000.
            dr_bw = dr_bw * 1000;

            decodedMsg.LoraBandwidth = dr_bw;
            decodedMsg.LoraSpreadFactor = dr_sf;
            // The coding rate stays as text, e.g. "4/5".
            decodedMsg.LoraCodingRate = arr[2];

            decodedMsg.LoraFrequency = $"{msg.DecodedData.Freq}";

            return decodedMsg;
        }
    }
}
