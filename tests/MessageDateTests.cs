/*
 * Checks MessageDate by writing every supported value type into a body, serialising the head,
 * parsing it into a fresh instance and reading the body back. Also covers head validation of the
 * first and last byte, the digits-only string encoding and its decoder, and the MD5 helpers.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

public class MessageDateTests
{
    [Fact]
    public void BuildsMessageAndHeadAndReadsItBack()
    {
        MessageDate msg = new MessageDate();
        msg.InitMessageHead(1001, 7, 70000, 123456);
        // The body size adds up as 1 + 2 + 4 + 8 + 2 + 4 + 3 + 2 = 26, the MessageSize expected
        // after the head round trip.
        msg.WriteDate((byte)200);
        msg.WriteDate((short)-3);
        msg.WriteDate(-100000);
        msg.WriteDate(5000000000L);
        msg.WriteDate((ushort)65000);
        msg.WriteDate(4000000000u);
        msg.WriteDate("abc", 3);
        msg.WriteDate(new byte[] { 9, 8 });
        // Order is set by hand here and must come back through the head.
        msg.MessageOrder = 5;
        msg.EncryptMsg(msg);

        byte[] head = new byte[MessageDate.MessageHeadSize];
        Assert.True(msg.MessageHead2Byte(head));
        MessageDate back = new MessageDate();
        Assert.True(back.byte2MessageHead(head));
        Assert.Equal((ushort)1001, back.MessageCmd);
        Assert.Equal((ushort)7, back.MessageSCmd);
        Assert.Equal((ushort)5, back.MessageOrder);
        Assert.Equal((ushort)26, back.MessageSize);
        byte[] again = new byte[MessageDate.MessageHeadSize];
        back.MessageHead2Byte(again);
        Assert.Equal(head, again);   // uid, token and the check byte come back too
        // The head fits exactly at offset 5 of a buffer MessageHeadSize + 5 long and leaves the
        // first five bytes zero. At offset 6 it would overrun, so MessageHead2Byte returns false.
        byte[] larger = new byte[MessageDate.MessageHeadSize + 5];
        Assert.True(msg.MessageHead2Byte(larger, 5));
        Assert.Equal(new byte[5], larger.Take(5));
        Assert.Equal(head, larger.Skip(5));
        Assert.False(msg.MessageHead2Byte(larger, 6));

        // The reader gets the writer's body after EncryptMsg, and every value reads back as
        // written.
        back.MessageValue = msg.MessageValue;
        Assert.Equal(200, back.ReadByte());
        Assert.Equal(-3, back.ReadInt16());
        Assert.Equal(-100000, back.ReadInt32());
        Assert.Equal(5000000000L, back.ReadInt64());
        Assert.Equal(65000, back.ReadUInt16());
        Assert.Equal(4000000000u, back.ReadUInt32());
        Assert.Equal("abc", back.ReadString(3, Encoding.UTF8));
        string text = "";
        // Offset 21 is 1 + 2 + 4 + 8 + 2 + 4, the start of "abc", so that string is read a second
        // time.
        back.SetReadSize(21);
        Assert.Equal(3, back.ReadDate(ref text, 3));
        Assert.Equal("abc", text);
        byte[] tail = new byte[2];
        // The two-byte tail ends exactly at 26, so every read after this one is past MessageSize.
        Assert.Equal(2, back.ReadDate(ref tail));
        Assert.Equal(new byte[] { 9, 8 }, tail);

        // 读过 MessageSize: 0 / -1
        int value = 0;
        Assert.Equal(0, back.ReadInt32());
        Assert.Equal(-1, back.ReadSByte());
        Assert.Equal(-1, back.ReadDate(ref value));
        Assert.Equal("", back.ReadUTf8String(1));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(19)]
    public void RefusesHeadWithoutPadOrEndByte(int index)
    {
        // Indexes 0 and 19 are the first and last bytes of the head. Overwriting either with 0x07
        // must make byte2MessageHead reject the head.
        MessageDate msg = new MessageDate();
        msg.InitMessageHead(1, 1, 0, 0);
        byte[] head = new byte[MessageDate.MessageHeadSize];
        msg.MessageHead2Byte(head);
        head[index] = 0x07;

        Assert.False(new MessageDate().byte2MessageHead(head));
    }

    [Fact]
    public void EncryptedStringComesBackAndBadInputIsRefused()
    {
        // Each of 200 rounds encodes the same text and checks that the result is digits only and
        // decodes back to the input.
        for (int i = 0; i < 200; i++)
        {
            string encrypted = MessageDate.jalrevex_encrypt_str("Player_09z");
            Assert.Matches("^[0-9]+$", encrypted);
            Assert.Equal("Player_09z", MessageDate.jalrevex_Decodeencrypt_str(encrypted));
        }

        // Input with a space, and digit strings the decoder refuses, give an empty string.
        Assert.Equal("", MessageDate.jalrevex_encrypt_str("a b"));
        Assert.Equal("", MessageDate.jalrevex_Decodeencrypt_str("12ab"));
        Assert.Equal("", MessageDate.jalrevex_Decodeencrypt_str("0912"));
        Assert.Equal("", MessageDate.jalrevex_Decodeencrypt_str("1173"));
    }

    [Fact]
    public void HashesPasswordWithSalt()
    {
        // The first value is the standard MD5 of abc in lowercase hex. JalrevexPwdMd5 gives a
        // fixed 32-character hex string, the length the login body writes.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GameMath.getMd5Hash("abc"));
        Assert.Equal("f4969a9f1e38a226da47fa6dbca02fd0", MessageDate.JalrevexPwdMd5("secret"));
    }
}
