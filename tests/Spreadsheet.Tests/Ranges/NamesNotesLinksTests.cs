using SpreadsheetGear;
using System;
using Xunit;

namespace Spreadsheet.Tests.Ranges
{
    /// <summary>
    /// Each test builds its own workbook, so no state carries over between tests.
    /// </summary>
    public class NamesNotesLinksTests
    {
        public NamesNotesLinksTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void DefinedNamesReferToRangesAndFormulasUseThem()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            IWorksheet sheet = workbook.Worksheets[0];
            IRange cells = sheet.Cells;
            cells["A1:A3"].Value = 2.0;
            IName rate = workbook.Names.Add("Rate", "=Sheet1!$B$1");
            workbook.Names.Add("Values", "=Sheet1!$A$1:$A$3");
            IName local = sheet.Names.Add("Local", "=5");
            cells["B1"].Value = 0.5;
            cells["C1"].Formula = "=SUM(Values)*Rate+Local";

            // SUM(Values) is 2+2+2 = 6; times Rate (B1 = 0.5) gives 3; plus Local (5) gives 8.
            Assert.Equal(8.0, cells["C1"].Value);
            // Name lookup ignores case, so "values" finds the name added as "Values". The range
            // address comes back absolute.
            Assert.Equal("$A$1:$A$3", workbook.Names["values"].RefersToRange.Address);
            Assert.Same(rate, workbook.Names["Rate"]);
            Assert.True(sheet.Names.Contains(local));
            // Sheet.Names holds only names added at sheet level. Rate was added to the workbook,
            // so it is absent here and the count stays 1.
            Assert.False(sheet.Names.Contains(rate));
            Assert.Equal(1, sheet.Names.Count);

            // Repointing a name recalculates formulas that use it: 6 * B2 (1.0) + 5 = 11.
            rate.RefersTo = "=Sheet1!$B$2";
            cells["B2"].Value = 1.0;
            Assert.Equal(11.0, cells["C1"].Value);
            local.Delete();
            Assert.Null(sheet.Names["Local"]);
            // A name that reads as a cell reference is rejected.
            Assert.Throws<ArgumentException>(() => workbook.Names.Add("A1", "=1"));
            // A comma-joined reference yields one range with two areas.
            Assert.Equal(2, workbook.Names.Add("Both", "=Sheet1!$A$1,Sheet1!$C$1").RefersToRange.AreaCount);
        }

        [Fact]
        public void CommentsAreAddedReadAndCleared()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            cells["B2"].AddComment("first note");
            cells["C3"].AddComment("second");

            Assert.Equal("first note", cells["B2"].Comment.Shape.TextFrame.Characters.Text);
            Assert.Null(cells["B3"].Comment);
            // A cell holds at most one comment; a second AddComment throws.
            Assert.Throws<InvalidOperationException>(() => cells["B2"].AddComment("again"));

            // Inserting row 2 moves the B2 note to B3 and the C3 note to C4.
            cells["2:2"].Insert();
            // PasteType.Comments copies only the note, so E1 gets C4's text.
            cells["C4"].Copy(cells["E1"], PasteType.Comments, PasteOperation.None, false, false);
            Assert.Equal(new[] { "first note", "second", "second" }, new[] { cells["B3"].Comment.Shape.TextFrame.Characters.Text, cells["C4"].Comment.Shape.TextFrame.Characters.Text, cells["E1"].Comment.Shape.TextFrame.Characters.Text });
            // C3 is empty because its note moved down with the insert.
            Assert.Null(cells["C3"].Comment);

            // Only B3 lies inside A1:B3; the C4 note survives.
            cells["A1:B3"].ClearComments();
            Assert.Null(cells["B3"].Comment);
            Assert.Equal("second", cells["C4"].Comment.Shape.TextFrame.Characters.Text);
        }

        [Fact]
        public void ACommentIsShownThroughItsVisibleFlag()
        {
            IComment comment = Factory.GetWorkbook().Worksheets[0].Cells["B2"].AddComment("Note");
            Assert.False(comment.Visible);

            comment.Visible = true;
            Assert.True(comment.Visible);
            Assert.True(comment.Shape.Visible);
        }

        [Fact]
        public void HyperlinksAreAddedToCellsAndDeleted()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            IHyperlink web = cells.Hyperlinks.Add(cells["A1"], "http://example.com/", null, "tip", "Example");
            cells.Hyperlinks.Add(cells["A3:B3"], null, "Sheet1!D4", null, "Jump");

            Assert.Equal(2, cells.Hyperlinks.Count);
            // The display text becomes the value of the linked cell.
            Assert.Equal(new object[] { "Example", "Jump" }, new[] { cells["A1"].Value, cells["A3"].Value });
            Assert.Equal("http://example.com/", cells["A1"].Hyperlinks[0].Address);
            Assert.Equal("tip", web.ScreenTip);
            Assert.Equal("Sheet1!D4", cells["B3"].Hyperlinks[0].SubAddress);
            // A link over A3:B3 is found from either cell, and Range reports the whole area.
            Assert.Equal("$A$3:$B$3", cells["B3"].Hyperlinks[0].Range.Address);
            Assert.Equal(0, cells["A2"].Hyperlinks.Count);
            // An empty link collection throws on index 0 rather than returning null.
            Assert.Throws<IndexOutOfRangeException>(() => cells["A2"].Hyperlinks[0]);

            web.Delete();
            Assert.Equal(1, cells.Hyperlinks.Count);
            // Deleting through A3's collection removes the link that spans A3:B3.
            cells["A3"].Hyperlinks.Delete();
            Assert.Equal(0, cells.Hyperlinks.Count);
        }
    }
}
