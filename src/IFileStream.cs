/// <summary>
/// Reads and writes a CharBuffer with its text runs, and also gives a workbook and a checksum.
/// </summary>
internal interface IFileStream
{
    Workbook2 GetWorkbook();
    long Checksum();
    void Read(out CharBuffer buffer, out CharBuffer.TextRun[] runs);

    void Write(ref CharBuffer buffer, CharBuffer.TextRun[] runs);
}
