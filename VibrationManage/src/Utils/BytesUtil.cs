/*
 * Converts between byte arrays and upper-case hex text, and copies a slice out of an array.
 */
using System;
using System.Text;

namespace VibrationManage.Utils
{
    public static class BytesUtil
    {
        /// <summary>
        /// Upper case, no separators: "0A01".
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static byte[] FromHexString(string hex)
        {
            // An odd length drops the last character: "0A1" gives a single byte, 0x0A. A character
            // that is not a hex digit makes Convert.ToByte throw FormatException.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static byte[] CloneRange(byte[] bytes, int start, int count)
        {
            byte[] range = new byte[count];
            // Array.Copy throws when start + count runs past the end of bytes.
            Array.Copy(bytes, start, range, 0, count);
            return range;
        }
    }
}
