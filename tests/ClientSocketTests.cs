/*
 * Drives clientSocket against an in-process TcpListener on a free loopback port and records
 * ConnectFinish, SocketError and SocketClose as strings in one queue, so each test can assert
 * their exact order. Tests act as the peer through the accepted connection, either writing frames
 * built by Frame, reading what the client sent, or closing the connection to provoke errors.
 * Asynchronous arrival is awaited with SpinUntil and five-second limits.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class ClientSocketTests
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and Client reads the real one from LocalEndpoint
    /// after Start.
    /// </summary>
    private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    private ConcurrentQueue<string> events = new ConcurrentQueue<string>();

    private clientSocket Client()
    {
        listener.Start();
        clientSocket client = new clientSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 0);
        client.ConnectFinish += (socket, connected) => events.Enqueue("ConnectFinish " + connected);
        client.SocketError += (socket, error) => events.Enqueue("SocketError " + error);
        client.SocketClose += (socket) => events.Enqueue("SocketClose");
        return client;
    }

    // 对端 (服务器) 发出的一条消息: 头 + Int32 消息体
    private static byte[] Frame(ushort cmd, int number)
    {
        // A frame is a head of MessageHeadSize bytes followed by the body. With a four-byte Int32
        // body it is 24 bytes long, as the wire offsets in the tests bear out.
        MessageDate msg = new MessageDate();
        msg.InitMessageHead(cmd, 0, 0, 0);
        msg.WriteDate(number);
        byte[] buff = new byte[MessageDate.MessageHeadSize + msg.MessageSize];
        msg.MessageHead2Byte(buff);
        Array.Copy(msg.MessageValue, 0, buff, MessageDate.MessageHeadSize, msg.MessageSize);
        return buff;
    }

    [Fact]
    public void ConnectFinishReportsConnectedOrRefused()
    {
        clientSocket client = Client();
        client.SockConnect();
        client.DisConnect();

        // Client starts the listener again, so it is stopped before this connect to get a refusal.
        clientSocket refused = Client();
        listener.Stop();
        refused.SockConnect();

        // These checks run without waiting, so they rely on the events being raised before
        // SockConnect and DisConnect return. The refused connect reports SocketError before
        // ConnectFinish False.
        Assert.Equal(new[] { "ConnectFinish True", "SocketClose" }, events.Take(2));
        Assert.StartsWith("SocketError ", events.ElementAt(2));
        Assert.Equal("ConnectFinish False", events.ElementAt(3));
    }

    [Fact]
    public void SendsFramedMessageAndDecodesAnswerOnceWhole()
    {
        clientSocket client = Client();
        client.SockConnect();
        using TcpClient peer = listener.AcceptTcpClient();
        NetworkStream stream = peer.GetStream();

        MessageDate big = new MessageDate();
        // A 1025-byte body is one byte over the 1024 limit named in the expected error.
        big.InitMessageHead(1, 1, 2000, 0, 0);
        big.WriteDate(new byte[1025]);
        client.SendMessage(big);
        // The oversized message only raises SocketError and no SocketClose follows. The wire read
        // below starts with the next message, so nothing of the oversized one was sent.
        Assert.Equal(new[] { "ConnectFinish True", "SocketError  the messageSize is to big  [1024]" }, events);

        MessageDate msg = new MessageDate();
        msg.InitMessageHead(1001, 2, 0, 0);
        msg.WriteDate(77);
        client.SendMessage(msg);
        // The same object sent twice goes out as two frames, and the order field at head offset 4
        // reads 0, then 1.
        client.SendMessage(msg);
        // Two 24-byte frames. Head bytes 6 and 7 carry cmd 1001 little-endian (0xE9, 0x03), byte 8
        // carries scmd 2, and the Int32 body starts at offset 20.
        byte[] wire = new byte[48];
        stream.ReadExactly(wire);
        Assert.Equal(new byte[] { 8, 0, 4, 0, 0, 0, 0xE9, 0x03, 2, 0 }, wire.Take(10));
        Assert.Equal(77, BitConverter.ToInt32(wire, 20));
        Assert.Equal(1, BitConverter.ToUInt16(wire, 24 + 4));   // 第二条的消息编号

        byte[] answer = Frame(1002, 42);
        // Only 22 of the 24 bytes are written, so the body is incomplete and pre_Decode must
        // return null until the last two bytes arrive.
        stream.Write(answer, 0, 22);
        Thread.Sleep(200);
        Assert.Null(client.pre_Decode());
        stream.Write(answer, 22, answer.Length - 22);
        MessageDate got = null;
        // pre_Decode is polled because the bytes reach the client asynchronously.
        Assert.True(SpinWait.SpinUntil(() => (got = client.pre_Decode()) != null, 5000));
        Assert.Equal(1002, got.MessageCmd);
        Assert.Equal(42, got.ReadInt32());
        client.DisConnect();
    }

    [Fact]
    public void DataArrivaledDeliversEveryMessageOfOneReadInOrder()
    {
        clientSocket client = Client();
        ConcurrentQueue<int> numbers = new ConcurrentQueue<int>();
        // Each handler call reads the message's Int32 body, so the queue holds the order of
        // delivery.
        client.DataArrivaled += (socket, msg) => numbers.Enqueue(msg.ReadInt32());
        client.DataArrivaled2 += (socket, log) => events.Enqueue(log);
        client.SockConnect();
        using TcpClient peer = listener.AcceptTcpClient();

        // Three 24-byte frames are sent in one write.
        peer.GetStream().Write(Frame(1, 1).Concat(Frame(1, 2)).Concat(Frame(1, 3)).ToArray());

        Assert.True(SpinWait.SpinUntil(() => numbers.Count == 3, 5000));
        Assert.Equal(new[] { 1, 2, 3 }, numbers);
        // Element 0 is ConnectFinish True, so element 1 is the first DataArrivaled2 log, which is
        // expected to report a count of 1.
        Assert.StartsWith("DateArrivaCount=1 read=", events.ElementAt(1));
        client.DisConnect();
    }

    [Fact]
    public void DisConnectClosesOnceAndTheProcessGoesOn()
    {
        clientSocket client = Client();
        client.SockConnect();
        using TcpClient peer = listener.AcceptTcpClient();
        peer.GetStream().Write(Frame(1, 1));
        // Waiting for a decoded message means the client has read data before it is disconnected.
        Assert.True(SpinWait.SpinUntil(() => client.pre_Decode() != null, 5000));

        client.DisConnect();
        Thread.Sleep(300);   // 挂起的读取在此期间结束

        // There are exactly two events: the read that ends after DisConnect raises neither
        // SocketError nor a second SocketClose.
        Assert.Equal(new[] { "ConnectFinish True", "SocketClose" }, events);
    }

    [Fact]
    public void ServerCloseRaisesSocketErrorThenSocketClose()
    {
        clientSocket client = Client();
        client.SockConnect();
        // A normal close makes the client's read return 0 bytes, which it reports as SocketError
        // with read=0 before SocketClose.
        listener.AcceptTcpClient().Close();

        Assert.True(SpinWait.SpinUntil(() => events.Count == 3, 5000));
        Assert.Equal(new[] { "ConnectFinish True", "SocketError connect is disconnect read=0", "SocketClose" }, events);
    }

    [Fact]
    public void ServerResetRaisesSocketErrorThenSocketClose()
    {
        clientSocket client = Client();
        client.SockConnect();
        Socket peer = listener.AcceptSocket();
        peer.Close(0);   // RST: EndRead 抛出 IOException

        // The error text comes from the exception, so only its prefix is checked.
        Assert.True(SpinWait.SpinUntil(() => events.Count == 3, 5000));
        Assert.StartsWith("SocketError ", events.ElementAt(1));
        Assert.Equal("SocketClose", events.ElementAt(2));
    }
}
