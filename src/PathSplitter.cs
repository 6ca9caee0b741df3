/// <summary>
/// Splits a path into a directory part and a trailing file name that starts after the last '/', ':'
/// or '\'. Setting Path refreshes both buffers: directoryBuffer holds the whole path text and
/// fileNameBuffer covers its tail, so the directory portion comes from the difference in their
/// lengths.
/// </summary>
internal class PathSplitter
{
    private string path;
    private CharBuffer directoryBuffer;
    private CharBuffer fileNameBuffer;

    internal PathSplitter()
    {
        this.path = "";
        this.fileNameBuffer = CharBuffer.Empty;
        this.directoryBuffer = CharBuffer.Empty;
    }

    internal string FileName
    {
        get { return this.fileNameBuffer.ToString(); }
    }

    internal CharBuffer FileNameBuffer
    {
        get { return this.fileNameBuffer; }
    }

    internal string Path
    {
        get
        {
            return this.path;
        }
        set
        {
            value = TextAndByteHelpers.GetFileName(value);
            this.path = value;
            this.directoryBuffer.SetText(value);
            int num = this.FindFileNameStart();
            // For dir\a.txt, FindFileNameStart returns 4, so the file name covers 5 characters
            // starting at index 4.
            this.fileNameBuffer.Assign(ref this.directoryBuffer, num, this.path.Length - num);
        }
    }

    internal CharBuffer DirectoryBuffer
    {
        get { return this.directoryBuffer; }
    }

    internal bool HasDirectory
    {
        get { return this.directoryBuffer.Length() != this.fileNameBuffer.Length(); }
    }

    internal string DirectoryName
    {
        get
        {
            // In the same example, 9 - 5 = 4 gives dir\; a bare name gives 0 and therefore an
            // empty string.
            int num = this.path.Length - this.fileNameBuffer.Length();
            if (num <= 0)
                return "";
            return this.path.Substring(0, num);
        }
    }

    private int FindFileNameStart()
    {
        // Scans backward so the last separator wins; with no separator it returns 0, making the
        // whole path the file name.
        for (int num = this.path.Length; num > 0; --num)
        {
            switch (this.path[num - 1])
            {
                case '/':
                case ':':
                case '\\':
                    return num;
            }
        }
        return 0;
    }
}
