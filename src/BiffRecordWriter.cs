/// <summary>
/// Reads and writes records in a shared byte buffer. Each record has a 4-byte header (2-byte type,
/// 2-byte little-endian length) and a body of at most 8224 bytes. When reading, ReadRecordHeader
/// bounds the next body with ReadPos..WritePos and decrypts it when a Positions object is set; text
/// and arrays that overflow a body are followed into Continue records. When writing,
/// WriteRecordHeader reserves a header, body writes advance WritePos, and FinishRecord fills in the
/// length and encrypts the body; an overflowing body is split with FinishRecord plus a Continue
/// header. Every WriteRecordHeader must be closed by FinishRecord before the next header is
/// written.
/// </summary>
internal class BiffRecordWriter : BinaryBuffer {
    internal const int MaxUInt16 = 65535;
    internal const int UInt16Limit = 65536;
    internal const int ByteMask2 = 255;
    internal const int ByteLimit = 256;
    internal const int MaxWordValue = 65535;
    internal const int ByteMaxValue = 255;
    internal const int SignBit16 = 32768;
    internal const int Bit14Limit = 16384;
    internal bool NeedsRecordHeader;
    /// <summary>
    /// Per-record encryption state; while null, ReadRecordHeader decrypts nothing and FinishRecord
    /// encrypts nothing.
    /// </summary>
    private Positions positions;
    internal static int NextId;
    /// <summary>
    /// Created on first use by PrimaryBuffer and then reused; secondaryCursor is handled the same
    /// way by SecondaryBuffer.
    /// </summary>
    private ChunkStream.ChunkCursor primaryCursor;
    private ChunkStream.ChunkCursor secondaryCursor;
    private BiffRecordWriter.RecordType2 recordType;
    /// <summary>
    /// Optional remapping table for MapIndex; null means indices pass through unchanged.
    /// </summary>
    private int[] indexMap;
    /// <summary>
    /// Largest body a single record may hold; every split decision below compares body size against
    /// this value.
    /// </summary>
    internal const int MaxRecordSize = 8224;
    internal BiffRecordWriter() : base(8224) {
    }
    internal BiffRecordWriter.RecordType2 RecordType() {
        return recordType;
    }
    /// <summary>
    /// Room left in the open body is 8224 minus PendingBytes(); when that is below size, the record
    /// is closed and a Continue opened, so a value of size bytes is never split. For example, 8220
    /// pending and size 6 gives 4 &lt; 6, so the value starts a new Continue record.
    /// </summary>
    internal void EnsureCapacity(int size) {
        if (MaxRecordSize - PendingBytes() < size) {
            FinishRecord();
            WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
        }
    }
    internal ChunkStream.ChunkCursor PrimaryBuffer() {
        if (primaryCursor != null) {
            // Drops a shape context that belongs to a worksheet other than the current context, so
            // the reused cursor does not carry shape state across sheets.
            if (primaryCursor.ShapeContext != null && primaryCursor.ShapeContext.GetWorksheet() != GetContext()) {
                primaryCursor.ShapeContext = null;
            }
            return primaryCursor;
        }
        return primaryCursor = new ChunkStream.ChunkCursor(this);
    }
    internal ChunkStream.ChunkCursor SecondaryBuffer() {
        if (secondaryCursor != null) {
            return secondaryCursor;
        }
        return secondaryCursor = new ChunkStream.ChunkCursor(this);
    }
    internal void BeginContinuation() {
        int start = ReadPos;
        // The encryption state is built over the current body range ReadPos..WritePos together
        // with the open password, and its kind decides the flag passed to RestoreLinkState.
        positions = new Positions(start, Data, ReadPos, WritePos - ReadPos, Sync.openPassword, Sync.method_79());
        if (Book != null) {
            Book.RestoreLinkState(Sync.openPassword, positions.Kind == Positions.ContinuationKind.Rc4);
        }
    }
    internal void BeginContinuationFrom(RecordSource source) {
        // The header record uses type Deferred, which FinishRecord leaves out of encryption
        // bookkeeping, so this record stays as written.
        WriteRecordHeader(BiffRecordWriter.RecordType2.Deferred);
        int start = ReadPos;
        // Rc4 is chosen when the book has pending link state; otherwise Rc4CryptoApi is chosen.
        positions = new Positions(Book.HasPendingLinkState() ? Positions.ContinuationKind.Rc4 : Positions.ContinuationKind.Rc4CryptoApi, start, source);
        positions.WriteFilePass(this);
        FinishRecord();
    }
    internal void GetContinuation(ref Positions.ContinuationPointer pointer) {
        if (positions != null) {
            // The offset passed is the pending byte count plus the 4 header bytes; with no
            // encryption state, pointer is left unchanged.
            pointer = positions.GetPointer(PendingBytes() + 4);
        }
    }
    internal uint GetStreamPosition() {
        // Absolute output position is the bytes already in BaseStream plus the buffered bytes up
        // to WritePos, computed in unsigned arithmetic.
        return (uint)BaseStream.Position + (uint)WritePos;
    }
    /// <summary>
    /// Runs when the current body is used up mid-value: the next record is accepted only if it is a
    /// Continue, or if it repeats MsoDrawingGroup or GelFrame after a record of the same type; any
    /// other type is reported through OnEndOfData.
    /// </summary>
    internal override void OnRefill() {
        BiffRecordWriter.RecordType2 previous = RecordType();
        ReadRecordHeader();
        BiffRecordWriter.RecordType2 current = RecordType();
        if (current == BiffRecordWriter.RecordType2.Continue) {
            return;
        }
        if (previous == BiffRecordWriter.RecordType2.MsoDrawingGroup && current == BiffRecordWriter.RecordType2.MsoDrawingGroup) {
            return;
        }
        if (previous == BiffRecordWriter.RecordType2.GelFrame && current == BiffRecordWriter.RecordType2.GelFrame) {
            return;
        }
        OnEndOfData();
    }
    internal CellFormat GetSheetReference() {
        // Stored values 0-3 are used as read; values of 4 and above are shifted down one, undoing
        // WriteSheetReference. A stored 4, or any value above the list count, falls back to 1 and
        // so becomes 0. For example, 5 becomes 4 when at least 5 items exist.
        int index = ReadUInt16();
        if (index >= 4) {
            if (index == 4 || index > Tracker.Items737.Count) {
                index = 1;
            }
            index--;
        }
        return Tracker.Items737.method_0(index);
    }
    internal void ReadRecordHeader() {
        // The header is buffered first, then the whole body, so afterwards the body lies in Data
        // between ReadPos and WritePos, and ValidStart points at the next header.
        EnsureBuffered(4);
        recordType = (BiffRecordWriter.RecordType2)BinaryBuffer.ReadIntFromArray(Data, ValidStart);
        int length = BinaryBuffer.ReadIntFromArray(Data, ValidStart + 2);
        ValidStart += 4;
        EnsureBuffered(length);
        ReadPos = ValidStart;
        ValidStart = WritePos = ReadPos + length;
        if (positions != null) {
            int headerPos = ReadPos - 4;
            positions.BeginRecord(headerPos, length);
            // Blank and Bof bodies are only skipped in the cipher state and not decrypted,
            // matching FinishRecord, which does not encrypt them.
            if (recordType == BiffRecordWriter.RecordType2.Blank || recordType == BiffRecordWriter.RecordType2.Bof) {
                positions.SkipBody(length);
                return;
            }
            positions.DecryptBody(Data, ReadPos, WritePos);
        }
    }
    /// <summary>
    /// Reads a 2-byte field at offset, a byte at offset+2 and a 2-byte format index at offset+4,
    /// all relative to the body start; the byte at offset+3 is not read. A style XF found in the
    /// table is replaced with Book.GetChartsSubstream() before SetCellStyle is called.
    /// </summary>
    internal void ReadCellReference(int offset) {
        offset += ReadPos;
        Length = BinaryBuffer.ReadIntFromArray(Data, offset);
        Mark = Data[offset + 2];
        int formatIndex = BinaryBuffer.ReadIntFromArray(Data, offset + 4);
        Sink = Tracker.Items739A.method_0(formatIndex);
        if (Sink.IsStyleXf()) {
            Sink = Book.GetChartsSubstream();
        }
        Context.SetCellStyle(Length, Mark, Sink);
    }
    /// <summary>
    /// Returns the bytes consumed: 2 for the count, 1 for the flag byte, plus the character bytes.
    /// When the body ends right after the count, a zero count is accepted and 2 is returned, while
    /// a nonzero count is reported as corrupt.
    /// </summary>
    internal int ReadRangeOperand(ref CharBuffer text) {
        int count = ReadUInt16();
        if (HasRemaining()) {
            int flags = ReadByte();
            return 3 + ReadContinuedValues(count, flags, ref text);
        }
        if (count != 0) {
            OnEndOfData();
        }
        return 2;
    }
    internal int ReadContinuedValues(int count, int wide, ref CharBuffer text) {
        // The returned byte count comes from the initial encoding, even if a later Continue
        // switches between 1- and 2-byte characters.
        int byteCount = wide == 0 ? count : count * 2;
        bool continued = false;
        while (true) {
            int chunk;
            if (wide != 0) {
                // Takes as many whole characters as the current body still holds. For example,
                // with 10 wide characters and 6 bytes left, chunk is 3 and 7 characters carry over
                // to the next record.
                chunk = System.Math.Min(count, WritePos - ReadPos >> 1);
                if (continued) {
                    text.AppendUtf16(Data, ReadPos, chunk);
                } else {
                    text.SetUtf16(Data, ReadPos, chunk);
                }
                ReadPos += chunk << 1;
            } else {
                chunk = System.Math.Min(count, WritePos - ReadPos);
                if (continued) {
                    text.AppendCompressed(Data, ReadPos, chunk);
                } else {
                    text.SetCompressed(Data, ReadPos, chunk);
                }
                ReadPos += chunk;
            }
            count -= chunk;
            if (count == 0) {
                return byteCount;
            }
            ReadRecordHeader();
            // Remaining characters must continue in a non-empty Continue record.
            if (RecordType() != BiffRecordWriter.RecordType2.Continue || AvailableBytes() == 0) {
                OnEndOfData();
            }
            int flag = PeekByteAt(0);
            // A first byte of 0 or 1 is taken as a new encoding flag and consumed; any other value
            // keeps the previous encoding and is read as character data.
            if (flag <= 1) {
                wide = flag;
                SkipBytes(1);
            }
            continued = true;
        }
    }
    /// <summary>
    /// Unlike ReadContinuedValues, this clears and pre-sizes text, always consumes the first byte
    /// of every Continue as flags, tests only bit 0 of it, and returns no byte count.
    /// </summary>
    internal void ReadContinuedFlags(int count, int flags, ref CharBuffer text) {
        text.SetLength(0);
        text.EnsureCapacity(count);
        bool continued = false;
        while (true) {
            int chunk;
            if ((flags & 1) != 0) {
                chunk = System.Math.Min(count, WritePos - ReadPos >> 1);
                if (!continued) {
                    text.SetUtf16(Data, ReadPos, chunk);
                } else {
                    text.AppendUtf16(Data, ReadPos, chunk);
                }
                ReadPos += chunk << 1;
            } else {
                chunk = System.Math.Min(count, WritePos - ReadPos);
                if (!continued) {
                    text.SetCompressed(Data, ReadPos, chunk);
                } else {
                    text.AppendCompressed(Data, ReadPos, chunk);
                }
                ReadPos += chunk;
            }
            count -= chunk;
            if (count == 0) {
                return;
            }
            ReadRecordHeader();
            if (RecordType() != BiffRecordWriter.RecordType2.Continue) {
                OnEndOfData();
            }
            // Each Continue begins with its own flag byte, as WriteCellValueBlocks writes it.
            flags = ReadByte();
            continued = true;
        }
    }
    internal void SetVisitor(SharedStringTable table) {
        PendingIds = table.ReadEntries(this);
    }
    internal int GetXfIndex() {
        return FormulaNodes.ExternalLink.SelectionItem.smethod_0(ReadUInt16());
    }
    /// <summary>
    /// Reads count pairs of (position, format); a position above maxPosition is reported as
    /// corrupt. Consecutive pairs with the same format collapse into one run, and the array and
    /// count are trimmed to match. For example, formats A, A, B give 2 runs and count becomes 2.
    /// Returns null when count is 0.
    /// </summary>
    internal CharBuffer.TextRun[] ReadCellRanges(ref int count, int maxPosition) {
        CharBuffer.TextRun[] runs = null;
        if (count != 0) {
            runs = new CharBuffer.TextRun[count];
            CellFormat previous = null;
            int used = 0;
            for (int i = 0; i < count; i++) {
                ushort position = ReadUInt16();
                CellFormat format = GetSheetReference();
                if (position > maxPosition) {
                    OnEndOfData();
                }
                if (format != previous) {
                    runs[used++].Set(position, format);
                    previous = format;
                }
            }
            if (used != count) {
                CharBuffer.TextRun[] trimmed = new CharBuffer.TextRun[used];
                ArrayUtil.CopyElements(runs, trimmed, used);
                runs = trimmed;
                count = used;
            }
        }
        return runs;
    }
    internal void ReadNameReference(int offset) {
        offset += ReadPos;
        // Little-endian 16-bit format index; the style XF substitution matches ReadCellReference,
        // but no cell style is set.
        int formatIndex = Data[offset] | Data[offset + 1] << 8;
        Sink = Tracker.Items739A.method_0(formatIndex);
        if (Sink.IsStyleXf()) {
            Sink = Book.GetChartsSubstream();
        }
    }
    internal ColorValue2 ReadColor2() {
        int rgb = ReadInt32();
        // Bits 16-23 are red, 8-15 green and 0-7 blue, so 0x00FF8000 gives (255, 128, 0).
        return ColorValue2.FromRgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
    }
    internal ColorValue2 ReadColorValue() {
        // Consumes 16 bytes in total: a 2-byte kind of which only the low byte is kept, a 2-byte
        // tint, a 4-byte value and 8 skipped bytes.
        ColorValue2.ColorKind kind = (ColorValue2.ColorKind)(byte)ReadUInt16();
        int tint = ReadInt16();
        int value = ReadInt32();
        SkipBytes(8);
        switch (kind) {
        case ColorValue2.ColorKind.Automatic:
            break;
        case ColorValue2.ColorKind.Indexed:
            return ColorValue2.FromIndex(value);
        case ColorValue2.ColorKind.Rgb:
            // Here the low byte is red, the reverse of the byte order used by ReadColor2.
            return ColorValue2.FromRgb(value & 255, value >> 8 & 255, value >> 16 & 255);
        case ColorValue2.ColorKind.Theme:
            SpreadsheetGear.Themes.ColorSchemeIndex schemeIndex = (SpreadsheetGear.Themes.ColorSchemeIndex)value;
            // Theme indices pass through SwapDarkLight before the theme color is built.
            ColorContext.SwapDarkLight(ref schemeIndex);
            return ColorValue2.FromTheme(schemeIndex, tint);
        default:
            OnEndOfData();
            break;
        }
        // Kind Automatic and unknown kinds both end up returning this default value.
        return ColorValue2.Automatic;
    }
    internal void WriteRecordHeader(BiffRecordWriter.RecordType2 type) {
        // ReadPos marks the new header; if a full-sized record (4 + 8224 bytes) would run past
        // 16384 bytes, buffered data is flushed first. For example, ReadPos 8200 gives 16428 >
        // 16384, so a flush happens.
        if (ReadPos + MaxRecordSize + 4 > 16384) {
            FlushToStream();
        }
        Data[ReadPos] = (byte)type;
        // Only the type bytes are written here; the two length bytes are filled later by
        // FinishRecord.
        Data[ReadPos + 1] = (byte)((int)type >> 8);
        ReadPos += 4;
        // ReadPos now points at the body and WritePos equals it, so the body starts empty.
        WritePos = ReadPos;
    }
    internal override void OnEndOfData() {
        GetSync().ThrowCorruptStream();
    }
    internal override void OnError(string message) {
        GetSync().ThrowIOError(message);
    }
    [System.Diagnostics.Conditional("DEBUG")]
    internal void TraceLog(string message) {
    }
    /// <summary>
    /// When the body is full, the record is closed and writing continues in a fresh Continue
    /// record.
    /// </summary>
    internal override void OnFlushRequired() {
        FinishRecord();
        WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
    }
    /// <summary>
    /// position is an absolute output offset. Any part below BaseStream.Position is written
    /// straight into the stream, which is then re-seeked to its end; the rest is copied into Data
    /// at position minus the stream position. For example, stream at 1000, position 998 and count 4
    /// put 2 bytes in the stream and 2 at Data[0].
    /// </summary>
    internal void PatchBytes(byte[] buffer, int offset, int count, uint position) {
        int streamPos = (int)BaseStream.Position;
        if (position < streamPos) {
            int written = System.Math.Min(count, streamPos - (int)position);
            BaseStream.Position = position;
            BaseStream.Write(buffer, offset, written);
            BaseStream.Position = streamPos;
            count -= written;
            if (count == 0) {
                return;
            }
            offset += written;
            position += (uint)written;
        }
        // Data index 0 is treated as the byte just after what BaseStream holds.
        ArrayUtil.CopyBytesAt(buffer, offset, Data, (int)(position - streamPos), count);
    }
    internal void WriteBof(BinaryBuffer.SheetKind kind) {
        // Bof bodies are excluded from encryption by FinishRecord; the fields are fixed apart from
        // the sheet kind.
        WriteRecordHeader(BiffRecordWriter.RecordType2.Bof);
        WriteShort(1536);
        WriteShort((int)kind);
        WriteUInt32(130883497u);
        WriteUInt32(65737u);
        WriteUInt32(1030u);
        FinishRecord();
    }
    internal void WriteSheetReference(CellFormat format) {
        int index = format.Index();
        // Inverse of GetSheetReference: indices of 4 and above are stored one higher, so the value
        // 4 is never written. For example, 4 is stored as 5.
        WriteShort(index >= 4 ? index + 1 : index);
    }
    internal void FinishRecord() {
        // The body length is WritePos minus ReadPos, stored little-endian in header bytes 2-3; it
        // fits because bodies are kept within 8224 bytes.
        int length = WritePos - ReadPos;
        Data[ReadPos - 2] = (byte)length;
        Data[ReadPos - 1] = (byte)(length >> 8);
        if (positions != null) {
            // The type is read back from the header bytes rather than from recordType, which
            // tracks the last record read.
            BiffRecordWriter.RecordType2 type = (BiffRecordWriter.RecordType2)(Data[ReadPos - 4] | Data[ReadPos - 3] << 8);
            if (type != BiffRecordWriter.RecordType2.Deferred) {
                // BytesFlushed + ReadPos - 4 is the header's absolute offset; Deferred records are
                // left out of this bookkeeping entirely.
                positions.BeginRecord(BytesFlushed + ReadPos - 4, length);
                if (type == BiffRecordWriter.RecordType2.Blank || type == BiffRecordWriter.RecordType2.Bof) {
                    positions.SkipBody(length);
                } else {
                    positions.EncryptBody(Data, ReadPos, WritePos);
                }
            }
        }
        // The next header starts directly after this body.
        ReadPos = WritePos;
    }
    internal void WriteRange(int row, int column, CellFormat2 format) {
        WriteShort(row);
        WriteShort(column);
        WriteShort(format.Index());
    }
    internal int WriteCellRange(ref CharBuffer text) {
        int count = text.Length();
        WriteShort(count);
        // Flag 0 stores one byte per character and is used only when the whole text is
        // compressible; otherwise each character takes two bytes. The return value of 3 plus the
        // body bytes matches what ReadRangeOperand consumes.
        int wide = text.IsCompressible() ? 0 : 1;
        WriteByte(wide);
        return 3 + WriteCellValues(ref text, count, wide);
    }
    internal int WriteCellValues(ref CharBuffer text, int count, int wide) {
        if (wide == 0) {
            for (int i = 0; i < count; i++) {
                WriteByte(text.CharAt(i));
            }
            return count;
        }
        for (int i = 0; i < count; i++) {
            WriteShort(text.CharAt(i));
        }
        // Byte count of the written characters: count for 1-byte text, twice that for 2-byte text.
        return count * 2;
    }
    internal void WriteCellRangeWithHeader(ref CharBuffer text) {
        int count = text.Length();
        WriteShort(count);
        WriteCellValueBlocks(count, -1, ref text);
    }
    /// <summary>
    /// A negative flags value means the encoding is chosen per chunk and a flag byte is written.
    /// One byte is reserved for that flag, and only the characters that fit in that chunk are
    /// tested, so each record holds the cheapest encoding for its part. For example, 10000
    /// compressible characters in an empty body write the flag and 8223 characters, and the
    /// remaining 1777 go to a Continue with its own flag byte.
    /// </summary>
    internal void WriteCellValueBlocks(int count, int flags, ref CharBuffer text) {
        int index = 0;
        while (true) {
            if (flags < 0) {
                int chunk = System.Math.Min(count, MaxRecordSize - (WritePos - ReadPos) - 1);
                flags = text.IsCompressible(index, chunk) ? 0 : 1;
                WriteByte(flags & 1);
            }
            int written;
            if ((flags & 1) == 0) {
                written = System.Math.Min(count, MaxRecordSize - (WritePos - ReadPos));
                int end = index + written;
                while (index < end) {
                    WriteByte(text.CharAt(index++));
                }
            } else {
                // Room is halved for 2-byte characters: the shift applies to the whole remaining
                // room, not to MaxRecordSize alone.
                written = System.Math.Min(count, MaxRecordSize - (WritePos - ReadPos) >> 1);
                int end = index + written;
                while (index < end) {
                    WriteShort(text.CharAt(index++));
                }
            }
            count -= written;
            if (count == 0) {
                return;
            }
            FinishRecord();
            WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
            // Resetting flags makes the next Continue start with a fresh flag byte, which
            // ReadContinuedFlags expects.
            flags = -1;
        }
    }
    /// <summary>
    /// Writes value little-endian through the shared Scratch array, so Scratch must not be in use
    /// by the caller.
    /// </summary>
    internal void PatchUInt16(uint position, int value) {
        Scratch[0] = (byte)value;
        Scratch[1] = (byte)(value >> 8);
        PatchBytes(Scratch, 0, 2, position);
    }
    internal void PatchUInt32(uint position, uint value) {
        Scratch[0] = (byte)value;
        Scratch[1] = (byte)(value >> 8);
        Scratch[2] = (byte)(value >> 16);
        Scratch[3] = (byte)(value >> 24);
        PatchBytes(Scratch, 0, 4, position);
    }
    internal void PatchContinuedUInt32(ref Positions.ContinuationPointer pointer, uint position, uint value) {
        Scratch[0] = (byte)value;
        Scratch[1] = (byte)(value >> 8);
        Scratch[2] = (byte)(value >> 16);
        Scratch[3] = (byte)(value >> 24);
        if (positions != null) {
            // Bytes below this boundary belong to records FinishRecord has already encrypted, so
            // the patch is encrypted at pointer first; bytes above it are still plain and are
            // encrypted when their record is finished.
            uint flushed = GetStreamPosition() - (uint)PendingBytes();
            if (position < flushed) {
                positions.EncryptAt(ref pointer, Scratch, 0, 4);
            }
        }
        PatchBytes(Scratch, 0, 4, position);
    }
    internal void WriteNameReference(CellFormat2 format) {
        WriteShort(format.Index());
    }
    internal void WriteWindow2() {
        // Writes an empty-body Begin record; WriteEndOfBlock writes the matching empty End record.
        WriteRecordHeader(BiffRecordWriter.RecordType2.Begin);
        FinishRecord();
    }
    internal void WriteEndOfBlock() {
        WriteRecordHeader(BiffRecordWriter.RecordType2.End);
        FinishRecord();
    }
    internal void SetIndexMap(int[] map) {
        indexMap = map;
    }
    /// <summary>
    /// Without a map, indices pass through unchanged; with one, index must lie within the map's
    /// bounds.
    /// </summary>
    internal int MapIndex(int index) {
        if (indexMap == null) {
            return index;
        }
        return indexMap[index];
    }
    /// <summary>
    /// Numeric values are the 16-bit type codes stored in record headers; some names share a code,
    /// such as CodePage and CodePageAlias, or ParamQry and SxExt.
    /// </summary>
    internal enum RecordType2 {
        DateMode = 34,
        Record0087 = 135,
        AddMenu = 194,
        Array = 545,
        AutoFilter = 158,
        AutoFilterInfo = 157,
        Record087E = 2174,
        Record087F = 2175,
        Backup = 64,
        BlankCell = 513,
        /// <summary>
        /// Bof and Blank bodies are neither encrypted by FinishRecord nor decrypted by
        /// ReadRecordHeader.
        /// </summary>
        Bof = 2057,
        BookBool = 218,
        BoolErr = 517,
        BottomMargin = 41,
        BoundSheet = 133,
        CalcCount = 12,
        CalcMode = 13,
        Cf = 433,
        ClrtClient = 4188,
        CondFmt = 432,
        CodePage = 66,
        CodePageAlias = 66,
        ColInfo = 125,
        /// <summary>
        /// Carries body bytes that did not fit in the previous record; OnRefill accepts it after
        /// any type.
        /// </summary>
        Continue = 60,
        CoordList = 169,
        Country = 140,
        Crn = 90,
        DbCell = 215,
        DCon = 80,
        DConBin = 437,
        DConName = 82,
        DConRef = 81,
        DefaultRowHeight = 549,
        DefColWidth = 85,
        DelMenu = 195,
        Delta = 16,
        Dimensions = 512,
        DocRoute = 184,
        Dsf = 353,
        Dv = 446,
        DVal = 434,
        Record0088 = 136,
        Eof = 10,
        ExternCount = 22,
        ExternName = 35,
        ExternSheet = 23,
        ExtSst = 255,
        /// <summary>
        /// Type used by BeginContinuationFrom; FinishRecord leaves records of this type out of
        /// encryption.
        /// </summary>
        Deferred = 47,
        FileSharing = 91,
        FileSharing2 = 421,
        FilterMode = 155,
        FnGroupCount = 156,
        FnGroupName = 154,
        Font = 49,
        Footer = 21,
        Format = 1054,
        Formula = 6,
        Formula4 = 1030,
        Gcw = 171,
        GridSet = 130,
        Guts = 128,
        HCenter = 131,
        Header = 20,
        HideObj = 141,
        HLink = 440,
        HLinkTooltip = 2048,
        HorizontalPageBreaks = 27,
        ImData = 127,
        Index = 523,
        InterfaceEnd = 226,
        Blank = 225,
        Iteration = 17,
        Label = 516,
        LabelSst = 253,
        LeftMargin = 38,
        LhnGraph = 149,
        LhRecord = 148,
        Lpr = 152,
        MergeCells = 229,
        Mms = 193,
        MsoDrawing = 236,
        /// <summary>
        /// OnRefill lets data run on into a following MsoDrawingGroup record, as it does for
        /// GelFrame below.
        /// </summary>
        MsoDrawingGroup = 235,
        MsoDrawingSelection = 237,
        MulBlank = 190,
        MulRk = 189,
        Name = 24,
        Note = 28,
        Number = 515,
        Obj = 93,
        ObjProtect = 99,
        ObProj = 211,
        Record01BD = 445,
        OleSize = 222,
        Palette = 146,
        Pane = 65,
        ParamQry = 220,
        Password = 19,
        PhoneticPr = 239,
        Pls = 77,
        Precision = 14,
        PrintGridLines = 43,
        PrintHeaders = 42,
        Protect = 18,
        Prot4Rev = 431,
        Prot4RevPass = 444,
        Qsi = 429,
        RecipName = 185,
        RecalcId = 449,
        RefMode = 15,
        RefreshAll = 439,
        RightMargin = 39,
        Rk = 638,
        Row = 520,
        RString = 214,
        SaveRecalc = 95,
        Scenario = 175,
        ScenMan = 174,
        ScenProtect = 221,
        Scl = 160,
        Selection = 29,
        Setup = 161,
        SheetExt = 2146,
        ShrFmla = 1212,
        Sort = 144,
        Sound = 150,
        Sst = 252,
        StandardWidth = 153,
        String = 519,
        Style = 659,
        StyleExt = 2194,
        Sub = 145,
        SupBook = 430,
        SxDb = 198,
        SxDbEx = 290,
        SxDi = 197,
        SxEx = 241,
        SxExt = 220,
        SxFdbType = 443,
        SxFilt = 242,
        SxFormat = 251,
        SxFormula = 259,
        SxFmla = 249,
        SxIdStm = 213,
        SxIvd = 180,
        SxLi = 181,
        SxName = 246,
        SxPair = 248,
        SxPi = 182,
        SxRule = 240,
        SxString = 205,
        SxSelect = 247,
        SxTbl = 208,
        SxTbpg = 210,
        SxTbrgiitm = 209,
        SxVd = 177,
        SxVdEx = 256,
        SxVi = 178,
        SxView = 176,
        SxVs = 227,
        TabId = 317,
        TabIdConf = 234,
        Table = 566,
        Template = 96,
        TopMargin = 40,
        Txo = 438,
        UdDesc = 223,
        Uncalced = 94,
        UserBView = 425,
        UserSViewBegin = 426,
        UserSViewEnd = 427,
        UsesElfs = 352,
        VCenter = 132,
        VerticalPageBreaks = 26,
        Window1 = 61,
        Window2 = 574,
        WindowProtect = 25,
        WriteAccess = 92,
        WriteProt = 134,
        WsBool = 129,
        Xct = 89,
        Xf = 224,
        XfCrc = 2172,
        XfExt = 2173,
        Excel9File = 448,
        Xl5Modify = 354,
        CodeName = 442,
        Ai = 4177,
        AlRuns = 4176,
        Area = 4122,
        AreaFormat = 4106,
        AttachedLabel = 4108,
        AxcExt = 4194,
        AxesUsed = 4166,
        Axis = 4125,
        AxisLineFormat = 4129,
        AxisParent = 4161,
        Bar = 4119,
        Chart3DBarShape = 4191,
        /// <summary>
        /// Written with an empty body by WriteWindow2 and paired with End through WriteEndOfBlock.
        /// </summary>
        Begin = 4147,
        BopPop = 4193,
        BopPopCustom = 4199,
        CatSerRange = 4128,
        Chart = 4098,
        ChartFormat = 4116,
        ChartFormatLink = 4130,
        ChartLine = 4124,
        Dat = 4195,
        DataFormat = 4102,
        DefaultText = 4132,
        DropBar = 4157,
        End = 4148,
        Fbi = 4192,
        Fbi2 = 4200,
        FontX = 4134,
        Frame = 4146,
        GelFrame = 4198,
        IFmt = 4174,
        Legend = 4117,
        LegendException = 4163,
        Line = 4120,
        LineFormat = 4103,
        MarkerFormat = 4105,
        ObjectLink = 4135,
        PrintSize = 51,
        PicF = 4156,
        Pie = 4121,
        PieFormat = 4107,
        PlotArea = 4149,
        PlotGrowth = 4196,
        Pos = 4175,
        Radar = 4158,
        RadarArea = 4160,
        SBaseRef = 4168,
        Scatter = 4123,
        SerAuxErrBar = 4187,
        SerAuxTrend = 4171,
        SerFmt = 4189,
        Series = 4099,
        SeriesList = 4118,
        SeriesText = 4109,
        SerParent = 4170,
        SerToCrt = 4165,
        ShtProps = 4164,
        SiIndex = 4197,
        Surface = 4159,
        Text = 4133,
        Chart3D = 4154,
        Tick = 4126,
        Units = 4097,
        ValueRange = 4127,
        WebPub = 2049,
        ChartFrtInfo = 2128,
        StartBlock = 2129,
        EndBlock = 2130,
        StartObject = 2131,
        EndObject = 2132,
        CatLab = 2133,
        YMult = 2134,
        SxViewLink = 2135,
        PivotChartBits = 2136,
        FrtWrapper = 2137,
        Record085A = 2138,
        DataLabExt = 2154,
        DataLabExtContents = 2155,
        HeaderFooter = 2204,
        CrtLayout12 = 2205,
        CrtMlFrt = 2206,
        ShapePropsStream = 2212,
        TextPropsStream = 2213,
        RichTextStream = 2214,
        CrtLayout12A = 2215,
    }
}
