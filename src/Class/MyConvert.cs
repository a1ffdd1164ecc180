/*
 * Reads zero-terminated ASCII fields and 16-bit values from byte buffers and packs 32-bit values
 * into four bytes.
 */
using System;
using System.Text;

namespace Client.Class.MyConvert
{
    /// <summary>
    /// 协议与固件文件中的数据转换, 多字节数值均为高字节在前。
    /// </summary>
    public class MyConvert
    {
        //从 start 开始到第一个 0 字节(或数组末尾)为止的 ASCII 字符串
        public string BytesToString_En(byte[] buf, int start)
        {
            int end = start;
            while ((end < buf.Length) && (buf[end] != 0))
            {
                end++;
            }
            // With no 0 byte the string runs to the array end; a start equal to the length gives
            // an empty string.
            return Encoding.ASCII.GetString(buf, start, end - start);
        }

        public UInt16 BytesToUint16(byte[] buf, int start)
        {
            // No bounds check: start must leave two bytes, e.g. 12 34 gives 0x1234.
            return (UInt16)(buf[start] << 8 | buf[start + 1]);
        }

        public byte[] UInt32ToBytes(UInt32 value)
        {
            return new byte[4] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
