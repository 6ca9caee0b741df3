using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Shapes;

/// <summary>
/// The clipboard behind the Cut, Copy and Paste commands. Copy and Cut remember the source range
/// (one per process, as the clipboard is) and, while a sheet view runs the command, put the
/// range's text on the system clipboard with a marker, so a later paste knows whether the
/// clipboard still holds that range or text from elsewhere. A range paste copies from the live
/// source range; a paste of a cut moves it, after which the clipboard is spent until an undo
/// restores it. Text from other programs is pasted cell by cell as if typed.
/// Selected shapes are taken in the same way instead of a range, and pasted as copies at the
/// target's top-left cell; a paste of cut shapes deletes them.
/// </summary>
internal static class ShapeRangeHelper
{
	/// <summary>
	/// Name of the private clipboard format that carries the marker of the last Copy or Cut.
	/// </summary>
	private const string MarkerFormat = "SpreadsheetGear.ClipboardRange";

	private static readonly object sync = new object();

	/// <summary>
	/// The range the last Copy or Cut took, or null.
	/// </summary>
	private static IRange sourceRange;

	/// <summary>
	/// The source again while a Cut waits for its paste; null after a Copy and once the cut
	/// has been pasted.
	/// </summary>
	private static IRange cutRange;

	/// <summary>
	/// Set when a cut has been pasted: the source is empty now, so nothing is left to paste.
	/// </summary>
	private static bool cutPasted;

	/// <summary>
	/// The shapes the last Copy or Cut took instead of a range, or null; cutShapes holds them
	/// again while a Cut waits for its paste.
	/// </summary>
	private static IShapeRange sourceShapes;

	private static IShapeRange cutShapes;

	/// <summary>
	/// The marker put on the system clipboard with the source, or null when the source went only
	/// to this process (no sheet view, or the system clipboard was not reachable).
	/// </summary>
	private static string marker;

	private static int markerCount;

	internal static void Copy(ICommandFactory view, IRange range)
	{
		Take(view, range, null, false);
	}

	/// <summary>
	/// Marks the range for moving; the cells stay until the paste.
	/// </summary>
	internal static void Cut(ICommandFactory view, IRange range)
	{
		Take(view, range, null, true);
	}

	internal static void CopyShapes(ICommandFactory view, IShapeRange shapes)
	{
		Take(view, null, shapes, false);
	}

	/// <summary>
	/// Marks the shapes for moving; they stay until the paste.
	/// </summary>
	internal static void CutShapes(ICommandFactory view, IShapeRange shapes)
	{
		Take(view, null, shapes, true);
	}

	/// <summary>
	/// The range a paste reads from now, or null when the clipboard holds no range of this
	/// process (empty, text from elsewhere, or replaced since the Copy or Cut). PasteSpecial's
	/// undo compares it with the range it pasted from.
	/// </summary>
	internal static IRange GetSourceRange()
	{
		lock (sync)
		{
			if ((sourceRange != null || sourceShapes != null) && marker != null && !SystemClipboardHolds(marker))
			{
				// Another program, or a copy of text, replaced the clipboard.
				Forget();
			}
			return sourceRange;
		}
	}

	/// <summary>
	/// The shapes a paste copies now, or null, as GetSourceRange.
	/// </summary>
	private static IShapeRange GetSourceShapes()
	{
		lock (sync)
		{
			GetSourceRange();
			return sourceShapes;
		}
	}

	/// <summary>
	/// Called by the undo of a paste: a paste of a cut spent the clipboard, and the undo brings
	/// back the cut so that it can be pasted again. A null range (a paste of a copy) leaves the
	/// clipboard as it is.
	/// </summary>
	internal static void RestoreClipboardBasedOnCutRange(IRange range)
	{
		if (range == null)
			return;
		lock (sync)
		{
			if (object.ReferenceEquals(sourceRange, range))
			{
				cutRange = range;
				cutPasted = false;
			}
		}
	}

	/// <summary>
	/// Pastes at the top-left cell of the range: the clipboard range, or the text of the system
	/// clipboard. A range paste fills the target when the target is a multiple of the source in
	/// both directions, and is the size of the source otherwise. The executing PasteSpecial
	/// command takes its undo state for the actual paste area before any cell changes.
	/// </summary>
	internal static void Paste(ICommandFactory view, IRange range, PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose)
	{
		IShapeRange shapes = GetSourceShapes();
		if (shapes != null)
		{
			PasteShapes(range, shapes);
			return;
		}
		IRange source = GetSourceRange();
		if (source != null)
		{
			bool moving;
			lock (sync)
			{
				if (cutPasted)
					return;
				moving = cutRange != null;
			}
			if (moving)
				PasteCut(range, source);
			else
				PasteCopy(range, source, pasteType, pasteOperation, skipBlanks, transpose);
			return;
		}
		string text = view != null ? GetSystemText() : null;
		if (!string.IsNullOrEmpty(text))
			PasteText(range, text, skipBlanks, transpose);
	}

	/// <summary>
	/// Cut: the selected shapes can be deleted, as on a sheet whose contents are not protected.
	/// </summary>
	internal static bool CanMoveShapes(IShapeRange shapes)
	{
		return shapes.Count > 0 && !((IWorksheet)shapes.Sheet).ProtectContents;
	}

	/// <summary>
	/// Copy: any selected shape can be copied.
	/// </summary>
	internal static bool CanSizeShapes(IShapeRange shapes)
	{
		return shapes.Count > 0;
	}

	/// <summary>
	/// Paste while shapes are selected: shapes not yet spent to paste on an unprotected sheet.
	/// </summary>
	internal static bool CanCopyShapes(IShapeRange shapes)
	{
		if (GetSourceShapes() == null || ((IWorksheet)shapes.Sheet).ProtectContents)
			return false;
		lock (sync)
		{
			return !cutPasted;
		}
	}

	/// <summary>
	/// Cut: a cut needs one area whose cells can be cleared.
	/// </summary>
	internal static bool CanMoveRange(ICommandFactory view, IRange range)
	{
		return IsSingleArea(range) && IsEditable(range);
	}

	/// <summary>
	/// Copy: a copy needs one area.
	/// </summary>
	internal static bool CanSizeRange(ICommandFactory view, IRange range)
	{
		return IsSingleArea(range);
	}

	/// <summary>
	/// Paste: a paste needs one editable area and something to paste: a range or shapes not yet
	/// spent, or text on the system clipboard.
	/// </summary>
	internal static bool CanCopyRange(ICommandFactory view, IRange range)
	{
		if (!IsSingleArea(range) || !IsEditable(range))
			return false;
		if (GetSourceRange() != null || GetSourceShapes() != null)
		{
			lock (sync)
			{
				return !cutPasted;
			}
		}
		return view != null && SystemClipboardHasText();
	}

	/// <summary>
	/// Takes a range, or else shapes, whose system clipboard text is empty.
	/// </summary>
	private static void Take(ICommandFactory view, IRange range, IShapeRange shapes, bool cut)
	{
		if (range == null && shapes == null)
			throw new ArgumentNullException("range");
		string newMarker = null;
		if (view != null)
		{
			newMarker = "SpreadsheetGear:" + Interlocked.Increment(ref markerCount) + ":" + Guid.NewGuid().ToString("N");
			if (!PutOnSystemClipboard(range != null ? GetText(range) : string.Empty, newMarker))
				newMarker = null;
		}
		lock (sync)
		{
			sourceRange = range;
			cutRange = cut ? range : null;
			sourceShapes = shapes;
			cutShapes = cut ? shapes : null;
			cutPasted = false;
			marker = newMarker;
		}
	}

	private static void Forget()
	{
		sourceRange = null;
		cutRange = null;
		sourceShapes = null;
		cutShapes = null;
		cutPasted = false;
		marker = null;
	}

	private static void PasteCopy(IRange target, IRange source, PasteType pasteType, PasteOperation pasteOperation, bool skipBlanks, bool transpose)
	{
		int rows = transpose ? source.ColumnCount : source.RowCount;
		int columns = transpose ? source.RowCount : source.ColumnCount;
		IRange pasteRange = target;
		// A target that is a whole multiple of the source in both directions is filled with
		// copies; any other target only gives the top-left cell.
		if (target.RowCount % rows != 0 || target.ColumnCount % columns != 0)
			pasteRange = GetBlock(target, rows, columns);
		SaveUndoState(target, pasteRange, source, null);
		source.Copy(pasteRange, pasteType, pasteOperation, skipBlanks, transpose);
	}

	/// <summary>
	/// Moves the cut cells to the target's top-left cell: the references to them follow, and the
	/// source cells outside the paste area are cleared. On the same sheet the undo state covers
	/// source and paste area together; a cut pasted to another sheet is copied and its source
	/// kept, as the undo state cannot cover two sheets.
	/// </summary>
	private static void PasteCut(IRange target, IRange source)
	{
		IRange pasteRange = GetBlock(target, source.RowCount, source.ColumnCount);
		bool sameSheet = object.ReferenceEquals(source.Worksheet, pasteRange.Worksheet);
		IRange stateRange = sameSheet ? GetBoundingRange(source, pasteRange) : pasteRange;
		SaveUndoState(target, stateRange, source, source);
		if (!sameSheet)
		{
			source.Copy(pasteRange, PasteType.All, PasteOperation.None, false, false);
		}
		else
		{
			((Worksheet2.CellArea)source).PasteInternal(pasteRange, PasteType.All, PasteOperation.None, false, false, (Worksheet2.CellArea)source);
			ClearOutside(source, pasteRange);
		}
		lock (sync)
		{
			cutRange = null;
			cutPasted = true;
		}
	}

	/// <summary>
	/// Copies the shapes to the target's sheet, moved by whole cells so that the first cell they
	/// cover is the target's top-left cell; a paste of a cut then deletes them, which spends the
	/// clipboard.
	/// </summary>
	private static void PasteShapes(IRange target, IShapeRange shapes)
	{
		bool moving;
		lock (sync)
		{
			if (cutPasted)
				return;
			moving = cutShapes != null;
		}
		int firstRow = int.MaxValue, firstColumn = int.MaxValue;
		foreach (DrawingTypes.ShapeImpl shape in shapes)
		{
			firstRow = Math.Min(firstRow, shape.GetAnchor().FirstRow());
			firstColumn = Math.Min(firstColumn, shape.GetAnchor().FirstColumn());
		}
		DrawingTypes.ShapeImpl.ShapeCollection collection = ((Worksheet2)target.Worksheet).GetShapes();
		foreach (DrawingTypes.ShapeImpl shape in shapes)
		{
			DrawingTypes.ShapeImpl.ShapeAnchor anchor = shape.GetAnchor().Clone();
			anchor.OffsetRows(target.Row - firstRow);
			anchor.OffsetColumns(target.Column - firstColumn);
			collection.Insert(shape.CloneInto(collection, anchor), collection.Count);
		}
		if (moving)
		{
			shapes.Delete();
			lock (sync)
			{
				cutShapes = null;
				cutPasted = true;
			}
		}
	}

	/// <summary>
	/// Enters the text as typed, one line a row and one tab-separated field a cell. Text that
	/// is not a valid formula goes in as a value.
	/// </summary>
	private static void PasteText(IRange target, string text, bool skipBlanks, bool transpose)
	{
		string[] lines = text.Replace("\r\n", "\n").Split('\n');
		int lineCount = lines.Length;
		// The line break after the last row does not start another row.
		if (lineCount > 1 && lines[lineCount - 1].Length == 0)
			lineCount--;
		string[][] fields = new string[lineCount][];
		int fieldCount = 1;
		for (int i = 0; i < lineCount; i++)
		{
			fields[i] = lines[i].Split('\t');
			fieldCount = Math.Max(fieldCount, fields[i].Length);
		}
		IRange pasteRange = transpose ? GetBlock(target, fieldCount, lineCount) : GetBlock(target, lineCount, fieldCount);
		SaveUndoState(target, pasteRange, null, null);
		for (int i = 0; i < lineCount; i++)
		{
			for (int j = 0; j < fields[i].Length; j++)
			{
				string field = fields[i][j];
				if (skipBlanks && field.Length == 0)
					continue;
				IRange cell = transpose ? pasteRange[j, i] : pasteRange[i, j];
				try
				{
					cell.Formula = field;
				}
				catch (ArgumentException)
				{
					cell.Value = field;
				}
				catch (InvalidOperationException)
				{
					cell.Value = field;
				}
			}
		}
	}

	/// <summary>
	/// Hands the actual paste area to the PasteSpecial command being run, which takes its undo
	/// state from it and records the clipboard range for its undo.
	/// </summary>
	private static void SaveUndoState(IRange target, IRange stateRange, IRange clipboardRange, IRange cut)
	{
		CommandManager manager = WorkbookSetContext.GetForWorkbookSet(target.WorkbookSet).GetCommandManager();
		CommandRange.PasteSpecial command = manager != null ? manager.ExecutingCommand as CommandRange.PasteSpecial : null;
		if (command != null)
			command.SaveRangeStateForPaste(stateRange, clipboardRange, cut);
	}

	/// <summary>
	/// The block of the given size at the range's top-left cell.
	/// </summary>
	private static IRange GetBlock(IRange range, int rows, int columns)
	{
		IRange cells = range.Worksheet.Cells;
		if (range.Row + rows > cells.RowCount || range.Column + columns > cells.ColumnCount)
			throw new InvalidOperationException("The paste area does not fit on the sheet.");
		return cells[range.Row, range.Column, range.Row + rows - 1, range.Column + columns - 1];
	}

	private static IRange GetBoundingRange(IRange a, IRange b)
	{
		int top = Math.Min(a.Row, b.Row);
		int left = Math.Min(a.Column, b.Column);
		int bottom = Math.Max(a.Row + a.RowCount, b.Row + b.RowCount) - 1;
		int right = Math.Max(a.Column + a.ColumnCount, b.Column + b.ColumnCount) - 1;
		return a.Worksheet.Cells[top, left, bottom, right];
	}

	/// <summary>
	/// Clears the cells of the source that the paste area does not cover: the rows above and
	/// below the overlap, then the columns left and right of it within the overlap's rows.
	/// </summary>
	private static void ClearOutside(IRange source, IRange pasteRange)
	{
		int top = source.Row, left = source.Column;
		int bottom = top + source.RowCount - 1, right = left + source.ColumnCount - 1;
		int overlapTop = Math.Max(top, pasteRange.Row);
		int overlapBottom = Math.Min(bottom, pasteRange.Row + pasteRange.RowCount - 1);
		int overlapLeft = Math.Max(left, pasteRange.Column);
		int overlapRight = Math.Min(right, pasteRange.Column + pasteRange.ColumnCount - 1);
		IRange cells = source.Worksheet.Cells;
		if (overlapTop > overlapBottom || overlapLeft > overlapRight)
		{
			source.Clear();
			return;
		}
		if (top < overlapTop)
			cells[top, left, overlapTop - 1, right].Clear();
		if (overlapBottom < bottom)
			cells[overlapBottom + 1, left, bottom, right].Clear();
		if (left < overlapLeft)
			cells[overlapTop, left, overlapBottom, overlapLeft - 1].Clear();
		if (overlapRight < right)
			cells[overlapTop, overlapRight + 1, overlapBottom, right].Clear();
	}

	private static bool IsSingleArea(IRange range)
	{
		return range != null && range.AreaCount == 1;
	}

	/// <summary>
	/// On a protected sheet only ranges whose cells are all unlocked can change.
	/// </summary>
	private static bool IsEditable(IRange range)
	{
		return !range.Worksheet.ProtectContents || (range.LockedDefined && !range.Locked);
	}

	/// <summary>
	/// The displayed text of the range, tab-separated in rows ended by line breaks. Rows and
	/// columns past the used range are left out, so that a copy of whole columns stays small.
	/// </summary>
	private static string GetText(IRange range)
	{
		IRange used = range.Worksheet.UsedRange;
		int rows = Math.Min(range.RowCount, used.Row + used.RowCount - range.Row);
		int columns = Math.Min(range.ColumnCount, used.Column + used.ColumnCount - range.Column);
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				if (j > 0)
					text.Append('\t');
				text.Append(range[i, j].Text);
			}
			text.Append("\r\n");
		}
		return text.ToString();
	}

	/// <summary>
	/// The system clipboard is used only on a thread that may open it.
	/// </summary>
	private static bool CanUseSystemClipboard()
	{
		return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA;
	}

	private static bool PutOnSystemClipboard(string text, string newMarker)
	{
		if (!CanUseSystemClipboard())
			return false;
		try
		{
			DataObject data = new DataObject();
			// An empty string is not accepted as text; the marker still identifies the copy.
			if (text.Length > 0)
				data.SetData(DataFormats.UnicodeText, text);
			data.SetData(MarkerFormat, newMarker);
			Clipboard.SetDataObject(data, true);
			return true;
		}
		catch (ExternalException)
		{
			return false;
		}
		catch (ThreadStateException)
		{
			return false;
		}
	}

	/// <summary>
	/// True while the system clipboard still carries the marker; also true when the clipboard
	/// cannot be read from this thread, so the process's own copy stays in use.
	/// </summary>
	private static bool SystemClipboardHolds(string expected)
	{
		if (!CanUseSystemClipboard())
			return true;
		try
		{
			IDataObject data = Clipboard.GetDataObject();
			return data != null && data.GetDataPresent(MarkerFormat) && expected == data.GetData(MarkerFormat) as string;
		}
		catch (ExternalException)
		{
			return true;
		}
		catch (ThreadStateException)
		{
			return true;
		}
	}

	private static bool SystemClipboardHasText()
	{
		if (!CanUseSystemClipboard())
			return false;
		try
		{
			return Clipboard.ContainsText();
		}
		catch (ExternalException)
		{
			return false;
		}
		catch (ThreadStateException)
		{
			return false;
		}
	}

	private static string GetSystemText()
	{
		if (!CanUseSystemClipboard())
			return null;
		try
		{
			return Clipboard.ContainsText() ? Clipboard.GetText() : null;
		}
		catch (ExternalException)
		{
			return null;
		}
		catch (ThreadStateException)
		{
			return null;
		}
	}
}
