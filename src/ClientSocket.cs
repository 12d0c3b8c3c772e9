using System;
using System.Net;
using System.Net.Sockets;


/// <summary>
/// TCP client that frames the byte stream into MessageDate packets: raw reads go into MessageBuff
/// and whole messages go to DataArrivaled one at a time.
/// </summary>
public class clientSocket : TcpClient
{

    #region 定义事件
    public delegate void CloseHandle(clientSocket socket);
    public delegate void ConnectedHandle(clientSocket socket, bool Connected);
    public delegate void DataArrivaledHandle(clientSocket socket, MessageDate msg);
    /// <summary>
    /// Carries log text, not message data; it is raised after every successful read.
    /// </summary>
    public delegate void DataArrivaledHandle2(clientSocket socket, string log);
    public delegate void SocketErrorHandle(clientSocket socket, string Error);

    #endregion

    public string Address;
    private int Count = 0;
    private int DateArrivaCount;	//到达数据包计数
    private ushort MsgSendOrder;
    public int MyIndex;
    public NetworkStream NetStream;
    public int Port;
    public StateObject StateObj;
    public int totalBytesRead;
    public int totalBytesWrite;
    /// <summary>
    /// Holds received bytes until a whole message is present: 2048 * 1024 = 2,097,152 slots, one of
    /// which always stays empty.
    /// </summary>
    private cirularqueue MessageBuff = new cirularqueue(StateObject.BUFFER_SIZE * 1024);

    #region 响应连接事件
    public event ConnectedHandle ConnectFinish;
    public event DataArrivaledHandle DataArrivaled;
    public event DataArrivaledHandle2 DataArrivaled2;
    public event CloseHandle SocketClose;
    public event SocketErrorHandle SocketError;
    #endregion

    public clientSocket(string address, int port, int Index)
    {
        Address = address;
        Port = port;
        this.MyIndex = Index;

        // SendTimeout is in milliseconds, so a blocking Write that cannot finish within 60 ms
        // throws. These options are set before connecting.
        this.SendTimeout = 60;
        this.SendBufferSize = 2048;
        this.ReceiveBufferSize = 5120;
        this.NoDelay = true;
    }

    public void AsyncRead(clientSocket client)
    {
        try
        {
            // A fresh state per call; read_callback reuses it for every later read on this
            // connection.
            StateObj = new StateObject();
            StateObject state = StateObj;
            state.workSocket = this;

            NetworkStream stream = this.GetStream();

            if (stream.CanRead)
            {
                try
                {
                    stream.BeginRead(state.buffer, 0, StateObject.BUFFER_SIZE, new AsyncCallback(read_callback), state);

                }
                catch (SocketException ex)
                {
                    onSocketError(this, ex.Message + "  SocketErrorCode=" + ex.SocketErrorCode + "   NativeErrorCode" + ex.NativeErrorCode + "  ErrorCode" + ex.ErrorCode);

                }
            }
            else
            {
                onSocketError(this, "stream.CanRead is false ");
            }
        }
        catch (SocketException ex)
        {
            onSocketError(this, ex.Message + "  SocketErrorCode=" + ex.SocketErrorCode + "   NativeErrorCode" + ex.NativeErrorCode + "  ErrorCode" + ex.ErrorCode);
        }
    }

    public void DisConnect()
    {
        if (NetStream != null)
        {
            NetStream.Close();
            NetStream.Dispose();
            NetStream = null;
        }

        // Handlers run after the stream is closed but before Close and Dispose, so the client
        // object is not yet disposed while they run.
        this.onClose(this);

        this.Close();
        this.Dispose(true);

        // Clearing workSocket, together with NetStream = null above, makes a read_callback still
        // in flight return without touching the stream.
        if (StateObj != null)
        {
            StateObj.workSocket = null;
            StateObj = null;
        }
    }


    private void onClose(clientSocket socket)
    {
        if (SocketClose != null)
        {
            SocketClose(socket);
        }
    }

    private void onConnected(clientSocket socket)
    {
        if (ConnectFinish != null)
        {
            ConnectFinish(socket, this.Connected);
        }
    }

    private void onDataArr(clientSocket socket, MessageDate msg)
    {
        if (DataArrivaled != null)
        {
            DataArrivaled(socket, msg);
        }
    }

    private void onLog(clientSocket socket, string log)
    {
        if (DataArrivaled2 != null)
        {
            DataArrivaled2(socket, log);
        }
    }

    private void onSocketError(clientSocket socket, string Error)
    {
        if (SocketError != null)
        {
            SocketError(socket, Error);

        }
    }

    public MessageDate pre_Decode()
    {
        MessageDate msg = new MessageDate();

        byte[] head1 = new byte[MessageDate.MessageHeadSize];

        // Peek only: nothing is consumed until the full body has arrived, so a partial message
        // stays queued for the next read. With MessageSize 100, 120 bytes must be queued.
        if (MessageBuff.PreGetQueueDate(head1, MessageDate.MessageHeadSize))
        {
            if (msg.byte2MessageHead(head1))
            {
                if ((MessageBuff.GetUseDateNum()) >= (msg.MessageSize + MessageDate.MessageHeadSize))
                {
                    //	首先  吧头抛掉
                    MessageBuff.GetQueueDate(head1, MessageDate.MessageHeadSize);

                    //   取MessageSize
                    msg.MessageValue = new byte[msg.MessageSize];
                    MessageBuff.GetQueueDate(msg.MessageValue, msg.MessageSize);


                    return msg;
                }
            }
        }
        // Null means fewer than 20 bytes are queued, the header markers are not 0x08, or the body
        // is incomplete.
        return null;
    }


    private void read_callback(IAsyncResult ar)
    {
        StateObject state = (StateObject)ar.AsyncState;
        NetworkStream stream = NetStream;

        // Either one is null once DisConnect has run; the callback then ends without calling
        // EndRead.
        if (state.workSocket == null || stream == null)
        {
            return;
        }

        try
        {
            int readLen = stream.EndRead(ar);

            if (readLen > 0)
            {
                state.totalBytesRead += readLen;

                DateArrivaCount++;   //添加读取计数

                MessageBuff.Add2Queue(state.buffer, 0, readLen);
                onLog(this, "DateArrivaCount=" + DateArrivaCount + " read=" + readLen);

                MessageDate msg;
                // Drains every complete message now queued. With no DataArrivaled subscriber
                // nothing is decoded and the bytes stay in MessageBuff.
                while (DataArrivaled != null && (msg = pre_Decode()) != null)
                {
                    onDataArr(this, msg);
                }

                //开始下次异步
                stream.BeginRead(state.buffer, 0, StateObject.BUFFER_SIZE, new AsyncCallback(read_callback), state);
            }
            else
            {
                // A zero-length read means the peer closed the connection.
                onSocketError(this, "connect is disconnect read=" + readLen);
                DisConnect();
            }
        }

        catch (SocketException ex)
        {
            // Reported only: there is no DisConnect and no new BeginRead, so reading stops on this
            // connection.
            onSocketError(this, ex.Message + "  SocketErrorCode=" + ex.SocketErrorCode + "   NativeErrorCode" + ex.NativeErrorCode + "  ErrorCode" + ex.ErrorCode);
        }
        catch (System.IO.IOException ex)
        {
            onSocketError(this, ex.Message);
            DisConnect();
        }
        catch (InvalidOperationException)
        {
            // DisConnect 关闭了流, 挂起的读取在此结束 (含 ObjectDisposedException)
        }
    }

    private int SendDate(byte[] c)
    {
        // StateObj is created by AsyncRead, so this needs a connect that succeeded.
        StateObj.totalBytesWrite += c.Length;

        NetStream.Write(c, 0, c.Length);
        return 0;
    }
    public void SendMessage(MessageDate msg)
    {
        // This limit matches the 1024-byte body that InitMessageHead allocates by default.
        if (msg.MessageSize > 1024)
        {
            onSocketError(this, " the messageSize is to big  [1024]");
            return;
        }

        // Order numbers run 0..29999 and then wrap to 0; the counter advances even when nothing is
        // sent below.
        msg.MessageOrder = MsgSendOrder;
        MsgSendOrder++;
        if (MsgSendOrder == 30000)
        {
            MsgSendOrder = 0;
        }

        // Must run before MessageHead2Byte so the check byte is in the serialized header.
        msg.EncryptMsg(msg);    //加密检测头

        // A 100-byte body gives a 120-byte frame.
        byte[] buff = new byte[MessageDate.MessageHeadSize + msg.MessageSize];// 临时缓冲区域
        if (Connected)
        {

            msg.MessageHead2Byte(buff);

            Array.Copy(msg.MessageValue, 0, buff, MessageDate.MessageHeadSize, msg.MessageSize);

            this.SendDate(buff);
        }
    }

    public void SockConnect()
    {
        try
        {
            IPAddress ip = null;
            try
            {
                // A literal IP is used directly; anything else goes to Connect(string, int), which
                // resolves it as a host name.
                ip = IPAddress.Parse(Address);
            }
            catch (Exception) { }
            // Each connection starts numbering from 0.
            MsgSendOrder = 0;

            if (ip != null)
            {
                this.Connect(ip, Port);
            }
            else
            {
                this.Connect(Address, Port);
            }

            if (this.Connected)
            {
                NetStream = this.GetStream();
                AsyncRead(this);
            }

        }
        catch (SocketException ex)
        {
            onSocketError(this, ex.Message);
        }
        // Raised both on success and after a caught SocketException; handlers tell the two apart
        // by the Connected flag.
        onConnected(this);
    }
}
