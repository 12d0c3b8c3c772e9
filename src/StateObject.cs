/*
 * Per-connection receive state: a BUFFER_SIZE byte buffer, read and write byte counters and the
 * associated clientSocket.
 */
using System.Net.Sockets;

public class StateObject
{
    // Size of receive buffer.
    public static int BUFFER_SIZE = 2048;
    // Receive buffer.

    public byte[] buffer = new byte[BUFFER_SIZE];
    public int totalBytesRead;
    public int totalBytesWrite;
    public clientSocket workSocket = null;

    public StateObject()
    {

    }
}
