// Stands in for Offset<T>, StringOffset and VectorOffset of the class-based FlatBuffers C# runtime.
namespace FlatBuffers
{
    public struct Offset<T> where T : class
    {
        public int Value;
        public Offset(int value) { Value = value; }
    }

    public struct StringOffset
    {
        public int Value;
        public StringOffset(int value) { Value = value; }
    }

    public struct VectorOffset
    {
        public int Value;
        public VectorOffset(int value) { Value = value; }
    }
}
