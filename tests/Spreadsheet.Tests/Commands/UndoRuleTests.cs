using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;
using System;
using Xunit;

namespace Spreadsheet.Tests.Commands
{
    /// <summary>
    /// Each test gets its own workbook, manager and workbook set lock, so the undo and redo lists
    /// never carry over from one test to the next.
    /// </summary>
    public class UndoRuleTests
    {
        private readonly IWorkbook workbook;
        private readonly IRange cells;
        private readonly CommandManager manager;

        public UndoRuleTests()
        {
            LicensedState.Ensure();
            workbook = Factory.GetWorkbook();
            manager = UndoRedoTests.ManagerOf(workbook);
            workbook.WorkbookSet.GetLock();
            cells = workbook.Worksheets[0].Cells;
        }

        /// <summary>
        /// Enters text into one cell. The manager names it "Entry '&lt;text&gt;' in
        /// &lt;address&gt;" in its undo and redo text.
        /// </summary>
        private Command Entry(string address, string text)
        {
            return new RangeCommands.CommandRequest(cells[address], cells[address], text, Axis.Z);
        }

        [Fact]
        public void AFailedCommandLeavesTheListsAsTheyWereAndAFailedUndoDropsItsCommand()
        {
            Assert.True(manager.Execute(Entry("A1", "1")));
            Assert.True(manager.Execute(Entry("A2", "2")));
            Assert.True(manager.Undo());

            // A failed command returns false rather than throwing, and neither list changes: the
            // undo of A1 and the redo of A2 both survive.
            Assert.False(manager.Execute(manager.CreateCommandDelete(cells["A1,C1"])));
            Assert.False(manager.Execute(null));
            Assert.Equal("Undo Entry '1' in A1", manager.UndoDisplayText);
            Assert.Equal("Redo Entry '2' in A2", manager.RedoDisplayText);
            Assert.Equal(1.0, cells["A1"].Value);

            // The undo of a paste whose copy was replaced puts the cells back but reports failure,
            // and its command is dropped.
            Assert.True(manager.Execute(manager.CreateCommandCopy(cells["A1"])));
            Assert.True(manager.Execute(manager.CreateCommandPaste(cells["C1"])));
            Assert.True(manager.Execute(manager.CreateCommandCopy(cells["A2"])));
            Assert.False(manager.Undo());
            Assert.Null(cells["C1"].Value);
            Assert.False(manager.CanRedo);
            // The copies left no entries, so once the paste is dropped the A1 entry is on top
            // again.
            Assert.Equal("Undo Entry '1' in A1", manager.UndoDisplayText);
        }

        [Fact]
        public void UndoBringsBackTextAndFormulasThatStillCalculate()
        {
            cells["A1"].Value = "text";
            cells["B1"].Formula = "=C1*2";
            Assert.True(manager.Execute(manager.CreateCommandClearContents(cells["A1:B1"])));
            Assert.True(manager.Undo());
            // C1 is set after the undo, so B1 = 5 * 2 = 10 shows the formula came back live and
            // not as a stored value.
            cells["C1"].Value = 5;

            Assert.Equal("text", cells["A1"].Value);
            Assert.Equal(10.0, cells["B1"].Value);
            Assert.True(manager.Redo());
            Assert.Null(cells["A1"].Value);
            Assert.Null(cells["B1"].Value);
        }

        [Fact]
        public void UndoOfADeleteBringsBackRowsAndTheFormulasThatReferredToThem()
        {
            cells["A3"].Value = 4;
            cells["C1"].Formula = "=A3+1";
            cells["3:3"].RowHeight = 30;
            // Deleting row 3 turns the reference into #REF!. The undo restores the formula text,
            // its value 4 + 1 = 5, and the row height.
            Assert.True(manager.Execute(manager.CreateCommandDelete(cells["3:3"])));
            Assert.Equal("=#REF!+1", cells["C1"].Formula);

            Assert.True(manager.Undo());
            Assert.Equal("=A3+1", cells["C1"].Formula);
            Assert.Equal(5.0, cells["C1"].Value);
            Assert.Equal(30.0, cells["A3"].RowHeight);
        }

        [Fact]
        public void APastedCutMovesTheCellsAndItsUndoLetsItBePastedAgain()
        {
            cells["A1"].Value = 1;
            cells["B1"].Formula = "=A1*2";
            Assert.True(manager.Execute(manager.CreateCommandCut(cells["A1"])));
            Assert.True(manager.Execute(manager.CreateCommandPaste(cells["C3"])));
            Assert.Null(cells["A1"].Value);
            Assert.Equal("=C3*2", cells["B1"].Formula);

            // The undo leaves the cut ready to paste again. The second paste moves A1 to D4, and
            // B1's reference follows it.
            Assert.True(manager.Undo());
            Assert.Equal(1.0, cells["A1"].Value);
            Assert.Null(cells["C3"].Value);
            Assert.Equal("=A1*2", cells["B1"].Formula);
            Assert.True(manager.Execute(manager.CreateCommandPaste(cells["D4"])));
            Assert.Equal(1.0, cells["D4"].Value);
            Assert.Equal("=D4*2", cells["B1"].Formula);
        }

        [Fact]
        public void ANewCommandClearsRedoAndEmptyListsRefuse()
        {
            // Undo on an empty list throws, unlike a failed command, which returns false.
            Assert.Throws<InvalidOperationException>(() => manager.Undo());
            Assert.True(manager.Execute(Entry("A1", "1")));
            Assert.True(manager.Execute(Entry("A1", "2")));
            Assert.True(manager.Undo());
            Assert.True(manager.CanRedo);

            // A new command clears the redo list, so the undone entry for "2" is gone for good.
            Assert.True(manager.Execute(Entry("B1", "3")));
            Assert.False(manager.CanRedo);
            Assert.Equal("Redo", manager.RedoDisplayText);
            Assert.Throws<InvalidOperationException>(() => manager.Redo());
            // Two undos reach past B1 and the first A1 entry, leaving both cells blank.
            Assert.True(manager.Undo());
            Assert.True(manager.Undo());
            Assert.Null(cells["A1"].Value);
            Assert.Null(cells["B1"].Value);
        }

        [Fact]
        public void TheLimitDropsTheOldestAndZeroTurnsUndoOff()
        {
            // The default limit is 16. The 17th entry drops the first, so only 16 undos are
            // possible and A1 keeps 1.
            Assert.Equal(16, manager.UndoLimit);
            for (int i = 1; i <= 17; i++)
                Assert.True(manager.Execute(Entry("A1", i.ToString())));
            for (int i = 17; i > 1; i--)
                Assert.True(manager.Undo());
            Assert.False(manager.CanUndo);
            Assert.Equal(1.0, cells["A1"].Value);

            // Lowering the limit trims the redo list too: only the entries for 2, 3 and 4 remain.
            manager.UndoLimit = 3;
            Assert.Equal("Redo Entry '2' in A1", manager.RedoDisplayText);
            Assert.True(manager.Redo());
            Assert.True(manager.Redo());
            Assert.True(manager.Redo());
            Assert.False(manager.CanRedo);
            Assert.Equal(4.0, cells["A1"].Value);

            // A limit of zero empties the undo list. Commands still run but record nothing.
            manager.UndoLimit = 0;
            Assert.False(manager.CanUndo);
            Assert.True(manager.Execute(Entry("A1", "9")));
            Assert.False(manager.CanUndo);
            Assert.Equal(9.0, cells["A1"].Value);
        }

        [Fact]
        public void ShapeChartAndSheetCommandsRunWithoutUndo()
        {
            IWorksheet sheet = workbook.Worksheets[0];
            IWorkbook other = workbook.WorkbookSet.Workbooks.Add();
            IRange otherCells = other.Worksheets[0].Cells;
            // An entry in another workbook of the same set goes into this manager's lists.
            Assert.True(manager.Execute(new RangeCommands.CommandRequest(otherCells["A1"], otherCells["A1"], "7", Axis.Z)));
            Assert.True(manager.Execute(Entry("A1", "1")));
            Assert.True(manager.Execute(Entry("A2", "2")));

            // Ignore: the command runs and the undo list stays as it was.
            Assert.True(manager.Execute(new SheetCommand.RenameSheetCommand(sheet, "Data")));
            Assert.True(manager.Execute(new WorkbookCommand.AddWorksheetCommand(workbook, null)));
            Assert.Equal("Data", sheet.Name);
            Assert.Equal(2, workbook.Worksheets.Count);
            Assert.Equal("Undo Entry '2' in A2", manager.UndoDisplayText);

            // None: the command runs and every command of its workbook leaves both lists.
            InsertShapeCommand.InsertChartCommand chart = new InsertShapeCommand.InsertChartCommand(sheet.Shapes, cells["A1:A2"], ChartType.ColumnClustered, 10, 10, 200, 100);
            Assert.True(manager.Execute(chart));
            // The chart insert drops the A1 and A2 entries, leaving the other workbook's entry on
            // top. The chart and shape commands that follow add none.
            Assert.Equal("Undo Entry '7' in A1", manager.UndoDisplayText);
            Assert.True(manager.Execute(new ChartCommand.ChartTitleCommand(chart.Chart(), "Sales")));
            Assert.True(manager.Execute(new ChartCommand.ChartTypeCommand(chart.Chart(), ChartType.Line)));
            Assert.Equal("Sales", chart.Chart().ChartTitle.Text);
            Assert.Equal(ChartType.Line, chart.Chart().ChartType);
            Assert.True(manager.Execute(new InsertShapeCommand.InsertAutoShapeCommand(sheet.Shapes, AutoShapeType.Rectangle, 0, 0, 50, 50)));
            Assert.Equal(2, sheet.Shapes.Count);

            // Only the other workbook's entry remains to undo. A2 keeps 2 because its entry was
            // dropped, not undone.
            Assert.True(manager.Undo());
            Assert.Null(otherCells["A1"].Value);
            Assert.Equal(2.0, cells["A2"].Value);
            Assert.False(manager.CanUndo);
        }
    }
}
