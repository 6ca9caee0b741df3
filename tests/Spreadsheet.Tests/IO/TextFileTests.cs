using SpreadsheetGear;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Spreadsheet.Tests.IO
{
    public class TextFileTests
    {
        public TextFileTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Holds a comma, doubled quotes, non-ASCII text, a formula and a boolean, which are the
        /// cases that quoting and encoding must handle.
        /// </summary>
        private static IWorkbook Build()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IRange cells = workbook.Worksheets[0].Cells;
            cells["A1"].Value = "name, with comma";
            cells["B1"].Value = "say \"hi\"";
            cells["C1"].Value = "Grüße €";
            cells["A2"].Value = 1.5;
            cells["B2"].Formula = "=A2*2";
            cells["C2"].Value = true;
            return workbook;
        }

        [Theory]
        [InlineData(FileFormat.CSV)]
        [InlineData(FileFormat.UnicodeText)]
        public void TextSavedAndOpenedKeepsValuesOfTheFirstSheet(FileFormat format)
        {
            // The extension matches the format, because the file is opened by its path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + (format == FileFormat.CSV ? ".csv" : ".txt"));
            IWorkbook workbook = Build();
            try
            {
                workbook.SaveAs(path, format);
                IRange cells = workbook.WorkbookSet.Workbooks.Open(path).Worksheets[0].Cells;
                Assert.Equal("name, with comma", cells["A1"].Value);
                Assert.Equal("say \"hi\"", cells["B1"].Value);
                Assert.Equal("Grüße €", cells["C1"].Value);
                Assert.Equal(1.5, cells["A2"].Value);
                Assert.Equal(3.0, cells["B2"].Value);
                // Text files keep only the computed value, 1.5 * 2 = 3, not the formula.
                Assert.False(cells["B2"].HasFormula);
                Assert.Equal(true, cells["C2"].Value);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(FileFormat.CSV, 1252, ",")]
        [InlineData(FileFormat.UnicodeText, 65001, "\t")]
        public void FieldsWithSeparatorsOrQuotesAreQuotedInTheFormatsEncoding(FileFormat format, int codePage, string separator)
        {
            // A leading byte order mark is trimmed so that only the fields are compared.
            string text = Encoding.GetEncoding(codePage).GetString(Build().SaveToMemory(format)).TrimStart('\uFEFF');
            // Fields with a comma or a quote are quoted in both formats, with each inner quote
            // doubled. Every line, the last included, ends in CRLF.
            Assert.Equal(string.Join(separator, "\"name, with comma\"", "\"say \"\"hi\"\"\"", "Grüße €") + "\r\n" + string.Join(separator, "1.5", "3", "TRUE") + "\r\n", text);
        }

        [Theory]
        [InlineData(FileFormat.CSV, 1252, ",")]
        [InlineData(FileFormat.UnicodeText, 1200, "\t")]
        public void OpenedTextIsSavedInTheFormatItWasReadAs(FileFormat format, int codePage, string separator)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + (format == FileFormat.CSV ? ".csv" : ".txt"));
            Encoding encoding = Encoding.GetEncoding(codePage);
            // The encoding's preamble is written so the file can be recognised. Code page 1252 has
            // none, while 1200 is UTF-16 with a byte order mark.
            File.WriteAllBytes(path, encoding.GetPreamble().Concat(encoding.GetBytes("a" + separator + "b\r\n")).ToArray());
            try
            {
                IWorkbook workbook = Factory.GetWorkbookSet().Workbooks.Open(path);
                Assert.Equal(format, workbook.FileFormat);
                workbook.Worksheets[0].Cells["C1"].Value = "c";
                workbook.Save();
                // Saving goes back to the same path, separator and encoding as were read, with C1
                // added to the line.
                Assert.Equal(string.Join(separator, "a", "b", "c") + "\r\n", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
