/*
 * Writes 16- and 32-bit signed and unsigned integers into a caller's array at a given offset in
 * little-endian byte order, whatever the host's native order. Each method takes the value's bytes
 * from BitConverter, reverses them on big-endian hosts, then copies 2 or 4 bytes starting at
 * offset.
 */
using System;
using System.Linq;
using System.Text;

namespace TouchDesigner.Helper
{
    class DataConvert
    {
        public static void  WriteUInt32LitEndToByteArray(UInt32 value, Array buffer, int offset)
        {
            byte[] buff = BitConverter.GetBytes(value);
            // On either host 0x12345678 lands as 78 56 34 12; Array.Copy throws when fewer than
            // the needed bytes remain after offset.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff);
            }

            Array.Copy(buff, 0, buffer, offset, buff.Length);
        }

        public static void WriteInt32LitEndToByteArray(Int32 value, Array buffer, int offset)
        {
            byte[] buff = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff);
            }

            Array.Copy(buff, 0, buffer, offset, buff.Length);
        }


        public static void WriteInt16LitEndToByteArray(Int16 value, Array buffer, int offset)
        {
            byte[] buff = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff);
            }

            Array.Copy(buff, 0, buffer, offset, buff.Length);
        }

        public static void WriteUInt16LitEndToByteArray(UInt16 value, Array buffer, int offset)
        {
            byte[] buff = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff);
            }

            Array.Copy(buff, 0, buffer, offset, buff.Length);
        }
    }
}
