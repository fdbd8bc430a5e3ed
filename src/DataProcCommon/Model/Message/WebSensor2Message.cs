/*
 * Message-level data shape. WebSensor2Message carries header numbers, serial and description
 * strings, configuration identifiers, a local IPv4 string, and sent and sample times, each paired
 * with an int time-zone field. Its channels are held as the abstract base type, so readers must
 * check each element's concrete subclass. WebSensor2UpsertOnlinePars is a separate three-field
 * holder.
 */
using System;
using System.Collections.Generic;

namespace DataProcCommon.Model.Message
{
    public class WebSensor2Message
    {
        public int JsonType { get; set; }
        public int JsonVersion { get; set; }
        public uint OrderId { get; set; }
        public int MsgType { get; set; }
        public int MsgCache { get; set; }
        public string Sn { get; set; }
        public string Desc { get; set; }
        public int Kind { get; set; }
        public int AStateReg { get; set; }
        public int AStateMask { get; set; }
        public int NConf { get; set; }
        public string ConfID { get; set; }
        public int Interval { get; set; }
        public DateTime TimeDeviceSent { get; set; }
        public int TimeDeviceSentTimeZone { get; set; }
        public DateTime TimeDeviceSample { get; set; }
        public int TimeDeviceSampleTimeZone { get; set; }
        public bool TimeDeviceIsValid { get; set; }
        public string LocalIPv4 { get; set; }
        /// <summary>
        /// Can mix analog and binary channels; it has no initializer, so it is null until assigned.
        /// </summary>
        public List<WebSensor2Channel> Channels { get; set; }
    }

    public class WebSensor2UpsertOnlinePars
    {
        public string CurCConfIdent { get; set; }
        /// <summary>
        /// Nullable, so "no state" stays distinct from a state of zero.
        /// </summary>
        public byte? InsCState { get; set; }
        public int InsCAttempt1 { get; set; }
    }
}
