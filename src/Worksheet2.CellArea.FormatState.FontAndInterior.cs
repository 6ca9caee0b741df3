/*
 * Keeps font and fill formatting for a range of cells and for a span of characters inside one
 * cell's rich text. CharacterSpan finds the shared-string slot for its cell. It merges the cell
 * format with the text runs it covers into a FontFormat. RunEditor then walks and rewrites those
 * runs, pairing method_17 and Drop calls, and stores the result through StoreRuns. FontFormat
 * getters reload through their owner (a FormatState or a CharacterSpan), and its setters write
 * through a FontWalker before marking the owning range changed. InteriorFormat setters visit each
 * cell, copy its fill, edit the copy and swap it in, then notify once if anything changed.
 */
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	internal partial class CellArea : SpreadsheetGear.IRange, System.Collections.IEnumerable, SpreadsheetGear.IHyperlinks, SpreadsheetGear.IPrintable
	{
		private sealed partial class FormatState
		{
			internal sealed partial class CharacterSpan : SpreadsheetGear.ICharacters
			{
				/// <summary>
				/// Looks up the run store for the range's column and finds the segment holding the
				/// row. For a Text segment, it reads the integer stored at dataOffset plus the
				/// row's offset inside that segment. The RunEditor constructor uses the result as a
				/// slot index into the sheet's shared string table.
				/// </summary>
				internal int FontIndex()
				{
					// Returns -1 when the cell's row falls outside a Text entry. For example,
					// with startIndex = 10 and length = 5, row 12 maps to slot dataOffset + 2, while row 15
					// gives an offset of 5, which is not below 5, and so returns -1.
					RunStore store = this.range.worksheet.GetColumnRuns(this.range.Column);
					int specIndex = store.FindSegmentIndex(this.range.Row);
					RunStore.RunSpec spec = store.runSegments.Items[specIndex];
					if (spec.Kind == RunStore.RunKind.Text)
					{
						int num = this.range.Row - spec.startIndex;
						if (num < spec.length)
						{
							return store.integerStore.items[spec.dataOffset + num];
						}
					}
					return -1;
				}

				[System.Runtime.CompilerServices.SpecialName]
				internal Worksheet2.CellArea OwnerRange()
				{
					return this.range;
				}

				[System.Runtime.CompilerServices.SpecialName]
				internal int Start()
				{
					return this.start;
				}

				/// <summary>
				/// Rebuilds fontFormat only when the sheet's LastModifiedStamp differs from the one
				/// saved on the last rebuild, so repeated getters cost nothing between edits. The
				/// first format that contributes goes through LoadFrom and each later one through
				/// ReconcileWith. A Defined flag therefore stays true only when every contributing
				/// format agrees on that attribute.
				/// </summary>
				internal void RefreshRuns()
				{
					Worksheet2 sheet = this.range.worksheet;
					if (this.lastVersion == sheet.LastModifiedStamp())
					{
						return;
					}
					// When IsLocked is true, runs stays null and only the cell format contributes.
					CharBuffer.TextRun[] runs = this.IsLocked() ? null : sheet.GetRowSpans(this.range.Row, this.range.Column);
					bool flag = false;
					// The cell format counts when there are no runs, or when the span begins
					// before the first run, because those leading characters use the cell's own
					// font. For example, with runs at 3 and 7 and start 1, characters 1 and 2 take
					// the cell format.
					if (runs == null || this.start < runs[0].Position())
					{
						this.fontFormat.LoadFrom(sheet.GetCellFormat(this.range.Row, this.range.Column));
						flag = true;
					}
					if (runs != null)
					{
						// Run i counts when it covers any character in [start, start + length): it
						// is the last run, or the next run begins after start. Example: start 5,
						// length 4, runs at 0, 3, 7, 10. The run at 0 is skipped because the next
						// one begins at 3. The runs at 3 and 7 count. The loop breaks at 10
						// because 9 <= 10.
						for (int i = 0; i < runs.Length; i++)
						{
							if (this.start + this.length <= runs[i].Position())
							{
								break;
							}
							if (i + 1 == runs.Length || this.start < runs[i + 1].Position())
							{
								CellFormat format = runs[i].Font();
								if (flag)
								{
									this.fontFormat.ReconcileWith(format);
								}
								else
								{
									this.fontFormat.LoadFrom(format);
									flag = true;
								}
							}
						}
					}
					// The stamp is saved only after the reload, so a later getter sees the cache
					// as current until the sheet changes again.
					this.lastVersion = sheet.LastModifiedStamp();
				}
				internal void Invalidate()
				{
					this.range.EnsureValid();
				}
				/// <summary>
				/// Only the first count entries of runs are stored. Flush depends on this after it
				/// compacts ownedRuns in place and leaves stale entries at the tail.
				/// </summary>
				internal void StoreRuns(ref CharBuffer text, CharBuffer.TextRun[] runs, int count)
				{
					this.range.worksheet.SetArrayValues(this.range.Row, this.range.Column, ref text, runs, count);
				}
				[System.Runtime.CompilerServices.SpecialName]
				private bool IsLocked()
				{
					// True when the sheet protects contents and the range has FormulaHidden.
					// RefreshRuns then ignores the per-character runs.
					return this.range.worksheet.ProtectContents && this.range.FormulaHidden;
				}
				/// <summary>
				/// Walks the pieces of a cell's rich text that a CharacterSpan covers, one run at a
				/// time. It can replace a piece's font using the cycle CreateRun, edit,
				/// CommitPending, Advance. Once Advance passes the end, it calls Flush to store any
				/// changed runs.
				/// </summary>
				internal struct RunEditor
				{
					/// <summary>
					/// Shared-string slot from FontIndex, or -1 when the cell holds no Text entry.
					/// </summary>
					private int runIndex;

					private Worksheet2.CellArea.FormatState.CharacterSpan span;

					private readonly Worksheet2.CellArea range;

					/// <summary>
					/// Start offset of the current piece. Advance moves it to each run boundary.
					/// </summary>
					private int start;

					/// <summary>
					/// Index of the run covering start. It equals runCount once the walk is past
					/// the last run.
					/// </summary>
					private int cursor;

					/// <summary>
					/// End of the span, clamped by the constructor to the text length.
					/// </summary>
					private int end;

					private int runCount;

					/// <summary>
					/// Font of the current piece. It is null once Advance has run past the end.
					/// </summary>
					private CellFormat currentRun;

					/// <summary>
					/// Format handed out by CreateRun. CommitPending writes it into the runs and
					/// then clears it.
					/// </summary>
					private CellFormat pendingRun;

					/// <summary>
					/// Non-null once the editor works on its own copy of the run array. Flush
					/// stores that copy and releases its entries.
					/// </summary>
					private CharBuffer.TextRun[] ownedRuns;

					/// <summary>
					/// Run array being walked. It is either the array from the shared string or
					/// ownedRuns.
					/// </summary>
					private CharBuffer.TextRun[] runs;

					private CharBuffer text;

					/// <summary>
					/// Returns null after Advance has walked past the end of the span or the text.
					/// </summary>
					internal CellFormat CurrentRun()
					{
						return this.currentRun;
					}

					[System.Runtime.CompilerServices.SpecialName]
					internal Worksheet2 Worksheet()
					{
						return this.range.worksheet;
					}

					/// <summary>
					/// Does nothing unless an edit produced ownedRuns. It sets ownedRuns to null at
					/// the end, so a second call is harmless.
					/// </summary>
					internal void Flush()
					{
						if (this.ownedRuns != null)
						{
							int j = 0;
							// Compacts the array in place, merging neighbours that hold the same
							// format reference. Only the first start offset of each merged group
							// is kept. Each dropped duplicate gets Drop to match the
							// method_17 it received when it was copied.
							for (int i = 1; i < this.ownedRuns.Length; i++)
							{
								CellFormat format = this.ownedRuns[j].Font();
								if (format != this.ownedRuns[i].Font())
								{
									this.ownedRuns[++j] = this.ownedRuns[i];
								}
								else
								{
									format.Drop();
								}
							}
							// Number of runs kept. Example: fonts A, A, B, B, A compact to A, B,
							// A, so num is 3 and Drop is called twice for the merged duplicates.
							int num = j + 1;
							this.span.StoreRuns(ref this.text, this.ownedRuns, num);
							// After storing, Drop is called once for every kept entry, which
							// balances the method_17 calls made when the entries entered
							// ownedRuns.
							for (int i = 0; i < num; i++)
							{
								this.ownedRuns[i].Font().Drop();
							}
							this.ownedRuns = null;
						}
					}

					/// <summary>
					/// Places a run carrying format at position end, so the text after the span
					/// keeps that format. With no runs and end below the text length, it creates a
					/// single run. For example, text length 10 and end 6 give one run at 6. With
					/// runs present, a run is prepended only when the first run starts after end.
					/// If end already reaches the text length and there are no runs, nothing is
					/// added.
					/// </summary>
					internal void Insert2(CellFormat format)
					{
						if (this.runCount == 0)
						{
							if (this.end < this.text.Length())
							{
								this.runCount = 1;
								this.runs = (this.ownedRuns = new CharBuffer.TextRun[1]);
								this.runs[0].Set(this.end, format);
								format.method_17();
								return;
							}
						}
						else
						{
							if (this.runs[0].Position() > this.end)
							{
								this.ownedRuns = new CharBuffer.TextRun[this.runCount + 1];
								// Shifts every existing run one slot to the right in the new array
								// so slot 0 is free for the run at end.
								ArrayUtil.CopyElementsAt(this.runs, 0, this.ownedRuns, 1, this.runCount);
								this.runs = this.ownedRuns;
								this.runs[0].Set(this.end, format);
								this.runCount++;
								// The array is new, so each entry, both copied and new, gets
								// method_17 to match the Drop calls Flush makes for every kept
								// entry.
								for (int i = 0; i < this.runCount; i++)
								{
									this.runs[i].Font().method_17();
								}
							}
						}
					}

					/// <summary>
					/// Writes pendingRun into the runs at start and restores the old font after end
					/// where text continues. Then it clears pendingRun whichever branch ran.
					/// Position cases: the cursor run starts before start, starts after start, or
					/// there is no run at the cursor. The last case covers a cell with no runs at
					/// all.
					/// </summary>
					internal void CommitPending()
					{
						if (this.pendingRun != null)
						{
							// The instance Swap returns replaces pendingRun. The == checks below
							// compare references, so they must see this returned instance.
							this.pendingRun = this.range.worksheet.parentWorkbook.GetStyleCollection().Swap(this.pendingRun);
							if (this.cursor < this.runCount)
							{
								// The cursor run began before start, so a new boundary is needed
								// at start. If the next run already has pendingRun's font, that
								// run just moves back to start. Otherwise a run is inserted at
								// cursor.
								if (this.runs[this.cursor].Position() < this.start)
								{
									if (++this.cursor < this.runCount && this.runs[this.cursor].Font() == this.pendingRun)
									{
										this.runs[this.cursor].SetPosition(this.start);
									}
									else
									{
										this.ownedRuns = new CharBuffer.TextRun[this.runCount + 1];
										ArrayUtil.CopyElements(this.runs, this.ownedRuns, this.cursor);
										this.ownedRuns[this.cursor].Set(this.start, this.pendingRun);
										this.pendingRun.method_17();
										if (this.cursor < this.runCount)
										{
											ArrayUtil.CopyElementsAt(this.runs, this.cursor, this.ownedRuns, this.cursor + 1, this.runCount - this.cursor);
										}
										this.runCount++;
										this.runs = this.ownedRuns;
									}
								}
								else
								{
									// Only possible when the span starts before the first run,
									// where the text has the cell font held in currentRun.
									if (this.runs[this.cursor].Position() > this.start)
									{
										// num is 1 when the span ends before the first run. An
										// extra run at end then puts currentRun back for the gap
										// up to that run.
										int num = (this.end < this.runs[this.cursor].Position()) ? 1 : 0;
										// If the first run already uses pendingRun and the span
										// reaches it, moving that run's start back to start is
										// enough.
										if (this.runs[0].Font() == this.pendingRun && num == 0)
										{
											this.runs[0].SetPosition(this.start);
										}
										else
										{
											this.ownedRuns = new CharBuffer.TextRun[this.runCount + 1 + num];
											this.ownedRuns[0].Set(this.start, this.pendingRun);
											this.pendingRun.method_17();
											if (num != 0)
											{
												this.ownedRuns[1].Set(this.end, this.currentRun);
												this.currentRun.method_17();
											}
											ArrayUtil.CopyElementsAt(this.runs, 0, this.ownedRuns, 1 + num, this.runCount);
											this.runCount += 1 + num;
											this.runs = this.ownedRuns;
										}
									}
								}
							}
							// No run covers start, because there are no runs or the walk is past
							// the last one. pendingRun is appended at start, and a run with
							// currentRun follows at end when the text continues. Example: text
							// length 10, no runs, span 2 to 5 gives runs at 2 (pendingRun) and 5
							// (currentRun).
							if (this.cursor == this.runCount)
							{
								int num = (this.end < this.text.Length()) ? 1 : 0;
								this.ownedRuns = new CharBuffer.TextRun[this.runCount + 1 + num];
								if (this.runs != null)
								{
									ArrayUtil.CopyElements(this.runs, this.ownedRuns, this.runCount);
								}
								this.runs = this.ownedRuns;
								this.runs[this.runCount].Set(this.start, this.pendingRun);
								this.pendingRun.method_17();
								if (num != 0)
								{
									this.runs[this.runCount + 1].Set(this.end, this.currentRun);
									this.currentRun.method_17();
								}
								this.runCount += 1 + num;
								// Setting cursor to runCount makes the next Advance end the walk.
								this.cursor = this.runCount;
							}
							else
							{
								// Splits the cursor run at end when the next run begins after end,
								// or when it is the last run and the text goes on. The cursor
								// entry is copied into cursor + 1, and the copy is moved to end.
								// Example: runs 0:A, 8:B, span 0 to 5 become 0:A, 5:A, 8:B, and
								// then the font swap below gives 0:P, 5:A, 8:B.
								if ((this.cursor + 1 < this.runCount && this.runs[this.cursor + 1].Position() > this.end) || (this.cursor + 1 == this.runCount && this.end < this.text.Length()))
								{
									this.ownedRuns = new CharBuffer.TextRun[this.runCount + 1];
									ArrayUtil.CopyElements(this.runs, this.ownedRuns, this.cursor + 1);
									ArrayUtil.CopyElementsAt(this.runs, this.cursor, this.ownedRuns, this.cursor + 1, this.runCount - this.cursor);
									this.runs = this.ownedRuns;
									this.runs[this.cursor + 1].SetPosition(this.end);
									this.runs[this.cursor + 1].Font().method_17();
									this.runCount++;
								}
								// method_17 on the new format comes before Drop on the old
								// one, which keeps the format alive when both are the same
								// instance.
								this.pendingRun.method_17();
								this.runs[this.cursor].Font().Drop();
								this.runs[this.cursor].SetFont(this.pendingRun);
							}
						}
						this.pendingRun = null;
					}

					/// <summary>
					/// Before the first edit, it copies the runs into ownedRuns and calls method_17
					/// on each entry. The in-place SetPosition and SetFont calls in CommitPending
					/// then change only this copy, not the array GetRuns returned. It returns a
					/// format from TakeFor based on currentRun. The caller edits it before
					/// CommitPending.
					/// </summary>
					internal CellFormat CreateRun()
					{
						if (this.runCount != 0 && this.ownedRuns == null)
						{
							this.ownedRuns = new CharBuffer.TextRun[this.runCount];
							for (int i = 0; i < this.runCount; i++)
							{
								this.ownedRuns[i] = this.runs[i];
								this.ownedRuns[i].Font().method_17();
							}
							this.runs = this.ownedRuns;
						}
						return this.pendingRun = this.range.worksheet.parentWorkbook.GetStyleCollection().TakeFor(this.currentRun);
					}

					/// <summary>
					/// Moves to the next piece, or ends the walk by calling Flush and setting
					/// currentRun to null. Example: span 0 to 10 with runs 3:A and 7:B yields the
					/// pieces [0,3) with the cell font, [3,7) A and [7,10) B, then ends.
					/// </summary>
					internal void Advance()
					{
						// A span starting at 0 before the first run first covers the text up to
						// that run. The next piece begins at run 0 without incrementing cursor,
						// because the constructor left cursor on a run not yet reached.
						if (this.start == 0 && this.runCount != 0 && this.runs[0].Position() != 0)
						{
							this.start = this.runs[0].Position();
							if (this.start < this.end)
							{
								this.currentRun = this.runs[0].Font();
								return;
							}
						}
						if (++this.cursor < this.runCount)
						{
							this.start = this.runs[this.cursor].Position();
							if (this.start < this.end)
							{
								this.currentRun = this.runs[this.cursor].Font();
								return;
							}
						}
						this.Flush();
						this.currentRun = null;
					}

					/// <summary>
					/// Loads the text and runs of the cell's shared-string slot when FontIndex
					/// finds one. Otherwise text stays empty, end is clamped to 0, and currentRun
					/// stays null.
					/// </summary>
					internal RunEditor(Worksheet2.CellArea.FormatState.CharacterSpan span)
					{
						this.span = span;
						this.range = span.range;
						this.start = span.start;
						this.end = span.start + span.length;
						this.runCount = 0;
						this.pendingRun = (this.currentRun = null);
						this.runs = (this.ownedRuns = null);
						this.text = CharBuffer.Empty;
						this.runIndex = span.FontIndex();
						if (this.runIndex >= 0)
						{
							SharedStringTable table = this.range.worksheet.SharedStrings;
							table.GetSlots()[this.runIndex].LoadInto(table, ref this.text);
							this.runs = table.GetSlots()[this.runIndex].GetRuns(table, this.runIndex);
							if (this.runs != null)
							{
								this.runCount = this.runs.Length;
							}
							// The cell's own font applies to any text before the first run.
							this.currentRun = this.range.worksheet.GetCellAt(this.range.Row, this.range.Column).Font();
						}
						if (this.end > this.text.Length())
						{
							this.end = this.text.Length();
						}
						// Leaves cursor on the last run starting at or before start, with
						// currentRun set to its font. Example: runs 0:A, 4:B, 9:C and start 6 give
						// cursor 1 and B. If every run begins before start, cursor ends at
						// runCount and holds the last run's font.
						this.cursor = 0;
						while (this.cursor < this.runCount)
						{
							if (this.runs[this.cursor].Position() > this.start)
							{
								if (this.cursor != 0)
								{
									this.cursor--;
								}
								return;
							}
							this.currentRun = this.runs[this.cursor].Font();
							if (this.runs[this.cursor].Position() == this.start)
							{
								return;
							}
							this.cursor++;
						}
					}
				}
			}

			/// <summary>
			/// Caches one value and one Defined flag per font attribute. Getters refresh the cache
			/// through the owner, and setters write through the owner's cells or runs. The owner
			/// must be a FormatState or a CharacterSpan. Any other type fails the cast in
			/// EnsureLoaded and the mark-dirty methods.
			/// </summary>
			internal sealed class FontFormat : SpreadsheetGear.IFont, IFontWithStyle
			{
				internal bool boldValue;

				internal bool boldDefined;

				internal ColorValue2 color;
				public SpreadsheetGear.IWorkbookSet WorkbookSet
				{
					get
					{
						return this.workbook.WorkbookSet;
					}
				}

				internal bool colorDefined;

				/// <summary>
				/// Font size in twentieths of a point. For example, 11 pt is stored as 220.
				/// </summary>
				internal int sizeTwips;

				internal bool sizeDefined;

				internal bool italicValue;

				internal bool italicDefined;

				internal string name;

				internal bool nameDefined;

				internal bool outlineValue;

				internal bool outlineDefined;

				internal bool shadowValue;

				internal bool shadowDefined;

				internal bool strikethroughValue;

				internal bool strikethroughDefined;

				internal bool subscriptValue;

				internal bool subscriptDefined;

				internal bool superscriptValue;

				internal bool superscriptDefined;

				internal SpreadsheetGear.UnderlineStyle underlineStyle;

				internal bool underlineDefined;

				public bool Bold
				{
					get
					{
						this.EnsureLoaded();
						return this.boldValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						// Each pass reads method_0(). It writes through method_2() and then calls
						// method_3() only when the value differs or method_1() is false.
						// method_4() runs on every pass, and the loop stops when method_0()
						// returns null. flag records whether any write happened, so an unchanged
						// value causes no change notice.
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsBold() != value || !walker.method_1())
							{
								walker.method_2().SetBold(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							// Bold, size, italic, name, strikethrough, sub/superscript and
							// underline go through MarkDirtyFull, which also calls InvalidateRowHeights on
							// the range. Color, outline and shadow use only MarkDirty.
							this.MarkDirtyFull();
						}
					}
				}

				public bool BoldDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.boldDefined;
					}
				}

				[System.Runtime.CompilerServices.SpecialName]
				public ColorValue2 ColorValue()
				{
					this.EnsureLoaded();
					return this.color;
				}

				[System.Runtime.CompilerServices.SpecialName]
				public void SetColorValue(ColorValue2 value)
				{
					// Same walker pattern as Bold, comparing with AreDifferent. The change is
					// committed with MarkDirty, without invalidating row heights.
					this.BeginEdit();
					Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
					bool flag = false;
					while (walker.method_0() != null)
					{
						if (ColorValue2.AreDifferent(walker.method_0().GetColor(), value) || !walker.method_1())
						{
							walker.method_2().SetColor(value);
							walker.method_3();
							flag = true;
						}
						walker.method_4();
					}
					if (flag)
					{
						this.MarkDirty();
					}
				}

				public SpreadsheetGear.Color Color
				{
					get
					{
						return this.ColorValue().ToColor(this.workbook, true);
					}
					set
					{
						this.BeginEdit();
						// Converts the public color once and then uses the same walk as
						// SetColorValue.
						this.SetColorValue(ColorValue2.FromCellColor(value, true));
					}
				}

				public bool ColorDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.colorDefined;
					}
				}

				public int ColorIndex
				{
					get
					{
						this.EnsureLoaded();
						return this.color.ToColorIndex(this.workbook, true);
					}
					set
					{
						this.BeginEdit();
						// The index is converted once, before the walk, so every entry receives
						// the same color.
						ColorValue2 newColor = ColorValue2.FromColorIndex(value);
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (ColorValue2.AreDifferent(walker.method_0().GetColor(), newColor) || !walker.method_1())
							{
								walker.method_2().SetColor(newColor);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirty();
						}
					}
				}

				public double Size
				{
					get
					{
						this.EnsureLoaded();
						return this.sizeTwips / 20.0;
					}
					set
					{
						this.BeginEdit();
						// Rounds to whole twips before validation and the cast. Example: 10.53
						// becomes 210.6, then 211, which reads back as 10.55. Validation runs
						// before the walk, so it happens before any entry is written.
						double num = Math.Round(value * 20.0);
						SpreadsheetLimits.ValidateFontSize(num);
						int size = (int)num;
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().GetSize() != size || !walker.method_1())
							{
								walker.method_2().SetSize(size);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool SizeDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.sizeDefined;
					}
				}

				public bool Italic
				{
					get
					{
						this.EnsureLoaded();
						return this.italicValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsItalic() != value || !walker.method_1())
							{
								walker.method_2().SetItalic(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool ItalicDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.italicDefined;
					}
				}

				public string Name
				{
					get
					{
						this.EnsureLoaded();
						return this.name;
					}
					set
					{
						this.BeginEdit();
						// The name is validated before any entry is written. Entries are compared
						// with TextEquals from method_79.
						SpreadsheetLimits.ValidateFontName(value);
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (!this.workbook.owningSet.method_79().TextEquals(walker.method_0().GetName(), value) || !walker.method_1())
							{
								walker.method_2().SetName(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool NameDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.nameDefined;
					}
				}

				public bool OutlineFont
				{
					get
					{
						this.EnsureLoaded();
						return this.outlineValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsOutline() != value || !walker.method_1())
							{
								walker.method_2().SetOutline(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirty();
						}
					}
				}

				public bool OutlineFontDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.outlineDefined;
					}
				}

				public bool Shadow
				{
					get
					{
						this.EnsureLoaded();
						return this.shadowValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsShadow() != value || !walker.method_1())
							{
								walker.method_2().SetShadow(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirty();
						}
					}
				}

				public bool ShadowDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.shadowDefined;
					}
				}

				public bool Strikethrough
				{
					get
					{
						this.EnsureLoaded();
						return this.strikethroughValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsStrikethrough() != value || !walker.method_1())
							{
								walker.method_2().SetStrikethrough(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool StrikethroughDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.strikethroughDefined;
					}
				}

				public bool Subscript
				{
					get
					{
						this.EnsureLoaded();
						return this.subscriptValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsSubscript() != value || !walker.method_1())
							{
								walker.method_2().SetSubscript(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool SubscriptDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.subscriptDefined;
					}
				}

				public bool Superscript
				{
					get
					{
						this.EnsureLoaded();
						return this.superscriptValue;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().IsSuperscript() != value || !walker.method_1())
							{
								walker.method_2().SetSuperscript(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool SuperscriptDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.superscriptDefined;
					}
				}

				public SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor
				{
					get
					{
						this.EnsureLoaded();
						return this.color.GetThemeColor(true);
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							// Each entry keeps its own tint, so only the theme slot changes.
							ColorValue2 newColor = ColorValue2.FromTheme(value, walker.method_0().GetColor().GetTint());
							if (ColorValue2.AreDifferent(walker.method_0().GetColor(), newColor) || !walker.method_1())
							{
								walker.method_2().SetColor(newColor);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirty();
						}
					}
				}

				public double TintAndShade
				{
					get
					{
						this.EnsureLoaded();
						return this.color.GetTintAndShade();
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							// Only colors of kind Theme are changed. Other colors are left as
							// they are, and if none qualifies the sheet is not marked dirty.
							if (walker.method_0().GetColor().GetKind() == ColorValue2.ColorKind.Theme)
							{
								// The theme slot of each entry is kept, and the new tint comes
								// from ToTintValue(value).
								ColorValue2 newColor = ColorValue2.FromTheme(walker.method_0().GetColor().GetThemeColor(true), ColorValue2.ToTintValue(value));
								if (ColorValue2.AreDifferent(walker.method_0().GetColor(), newColor) || !walker.method_1())
								{
									walker.method_2().SetColor(newColor);
									walker.method_3();
									flag = true;
								}
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirty();
						}
					}
				}

				public SpreadsheetGear.UnderlineStyle Underline
				{
					get
					{
						this.EnsureLoaded();
						return this.underlineStyle;
					}
					set
					{
						this.BeginEdit();
						Worksheet2.CellArea.FontWalker walker = new Worksheet2.CellArea.FontWalker(this);
						bool flag = false;
						while (walker.method_0() != null)
						{
							if (walker.method_0().GetUnderlineStyle() != value || !walker.method_1())
							{
								walker.method_2().SetUnderlineStyle(value);
								walker.method_3();
								flag = true;
							}
							walker.method_4();
						}
						if (flag)
						{
							this.MarkDirtyFull();
						}
					}
				}

				public bool UnderlineDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.underlineDefined;
					}
				}

				/// <summary>
				/// Either the FormatState or the CharacterSpan that created this object. It decides
				/// how loads and change notices are routed.
				/// </summary>
				internal readonly object owner;

				private readonly Workbook2 workbook;

				/// <summary>
				/// This can only clear Defined flags and never sets them, so it must run after
				/// LoadFrom. In this check AreDifferent returning true counts as a color mismatch.
				/// </summary>
				internal void ReconcileWith(CellFormat format)
				{
					if (this.boldValue != format.IsBold())
					{
						this.boldDefined = false;
					}
					if (ColorValue2.AreDifferent(this.color, format.GetColor()))
					{
						this.colorDefined = false;
					}
					if (this.sizeTwips != format.GetSize())
					{
						this.sizeDefined = false;
					}
					if (this.italicValue != format.IsItalic())
					{
						this.italicDefined = false;
					}
					// Names are compared ignoring case, so "Arial" and "ARIAL" leave nameDefined
					// true.
					if (string.Compare(this.name, format.GetName(), StringComparison.InvariantCultureIgnoreCase) != 0)
					{
						this.nameDefined = false;
					}
					if (this.outlineValue != format.IsOutline())
					{
						this.outlineDefined = false;
					}
					if (this.shadowValue != format.IsShadow())
					{
						this.shadowDefined = false;
					}
					if (this.strikethroughValue != format.IsStrikethrough())
					{
						this.strikethroughDefined = false;
					}
					if (this.subscriptValue != format.IsSubscript())
					{
						this.subscriptDefined = false;
					}
					if (this.superscriptValue != format.IsSuperscript())
					{
						this.superscriptDefined = false;
					}
					if (this.underlineStyle != format.GetUnderlineStyle())
					{
						this.underlineDefined = false;
					}
				}

				/// <summary>
				/// Overwrites every value and sets every Defined flag to true. It starts a new
				/// merge, and ReconcileWith then narrows the flags.
				/// </summary>
				internal void LoadFrom(CellFormat format)
				{
					this.boldValue = format.IsBold();
					this.boldDefined = true;
					this.color = format.GetColor();
					this.colorDefined = true;
					this.sizeTwips = format.GetSize();
					this.sizeDefined = true;
					this.italicValue = format.IsItalic();
					this.italicDefined = true;
					this.name = format.GetName();
					this.nameDefined = true;
					this.outlineValue = format.IsOutline();
					this.outlineDefined = true;
					this.shadowValue = format.IsShadow();
					this.shadowDefined = true;
					this.strikethroughValue = format.IsStrikethrough();
					this.strikethroughDefined = true;
					this.subscriptValue = format.IsSubscript();
					this.subscriptDefined = true;
					this.superscriptValue = format.IsSuperscript();
					this.superscriptDefined = true;
					this.underlineStyle = format.GetUnderlineStyle();
					this.underlineDefined = true;
				}

				/// <summary>
				/// A FormatState reloads through its own EnsureLoaded. A CharacterSpan reloads
				/// through RefreshRuns, which does nothing while the sheet stamp is unchanged.
				/// </summary>
				private void EnsureLoaded()
				{
					Worksheet2.CellArea.FormatState state = this.owner as Worksheet2.CellArea.FormatState;
					if (state != null)
					{
						state.EnsureLoaded();
						return;
					}
					((Worksheet2.CellArea.FormatState.CharacterSpan)this.owner).RefreshRuns();
				}

				/// <summary>
				/// Every setter calls this first, before validation or any write.
				/// </summary>
				private void BeginEdit()
				{
					this.workbook.EnsureNotClosed();
				}

				private void MarkDirty()
				{
					Worksheet2.CellArea.FormatState state = this.owner as Worksheet2.CellArea.FormatState;
					if (state != null)
					{
						state.range.CommitChange(CalcRequest.Formats);
						return;
					}
					((Worksheet2.CellArea.FormatState.CharacterSpan)this.owner).OwnerRange().CommitChange(CalcRequest.Formats);
				}

				/// <summary>
				/// Row heights are invalidated before the change is committed. The attributes that
				/// use this method are the ones the Bold setter's comment lists as affecting text
				/// size.
				/// </summary>
				private void MarkDirtyFull()
				{
					Worksheet2.CellArea.FormatState state = this.owner as Worksheet2.CellArea.FormatState;
					Worksheet2.CellArea area = (state != null) ? state.range : ((Worksheet2.CellArea.FormatState.CharacterSpan)this.owner).OwnerRange();
					area.InvalidateRowHeights();
					area.CommitChange(CalcRequest.Formats);
				}

				internal FontFormat(Workbook2 workbook, object owner)
				{
					this.workbook = workbook;
					this.owner = owner;
				}
			}

			internal sealed partial class InteriorFormat : SpreadsheetGear.IInterior, IInteriorStyle
			{
				/// <summary>
				/// Foreground fill color. Its Defined flag and the pattern fields follow the same
				/// value-and-flag scheme as FontFormat.
				/// </summary>
				internal ColorValue2 color;

				internal bool colorDefined;

				internal SpreadsheetGear.Pattern pattern;

				internal bool patternDefined;

				internal ColorValue2 patternColor;

				internal bool patternColorDefined;

				private readonly Workbook2 workbook;

				[System.Runtime.CompilerServices.SpecialName]
				public SpreadsheetGear.IWorkbookSet WorkbookSet2()
				{
					return this.workbook.WorkbookSet;
				}

				public SpreadsheetGear.Color Color
				{
					get
					{
						this.EnsureLoaded();
						// ToColor's second argument is true for every pattern other than Solid.
						return this.color.ToColor(this.workbook, this.pattern != SpreadsheetGear.Pattern.Solid);
					}
					set
					{
						this.BeginEdit();
						this.target.range.ValidateEdit(false, false, false, true);
						bool flag = false;
						Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
						while (cells.Current() != null)
						{
							SpreadsheetGear.Pattern cellPattern = cells.Current().Fill().GetPattern();
							// The color is built per cell, because its form depends on whether
							// that cell's pattern is non-solid.
							ColorValue2 newColor = ColorValue2.FromCellColor(value, Fill2.HasNonSolidPattern(cellPattern));
							// Cells whose pattern is None, or whose format does not apply the
							// fill, are written even when their color already matches.
							if (ColorValue2.AreDifferent(cells.Current().Fill().GetForeground(), newColor) || !cells.Current().ApplyFill() || cellPattern == SpreadsheetGear.Pattern.None)
							{
								CellFormat2 format = cells.GetEditable();
								// The fill is copied, edited, and then passed back through
								// Swap before it is assigned. The cell's existing fill object
								// is never changed in place.
								Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
								fill.SetForegroundColor(newColor);
								format.SetFill(this.workbook.method_72().Swap(fill));
								format.SetApplyFill(true);
								flag = true;
							}
							cells.MoveNext();
						}
						if (flag)
						{
							this.NotifyChanged();
						}
					}
				}

				[System.Runtime.CompilerServices.SpecialName]
				public ColorValue2 ColorSpec()
				{
					this.EnsureLoaded();
					return this.color;
				}

				[System.Runtime.CompilerServices.SpecialName]
				public void ColorSpec(ColorValue2 value)
				{
					this.BeginEdit();
					// A value for which IsNone is true is not stored as a color. It clears the
					// pattern to None instead.
					if (!value.IsNone())
					{
						this.target.range.ValidateEdit(false, false, false, true);
						bool flag = false;
						Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
						while (cells.Current() != null)
						{
							SpreadsheetGear.Pattern cellPattern = cells.Current().Fill().GetPattern();
							if (ColorValue2.AreDifferent(cells.Current().Fill().GetForeground(), value) || !cells.Current().ApplyFill() || cellPattern == SpreadsheetGear.Pattern.None)
							{
								CellFormat2 format = cells.GetEditable();
								Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
								fill.SetForegroundColor(value);
								format.SetFill(this.workbook.method_72().Swap(fill));
								format.SetApplyFill(true);
								flag = true;
							}
							cells.MoveNext();
						}
						if (flag)
						{
							this.NotifyChanged();
							return;
						}
					}
					else
					{
						// Goes through the Pattern setter, which does its own validation, walk and
						// change notice.
						this.Pattern = SpreadsheetGear.Pattern.None;
					}
				}

				public bool ColorDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.colorDefined;
					}
				}

				public int ColorIndex
				{
					get
					{
						this.EnsureLoaded();
						return this.color.ToColorIndex(this.workbook, this.pattern != SpreadsheetGear.Pattern.Solid);
					}
					set
					{
						this.BeginEdit();
						// A value of -2 is not stored as a color. Like a None color, it sets the
						// pattern to None.
						if (value != -2)
						{
							this.target.range.ValidateEdit(false, false, false, true);
							bool flag = false;
							Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
							while (cells.Current() != null)
							{
								SpreadsheetGear.Pattern cellPattern = cells.Current().Fill().GetPattern();
								// Non-solid patterns get FromColorIndex, and Solid or None get
								// FromBackgroundColorIndex.
								ColorValue2 newColor = Fill2.HasNonSolidPattern(cellPattern) ? ColorValue2.FromColorIndex(value) : ColorValue2.FromBackgroundColorIndex(value);
								if (ColorValue2.AreDifferent(cells.Current().Fill().GetForeground(), newColor) || !cells.Current().ApplyFill() || cellPattern == SpreadsheetGear.Pattern.None)
								{
									CellFormat2 format = cells.GetEditable();
									Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
									fill.SetForegroundColor(newColor);
									format.SetFill(this.workbook.method_72().Swap(fill));
									format.SetApplyFill(true);
									flag = true;
								}
								cells.MoveNext();
							}
							if (flag)
							{
								this.NotifyChanged();
								return;
							}
						}
						else
						{
							this.Pattern = SpreadsheetGear.Pattern.None;
						}
					}
				}

				public SpreadsheetGear.Pattern Pattern
				{
					get
					{
						this.EnsureLoaded();
						return this.pattern;
					}
					set
					{
						this.BeginEdit();
						this.target.range.ValidateEdit(false, false, false, true);
						// Automatic is mapped to Solid before validation, so Automatic is never
						// stored.
						if (value == SpreadsheetGear.Pattern.Automatic)
						{
							value = SpreadsheetGear.Pattern.Solid;
						}
						SpreadsheetLimits.ValidatePattern(value);
						bool flag = false;
						Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
						while (cells.Current() != null)
						{
							// Only the pattern changes. The existing foreground and background
							// colors in the copied fill are kept.
							if (cells.Current().Fill().GetPattern() != value || !cells.Current().ApplyFill())
							{
								CellFormat2 format = cells.GetEditable();
								Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
								fill.ChangePattern(value);
								format.SetFill(this.workbook.method_72().Swap(fill));
								format.SetApplyFill(true);
								flag = true;
							}
							cells.MoveNext();
						}
						if (flag)
						{
							this.NotifyChanged();
						}
					}
				}

				public bool PatternDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.patternDefined;
					}
				}

				public SpreadsheetGear.Color PatternColor
				{
					get
					{
						this.EnsureLoaded();
						return this.patternColor.ToColor(this.workbook, false);
					}
					set
					{
						this.BeginEdit();
						this.target.range.ValidateEdit(false, false, false, true);
						this.workbook.FindClosestColorIndex(value);
						bool flag = false;
						// Built once for all cells, and always with false as the second argument
						// to FromCellColor.
						ColorValue2 newColor = ColorValue2.FromCellColor(value, false);
						Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
						while (cells.Current() != null)
						{
							// Cells with pattern None are written even when the background color
							// already matches.
							if (ColorValue2.AreDifferent(cells.Current().Fill().GetBackground(), newColor) || cells.Current().Fill().GetPattern() == SpreadsheetGear.Pattern.None || !cells.Current().ApplyFill())
							{
								CellFormat2 format = cells.GetEditable();
								Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
								fill.SetBackgroundColor(newColor);
								format.SetFill(this.workbook.method_72().Swap(fill));
								format.SetApplyFill(true);
								flag = true;
							}
							cells.MoveNext();
						}
						if (flag)
						{
							this.NotifyChanged();
						}
					}
				}

				[System.Runtime.CompilerServices.SpecialName]
				public ColorValue2 PatternColorSpec()
				{
					this.EnsureLoaded();
					return this.patternColor;
				}

				[System.Runtime.CompilerServices.SpecialName]
				public void PatternColorSpec(ColorValue2 value)
				{
					this.BeginEdit();
					// A None color sets the pattern to None through the Pattern setter instead of
					// being stored.
					if (!value.IsNone())
					{
						this.target.range.ValidateEdit(false, false, false, true);
						bool flag = false;
						Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this.target.range, false);
						while (cells.Current() != null)
						{
							if (ColorValue2.AreDifferent(cells.Current().Fill().GetBackground(), value) || !cells.Current().ApplyFill())
							{
								CellFormat2 format = cells.GetEditable();
								Fill2 fill = this.workbook.method_72().TakeFor(format.Fill());
								fill.SetBackgroundColor(value);
								format.SetFill(this.workbook.method_72().Swap(fill));
								format.SetApplyFill(true);
								flag = true;
							}
							cells.MoveNext();
						}
						if (flag)
						{
							this.NotifyChanged();
							return;
						}
					}
					else
					{
						this.Pattern = SpreadsheetGear.Pattern.None;
					}
				}

				public bool PatternColorDefined
				{
					get
					{
						this.EnsureLoaded();
						return this.patternColorDefined;
					}
				}

				/// <summary>
				/// FormatState whose range all InteriorFormat setters validate and walk.
				/// </summary>
				internal readonly Worksheet2.CellArea.FormatState target;
			}
		}
	}
}
