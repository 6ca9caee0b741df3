/*
 * Reads and writes a stream of nested records, each led by an 8-byte header: a 32-bit word with
 * the kind in its top 16 bits, a 12-bit instance in bits 4 to 15 and a 4-bit type code in the low
 * bits, followed by a 32-bit body length. ChunkCursor keeps byte budgets over a BiffRecordWriter.
 * When reading, ReadHeader sets the body budget and BeginScope and PopScope step into and out of
 * container bodies. When writing, WriteHeader reserves the length, the Write methods count body
 * bytes and AdvanceOffset patches that count in, while BeginOffsetScope and PopOffsetScope wrap a
 * container whose length is the sum of its children. ChunkRecord holds one record's raw body so it
 * can be written again unchanged.
 */
using System;
using ShapeImpl = DrawingTypes.ShapeImpl;
using ContinuationPointer = Positions.ContinuationPointer;
internal class ChunkStream
{
#region Public Methods
    public ChunkStream()
    {
    }
#endregion
#region Internal Classes
    internal class ChunkCursor
    {
#region Private Fields
        private BiffRecordWriter source;

        /// <summary>
        /// When reading, this is the number of unread bytes left in the current record body. When
        /// writing, it is the number of body bytes written since the last WriteHeader.
        /// </summary>
        private int available;

        /// <summary>
        /// When reading, this is the number of bytes left in the enclosing container after the
        /// current record. When writing, it is the total of headers and bodies written so far
        /// inside the current container.
        /// </summary>
        private int scopeRemaining;

        private int subtype;

        private ScopeState[] scopeStack;

        /// <summary>
        /// This is where the length placeholder of the most recent WriteHeader sits, kept with its
        /// continuation pointer so AdvanceOffset can patch it later.
        /// </summary>
        private uint lengthPosition;

        private ContinuationPointer lengthPointer;

        /// <summary>
        /// ScopeState and OffsetScopeState entries share this one counter, so each pop must match
        /// the kind of scope that was pushed last.
        /// </summary>
        private int depth;

        private ChunkKind kind;

        private int typeCode;

        private OffsetScopeState[] offsetScopeStack;

        internal ShapeImpl primaryShape;

        internal ShapeImpl currentShape;

        internal ShapeImpl lastShape;

        private ShapeImpl.ShapeContext shapeContext;
#endregion
#region Constructors
        internal ChunkCursor(BiffRecordWriter writer)
        {
            source = writer;
        }
#endregion
#region Internal Properties
        internal BiffRecordWriter Source
        {
            get
            {
                return source;
            }
        }

        internal int Available
        {
            get
            {
                return available;
            }
        }

        internal int Subtype
        {
            get
            {
                return subtype;
            }
        }

        /// <summary>
        /// This checks only the writer's remaining bytes and ignores the record and scope budgets.
        /// </summary>
        internal bool HasMore
        {
            get
            {
                return source.AvailableBytes() != 0;
            }
        }

        /// <summary>
        /// Type code 15 is the code BeginOffsetScope writes for a container whose length is only
        /// known after its children are written.
        /// </summary>
        internal bool HasUnknownSize
        {
            get
            {
                return typeCode == 15;
            }
        }

        /// <summary>
        /// At depth 0 there is no container budget, so this is false there even when scopeRemaining
        /// is 0.
        /// </summary>
        internal bool AtScopeEnd
        {
            get
            {
                return depth != 0 && scopeRemaining == 0;
            }
        }

        internal ChunkKind Kind
        {
            get
            {
                return kind;
            }
        }

        internal int Depth
        {
            get
            {
                return depth;
            }
        }

        internal int TypeCode
        {
            get
            {
                return typeCode;
            }
        }

        internal ShapeImpl.ShapeContext ShapeContext
        {
            get
            {
                return shapeContext;
            }
            // Clearing the context unwinds every open read scope. Restoring each scope assigns the
            // saved context field directly, without going through this setter.
            set
            {
                if (value == null)
                {
                    while (depth != 0)
                    {
                        this.PopScope();
                    }
                }
                shapeContext = value;
            }
        }
#endregion
#region Internal Methods
        /// <summary>
        /// Calls to these methods are dropped unless the DEBUG symbol is defined, and the bodies
        /// are empty either way.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal void TraceStart(string name)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal void TraceStop(string name)
        {
        }

        internal void PopScope()
        {
            depth--;
            scopeStack[depth].Restore(this);
        }

        /// <summary>
        /// Before popping, scopeRemaining holds the children's total, so it is moved into
        /// available. Restoring brings back the container's own length position, because each
        /// child's WriteHeader has overwritten it. AdvanceOffset then patches the container length
        /// and adds the total to the parent. For example, one child with a 6-byte body gives 8 + 6
        /// = 14, so the container length becomes 14 and the parent grows by 14.
        /// </summary>
        internal void PopOffsetScope()
        {
            available = scopeRemaining;
            depth--;
            offsetScopeStack[depth].Restore(this);
            this.AdvanceOffset();
        }

        /// <summary>
        /// When nothing was written, the length stays at the 0 that WriteHeader wrote.
        /// </summary>
        internal void AdvanceOffset()
        {
            if (available != 0)
            {
                scopeRemaining += available;
                source.PatchContinuedUInt32(ref lengthPointer, lengthPosition, (uint)available);
            }
        }

        /// <summary>
        /// The budget only grows when the low 16 bits of both values agree. For example, available
        /// 16 and length 65552 (0x10010) both have low bits 0x0010, so available becomes 65552,
        /// while a length of 20 is ignored.
        /// </summary>
        internal void ExtendAvailable(int length)
        {
            if (length > available && (length & 65535) == (available & 65535))
            {
                available = length;
            }
        }

        /// <summary>
        /// On a short budget, every read reports the end of data and returns null or 0 without
        /// consuming any bytes or changing available.
        /// </summary>
        internal byte[] ReadBytes(int count)
        {
            if (available >= count)
            {
                available -= count;
                return source.ReadByteArray(count);
            }
            this.ReportError();
            return null;
        }

        internal byte ReadByte()
        {
            if (available >= 1)
            {
                available--;
                return source.ReadByte();
            }
            this.ReportError();
            return 0;
        }

        internal int ReadInt()
        {
            if (available >= 4)
            {
                available -= 4;
                return source.ReadInt32();
            }
            this.ReportError();
            return 0;
        }

        /// <summary>
        /// This consumes the 8 header bytes directly, without charging them to available. For
        /// example, inside a 40-byte container body, a child with length 24 leaves scopeRemaining
        /// at 40 - 32 = 8. A header word 0xF00B0123 gives kind 0xF00B, type code 3 and subtype
        /// 0x012.
        /// </summary>
        internal void ReadHeader()
        {
            uint header = source.ReadUInt32();
            int length = source.ReadInt32();
            scopeRemaining -= length + 8;
            kind = (ChunkKind)((header >> 16) & 65535);
            typeCode = (int)(header & 15);
            subtype = (int)((header >> 4) & 4095);
            available = length;
        }

        internal ushort ReadShort()
        {
            if (available >= 2)
            {
                available -= 2;
                return source.ReadUInt16();
            }
            this.ReportError();
            return 0;
        }

        internal uint ReadUInt()
        {
            if (available >= 4)
            {
                available -= 4;
                return source.ReadUInt32();
            }
            this.ReportError();
            return 0u;
        }

        /// <summary>
        /// Write methods count up from the 0 set by WriteHeader, so available becomes the body
        /// length that AdvanceOffset stores.
        /// </summary>
        internal void WriteBytes(byte[] data)
        {
            source.WriteByteArray(data);
            available += data.Length;
        }

        internal void WriteByte(int value)
        {
            source.WriteByte(value);
            available++;
        }

        internal void WriteInt(int value)
        {
            source.WriteInt32(value);
            available += 4;
        }

        internal void WriteShort(int value)
        {
            source.WriteShort(value);
            available += 2;
        }

        internal void WriteUInt(uint value)
        {
            source.WriteUInt32(value);
            available += 4;
        }

        internal void WriteZeros(int count)
        {
            source.WritePadding(count);
            available += count;
        }

        internal void SkipBytes(int count)
        {
            if (available >= count)
            {
                available -= count;
                source.SkipBytes(count);
                return;
            }
            this.ReportError();
        }

        /// <summary>
        /// This is called after ReadHeader of a container. The saved parent budget already has this
        /// record's length plus 8 taken off, so after PopScope the parent continues after it. The
        /// stack capacity starts at 4 and doubles when full, copying the depth entries in use.
        /// </summary>
        internal void BeginScope()
        {
            if (scopeStack == null || depth == scopeStack.Length)
            {
                ScopeState[] states = new ScopeState[Math.Max(4, depth * 2)];
                if (depth != 0)
                {
                    ArrayUtil.CopyElements(scopeStack, states, depth);
                }
                scopeStack = states;
            }
            scopeStack[depth++] = new ScopeState(this);
            scopeRemaining = available;
            available = 0;
        }

        /// <summary>
        /// The instance must fit in 12 bits and the code in 4 bits, otherwise they spill into the
        /// neighbouring fields. For example, kind 0xF00B, code 3 and instance 0x12 give 0xF00B0123.
        /// EnsureCapacity runs before the position is taken, so the placeholder's location is known
        /// when it is written.
        /// </summary>
        internal void WriteHeader(ChunkKind chunkKind, int code, int instance)
        {
            source.WriteUInt32((uint)((int)chunkKind << 16 | (instance << 4) | code));
            source.EnsureCapacity(4);
            lengthPosition = this.Source.GetStreamPosition();
            this.Source.GetContinuation(ref lengthPointer);
            this.Source.WriteInt32(0);
            scopeRemaining += 8;
            available = 0;
        }

        /// <summary>
        /// The header's 8 bytes are added to the parent's scopeRemaining before it is saved.
        /// Zeroing scopeRemaining afterwards lets the children's headers and bodies add up to the
        /// container length.
        /// </summary>
        internal void BeginOffsetScope(ChunkKind chunkKind, int instance)
        {
            if (offsetScopeStack == null || depth == offsetScopeStack.Length)
            {
                OffsetScopeState[] states = new OffsetScopeState[Math.Max(4, depth * 2)];
                if (depth != 0)
                {
                    ArrayUtil.CopyElements(offsetScopeStack, states, depth);
                }
                offsetScopeStack = states;
            }
            this.WriteHeader(chunkKind, 15, instance);
            offsetScopeStack[depth++] = new OffsetScopeState(this);
            scopeRemaining = 0;
        }

        internal void ReportError()
        {
            source.OnEndOfData();
        }
#endregion
        /// <summary>
        /// This saves what a read scope changes, meaning the parent's budget, current shape and
        /// shape context, so PopScope can put them back.
        /// </summary>
        private struct ScopeState
        {
#region Private Fields
            private int scopeRemaining;

            private ShapeImpl currentShape;

            private ShapeImpl.ShapeContext shapeContext;
#endregion
#region Constructors
            internal ScopeState(ChunkCursor cursor)
            {
                scopeRemaining = cursor.scopeRemaining;
                currentShape = cursor.currentShape;
                shapeContext = cursor.ShapeContext;
            }
#endregion
#region Internal Methods
            internal void Restore(ChunkCursor cursor)
            {
                cursor.scopeRemaining = scopeRemaining;
                cursor.currentShape = currentShape;
                cursor.shapeContext = shapeContext;
            }
#endregion
        }

        /// <summary>
        /// This saves the parent's accumulated size and the container's length placeholder, which
        /// every child's WriteHeader replaces.
        /// </summary>
        private struct OffsetScopeState
        {
#region Private Fields
            private int scopeRemaining;

            private uint lengthPosition;

            private ContinuationPointer lengthPointer;
#endregion
#region Constructors
            internal OffsetScopeState(ChunkCursor cursor)
            {
                scopeRemaining = cursor.scopeRemaining;
                lengthPosition = cursor.lengthPosition;
                lengthPointer = cursor.lengthPointer;
            }
#endregion
#region Internal Methods
            internal void Restore(ChunkCursor cursor)
            {
                cursor.scopeRemaining = scopeRemaining;
                cursor.lengthPosition = lengthPosition;
                cursor.lengthPointer = lengthPointer;
            }
#endregion
        }
    }

    /// <summary>
    /// This holds one record's header fields and raw body so it can be copied to another cursor
    /// without being parsed.
    /// </summary>
    internal class ChunkRecord
    {
#region Private Fields
        private byte[] data;

        private int subtype;

        private ChunkKind kind;

        private int typeCode;
#endregion
#region Constructors
        /// <summary>
        /// This must run straight after ReadHeader, since it reads all of the remaining body. The
        /// cursor's budget is 0 afterwards.
        /// </summary>
        internal ChunkRecord(ChunkCursor cursor)
        {
            subtype = cursor.Subtype;
            kind = cursor.Kind;
            data = cursor.ReadBytes(cursor.Available);
            typeCode = cursor.TypeCode;
        }

        internal ChunkRecord(int recordSubtype, ChunkKind recordKind, byte[] recordData, int recordTypeCode)
        {
            subtype = recordSubtype;
            kind = recordKind;
            data = recordData;
            typeCode = recordTypeCode;
        }
#endregion
#region Internal Methods
        /// <summary>
        /// A null data array writes an empty body, and the length stays 0.
        /// </summary>
        internal void WriteTo(ChunkCursor cursor)
        {
            cursor.WriteHeader(kind, typeCode, subtype);
            if (data != null)
            {
                cursor.WriteBytes(data);
            }
            cursor.AdvanceOffset();
        }
#endregion
    }
#endregion
#region Internal Enumerations
    /// <summary>
    /// These values are the top 16 bits of a header word, which ReadHeader casts to this type
    /// without checking them against the list.
    /// </summary>
    internal enum ChunkKind
    {
        KindF000 = 61440,
        KindF001 = 61441,
        KindF002 = 61442,
        KindF003 = 61443,
        KindF004 = 61444,
        KindF005 = 61445,
        KindF006 = 61446,
        KindF007 = 61447,
        KindF008 = 61448,
        KindF009 = 61449,
        KindF00A = 61450,
        KindF00B = 61451,
        KindF00D = 61453,
        KindF00E = 61454,
        KindF00F = 61455,
        KindF010 = 61456,
        KindF011 = 61457,
        KindF012 = 61458,
        KindF014 = 61460,
        KindF017 = 61463,
        KindF01A = 61466,
        KindF01B = 61467,
        KindF01C = 61468,
        KindF01D = 61469,
        KindF01E = 61470,
        KindF01F = 61471,
        KindF020 = 61472,
        KindF118 = 61720,
        KindF119 = 61721,
        KindF11A = 61722,
        KindF11D = 61725,
        KindF11E = 61726,
        KindF121 = 61729,
        KindF122 = 61730
    }
#endregion
}
