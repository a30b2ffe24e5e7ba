using System;
using System.Text;
namespace UsbLogger.Utils
{
    public static class BytesUtil
    {
        /// <summary>
        /// Two upper-case hex digits a byte, with no separator: 03 02 gives "0302".
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The inverse of ToHexString: two hex digits a byte.
        /// </summary>
        public static byte[] FromHexString(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// A new array of the length elements of source from start.
        /// </summary>
        public static T[] CloneRange<T>(T[] source, int start, int length)
        {
            var range = new T[length];
            Array.Copy(source, start, range, 0, length);
            return range;
        }
    }
}
