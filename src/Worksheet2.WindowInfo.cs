/*
 * Keeps the view state of one worksheet window and its up to four panes. The window holds the
 * scroll origin, a SplitState for the panes beyond the split, and a RowFlags set of view options.
 * Each ColumnRule pane reads and writes its scroll position through that window, and window
 * changes are reported to the worksheet through NotifyChanged. Three small reader helpers take
 * view, pane and selection attributes from an ElementReader and write them into the window.
 * SeriesFiller trims source and target ranges for each row or column of a fill and calls Run once
 * per trimmed pair.
 */
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	internal partial class ColumnOutline : SpreadsheetGear.IWorksheetWindowInfo, SpreadsheetGear.IPanes
	{
		/// <summary>
		/// Split offsets and far-pane scroll position, handled as a value: GetViewState,
		/// SetViewState and CopyFrom copy it whole.
		/// </summary>
		internal struct SplitState
		{
			private int RowScroll;

			/// <summary>
			/// Held as a short, so SetScrollColumn keeps only the low 16 bits of its argument and
			/// GetScrollColumn widens them back to int.
			/// </summary>
			private short ColumnScroll;

			internal int SplitColumn;

			internal int SplitRow;

			/// <summary>
			/// Compares all four stored values, so two states that match here are interchangeable;
			/// callers use it to skip needless change notifications.
			/// </summary>
			internal bool IsSameViewAs(ref SplitState other)
			{
				return GetScrollColumn() == other.GetScrollColumn() && GetScrollRow() == other.GetScrollRow() && SplitColumn == other.SplitColumn && SplitRow == other.SplitRow;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal int GetScrollColumn()
			{
				return ColumnScroll;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal void SetScrollColumn(int value)
			{
				ColumnScroll = (short)value;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal int GetScrollRow()
			{
				return RowScroll;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal void SetScrollRow(int value)
			{
				RowScroll = value;
			}
		}

		[Flags]
		internal enum RowFlags : ushort
		{
			Selected = 1,
			Hidden = 2,
			Active = 4,
			Frozen = 8,
			ShowGridLines = 0x10,
			ShowFormulas = 0x20,
			ShowZeros = 0x40,
			ShowRuler = 0x80,
			NoSplitWhenFrozen = 0x100,
			ShowOutlineSymbols = 0x200,
			RightToLeft = 0x400,
			PageBreakPreview = 0x800,
			/// <summary>
			/// ViewStateMask covers Selected, Hidden, Active, Frozen, ShowGridLines, ShowZeros,
			/// ShowRuler and NoSplitWhenFrozen, but not ShowFormulas. ViewOptionsMask covers
			/// Hidden, Active, ShowGridLines, ShowFormulas and ShowRuler.
			/// </summary>
			ViewStateMask = 0x1DF,
			ViewOptionsMask = 0xB6
		}

		/// <summary>
		/// The values 0 to 3 double as indexes into Panes2: CopyFrom casts the loop index straight
		/// to this enum, and IsValidPane accepts only this range.
		/// </summary>
		internal enum ColumnKind
		{
			BottomRight,
			BottomLeft,
			TopRight,
			TopLeft
		}

		/// <summary>
		/// One pane of the window. Top panes take their scroll column from the window origin and
		/// the others from paneSplit. Left panes take their scroll row from the origin and the
		/// others from paneSplit.
		/// </summary>
		internal class ColumnRule : SpreadsheetGear.IPane
		{
			private CellArea TopLeftRange;

			private ushort ActiveCellIndex;

			private ColumnKind paneKind;

			private CellArea SelectedRange;

			/// <summary>
			/// The sheet's mergeVersion as last seen by GetSelectedRange, used to tell when the
			/// selection must be widened to merge areas again.
			/// </summary>
			private int CachedVersion;

			private ColumnOutline Owner;

			/// <summary>
			/// The position number depends on the current split. For example, TopRight is index 1
			/// when SplitColumn is 0 and index 2 otherwise.
			/// </summary>
			public int Index
			{
				get
				{
					EnsureLoaded();
					return Owner.GetPaneIndex(paneKind);
				}
			}

			public int ScrollColumn
			{
				get
				{
					EnsureLoaded();
					if (!IsTopPane())
					{
						return Owner.paneSplit.GetScrollColumn();
					}
					return Owner.GetScrollColumnOrigin();
				}
				// Setting the current value does nothing. While the window is frozen, a top pane's
				// new value is dropped but a Scroll notification is still raised.
				set
				{
					EnsureLoaded();
					if (value != ScrollColumn)
					{
						SpreadsheetLimits.ValidateColumn(value);
						if (IsTopPane())
						{
							if (!Owner.GetFrozen())
							{
								Owner.SetScrollColumnOrigin(value);
							}
						}
						else
						{
							Owner.paneSplit.SetScrollColumn(value);
						}
						Owner.NotifyChanged(ActivateKind.Scroll);
					}
				}
			}

			public int ScrollRow
			{
				get
				{
					EnsureLoaded();
					if (!IsLeftPane())
					{
						return Owner.paneSplit.GetScrollRow();
					}
					return Owner.GetScrollRowOrigin();
				}
				// Mirrors ScrollColumn: left panes write the row origin, which is ignored while
				// frozen, and other panes write paneSplit, with a Scroll notification either way.
				set
				{
					EnsureLoaded();
					if (value != ScrollRow)
					{
						SpreadsheetLimits.ValidateRow(value);
						if (IsLeftPane())
						{
							if (!Owner.GetFrozen())
							{
								Owner.SetScrollRowOrigin(value);
							}
						}
						else
						{
							Owner.paneSplit.SetScrollRow(value);
						}
						Owner.NotifyChanged(ActivateKind.Scroll);
					}
				}
			}

			/// <summary>
			/// Does nothing when this pane is already active or the window is frozen; otherwise it
			/// also resets the sheet's state flags before notifying.
			/// </summary>
			public void Activate()
			{
				EnsureLoaded();
				if (Owner.ActivePane2 != this && !Owner.GetFrozen())
				{
					Owner.ActivePane2 = this;
					Owner.Owner.ResetStateFlags();
					Owner.NotifyChanged(ActivateKind.Activate);
				}
			}

			internal ColumnRule(ColumnOutline owner, ColumnKind kind)
			{
				Owner = owner;
				paneKind = kind;
				// Both the top-left range and the selection start as the same CellArea object at
				// cell (0,0).
				SetTopLeftRange(SelectedRange = new CellArea(owner.Owner, 0, 0));
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal bool IsTopPane()
			{
				// True for TopLeft and TopRight only.
				if (paneKind != ColumnKind.TopLeft)
				{
					return paneKind == ColumnKind.TopRight;
				}
				return true;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal bool IsLeftPane()
			{
				// True for TopLeft and BottomLeft only.
				if (paneKind != ColumnKind.TopLeft)
				{
					return paneKind == ColumnKind.BottomLeft;
				}
				return true;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal CellArea GetActiveRange()
			{
				CellArea range = GetTopLeftRange();
				if (range != null)
				{
					return range;
				}
				return GetSelectedRange();
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal int GetActiveCellIndex()
			{
				return ActiveCellIndex;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal ColumnKind GetPosition()
			{
				return paneKind;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal CellArea GetSelectedRange()
			{
				// A missing selection is rebuilt at (0,0), and that also replaces the top-left
				// range with the same object.
				if (SelectedRange == null)
				{
					CellArea range;
					SetTopLeftRange(range = new CellArea(Owner.Owner, 0, 0));
					SelectedRange = range;
				}
				// Re-expands the selection to whole merge areas once each time the sheet's mergeVersion
				// value moves, then caches that value.
				if (CachedVersion != Owner.Owner.mergeVersion)
				{
					SelectedRange = (CellArea)SelectedRange.EntireMergeArea;
					CachedVersion = Owner.Owner.mergeVersion;
				}
				return SelectedRange;
			}

			internal void EnsureLoaded()
			{
				Owner.CheckWorksheetState();
			}

			internal void CopyFrom(ColumnRule source)
			{
				// Within the same sheet the range objects are shared. Across sheets they are
				// rebound with ForWorksheet, which needs the source's top-left range and selection
				// to be non-null.
				if (Owner.Owner == source.Owner.Owner)
				{
					SetTopLeftRange(source.GetTopLeftRange());
					SelectedRange = source.SelectedRange;
				}
				else
				{
					SetTopLeftRange(source.GetTopLeftRange().ForWorksheet(Owner.Owner));
					SelectedRange = source.SelectedRange.ForWorksheet(Owner.Owner);
				}
				ActiveCellIndex = source.ActiveCellIndex;
			}

			/// <summary>
			/// The active cell index is truncated to ushort. Whole-row or whole-column selections
			/// are never merge-expanded. Setting a cell range clears the window's shape Selection.
			/// </summary>
			internal void SetRange(CellArea topLeft, int activeCellIndex, CellArea selected, bool expandToMergeArea)
			{
				SetTopLeftRange(topLeft);
				ActiveCellIndex = (ushort)activeCellIndex;
				if (expandToMergeArea && !selected.IsEntireColumns && !selected.IsEntireRows)
				{
					selected = (CellArea)selected.EntireMergeArea;
				}
				SelectedRange = selected;
				Owner.Selection = null;
			}

			[System.Runtime.CompilerServices.SpecialName]
			private CellArea GetTopLeftRange()
			{
				return TopLeftRange;
			}

			[System.Runtime.CompilerServices.SpecialName]
			private void SetTopLeftRange(CellArea range)
			{
				TopLeftRange = range;
				Owner.Owner.SetFlag0();
			}

			/// <summary>
			/// The top-left cell shown in the pane.
			/// </summary>
			internal void GetTopLeft(out int row, out int column)
			{
				// Goes through the properties, so the pane-specific source of each value applies
				// and EnsureLoaded runs.
				row = ScrollRow;
				column = ScrollColumn;
			}
		}

		/// <summary>
		/// Reader and Window must be set before ReadViewAttribute or ReadViewChild is called; each
		/// call handles the reader's current attribute or child element.
		/// </summary>
		private sealed class ViewEventBinder
		{
			public ElementReader Reader;

			public ColumnOutline Window;

			public ViewEventBinder()
			{
			}

			internal void ReadViewAttribute()
			{
				string text = Reader.GetLocalName();
				switch (text)
				{
				case "rightToLeft":
					Window.SetRightToLeft(Reader.ReadBool());
					break;
				case "showGridLines":
					Window.SetShowGridLines(Reader.ReadBool());
					break;
				case "showFormulas":
					Window.SetShowFormulas(Reader.ReadBool());
					break;
				case "showOutlineSymbols":
					Window.SetShowOutlineSymbols(Reader.ReadBool());
					break;
				case "showZeros":
					Window.SetShowZeros(Reader.ReadBool());
					break;
				case "showRowColHeaders":
					Window.SetShowRowColHeaders(Reader.ReadBool());
					break;
				case "defaultGridColor":
					Window.SetAutomaticGridline(Reader.ReadBool());
					break;
				case "colorId":
					Window.SetGridlineColorIndex(Reader.ReadInt());
					break;
				case "zoomScale":
					Window.ZoomScale = Reader.ReadUShort();
					break;
				// The cell is written to the window's scroll origin, not to paneSplit.
				case "topLeftCell":
				{
					int row = 0;
					int column = 0;
					Reader.ReadCellRange(ref row, ref column);
					Window.SetScrollRowOrigin(row);
					Window.SetScrollColumnOrigin(column);
					break;
				}
				// Only the value pageBreakPreview sets the flag; other values leave the flags
				// unchanged, and the flag is never cleared here.
				case "view":
					text = Reader.ReadString();
					if (text == "pageBreakPreview")
					{
						Window.windowOptions = Window.windowOptions | RowFlags.PageBreakPreview;
					}
					break;
				// These known attributes are skipped exactly like unknown ones in the default
				// branch.
				case "workbookViewId":
				case "showWhiteSpace":
				case "tabSelected":
				case "zoomScalePageLayoutView":
				case "zoomScaleNormal":
				case "windowProtection":
				case "zoomScaleSheetLayoutView":
				case "zoomToFit":
				case "showRuler":
					Reader.SkipAttribute();
					break;
				default:
					Reader.SkipAttribute();
					break;
				}
			}

			/// <summary>
			/// A pane child sets the split defaults and a selection child is applied to the owning
			/// sheet; every other child element is skipped whole.
			/// </summary>
			internal void ReadViewChild()
			{
				string text = Reader.GetLocalName();
				if (!(text == "pane"))
				{
					if (!(text == "selection"))
					{
						if (text == "pivotSelection" || text == "extLst")
						{
							Reader.SkipElement();
						}
						else
						{
							Reader.SkipElement();
						}
					}
					else
					{
						Window.ReadSelection(Reader, Window.Owner);
					}
				}
				else
				{
					Window.ReadPaneDefaults(Reader);
				}
			}
		}

		/// <summary>
		/// Fills paneSplit from the attributes of a pane element; Pane receives the parsed
		/// activePane value for the caller to use.
		/// </summary>
		private sealed class PaneInitializer
		{
			public ElementReader Reader;

			public ColumnOutline.ColumnKind Pane;

			public ColumnOutline Window;

			public PaneInitializer()
			{
			}

			internal void ReadPaneAttribute()
			{
				string text = Reader.GetLocalName();
				if (!(text == "xSplit"))
				{
					if (!(text == "ySplit"))
					{
						if (!(text == "topLeftCell"))
						{
							if (!(text == "activePane"))
							{
								if (text != "state")
								{
									Reader.SkipAttribute();
								}
								else
								{
									// The value comes from the underlying reader. "frozen" sets
									// Frozen and NoSplitWhenFrozen, "frozenSplit" sets only
									// Frozen, and any other value leaves the flags as they are.
									text = Reader.GetReader().Value;
									if (!(text == "frozen"))
									{
										if (text == "frozenSplit")
										{
											Window.windowOptions = Window.windowOptions | ColumnOutline.RowFlags.Frozen;
										}
									}
									else
									{
										Window.windowOptions = Window.windowOptions | (ColumnOutline.RowFlags.Frozen | ColumnOutline.RowFlags.NoSplitWhenFrozen);
									}
								}
							}
							else
							{
								Pane = ColumnOutline.ParsePaneName(Reader.ReadString(), Reader);
							}
						}
						else
						{
							// Here topLeftCell sets paneSplit's scroll position, unlike the
							// view-level topLeftCell, which sets the window origin.
							int row = 0;
							int column = 0;
							Reader.ReadCellRange(ref row, ref column);
							Window.paneSplit.SetScrollRow(row);
							Window.paneSplit.SetScrollColumn(column);
						}
					}
					else
					{
						// The split is read as a double and truncated toward zero, so 1500.7
						// becomes 1500.
						Window.paneSplit.SplitRow = (int)Reader.ReadDouble();
					}
				}
				else
				{
					Window.paneSplit.SplitColumn = (int)Reader.ReadDouble();
				}
			}
		}

		/// <summary>
		/// Gathers the attributes of one selection element into public fields; the caller applies
		/// the result.
		/// </summary>
		private sealed class SelectionResolver
		{
			public ElementReader Reader;

			public ColumnOutline.ColumnKind Pane;

			public CellArea ActiveCellRange;

			public Worksheet2 Sheet;

			public int ActiveCellIndex;

			public CellArea SqrefRange;

			public SelectionResolver()
			{
			}

			internal void ReadSelectionAttribute()
			{
				string text = Reader.GetLocalName();
				if (!(text == "pane"))
				{
					if (!(text == "activeCell"))
					{
						// Both activeCellIndex and activeCellId feed the same field.
						if (!(text == "activeCellIndex") && !(text == "activeCellId"))
						{
							if (text != "sqref")
							{
								Reader.SkipAttribute();
							}
							else
							{
								SqrefRange = CellArea.Parse(Sheet, Reader.XmlNamespaces, Reader.ReadString());
							}
						}
						else
						{
							ActiveCellIndex = Reader.ReadInt();
						}
					}
					else
					{
						ActiveCellRange = (CellArea)Sheet.Cells[Reader.ReadString()];
					}
				}
				else
				{
					Pane = ColumnOutline.ParsePaneName(Reader.ReadString(), Reader);
				}
			}
		}

		private static readonly Color SilverColor = Color.FromArgb(192, 192, 192);

		/// <summary>
		/// Narrows the shape selection to its unlocked shapes. It returns at once when the
		/// selection as a whole is defined as unlocked. Otherwise it replaces the selection with
		/// the unlocked ones, which may be none, and notifies.
		/// </summary>
		internal void CollectUnlockedShapes()
		{
			if (Selection != null)
			{
				bool locked = Selection.Locked;
				if (!locked && Selection.LockedDefined)
				{
					return;
				}
				int count = Selection.Count;
				System.Collections.Generic.List<DrawingTypes.ShapeImpl> list = new System.Collections.Generic.List<DrawingTypes.ShapeImpl>();
				for (int i = 0; i < count; i++)
				{
					SpreadsheetGear.Shapes.IShape shape = Selection[i];
					if (!shape.Locked)
					{
						list.Add((DrawingTypes.ShapeImpl)shape);
					}
				}
				SetShapeSelection(list);
				NotifyChanged(ActivateKind.Selection);
			}
		}

		/// <summary>
		/// Only the masked view bits are exported; split is a copy of the struct.
		/// </summary>
		internal void GetViewState(out RowFlags flags, out SplitState split)
		{
			flags = (windowOptions & RowFlags.ViewStateMask);
			split = paneSplit;
		}

		/// <summary>
		/// Bits outside the mask keep their current values, and flags is ORed in unmasked. For
		/// example, with options ShowFormulas|Frozen and flags ShowGridLines, the result is
		/// ShowFormulas|ShowGridLines. At most one notification is raised.
		/// </summary>
		internal void SetViewState(RowFlags flags, SplitState split)
		{
			bool changed = false;
			RowFlags updated = (windowOptions & ~RowFlags.ViewStateMask) | flags;
			if (updated != windowOptions)
			{
				windowOptions = updated;
				changed = true;
			}
			if (!paneSplit.IsSameViewAs(ref split))
			{
				paneSplit = split;
				changed = true;
			}
			if (changed)
			{
				NotifyChanged(ActivateKind.All);
			}
		}

		/// <summary>
		/// If any compared value differs, every value is copied and one All notification is raised.
		/// Both windows need a non-null ActivePane2.
		/// </summary>
		internal void CopyFrom(ColumnOutline source)
		{
			if (GetActiveCell() != source.GetActiveCell() || GetActiveCellId() != source.GetActiveCellId() || GetSelectionRange() != source.GetSelectionRange() || Selection != source.Selection || ActivePane2.GetPosition() != source.ActivePane2.GetPosition() || windowOptions != source.windowOptions || GridlineColorId != source.GridlineColorId || WorkbookViewId != source.WorkbookViewId || !paneSplit.IsSameViewAs(ref source.paneSplit) || GetScrollRowOrigin() != source.GetScrollRowOrigin() || GetScrollColumnOrigin() != source.GetScrollColumnOrigin() || ZoomScale != source.ZoomScale)
			{
				windowOptions = source.windowOptions;
				GridlineColorId = source.GridlineColorId;
				WorkbookViewId = source.WorkbookViewId;
				paneSplit = source.paneSplit;
				SetScrollRowOrigin(source.GetScrollRowOrigin());
				SetScrollColumnOrigin(source.GetScrollColumnOrigin());
				ZoomScale = source.ZoomScale;
				for (int i = 0; i < Panes2.Length; i++)
				{
					ColumnRule pane = source.Panes2[i];
					if (pane != null)
					{
						if (Panes2[i] == null)
						{
							Panes2[i] = new ColumnRule(this, (ColumnKind)i);
						}
						Panes2[i].CopyFrom(pane);
					}
					else
					{
						// A pane absent in the source is removed here too, so Panes2 ends with the
						// same layout as the source.
						Panes2[i] = null;
					}
				}
				SetActivePane(source.ActivePane2.GetPosition());
				// Shape selections are shared only within the same sheet and are dropped when
				// copying across sheets.
				if (Owner == source.Owner)
				{
					Selection = source.Selection;
				}
				else
				{
					Selection = null;
				}
				NotifyChanged(ActivateKind.All);
			}
		}

		internal ViewMetrics GetViewRange()
		{
			return Owner.GetViewportAt(GetShowFormulas(), Zoom);
		}

		internal void NotifyChanged(ActivateKind kind)
		{
			Owner.NotifyWindowInfoChanged(this, kind);
		}

		/// <summary>
		/// Clears the whole shape selection as soon as any one of the given shapes is in it, and
		/// notifies only when asked.
		/// </summary>
		internal void ClearSelectionOverlapping(IWorksheetShapes shapes, bool notify)
		{
			if (Selection != null)
			{
				for (int i = 0; i < shapes.Count; i++)
				{
					if (Selection.Contains(shapes[i]))
					{
						Selection = null;
						if (notify)
						{
							NotifyChanged(ActivateKind.Selection);
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// When a row split exists, resets TopRight to one cell with active index 0,
		/// merge-expanded; when a column split also exists, BottomRight is reset the same way.
		/// </summary>
		internal void RefreshTopPanes()
		{
			if (paneSplit.SplitRow != 0)
			{
				CellArea range = new CellArea(Owner, paneSplit.GetScrollRow(), GetScrollColumnOrigin());
				GetPane(ColumnKind.TopRight).SetRange(range, 0, range, true);
				if (paneSplit.SplitColumn != 0)
				{
					range = new CellArea(Owner, paneSplit.GetScrollRow(), paneSplit.GetScrollColumn());
					GetPane(ColumnKind.BottomRight).SetRange(range, 0, range, true);
				}
			}
		}

		/// <summary>
		/// Column-split counterpart of RefreshTopPanes: resets BottomLeft and, when a row split
		/// also exists, BottomRight.
		/// </summary>
		internal void RefreshLeftPanes()
		{
			if (paneSplit.SplitColumn != 0)
			{
				CellArea range = new CellArea(Owner, GetScrollRowOrigin(), paneSplit.GetScrollColumn());
				GetPane(ColumnKind.BottomLeft).SetRange(range, 0, range, true);
				if (paneSplit.SplitRow != 0)
				{
					range = new CellArea(Owner, paneSplit.GetScrollRow(), paneSplit.GetScrollColumn());
					GetPane(ColumnKind.BottomRight).SetRange(range, 0, range, true);
				}
			}
		}

		/// <summary>
		/// Adds sizes from the column origin until they reach the limit, which is the split minus
		/// the header offset, at least 20, converted. For example, with limit 100, sizes of 40,
		/// origin o: at o+2 the total is 120 and the overflow 20 ≥ 40/2. So lastVisible = o+2,
		/// firstHidden = o+3, and it returns 2. If the limit is never reached, both outputs stay at
		/// the origin.
		/// </summary>
		internal int CountVisibleColumns(out int firstHidden, out int lastVisible)
		{
			lastVisible = GetScrollColumnOrigin();
			firstHidden = lastVisible;
			int value = GetScrollColumnOrigin();
			int total = 0;
			ViewMetrics metrics = GetViewRange();
			int limit = metrics.ToIndent(Math.Max(paneSplit.SplitColumn - GetTopRowOffset(), 20));
			int size;
			while (value < SpreadsheetLimits.MaxColumnIndex)
			{
				total += (size = Owner.GetRowHeightPixels(metrics, value));
				int overflow = total - limit;
				if (overflow >= 0)
				{
					int next = lastVisible = value + 1;
					firstHidden = next;
					if (overflow != 0)
					{
						lastVisible--;
						if (overflow >= size / 2)
						{
							value--;
						}
					}
					break;
				}
				value++;
			}
			return value - GetScrollColumnOrigin() + 1;
		}

		/// <summary>
		/// Same walk as CountVisibleColumns, starting from the row origin with per-index sizes and
		/// a limit taken from SplitRow.
		/// </summary>
		internal int CountVisibleRows(out int firstHidden, out int lastVisible)
		{
			lastVisible = GetScrollRowOrigin();
			firstHidden = lastVisible;
			int value = GetScrollRowOrigin();
			int total = 0;
			ViewMetrics metrics = GetViewRange();
			int limit = metrics.ToTwips(Math.Max(paneSplit.SplitRow - GetLeftColumnOffset(), 20));
			int size;
			while (value < SpreadsheetLimits.MaxRowIndex)
			{
				total += (size = Owner.GetColumnWidthPixels(metrics, value));
				int overflow = total - limit;
				if (overflow >= 0)
				{
					int next = lastVisible = value + 1;
					firstHidden = next;
					if (overflow != 0)
					{
						lastVisible--;
						if (overflow >= size / 2)
						{
							value--;
						}
					}
					break;
				}
				value++;
			}
			return value - GetScrollRowOrigin() + 1;
		}

		/// <summary>
		/// True only for the four defined positions, 0 to 3.
		/// </summary>
		internal static bool IsValidPane(ColumnKind pane)
		{
			if (pane >= ColumnKind.BottomRight)
			{
				return pane <= ColumnKind.TopLeft;
			}
			return false;
		}

		/// <summary>
		/// Raises no notification of its own; CopyFrom follows it with one.
		/// </summary>
		internal void SetActivePane(ColumnKind pane)
		{
			ActivePane2 = GetPane(pane);
			Owner.ResetStateFlags();
		}

		internal ColumnKind GetPaneForIndex(int index)
		{
			return ComputePaneForIndex(index, paneSplit.SplitColumn, paneSplit.SplitRow);
		}

		/// <summary>
		/// Index 0 is TopLeft. Index 1 is TopRight with no column split and BottomLeft otherwise.
		/// Index 2 is TopRight, and any other index is BottomRight.
		/// </summary>
		internal static ColumnKind ComputePaneForIndex(int index, int splitColumn, int splitRow)
		{
			switch (index)
			{
			case 0:
				return ColumnKind.TopLeft;
			case 1:
				if (splitColumn == 0)
				{
					return ColumnKind.TopRight;
				}
				return ColumnKind.BottomLeft;
			case 2:
				return ColumnKind.TopRight;
			default:
				return ColumnKind.BottomRight;
			}
		}

		internal int GetPaneIndex(ColumnKind pane)
		{
			return ComputePaneIndex(pane, paneSplit.SplitColumn, paneSplit.SplitRow);
		}

		/// <summary>
		/// Inverse of ComputePaneForIndex: TopRight is 1 without a column split and 2 with one, and
		/// BottomRight or any other value is 3.
		/// </summary>
		internal static int ComputePaneIndex(ColumnKind pane, int splitColumn, int splitRow)
		{
			switch (pane)
			{
			case ColumnKind.TopLeft:
				return 0;
			case ColumnKind.BottomLeft:
				return 1;
			case ColumnKind.TopRight:
				if (splitColumn != 0)
				{
					return 2;
				}
				return 1;
			default:
				return 3;
			}
		}

		/// <summary>
		/// Relies on CopyFrom, so the sheet is notified only when its settings actually differ.
		/// </summary>
		internal void ReapplyToOwner()
		{
			Owner.OutlineSettings.CopyFrom(this);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetTopRow()
		{
			return TopRow;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetTopRow(int value)
		{
			TopRow = value;
		}

		/// <summary>
		/// Zero when headers are hidden. Otherwise it first raises TopRow to at least MinColumn,
		/// changing the field, and then converts the digit width for TopRow.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		private int GetTopRowOffset()
		{
			if (!GetShowRowColHeaders())
			{
				return 0;
			}
			if (TopRow < MinColumn)
			{
				TopRow = MinColumn;
			}
			ViewMetrics metrics = GetViewRange();
			return metrics.ToColumnUnits(metrics.GetDigitWidth(TopRow));
		}

		[System.Runtime.CompilerServices.SpecialName]
		private int GetLeftColumnOffset()
		{
			ViewMetrics metrics = GetViewRange();
			if (!GetShowRowColHeaders())
			{
				return 0;
			}
			return metrics.ToRowUnits(metrics.PixelWidth());
		}

		/// <summary>
		/// Puts the split after split columns from the origin. For example, origin 2 and split 3
		/// give end 5, and the widths of columns 2 to 4 plus the header offset. When anything
		/// changes it clears frozen and split, advances the pane scroll to end if needed, and
		/// returns true. A converted width outside 0 to 65535 throws.
		/// </summary>
		private bool ScrollColumnsBy(int split)
		{
			int end = GetScrollColumnOrigin() + split;
			if (end > SpreadsheetLimits.MaxColumnIndex)
			{
				end = SpreadsheetLimits.MaxColumnIndex;
			}
			if (split != 0)
			{
				ViewMetrics metrics = GetViewRange();
				split = metrics.ToColumnUnits(Owner.SumColumnWidthPixelsInRange(metrics, GetScrollColumnOrigin(), end - 1)) + GetTopRowOffset();
			}
			if (paneSplit.SplitColumn != split || end > paneSplit.GetScrollColumn() || GetFrozen())
			{
				if ((ushort)split == split)
				{
					SetFrozen(false);
					SetSplitFlag(false);
					paneSplit.SplitColumn = (ushort)split;
					if (end > paneSplit.GetScrollColumn())
					{
						paneSplit.SetScrollColumn(end);
					}
					return true;
				}
				throw new ArgumentOutOfRangeException();
			}
			return false;
		}

		/// <summary>
		/// Row counterpart of ScrollColumnsBy, summing row heights from the origin through origin +
		/// split - 1.
		/// </summary>
		private bool ScrollRowsBy(int split)
		{
			int end = GetScrollRowOrigin() + split;
			if (end > SpreadsheetLimits.MaxRowIndex)
			{
				end = SpreadsheetLimits.MaxRowIndex;
			}
			if (split != 0)
			{
				ViewMetrics metrics = GetViewRange();
				split = metrics.ToRowUnits(Owner.SumRowHeightPixelsInRange(metrics, GetScrollRowOrigin(), GetScrollRowOrigin() + split - 1)) + GetLeftColumnOffset();
			}
			if (paneSplit.SplitRow != split || end > paneSplit.GetScrollRow() || GetFrozen())
			{
				if ((ushort)split == split)
				{
					SetFrozen(false);
					SetSplitFlag(false);
					paneSplit.SplitRow = (ushort)split;
					if (end > paneSplit.GetScrollRow())
					{
						paneSplit.SetScrollRow(end);
					}
					return true;
				}
				throw new ArgumentOutOfRangeException();
			}
			return false;
		}
	}

	private partial struct SeriesFiller
	{
		private Worksheet2 Sheet;

		private CellRange sourceRange;

		private CellRange targetRange;

		private FillDirection direction;

		private DataSeriesType SeriesType;

		private DataSeriesDate SeriesDate;

		/// <summary>
		/// Step defaults to +1 or -1 by direction; Limit stays NaN unless InitializeWithStep takes
		/// an explicit stop value.
		/// </summary>
		private double Step;

		private double Limit;

		private bool TrendEnabled;

		private System.Collections.Generic.List<FillSeries2> SeriesSteps;

		private static bool IsAscending(FillDirection fillDirection)
		{
			// Relies on enum order: every direction up to FillRight counts as ascending and steps
			// by +1, the rest by -1.
			return fillDirection <= FillDirection.FillRight;
		}

		/// <summary>
		/// Fills target from source in a single Run with unit step and no limit; trend applies only
		/// when type is not the enum's zero value.
		/// </summary>
		internal void Initialize(Worksheet2 sheet, CellRange source, CellRange target, FillDirection fillDirection, DataSeriesType type, DataSeriesDate date, bool trend)
		{
			Sheet = sheet;
			sourceRange = source;
			targetRange = target;
			direction = fillDirection;
			SeriesType = type;
			SeriesDate = date;
			Step = (IsAscending(fillDirection) ? 1 : (-1));
			Limit = double.NaN;
			TrendEnabled = (type != 0 && trend);
			Run();
		}

		/// <summary>
		/// The range serves as both source and target and is trimmed per column or row. Step and
		/// stop are used only for non-AutoFill types without trend, and trend is honoured only for
		/// linear and growth types. The loops test the trend argument itself.
		/// </summary>
		internal void InitializeWithStep(Worksheet2 sheet, CellRange range, FillDirection fillDirection, DataSeriesType type, DataSeriesDate date, double step, double stop, bool trend)
		{
			Sheet = sheet;
			sourceRange = range;
			targetRange = range;
			direction = fillDirection;
			SeriesType = type;
			SeriesDate = date;
			TrendEnabled = false;
			double defaultStep = (IsAscending(fillDirection) ? 1 : (-1));
			Step = defaultStep;
			Limit = double.NaN;
			if (type != DataSeriesType.AutoFill)
			{
				if (type == DataSeriesType.DataSeriesLinear || type == DataSeriesType.Growth)
				{
					TrendEnabled = trend;
				}
				if (!TrendEnabled)
				{
					Step = step;
					Limit = stop;
				}
			}
			switch (fillDirection)
			{
			// AutoFill or trend: the source ends at the last stored row, capped at the bottom. For
			// example, rows 0 to 9 with 3 stored rows end the source at row 2 and start the target
			// at row 3. A column is skipped when nothing is stored down to the top row, or when
			// the content already reaches the bottom without trend. Otherwise the top row must lie
			// within a segment.
			case FillDirection.FillDown:
				for (int column = range.FirstColumn(); column <= range.LastColumn(); column++)
				{
					RunStore runs = sheet.GetColumnRuns(column);
					int row = range.Top();
					if (type == DataSeriesType.AutoFill || trend)
					{
						row = Math.Min(range.Bottom(), runs.Length() - 1);
						if (row < range.Top())
						{
							continue;
						}
						if (row >= range.Bottom() && !trend)
						{
							continue;
						}
					}
					else if (range.Top() >= runs.Length() || !runs.IsWithinSegment(range.Top()))
					{
						continue;
					}
					sourceRange.Bottom(row);
					targetRange.Top(row + 1);
					sourceRange.FirstColumn(column);
					sourceRange.LastColumn(column);
					targetRange.FirstColumn(column);
					targetRange.LastColumn(column);
					Run();
				}
				break;
			case FillDirection.FillRight:
			{
				for (int row = range.Top(); row <= range.Bottom(); row++)
				{
					int column = range.FirstColumn();
					if (type == DataSeriesType.AutoFill || trend)
					{
						// Scans left from the last column, capped to the stored columns, for the
						// row's last filled cell. A return here ends the whole method, not just
						// this row; that happens only when the cap falls before the first column.
						column = Math.Min(range.LastColumn(), sheet.columnStores.Length - 1);
						while (column > range.FirstColumn() && !sheet.HasContent(row, column))
						{
							column--;
						}
						if (column < range.FirstColumn())
						{
							return;
						}
						if (column >= range.LastColumn())
						{
							// The content already reaches the last column, so this row has no
							// target cells.
							continue;
						}
					}
					else
					{
						column = range.FirstColumn();
					}
					sourceRange.LastColumn(column);
					targetRange.FirstColumn(column + 1);
					sourceRange.Top(row);
					sourceRange.Bottom(row);
					targetRange.Top(row);
					targetRange.Bottom(row);
					Run();
				}
				break;
			}
			case FillDirection.FillUp:
				for (int column = range.FirstColumn(); column <= range.LastColumn(); column++)
				{
					RunStore runs = sheet.GetColumnRuns(column);
					int row = range.Bottom();
					// Scans down from the top row to the first row within a segment, stopping at
					// the bottom. The column is skipped when its stored rows end before the top,
					// or when the scan never moves below the top without trend. The target ends
					// just above the source.
					if (type == DataSeriesType.AutoFill || trend)
					{
						int top = range.Top();
						if (top >= runs.Length())
						{
							continue;
						}
						for (row = top; row < range.Bottom() && !runs.IsWithinSegment(row); row++)
						{
						}
						if (row <= range.Top() && !trend)
						{
							continue;
						}
					}
					else if (range.Top() >= runs.Length() || !runs.IsWithinSegment(range.Bottom()))
					{
						continue;
					}
					sourceRange.Top(row);
					targetRange.Bottom(row - 1);
					sourceRange.FirstColumn(column);
					sourceRange.LastColumn(column);
					targetRange.FirstColumn(column);
					targetRange.LastColumn(column);
					Run();
				}
				break;
			case FillDirection.FillLeft:
			{
				for (int row = range.Top(); row <= range.Bottom(); row++)
				{
					int column = range.LastColumn();
					if (type == DataSeriesType.AutoFill || trend)
					{
						column = range.FirstColumn();
						// Columns at or past the stored column count have no content to scan.
						if (column >= sheet.columnStores.Length)
						{
							continue;
						}
						while (column < range.LastColumn() && !sheet.HasContent(row, column))
						{
							column++;
						}
						// Rows with nothing to fill are skipped.
						if (column >= range.LastColumn())
						{
							continue;
						}
					}
					else
					{
						column = range.LastColumn();
					}
					sourceRange.FirstColumn(column);
					targetRange.LastColumn(column - 1);
					sourceRange.Top(row);
					sourceRange.Bottom(row);
					targetRange.Top(row);
					targetRange.Bottom(row);
					Run();
				}
				break;
			}
			}
		}
	}
}
