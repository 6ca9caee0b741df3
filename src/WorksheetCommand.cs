/*
 * Defines commands that change one SpreadsheetGear worksheet: standard column width, page breaks,
 * print area, print titles, protection and outline levels. The abstract base keeps the worksheet
 * and passes its workbook to the Command base, and nested commands reach the sheet, its outline
 * and its page setup through the protected helpers. Each command takes its values in the
 * constructor and applies them in Execute, and none of them reports Full undo support.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Commands;

internal abstract class WorksheetCommand : Command
{
    private IWorksheet worksheet;

    /// <summary>
    /// The command is tied to the worksheet's workbook, while the worksheet itself is kept for the
    /// helpers below.
    /// </summary>
    internal WorksheetCommand(IWorksheet worksheet) : 
        base(worksheet.Workbook)
    {
        this.worksheet = worksheet;
    }

    protected IWorksheet Worksheet()
    {
        return this.worksheet;
    }

    protected internal IOutline Outline()
    {
        return this.Worksheet().Outline;
    }

    /// <summary>
    /// Obtains page setup through RangeHelper rather than directly from the worksheet; the print
    /// area and print title commands depend on it.
    /// </summary>
    protected internal IPageSetup PageSetup()
    {
        return RangeHelper.GetPageSetup(this.Worksheet());
    }

    internal class SetStandardColumnWidthCommand : WorksheetCommand
    {
        private double width;

        internal SetStandardColumnWidthCommand(IWorksheet worksheet, double width) : 
            base(worksheet)
        {
            // Negative widths are clamped to zero: -5 becomes 0 and 8.43 stays 8.43.
            this.width = System.Math.Max(0.0, width);
        }

        public override string DisplayText
        {
            get
            {
                return "Standard Column Width";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.None;
            }
        }

        protected override bool Execute()
        {
            this.Worksheet().StandardWidth = this.width;
            return true;
        }
    }

    internal class PageBreakCommand : WorksheetCommand
    {
        private bool insert;
        private IRange range;

        internal PageBreakCommand(IWorksheet worksheet, IRange range, bool insert) : 
            base(worksheet)
        {
            this.range = range;
            this.insert = insert;
        }

        public override string DisplayText
        {
            get
            {
                if (!this.insert)
                {
                    return "Remove Page Break";
                }
                return "Insert Page Break";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.Ignore;
            }
        }

        /// <summary>
        /// Inserting adds a horizontal break only when the range is below the first row (index
        /// above 0), and a vertical break only when it is right of the first column. A range at row
        /// 5, column 0 gets only a horizontal break, and one at row 0, column 0 gets none. Removing
        /// deletes whichever breaks RangeHelper finds at the range and skips any it does not find.
        /// Either way Execute returns true.
        /// </summary>
        protected override bool Execute()
        {
            if (this.insert)
            {
                if (this.range.Row > 0)
                {
                    this.Worksheet().HPageBreaks.Add(this.range);
                }
                if (this.range.Column > 0)
                {
                    this.Worksheet().VPageBreaks.Add(this.range);
                }
            }
            else
            {
                IHPageBreak horizontalBreak = RangeHelper.FindHorizontalPageBreak(this.range);
                if (horizontalBreak != null)
                {
                    horizontalBreak.Delete();
                }
                IVPageBreak verticalBreak = RangeHelper.FindVerticalPageBreak(this.range);
                if (verticalBreak != null)
                {
                    verticalBreak.Delete();
                }
            }
            return true;
        }
    }

    internal class SetPrintAreaCommand : WorksheetCommand
    {
        private string address;
        private IRange range;

        /// <summary>
        /// Two constructors: one takes an address string, the other a range whose address is read
        /// later in Execute.
        /// </summary>
        internal SetPrintAreaCommand(IWorksheet worksheet, string address) : 
            base(worksheet)
        {
            this.address = address;
        }

        internal SetPrintAreaCommand(IWorksheet worksheet, IRange range) : 
            base(worksheet)
        {
            this.range = range;
        }

        public override string DisplayText
        {
            get
            {
                return "Set Print Area";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.None;
            }
        }

        /// <summary>
        /// A range, when given, takes precedence over the stored address, and its Address is read
        /// at execution time, so it reflects the range as it is then.
        /// </summary>
        protected override bool Execute()
        {
            if (this.range != null)
            {
                this.address = this.range.Address;
            }
            this.PageSetup().PrintArea = this.address;
            return true;
        }
    }

    internal class SetPrintTitlesCommand : WorksheetCommand
    {
        /// <summary>
        /// The rows flag chooses title rows over title columns, both for the display text and for
        /// the page setup property that gets written.
        /// </summary>
        private bool rows;
        private string address;
        private IRange range;

        internal SetPrintTitlesCommand(IWorksheet worksheet, string address, bool rows) : 
            base(worksheet)
        {
            this.address = address;
            this.rows = rows;
        }

        internal SetPrintTitlesCommand(IWorksheet worksheet, IRange range, bool rows) : 
            base(worksheet)
        {
            this.range = range;
            this.rows = rows;
        }

        public override string DisplayText
        {
            get
            {
                if (!this.rows)
                {
                    return "Set Print Title Columns";
                }
                return "Set Print Title Rows";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.None;
            }
        }

        protected override bool Execute()
        {
            // As with the print area, a range's Address replaces the stored address at execution
            // time before it is written.
            if (this.range != null)
            {
                this.address = this.range.Address;
            }
            if (this.rows)
            {
                this.PageSetup().PrintTitleRows = this.address;
            }
            else
            {
                this.PageSetup().PrintTitleColumns = this.address;
            }
            return true;
        }
    }

    internal class ProtectWorksheetCommand : WorksheetCommand
    {
        private bool protect;

        internal ProtectWorksheetCommand(IWorksheet worksheet, bool protect) : 
            base(worksheet)
        {
            this.protect = protect;
        }

        /// <summary>
        /// The display text is the same for protecting and unprotecting.
        /// </summary>
        public override string DisplayText
        {
            get
            {
                return "Protect Worksheet";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.None;
            }
        }

        /// <summary>
        /// Does nothing and returns true when the sheet's protection already matches the request.
        /// Otherwise it prompts, and any prompt result other than ShapeKind.Button returns false
        /// and leaves protection as it was.
        /// </summary>
        protected override bool Execute()
        {
            if (this.Worksheet().ProtectContents != this.protect)
            {
                if (this.protect)
                {
                    string password;
                    // The password is optional here: a non-null entry protects with it, while null
                    // sets ProtectContents without a password.
                    if (UIManager.PromptPassword(null, "&Password to unprotect sheet (optional):", true, out password) != ShapeKind.Button)
                    {
                        return false;
                    }
                    if (password != null)
                    {
                        this.Worksheet().Protect(password);
                    }
                    else
                    {
                        this.Worksheet().ProtectContents = true;
                    }
                }
                else
                {
                    string password;
                    try
                    {
                        // First tries to lift protection without a password; only if that throws
                        // is the user prompted, and the prompt's handler performs the actual
                        // unprotect.
                        this.Worksheet().ProtectContents = false;
                    }
                    catch (Exception)
                    {
                        if (UIManager.PromptPassword(new PasswordRequestHandler(this.OnPasswordEntered), "&Password to unprotect sheet:", false, out password) != ShapeKind.Button)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Tries the entered password and, if Unprotect throws, marks the entry as rejected by
        /// setting Cancel on the event arguments.
        /// </summary>
        private void OnPasswordEntered(object sender, PasswordEventArgs e)
        {
            try
            {
                this.Worksheet().Unprotect(e.ReadPassword());
            }
            catch (Exception)
            {
                e.Cancel = true;
            }
        }
    }

    internal class ShowOutlineLevelsCommand : WorksheetCommand
    {
        private int rowLevels;
        private int columnLevels;

        internal ShowOutlineLevelsCommand(IWorksheet worksheet, int rowLevels, int columnLevels) : 
            base(worksheet)
        {
            this.rowLevels = rowLevels;
            this.columnLevels = columnLevels;
        }

        public override string DisplayText
        {
            get
            {
                return "Show Outline Levels";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.None;
            }
        }

        /// <summary>
        /// Passes both level counts unchanged to the sheet outline; the command adds no range
        /// checks.
        /// </summary>
        protected override bool Execute()
        {
            this.Outline().ShowLevels(this.rowLevels, this.columnLevels);
            return true;
        }
    }
}
