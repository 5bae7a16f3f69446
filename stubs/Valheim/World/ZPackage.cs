// Stand-in for the game (ZPackage): the byte buffer that network messages and RPC arguments are
// written to and read from, in order.
using System;
using System.IO;
using System.Text;

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_stream = new MemoryStream();
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public int GetPos() => (int)m_stream.Position;
    public void SetPos(int pos) => m_stream.Position = pos;
    public int Size() => (int)m_stream.Length;
    public byte[] GetArray() => m_stream.ToArray();

    public void Write(int value) => m_writer.Write(value);
    public void Write(byte value) => m_writer.Write(value);
    public void Write(double value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value ?? string.Empty);

    public void Write(byte[] value)
    {
        m_writer.Write(value.Length);
        m_writer.Write(value);
    }

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    /// <summary>Writes a whole package (its bytes, not its read position) as one value.</summary>
    public void Write(ZPackage package) => Write(package.GetArray());

    public int ReadInt() => m_reader.ReadInt32();
    public byte ReadByte() => m_reader.ReadByte();
    public double ReadDouble() => m_reader.ReadDouble();
    public string ReadString() => m_reader.ReadString();
    public byte[] ReadByteArray() => m_reader.ReadBytes(m_reader.ReadInt32());
    public ZDOID ReadZDOID() => new(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public ZPackage ReadPackage() => new(ReadByteArray());
}
