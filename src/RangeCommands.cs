/*
 * Undoable spreadsheet edits, each a nested subclass of CommandRange that stores its arguments
 * when constructed and makes one change to Range in Execute. Each subclass also reports a
 * DisplayText and a set of CommandRangeUndoFlags naming the kinds of state it touches, and some
 * override ModifiedRange when the change lands outside Range. Execute returns false only when the
 * user declines a confirmation or a data-validation prompt, and true otherwise.
 * ConfirmReplaceFormatConditions and TryGetFormatCondition are shared by the conditional-format
 * commands: they first settle mixed conditions and then find the matching condition in Range.
 * CommandRequest holds most of the logic: it writes a typed cell entry, checks data validation
 * afterwards and reapplies rich-text runs.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

internal abstract partial class RangeCommands : CommandRange
{
	internal RangeCommands(IRange range) : base(range)
	{
	}

	/// <summary>
	/// The cast throws InvalidCastException if the range's worksheet is any IWorksheet other than a
	/// Worksheet2.
	/// </summary>
	internal Worksheet2 GetWorksheet()
	{
		return (Worksheet2)Range.Worksheet;
	}

	/// <summary>
	/// Returns true at once when Range reports its conditional formats as defined. Otherwise it
	/// asks the user, and on confirmation it copies sourceRange over Range through the worksheet
	/// before returning true, so later code sees a single set of conditions. Any reply other than
	/// ShapeKind.Button returns false, and the caller's Execute then returns false.
	/// </summary>
	protected bool ConfirmReplaceFormatConditions(IRange sourceRange)
	{
		if (!Range.FormatConditionsDefined)
		{
			if (ShowConfirmationWithEvent("The selection contains more than one type of conditional format.\r\n\r\nAll conditional formats will be replaced.", ResolveMode.Exact) != ShapeKind.Button)
			{
				return false;
			}
			// Copying happens only after the user agrees, so declining leaves Range unchanged.
			GetWorksheet().CopyRangeFrom(sourceRange, Range);
		}
		return true;
	}

	/// <summary>
	/// Settles mixed conditions using the condition's own range as the source, then returns the
	/// condition at the same index in Range's collection. Callers pass their field as both input
	/// and out argument, so on success the field is replaced by the condition that belongs to
	/// Range. On a declined prompt, current is null and false is returned.
	/// </summary>
	protected bool TryGetFormatCondition(IFormatCondition formatCondition, out IFormatCondition current)
	{
		// Throws InvalidCastException for any IFormatCondition that is not a
		// Worksheet2.CellArea.FormatCondition.
		Worksheet2.CellArea.FormatCondition condition = (Worksheet2.CellArea.FormatCondition)formatCondition;
		if (!ConfirmReplaceFormatConditions(condition.GetRange()))
		{
			current = null;
			return false;
		}
		// The lookup is by index, so it relies on Range's collection holding the condition at the
		// same position as in the source range after any copy above.
		current = Range.FormatConditions[condition.GetIndex()];
		return true;
	}

	/// <summary>
	/// Sets the line style to None. RangeInsideBordersCommand uses this on cells next to an area so
	/// that their facing edges are cleared.
	/// </summary>
	private void ClearBorder(IBorder border)
	{
		border.LineStyle = LineStyle.None;
	}

	/// <summary>
	/// Adds a comment to Range with the stored text; the created IComment is kept so the caller can
	/// reach it after execution.
	/// </summary>
	internal class InsertNoteCommand : RangeCommands
	{
		// Fields
		private IComment comment;
		private string commentText;

		// Constructors
		internal InsertNoteCommand(IRange range, string text) : base(range)
		{
			commentText = text;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Insert Comment"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Comments; }
		}

		// Methods
		internal IComment GetComment()
		{
			// Returns null until Execute has run.
			return comment;
		}

		protected override bool Execute()
		{
			comment = Range.AddComment(commentText);
			return true;
		}
	}

	/// <summary>
	/// Adds a conditional format with the stored type, operator and formulas, after settling mixed
	/// conditions against sourceRange.
	/// </summary>
	internal class AddFormatConditionCommand : RangeCommands
	{
		// Fields
		private IRange sourceRange;
		private IFormatCondition formatCondition;
		private FormatConditionType conditionType;
		private FormatConditionOperator conditionOperator;
		private string formula1;
		private string formula2;

		// Constructors
		internal AddFormatConditionCommand(IRange range, IRange source, FormatConditionType type, FormatConditionOperator op, string firstFormula, string secondFormula) : base(range)
		{
			sourceRange = source;
			conditionType = type;
			conditionOperator = op;
			formula1 = firstFormula;
			formula2 = secondFormula;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Add Conditional Format"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		internal IFormatCondition GetFormatCondition()
		{
			return formatCondition;
		}

		protected override bool Execute()
		{
			// If the user declines replacing mixed conditions, nothing is added and
			// formatCondition stays null.
			if (!ConfirmReplaceFormatConditions(sourceRange))
			{
				return false;
			}
			// Keeps the new condition so GetFormatCondition can return it afterwards.
			formatCondition = Range.FormatConditions.Add(conditionType, conditionOperator, formula1, formula2);
			return true;
		}
	}

	/// <summary>
	/// Auto-fills from Range into a destination range using the stored fill type.
	/// </summary>
	internal class AutoFillCommand : RangeCommands
	{
		// Fields
		private IRange destination;
		private AutoFillType fillType;

		// Constructors
		internal AutoFillCommand(IRange range, IRange destinationRange, AutoFillType type) : base(range)
		{
			destination = destinationRange;
			fillType = type;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Auto Fill"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		/// <summary>
		/// The change lands in destination rather than in the source Range, so destination is
		/// reported as the modified range.
		/// </summary>
		internal override IRange ModifiedRange
		{
			get { return destination; }
		}

		// Methods
		protected override bool Execute()
		{
			// The single-range check runs before AutoFill is called, so nothing is written if it
			// fails.
			CheckSingleRange();
			Range.AutoFill(destination, fillType);
			return true;
		}
	}

	/// <summary>
	/// Applies an AutoFilter condition on one field of Range; the undo flags cover AutoFilters
	/// only.
	/// </summary>
	internal class FilterCommand : RangeCommands
	{
		// Fields
		private int field;
		private object criteria1;
		private object criteria2;
		private AutoFilterOperator filterOperator;

		// Constructors
		internal FilterCommand(IRange range, int fieldIndex, object firstCriteria, object secondCriteria, AutoFilterOperator op) : base(range)
		{
			field = fieldIndex;
			criteria1 = firstCriteria;
			criteria2 = secondCriteria;
			filterOperator = op;
			// Turns off reselection on undo and redo for this command.
			ReselectOnUndoRedo = false;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Filter"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.AutoFilters; }
		}

		// Methods
		protected override bool Execute()
		{
			// The arguments are passed in the order field, first criteria, operator, second
			// criteria; the final true is passed as given.
			Range.AutoFilter(field, criteria1, filterOperator, criteria2, true);
			return true;
		}
	}

	/// <summary>
	/// Makes the parameterless AutoFilter call on Range; turnOn only picks the display text and
	/// whether the single-range check runs.
	/// </summary>
	internal class InsertLinkCommand : RangeCommands
	{
		// Fields
		private bool turnOn;

		// Constructors
		internal InsertLinkCommand(IRange range, bool on)
			: base(range)
		{
			turnOn = on;
		}

		// Properties
		public override string DisplayText
		{
			get { return "AutoFilter " + (turnOn ? "On" : "Off"); }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.AutoFilters; }
		}

		// Methods
		protected override bool Execute()
		{
			// The single-range check is made only when turning on, so turning off accepts a
			// multi-area range.
			if (turnOn)
			{
				CheckSingleRange();
			}
			Range.AutoFilter();
			return true;
		}
	}

	/// <summary>
	/// Works on the worksheet's AutoFilter rather than on Range: apply re-runs the filter, and
	/// otherwise every row is shown again.
	/// </summary>
	internal class RemoveLinkCommand : RangeCommands
	{
		// Fields
		private bool apply;

		// Constructors
		internal RemoveLinkCommand(IRange range, bool applyFilter)
			: base(range)
		{
			apply = applyFilter;
		}

		// Properties
		public override string DisplayText
		{
			get { return "AutoFilter " + (apply ? "Apply" : "Clear"); }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.AutoFilters; }
		}

		// Methods
		protected override bool Execute()
		{
			IAutoFilter autoFilter = Range.Worksheet.AutoFilter;
			if (apply)
			{
				autoFilter.ApplyFilter();
			}
			else
			{
				autoFilter.ShowAllData();
			}
			return true;
		}
	}

	/// <summary>
	/// Removes all comments in Range.
	/// </summary>
	internal class ClearCommand : RangeCommands
	{
		// Constructors
		internal ClearCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Clear Comments"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Comments; }
		}

		// Methods
		protected override bool Execute()
		{
			Range.ClearComments();
			return true;
		}
	}

	/// <summary>
	/// Clears the outline of Range; the undo flags cover both row and column info.
	/// </summary>
	internal class ClearOutlineCommand : RangeCommands
	{
		// Constructors
		internal ClearOutlineCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Clear Outline"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.RowInfo | CommandRangeUndoFlags.ColumnInfo; }
		}

		/// <summary>
		/// Reports the whole worksheet as modified, because row and column outline state extends
		/// beyond Range.
		/// </summary>
		internal override IRange ModifiedRange
		{
			get { return Range.Worksheet.Cells; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			Range.ClearOutline();
			return true;
		}
	}

	/// <summary>
	/// Fills Range with a data series; the stored values are passed straight to IRange.DataSeries.
	/// </summary>
	internal class DataSeriesCommand : RangeCommands
	{
		// Fields
		private DataSeriesType seriesType;
		private DataSeriesDate dateUnit;
		private bool rowSeries;
		private bool trend;
		private double step;
		private double stop;

		// Constructors
		internal DataSeriesCommand(IRange range, DataSeriesType type, DataSeriesDate date, bool rows, bool trendSeries, double stepValue, double stopValue)
			: base(range)
		{
			seriesType = type;
			dateUnit = date;
			rowSeries = rows;
			trend = trendSeries;
			step = stepValue;
			stop = stopValue;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Data Series"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			// Argument order differs from the constructor's: rows first, then type, date unit,
			// step, stop and trend.
			Range.DataSeries(rowSeries, seriesType, dateUnit, step, stop, trend);
			return true;
		}
	}

	/// <summary>
	/// Deletes one conditional format after it has been mapped to Range's collection.
	/// </summary>
	internal class DeleteFormatConditionCommand : RangeCommands
	{
		// Fields
		private IFormatCondition formatCondition;

		// Constructors
		internal DeleteFormatConditionCommand(IRange range, IFormatCondition condition)
			: base(range)
		{
			formatCondition = condition;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Delete Conditional Format"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			// The field is replaced by the matching condition in Range before Delete, so the
			// deletion acts on Range's own collection.
			if (!TryGetFormatCondition(formatCondition, out formatCondition))
			{
				return false;
			}
			formatCondition.Delete();
			return true;
		}
	}

	/// <summary>
	/// Deletes every hyperlink in Range; formats and values are in the undo flags as well as
	/// hyperlinks.
	/// </summary>
	internal class HyperlinkInserter : RangeCommands
	{
		// Constructors
		internal HyperlinkInserter(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Delete Hyperlink"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks; }
		}

		// Methods
		protected override bool Execute()
		{
			Range.Hyperlinks.Delete();
			return true;
		}
	}

	/// <summary>
	/// Deletes the data validation of Range.
	/// </summary>
	internal class ClearValidationCommand : RangeCommands
	{
		// Constructors
		internal ClearValidationCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Delete Validation"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Validation; }
		}

		// Methods
		protected override bool Execute()
		{
			Range.Validation.Delete();
			return true;
		}
	}

	/// <summary>
	/// Writes one typed entry as a formula, an array formula or a copy across a multi-cell range,
	/// depending on mode. It then checks the target's data validation, which may prompt the user
	/// and commit the captured state back, and finally reapplies any rich-text runs. capturedState
	/// is the snapshot taken before the write, and it may be the same object as the inherited
	/// _rangeState.
	/// </summary>
	internal class CommandRequest : RangeCommands
	{
		// Fields
		private readonly string entryText;
		/// <summary>
		/// The cell that receives the entry in Axis.X mode and in the default mode; validation is
		/// always read from here.
		/// </summary>
		private IRange targetRange;
		/// <summary>
		/// Axis.X writes a formula into targetRange, Axis.Y writes an array formula into Range, and
		/// any other value writes into targetRange and copies that entry to a multi-cell Range.
		/// </summary>
		private Axis mode;
		/// <summary>
		/// Set by CaptureRangeState and cleared by ValidateEntry or Dispose; it may alias
		/// _rangeState, and in that case it is never disposed here.
		/// </summary>
		private Worksheet2.CellArea.CellRangeSegment capturedState;
		/// <summary>
		/// Set only when a validation error is shown to the user; HasValidationException tests this
		/// field.
		/// </summary>
		private DataValidationException.ValidationRuleException validationException;
		private Boolean showErrors; // True is the default
		/// <summary>
		/// Runs supplied through SetRichTextRuns; they are reapplied only when they contain more
		/// than one run.
		/// </summary>
		private CellStyle.CharacterRuns richTextRuns;

		// Constructors
		internal CommandRequest(IRange range, IRange target, String text, Axis entryMode) : base(entryMode == Axis.X ? target : range)
		{
			// The base Range is targetRange in Axis.X mode and range otherwise, so Range and
			// targetRange differ only in the other modes.
			entryText = text;
			targetRange = target;
			mode = entryMode;
			showErrors = true;
		}

		// Properties
		public override String DisplayText
		{
			get
			{
				// Long entries are cut to 32 characters with an ellipsis, so the undo text stays
				// short.
				String _filter = CommonHelpers.TruncateWithEllipsis(entryText, 32);
				// Newlines become spaces, so "Line1\nLine2" shows as "Entry 'Line1 Line2' in "
				// followed by the A1 address of Range.
				_filter = _filter.Replace("\n", " ");
				var _what = RangeHelper.GetA1Address(Range);
				String filtered = "Entry '" + _filter + "' in " + _what;
				return filtered;
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks; }
		}

		// Methods
		internal CellStyle.CharacterRuns GetRichTextRuns()
		{
			return richTextRuns;
		}

		internal void SetRichTextRuns(CellStyle.CharacterRuns runs)
		{
			richTextRuns = runs;
		}

		/// <summary>
		/// Releases a snapshot that ValidateEntry did not clear, for example after an exception.
		/// </summary>
		public override void Dispose()
		{
			if (capturedState != null)
			{
				// A snapshot that is the inherited _rangeState is only dropped here, not disposed;
				// base.Dispose runs afterwards.
				if (capturedState != _rangeState)
				{
					capturedState.Dispose();
				}
				capturedState = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// Returns false only when ValidateEntry rejects the entry; exceptions from writing
		/// propagate after at most one retry.
		/// </summary>
		protected override Boolean Execute()
		{
			var _inputValue = entryText;
			// A lone "+" or "-" is skipped by the length check, and cells with Text number format
			// keep the entry as typed.
			if (_inputValue.Length > 1 && (_inputValue[0] == '+' || _inputValue[0] == '-') && Range.NumberFormatType != NumberFormatType.Text) // Begins with plus or minus in a cell not formatted as text
			{
				// Parses the entry with the workbook's settings to decide whether the leading sign
				// belongs to a number.
				var converters = new FormulaCursor(((WorkbookContext) WorkbookSet).method_79(), new CharBuffer(_inputValue));
				Double dummy = 0;
				Int32 count = 0;
				// For example, if TryParseNumber accepts "-5" the text is written unchanged; if it
				// rejects "+A1" the text becomes "=+A1" and is written as a formula.
				if (!converters.TryParseNumber(ref dummy, ref count, true, false))
				{
					_inputValue = '=' + _inputValue;
				}
			}

			// Runs at most twice: a second pass happens only when the first write threw while the
			// "=" prefix was in place.
			while (true)
			{
				try
				{
					// Computed from the text actually being written, so an added "=" prefix does
					// not change it.
					Boolean multiLine = _inputValue.Contains("\n");
					switch (mode)
					{
						case Axis.X:
						{
							// The snapshot is taken before the write so that a rejected entry has
							// a state to commit.
							CaptureRangeState(targetRange);
							// An empty entry clears the whole merged area rather than writing an
							// empty formula.
							if (_inputValue.Length != 0)
							{
								targetRange.Formula = _inputValue;
							}
							else
							{
								targetRange.MergeArea.ClearContents();
							}
							// Resetting to entryText here means any later exception rethrows
							// instead of retrying.
							_inputValue = entryText;
							// Validation runs after the write, against the value the cell now
							// holds.
							if (!ValidateEntry())
							{
								return false;
							}
							// Rich text is applied only after validation has accepted the entry.
							ApplyRichText();
							// Multi-line text turns on word wrap so every line is shown.
							if (multiLine)
							{
								targetRange.WrapText = true;
							}
							break;
						}
						// Array mode writes the entry as one array formula over all of Range; an
						// empty entry is written as given, and wrap text is not changed.
						case Axis.Y:
						{
							CaptureRangeState(Range);
							Range.FormulaArray = _inputValue;
							_inputValue = entryText;
							if (!ValidateEntry())
							{
								return false;
							}
							ApplyRichText();
							break;
						}
						// Default mode: the entry goes into targetRange, and when Range holds more
						// than one cell it is copied from there to Range.
						default:
						{
							var _sourceCell = Range;
							// With a single cell in Range, the else branch below behaves like
							// Axis.X.
							if (_sourceCell.CellCount != 1)
							{
								// The format is read before writing, so the check below can tell
								// whether the entry changed it.
								String numberFormat = targetRange.NumberFormat;
								CaptureRangeState(targetRange);
								if (_inputValue.Length != 0)
								{
									targetRange.Formula = _inputValue;
								}
								else
								{
									// Clears only targetRange itself here, not its merge area as
									// the single-cell branches do.
									targetRange.ClearContents();
								}
								_inputValue = entryText;
								if (!ValidateEntry())
								{
									return false;
								}
								ApplyRichText();

								// If the entry left targetRange's number format unchanged, only
								// formulas are pasted; if it changed, the new number format is
								// pasted as well.
								PasteType paste = numberFormat.Equals(targetRange.NumberFormat) ? PasteType.Formulas : PasteType.FormulasAndNumberFormats;
								// Runs only after validation has accepted the entry, so a rejected
								// entry is not spread over Range.
								targetRange.Copy(_sourceCell, paste, PasteOperation.None, false, false);
								if (multiLine)
								{
									// Here wrap text is set on the whole of Range rather than on
									// targetRange alone.
									_sourceCell.WrapText = true;
								}
							}
							else
							{
								// Single-cell default mode, same steps as Axis.X.
								CaptureRangeState(targetRange);
								if (_inputValue.Length != 0)
								{
									targetRange.Formula = _inputValue;
								}
								else
								{
									targetRange.MergeArea.ClearContents();
								}
								_inputValue = entryText;
								if (!ValidateEntry())
								{
									return false;
								}
								ApplyRichText();
								if (multiLine)
								{
									targetRange.WrapText = true;
								}
							}
							break;
						}
					}
				}
				catch
				{
					// A failure while the "=" prefix was in place retries once with the text as
					// typed.
					if (_inputValue != entryText)
					{
						_inputValue = entryText;
						continue;
					}
					// Any failure with the typed text itself is rethrown.
					throw;
				}
				// Leaves the loop after a pass completes without an exception.
				break;
			}
			return true;
		}

		/// <summary>
		/// When false, ValidateEntry shows no prompt and treats invalid input as rejected rather
		/// than accepted.
		/// </summary>
		internal Boolean GetShowErrors()
		{
			return showErrors;
		}

		internal void SetShowErrors(Boolean value)
		{
			showErrors = value;
		}

		/// <summary>
		/// True only after a validation error dialog has been shown during Execute.
		/// </summary>
		internal Boolean HasValidationException()
		{
			return GetValidationException() != null;
		}

		internal DataValidationException.ValidationRuleException GetValidationException()
		{
			return validationException;
		}

		/// <summary>
		/// Nothing is captured when the validation lookup on targetRange returns null.
		/// capturedState then stays null, and ValidateEntry accepts the entry without checking
		/// validation.
		/// </summary>
		private void CaptureRangeState(IRange range)
		{
			// Throws InvalidCastException for a range that is not a Worksheet2.CellArea.
			Worksheet2.CellArea area = (Worksheet2.CellArea)range;
			Boolean isArray;
			// The lookup uses targetRange even when range is Range, as it is in array mode.
			if (area.GetWorksheet2().GetCalcState().FindItem((Worksheet2.CellArea)targetRange, out isArray) == null)
			{
				return;
			}
			// Reuses the inherited snapshot when it already covers the same cells, instead of
			// building a second copy.
			if (_rangeState != null && area.IsSameRange(_rangeState.GetRange()))
			{
				capturedState = _rangeState;
			}
			else
			{
				// A new segment records the state named by this command's undo flags.
				capturedState = new Worksheet2.CellArea.CellRangeSegment(area, UndoFlagsToRangeStateFlags);
			}
		}

		/// <summary>
		/// Returns true when there is no snapshot, when the value passes validation, or when the
		/// user accepts an invalid value. It returns false after committing the snapshot when an
		/// invalid value is not accepted. On each path that keeps the entry, the snapshot is
		/// released (disposed unless it is _rangeState) and set to null.
		/// </summary>
		private Boolean ValidateEntry()
		{
			if (capturedState != null)
			{
				IValidation validation = targetRange.Validation;
				// A valid value needs no further checks, so the snapshot is released.
				if (validation.Value)
				{
					if (capturedState != _rangeState)
					{
						capturedState.Dispose();
					}
					capturedState = null;
				}
				else
				{
					// Stays false when showErrors is off, so an invalid entry is then rejected
					// without a prompt.
					Boolean accepted = false;
					// Only the show-errors path can mark the entry as accepted.
					if (GetShowErrors())
					{
						if (validation.ShowError)
						{
							validationException = new DataValidationException.ValidationRuleException(validation);
							UIManager.ShowValidationException(validationException);
							// Button and Textbox accept the entry; Group and any other result
							// reject it.
							switch (validationException.GetConfirmResult())
							{
								case ShapeKind.Group:
								{
									break;
								}
								case ShapeKind.Button:
								case ShapeKind.Textbox:
								{
									accepted = true;
									break;
								}
								default:
								{
									break;
								}
							}
						}
						else
						{
							// The rule does not ask for an error dialog, so the invalid value is
							// kept.
							accepted = true;
						}
					}
					// An accepted entry keeps the new value, so the snapshot is only released.
					if (accepted)
					{
						if (capturedState != _rangeState)
						{
							capturedState.Dispose();
						}
						capturedState = null;
					}
					else
					{
						// A rejected entry is committed from the snapshot, and Execute then
						// returns false.
						if (capturedState.GetRange() != null)
						{
							capturedState.Commit();
							if (capturedState == _rangeState)
							{ 
								// Clears the inherited reference once that same object has been
								// committed here.
								_rangeState = null;
							}
							capturedState = null;
							return false;
						}
						// With no range in the snapshot there is nothing to commit, so the entry
						// stands and true is returned.
						capturedState = null;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Rewrites the cell text run by run so that each run gets its own font. It does nothing
		/// when the worksheet is disposed, when no cell format exists at targetRange's first cell,
		/// or when there are fewer than two runs.
		/// </summary>
		private void ApplyRichText()
		{
			// The check comes first because the earlier write or validation may have left the
			// worksheet disposed.
			if (((Worksheet2.CellArea)targetRange).GetWorksheet().IsDisposed())
			{
				return;
			}
			Worksheet2 worksheet = (Worksheet2)targetRange.Worksheet;
			RunStore.CellFormat cellFormat = default(RunStore.CellFormat);
			if (!worksheet.TryGetCellFormat(targetRange.Row, targetRange.Column, ref cellFormat))
			{
				return;
			}
			if (GetRichTextRuns() != null && GetRichTextRuns().HasMultipleRuns)
			{
				Int32 offset = 0;
				// index holds the run count; index1 walks the runs in order.
				for (Int32 index = GetRichTextRuns().Count, index1 = 0; index1 < index; index1++)
				{
					CellStyle run = GetRichTextRuns()[index1];
					String text = run.DisplayText;
					// A run with null or empty text gets length 0 and is skipped, so the offset
					// does not move.
					Int32 num = (text != null ? text.Length : 0);
					if (num > 0)
					{
						// For runs "ab", "" and "cde", the characters taken are (0, 2) and then
						// (2, 3).
						ICharacters characters = targetRange.GetCharacters(offset, num);
						IFont font = characters.Font;
						// The run text is set before the font properties, so the font is applied
						// to the written characters.
						characters.Text = text;
						font.Bold = run.Bold;
						font.Italic = run.Italic;
						font.Name = run.FontName;
						font.Size = run.FontSize;
						font.Strikethrough = run.Strikethrough;
						font.Underline = run.UnderlineStyle;
						font.Color = run.FontColor;
						// Advances by the length of the text just written, so each run starts
						// where the last one ended.
						offset += num;
					}
				}
			}
		}
	}

	/// <summary>
	/// Calls FillDown on Range after the single-range check; DisplayText reads "Fill Down".
	/// </summary>
	internal class DeleteRangeCommand : RangeCommands
	{
		// Constructors
		internal DeleteRangeCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Fill Down"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			Range.FillDown();
			return true;
		}
	}

	/// <summary>
	/// Calls FillLeft on Range after the single-range check.
	/// </summary>
	internal class FillLeftCommand : RangeCommands
	{
		// Constructors
		internal FillLeftCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Fill Left"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			Range.FillLeft();
			return true;
		}
	}

	/// <summary>
	/// Calls FillRight on Range after the single-range check; DisplayText reads "Fill Right".
	/// </summary>
	internal class InsertRangeCommand : RangeCommands
	{
		// Constructors
		internal InsertRangeCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Fill Right"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			Range.FillRight();
			return true;
		}
	}

	/// <summary>
	/// Calls FillUp on Range after the single-range check.
	/// </summary>
	internal class FillUpCommand : RangeCommands
	{
		// Constructors
		internal FillUpCommand(IRange range) : base(range)
		{
		}

		// Properties
		public override string DisplayText
		{
			get { return "Fill Up"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState | CommandRangeUndoFlags.Validation | CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override bool Execute()
		{
			CheckSingleRange();
			Range.FillUp();
			return true;
		}
	}

	/// <summary>
	/// Applies only the alignment options marked as set in its AlignmentState; the caller fills
	/// that state through GetAlignmentOptions before execution.
	/// </summary>
	internal class RangeAlignmentCommand : RangeCommands
	{
		// Fields
		private AlignmentFormatting.AlignmentState alignmentOptions;

		// Constructors
		internal RangeAlignmentCommand(IRange range)
			: base(range)
		{
			alignmentOptions = new AlignmentFormatting.AlignmentState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return GetAlignmentOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get
			{
				// The flags follow the options that are set: only wrap text gives Formats; merge
				// plus horizontal alignment gives Values, Hyperlinks, MergeState and Formats; no
				// options gives None.
				CommandRangeUndoFlags commandRangeUndoFlags = CommandRangeUndoFlags.None;
				if (GetAlignmentOptions().HasMergeCells())
				{
					commandRangeUndoFlags |= CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks | CommandRangeUndoFlags.MergeState;
				}
				if (GetAlignmentOptions().HasHorizontalAlignment() || GetAlignmentOptions().HasVerticalAlignment() || GetAlignmentOptions().HasOrientation() || GetAlignmentOptions().HasWrapText())
				{
					commandRangeUndoFlags |= CommandRangeUndoFlags.Formats;
				}
				return commandRangeUndoFlags;
			}
		}

		// Methods
		internal AlignmentFormatting.AlignmentState GetAlignmentOptions()
		{
			return alignmentOptions;
		}

		protected override bool Execute()
		{
			if (GetAlignmentOptions().HasMergeCells())
			{
				Boolean merge = GetAlignmentOptions().GetMergeCells();
				// Asks for confirmation only when merging and more than one cell holds data;
				// unmerging and merging with one filled cell go ahead without a prompt.
				if (merge && RangeHelper.CountNonEmptyCells(Range) > 1 && ShowConfirmationWithEvent("Merging cells will cause all data to be lost except for the upper-left most cell.", ResolveMode.Exact) != ShapeKind.Button)
				{
					// Declining stops before any option is applied, so alignment settings are not
					// written either.
					return false;
				}
				Range.MergeCells = merge;
			}
			if (GetAlignmentOptions().HasHorizontalAlignment())
			{
				Range.HorizontalAlignment = GetAlignmentOptions().GetHorizontalAlignment();
			}
			if (GetAlignmentOptions().HasVerticalAlignment())
			{
				Range.VerticalAlignment = GetAlignmentOptions().GetVerticalAlignment();
			}
			if (GetAlignmentOptions().HasOrientation())
			{
				Range.Orientation = GetAlignmentOptions().GetOrientation();
			}
			if (GetAlignmentOptions().HasWrapText())
			{
				Range.WrapText = GetAlignmentOptions().GetWrapText();
			}
			return true;
		}
	}

	/// <summary>
	/// Applies border settings to Range, then clears the facing edge of neighbouring cells for each
	/// outside edge that is set.
	/// </summary>
	internal class RangeInsideBordersCommand : RangeCommands
	{
		// Fields
		private BorderFormatting.BorderState borderOptions;

		// Constructors
		internal RangeInsideBordersCommand(IRange range) : base(range)
		{
			borderOptions = new BorderFormatting.BorderState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return GetBorderOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.FormatBorders; }
		}

		internal BorderFormatting.BorderState GetBorderOptions()
		{
			return borderOptions;
		}

		// Methods
		protected override bool Execute()
		{
			// The stored settings are applied to Range.Borders first; the neighbour clean-up below
			// runs only for outside edges.
			GetBorderOptions().ApplyToBorders(Range.Borders);
			BorderEdges edges = GetBorderOptions().GetEdges();
			// Skips the neighbour loop when no outside edge is set.
			if ((edges & BorderEdges.Outside) != 0)
			{
				IRange cells = Range.Worksheet.Cells;
				for (Int32 index = 0; index < Range.AreaCount; index++)
				{
					// Each area of a multi-area range is handled on its own, so every area's
					// neighbours are cleared.
					IRange area = Range.Areas[index];
					Int32 firstRow = area.Row;
					// Last row and column are inclusive: an area at row 1 with 3 rows ends at row
					// 3.
					Int32 lastRow = firstRow + area.RowCount - 1;
					Int32 firstColumn = area.Column;
					Int32 lastColumn = firstColumn + area.ColumnCount - 1;
					// The row or column guards stop at the sheet edges; for area rows 1 to 3 and
					// columns 1 to 3, a set top edge clears the bottom border of row 0, columns 1
					// to 3.
					if ((edges & BorderEdges.Top) != 0 && firstRow > 0)
					{
						ClearBorder(cells[firstRow - 1, firstColumn, firstRow - 1, lastColumn].Borders[BordersIndex.EdgeBottom]);
					}
					if ((edges & BorderEdges.Left) != 0 && firstColumn > 0)
					{
						ClearBorder(cells[firstRow, firstColumn - 1, lastRow, firstColumn - 1].Borders[BordersIndex.EdgeRight]);
					}
					// No right neighbour exists when the area ends at the last column, nor a
					// bottom neighbour at the last row.
					if ((edges & BorderEdges.Right) != 0 && lastColumn < SpreadsheetLimits.MaxColumnIndex)
					{
						ClearBorder(cells[firstRow, lastColumn + 1, lastRow, lastColumn + 1].Borders[BordersIndex.EdgeLeft]);
					}
					if ((edges & BorderEdges.Bottom) != 0 && lastRow < SpreadsheetLimits.MaxRowIndex)
					{
						ClearBorder(cells[lastRow + 1, firstColumn, lastRow + 1, lastColumn].Borders[BordersIndex.EdgeTop]);
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Sets the width of Range's columns or auto-fits them; undo covers column info.
	/// </summary>
	internal class ColumnWidthCommand : RangeCommands
	{
		// Fields
		private Double width;
		private Boolean autoFit;

		// Constructors
		internal ColumnWidthCommand(IRange range, Double columnWidth, Boolean fit) : base(range)
		{
			// Negative widths are clamped, so -3 is stored as 0.
			this.width = Math.Max(0, columnWidth);
			autoFit = fit;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Column Width"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.ColumnInfo; }
		}

		// Methods
		protected override bool Execute()
		{
			// Auto-fit ignores the stored width.
			if (autoFit)
			{
				Range.Columns.AutoFit();
			}
			else
			{
				Range.ColumnWidth = width;
			}
			return true;
		}
	}

	/// <summary>
	/// Applies border settings to one conditional format after mapping it to Range's collection.
	/// </summary>
	internal class RangeBorderCommand : RangeCommands
	{
		// Fields
		private IFormatCondition formatCondition;
		private BorderFormatting.BorderState borderOptions;

		// Constructors
		internal RangeBorderCommand(IRange range, IFormatCondition condition)
			: base(range)
		{
			this.formatCondition = condition;
			this.borderOptions = new BorderFormatting.BorderState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetBorderOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		internal BorderFormatting.BorderState GetBorderOptions()
		{
			return this.borderOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			// Declining the mixed-condition prompt returns false before any border is changed.
			if (!base.TryGetFormatCondition(this.formatCondition, out this.formatCondition))
			{
				return false;
			}
			this.GetBorderOptions().ApplyToBorders(this.formatCondition.Borders);
			return true;
		}
	}

	/// <summary>
	/// Applies font settings to one conditional format after mapping it to Range's collection.
	/// </summary>
	internal class ConditionalFontCommand : RangeCommands
	{
		// Fields
		private IFormatCondition formatCondition;
		private FontFormatCommands.FontFormatState fontOptions;

		// Constructors
		internal ConditionalFontCommand(IRange range, IFormatCondition condition)
			: base(range)
		{
			this.formatCondition = condition;
			this.fontOptions = new FontFormatCommands.FontFormatState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetFontOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		internal FontFormatCommands.FontFormatState GetFontOptions()
		{
			return this.fontOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			if (!base.TryGetFormatCondition(this.formatCondition, out this.formatCondition))
			{
				return false;
			}
			this.GetFontOptions().Apply(this.formatCondition.Font);
			return true;
		}
	}

	/// <summary>
	/// Changes the type, operator and formulas of an existing conditional format in Range.
	/// </summary>
	internal class FormatConditionCommand : RangeCommands
	{
		// Fields
		private IFormatCondition formatCondition;
		private FormatConditionType conditionType;
		private FormatConditionOperator conditionOperator;
		private String formula1;
		private String formula2;

		// Constructors
		internal FormatConditionCommand(IRange range, IFormatCondition condition, FormatConditionType type, FormatConditionOperator op, String firstFormula, String secondFormula) : base(range)
		{
			this.formatCondition = condition;
			this.conditionType = type;
			this.conditionOperator = op;
			this.formula1 = firstFormula;
			this.formula2 = secondFormula;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Conditional Format"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		// Methods
		protected override Boolean Execute()
		{
			if (!base.TryGetFormatCondition(this.formatCondition, out this.formatCondition))
			{
				return false;
			}
			// Modify runs on the condition found in Range, not on the one passed to the
			// constructor.
			this.formatCondition.Modify(this.conditionType, this.conditionOperator, this.formula1, this.formula2);
			return true;
		}
	}

	/// <summary>
	/// Applies interior settings to one conditional format after mapping it to Range's collection.
	/// </summary>
	internal class ConditionalInteriorCommand : RangeCommands
	{
		// Fields
		private IFormatCondition formatCondition;
		private InteriorFormatCommands.InteriorFormatState interiorOptions;

		// Constructors
		internal ConditionalInteriorCommand(IRange range, IFormatCondition condition)
			: base(range)
		{
			this.formatCondition = condition;
			this.interiorOptions = new InteriorFormatCommands.InteriorFormatState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetInteriorOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.FormatConditions; }
		}

		internal InteriorFormatCommands.InteriorFormatState GetInteriorOptions()
		{
			return this.interiorOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			if (!base.TryGetFormatCondition(this.formatCondition, out this.formatCondition))
			{
				return false;
			}
			this.GetInteriorOptions().Apply(this.formatCondition.Interior);
			return true;
		}
	}

	/// <summary>
	/// Applies the font settings from its FontFormatState to Range's font; undo covers formats.
	/// </summary>
	internal class CellFontCommand : RangeCommands
	{
		// Fields
		private FontFormatCommands.FontFormatState fontOptions;

		// Constructors
		internal CellFontCommand(IRange range)
			: base(range)
		{
			this.fontOptions = new FontFormatCommands.FontFormatState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetFontOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats; }
		}

		internal FontFormatCommands.FontFormatState GetFontOptions()
		{
			return this.fontOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			this.GetFontOptions().Apply(this.Range.Font);
			return true;
		}
	}

	/// <summary>
	/// Adds or edits hyperlinks on Range using the stored HyperlinkState.
	/// </summary>
	internal class HyperlinkEditor : RangeCommands
	{
		// Fields
		private HyperlinkCommands.HyperlinkState hyperlinkOptions;
		private Boolean isNew;

		// Constructors
		internal HyperlinkEditor(IRange range)
			: base(range)
		{
			this.hyperlinkOptions = new HyperlinkCommands.HyperlinkState();
			// Decided at construction, so the display text reflects the hyperlinks present before
			// execution.
			this.isNew = range.Hyperlinks.Count == 0;
		}

		// Properties
		public override string DisplayText
		{
			get { return isNew ? "Add Hyperlink" : "Edit Hyperlink"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks; }
		}

		internal HyperlinkCommands.HyperlinkState GetHyperlinkOptions()
		{
			return this.hyperlinkOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			this.GetHyperlinkOptions().ApplyTo(this.Range);
			return true;
		}
	}

	/// <summary>
	/// Applies the interior settings from its InteriorFormatState to Range.
	/// </summary>
	internal class CellInteriorCommand : RangeCommands
	{
		// Fields
		private InteriorFormatCommands.InteriorFormatState interiorOptions;

		// Constructors
		internal CellInteriorCommand(IRange range)
			: base(range)
		{
			this.interiorOptions = new InteriorFormatCommands.InteriorFormatState();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetInteriorOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats; }
		}

		internal InteriorFormatCommands.InteriorFormatState GetInteriorOptions()
		{
			return this.interiorOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			this.GetInteriorOptions().Apply(this.Range.Interior);
			return true;
		}
	}

	/// <summary>
	/// Writes a number format to Range only when the settings hold format text.
	/// </summary>
	internal class SetRangeNumberFormatCommand : RangeCommands
	{
		// Fields
		private NumberFormatting.NumberFormatSettings numberFormatOptions;

		// Constructors
		internal SetRangeNumberFormatCommand(IRange range)
			: base(range)
		{
			this.numberFormatOptions = new NumberFormatting.NumberFormatSettings();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetNumberFormatOptions().GetTitle();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats; }
		}

		internal NumberFormatting.NumberFormatSettings GetNumberFormatOptions()
		{
			return this.numberFormatOptions;
		}

		// Methods
		protected override Boolean Execute()
		{
			// Without format text Execute changes nothing and still returns true.
			if (this.GetNumberFormatOptions().HasFormatText())
			{
				this.Range.NumberFormat = this.GetNumberFormatOptions().GetFormatText();
			}
			return true;
		}
	}

	/// <summary>
	/// Sets Locked and FormulaHidden on Range, but only those the caller set through SetLocked or
	/// SetFormulaHidden.
	/// </summary>
	internal class RangeProtectionCommand : RangeCommands
	{
		// Fields
		private Boolean locked;
		private Boolean formulaHidden;
		/// <summary>
		/// Records which values were set, for example SetLocked(true) alone gives LockedSet, so
		/// only Locked is written.
		/// </summary>
		private ProtectionFlags flags;

		// Constructors
		internal RangeProtectionCommand(IRange range)
			: base(range)
		{
			this.flags = ProtectionFlags.None;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Format Protection"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats; }
		}

		// Methods
		protected override bool Execute()
		{
			if (this.IsLockedSet())
			{
				this.Range.Locked = this.locked;
			}
			if (this.IsFormulaHiddenSet())
			{
				this.Range.FormulaHidden = this.formulaHidden;
			}
			return true;
		}

		/// <summary>
		/// Each setter records its flag as well as the value, so a value of false is still applied.
		/// </summary>
		internal void SetLocked(Boolean value)
		{
			this.locked = value;
			this.flags |= ProtectionFlags.LockedSet;
		}

		internal void SetFormulaHidden(Boolean value)
		{
			this.formulaHidden = value;
			this.flags |= ProtectionFlags.FormulaHiddenSet;
		}

		private Boolean IsLockedSet()
		{
			return (this.flags & ProtectionFlags.LockedSet) != 0;
		}

		private Boolean IsFormulaHiddenSet()
		{
			return (this.flags & ProtectionFlags.FormulaHiddenSet) != 0;
		}

		// Nested Types
		private enum ProtectionFlags : int
		{
			None = 0,
			LockedSet = 1,
			FormulaHiddenSet = 2,
			All = 255,
		}
	}

	/// <summary>
	/// Sets the height of Range's rows or auto-fits them; undo covers row info.
	/// </summary>
	internal class RowHeightCommand : RangeCommands
	{
		// Fields
		private Double height;
		private Boolean autoFit;

		// Constructors
		internal RowHeightCommand(IRange range, Double rowHeight, Boolean fit) : base(range)
		{
			// Negative heights are clamped, so -3 is stored as 0.
			this.height = Math.Max(0, rowHeight);
			autoFit = fit;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Row Height"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.RowInfo; }
		}

		// Methods
		protected override bool Execute()
		{
			if (autoFit)
			{
				Range.Rows.AutoFit();
			}
			else
			{
				Range.RowHeight = height;
			}
			return true;
		}
	}

	/// <summary>
	/// Replaces the validation of Range with the stored settings, asking first when Range holds
	/// mixed validation.
	/// </summary>
	internal class ApplyValidationCommand : RangeCommands
	{
		// Fields
		private ValidationFormatting.ValidationSettings validationOptions;

		// Constructors
		internal ApplyValidationCommand(IRange range)
			: base(range)
		{
			this.validationOptions = new ValidationFormatting.ValidationSettings();
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.GetValidationOptions().GetName();
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Validation; }
		}

		internal ValidationFormatting.ValidationSettings GetValidationOptions()
		{
			return this.validationOptions;
		}

		// Methods
		protected override bool Execute()
		{
			// The prompt appears only when ValidationDefined is false; any reply other than
			// ShapeKind.Button cancels.
			if (!this.Range.ValidationDefined && this.ShowConfirmationWithEvent("The selection contains more than one type of validation.\r\n\r\nAll validation will be replaced.", ResolveMode.Exact) != ShapeKind.Button)
			{
				return false;
			}
			this.GetValidationOptions().ApplyToRange(this.Range);
			return true;
		}
	}

	/// <summary>
	/// Sets a control's list index; the undo flags cover formats, values and hyperlinks of Range.
	/// </summary>
	internal class SetControlListIndexCommand : RangeCommands
	{
		// Fields
		private IControlFormat controlFormat;
		private Int32 listIndex;

		// Constructors
		internal SetControlListIndexCommand(IRange range, IControlFormat control, Int32 index)
			: base(range)
		{
			this.controlFormat = control;
			this.listIndex = index;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Entry"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks; }
		}

		// Methods
		protected override bool Execute()
		{
			// Pending worksheet changes are flushed before the list index is set.
			this.GetWorksheet().FlushPendingChanges(false);
			this.controlFormat.ListIndex = this.listIndex;
			return true;
		}
	}

	/// <summary>
	/// Sets a control's value to the stored number.
	/// </summary>
	internal class SetControlValueCommand : RangeCommands
	{
		// Fields
		private IControlFormat controlFormat;
		private Double value;

		// Constructors
		internal SetControlValueCommand(IRange range, IControlFormat control, Double controlValue) : base(range)
		{
			this.controlFormat = control;
			this.value = controlValue;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Entry"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values | CommandRangeUndoFlags.Hyperlinks; }
		}

		// Methods
		protected override bool Execute()
		{
			this.controlFormat.Value = this.value;
			return true;
		}
	}

	/// <summary>
	/// Records a goal-seek change so undo can restore state: the changing range is the one reported
	/// as modified, and the target supplies its own restore step.
	/// </summary>
	internal class GoalSeekCommand : RangeCommands
	{
		// Fields
		private IGoalSeekTarget goalSeekTarget;
		private IRange changingRange;
		/// <summary>
		/// Stays null until CaptureOriginalValue is called, and while null Execute changes nothing.
		/// </summary>
		private Object originalValue;

		// Constructors
		internal GoalSeekCommand(IGoalSeekTarget target, IRange range, IRange changing) : base(range)
		{
			this.goalSeekTarget = target;
			this.changingRange = changing;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Goal Seek"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Values; }
		}

		internal override IRange ModifiedRange
		{
			get { return changingRange; }
		}

		// Methods
		internal override void BeforeUndo()
		{
			// The target restores its state before the base undo runs.
			this.goalSeekTarget.RestoreGoalSeekState();
			base.BeforeUndo();
		}

		internal IRange GetChangingRange()
		{
			return this.changingRange;
		}

		internal IRange GetTargetRange()
		{
			return this.Range;
		}

		/// <summary>
		/// Must be called before Execute for the changing cell to be given the recorded value back.
		/// </summary>
		internal void CaptureOriginalValue()
		{
			this.originalValue = this.changingRange.Value;
		}

		protected override bool Execute()
		{
			if (this.originalValue != null)
			{
				this.changingRange.Value = this.originalValue;
			}
			return true;
		}

		// Nested Types
		internal interface IGoalSeekTarget
		{
			void RestoreGoalSeekState();
		}
	}

	/// <summary>
	/// Hides the entire rows or columns of Range, depending on the flag given at construction.
	/// </summary>
	internal class HideRowOrColumnCommand : RangeCommands
	{
		// Fields
		private Boolean rows;

		// Constructors
		internal HideRowOrColumnCommand(IRange range, Boolean isRows)
			: base(range)
		{
			this.rows = isRows;
		}

		// Properties
		public override string DisplayText
		{
			get { return this.rows ? "Row Height" : "Column Width"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get
			{
				return this.rows ? CommandRangeUndoFlags.RowInfo : CommandRangeUndoFlags.ColumnInfo;
			}
		}

		// Methods
		protected override bool Execute()
		{
			if (this.rows)
			{
				this.Range.EntireRow.Hidden = true;
			}
			else
			{
				this.Range.EntireColumn.Hidden = true;
			}
			return true;
		}
	}

	/// <summary>
	/// Unhides the entire rows or columns of Range, depending on the flag given at construction.
	/// </summary>
	internal class ShowRowOrColumnCommand : RangeCommands
	{
		// Fields
		private Boolean rows;

		// Constructors
		internal ShowRowOrColumnCommand(IRange range, Boolean isRows)
			: base(range)
		{
			this.rows = isRows;
		}

		// Properties
		public override string DisplayText
		{
			get { return this.rows ? "Row Height" : "Column Width"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get
			{
				return this.rows ? CommandRangeUndoFlags.RowInfo : CommandRangeUndoFlags.ColumnInfo;
			}
		}

		// Methods
		protected override bool Execute()
		{
			if (this.rows)
			{
				this.Range.EntireRow.Hidden = false;
			}
			else
			{
				this.Range.EntireColumn.Hidden = false;
			}
			return true;
		}
	}

	/* grouping */
	internal class GroupCommand : RangeCommands
	{
		// Fields
		private Boolean rows;

		// Constructors
		internal GroupCommand(IRange range, Boolean isRows) : base(range)
		{
			this.rows = isRows;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Group"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get
			{
				return this.rows ? CommandRangeUndoFlags.RowInfo : CommandRangeUndoFlags.ColumnInfo;
			}
		}

		// Methods
		protected override bool Execute()
		{
			// The single-range check runs before grouping the entire rows or columns of Range.
			this.CheckSingleRange();
			if (this.rows)
			{
				this.Range.EntireRow.Group();
			}
			else
			{
				this.Range.EntireColumn.Group();
			}
			return true;
		}
	}

	/* un-grouping */
	internal class UngroupCommand : RangeCommands
	{
		// Fields
		private Boolean rows;

		// Constructors
		internal UngroupCommand(IRange range, Boolean isRows) : base(range)
		{
			this.rows = isRows;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Ungroup"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get
			{
				return this.rows ? CommandRangeUndoFlags.RowInfo : CommandRangeUndoFlags.ColumnInfo;
			}
		}

		// Methods
		protected override bool Execute()
		{
			// The single-range check runs before ungrouping the entire rows or columns of Range.
			this.CheckSingleRange();
			if (this.rows)
			{
				this.Range.EntireRow.Ungroup();
			}
			else
			{
				this.Range.EntireColumn.Ungroup();
			}
			return true;
		}
	}

	/// <summary>
	/// Shows or hides outline detail on Range's entire rows or columns; the caller supplies the
	/// range reported as modified.
	/// </summary>
	internal class DetailVisibilityCommand : RangeCommands
	{
		// Fields
		private IRange modifiedRange;
		private Boolean rows;
		private Boolean showDetail;

		// Constructors
		internal DetailVisibilityCommand(IRange range, IRange modified, Boolean isRows, Boolean show) : base(range)
		{
			this.modifiedRange = modified;
			this.rows = isRows;
			this.showDetail = show;
		}

		// Properties
		public override string DisplayText
		{
			get
			{
				return this.showDetail ? "Show Detail" : "Hide Detail";
			}
		}
		/// <summary>
		/// Returns the range given to the constructor, which can be wider than Range.
		/// </summary>
		internal override IRange ModifiedRange
		{
			get
			{
				return this.modifiedRange;
			}
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.RowInfo | CommandRangeUndoFlags.ColumnInfo; }
		}

		// Methods
		protected override Boolean Execute()
		{
			if (this.rows)
			{
				this.Range.EntireRow.ShowDetail = this.showDetail;
			}
			else
			{
				this.Range.EntireColumn.ShowDetail = this.showDetail;
			}
			return true;
		}
	}

	/// <summary>
	/// Sorts Range by the stored orientation, header flag and keys after the single-range check.
	/// </summary>
	internal class SortCommand : RangeCommands
	{
		// Fields
		private SortOrientation orientation;
		private SortKey[] keys;
		private Boolean hasHeader;

		// Constructors
		internal SortCommand(IRange range, SortSpec spec) : base(range)
		{
			this.orientation = spec.GetOrientation();
			this.hasHeader = spec.GetHasHeader();
			// Keys are cloned from the spec, so later edits to the spec do not change this
			// command.
			this.keys = spec.CloneKeys().ToArray();
		}

		internal SortCommand(IRange range, SortOrientation sortOrientation, Boolean header, SortKey[] sortKeys) : base(range)
		{
			this.orientation = sortOrientation;
			this.hasHeader = header;
			// The given array is stored as is, so later changes the caller makes to it are seen
			// when Execute runs.
			this.keys = sortKeys;
		}

		// Properties
		public override string DisplayText
		{
			get { return "Sort"; }
		}
		protected override CommandRangeUndoFlags UndoFlags
		{
			get { return CommandRangeUndoFlags.Formats | CommandRangeUndoFlags.Values; }
		}

		// Methods
		protected override Boolean Execute()
		{
			this.CheckSingleRange();
			this.Range.Sort(this.orientation, this.hasHeader, this.keys);
			return true;
		}
	}
}
