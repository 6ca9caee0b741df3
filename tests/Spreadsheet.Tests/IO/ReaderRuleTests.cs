/*
 * Checks how the readers deal with damaged, edited or unusual input. The cases are truncated
 * files, a compound file whose stream name was overwritten, a repeated string in .xls, rich text
 * runs, page breaks and validation children in edited .xlsx, and streams that cannot seek.
 * SavedXlsxWithPartEdited is shared with the other test classes to rewrite one XML part of a saved
 * .xlsx. Saved, IndexOf, ForwardOnlyStream and PieceStream serve only the tests in this class.
 * Each test opens its bytes in a workbook set and asserts on the result or on the exception
 * thrown.
 */
using SpreadsheetGear;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class ReaderRuleTests
    {
        /// <summary>The workbook saved as .xlsx, with the text of one part changed as another program writes it.</summary>
        internal static byte[] SavedXlsxWithPartEdited(IWorkbook workbook, string partName, Func<string, string> edit)
        {
            // The bytes are written into an expandable MemoryStream because ZipArchive in Update
            // mode needs a stream it can read, write and seek, and the edited part may grow.
            var file = new MemoryStream();
            byte[] saved = workbook.SaveToMemory(FileFormat.OpenXMLWorkbook);
            file.Write(saved, 0, saved.Length);
            // leaveOpen is true so that file can still be used after the archive is disposed.
            // Disposing the archive writes the changed entry back, which is why ToArray runs only
            // after the using block. A part name missing from the package makes GetEntry return
            // null, and the Open call throws. The usings dispose in reverse order: the writer
            // flushes its text into the part, then the part closes, then the archive.
            using (var zip = new ZipArchive(file, ZipArchiveMode.Update, true))
            using (Stream part = zip.GetEntry(partName).Open())
            using (var writer = new StreamWriter(part))
            {
                // The whole part is read before it is emptied. The StreamReader is not disposed,
                // because that would close the entry stream the writer still needs.
                string text = edit(new StreamReader(part).ReadToEnd());
                // Emptying the entry first means shorter replacement text leaves none of the old
                // bytes behind.
                part.SetLength(0);
                writer.Write(text);
            }
            return file.ToArray();
        }

        public ReaderRuleTests()
        {
            LicensedState.Ensure();
        }

        private static byte[] Saved(FileFormat format)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            // The content is the same on each call, so only the format differs between the
            // truncation cases.
            workbook.Worksheets[0].Cells["A1:C50"].Value = "some text";
            return workbook.SaveToMemory(format);
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook, "Unrecognized file type.")]
        [InlineData(FileFormat.Excel8, "Invalid or damaged compound file.")]
        public void TruncatedFilesAreRefused(FileFormat format, string message)
        {
            byte[] data = Saved(format);
            // Keeps only the first half of the bytes. Each format reports its own IOException
            // message, and the Count check shows that no half-opened workbook is left in the set.
            Array.Resize(ref data, data.Length / 2);
            IWorkbooks workbooks = Factory.GetWorkbookSet().Workbooks;
            Assert.Equal(message, Assert.Throws<System.IO.IOException>(() => workbooks.OpenFromMemory(data)).Message);
            Assert.Equal(0, workbooks.Count);
        }

        [Fact]
        public void CompoundFileWithoutAWorkbookStreamIsRefused()
        {
            byte[] data = Saved(FileFormat.Excel8);
            // Encoding.Unicode is UTF-16LE, the form that compound file directory entries use for
            // names. The first match in the bytes is taken as the entry to overwrite.
            byte[] name = Encoding.Unicode.GetBytes("Workbook");
            int at = IndexOf(data, name);
            // Book plus four NUL characters is 8 characters, 16 bytes, the same as Workbook, so
            // exactly the old name is overwritten.
            Array.Copy(Encoding.Unicode.GetBytes("Book\0\0\0\0"), 0, data, at, name.Length);
            data[at + 64] = 10;
            Exception e = Assert.Throws<InvalidOperationException>(() => Factory.GetWorkbookSet().Workbooks.OpenFromMemory(data));
            // Only the start of the message is checked.
            Assert.StartsWith("Unable to open Excel 95 workbooks.", e.Message);
        }

        [Fact]
        public void XlsKeepsOneCopyOfEachStringForAllCellsThatShowIt()
        {
            string text = new string('x', 200);
            IWorkbook workbook = Factory.GetWorkbook();
            // The 500 cells of A1:J50, plus one cell on a second sheet, all hold the same
            // 200-character string.
            workbook.Worksheets[0].Cells["A1:J50"].Value = text;
            workbook.Worksheets.Add().Cells["A1"].Value = text;

            byte[] data = workbook.SaveToMemory(FileFormat.Excel8);

            // 100 copies of the text would already be 20000 characters. Staying under that with
            // 501 cells shows the text is not stored once per cell. The file length becomes the
            // failure message.
            Assert.True(data.Length < 100 * text.Length, data.Length.ToString());
            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromMemory(data);
            Assert.Equal(text, read.Worksheets[0].Cells["J50"].Value);
            Assert.Equal(text, read.Worksheets[1].Cells["A1"].Value);
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void RichTextRunsSurvive(FileFormat format)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cell = workbook.Worksheets[0].Cells["A1"];
            cell.Value = "bold plain italic";
            // GetCharacters takes a start and a length: 0,4 is bold, 5,5 is plain and 11,6 is
            // italic.
            cell.GetCharacters(0, 4).Font.Bold = true;
            cell.GetCharacters(11, 6).Font.Italic = true;

            IRange read = workbook.WorkbookSet.Workbooks.OpenFromMemory(workbook.SaveToMemory(format)).Worksheets[0].Cells["A1"];

            Assert.Equal("bold plain italic", read.Value);
            Assert.True(read.GetCharacters(0, 4).Font.Bold);
            // The middle word must come back with neither style, so the runs do not spread past
            // their ends.
            Assert.False(read.GetCharacters(5, 5).Font.Bold);
            Assert.False(read.GetCharacters(5, 5).Font.Italic);
            Assert.True(read.GetCharacters(11, 6).Font.Italic);
        }

        [Fact]
        public void XlsxPageBreakAtTheFirstRowIsSkipped()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].HPageBreaks.Add(workbook.Worksheets[0].Cells["A10"]);
            workbook.Worksheets[0].HPageBreaks.Add(workbook.Worksheets[0].Cells["A20"]);
            // The breaks above A10 and A20 are written with zero-based ids 9 and 19. The edit
            // moves the first break to id 0, the first row.
            byte[] file = SavedXlsxWithPartEdited(workbook, "xl/worksheets/sheet1.xml", sheet => sheet.Replace("<brk id=\"9\"", "<brk id=\"0\""));

            IWorksheet read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).Worksheets[0];

            // The break at id 0 is expected to be dropped, which leaves only the one at row index
            // 19.
            Assert.Equal(1, read.HPageBreaks.Count);
            Assert.Equal(19, read.HPageBreaks[0].Location.Row);
        }

        [Fact]
        public void XlsxValidationChildOtherThanAFormulaIsSkipped()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["F1"].Validation.Add(ValidationType.WholeNumber, ValidationAlertStyle.Stop, ValidationOperator.Between, "1", "10");
            // An unknown element ahead of formula1 must be passed over without shifting the
            // formulas, so they still read 1 and 10.
            byte[] file = SavedXlsxWithPartEdited(workbook, "xl/worksheets/sheet1.xml", sheet => sheet.Replace("<formula1>", "<other>5</other><formula1>"));

            IValidation read = workbook.WorkbookSet.Workbooks.OpenFromMemory(file).Worksheets[0].Cells["F1"].Validation;

            Assert.Equal(new[] { "1", "10" }, new[] { read.Formula1, read.Formula2 });
        }

        [Theory]
        [InlineData(FileFormat.OpenXMLWorkbook)]
        [InlineData(FileFormat.Excel8)]
        public void StreamsThatCannotSeekAreBufferedForSavingAndOpening(FileFormat format)
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1"].Value = "streamed";
            MemoryStream written = new MemoryStream();
            // The wrapper reports CanSeek false and throws on Length, Position and Seek, so saving
            // and opening cannot rely on seeking.
            workbook.SaveToStream(new ForwardOnlyStream(written), format);

            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromStream(new ForwardOnlyStream(new MemoryStream(written.ToArray())));

            Assert.Equal("streamed", read.Worksheets[0].Cells["A1"].Value);
            // The test expects a further save into the same MemoryStream to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => workbook.SaveToStream(written, format));
        }

        [Fact]
        public void StreamThatCannotSeekAndReadsInPiecesIsOpenedWhole()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["A1:C300"].Value = "streamed";
            MemoryStream data = new MemoryStream(workbook.SaveToMemory(FileFormat.OpenXMLWorkbook));

            // PieceStream hands back at most 1000 bytes per Read, so the whole file is only seen
            // if the reader keeps reading until the stream ends.
            IWorkbook read = workbook.WorkbookSet.Workbooks.OpenFromStream(new PieceStream(data));

            Assert.Equal("streamed", read.Worksheets[0].Cells["C300"].Value);
        }

        /// <summary>
        /// Unlike its base, it reports Length and a readable Position. Setting Position and seeking
        /// are still not supported, and each Read is capped at 1000 bytes.
        /// </summary>
        private sealed class PieceStream : ForwardOnlyStream
        {
            internal PieceStream(Stream inner) : base(inner)
            {
            }

            public override long Length => inner.Length;
            public override long Position { get => inner.Position; set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, Math.Min(count, 1000));
        }

        /// <summary>
        /// Passes reads, writes and Flush through to the wrapped stream, but reports CanSeek false
        /// and throws NotSupportedException for Length, Position, Seek and SetLength.
        /// </summary>
        private class ForwardOnlyStream : Stream
        {
            /// <summary>
            /// Protected so that PieceStream can reach it.
            /// </summary>
            protected readonly Stream inner;

            internal ForwardOnlyStream(Stream inner)
            {
                this.inner = inner;
            }

            public override bool CanRead => inner.CanRead;
            public override bool CanSeek => false;
            public override bool CanWrite => inner.CanWrite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() => inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// Returns the first index at which part occurs whole in data, or -1 if it does not. The
        /// loop bound stops a match from running past the end: for 16 bytes searched in 100, i goes
        /// from 0 to 84.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j])
                    j++;
                if (j == part.Length)
                    return i;
            }
            return -1;
        }
    }
}
