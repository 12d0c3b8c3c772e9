/*
 * Provides static helpers that turn a string into a lowercase hexadecimal MD5 digest and write
 * integers into a byte array least-significant byte first. Each short overload forwards to its
 * indexed form with start index 0. The indexed forms take the width from Marshal.SizeOf of the
 * value. They return false, writing nothing, when the whole array is shorter than that width, and
 * otherwise store one byte per step while advancing the index.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class GameMath
{
    public static string getMd5Hash(string input)
    {
        //创建一个MD5     
        MD5 md5Hash = MD5.Create();
        //将输入字符串转换为字节数组并计算哈希数据  
        byte[] data = md5Hash.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
        //创建一个 Stringbuilder 来收集字节并创建字符串  
        StringBuilder sBuilder = new StringBuilder();
        //循环遍历每个字节的哈希数据并格式化为十六进制字符串  
        for (int i = 0; i < data.Length; i++)
        {
            // x2 gives two lowercase hex digits per byte, so the 16-byte digest becomes a
            // 32-character string.
            sBuilder.Append(data[i].ToString("x2"));
        }
        //返回十六进制字符串  
        return sBuilder.ToString();

    }

    public static bool Int32ToBytes(int value, byte[] data)
    {
        return Int32ToBytes(value, data, 0);
    }
    public static bool Int32ToBytes(int value, byte[] data, int dataIndex)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(value);
        if (data.Length < size)
        {
            return false;
        }

        for (int i = 0; i < size; i++)
        {
            // Byte i takes bits 8i to 8i+7, so 0x01020304 is stored as 04, 03, 02, 01.
            data[dataIndex++] = (byte)((value >> i * 8) & 0xff);
        }
        return true;
    }

    public static bool LongToBytes(long value, byte[] data)
    {
        return LongToBytes(value, data, 0);
    }
    public static bool LongToBytes(long value, byte[] data, int dataIndex)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(value);
        if (data.Length < size)
        {
            return false;
        }

        for (int i = 0; i < size; i++)
        {
            data[dataIndex++] = (byte)((value >> i * 8) & 0xff);
        }
        return true;
    }

    public static bool Short16ToBytes(Int16 value, byte[] data)
    {
        return Short16ToBytes(value, data, 0);
    }
    public static bool Short16ToBytes(Int16 value, byte[] data, int dataIndex)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(value);
        if (data.Length < size)
        {
            return false;
        }

        for (int i = 0; i < size; i++)
        {
            data[dataIndex++] = (byte)((value >> i * 8) & 0xff);
        }
        return true;
    }
    public static bool UInt32ToBytes(UInt32 value, byte[] data)
    {
        // The cast keeps the bit pattern, so 0xFFFFFFFF becomes -1 and still writes FF FF FF FF.
        return Int32ToBytes((Int32)value, data, 0);
    }

    public static bool Ushort16ToBytes(ushort value, byte[] data)
    {
        return Ushort16ToBytes(value, data, 0);
    }
    public static bool Ushort16ToBytes(ushort value, byte[] data, int dataIndex)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(value);
        if (data.Length < size)
        {
            return false;
        }

        for (int i = 0; i < size; i++)
        {
            data[dataIndex++] = (byte)((value >> i * 8) & 0xff);
        }
        return true;
    }
}
