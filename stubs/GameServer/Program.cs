// 游戏服务器的替身 (stand-in for the game's server): 不是真正的游戏服务器,
// 只在 127.0.0.1:<port> 监听, 把每个客户端发来的数据原样写回.
// 用法: dotnet run --project stubs/GameServer -- <port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine("GameServer stand-in listening on 127.0.0.1:" + args[0]);

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                await stream.CopyToAsync(stream);
            }
            catch (IOException)
            {
            }
        }
    });
}
