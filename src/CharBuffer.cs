using System;
using System.Globalization;
using System.Xml;

/// <summary>
/// A growable text buffer over one char array. Element 0 of the array holds the length and the
/// text follows from element 1, so the array can be handed to readers and writers with offset 1.
/// Copies of the struct share the array until one of them has to grow it.
/// </summary>
internal struct CharBuffer
{
    /// <summary>
    /// The shared empty buffer. It has no room, so the first write to a copy of it allocates.
    /// </summary>
    internal static CharBuffer Empty = new CharBuffer(0);

    private char[] chars;

    internal CharBuffer(int capacity)
    {
        chars = new char[capacity + 1];
    }

    internal CharBuffer(string text)
    {
        chars = new char[text.Length + 1];
        text.CopyTo(0, chars, 1, text.Length);
        chars[0] = (char)text.Length;
    }

    internal CharBuffer(ref CharBuffer source)
        : this(ref source, source.Length())
    {
    }

    /// <summary>
    /// A copy of the first count characters of source.
    /// </summary>
    internal CharBuffer(ref CharBuffer source, int count)
    {
        chars = new char[count + 1];
        Array.Copy(source.chars, 1, chars, 1, count);
        chars[0] = (char)count;
    }

    /// <summary>
    /// A new array with room for capacity characters and a length of 0.
    /// </summary>
    internal static char[] NewStorage(int capacity)
    {
        return new char[capacity + 1];
    }

    /// <summary>
    /// The raw array: element 0 is the length, the text starts at element 1.
    /// </summary>
    internal char[] GetStorage()
    {
        return chars;
    }

    internal void SetStorage(char[] storage)
    {
        chars = storage;
    }

    internal bool HasValue()
    {
        return chars != null;
    }

    internal int Length()
    {
        return chars[0];
    }

    internal bool IsEmpty()
    {
        return chars[0] == 0;
    }

    internal int Capacity()
    {
        return chars.Length - 1;
    }

    /// <summary>
    /// Sets the length, growing the array when it is too small. Characters exposed by a longer
    /// length keep whatever the array holds.
    /// </summary>
    internal void SetLength(int length)
    {
        if (length > chars.Length - 1)
        {
            Resize(length);
        }
        chars[0] = (char)length;
    }

    internal void Clear()
    {
        chars[0] = '\0';
    }

    internal void EnsureCapacity(int capacity)
    {
        if (capacity > chars.Length - 1)
        {
            Resize(capacity);
        }
    }

    /// <summary>
    /// Moves the text to a new array with room for capacity characters.
    /// </summary>
    internal void Resize(int capacity)
    {
        char[] array = new char[capacity + 1];
        if (chars != null)
        {
            Array.Copy(chars, array, Math.Min(chars.Length, array.Length));
        }
        chars = array;
    }

    /// <summary>
    /// Makes room for extra more characters, growing by at least half the current size.
    /// </summary>
    private void Reserve(int extra)
    {
        int required = chars[0] + extra;
        if (required > chars.Length - 1)
        {
            Resize(Math.Max(required, (chars.Length - 1) * 3 / 2 + 1));
        }
    }

    internal char CharAt(int index)
    {
        return chars[index + 1];
    }

    internal void SetCharAt(int index, char value)
    {
        chars[index + 1] = value;
    }

    /// <summary>
    /// Makes the text the single character value.
    /// </summary>
    internal void SetChar(char value)
    {
        EnsureCapacity(1);
        chars[1] = value;
        chars[0] = (char)1;
    }

    internal void SetText(string text)
    {
        chars[0] = '\0';
        Append(text);
    }

    internal void Assign(ref CharBuffer source)
    {
        Assign(ref source, 0, source.Length());
    }

    internal void Assign(ref CharBuffer source, int start, int count)
    {
        EnsureCapacity(count);
        Array.Copy(source.chars, start + 1, chars, 1, count);
        chars[0] = (char)count;
    }

    /// <summary>
    /// Copies count characters from start into a new buffer of their own.
    /// </summary>
    internal void Slice(out CharBuffer slice, int start, int count)
    {
        slice = new CharBuffer(count);
        Array.Copy(chars, start + 1, slice.chars, 1, count);
        slice.chars[0] = (char)count;
    }

    internal void Append(char value)
    {
        Reserve(1);
        int length = chars[0] + 1;
        chars[length] = value;
        chars[0] = (char)length;
    }

    /// <summary>
    /// Same as Append(char), under the name the licence check in WorkbookContext calls.
    /// </summary>
    internal void method_18(char value)
    {
        Append(value);
    }

    /// <summary>
    /// Same as Append(string), under the name the licence check in WorkbookContext calls.
    /// </summary>
    internal void method_35(string text)
    {
        Append(text);
    }

    internal void Append(char value, int count)
    {
        if (count <= 0)
        {
            return;
        }
        Reserve(count);
        int length = chars[0];
        for (int i = 1; i <= count; i++)
        {
            chars[length + i] = value;
        }
        chars[0] = (char)(length + count);
    }

    internal void Append(string text)
    {
        Append(text, 0, text.Length);
    }

    internal void Append(string text, int start, int count)
    {
        Reserve(count);
        int length = chars[0];
        text.CopyTo(start, chars, length + 1, count);
        chars[0] = (char)(length + count);
    }

    internal void Append(ref CharBuffer source)
    {
        Append(ref source, 0, source.Length());
    }

    /// <summary>
    /// Appends count characters of source from start. Source may be this buffer.
    /// </summary>
    internal void Append(ref CharBuffer source, int start, int count)
    {
        Reserve(count);
        int length = chars[0];
        Array.Copy(source.chars, start + 1, chars, length + 1, count);
        chars[0] = (char)(length + count);
    }

    /// <summary>
    /// Appends source as a formula string literal: in double quotes, with inner quotes doubled.
    /// </summary>
    internal void AppendQuoted(ref CharBuffer source)
    {
        int start = Length();
        Append(ref source);
        Quote(start, Length() - start, '"');
    }

    /// <summary>
    /// True when the text starts with "_xlfn.", the prefix that marks newer function names in
    /// stored formulas.
    /// </summary>
    internal bool HasXlfnPrefix()
    {
        return Length() >= 6 && chars[1] == '_' && chars[2] == 'x' && chars[3] == 'l' && chars[4] == 'f' && chars[5] == 'n' && chars[6] == '.';
    }

    /// <summary>
    /// Appends source without its "_xlfn." prefix, if it has one.
    /// </summary>
    internal void AppendWithoutXlfnPrefix(ref CharBuffer source)
    {
        int start = source.HasXlfnPrefix() ? 6 : 0;
        Append(ref source, start, source.Length() - start);
    }

    internal void AppendInt(int value)
    {
        AppendLong(value);
    }

    internal void AppendLong(long value)
    {
        if (value < 0L)
        {
            Append('-');
            // The digits are taken from the negative value so that long.MinValue needs no
            // special case.
            AppendDigits((ulong)(-(value + 1L)) + 1UL);
        }
        else
        {
            AppendDigits((ulong)value);
        }
    }

    private void AppendDigits(ulong value)
    {
        int count = 1;
        for (ulong rest = value / 10UL; rest != 0UL; rest /= 10UL)
        {
            count++;
        }
        Reserve(count);
        int length = chars[0];
        for (int i = length + count; i > length; i--)
        {
            chars[i] = (char)('0' + (int)(value % 10UL));
            value /= 10UL;
        }
        chars[0] = (char)(length + count);
    }

    /// <summary>
    /// Appends the digits of a whole number held in a double. Numbers too large for a long are
    /// written digit by digit from their exact value.
    /// </summary>
    internal void AppendWhole(double value)
    {
        if (value < 0.0)
        {
            Append('-');
            value = -value;
        }
        if (value < 9.2233720368547758E+18)
        {
            AppendDigits((ulong)value);
            return;
        }
        Append(value.ToString("F0", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Appends value in upper-case hexadecimal without leading zeros.
    /// </summary>
    internal void AppendHex(int value)
    {
        Append(value.ToString("X", CultureInfo.InvariantCulture));
    }

    internal void AppendNumber(double value, CalculationSettings settings)
    {
        AppendNumber(value, 15, settings);
    }

    /// <summary>
    /// Appends value rounded to digits significant digits, without trailing zeros. Values whose
    /// decimal form would need more than digits places are written in scientific form, for
    /// example 1E+20 or 1.5E-12. The decimal separator comes from settings.
    /// </summary>
    internal void AppendNumber(double value, int digits, CalculationSettings settings)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            Append(value.ToString(CultureInfo.InvariantCulture));
            return;
        }
        if (value == 0.0)
        {
            Append('0');
            return;
        }
        if (value < 0.0)
        {
            Append('-');
            value = -value;
        }
        string mantissa;
        int exponent;
        GetSignificantDigits(value, digits, out mantissa, out exponent);
        if (exponent >= digits || (exponent < 0 && mantissa.Length - exponent - 1 > digits))
        {
            AppendScientific(mantissa, exponent, settings.DecimalSeparator());
        }
        else
        {
            AppendDecimal(mantissa, exponent, settings.DecimalSeparator());
        }
    }

    /// <summary>
    /// Appends value in the General number format for a cell that shows at most width digits.
    /// Whole numbers of up to width + 1 digits are written in full; other values are rounded to
    /// width digits in decimal form, or to width - 4 significant digits in scientific form when
    /// the decimal form would show fewer significant digits or cannot fit.
    /// </summary>
    internal void AppendGeneral(double value, int width, CalculationSettings settings)
    {
        char separator = settings.DecimalSeparator();
        if (value == 0.0 || double.IsNaN(value) || double.IsInfinity(value))
        {
            Append(value == 0.0 ? "0" : value.ToString(CultureInfo.InvariantCulture));
            return;
        }
        if (value < 0.0)
        {
            Append('-');
            value = -value;
        }
        string mantissa;
        int exponent;
        GetSignificantDigits(value, 15, out mantissa, out exponent);
        if (exponent >= 0)
        {
            if (exponent <= width && (exponent >= mantissa.Length - 1 || exponent < width - 1))
            {
                // The integer part fits; the fraction gets the digits that are left.
                int places = Math.Max(width - (exponent + 1), 0);
                if (exponent >= mantissa.Length - 1)
                {
                    places = 0;
                }
                GetSignificantDigits(value, exponent + 1 + places, out mantissa, out exponent);
                if (exponent <= width)
                {
                    AppendDecimal(mantissa, exponent, separator);
                    return;
                }
            }
        }
        else
        {
            // A leading "0" and -exponent - 1 zeros come before the first significant digit.
            int significant = width - (-exponent);
            int wanted = Math.Min(mantissa.Length, Math.Max(width - 4, 1));
            if (significant >= wanted)
            {
                GetSignificantDigits(value, significant, out mantissa, out exponent);
                AppendDecimal(mantissa, exponent, separator);
                return;
            }
        }
        GetSignificantDigits(value, Math.Max(width - 4, 1), out mantissa, out exponent);
        AppendScientific(mantissa, exponent, separator);
    }

    /// <summary>
    /// Splits a positive value into its significant digits, rounded to count digits and with
    /// trailing zeros removed, and the power of ten of the first digit.
    /// </summary>
    private static void GetSignificantDigits(double value, int count, out string mantissa, out int exponent)
    {
        count = Math.Max(1, Math.Min(count, 17));
        string text = value.ToString("E" + (count - 1).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        int e = text.IndexOf('E');
        exponent = int.Parse(text.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        mantissa = text.Substring(0, e).Replace(".", "").TrimEnd('0');
        if (mantissa.Length == 0)
        {
            mantissa = "0";
        }
    }

    private void AppendDecimal(string mantissa, int exponent, char separator)
    {
        if (exponent < 0)
        {
            Append('0');
            Append(separator);
            Append('0', -exponent - 1);
            Append(mantissa);
        }
        else if (exponent + 1 >= mantissa.Length)
        {
            Append(mantissa);
            Append('0', exponent + 1 - mantissa.Length);
        }
        else
        {
            Append(mantissa, 0, exponent + 1);
            Append(separator);
            Append(mantissa, exponent + 1, mantissa.Length - exponent - 1);
        }
    }

    private void AppendScientific(string mantissa, int exponent, char separator)
    {
        Append(mantissa[0]);
        if (mantissa.Length > 1)
        {
            Append(separator);
            Append(mantissa, 1, mantissa.Length - 1);
        }
        Append('E');
        Append(exponent < 0 ? '-' : '+');
        exponent = Math.Abs(exponent);
        if (exponent < 10)
        {
            Append('0');
        }
        AppendInt(exponent);
    }

    /// <summary>
    /// Appends value in the invariant round-trip form used inside XML.
    /// </summary>
    internal void AppendXmlDouble(double value)
    {
        Append(value.ToString("R", CultureInfo.InvariantCulture));
    }

    internal void Insert(int index, char value)
    {
        Insert(index, value, 1);
    }

    internal void Insert(int index, char value, int count)
    {
        if (count <= 0)
        {
            return;
        }
        Reserve(count);
        int length = chars[0];
        Array.Copy(chars, index + 1, chars, index + 1 + count, length - index);
        for (int i = 1; i <= count; i++)
        {
            chars[index + i] = value;
        }
        chars[0] = (char)(length + count);
    }

    internal void RemoveAt(int index)
    {
        Remove(index, 1);
    }

    internal void Remove(int start, int count)
    {
        int length = chars[0];
        Array.Copy(chars, start + count + 1, chars, start + 1, length - start - count);
        chars[0] = (char)(length - count);
    }

    /// <summary>
    /// Keeps the first count characters.
    /// </summary>
    internal void KeepLeft(int count)
    {
        chars[0] = (char)count;
    }

    /// <summary>
    /// Keeps the last count characters.
    /// </summary>
    internal void KeepRight(int count)
    {
        Remove(0, chars[0] - count);
    }

    /// <summary>
    /// Replaces count characters from start with the text of value.
    /// </summary>
    internal void Replace(int start, int count, ref CharBuffer value)
    {
        int length = chars[0];
        int inserted = value.Length();
        int newLength = length - count + inserted;
        // The inserted text is copied first in case value shares this array.
        char[] text = new char[inserted];
        Array.Copy(value.chars, 1, text, 0, inserted);
        EnsureCapacity(newLength);
        Array.Copy(chars, start + count + 1, chars, start + inserted + 1, length - start - count);
        Array.Copy(text, 0, chars, start + 1, inserted);
        chars[0] = (char)newLength;
    }

    internal void Replace(char oldChar, char newChar)
    {
        int length = chars[0];
        for (int i = 1; i <= length; i++)
        {
            if (chars[i] == oldChar)
            {
                chars[i] = newChar;
            }
        }
    }

    internal int IndexOf(char value, int start)
    {
        int length = chars[0];
        for (int i = start; i < length; i++)
        {
            if (chars[i + 1] == value)
            {
                return i;
            }
        }
        return -1;
    }

    internal int IndexOf(ref CharBuffer value, int start)
    {
        int count = value.Length();
        int last = chars[0] - count;
        for (int i = start; i <= last; i++)
        {
            int j = 0;
            while (j < count && chars[i + j + 1] == value.chars[j + 1])
            {
                j++;
            }
            if (j == count)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Puts the whole text in quote characters, doubling any quote inside it.
    /// </summary>
    internal void Quote(char quote)
    {
        Quote(0, Length(), quote);
    }

    /// <summary>
    /// Puts count characters from start in quote characters, doubling any quote among them.
    /// </summary>
    internal void Quote(int start, int count, char quote)
    {
        int end = start + count;
        for (int i = end - 1; i >= start; i--)
        {
            if (chars[i + 1] == quote)
            {
                Insert(i, quote);
                end++;
            }
        }
        Insert(end, quote);
        Insert(start, quote);
    }

    /// <summary>
    /// Removes trailing spaces.
    /// </summary>
    internal void TrimEnd()
    {
        int length = chars[0];
        while (length > 0 && chars[length] == ' ')
        {
            length--;
        }
        chars[0] = (char)length;
    }

    /// <summary>
    /// Removes leading and trailing spaces.
    /// </summary>
    internal void Trim()
    {
        TrimEnd();
        int length = chars[0];
        int start = 0;
        while (start < length && chars[start + 1] == ' ')
        {
            start++;
        }
        if (start != 0)
        {
            Remove(0, start);
        }
    }

    /// <summary>
    /// Removes the non-printing characters 0 to 31.
    /// </summary>
    internal void Clean()
    {
        int length = chars[0];
        int kept = 0;
        for (int i = 1; i <= length; i++)
        {
            if (chars[i] >= ' ')
            {
                chars[++kept] = chars[i];
            }
        }
        chars[0] = (char)kept;
    }

    internal void ToUpper(CalculationSettings settings)
    {
        int length = chars[0];
        for (int i = 1; i <= length; i++)
        {
            chars[i] = settings.ToUpper(chars[i]);
        }
    }

    /// <summary>
    /// True when count characters from start all fit in one byte, so BIFF can store them
    /// compressed.
    /// </summary>
    internal bool IsCompressible(int start, int count)
    {
        for (int i = start + 1; i <= start + count; i++)
        {
            if (chars[i] > '\u00ff')
            {
                return false;
            }
        }
        return true;
    }

    internal bool IsCompressible()
    {
        return IsCompressible(0, Length());
    }

    /// <summary>
    /// Replaces the text with count UTF-16LE characters read from data at offset.
    /// </summary>
    internal void SetUtf16(byte[] data, int offset, int count)
    {
        chars[0] = '\0';
        AppendUtf16(data, offset, count);
    }

    internal void AppendUtf16(byte[] data, int offset, int count)
    {
        Reserve(count);
        int length = chars[0];
        for (int i = 1; i <= count; i++)
        {
            chars[length + i] = (char)(data[offset] | data[offset + 1] << 8);
            offset += 2;
        }
        chars[0] = (char)(length + count);
    }

    /// <summary>
    /// Replaces the text with count compressed characters (one byte each, high byte zero) read
    /// from data at offset.
    /// </summary>
    internal void SetCompressed(byte[] data, int offset, int count)
    {
        chars[0] = '\0';
        AppendCompressed(data, offset, count);
    }

    internal void AppendCompressed(byte[] data, int offset, int count)
    {
        Reserve(count);
        int length = chars[0];
        for (int i = 1; i <= count; i++)
        {
            chars[length + i] = (char)data[offset++];
        }
        chars[0] = (char)(length + count);
    }

    internal bool Equals(ref CharBuffer other)
    {
        int length = chars[0];
        if (other.chars[0] != length)
        {
            return false;
        }
        for (int i = 1; i <= length; i++)
        {
            if (chars[i] != other.chars[i])
            {
                return false;
            }
        }
        return true;
    }

    internal bool Equals(string text)
    {
        int length = chars[0];
        if (text.Length != length)
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            if (chars[i + 1] != text[i])
            {
                return false;
            }
        }
        return true;
    }

    internal static bool AreEqual(CharBuffer first, CharBuffer second)
    {
        return first.Equals(ref second);
    }

    /// <summary>
    /// Ordinal comparison: negative, zero or positive as this text sorts before, with or after
    /// other.
    /// </summary>
    internal int CompareTo(ref CharBuffer other)
    {
        int length = chars[0];
        int otherLength = other.chars[0];
        int count = Math.Min(length, otherLength);
        for (int i = 1; i <= count; i++)
        {
            if (chars[i] != other.chars[i])
            {
                return chars[i] < other.chars[i] ? -1 : 1;
            }
        }
        return length == otherLength ? 0 : (length < otherLength ? -1 : 1);
    }

    /// <summary>
    /// Compares two texts ignoring case, with characters folded by settings.
    /// </summary>
    internal static int Compare(ref CharBuffer first, ref CharBuffer second, CalculationSettings settings)
    {
        int length = first.chars[0];
        int otherLength = second.chars[0];
        int count = Math.Min(length, otherLength);
        for (int i = 1; i <= count; i++)
        {
            char a = settings.ToUpper(first.chars[i]);
            char b = settings.ToUpper(second.chars[i]);
            if (a != b)
            {
                return a < b ? -1 : 1;
            }
        }
        return length == otherLength ? 0 : (length < otherLength ? -1 : 1);
    }

    /// <summary>
    /// Case-insensitive hash of the text, the one name tables are keyed by.
    /// </summary>
    internal int GetHash()
    {
        return Hashing.HashCharRangeInvariant(chars, 1, chars[0]);
    }

    internal int GetHash(int start, int count)
    {
        return Hashing.HashCharRangeInvariant(chars, start + 1, count);
    }

    /// <summary>
    /// Hash of the exact characters; it equals the hash of the same text in the string tables.
    /// </summary>
    public override int GetHashCode()
    {
        return Hashing.HashCharRange(chars, 1, chars[0]);
    }

    public override string ToString()
    {
        return new string(chars, 1, chars[0]);
    }

    internal string ToString(int start)
    {
        return new string(chars, start + 1, chars[0] - start);
    }

    internal string ToString(int start, int count)
    {
        return new string(chars, start + 1, count);
    }

    /// <summary>
    /// Feeds one character of an entry to the two checks made while it is typed or read: a line
    /// feed asks for wrapped text, a digit asks for number and date parsing.
    /// </summary>
    internal static void ScanEntryChar(char value, ref bool hasLineFeed, ref bool hasDigit)
    {
        if (value == '\n')
        {
            hasLineFeed = true;
        }
        else if (value >= '0' && value <= '9')
        {
            hasDigit = true;
        }
    }

    /// <summary>
    /// Sets the text of an entry and runs ScanEntryChar over each of its characters.
    /// </summary>
    internal void SetEntryText(string text, ref bool hasLineFeed, ref bool hasDigit)
    {
        SetText(text);
        for (int i = 0; i < text.Length; i++)
        {
            ScanEntryChar(text[i], ref hasLineFeed, ref hasDigit);
        }
    }

    // XML text: characters that XML cannot carry are written as _xHHHH_, and an underscore that
    // would start such a sequence is itself written as _x005F_.

    private static bool IsXmlChar(char c)
    {
        return c >= ' ' ? c < '\ufffe' : (c == '\t' || c == '\n' || c == '\r');
    }

    private static bool IsHexDigit(char c)
    {
        return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
    }

    /// <summary>
    /// True when an escape sequence _xHHHH_ starts at index of the count characters in text.
    /// </summary>
    private static bool IsEscapeAt(char[] text, int index, int end)
    {
        return index + 7 <= end && text[index] == '_' && text[index + 1] == 'x' && IsHexDigit(text[index + 2]) && IsHexDigit(text[index + 3]) && IsHexDigit(text[index + 4]) && IsHexDigit(text[index + 5]) && text[index + 6] == '_';
    }

    private static char DecodeEscapeAt(char[] text, int index)
    {
        return (char)int.Parse(new string(text, index + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
    }

    private static bool NeedsEscape(char[] text, int index, int end)
    {
        return !IsXmlChar(text[index]) || IsEscapeAt(text, index, end);
    }

    internal static string Escape(string text)
    {
        char[] array = text.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            if (NeedsEscape(array, i, array.Length))
            {
                CharBuffer buffer = new CharBuffer(text.Length + 7);
                buffer.AppendEscaped(array, 0, array.Length);
                return buffer.ToString();
            }
        }
        return text;
    }

    private void AppendEscaped(char[] text, int start, int end)
    {
        for (int i = start; i < end; i++)
        {
            if (NeedsEscape(text, i, end))
            {
                Append("_x");
                Append(((int)text[i]).ToString("X4", CultureInfo.InvariantCulture));
                Append('_');
            }
            else
            {
                Append(text[i]);
            }
        }
    }

    internal static string Unescape(string text)
    {
        if (text.IndexOf("_x", StringComparison.Ordinal) < 0)
        {
            return text;
        }
        CharBuffer buffer = new CharBuffer(text.Length);
        buffer.AppendUnescaped(text, 0, text.Length);
        return buffer.ToString();
    }

    /// <summary>
    /// Decodes the escape sequences of the text in place.
    /// </summary>
    internal void Unescape()
    {
        int length = chars[0];
        int kept = 0;
        for (int i = 1; i <= length; i++)
        {
            if (IsEscapeAt(chars, i, length + 1))
            {
                chars[++kept] = DecodeEscapeAt(chars, i);
                i += 6;
            }
            else
            {
                chars[++kept] = chars[i];
            }
        }
        chars[0] = (char)kept;
    }

    internal void AppendUnescaped(string text)
    {
        AppendUnescaped(text, 0, text.Length);
    }

    internal void AppendUnescaped(string text, int start, int count)
    {
        int length = Length();
        Append(text, start, count);
        int end = Length() + 1;
        int kept = length;
        for (int i = length + 1; i < end; i++)
        {
            if (IsEscapeAt(chars, i, end))
            {
                chars[++kept] = DecodeEscapeAt(chars, i);
                i += 6;
            }
            else
            {
                chars[++kept] = chars[i];
            }
        }
        chars[0] = (char)kept;
    }

    internal void WriteTo(XmlWriter writer)
    {
        WriteTo(writer, 0, Length());
    }

    /// <summary>
    /// Writes count characters from start as XML text, escaping what XML cannot carry.
    /// </summary>
    internal void WriteTo(XmlWriter writer, int start, int count)
    {
        int end = start + count + 1;
        int i = start + 1;
        while (i < end)
        {
            int run = i;
            while (run < end && !NeedsEscape(chars, run, end))
            {
                run++;
            }
            if (run > i)
            {
                writer.WriteChars(chars, i, run - i);
            }
            if (run < end)
            {
                writer.WriteString("_x" + ((int)chars[run]).ToString("X4", CultureInfo.InvariantCulture) + "_");
                run++;
            }
            i = run;
        }
    }

    /// <summary>
    /// Appends the text to builder.
    /// </summary>
    internal void method_67(System.Text.StringBuilder builder)
    {
        builder.Append(chars, 1, chars[0]);
    }

    // The members below are the names callers use for members above.

    internal char method_0(int index)
    {
        return CharAt(index);
    }

    internal void method_1(int index, char value)
    {
        SetCharAt(index, value);
    }

    internal char[] method_9()
    {
        return GetStorage();
    }

    internal bool method_12()
    {
        return IsCompressible();
    }

    internal bool method_13()
    {
        return IsEmpty();
    }

    internal int method_15()
    {
        return Length();
    }

    internal int GetLength()
    {
        return Length();
    }

    internal void method_16(int length)
    {
        SetLength(length);
    }

    internal void method_21(double value, CalculationSettings settings)
    {
        AppendNumber(value, settings);
    }

    internal void method_31(ref CharBuffer source)
    {
        Append(ref source);
    }

    internal void method_34(ref CharBuffer source, int start, int count)
    {
        Append(ref source, start, count);
    }

    internal void AppendRange(ref CharBuffer source, int start, int count)
    {
        Append(ref source, start, count);
    }

    internal void method_53(ref CharBuffer source)
    {
        Assign(ref source);
    }

    internal void CopyFrom(ref CharBuffer source)
    {
        Assign(ref source);
    }

    internal void SetValue(CharBuffer source)
    {
        Assign(ref source);
    }

    internal void method_54(ref CharBuffer source, int start, int count)
    {
        Assign(ref source, start, count);
    }

    internal void AssignRange(ref CharBuffer source, int start, int count)
    {
        Assign(ref source, start, count);
    }

    internal void method_56(string text)
    {
        SetText(text);
    }

    internal void AssignText(string text)
    {
        SetText(text);
    }

    internal void SetString(string text)
    {
        SetText(text);
    }

    internal bool method_74(string text)
    {
        return Equals(text);
    }

    internal bool method_76(string text)
    {
        return Equals(text);
    }

    internal bool ContentEquals(ref CharBuffer other)
    {
        return Equals(ref other);
    }

    internal void method_88(int index, char value)
    {
        Insert(index, value);
    }

    internal void InsertRepeated(int index, char value, int count)
    {
        Insert(index, value, count);
    }

    internal string SubstringAt(int start, int count)
    {
        return ToString(start, count);
    }

    /// <summary>
    /// One formatting run of rich text: the font that applies from a character position on.
    /// </summary>
    internal struct TextRun
    {
        private int position;

        private CellFormat font;

        internal TextRun(int position, CellFormat font)
        {
            this.position = position;
            this.font = font;
        }

        internal CellFormat Font()
        {
            return font;
        }

        internal void SetFont(CellFormat value)
        {
            font = value;
        }

        internal int Position()
        {
            return position;
        }

        internal void SetPosition(int value)
        {
            position = value;
        }

        internal void Set(int position, CellFormat font)
        {
            this.position = position;
            this.font = font;
        }

        internal bool Equals(ref TextRun other)
        {
            return position == other.position && font == other.font;
        }

        /// <summary>
        /// Operations on arrays of runs.
        /// </summary>
        internal static class DependentHasher
        {
            internal static int Hash(TextRun[] runs)
            {
                int hash = runs.Length;
                for (int i = 0; i < runs.Length; i++)
                {
                    hash = Hashing.Mix3(hash, runs[i].position, runs[i].font != null ? runs[i].font.GetHashCode() : 0);
                }
                return hash;
            }

            internal static bool AreEqual(TextRun[] first, TextRun[] second)
            {
                if (first == second)
                {
                    return true;
                }
                if (first == null || second == null || first.Length != second.Length)
                {
                    return false;
                }
                for (int i = 0; i < first.Length; i++)
                {
                    if (!first[i].Equals(ref second[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns runs with a run for font at position added to its end; a null array
            /// yields a new one.
            /// </summary>
            internal static TextRun[] Append(TextRun[] runs, int position, CellFormat font)
            {
                int count = runs == null ? 0 : runs.Length;
                TextRun[] result = new TextRun[count + 1];
                if (count != 0)
                {
                    Array.Copy(runs, result, count);
                }
                result[count] = new TextRun(position, font);
                return result;
            }
        }
    }

    /// <summary>
    /// A spare text buffer that a workbook set keeps at a fixed size.
    /// </summary>
    internal struct BufferMark
    {
        private CharBuffer text;

        internal void EnsureCapacity(int capacity)
        {
            if (!text.HasValue())
            {
                text = new CharBuffer(capacity);
            }
            else
            {
                text.EnsureCapacity(capacity);
            }
        }
    }
}
