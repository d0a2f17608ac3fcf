/*
 * Static helpers that convert between integers and big-endian byte sequences of 1 to 4 bytes at a
 * given offset, decode NUL-terminated ASCII and format bytes as hexadecimal text. The multi-byte
 * readers and writers first check that the array is non-null and long enough and throw
 * SystemException otherwise. Each WriteN puts the most significant byte first, so ReadN at the
 * same offset returns the written value. The signed readers reuse the unsigned ones and subtract
 * the range size when the top bit is set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AiryRemocon.Models
{
    /// <summary>
    /// Convert "int"/"byte[]"
    /// </summary>
    public class BitConv
    {
        /// <summary>
        /// byte -> signed byte
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int ReadS8(byte[] data, int offset = 0)
        {
            // The index is not checked here, so a null array or an offset past the end throws from
            // the array access itself. Values 128..255 map to -128..-1, e.g. 0xFE gives 254 - 256
            // = -2.
            int val = data[offset];
            if (128 <= val)
            {
                return val - 256;
            }
            return val;
        }
        public static bool IsValidU8(int u8)
        {
            // Accepts 0 to 253; 254 and above return false.
            return (u8 < 254);
        }
        public static bool IsValidS8(int s8)
        {
            // Both bounds are exclusive, so only -127 to 126 pass; -128 and 127 return false.
            return ((-128 < s8) && (s8 < 127));
        }

        /// <summary>
        /// byte[2] -> unsigned short
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static UInt16 Read16(byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 2)
            {
                throw new SystemException("invalid data");
            }
            // The first byte is the high one: bytes 0x12 0x34 give 0x1234 = 4660.
            return (UInt16)((data[offset] << 8) + (data[offset + 1]));
        }
        public static Int16 ReadS16(byte[] data, int offset = 0)
        {
            int val = Read16(data, offset);
            // Example: 0xFFFE is 65534, which is at or above 0x8000, so the result is 65534 -
            // 65536 = -2.
            return (Int16)(val < 0x8000 ? val : val - 0x10000);
        }

        /// <summary>
        /// byte[3] -> unsigned int
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static UInt32 Read24(byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 3)
            {
                throw new SystemException("invalid data");
            }
            // Three bytes, high to low, e.g. 0x01 0x02 0x03 give 0x010203 = 66051.
            return ((UInt32)data[offset] << 16) + ((UInt32)data[offset + 1] << 8) + data[offset + 2];
        }

        public static UInt32 Read32(byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 4)
            {
                throw new SystemException("invalid data");
            }
            return ((UInt32)data[offset] << 24) + ((UInt32)data[offset + 1] << 16) + ((UInt32)data[offset + 2] << 8) + data[offset + 3];
        }
        public static Int32 ReadS32(byte[] data, int offset = 0)
        {
            long val = Read32(data, offset);
            // The value is widened to long so that subtracting 2^32 cannot overflow; 0xFFFFFFFF
            // gives 4294967295 - 4294967296 = -1.
            return (Int32)(val < 0x80000000 ? val : val - 0x100000000);
        }
        public static string ReadAscii(byte[] data, int offset = 0, int size = 0)
        {
            // With offset 0 and size 0 the whole array is decoded.
            if ((0 != offset) || (0 < size))
            {
                // A positive size copies exactly that many bytes from offset; otherwise everything
                // from offset to the end is taken. Array.Copy throws if the range runs past the
                // array.
                int len = 0 < size ? size : (data.Length - offset);
                byte[] dump = new byte[len];
                Array.Copy(data, offset, dump, 0, len);
                data = dump;
            }

            // ASCII decoding turns any byte above 0x7F into '?'.
            string s = System.Text.Encoding.ASCII.GetString(data);
            int nul = s.IndexOf('\0');
            // Cuts at the first NUL; a NUL at index 0 gives an empty string.
            if (0 <= nul)
            {
                s = s.Substring(0, nul);
            }
            return s;
        }

        /// <summary>
        /// unsigned short -> byte[2]
        /// </summary>
        /// <param name="val"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        public static void Write16(UInt16 val, byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 2)
            {
                throw new SystemException("invalid data");
            }
            // Most significant byte first, the layout Read16 expects.
            data[offset] = (byte)(val >> 8);
            data[offset + 1] = (byte)(val);
        }

        /// <summary>
        /// unsigned int -> byte[3]
        /// </summary>
        /// <param name="val"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        public static void Write24(UInt32 val, byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 3)
            {
                throw new SystemException("invalid data");
            }
            // Only the low 24 bits of val are stored; higher bits are dropped.
            data[offset] = (byte)((val >> 16) & 0xff);
            data[offset + 1] = (byte)((val >> 8) & 0xff);
            data[offset + 2] = (byte)(val & 0xff);
        }

        public static void Write32(UInt32 val, byte[] data, int offset = 0)
        {
            if (data == null || data.Length < offset + 4)
            {
                throw new SystemException("invalid data");
            }
            data[offset] = (byte)((val >> 24) & 0xff);
            data[offset + 1] = (byte)((val >> 16) & 0xff);
            data[offset + 2] = (byte)((val >> 8) & 0xff);
            data[offset + 3] = (byte)(val & 0xff);
        }

        public static string Dump(byte[] data, int start = 0, int size = 0, string separator = "")
        {
            List<string> list = new List<string>();
            // A size of 0 dumps from start to the end of the array; otherwise size bytes are
            // dumped from start.
            for (int i = start; i < (0 < size ? start + size : data.Length); i++)
            {
                // The separator goes before every byte except the first, so {0x0A, 0xFF} with " "
                // yields "0A FF".
                list.Add((i <= start ? "" : separator) + data[i].ToString("X2"));
            }
            return string.Join("", list);
        }
    }
}
