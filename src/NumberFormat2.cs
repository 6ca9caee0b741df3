/*
 * Parses spreadsheet number-format codes into up to four sections of compact tokens. It picks the
 * section for a value by its conditions or sign, and renders numbers, dates, times, text, booleans
 * and errors into a RenderState. NumberFormatCache keeps the workbook's formats in an id-indexed
 * array: ids below 164 are built from locale text on first use, and higher ids hold custom codes
 * read from or written to numFmt elements and Format records. FormatSection.ParseSection turns one
 * section of code text into a token stream with inline operands, and RenderNumber, RenderText,
 * WriteSectionFormat, TryWriteSectionText and HasLeadingLiteral all walk that stream, so they must
 * agree on how many operand slots follow each token. Parsing and code-to-text conversion reuse the
 * workbook's scratch and formula buffers, so each call overwrites what those buffers held.
 */
using System;
internal class NumberFormat2 : IRunnable
{
    /// <summary>
    /// Set by NumberFormatCache.GetEntry once a built-in id has been checked against the locale's
    /// built-in text; an entry read from a file under a built-in id stays false until then, which
    /// is how GetEntry and LoadBuiltins find entries still to check.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// Compared by IsSameFormat and copied by CopyFrom; when FormatNumber finds no section for a
    /// number, its result is whether this field is null.
    /// </summary>
    private string formatText;

    /// <summary>
    /// The id this format is stored under in its cache; SetIndex keeps only the low 16 bits, which
    /// stays exact because EnsureCapacity never lets the array pass 4096 slots.
    /// </summary>
    private ushort index;

    /// <summary>
    /// Owning cache, null for formats made with the parameterless constructor, as TryAddFormat
    /// does; FormatToString, FormatDouble, AppendSections and SetInterned all reach the workbook
    /// through it.
    /// </summary>
    private NumberFormatCache cache;

    /// <summary>
    /// Memo set by Intern: the cache entry found equal to this format, so a repeat Intern can skip
    /// the scan; Run clears it.
    /// </summary>
    private NumberFormat2 interned;

    /// <summary>
    /// How many leading sections take numbers; FormatNumber and FormatDouble use it as the bound
    /// when choosing a section, so a trailing text section is never chosen for a number.
    /// </summary>
    private byte numericSectionCount;

    /// <summary>
    /// Number of parsed sections, 0 to 4, including a trailing text section and any General section
    /// that ParseSections appends.
    /// </summary>
    private byte sectionCount;

    /// <summary>
    /// Four-slot array created by ResetSections; only the first sectionCount slots hold parsed
    /// data.
    /// </summary>
    private FormatSection[] sections;

    internal NumberFormat2()
    {
    }

    /// <summary>
    /// Used by the cache for objects that live in a slot; the id goes through SetIndex and so is
    /// truncated to 16 bits.
    /// </summary>
    private NumberFormat2(NumberFormatCache cache, int index)
    {
        this.cache = cache;
        SetIndex(index);
    }

    /// <summary>
    /// Returns object's identity hash, so two formats with equal content still hash differently;
    /// IsSameFormat is the content comparison.
    /// </summary>
    internal int GetIdentityHash()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Runs the deferred work that SetInterned registered; clearing the link makes the next Intern
    /// search the cache again.
    /// </summary>
    void IRunnable.Run()
    {
        interned = null;
    }

    /// <summary>
    /// True when any section carries a bracketed comparison such as [&gt;100].
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasSectionCondition()
    {
        for (int i = 0; i < sectionCount; i++)
        {
            if (sections[i].HasCondition())
            {
                return true;
            }
        }
        return false;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetIndex()
    {
        return index;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void SetIndex(int value)
    {
        index = (ushort)value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsLoaded()
    {
        return loaded;
    }

    /// <summary>
    /// Reads the Decimal flag of the first section, which TryMarkDecimal sets for day, month-name,
    /// year and lowercase e tokens; false when there are no sections.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool StartsWithNumber()
    {
        return sectionCount != 0 && sections[0].HasDecimalFlag();
    }

    /// <summary>
    /// True when the first section has the Decimal flag or the Time flag, the two flags that send
    /// RenderNumber into its date and time branch.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool StartsWithNumberOrLiteral()
    {
        return sectionCount != 0 && (sections[0].HasDecimalFlag() || sections[0].HasTimeFlag());
    }

    /// <summary>
    /// True only for one section whose whole token stream is the General token, as parsed from
    /// "General" or built by SetGeneralSection.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsSingleGeneral()
    {
        return sectionCount == 1 && sections[0].IsGeneralOnly();
    }

    /// <summary>
    /// The Scientific flag is the one a fraction slash sets through TryMarkScientific, so this is
    /// true for a first section like "# ?/?".
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool StartsWithScientific()
    {
        return sectionCount != 0 && sections[0].HasScientificFlag();
    }

    /// <summary>
    /// The Number flag comes from any digit placeholder, percent sign, number decimal point or
    /// currency text.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool StartsWithNumberFlag()
    {
        return sectionCount != 0 && sections[0].HasNumberFlag();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool StartsWithPercent()
    {
        return sectionCount != 0 && sections[0].HasPercentFlag();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool FirstIsText()
    {
        return sections[0].IsTextKind();
    }

    /// <summary>
    /// The Time flag comes from hour, second, AM/PM and bracketed elapsed fields and from a
    /// month-number field read as minutes.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal bool FirstHasTime()
    {
        return sectionCount != 0 && sections[0].HasTimeFlag();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SectionKind FirstKind()
    {
        return sections[0].Kind();
    }

    [System.Diagnostics.Conditional("DEBUG")]
    internal void TraceDump()
    {
    }

    /// <summary>
    /// Resets the state, applies the second section's color to it and returns 1 when that section
    /// carries a color, else 0; Reset also clears the state's text and record lists.
    /// </summary>
    internal int FormatSecondSection(ref RenderState state, Workbook2 book)
    {
        if (sectionCount > 1)
        {
            state.Reset();
            sections[1].ApplyColor(ref state, book);
            if (!state.HasColor())
            {
                return 0;
            }
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Builds a short code describing the first section: 'G' when there are no sections or the
    /// first is General, a fraction or text; the TryWriteSectionText code for date and time
    /// sections; otherwise the letter and decimal count from WriteSectionSign. A '-' follows when a
    /// non-text second section has a color, and "()" follows when the first section holds an
    /// escaped '('. Returns false only when TryWriteSectionText rejects the tokens.
    /// </summary>
    internal bool WriteSectionPrefix(ref CharBuffer output, ref RenderState state, Workbook2 book)
    {
        if (sectionCount == 0)
        {
            output.Append('G');
        }
        else
        {
            FormatSection first = sections[0];
            if (!first.IsLiteralKind() && !first.HasScientificFlag() && !first.IsTextKind())
            {
                if (first.HasDecimalOrTimeFlag())
                {
                    // TryWriteSectionText clears output before writing, so this branch leaves only
                    // its own code in output.
                    if (!first.TryWriteSectionText(ref output))
                    {
                        return false;
                    }
                }
                else
                {
                    first.WriteSectionSign(ref output);
                }
            }
            else
            {
                output.Append('G');
            }
            // Reset clears the state's text and records; ApplyColor is used here only to learn
            // whether the second section has a color.
            state.Reset();
            if (sectionCount > 1)
            {
                sections[1].ApplyColor(ref state, book);
                if (state.HasColor() && !sections[1].IsTextKind())
                {
                    output.Append('-');
                }
            }
            // HasLeadingLiteral finds an escaped '(' anywhere in the first section, not only at
            // its start.
            if (!sections[0].IsTextKind() && sections[0].HasLeadingLiteral())
            {
                output.Append("()");
            }
        }
        return true;
    }

    /// <summary>
    /// Returns 1 under the same escaped '(' test that makes WriteSectionPrefix append "()", else 0.
    /// </summary>
    internal int HasTrailingFill()
    {
        if (sectionCount > 0 && sections[0].HasLeadingLiteral())
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Passes only the Use1904 option, chosen from the workbook's date system, so '_' spacers print
    /// one plain space each and repeat fills print nothing and are not recorded.
    /// </summary>
    internal bool FormatValue(Workbook2 book, FormulaNodes.ResultSink value, ref RenderState state, int maxDigits, bool showZero)
    {
        return FormatNumber(book, value, ref state, book.Date1904 ? RenderOptions.Use1904 : 0, maxDigits, showZero);
    }

    internal bool FormatNumber(Workbook2 book, FormulaNodes.ResultSink value, ref RenderState state, RenderOptions options, int maxDigits, bool showZero)
    {
        WorkbookContext context = book.owningSet;
        // The byte read back by GetSectionIndex receives maxDigits, which General output uses as
        // its digit budget and RenderScaled lowers by one per retry.
        state.SetSectionIndex(maxDigits);
        state.text.SetLength(0);
        // When method_3() reports true, method_56() runs on the value first; the kind tests below
        // are tried in order and the first true one chooses the branch.
        if (value.method_3())
        {
            value.method_56();
        }
        // Sections are tried in order and the first whose EvaluateCondition passes renders the
        // number; allowSign carries from section to section, so an earlier section can hide the
        // minus sign in a later one. Example "0;(0)" with -5: section 0 clears allowSign and fails
        // its >= 0 test, section 1 is last and matches with showSign false, so the text is "(5)".
        if (value.method_5())
        {
            int section = 0;
            bool allowSign = true;
            for (; section != numericSectionCount; section++)
            {
                bool showSign;
                if (sections[section].EvaluateCondition(ref value.NumericValue, section, numericSectionCount, out showSign, ref allowSign))
                {
                    return sections[section].RenderNumber(book, value.method_14(), ref state, options, showSign, section, showZero);
                }
            }
            // Reached only when no numeric section matched; with no numeric section but some
            // section, such as a lone "@", the number is written in General form with the digit
            // budget and marked scaled so RenderScaled may retry it.
            if (section == 0 && sectionCount != 0)
            {
                state.text.AppendGeneral(value.NumericValue, state.GetSectionIndex(), context.method_79());
                state.SetScaled(true);
                return true;
            }
            // For an empty format or an unmatched condition the text stays empty and the result
            // depends only on formatText.
            return formatText == null;
        }
        // Text goes through the last section when that section is a text section, or when there is
        // a fourth section that is empty or General; otherwise it is copied unchanged. Example:
        // ";;;" has an empty fourth section with no tokens, so text renders as nothing.
        if (value.method_9())
        {
            if ((sectionCount != 0 && sections[sectionCount - 1].IsTextKind()) || (sectionCount == 4 && (sections[3].IsEmptyKind() || sections[3].IsLiteralKind())))
            {
                sections[sectionCount - 1].RenderText(book, ref value.struct98_0, ref state, options);
            }
            else
            {
                state.text.Assign(ref value.struct98_0);
            }
        }
        else if (value.method_6())
        {
            if ((sectionCount != 0 && sections[sectionCount - 1].IsTextKind()) || (sectionCount == 4 && (sections[3].IsEmptyKind() || sections[3].IsLiteralKind())))
            {
                state.digits.SetText(context.method_79().BooleanText(value.method_12()));
                sections[sectionCount - 1].RenderText(book, ref state.digits, ref state, options);
            }
            else
            {
                state.text.SetText(context.method_79().BooleanText(value.method_12()));
            }
        }
        else if (value.method_4())
        {
            state.text.SetText(context.method_79().ErrorText(value.method_0()));
        }
        return true;
    }

    /// <summary>
    /// Parses up to four ';'-separated sections from the cursor. A section that fails, a fourth
    /// section that is not text-like, or more input after a text section rejects the whole code and
    /// leaves no sections. Example "0;-0;;@": the empty third section counts as numeric, so
    /// numericSectionCount is 3 and sectionCount is 4.
    /// </summary>
    internal bool ParseSections(WorkbookContext context, ref FormulaCursor cursor, ref CharBuffer scratch, bool invariant)
    {
        ResetSections();
        while (true)
        {
            // The failed section is counted before leaving so that ResetSections, which clears the
            // slots below sectionCount, also wipes its partly parsed fields.
            if (!sections[sectionCount].ParseSection(context, ref cursor, ref scratch, sectionCount, invariant))
            {
                sectionCount++;
                break;
            }
            SectionKind kind = sections[sectionCount].Kind();
            sectionCount++;
            // A section counts as trailing text when it holds '@', or when it is the fourth and is
            // General or empty; only such a section may be the fourth.
            bool trailingText = kind == SectionKind.Text || (sectionCount == 4 && (kind == SectionKind.Literal || kind == SectionKind.None));
            if (!trailingText)
            {
                if (sectionCount == 4)
                {
                    break;
                }
                numericSectionCount++;
            }
            if (cursor.IsEnd())
            {
                // A code of only one or two numeric sections whose last one is conditional gets an
                // extra General section, so numbers failing every condition still have a section.
                // Example: "[>100]0" gains General as its second section.
                if (numericSectionCount > 0 && numericSectionCount < 3 && numericSectionCount == sectionCount && sections[sectionCount - 1].IsNumberCondition())
                {
                    sections[sectionCount].SetGeneralSection();
                    sectionCount++;
                    numericSectionCount++;
                }
                return true;
            }
            // Input remains: reject when a text section has already been seen or four sections are
            // done, otherwise step over the ';'.
            if (numericSectionCount < sectionCount || sectionCount == 4)
            {
                break;
            }
            cursor.Advance();
        }
        ResetSections();
        return false;
    }

    /// <summary>
    /// Rounds a number in place the way the chosen numeric section would show it, choosing the
    /// section with the same EvaluateCondition walk as FormatNumber; when no section matches,
    /// MathHelper.Overflow is applied instead.
    /// </summary>
    internal void FormatDouble(ref double value)
    {
        bool allowSign = true;
        for (int section = 0; section != numericSectionCount; section++)
        {
            bool showSign;
            if (sections[section].EvaluateCondition(ref value, section, numericSectionCount, out showSign, ref allowSign))
            {
                sections[section].ApplyScaling(cache.book, ref value);
                return;
            }
        }
        MathHelper.Overflow(ref value);
    }

    /// <summary>
    /// Writes the code text in invariant or locale form into the workbook's shared formula buffer,
    /// which is cleared first, and returns it as a string; anything else held in that buffer is
    /// lost.
    /// </summary>
    internal string FormatToString(bool invariant)
    {
        cache.book.formulaBuffer.method_16(0);
        AppendSections(ref cache.book.formulaBuffer, invariant);
        return cache.book.formulaBuffer.ToString();
    }

    /// <summary>
    /// Writes each section's code joined by ';', with none before the first; an appended General
    /// section is written too, so "[&gt;100]0" is written back followed by ';' and the locale's
    /// General text.
    /// </summary>
    internal void AppendSections(ref CharBuffer output, bool invariant)
    {
        for (int i = 0; i < sectionCount; i++)
        {
            if (i > 0)
            {
                output.Append(';');
            }
            sections[i].WriteSectionFormat(cache.book, ref output, invariant);
        }
    }

    /// <summary>
    /// Emits one Format record for this entry: the header, then the id as a 16-bit value, then the
    /// invariant code text held in writer.textBuffer, and finally the record end.
    /// </summary>
    internal void WriteCellText(BiffRecordWriter writer)
    {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Format);
        writer.textBuffer.SetLength(0);
        AppendSections(ref writer.textBuffer, true);
        writer.WriteShort(GetIndex());
        writer.WriteCellRange(ref writer.textBuffer);
        writer.FinishRecord();
    }

    /// <summary>
    /// Content equality used by the cache to find duplicates: formatText, both section counts and
    /// every section must match; index, loaded and cache are not compared, so entries under
    /// different ids can be equal.
    /// </summary>
    internal bool IsSameFormat(NumberFormat2 other)
    {
        if (!CalculationSettings.StringsEqual(formatText, other.formatText) || numericSectionCount != other.numericSectionCount || sectionCount != other.sectionCount)
        {
            return false;
        }
        for (int i = 0; i < sectionCount; i++)
        {
            if (!sections[i].IsSameSection(ref other.sections[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies parsed content into a cache slot for Intern. The sections array is assigned by
    /// reference, so both objects share it and a later parse of either rewrites both; index, cache
    /// and interned are left as they were.
    /// </summary>
    private void CopyFrom(NumberFormat2 source)
    {
        loaded = source.loaded;
        formatText = source.formatText;
        numericSectionCount = source.numericSectionCount;
        sectionCount = source.sectionCount;
        sections = source.sections;
    }

    /// <summary>
    /// Allocates the four slots on first use; later calls overwrite each used slot with default so
    /// no tokens, counts or conditions carry into the next parse, and sectionCount ends at 0.
    /// </summary>
    private void ResetSections()
    {
        if (sections == null)
        {
            sections = new FormatSection[4];
        }
        else
        {
            while (sectionCount > 0)
            {
                sectionCount--;
                sections[sectionCount] = default(FormatSection);
            }
        }
        numericSectionCount = 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private NumberFormat2 GetInterned()
    {
        return interned;
    }

    /// <summary>
    /// Stores the link only while the owning workbook reports IsBusy, and registers this format for
    /// deferred work whose Run clears it again; at other times nothing is stored and every Intern
    /// call searches afresh.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private void SetInterned(NumberFormat2 target)
    {
        if (cache.book.IsBusy())
        {
            cache.book.RegisterDeferred(this);
            interned = target;
        }
    }

    /// <summary>
    /// Id-indexed store of one workbook's formats. count is one past the highest used id; ids below
    /// 164 are resolved lazily from the locale's built-in text, while ids from 164 upward hold
    /// custom formats that AddEntry and Intern place at max(count, 164) and that SaveEntries and
    /// WriteBuiltins renumber into a gap-free run starting at 164.
    /// </summary>
    internal class NumberFormatCache
    {
        /// <summary>
        /// Child-element callback for ReadCount: each numFmt child is read as a custom format and
        /// every other child is skipped.
        /// </summary>
        private sealed class CountReader
        {
            public ElementReader reader;

            public NumberFormatCache cache;

            public CountReader()
            {
            }

            internal void OnElement()
            {
                string name = reader.GetLocalName();
                if (name == "numFmt")
                {
                    cache.ReadCustomFormat(reader);
                    return;
                }
                reader.SkipElement();
            }
        }

        /// <summary>
        /// Attribute callback for ReadCustomFormat; it collects formatCode and numFmtId and skips
        /// other attributes, so a missing numFmtId leaves the -1 the caller preset.
        /// </summary>
        private sealed class FormatCodeReader
        {
            public ElementReader reader;

            public string formatCode;

            public int formatId;

            public FormatCodeReader()
            {
            }

            internal void OnAttribute()
            {
                string name = reader.GetLocalName();
                if (!(name == "formatCode"))
                {
                    if (!(name == "numFmtId"))
                    {
                        reader.SkipAttribute();
                        return;
                    }
                    formatId = reader.ReadInt();
                    return;
                }
                else
                {
                    formatCode = reader.ReadValue();
                }
            }
        }
        /// <summary>
        /// Workbook context whose settings supply built-in format text and whose scratch and
        /// formula buffers every parse in this cache reuses.
        /// </summary>
        internal readonly WorkbookContext book;
        /// <summary>
        /// Slots indexed by format id; a null slot is an unused id, and a slot at or past count may
        /// still hold an object AddEntry left there for reuse.
        /// </summary>
        private NumberFormat2[] entries;
        private int count;
        /// <summary>
        /// Returns the format for an id, building built-in ids on first use. For ids below 164 the
        /// locale text is fetched; when the locale has none, the switch maps the id to another
        /// built-in id, such as 33 to 21, 61 to 1 + (61 - 59) = 3, 75 to 15 + 2 = 17 and 80 to 45 +
        /// 1 = 46, and unlisted ids use 0. Ids at or above 164 are read straight from the array.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal NumberFormat2 GetEntry(int id)
        {
            NumberFormat2 result = null;
            if (id < 164)
            {
                if (id < entries.Length)
                {
                    result = entries[id];
                }
                // A loaded slot is returned as it is; an empty or unloaded slot, such as one read
                // from a file under a built-in id, is compared with the built-in text.
                if (result == null || !result.IsLoaded())
                {
                    CharBuffer text = CharBuffer.Empty;
                    book.method_79().GetBuiltInFormat(ref text, id);
                    if (text.Length() == 0)
                    {
                        int fallback = 0;
                        switch (id)
                        {
                            case 32:
                            case 33:
                            case 34:
                            case 35:
                                fallback = 21;
                                break;
                            case 59:
                            case 60:
                            case 61:
                            case 62:
                            case 63:
                            case 64:
                            case 65:
                            case 66:
                            case 67:
                            case 68:
                                fallback = 1 + (id - 59);
                                break;
                            case 69:
                            case 70:
                                fallback = 12 + (id - 69);
                                break;
                            case 27:
                            case 28:
                            case 29:
                            case 30:
                            case 31:
                            case 36:
                            case 50:
                            case 51:
                            case 52:
                            case 53:
                            case 54:
                            case 55:
                            case 56:
                            case 57:
                            case 58:
                            case 71:
                            case 72:
                                fallback = 14;
                                break;
                            case 73:
                            case 74:
                            case 75:
                                fallback = 15 + (id - 73);
                                break;
                            case 76:
                            case 77:
                                fallback = 20 + (id - 76);
                                break;
                            case 78:
                                fallback = 22;
                                break;
                            case 79:
                            case 80:
                            case 81:
                                fallback = 45 + (id - 79);
                                break;
                        }
                        book.method_79().GetBuiltInFormat(ref text, fallback);
                    }
                    FormulaCursor cursor = new FormulaCursor(book.method_79(), text);
                    NumberFormat2 parsed = new NumberFormat2(this, id);
                    parsed.ParseSections(book, ref cursor, ref book.scratchBuffer, false);
                    // An unloaded entry that differs from the built-in moves to the next custom id
                    // and is renumbered, and the built-in takes the id; an equal entry stays.
                    // Example: count 170 and a differing entry at id 14 move that entry to 170,
                    // count becomes 171, and id 14 gets the built-in. Any reference to the moved
                    // object still reaches it, now with index 170.
                    if (result != null)
                    {
                        if (!result.IsSameFormat(parsed))
                        {
                            int slot = Math.Max(count, 164);
                            EnsureCapacity(slot + 1);
                            entries[slot] = result;
                            result.SetIndex(slot);
                            count = slot + 1;
                            entries[id] = (result = parsed);
                        }
                    }
                    else
                    {
                        entries[id] = (result = parsed);
                        // count only grows here, so loading a low built-in never shrinks the used
                        // range.
                        if (id >= count)
                        {
                            count = id + 1;
                        }
                    }
                    // Set on whichever object now holds the id, so later calls for this id return
                    // it without another comparison.
                    result.loaded = true;
                }
            }
            else
            {
                result = entries[id];
            }
            return result;
        }
        /// <summary>
        /// Returns any stored object for the id, even one not yet compared with its built-in text;
        /// otherwise built-in ids are built by GetEntry and an unknown custom id falls back to id
        /// 0, the entry GetGeneralEntry returns.
        /// </summary>
        internal NumberFormat2 GetEntryOrDefault(int id)
        {
            if (id < entries.Length)
            {
                NumberFormat2 result = entries[id];
                if (result != null)
                {
                    return result;
                }
            }
            if (id >= 164)
            {
                id = 0;
            }
            return GetEntry(id);
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal int EntryCount()
        {
            return count;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal NumberFormat2 GetGeneralEntry()
        {
            return GetEntry(0);
        }
        /// <summary>
        /// Starts with 180 slots, enough for every built-in id and some custom ones before
        /// EnsureCapacity must grow the array.
        /// </summary>
        internal NumberFormatCache(WorkbookContext book)
        {
            this.book = book;
            entries = new NumberFormat2[180];
        }
        /// <summary>
        /// Closes gaps in the custom range by sliding later entries down and writing each new id
        /// straight into index. Example: count 168 with id 165 empty moves 166 to 165 and 167 to
        /// 166, and count becomes 167. Returns at once when there is no gap below count.
        /// </summary>
        internal void Compact()
        {
            int i = 164;
            while (i < count && entries[i] != null)
            {
                i++;
            }
            if (i >= count)
            {
                return;
            }
            int next = i;
            while (++i < count)
            {
                NumberFormat2 entry = entries[i];
                if (entry != null)
                {
                    entries[i] = null;
                    entry.index = (ushort)next;
                    entries[next++] = entry;
                }
            }
            count = next;
        }
        /// <summary>
        /// Reads a 16-bit id from the record and resolves it like GetEntryOrDefault, except that a
        /// stored slot is used only when the id is below count.
        /// </summary>
        internal NumberFormat2 GetCellEntry(BiffRecordWriter reader)
        {
            ushort id = reader.ReadUInt16();
            if (id < EntryCount())
            {
                NumberFormat2 result = entries[id];
                if (result != null)
                {
                    return result;
                }
            }
            if (id >= 164)
            {
                id = 0;
            }
            return GetEntry(id);
        }
        internal NumberFormat2 PeekEntry(int id)
        {
            return entries[id];
        }
        /// <summary>
        /// Returns null for a built-in id the locale settings do not list; custom ids always go
        /// through GetEntry.
        /// </summary>
        internal NumberFormat2 GetEntryIfBuiltin(int id)
        {
            NumberFormat2 result = null;
            if (id >= 164 || book.method_79().IsBuiltInFormat(id))
            {
                result = GetEntry(id);
            }
            return result;
        }
        /// <summary>
        /// Raw slot read that returns null past the array's end and never loads a built-in.
        /// </summary>
        internal NumberFormat2 TryPeekEntry(int id)
        {
            if (id >= entries.Length)
            {
                return null;
            }
            return entries[id];
        }
        /// <summary>
        /// Checks only whether a code parses, using a throwaway format with no cache; nothing is
        /// stored, and the workbook's formula buffer is overwritten with the code.
        /// </summary>
        internal bool TryAddFormat(string formatCode)
        {
            NumberFormat2 format = new NumberFormat2();
            book.formulaBuffer.method_56(formatCode);
            FormulaCursor cursor = new FormulaCursor(book.method_79(), book.formulaBuffer);
            return format.ParseSections(book, ref cursor, ref book.scratchBuffer, false);
        }
        /// <summary>
        /// Parses a code into the next custom slot, max(count, 164), reusing an object already
        /// parked there, and returns an existing equal format instead when there is one. A failed
        /// parse returns null and leaves count unchanged. Example: with count 170 the new format
        /// goes to slot 170; if id 3 matches, count returns to 170 and id 3 is returned, the parsed
        /// object staying in slot 170 past count.
        /// </summary>
        internal NumberFormat2 AddEntry(CharBuffer formatCode, bool invariant)
        {
            int slot = Math.Max(count, 164);
            EnsureCapacity(slot + 1);
            NumberFormat2 format = entries[slot];
            if (format == null)
            {
                entries[slot] = (format = new NumberFormat2(this, slot));
            }
            FormulaCursor cursor = new FormulaCursor(book.method_79(), formatCode);
            if (!format.ParseSections(book, ref cursor, ref book.scratchBuffer, invariant))
            {
                return null;
            }
            int previousCount = count;
            // count is raised to cover the new slot so the duplicate scan reaches it, and so any
            // unloaded built-in that GetEntry relocates during the scan lands after it.
            count = slot + 1;
            for (int i = 0; i < count; i++)
            {
                NumberFormat2 existing = GetEntry(i);
                // Only the object actually stored in slot i counts, and the new format is skipped
                // so it cannot match itself.
                if (existing != null && existing == TryPeekEntry(i) && existing != format && existing.IsSameFormat(format))
                {
                    // With no relocation during the scan, count is restored, but never below i +
                    // 1; when GetEntry relocated entries after the new slot, they slide down one
                    // place over it and the unused new format is parked just past the shortened
                    // count.
                    if (count == slot + 1)
                    {
                        count = Math.Max(previousCount, i + 1);
                    }
                    else
                    {
                        while (slot + 1 < count)
                        {
                            NumberFormat2 moved = entries[slot + 1];
                            moved.SetIndex(slot);
                            entries[slot] = moved;
                            slot++;
                        }
                        format.SetIndex(slot);
                        entries[slot] = format;
                        count--;
                    }
                    return existing;
                }
            }
            return format;
        }
        /// <summary>
        /// Returns a cache entry equal to format, adding a copy at max(count, 164) when none
        /// exists. The scan covers every id below that slot, loading built-ins through GetEntry,
        /// and accepts only the object stored in that slot. The added entry shares format's
        /// sections array through CopyFrom, and format keeps a link to the result for as long as
        /// SetInterned allows.
        /// </summary>
        internal NumberFormat2 Intern(NumberFormat2 format)
        {
            if (format.GetInterned() != null)
            {
                return format.GetInterned();
            }
            int slot = Math.Max(count, 164);
            for (int i = 0; i < slot; i++)
            {
                NumberFormat2 existing = GetEntry(i);
                if (existing != null && existing == TryPeekEntry(i) && existing.IsSameFormat(format))
                {
                    format.SetInterned(existing);
                    return existing;
                }
            }
            EnsureCapacity(slot + 1);
            NumberFormat2 result = entries[slot];
            if (result == null)
            {
                entries[slot] = (result = new NumberFormat2(this, slot));
            }
            result.CopyFrom(format);
            count = slot + 1;
            format.SetInterned(result);
            return result;
        }
        /// <summary>
        /// Reads the numFmts container: a count attribute presizes the array to 164 plus that many
        /// slots, a count below 0 or a total above 4096 is passed to ReportError, and then every
        /// child is handed to CountReader.
        /// </summary>
        internal void ReadCount(ElementReader reader)
        {
            CountReader countReader = new CountReader();
            countReader.cache = this;
            countReader.reader = reader;
            int entryCount;
            if (countReader.reader.TryGetIntAttribute("count", out entryCount))
            {
                EnsureCapacity(164 + entryCount);
            }
            if (entryCount < 0 || 164 + entryCount > 4096)
            {
                countReader.reader.ReportError();
            }
            countReader.reader.ReadChildren(countReader.OnElement);
        }
        /// <summary>
        /// Runs GetEntry on each non-null built-in slot not yet loaded, so entries read under
        /// built-in ids are compared and, when they differ, moved into the custom range before that
        /// range is written.
        /// </summary>
        private void LoadBuiltins()
        {
            int limit = Math.Min(entries.Length, 164);
            for (int i = 0; i < limit; i++)
            {
                NumberFormat2 entry = entries[i];
                if (entry != null && !entry.loaded)
                {
                    GetEntry(i);
                }
            }
        }
        /// <summary>
        /// Writes the numFmts element. LoadBuiltins runs before counting so any entry it relocates
        /// is both counted and written. Custom entries are renumbered to consecutive ids from 164
        /// as they are written, so saved ids can differ from those held before. Example: entries at
        /// 164 and 167 with count 168 are written as 164 and 165, and count becomes 166.
        /// </summary>
        internal void SaveEntries(ElementWriter2 writer)
        {
            writer.WriteStartElement("numFmts");
            int next = 164;
            int saved = 0;
            LoadBuiltins();
            for (int i = 164; i < count; i++)
            {
                if (entries[i] != null)
                {
                    saved++;
                }
            }
            writer.WriteIntAttribute("count", saved);
            for (int i = 164; i < count; i++)
            {
                NumberFormat2 entry = entries[i];
                if (entry != null)
                {
                    entry.SetIndex(next);
                    entries[next++] = entry;
                    WriteFormatEntry(writer, entry);
                }
            }
            // Clears the slot at the old count, where AddEntry may have parked an unused object,
            // before trimming the tail down to the new count.
            if (count < entries.Length)
            {
                entries[count] = null;
            }
            while (count > next)
            {
                count--;
                entries[count] = null;
            }
            writer.CloseElement();
        }
        /// <summary>
        /// Reads one numFmt element: an id outside 0 to 4095 or an id already in use is passed to
        /// ReportError. The code is parsed in invariant form; a code that fails to parse stores
        /// null under the id but still advances count. An entry stored under a built-in id stays
        /// unloaded until GetEntry compares it.
        /// </summary>
        internal void ReadCustomFormat(ElementReader reader)
        {
            FormatCodeReader codeReader = new FormatCodeReader();
            codeReader.reader = reader;
            codeReader.formatCode = "";
            codeReader.formatId = -1;
            codeReader.reader.ReadAttributes(codeReader.OnAttribute);
            if (codeReader.formatId < 0 || codeReader.formatId >= 4096)
            {
                codeReader.reader.ReportError();
            }
            EnsureCapacity(codeReader.formatId + 1);
            if (entries[codeReader.formatId] != null)
            {
                codeReader.reader.ReportError();
            }
            NumberFormat2 format = new NumberFormat2(this, codeReader.formatId);
            book.formulaBuffer.method_56(codeReader.formatCode);
            FormulaCursor cursor = new FormulaCursor(book.method_79(), book.formulaBuffer);
            if (!format.ParseSections(book, ref cursor, ref book.scratchBuffer, true))
            {
                format = null;
            }
            entries[codeReader.formatId] = format;
            if (codeReader.formatId + 1 > count)
            {
                count = codeReader.formatId + 1;
            }
        }
        /// <summary>
        /// Writes one numFmt element with numFmtId and the invariant code text built in the shared
        /// formula buffer; the id written is whatever index holds at that moment, so SaveEntries
        /// renumbers before calling this.
        /// </summary>
        internal void WriteFormatEntry(ElementWriter2 writer, NumberFormat2 format)
        {
            writer.WriteStartElement("numFmt");
            book.formulaBuffer.method_16(0);
            format.AppendSections(ref book.formulaBuffer, true);
            writer.WriteIntAttribute("numFmtId", format.GetIndex());
            writer.WriteFullBufferAttribute("formatCode", ref book.formulaBuffer);
            writer.CloseElement();
        }
        /// <summary>
        /// Reads a binary Format record: a 16-bit id, a 16-bit length, a flag byte, then the text
        /// into reader.textBuffer. A duplicate id calls OnEndOfData. The code is parsed in
        /// invariant form and stored only when parsing succeeds; otherwise null is returned and the
        /// slot is left alone.
        /// </summary>
        internal NumberFormat2 ReadFormatRecord(BiffRecordWriter reader)
        {
            int id = reader.ReadUInt16();
            int length = reader.ReadUInt16();
            int flags = reader.ReadByte();
            reader.ReadContinuedValues(length, flags, ref reader.textBuffer);
            EnsureCapacity(id + 1);
            if (entries[id] != null)
            {
                reader.OnEndOfData();
            }
            NumberFormat2 format = new NumberFormat2(this, id);
            FormulaCursor cursor = new FormulaCursor(book.method_79(), reader.textBuffer);
            if (!format.ParseSections(book, ref cursor, ref book.scratchBuffer, true))
            {
                return null;
            }
            entries[id] = format;
            if (id + 1 > count)
            {
                count = id + 1;
            }
            return format;
        }
        /// <summary>
        /// After loading built-ins, writes Format records for eight fixed built-in ids in the order
        /// listed, then every custom entry with the same renumbering and tail clearing as
        /// SaveEntries.
        /// </summary>
        internal void WriteBuiltins(BiffRecordWriter writer)
        {
            LoadBuiltins();
            GetEntry(5).WriteCellText(writer);
            GetEntry(6).WriteCellText(writer);
            GetEntry(7).WriteCellText(writer);
            GetEntry(8).WriteCellText(writer);
            GetEntry(42).WriteCellText(writer);
            GetEntry(41).WriteCellText(writer);
            GetEntry(44).WriteCellText(writer);
            GetEntry(43).WriteCellText(writer);

            int next = 164;
            for (int i = 164; i < count; i++)
            {
                NumberFormat2 entry = entries[i];
                if (entry != null)
                {
                    entry.SetIndex(next);
                    entries[next++] = entry;
                    entry.WriteCellText(writer);
                }
            }
            if (count < entries.Length)
            {
                entries[count] = null;
            }
            while (count > next)
            {
                count--;
                entries[count] = null;
            }
        }
        /// <summary>
        /// Grows the array to at least required slots, or to half again its size when that is
        /// larger. Example: 180 slots and required 200 give 270. Asking for more than 4096 slots
        /// throws, which keeps every id within the 16-bit index.
        /// </summary>
        private void EnsureCapacity(int required)
        {
            if (required > 4096)
            {
                throw new System.InvalidOperationException("Too many formats");
            }
            if (required > entries.Length)
            {
                NumberFormat2[] array = new NumberFormat2[Math.Max(entries.Length * 3 / 2, required)];
                ArrayUtil.CopyElements(entries, array, entries.Length);
                entries = array;
            }
        }
    }

    /// <summary>
    /// Output of one rendering: the text, an optional color, recorded repeat-fill and spacer
    /// positions, the digit budget for General output and whether General output was used.
    /// FormatSection methods fill it; RenderCell and RenderScaled drive it for one cell, and
    /// ExpandFillAt and ShrinkFillAt stretch fills afterwards.
    /// </summary>
    internal struct RenderState
    {
        /// <summary>
        /// Shared empty arrays installed by Reset; AddChar and AddFill replace an array before
        /// writing whenever count equals its length, so these shared ones are never written into.
        /// </summary>
        private static int[] EmptyInts = new int[0];

        private static char[] EmptyChars = new char[0];

        private SpreadsheetGear.Color color;

        private bool hasColor;

        /// <summary>
        /// Holds the maxDigits value FormatNumber stores; General output reads it as its digit
        /// budget.
        /// </summary>
        private byte sectionIndex;

        /// <summary>
        /// Set when General output was produced; RenderScaled retries only while it is set.
        /// </summary>
        private bool scaled;

        /// <summary>
        /// Repeat fills recorded by AddChar as parallel arrays of text position and fill char.
        /// </summary>
        private int repeatCount;

        private char[] repeatChars;

        private int[] repeatPositions;

        internal CharBuffer text;

        /// <summary>
        /// Working buffer that RenderNumber fills with integer, decimal, numerator, denominator or
        /// exponent digits, and that FormatNumber uses to hold a boolean word.
        /// </summary>
        internal CharBuffer digits;

        /// <summary>
        /// Positions of spacer chars recorded for '_' tokens under the NegativeSection option.
        /// </summary>
        private int spacerCount;

        private int[] spacerPositions;
        [System.Runtime.CompilerServices.SpecialName]
        internal SpreadsheetGear.Color GetColor()
        {
            return color;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetColor(SpreadsheetGear.Color value)
        {
            color = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal int GetSectionIndex()
        {
            return sectionIndex;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetSectionIndex(int value)
        {
            sectionIndex = (byte)value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsScaled()
        {
            return scaled;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetScaled(bool value)
        {
            scaled = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasColor()
        {
            return hasColor;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetHasColor(bool value)
        {
            hasColor = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal int GetCharCount()
        {
            return repeatCount;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal int GetFillCount()
        {
            return spacerCount;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal CharBuffer GetText()
        {
            return text;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void SetText(CharBuffer value)
        {
            text = value;
        }
        /// <summary>
        /// Appends a fill record, doubling both arrays together (from 0 to 1, then 2, 4 and so on)
        /// so they always have equal length. Positions arrive in increasing order because each is
        /// the output length at that moment, which ExpandFillAt relies on when it shifts only the
        /// later records.
        /// </summary>
        internal void AddChar(int position, char fill)
        {
            if (repeatCount == repeatPositions.Length)
            {
                int size = Math.Max(1, repeatCount * 2);
                int[] newPositions = new int[size];
                char[] newChars = new char[size];
                if (repeatCount != 0)
                {
                    ArrayUtil.CopyInts(repeatPositions, newPositions, repeatCount);
                    ArrayUtil.CopyChars(repeatChars, newChars, repeatCount);
                }
                repeatPositions = newPositions;
                repeatChars = newChars;
            }
            repeatPositions[repeatCount] = position;
            repeatChars[repeatCount] = fill;
            repeatCount++;
        }
        /// <summary>
        /// Appends a spacer position, doubling the array from 1 when full.
        /// </summary>
        internal void AddFill(int position)
        {
            if (spacerCount == spacerPositions.Length)
            {
                int[] newPositions = new int[Math.Max(1, spacerCount * 2)];
                if (spacerCount != 0)
                {
                    ArrayUtil.CopyInts(spacerPositions, newPositions, spacerCount);
                }
                spacerPositions = newPositions;
            }
            spacerPositions[spacerCount] = position;
            spacerCount++;
        }
        /// <summary>
        /// Copies text, fill records and spacer records from source, the records into newly
        /// allocated arrays, so later record edits to either state do not reach the other; color,
        /// hasColor, sectionIndex and scaled keep this state's values, and digits is left empty.
        /// </summary>
        internal void CopyFrom(ref RenderState source)
        {
            Reset();
            text.Assign(ref source.text);
            for (int i = 0; i < source.repeatCount; i++)
            {
                AddChar(source.repeatPositions[i], source.repeatChars[i]);
            }
            for (int i = 0; i < source.spacerCount; i++)
            {
                AddFill(source.spacerPositions[i]);
            }
        }
        /// <summary>
        /// Compares what a cell would show: text, color when set, and fill and spacer records; the
        /// digit budget, scaled and digits are ignored.
        /// </summary>
        internal bool SameAs(ref RenderState other)
        {
            return text.Equals(ref other.text) && hasColor == other.hasColor && (!hasColor || color.Equals(other.GetColor())) && repeatCount == other.repeatCount && spacerCount == other.spacerCount && TextAndByteHelpers.CharsEqual(repeatChars, other.repeatChars, repeatCount) && TextAndByteHelpers.IntsEqual(repeatPositions, other.repeatPositions, repeatCount) && TextAndByteHelpers.IntsEqual(spacerPositions, other.spacerPositions, spacerCount);
        }
        internal char GetChar(int i)
        {
            return repeatChars[i];
        }
        internal int GetCharPosition(int i)
        {
            return repeatPositions[i];
        }
        internal int GetFillPosition(int i)
        {
            return spacerPositions[i];
        }
        /// <summary>
        /// Empties text, digits and both record lists; color, hasColor, sectionIndex and scaled
        /// keep their values, so callers reset those themselves where needed.
        /// </summary>
        internal void Reset()
        {
            text = CharBuffer.Empty;
            digits = CharBuffer.Empty;
            repeatPositions = (spacerPositions = EmptyInts);
            repeatChars = EmptyChars;
            spacerCount = 0;
            repeatCount = 0;
        }
        /// <summary>
        /// Inserts amount copies of one fill's char at its position, then shifts that fill and each
        /// later one, and each spacer at or after the position, by the same amount; text length is
        /// capped at 65535. fillIndex then moves to the next fill, wrapping to 0, so repeated calls
        /// spread growth round-robin. Example: text "ab" with a '-' fill at 1 and amount 3 gives
        /// "a---b" and moves the fill to 4.
        /// </summary>
        internal void ExpandFillAt(ref int fillIndex, int amount)
        {
            int current = fillIndex;
            int position = repeatPositions[current];
            int length = text.Length();
            if (length + amount > 65535)
            {
                amount = 65535 - length;
            }
            text.Insert(position, repeatChars[current], amount);
            for (int i = current; i < repeatCount; i++)
            {
                repeatPositions[i] += amount;
            }
            for (int i = 0; i < spacerCount; i++)
            {
                if (spacerPositions[i] >= position)
                {
                    spacerPositions[i] += amount;
                }
            }
            if (++current == repeatCount)
            {
                current = 0;
            }
            fillIndex = current;
        }
        /// <summary>
        /// Undoes one step of ExpandFillAt: moves fillIndex back one fill, wrapping from 0 to the
        /// last, removes the char just before that fill's position, and pulls that fill, the later
        /// ones and each spacer at or after the removed char back by one.
        /// </summary>
        internal void ShrinkFillAt(ref int fillIndex)
        {
            if (fillIndex-- == 0)
            {
                fillIndex = repeatCount - 1;
            }
            int position = repeatPositions[fillIndex] - 1;
            text.RemoveAt(position);
            for (int i = fillIndex; i < repeatPositions.Length; i++)
            {
                repeatPositions[i]--;
            }
            for (int i = 0; i < spacerCount; i++)
            {
                if (spacerPositions[i] >= position)
                {
                    spacerPositions[i]--;
                }
            }
        }
        /// <summary>
        /// Always allows fill recording; display rendering adds PositiveSection, under which '_'
        /// spacers print nothing, while other rendering adds NegativeSection, under which each
        /// spacer is recorded and prints its char; Use1904 follows the workbook.
        /// </summary>
        private RenderOptions GetRenderOptions(Worksheet2 sheet, bool forDisplay)
        {
            RenderOptions result = RenderOptions.AllowColor;
            if (forDisplay)
            {
                result |= RenderOptions.PositiveSection;
            }
            else
            {
                result |= RenderOptions.NegativeSection;
            }
            if (sheet.parentWorkbook.Date1904)
            {
                result |= RenderOptions.Use1904;
            }
            return result;
        }
        /// <summary>
        /// Renders a cell's value with its number format into this state, with a ten-digit budget
        /// for General output. An engine level is pushed to obtain a value node and popped before
        /// returning. A cell with no value leaves the text empty and returns true.
        /// </summary>
        internal bool RenderCell(Worksheet2 sheet, int row, int column, bool showZero, bool forDisplay)
        {
            spacerCount = 0;
            repeatCount = 0;
            sectionIndex = 0;
            hasColor = false;
            scaled = false;
            text.SetLength(0);
            CalcEngine engine = sheet.GetCalcEngine();
            engine.Context.StateRef.PushLevel();
            FormulaNodes.ResultSink value = engine.Context.StateRef.CurrentNode2();
            bool result = true;
            if (sheet.TryGetCellValue(row, column, value, true))
            {
                RenderOptions options = GetRenderOptions(sheet, forDisplay);
                result = sheet.GetCellAt(row, column).NumberFormat().FormatNumber(sheet.parentWorkbook, value, ref this, options, 10, showZero);
                // Spacer cleanup: every spacer but the last becomes a plain space; the last is
                // kept, with spacerCount left at 1, only when it is the final char of the text,
                // otherwise it too becomes a space. Example: "0_)" with 1 gives text "1)" with a
                // spacer at 1, the last char, so it is kept for FlushFill.
                if (spacerCount != 0)
                {
                    if (spacerCount > 1)
                    {
                        for (int i = 0; i + 1 < spacerCount; i++)
                        {
                            text.SetCharAt(spacerPositions[i], ' ');
                        }
                        spacerPositions[0] = spacerPositions[spacerCount - 1];
                        spacerCount = 1;
                    }
                    if (spacerPositions[0] != text.Length() - 1)
                    {
                        text.SetCharAt(spacerPositions[0], ' ');
                        spacerCount = 0;
                    }
                }
            }
            engine.Context.StateRef.PopLevel();
            return result;
        }
        /// <summary>
        /// Turns a spacer that RenderCell kept into a plain space.
        /// </summary>
        internal void FlushFill()
        {
            if (spacerCount != 0)
            {
                text.SetCharAt(spacerPositions[0], ' ');
                spacerCount = 0;
            }
        }
        /// <summary>
        /// Renders a cell again with a budget one digit smaller when General output has been used
        /// since the last RenderCell, reading the number from the column runs and always showing
        /// zero. Returns false when no General output was used, when the budget would reach 0, or
        /// when no number is stored. Example: after RenderCell the budget is 10, so successive
        /// calls use 9, 8 and so on down to 1.
        /// </summary>
        internal bool RenderScaled(Worksheet2 sheet, int row, int column, bool forDisplay)
        {
            int maxDigits = sectionIndex;
            if (!scaled)
            {
                return false;
            }
            maxDigits--;
            if (maxDigits <= 0)
            {
                return false;
            }
            double number = 0.0;
            if (!sheet.GetColumnRuns(column).TryGetNumber(row, ref number, true))
            {
                return false;
            }
            spacerCount = 0;
            repeatCount = 0;
            hasColor = false;
            text.SetLength(0);
            CalcEngine engine = sheet.GetCalcEngine();
            engine.Context.StateRef.PushLevel();
            FormulaNodes.ResultSink value = engine.Context.StateRef.CurrentNode2();
            value.SetNumber(number);
            bool result = sheet.GetCellAt(row, column).NumberFormat().FormatNumber(sheet.parentWorkbook, value, ref this, GetRenderOptions(sheet, forDisplay), maxDigits, true);
            engine.Context.StateRef.PopLevel();
            return result;
        }
    }

    /// <summary>
    /// One parsed section of a format code: its kind flags, color, optional condition, digit counts
    /// and the token stream with inline operands that every walker in this struct decodes the same
    /// way.
    /// </summary>
    private struct FormatSection
    {
        /// <summary>
        /// Token codes stored as chars in one stream with their operands; a walker must skip
        /// exactly a token's operand slots or it reads an operand as a token. DecimalPoint in date
        /// or time sections takes a fraction-digit count; ScientificE a sign char and an exponent
        /// width; month-number and year tokens a 0 or 1 flag; spacer, fill and escape tokens one
        /// char; QuotedLiteral a length and that many chars; elapsed tokens a width;
        /// ConditionalSkip a numerator width and an end index; LocaleCode two 16-bit halves.
        /// </summary>
        internal enum FormatToken
        {
            None = 57344,
            DigitZero,
            DigitHash,
            DigitSpace,
            DecimalPoint,
            FractionSlash,
            Percent,
            ScientificE,
            General,
            GeneralLower,
            MonthInitial,
            MonthFullName,
            MonthShortName,
            MonthTwoDigit,
            MonthDigit,
            DayFullName,
            WeekdayFull,
            DayShortName,
            WeekdayShort,
            DayTwoDigit,
            DayDigit,
            YearShort,
            YearFull,
            HourTwoDigit,
            HourDigit,
            SecondTwoDigit,
            SecondDigit,
            MeridiemAmPm,
            MeridiemShort,
            UnderscoreSpacer,
            RepeatFill,
            TextPlaceholder,
            EscapedChar,
            QuotedLiteral,
            ElapsedHours,
            ElapsedMinutes,
            ElapsedSeconds,
            ConditionalSkip,
            FixedDenominator,
            CurrencyLocale,
            LocaleCode,
            ScientificLower
        }

        /// <summary>
        /// Bracket names matched in this order while parsing and written back by
        /// WriteSectionFormat; a named color's position equals its ColorIndex, matching starts at
        /// position 1, and "COLOR" introduces a numbered palette color.
        /// </summary>
        private static string[] ColorNames = new string[]
        {
            null,
            "BLACK",
            "BLUE",
            "CYAN",
            "GREEN",
            "MAGENTA",
            "RED",
            "WHITE",
            "YELLOW",
            "COLOR"
        };
        
        /// <summary>
        /// State table for TryWriteSectionText: the row is a token's offset from None and the
        /// column is the current state minus one; a positive entry moves to that state, 0 keeps the
        /// state, and a negative entry ends the walk with that result code.
        /// </summary>
        private static int[][] Transitions = new int[][]
        {
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[8],
            new int[8],
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[8],
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[]
            {
                4,
                3,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                4,
                3,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                4,
                3,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                4,
                3,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                4,
                3,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                2,
                -10,
                -2,
                5,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -1,
                -3,
                -4,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -1,
                -3,
                -4,
                -10,
                -9,
                -8
            },
            new int[]
            {
                6,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                6,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                8,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                8,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -7,
                -6
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -7,
                -6
            },
            new int[8],
            new int[8],
            new int[8],
            new int[8],
            new int[8],
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[]
            {
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10,
                -10
            },
            new int[8],
            new int[8],
            new int[]
            {
                -10,
                -10,
                -1,
                -3,
                -4,
                -10,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                7,
                -9,
                -8
            },
            new int[]
            {
                -10,
                -10,
                -2,
                -10,
                -5,
                7,
                -9,
                -8
            }
        };

        /// <summary>
        /// ColorIndex of a bracketed color; values above Yellow come from [ColorN] stored as N + 8.
        /// </summary>
        private ColorIndex color;

        /// <summary>
        /// HoursOnly comes from [h], MinutesOnly from hour tokens and minute fields, SecondsOnly
        /// from second tokens, Elapsed from any bracketed unit; RenderNumber uses the combination
        /// to pick the elapsed unit and to decide whether negative values are allowed.
        /// </summary>
        private DateFlags dateFlags;

        /// <summary>
        /// Built up by the TryMark helpers, each of which refuses a flag that conflicts with the
        /// kind so far.
        /// </summary>
        private SectionKind kind;

        /// <summary>
        /// Digit placeholders before the decimal point; in a fraction the numerator's placeholders
        /// are taken back out at the slash, leaving only the whole-number part.
        /// </summary>
        private byte integerDigits;

        /// <summary>
        /// Placeholders after the decimal point, or after the fraction slash for the denominator;
        /// exponent placeholders are counted in the stream instead.
        /// </summary>
        private byte decimalDigits;

        private bool hasDecimalPoint;

        /// <summary>
        /// Set by a literal digit char that is not a fixed denominator; RenderNumber uses it, with
        /// integer digits and the point, to drop the sign of a value that rounds to zero.
        /// </summary>
        private bool hasDigitLiteral;

        /// <summary>
        /// Set by any '?'; a blank fraction is then replaced by spaces of equal width instead of
        /// nothing.
        /// </summary>
        private bool hasSpacePlaceholder;

        /// <summary>
        /// In number sections, the count of trailing thousands separators, each dividing by 1000;
        /// in date and time sections, the most fractional-second digits seen, from 0 to 3.
        /// </summary>
        private byte scale;

        /// <summary>
        /// Whether the numerator's first placeholder is '0'; it decides whether a zero whole part
        /// prints and whether a zero numerator stays visible.
        /// </summary>
        private bool leadingZeroDigit;

        /// <summary>
        /// Set by a single separator between digit placeholders before the decimal point.
        /// </summary>
        private bool useThousands;

        private double conditionValue;

        /// <summary>
        /// Bracketed comparison, tested against conditionValue; the default FunctionKind means the
        /// section has no condition.
        /// </summary>
        private FormulaNodes.ArgumentTypes.FunctionKind condition;

        /// <summary>
        /// Fixed denominator read from a literal number after the slash, at most 99999; 0 means
        /// RenderNumber approximates one.
        /// </summary>
        private int denominator;

        private FormatToken[] tokens;

        private enum ParseCode
        {
            Minus11 = -11,
            Minus10,
            Minus9,
            Minus8,
            Minus7,
            Minus6,
            Minus5,
            Minus4,
            Minus3,
            Minus2,
            Minus1,
            Zero,
            One,
            Two,
            Three,
            Four,
            Five,
            Six,
            Seven,
            Eight
        }
        /// <summary>
        /// True for text, General and empty sections.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsEmptyOrLiteral()
        {
            return kind == SectionKind.Text || kind == SectionKind.Literal || kind == SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasCondition()
        {
            return condition != default(FormulaNodes.ArgumentTypes.FunctionKind);
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasDecimalFlag()
        {
            return (kind & SectionKind.Decimal) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasDecimalOrTimeFlag()
        {
            return (kind & (SectionKind.Decimal | SectionKind.Time)) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsGeneralOnly()
        {
            return tokens.Length == 1 && tokens[0] == FormatToken.General;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsLiteralKind()
        {
            return kind == SectionKind.Literal;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasScientificFlag()
        {
            return (kind & SectionKind.Scientific) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsEmptyKind()
        {
            return kind == SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasNumberFlag()
        {
            return (kind & SectionKind.Number) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasPercentFlag()
        {
            return (kind & SectionKind.Percent) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasFractionFlag()
        {
            return (kind & SectionKind.Fraction) != SectionKind.None;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsTextKind()
        {
            return kind == SectionKind.Text;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasTimeFlag()
        {
            return (kind & SectionKind.Time) != SectionKind.None;
        }
        /// <summary>
        /// A conditional section that is a number section or empty; ParseSections appends General
        /// after such a last section.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsNumberCondition()
        {
            return HasCondition() && (HasNumberFlag() || kind == SectionKind.None);
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal int DecimalDigitCount()
        {
            return decimalDigits;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal SectionKind Kind()
        {
            return kind;
        }
        /// <summary>
        /// Classifies a date or time section by walking its tokens through Transitions, skipping
        /// each token's operands so that only tokens drive the table. A negative code stops the
        /// walk; if none appears, the None row gives the final code, and a non-negative one there
        /// means failure. Then -10 writes 'G', -11 fails, and any other negative n writes 'D'
        /// followed by -n, such as D4 for -4. An empty stream or an unlisted token fails.
        /// </summary>
        internal bool TryWriteSectionText(ref CharBuffer output)
        {
            output.Clear();
            if (tokens.Length == 0)
            {
                return false;
            }
            int state = 1;
            int code = 0;
            bool stopped = false;
            int i = 0;
            while (i < tokens.Length)
            {
                FormatToken token = tokens[i++];
                // Computed before the switch so the month-number case can replace it.
                int row = token - FormatToken.None;
                switch (token)
                {
                    case FormatToken.DigitZero:
                    case FormatToken.DigitHash:
                    case FormatToken.DigitSpace:
                    case FormatToken.FractionSlash:
                    case FormatToken.Percent:
                    case FormatToken.General:
                    case FormatToken.GeneralLower:
                    case FormatToken.MonthInitial:
                    case FormatToken.MonthFullName:
                    case FormatToken.MonthShortName:
                    case FormatToken.DayFullName:
                    case FormatToken.WeekdayFull:
                    case FormatToken.DayShortName:
                    case FormatToken.WeekdayShort:
                    case FormatToken.DayTwoDigit:
                    case FormatToken.DayDigit:
                    case FormatToken.HourTwoDigit:
                    case FormatToken.HourDigit:
                    case FormatToken.SecondTwoDigit:
                    case FormatToken.SecondDigit:
                    case FormatToken.MeridiemAmPm:
                    case FormatToken.MeridiemShort:
                    case FormatToken.FixedDenominator:
                    case FormatToken.CurrencyLocale:
                    case FormatToken.ScientificLower:
                        break;
                    case FormatToken.DecimalPoint:
                        // Only date and time sections store a fraction-digit count after
                        // DecimalPoint; in number sections there is no slot to skip.
                        if (HasDecimalOrTimeFlag())
                        {
                            i++;
                        }
                        break;
                    case FormatToken.ScientificE:
                    case FormatToken.LocaleCode:
                        // ScientificE carries a sign and a width, LocaleCode the two halves of its
                        // id.
                        i += 2;
                        break;
                    case FormatToken.MonthTwoDigit:
                    case FormatToken.MonthDigit:
                        if ((int)tokens[i++] == 1)
                        {
                            // minutes use the two rows after the last token
                            row = 42 + (token - FormatToken.MonthTwoDigit);
                        }
                        break;
                    case FormatToken.YearShort:
                    case FormatToken.YearFull:
                    case FormatToken.UnderscoreSpacer:
                    case FormatToken.RepeatFill:
                    case FormatToken.EscapedChar:
                    case FormatToken.ElapsedHours:
                    case FormatToken.ElapsedMinutes:
                    case FormatToken.ElapsedSeconds:
                        i++;
                        break;
                    case FormatToken.QuotedLiteral:
                        {
                            int length = (int)tokens[i++];
                            i += length;
                            break;
                        }
                    // ConditionalSkip carries a width and an end index; jumping to that index
                    // skips the whole fraction block.
                    case FormatToken.ConditionalSkip:
                        i++;
                        i = (int)tokens[i++];
                        break;
                    default:
                        return false;
                }
                code = Transitions[row][state - 1];
                if (code < 0)
                {
                    stopped = true;
                    break;
                }
                if (code > 0)
                {
                    state = code;
                }
            }
            // A walk that ends without a stop asks the None row for the code that closes the
            // current state.
            if (!stopped)
            {
                code = Transitions[0][state - 1];
                if (code >= 0)
                {
                    return false;
                }
            }
            if (code == -10)
            {
                output.Append('G');
                return true;
            }
            if (code == -11)
            {
                return false;
            }
            output.Append('D');
            output.AppendInt(-code);
            return true;
        }
        /// <summary>
        /// Writes a letter chosen in priority order, 'C' for the Date flag that currency text sets,
        /// 'P' for percent, 'S' for the Fraction flag that an E exponent sets, ',' for grouped
        /// numbers, else 'F', then the decimal count capped at 15. Examples: "#,##0.00" gives ",2",
        /// "0.0%" gives "P1" and "0.00E+00" gives "S2".
        /// </summary>
        internal void WriteSectionSign(ref CharBuffer output)
        {
            if ((Kind() & SectionKind.Date) != SectionKind.None)
            {
                output.Append('C');
            }
            else if (HasPercentFlag())
            {
                output.Append('P');
            }
            else if (HasFractionFlag())
            {
                output.Append('S');
            }
            else if (HasNumberFlag() && useThousands)
            {
                output.Append(',');
            }
            else
            {
                output.Append('F');
            }
            int digits = decimalDigits <= 15 ? decimalDigits : 15;
            output.AppendInt(digits);
        }
        /// <summary>
        /// Scans the whole stream, skipping operands, and returns true at the first escaped '(';
        /// quoted text is skipped, so a '(' inside quotes does not count.
        /// </summary>
        internal bool HasLeadingLiteral()
        {
            if (tokens.Length == 0)
            {
                return false;
            }
            int i = 0;
            while (i < tokens.Length)
            {
                FormatToken token = tokens[i++];
                switch (token)
                {
                    case FormatToken.DigitZero:
                    case FormatToken.DigitHash:
                    case FormatToken.DigitSpace:
                    case FormatToken.FractionSlash:
                    case FormatToken.Percent:
                    case FormatToken.General:
                    case FormatToken.GeneralLower:
                    case FormatToken.MonthInitial:
                    case FormatToken.MonthFullName:
                    case FormatToken.MonthShortName:
                    case FormatToken.DayFullName:
                    case FormatToken.WeekdayFull:
                    case FormatToken.DayShortName:
                    case FormatToken.WeekdayShort:
                    case FormatToken.DayTwoDigit:
                    case FormatToken.DayDigit:
                    case FormatToken.HourTwoDigit:
                    case FormatToken.HourDigit:
                    case FormatToken.SecondTwoDigit:
                    case FormatToken.SecondDigit:
                    case FormatToken.MeridiemAmPm:
                    case FormatToken.MeridiemShort:
                    case FormatToken.FixedDenominator:
                    case FormatToken.CurrencyLocale:
                    case FormatToken.ScientificLower:
                        break;
                    case FormatToken.DecimalPoint:
                        if (HasDecimalOrTimeFlag())
                        {
                            i++;
                        }
                        break;
                    case FormatToken.ScientificE:
                    case FormatToken.LocaleCode:
                        i += 2;
                        break;
                    case FormatToken.MonthTwoDigit:
                    case FormatToken.MonthDigit:
                    case FormatToken.YearShort:
                    case FormatToken.YearFull:
                    case FormatToken.UnderscoreSpacer:
                    case FormatToken.RepeatFill:
                    case FormatToken.ElapsedHours:
                    case FormatToken.ElapsedMinutes:
                    case FormatToken.ElapsedSeconds:
                        i++;
                        break;
                    case FormatToken.EscapedChar:
                        if ((char)tokens[i++] == '(')
                        {
                            return true;
                        }
                        break;
                    case FormatToken.QuotedLiteral:
                        {
                            int length = (int)tokens[i++];
                            i += length;
                            break;
                        }
                    case FormatToken.ConditionalSkip:
                        i++;
                        i = (int)tokens[i++];
                        break;
                    default:
                        return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads one token at the cursor, matching letters through settings.ToUpper. Returns false
        /// at the end, at ';' and at 'N', and ParseSection rejects a section stopped by 'N'.
        /// Multi-letter tokens consume their own chars and return early; single-char tokens reach
        /// the shared Advance at the bottom. An unmatched char yields None without moving the
        /// cursor, leaving ParseSection to treat it as a literal or bracket.
        /// </summary>
        internal bool ParseToken(CalculationSettings settings, ref FormulaCursor cursor, out FormatToken token, bool invariant)
        {
            char original = cursor.Current();
            char upper = settings.ToUpper(original);
            int count;
            switch (upper)
            {
                case '\0':
                case ';':
                case 'N':
                    token = FormatToken.None;
                    return false;
                case '"':
                    token = FormatToken.QuotedLiteral;
                    break;
                case '#':
                    token = FormatToken.DigitHash;
                    break;
                case '%':
                    token = FormatToken.Percent;
                    break;
                case '0':
                    token = FormatToken.DigitZero;
                    break;
                case '/':
                    token = FormatToken.FractionSlash;
                    break;
                case '*':
                    token = FormatToken.RepeatFill;
                    break;
                case '?':
                    token = FormatToken.DigitSpace;
                    break;
                case '@':
                    token = FormatToken.TextPlaceholder;
                    break;
                case 'B':
                    token = FormatToken.YearFull;
                    break;
                case 'Y':
                    token = FormatToken.YearShort;
                    break;
                case '_':
                    token = FormatToken.UnderscoreSpacer;
                    break;
                case '\\':
                    token = FormatToken.EscapedChar;
                    break;
                case 'E':
                    // Case matters for E: uppercase gives the exponent marker, lowercase gives
                    // ScientificLower, which ParseSection treats as a year field.
                    token = original == upper ? FormatToken.ScientificE : FormatToken.ScientificLower;
                    break;
                // Only the full word GENERAL gives General; a lone g gives GeneralLower and
                // consumes one char.
                case 'G':
                    if (cursor.TryAcceptText("GENERAL"))
                    {
                        token = FormatToken.General;
                        return true;
                    }
                    token = FormatToken.GeneralLower;
                    break;
                // Meridiem and weekday forms are tried longest first; three a's give the short
                // weekday and each further a upgrades it to the full name; a lone a yields None
                // unconsumed and so becomes literal text.
                case 'A':
                    if (cursor.TryAcceptText("AM/PM"))
                    {
                        token = FormatToken.MeridiemAmPm;
                    }
                    else if (cursor.TryAcceptText("A/P"))
                    {
                        token = FormatToken.MeridiemShort;
                    }
                    else if (cursor.TryAcceptText("AAA"))
                    {
                        token = FormatToken.WeekdayShort;
                        while (cursor.TryAcceptText("A"))
                        {
                            token = FormatToken.WeekdayFull;
                        }
                    }
                    else
                    {
                        token = FormatToken.None;
                    }
                    return true;
                // Run of d's: 1 is the day number, 2 the two-digit day, 3 the short day name, 4 or
                // more the full name.
                case 'D':
                    cursor.Advance();
                    count = 1;
                    while (upper == settings.ToUpper(cursor.Current()))
                    {
                        cursor.Advance();
                        count++;
                    }
                    switch (count)
                    {
                        case 1:
                            token = FormatToken.DayDigit;
                            break;
                        case 2:
                            token = FormatToken.DayTwoDigit;
                            break;
                        case 3:
                            token = FormatToken.DayShortName;
                            break;
                        default:
                            token = FormatToken.DayFullName;
                            break;
                    }
                    return true;
                // Any run of two or more h's gives the two-digit hour.
                case 'H':
                    cursor.Advance();
                    token = FormatToken.HourDigit;
                    while (upper == settings.ToUpper(cursor.Current()))
                    {
                        cursor.Advance();
                        token = FormatToken.HourTwoDigit;
                    }
                    return true;
                // Run of m's: 1 and 2 are numbers, 3 the short month name, 5 the initial, 4 or 6
                // and more the full name; whether a number run means month or minutes is settled
                // later in ParseSection.
                case 'M':
                    cursor.Advance();
                    count = 1;
                    while (upper == settings.ToUpper(cursor.Current()))
                    {
                        cursor.Advance();
                        count++;
                    }
                    switch (count)
                    {
                        case 1:
                            token = FormatToken.MonthDigit;
                            break;
                        case 2:
                            token = FormatToken.MonthTwoDigit;
                            break;
                        case 3:
                            token = FormatToken.MonthShortName;
                            break;
                        case 5:
                            token = FormatToken.MonthInitial;
                            break;
                        default:
                            token = FormatToken.MonthFullName;
                            break;
                    }
                    return true;
                case 'S':
                    cursor.Advance();
                    token = FormatToken.SecondDigit;
                    while (upper == settings.ToUpper(cursor.Current()))
                    {
                        cursor.Advance();
                        token = FormatToken.SecondTwoDigit;
                    }
                    return true;
                // Only the decimal separator is a token here, '.' for invariant text or the
                // locale's separator otherwise; any other char returns None unconsumed.
                default:
                    char decimalSeparator = invariant ? '.' : settings.DecimalSeparator();
                    if (original != decimalSeparator)
                    {
                        token = FormatToken.None;
                        return true;
                    }
                    token = FormatToken.DecimalPoint;
                    break;
            }
            cursor.Advance();
            return true;
        }
        /// <summary>
        /// Invariant text accepts only ',' as the thousands separator; locale text asks the
        /// settings.
        /// </summary>
        internal bool IsSeparatorChar(char c, bool invariant, CalculationSettings settings)
        {
            if (invariant)
            {
                return c == ',';
            }
            return settings.IsThousandsSeparator(c);
        }
        /// <summary>
        /// Maps a no-break space to a plain space, applied to thousands separators in rendered
        /// output.
        /// </summary>
        internal char NormalizeSpace(char c)
        {
            if (c == '\u00a0')
            {
                return ' ';
            }
            return c;
        }
        /// <summary>
        /// Compares token streams and the attributes parsing sets; the digit counts and the
        /// has-flags are not compared here.
        /// </summary>
        internal bool IsSameSection(ref FormatSection other)
        {
            if (tokens.Length != other.tokens.Length || Kind() != other.Kind() || dateFlags != other.dateFlags || color != other.color || useThousands != other.useThousands || condition != other.condition || conditionValue != other.conditionValue || denominator != other.denominator || scale != other.scale)
            {
                return false;
            }
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i] != other.tokens[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Maps value into the range 1 to period using a non-negative remainder, so negative inputs
        /// wrap too. Examples with period 3: value 4 gives 2, value -1 gives 3, value 0 gives 1.
        /// </summary>
        internal static int WrapIndex(int period, int value)
        {
            int result = value % period;
            if (result < 0)
            {
                result += period;
            }
            return result + 1;
        }
        /// <summary>
        /// Multiplies value in place by ten to the power digits, which may be negative, then rounds
        /// it to a whole number through DoubleBits and returns it as a long. Example: 3.14159 with
        /// 2 gives 314.
        /// </summary>
        internal static long ToBitsScaled(ref double value, int digits)
        {
            MathHelper.ScaleByPowerOfTen(ref value, digits);
            MathHelper.DoubleBits bits = default(MathHelper.DoubleBits);
            bits.SetBits((ulong)MathHelper.DoubleToBits(value));
            bits.Round(0);
            return bits.ToInt64();
        }
        /// <summary>
        /// Renders one number with this section into state.text. Number sections first scale, split
        /// or round the value into state.digits and then walk the tokens, each placeholder taking
        /// digits from there; date and time sections build a DateHelper from the serial value and
        /// let each token print its field. Returns false when the value cannot be shown, such as an
        /// infinite scaled result or an invalid date, and on unhandled tokens.
        /// </summary>
        internal bool RenderNumber(Workbook2 book, double value, ref RenderState state, RenderOptions options, bool showSign, int sectionIndex, bool showZero)
        {
            WorkbookContext context = book.owningSet;
            ApplyColor(ref state, book);
            CharBuffer output = state.text;
            bool negative = false;
            // The sign is kept aside: value becomes its magnitude and a minus sign is written
            // later only when showSign allows it.
            if (value < 0.0)
            {
                value = -value;
                negative = true;
            }
            else if (!showZero && sectionIndex != 2 && value == 0.0)
            {
                return true;
            }
            // A section with no tokens prints at most a minus sign, and section 1 never prints it.
            if (tokens.Length == 0)
            {
                if (negative && showSign && sectionIndex != 1)
                {
                    output.Append('-');
                }
                return true;
            }
            DateHelper date = default(DateHelper);
            int placesLeft = 0;
            int available = 0;
            int digitIndex = 0;
            int integerLength = 0;
            int exponent = 0;
            bool wroteDigit = false;
            bool wroteSpace = false;
            bool inFraction = false;
            bool padPlaceholder = true;
            bool padZero = true;
            double denominatorValue = 1.0;
            bool groupThousands = useThousands;
            char exponentSign = '\0';
            CalculationSettings settings = context.method_79();
            if (!HasDecimalOrTimeFlag())
            {
                // Each trailing thousands separator divides by 1000. Example: "0," with 12345
                // gives 12.345, shown as 12. A non-finite result fails, and a finite result below
                // 2.2250738585072014e-308 becomes an unsigned zero.
                if (scale != 0)
                {
                    MathHelper.ScaleByPowerOfTen(ref value, scale * -3);
                    if (value <= double.MaxValue)
                    {
                        if (!(value >= 2.2250738585072014e-308))
                        {
                            value = 0.0;
                            negative = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                if (HasPercentFlag())
                {
                    value *= 100.0;
                    if (!(value <= double.MaxValue))
                    {
                        return false;
                    }
                }
                state.digits.SetLength(0);
                // The Scientific flag marks a fraction here: the whole part is split off and the
                // remainder becomes a numerator over the fixed denominator or over one from
                // MathHelper.ApproximateFraction, limited to 10 to the power of the denominator
                // placeholder count (at most 7) minus 1, such as 99 for "??". Example "# ?/4" with
                // 2.97: 0.97 times 4 rounds to 4, equal to the denominator, so the numerator
                // becomes 0 and the whole part 3.
                if (HasScientificFlag())
                {
                    double whole = Math.Floor(value);
                    value -= whole;
                    if (denominator != 0)
                    {
                        denominatorValue = denominator;
                        value = Math.Floor(value * denominatorValue + 0.5);
                        if (value == denominatorValue)
                        {
                            value = 0.0;
                            whole++;
                        }
                    }
                    else
                    {
                        MathHelper.ApproximateFraction(value, out value, out denominatorValue, MathHelper.Pow10(Math.Min((int)decimalDigits, 7)) - 1.0);
                    }
                    // A denominator of 1 means the remainder is whole; it joins the whole part and
                    // no fraction prints.
                    if (denominatorValue == 1.0)
                    {
                        whole += value;
                        value = 0.0;
                    }
                    // The whole part is written unless it is zero with a nonzero numerator; a zero
                    // whole with a zero numerator is written only when the numerator does not
                    // start with '0'.
                    if (integerDigits != 0)
                    {
                        if (whole != 0.0 || (value == 0.0 && !leadingZeroDigit))
                        {
                            state.digits.AppendWhole(whole);
                            integerLength = available = state.digits.Length();
                        }
                    }
                    else
                    {
                        // Without a whole-number placeholder the fraction is improper: 2.5 with
                        // "?/?", if the approximation gives 1/2, becomes 1 + 2 × 2 = 5 over 2.
                        value += whole * denominatorValue;
                        if (value == 0.0)
                        {
                            negative = false;
                        }
                        else if (!(value < double.PositiveInfinity))
                        {
                            return false;
                        }
                    }
                }
                else if (!IsLiteralKind())
                {
                    // When MathHelper.HighBits returns 0 no digits are generated here and
                    // state.digits stays empty.
                    uint bits = MathHelper.HighBits(ref value);
                    if (bits != 0u)
                    {
                        exponent = MathHelper.DecimalExponent(bits, ref value);
                        // The Fraction flag, set by an uppercase E, means exponent notation: the
                        // mantissa gets WrapIndex(integerDigits, exponent) integer digits so the
                        // exponent becomes a multiple of the integer placeholder count. Example
                        // "##0.0E+0" with 12345: exponent 4 gives 2 integer digits, 3 significant
                        // digits round to 123, and the exponent becomes 3, shown as 12.3E+3.
                        if (HasFractionFlag())
                        {
                            int mantissaDigits = integerDigits;
                            if (mantissaDigits != 0)
                            {
                                mantissaDigits = WrapIndex(mantissaDigits, exponent);
                            }
                            available = Math.Min(mantissaDigits + decimalDigits, 15);
                            if (available != 0)
                            {
                                long digits = ToBitsScaled(ref value, available - (exponent + 1));
                                state.digits.AppendLong(digits);
                                // Rounding can add a digit, as 9.99 kept to two digits gives 100;
                                // the exponent rises and the integer digit count is worked out
                                // again.
                                if (state.digits.Length() > available)
                                {
                                    exponent++;
                                    if (integerDigits != 0)
                                    {
                                        mantissaDigits = WrapIndex(integerDigits, exponent);
                                    }
                                }
                                integerLength = Math.Min(mantissaDigits, available);
                                while (available > integerLength && state.digits.CharAt(available - 1) == '0')
                                {
                                    available--;
                                }
                                exponent -= mantissaDigits - 1;
                            }
                        }
                        else if (exponent + decimalDigits < 15)
                        {
                            long digits = ToBitsScaled(ref value, decimalDigits);
                            if (digits != 0L)
                            {
                                state.digits.AppendLong(digits);
                                integerLength = state.digits.Length() - decimalDigits;
                                if (integerLength < 0)
                                {
                                    state.digits.Insert(0, '0', -integerLength);
                                    integerLength = 0;
                                }
                                available = state.digits.Length();
                                while (available > integerLength && state.digits.CharAt(available - 1) == '0')
                                {
                                    available--;
                                }
                            }
                            else if (integerDigits != 0 || hasDecimalPoint || hasDigitLiteral)
                            {
                                negative = false;
                            }
                        }
                        else
                        {
                            long digits = ToBitsScaled(ref value, 15 - (exponent + 1));
                            state.digits.AppendLong(digits);
                            if (state.digits.Length() > 15)
                            {
                                exponent++;
                            }
                            integerLength = exponent + 1;
                            if (integerLength < 0)
                            {
                                state.digits.Insert(0, '0', -integerLength);
                                integerLength = 0;
                            }
                            available = state.digits.Length();
                            if (available >= integerLength)
                            {
                                while (available > integerLength && state.digits.CharAt(available - 1) == '0')
                                {
                                    available--;
                                }
                            }
                            else
                            {
                                state.digits.Append('0', integerLength - available);
                                available = integerLength;
                            }
                        }
                        // From here available counts the integer digits still to print and
                        // digitIndex walks state.digits.
                        state.digits.SetLength(available);
                        available = integerLength;
                    }
                    // An exponent section whose mantissa produced no digits, as for zero, gets a
                    // single '0'.
                    if (available <= 0 && HasFractionFlag() && state.digits.Length() == 0 && (integerDigits | decimalDigits) != 0)
                    {
                        state.digits.Append('0');
                        integerLength = 1;
                        available = 1;
                    }
                }
                // placesLeft counts integer placeholders still ahead; surplus digits all print at
                // the first placeholder.
                placesLeft = integerDigits;
                if (negative && showSign)
                {
                    output.Append('-');
                }
            }
            else
            {
                bool use1904 = (options & RenderOptions.Use1904) != 0;
                // Clock formats need a non-negative, valid serial; with fractional-second digits
                // the time is first rounded to that many decimals of a second.
                if ((dateFlags & DateFlags.Elapsed) == DateFlags.None)
                {
                    if (!negative && DateHelper.IsValidSerial(value, use1904))
                    {
                        if (scale == 0)
                        {
                            date.SetSerial(value, use1904);
                        }
                        else
                        {
                            value *= 86400.0;
                            MathHelper.RoundToDecimals(ref value, scale);
                            date.SetSerial(value / 86400.0, use1904);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Only a bare [h], [m] or [s] with no fractional seconds accepts negative or
                    // out-of-range values; any other elapsed format gets the same checks as a
                    // clock format. Example: "[h]:mm" also sets MinutesOnly, so a negative value
                    // fails.
                    if ((dateFlags != (DateFlags.SecondsOnly | DateFlags.Elapsed) && dateFlags != (DateFlags.MinutesOnly | DateFlags.Elapsed) && dateFlags != (DateFlags.HoursOnly | DateFlags.Elapsed)) || scale != 0)
                    {
                        if (negative || !DateHelper.IsValidSerial(value, use1904))
                        {
                            return false;
                        }
                    }
                    // value becomes a whole count of the smallest shown unit, then splits into
                    // elapsed units and a remainder for the clock fields. Example: 1.51 days with
                    // "[h]:mm" is 130464 seconds, or 36.24 hours, so value is 36 and the date
                    // holds 0.24 hours, shown as 36:14.
                    double unitsPerDay = 86400.0 * MathHelper.Pow10(scale);
                    value = Math.Floor(value * unitsPerDay + 0.5);
                    double elapsedUnits;
                    if ((dateFlags & DateFlags.HoursOnly) != DateFlags.None)
                    {
                        elapsedUnits = 24.0;
                    }
                    else if ((dateFlags & DateFlags.MinutesOnly) != DateFlags.None)
                    {
                        elapsedUnits = 1440.0;
                    }
                    else
                    {
                        elapsedUnits = 86400.0;
                    }
                    // Only bare seconds with no fractional digits have equal units, leaving no
                    // remainder for the clock fields.
                    if (unitsPerDay == elapsedUnits)
                    {
                        date.SetSerial(0.0, use1904);
                    }
                    else
                    {
                        value *= elapsedUnits / unitsPerDay;
                        date.SetSerial((value - Math.Floor(value)) / elapsedUnits, use1904);
                        value = Math.Floor(value);
                    }
                }
            }
            int i = 0;
            while (i < tokens.Length)
            {
                FormatToken token = tokens[i++];
                switch (token)
                {
                    // A pending exponent sign is written before the first exponent digit. In the
                    // integer part, surplus digits go out at the first placeholder, with
                    // separators where a multiple of three digits remains; then a placeholder
                    // takes a digit when its position holds one, else '0' prints 0, '?' a space
                    // and '#' nothing. After the point the pad flags are off, so placeholders take
                    // digits left to right. Example: 1.5 with "0.0#" gives "1.5".
                    case FormatToken.DigitZero:
                    case FormatToken.DigitHash:
                    case FormatToken.DigitSpace:
                        if (exponentSign != '\0')
                        {
                            output.Append(exponentSign);
                            exponentSign = '\0';
                        }
                        if (groupThousands)
                        {
                            for (; available > placesLeft; available--)
                            {
                                if (wroteDigit && char.IsDigit(output.CharAt(output.Length() - 1)) && available % 3 == 0)
                                {
                                    output.Append(NormalizeSpace(settings.ThousandsSeparator()));
                                }
                                output.Append(state.digits.CharAt(digitIndex++));
                                wroteDigit = true;
                            }
                        }
                        else if (available > placesLeft)
                        {
                            output.Append(ref state.digits, digitIndex, available - placesLeft);
                            wroteDigit = true;
                            digitIndex += available - placesLeft;
                            available = placesLeft;
                        }
                        if (available > 0 && (available == placesLeft || ((token == FormatToken.DigitZero) ? !padZero : !padPlaceholder)))
                        {
                            if (groupThousands && wroteDigit && char.IsDigit(output.CharAt(output.Length() - 1)) && available % 3 == 0)
                            {
                                output.Append(NormalizeSpace(settings.ThousandsSeparator()));
                            }
                            output.Append(state.digits.CharAt(digitIndex++));
                            wroteDigit = true;
                            available--;
                        }
                        else if (token == FormatToken.DigitZero)
                        {
                            if (groupThousands && wroteDigit && char.IsDigit(output.CharAt(output.Length() - 1)) && placesLeft % 3 == 0)
                            {
                                output.Append(NormalizeSpace(settings.ThousandsSeparator()));
                            }
                            output.Append('0');
                            wroteDigit = true;
                        }
                        else if (token == FormatToken.DigitSpace)
                        {
                            output.Append(' ');
                            wroteSpace = true;
                        }
                        placesLeft--;
                        break;
                    // In date and time sections the point prints fractional seconds using its
                    // stored count: 1 digit is tenths, 2 is hundredths with a leading zero below
                    // 100 ms, 3 is zero-padded milliseconds. Example: 47 ms with two digits prints
                    // "04".
                    case FormatToken.DecimalPoint:
                        if (HasDecimalOrTimeFlag())
                        {
                            output.Append(settings.DecimalSeparator());
                            available = (int)tokens[i++];
                            if (available == 0)
                            {
                                break;
                            }
                            int millis = date.Millisecond();
                            if (available == 2)
                            {
                                if (millis < 100)
                                {
                                    output.Append('0');
                                }
                                output.AppendInt(millis / 10);
                                break;
                            }
                            if (available == 1)
                            {
                                output.AppendInt(millis / 100);
                                break;
                            }
                            if (millis < 100)
                            {
                                if (millis < 10)
                                {
                                    output.Append("00");
                                }
                                else
                                {
                                    output.Append('0');
                                }
                            }
                            output.AppendInt(millis);
                            break;
                        }
                        // Number point: integer digits not yet printed go out first, as 12.3 with
                        // ".0" gives "12.3"; then the decimal digits become the source and
                        // grouping stops.
                        if (!inFraction)
                        {
                            if (available > 0)
                            {
                                output.Append(ref state.digits, digitIndex, available);
                                digitIndex += available;
                            }
                            placesLeft = decimalDigits;
                            available = state.digits.Length() - digitIndex;
                            padZero = false;
                            padPlaceholder = false;
                            inFraction = true;
                        }
                        groupThousands = false;
                        output.Append(settings.DecimalSeparator());
                        break;
                    // Switches the digit source to the denominator; padZero stays on and
                    // padPlaceholder goes off, so '?' and '#' denominators fill from the left and
                    // '?' pads with trailing spaces, while '0' ones are zero-padded on the left.
                    // Example: denominator 4 prints "4 " with "??" and "04" with "00".
                    case FormatToken.FractionSlash:
                        output.Append('/');
                        placesLeft = decimalDigits;
                        state.digits.SetLength(0);
                        state.digits.AppendWhole(denominatorValue);
                        available = state.digits.Length();
                        digitIndex = 0;
                        padPlaceholder = false;
                        padZero = true;
                        break;
                    case FormatToken.Percent:
                        output.Append('%');
                        break;
                    // A '+' in the code shows the sign of a non-negative exponent; a negative one
                    // always gets '-'. Exponent digits are right-aligned to the placeholder count
                    // with zeros, so exponent 3 with "E+00" prints "E+03".
                    case FormatToken.ScientificE:
                        output.Append('E');
                        if (exponent >= 0 && (char)tokens[i] == '+')
                        {
                            exponentSign = '+';
                        }
                        else if (exponent < 0)
                        {
                            exponentSign = '-';
                            exponent = -exponent;
                        }
                        i++;
                        state.digits.SetLength(0);
                        state.digits.AppendInt(exponent);
                        available = state.digits.Length();
                        placesLeft = (int)tokens[i++];
                        digitIndex = 0;
                        padZero = true;
                        padPlaceholder = true;
                        break;
                    // Marks the state scaled so RenderScaled may retry with fewer digits.
                    case FormatToken.General:
                        output.AppendGeneral(value, state.GetSectionIndex(), settings);
                        state.SetScaled(true);
                        break;
                    case FormatToken.GeneralLower:
                    case FormatToken.CurrencyLocale:
                        break;
                    case FormatToken.MonthInitial:
                        output.Append(settings.MonthName(date.Month())[0]);
                        break;
                    case FormatToken.MonthFullName:
                        output.Append(settings.MonthName(date.Month()));
                        break;
                    case FormatToken.MonthShortName:
                        output.Append(settings.AbbreviatedMonthName(date.Month()));
                        break;
                    // The flag slot chooses month (0) or minutes (1).
                    case FormatToken.MonthTwoDigit:
                    case FormatToken.MonthDigit:
                        {
                            int number = (tokens[i++] == 0) ? date.Month() : date.Minute();
                            if (token == FormatToken.MonthTwoDigit && number < 10)
                            {
                                output.Append('0');
                            }
                            output.AppendInt(number);
                            break;
                        }
                    case FormatToken.DayFullName:
                    case FormatToken.WeekdayFull:
                        output.Append(settings.DayName(date.Weekday()));
                        break;
                    case FormatToken.DayShortName:
                    case FormatToken.WeekdayShort:
                        output.Append(settings.AbbreviatedDayName(date.Weekday()));
                        break;
                    case FormatToken.DayTwoDigit:
                        if (date.Day() < 10)
                        {
                            output.Append('0');
                        }
                        output.AppendInt(date.Day());
                        break;
                    case FormatToken.DayDigit:
                        output.AppendInt(date.Day());
                        break;
                    // Flag 1 prints the full year, with "0000" for year 0; flag 0 prints the last
                    // two digits zero-padded. YearFull adds 543 before either.
                    case FormatToken.YearShort:
                    case FormatToken.YearFull:
                        {
                            int year = date.Year();
                            if (token == FormatToken.YearFull)
                            {
                                year += 543;
                            }
                            if (tokens[i++] != 0)
                            {
                                if (year == 0)
                                {
                                    output.Append("0000");
                                }
                                else
                                {
                                    output.AppendInt(year);
                                }
                            }
                            else
                            {
                                year %= 100;
                                if (year < 10)
                                {
                                    output.Append('0');
                                }
                                output.AppendInt(year);
                            }
                            break;
                        }
                    // With AM/PM in the section hours run from 1 to 12, so 0 prints 12 and 13
                    // prints 1.
                    case FormatToken.HourTwoDigit:
                    case FormatToken.HourDigit:
                        {
                            int hour = date.Hour();
                            if ((kind & SectionKind.Meridiem) != SectionKind.None)
                            {
                                hour %= 12;
                                if (hour == 0)
                                {
                                    hour = 12;
                                }
                            }
                            if (token == FormatToken.HourTwoDigit && hour < 10)
                            {
                                output.Append('0');
                            }
                            output.AppendInt(hour);
                            break;
                        }
                    case FormatToken.SecondTwoDigit:
                        if (date.Second() < 10)
                        {
                            output.Append('0');
                        }
                        output.AppendInt(date.Second());
                        break;
                    case FormatToken.SecondDigit:
                        output.AppendInt(date.Second());
                        break;
                    case FormatToken.MeridiemAmPm:
                        output.Append((date.Hour() >= 12) ? "PM" : "AM");
                        break;
                    case FormatToken.MeridiemShort:
                        output.Append((date.Hour() >= 12) ? "P" : "A");
                        break;
                    // Under NegativeSection the spacer's position is recorded and its char printed
                    // for RenderCell to blank later; without either section option one space
                    // prints; under PositiveSection nothing prints.
                    case FormatToken.UnderscoreSpacer:
                        if ((options & RenderOptions.NegativeSection) != 0)
                        {
                            char spacer = (char)tokens[i];
                            state.AddFill(output.Length());
                            output.Append(spacer);
                        }
                        else if ((options & RenderOptions.PositiveSection) == 0)
                        {
                            output.Append(' ');
                        }
                        i++;
                        break;
                    // A fill prints nothing now; under AllowColor its position and char are
                    // recorded for ExpandFillAt.
                    case FormatToken.RepeatFill:
                        if ((options & RenderOptions.AllowColor) != 0)
                        {
                            state.AddChar(output.Length(), (char)tokens[i]);
                        }
                        i++;
                        break;
                    case FormatToken.EscapedChar:
                        output.Append((char)tokens[i++]);
                        break;
                    case FormatToken.QuotedLiteral:
                        {
                            int length = (int)tokens[i++];
                            while (length != 0)
                            {
                                output.Append((char)tokens[i++]);
                                length--;
                            }
                            break;
                        }
                    // value here is the floored count of elapsed units, zero-padded to the bracket
                    // width. Example: "[hh]" with 5 hours prints "05".
                    case FormatToken.ElapsedHours:
                    case FormatToken.ElapsedMinutes:
                    case FormatToken.ElapsedSeconds:
                        {
                            if (negative)
                            {
                                output.Append('-');
                            }
                            int start = output.Length();
                            output.AppendWhole(value);
                            int padding = (int)tokens[i++] - (output.Length() - start);
                            if (padding > 0)
                            {
                                output.Insert(start, '0', padding);
                            }
                            break;
                        }
                    // Start of a fraction block: placesLeft becomes the numerator width and end
                    // marks where the block stops. A zero numerator after a shown whole part
                    // blanks the block, or fills it with spaces of equal width when the section
                    // has '?', unless a '0' numerator placeholder keeps it. When no whole digit
                    // was written, literals before the numerator are dropped or become spaces.
                    // Examples with "# ?/?": 3 prints "3" and four spaces, 0.5 prints " 1/2".
                    case FormatToken.ConditionalSkip:
                        {
                            groupThousands = false;
                            placesLeft = (int)tokens[i++];
                            int end = (int)tokens[i++];
                            if (value == 0.0 && integerDigits != 0)
                            {
                                int scan = i;
                                int width = 0;
                                bool blank = true;
                                bool afterSlash = false;
                                while (blank && scan < end)
                                {
                                    FormatToken inner = tokens[scan++];
                                    switch (inner)
                                    {
                                        case FormatToken.FixedDenominator:
                                            width += MathHelper.DigitCount((uint)denominator) + 1;
                                            break;
                                        case FormatToken.RepeatFill:
                                            scan++;
                                            break;
                                        case FormatToken.UnderscoreSpacer:
                                        case FormatToken.EscapedChar:
                                            width++;
                                            scan++;
                                            break;
                                        case FormatToken.QuotedLiteral:
                                            {
                                                int length = (int)tokens[scan++];
                                                width += length;
                                                scan += length;
                                                break;
                                            }
                                        case FormatToken.DigitZero:
                                            if (afterSlash)
                                            {
                                                width++;
                                            }
                                            else
                                            {
                                                // A '0' numerator with no whole digit written
                                                // resumes at that '0' so it prints, skipping the
                                                // literals before it.
                                                if (!wroteDigit && leadingZeroDigit)
                                                {
                                                    i = scan - 1;
                                                }
                                                blank = false;
                                            }
                                            break;
                                        case FormatToken.DigitHash:
                                        case FormatToken.DigitSpace:
                                            width++;
                                            break;
                                        case FormatToken.FractionSlash:
                                            afterSlash = true;
                                            width++;
                                            break;
                                    }
                                }
                                if (blank)
                                {
                                    i = end;
                                    if (hasSpacePlaceholder)
                                    {
                                        output.Append(' ', width);
                                    }
                                    break;
                                }
                            }
                            else if (!wroteDigit)
                            {
                                int width = 0;
                                bool found = false;
                                while (!found && i < end)
                                {
                                    FormatToken inner = tokens[i++];
                                    switch (inner)
                                    {
                                        case FormatToken.DigitZero:
                                        case FormatToken.DigitHash:
                                            if (wroteSpace || integerDigits == 0)
                                            {
                                                output.Append(' ', width);
                                            }
                                            i--;
                                            found = true;
                                            break;
                                        case FormatToken.DigitSpace:
                                            output.Append(' ', width);
                                            i--;
                                            found = true;
                                            break;
                                        case FormatToken.FractionSlash:
                                            i--;
                                            found = true;
                                            break;
                                        case FormatToken.RepeatFill:
                                            i++;
                                            break;
                                        case FormatToken.UnderscoreSpacer:
                                        case FormatToken.EscapedChar:
                                            width++;
                                            i++;
                                            break;
                                        case FormatToken.QuotedLiteral:
                                            {
                                                int length = (int)tokens[i++];
                                                width += length;
                                                i += length;
                                                break;
                                            }
                                    }
                                }
                            }
                            state.digits.SetLength(0);
                            state.digits.AppendWhole(value);
                            available = state.digits.Length();
                            digitIndex = 0;
                            break;
                        }
                    // Prints the fixed denominator and clears the digit source so later
                    // placeholders take nothing from it.
                    case FormatToken.FixedDenominator:
                        output.AppendInt(denominator);
                        digitIndex = 0;
                        available = 0;
                        state.digits.SetLength(0);
                        break;
                    // In date and time sections later tokens use the settings for the locale whose
                    // 32-bit id is rebuilt from the two halves; number sections skip it.
                    case FormatToken.LocaleCode:
                        if (HasDecimalOrTimeFlag())
                        {
                            settings = context.GetLocaleFor((int)tokens[i] | (int)tokens[i + 1] << 16);
                        }
                        i += 2;
                        break;
                    // A lowercase e field prints the full year, with "0000" for year 0.
                    case FormatToken.ScientificLower:
                        {
                            int year = date.Year();
                            if (year == 0)
                            {
                                output.Append("0000");
                            }
                            else
                            {
                                output.AppendInt(year);
                            }
                            break;
                        }
                    default:
                        return false;
                }
            }
            state.text = output;
            return true;
        }
        /// <summary>
        /// Renders text with this section after applying its color: '@' and General insert the
        /// text, literals, spacers and fills behave as in RenderNumber, and any other token fails.
        /// </summary>
        internal bool RenderText(Workbook2 book, ref CharBuffer text, ref RenderState state, RenderOptions options)
        {
            ApplyColor(ref state, book);
            CharBuffer output = state.GetText();
            int i = 0;
            while (i < tokens.Length)
            {
                FormatToken token = tokens[i++];
                switch (token)
                {
                    case FormatToken.UnderscoreSpacer:
                        if ((options & RenderOptions.NegativeSection) != 0)
                        {
                            state.AddFill(output.Length());
                            output.Append((char)tokens[i]);
                        }
                        else if ((options & RenderOptions.PositiveSection) == 0)
                        {
                            output.Append(' ');
                        }
                        i++;
                        break;
                    case FormatToken.RepeatFill:
                        if ((options & RenderOptions.AllowColor) != 0)
                        {
                            state.AddChar(output.Length(), (char)tokens[i]);
                        }
                        i++;
                        break;
                    case FormatToken.EscapedChar:
                        output.Append((char)tokens[i++]);
                        break;
                    case FormatToken.QuotedLiteral:
                        {
                            int length = (int)tokens[i++];
                            while (length != 0)
                            {
                                output.Append((char)tokens[i++]);
                                length--;
                            }
                            break;
                        }
                    case FormatToken.General:
                    case FormatToken.TextPlaceholder:
                        output.Append(ref text);
                        break;
                    default:
                        return false;
                }
            }
            state.SetText(output);
            return true;
        }
        /// <summary>
        /// Named colors map straight to fixed colors; a numbered color reads the workbook palette
        /// at color minus Black, so [Color10], stored as 18, reads palette entry 17; with no
        /// workbook a numbered color sets no color.
        /// </summary>
        internal void ApplyColor(ref RenderState state, Workbook2 book)
        {
            if (color == ColorIndex.NoColor)
            {
                state.SetHasColor(false);
                return;
            }
            state.SetHasColor(true);
            switch (color)
            {
                case ColorIndex.Black:
                    state.SetColor(SpreadsheetGear.Colors.Black);
                    return;
                case ColorIndex.Blue:
                    state.SetColor(SpreadsheetGear.Colors.Blue);
                    return;
                case ColorIndex.Cyan:
                    state.SetColor(SpreadsheetGear.Colors.Cyan);
                    return;
                case ColorIndex.Lime:
                    state.SetColor(SpreadsheetGear.Colors.Lime);
                    return;
                case ColorIndex.Magenta:
                    state.SetColor(SpreadsheetGear.Colors.Magenta);
                    return;
                case ColorIndex.Red:
                    state.SetColor(SpreadsheetGear.Colors.Red);
                    return;
                case ColorIndex.White:
                    state.SetColor(SpreadsheetGear.Colors.White);
                    return;
                case ColorIndex.Yellow:
                    state.SetColor(SpreadsheetGear.Colors.Yellow);
                    return;
            }
            if (book != null)
            {
                state.SetColor(book.GetPaletteColor(color - ColorIndex.Black));
                return;
            }
            state.SetHasColor(false);
        }
        /// <summary>
        /// Decides whether this section takes value and whether a minus sign may show. Without a
        /// condition, the last numeric section always matches; of two, the first takes values &gt;=
        /// 0; of three, the first takes values &gt; 0 and the second values &lt; 0. With a
        /// condition, the comparison decides, and comparisons against zero or below can clear
        /// allowSign for later default sections.
        /// </summary>
        internal bool EvaluateCondition(ref double value, int section, int numericSections, out bool showSign, ref bool allowSign)
        {
            switch (condition)
            {
                // [<n] with n at most 0 hides the sign here and in later default sections; with n
                // above 0 the sign shows.
                case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
                    if (conditionValue > 0.0)
                    {
                        showSign = true;
                    }
                    else
                    {
                        allowSign = false;
                        showSign = false;
                    }
                    return value < conditionValue;
                case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
                    if (conditionValue >= 0.0)
                    {
                        showSign = true;
                    }
                    else
                    {
                        allowSign = false;
                        showSign = false;
                    }
                    return value <= conditionValue;
                case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
                    showSign = false;
                    return value == conditionValue;
                // [>=n] and [>n] show the sign here, and with n at most 0 they hide it in later
                // default sections.
                case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
                    showSign = true;
                    if (conditionValue <= 0.0)
                    {
                        allowSign = false;
                    }
                    return value >= conditionValue;
                case FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan:
                    showSign = true;
                    if (conditionValue <= 0.0)
                    {
                        allowSign = false;
                    }
                    return value > conditionValue;
                case FormulaNodes.ArgumentTypes.FunctionKind.NotEqual:
                    showSign = true;
                    if (conditionValue < 0.0)
                    {
                        allowSign = false;
                    }
                    return value != conditionValue;
                default:
                    // Example "0;0" with -3: the first section clears allowSign and fails its >= 0
                    // test, so the second matches and shows "3" without a sign; from the third
                    // section on the sign always shows.
                    showSign = (allowSign || section > 1);
                    if (section == 0)
                    {
                        allowSign = false;
                    }
                    if (section + 1 == numericSections)
                    {
                        return true;
                    }
                    if (numericSections == 2)
                    {
                        return value >= 0.0;
                    }
                    if (section != 0)
                    {
                        return value < 0.0;
                    }
                    return value > 0.0;
            }
        }
        /// <summary>
        /// Parses one section up to ';' or the end into output, the shared scratch buffer, then
        /// copies it into tokens. A token may set the section kind through a TryMark helper, and a
        /// refused flag fails the section. Operand slots known only later, the exponent width, the
        /// fraction end index and the minute flag, are written as placeholders and patched by
        /// index. The section fails on unknown input, an unclosed quote, an exponent or fraction
        /// without digits, or a month-number field in a number section.
        /// </summary>
        internal bool ParseSection(WorkbookContext context, ref FormulaCursor cursor, ref CharBuffer output, int sectionIndex, bool invariant)
        {
            output.SetLength(0);
            CalculationSettings settings = context.method_79();
            FormatToken previous = FormatToken.None;
            // Index of the most recent digit placeholder in output; it starts far below zero so a
            // separator at the very start is not taken as one after a digit.
            int lastDigit = int.MinValue;
            // Indices of operand slots patched later: the exponent width, the fraction block end,
            // and the flag after the latest month-number token.
            int exponentSlot = -1;
            int fractionSlot = -1;
            int minuteSlot = -1;
            // Quoted literals equal to the locale currency symbol; exactly one in a number or
            // empty section marks it as currency.
            int currencyLiterals = 0;
            while (true)
            {
                char current = cursor.Current();
                FormatToken token;
                if (!ParseToken(cursor.GetSymbols(), ref cursor, out token, invariant))
                {
                    if (current != '\0' && current != ';')
                    {
                        return false;
                    }
                    // An exponent with no digits, or a fraction with no denominator, leaves its
                    // slot at zero and rejects the section.
                    if ((HasFractionFlag() && output.CharAt(exponentSlot) == '\0') || (HasScientificFlag() && output.CharAt(fractionSlot) == '\0'))
                    {
                        return false;
                    }
                    bool currencyOnly = currencyLiterals == 1 && (Kind() == SectionKind.Number || Kind() == SectionKind.None);
                    if (currencyOnly)
                    {
                        TryMarkNumberDate();
                    }
                    else if (minuteSlot >= 0)
                    {
                        if (Kind() == SectionKind.None)
                        {
                            TryMarkDecimal();
                        }
                        if (!HasDecimalOrTimeFlag())
                        {
                            return false;
                        }
                    }
                    // Tokens are copied out because output is the shared scratch buffer that the
                    // next parse overwrites.
                    tokens = new FormatToken[output.Length()];
                    for (int j = 0; j < tokens.Length; j++)
                    {
                        tokens[j] = (FormatToken)output.CharAt(j);
                    }
                    return true;
                }
                switch (token)
                {
                    case FormatToken.None:
                        // Bracketed parts are [$text-hex] currency and locale, a comparison, a
                        // color name or [ColorN], or an elapsed unit; anything else, or a missing
                        // ']', fails.
                        if (current == '[')
                        {
                            cursor.Advance();
                            bool recognized = false;
                            FormulaNodes.ArgumentTypes.FunctionKind comparison = FormulaNodes.ArgumentTypes.FunctionKind.None;
                            if (cursor.Current() == '$')
                            {
                                cursor.Advance();
                                // Currency text up to ']' or '-' is stored as CurrencyLocale
                                // followed by a quoted literal. Example: "[$X-1A]" gives
                                // CurrencyLocale, a one-char literal X, then LocaleCode with 0x1A
                                // split into low and high 16-bit halves.
                                if (cursor.Current() != '-')
                                {
                                    if (!TryMarkNumberDate())
                                    {
                                        return false;
                                    }
                                    output.Append((char)FormatToken.CurrencyLocale);
                                    output.Append((char)FormatToken.QuotedLiteral);
                                    int lengthSlot = output.Length();
                                    output.Append('\0');
                                    int length = 0;
                                    current = cursor.Current();
                                    while (current != ']' && current != '-')
                                    {
                                        cursor.Advance();
                                        output.Append(current);
                                        length++;
                                        current = cursor.Current();
                                    }
                                    output.SetCharAt(lengthSlot, (char)length);
                                    recognized = true;
                                }
                                if (cursor.Current() == '-')
                                {
                                    cursor.Advance();
                                    int localeId;
                                    if (!cursor.TryParseHex(out localeId))
                                    {
                                        return false;
                                    }
                                    output.Append((char)FormatToken.LocaleCode);
                                    output.Append((char)localeId);
                                    output.Append((char)(localeId >> 16));
                                    recognized = true;
                                }
                            }
                            else if (cursor.TryParseComparison(ref comparison))
                            {
                                // Conditions are allowed only in the first two sections, once per
                                // section, and never in a text section.
                                if (IsTextKind() || HasCondition() || sectionIndex > 1)
                                {
                                    return false;
                                }
                                cursor.SkipWhitespace();
                                if (cursor.ParseNumberFlags(ref conditionValue, false, true) != FormulaCursor.NumberParseFlags.Invalid)
                                {
                                    condition = comparison;
                                    cursor.SkipWhitespace();
                                    recognized = true;
                                }
                            }
                            else
                            {
                                cursor.SkipWhitespace();
                                int colorIndex = 1;
                                while (colorIndex < ColorNames.Length && !cursor.TryAcceptText(ColorNames[colorIndex]))
                                {
                                    colorIndex++;
                                }
                                if (colorIndex < ColorNames.Length)
                                {
                                    // [ColorN] takes N from 1 to 56 and stores N + 8, after the
                                    // named colors.
                                    if (colorIndex + 1 == ColorNames.Length)
                                    {
                                        if (!cursor.TryParseDigits(out colorIndex) || colorIndex < 1 || colorIndex > 56)
                                        {
                                            return false;
                                        }
                                        colorIndex += 8;
                                    }
                                    color = (ColorIndex)colorIndex;
                                    recognized = true;
                                }
                                else
                                {
                                    FormatToken elapsed = FormatToken.None;
                                    current = cursor.Current();
                                    // An elapsed unit sets its flags and a previous token that
                                    // later month-number parsing checks, so "mm" after [h] reads
                                    // as minutes; the width counts the unit letters, so [hhh]
                                    // stores 3.
                                    if (cursor.Accept('H'))
                                    {
                                        elapsed = FormatToken.ElapsedHours;
                                        previous = FormatToken.HourDigit;
                                        dateFlags |= DateFlags.HoursOnly | DateFlags.Elapsed;
                                    }
                                    else if (cursor.Accept('M'))
                                    {
                                        elapsed = FormatToken.ElapsedMinutes;
                                        previous = FormatToken.None;
                                        dateFlags |= DateFlags.MinutesOnly | DateFlags.Elapsed;
                                    }
                                    else if (cursor.Accept('S'))
                                    {
                                        elapsed = FormatToken.ElapsedSeconds;
                                        previous = FormatToken.SecondDigit;
                                        dateFlags |= DateFlags.SecondsOnly | DateFlags.Elapsed;
                                    }
                                    if (elapsed != FormatToken.None)
                                    {
                                        if (!TryMarkTime())
                                        {
                                            return false;
                                        }
                                        output.Append((char)elapsed);
                                        int repeat = 1;
                                        current = settings.ToUpper(current);
                                        while (cursor.Accept(current))
                                        {
                                            repeat++;
                                        }
                                        output.Append((char)repeat);
                                        recognized = true;
                                    }
                                }
                                cursor.SkipWhitespace();
                            }
                            if (!recognized || !cursor.Accept(']'))
                            {
                                return false;
                            }
                            break;
                        }
                        // A separator right after a digit placeholder: several in a row set scale,
                        // each dividing by 1000; a single one followed by a placeholder turns on
                        // grouping when no decimal point has appeared; a single one followed by
                        // anything else sets scale 1. Examples: "#,##0" groups, "0," divides by
                        // 1000, "0,," by a million. Fraction sections reject it.
                        if (IsSeparatorChar(current, invariant, cursor.GetSymbols()) && lastDigit == output.Length() - 1)
                        {
                            if (HasScientificFlag())
                            {
                                return false;
                            }
                            cursor.Advance();
                            scale = 1;
                            while (cursor.Accept(current))
                            {
                                scale++;
                            }
                            if (scale != 1)
                            {
                                break;
                            }
                            current = cursor.Current();
                            if (current != '#' && current != '?' && current != '0')
                            {
                                break;
                            }
                            scale = 0;
                            if (!hasDecimalPoint)
                            {
                                useThousands = true;
                            }
                            break;
                        }
                        // A literal number right after the slash, before any denominator
                        // placeholder, is a fixed denominator of at most 99999, as in "# ?/8"; the
                        // fraction end index moves past it.
                        if (char.IsDigit(current))
                        {
                            if (HasScientificFlag() && decimalDigits == 0)
                            {
                                if (!cursor.TryParseDigits(out denominator) || denominator > 99999)
                                {
                                    return false;
                                }
                                output.Append((char)FormatToken.FixedDenominator);
                                output.SetCharAt(fractionSlot, (char)output.Length());
                                break;
                            }
                            hasDigitLiteral = true;
                        }
                        // Text matching the whole locale currency symbol becomes a quoted literal
                        // and marks the section as currency.
                        if (context.method_79().CurrencySymbol().Length >= 1 && current == context.method_79().CurrencySymbol()[0] && (kind == SectionKind.None || kind == SectionKind.Number))
                        {
                            int matched = 1;
                            while (matched < context.method_79().CurrencySymbol().Length && cursor.PeekAt(matched) == context.method_79().CurrencySymbol()[matched])
                            {
                                matched++;
                            }
                            if (matched == context.method_79().CurrencySymbol().Length)
                            {
                                TryMarkNumberDate();
                                output.Append((char)FormatToken.QuotedLiteral);
                                output.Append((char)matched);
                                do
                                {
                                    output.Append(cursor.Current());
                                    cursor.Advance();
                                    matched--;
                                }
                                while (matched != 0);
                                break;
                            }
                        }
                        // Any other char is kept as an escaped literal.
                        output.Append((char)FormatToken.EscapedChar);
                        output.Append(current);
                        cursor.Advance();
                        break;
                    case FormatToken.DigitSpace:
                    case FormatToken.DigitZero:
                    case FormatToken.DigitHash:
                        // A placeholder counts toward the exponent width after E, the integer part
                        // before a point or slash, and the decimal or denominator part otherwise;
                        // inside a fraction block each one moves the end index past itself. A
                        // placeholder before the point cancels any scale from earlier separators,
                        // so separators between integer placeholders never scale.
                        if (token == FormatToken.DigitSpace)
                        {
                            hasSpacePlaceholder = true;
                        }
                        if (!TryMarkNumber())
                        {
                            return false;
                        }
                        if (!hasDecimalPoint)
                        {
                            scale = 0;
                        }
                        lastDigit = output.Length();
                        output.Append((char)token);
                        if (exponentSlot >= 0)
                        {
                            output.SetCharAt(exponentSlot, (char)(output.CharAt(exponentSlot) + 1));
                        }
                        else if (!hasDecimalPoint && !HasScientificFlag())
                        {
                            integerDigits++;
                        }
                        else
                        {
                            decimalDigits++;
                        }
                        if (fractionSlot > 0)
                        {
                            output.SetCharAt(fractionSlot, (char)output.Length());
                        }
                        break;
                    // In number sections, or before any month-number field, the point is a decimal
                    // point with no operand. In date and time sections the '0's after it, at most
                    // 3, count as fractional seconds, stored as its operand, and scale rises to
                    // match. A point with digits directly after a month-number field turns that
                    // field into minutes.
                    case FormatToken.DecimalPoint:
                        {
                            output.Append((char)FormatToken.DecimalPoint);
                            if (!HasDecimalOrTimeFlag() && (!IsEmptyKind() || minuteSlot < 0))
                            {
                                if (!TryMarkNumber())
                                {
                                    return false;
                                }
                                hasDecimalPoint = true;
                                break;
                            }
                            int fractionDigits = 0;
                            while (cursor.Accept('0'))
                            {
                                fractionDigits++;
                            }
                            if (fractionDigits > 3)
                            {
                                return false;
                            }
                            output.Append((char)fractionDigits);
                            if (fractionDigits > scale)
                            {
                                scale = (byte)fractionDigits;
                            }
                            if (fractionDigits == 0)
                            {
                                break;
                            }
                            if (previous == FormatToken.MonthTwoDigit || previous == FormatToken.MonthDigit)
                            {
                                output.SetCharAt(minuteSlot, '\u0001');
                                previous = FormatToken.None;
                                dateFlags |= DateFlags.MinutesOnly;
                            }
                            else
                            {
                                previous = token;
                            }
                            break;
                        }
                    // In a number section with no month-number field, a slash starts a fraction:
                    // it needs whole-number placeholders before it and no decimals, counts the
                    // numerator run, and inserts a ConditionalSkip block before the numerator's
                    // leading literals. Example: "# ?/?" becomes '#', ConditionalSkip, 1, end, an
                    // escaped space, '?', '/', '?'. In other sections the slash stays plain.
                    case FormatToken.FractionSlash:
                        if (!HasDecimalOrTimeFlag() && minuteSlot == -1)
                        {
                            if (!TryMarkScientific())
                            {
                                return false;
                            }
                            int numeratorDigits = 1;
                            while (lastDigit > 0 && IsDigitToken((FormatToken)output.CharAt(lastDigit - 1)))
                            {
                                lastDigit--;
                                numeratorDigits++;
                            }
                            leadingZeroDigit = output.CharAt(lastDigit) == (char)FormatToken.DigitZero;
                            integerDigits = (byte)(integerDigits - numeratorDigits);
                            if (integerDigits != 0)
                            {
                                while (lastDigit > 0 && !IsDigitToken((FormatToken)output.CharAt(lastDigit - 1)))
                                {
                                    lastDigit--;
                                }
                            }
                            else
                            {
                                lastDigit = 0;
                            }
                            output.Insert(lastDigit, (char)FormatToken.ConditionalSkip);
                            output.Insert(lastDigit + 1, (char)numeratorDigits);
                            output.Insert(lastDigit + 2, '\0');
                            fractionSlot = lastDigit + 2;
                        }
                        output.Append((char)FormatToken.FractionSlash);
                        break;
                    case FormatToken.Percent:
                        if (!TryMarkPercent())
                        {
                            return false;
                        }
                        output.Append((char)FormatToken.Percent);
                        break;
                    // An uppercase E starts an exponent in a number section that is not a
                    // fraction; a '+' or '-' must follow, stored after it with a width slot that
                    // later placeholders fill.
                    case FormatToken.ScientificE:
                        if (!char.IsUpper(current) || !TryMarkFraction())
                        {
                            return false;
                        }
                        current = cursor.Current();
                        if (current != '+' && current != '-')
                        {
                            return false;
                        }
                        cursor.Advance();
                        output.Append((char)FormatToken.ScientificE);
                        output.Append(current);
                        exponentSlot = output.Length();
                        output.Append('\0');
                        break;
                    // General is allowed only before any other kind-setting token and makes the
                    // section Literal.
                    case FormatToken.General:
                        if (kind != SectionKind.None)
                        {
                            return false;
                        }
                        kind = SectionKind.Literal;
                        output.Append((char)FormatToken.General);
                        break;
                    // Minutes (flag 1) directly after an hour, second or fractional-second point;
                    // otherwise a month (flag 0) that a later seconds field or point may still
                    // turn into minutes through minuteSlot. Example: in "h:mm" the literal ':'
                    // leaves previous unchanged, so mm follows the hour and is minutes.
                    case FormatToken.MonthTwoDigit:
                    case FormatToken.MonthDigit:
                        output.Append((char)token);
                        minuteSlot = output.Length();
                        if (previous == FormatToken.HourTwoDigit || previous == FormatToken.HourDigit || previous == FormatToken.SecondTwoDigit || previous == FormatToken.SecondDigit || previous == FormatToken.DecimalPoint)
                        {
                            if (!TryMarkTime())
                            {
                                return false;
                            }
                            output.Append('\u0001');
                            dateFlags |= DateFlags.MinutesOnly;
                        }
                        else
                        {
                            if (kind != SectionKind.None && !HasDecimalOrTimeFlag())
                            {
                                return false;
                            }
                            output.Append('\0');
                        }
                        previous = token;
                        break;
                    // Day and month-name fields and a lone g are date-only and set the Decimal
                    // flag.
                    case FormatToken.GeneralLower:
                    case FormatToken.MonthInitial:
                    case FormatToken.MonthFullName:
                    case FormatToken.MonthShortName:
                    case FormatToken.DayFullName:
                    case FormatToken.WeekdayFull:
                    case FormatToken.DayShortName:
                    case FormatToken.WeekdayShort:
                    case FormatToken.DayTwoDigit:
                    case FormatToken.DayDigit:
                        if (!TryMarkDecimal())
                        {
                            return false;
                        }
                        output.Append((char)token);
                        previous = token;
                        break;
                    // An uppercase B is rejected; runs of b or y longer than two letters get flag
                    // 1 for a four-digit year. Example: "yy" stores 0, "yyy" and "yyyy" store 1.
                    case FormatToken.YearFull:
                    case FormatToken.YearShort:
                        {
                            if (token == FormatToken.YearFull && char.IsUpper(current))
                            {
                                return false;
                            }
                            if (!TryMarkDecimal())
                            {
                                return false;
                            }
                            int repeat = 1;
                            current = settings.ToUpper(current);
                            while (cursor.Accept(current))
                            {
                                repeat++;
                            }
                            output.Append((char)token);
                            output.Append((char)(repeat > 2 ? 1 : 0));
                            previous = token;
                            break;
                        }
                    // Hours make a time section, set MinutesOnly and consume repeated letters
                    // here.
                    case FormatToken.HourTwoDigit:
                    case FormatToken.HourDigit:
                        if (!TryMarkTime())
                        {
                            return false;
                        }
                        current = settings.ToUpper(current);
                        while (cursor.Accept(current))
                        {
                        }
                        output.Append((char)token);
                        previous = token;
                        dateFlags |= DateFlags.MinutesOnly;
                        break;
                    // Seconds set SecondsOnly and turn a month-number field right before them into
                    // minutes, as in "mm:ss".
                    case FormatToken.SecondTwoDigit:
                    case FormatToken.SecondDigit:
                        if (!TryMarkTime())
                        {
                            return false;
                        }
                        current = settings.ToUpper(current);
                        while (cursor.Accept(current))
                        {
                        }
                        output.Append((char)token);
                        dateFlags |= DateFlags.SecondsOnly;
                        if (previous == FormatToken.MonthTwoDigit || previous == FormatToken.MonthDigit)
                        {
                            output.SetCharAt(minuteSlot, '\u0001');
                            previous = FormatToken.None;
                            dateFlags |= DateFlags.MinutesOnly;
                        }
                        else
                        {
                            previous = token;
                        }
                        break;
                    case FormatToken.MeridiemAmPm:
                    case FormatToken.MeridiemShort:
                        if (!TryMarkTime())
                        {
                            return false;
                        }
                        kind |= SectionKind.Meridiem;
                        output.Append((char)token);
                        previous = token;
                        break;
                    // '@' makes or requires a text section and is refused when the section has a
                    // condition.
                    case FormatToken.TextPlaceholder:
                        if (kind == SectionKind.None)
                        {
                            kind = SectionKind.Text;
                        }
                        if (kind != SectionKind.Text || HasCondition())
                        {
                            return false;
                        }
                        output.Append((char)FormatToken.TextPlaceholder);
                        break;
                    // These take the next char as their operand and fail at the end of input.
                    case FormatToken.UnderscoreSpacer:
                    case FormatToken.RepeatFill:
                    case FormatToken.EscapedChar:
                        if (cursor.IsEnd())
                        {
                            return false;
                        }
                        output.Append((char)token);
                        output.Append(cursor.Current());
                        cursor.Advance();
                        break;
                    // Reads up to the closing quote and fails when it is missing; a quoted string
                    // exactly equal to the locale currency symbol counts toward currencyLiterals.
                    case FormatToken.QuotedLiteral:
                        {
                            output.Append((char)FormatToken.QuotedLiteral);
                            int lengthSlot = output.Length();
                            output.Append('\0');
                            int length = 0;
                            bool matchesCurrency = true;
                            bool closed = false;
                            while (!cursor.IsEnd())
                            {
                                current = cursor.Current();
                                cursor.Advance();
                                if (current == '"')
                                {
                                    closed = true;
                                    break;
                                }
                                if (matchesCurrency && (length >= context.method_79().CurrencySymbol().Length || context.method_79().CurrencySymbol()[length] != current))
                                {
                                    matchesCurrency = false;
                                }
                                output.Append(current);
                                length++;
                            }
                            if (!closed)
                            {
                                return false;
                            }
                            output.SetCharAt(lengthSlot, (char)length);
                            if (matchesCurrency && length == context.method_79().CurrencySymbol().Length)
                            {
                                currencyLiterals++;
                            }
                            break;
                        }
                    // A lowercase e is a date field that swallows its repeats and prints the year.
                    case FormatToken.ScientificLower:
                        if (!TryMarkDecimal())
                        {
                            return false;
                        }
                        current = settings.ToUpper(current);
                        while (cursor.Accept(current))
                        {
                        }
                        output.Append((char)FormatToken.ScientificLower);
                        previous = token;
                        break;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Rounds value in place to what a number section shows, then undoes percent and scale so
        /// the result stays in the original units: fractions snap to their fraction, exponent
        /// sections keep decimalDigits + 1 significant digits (at most 15), others round to
        /// decimalDigits places. Example "0.00%" with 0.123456: 12.3456 rounds to 12.35, giving
        /// 0.1235. General sections go through MathHelper.Overflow; other sections are left
        /// unchanged.
        /// </summary>
        internal void ApplyScaling(WorkbookContext context, ref double value)
        {
            if (HasNumberFlag())
            {
                if (scale != 0)
                {
                    MathHelper.ScaleByPowerOfTen(ref value, scale * -3);
                }
                if (HasPercentFlag())
                {
                    value *= 100.0;
                }
                if (HasScientificFlag())
                {
                    bool negative = false;
                    if (value < 0.0)
                    {
                        value = Math.Abs(value);
                        negative = true;
                    }
                    if (denominator != 0)
                    {
                        // Fixed denominator: rounds to the nearest multiple of one over it, so 2.3
                        // with /4 gives 9/4 = 2.25.
                        value = Math.Floor(value * denominator + 0.5) / denominator;
                    }
                    else
                    {
                        double whole = Math.Floor(value);
                        double divisor;
                        MathHelper.ApproximateFraction(value - whole, out value, out divisor, MathHelper.Pow10(Math.Min((int)decimalDigits, 7)) - 1.0);
                        value = whole + value / divisor;
                    }
                    if (negative && value != 0.0)
                    {
                        value = -value;
                    }
                }
                else if (HasFractionFlag())
                {
                    MathHelper.RoundSignificant(ref value, Math.Min(decimalDigits + 1, 15));
                }
                else
                {
                    MathHelper.RoundToDecimals(ref value, decimalDigits);
                }
                if (HasPercentFlag())
                {
                    value /= 100.0;
                }
                if (scale != 0)
                {
                    MathHelper.ScaleByPowerOfTen(ref value, scale * 3);
                    return;
                }
            }
            else if (IsLiteralKind())
            {
                MathHelper.Overflow(ref value);
            }
        }

        private static bool IsDigitToken(FormatToken token)
        {
            return token == FormatToken.DigitSpace || token == FormatToken.DigitZero || token == FormatToken.DigitHash;
        }

        /// <summary>
        /// Marks a currency section with the Number and Date flags unless the kind is already
        /// something other than a number.
        /// </summary>
        private bool TryMarkNumberDate()
        {
            if (kind != SectionKind.None && !HasNumberFlag())
            {
                return false;
            }
            kind |= SectionKind.Number | SectionKind.Date;
            return true;
        }

        /// <summary>
        /// Allows the Decimal flag on an empty section or one already carrying Decimal or Time.
        /// </summary>
        private bool TryMarkDecimal()
        {
            if (kind != SectionKind.None && !HasDecimalOrTimeFlag())
            {
                return false;
            }
            kind |= SectionKind.Decimal;
            return true;
        }

        /// <summary>
        /// A fraction is allowed only in a number section with no exponent, with integer
        /// placeholders and no decimals.
        /// </summary>
        private bool TryMarkScientific()
        {
            if ((kind & (SectionKind.Number | SectionKind.Fraction)) == SectionKind.Number && integerDigits != 0 && decimalDigits == 0)
            {
                kind |= SectionKind.Scientific;
                return true;
            }
            return false;
        }

        private bool TryMarkNumber()
        {
            if (kind == SectionKind.None)
            {
                kind = SectionKind.Number;
                return true;
            }
            return HasNumberFlag();
        }

        private bool TryMarkPercent()
        {
            if (kind != SectionKind.None && !HasNumberFlag())
            {
                return false;
            }
            kind |= SectionKind.Number | SectionKind.Percent;
            return true;
        }

        /// <summary>
        /// An exponent is allowed only in a number section that is not a fraction.
        /// </summary>
        private bool TryMarkFraction()
        {
            if ((kind & (SectionKind.Number | SectionKind.Scientific)) == SectionKind.Number)
            {
                kind |= SectionKind.Fraction;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Allows the Time flag on an empty section or one already carrying Decimal or Time.
        /// </summary>
        private bool TryMarkTime()
        {
            if (kind != SectionKind.None && !HasDecimalOrTimeFlag())
            {
                return false;
            }
            kind |= SectionKind.Time;
            return true;
        }

        /// <summary>
        /// Turns this slot into a bare General section; ParseSections uses it as the catch-all
        /// after conditional sections.
        /// </summary>
        internal void SetGeneralSection()
        {
            kind = SectionKind.Literal;
            tokens = new FormatToken[1];
            tokens[0] = FormatToken.General;
        }

        /// <summary>
        /// True for hour and second tokens and for a month-number token whose flag marks minutes;
        /// index must point at a token, not an operand.
        /// </summary>
        private static bool IsTimeTokenAt(FormatToken[] tokens, int index)
        {
            switch (tokens[index])
            {
                case FormatToken.HourTwoDigit:
                case FormatToken.HourDigit:
                case FormatToken.SecondTwoDigit:
                case FormatToken.SecondDigit:
                    return true;
                case FormatToken.MonthTwoDigit:
                case FormatToken.MonthDigit:
                    return (int)tokens[index + 1] == 1;
            }
            return false;
        }

        /// <summary>
        /// Writes this section back as code text: color, condition, then each token, consuming
        /// operands in the layout ParseSection built. Invariant output uses ',' and '.' and escapes
        /// literals more widely; locale output uses the settings' separators. An unhandled token
        /// stops the output there.
        /// </summary>
        internal void WriteSectionFormat(WorkbookContext context, ref CharBuffer output, bool invariant)
        {
            CalculationSettings settings = context.method_79();
            if (color != ColorIndex.NoColor)
            {
                int nameIndex = (int)color;
                // Numbered colors write as Color plus N, the reverse of the parse, so stored 18
                // writes [Color10]; names keep their first letter and lowercase the rest, as in
                // [Red].
                if (color > ColorIndex.Yellow)
                {
                    nameIndex = 9;
                }
                string name = ColorNames[nameIndex];
                output.Append('[');
                output.Append(name[0]);
                for (int c = 1; c < name.Length; c++)
                {
                    output.Append(settings.ToLower(name[c]));
                }
                if (color > ColorIndex.Yellow)
                {
                    output.AppendInt(color - ColorIndex.Yellow);
                }
                output.Append(']');
            }
            if (HasCondition())
            {
                output.Append('[');
                switch (condition)
                {
                    case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
                        output.Append('<');
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
                        output.Append("<=");
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
                        output.Append('=');
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
                        output.Append(">=");
                        break;
                    case FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan:
                        output.Append('>');
                        break;
                    default:
                        output.Append("<>");
                        break;
                }
                output.AppendNumber(conditionValue, context.method_79());
                output.Append(']');
            }
            int placesLeft = integerDigits;
            int i = 0;
            while (i < tokens.Length)
            {
                FormatToken token = tokens[i++];
                switch (token)
                {
                    case FormatToken.DigitZero:
                    case FormatToken.DigitHash:
                    case FormatToken.DigitSpace:
                        // A grouping separator goes before each placeholder whose remaining count
                        // is a positive multiple of 3, except the first placeholder; after the
                        // last integer placeholder one separator per scale step is written.
                        // Example: four integer placeholders with grouping write "#,##0".
                        if (useThousands && placesLeft >= 3 && placesLeft % 3 == 0 && placesLeft < integerDigits)
                        {
                            output.Append(invariant ? ',' : context.method_79().ThousandsSeparator());
                        }
                        switch (token)
                        {
                            case FormatToken.DigitZero:
                                output.Append('0');
                                break;
                            case FormatToken.DigitSpace:
                                output.Append('?');
                                break;
                            default:
                                output.Append('#');
                                break;
                        }
                        placesLeft--;
                        if (placesLeft == 0 && scale != 0)
                        {
                            output.Append(invariant ? ',' : context.method_79().ThousandsSeparator(), scale);
                        }
                        break;
                    case FormatToken.DecimalPoint:
                        output.Append(invariant ? '.' : context.method_79().DecimalSeparator());
                        if (HasDecimalOrTimeFlag())
                        {
                            output.Append('0', (int)tokens[i++]);
                        }
                        break;
                    case FormatToken.FractionSlash:
                        output.Append('/');
                        break;
                    case FormatToken.Percent:
                        output.Append('%');
                        break;
                    case FormatToken.ScientificE:
                        output.Append('E');
                        output.Append((char)tokens[i]);
                        i += 2;
                        break;
                    case FormatToken.General:
                        context.method_79().AppendGeneralFormat(ref output);
                        break;
                    case FormatToken.GeneralLower:
                        output.Append('g');
                        break;
                    case FormatToken.MonthInitial:
                        output.Append("mmmmm");
                        break;
                    case FormatToken.MonthFullName:
                        output.Append("mmmm");
                        break;
                    case FormatToken.MonthShortName:
                        output.Append("mmm");
                        break;
                    case FormatToken.MonthTwoDigit:
                        i++;
                        output.Append("mm");
                        break;
                    case FormatToken.MonthDigit:
                        i++;
                        output.Append('m');
                        break;
                    case FormatToken.DayFullName:
                        output.Append("dddd");
                        break;
                    case FormatToken.WeekdayFull:
                        output.Append("aaaa");
                        break;
                    case FormatToken.DayShortName:
                        output.Append("ddd");
                        break;
                    case FormatToken.WeekdayShort:
                        output.Append("aaa");
                        break;
                    case FormatToken.DayTwoDigit:
                        output.Append("dd");
                        break;
                    case FormatToken.DayDigit:
                        output.Append('d');
                        break;
                    case FormatToken.YearShort:
                    case FormatToken.YearFull:
                        {
                            char yearChar = (token == FormatToken.YearShort) ? 'y' : 'b';
                            bool fourDigits = tokens[i++] != 0;
                            output.Append(yearChar, fourDigits ? 4 : 2);
                            break;
                        }
                    case FormatToken.HourTwoDigit:
                        output.Append("hh");
                        break;
                    case FormatToken.HourDigit:
                        output.Append('h');
                        break;
                    case FormatToken.SecondTwoDigit:
                        output.Append('s');
                        output.Append('s');
                        break;
                    case FormatToken.SecondDigit:
                        output.Append('s');
                        break;
                    case FormatToken.MeridiemAmPm:
                        output.Append("AM/PM");
                        break;
                    case FormatToken.MeridiemShort:
                        output.Append("A/P");
                        break;
                    case FormatToken.UnderscoreSpacer:
                        output.Append('_');
                        output.Append((char)tokens[i++]);
                        break;
                    case FormatToken.RepeatFill:
                        output.Append('*');
                        output.Append((char)tokens[i++]);
                        break;
                    case FormatToken.TextPlaceholder:
                        output.Append('@');
                        break;
                    // Invariant output escapes every literal but ':'. A separator char right after
                    // a digit placeholder is escaped so it is not read back as grouping or
                    // scaling; ':' is escaped unless a time field follows it in a time section;
                    // '.' is escaped in number sections; the listed format chars are always
                    // escaped.
                    case FormatToken.EscapedChar:
                        {
                            char literal = (char)tokens[i++];
                            bool escape = invariant && literal != ':';
                            if (!escape && i >= 3 && IsSeparatorChar(literal, false, settings))
                            {
                                FormatToken before = tokens[i - 3];
                                if (before == FormatToken.DigitZero || before == FormatToken.DigitHash || before == FormatToken.DigitSpace)
                                {
                                    escape = true;
                                }
                            }
                            if (!escape)
                            {
                                switch (settings.ToUpper(literal))
                                {
                                    case ':':
                                        escape = !(HasTimeFlag() && i < tokens.Length && IsTimeTokenAt(tokens, i));
                                        break;
                                    case '.':
                                        if (HasNumberFlag())
                                        {
                                            escape = true;
                                        }
                                        break;
                                    case '"':
                                    case '#':
                                    case '$':
                                    case '%':
                                    case '*':
                                    case '/':
                                    case '0':
                                    case ';':
                                    case '?':
                                    case '@':
                                    case 'A':
                                    case 'B':
                                    case 'D':
                                    case 'E':
                                    case 'G':
                                    case 'H':
                                    case 'M':
                                    case 'N':
                                    case 'R':
                                    case 'S':
                                    case 'Y':
                                    case '[':
                                    case '\\':
                                    case ']':
                                    case '_':
                                        escape = true;
                                        break;
                                }
                            }
                            if (escape)
                            {
                                output.Append('\\');
                            }
                            output.Append(literal);
                            break;
                        }
                    // Quotes are dropped only in locale output for a single char the settings
                    // count as currency.
                    case FormatToken.QuotedLiteral:
                        {
                            int length = (int)tokens[i++];
                            bool quoted = false;
                            if (invariant || length != 1 || !context.method_79().IsCurrencyChar((char)tokens[i]))
                            {
                                quoted = true;
                                output.Append('"');
                            }
                            while (length != 0)
                            {
                                output.Append((char)tokens[i++]);
                                length--;
                            }
                            if (quoted)
                            {
                                output.Append('"');
                            }
                            break;
                        }
                    case FormatToken.ElapsedHours:
                    case FormatToken.ElapsedMinutes:
                    case FormatToken.ElapsedSeconds:
                        {
                            output.Append('[');
                            char unit;
                            switch (token)
                            {
                                case FormatToken.ElapsedHours:
                                    unit = 'h';
                                    break;
                                case FormatToken.ElapsedMinutes:
                                    unit = 'm';
                                    break;
                                default:
                                    unit = 's';
                                    break;
                            }
                            output.Append(unit, (int)tokens[i++]);
                            output.Append(']');
                            break;
                        }
                    // The fraction block marker has no text of its own; its two operands are
                    // skipped.
                    case FormatToken.ConditionalSkip:
                        i += 2;
                        break;
                    case FormatToken.FixedDenominator:
                        output.AppendInt(denominator);
                        break;
                    // Rebuilds "[$text-hex]" from the quoted literal that follows and an optional
                    // LocaleCode right after it, consuming both.
                    case FormatToken.CurrencyLocale:
                        {
                            output.Append("[$");
                            int length = (int)tokens[i + 1];
                            i += 2;
                            while (length != 0)
                            {
                                output.Append((char)tokens[i++]);
                                length--;
                            }
                            if (i < tokens.Length && tokens[i] == FormatToken.LocaleCode)
                            {
                                i++;
                                output.Append('-');
                                output.AppendHex((int)tokens[i] | (int)tokens[i + 1] << 16);
                                i += 2;
                            }
                            output.Append(']');
                            break;
                        }
                    // A LocaleCode on its own writes "[$-hex]".
                    case FormatToken.LocaleCode:
                        output.Append("[$");
                        output.Append('-');
                        output.AppendHex((int)tokens[i] | (int)tokens[i + 1] << 16);
                        i += 2;
                        output.Append(']');
                        break;
                    case FormatToken.ScientificLower:
                        output.Append('e');
                        break;
                    default:
                        return;
                }
            }
        }
    }


    /// <summary>
    /// Flags collected while parsing a section: Literal for General, Text for '@', Time for hour,
    /// second, meridiem and elapsed fields, Decimal for day, month-name, year and lowercase e
    /// fields, Scientific for fractions, Fraction for E exponents, and Number with Date for
    /// currency.
    /// </summary>
    [System.Flags]
    internal enum SectionKind : ushort
    {
        None = 0,
        Literal = 1,
        Number = 2,
        Date = 4,
        Fraction = 8,
        Percent = 16,
        Scientific = 32,
        Text = 64,
        Decimal = 128,
        Time = 256,
        Meridiem = 512
    }

    /// <summary>
    /// Values 1 to 8 are the named colors in ColorNames order; IndexedPalette shares 8 with Yellow,
    /// and stored values above 8 are palette colors from [ColorN].
    /// </summary>
    internal enum ColorIndex
    {
        NoColor,
        Black,
        Blue,
        Cyan,
        Lime,
        Magenta,
        Red,
        White,
        Yellow,
        IndexedPalette = 8
    }

    internal enum UnusedChoice
    {
        Choice0,
        Choice1,
        Choice2,
        Choice3,
        Choice4,
        Choice5,
        Choice6
    }

    /// <summary>
    /// Bit options for RenderNumber and RenderText; NegativeSection takes the implicit value 2.
    /// Use1904 picks the date system, the two section options steer '_' spacers, and AllowColor
    /// turns on fill recording.
    /// </summary>
    internal enum RenderOptions
    {
        Use1904 = 1,
        NegativeSection,
        PositiveSection = 4,
        AllowColor = 8
    }

    /// <summary>
    /// Units a date or time section uses, set while parsing; see dateFlags for the tokens that set
    /// each one.
    /// </summary>
    [System.Flags]
    internal enum DateFlags
    {
        None = 0,
        HoursOnly = 1,
        MinutesOnly = 2,
        SecondsOnly = 4,
        Elapsed = 8
    }
}
