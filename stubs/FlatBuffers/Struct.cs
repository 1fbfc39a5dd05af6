// Stands in for Struct of the class-based FlatBuffers C# runtime: an inline struct read in place from a ByteBuffer.
namespace FlatBuffers
{
    public abstract class Struct
    {
        protected int bb_pos;
        protected ByteBuffer bb;
    }
}
