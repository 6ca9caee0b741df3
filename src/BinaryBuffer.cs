/*
 * Buffers little-endian binary data for reading and writing. Unread bytes sit in Data between
 * ReadPos and WritePos, and every typed read or write has a fast path on Data plus a fallback
 * through an 8-byte scratch array and the OnRefill or OnFlushRequired hooks when a value crosses
 * the end. Subclasses supply OnEndOfData and OnError. Initialize chooses between two modes: a
 * ReadAheadCache over the stream, whose shared buffer becomes Data, or a plain 0x4000-byte array
 * that FlushToStream writes out. The cache keeps a ring of block slots filled under its monitor,
 * optionally by a background worker, and reference counts stop a slot being refilled while still
 * in use. RK number encoding and decoding and a sheet-kind mapping are included as well.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

[DefaultMember("Item")]
internal abstract class BinaryBuffer
{
    // Fields
    internal bool HasExtra;
    internal bool IsFinished;
    internal bool IsPrefetching;
    /// <summary>
    /// Byte store for all reads and writes. In read-ahead mode it is the cache's shared buffer;
    /// otherwise it is a private 0x4000-byte array.
    /// </summary>
    protected byte[] Data;
    /// <summary>
    /// Staging area for values that cross the end of the available bytes. Eight bytes holds the
    /// largest such value, a double.
    /// </summary>
    protected byte[] Scratch;
    internal FormulaNodes.ResultWriter Compressor;
    internal TrackedListRegistry Tracker;
    protected BinaryBuffer.ReadAheadCache ReadAhead;
    /// <summary>
    /// Replaced by the constructor argument. Writers keep at most this many pending bytes before
    /// calling OnFlushRequired, and RefillBuffer uses the cache only for requests up to this size.
    /// It is also passed to the cache as extra room after the last block.
    /// </summary>
    internal readonly int Capacity = 8224;
    protected int Mark;
    /// <summary>
    /// Set to -1 by Initialize until the first slot is taken, then to the index of the slot
    /// AcquireSlot handed out.
    /// </summary>
    protected int BlockIndex;
    /// <summary>
    /// ValidStart..ValidEnd is the cache window used by EnsureBuffered and ReadBufferedByte; it is
    /// separate from the ReadPos/WritePos pair.
    /// </summary>
    protected int ValidEnd;
    protected int ValidStart;
    /// <summary>
    /// Unread bytes are Data[ReadPos..WritePos). Writes append at WritePos.
    /// </summary>
    protected int WritePos;
    /// <summary>
    /// Running total of bytes FlushToStream has written to BaseStream.
    /// </summary>
    protected int BytesFlushed;
    protected int ReadPos;
    /// <summary>
    /// Length and Mark are only set together, by SetMark, and zeroed together by ResetMark.
    /// </summary>
    protected int Length;
    internal int Marker;
    /// <summary>
    /// Ids that DispatchPending looks up by index and FlushPendingIds later releases.
    /// </summary>
    protected int[] PendingIds;
    /// <summary>
    /// Slot count handed to every ReadAheadCache. The static constructor sets it to 3, and any
    /// count above one makes the cache queue background work.
    /// </summary>
    protected static int BlockCount;
    private List<ChartRecords.ChartRecord> recordList;
    /// <summary>
    /// Reused for every string read, so each ReadString or ReadTerminatedString call overwrites the
    /// previous contents before ToString.
    /// </summary>
    internal CharBuffer textBuffer;
    /// <summary>
    /// Output slot of the double and RK reads. Callers read it after a Try method returns.
    /// </summary>
    internal double LastDouble;
    protected WorkbookContext Sync;
    protected Workbook2 Book;
    protected Worksheet2 Context;
    protected CellFormat2 Sink;
    protected Stream BaseStream;
    protected const bool UseCache = true;
    protected const int DefaultBufferSize = 0x4000;
    internal const int ByteMask = 0xff;

    // Methods
    static BinaryBuffer()
    {
        BinaryBuffer.BlockCount = 3;
    }

    /// <summary>
    /// Buffers are not allocated here. Initialize must run before any read or write.
    /// </summary>
    internal BinaryBuffer(int capacity)
    {
        this.Capacity = capacity;
        this.textBuffer = CharBuffer.Empty;
    }

    /// <summary>
    /// Folds the unread bytes Data[ReadPos..WritePos) into seed through MathHelper.UpdateChecksum
    /// without moving ReadPos.
    /// </summary>
    internal uint ComputeChecksum(uint seed)
    {
        return MathHelper.UpdateChecksum(seed, this.Data, this.ReadPos, this.AvailableBytes());
    }

    /// <summary>
    /// Works on the ValidStart/ValidEnd window and only refills when fewer than count bytes remain
    /// in it.
    /// </summary>
    protected void EnsureBuffered(int count)
    {
        if ((this.ValidEnd - this.ValidStart) < count)
        {
            this.RefillBuffer(count);
        }
    }

    /// <summary>
    /// Requests larger than Capacity skip the cache and go straight to OnEndOfData. An empty window
    /// takes the next slot whole through AcquireSlot. A partial window asks ConsumeSlot only for
    /// the missing bytes: with 3 bytes left and count 8, it asks for 5.
    /// </summary>
    private void RefillBuffer(int count)
    {
        if (count <= this.Capacity)
        {
            if (this.ValidStart == this.ValidEnd)
            {
                this.ReadAhead.AcquireSlot(ref this.ValidStart, ref this.ValidEnd, ref this.BlockIndex);
            }
            else
            {
                this.ReadAhead.ConsumeSlot(ref this.ValidEnd, count - (this.ValidEnd - this.ValidStart));
            }
        }
        // The cache could not supply enough, for example because the next slot held too few bytes,
        // so the subclass decides what end of data means.
        if ((this.ValidEnd - this.ValidStart) < count)
        {
            this.OnEndOfData();
        }
    }

    /// <summary>
    /// Takes one byte from the cache window, refilling a single byte first when the window is
    /// empty.
    /// </summary>
    protected int ReadBufferedByte()
    {
        if (this.ValidStart < this.ValidEnd)
        {
            return this.Data[this.ValidStart++];
        }
        this.RefillBuffer(1);
        return this.Data[this.ValidStart++];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal byte PeekByteAt(int offset)
    {
        // Offset is relative to ReadPos and is not checked against WritePos. The cursor does not
        // move.
        return this.Data[this.ReadPos + offset];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetByteAt(int offset, byte value)
    {
        // Overwrites a byte in place at ReadPos + offset without moving the cursor.
        this.Data[this.ReadPos + offset] = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int AvailableBytes()
    {
        return (this.WritePos - this.ReadPos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetAvailableBytes(int count)
    {
        // Moves ReadPos so that exactly count bytes remain: with WritePos 100 and count 10,
        // ReadPos becomes 90.
        this.ReadPos = this.WritePos - count;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool HasRemaining()
    {
        return (this.ReadPos != this.WritePos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int PendingBytes()
    {
        // Same value as AvailableBytes. The writers compare it with Capacity to find the free
        // space.
        return (this.WritePos - this.ReadPos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int GetMark()
    {
        return this.Mark;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int GetLength()
    {
        return this.Length;
    }

    internal Worksheet2 GetContext()
    {
        return this.Context;
    }

    internal Workbook2 GetBook()
    {
        return this.Book;
    }

    internal WorkbookContext GetSync()
    {
        return this.Sync;
    }

    internal CellFormat2 GetSink()
    {
        return this.Sink;
    }

    /// <summary>
    /// Index is unsigned, so only the upper bound needs checking. An index past the end calls
    /// OnEndOfData and returns 0; otherwise the stored id gets the format applied through the
    /// shared strings and is returned.
    /// </summary>
    internal int DispatchPending(RunStore store, uint index, int format)
    {
        if (index >= this.PendingIds.Length)
        {
            this.OnEndOfData();
            return 0;
        }
        int id = this.PendingIds[(int) index];
        store.workbook.SharedStrings.ApplyFormat(id, store, format);
        return id;
    }

    /// <summary>
    /// Steps back four bytes and sets WritePos to match, so nothing is left to read and the next
    /// write lands over those four bytes. With ReadPos 20, both positions become 16.
    /// </summary>
    internal void RewindFour()
    {
        this.ReadPos -= 4;
        this.WritePos = this.ReadPos;
    }

    /// <summary>
    /// Only signals the shortfall. Unlike ReadBytes, it never calls OnRefill.
    /// </summary>
    internal void EnsureAvailable(int count)
    {
        if (this.AvailableBytes() < count)
        {
            this.OnEndOfData();
        }
    }

    /// <summary>
    /// Closing stops a background worker and drops the cache's buffer.
    /// </summary>
    internal void FlushReadAhead()
    {
        if (this.ReadAhead != null)
        {
            this.ReadAhead.Close();
        }
    }

    /// <summary>
    /// PendingIds is cleared before the ids are released, so a second call releases nothing. Each
    /// id releases its own slot in the table from Book.GetVbaReaderState.
    /// </summary>
    internal void FlushPendingIds()
    {
        this.Tracker.FlushAll();
        int[] ids = this.PendingIds;
        this.PendingIds = null;
        if (ids != null)
        {
            SharedStringTable table = this.Book.GetVbaReaderState();
            int index = 0;
            while (true)
            {
                if (index >= ids.Length)
                {
                    break;
                }
                int id = ids[index];
                table.GetSlots()[id].Release(table, id);
                index++;
            }
        }
    }

    /// <summary>
    /// Must run before any read or write. useReadAhead selects reading through the cache, whose
    /// buffer becomes Data. Otherwise the buffer is meant for writing and BaseStream is kept for
    /// FlushToStream. Scratch is allocated in both modes.
    /// </summary>
    internal void Initialize(WorkbookContext sync, Workbook2 book, Stream stream, bool useReadAhead)
    {
        this.Sync = sync;
        this.Book = book;
        this.BlockIndex = -1;
        if (useReadAhead)
        {
            // The buffer holds BlockCount blocks of 0x4000 bytes plus Capacity bytes of extra
            // room, capped at the stream length.
            this.ReadAhead = new BinaryBuffer.ReadAheadCache(stream, BinaryBuffer.BlockCount, 0x4000, this.Capacity);
            this.Data = this.ReadAhead.GetBuffer();
            if (book != null)
            {
                this.Tracker = new TrackedListRegistry(book);
            }
        }
        else
        {
            this.BaseStream = stream;
            this.Data = new byte[0x4000];
            this.Compressor = new FormulaNodes.ResultWriter();
        }
        this.Scratch = new byte[8];
    }

    internal void SetContext(Worksheet2 context)
    {
        this.Context = context;
    }

    /// <summary>
    /// Copies what is available, then calls OnRefill and copies again. The loop only ends when
    /// count reaches zero, so an OnRefill override has to make more bytes available or leave by
    /// throwing. A count of zero returns at once.
    /// </summary>
    internal void ReadBytes(byte[] buffer, int offset, int count)
    {
        while (true)
        {
            int len = Math.Min(count, this.WritePos - this.ReadPos);
            ArrayUtil.CopyBytesAt(this.Data, this.ReadPos, buffer, offset, len);
            this.ReadPos += len;
            offset += len;
            count -= len;
            if (count == 0)
            {
                return;
            }
            this.OnRefill();
        }
    }

    internal virtual void OnRefill()
    {
        this.OnEndOfData();
    }

    internal byte[] ReadByteArray(int count)
    {
        // Returns a new array, which is empty when count is zero.
        byte[] buffer = new byte[count];
        this.ReadBytes(buffer, 0, count);
        return buffer;
    }

    /// <summary>
    /// Does not refill, so the whole block must already lie in Data. The slice is built from Data,
    /// size and the current ReadPos, and then the cursor moves past the block.
    /// </summary>
    internal void ReadBlock(int size, out FormulaNodes.ArgumentTypes.BlockSlice slice, FormulaNodes.AreaReference area)
    {
        if (size > this.AvailableBytes())
        {
            this.OnEndOfData();
        }
        slice = new FormulaNodes.ArgumentTypes.BlockSlice(this.Data, size, this.ReadPos, area);
        this.ReadPos += size;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal byte ReadByte()
    {
        // When no byte is left, going through ReadBytes gives OnRefill a chance to supply one.
        if (this.WritePos <= this.ReadPos)
        {
            this.ReadBytes(this.Scratch, 0, 1);
            return this.Scratch[0];
        }
        return this.Data[this.ReadPos++];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal byte PeekByteOffset(int offset)
    {
        return this.Data[this.ReadPos + offset];
    }

    /// <summary>
    /// Reads eight bytes at ReadPos + offset without moving the cursor. NaN fails the &lt;=
    /// comparison, so NaN and both infinities return false, leaving the raw value in LastDouble.
    /// Subnormal magnitudes below the smallest normal double become 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool TryPeekDouble(int offset)
    {
        double value = BitConverter.ToDouble(this.Data, this.ReadPos + offset);
        this.LastDouble = value;
        double magnitude = Math.Abs(value);
        if (!(magnitude <= 1.7976931348623157E+308))
        {
            return false;
        }
        if (magnitude < 2.2250738585072014E-308)
        {
            this.LastDouble = 0.0;
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal char ReadChar()
    {
        // Two little-endian bytes taken as one UTF-16 code unit.
        return (char) this.ReadUInt16();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal char ReadCharSized(int wide)
    {
        // A nonzero wide flag reads two bytes. Otherwise one byte is widened, so bytes 0..255 map
        // to the same code points.
        if (wide != 0)
        {
            return (char) this.ReadUInt16();
        }
        return (char) this.ReadByte();
    }

    /// <summary>
    /// Always consumes eight bytes. The result is whatever MathHelper.IsFinite reports for
    /// LastDouble, which it receives by reference.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool TryReadFiniteDouble()
    {
        if ((this.WritePos - this.ReadPos) >= 8)
        {
            this.LastDouble = BitConverter.ToDouble(this.Data, this.ReadPos);
            this.ReadPos += 8;
        }
        else
        {
            this.ReadBytes(this.Scratch, 0, 8);
            this.LastDouble = BitConverter.ToDouble(this.Scratch, 0);
        }
        return MathHelper.IsFinite(ref this.LastDouble);
    }

    /// <summary>
    /// Always consumes eight bytes. NaN or an infinity sets LastDouble to 0 and returns false.
    /// Unlike TryPeekDouble, subnormals are kept.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool TryReadDoubleClamped()
    {
        if ((this.WritePos - this.ReadPos) >= 8)
        {
            this.LastDouble = BitConverter.ToDouble(this.Data, this.ReadPos);
            this.ReadPos += 8;
        }
        else
        {
            this.ReadBytes(this.Scratch, 0, 8);
            this.LastDouble = BitConverter.ToDouble(this.Scratch, 0);
        }
        if (!(Math.Abs(this.LastDouble) <= 1.7976931348623157E+308))
        {
            this.LastDouble = 0.0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Like TryReadFiniteDouble but reads at ReadPos + offset and leaves the cursor alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool TryPeekFiniteDouble(int offset)
    {
        this.LastDouble = BitConverter.ToDouble(this.Data, this.ReadPos + offset);
        return MathHelper.IsFinite(ref this.LastDouble);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void ReadDoubleIfValid(ref double value)
    {
        // The eight bytes are consumed either way. value keeps its old contents when the check
        // fails.
        if (this.TryReadFiniteDouble())
        {
            value = this.LastDouble;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void PeekDoubleIfValid(ref double value, int offset)
    {
        // value is left unchanged when the peeked double fails the check.
        if (this.TryPeekFiniteDouble(offset))
        {
            value = this.LastDouble;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal short ReadInt16()
    {
        // Low byte first: bytes 34 12 give 0x1234. The short cast turns FF FF into -1.
        if ((this.WritePos - this.ReadPos) >= 2)
        {
            short value = (short) (this.Data[this.ReadPos] | (this.Data[this.ReadPos + 1] << 8));
            this.ReadPos += 2;
            return value;
        }
        this.ReadBytes(this.Scratch, 0, 2);
        return (short) (this.Scratch[0] | (this.Scratch[1] << 8));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal short PeekInt16(int offset)
    {
        offset += this.ReadPos;
        return (short) (this.Data[offset] | (this.Data[offset + 1] << 8));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int ReadInt32()
    {
        // Little-endian: bytes 01 00 00 80 give 0x80000001, a negative int.
        if ((this.WritePos - this.ReadPos) >= 4)
        {
            int value = (((((this.Data[this.ReadPos + 3] << 8) | this.Data[this.ReadPos + 2]) << 8) | this.Data[this.ReadPos + 1]) << 8) | this.Data[this.ReadPos];
            this.ReadPos += 4;
            return value;
        }
        this.ReadBytes(this.Scratch, 0, 4);
        return (((((this.Scratch[3] << 8) | this.Scratch[2]) << 8) | this.Scratch[1]) << 8) | this.Scratch[0];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int PeekInt32(int offset)
    {
        offset += this.ReadPos;
        return (((((this.Data[offset + 3] << 8) | this.Data[offset + 2]) << 8) | this.Data[offset + 1]) << 8) | this.Data[offset];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal Color ReadColor()
    {
        // The 16-bit value is a palette index resolved through the workbook.
        return this.Book.GetPaletteColor(this.ReadUInt16());
    }

    /// <summary>
    /// Decodes a 32-bit RK value at ReadPos + offset without moving the cursor. Bit 1 means the
    /// upper 30 bits are a signed integer, and bit 0 means the result is divided by 100. So 0x0E
    /// gives 3.0 and 0x0F gives 0.03. Otherwise the upper 30 bits become the high word of a double
    /// with zero low word: 0x3FF00000 gives 1.0, and 0x3FF00001 gives 0.01.
    /// </summary>
    internal ValueError ReadRkValue(int offset)
    {
        uint bits;
        uint rk = this.PeekUInt32(offset);
        switch ((rk & 3))
        {
            case 2:
                // Casting to int first makes the shift arithmetic, so negative integers keep their
                // sign: 0xFFFFFFFE gives -1.
                bits = (uint) ((int) rk >> 2);
                this.LastDouble = (int) bits;
                return ValueError.None;

            case 3:
                bits = (uint) ((int) rk >> 2);
                this.LastDouble = (int) bits / 100.0;
                return ValueError.None;
        }
        bits = rk & 0xfffffffc;
        // Shifting left by one and then right by 21 drops the sign bit and keeps the 11 exponent
        // bits of the high word.
        uint exponent = (bits << 1) >> 0x15;
        // An all-ones exponent is an infinity or NaN. It is reported as ValueError.Num and
        // LastDouble is left untouched.
        if (exponent >= 0x7ff)
        {
            return ValueError.Num;
        }
        // A zero exponent means zero or a subnormal, and both are read as 0.
        if (exponent == 0)
        {
            this.LastDouble = 0.0;
            return ValueError.None;
        }
        if (bits != 0)
        {
            this.LastDouble = MathHelper.BitsToDouble(((long) bits) << 0x20);
            if ((rk & 1) != 0)
            {
                this.LastDouble /= 100.0;
                // Division by 100 can produce a subnormal, which is flushed to 0 as on the other
                // double paths.
                if (Math.Abs(this.LastDouble) < 2.2250738585072014E-308)
                {
                    this.LastDouble = 0.0;
                }
            }
        }
        else
        {
            this.LastDouble = 0.0;
        }
        return ValueError.None;
    }

    /// <summary>
    /// One byte per character. Count 0 returns an empty string without touching textBuffer.
    /// Otherwise SetChar starts the buffer afresh with the first character.
    /// </summary>
    internal string ReadString(int count)
    {
        if (count == 0)
        {
            return "";
        }
        this.textBuffer.SetChar((char) this.ReadByte());
        for (count--; count != 0; count--)
        {
            this.textBuffer.Append((char) this.ReadByte());
        }
        return this.textBuffer.ToString();
    }

    /// <summary>
    /// Reads up to count two-byte characters and stops at the first NUL, skipping the remaining
    /// characters so that exactly count*2 bytes are consumed. With count 5 and a NUL third, it
    /// reads 3 characters, skips 4 bytes and returns 2 characters.
    /// </summary>
    internal string ReadTerminatedString(int count)
    {
        this.textBuffer.SetLength(0);
        while (count != 0)
        {
            char ch = this.ReadChar();
            count--;
            if (ch == '\0')
            {
                this.SkipBytes(count * 2);
                break;
            }
            this.textBuffer.Append(ch);
        }
        return this.textBuffer.ToString();
    }

    internal ushort ReadUInt16()
    {
        if ((this.WritePos - this.ReadPos) >= 2)
        {
            ushort value = (ushort) (this.Data[this.ReadPos] | (this.Data[this.ReadPos + 1] << 8));
            this.ReadPos += 2;
            return value;
        }
        this.ReadBytes(this.Scratch, 0, 2);
        return (ushort) (this.Scratch[0] | (this.Scratch[1] << 8));
    }

    /// <summary>
    /// Delegates to ArrayUtil.ReadUInt16 on any array at an absolute offset.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static int ReadIntFromArray(byte[] buffer, int offset)
    {
        return ArrayUtil.ReadUInt16(buffer, offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal int PeekIntFromBuffer(int offset)
    {
        // Same read, but with the offset taken relative to ReadPos in Data.
        return ReadIntFromArray(this.Data, offset + this.ReadPos);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal uint ReadUInt32()
    {
        if ((this.WritePos - this.ReadPos) >= 4)
        {
            int value = (((((this.Data[this.ReadPos + 3] << 8) | this.Data[this.ReadPos + 2]) << 8) | this.Data[this.ReadPos + 1]) << 8) | this.Data[this.ReadPos];
            this.ReadPos += 4;
            return (uint) value;
        }
        this.ReadBytes(this.Scratch, 0, 4);
        return (uint) (((((this.Scratch[3] << 8) | this.Scratch[2]) << 8) | this.Scratch[1]) << 8) | this.Scratch[0];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal uint PeekUInt32(int offset)
    {
        offset += this.ReadPos;
        return (uint) ((((((this.Data[offset + 3] << 8) | this.Data[offset + 2]) << 8) | this.Data[offset + 1]) << 8) | this.Data[offset]);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool ReadBool16()
    {
        if ((this.WritePos - this.ReadPos) >= 2)
        {
            // True when either byte is nonzero, so 00 01 also counts as true.
            bool flag = (this.Data[this.ReadPos] | this.Data[this.ReadPos + 1]) != 0;
            this.ReadPos += 2;
            return flag;
        }
        this.ReadBytes(this.Scratch, 0, 2);
        return ((this.Scratch[0] | this.Scratch[1]) != 0);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool PeekBool16(int offset)
    {
        offset += this.ReadPos;
        return ((this.Data[offset] | this.Data[offset + 1]) != 0);
    }

    internal void ResetMark()
    {
        this.Length = this.Mark = 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void SetMark(int length, int mark)
    {
        this.Length = length;
        this.Mark = mark;
    }

    /// <summary>
    /// Writes Data[0..WritePos), including any bytes before ReadPos, then resets both positions to
    /// 0 so the array is reused. Needs the non-read-ahead mode, where BaseStream is set.
    /// </summary>
    internal void FlushToStream()
    {
        this.BaseStream.Write(this.Data, 0, this.WritePos);
        this.BytesFlushed += this.WritePos;
        this.ReadPos = 0;
        this.WritePos = 0;
    }

    /// <summary>
    /// Works like ReadBytes without copying: it steps over what is available and calls OnRefill for
    /// the rest.
    /// </summary>
    internal void SkipBytes(int count)
    {
        while (true)
        {
            int step = Math.Min(count, this.WritePos - this.ReadPos);
            this.ReadPos += step;
            count -= step;
            if (count == 0)
            {
                return;
            }
            this.OnRefill();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Advance(int count)
    {
        // No bounds check and no refill. The caller must know the bytes are already there.
        this.ReadPos += count;
    }

    /// <summary>
    /// Copies in chunks limited by the free space, Capacity minus pending bytes. With Capacity 100,
    /// 90 pending and count 25, it copies 10, calls OnFlushRequired, and then copies the remaining
    /// 15. The base OnFlushRequired frees nothing, so a subclass has to free space for an
    /// overflowing write to finish.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteBytes(byte[] buffer, int offset, int count)
    {
        while (true)
        {
            int len = Math.Min(count, this.Capacity - (this.WritePos - this.ReadPos));
            ArrayUtil.CopyBytesAt(buffer, offset, this.Data, this.WritePos, len);
            this.WritePos += len;
            offset += len;
            count -= len;
            if (count == 0)
            {
                return;
            }
            this.OnFlushRequired();
        }
    }

    internal virtual void OnFlushRequired()
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteByteArray(byte[] buffer)
    {
        this.WriteBytes(buffer, 0, buffer.Length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteByte(int value)
    {
        // Fast path when at least one byte is free. Otherwise the byte goes through WriteBytes so
        // that OnFlushRequired runs.
        if ((this.Capacity - this.PendingBytes()) >= 1)
        {
            this.Data[this.WritePos++] = (byte) value;
        }
        else
        {
            this.Scratch[0] = (byte) value;
            this.WriteBytes(this.Scratch, 0, 1);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteChar(char value)
    {
        this.WriteShort(value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteFlaggedValue(int wide, int value)
    {
        // Mirrors ReadCharSized: a zero flag writes one byte, anything else writes two.
        if (wide == 0)
        {
            this.WriteByte(value);
        }
        else
        {
            this.WriteShort(value);
        }
    }

    /// <summary>
    /// Two bytes per character, with no length prefix or terminator.
    /// </summary>
    internal void WriteUnicodeString(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            this.WriteChar(text[i]);
        }
    }

    internal void WriteByteString(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            // WriteByte keeps only the low 8 bits, so a character above 0xFF loses its high byte:
            // 0x100 is written as 00.
            this.WriteByte(text[i]);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteUInt16(int value)
    {
        // Same encoding as WriteShort: low byte first.
        if ((this.Capacity - this.PendingBytes()) >= 2)
        {
            this.Data[this.WritePos] = (byte) value;
            this.Data[this.WritePos + 1] = (byte) (value >> 8);
            this.WritePos += 2;
        }
        else
        {
            this.Scratch[0] = (byte) value;
            this.Scratch[1] = (byte) (value >> 8);
            this.WriteBytes(this.Scratch, 0, 2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteInt32(int value)
    {
        if ((this.Capacity - this.PendingBytes()) >= 4)
        {
            this.Data[this.WritePos] = (byte) value;
            this.Data[this.WritePos + 1] = (byte) (value >> 8);
            this.Data[this.WritePos + 2] = (byte) (value >> 0x10);
            this.Data[this.WritePos + 3] = (byte) (value >> 0x18);
            this.WritePos += 4;
        }
        else
        {
            this.Scratch[0] = (byte) value;
            this.Scratch[1] = (byte) (value >> 8);
            this.Scratch[2] = (byte) (value >> 0x10);
            this.Scratch[3] = (byte) (value >> 0x18);
            this.WriteBytes(this.Scratch, 0, 4);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteDouble(double value)
    {
        // The low word is written before the high word, giving the eight little-endian bytes that
        // TryReadFiniteDouble reads back.
        ulong bits = (ulong) MathHelper.DoubleToBits(value);
        uint high = (uint) (bits >> 0x20);
        this.WriteUInt32((uint) bits);
        this.WriteUInt32(high);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteDoubleValue(double value)
    {
        ulong bits = (ulong) MathHelper.DoubleToBits(value);
        uint high = (uint) (bits >> 0x20);
        this.WriteUInt32((uint) bits);
        this.WriteUInt32(high);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteStructFull(ref RkEncoder encoder)
    {
        // Writes the full eight-byte double stored by EncodeRk, low word first.
        this.WriteUInt32(encoder.LowBits);
        this.WriteUInt32(encoder.HighBits);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteStructCompact(ref RkEncoder encoder)
    {
        // Writes the four-byte RK form, which only holds a valid value when EncodeRk returned
        // true.
        this.WriteUInt32(encoder.CompactBits);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteColor(int rgb)
    {
        // Reorders 0xRRGGBB into bytes R, G, B, 0: 0x112233 becomes the int 0x332211, written as
        // 11 22 33 00.
        int red = (rgb >> 0x10) & 0xff;
        int green = (rgb >> 8) & 0xff;
        int blue = rgb & 0xff;
        this.WriteInt32(((red | (green << 8)) | (blue << 0x10)) & 0xffffff);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteShort(int value)
    {
        if ((this.Capacity - this.PendingBytes()) >= 2)
        {
            this.Data[this.WritePos] = (byte) value;
            this.Data[this.WritePos + 1] = (byte) (value >> 8);
            this.WritePos += 2;
        }
        else
        {
            this.Scratch[0] = (byte) value;
            this.Scratch[1] = (byte) (value >> 8);
            this.WriteBytes(this.Scratch, 0, 2);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteUInt32(uint value)
    {
        if ((this.Capacity - this.PendingBytes()) >= 4)
        {
            this.Data[this.WritePos] = (byte) value;
            this.Data[this.WritePos + 1] = (byte) (value >> 8);
            this.Data[this.WritePos + 2] = (byte) (value >> 0x10);
            this.Data[this.WritePos + 3] = (byte) (value >> 0x18);
            this.WritePos += 4;
        }
        else
        {
            this.Scratch[0] = (byte) value;
            this.Scratch[1] = (byte) (value >> 8);
            this.Scratch[2] = (byte) (value >> 0x10);
            this.Scratch[3] = (byte) (value >> 0x18);
            this.WriteBytes(this.Scratch, 0, 4);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void WriteBool16(bool value)
    {
        if ((this.Capacity - this.PendingBytes()) >= 2)
        {
            // True is written as 01 00 and false as 00 00.
            this.Data[this.WritePos] = value ? ((byte) 1) : ((byte) 0);
            this.Data[this.WritePos + 1] = 0;
            this.WritePos += 2;
        }
        else
        {
            this.Scratch[0] = value ? ((byte) 1) : ((byte) 0);
            this.Scratch[1] = 0;
            this.WriteBytes(this.Scratch, 0, 2);
        }
    }

    /// <summary>
    /// Writes zeros in chunks bounded by the free space, calling OnFlushRequired between chunks. A
    /// count of zero writes nothing and returns.
    /// </summary>
    internal void WritePadding(int count)
    {
        while (true)
        {
            int end = this.WritePos + Math.Min(count, this.Capacity - this.PendingBytes());
            count -= end - this.WritePos;
            while (this.WritePos < end)
            {
                this.Data[this.WritePos++] = 0;
            }
            if (count == 0)
            {
                return;
            }
            this.OnFlushRequired();
        }
    }

    internal static SheetType ToSheetType(SheetKind kind)
    {
        // Dialog, Worksheet and Other all fall through to Worksheet.
        switch (kind)
        {
            case SheetKind.VisualBasicModule:
                return SheetType.VisualBasicModule;

            case SheetKind.Chart:
                return SheetType.Chart;

            case SheetKind.Excel4MacroSheet:
                return SheetType.Excel4MacroSheet;
        }
        return SheetType.Worksheet;
    }

    internal static SheetKind FromSheetType(SheetType type)
    {
        // Any type not listed maps to Worksheet.
        switch (type)
        {
            case SheetType.VisualBasicModule:
                return SheetKind.VisualBasicModule;

            case SheetType.Chart:
                return SheetKind.Chart;

            case SheetType.Excel4MacroSheet:
                return SheetKind.Excel4MacroSheet;
        }
        return SheetKind.Worksheet;
    }

    /// <summary>
    /// Returns the same list instance on each call, created lazily and cleared every time, so
    /// earlier contents are lost.
    /// </summary>
    internal List<ChartRecords.ChartRecord> GetRecordList()
    {
        if (this.recordList == null)
        {
            this.recordList = new List<ChartRecords.ChartRecord>();
        }
        this.recordList.Clear();
        return this.recordList;
    }

    internal abstract void OnEndOfData();

    internal abstract void OnError(string message);

    /// <summary>
    /// Holds both forms of the last value passed to EncodeRk: the full double split into words, and
    /// the four-byte compact form.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RkEncoder
    {
        internal uint HighBits;
        internal uint LowBits;
        internal uint CompactBits;

        /// <summary>
        /// Applies the same rules as ReadRkValue, but returns NaN for an all-ones exponent instead
        /// of an error code, and returns 0 for zero integers directly.
        /// </summary>
        internal static double DecodeRk(uint rk)
        {
            double value;
            switch ((rk & 3))
            {
                case 2:
                    rk = (uint) ((int) rk >> 2);
                    if (rk == 0)
                    {
                        return 0.0;
                    }
                    return (int) rk;

                case 3:
                    rk = (uint) ((int) rk >> 2);
                    if (rk == 0)
                    {
                        return 0.0;
                    }
                    return (int) rk / 100.0;
            }
            uint exponent = (rk << 1) >> 0x15;
            if (exponent < 0x7ff)
            {
                if (exponent != 0)
                {
                    uint bits = rk & 0xfffffffc;
                    if (bits == 0)
                    {
                        return 0.0;
                    }
                    value = MathHelper.BitsToDouble(((long) bits) << 0x20);
                    if ((rk & 1) == 0)
                    {
                        return value;
                    }
                    value /= 100.0;
                    if (Math.Abs(value) >= 2.2250738585072014E-308)
                    {
                        return value;
                    }
                }
                return 0.0;
            }
            return double.NaN;
        }

        /// <summary>
        /// Tries the compact forms in order: the plain high word, when the low word and the high
        /// word's two low bits are zero; a 30-bit integer tagged 2; then the same two tests on
        /// value*100, tagged 1 and 3. The value 3.0 fits the first test. For 123456789 the low word
        /// is nonzero, so CompactBits becomes 123456789&lt;&lt;2|2. LowBits and HighBits keep the
        /// full value even when false is returned.
        /// </summary>
        internal bool EncodeRk(double value)
        {
            ulong bits = (ulong) MathHelper.DoubleToBits(value);
            this.LowBits = (uint) bits;
            this.HighBits = (uint) (bits >> 0x20);
            if ((this.LowBits == 0) && ((this.HighBits & 3) == 0))
            {
                this.CompactBits = this.HighBits;
                return true;
            }
            int whole = (int) value;
            // Shifting left then right by two keeps only values that fit in 30 signed bits, so the
            // tag bits cannot overwrite the value.
            if ((whole << 2) >> 2 == value)
            {
                this.CompactBits = (uint) ((whole << 2) | 2);
                return true;
            }
            // This bound keeps value*100 within the double range.
            if (Math.Abs(value) <= 1.7976931348623156E+306)
            {
                value *= 100.0;
                bits = (ulong) MathHelper.DoubleToBits(value);
                this.CompactBits = (uint) (bits >> 0x20);
                if ((((uint) bits) == 0) && ((this.CompactBits & 3) == 0))
                {
                    this.CompactBits |= 1;
                    return true;
                }
                whole = (int) value;
                if ((whole << 2) >> 2 == value)
                {
                    this.CompactBits = (uint) ((whole << 2) | 3);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Only VisualBasicModule, Chart and Excel4MacroSheet have their own counterparts in the
    /// conversions above.
    /// </summary>
    internal enum SheetKind
    {
        Dialog = 5,
        VisualBasicModule = 6,
        Worksheet = 0x10,
        Chart = 0x20,
        Excel4MacroSheet = 0x40,
        Other = 0x100
    }

    /// <summary>
    /// Splits the stream into blockSize blocks held in a ring of slots inside one buffer. fillSlot
    /// is the next slot to load and currentSlot is the one handed to the reader. A slot whose Start
    /// equals End, which IsFull reports, has no unread bytes and may be filled again. All shared
    /// fields are changed under the object's monitor.
    /// </summary>
    internal class ReadAheadCache : IInitializable
    {
        // Fields
        private bool isThreaded;
        /// <summary>
        /// Set once the stream is fully read, when Close is called, or when Run exits; no further
        /// fills happen after that.
        /// </summary>
        private bool isClosed;
        private bool hasWaiters;
        /// <summary>
        /// True while the worker reads the stream outside the lock.
        /// </summary>
        private bool isReading;
        private readonly int slotCount;
        private readonly int blockSize;
        private int currentSlot;
        /// <summary>
        /// Stream bytes not yet read into the buffer.
        /// </summary>
        private int remaining;
        private int fillSlot;
        private readonly Stream stream;
        private byte[] buffer;
        private readonly BinaryBuffer.ReadAheadCache.CacheSlot[] slots;

        // Methods
        internal ReadAheadCache(Stream stream, int slotCount, int blockSize, int extraSize)
        {
            // Run uses Monitor.Enter on this object, so a queued worker cannot start before this
            // block has set every field.
            lock (this)
            {
                if (slotCount > 1)
                {
                    WorkbookContext.QueueBackgroundWork(this);
                    this.isThreaded = true;
                }
                this.isClosed = true;
                this.stream = stream;
                this.currentSlot = -1;
                this.remaining = (int) stream.Length;
                // The slot count is cut to the number of blocks needed: a 20000-byte stream with
                // 16384-byte blocks needs 2 slots. The buffer is then 2*16384 plus extraSize,
                // capped at 20000.
                slotCount = Math.Min(slotCount, ((this.remaining + blockSize) - 1) / blockSize);
                this.buffer = new byte[Math.Min((slotCount * blockSize) + extraSize, this.remaining)];
                this.slots = new CacheSlot[slotCount];
                this.isClosed = false;
                this.slotCount = slotCount;
                this.blockSize = blockSize;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal byte[] GetBuffer()
        {
            return this.buffer;
        }

        /// <summary>
        /// Releases the reader's previous slot, so that it can be refilled once its count reaches
        /// zero. It then advances around the ring, waits for or performs the fill, and wakes the
        /// worker when the next slot to fill is empty. The reader's window becomes the slot's
        /// range, with a reference count of one.
        /// </summary>
        internal void AcquireSlot(ref int start, ref int end, ref int slotIndex)
        {
            lock (this)
            {
                if (this.currentSlot >= 0)
                {
                    this.slots[this.currentSlot].TryRelease();
                }
                this.currentSlot++;
                if (this.currentSlot == this.slotCount)
                {
                    this.currentSlot = 0;
                }
                this.EnsureSlotFilled(this.currentSlot);
                if (this.slots[this.fillSlot].IsFull())
                {
                    this.WakeWaiters();
                }
                slotIndex = this.currentSlot;
                start = this.slots[this.currentSlot].Start;
                end = this.slots[this.currentSlot].End;
                this.slots[this.currentSlot].RefCount = 1;
            }
        }

        /// <summary>
        /// Only used with more than one slot. It takes count bytes from the front of the next slot
        /// and appends them after the end of the reader's window, moving that slot's Start forward.
        /// If the next slot holds fewer bytes, nothing changes and the caller sees the shortfall.
        /// When the current slot is the last one, the copy lands in the extraSize room after the
        /// final block.
        /// </summary>
        internal void ConsumeSlot(ref int end, int count)
        {
            if (this.slotCount > 1)
            {
                lock (this)
                {
                    int index = this.currentSlot + 1;
                    if (index == this.slotCount)
                    {
                        index = 0;
                    }
                    this.EnsureSlotFilled(index);
                    if (count <= this.slots[index].GetSize())
                    {
                        int start = this.slots[index].Start;
                        this.slots[index].Start += count;
                        if (end != start)
                        {
                            // When the current slot's data does not already end where the next
                            // slot begins, the bytes taken from the next slot are copied from the
                            // front of the buffer to just after the current data; the copy starts
                            // at that slot's current start, which moves on with each extension.
                            ArrayUtil.CopyBytesAt(this.buffer, start, this.buffer, end, count);
                        }
                        end += count;
                    }
                }
            }
        }

        /// <summary>
        /// Waits for an in-progress worker read to finish, then wakes waiters so Run sees isClosed
        /// and exits. The buffer is dropped on every call.
        /// </summary>
        internal void Close()
        {
            lock (this)
            {
                if (!this.isClosed)
                {
                    this.isClosed = true;
                    if (this.isReading)
                    {
                        this.WaitForSignal();
                    }
                    this.WakeWaiters();
                }
                this.buffer = null;
            }
        }

        /// <summary>
        /// Adds a reference with Interlocked and without the lock. ReleaseSlot drops it again.
        /// </summary>
        internal void RetainSlot(int index)
        {
            this.slots[index].AddRef();
        }

        /// <summary>
        /// The worker loop fills fillSlot whenever it is empty and otherwise waits. Explicit
        /// Monitor calls are used because FillNextSlot releases the lock during the stream read,
        /// and lockHeld tells the finally block whether to re-enter. On exit it marks the cache
        /// closed, wakes everyone and clears isThreaded, so later waits return at once.
        /// </summary>
        public void Run()
        {
            Monitor.Enter(this);
            bool lockHeld = true;
            try
            {
                while (true)
                {
                    if (this.isClosed)
                    {
                        break;
                    }
                    if (this.slots[this.fillSlot].IsFull())
                    {
                        this.isReading = true;
                        this.FillNextSlot(true, ref lockHeld);
                        this.isReading = false;
                        this.WakeWaiters();
                    }
                    else
                    {
                        this.WaitForSignal();
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including the EndOfStreamException from a short read, ends the
                // worker after the message is written.
                AssertHelper.WriteMessage(string.Format("ReadAheadCache.Run() got exception e={0}", exception));
            }
            finally
            {
                if (!lockHeld)
                {
                    Monitor.Enter(this);
                }
                this.isClosed = true;
                this.WakeWaiters();
                this.isThreaded = false;
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Wakes waiters only when this drops the last reference, since only then does the slot
        /// become fillable.
        /// </summary>
        internal void ReleaseSlot(int index)
        {
            lock (this)
            {
                if (this.slots[index].TryRelease())
                {
                    this.WakeWaiters();
                }
            }
        }

        private void WakeWaiters()
        {
            // Pulses only when a waiter has flagged itself, and clears the flag so that the next
            // waiter sets it again.
            if (this.hasWaiters)
            {
                this.hasWaiters = false;
                Monitor.PulseAll(this);
            }
        }

        private void EnsureSlotFilled(int index)
        {
            // A slot that someone still references cannot be overwritten, so this waits until it
            // is released, checking again after each signal, as long as a worker can send one.
            while (this.slots[index].RefCount != 0 && this.isThreaded)
            {
                this.WaitForSignal();
            }
            // When an empty slot still has stream data to load, the reader waits once if the
            // worker is mid-read; otherwise it reads the block itself while holding the lock.
            if (this.slots[index].IsFull() && !this.isClosed)
            {
                if (this.isReading)
                {
                    this.WaitForSignal();
                }
                else
                {
                    bool lockHeld = true;
                    this.FillNextSlot(false, ref lockHeld);
                }
            }
        }

        /// <summary>
        /// Reads min(remaining, blockSize) bytes into fillSlot's block, releasing the monitor
        /// during the read when asked so that readers can continue. A short read throws
        /// EndOfStreamException. For a 20000-byte stream the first fill loads 16384 bytes at offset
        /// 0 and the second loads 3616 at 16384; remaining then reaches 0 and the cache closes.
        /// </summary>
        private void FillNextSlot(bool releaseLock, ref bool lockHeld)
        {
            int count = Math.Min(this.remaining, this.blockSize);
            int offset = this.fillSlot * this.blockSize;
            if (releaseLock)
            {
                Monitor.Exit(this);
                lockHeld = false;
            }
            if (this.stream.Read(this.buffer, offset, count) != count)
            {
                throw new EndOfStreamException();
            }
            if (releaseLock)
            {
                Monitor.Enter(this);
                lockHeld = true;
            }
            // The slot becomes non-empty only after the read completes, so readers never see a
            // partly loaded block.
            this.slots[this.fillSlot].SetRange(offset, offset + count);
            this.fillSlot++;
            if (this.fillSlot == this.slotCount)
            {
                this.fillSlot = 0;
            }
            this.remaining -= count;
            if (this.remaining == 0)
            {
                this.isClosed = true;
            }
        }

        /// <summary>
        /// Without a worker this returns at once, so a single-slot cache never blocks. Setting
        /// hasWaiters makes the next WakeWaiters call pulse.
        /// </summary>
        private void WaitForSignal()
        {
            if (this.isThreaded)
            {
                this.hasWaiters = true;
                Monitor.Wait(this);
            }
        }

        /// <summary>
        /// Start..End is the unread range inside the shared buffer. RefCount counts the readers
        /// still using it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CacheSlot
        {
            internal int End;
            internal int RefCount;
            internal int Start;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal int GetSize()
            {
                return (this.End - this.Start);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal bool IsFull()
            {
                return (this.Start == this.End);
            }

            /// <summary>
            /// The decrement is atomic. Reaching zero marks the slot empty by setting Start to End
            /// and returns true, so the caller can wake the filler. The shown callers run this
            /// under the cache's lock.
            /// </summary>
            internal bool TryRelease()
            {
                if (Interlocked.Decrement(ref this.RefCount) != 0)
                {
                    return false;
                }
                this.Start = this.End;
                return true;
            }

            internal void AddRef()
            {
                Interlocked.Increment(ref this.RefCount);
            }

            internal void SetRange(int start, int end)
            {
                this.Start = start;
                this.End = end;
            }
        }
    }
}
