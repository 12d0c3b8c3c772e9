/*
 * Builds and parses one protocol message made of a 20-byte header and a body held in MessageValue.
 * InitMessageHead fills the header fields and allocates an empty body. The WriteDate overloads
 * then append values at offset MessageSize and grow it, so MessageSize is both the write cursor
 * and the body length, and MessageHead2Byte serialises the header into a send buffer. On receipt,
 * byte2MessageHead parses a header, and the Read methods then consume the body from ReadIndex,
 * refusing any read that would pass MessageSize. Static helpers also hash passwords and reversibly
 * scramble word strings into digit strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

public class MessageDate
{
    /// <summary>
    /// Sum of the header field widths as laid out on the wire: 1+1+2+2+2+2+4+4+1+1 = 20.
    /// </summary>
    private const int HeadSize = 20;  // 消息头大小
    private byte HeadPad;          // 消息头  0x08
    public ushort MessageCmd;  // 消息的命令    
    private byte MessageCheck;     //检查位  对错
    private byte MessageEnd;       //  消息结束字段  0x08
    private byte MessageFree;      // 类型  决定传输的类型
    public ushort MessageOrder;    //消息编号
    public ushort MessageSCmd;    //消息的子命令
    public ushort MessageSize;    //消息体的大小
    private int MessageToken;       //消息的token标记
    private int MessageUid;      //绑定source的uid
    public byte[] MessageValue;   //消息内容
    /// <summary>
    /// Each Read method advances this only after checking that the value ends at or before
    /// MessageSize.
    /// </summary>
    private ushort ReadIndex;     //读取Index

    public bool byte2MessageHead(byte[] data)
    {
        // An array shorter than 20 bytes makes an indexer or BitConverter throw, and the catch
        // turns that into false; fields assigned before the throw keep their new values.
        try
        {
            // Offsets: pad 0, type 1, size 2, order 4, command 6, subcommand 8, uid 10, token 14,
            // check 18, end 19; multi-byte fields are read with BitConverter in the machine's byte
            // order.
            HeadPad = data[0];
            MessageFree = data[1];
            MessageSize = BitConverter.ToUInt16(data, 2);
            MessageOrder = BitConverter.ToUInt16(data, 4);
            MessageCmd = BitConverter.ToUInt16(data, 6);
            MessageSCmd = BitConverter.ToUInt16(data, 8);
            MessageUid = BitConverter.ToInt32(data, 10);
            MessageToken = BitConverter.ToInt32(data, 14);
            MessageCheck = data[18];
            MessageEnd = data[19];

            if (!CheckMessageHead())
            {
                return false;
            }

            return true;
        }
        catch (Exception)
        {

        }

        return false;
    }

    /// <summary>
    /// Both marker bytes must equal 0x08, the value InitMessageHead writes; no other header field
    /// is looked at here.
    /// </summary>
    private bool CheckMessageHead()
    {
        if (HeadPad != 0x08)
        {
            return false;
        }

        if (MessageEnd != 0x08)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Accepts only non-empty strings of ASCII digits with at least one non-zero digit, so "0" and
    /// "" fail while "0105" passes.
    /// </summary>
    public static bool CheckString_isD(string str)
    {
        return Regex.IsMatch(str, "^[0-9]*[1-9][0-9]*$");
    }

    public static bool checkString_IsDC_(string str)
    {
        // In .NET, \w matches Unicode letters, digits and connector punctuation such as
        // underscore, and + requires at least one character.
        return Regex.IsMatch(str, "^\\w+$");

    }

    public void EncryptMsg(MessageDate msg)
    {
        // Starts from 23 and mixes in the low byte of several header fields; because & binds
        // tighter than |, this is ((23 | size | order) & (scmd | uid)) | token. The result is
        // written to msg's check byte, not this instance's.
        byte checkgp = 23;

        checkgp = (byte)((checkgp | (msg.MessageSize & 0xFF) | (msg.MessageOrder & 0xFF)) & ((msg.MessageSCmd & 0xFF) | (msg.MessageUid & 0xFF)) | (msg.MessageToken & 0xFF));

        msg.MessageCheck = checkgp;
    }

    public int GetReadSize()
    {
        return ReadIndex;
    }

    public int GetWriteSize()
    {
        return MessageSize;    //返回消息的总大小
    }

    public void InitMessageHead(ushort cmd, ushort scmd, int Uid, int Token)
    {
        // Without an explicit size the body buffer is 1024 bytes, which limits how much the
        // WriteDate overloads can append.
        InitMessageHead(cmd, scmd, 1024, Uid, Token);
    }
    public void InitMessageHead(ushort cmd, ushort scmd, int msgdataSize, int Uid, int Token)
    {
        HeadPad = 0x8;
        MessageFree = 0x0;

        MessageCmd = cmd;
        MessageSCmd = scmd;
        MessageUid = Uid;
        MessageToken = Token;

        MessageCheck = 0;
        MessageEnd = 0x08;
        // Resetting MessageSize to 0 makes the next WriteDate start at the first body byte, and
        // the size field then tracks the body length as values are appended.
        MessageSize = 0;

        MessageValue = new byte[msgdataSize];
    }


    /// <summary>
    /// Alphabet of 63 symbols: ten digits, 26 upper-case and 26 lower-case letters, and underscore.
    /// Both scrambling methods rotate it by the same index.
    /// </summary>
    private static string key = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_";
    /// <summary>
    /// Inverse of jalrevex_encrypt_str. Example: "1110" gives rotation 11, which puts 'B' at NewKey
    /// position 10. The halves "1" and "0" rebuild the pair 10, so the output is "B".
    /// </summary>
    public static string jalrevex_Decodeencrypt_str(string str)
    {
        if (!MessageDate.CheckString_isD(str))
        {
            return "";
        }

        // The first two digits give the rotation; values outside 11..60 return an empty string.
        int EncryptIndex = Convert.ToInt32(str.Substring(0, 2));
        if (EncryptIndex < 11 || EncryptIndex > 60)
        {
            return "";
        }

        // Ten '@' fillers push the rotated alphabet to positions 10..72, so every symbol index has
        // exactly two digits; NewKey is 73 characters long.
        string NewKey = "@@@@@@@@@@" + key.Substring(EncryptIndex, key.Length - EncryptIndex) + key.Substring(0, EncryptIndex);
        string Encrypt_str = str.Substring(2, str.Length - 2);

        string ci_str = "";

        // The encoder stored all first digits and then all second digits, so taking character ci
        // from each half rebuilds pair ci. A pair at or past 73 ends the call with an empty
        // string.
        for (int ci = 0; ci < Encrypt_str.Length / 2; ci++)
        {
            int CI_int = Convert.ToInt32(Encrypt_str.Substring(ci, 1) + Encrypt_str.Substring(ci + Encrypt_str.Length / 2, 1));
            if (CI_int >= NewKey.Length)
            {
                return "";
            }
            ci_str = ci_str + CI_int.ToString();
        }

        Encrypt_str = ci_str;
        string otherStr = "";
        for (int a = 0; a < Encrypt_str.Length; a += 2)
        {
            int cib = Convert.ToInt32(Encrypt_str.Substring(a, 2));
            otherStr += NewKey.Substring(cib, 1);
        }

        return otherStr;
    }

    public static string jalrevex_encrypt_str(string str)
    {
        if (!MessageDate.checkString_IsDC_(str))
        {
            return "";
        }

        // Next(11, 60) excludes 60, so the rotation is 11..59 and always prints as the two digits
        // the decoder reads back.
        int EncryptIndex = new System.Random().Next(11, 60);


        string NewKey = "@@@@@@@@@@" + key.Substring(EncryptIndex, key.Length - EncryptIndex) + key.Substring(0, EncryptIndex);

        string ci_str = "";
        for (int a = 0; a < str.Length; a++)
        {
            // Searching from position 10 skips the fillers and yields the symbol's two-digit
            // position; 'B' at rotation 11 gives 10.
            ci_str += NewKey.IndexOf(str.Substring(a, 1), 10).ToString();
        }

        string other_str = "";
        string me_str = "";
        // First digits of each pair go to other_str and second digits to me_str. The output is the
        // rotation followed by both halves, so "10" at rotation 11 becomes "1110".
        for (int a = 0; a < ci_str.Length; a += 2)
        {
            other_str += ci_str.Substring(a, 1);
            me_str += ci_str.Substring(a + 1, 1);
        }

        return EncryptIndex + other_str + me_str;
    }

    private static string pwdKey = "REPLACE_WITH_PASSWORD_SALT";
    public static string JalrevexPwdMd5(string pwd)
    {
        // Appends pwdKey to the password and returns the 32-character hex digest from
        // GameMath.getMd5Hash.
        return GameMath.getMd5Hash(pwd + pwdKey);
    }

    public static int MessageHeadSize
    {
        get { return HeadSize; }
    }

    public bool MessageHead2Byte(byte[] data)
    {
        return MessageHead2Byte(data, 0);
    }
    public bool MessageHead2Byte(byte[] data, int dataIndex)
    {
        // The header needs 20 bytes starting at dataIndex; a shorter buffer returns false with
        // nothing written.
        if (data.Length < dataIndex + HeadSize)
        {
            return false;
        }
        int i = dataIndex;

        data[i] = HeadPad;
        i++;
        data[i] = MessageFree;
        i++;
        // Fields are written in the same order and at the same offsets byte2MessageHead reads,
        // with integers least-significant byte first.
        GameMath.Ushort16ToBytes(MessageSize, data, i);
        i += 2;
        GameMath.Ushort16ToBytes(MessageOrder, data, i);
        i += 2;
        GameMath.Ushort16ToBytes(MessageCmd, data, i);
        i += 2;
        GameMath.Ushort16ToBytes(MessageSCmd, data, i);
        i += 2;
        GameMath.Int32ToBytes(MessageUid, data, i);
        i += 4;
        GameMath.Int32ToBytes(MessageToken, data, i);
        i += 4;
        data[i] = MessageCheck;
        i++;
        data[i] = MessageEnd;
        i++;
        return true;
    }

    public byte ReadByte()
    {
        int Uilen = Marshal.SizeOf(typeof(byte));
        // Readers return a default (0, -1 or an empty string) and leave ReadIndex unchanged when
        // the value would end past MessageSize.
        if (ReadIndex + Uilen <= MessageSize)
        {
            byte value = MessageValue[ReadIndex];
            ReadIndex += 0x01;
            return value;
        }
        return 0;
    }

    public int ReadDate(ref byte[] date)
    {
        // The array's current length sets how many bytes are copied; -1 means fewer than that
        // remain in the body.
        int iLength = date.Length;
        if (ReadIndex + iLength <= MessageSize)
        {
            Array.Copy(MessageValue, ReadIndex, date, 0, iLength);
            ReadIndex += (ushort)iLength;
            return iLength;
        }
        return -1;
    }
    public int ReadDate(ref byte date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = MessageValue[ReadIndex];
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }
    public int ReadDate(ref Int16 date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToInt16(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }
    public int ReadDate(ref Int32 date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToInt32(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }

    public int ReadDate(ref Int64 date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToInt64(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }

    public int ReadDate(ref ushort date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToUInt16(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }

    public int ReadDate(ref uint date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToUInt32(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }

    public int ReadDate(ref ulong date)
    {
        int Uilen = Marshal.SizeOf(date);
        if (ReadIndex + Uilen <= MessageSize)
        {
            date = BitConverter.ToUInt64(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return Uilen;
        }
        return -1;
    }

    public int ReadDate(ref string date, int len)
    {
        if (ReadIndex + len <= MessageSize)
        {
            date = Encoding.UTF8.GetString(MessageValue, ReadIndex, len);
            ReadIndex += (ushort)len;
            return len;
        }
        return -1;
    }

    public Int16 ReadInt16()
    {
        int Uilen = Marshal.SizeOf(typeof(Int16));
        if (ReadIndex + Uilen <= MessageSize)
        {
            Int16 value = BitConverter.ToInt16(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;
    }

    public Int32 ReadInt32()
    {
        int Uilen = Marshal.SizeOf(typeof(Int32));
        if (ReadIndex + Uilen <= MessageSize)
        {
            Int32 value = BitConverter.ToInt32(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;
    }

    public Int64 ReadInt64()
    {
        int Uilen = Marshal.SizeOf(typeof(Int64));
        if (ReadIndex + Uilen <= MessageSize)
        {
            Int64 value = BitConverter.ToInt64(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;

    }

    public SByte ReadSByte()
    {
        int Uilen = Marshal.SizeOf(typeof(SByte));
        if (ReadIndex + Uilen <= MessageSize)
        {
            SByte value = (SByte)MessageValue[ReadIndex];
            ReadIndex += 0x01;
            return value;
        }
        // A short body yields -1 here, where the unsigned and wider readers yield 0.
        return -1;
    }

    public string ReadString(Encoding enc)
    {
        // Decodes everything from ReadIndex to the end of the body and moves ReadIndex to
        // MessageSize; with nothing left it returns an empty string.
        if (ReadIndex <= MessageSize)
        {
            string msg = enc.GetString(MessageValue, ReadIndex, MessageSize - ReadIndex);
            ReadIndex = MessageSize;
            return msg;
        }

        return "";
    }

    public string ReadString(int len, Encoding enc)
    {
        if (ReadIndex + len <= MessageSize)
        {
            string value = enc.GetString(MessageValue, ReadIndex, len);
            ReadIndex += (ushort)len;
            return value;
        }
        return "";
    }

    public UInt16 ReadUInt16()
    {
        int Uilen = Marshal.SizeOf(typeof(UInt16));
        if (ReadIndex + Uilen <= MessageSize)
        {
            UInt16 value = BitConverter.ToUInt16(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;
    }

    public UInt32 ReadUInt32()
    {

        int Uilen = Marshal.SizeOf(typeof(UInt32));
        if (ReadIndex + Uilen <= MessageSize)
        {
            UInt32 value = BitConverter.ToUInt32(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;

    }

    public UInt64 ReadUInt64()
    {
        int Uilen = Marshal.SizeOf(typeof(UInt64));
        if (ReadIndex + Uilen <= MessageSize)
        {
            UInt64 value = BitConverter.ToUInt64(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;

    }

    public double ReadDouble()
    {
        int Uilen = Marshal.SizeOf(typeof(double));
        if (ReadIndex + Uilen <= MessageSize)
        {
            double value = BitConverter.ToDouble(MessageValue, ReadIndex);
            ReadIndex += (ushort)Uilen;
            return value;
        }
        return 0;
    }

    public string ReadUTf8String(int len)
    {
        if (ReadIndex + len <= MessageSize)
        {
            string value = Encoding.UTF8.GetString(MessageValue, ReadIndex, len);
            ReadIndex += (ushort)len;
            return value;
        }
        return "";
    }

    /// <summary>
    /// Positions past the body are clamped, so 30 on a 12-byte body sets ReadIndex to 12, and the
    /// new position is returned.
    /// </summary>
    public int SetReadSize(ushort index)
    {
        if (index > MessageSize)
        {
            index = MessageSize;
        }

        ReadIndex = index;
        return ReadIndex;
    }

    public int WriteDate(byte[] date)
    {
        int iLength = date.Length;
        // Appends at offset MessageSize; MessageValue must have room, as sized by InitMessageHead,
        // or CopyTo throws.
        date.CopyTo(MessageValue, MessageSize);
        MessageSize += (ushort)iLength;
        return MessageSize;
    }
    public int WriteDate(byte date)
    {
        int Uilen = Marshal.SizeOf(date);
        MessageValue[MessageSize] = date;
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }
    public int WriteDate(Int16 int16)
    {
        int Uilen = Marshal.SizeOf(int16);
        GameMath.Short16ToBytes(int16, MessageValue, MessageSize);
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }

    public int WriteDate(Int32 int32)
    {
        int Uilen = Marshal.SizeOf(int32);
        GameMath.Int32ToBytes(int32, MessageValue, MessageSize);
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }

    public int WriteDate(Int64 int64)
    {
        int Uilen = Marshal.SizeOf(int64);
        GameMath.LongToBytes(int64, MessageValue, MessageSize);
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }

    public int WriteDate(SByte date)
    {
        int Uilen = Marshal.SizeOf(date);
        MessageValue[MessageSize] = (byte)date;
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }
    public int WriteDate(UInt16 uint16)
    {
        int Uilen = Marshal.SizeOf(uint16);
        GameMath.Ushort16ToBytes(uint16, MessageValue, MessageSize);
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }

    public int WriteDate(UInt32 uint32)
    {
        int Uilen = Marshal.SizeOf(uint32);
        // Stores the unsigned value's bit pattern through the Int32 helper, which ReadUInt32
        // decodes back to the same value.
        GameMath.Int32ToBytes((Int32)uint32, MessageValue, MessageSize);
        MessageSize += (ushort)Uilen;
        return MessageSize;
    }

    public int WriteDate(string str, int len)
    {
        // MessageSize grows by len rather than by the number of bytes GetBytes produced, so the
        // next write starts len bytes after this one.
        Encoding.UTF8.GetBytes(str).CopyTo(MessageValue, MessageSize);
        MessageSize += (ushort)len;
        return MessageSize;
    }

    public int WriteDate(byte[] date, int bindex, int len)
    {
        // Copies len bytes starting at bindex; -1 is returned when that range runs past the end of
        // the source array.
        if (date.Length < bindex + len)
        {
            return -1;
        }
        Array.Copy(date, bindex, MessageValue, MessageSize, len);
        MessageSize += (ushort)len;
        return MessageSize;
    }
}
