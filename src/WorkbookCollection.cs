using System;
using System.Collections;
using System.IO;

internal partial class WorkbookContext
{
    #region WorkbookCollection
    /// <summary>
    /// The public workbook list of a set. Every member except WorkbookSet requires the set's lock
    /// when locking is enforced.
    /// </summary>
    internal class WorkbookCollection : IEnumerable, SpreadsheetGear.IWorkbooks
    {
        private readonly WorkbookContext workbookSet;


        #region IWorkbooks Members

        public SpreadsheetGear.IWorkbook this[int index]
        {
            get 
            {
                CheckAlive();
                // An index out of range returns null rather than throwing.
                return index >= 0 && index < workbookSet.workbookCount ? workbookSet.GetWorkbookAt(index) : null;
            }
        }

        public SpreadsheetGear.IWorkbook this[string name]
        {
            get 
            { 
                CheckAlive();
                return workbookSet.FindWorkbookByName(name); 
            }
        }

        public SpreadsheetGear.IWorkbookSet WorkbookSet
        {
            get { return workbookSet; }
        }

        public int Count
        {
            get { CheckAlive(); return workbookSet.workbookCount; }
        }

        public SpreadsheetGear.IWorkbook Add()
        {
            CheckAlive();
            Workbook2 workbook = new Workbook2(
                workbookSet,
                NextBookName(),
                false);
            workbookSet.AddWorkbook(workbook);
            workbook.NotifyAfterChange();
            return workbook;
        }

        public bool Contains(SpreadsheetGear.IWorkbook workbook)
        {
            CheckAlive();
            // Checks the workbook's set, not this list. A workbook that has already closed can
            // still match.
            return workbookSet != null && workbook.WorkbookSet == workbookSet;
        }

        public IEnumerator GetEnumerator()
        {
            CheckAlive();
            // Trims the backing array to the count so the enumerator yields no empty slots.
            if (workbookSet.workbooks.Length != workbookSet.workbookCount)
            {
                Workbook2[] ic = new Workbook2[workbookSet.workbookCount];
                Array.Copy(workbookSet.workbooks, ic, workbookSet.workbookCount);
                workbookSet.workbooks = ic;
            }
            return workbookSet.workbooks.GetEnumerator();
        }

        public void Close()
        {
            CheckAlive();

            IWorkbookNotifier commandManager = workbookSet.GetPendingCommandManager();
            if (commandManager != null)
            {
                bool workbookDisposed = false;
                // The command manager can cancel. When it reports a disposed workbook, nothing is
                // closed.
                for (int i = 0; i < workbookSet.workbookCount; i++)
                {
                    SpreadsheetGear.IWorkbook workbook = workbookSet.workbooks [i];
                    commandManager.OnWorkbookClosing(workbook, ref workbookDisposed);
                    if (workbookDisposed)
                        return;
                }
            }

            for (int i = 0; i < workbookSet.workbookCount; i++)
                workbookSet.workbooks[i].SaveLinkValues = false;

            // Closes from the end because each Close removes its workbook and lowers the count.
            while (workbookSet.workbookCount > 0)
                ((SpreadsheetGear.IWorkbook)workbookSet.workbooks[workbookSet.workbookCount - 1]).Close();
        }

        public SpreadsheetGear.IWorkbook Open(string filename, string password)
        {
            try
            {
                // The password is visible to the loader only for the duration of this open. It is
                // cleared even when opening fails.
                workbookSet.openPassword = RecordSource.FromPassword(ref password);
                return Open(filename);
            }
            finally
            {
                workbookSet.openPassword = null;
            }
        }

        public SpreadsheetGear.IWorkbook Open(string filename)
        {
            CheckAlive();
            FileStream fileStream;
            try
            {
                fileStream = new FileStream(
                    filename,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    512);
            }
            catch
            {
                // A file another process has open for writing is retried with shared write access.
                // The whole file is then locked, and the stream is disposed when the lock fails.
                fileStream = new FileStream(
                    filename,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite,
                    512);
                try
                {
                    fileStream.Lock(0L, fileStream.Length);
                }
                catch
                {
                    fileStream.Dispose ();
                    throw;
                }
            }
            using (fileStream)
            {
                // A lowercase drive letter is case-converted by the locale so the stored name uses
                // a consistent form.
                if (filename.Length > 2 && ( char.IsLower (filename [0]) && filename [1] == ':'))
                {
                    workbookSet.scratchBuffer.SetChar(workbookSet.method_79().ToUpper(filename [0]));
                    workbookSet.scratchBuffer.Append(filename, 1, filename.Length - 1);
                    filename = workbookSet.scratchBuffer.ToString();
                }
                return OpenWorkbook(filename, true, fileStream);
            }
        }

        public SpreadsheetGear.IWorkbook OpenFromMemory(Byte[] buffer)
        {
            CheckAlive();
            return OpenWorkbook(NextBookName(), false, new MemoryStream(buffer));
        }

        public SpreadsheetGear.IWorkbook OpenFromMemory(byte[] buffer, string password)
        {
            CheckAlive();
            try
            {
                workbookSet.openPassword = RecordSource.FromPassword(ref password);
                return OpenFromMemory(buffer);
            }
            finally
            {
                workbookSet.openPassword = null;
            }
        }

        public SpreadsheetGear.IWorkbook OpenFromStream(Stream stream)
        {
            CheckAlive();
            return OpenWorkbook(NextBookName(), false, stream);
        }

        public SpreadsheetGear.IWorkbook OpenFromStream(Stream stream, string password)
        {
            CheckAlive();
            try
            {
                workbookSet.openPassword = RecordSource.FromPassword(ref password);
                return OpenFromStream(stream);
            }
            finally
            {
                workbookSet.openPassword = null;
            }
        }

        #endregion

        internal WorkbookCollection(WorkbookContext A_0)
        {
            workbookSet = A_0;
        }

        internal void CheckAlive()
        {
            workbookSet.EnsureLock();
        }

        /// <summary>
        /// Returns Book1, Book2 and so on, using the first name no open workbook matches.
        /// </summary>
        internal string NextBookName()
        {
            string name;
            int n = 1;
            while (true)
            {
                workbookSet.scratchBuffer.SetText("Book");
                workbookSet.scratchBuffer.AppendInt(n);
                name = workbookSet.scratchBuffer.ToString();
                if (workbookSet.FindWorkbookByName(name) != null)
                    ++n;
                else
                    break;
            }
            return name;
        }

        internal SpreadsheetGear.IWorkbook OpenWorkbook(string name, bool useName, Stream stream)
        {
            workbookSet.BeginNestedCall();
            try
            {
                // Format detection seeks back to the start, so non-seekable streams are wrapped
                // first.
                if (!stream.CanSeek)
                    stream = MakeSeekable(stream);

                stream.Seek(0L, SeekOrigin.Begin);
                // The first 8 bytes decide the format: a compound file, a zip package, or
                // otherwise text.
                byte[] buffer = new byte[2 * 4];
                stream.Read(buffer, offset: 0, count: buffer.Length);
                stream.Seek(0L, SeekOrigin.Begin);

                if (CompoundFileReader.IsCompoundFile(buffer))
                {
                    CompoundFileReader compoundFile = CompoundFileReader.Open(stream);
                    try
                    {
                        CompoundStorage workbookDir   = compoundFile.OpenStream("Workbook", 0);
                        if (workbookDir != null)
                        {
                            Workbook2 workbook = new Workbook2(workbookSet, name, useName, compoundFile, workbookDir);
                            workbookSet.AddWorkbook(workbook);
                            workbook.NotifyAfterChange();
                            return workbook;
                        }
                        else
                        {
                            CompoundStorage encryptionInfo = compoundFile.OpenStream("EncryptionInfo", 0);
                            if (encryptionInfo != null)
                            {
                                var opc = AddFromPackage(NameScope.OpenEncryptedPackage(compoundFile, encryptionInfo, workbookSet), name, useName);
                                if (opc != null)
                                {
                                    opc.encryptionKey = workbookSet.openPassword;
                                    opc.reservedFlag = true;
                                    return opc;
                                }
                            }


                            // A compound file with a Book stream but no Workbook stream is
                            // rejected.
                            if (compoundFile.OpenStream("Book", 0) != null)
                            {
                                throw new InvalidOperationException("Unable to open Excel 95 workbooks.\r\n\r\nOpen the workbook in Excel and save as an Excel 97 or later workbook.");
                            }
                            CompoundFileReader.ThrowInvalidFile();
                        }
                    }
                    finally
                    {
                        // The compound file is closed on every path, so the workbook must finish
                        // reading from it in its constructor.
                        compoundFile.Close();
                    }
                }
                else if (NameScope.HasZipSignature(buffer))
                {
                    var opc = AddFromPackage(NameScope.OpenReadOnly(stream, workbookSet), name, useName);
                    if (opc != null)
                        return opc;
                }
                else
                {
                    Workbook2 workbook = Workbook2.CsvWorkbookLoader.LoadCsv(workbookSet, name, useName, stream);
                    if (workbook != null)
                    {
                        workbookSet.AddWorkbook(workbook);
                        workbook.NotifyAfterChange();
                        return workbook;
                    }
                }
                // Reached when no loader produced a workbook.
                ThrowUnrecognizedFileType();
                return null;
            }
            finally
            {
                workbookSet.EndNestedCall();
            }
        }

        private static void ThrowUnrecognizedFileType()
        {
            throw new IOException("Unrecognized file type.");
        }

        private Workbook2 AddFromPackage(NameScope A_0, string A_1, bool A_2)
        {
            if (A_0 != null)
            {
                using (A_0)
                {
                    Workbook2 workbook = A_0.LoadWorkbook(workbookSet, A_1, A_2);
                    workbookSet.AddWorkbook(workbook);
                    workbook.NotifyAfterChange();
                    return workbook;
                }
            }
            return null;
        }

        private static Stream MakeSeekable(Stream stream)
        {
            return ChunkStream2.FromStream(stream);
        }

    }
    #endregion // WorkbookCollection
}
