// Stands in for FlatBufferBuilder of the class-based FlatBuffers C# runtime; the building hands on to Google.FlatBuffers.
namespace FlatBuffers
{
    public class FlatBufferBuilder
    {
        private readonly Google.FlatBuffers.FlatBufferBuilder inner;

        public FlatBufferBuilder(int initialSize)
        {
            inner = new Google.FlatBuffers.FlatBufferBuilder(initialSize);
        }

        public int Offset { get { return inner.Offset; } }

        public void Prep(int size, int additionalBytes) { inner.Prep(size, additionalBytes); }
        public void PutInt(int x) { inner.PutInt(x); }
        public void PutFloat(float x) { inner.PutFloat(x); }

        public void AddInt(int x) { inner.AddInt(x); }
        public void AddOffset(int off) { inner.AddOffset(off); }

        public void AddBool(int o, bool x, bool d) { inner.AddBool(o, x, d); }
        public void AddSbyte(int o, sbyte x, sbyte d) { inner.AddSbyte(o, x, d); }
        public void AddInt(int o, int x, int d) { inner.AddInt(o, x, d); }
        public void AddLong(int o, long x, long d) { inner.AddLong(o, x, d); }
        public void AddFloat(int o, float x, double d) { inner.AddFloat(o, x, d); }
        public void AddOffset(int o, int x, int d) { inner.AddOffset(o, x, d); }
        public void AddStruct(int voffset, int x, int d) { inner.AddStruct(voffset, x, d); }

        public void StartVector(int elemSize, int count, int alignment) { inner.StartVector(elemSize, count, alignment); }
        public VectorOffset EndVector() { return new VectorOffset(inner.EndVector().Value); }

        public StringOffset CreateString(string s) { return new StringOffset(inner.CreateString(s).Value); }

        public void StartObject(int numfields) { inner.StartTable(numfields); }
        public int EndObject() { return inner.EndTable(); }

        public void Finish(int rootTable, string fileIdentifier) { inner.Finish(rootTable, fileIdentifier); }

        public byte[] SizedByteArray() { return inner.SizedByteArray(); }
    }
}
