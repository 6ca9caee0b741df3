/// <summary>
/// Provides stream helpers: a one-way pipe that passes data between a caller and a background
/// worker through a 16384-byte ring buffer, a bounded view over a shared stream, an in-memory copy
/// of a stream, a path classifier and a text reader that either maps bytes to characters or uses a
/// detected decoder. BufferedPipeStream works in one direction only. In write mode, Write fills the
/// ring and WriteBehind drains it to the inner stream. In read mode, ReadAhead fills the ring from
/// the inner stream and Read drains it. Both sides hold the instance lock while they touch indexes,
/// pending and state, and they use Monitor Wait/Pulse to hand off when the ring is full or empty.
/// Every read, write and reposition of an inner stream here goes through the sync object passed in,
/// so several wrappers can share one underlying stream.
/// </summary>
internal class BufferedPipeStream : System.IO.Stream {
    /// <summary>
    /// Running count of bytes handed to the inner stream by WriteToInner; it is a uint, so it wraps
    /// after 2^32 bytes.
    /// </summary>
    private uint totalWritten;
    private const int BufferSize = 16384;
    /// <summary>
    /// Circular store shared by the caller and the worker; the constructor allocates it in write
    /// mode and ReadAhead allocates it in read mode.
    /// </summary>
    private byte[] ringBuffer;
    /// <summary>
    /// Position where the draining side takes the next byte; it wraps to 0 on reaching BufferSize,
    /// as writeIndex does.
    /// </summary>
    private int readIndex;
    private int writeIndex;
    /// <summary>
    /// Bytes between readIndex and writeIndex; when the two indexes are equal, 0 means empty and
    /// BufferSize means full.
    /// </summary>
    private int pending;
    private bool writing;
    /// <summary>
    /// Shared lock held only around inner-stream calls. When both locks are needed, the instance
    /// lock is taken first, and no code takes the instance lock while holding this one.
    /// </summary>
    private object streamLock;
    /// <summary>
    /// Set by Close; the worker checks it so that it finishes instead of parking for more data.
    /// </summary>
    private bool closing;
    /// <summary>
    /// Starts as Idle, the enum default, until the queued worker first runs.
    /// </summary>
    private BufferedPipeStream.PipeState state;
    private System.IO.Stream innerStream;
    
    /// <summary>
    /// The worker is queued at once, but until it runs the state stays Idle, and Read and Write
    /// then use the inner stream directly.
    /// </summary>
    internal BufferedPipeStream(System.IO.Stream inner, bool write, BackgroundWorkQueue queue, object sync) {
        this.innerStream = inner;
        this.writing = write;
        this.streamLock = sync;
        if (write) {
            this.ringBuffer = new byte[BufferSize];
        }
        queue.Enqueue(write ? new QueuedAction(this.WriteBehind) : new QueuedAction(this.ReadAhead));
    }
    
    public override bool CanRead {
        get {
            return !this.writing;
        }
    }
    
    public override bool CanSeek {
        get {
            return false;
        }
    }
    
    public override bool CanWrite {
        get {
            return this.writing;
        }
    }
    
    public override long Length {
        get {
            throw new System.Exception();
        }
    }
    
    public override long Position {
        get {
            throw new System.Exception();
        }
        set {
            throw new System.Exception();
        }
    }
    
    private void ThrowIfFaulted() {
        if (this.state == BufferedPipeStream.PipeState.Faulted) {
            throw new System.IO.IOException();
        }
    }
    
    public override void Flush() {
    }
    
    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        throw new System.InvalidOperationException();
    }
    
    public override void SetLength(long value) {
        throw new System.InvalidOperationException();
    }
    
    /// <summary>
    /// Each pass first publishes the bytes read on the previous pass (start, bytesRead and
    /// requested carry across the lock release), then chooses the next free run and reads into it
    /// outside the instance lock, so Read can drain meanwhile.
    /// </summary>
    public void ReadAhead() {
        int start = 0;
        int bytesRead = 0;
        int requested = 0;
        int capacity = 0;
        try {
            while (true) {
                lock (this) {
                    if (this.closing) {
                        if (this.state == BufferedPipeStream.PipeState.Active) {
                            System.Threading.Monitor.Pulse(this);
                        }
                        this.state = BufferedPipeStream.PipeState.Done;
                        break;
                    }
                    switch (this.state) {
                        case BufferedPipeStream.PipeState.Active:
                            // Read only waits when pending is 0, so a pulse is needed only on the
                            // move from empty to non-empty.
                            if (this.pending == 0) {
                                System.Threading.Monitor.Pulse(this);
                            }
                            this.pending += bytesRead;
                            this.writeIndex += bytesRead;
                            if (this.writeIndex == BufferSize) {
                                this.writeIndex = 0;
                            }
                            break;
                        case BufferedPipeStream.PipeState.Idle:
                            long remaining;
                            lock (this.streamLock) {
                                remaining = this.innerStream.Length - this.innerStream.Position;
                            }
                            if (remaining == 0L) {
                                this.state = BufferedPipeStream.PipeState.Done;
                                return;
                            }
                            // One extra byte is requested so that the read reaching the end
                            // returns short: with 100 bytes left, capacity is 101, the first read
                            // asks for 101 and gets 100, and the next pass sees bytesRead <
                            // requested and stops.
                            capacity = (int)System.Math.Min(BufferSize, remaining + 1L);
                            this.ringBuffer = new byte[capacity];
                            this.state = BufferedPipeStream.PipeState.Active;
                            break;
                    }
                    // A short read marks the end of the data; the bytes just counted stay readable
                    // while the state becomes Done.
                    if (bytesRead < requested) {
                        lock (this.streamLock) {
                        }
                        this.state = BufferedPipeStream.PipeState.Done;
                        break;
                    }
                    // Ring full: park until Read frees space and pulses (Read pulses whenever the
                    // state is Waiting). Close also pulses, hence the closing check after waking.
                    if (this.pending == BufferSize) {
                        this.state = BufferedPipeStream.PipeState.Waiting;
                        System.Threading.Monitor.Wait(this);
                        if (this.closing) {
                            this.state = BufferedPipeStream.PipeState.Done;
                            break;
                        }
                        this.state = BufferedPipeStream.PipeState.Active;
                    }
                    start = this.writeIndex;
                    // The free run extends from writeIndex up to readIndex when the reader is
                    // ahead, otherwise up to the capacity end; wrapping is handled on a later
                    // pass.
                    requested = ((this.readIndex > this.writeIndex) ? (this.readIndex - this.writeIndex) : (capacity - this.writeIndex));
                    if (requested == 0) {
                        this.state = BufferedPipeStream.PipeState.Done;
                        break;
                    }
                }
                // The inner read runs outside the instance lock so Read is not blocked during I/O.
                lock (this.streamLock) {
                    bytesRead = this.innerStream.Read(this.ringBuffer, start, requested);
                }
            }
        }
        catch (System.Exception ex) {
            // Marking Faulted and pulsing wakes a Read waiting on an empty ring, which then throws
            // IOException; the original exception is rethrown to the queue.
            lock (this) {
                this.state = BufferedPipeStream.PipeState.Faulted;
                System.Threading.Monitor.Pulse(this);
            }
            throw ex;
        }
    }
    
    /// <summary>
    /// Loops until count is satisfied, copying at most one contiguous run of the ring per pass.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        int total = 0;
        int start;
        int chunk;
        while (count > 0) {            
            lock (this) {
                // With nothing buffered, the state decides the outcome. Idle or Waiting means the
                // worker is not filling the ring, so the call reads straight from the inner stream
                // and adds that to what it already copied. Done returns what was copied. Active
                // waits for ReadAhead's pulse.
                while (this.pending == 0) {
                    switch (this.state) {
                        case BufferedPipeStream.PipeState.Idle:                            
                        case BufferedPipeStream.PipeState.Waiting:
                            lock (this.streamLock) {                                
                                return total + this.innerStream.Read(buffer, offset, count);
                            }
                        case BufferedPipeStream.PipeState.Done:                            
                            lock (this.streamLock) {                                
                                return total;
                            }
                        case BufferedPipeStream.PipeState.Faulted:
                            throw new System.IO.IOException();
                        case BufferedPipeStream.PipeState.Active:
                            System.Threading.Monitor.Wait(this);
                            break;
                    }                    
                }
                start = this.readIndex;
                // The chunk is limited by the buffer end, by pending and by count. Example:
                // readIndex 16000, pending 1000 and count 5000 give 384 bytes now, and the rest
                // comes from index 0 on the next pass.
                chunk = System.Math.Min(BufferSize - start, this.pending);
                if (count < chunk) {
                    chunk = count;
                }
                ArrayUtil.CopyBytesAt(this.ringBuffer, start, buffer, offset, chunk);
                this.readIndex += chunk;
                this.pending -= chunk;
                if (this.readIndex == BufferSize) {
                    this.readIndex = 0;
                }
                // Space was just freed, so a ReadAhead parked on a full ring can continue.
                if (this.state == BufferedPipeStream.PipeState.Waiting) {
                    System.Threading.Monitor.Pulse(this);
                }
            }            
            offset += chunk;
            count -= chunk;
            total += chunk;
        }
        return total;
    }
    
    /// <summary>
    /// Each pass first retires the chunk written on the previous pass, then waits for data and
    /// chooses the next contiguous run to write.
    /// </summary>
    public void WriteBehind() {
        int start = 0;
        int chunk = 0;
        try {            
            while (true) {
                lock (this) {
                    if (this.state == BufferedPipeStream.PipeState.Active) {
                        // Write waits only when the ring is full, so a pulse is needed only when
                        // this drain frees the first space.
                        if (this.pending == BufferSize) {
                            System.Threading.Monitor.Pulse(this);
                        }
                        this.pending -= chunk;
                        this.readIndex += chunk;
                        if (this.readIndex == BufferSize) {
                            this.readIndex = 0;
                        }
                    }
                    // Empty ring: if Close has run, finish. Otherwise reset both indexes to 0 so
                    // new data starts contiguous, and park as Waiting, which tells Write to pulse.
                    while (this.pending == 0) {
                        if (this.closing) {
                            if (this.state == BufferedPipeStream.PipeState.Active) {
                                System.Threading.Monitor.Pulse(this);
                            }
                            this.state = BufferedPipeStream.PipeState.Done;
                            return;
                        }
                        this.writeIndex = 0;
                        this.readIndex = 0;
                        this.state = BufferedPipeStream.PipeState.Waiting;
                        System.Threading.Monitor.Wait(this);
                    }
                    start = this.readIndex;
                    // The run reaches writeIndex, or the buffer end if the data wraps. Example:
                    // readIndex 16000 and writeIndex 200 give 384 bytes now and 200 on the next
                    // pass.
                    chunk = ((this.writeIndex > start) ? (this.writeIndex - start) : (BufferSize - start));
                    this.state = BufferedPipeStream.PipeState.Active;
                }
                // The inner write runs outside the instance lock so Write can keep filling the
                // ring meanwhile.
                this.WriteToInner(this.ringBuffer, start, chunk);
            }
        }
        catch (System.Exception ex) {
            lock (this) {
                this.state = BufferedPipeStream.PipeState.Faulted;
                System.Threading.Monitor.Pulse(this);
            }
            throw ex;
        }
    }
    
    private static bool UseGlobalLock(uint total) {
        return false;
    }
    
    /// <summary>
    /// Serialises this write against other wrappers sharing streamLock.
    /// </summary>
    private void WriteToInner(byte[] data, int offset, int count) {
        this.totalWritten += (uint)count;
        lock (this.streamLock) {
            if (BufferedPipeStream.UseGlobalLock(this.totalWritten)) {
                BufferedPipeStream.globalMutex.WaitOne(-1, false);
                try {
                    this.innerStream.Write(data, offset, count);
                }
                finally {
                    BufferedPipeStream.globalMutex.ReleaseMutex();
                }
            } else {
                this.innerStream.Write(data, offset, count);
            }
        }
    }
    
    /// <summary>
    /// Caller-side form of one WriteBehind step, used under the instance lock when the worker is
    /// not active. It writes one contiguous run, so a wrapped ring needs two calls to empty.
    /// </summary>
    private void FlushChunk() {
        int start = this.readIndex;
        int chunk = (this.writeIndex > start) ? (this.writeIndex - start) : (BufferSize - start);
        this.WriteToInner(this.ringBuffer, start, chunk);
        this.pending -= chunk;
        this.readIndex += chunk;
        if (this.readIndex == BufferSize) {
            this.readIndex = 0;
        }
    }
    
    /// <summary>
    /// Copies into the ring in contiguous pieces. When the ring is full, the caller flushes a chunk
    /// itself if the worker is Idle or Waiting, or waits for the worker's pulse if it is Active.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count) {        
        while (count > 0) {
            int start;
            int chunk;
            
            lock (this) {
                while (this.pending == BufferSize) {
                    this.ThrowIfFaulted();
                    switch (this.state) {
                        case BufferedPipeStream.PipeState.Idle:                        
                        case BufferedPipeStream.PipeState.Waiting:
                            this.FlushChunk();
                            break;
                        case BufferedPipeStream.PipeState.Active:
                            System.Threading.Monitor.Wait(this);
                            break;
                    }
                }
                this.ThrowIfFaulted();
                start = this.writeIndex;
                // Limited by the room up to the buffer end, by the free space and by count.
                chunk = System.Math.Min(BufferSize - start, BufferSize - this.pending);
                if (count < chunk) {
                    chunk = count;
                }
                ArrayUtil.CopyBytesAt(buffer, offset, this.ringBuffer, start, chunk);
                // Pulsing before pending is updated is fine because the woken worker cannot run
                // until this lock is released.
                if (this.state == BufferedPipeStream.PipeState.Waiting) {
                    System.Threading.Monitor.Pulse(this);
                }
                this.pending += chunk;
                this.writeIndex += chunk;
                if (this.writeIndex == BufferSize) {
                    this.writeIndex = 0;
                }
            }
            offset += chunk;
            count -= chunk;
        }
    }
    
    /// <summary>
    /// closing is set first so that any later decision by the worker sees it. Faults are rethrown
    /// here before anything is flushed.
    /// </summary>
    public override void Close() {
        lock (this) {
            this.closing = true;
            this.ThrowIfFaulted();
            if (this.writing) {
                // In write mode, waits until the worker leaves Active; WriteBehind pulses when it
                // ends on closing or frees a full ring.
                while (this.state == BufferedPipeStream.PipeState.Active) {
                    System.Threading.Monitor.Wait(this);
                    this.ThrowIfFaulted();
                }
                switch (this.state) {
                    case BufferedPipeStream.PipeState.Idle:
                        if (this.pending != 0) {
                            this.FlushChunk();
                        }
                        break;
                    // The pulse only takes effect after Close releases the lock. By then the two
                    // flushes have emptied a possibly wrapped ring, so the worker sees pending 0
                    // with closing set and finishes.
                    case BufferedPipeStream.PipeState.Waiting:
                        System.Threading.Monitor.Pulse(this);
                        if (this.pending != 0) {
                            this.FlushChunk();
                        }
                        if (this.pending != 0) {
                            this.FlushChunk();
                        }
                        break;
                }
            } else {
                // In read mode, a parked ReadAhead is woken so it sees closing and ends; an active
                // one is waited for, since it pulses when it notices closing.
                switch (this.state) {
                    case BufferedPipeStream.PipeState.Waiting:
                        System.Threading.Monitor.Pulse(this);
                        break;
                    case BufferedPipeStream.PipeState.Active:
                        System.Threading.Monitor.Wait(this);
                        this.ThrowIfFaulted();
                        break;
                }
            }
        }
        // The inner stream is closed under the shared lock so it cannot close during another
        // wrapper's read or write.
        lock (this.streamLock) {
            if (BufferedPipeStream.UseGlobalLock(this.totalWritten)) {
                BufferedPipeStream.globalMutex.WaitOne(-1, false);
                try {
                    this.innerStream.Close();
                }
                finally {
                    BufferedPipeStream.globalMutex.ReleaseMutex();
                }
            } else {
                this.innerStream.Close();
            }
        }
    }
    
    private static System.Threading.Mutex globalMutex = new System.Threading.Mutex(false);
    
    /// <summary>
    /// Idle: the worker has not run. Waiting: the worker is parked in Wait. Active: the worker is
    /// moving data. Done: the worker has finished. Faulted: the worker threw.
    /// </summary>
    private enum PipeState {
        Idle,
        Waiting,
        Active,
        Done,
        Faulted
    }
}

/// <summary>
/// A MemoryStream holding a copy of the unread remainder of another stream.
/// </summary>
internal class ChunkStream2 : System.IO.MemoryStream {
    
    internal ChunkStream2() {
    }
    
    private ChunkStream2(byte[] data) : base(data) {
    }
    
    /// <summary>
    /// If the remaining length fits in an int, an exact-size array is filled in a loop, because
    /// Read may return fewer bytes than asked. A short result is copied into an expandable stream;
    /// a full one wraps the array directly, which gives a fixed-capacity stream. Lengths beyond int
    /// range, and streams whose Length or Position throws NotSupportedException, fall through to
    /// copying in 4096-byte chunks.
    /// </summary>
    internal static ChunkStream2 FromStream(System.IO.Stream source) {
        byte[] array;
        try {
            long length = source.Length - source.Position;
            if (length == (int)length) {
                array = new byte[length];
                int total = 0;
                int read;
                while (total < array.Length && (read = source.Read(array, total, array.Length - total)) > 0) {
                    total += read;
                }
                if (total < array.Length) {
                    ChunkStream2 partial = new ChunkStream2();
                    partial.Write(array, 0, total);
                    return partial;
                }
                return new ChunkStream2(array);
            }
        }
        catch (System.NotSupportedException) {
        }
        array = new byte[4096];
        ChunkStream2 stream = new ChunkStream2();
        int count;
        while ((count = source.Read(array, 0, 4096)) > 0) {
            stream.Write(array, 0, count);
        }
        return stream;
    }
    
    /// <summary>
    /// MemoryStream.WriteTo writes the whole contents, whatever the current Position.
    /// </summary>
    internal void WriteContentsTo(System.IO.Stream target, bool flag) {
        base.WriteTo(target);
    }
}

internal class PathClassifier {
    
    /// <summary>
    /// Decides from the leading characters; null or empty input is Relative with isAbsolute false
    /// and scheme None.
    /// </summary>
    internal static PathClassifier.PathKind ClassifyPath(string path, out bool isAbsolute, out PathClassifier.UriScheme scheme) {
        isAbsolute = false;
        scheme = PathClassifier.UriScheme.None;
        if (path != null && path.Length != 0) {
            char first = path[0];
            char second = (path.Length >= 2) ? path[1] : '\0';
            // "\\server\share" gives Unc and absolute; "\dir" gives Local with isAbsolute left
            // false.
            if (first == '\\') {
                if (second != '\\') {
                    return PathClassifier.PathKind.Local;
                }
                isAbsolute = true;
                return PathClassifier.PathKind.Unc;
            }
            // "/a/b" gives Url, not absolute, with no scheme.
            if (first == '/') {
                isAbsolute = false;
                scheme = PathClassifier.UriScheme.None;
                return PathClassifier.PathKind.Url;
            }
            if (first == 'h') {
                if (path.StartsWith("http://")) {
                    isAbsolute = true;
                    scheme = PathClassifier.UriScheme.Http;
                    return PathClassifier.PathKind.Url;
                }
                if (path.StartsWith("https://")) {
                    isAbsolute = true;
                    scheme = PathClassifier.UriScheme.Https;
                    return PathClassifier.PathKind.Url;
                }
            } else if (first == 'f') {
                if (path.StartsWith("file://")) {
                    isAbsolute = true;
                    scheme = PathClassifier.UriScheme.File;
                    return PathClassifier.PathKind.Url;
                }
            }
            // A letter followed by ':' (for example "C:\x" or "c:") gives Local and absolute.
            if (second == ':') {
                if ((first >= 'A' && first <= 'Z') || (first >= 'a' && first <= 'z')) {
                    isAbsolute = true;
                    return PathClassifier.PathKind.Local;
                }
            }
            // From the second character on, the first '/', ':' or '\' decides: "a/b" gives Url,
            // "ab:c" gives absolute Url with scheme Drive, "a\b" gives Local, and none of them
            // gives Relative. In "ab/c:d", the '/' comes first, so the result is Url.
            for (int i = 1; i < path.Length; i++) {
                char c = path[i];
                switch (c) {
                    case '/':
                        return PathClassifier.PathKind.Url;
                    case ':':
                        isAbsolute = true;
                        scheme = PathClassifier.UriScheme.Drive;
                        return PathClassifier.PathKind.Url;
                    default:
                        if (c == '\\') {
                            return PathClassifier.PathKind.Local;
                        }
                        break;
                }
            }
            return PathClassifier.PathKind.Relative;
        }
        return PathClassifier.PathKind.Relative;
    }
    
    internal enum PathKind {
        Relative,
        Url,
        Local,
        Unc
    }
    
    internal enum UriScheme {
        None,
        Http,
        Https,
        File,
        Drive
    }
}

/// <summary>
/// A window of a shared stream starting at start; position is relative to that offset, and every
/// inner access takes streamLock.
/// </summary>
internal class SubStream : System.IO.Stream {
    
    internal SubStream(System.IO.Stream inner, long start, long length, object sync) {
        this.innerStream = inner;
        this.start = start;
        this.length = length;
        this.streamLock = sync;
    }
    
    public override bool CanRead {
        get {
            return this.innerStream.CanRead;
        }
    }
    
    public override bool CanSeek {
        get {
            return true;
        }
    }
    
    public override bool CanWrite {
        get {
            return this.innerStream.CanWrite;
        }
    }
    
    public override long Length {
        get {
            return this.length;
        }
    }
    
    public override long Position {
        get {
            return this.position;
        }
        set {
            if (value < 0L || value > this.start + this.length) {
                throw new System.ArgumentOutOfRangeException();
            }
            this.position = value;
        }
    }
    
    /// <summary>
    /// Does nothing, so the shared inner stream stays open for other views.
    /// </summary>
    public override void Close() {
    }
    
    public override void Flush() {
    }
    
    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        switch (origin) {
            case System.IO.SeekOrigin.Begin:
                this.Position = offset;
                break;
            case System.IO.SeekOrigin.Current:
                this.Position = this.position + offset;
                break;
            case System.IO.SeekOrigin.End:
                this.Position = this.length + offset;
                break;
        }
        return this.position;
    }
    
    public override void SetLength(long value) {
        throw new System.NotSupportedException();
    }
    
    /// <summary>
    /// count is clamped to what is left in the window: length 100, position 90 and count 50 read
    /// 10. The inner position is set on every call because other views sharing the stream move it.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        if (count > this.length - this.position) {
            count = (int)(this.length - this.position);
        }
        int result;
        lock (this.streamLock) {
            this.innerStream.Position = this.start + this.position;
            result = this.innerStream.Read(buffer, offset, count);
        }
        this.position += result;
        return result;
    }
    
    /// <summary>
    /// Writes are not clamped; writing past the end extends the window length.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count) {
        lock (this.streamLock) {
            this.innerStream.Position = this.start + this.position;
            this.innerStream.Write(buffer, offset, count);
        }
        this.position += count;
        if (this.position > this.length) {
            this.length = this.position;
        }
    }
    
    private System.IO.Stream innerStream;
    
    private long start;
    
    private long length = 0L;
    
    private object streamLock;
    
    private long position;
}

/// <summary>
/// A TextReader that either turns each byte into one character or, once an encoding is set, decodes
/// the buffered bytes in bulk.
/// </summary>
internal class CsvSource : System.IO.TextReader {
    private byte[] buffer;
    private int bufferPos;
    private int bufferLength;
    /// <summary>
    /// Decoded characters waiting to be returned, used only when a decoder is set; charPos and
    /// charLength mark the unread part.
    /// </summary>
    private char[] chars;
    private int charPos;
    private int charLength;
    private System.IO.Stream stream;
    private System.Text.Decoder decoder;
    /// <summary>
    /// A character stashed by Peek, or -1 when none is stashed.
    /// </summary>
    private int peeked;
    private bool endOfStream;
    /// <summary>
    /// Byte count of the matched preamble, skipped by ResetPosition when a decoder is set.
    /// </summary>
    private int preambleLength;
    
    /// <summary>
    /// The buffer is min(4096, Length) bytes, and the first block is read at once so DetectEncoding
    /// can inspect the start; the source must support Length.
    /// </summary>
    internal CsvSource(System.IO.Stream source) {
        this.stream = source;
        int size = 4096;
        long length = source.Length;
        if (length < 4096L) {
            size = (int)length;
        }
        this.buffer = new byte[size];
        this.bufferLength = source.Read(this.buffer, 0, size);
        this.peeked = -1;
    }
    
    /// <summary>
    /// Values in the table's range after 0x80 are replaced from HighChars, and any other byte value
    /// is used as the character code.
    /// </summary>
    private static char MapByte(char value) {
        if (value >= '\u0080' && value - '\u0080' < CsvSource.HighChars.Length) {
            return CsvSource.HighChars[value - '\u0080'];
        }
        return value;
    }
    
    private static char MapChar(char value) {
        return value;
    }
    
    /// <summary>
    /// A stashed Peek result is returned first. Without a decoder, each byte is one character. With
    /// a decoder, all buffered bytes are decoded at once, the first character is returned, and the
    /// rest are served from chars.
    /// </summary>
    public override int Read() {
        if (this.peeked != -1) {
            char result = (char)this.peeked;
            this.peeked = -1;
            return result;
        }
        if (this.decoder == null) {
            if (this.bufferPos < this.bufferLength) {
                return CsvSource.MapByte((char)this.buffer[this.bufferPos++]);
            }
            this.FillBuffer();
            if (this.bufferPos < this.bufferLength) {
                return CsvSource.MapByte((char)this.buffer[this.bufferPos++]);
            }
        } else {
            if (this.charPos < this.charLength) {
                return CsvSource.MapChar(this.chars[this.charPos++]);
            }
            if (this.bufferPos == this.bufferLength) {
                this.FillBuffer();
            }
            int available = this.bufferLength - this.bufferPos;
            if (available != 0) {
                // flush is false, so an incomplete trailing byte sequence stays in the decoder's
                // state for the next call.
                int charCount = this.decoder.GetCharCount(this.buffer, this.bufferPos, available, false);
                if (charCount != 0) {
                    if (this.chars == null || this.chars.Length < charCount) {
                        this.chars = new char[charCount];
                    }
                    this.charLength = this.decoder.GetChars(this.buffer, this.bufferPos, available, this.chars, 0);
                    this.bufferPos = this.bufferLength;
                    this.charPos = 1;
                    return CsvSource.MapChar(this.chars[0]);
                }
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Moves any unread tail to the front and fills the remaining space. A zero-byte read sets
    /// endOfStream, and later calls then do nothing until ResetPosition clears it.
    /// </summary>
    private void FillBuffer() {
        if (!this.endOfStream) {
            if (this.bufferPos < this.bufferLength) {
                int remaining = this.bufferLength - this.bufferPos;
                ArrayUtil.CopyBytesAt(this.buffer, this.bufferPos, this.buffer, 0, remaining);
                this.bufferLength = remaining;
            } else {
                this.bufferLength = 0;
            }
            int read = this.stream.Read(this.buffer, this.bufferLength, this.buffer.Length - this.bufferLength);
            this.bufferLength += read;
            this.bufferPos = 0;
            if (read == 0) {
                this.endOfStream = true;
            }
        }
    }
    
    /// <summary>
    /// The next Read returns the stashed value. At the end of data the stash is -1, the same as
    /// none, so the end stays reported.
    /// </summary>
    public override int Peek() {
        return this.peeked = this.Read();
    }
    
    /// <summary>
    /// Consumes characters with code 0 and returns the first other value, or -1 at the end.
    /// </summary>
    internal int PeekNonZero() {
        int i;
        while (true) {
            i = this.Peek();
            if (i != 0) {
                break;
            }
            this.Read();
        }
        return i;
    }
    
    internal void SetEncoding(System.Text.Encoding encoding) {
        this.decoder = ((encoding != null) ? encoding.GetDecoder() : null);
    }
    
    internal bool HasPreamble() {
        return this.preambleLength != 0;
    }
    
    /// <summary>
    /// Picks the first encoding, in GetEncodings order, whose non-empty preamble matches the start
    /// of the buffer. If none matches, the decoder becomes null and the reader maps bytes one to
    /// one. It then rewinds so reading starts from the beginning.
    /// </summary>
    internal void DetectEncoding() {
        System.Text.Encoding encoding = null;
        foreach (System.Text.EncodingInfo encodingInfo in System.Text.Encoding.GetEncodings()) {
            encoding = encodingInfo.GetEncoding();
            byte[] preamble = encoding.GetPreamble();
            if (preamble.Length != 0 && this.bufferLength >= preamble.Length) {
                for (int i = 0; i < preamble.Length; i++) {
                    if (preamble[i] != this.buffer[i]) {
                        encoding = null;
                        break;
                    }
                }
                if (encoding != null) {
                    this.preambleLength = preamble.Length;
                    break;
                }
            }
        }
        this.SetEncoding(encoding);
        this.ResetPosition();
    }
    
    internal void ResetPosition() {
        // If the stream has only advanced by the initial block, the buffer already holds its
        // start; otherwise the stream is rewound and refilled, which needs a seekable stream.
        if (this.bufferLength != this.stream.Position) {
            this.stream.Seek(0L, System.IO.SeekOrigin.Begin);
            this.bufferLength = this.stream.Read(this.buffer, 0, this.buffer.Length);
        }
        this.charPos = (this.charLength = (this.bufferPos = 0));
        this.endOfStream = false;
        this.peeked = -1;
        if (this.decoder != null) {
            // With a decoder, the preamble bytes are skipped and the decoder's leftover state is
            // discarded.
            this.bufferPos = this.preambleLength;
            this.decoder.Reset();
        }
    }
    
    /// <summary>
    /// Replacement characters for MapByte, indexed by byte value minus 0x80.
    /// </summary>
    private static char[] HighChars = new char[] {
        '€',
        '\u0081',
        '‚',
        'ƒ',
        '„',
        '…',
        '†',
        '‡',
        'ˆ',
        '‰',
        'Š',
        '‹',
        'Œ',
        '\u008d',
        'Ž',
        '\u008f',
        '\u0090',
        '‘',
        '’',
        '“',
        '”',
        '•',
        '–',
        '—',
        '˜',
        '™',
        'š',
        '›',
        'œ',
        '\u009d',
        'ž',
        'Ÿ'
    };
}
