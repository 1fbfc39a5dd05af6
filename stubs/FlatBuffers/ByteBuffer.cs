// Stands in for ByteBuffer of the class-based FlatBuffers C# runtime; the reads hand on to Google.FlatBuffers.
namespace FlatBuffers
{
    public class ByteBuffer
    {
        internal readonly Google.FlatBuffers.ByteBuffer Inner;

        public ByteBuffer(byte[] buffer)
        {
            Data = buffer;
            Inner = new Google.FlatBuffers.ByteBuffer(buffer);
        }

        public byte[] Data { get; private set; }

        public int Position { get { return Inner.Position; } }

        public byte Get(int index) { return Inner.Get(index); }
        public sbyte GetSbyte(int index) { return Inner.GetSbyte(index); }
        public int GetInt(int index) { return Inner.GetInt(index); }
        public long GetLong(int index) { return Inner.GetLong(index); }
        public float GetFloat(int index) { return Inner.GetFloat(index); }
    }
}
