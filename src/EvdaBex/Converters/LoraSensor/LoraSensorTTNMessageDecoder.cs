/*
 * Turns a TTN uplink, delivered as JSON inside a raw message, into a decoded LoraSensorMessage.
 * Newtonsoft.Json deserializes the raw form and LoraSensorDataDecoder decodes its Base64 frame
 * payload. The device id is checked against a fixed prefix pattern to yield an eight-digit serial
 * number. Link metadata is then added: counters, device identifiers, up to three receiving
 * gateways ranked by SNR, and the radio settings. The sample time comes from the best gateway or,
 * failing that, the first candidate time that passes IsStoreSafe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.NetStandard.Utils.DateTimeUtils;
using Newtonsoft.Json;
using EvranixCommon.Consts;
using EvdaBex.Model.Message;
using EvdaBex.Model.RawMessage;
using static EvdaBex.Model.Message.LoraSensorMessage;

namespace EvdaBex.Converters.LoraSensor
{
    public static class LoraSensorTTNMessageDecoder
    {
        #region Constants

        public const string DEVID_PREFIX= "lorasensor";
        public static readonly string DEVID_PREFIX_WITH_DASH = DEVID_PREFIX+"-";
        /// <summary>
        /// Equals 11, the offset where the serial digits start.
        /// </summary>
        private static readonly int DEVID_PREFIX_LEN= DEVID_PREFIX_WITH_DASH.Length;
        /// <summary>
        /// Requires "lorasensor-" then eight digits; the pattern is anchored only at the start, so
        /// trailing characters pass up to the 36-character limit checked below.
        /// </summary>
        private static readonly string DEVID_REGEX_PATERN = "^"+DEVID_PREFIX_WITH_DASH+"[0-9]{8}";

        /// <summary>
        ///
        /// end_device_ids": {
        ///        "device_id": "lorasensor-33333333",
        /// rawDevId is subset of LoraSensorTTNRawMessage
        /// </summary>
        #endregion
        public static int DecodeCometSN(LoraSensorTTNRawMessageDeviceIdOnly rawDevId)
        {
            // Parses the digits after the prefix, e.g. "lorasensor-33333333" gives 33333333; any
            // failure is rethrown as a plain Exception carrying only the inner message, so id
            // errors read with both method names.
            try
            {
                string deviceId = DecodeDeviceIdWithPatternCheck(rawDevId);
                return Convert.ToInt32(deviceId.Substring(DEVID_PREFIX_LEN, 8));
            }
            catch (Exception ex)
            {
                throw new Exception("LoraSensorTTNMessageDecoder.DecodeCometSN: " + ex.Message);
            }
        }

        public static string DecodeDeviceIdWithPatternCheck(LoraSensorTTNRawMessageDeviceIdOnly rawDevId)
        {
            try
            {
                // Null-conditional access makes a missing message, end_device_ids or device_id
                // fail the same check as an empty id.
                string deviceId = rawDevId?.end_device_ids?.device_id;
                if (string.IsNullOrEmpty(deviceId))
                {
                    throw new Exception("Ivalid raw message format (1)");
                }
                // Overlong ids are rejected before the regex runs.
                if (deviceId.Length > 36)
                {
                    throw new Exception("Ivalid raw message format (2)");
                }
                if (!Regex.IsMatch(deviceId, DEVID_REGEX_PATERN))
                {
                    throw new Exception("Ivalid raw message format (3)");
                }

                return deviceId;
            }
            catch (Exception ex)
            {
                throw new Exception("LoraSensorTTNMessageDecoder.DecodeDeviceIdWithPatternCheck: " + ex.Message);
            }
        }

        public static LoraSensorMessage Decode(LoraSensorRawMessage rawMsg,out LoraSensorConsts.DevSpec devSpec)
        {
            // A null raw message or null Data both throw ArgumentNullException; the arrival time
            // comes from the raw envelope, not from the JSON.
            if (rawMsg?.Data==null)
            {
                throw new ArgumentNullException(nameof(rawMsg.Data));
            }
            LoraSensorTTNRawMessage msg=JsonConvert.DeserializeObject<LoraSensorTTNRawMessage>(rawMsg.Data);
            return Decode(msg,rawMsg.ArrivalUtcDt,out devSpec);
        }

        public static LoraSensorMessage Decode(LoraSensorTTNRawMessage msg,DateTime arrivalUtcDt,out LoraSensorConsts.DevSpec devSpec)
        {
            // Payload decoding runs first, so a missing uplink_message or frm_payload fails there
            // as a null payload before any field below is read.
            LoraSensorMessage decMsg = LoraSensorDataDecoder.DecodeFromBase64(msg.uplink_message?.frm_payload,out devSpec);

            decMsg.SourceNetwork = LoraSensorRawMessage.SourceNetworkEnum.TTN;
            decMsg.Sn = DecodeCometSN(msg);
            decMsg.ArrivalUtcTime = arrivalUtcDt;
            decMsg.Data = msg.uplink_message.frm_payload;
            decMsg.FramePort = msg.uplink_message.f_port;
            decMsg.FrameCounter = msg.uplink_message.f_cnt;

            decMsg.DeviceId = msg.end_device_ids.device_id;
            decMsg.DevEui = msg.end_device_ids.dev_eui;
            decMsg.JoinEui = msg.end_device_ids.join_eui;
            decMsg.DevAddr = msg.end_device_ids.dev_addr;

            // At least one gateway record is required because the sample time below reads index 0.
            if (msg.uplink_message?.rx_metadata == null || msg.uplink_message.rx_metadata.Count == 0)
            {
                throw new Exception("msg.uplink_message.rx_metadata is null or empty");
            }

            // Keeps the total count of receiving gateways even though at most three are stored.
            decMsg.UpLnkMsgRxCount = msg.uplink_message.rx_metadata.Count;
            decMsg.UplnkMsgRxList = new List<UplinkMessageRxMetadata>();

            //get 3 records with best signal quality
            foreach (var item in msg.uplink_message.rx_metadata.OrderByDescending(x => x.snr).Take(3))
            {
                // Highest SNR comes first, so index 0 is the best-received gateway; fewer than
                // three records just yields fewer entries.
                UplinkMessageRxMetadata gwRec = new UplinkMessageRxMetadata()
                {
                    Time = item.time.UtcDateTime,
                    Rssi = (int)item.rssi,
                    Snr = item.snr,
                    ReceivedAt = item.received_at.UtcDateTime,
                    Latitude = item.location?.latitude,
                    Longitude = item.location?.longitude,
                    Altitude = (int?)item.location?.altitude
                };

                // For Packet Broker traffic, the gateway EUI and tenant come from the forwarder
                // fields instead of gateway_ids.
                if (item.packet_broker == null)
                {
                    gwRec.GatewayEui = item.gateway_ids.eui;
                }
                else
                {
                    gwRec.GatewayEui = item.packet_broker.forwarder_gateway_eui;
                    gwRec.ForwardedViaPacketbroker = true;
                    gwRec.PacketbrokerForwarderTenantId = item.packet_broker.forwarder_tenant_id;
                }

               decMsg.UplnkMsgRxList.Add(gwRec);
            }

            //get and store RTC time
            if (decMsg.UplnkMsgRxList[0].Time.IsStoreSafe())//gateway time - The timestamp is in UTC format and meets RFC3339 specification It looks like gateway has valid time
            {
                decMsg.Time = decMsg.UplnkMsgRxList[0].Time;
            }
            else
            {
                // Marks that the best gateway's own time was not used, even if a fallback is found
                // below.
                decMsg.TimeGWError = true;

                // Candidates are produced lazily in order: each stored gateway's time and then its
                // received_at in SNR order, and finally the uplink and message received_at from
                // TTN.
                IEnumerable<DateTime> GetCandidateTimes()
                {
                    foreach (UplinkMessageRxMetadata item in decMsg.UplnkMsgRxList)//gateway time
                    {
                        yield return item.Time;
                        yield return item.ReceivedAt;
                    }
                    yield return msg.uplink_message.received_at.UtcDateTime;//TTN time
                    yield return msg.received_at.UtcDateTime;//TTN time
                }

                // FirstOrDefault yields default(DateTime) when no candidate passes IsStoreSafe,
                // which the next check turns into an exception.
                decMsg.Time = GetCandidateTimes().Where(x => x.IsStoreSafe()).FirstOrDefault();
                if (decMsg.Time == default(DateTime))
                {
                    throw new Exception("LoraSensorTTNMessageDecoder.Decode: Unable to evalutate sample time.");
                }
            }

            decMsg.LoraBandwidth = msg.uplink_message.settings.data_rate.lora.bandwidth;
            decMsg.LoraSpreadFactor = msg.uplink_message.settings.data_rate.lora.spreading_factor;
            decMsg.LoraCodingRate = msg.uplink_message.settings.data_rate.lora.coding_rate;
            decMsg.LoraFrequency = msg.uplink_message.settings.frequency;

            return decMsg;
        }
    }
}
