/// <summary>
/// Exposes a span of a cell's rich text, given by start and length over an IFileStream that yields
/// a character buffer and an array of formatted text runs, as an editable ICharacters with its own
/// IFont. Reading Text or Count clamps the span to the current text. Setting Text splices the new
/// string in and shifts, keeps or drops runs so later formatting stays on the same characters. The
/// nested RangeFont caches the span's font properties, rebuilt by RefreshFormats only when the
/// source checksum changes, and each of its setters walks the runs covering the span with a
/// RunCursor. The cursor splits runs at the span's edges, swaps in the modified format, merges
/// neighbours sharing a format and writes the runs back when it steps past the span.
/// </summary>
internal sealed class CharacterRange : SpreadsheetGear.ICharacters
{
	public SpreadsheetGear.IWorkbookSet WorkbookSet
	{
		get
		{
			return source.GetWorkbook().owningSet;
		}
	}

	public int Count
	{
		get
		{
			Touch();
			CharBuffer buffer;
			CharBuffer.TextRun[] runs;
			source.Read(out buffer, out runs);
			// Count is clamped to the text still left after start, so a range reaching past the
			// end reports only the existing characters, and one starting past it none.
			return System.Math.Max(System.Math.Min(buffer.Length() - start, length), 0);
		}
	}

	public SpreadsheetGear.IFont Font
	{
		get
		{
			return font;
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellFormat FirstFormat()
	{
		CharBuffer buffer;
		CharBuffer.TextRun[] runs;
		source.Read(out buffer, out runs);
		CellFormat format = runs[0].Font();
		for (int index = 1; index < runs.Length; index++)
		{
			if (runs[index].Position() > start)
			{
				break;
			}
			format = runs[index].Font();
		}
		return format;
	}

	public string Text
	{
		get
		{
			Touch();
			CharBuffer buffer;
			CharBuffer.TextRun[] runs;
			source.Read(out buffer, out runs);
			// A range starting at or past the end yields an empty string; otherwise the length is
			// clamped, e.g. 10 characters, start 8 and length 5 give the 2 characters at 8 and 9.
			if (start < buffer.Length())
			{
				return buffer.ToString(start, System.Math.Min(length, buffer.Length() - start));
			}
			return "";
		}
		set
		{
			Touch();
			CharBuffer buffer;
			CharBuffer.TextRun[] runs;
			source.Read(out buffer, out runs);
			// Recorded before the splice, because the run loop below keeps the first run of an
			// empty text whatever its position.
			bool wasEmpty = buffer.Length() == 0;
			// Null is treated as an empty string, so setting null deletes the range's characters.
			if (value == null)
			{
				value = "";
			}
			// A start past the end is clamped to the end, so the value is appended and
			// removedLength is 0; removedLength counts only the range's existing characters.
			int startIndex = System.Math.Min(start, buffer.Length());
			int removedLength = System.Math.Min(length, buffer.Length() - startIndex);
			int insertedLength = value.Length;
			// The resulting length is checked before the buffer or the runs are touched.
			SpreadsheetLimits.ValidateCellTextLength(buffer.Length() - removedLength + insertedLength);
			WorkbookContext context = source.GetWorkbook().owningSet;
			// The context's scratch buffer is passed, in this order, the text before the span, the
			// new value and the text after the removed span; it is what gets written back at the
			// end.
			context.scratchBuffer.method_54(ref buffer, 0, startIndex);
			context.scratchBuffer.method_35(value);
			context.scratchBuffer.method_34(ref buffer, startIndex + removedLength, buffer.Length() - (startIndex + removedLength));
			// Run positions need no change when the lengths are equal; otherwise runs before
			// startIndex are copied as they are and each later run is kept, dropped or shifted.
			if (runs != null && insertedLength != removedLength)
			{
				int index;
				for (index = 0; index < runs.Length; index++)
				{
					if (runs[index].Position() >= startIndex)
					{
						break;
					}
				}
				if (index < runs.Length)
				{
					// Same size as the old array, since runs can only be dropped here, never
					// added.
					CharBuffer.TextRun[] newRuns = new CharBuffer.TextRun[runs.Length];
					ArrayUtil.CopyElements(runs, newRuns, index);
					int count = index;
					for (; index < runs.Length; index++)
					{
						CharBuffer.TextRun run = runs[index];
						// Runs starting inside the replaced span keep their start if still within
						// the new text; the first run is always kept, even of a text that was empty.
						if (run.Position() < startIndex + removedLength || (index == 0 & wasEmpty))
						{
							if (run.Position() < startIndex + insertedLength || index == 0)
							{
								newRuns[count++] = new CharBuffer.TextRun(run.Position(), run.Font());
								run.Font().method_17();
							}
						}
						else
						{
							// Runs after the removed span move by the length change: replacing 5
							// characters at 2 with 2 characters moves a run at 8 to 5, while a run
							// at 4, inside the span and not below 2 + 2, is dropped.
							int shiftedStart = run.Position() - (removedLength - insertedLength);
							newRuns[count++] = new CharBuffer.TextRun(shiftedStart, run.Font());
							run.Font().method_17();
						}
						// Drop is called for every old run from index on, whether kept or not;
						// each kept one has already had method_17 called on its font.
						run.Font().Drop();
					}
					// Dropped runs leave empty entries at the end, so the array is cut to the runs
					// kept.
					System.Array.Resize(ref newRuns, count);
					runs = newRuns;
				}
			}
			// The runs are written with the scratch buffer even when they needed no change.
			source.Write(ref context.scratchBuffer, runs);
		}
	}

	public void Delete()
	{
		// Removing the range's characters is the Text setter with an empty string, including its
		// run adjustment.
		Text = "";
	}

	public void Insert(string text)
	{
		// Replaces every character of the range with text rather than inserting at its start,
		// exactly as setting Text does.
		Text = text;
	}

	internal CharacterRange(IFileStream source, int start, int length)
	{
		this.source = source;
		this.start = start;
		this.length = length;
		// The font view is created once and keeps this range as owner, so all its getters and
		// setters act on this span.
		font = new CharacterRange.RangeFont(source.GetWorkbook(), this);
	}

	internal void RefreshFormats()
	{
		// All work is skipped while the source checksum matches the one stored after the last
		// rebuild.
		if (version == source.Checksum())
		{
			return;
		}
		Touch();
		CharBuffer buffer;
		CharBuffer.TextRun[] runs;
		source.Read(out buffer, out runs);
		// Runs at 0 (A), 5 (B) and 10 (C) with start 3 and length 4 cover 3 to 7: A, covering 3,
		// is loaded; B clears the flags where it differs from A; C starts at 7 or later, so the
		// loop stops.
		bool loaded = false;
		// With no runs nothing is loaded, the cached values stay as they were, and the checksum is
		// still stored.
		if (runs != null)
		{
			int startIndex = System.Math.Min(buffer.Length(), start);
			int rangeLength = System.Math.Min(buffer.Length() - startIndex, length);
			for (int index = 0; index < runs.Length; index++)
			{
				// Stops at the first run beginning at or after the range end, but only once a
				// format is loaded, so an empty range still loads the run covering start.
				if (startIndex + rangeLength <= runs[index].Position() && loaded)
				{
					break;
				}
				// A run counts when it is the last one or the next run starts after startIndex, so
				// its text reaches past the range start.
				if (index + 1 == runs.Length || startIndex < runs[index + 1].Position())
				{
					CellFormat format = runs[index].Font();
					if (loaded)
					{
						font.ClearDifferingDefinitions(format);
					}
					else
					{
						font.LoadFormat(format);
						loaded = true;
					}
				}
			}
		}
		version = source.Checksum();
	}

	/// <summary>
	/// Most accessors begin with this EnsureNotClosed check; RefreshFormats reaches it only when
	/// the checksum has changed, and FirstFormat not at all.
	/// </summary>
	internal void Touch()
	{
		source.GetWorkbook().EnsureNotClosed();
	}

	private readonly IFileStream source;

	private readonly CharacterRange.RangeFont font;

	private readonly int start;

	private readonly int length;

	/// <summary>
	/// Source checksum when RefreshFormats last rebuilt the font cache; starts at 0.
	/// </summary>
	private long version;

	/// <summary>
	/// Walks the runs covering one range for a RangeFont setter: Current gives the format to test,
	/// SplitRun and ApplyChange replace it over the part inside the range, and MoveNext advances,
	/// flushing once the range is left. It works on the buffer and run array read when it is built,
	/// and writes the source only in Flush.
	/// </summary>
	internal struct RunCursor
	{
		internal RunCursor(CharacterRange.RangeFont font)
		{
			owner = font.Owner();
			position = owner.start;
			end = owner.start + owner.length;
			runCount = 0;
			currentFormat = null;
			pendingFormat = null;
			runs = null;
			changedRuns = null;
			owner.source.Read(out buffer, out runs);
			if (runs != null)
			{
				runCount = runs.Length;
			}
			// end is clamped to the text length; position is not.
			if (end > buffer.Length())
			{
				end = buffer.Length();
			}
			// Leaves runIndex on the run starting at position, or on the run before the first one
			// starting after it; if every run starts before position, runIndex ends at runCount
			// with the last run's font current. If the first run starts after position,
			// currentFormat stays null and the cursor yields nothing.
			runIndex = 0;
			while (runIndex < runCount)
			{
				if (runs[runIndex].Position() > position)
				{
					if (runIndex != 0)
					{
						runIndex--;
					}
					return;
				}
				currentFormat = runs[runIndex].Font();
				if (runs[runIndex].Position() == position)
				{
					return;
				}
				runIndex++;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal CellFormat Current()
		{
			return currentFormat;
		}

		/// <summary>
		/// Merges each run into the previous kept one when both hold the same format instance,
		/// calling Drop on the merged run's font, except that a second run at the same position at
		/// the very end of the text is kept; the array is trimmed, written with the buffer and
		/// cleared, so a second Flush writes nothing.
		/// </summary>
		internal void Flush()
		{
			if (changedRuns != null)
			{
				int last = 0;
				for (int index = 1; index < changedRuns.Length; index++)
				{
					CharBuffer.TextRun run = changedRuns[index];
					bool emptyAtEnd = run.Position() == changedRuns[last].Position() && run.Position() == buffer.Length();
					if (!object.ReferenceEquals(run.Font(), changedRuns[last].Font()) | emptyAtEnd)
					{
						changedRuns[last = last + 1] = run;
					}
					else
					{
						run.Font().Drop();
					}
				}
				int count = last + 1;
				if (changedRuns.Length != count)
				{
					CharBuffer.TextRun[] trimmed = new CharBuffer.TextRun[count];
					ArrayUtil.CopyElements(changedRuns, trimmed, count);
					changedRuns = trimmed;
				}
				owner.source.Write(ref buffer, changedRuns);
				changedRuns = null;
			}
		}

		/// <summary>
		/// Puts pendingFormat on the characters from position to end within the current run, adding
		/// run boundaries at position and at end as needed so text outside the range keeps
		/// currentFormat.
		/// </summary>
		internal void ApplyChange()
		{
			if (pendingFormat != null)
			{
				// At position 0 the new format reaches the runs only when the first run starts at
				// 0; otherwise at most a run holding the current format is added at end, and
				// pendingFormat is cleared without going through Swap.
				if (position == 0)
				{
					if (runCount == 0)
					{
						if (end < buffer.Length())
						{
							runCount = 1;
							CharBuffer.TextRun[] single = new CharBuffer.TextRun[1];
							changedRuns = single;
							runs = single;
							runs[0].Set(end, currentFormat);
							currentFormat.method_17();
						}
						pendingFormat = null;
						return;
					}
					if (runs[0].Position() > end)
					{
						changedRuns = new CharBuffer.TextRun[runCount + 1];
						ArrayUtil.CopyElementsAt(runs, 0, changedRuns, 1, runCount);
						runs = changedRuns;
						runs[0].Set(end, currentFormat);
						currentFormat.method_17();
						runCount++;
						pendingFormat = null;
						return;
					}
					if (runs[0].Position() != 0)
					{
						pendingFormat = null;
						return;
					}
				}
				// From here the runs hold the instance Swap returns, and Flush compares formats by
				// reference.
				pendingFormat = owner.source.GetWorkbook().GetStyleCollection().Swap(pendingFormat);
				if (runIndex < runCount)
				{
					// Runs 0 (A) and 10 (B) with range 3 to 7: A started before 3, so a run at 3
					// with the new format and one at 7 with A are inserted, giving 0 A, 3 new, 7
					// A, 10 B, with runIndex on the run at 3.
					if (runs[runIndex].Position() < position)
					{
						runIndex++;
						// If the next run already has the new format, its start is only moved back
						// to position, joining the two.
						if (runIndex < runCount && object.ReferenceEquals(runs[runIndex].Font(), pendingFormat))
						{
							runs[runIndex].SetPosition(position);
						}
						else
						{
							// A closing run at end with the old format is needed only when the
							// next run starts after end.
							int splitAfter = (end < runs[runIndex].Position()) ? 1 : 0;
							changedRuns = new CharBuffer.TextRun[runCount + 1 + splitAfter];
							ArrayUtil.CopyElements(runs, changedRuns, runIndex);
							changedRuns[runIndex].Set(position, pendingFormat);
							pendingFormat.method_17();
							if (splitAfter != 0)
							{
								changedRuns[runIndex + 1].Set(end, currentFormat);
								currentFormat.method_17();
							}
							if (runIndex < runCount)
							{
								ArrayUtil.CopyElementsAt(runs, runIndex, changedRuns, runIndex + 1 + splitAfter, runCount - runIndex);
							}
							runCount = runCount + 1 + splitAfter;
							runs = changedRuns;
						}
					}
					else if (runs[runIndex].Position() > position)
					{
						int splitAfter = (end < runs[runIndex].Position()) ? 1 : 0;
						if (object.ReferenceEquals(runs[0].Font(), pendingFormat) && splitAfter == 0)
						{
							runs[0].SetPosition(position);
						}
						else
						{
							changedRuns = new CharBuffer.TextRun[runCount + 1 + splitAfter];
							changedRuns[0].Set(position, pendingFormat);
							pendingFormat.method_17();
							if (splitAfter != 0)
							{
								changedRuns[1].Set(end, currentFormat);
								currentFormat.method_17();
							}
							ArrayUtil.CopyElementsAt(runs, 0, changedRuns, 1 + splitAfter, runCount);
							runCount = runCount + 1 + splitAfter;
							runs = changedRuns;
						}
					}
				}
				// Position lies after every run start: the new run is appended, plus one at end
				// with the old format if the range stops before the text's end; runIndex set to
				// runCount makes MoveNext finish.
				if (runIndex == runCount)
				{
					int splitAfter = (end < buffer.Length()) ? 1 : 0;
					changedRuns = new CharBuffer.TextRun[runCount + 1 + splitAfter];
					if (runs != null)
					{
						ArrayUtil.CopyElements(runs, changedRuns, runCount);
					}
					runs = changedRuns;
					runs[runCount].Set(position, pendingFormat);
					pendingFormat.method_17();
					if (splitAfter != 0)
					{
						runs[runCount + 1].Set(end, currentFormat);
						currentFormat.method_17();
					}
					runCount = runCount + 1 + splitAfter;
					runIndex = runCount;
				}
				else
				{
					// The run at position reaches past end when the next run starts after end, or
					// it is the last run and text remains after end; its entry is then duplicated
					// and the copy moved to end so those characters keep the old font.
					if (runIndex + 1 < runCount && runs[runIndex + 1].Position() > end || runIndex + 1 == runCount && end < buffer.Length())
					{
						changedRuns = new CharBuffer.TextRun[runCount + 1];
						ArrayUtil.CopyElements(runs, changedRuns, runIndex + 1);
						ArrayUtil.CopyElementsAt(runs, runIndex, changedRuns, runIndex + 1, runCount - runIndex);
						runs = changedRuns;
						runs[runIndex + 1].SetPosition(end);
						runs[runIndex + 1].Font().method_17();
						runCount++;
					}
					// The run at position takes the new format: method_17 on the new one, Drop on
					// the one it replaces.
					pendingFormat.method_17();
					runs[runIndex].Font().Drop();
					runs[runIndex].SetFont(pendingFormat);
				}
			}
			pendingFormat = null;
		}

		/// <summary>
		/// Marks the runs as changed so Flush writes them even when ApplyChange only edits entries
		/// in place, and returns a format from the style collection for currentFormat, which the
		/// caller modifies before ApplyChange.
		/// </summary>
		internal CellFormat SplitRun()
		{
			changedRuns = runs;
			return pendingFormat = owner.source.GetWorkbook().GetStyleCollection().TakeFor(currentFormat);
		}

		/// <summary>
		/// After an insertion runIndex points at the new run, so this step lands on the closing run
		/// at end, if any, or on the following old run; once no run is left or it starts at or
		/// after end, the cursor flushes and Current becomes null, ending the setter's loop.
		/// </summary>
		internal void MoveNext()
		{
			if (++runIndex < runCount)
			{
				position = runs[runIndex].Position();
				if (position < end)
				{
					currentFormat = runs[runIndex].Font();
					return;
				}
			}
			Flush();
			currentFormat = null;
		}

		private CharacterRange owner;

		private int position;

		private int runIndex;

		private int end;

		private CellFormat currentFormat;

		private CellFormat pendingFormat;

		private CharBuffer.TextRun[] changedRuns;

		private int runCount;

		private CharBuffer.TextRun[] runs;

		private CharBuffer buffer;
	}

	/// <summary>
	/// Getters rebuild the cache through RefreshFormats and return the values of the run covering
	/// the range start, each Defined flag false when another run in the range differs in that
	/// property; setters change only the runs whose value differs.
	/// </summary>
	internal sealed class RangeFont : IFontWithStyle, SpreadsheetGear.IFont
	{
		internal RangeFont(Workbook2 workbook, CharacterRange owner)
		{
			this.workbook = workbook;
			this.owner = owner;
		}

		public SpreadsheetGear.IWorkbookSet WorkbookSet
		{
			get
			{
				return workbook.WorkbookSet;
			}
		}

		public bool Bold
		{
			get
			{
				Refresh();
				return bold;
			}
			set
			{
				Touch();
				// Each setter follows this pattern: runs already holding the value are skipped,
				// the others get a modified format through SplitRun and ApplyChange, and MoveNext
				// writes everything once the range is passed.
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsBold() != value)
					{
						cursor.SplitRun().SetBold(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool BoldDefined
		{
			get
			{
				Refresh();
				return boldDefined;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public ColorValue2 ColorValue()
		{
			Refresh();
			return fontColor;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetColorValue(ColorValue2 color)
		{
			Touch();
			CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
			while (cursor.Current() != null)
			{
				if (ColorValue2.AreDifferent(cursor.Current().GetColor(), color))
				{
					cursor.SplitRun().SetColor(color);
					cursor.ApplyChange();
				}
				cursor.MoveNext();
			}
		}

		public SpreadsheetGear.Color Color
		{
			get
			{
				return ColorValue().ToColor(workbook, true);
			}
			set
			{
				Touch();
				SetColorValue(ColorValue2.FromCellColor(value, true));
			}
		}

		public bool ColorDefined
		{
			get
			{
				Refresh();
				return colorDefined;
			}
		}

		public int ColorIndex
		{
			get
			{
				Refresh();
				// The index comes from the cached color of the run covering the start, even when
				// colorDefined is false.
				return fontColor.ToColorIndex(workbook, true);
			}
			set
			{
				Touch();
				// Converted once before the walk, unlike ThemeColor and TintAndShade, which build
				// a color per run.
				ColorValue2 color = ColorValue2.FromColorIndex(value);
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (ColorValue2.AreDifferent(cursor.Current().GetColor(), color))
					{
						cursor.SplitRun().SetColor(color);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool Italic
		{
			get
			{
				Refresh();
				return italic;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsItalic() != value)
					{
						cursor.SplitRun().SetItalic(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool ItalicDefined
		{
			get
			{
				Refresh();
				return italicDefined;
			}
		}

		public string Name
		{
			get
			{
				Refresh();
				return fontName;
			}
			set
			{
				Touch();
				// The name is checked before any run changes; runs are compared through
				// method_79().TextEquals, while ClearDifferingDefinitions compares ignoring case
				// with the invariant culture.
				SpreadsheetLimits.ValidateFontName(value);
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (!workbook.owningSet.method_79().TextEquals(cursor.Current().GetName(), value))
					{
						cursor.SplitRun().SetName(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool NameDefined
		{
			get
			{
				Refresh();
				return nameDefined;
			}
		}

		public bool OutlineFont
		{
			get
			{
				Refresh();
				return outline;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsOutline() != value)
					{
						cursor.SplitRun().SetOutline(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool OutlineFontDefined
		{
			get
			{
				Refresh();
				return outlineDefined;
			}
		}

		public bool Shadow
		{
			get
			{
				Refresh();
				return shadow;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsShadow() != value)
					{
						cursor.SplitRun().SetShadow(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool ShadowDefined
		{
			get
			{
				Refresh();
				return shadowDefined;
			}
		}

		public double Size
		{
			get
			{
				Refresh();
				// Sizes are held in twentieths of a point: 210 reads as 10.5.
				return sizeTwips / 20.0;
			}
			set
			{
				Touch();
				// Rounded to the nearest twentieth: 10.53 gives 210.6, rounded to 211, stored as
				// 10.55.
				double twips = System.Math.Round(value * 20.0);
				SpreadsheetLimits.ValidateFontSize(twips);
				int newSize = (int)twips;
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().GetSize() != newSize)
					{
						cursor.SplitRun().SetSize(newSize);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool SizeDefined
		{
			get
			{
				Refresh();
				return sizeDefined;
			}
		}

		public bool Strikethrough
		{
			get
			{
				Refresh();
				return strikethrough;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsStrikethrough() != value)
					{
						cursor.SplitRun().SetStrikethrough(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool StrikethroughDefined
		{
			get
			{
				Refresh();
				return strikethroughDefined;
			}
		}

		public bool Subscript
		{
			get
			{
				Refresh();
				return subscript;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsSubscript() != value)
					{
						cursor.SplitRun().SetSubscript(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool SubscriptDefined
		{
			get
			{
				Refresh();
				return subscriptDefined;
			}
		}

		public bool Superscript
		{
			get
			{
				Refresh();
				return superscript;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().IsSuperscript() != value)
					{
						cursor.SplitRun().SetSuperscript(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool SuperscriptDefined
		{
			get
			{
				Refresh();
				return superscriptDefined;
			}
		}

		public SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor
		{
			get
			{
				Refresh();
				return fontColor.GetThemeColor(true);
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					// Each run keeps its own tint; only the theme part is replaced.
					ColorValue2 color = ColorValue2.FromTheme(value, cursor.Current().GetColor().GetTint());
					if (ColorValue2.AreDifferent(cursor.Current().GetColor(), color))
					{
						cursor.SplitRun().SetColor(color);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public double TintAndShade
		{
			get
			{
				Refresh();
				return fontColor.GetTintAndShade();
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					// Each run keeps its theme color and gets the new tint; runs whose result is
					// not a theme color are left unchanged.
					ColorValue2 color = ColorValue2.FromTheme(cursor.Current().GetColor().GetThemeColor(true), ColorValue2.ToTintValue(value));
					if (color.GetKind() == ColorValue2.ColorKind.Theme && ColorValue2.AreDifferent(cursor.Current().GetColor(), color))
					{
						cursor.SplitRun().SetColor(color);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public SpreadsheetGear.UnderlineStyle Underline
		{
			get
			{
				Refresh();
				return underline;
			}
			set
			{
				Touch();
				CharacterRange.RunCursor cursor = new CharacterRange.RunCursor(this);
				while (cursor.Current() != null)
				{
					if (cursor.Current().GetUnderlineStyle() != value)
					{
						cursor.SplitRun().SetUnderlineStyle(value);
						cursor.ApplyChange();
					}
					cursor.MoveNext();
				}
			}
		}

		public bool UnderlineDefined
		{
			get
			{
				Refresh();
				return underlineDefined;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal CharacterRange Owner()
		{
			return owner;
		}

		/// <summary>
		/// Applied to each further run in the range after LoadFormat: a flag is cleared where that
		/// run differs and never set again here, so a Defined flag stays true only if every run
		/// agreed.
		/// </summary>
		internal void ClearDifferingDefinitions(CellFormat format)
		{
			if (bold != format.IsBold())
			{
				boldDefined = false;
			}
			if (ColorValue2.AreDifferent(fontColor, format.GetColor()))
			{
				colorDefined = false;
			}
			if (sizeTwips != format.GetSize())
			{
				sizeDefined = false;
			}
			if (italic != format.IsItalic())
			{
				italicDefined = false;
			}
			if (string.Compare(fontName, format.GetName(), System.StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				nameDefined = false;
			}
			if (outline != format.IsOutline())
			{
				outlineDefined = false;
			}
			if (shadow != format.IsShadow())
			{
				shadowDefined = false;
			}
			if (strikethrough != format.IsStrikethrough())
			{
				strikethroughDefined = false;
			}
			if (subscript != format.IsSubscript())
			{
				subscriptDefined = false;
			}
			if (superscript != format.IsSuperscript())
			{
				superscriptDefined = false;
			}
			if (underline != format.GetUnderlineStyle())
			{
				underlineDefined = false;
			}
		}

		/// <summary>
		/// Takes every value from the run covering the range start and marks all of them defined,
		/// undoing what earlier ClearDifferingDefinitions calls cleared.
		/// </summary>
		internal void LoadFormat(CellFormat format)
		{
			bold = format.IsBold();
			boldDefined = true;
			fontColor = format.GetColor();
			colorDefined = true;
			sizeTwips = format.GetSize();
			sizeDefined = true;
			italic = format.IsItalic();
			italicDefined = true;
			fontName = format.GetName();
			nameDefined = true;
			outline = format.IsOutline();
			outlineDefined = true;
			shadow = format.IsShadow();
			shadowDefined = true;
			strikethrough = format.IsStrikethrough();
			strikethroughDefined = true;
			subscript = format.IsSubscript();
			subscriptDefined = true;
			superscript = format.IsSuperscript();
			superscriptDefined = true;
			underline = format.GetUnderlineStyle();
			underlineDefined = true;
		}

		private void Refresh()
		{
			owner.RefreshFormats();
		}

		private void Touch()
		{
			owner.Touch();
		}

		internal bool bold;

		internal bool boldDefined;

		internal ColorValue2 fontColor;

		internal bool colorDefined;

		internal int sizeTwips;

		internal bool sizeDefined;

		internal bool italic;

		internal bool italicDefined;

		internal string fontName;

		internal bool nameDefined;

		internal bool outline;

		internal bool outlineDefined;

		internal bool shadow;

		internal bool shadowDefined;

		internal bool strikethrough;

		internal bool strikethroughDefined;

		internal bool subscript;

		internal bool subscriptDefined;

		internal bool superscript;

		internal bool superscriptDefined;

		internal SpreadsheetGear.UnderlineStyle underline;

		internal bool underlineDefined;

		internal readonly CharacterRange owner;

		private readonly Workbook2 workbook;
	}
}
