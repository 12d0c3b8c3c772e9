/// <summary>
/// Fixed-size byte ring buffer: Add2Queue writes at rear and the Get methods read from front, with
/// both indices wrapping modulo MaxSize. One slot always stays empty, so front == rear means empty
/// and rear+1 == front means full, giving a usable capacity of MaxSize - 1. GetQueueDate removes
/// bytes, while PreGetQueueDate copies them without moving front, so a caller can inspect data
/// before consuming it.
/// </summary>
public class cirularqueue
{
    public byte[] Data;
    public int front;
    public int MaxSize;
    public int rear;

    public cirularqueue(int size)
    {
        this.MaxSize = size;
        this.Data = new byte[this.MaxSize];
        this.front = 0;
        this.rear = 0;
    }

    public int Add2Queue(byte[] rdate, int offset, int size)
    {
        // Stops at the first byte that does not fit and returns how many were stored; bytes after
        // that point are not stored.
        int num = 0;
        for (int i = 0; i < size; i++)
        {
            if (!this.Enque(rdate[i + offset]))
            {
                return num;
            }
            num++;
        }
        return num;
    }

    private bool Enque(byte x)
    {
        if (this.IsFull())
        {
            return false;
        }
        this.Data[this.rear] = x;
        this.rear = (this.rear + 1) % this.MaxSize;
        return true;
    }

    public int GetFreeDateNum()
    {
        if (this.IsFull())
        {
            return 0;
        }
        if (this.IsEmpty())
        {
            return this.MaxSize - 1;
        }
        // With MaxSize 8, front 2 and rear 5 hold 3 bytes, leaving 8-1-3 = 4 free; after wrapping,
        // front 5 and rear 2 leave 5-2-1 = 2 free and 5 used.
        if (this.rear > this.front)
        {
            return (this.MaxSize - 1 - (this.rear - this.front));
        }
        return (this.front - this.rear - 1);
    }

    private byte Getque()
    {
        byte num = this.Data[this.front];
        this.front = (this.front + 1) % this.MaxSize;
        return num;
    }

    public bool GetQueueDate(byte[] rdate, int leng)
    {
        // All or nothing: if fewer than leng bytes are stored, it returns false and removes
        // nothing.
        if (this.GetUseDateNum() < leng)
        {
            return false;
        }
        for (int i = 0; i < leng; i++)
        {
            if (!this.IsEmpty())
            {
                rdate[i] = this.Getque();
            }
        }
        return true;
    }

    public int GetUseDateNum()
    {
        return (this.MaxSize - 1 - this.GetFreeDateNum());
    }

    public bool IsEmpty()
    {
        return (this.rear == this.front);
    }

    public bool IsFull()
    {
        return (((this.rear + 1) % this.MaxSize) == this.front);
    }

    private byte PreGetque(int index)
    {
        return this.Data[index % this.MaxSize];
    }

    public bool PreGetQueueDate(byte[] rdate, int leng)
    {
        if (this.GetUseDateNum() < leng)
        {
            return false;
        }
        for (int i = 0; i < leng; i++)
        {
            if (!this.IsEmpty())
            {
                // Reads at an offset from front without advancing it; PreGetque's modulo handles
                // wrap-around.
                rdate[i] = this.PreGetque(this.front + i);
            }
        }
        return true;
    }
}
