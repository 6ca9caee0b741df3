/// <summary>
/// A stream cipher that works in place on byte ranges (Rc4Cipher); Clone returns a copy that goes
/// on from the same keystream position.
/// </summary>
internal interface IBufferWriter
{
    void SetKey(byte[] key);
    void Skip(int count);
    void Encrypt(byte[] data, int start, int end);
    void Decrypt(byte[] data, int start, int end);
    void imethod_4(int value);
    void Reset();
    IBufferWriter Clone();
}
