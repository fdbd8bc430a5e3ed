// Stand-in for the EvranixCommon device tables, which cannot be had here. The kinds below are
// this stand-in's own, a few that reach every branch of the Sigfox and LoRa decoders; channel
// numbers run 1 to 4.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvranixCommon.Consts
{
    public static class SigfoxConsts
    {
        public enum QuantityEnum { Temp, RelHum, Press, Bin, Cnt }

        public class ChannelSpec
        {
            public byte ChNum { get; set; }
            public QuantityEnum QuantityEnum { get; set; }
            /// <summary>
            /// The raw value is the value times Koef.
            /// </summary>
            public int Koef { get; set; }
            public bool IsAbsCounter { get; set; }
            public bool IsBin => QuantityEnum == QuantityEnum.Bin;
            public bool IsPress => QuantityEnum == QuantityEnum.Press;
        }

        public class DevSpec
        {
            public bool IsMsgUp2Type { get; set; }
            /// <summary>
            /// In channel order.
            /// </summary>
            public List<ChannelSpec> ChSpecs { get; } = new List<ChannelSpec>();

            public ChannelSpec GetChSpec(byte chNum)
            {
                return ChSpecs.FirstOrDefault(x => x.ChNum == chNum)
                    ?? throw new NotSupportedException($"Channel {chNum} is not in this kind.");
            }
        }

        private static readonly Dictionary<byte, DevSpec> DEV_SPECS = new Dictionary<byte, DevSpec>
        {
            // temperature
            [1] = new DevSpec { ChSpecs = { new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 } } },
            // temperature + humidity
            [2] = new DevSpec { ChSpecs = {
                new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 },
                new ChannelSpec { ChNum = 2, QuantityEnum = QuantityEnum.RelHum, Koef = 10 } } },
            // temperature + pressure + binary input
            [3] = new DevSpec { ChSpecs = {
                new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 },
                new ChannelSpec { ChNum = 2, QuantityEnum = QuantityEnum.Press, Koef = 10 },
                new ChannelSpec { ChNum = 3, QuantityEnum = QuantityEnum.Bin, Koef = 1 } } },
            // MsgUp 2 counters: 1 absolute, 2 relative, 3 temperature, 4 absolute
            [4] = new DevSpec { IsMsgUp2Type = true, ChSpecs = {
                new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Cnt, Koef = 1, IsAbsCounter = true },
                new ChannelSpec { ChNum = 2, QuantityEnum = QuantityEnum.Cnt, Koef = 1 },
                new ChannelSpec { ChNum = 3, QuantityEnum = QuantityEnum.Temp, Koef = 10 },
                new ChannelSpec { ChNum = 4, QuantityEnum = QuantityEnum.Cnt, Koef = 1, IsAbsCounter = true } } },
        };

        public static DevSpec GetDevSpec(byte kind)
        {
            if (!DEV_SPECS.TryGetValue(kind, out DevSpec devSpec))
                throw new NotSupportedException($"Unknown Sigfox kind: {kind}");
            return devSpec;
        }
    }

    public static class LoraSensorConsts
    {
        public enum QuantityEnum { Temp, RelHum, Press, Bin, Cnt }

        public class ChannelSpec
        {
            public byte ChNum { get; set; }
            public QuantityEnum QuantityEnum { get; set; }
            /// <summary>
            /// The raw value is the value times Koef.
            /// </summary>
            public int Koef { get; set; }
            public bool IsBin => QuantityEnum == QuantityEnum.Bin;
        }

        public class DevSpec
        {
            /// <summary>
            /// In channel order.
            /// </summary>
            public List<ChannelSpec> ChSpecs { get; } = new List<ChannelSpec>();
        }

        private static readonly Dictionary<byte, DevSpec> DEV_SPECS = new Dictionary<byte, DevSpec>
        {
            // temperature
            [1] = new DevSpec { ChSpecs = { new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 } } },
            // temperature + humidity
            [2] = new DevSpec { ChSpecs = {
                new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 },
                new ChannelSpec { ChNum = 2, QuantityEnum = QuantityEnum.RelHum, Koef = 10 } } },
            // temperature + pressure + binary input
            [3] = new DevSpec { ChSpecs = {
                new ChannelSpec { ChNum = 1, QuantityEnum = QuantityEnum.Temp, Koef = 10 },
                new ChannelSpec { ChNum = 2, QuantityEnum = QuantityEnum.Press, Koef = 10 },
                new ChannelSpec { ChNum = 3, QuantityEnum = QuantityEnum.Bin, Koef = 1 } } },
        };

        public static DevSpec GetDevSpec(byte kind)
        {
            if (!DEV_SPECS.TryGetValue(kind, out DevSpec devSpec))
                throw new NotSupportedException($"Unknown LoRa sensor kind: {kind}");
            return devSpec;
        }
    }
}
