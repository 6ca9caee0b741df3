using System;
using SpreadsheetGear;


internal class SpreadsheetLimits
{
	internal const int MaxDefinedNames = 40001;

	internal const int MaxColumnIndex = 16383;

	internal const SpreadsheetGear.HAlign DefaultHAlign = SpreadsheetGear.HAlign.General;

	internal const SpreadsheetGear.VAlign DefaultVAlign = SpreadsheetGear.VAlign.Top;

	internal const SpreadsheetGear.ValueError NullValueError = SpreadsheetGear.ValueError.Null;

	internal const SpreadsheetGear.HAlign DistributedHAlign = SpreadsheetGear.HAlign.Distributed;

	internal const SpreadsheetGear.VAlign DistributedVAlign = SpreadsheetGear.VAlign.Distributed;

	internal const SpreadsheetGear.ValueError NotAvailableError = SpreadsheetGear.ValueError.NA;

	internal const int MaxTextLength = 32767;

	internal const int MaxColumnCount = 16383;

	internal const int ColumnBoundary = 16384;

	/// <summary>
	/// 16383 plus 1023/1024.
	/// </summary>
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

	internal const int MaxRowIndex = 1048575;

	internal const int RowBoundary = 1048576;

	/// <summary>
	/// 1048575 plus 255/256.
	/// </summary>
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

	internal static void ValidateSheetName(string A_0)
	{
		// The length check is done first so the character scan never runs on null.
		bool flag = A_0 != null && A_0.Length >= 1 && A_0.Length <= 31;
		bool flag2 = flag;
		if (flag)
		{
			for (int i = 0; i < A_0.Length && flag2; i++)
			{
				switch (A_0[i])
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
				// An apostrophe is allowed anywhere but the first position.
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

	internal static void ValidateBordersIndex(SpreadsheetGear.BordersIndex A_0, bool A_1)
	{
		// The upper bound depends on A_1: with it the diagonal borders are accepted too, without
		// it InsideHorizontal is the last valid value.
		if (A_0 < SpreadsheetGear.BordersIndex.EdgeTop || A_0 > ((!A_1) ? SpreadsheetGear.BordersIndex.InsideHorizontal : SpreadsheetGear.BordersIndex.DiagonalUp))
		{
			throw new ArgumentOutOfRangeException("BordersIndex");
		}
	}

	internal static void ValidateColumnWidth(double A_0)
	{
		if (A_0 < 0.0 || A_0 > 255.0)
		{
			throw new ArgumentOutOfRangeException("Width must be between 0.0 and 255.0");
		}
	}

	internal static void ValidateRowHeight(double A_0)
	{
		if (A_0 < 0.0 || A_0 > 409.0)
		{
			throw new ArgumentOutOfRangeException("Height must be between 0.0 and 409.0");
		}
	}

	internal static void ValidateCellTextLength(int A_0)
	{
		if (A_0 < 0 || A_0 > MaxTextLength)
		{
			throw new ArgumentOutOfRangeException("Cell text length cannot exceed " + MaxTextLength + ".");
		}
	}

	internal static void ValidateColumn(int A_0)
	{
		if (A_0 < 0 || A_0 > MaxColumnIndex)
		{
			throw new ArgumentOutOfRangeException("Column must be between 0 and " + MaxColumnIndex + ".");
		}
	}

	internal static void ValidateColumnRange(int A_0, int A_1)
	{
		// A_0 must not exceed A_1, so a reversed range throws even when both are in bounds.
		if (A_0 < 0 || A_0 > A_1 || A_1 > MaxColumnIndex)
		{
			throw new ArgumentOutOfRangeException("Columns must be between 0 and " + MaxColumnIndex + ".");
		}
	}

	internal static void ValidateColor(SpreadsheetGear.Color A_0)
	{
		if (A_0.A != byte.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Color must have an alpha component of 255.");
		}
	}

	internal static bool IsValidFontName(string A_0)
	{
		if (A_0 != null && A_0.Length != 0)
		{
			return A_0.Length <= 255;
		}
		return false;
	}

	internal static void ValidateFontName(string A_0)
	{
		if (!IsValidFontName(A_0))
		{
			throw new ArgumentException("Invalid font name.");
		}
	}

	internal static void ValidateFontSize(double A_0)
	{
		if (A_0 < 1.0 || A_0 > 65535.0)
		{
			throw new ArgumentOutOfRangeException("Color must have an alpha component of 255.");
		}
	}

	internal static void ValidateFormulaLength(int A_0)
	{
		if (A_0 > MaxTextLength)
		{
			throw new ArgumentException(string.Format("Formula length cannot exceed {0} characters.", MaxTextLength));
		}
	}

	internal static void ValidateIndentLevel(int A_0)
	{
		if (A_0 < 0 || A_0 > 255)
		{
			throw new ArgumentException(string.Format("Indent level cannot be less than zero or greater than {0}.", 255));
		}
	}

	internal static void ValidateNotNull(object A_0)
	{
		if (A_0 == null)
		{
			throw new ArgumentNullException();
		}
	}

	internal static void ValidatePattern(SpreadsheetGear.Pattern A_0)
	{
		// Any bit outside the low seven makes the pattern invalid.
		if ((A_0 & (SpreadsheetGear.Pattern)127) != A_0)
		{
			throw new ArgumentOutOfRangeException("Invalid pattern.");
		}
	}

	internal static void ValidateRowColumn(int A_0, int A_1)
	{
		ValidateRow(A_0);
		ValidateColumn(A_1);
	}

	internal static void ValidateRowColumnRange(int A_0, int A_1, int A_2, int A_3)
	{
		ValidateRow(A_0);
		ValidateRow(A_2);
		ValidateColumn(A_1);
		ValidateColumn(A_3);
	}

	internal static void ValidateRow(int A_0)
	{
		if (A_0 < 0 || A_0 > MaxRowIndex)
		{
			throw new ArgumentOutOfRangeException("Row must be between 0 and " + MaxRowIndex + ".");
		}
	}

	internal static void ValidateSheetIndex(int A_0)
	{
		if (A_0 < 0 || A_0 > 65530)
		{
			throw new ArgumentOutOfRangeException("Sheet index must be between 0 and " + 65530 + ".");
		}
	}

	internal static void ValidateSheetCount(int A_0)
	{
		if (A_0 < 1 || A_0 > 65531)
		{
			throw new ArgumentOutOfRangeException("Number of sheets must be between 1 and " + 65531 + ".");
		}
	}

	/// <summary>
	/// Null becomes an empty string, so callers always get a non-null result.
	/// </summary>
	internal static string ValidateStringLength(string A_0)
	{
		if (A_0 != null)
		{
			if (A_0.Length > 65535)
			{
				throw new ArgumentException("String is too long.");
			}
			return A_0;
		}
		return "";
	}

	internal static bool IsFullColumnRange(int A_0, int A_1)
	{
		if (A_1 == MaxColumnIndex)
		{
			return A_0 == 0;
		}
		return false;
	}

	internal static bool IsFullRowRange(int A_0, int A_1)
	{
		if (A_1 == MaxRowIndex)
		{
			return A_0 == 0;
		}
		return false;
	}

	internal static bool IsValidCalculation(SpreadsheetGear.Calculation A_0)
	{
		if (A_0 >= SpreadsheetGear.Calculation.SemiAutomatic)
		{
			return A_0 <= SpreadsheetGear.Calculation.Automatic;
		}
		return false;
	}

	internal static bool IsValidReferenceStyle(SpreadsheetGear.ReferenceStyle A_0)
	{
		if (A_0 != SpreadsheetGear.ReferenceStyle.A1)
		{
			return A_0 == SpreadsheetGear.ReferenceStyle.R1C1;
		}
		return true;
	}

	internal static bool IsValidColumn(int A_0)
	{
		// The cast to uint makes a negative value huge, so one compare checks both 0 and the upper
		// bound.
		return (uint)A_0 <= MaxColumnIndex;
	}

	internal static bool IsValidColumnSpan(int A_0, int A_1)
	{
		if (A_0 <= A_1)
		{
			return (uint)A_1 <= MaxColumnIndex;
		}
		return false;
	}

	internal static bool IsValidColumnBoundary(int A_0)
	{
		return (uint)A_0 <= ColumnBoundary;
	}

	internal static bool IsValidHAlign(SpreadsheetGear.HAlign A_0)
	{
		if (A_0 >= SpreadsheetGear.HAlign.General)
		{
			return A_0 <= SpreadsheetGear.HAlign.Distributed;
		}
		return false;
	}

	internal static bool IsValidVAlign(SpreadsheetGear.VAlign A_0)
	{
		if (A_0 >= SpreadsheetGear.VAlign.Top)
		{
			return A_0 <= SpreadsheetGear.VAlign.Distributed;
		}
		return false;
	}

	internal static bool IsValidValueError(SpreadsheetGear.ValueError A_0)
	{
		if (A_0 >= SpreadsheetGear.ValueError.Null)
		{
			return A_0 <= SpreadsheetGear.ValueError.NA;
		}
		return false;
	}

	internal static bool IsValidCellType(FormulaNodes.ArgumentKind A_0)
	{
		switch (A_0)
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

	internal static bool IsValidRowIndex(int A_0)
	{
		return CodeMapper.IsDefinedCode(A_0);
	}

	internal static bool IsValidCellAddress(int A_0, int A_1)
	{
		if ((uint)A_0 <= MaxRowIndex)
		{
			return (uint)A_1 <= MaxColumnIndex;
		}
		return false;
	}

	internal static bool IsValidRangeAddress(int A_0, int A_1, int A_2, int A_3)
	{
		// Needs top <= bottom and left <= right, with both ends inside the sheet limits.
		if ((uint)A_0 <= (uint)A_2 && (uint)A_2 <= MaxRowIndex && (uint)A_1 <= (uint)A_3)
		{
			return (uint)A_3 <= MaxColumnIndex;
		}
		return false;
	}

	internal static bool IsValidRowPosition(int A_0)
	{
		return (uint)A_0 <= MaxRowIndex;
	}

	internal static bool IsValidRowSpan(int A_0, int A_1)
	{
		if (A_0 <= A_1)
		{
			return (uint)A_1 <= MaxRowIndex;
		}
		return false;
	}

	internal static bool IsValidRowBoundary(int A_0)
	{
		return (uint)A_0 <= RowBoundary;
	}
}
