using System;
using System.Globalization;
using System.Text;
using SpreadsheetGear;

/// <summary>
/// The locale of a workbook set: the symbols used to read and write numbers, dates and
/// formulas, the names of months and days, the built-in number formats, the code page of
/// CHAR and CODE, and the text comparisons of the calculation engine (case-insensitive, with
/// the wildcards *, ? and ~ in criteria).
/// </summary>
internal sealed class CalculationSettings
{
    /// <summary>
    /// The settings of a workbook set made without a culture, and of file reading: en-US.
    /// </summary>
    internal static readonly CalculationSettings Default = new CalculationSettings(1033);

    /// <summary>
    /// Settings over the invariant culture, for XML values and for hashing names.
    /// </summary>
    internal static readonly CalculationSettings Invariant = new CalculationSettings(CultureInfo.InvariantCulture);

    internal readonly string TableFunctionName = "TABLE";

    internal readonly string TrueText = "TRUE";

    internal readonly string FalseText = "FALSE";

    internal readonly string FilterDatabaseName = "_FilterDatabase";

    /// <summary>
    /// The names of the defined names that hold a sheet's print area and print titles.
    /// </summary>
    internal readonly string PrintAreaName = "Print_Area";

    internal readonly string PrintTitlesName = "Print_Titles";

    internal readonly string InvalidPasswordMessage = "The password is not correct.";

    internal readonly string LockedCellsMessage = "Locked cells cannot be changed while the worksheet is protected.";

    internal readonly string SheetProtectedMessage = "The worksheet is protected.";

    internal readonly string StructureProtectedMessage = "The workbook structure is protected.";

    internal readonly string InvalidAddressMessage = "The text is not a valid range address.";

    internal readonly string RowOrColumnRequired = "Operation is valid only for rows or columns.";

    internal readonly string InvalidCellMessage = "The row or column lies outside the worksheet.";

    internal readonly string InvalidValueType = "The type of the value is not supported.";

    /// <summary>
    /// Marks an absolute row or column in an A1 reference.
    /// </summary>
    internal readonly char AbsoluteMarker = '$';

    /// <summary>
    /// The column letter of R1C1 references.
    /// </summary>
    internal readonly char ColumnLetter = 'C';

    /// <summary>
    /// Separates the two corners of a range.
    /// </summary>
    internal readonly char RangeSeparator = ':';

    /// <summary>
    /// The row letter of R1C1 references.
    /// </summary>
    internal readonly char RowLetter = 'R';

    /// <summary>
    /// Separates a sheet name from a reference.
    /// </summary>
    internal readonly char SheetSeparator = '!';

    private readonly CultureInfo culture;

    private readonly char decimalSeparator;

    private readonly char thousandsSeparator;

    private readonly char listSeparator;

    private readonly char arrayColumnSeparator;

    private readonly char dateSeparator;

    private readonly char timeSeparator;

    private readonly string currencySymbol;

    private Encoding codePage;

    internal CalculationSettings(int lcid)
        : this(new CultureInfo(lcid, false))
    {
    }

    private CalculationSettings(CultureInfo culture)
    {
        this.culture = culture;
        NumberFormatInfo numbers = culture.NumberFormat;
        decimalSeparator = FirstChar(numbers.NumberDecimalSeparator, '.');
        thousandsSeparator = FirstChar(numbers.NumberGroupSeparator, ',');
        currencySymbol = numbers.CurrencySymbol;
        listSeparator = FirstChar(culture.TextInfo.ListSeparator, ',');
        if (listSeparator == decimalSeparator)
        {
            listSeparator = ';';
        }
        // With a decimal comma the columns of an array constant are parted by a period.
        arrayColumnSeparator = decimalSeparator == ',' ? '.' : ',';
        dateSeparator = FirstChar(culture.DateTimeFormat.DateSeparator, '/');
        timeSeparator = FirstChar(culture.DateTimeFormat.TimeSeparator, ':');
    }

    private static char FirstChar(string text, char fallback)
    {
        return string.IsNullOrEmpty(text) ? fallback : text[0];
    }

    internal static CalculationSettings FromCulture(CultureInfo culture)
    {
        return new CalculationSettings(culture);
    }

    internal CultureInfo Culture()
    {
        return culture;
    }

    internal int Lcid()
    {
        return culture.LCID;
    }

    internal TextInfo TextInfo()
    {
        return culture.TextInfo;
    }

    internal char DecimalSeparator()
    {
        return decimalSeparator;
    }

    internal char ThousandsSeparator()
    {
        return thousandsSeparator;
    }

    /// <summary>
    /// True for the thousands separator; a plain space also counts when the separator is a
    /// no-break space.
    /// </summary>
    internal bool IsThousandsSeparator(char c)
    {
        return c == thousandsSeparator || (c == ' ' && (thousandsSeparator == '\u00a0' || thousandsSeparator == '\u202f'));
    }

    /// <summary>
    /// Separates the arguments of a function.
    /// </summary>
    internal char ListSeparator()
    {
        return listSeparator;
    }

    internal char ArrayColumnSeparator()
    {
        return arrayColumnSeparator;
    }

    internal char ArrayRowSeparator()
    {
        return ';';
    }

    internal char DateSeparator()
    {
        return dateSeparator;
    }

    internal char TimeSeparator()
    {
        return timeSeparator;
    }

    internal string CurrencySymbol()
    {
        return currencySymbol;
    }

    /// <summary>
    /// True when c alone is the currency symbol, which number formats may show unquoted.
    /// </summary>
    internal bool IsCurrencyChar(char c)
    {
        return currencySymbol.Length == 1 && c == currencySymbol[0];
    }

    internal string BooleanText(bool value)
    {
        return value ? TrueText : FalseText;
    }

    internal bool IsTrueText(ref CharBuffer text)
    {
        return TextEquals(ref text, TrueText);
    }

    internal bool IsFalseText(ref CharBuffer text)
    {
        return TextEquals(ref text, FalseText);
    }

    internal bool TryParseBoolean(ref InlineString text, out bool value)
    {
        string word = text.ToText();
        value = string.Equals(word, TrueText, StringComparison.OrdinalIgnoreCase);
        return value || string.Equals(word, FalseText, StringComparison.OrdinalIgnoreCase);
    }

    internal string ErrorText(ValueError error)
    {
        switch (error)
        {
            case ValueError.Null:
                return "#NULL!";
            case ValueError.Div0:
                return "#DIV/0!";
            case ValueError.Value:
                return "#VALUE!";
            case ValueError.Ref:
                return "#REF!";
            case ValueError.Name:
                return "#NAME?";
            case ValueError.Num:
                return "#NUM!";
            case ValueError.NA:
                return "#N/A";
            default:
                return "";
        }
    }

    /// <summary>
    /// The full name of a month given 1 to 12.
    /// </summary>
    internal string MonthName(int month)
    {
        return culture.DateTimeFormat.GetMonthName(month);
    }

    internal string AbbreviatedMonthName(int month)
    {
        return culture.DateTimeFormat.GetAbbreviatedMonthName(month);
    }

    /// <summary>
    /// The full name of a weekday given 1 for Sunday to 7 for Saturday.
    /// </summary>
    internal string DayName(int weekday)
    {
        return culture.DateTimeFormat.GetDayName((DayOfWeek)(weekday - 1));
    }

    internal string AbbreviatedDayName(int weekday)
    {
        return culture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)(weekday - 1));
    }

    /// <summary>
    /// Adds the lists that AutoFill knows without being told: the short and full day names and
    /// the short and full month names.
    /// </summary>
    internal void AddBuiltInLists(WorkbookContext context)
    {
        DateTimeFormatInfo dates = culture.DateTimeFormat;
        context.AddListEntries(dates.AbbreviatedDayNames);
        context.AddListEntries(dates.DayNames);
        context.AddListEntries(WithoutEmpty(dates.AbbreviatedMonthNames));
        context.AddListEntries(WithoutEmpty(dates.MonthNames));
    }

    private static string[] WithoutEmpty(string[] names)
    {
        // Month name arrays end with an empty thirteenth entry.
        int count = names.Length;
        while (count > 0 && string.IsNullOrEmpty(names[count - 1]))
        {
            count--;
        }
        string[] result = new string[count];
        Array.Copy(names, result, count);
        return result;
    }

    /// <summary>
    /// Puts three date parts read in the order of the locale's short date pattern into the
    /// order month, day, year.
    /// </summary>
    internal void ToMonthDayYear(ref int first, ref int second, ref int third, ref int firstLength, ref int secondLength, ref int thirdLength)
    {
        string pattern = culture.DateTimeFormat.ShortDatePattern.ToLowerInvariant();
        int day = pattern.IndexOf('d');
        int month = pattern.IndexOf('m');
        int year = pattern.IndexOf('y');
        if (day < 0 || month < 0 || year < 0)
        {
            return;
        }
        int[] values = new int[] { first, second, third };
        int[] lengths = new int[] { firstLength, secondLength, thirdLength };
        int monthIndex = RankOf(month, day, year);
        int dayIndex = RankOf(day, month, year);
        int yearIndex = RankOf(year, month, day);
        first = values[monthIndex];
        firstLength = lengths[monthIndex];
        second = values[dayIndex];
        secondLength = lengths[dayIndex];
        third = values[yearIndex];
        thirdLength = lengths[yearIndex];
    }

    private static int RankOf(int position, int other1, int other2)
    {
        return (position > other1 ? 1 : 0) + (position > other2 ? 1 : 0);
    }

    internal bool IsBuiltInFormat(int id)
    {
        return (id >= 0 && id <= 22) || (id >= 37 && id <= 49);
    }

    /// <summary>
    /// Sets text to the format code of a built-in number format, or empties it when the id has
    /// no format in this locale.
    /// </summary>
    internal void GetBuiltInFormat(ref CharBuffer text, int id)
    {
        string symbol = QuotedCurrency();
        string code;
        switch (id)
        {
            case 0: code = "General"; break;
            case 1: code = "0"; break;
            case 2: code = "0.00"; break;
            case 3: code = "#,##0"; break;
            case 4: code = "#,##0.00"; break;
            case 5: code = Currency(symbol, "#,##0") + "_);(" + Currency(symbol, "#,##0") + ")"; break;
            case 6: code = Currency(symbol, "#,##0") + "_);[Red](" + Currency(symbol, "#,##0") + ")"; break;
            case 7: code = Currency(symbol, "#,##0.00") + "_);(" + Currency(symbol, "#,##0.00") + ")"; break;
            case 8: code = Currency(symbol, "#,##0.00") + "_);[Red](" + Currency(symbol, "#,##0.00") + ")"; break;
            case 9: code = "0%"; break;
            case 10: code = "0.00%"; break;
            case 11: code = "0.00E+00"; break;
            case 12: code = "# ?/?"; break;
            case 13: code = "# ??/??"; break;
            case 14: code = ShortDateFormat(); break;
            case 15: code = "d-mmm-yy"; break;
            case 16: code = "d-mmm"; break;
            case 17: code = "mmm-yy"; break;
            case 18: code = "h:mm AM/PM"; break;
            case 19: code = "h:mm:ss AM/PM"; break;
            case 20: code = "h:mm"; break;
            case 21: code = "h:mm:ss"; break;
            case 22: code = ShortDateFormat() + " h:mm"; break;
            case 37: code = "#,##0 ;(#,##0)"; break;
            case 38: code = "#,##0 ;[Red](#,##0)"; break;
            case 39: code = "#,##0.00;(#,##0.00)"; break;
            case 40: code = "#,##0.00;[Red](#,##0.00)"; break;
            case 41: code = "_(* #,##0_);_(* \\(#,##0\\);_(* \"-\"_);_(@_)"; break;
            case 42: code = "_(" + symbol + "* #,##0_);_(" + symbol + "* \\(#,##0\\);_(" + symbol + "* \"-\"_);_(@_)"; break;
            case 43: code = "_(* #,##0.00_);_(* \\(#,##0.00\\);_(* \"-\"??_);_(@_)"; break;
            case 44: code = "_(" + symbol + "* #,##0.00_);_(" + symbol + "* \\(#,##0.00\\);_(" + symbol + "* \"-\"??_);_(@_)"; break;
            case 45: code = "mm:ss"; break;
            case 46: code = "[h]:mm:ss"; break;
            case 47: code = "mmss.0"; break;
            case 48: code = "##0.0E+0"; break;
            case 49: code = "@"; break;
            default: code = ""; break;
        }
        text.SetText(code);
    }

    /// <summary>
    /// Appends the format code of the General format to text.
    /// </summary>
    internal void AppendGeneralFormat(ref CharBuffer text)
    {
        text.Append("General");
    }

    private string QuotedCurrency()
    {
        foreach (char c in currencySymbol)
        {
            if (char.IsLetterOrDigit(c) || c == ' ')
            {
                return "\"" + currencySymbol + "\"";
            }
        }
        return currencySymbol;
    }

    /// <summary>
    /// Places the currency symbol before or after the number as the locale does.
    /// </summary>
    private string Currency(string symbol, string number)
    {
        switch (culture.NumberFormat.CurrencyPositivePattern)
        {
            case 1:
                return number + symbol;
            case 2:
                return symbol + " " + number;
            case 3:
                return number + " " + symbol;
            default:
                return symbol + number;
        }
    }

    /// <summary>
    /// The locale's short date pattern as a number format code.
    /// </summary>
    private string ShortDateFormat()
    {
        string pattern = culture.DateTimeFormat.ShortDatePattern;
        StringBuilder code = new StringBuilder(pattern.Length);
        for (int i = 0; i < pattern.Length; i++)
        {
            char c = pattern[i];
            switch (c)
            {
                case 'M':
                    code.Append('m');
                    break;
                case 'd':
                case 'y':
                    code.Append(c);
                    break;
                case '\'':
                case '"':
                    break;
                default:
                    code.Append(c == '/' ? dateSeparator : c);
                    break;
            }
        }
        return code.ToString();
    }

    private Encoding CodePage()
    {
        if (codePage == null)
        {
            int number = culture.TextInfo.ANSICodePage;
            try
            {
                codePage = Encoding.GetEncoding(number == 0 ? 1252 : number, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            }
            catch (ArgumentException)
            {
                codePage = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
            }
        }
        return codePage;
    }

    /// <summary>
    /// The character of a single-byte code in the locale's code page, '\0' if it has none.
    /// </summary>
    internal char CharFromCode(byte code)
    {
        try
        {
            char[] chars = CodePage().GetChars(new byte[] { code });
            return chars.Length == 1 ? chars[0] : '\0';
        }
        catch (DecoderFallbackException)
        {
            return '\0';
        }
    }

    /// <summary>
    /// The single-byte code of a character in the locale's code page, 0 if it has none.
    /// </summary>
    internal byte CodeFromChar(char c)
    {
        try
        {
            byte[] bytes = CodePage().GetBytes(new char[] { c });
            return bytes.Length == 1 ? bytes[0] : (byte)0;
        }
        catch (EncoderFallbackException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Reads the name of a month at the cursor (the date part between day and year, as in
    /// "29-Feb-2024"): the culture's full name or its abbreviation, in any case. value is the
    /// month, 1 to 12; abbreviated tells which form was read.
    /// </summary>
    internal bool TryParseMonthName(ref FormulaCursor cursor, out int value, out bool abbreviated)
    {
        for (int pass = 0; pass < 2; pass++)
        {
            abbreviated = pass == 1;
            for (value = 1; value <= 12; value++)
            {
                string name = abbreviated ? AbbreviatedMonthName(value) : MonthName(value);
                if (name.Length != 0 && cursor.TryAcceptText(name))
                {
                    return true;
                }
            }
        }
        value = 0;
        abbreviated = false;
        return false;
    }

    /// <summary>
    /// True for the characters formulas skip between tokens.
    /// </summary>
    internal bool IsFormulaSpace(char c)
    {
        return c == ' ' || c == '\n' || c == '\r' || c == '\u00a0';
    }

    internal char ToUpper(char c)
    {
        return culture.TextInfo.ToUpper(c);
    }

    internal char ToLower(char c)
    {
        return culture.TextInfo.ToLower(c);
    }

    internal bool IsUpper(char c)
    {
        return char.IsUpper(c);
    }

    internal static bool IsDigit(char c)
    {
        return c >= '0' && c <= '9';
    }

    internal static bool IsPathSeparator(char c)
    {
        return c == '\\' || c == '/';
    }

    /// <summary>
    /// True for a space or a no-break space.
    /// </summary>
    internal static bool IsSpace(char c)
    {
        return c == ' ' || c == '\u00a0';
    }

    /// <summary>
    /// True for a character that can start a defined name: a letter, '_' or '\'.
    /// </summary>
    internal static bool IsNameStartChar(char c)
    {
        return char.IsLetter(c) || c == '_' || c == '\\';
    }

    /// <summary>
    /// True for a character that can follow the first one in a defined name.
    /// </summary>
    internal static bool IsNameChar(char c)
    {
        return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '\\' || c == '?';
    }

    /// <summary>
    /// The index of a column letter, 0 for A to 25 for Z in either case, or -1.
    /// </summary>
    internal static int ColumnLetterIndex(char c)
    {
        if (c >= 'A' && c <= 'Z')
        {
            return c - 'A';
        }
        if (c >= 'a' && c <= 'z')
        {
            return c - 'a';
        }
        return -1;
    }

    internal static bool StringsEqual(string first, string second)
    {
        return string.Equals(first, second, StringComparison.Ordinal);
    }

    internal bool TextEquals(ref CharBuffer first, ref CharBuffer second)
    {
        int length = first.Length();
        if (second.Length() != length)
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            if (ToUpper(first.CharAt(i)) != ToUpper(second.CharAt(i)))
            {
                return false;
            }
        }
        return true;
    }

    internal bool TextEquals(ref CharBuffer first, string second)
    {
        int length = first.Length();
        if (second.Length != length)
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            if (ToUpper(first.CharAt(i)) != ToUpper(second[i]))
            {
                return false;
            }
        }
        return true;
    }

    internal bool TextEquals(string first, string second)
    {
        return string.Compare(first, second, culture, CompareOptions.IgnoreCase) == 0;
    }

    /// <summary>
    /// The position of value in text ignoring case, or -1.
    /// </summary>
    internal int IndexOf(ref CharBuffer text, ref CharBuffer value)
    {
        return culture.CompareInfo.IndexOf(text.ToString(), value.ToString(), CompareOptions.IgnoreCase);
    }

    /// <summary>
    /// The first position from start at which the pattern, from patternStart on, matches in text,
    /// or -1; end is set past the longest match there. '*' stands for any run of characters, '?'
    /// for one character, and '~' makes the next character literal; case is ignored unless
    /// caseSensitive.
    /// </summary>
    internal int IndexOf(ref CharBuffer text, int start, out int end, ref CharBuffer pattern, int patternStart, bool caseSensitive)
    {
        int length = text.Length();
        for (int position = Math.Max(start, 0); position <= length; position++)
        {
            end = MatchAt(ref text, position, ref pattern, patternStart, caseSensitive);
            if (end >= 0)
            {
                return position;
            }
        }
        end = -1;
        return -1;
    }

    /// <summary>
    /// The end of the longest match of the pattern from p on with the text from t on, or -1.
    /// </summary>
    private int MatchAt(ref CharBuffer text, int t, ref CharBuffer pattern, int p, bool caseSensitive)
    {
        int patternLength = pattern.Length();
        int textLength = text.Length();
        while (p < patternLength)
        {
            char c = pattern.CharAt(p);
            if (c == '*')
            {
                int best = -1;
                for (int k = textLength; k >= t; k--)
                {
                    best = Math.Max(best, MatchAt(ref text, k, ref pattern, p + 1, caseSensitive));
                }
                return best;
            }
            if (t >= textLength)
            {
                return -1;
            }
            if (c == '~' && p + 1 < patternLength)
            {
                p++;
                c = pattern.CharAt(p);
            }
            else if (c == '?')
            {
                p++;
                t++;
                continue;
            }
            char d = text.CharAt(t);
            if (caseSensitive ? c != d : ToUpper(c) != ToUpper(d))
            {
                return -1;
            }
            p++;
            t++;
        }
        return t;
    }

    /// <summary>
    /// Orders two texts the way the locale sorts them, ignoring case.
    /// </summary>
    internal int Compare(ref CharBuffer first, ref CharBuffer second)
    {
        return Math.Sign(culture.CompareInfo.Compare(first.ToString(), second.ToString(), CompareOptions.IgnoreCase));
    }

    internal int CompareCaseSensitive(ref CharBuffer first, ref CharBuffer second)
    {
        return Math.Sign(culture.CompareInfo.Compare(first.ToString(), second.ToString(), CompareOptions.None));
    }

    /// <summary>
    /// Compares count characters of two arrays from the given starts, ignoring case.
    /// </summary>
    internal int Compare(char[] first, int firstStart, int firstCount, char[] second, int secondStart, int secondCount)
    {
        return Math.Sign(culture.CompareInfo.Compare(new string(first, firstStart, firstCount), new string(second, secondStart, secondCount), CompareOptions.IgnoreCase));
    }

    /// <summary>
    /// Equality ignoring case of key and a stored string of one byte per character.
    /// </summary>
    internal bool EqualsCompact(ref CharBuffer key, byte[] data, int offset)
    {
        int length = key.Length();
        for (int i = 0; i < length; i++)
        {
            if (ToUpper(key.CharAt(i)) != ToUpper((char)data[offset + i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Equality ignoring case of key and a stored string of two bytes per character.
    /// </summary>
    internal bool EqualsWide(ref CharBuffer key, byte[] data, int offset)
    {
        int length = key.Length();
        for (int i = 0; i < length; i++)
        {
            char c = (char)(data[offset + i * 2] | data[offset + i * 2 + 1] << 8);
            if (ToUpper(key.CharAt(i)) != ToUpper(c))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Sets Wildcards in mode when pattern holds '*', '?' or '~'.
    /// </summary>
    internal static void AnalyzePattern(ref CharBuffer pattern, ref CompareMode mode)
    {
        int length = pattern.Length();
        for (int i = 0; i < length; i++)
        {
            char c = pattern.CharAt(i);
            if (c == '*' || c == '?' || c == '~')
            {
                mode |= CompareMode.Wildcards;
                return;
            }
        }
    }

    /// <summary>
    /// True when the pattern is matched by plain equality.
    /// </summary>
    internal static bool IsPlainPattern(CompareMode mode)
    {
        return (mode & CompareMode.Wildcards) == 0;
    }

    /// <summary>
    /// True when text matches pattern ignoring case, with wildcards when mode has them.
    /// </summary>
    internal bool Matches(ref CharBuffer pattern, ref CharBuffer text, CompareMode mode)
    {
        if (IsPlainPattern(mode))
        {
            return TextEquals(ref pattern, ref text);
        }
        int length = text.Length();
        char[] chars = new char[length];
        for (int i = 0; i < length; i++)
        {
            chars[i] = text.CharAt(i);
        }
        return MatchWildcards(pattern.GetStorage(), 1, pattern.Length() + 1, chars, 0, length);
    }

    /// <summary>
    /// True when the stored string value of table matches pattern.
    /// </summary>
    internal bool Matches(SharedStringTable table, ref CharBuffer pattern, ref Worksheet2.RefBounds value, CompareMode mode)
    {
        return Matches(pattern.GetStorage(), 1, pattern.Length() + 1, table.GetByteTable(), value.DataOffset, 0, value.GetLength(), mode, value.IsCompact);
    }

    /// <summary>
    /// True when count characters from start of a string stored from offset in data, one byte
    /// or two bytes a character, match the pattern characters from patternStart up to
    /// patternEnd.
    /// </summary>
    internal bool Matches(char[] pattern, int patternStart, int patternEnd, byte[] data, int offset, int start, int count, CompareMode mode, bool compact)
    {
        char[] chars = new char[count];
        for (int i = 0; i < count; i++)
        {
            int index = start + i;
            chars[i] = compact ? (char)data[offset + index] : (char)(data[offset + index * 2] | data[offset + index * 2 + 1] << 8);
        }
        if (IsPlainPattern(mode))
        {
            if (patternEnd - patternStart != count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (ToUpper(pattern[patternStart + i]) != ToUpper(chars[i]))
                {
                    return false;
                }
            }
            return true;
        }
        return MatchWildcards(pattern, patternStart, patternEnd, chars, 0, count);
    }

    /// <summary>
    /// Whole-text match: '*' stands for any run of characters, '?' for one character, and '~'
    /// makes the next character literal.
    /// </summary>
    private bool MatchWildcards(char[] pattern, int p, int patternEnd, char[] text, int t, int textEnd)
    {
        int starPattern = -1;
        int starText = -1;
        while (t < textEnd)
        {
            if (p < patternEnd)
            {
                char c = pattern[p];
                if (c == '*')
                {
                    starPattern = ++p;
                    starText = t;
                    continue;
                }
                if (c == '?')
                {
                    p++;
                    t++;
                    continue;
                }
                int next = p + 1;
                if (c == '~' && next < patternEnd)
                {
                    c = pattern[next];
                    next++;
                }
                if (ToUpper(c) == ToUpper(text[t]))
                {
                    p = next;
                    t++;
                    continue;
                }
            }
            if (starPattern < 0)
            {
                return false;
            }
            p = starPattern;
            t = ++starText;
        }
        while (p < patternEnd && pattern[p] == '*')
        {
            p++;
        }
        return p == patternEnd;
    }

    [Flags]
    internal enum CompareMode
    {
        /// <summary>
        /// Set by the criteria of CalcEngine for an equality test that has an operand or does
        /// not match blanks; the comparisons here do not read it.
        /// </summary>
        flag_0 = 1,
        /// <summary>
        /// The pattern is matched with wildcards.
        /// </summary>
        Wildcards = 2
    }
}
