/*
 * Holds three independent pieces: assertion helpers that throw AssertionException, an RC4 stream
 * cipher behind IBufferWriter, and a SHA-1 hasher. For a hash, InitializeState resets the chaining
 * words, HashCore is called any number of times and buffers partial input while feeding each full
 * 64-byte block to ProcessBlock, and FinishHash pads through HashCore before writing the
 * big-endian digest. PadLastBlock followed by ResetAndDigest hashes one block prepared in the
 * internal buffer. The cipher's SetKey builds a 256-byte permutation that Encrypt and Skip keep
 * stepping through the shared x and y indexes, and Reset rebuilds it from the stored key.
 */
using System;

internal partial class AssertHelper
{
    /// <summary>
    /// Volatile, so a write made on one thread is seen by reads on other threads without caching.
    /// </summary>
    internal static volatile bool shutdownRequested;

    // Methods
    internal static void WriteMessage(string message)
    {
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), calls to this method, including evaluation of their
    /// arguments, are removed from builds that do not define DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    internal static void Assert(bool condition)
    {
        if (!condition)
        {
            Fail(null);
        }
    }

    /// <summary>
    /// Unlike Assert, this check stays in every build and throws through Fail whenever condition is
    /// false.
    /// </summary>
    internal static void AssertAlways(bool condition)
    {
        if (!condition)
        {
            Fail(null);
        }
    }

    /// <summary>
    /// Also removed, together with its arguments, in builds without DEBUG, so building the message
    /// costs nothing there.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    internal static void AssertWithMessage(bool condition, string message)
    {
        if (!condition)
        {
            Fail(message);
        }
    }

    internal static void AssertAlwaysWithMessage(bool condition, string message)
    {
        if (!condition)
        {
            Fail(message);
        }
    }

    /// <summary>
    /// Never returns normally. A null message picks the parameterless constructor, so the exception
    /// text is just the fixed prefix without a trailing colon.
    /// </summary>
    internal static void Fail(string message)
    {
        if (message == null)
        {
            throw new AssertionException();
        }
        throw new AssertionException(message);
    }

    // Nested Types
    public class AssertionException : System.Exception
    {
        // Methods
        public AssertionException() : base("SG.Diagnostics.Debug.AssertionException")
        {
        }

        /// <summary>
        /// The caller's text is appended after the fixed prefix and a colon, so the type name
        /// always leads the exception message.
        /// </summary>
        public AssertionException(string message) : base("SG.Diagnostics.Debug.AssertionException:" + message)
        {
        }
    }
}

/// <summary>
/// RC4 keystream generator: a 256-byte permutation plus two indexes, advanced one step per byte.
/// Encryption and decryption are the same XOR with the keystream.
/// </summary>
internal class Rc4Cipher : IBufferWriter
{
    // Fields
    private int x;
    /// <summary>
    /// x and y are the two permutation indexes, always kept within 0..255 by byte casts.
    /// </summary>
    private int y;
    /// <summary>
    /// Kept by reference only so Reset can replay the key schedule. Changes a caller makes later to
    /// that array change what Reset produces.
    /// </summary>
    private byte[] key;
    /// <summary>
    /// The 256-entry permutation that both Encrypt and Skip read and swap in place.
    /// </summary>
    private byte[] state = new byte[0x100];

    // Methods
    internal Rc4Cipher()
    {
    }

    /// <summary>
    /// Runs the key schedule at once. The parameterless constructor leaves the state all zero until
    /// SetKey is called.
    /// </summary>
    internal Rc4Cipher(byte[] keyBytes)
    {
        ((IBufferWriter)this).SetKey(keyBytes);
    }

    /// <summary>
    /// Produces an independent copy: the permutation is copied into this object's own array and the
    /// key is cloned, so the two ciphers advance separately from the same point. The source must
    /// already have a key, because its key array is cloned.
    /// </summary>
    internal Rc4Cipher(Rc4Cipher other)
    {
        this.x = other.x;
        this.y = other.y;
        Array.Copy(other.state, this.state, 0x100);
        this.key = (byte[])other.key.Clone();
    }

    /// <summary>
    /// Lets a caller fork the keystream, for example to try a decryption and then continue from the
    /// saved position.
    /// </summary>
    IBufferWriter IBufferWriter.Clone()
    {
        return new Rc4Cipher(this);
    }

    /// <summary>
    /// Key schedule: the permutation starts as identity and each entry is swapped with index j,
    /// where j accumulates the entry and a key byte modulo 256 through the byte cast. The key index
    /// is i &amp; 15, so exactly the first 16 key bytes are used, cycled 16 times. Any further
    /// bytes are ignored, and a shorter key makes the indexing throw.
    /// </summary>
    void IBufferWriter.SetKey(byte[] keyBytes)
    {
        this.key = keyBytes;
        Rc4Cipher cipher = this;
        // Resets both indexes, so a re-key also restarts the keystream from its first byte.
        cipher.y = cipher.x = 0;
        byte[] s = this.state;
        int j;
        for (int i = 0; i < 0x100; i++)
        {
            s[i] = (byte)i;
        }
        j = 0;
        for (int i = 0; i < 0x100; i++)
        {
            j = (byte)((j + s[i]) + keyBytes[i & 15]);
            byte tmp = s[i];
            s[i] = s[j];
            s[j] = tmp;
        }
    }

    /// <summary>
    /// Advances the keystream by count bytes without touching any data, performing the same index
    /// steps and swaps Encrypt would. Calling Skip(n) and then Encrypt gives the same output as
    /// encrypting n dummy bytes first. A count of zero or less leaves the state unchanged.
    /// </summary>
    void IBufferWriter.Skip(int count)
    {
        // Works on local copies and writes them back at the end, so state is only saved once the
        // loop finishes.
        int x = this.x;
        int y = this.y;
        byte[] s = this.state;
        for (int n = 0; n < count; n++)
        {
            x = (byte)(x + 1);
            y = (byte)(y + s[x]);
            byte tmp = s[x];
            s[x] = s[y];
            s[y] = tmp;
        }
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// XORs data[start..end) in place with the keystream. end is exclusive, and start &gt;= end
    /// does nothing. The state carries over between calls, so encrypting a buffer in two pieces
    /// gives the same bytes as one call over the whole range.
    /// </summary>
    void IBufferWriter.Encrypt(byte[] data, int start, int end)
    {
        int x = this.x;
        int y = this.y;
        byte[] s = this.state;
        while (start < end)
        {
            x = (byte)(x = (byte)(x + 1));
            // sx keeps the old s[x] so the swap needs no temporary: after these two stores s[x]
            // holds the old s[y] and s[y] holds sx.
            int sx = s[x];
            y = (byte)(y + sx);
            s[x] = s[y];
            s[y] = (byte)sx;
            // s[x] + sx is therefore the sum of the two swapped entries, taken modulo 256 by the
            // byte cast, which selects the keystream byte.
            data[start] = (byte)(data[start] ^ s[(byte)(s[x] + sx)]);
            start++;
        }
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Because the output is data XOR keystream, running the same operation again from the same
    /// state restores the plaintext.
    /// </summary>
    void IBufferWriter.Decrypt(byte[] data, int start, int end)
    {
        ((IBufferWriter)this).Encrypt(data, start, end);
    }

    void IBufferWriter.imethod_4(int value)
    {
    }

    /// <summary>
    /// Rebuilds the permutation from the stored key and zeroes x and y, returning to the first
    /// keystream byte.
    /// </summary>
    void IBufferWriter.Reset()
    {
        ((IBufferWriter)this).SetKey(this.key);
    }
}

/// <summary>
/// SHA-1 over byte arrays, with five 32-bit chaining words, a running byte count and a 64-byte
/// buffer for partial blocks. All state lives in fields, so one instance can run only one hash at a
/// time, though it can be reused one hash after another.
/// </summary>
internal class Sha1Hasher : IDisposable
{
    // Fields
    private const int BlockSize = 0x40;
    /// <summary>
    /// Digest length in bytes: five 32-bit words written big-endian by WriteDigest.
    /// </summary>
    private const int HashSize = 20;
    private uint h0;
    private uint h1;
    private uint h2;
    private uint h3;
    private uint h4;
    /// <summary>
    /// Total bytes fed to HashCore since InitializeState, padding included. Its low six bits give
    /// the fill level of buffer.
    /// </summary>
    private long byteCount;
    /// <summary>
    /// Holds input bytes not yet forming a full block. PadLastBlock and ResetAndDigest also use it
    /// as a scratch block.
    /// </summary>
    private byte[] buffer = new byte[0x40];
    /// <summary>
    /// Single-byte arrays that FinishHash feeds through HashCore: the 0x80 end marker and a zero
    /// pad byte.
    /// </summary>
    private static readonly byte[] padByte;
    private static readonly byte[] zeroByte;

    // Methods
    internal void ProcessBlock(byte[] block, int offset)
    {
        // Reads the 64-byte block as sixteen big-endian words. Bytes 01 02 03 04 become
        // 0x01020304, and offset + 63 must be inside the array.
        uint w0 = (uint)(((block[offset] << 24) | (block[offset + 1] << 16)) | (block[offset + 2] << 8)) | block[offset + 3];
        uint w1 = (uint)(((block[offset + 4] << 24) | (block[offset + 5] << 16)) | (block[offset + 6] << 8)) | block[offset + 7];
        uint w2 = (uint)(((block[offset + 8] << 24) | (block[offset + 9] << 16)) | (block[offset + 10] << 8)) | block[offset + 11];
        uint w3 = (uint)(((block[offset + 12] << 24) | (block[offset + 13] << 16)) | (block[offset + 14] << 8)) | block[offset + 15];
        uint w4 = (uint)(((block[offset + 16] << 24) | (block[offset + 0x11] << 16)) | (block[offset + 0x12] << 8)) | block[offset + 0x13];
        uint w5 = (uint)(((block[offset + 20] << 24) | (block[offset + 0x15] << 16)) | (block[offset + 0x16] << 8)) | block[offset + 0x17];
        uint w6 = (uint)(((block[offset + 0x18] << 24) | (block[offset + 0x19] << 16)) | (block[offset + 0x1a] << 8)) | block[offset + 0x1b];
        uint w7 = (uint)(((block[offset + 0x1c] << 24) | (block[offset + 0x1d] << 16)) | (block[offset + 30] << 8)) | block[offset + 0x1f];
        uint w8 = (uint)(((block[offset + 0x20] << 24) | (block[offset + 0x21] << 16)) | (block[offset + 0x22] << 8)) | block[offset + 0x23];
        uint w9 = (uint)(((block[offset + 0x24] << 24) | (block[offset + 0x25] << 16)) | (block[offset + 0x26] << 8)) | block[offset + 0x27];
        uint w10 = (uint)(((block[offset + 40] << 24) | (block[offset + 0x29] << 16)) | (block[offset + 0x2a] << 8)) | block[offset + 0x2b];
        uint w11 = (uint)(((block[offset + 0x2c] << 24) | (block[offset + 0x2d] << 16)) | (block[offset + 0x2e] << 8)) | block[offset + 0x2f];
        uint w12 = (uint)(((block[offset + 0x30] << 24) | (block[offset + 0x31] << 16)) | (block[offset + 50] << 8)) | block[offset + 0x33];
        uint w13 = (uint)(((block[offset + 0x34] << 24) | (block[offset + 0x35] << 16)) | (block[offset + 0x36] << 8)) | block[offset + 0x37];
        uint w14 = (uint)(((block[offset + 0x38] << 24) | (block[offset + 0x39] << 16)) | (block[offset + 0x3a] << 8)) | block[offset + 0x3b];
        uint w15 = (uint)(((block[offset + 60] << 24) | (block[offset + 0x3d] << 16)) | (block[offset + 0x3e] << 8)) | block[offset + 0x3f];
        // The 80 rounds are fully unrolled. Instead of shifting five variables each round, the
        // roles of a to e rotate by one name per round, so each round adds into a different
        // variable and rotates another left by 30.
        uint a = this.h0;
        uint b = this.h1;
        uint c = this.h2;
        uint d = this.h3;
        uint e = this.h4;
        // Rounds 0 to 19 use the choose function: (b & (c ^ d)) ^ d equals (b & c) | (~b & d),
        // taking bits of c where b is 1 and bits of d elsewhere.
        e += (((b & (c ^ d)) ^ d) + w0) + 0x5a827999 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        d += (((a & (b ^ c)) ^ c) + w1) + 0x5a827999 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        c += (((e & (a ^ b)) ^ b) + w2) + 0x5a827999 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        b += (((d & (e ^ a)) ^ a) + w3) + 0x5a827999 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        a += (((c & (d ^ e)) ^ e) + w4) + 0x5a827999 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        e += (((b & (c ^ d)) ^ d) + w5) + 0x5a827999 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        d += (((a & (b ^ c)) ^ c) + w6) + 0x5a827999 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        c += (((e & (a ^ b)) ^ b) + w7) + 0x5a827999 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        b += (((d & (e ^ a)) ^ a) + w8) + 0x5a827999 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        a += (((c & (d ^ e)) ^ e) + w9) + 0x5a827999 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        e += (((b & (c ^ d)) ^ d) + w10) + 0x5a827999 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        d += (((a & (b ^ c)) ^ c) + w11) + 0x5a827999 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        c += (((e & (a ^ b)) ^ b) + w12) + 0x5a827999 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        b += (((d & (e ^ a)) ^ a) + w13) + 0x5a827999 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        a += (((c & (d ^ e)) ^ e) + w14) + 0x5a827999 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        e += (((b & (c ^ d)) ^ d) + w15) + 0x5a827999 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        // From round 16 on, the schedule is computed in place over the 16 words: each new word is
        // the XOR of the words 3, 8, 14 and 16 places back, rotated left by 1, overwriting the
        // slot of the word 16 places back, which is no longer needed.
        uint t = (((w13 ^ w8) ^ w2) ^ w0);
        d += (((a & (b ^ c)) ^ c) + (w0 = (t << 1) | (t >> 0x1f))) + 0x5a827999 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w14 ^ w9) ^ w3) ^ w1);
        c += (((e & (a ^ b)) ^ b) + (w1 = (t << 1) | (t >> 0x1f))) + 0x5a827999 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w15 ^ w10) ^ w4) ^ w2);
        b += (((d & (e ^ a)) ^ a) + (w2 = (t << 1) | (t >> 0x1f))) + 0x5a827999 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w0 ^ w11) ^ w5) ^ w3);
        a += (((c & (d ^ e)) ^ e) + (w3 = (t << 1) | (t >> 0x1f))) + 0x5a827999 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w1 ^ w12) ^ w6) ^ w4);
        // Rounds 20 to 39 switch to the three-way XOR function and the second round constant.
        e += (((b ^ c) ^ d) + (w4 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w2 ^ w13) ^ w7) ^ w5);
        d += (((a ^ b) ^ c) + (w5 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w3 ^ w14) ^ w8) ^ w6);
        c += (((e ^ a) ^ b) + (w6 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w4 ^ w15) ^ w9) ^ w7);
        b += (((d ^ e) ^ a) + (w7 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w5 ^ w0) ^ w10) ^ w8);
        a += (((c ^ d) ^ e) + (w8 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w6 ^ w1) ^ w11) ^ w9);
        e += (((b ^ c) ^ d) + (w9 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w7 ^ w2) ^ w12) ^ w10);
        d += (((a ^ b) ^ c) + (w10 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w8 ^ w3) ^ w13) ^ w11);
        c += (((e ^ a) ^ b) + (w11 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w9 ^ w4) ^ w14) ^ w12);
        b += (((d ^ e) ^ a) + (w12 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w10 ^ w5) ^ w15) ^ w13);
        a += (((c ^ d) ^ e) + (w13 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w11 ^ w6) ^ w0) ^ w14);
        e += (((b ^ c) ^ d) + (w14 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w12 ^ w7) ^ w1) ^ w15);
        d += (((a ^ b) ^ c) + (w15 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w13 ^ w8) ^ w2) ^ w0);
        c += (((e ^ a) ^ b) + (w0 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w14 ^ w9) ^ w3) ^ w1);
        b += (((d ^ e) ^ a) + (w1 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w15 ^ w10) ^ w4) ^ w2);
        a += (((c ^ d) ^ e) + (w2 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w0 ^ w11) ^ w5) ^ w3);
        e += (((b ^ c) ^ d) + (w3 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w1 ^ w12) ^ w6) ^ w4);
        d += (((a ^ b) ^ c) + (w4 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w2 ^ w13) ^ w7) ^ w5);
        c += (((e ^ a) ^ b) + (w5 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w3 ^ w14) ^ w8) ^ w6);
        b += (((d ^ e) ^ a) + (w6 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w4 ^ w15) ^ w9) ^ w7);
        a += (((c ^ d) ^ e) + (w7 = (t << 1) | (t >> 0x1f))) + 0x6ed9eba1 + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w5 ^ w0) ^ w10) ^ w8);
        // Rounds 40 to 59 use the majority function: a bit is 1 when at least two of the three
        // inputs have it set.
        e += (((((b | c) & d) | (b & c)) + (w8 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w6 ^ w1) ^ w11) ^ w9);
        d += (((((a | b) & c) | (a & b)) + (w9 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w7 ^ w2) ^ w12) ^ w10);
        c += (((((e | a) & b) | (e & a)) + (w10 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w8 ^ w3) ^ w13) ^ w11);
        b += (((((d | e) & a) | (d & e)) + (w11 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w9 ^ w4) ^ w14) ^ w12);
        a += (((((c | d) & e) | (c & d)) + (w12 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w10 ^ w5) ^ w15) ^ w13);
        e += (((((b | c) & d) | (b & c)) + (w13 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w11 ^ w6) ^ w0) ^ w14);
        d += (((((a | b) & c) | (a & b)) + (w14 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w12 ^ w7) ^ w1) ^ w15);
        c += (((((e | a) & b) | (e & a)) + (w15 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w13 ^ w8) ^ w2) ^ w0);
        b += (((((d | e) & a) | (d & e)) + (w0 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w14 ^ w9) ^ w3) ^ w1);
        a += (((((c | d) & e) | (c & d)) + (w1 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w15 ^ w10) ^ w4) ^ w2);
        e += (((((b | c) & d) | (b & c)) + (w2 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w0 ^ w11) ^ w5) ^ w3);
        d += (((((a | b) & c) | (a & b)) + (w3 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w1 ^ w12) ^ w6) ^ w4);
        c += (((((e | a) & b) | (e & a)) + (w4 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w2 ^ w13) ^ w7) ^ w5);
        b += (((((d | e) & a) | (d & e)) + (w5 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w3 ^ w14) ^ w8) ^ w6);
        a += (((((c | d) & e) | (c & d)) + (w6 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w4 ^ w15) ^ w9) ^ w7);
        e += (((((b | c) & d) | (b & c)) + (w7 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((a << 5) | (a >> 0x1b));
        b = (b << 30) | (b >> 2);
        t = (((w5 ^ w0) ^ w10) ^ w8);
        d += (((((a | b) & c) | (a & b)) + (w8 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((e << 5) | (e >> 0x1b));
        a = (a << 30) | (a >> 2);
        t = (((w6 ^ w1) ^ w11) ^ w9);
        c += (((((e | a) & b) | (e & a)) + (w9 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((d << 5) | (d >> 0x1b));
        e = (e << 30) | (e >> 2);
        t = (((w7 ^ w2) ^ w12) ^ w10);
        b += (((((d | e) & a) | (d & e)) + (w10 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((c << 5) | (c >> 0x1b));
        d = (d << 30) | (d >> 2);
        t = (((w8 ^ w3) ^ w13) ^ w11);
        a += (((((c | d) & e) | (c & d)) + (w11 = (t << 1) | (t >> 0x1f))) + 0x8f1bbcdc) + ((b << 5) | (b >> 0x1b));
        c = (c << 30) | (c >> 2);
        t = (((w9 ^ w4) ^ w14) ^ w12);
        // Rounds 60 to 79 return to three-way XOR, with the fourth round constant.
        e += (((((b ^ c) ^ d) + (w12 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((a << 5) | (a >> 0x1b)));
        b = (b << 30) | (b >> 2);
        t = (((w10 ^ w5) ^ w15) ^ w13);
        d += (((((a ^ b) ^ c) + (w13 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((e << 5) | (e >> 0x1b)));
        a = (a << 30) | (a >> 2);
        t = (((w11 ^ w6) ^ w0) ^ w14);
        c += (((((e ^ a) ^ b) + (w14 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((d << 5) | (d >> 0x1b)));
        e = (e << 30) | (e >> 2);
        t = (((w12 ^ w7) ^ w1) ^ w15);
        b += (((((d ^ e) ^ a) + (w15 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((c << 5) | (c >> 0x1b)));
        d = (d << 30) | (d >> 2);
        t = (((w13 ^ w8) ^ w2) ^ w0);
        a += (((((c ^ d) ^ e) + (w0 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((b << 5) | (b >> 0x1b)));
        c = (c << 30) | (c >> 2);
        t = (((w14 ^ w9) ^ w3) ^ w1);
        e += (((((b ^ c) ^ d) + (w1 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((a << 5) | (a >> 0x1b)));
        b = (b << 30) | (b >> 2);
        t = (((w15 ^ w10) ^ w4) ^ w2);
        d += (((((a ^ b) ^ c) + (w2 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((e << 5) | (e >> 0x1b)));
        a = (a << 30) | (a >> 2);
        t = (((w0 ^ w11) ^ w5) ^ w3);
        c += (((((e ^ a) ^ b) + (w3 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((d << 5) | (d >> 0x1b)));
        e = (e << 30) | (e >> 2);
        t = (((w1 ^ w12) ^ w6) ^ w4);
        b += (((((d ^ e) ^ a) + (w4 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((c << 5) | (c >> 0x1b)));
        d = (d << 30) | (d >> 2);
        t = (((w2 ^ w13) ^ w7) ^ w5);
        a += (((((c ^ d) ^ e) + (w5 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((b << 5) | (b >> 0x1b)));
        c = (c << 30) | (c >> 2);
        t = (((w3 ^ w14) ^ w8) ^ w6);
        e += (((((b ^ c) ^ d) + (w6 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((a << 5) | (a >> 0x1b)));
        b = (b << 30) | (b >> 2);
        t = (((w4 ^ w15) ^ w9) ^ w7);
        d += (((((a ^ b) ^ c) + (w7 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((e << 5) | (e >> 0x1b)));
        a = (a << 30) | (a >> 2);
        t = (((w5 ^ w0) ^ w10) ^ w8);
        c += (((((e ^ a) ^ b) + (w8 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((d << 5) | (d >> 0x1b)));
        e = (e << 30) | (e >> 2);
        t = (((w6 ^ w1) ^ w11) ^ w9);
        b += (((((d ^ e) ^ a) + (w9 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((c << 5) | (c >> 0x1b)));
        d = (d << 30) | (d >> 2);
        t = (((w7 ^ w2) ^ w12) ^ w10);
        a += (((((c ^ d) ^ e) + (w10 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((b << 5) | (b >> 0x1b)));
        c = (c << 30) | (c >> 2);
        t = (((w8 ^ w3) ^ w13) ^ w11);
        e += (((((b ^ c) ^ d) + (w11 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((a << 5) | (a >> 0x1b)));
        b = (b << 30) | (b >> 2);
        t = (((w9 ^ w4) ^ w14) ^ w12);
        d += (((((a ^ b) ^ c) + (w12 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((e << 5) | (e >> 0x1b)));
        a = (a << 30) | (a >> 2);
        t = (((w10 ^ w5) ^ w15) ^ w13);
        c += (((((e ^ a) ^ b) + (w13 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((d << 5) | (d >> 0x1b)));
        e = (e << 30) | (e >> 2);
        t = (((w11 ^ w6) ^ w0) ^ w14);
        b += (((((d ^ e) ^ a) + (w14 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((c << 5) | (c >> 0x1b)));
        d = (d << 30) | (d >> 2);
        t = (((w12 ^ w7) ^ w1) ^ w15);
        a += (((((c ^ d) ^ e) + (w15 = (t << 1) | (t >> 0x1f))) + 0xca62c1d6) + ((b << 5) | (b >> 0x1b)));
        c = (c << 30) | (c >> 2);
        // Adding the round result to the previous chaining words, modulo 2^32, lets every block
        // build on all earlier blocks.
        this.h0 += a;
        this.h1 += b;
        this.h2 += c;
        this.h3 += d;
        this.h4 += e;
    }

    /// <summary>
    /// Must run before the first HashCore of each message. ComputeHashInto and ResetAndDigest call
    /// it themselves, and after Dispose it is required, because Dispose zeroes these words.
    /// </summary>
    internal void InitializeState()
    {
        this.h0 = 0x67452301;
        this.h1 = 0xefcdab89;
        this.h2 = 0x98badcfe;
        this.h3 = 0x10325476;
        this.h4 = 0xc3d2e1f0;
        this.byteCount = 0L;
    }

    /// <summary>
    /// Appends length bytes from data[0..length). If the buffered bytes plus the new ones reach 64,
    /// the buffer is filled and hashed, whole blocks are then hashed directly from data, and the
    /// tail is copied to the start of the buffer. For example, with 60 bytes buffered and length
    /// 100: 4 bytes complete the buffer, data[4..68) is hashed in place, and 32 bytes remain
    /// buffered, matching the new byteCount 160 mod 64.
    /// </summary>
    internal void HashCore(byte[] data, uint length)
    {
        // Taken before byteCount grows, so it is the number of bytes already waiting in buffer.
        uint bufferOffset = (uint)(this.byteCount & 0x3fL);
        this.byteCount += length;
        uint dataOffset = 0;
        // True when bufferOffset + length is at least 64, meaning at least one block completes
        // during this call.
        if ((bufferOffset + length) > 0x3f)
        {
            ArrayUtil.CopyBytesAt(data, 0, this.buffer, (int)bufferOffset, (int)(dataOffset = 0x40 - bufferOffset));
            this.ProcessBlock(this.buffer, 0);
            // Loops while at least 64 unread bytes remain from dataOffset. Hashing them straight
            // from data avoids copying them through buffer.
            while ((dataOffset + 0x3f) < length)
            {
                this.ProcessBlock(data, (int)dataOffset);
                dataOffset += 0x40;
            }
            bufferOffset = 0;
        }
        // When no block completed, dataOffset is still 0 and all length bytes are appended after
        // the existing ones. A length of zero copies nothing.
        ArrayUtil.CopyBytesAt(data, (int)dataOffset, this.buffer, (int)bufferOffset, (int)(length - dataOffset));
    }

    static Sha1Hasher()
    {
        byte[] buffer1 = new byte[1];
        buffer1[0] = 0x80;
        padByte = buffer1;
        zeroByte = new byte[1];
    }

    /// <summary>
    /// Finishes the message and writes 20 bytes to digest[0..20). The bit count is captured before
    /// padding, because padding also goes through HashCore and raises byteCount.
    /// </summary>
    internal void FinishHash(byte[] digest)
    {
        byte[] lengthBytes = new byte[8];
        long bitCount = this.byteCount * 8L;
        for (uint i = 0; i < 8; i++)
        {
            // Big-endian: i = 0 takes the top byte of the bit count, shifted down 56 bits.
            lengthBytes[(int)i] = (byte)(bitCount >> (int)((7 - i) * 8));
        }
        this.HashCore(padByte, 1);
        // Zero bytes are added until the count is 56 modulo 64, so the 8 length bytes end exactly
        // on a block boundary. A 3-byte message gets 0x80, 52 zeros and the length to reach 64. A
        // 56-byte message needs 63 zeros, which spills into a second block.
        while ((this.byteCount & 0x3fL) != 0x38L)
        {
            this.HashCore(zeroByte, 1);
        }
        // Bringing the count to a multiple of 64 makes HashCore process this final block, so the
        // chaining words are complete before WriteDigest.
        this.HashCore(lengthBytes, 8);
        this.WriteDigest(digest, 0);
    }

    /// <summary>
    /// Writes h0 to h4 most significant byte first into output[offset..offset+20).
    /// </summary>
    private void WriteDigest(byte[] output, int offset)
    {
        output[offset] = (byte)(this.h0 >> 24);
        output[offset + 1] = (byte)(this.h0 >> 0x10);
        output[offset + 2] = (byte)(this.h0 >> 8);
        output[offset + 3] = (byte)this.h0;
        output[offset + 4] = (byte)(this.h1 >> 24);
        output[offset + 5] = (byte)(this.h1 >> 0x10);
        output[offset + 6] = (byte)(this.h1 >> 8);
        output[offset + 7] = (byte)this.h1;
        output[offset + 8] = (byte)(this.h2 >> 24);
        output[offset + 9] = (byte)(this.h2 >> 0x10);
        output[offset + 10] = (byte)(this.h2 >> 8);
        output[offset + 11] = (byte)this.h2;
        output[offset + 12] = (byte)(this.h3 >> 24);
        output[offset + 13] = (byte)(this.h3 >> 0x10);
        output[offset + 14] = (byte)(this.h3 >> 8);
        output[offset + 15] = (byte)this.h3;
        output[offset + 0x10] = (byte)(this.h4 >> 24);
        output[offset + 0x11] = (byte)(this.h4 >> 0x10);
        output[offset + 0x12] = (byte)(this.h4 >> 8);
        output[offset + 0x13] = (byte)this.h4;
    }

    internal byte[] ComputeHash(byte[] data)
    {
        byte[] result = new byte[20];
        this.ComputeHashInto(data, result);
        return result;
    }

    /// <summary>
    /// Hashes data from a fresh state. digest must hold at least 20 bytes. Any earlier partial
    /// state on this instance is discarded by InitializeState.
    /// </summary>
    internal void ComputeHashInto(byte[] data, byte[] digest)
    {
        this.InitializeState();
        this.HashCore(data, (uint)data.Length);
        this.FinishHash(digest);
    }

    /// <summary>
    /// Builds one final block in the internal buffer for a message of length bytes that the caller
    /// places in buffer[0..length): the 0x80 marker at length, zeros up to byte 61, and the bit
    /// length in bytes 62 and 63. Bytes before length are left untouched.
    /// </summary>
    internal byte[] PadLastBlock(int length)
    {
        this.buffer[length] = 0x80;
        for (int i = length + 1; i < 0x3e; i++)
        {
            this.buffer[i] = 0;
        }
        // Only 16 bits of the length are stored, with bytes 56 to 61 left zero. For length up to
        // 55 this equals the 64-bit big-endian length FinishHash would append. For example, length
        // 3 gives 24 bits, stored as 0x00 0x18.
        int bitLength = length * 8;
        this.buffer[0x3e] = (byte)(bitLength >> 8);
        this.buffer[0x3f] = (byte)bitLength;
        return this.buffer;
    }

    /// <summary>
    /// Hashes the internal buffer as one block from the initial chaining values and writes the
    /// 20-byte digest at output[offset]. After PadLastBlock with a length up to 55, that block is
    /// exactly what FinishHash would build for the same message.
    /// </summary>
    internal void ResetAndDigest(int length, byte[] output, int offset)
    {
        this.InitializeState();
        this.ProcessBlock(this.buffer, 0);
        this.WriteDigest(output, offset);
    }

    /// <summary>
    /// Clears the buffered input and chaining words so no input or intermediate state stays in this
    /// object. Reuse afterwards needs InitializeState first.
    /// </summary>
    void IDisposable.Dispose()
    {
        Array.Clear(this.buffer, 0, this.buffer.Length);
        this.byteCount = 0L;
        this.h0 = this.h1 = this.h2 = this.h3 = this.h4 = 0;
    }

    internal static Sha1Hasher Create()
    {
        return new Sha1Hasher();
    }
}
