// Stands in for Table of the class-based FlatBuffers C# runtime; the offset work hands on to Google.FlatBuffers.
using System;

namespace FlatBuffers
{
    public abstract class Table
    {
        protected int bb_pos;
        protected ByteBuffer bb;

        private Google.FlatBuffers.Table Inner { get { return new Google.FlatBuffers.Table(bb_pos, bb.Inner); } }

        protected int __offset(int vtableOffset) { return Inner.__offset(vtableOffset); }
        protected int __indirect(int offset) { return Inner.__indirect(offset); }
        protected string __string(int offset) { return Inner.__string(offset); }
        protected int __vector_len(int offset) { return Inner.__vector_len(offset); }
        protected int __vector(int offset) { return Inner.__vector(offset); }
        protected ArraySegment<byte>? __vector_as_arraysegment(int offset) { return Inner.__vector_as_arraysegment(offset); }

        protected static bool __has_identifier(ByteBuffer bb, string ident)
        {
            return Google.FlatBuffers.Table.__has_identifier(bb.Inner, ident);
        }
    }
}
