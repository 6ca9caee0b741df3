/*
 * Implements range edits as undoable workbook commands. Before a command runs, BeforeExecute calls
 * SaveRangeState, which snapshots ModifiedRange into _rangeState, covering the parts named by the
 * subclass's UndoFlags. Undo commits that snapshot back to the sheet and drops it, and Dispose
 * releases any snapshot still held. Delete and Insert send sheet changes into the snapshot by
 * installing it as the workbook set's change handler during the edit. PasteSpecial takes its
 * snapshot later, through SaveRangeStateForPaste, for the real paste target. Around undo and redo
 * the selection moves back to the affected range unless ReselectOnUndoRedo is cleared.
 */
using System;

using SpreadsheetGear;

namespace SpreadsheetGear.Commands
{
    #region Class CommandRange

    public abstract class CommandRange : Command
    {
        #region Instance Members (Public)

        /// <summary>
        /// range must be non-null, since its worksheet's workbook is read here. Reselection around
        /// undo and redo starts out enabled.
        /// </summary>
        public CommandRange(IRange range)
            : base(range.Worksheet.Workbook)
        {
            _range = range;
            _reselectOnUndoRedo = true;
        }
        public IRange Range { get { return _range; } }

        /// <summary>
        /// Releases a snapshot that is still held, for example when the command is disposed without
        /// being undone; after Undo the field is already null.
        /// </summary>
        public override void Dispose()
        {
            if (_rangeState != null)
            {
                _rangeState.Dispose();
                _rangeState = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Any non-zero flag set makes the command fully undoable. A subclass that keeps the
        /// default None reports None, so SaveRangeState takes no snapshot for it.
        /// </summary>
        public override CommandUndoSupport UndoSupport { get { return UndoFlags == 0 ? CommandUndoSupport.None : CommandUndoSupport.Full; } }
        protected virtual CommandRangeUndoFlags UndoFlags { get { return CommandRangeUndoFlags.None; } }
        #endregion

        #region Instance Members (Protected)

        /// <summary>
        /// Commits the snapshot taken before Execute and clears it. A snapshot is used once, so
        /// each Undo needs a fresh BeforeExecute before it.
        /// </summary>
        protected override bool Undo()
        {
            _rangeState.Commit();
            _rangeState = null;
            return true;
        }
        #endregion


        #region Class Clear

        public class Clear : CommandRange
        {
            public Clear(IRange range)
                : base(range)
            {
            }
            public override string DisplayText { get { return "Clear"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    // Clear records every kind of cell state it can remove, including autofilters;
                    // ClearContents and ClearFormats below record smaller subsets.
                    return CommandRangeUndoFlags.Formats
                        | CommandRangeUndoFlags.Values
                        | CommandRangeUndoFlags.Hyperlinks
                        | CommandRangeUndoFlags.MergeState
                        | CommandRangeUndoFlags.Comments
                        | CommandRangeUndoFlags.Validation
                        | CommandRangeUndoFlags.FormatConditions
                        | CommandRangeUndoFlags.AutoFilters;
                }
            }
            protected override bool Execute()
            {
                Range.Clear();
                return true;
            }
        }
        #endregion


        #region Class ClearContents

        public class ClearContents : CommandRange
        {
            public ClearContents(IRange range)
                : base(range)
            {
            }
            public override string DisplayText { get { return "Clear"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    // Records only values, hyperlinks and autofilters; formats, comments and
                    // validation are not captured for undo.
                    return CommandRangeUndoFlags.Values
                        | CommandRangeUndoFlags.Hyperlinks
                        | CommandRangeUndoFlags.AutoFilters;
                }
            }
            protected override bool Execute()
            {
                Range.ClearContents();
                return true;
            }
        }
        #endregion


        #region Class ClearFormats

        public class ClearFormats : CommandRange
        {
            public ClearFormats(IRange range)
                : base(range)
            {
            }
            public override string DisplayText { get { return "Clear"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    // Records formats, merge state, conditional formats and autofilters, but not
                    // values.
                    return CommandRangeUndoFlags.Formats
                        | CommandRangeUndoFlags.MergeState
                        | CommandRangeUndoFlags.FormatConditions
                        | CommandRangeUndoFlags.AutoFilters;
                }
            }
            protected override bool Execute()
            {
                Range.ClearFormats();
                return true;
            }
        }
        #endregion


        #region Class Copy

        public class Copy : CommandRange
        {
            public Copy(IRange range)
                : base(range)
            {
            }
            public override string DisplayText { get { return "Copy"; } }
            /// <summary>
            /// Because UndoSupport is Ignore rather than Full, SaveRangeState takes no snapshot for
            /// a copy.
            /// </summary>
            public override CommandUndoSupport UndoSupport { get { return CommandUndoSupport.Ignore; } }
            protected override bool Execute()
            {
                CheckSingleRange();
                ShapeRangeHelper.Copy(CommandManagerDelegate, Range);
                return true;
            }
        }
        #endregion


        #region Class Cut

        public class Cut : CommandRange
        {
            public Cut(IRange range)
                : base(range)
            {
            }
            public override string DisplayText { get { return "Cut"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    // The same set as Clear, but without AutoFilters.
                    return CommandRangeUndoFlags.Formats
                        | CommandRangeUndoFlags.Values
                        | CommandRangeUndoFlags.Hyperlinks
                        | CommandRangeUndoFlags.MergeState
                        | CommandRangeUndoFlags.Comments
                        | CommandRangeUndoFlags.Validation
                        | CommandRangeUndoFlags.FormatConditions;
                }
            }
            protected override bool Execute()
            {
                CheckSingleRange();
                ShapeRangeHelper.Cut(CommandManagerDelegate, Range);
                return true;
            }
        }
        #endregion


        #region Class Delete

        public class Delete : CommandRange
        {
            public Delete(IRange range)
                : base(range)
            {
                // _useShift records which constructor was used, so Execute and Undo call the
                // matching Delete overload.
                _useShift = false;
            }
            public Delete(IRange range, DeleteShiftDirection shiftDirection)
                : base(range)
            {
                _shiftDirection = shiftDirection;
                _useShift = true;
            }
            public override string DisplayText { get { return "Delete Cells"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    CommandRangeUndoFlags flags = CommandRangeUndoFlags.Formats
                        | CommandRangeUndoFlags.Values
                        | CommandRangeUndoFlags.Hyperlinks
                        | CommandRangeUndoFlags.MergeState
                        | CommandRangeUndoFlags.Comments
                        | CommandRangeUndoFlags.Validation
                        | CommandRangeUndoFlags.FormatConditions
                        | CommandRangeUndoFlags.AutoFilters;
                    // Deleting entire columns or rows also adds ColumnInfo or RowInfo, so those
                    // settings are included in the snapshot.
                    if (this.Range.IsEntireColumns)
                        flags |= CommandRangeUndoFlags.ColumnInfo;
                    if (this.Range.IsEntireRows)
                        flags |= CommandRangeUndoFlags.RowInfo;
                    return flags;
                }
            }
            protected override bool Execute()
            {
                CheckSingleRange();
                // The snapshot is the change handler only while the delete runs. The finally block
                // removes it even if Delete throws, so later edits are not recorded into this
                // command.
                WorkbookContext workbookSet = (WorkbookContext)Range.WorkbookSet;
                workbookSet.SetChangeHandler(_rangeState);
                try
                {
                    if (_useShift)
                        Range.Delete(_shiftDirection);
                    else
                        Range.Delete();
                }
                finally
                {
                    workbookSet.SetChangeHandler(null);
                }
                return true;
            }
            protected override bool Undo()
            {
                // The deleted cells must be inserted again before base.Undo, because base.Undo
                // restores the cells and then sets _rangeState to null.
                _rangeState.ShiftCells(_useShift, _shiftDirection);
                return base.Undo();
            }
            private DeleteShiftDirection _shiftDirection;
            private bool _useShift;
        }
        #endregion


        #region Class Insert

        public class Insert : CommandRange
        {
            public Insert(IRange range)
                : base(range)
            {
                _useShift = false;
            }
            public Insert(IRange range, InsertShiftDirection shiftDirection)
                : base(range)
            {
                _shiftDirection = shiftDirection;
                _useShift = true;
            }
            public override string DisplayText { get { return "Insert Cells"; } }
            protected override CommandRangeUndoFlags UndoFlags
            {
                get
                {
                    // Insert removes no cell contents, so only formula fixups are recorded. Undo
                    // removes the inserted cells instead.
                    return CommandRangeUndoFlags.FormulaFixups;
                }
            }
            protected override bool Execute()
            {
                CheckSingleRange();
                WorkbookContext workbookSet = (WorkbookContext)Range.WorkbookSet;
                workbookSet.SetChangeHandler(_rangeState);
                try
                {
                    if (_useShift)
                        Range.Insert(_shiftDirection);
                    else
                        Range.Insert();
                }
                finally
                {
                    workbookSet.SetChangeHandler(null);
                }
                return true;
            }
            protected override bool Undo()
            {
                // Deletes the inserted range, shifting the opposite way: Right becomes Left, and
                // any other direction becomes Up. base.Undo then commits the recorded fixups.
                if (_useShift)
                    Range.Delete(_shiftDirection == InsertShiftDirection.Right ? DeleteShiftDirection.Left : DeleteShiftDirection.Up);
                else
                    Range.Delete();
                return base.Undo();
            }
            private InsertShiftDirection _shiftDirection;
            private bool _useShift;
        }
        #endregion


        #region Class Paste

        /// <summary>
        /// PasteSpecial with PasteType.All, no operation, no skip-blanks and no transpose. All
        /// falls to the default case of PasteTypeToUndoFlags.
        /// </summary>
        public class Paste : PasteSpecial
        {
            public Paste(SpreadsheetGear.IRange range)
                : base(range, SpreadsheetGear.PasteType.All, SpreadsheetGear.PasteOperation.None, false, false)
            {
            }
            public override string DisplayText { get { return "Paste"; } }
        }
        #endregion


        #region Class PasteSpecial

        public class PasteSpecial : CommandRange
        {
            public PasteSpecial(IRange range, PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose)
                : base(range)
            {
                _pasteType = pasteType;
                _pasteOperation = pasteOperation;
                _skipBlanks = skipBlanks;
                _transpose = transpose;
            }
            public override string DisplayText { get { return "Paste Special"; } }
            /// <summary>
            /// Depends on whether a snapshot was actually taken. That happens only inside
            /// SaveRangeStateForPaste, and only when the manager supports undo.
            /// </summary>
            public override CommandUndoSupport UndoSupport { get { return _rangeState == null ? CommandUndoSupport.None : CommandUndoSupport.Full; } }
            protected override CommandRangeUndoFlags UndoFlags { get { return PasteTypeToUndoFlags; } }
            /// <summary>
            /// The finally block clears any change handler that SaveRangeStateForPaste installed,
            /// so recording stops even if the paste throws.
            /// </summary>
            protected override bool Execute()
            {
                CheckSingleRange();
                try
                {
                    ShapeRangeHelper.Paste(CommandManagerDelegate, Range, _pasteType, _pasteOperation, _skipBlanks, _transpose);
                }
                finally
                {
                    ((WorkbookContext)Range.WorkbookSet).SetChangeHandler(null);
                }
                return true;
            }
            /// <summary>
            /// Hook for subclasses, called with the paste target before any snapshot is taken; it
            /// does nothing by default.
            /// </summary>
            protected virtual void Pasting(IRange pasteRange)
            {
            }
            /// <summary>
            /// After the cells are restored, undo succeeds only while the helper's source range is
            /// the same object captured at paste time, compared by reference; the clipboard is then
            /// rebuilt from the cut range. Otherwise the redo history is cleared and false is
            /// returned.
            /// </summary>
            protected override bool Undo()
            {
                base.Undo();
                if (_clipboardRange != null && object.ReferenceEquals(_clipboardRange, ShapeRangeHelper.GetSourceRange()))
                {
                    ShapeRangeHelper.RestoreClipboardBasedOnCutRange(_cutRange);
                    return true;
                }
                else
                {
                    CommandManager.ClearCommandsRedos();
                    return false;
                }
            }
            /// <summary>
            /// Left empty so that BeforeExecute takes no snapshot of Range. The paste snapshot must
            /// cover the actual target, which SaveRangeStateForPaste receives.
            /// </summary>
            internal override void SaveRangeState()
            {
            }
            /// <summary>
            /// Pasting runs before the undo check, so the hook fires even when undo is off. The
            /// snapshot, the clipboard and cut ranges, and the change handler are set only when
            /// undo is supported.
            /// </summary>
            internal void SaveRangeStateForPaste(IRange pasteRange, IRange clipboardRange, IRange cutRange)
            {
                Pasting(pasteRange);
                if (!CommandManager.UndoSupported)
                    return;
                _rangeState = new Worksheet2.CellArea.CellRangeSegment(pasteRange, UndoFlagsToRangeStateFlags);
                _clipboardRange = clipboardRange;
                _cutRange = cutRange;
                ((WorkbookContext)Range.WorkbookSet).SetChangeHandler(_rangeState);
            }
            private CommandRangeUndoFlags PasteTypeToUndoFlags
            {
                get
                {
                    // Maps the paste type to the state it can overwrite. Example: Values records
                    // Values|Hyperlinks, and ColumnWidths records only ColumnInfo.
                    switch (_pasteType)
                    {
                        case SpreadsheetGear.PasteType.ColumnWidths:
                            return CommandRangeUndoFlags.ColumnInfo;
                        case SpreadsheetGear.PasteType.Comments:
                            return CommandRangeUndoFlags.Comments;
                        case SpreadsheetGear.PasteType.Formats:
                            return CommandRangeUndoFlags.Formats
                                | CommandRangeUndoFlags.MergeState
                                | CommandRangeUndoFlags.FormatConditions;
                        case SpreadsheetGear.PasteType.Validation:
                            return CommandRangeUndoFlags.Validation;
                        case SpreadsheetGear.PasteType.Formulas:
                        case SpreadsheetGear.PasteType.Values:
                            return CommandRangeUndoFlags.Values
                                | CommandRangeUndoFlags.Hyperlinks;
                        case SpreadsheetGear.PasteType.FormulasAndNumberFormats:
                        case SpreadsheetGear.PasteType.ValuesAndNumberFormats:
                            return CommandRangeUndoFlags.Formats
                                | CommandRangeUndoFlags.Values
                                | CommandRangeUndoFlags.Hyperlinks
                                | CommandRangeUndoFlags.MergeState;
                        // All, and any type not listed above, records everything except
                        // autofilters and row or column info.
                        default:
                            return CommandRangeUndoFlags.Formats
                                | CommandRangeUndoFlags.Values
                                | CommandRangeUndoFlags.Hyperlinks
                                | CommandRangeUndoFlags.MergeState
                                | CommandRangeUndoFlags.Comments
                                | CommandRangeUndoFlags.Validation
                                | CommandRangeUndoFlags.FormatConditions;
                    }
                }
            }
            private IRange _clipboardRange;
            private SpreadsheetGear.PasteType _pasteType;
            private SpreadsheetGear.PasteOperation _pasteOperation;
            private bool _skipBlanks;
            private bool _transpose;
            private IRange _cutRange;
        }
        #endregion
        #region Instance Members (Internal)

        /// <summary>
        /// Snapshots ModifiedRange rather than Range, so subclasses can widen the captured area.
        /// Nothing is taken when undo is unsupported or the command is not Full.
        /// </summary>
        internal virtual void SaveRangeState()
        {
            if (CommandManager.UndoSupported && this.UndoSupport == CommandUndoSupport.Full)
                _rangeState = new Worksheet2.CellArea.CellRangeSegment(ModifiedRange, UndoFlagsToRangeStateFlags);
        }
        /// <summary>
        /// The snapshot is taken before any change is made; on redo the selection then moves to the
        /// range about to be modified.
        /// </summary>
        internal override void BeforeExecute(bool redo)
        {
            base.BeforeExecute(redo);
            SaveRangeState();
            if (redo && ReselectOnUndoRedo)
                GetUndoRedoSelectRange(true).Select();
        }
        /// <summary>
        /// Selects before the cells are restored, using Range unless ReselectRange is set.
        /// </summary>
        internal override void BeforeUndo()
        {
            base.BeforeUndo();
            if (ReselectOnUndoRedo)
                GetUndoRedoSelectRange(false).Select();
        }

        /// <summary>
        /// Runs at the start of each Execute that calls it, before the sheet is touched, so a
        /// rejected range leaves nothing changed.
        /// </summary>
        internal void CheckSingleRange()
        {
            CommonHelpers.ThrowIfMultipleAreas(this.Range);
        }

        /// <summary>
        /// True only when a snapshot exists and its range still resolves.
        /// </summary>
        internal override bool HasValidUndoState { get { return _rangeState != null && _rangeState.GetRange() != null; } }
        internal virtual IRange ModifiedRange { get { return Range; } }
        internal bool ReselectOnUndoRedo { get { return _reselectOnUndoRedo; } set { _reselectOnUndoRedo = value; } }
        internal IRange ReselectRange { get { return _reselectRange; } set { _reselectRange = value; } }
        /// <summary>
        /// An explicit ReselectRange wins. Otherwise redo selects ModifiedRange and undo selects
        /// Range.
        /// </summary>
        internal virtual IRange GetUndoRedoSelectRange(bool redo)
        {
            if (this.ReselectRange != null)
                return this.ReselectRange;
            return redo ? this.ModifiedRange : this.Range;
        }
        /// <summary>
        /// A numeric cast, so each CommandRangeUndoFlags bit is passed on as the UpdateOptions bit
        /// with the same value; the two enums must keep matching values.
        /// </summary>
        internal Worksheet2.CellArea.CellRangeSegment.UpdateOptions UndoFlagsToRangeStateFlags { get { return (Worksheet2.CellArea.CellRangeSegment.UpdateOptions)UndoFlags; } }
        #endregion

        #region Instance Fields

        private IRange _range;
        /// <summary>
        /// Snapshot of the modified cells. It is null before BeforeExecute, after Undo, and
        /// whenever no snapshot was taken.
        /// </summary>
        internal Worksheet2.CellArea.CellRangeSegment _rangeState;
        private IRange _reselectRange;
        private bool _reselectOnUndoRedo;
        #endregion
    }
    #endregion
}
