using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A growing byte buffer with a read position. Numbers are little-endian, a bool is one byte and a
/// string is its UTF-8 byte count followed by the bytes. On TCP every packet is an int length
/// followed by the body, which starts with the packet id.
/// </summary>
public class Packet : IDisposable
{
    private List<byte> buffer;
    private byte[] readableBuffer;
    private int readPos;

    /// <summary>Creates an empty packet, used to collect received bytes.</summary>
    public Packet()
    {
        buffer = new List<byte>();
        readPos = 0;
    }

    /// <summary>Creates a packet that starts with the given id.</summary>
    public Packet(int _id)
    {
        buffer = new List<byte>();
        readPos = 0;

        Write(_id);
    }

    /// <summary>Creates a packet from received bytes, ready to be read.</summary>
    public Packet(byte[] _data)
    {
        buffer = new List<byte>();
        readPos = 0;

        SetBytes(_data);
    }

    #region Functions
    /// <summary>Adds bytes to the packet and makes them readable.</summary>
    public void SetBytes(byte[] _data)
    {
        Write(_data);
        readableBuffer = buffer.ToArray();
    }

    /// <summary>Puts the length of the packet's content at its start.</summary>
    public void WriteLength()
    {
        buffer.InsertRange(0, BitConverter.GetBytes(buffer.Count));
    }

    /// <summary>Puts an int at the start of the packet.</summary>
    public void InsertInt(int _value)
    {
        buffer.InsertRange(0, BitConverter.GetBytes(_value));
    }

    public byte[] ToArray()
    {
        readableBuffer = buffer.ToArray();
        return readableBuffer;
    }

    public int Length()
    {
        return buffer.Count;
    }

    public int UnreadLength()
    {
        return Length() - readPos;
    }

    /// <summary>
    /// With true the packet is emptied for reuse. With false the last 4 bytes read are unread
    /// again, so the length of a packet that has not fully arrived is read again with the rest.
    /// </summary>
    public void Reset(bool _shouldReset = true)
    {
        if (_shouldReset)
        {
            buffer.Clear();
            readableBuffer = null;
            readPos = 0;
        }
        else
        {
            readPos -= 4;
        }
    }
    #endregion

    #region Write Data
    public void Write(byte[] _value)
    {
        buffer.AddRange(_value);
    }
    public void Write(int _value)
    {
        buffer.AddRange(BitConverter.GetBytes(_value));
    }
    public void Write(float _value)
    {
        buffer.AddRange(BitConverter.GetBytes(_value));
    }
    public void Write(bool _value)
    {
        buffer.AddRange(BitConverter.GetBytes(_value));
    }
    public void Write(string _value)
    {
        byte[] _bytes = Encoding.UTF8.GetBytes(_value);
        Write(_bytes.Length);
        buffer.AddRange(_bytes);
    }
    #endregion

    #region Read Data
    public byte[] ReadBytes(int _length, bool _moveReadPos = true)
    {
        if (UnreadLength() < _length)
        {
            throw new Exception("Could not read value of type 'byte[]'!");
        }
        byte[] _value = new byte[_length];
        Array.Copy(readableBuffer, readPos, _value, 0, _length);
        if (_moveReadPos)
        {
            readPos += _length;
        }
        return _value;
    }

    public int ReadInt(bool _moveReadPos = true)
    {
        if (UnreadLength() < 4)
        {
            throw new Exception("Could not read value of type 'int'!");
        }
        int _value = BitConverter.ToInt32(readableBuffer, readPos);
        if (_moveReadPos)
        {
            readPos += 4;
        }
        return _value;
    }

    public float ReadFloat(bool _moveReadPos = true)
    {
        if (UnreadLength() < 4)
        {
            throw new Exception("Could not read value of type 'float'!");
        }
        float _value = BitConverter.ToSingle(readableBuffer, readPos);
        if (_moveReadPos)
        {
            readPos += 4;
        }
        return _value;
    }

    public bool ReadBool(bool _moveReadPos = true)
    {
        if (UnreadLength() < 1)
        {
            throw new Exception("Could not read value of type 'bool'!");
        }
        bool _value = BitConverter.ToBoolean(readableBuffer, readPos);
        if (_moveReadPos)
        {
            readPos += 1;
        }
        return _value;
    }

    public string ReadString(bool _moveReadPos = true)
    {
        int _length = ReadInt();
        if (_length < 0 || UnreadLength() < _length)
        {
            throw new Exception("Could not read value of type 'string'!");
        }
        string _value = Encoding.UTF8.GetString(readableBuffer, readPos, _length);
        if (_moveReadPos)
        {
            readPos += _length;
        }
        else
        {
            readPos -= 4;
        }
        return _value;
    }

    /// <summary>Reads a song: id, title, author, duration in seconds, url. It has no location until it is cached.</summary>
    public Song ReadSong()
    {
        int _id = ReadInt();
        string _title = ReadString();
        string _author = ReadString();
        int _duration = ReadInt();
        string _url = ReadString();
        return new Song(_id, _title, _author, _duration, string.Empty, _url);
    }

    /// <summary>Reads a user: id, username, online.</summary>
    public Torrodex.User ReadUser()
    {
        int _id = ReadInt();
        string _username = ReadString();
        return new Torrodex.User(_id, _username) { online = ReadBool() };
    }
    #endregion

    private bool disposed = false;

    protected virtual void Dispose(bool _disposing)
    {
        if (!disposed)
        {
            if (_disposing)
            {
                buffer = null;
                readableBuffer = null;
                readPos = 0;
            }

            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
