using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace Spreadsheet.Tests.Commands
{
    public class UndoRedoTests
    {
        public UndoRedoTests()
        {
            LicensedState.Ensure();
        }

        internal static CommandManager ManagerOf(IWorkbook workbook)
        {
            return workbook.WorkbookSet.CommandManager;
        }

        /// <summary>Formulas, bold, number formats and links of A1:D5, as one string.</summary>
        internal static string State(IWorksheet sheet)
        {
            // Covers A1:D5, 20 cells. Two states differ if any cell's formula, bold, number format
            // or first link address differs.
            StringBuilder text = new StringBuilder();
            IRange cells = sheet.Cells;
            for (int row = 0; row < 5; row++)
                for (int column = 0; column < 4; column++)
                {
                    IRange cell = cells[row, column];
                    text.Append(cell.Formula).Append(',').Append(cell.Font.Bold).Append(',').Append(cell.NumberFormat)
                        .Append(',').Append(cell.Hyperlinks.Count == 0 ? "" : cell.Hyperlinks[0].Address).Append(';');
                }
            return text.ToString();
        }

        [Fact]
        public void CommandsOfEachKindUndoBackToTheStartAndRedoAgain()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            CommandManager manager = ManagerOf(workbook);
            // A set with a command manager is used under its lock, as a view uses it.
            workbook.WorkbookSet.GetLock();
            IWorksheet sheet = workbook.Worksheets[0];
            IRange cells = sheet.Cells;
            cells["A1"].Value = 3;
            cells["A2"].Value = 1;
            cells["A3"].Value = 2;
            // Values set through the API are not commands, so nothing can be undone yet.
            Assert.False(manager.CanUndo);

            RangeCommands.CellFontCommand bold = new RangeCommands.CellFontCommand(cells["A1:B1"]);
            bold.GetFontOptions().SetBold(true);
            RangeCommands.SetRangeNumberFormatCommand format = new RangeCommands.SetRangeNumberFormatCommand(cells["B1"]);
            format.GetNumberFormatOptions().SetFormatText("0.00");
            RangeCommands.HyperlinkEditor link = new RangeCommands.HyperlinkEditor(cells["C2"]);
            link.GetHyperlinkOptions().SetAddress("http://example.com/");
            link.GetHyperlinkOptions().SetTextToDisplay("site");
            // Trace: A1:A4 = 3, 1, 2, 5 sorts to 5, 3, 2, 1. The inserted row moves these to A2:A5
            // and moves B1's formula to B2 as =A2*2. Deleting A3:A4 brings 1 up to A3, and pasting
            // A2:B2 at A5 gives =A5*2. Replacing whole 5 with 7 in A2 and A5 makes B5 14. The link
            // moves to C3 before C3 is cleared.
            Command[] commands =
            {
                new RangeCommands.CommandRequest(cells["B1"], cells["B1"], "=A1*2", Axis.Z),
                new RangeCommands.CommandRequest(cells["A4"], cells["A4"], "5", Axis.Z),
                bold,
                format,
                link,
                new RangeCommands.SortCommand(cells["A1:A4"], SortOrientation.Rows, false, new[] { new SortKey(0, SortOrder.Descending, SortDataOption.Normal) }),
                manager.CreateCommandInsert(cells["1:1"]),
                manager.CreateCommandDelete(cells["A3:A4"], DeleteShiftDirection.Up),
                manager.CreateCommandPaste(cells["A5"]),
                manager.CreateCommandClear(cells["C3"]),
                manager.CreateCommandClearFormats(cells["B2"]),
                new WorkbookSetCommand.ReplaceCommand(new List<IRange> { cells["A1:D5"] }, cells["A1:D5"], cells["A1"], "5", "7", LookAt.Whole, SearchOrder.ByRows, false),
            };

            List<string> states = new List<string> { State(sheet) };
            foreach (Command command in commands)
            {
                // Copy is not kept for undo: the paste after it reads what it took.
                if (command is CommandRange.Paste)
                    Assert.True(manager.Execute(manager.CreateCommandCopy(cells["A2:B2"])));
                Assert.True(manager.Execute(command), command.DisplayText);
                states.Add(State(sheet));
            }
            Assert.Equal("=A2*2", cells["B2"].Formula);
            Assert.Equal(1.0, cells["A3"].Value);
            Assert.Equal(14.0, cells["B5"].Value);
            // Every command changes A1:D5, so the 12 commands give 13 distinct states.
            Assert.Equal(commands.Length + 1, new HashSet<string>(states).Count);

            // Undo runs in reverse; each step names the next command and restores the state
            // recorded before it.
            for (int i = commands.Length; i > 0; i--)
            {
                Assert.Equal("Undo " + commands[i - 1].DisplayText, manager.UndoDisplayText);
                Assert.True(manager.Undo());
                Assert.Equal(states[i - 1], State(sheet));
            }
            Assert.False(manager.CanUndo);
            // Redo replays forward to each recorded state in turn.
            for (int i = 1; i <= commands.Length; i++)
            {
                Assert.True(manager.Redo());
                Assert.Equal(states[i], State(sheet));
            }
            Assert.False(manager.CanRedo);
        }
    }
}
