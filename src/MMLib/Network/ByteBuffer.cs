using System.IO;

namespace MMLib.Network
{
    /// <summary>
    /// Builds a message in memory. Ints are written little-endian, as NetworkSystem reads them back
    /// with BitConverter; bytes are written as they are, with no length prefix.
    /// </summary>
    public class ByteBuffer
    {
        private MemoryStream m_Stream = new MemoryStream();
        private BinaryWriter m_Writer;

        public ByteBuffer()
        {
            m_Writer = new BinaryWriter(m_Stream);
        }

        public void WriteInt(int value)
        {
            m_Writer.Write(value);
        }

        public void WriteBytes(byte[] value)
        {
            m_Writer.Write(value);
        }

        public byte[] ToBytes()
        {
            m_Writer.Flush();
            return m_Stream.ToArray();
        }
    }
}
