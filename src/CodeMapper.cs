/*
 * Converts and checks integer codes between two forms. In the biased form, 8 to 63 are ordinary
 * values and 64, 65 and 82 are special. In the offset form, ordinary values start at 0 and -1 and
 * -2 stand for special cases. All methods are static and share no state, so they can be called in
 * any order.
 */
using System.Windows.Forms;
using System.Security;
using SpreadsheetGear;

internal class CodeMapper
{
	internal const int DefaultCode = 64;
	internal const int EndCode = 65;
	internal const int Code67 = 67;
	internal const int Code72 = 72;
	internal const int Code77 = 77;
	internal const int Code78 = 78;
	internal const int Code79 = 79;
	internal const int Code80 = 80;
	internal const int Code81 = 81;
	internal const int Code82 = 82;
	internal const int MinValue = 8;
	internal const int UpperBound = 63;
	internal const int FallbackCode = 82;
	internal const int MaxOffset = 56;
	internal const int MinimumCode = 8;
	internal const int MaxOffsetLimit = 56;
	internal const int LimitCode = 83;
	internal static int NormalizeCode(int code)
	{
		// Codes 8 through 63 pass unchanged, 0 becomes 82, and any other value becomes 64.
		if (code >= 8 && code <= UpperBound)
		{
			return code;
		}

		if (code == 0)
		{
			return FallbackCode;
		}

		return DefaultCode;
	}

	internal static int ToBiasedCode(int code)
	{
		int by;
		// Reverses ToOffsetCode: -1 gives 65, -2 gives 82, and any other value gets 8 added with
		// no range check, e.g. 5 gives 13.
		if (code == -1)
		{
			by = EndCode;
		}
		else
		{
			if (code == -2)
			{
				by = FallbackCode;
			}
			else
			{
				by = code + 8;
			}
		}

		int by2 = by;
		return by2;
	}

	internal static int ToBiasedDefaultCode(int code)
	{
		int by;
		// Matches ToBiasedCode except that -1 gives 64 instead of 65.
		if (code == -1)
		{
			by = DefaultCode;
		}
		else
		{
			if (code == -2)
			{
				by = FallbackCode;
			}
			else
			{
				by = code + 8;
			}
		}

		return by;
	}

	internal static bool IsStandardCode(int code)
	{
		// The upper bound is exclusive here, so 63 returns false while 64 returns true.
		if (code >= 8 && code < UpperBound)
		{
			return true;
		}

		return code == DefaultCode;
	}

	internal static bool IsStandardOrCode65(int code)
	{
		if (code >= 8 && code < UpperBound)
		{
			return true;
		}

		return code == EndCode;
	}

	internal static bool IsValidCode(int code)
	{
		// True for 8 through 62, 64 and 65, and false for 63.
		if (code < 8 || code >= UpperBound)
		{
			if (code != EndCode)
			{
				return code == DefaultCode;
			}
		}

		return true;
	}

	internal static bool IsWithinCodeRange(int code)
	{
		return code >= 8 && code <= UpperBound;
	}

	internal static int ClampToCode82(int code)
	{
		if (code < 8 || code > UpperBound)
		{
			code = FallbackCode;
		}

		return code;
	}

	internal static int ClampToDefaultCode(int code)
	{
		if (code < 8 || code > UpperBound)
		{
			code = DefaultCode;
		}

		return code;
	}

	internal static int MapCode82ToZero(int code)
	{
		if (code >= 8 && code <= UpperBound)
		{
			return code;
		}

		// Sends 82 back to 0, reversing NormalizeCode's handling of 0.
		if (code == FallbackCode)
		{
			return 0;
		}

		return DefaultCode;
	}

	internal static int ToOffsetCode(int code)
	{
		int by;
		// 64 and 65 both give -1, 82 and other out-of-range codes give -2, and ordinary codes lose
		// 8, e.g. 20 gives 12.
		if (code != EndCode)
		{
			if (code != DefaultCode)
			{
				if (code >= 8 && code <= UpperBound)
				{
					by = code - 8;
				}
				else
				{
					by = -2;
				}

				return by;
			}
		}

		by = -1;
		return by;
	}

	internal static bool IsDefinedCode(int code)
	{
		// True for 0 through 63 and the listed special codes, and false for negatives and for 83
		// and above.
		if (code >= 0 && code < LimitCode)
		{
			switch (code)
			{
			case DefaultCode:
			case EndCode:
			case Code67:
			case Code72:
			case Code77:
			case Code78:
			case Code79:
			case Code80:
			case Code81:
			case Code82:
				return true;
			}

			return code <= UpperBound;
		}

		return false;
	}
}
