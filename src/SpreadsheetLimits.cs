/*
 * Holds the numeric limits of a workbook as constants, covering rows, columns, text, sheets and
 * styles, and static checks built on them. The Validate methods throw ArgumentException,
 * ArgumentNullException or ArgumentOutOfRangeException on bad input and otherwise return nothing,
 * except ValidateStringLength, which also returns the text. The IsValid and IsFull methods answer
 * with a bool instead of throwing. Several index checks cast to uint so that a negative value
 * wraps to a large one and fails the upper bound in one comparison.
 */
using System;
using SpreadsheetGear;


internal class SpreadsheetLimits
{
	internal const int MaxDefinedNames = 40001;

	/// <summary>
	/// Last zero-based column index; column checks accept 0 through this value, which is 16384
	/// columns.
	/// </summary>
	internal const int MaxColumnIndex = 16383;

	internal const SpreadsheetGear.HAlign DefaultHAlign = SpreadsheetGear.HAlign.General;

	internal const SpreadsheetGear.VAlign DefaultVAlign = SpreadsheetGear.VAlign.Top;

	internal const SpreadsheetGear.ValueError NullValueError = SpreadsheetGear.ValueError.Null;

	internal const SpreadsheetGear.HAlign DistributedHAlign = SpreadsheetGear.HAlign.Distributed;

	internal const SpreadsheetGear.VAlign DistributedVAlign = SpreadsheetGear.VAlign.Distributed;

	internal const SpreadsheetGear.ValueError NotAvailableError = SpreadsheetGear.ValueError.NA;

	internal const int MaxTextLength = 32767;

	internal const int MaxColumnCount = 16383;

	/// <summary>
	/// One past MaxColumnIndex; IsValidColumnBoundary accepts it while the column checks do not.
	/// </summary>
	internal const int ColumnBoundary = 16384;

	internal const double MaxColumnUnits = 16383.9990234375;

	internal const int MaxStyleIndex = 65280;

	internal const int MaxCustomFormats = 8180;

	internal const int MaxFontNameLength = 255;

	internal const int MaxStringLength = 65535;

	internal const int MaxXfIndex = 4095;

	internal const int MaxIndentLevel = 255;

	internal const int MaxPercentValue = 99999;

	internal const int MaxSmallIndex = 15;

	internal const int MaxHAlignIndex = 7;

	internal const int MaxRowHeightTwips = 65535;

	internal const int MaxColumnWidthTwips = 65535;

	internal const int MaxHyperlinkCount = 65535;

	internal const int MaxSharedFormulas = 4096;

	internal const int MaxCalcModeValue = 3;

	internal const int MaxByteValue = 255;

	/// <summary>
	/// Last zero-based row index, so 1048576 row positions pass the row checks.
	/// </summary>
	internal const int MaxRowIndex = 1048575;

	/// <summary>
	/// One past MaxRowIndex; only IsValidRowBoundary accepts it.
	/// </summary>
	internal const int RowBoundary = 1048576;

	internal const double RowBoundaryValue = 1048575.99609375;

	internal const int MaxSheetIndex = 65530;

	internal const int MaxSheetNameLength = 31;

	internal const int MaxNumberFormatLength = 255;

	internal const int MaxPasswordLength = 64;

	internal const int MaxSheetCount = 65531;

	internal const int MaxFontCount = 4095;

	internal const int MaxDefinedNameCount = 65535;

	internal const int MaxChartCount = 65535;

	internal const int MinimumIndex = 1;

	internal const int MaxRowsPerSheet = 1048575;

	internal static void ValidateSheetName(string name)
	{
		bool flag = name != null && name.Length >= 1 && name.Length <= 31;
		// flag2 starts from the length check, and the loop stops at the first rejected character.
		bool flag2 = flag;
		if (flag)
		{
			for (int i = 0; i < name.Length && flag2; i++)
			{
				switch (name[i])
				{
				case '\0':
				case '\u0003':
				case '*':
				case '/':
				case ':':
				case '?':
				case '[':
				case '\\':
				case ']':
					flag2 = false;
					break;
				case '\'':
					if (i == 0)
					{
						flag2 = false;
					}
					break;
				}
			}
		}
		if (!flag2)
		{
			throw new ArgumentException(string.Format("Sheet names must be between 1 and {0} characters long, may not start with a single quote (') character, and may not contain any of the following characters:\r\n\r\n    [ ] * / : ? or \\", 31));
		}
	}

	internal static void ValidateBordersIndex(SpreadsheetGear.BordersIndex index, bool allowInside)
	{
		// The upper bound depends on allowInside: with it the diagonal borders are accepted too, without
		// it InsideHorizontal is the last valid value.
		if (index < SpreadsheetGear.BordersIndex.EdgeTop || index > ((!allowInside) ? SpreadsheetGear.BordersIndex.InsideHorizontal : SpreadsheetGear.BordersIndex.DiagonalUp))
		{
			throw new ArgumentOutOfRangeException("BordersIndex");
		}
	}

	/// <summary>
	/// Both bounds are inclusive, so 0.0 and 255.0 pass.
	/// </summary>
	internal static void ValidateColumnWidth(double width)
	{
		if (width < 0.0 || width > 255.0)
		{
			throw new ArgumentOutOfRangeException("Width must be between 0.0 and 255.0");
		}
	}

	/// <summary>
	/// Inclusive bounds: 409.0 passes, 409.5 throws.
	/// </summary>
	internal static void ValidateRowHeight(double height)
	{
		if (height < 0.0 || height > 409.0)
		{
			throw new ArgumentOutOfRangeException("Height must be between 0.0 and 409.0");
		}
	}

	/// <summary>
	/// Zero passes; the limit is MaxTextLength, the same one ValidateFormulaLength uses.
	/// </summary>
	internal static void ValidateCellTextLength(int length)
	{
		if (length < 0 || length > MaxTextLength)
		{
			throw new ArgumentOutOfRangeException("Cell text length cannot exceed " + MaxTextLength + ".");
		}
	}

	/// <summary>
	/// 16383 passes and 16384 throws.
	/// </summary>
	internal static void ValidateColumn(int column)
	{
		if (column < 0 || column > MaxColumnIndex)
		{
			throw new ArgumentOutOfRangeException("Column must be between 0 and " + MaxColumnIndex + ".");
		}
	}

	internal static void ValidateColumnRange(int firstColumn, int lastColumn)
	{
		// firstColumn must not exceed lastColumn, so a reversed range throws even when both are in bounds.
		if (firstColumn < 0 || firstColumn > lastColumn || lastColumn > MaxColumnIndex)
		{
			throw new ArgumentOutOfRangeException("Columns must be between 0 and " + MaxColumnIndex + ".");
		}
	}

	/// <summary>
	/// Only the alpha channel is checked; any red, green and blue pass as long as alpha is 255.
	/// </summary>
	internal static void ValidateColor(SpreadsheetGear.Color color)
	{
		if (color.A != byte.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Color must have an alpha component of 255.");
		}
	}

	internal static bool IsValidFontName(string name)
	{
		if (name != null && name.Length != 0)
		{
			return name.Length <= 255;
		}
		return false;
	}

	/// <summary>
	/// Throws for exactly the names IsValidFontName rejects: null, empty, or longer than 255
	/// characters.
	/// </summary>
	internal static void ValidateFontName(string name)
	{
		if (!IsValidFontName(name))
		{
			throw new ArgumentException("Invalid font name.");
		}
	}

	/// <summary>
	/// Inclusive range from 1.0 to 65535.0.
	/// </summary>
	internal static void ValidateFontSize(double size)
	{
		if (size < 1.0 || size > 65535.0)
		{
			throw new ArgumentOutOfRangeException("Color must have an alpha component of 255.");
		}
	}

	/// <summary>
	/// Checks only the upper limit.
	/// </summary>
	internal static void ValidateFormulaLength(int length)
	{
		if (length > MaxTextLength)
		{
			throw new ArgumentException(string.Format("Formula length cannot exceed {0} characters.", MaxTextLength));
		}
	}

	/// <summary>
	/// 0 and 255 both pass.
	/// </summary>
	internal static void ValidateIndentLevel(int level)
	{
		if (level < 0 || level > 255)
		{
			throw new ArgumentException(string.Format("Indent level cannot be less than zero or greater than {0}.", 255));
		}
	}

	/// <summary>
	/// Throws with neither parameter name nor message.
	/// </summary>
	internal static void ValidateNotNull(object value)
	{
		if (value == null)
		{
			throw new ArgumentNullException();
		}
	}

	/// <summary>
	/// Any bit above the low seven makes the masked value differ from the input. Example: 128 &amp;
	/// 127 is 0, not 128, so it throws.
	/// </summary>
	internal static void ValidatePattern(SpreadsheetGear.Pattern pattern)
	{
		if ((pattern & (SpreadsheetGear.Pattern)127) != pattern)
		{
			throw new ArgumentOutOfRangeException("Invalid pattern.");
		}
	}

	/// <summary>
	/// The row is checked first, so when both are out of range the row message is thrown.
	/// </summary>
	internal static void ValidateRowColumn(int row, int column)
	{
		ValidateRow(row);
		ValidateColumn(column);
	}

	/// <summary>
	/// Each coordinate is checked on its own, not against its partner, so a reversed range passes
	/// here.
	/// </summary>
	internal static void ValidateRowColumnRange(int row1, int column1, int row2, int column2)
	{
		ValidateRow(row1);
		ValidateRow(row2);
		ValidateColumn(column1);
		ValidateColumn(column2);
	}

	internal static void ValidateRow(int row)
	{
		if (row < 0 || row > MaxRowIndex)
		{
			throw new ArgumentOutOfRangeException("Row must be between 0 and " + MaxRowIndex + ".");
		}
	}

	/// <summary>
	/// Sheet indexes run from 0 to 65530, while ValidateSheetCount allows 1 to 65531, one more than
	/// the highest index.
	/// </summary>
	internal static void ValidateSheetIndex(int index)
	{
		if (index < 0 || index > 65530)
		{
			throw new ArgumentOutOfRangeException("Sheet index must be between 0 and " + 65530 + ".");
		}
	}

	internal static void ValidateSheetCount(int count)
	{
		if (count < 1 || count > 65531)
		{
			throw new ArgumentOutOfRangeException("Number of sheets must be between 1 and " + 65531 + ".");
		}
	}

	/// <summary>
	/// Null becomes an empty string instead of throwing; other strings up to 65535 characters come
	/// back as they are.
	/// </summary>
	internal static string ValidateStringLength(string text)
	{
		if (text != null)
		{
			if (text.Length > 65535)
			{
				throw new ArgumentException("String is too long.");
			}
			return text;
		}
		return "";
	}

	/// <summary>
	/// True only for the span 0 through MaxColumnIndex.
	/// </summary>
	internal static bool IsFullColumnRange(int firstColumn, int lastColumn)
	{
		if (lastColumn == MaxColumnIndex)
		{
			return firstColumn == 0;
		}
		return false;
	}

	/// <summary>
	/// True only for the span 0 through MaxRowIndex.
	/// </summary>
	internal static bool IsFullRowRange(int firstRow, int lastRow)
	{
		if (lastRow == MaxRowIndex)
		{
			return firstRow == 0;
		}
		return false;
	}

	/// <summary>
	/// Tests the numeric range from SemiAutomatic to Automatic inclusive, so any enum value lying
	/// between them passes.
	/// </summary>
	internal static bool IsValidCalculation(SpreadsheetGear.Calculation value)
	{
		if (value >= SpreadsheetGear.Calculation.SemiAutomatic)
		{
			return value <= SpreadsheetGear.Calculation.Automatic;
		}
		return false;
	}

	/// <summary>
	/// Only the two named values pass; this one compares by equality, not by range.
	/// </summary>
	internal static bool IsValidReferenceStyle(SpreadsheetGear.ReferenceStyle value)
	{
		if (value != SpreadsheetGear.ReferenceStyle.A1)
		{
			return value == SpreadsheetGear.ReferenceStyle.R1C1;
		}
		return true;
	}

	/// <summary>
	/// Example: -1 cast to uint is 4294967295, which fails the bound.
	/// </summary>
	internal static bool IsValidColumn(int column)
	{
		return (uint)column <= MaxColumnIndex;
	}

	internal static bool IsValidColumnSpan(int firstColumn, int lastColumn)
	{
		if (firstColumn <= lastColumn)
		{
			return (uint)lastColumn <= MaxColumnIndex;
		}
		return false;
	}

	internal static bool IsValidColumnBoundary(int column)
	{
		return (uint)column <= ColumnBoundary;
	}

	/// <summary>
	/// Inclusive numeric range whose ends are DefaultHAlign and DistributedHAlign.
	/// </summary>
	internal static bool IsValidHAlign(SpreadsheetGear.HAlign value)
	{
		if (value >= SpreadsheetGear.HAlign.General)
		{
			return value <= SpreadsheetGear.HAlign.Distributed;
		}
		return false;
	}

	/// <summary>
	/// Inclusive numeric range whose ends are DefaultVAlign and DistributedVAlign.
	/// </summary>
	internal static bool IsValidVAlign(SpreadsheetGear.VAlign value)
	{
		if (value >= SpreadsheetGear.VAlign.Top)
		{
			return value <= SpreadsheetGear.VAlign.Distributed;
		}
		return false;
	}

	/// <summary>
	/// Inclusive numeric range whose ends are NullValueError and NotAvailableError.
	/// </summary>
	internal static bool IsValidValueError(SpreadsheetGear.ValueError value)
	{
		if (value >= SpreadsheetGear.ValueError.Null)
		{
			return value <= SpreadsheetGear.ValueError.NA;
		}
		return false;
	}

	/// <summary>
	/// Eleven listed kinds pass; any other ArgumentKind value gives false.
	/// </summary>
	internal static bool IsValidCellType(FormulaNodes.ArgumentKind kind)
	{
		switch (kind)
		{
		case FormulaNodes.ArgumentKind.Empty2:
		case FormulaNodes.ArgumentKind.Number2:
		case FormulaNodes.ArgumentKind.Name2:
		case FormulaNodes.ArgumentKind.Boolean:
		case FormulaNodes.ArgumentKind.ErrorValue:
		case FormulaNodes.ArgumentKind.SheetCell:
		case FormulaNodes.ArgumentKind.SheetArea:
		case FormulaNodes.ArgumentKind.Array2:
		case FormulaNodes.ArgumentKind.ArrayArea:
		case FormulaNodes.ArgumentKind.CellRef:
		case FormulaNodes.ArgumentKind.CellRangeRef:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// No range check is made here; the answer comes from CodeMapper.IsDefinedCode.
	/// </summary>
	internal static bool IsValidRowIndex(int row)
	{
		return CodeMapper.IsDefinedCode(row);
	}

	internal static bool IsValidCellAddress(int row, int column)
	{
		if ((uint)row <= MaxRowIndex)
		{
			return (uint)column <= MaxColumnIndex;
		}
		return false;
	}

	/// <summary>
	/// Start and end must be in order as unsigned values, so a negative start wraps above its end
	/// and fails. Both ends must also lie within the sheet limits.
	/// </summary>
	internal static bool IsValidRangeAddress(int row1, int column1, int row2, int column2)
	{
		if ((uint)row1 <= (uint)row2 && (uint)row2 <= MaxRowIndex && (uint)column1 <= (uint)column2)
		{
			return (uint)column2 <= MaxColumnIndex;
		}
		return false;
	}

	internal static bool IsValidRowPosition(int row)
	{
		return (uint)row <= MaxRowIndex;
	}

	internal static bool IsValidRowSpan(int firstRow, int lastRow)
	{
		if (firstRow <= lastRow)
		{
			return (uint)lastRow <= MaxRowIndex;
		}
		return false;
	}

	/// <summary>
	/// Accepts RowBoundary, one past MaxRowIndex.
	/// </summary>
	internal static bool IsValidRowBoundary(int row)
	{
		return (uint)row <= RowBoundary;
	}
}
