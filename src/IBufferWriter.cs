/// <summary>
/// Writes bytes, Int32 values and skips into a buffer; Clone returns a separate writer.
/// </summary>
internal interface IBufferWriter
{
    void Write(byte[] buffer);
    void WriteInt32(int value);
    void Write(byte[] buffer, int offset, int count);
    void CopyFrom(byte[] buffer, int offset, int count);
    void Skip(int count);
    void Flush();
    IBufferWriter Clone();
}
