using System.Collections.Generic;
using System.IO;

/// <summary>
/// The payload of a network message: values are appended by Write and taken back in the same
/// order by the Read calls. Bytes and booleans take one byte, ints four (little-endian).
/// The type byte is not part of the payload; the service puts it in front when sending.
/// </summary>
public class GameNetworkPacket
{
    private readonly List<byte> _bytes;
    private int _readPosition;

    public PacketType Type { get; private set; }
    // The player who sent a received packet; null for packets made locally.
    public GameNetworkPlayer Sender { get; private set; }

    public GameNetworkPacket(PacketType type) : this(type, null, null)
    {
    }

    public GameNetworkPacket(PacketType type, byte[] bytes) : this(type, bytes, null)
    {
    }

    public GameNetworkPacket(PacketType type, byte[] bytes, GameNetworkPlayer sender)
    {
        Type = type;
        Sender = sender;
        _bytes = bytes != null ? new List<byte>(bytes) : new List<byte>();
    }

    public void Write(byte value)
    {
        _bytes.Add(value);
    }

    public void Write(bool value)
    {
        _bytes.Add(value ? (byte)1 : (byte)0);
    }

    public void Write(int value)
    {
        for (int i = 0; i < 4; i++)
            _bytes.Add((byte)(value >> (8 * i)));
    }

    public byte ReadByte()
    {
        EnsureAvailable(1);
        return _bytes[_readPosition++];
    }

    public bool ReadBoolean()
    {
        return ReadByte() != 0;
    }

    public int ReadInt()
    {
        EnsureAvailable(4);
        int value = 0;
        for (int i = 0; i < 4; i++)
            value |= _bytes[_readPosition++] << (8 * i);
        return value;
    }

    // The whole payload, independent of how much has been read.
    public byte[] GetBytes()
    {
        return _bytes.ToArray();
    }

    private void EnsureAvailable(int count)
    {
        if (_readPosition + count > _bytes.Count)
            throw new EndOfStreamException(string.Format("{0} packet: read past its {1} bytes", Type, _bytes.Count));
    }
}
