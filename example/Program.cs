// clientSocket 的示例: 连接服务器, 发送一条类似登录的消息, 打印服务器的回答, 然后断开.
// 用法: dotnet run --project example -- <host> <port>
using System;
using System.Threading;

// Signalled by the DataArrivaled handler so the main thread can wait for one answer before
// disconnecting.
ManualResetEvent answered = new ManualResetEvent(false);

clientSocket client = new clientSocket(args[0], int.Parse(args[1]), 0);
client.ConnectFinish += (socket, connected) => Console.WriteLine("ConnectFinish: Connected=" + connected);
client.SocketError += (socket, error) => Console.WriteLine("SocketError: " + error);
client.SocketClose += (socket) => Console.WriteLine("SocketClose");
client.DataArrivaled2 += (socket, log) => Console.WriteLine("DataArrivaled2: " + log);
client.DataArrivaled += (socket, msg) =>
{
    Console.WriteLine("DataArrivaled: cmd=" + msg.MessageCmd + " scmd=" + msg.MessageSCmd + " order=" + msg.MessageOrder + " size=" + msg.MessageSize);
    // Reads the body back in the order the login message below writes it: a one-byte length, that
    // many characters of encrypted account, a 32-character password hash, then an Int32.
    string account = msg.ReadUTf8String(msg.ReadByte());
    Console.WriteLine("  account=" + MessageDate.jalrevex_Decodeencrypt_str(account) + " (" + account + ")");
    Console.WriteLine("  password md5=" + msg.ReadUTf8String(32));
    Console.WriteLine("  number=" + msg.ReadInt32());
    answered.Set();
};

client.SockConnect();

string encrypted = MessageDate.jalrevex_encrypt_str("player_01");
MessageDate login = new MessageDate();
login.InitMessageHead(1001, 1, 0, 0);
// The length prefix is a single byte, so the encrypted account must stay under 256 characters for
// the reader to find the fields after it.
login.WriteDate((byte)encrypted.Length);
login.WriteDate(encrypted, encrypted.Length);
login.WriteDate(MessageDate.JalrevexPwdMd5("secret"), 32);
login.WriteDate(20261211);
client.SendMessage(login);

// Waits at most five seconds for the handler's signal, then disconnects whether or not an answer
// came.
answered.WaitOne(5000);
client.DisConnect();
