/*
 * Defines commands that act on a SpreadsheetGear workbook set: adding or opening a workbook,
 * applying font settings, and find-and-replace across several ranges. Each nested command hands
 * the workbook set to the Command base and does its work in Execute. Replace is the only one that
 * can offer undo: it captures a segment over the selection and reselects the saved cells first,
 * routes cell changes into that segment while replacing, and later commits it on undo or disposes
 * it.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
internal abstract class WorkbookSetCommand : Command
{
    internal WorkbookSetCommand(IWorkbookSet workbookSet) : 
        base(workbookSet)
    {
    }

    internal class AddWorkbookCommand : WorkbookSetCommand
    {
        private IWorkbook workbook;
        private string fileName;

        internal AddWorkbookCommand(IWorkbookSet workbookSet, string fileName) : 
            base(workbookSet)
        {
            this.fileName = fileName;
        }

        public override string DisplayText
        {
            get
            {
                return "Add Workbook";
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
        /// With a file name, first looks for an open workbook of that name and throws if one
        /// exists; otherwise opens the file. Without a file name, adds a new blank workbook. The
        /// result is kept so HasWorkbook can report it.
        /// </summary>
        protected override bool Execute()
        {
            IWorkbooks workbooks = this.WorkbookSet.Workbooks;
            if (this.HasFileName())
            {
                this.workbook = RangeHelper.GetWorkbookByName(workbooks, this.fileName);
                // The lookup result is stored before the throw, so after a duplicate name
                // HasWorkbook reports true for the already open workbook.
                if (this.workbook != null)
                {
                    throw new Exception("A workbook with the same filename is already opened.");
                }
                this.workbook = UIManager.OpenWorkbook(this.fileName);
            }
            else
            {
                this.workbook = workbooks.Add();
            }
            return true;
        }

        /// <summary>
        /// Returns true when a file name was given and the recorded exception is
        /// FileNotFoundException. It also returns true whenever the exception is
        /// DirectoryNotFoundException or DriveNotFoundException, without checking the file name in
        /// those two cases.
        /// </summary>
        internal bool IsMissingFile()
        {
            if (!this.HasFileName() || !this.HasException || !(this.Exception is System.IO.FileNotFoundException))
            {
                if (!(this.Exception is System.IO.DirectoryNotFoundException))
                {
                    return this.Exception is System.IO.DriveNotFoundException;
                }
            }
            return true;
        }

        internal bool HasFileName()
        {
            return this.fileName != null;
        }

        internal bool HasWorkbook()
        {
            return this.workbook != null;
        }
    }

    internal class FontCommand : WorkbookSetCommand
    {
        private readonly IFont font;
        private readonly FontFormatCommands.FontFormatState state;

        /// <summary>
        /// The format state starts empty; callers fill it through Settings before execution, and
        /// both DisplayText and Execute read that same instance.
        /// </summary>
        internal FontCommand(IFont font) : 
            base(font.WorkbookSet)
        {
            this.font = font;
            this.state = new FontFormatCommands.FontFormatState();
        }

        public override string DisplayText
        {
            get
            {
                return this.Settings().GetName();
            }
        }

        internal FontFormatCommands.FontFormatState Settings()
        {
            return this.state;
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                return CommandUndoSupport.Ignore;
            }
        }

        protected override bool Execute()
        {
            this.Settings().Apply(this.font);
            return true;
        }
    }

    internal class ReplaceCommand : WorkbookSetCommand
    {
        private System.Collections.Generic.List<IRange> ranges;
        private IRange selection;
        private IRange activeCell;
        private string findText;
        private string replaceText;
        private LookAt lookAt;
        private SearchOrder searchOrder;
        private bool matchCase;
        private int replacedCount;
        /// <summary>
        /// Undo segment over the selection, created in CaptureUndoState when undo is supported; it
        /// stays null otherwise.
        /// </summary>
        internal Worksheet2.CellArea.CellRangeSegment undoScope;

        internal ReplaceCommand(System.Collections.Generic.List<IRange> ranges, IRange selection, IRange activeCell, string findText, string replaceText, LookAt lookAt, SearchOrder searchOrder, bool matchCase) : 
            base(selection.WorkbookSet)
        {
            this.ranges = ranges;
            this.selection = selection;
            this.activeCell = activeCell;
            this.findText = findText;
            this.replaceText = replaceText;
            this.lookAt = lookAt;
            this.searchOrder = searchOrder;
            this.matchCase = matchCase;
        }

        public override string DisplayText
        {
            get
            {
                return "Replace";
            }
        }

        public override CommandUndoSupport UndoSupport
        {
            get
            {
                // Reports Full only when the last Execute replaced something, and Ignore
                // otherwise.
                if (!this.HasReplacements())
                {
                    return CommandUndoSupport.Ignore;
                }
                return CommandUndoSupport.Full;
            }
        }

        /// <summary>
        /// Disposes a segment that is still held; after Undo has committed it the reference is
        /// already null, so it is not disposed twice.
        /// </summary>
        public override void Dispose()
        {
            if (this.undoScope != null)
            {
                this.undoScope.Dispose();
                this.undoScope = null;
            }
            base.Dispose();
        }

        protected override bool Execute()
        {
            WorkbookContext context = (WorkbookContext) this.WorkbookSet;
            // Cell changes made while replacing go to the undo segment, which may be null when
            // undo is unsupported. The finally block clears the handler even if a Replace call
            // throws.
            context.SetChangeHandler(this.undoScope);
            try
            {
                // Reset so a redo counts from zero instead of adding to the previous total; for
                // example, 3 + 2 across two ranges gives 5 on every run.
                this.replacedCount = 0;
                for (int index = 0; index < this.ranges.Count; ++index)
                {
                    this.replacedCount += this.ranges[index].Replace(this.findText, this.replaceText, this.lookAt, this.searchOrder, this.matchCase);
                }
            }
            finally
            {
                context.SetChangeHandler(null);
            }
            return this.HasReplacements();
        }

        protected override bool Undo()
        {
            // Commits the segment captured before execution, then drops the reference so Dispose
            // skips it.
            this.undoScope.Commit();
            this.undoScope = null;
            return true;
        }

        internal bool HasReplacements()
        {
            return this.replacedCount > 0;
        }

        internal int ReplacedCount()
        {
            return this.replacedCount;
        }

        /// <summary>
        /// On both the first run and a redo, a fresh undo segment is taken over the selection
        /// before the saved selection and active cell are reselected.
        /// </summary>
        internal override void BeforeExecute(bool redo)
        {
            base.BeforeExecute(redo);
            this.CaptureUndoState();
            this.RestoreSelection();
        }

        internal override void BeforeUndo()
        {
            base.BeforeUndo();
            this.RestoreSelection();
        }

        private void CaptureUndoState()
        {
            if (CommandManager.UndoSupported)
            {
                this.undoScope = new Worksheet2.CellArea.CellRangeSegment(this.selection, Worksheet2.CellArea.CellRangeSegment.UpdateOptions.None);
            }
        }

        private void RestoreSelection()
        {
            this.selection.Select();
            this.activeCell.Activate();
        }
    }
}
