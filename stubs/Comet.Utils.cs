// Stand-in for the Comet.Utils helper library, which cannot be had here: only the members that
// the decoders call, written from their callers.
using System;
using System.Text.RegularExpressions;

namespace Comet.Utils.ConvertUtils
{
    public static class Hexa
    {
        /// <summary>
        /// Hex pairs to bytes, either case. With check set, anything but whole pairs of hex digits
        /// throws FormatException; without it the caller has checked the text already.
        /// </summary>
        public static byte[] StringToByteArray(string hex, bool check)
        {
            if (check && (hex.Length % 2 != 0 || !Regex.IsMatch(hex, "^[0-9a-fA-F]*$")))
                throw new FormatException("Not a string of hex pairs: " + hex);
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// The bytes of the hex text as one big-endian number, so "00000E10" gives 3600.
        /// </summary>
        public static uint StringToUintBigEndian(string hex, bool check)
        {
            uint value = 0;
            foreach (byte b in StringToByteArray(hex, check))
                value = (value << 8) | b;
            return value;
        }

        /// <summary>
        /// Upper-case hex pairs with no separators.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Always 8 upper-case digits, big-endian.
        /// </summary>
        public static string UIntToString(uint value)
        {
            return value.ToString("X8");
        }
    }

    public static class Numerics
    {
        /// <summary>
        /// 4 bytes in machine order to a float, returning true. The device's error marker, hex text
        /// "EE0081FF" read back reversed as FF 81 00 EE, returns false with the error code (EE) in
        /// error and value 0.
        /// </summary>
        public static bool BytesToFloat(this byte[] bytes, out float value, out byte error)
        {
            if (bytes[0] == 0xFF && bytes[1] == 0x81 && bytes[2] == 0x00)
            {
                value = 0;
                error = bytes[3];
                return false;
            }
            value = BitConverter.ToSingle(bytes, 0);
            error = 0;
            return true;
        }

        /// <summary>
        /// Bit 0 is the least significant one.
        /// </summary>
        public static bool GetBit(this ushort value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }
    }
}
