/*
 * Holds the workbook's nested helper types. They are a CSV and text loader that detects the
 * separator, the window view that tracks the active and first tabs and reads and writes both forms
 * of the window record, deferred loading of Open XML sheet parts, the defaults held during a
 * styles write, and the IColors, ISheets and IWorksheets wrappers. Each wrapper keeps only its
 * parent workbook and reads that workbook's fields directly, calling EnsureNotClosed on most
 * public members.
 */
using System;
using System.Collections;
using System.IO;
using SpreadsheetGear;
using SpreadsheetGear.IO.Packaging;

internal partial class Workbook2
{
	internal class CsvWorkbookLoader
	{
		internal static Workbook2 LoadCsv(WorkbookContext context, string path, bool hasPath, Stream stream)
		{
			char separator = ',';
			// A .TXT extension, compared case-insensitively, defaults to tab; the check below can
			// override that.
			if (path != null && path.Length > 4 && path.Substring(path.Length - 4).ToUpper() == ".TXT")
			{
				separator = '\t';
			}
			CsvSource source = new CsvSource(stream);
			source.DetectEncoding();
			int count = 0;
			int commas = 0;
			int tabs = 0;
			// Counts commas and tabs in up to 1000 characters, skipping quoted text, where a
			// doubled quote stays inside the quotes.
			while (count < 1000)
			{
				int value = source.Read();
				count++;
				if (value == -1)
				{
					break;
				}
				switch ((char)value)
				{
					case ',':
						commas++;
						break;
					case '\t':
						tabs++;
						break;
					case '"':
						while (count < 1000)
						{
							value = source.Read();
							count++;
							if (value == -1)
							{
								break;
							}
							if (value == '"')
							{
								if (source.PeekNonZero() != '"')
								{
									break;
								}
								source.Read();
								count++;
							}
						}
						break;
				}
			}
			source.ResetPosition();
			// The more frequent separator wins, and a tie keeps the extension default. Example: 3
			// tabs and 1 comma in a .csv file give tab.
			if (tabs > commas)
			{
				separator = '\t';
			}
			else if (commas > tabs)
			{
				separator = ',';
			}
			Workbook2 workbook = new Workbook2(context, path, hasPath);
			Worksheet2.CsvFile.ParseCsv(workbook.GetSheetByIndex(0), source, separator);
			// A tab-separated file counts as UnicodeText only when the source had a preamble;
			// everything else is CSV.
			workbook.fileFormat = separator == '\t' && source.HasPreamble() ? FileFormat.UnicodeText : FileFormat.CSV;
			return workbook;
		}
	}

	internal class WindowInfoHelper
	{
		/// <summary>
		/// Makes a detached copy of the workbook's view. Apply copies such a copy back into its
		/// workbook's live view, raising one All notification if anything differs.
		/// </summary>
		internal static IWorkbookWindowInfo CreateCopy(IWorkbook workbook)
		{
			return new Workbook2.WorkbookView2((Workbook2.WorkbookView2)workbook.WindowInfo);
		}

		internal static void Apply(IWorkbookWindowInfo info)
		{
			((Workbook2.WorkbookView2)info).ApplyToWorkbook();
		}

		internal static Color[] GetDefaultPalette()
		{
			return Workbook2.DefaultPalette;
		}
	}

	/// <summary>
	/// Window state in the form the files store it: position and size, flag bits, active and first
	/// tab, selected-tab count, and tab ratio in thousandths.
	/// </summary>
	internal class WorkbookView2 : IWorkbookWindowInfo
	{
		public ISheet ActiveSheet
		{
			get
			{
				this.EnsureNotClosed();
				return Workbook2.WorkbookSheets.ToSheet(this.parentWorkbook.sheetArray[this.activeTab]);
			}
			// Accepts a worksheet or a sheet wrapper. The sheet must belong to the same workbook,
			// and Activate rejects a hidden one.
			set
			{
				this.EnsureNotClosed();
				Worksheet2 sheet = value as Worksheet2;
				if (sheet == null)
				{
					sheet = ((SheetBase)value).GetSheet();
				}
				this.parentWorkbook.ThrowIfMultipleWorkbooks(sheet.parentWorkbook, "Setting ActiveSheet");
				this.Activate(sheet);
			}
		}

		public IWorksheet ActiveWorksheet
		{
			get
			{
				this.EnsureNotClosed();
				return Workbook2.WorkbookSheets.ToSheet(this.parentWorkbook.sheetArray[this.activeTab]) as IWorksheet;
			}
			set
			{
				this.EnsureNotClosed();
				this.Activate((Worksheet2)value);
			}
		}

		/// <summary>
		/// Each of the three display setters notifies only when the bit actually changes.
		/// </summary>
		public bool DisplayHorizontalScrollBar
		{
			get
			{
				return this.HasHorizontalScroll();
			}
			set
			{
				this.EnsureNotClosed();
				if (this.HasHorizontalScroll() != value)
				{
					this.SetHorizontalScroll(value);
					this.Notify(WorkbookEventKind.ScrollBars);
				}
			}
		}

		public bool DisplayVerticalScrollBar
		{
			get
			{
				return this.HasVerticalScroll();
			}
			set
			{
				this.EnsureNotClosed();
				if (this.HasVerticalScroll() != value)
				{
					this.SetVerticalScroll(value);
					this.Notify(WorkbookEventKind.ScrollBars);
				}
			}
		}

		public bool DisplayWorkbookTabs
		{
			get
			{
				return this.HasSheetTabs();
			}
			set
			{
				this.EnsureNotClosed();
				if (this.HasSheetTabs() != value)
				{
					this.SetSheetTabs(value);
					this.Notify(WorkbookEventKind.Tabs);
				}
			}
		}

		internal int FirstTabIndex()
		{
			return this.firstTab;
		}

		/// <summary>
		/// The index must name a visible sheet among the live ones; setting the same value again
		/// does nothing.
		/// </summary>
		internal void SetFirstTabIndex(int index)
		{
			this.EnsureNotClosed();
			if (this.firstTab == index)
			{
				return;
			}
			if (index < 0 || index >= this.parentWorkbook.sheetCount || this.parentWorkbook.sheetArray[index].Visible != SheetVisibility.Visible)
			{
				string argumentText = "FirstDisplayedTabSheetIndex must be the sheet index of a visible sheet.";
				throw new ArgumentOutOfRangeException(argumentText);
			}
			this.firstTab = (ushort)index;
			this.Notify(WorkbookEventKind.FirstTab);
		}

		/// <summary>
		/// Stored as thousandths in a ushort, so the default 600 reads as 0.6. Values outside 0 to
		/// 1000 throw, and a value that rounds to the stored one raises no notification.
		/// </summary>
		public double TabRatio
		{
			get
			{
				return this.tabRatio / 1000.0;
			}
			set
			{
				this.EnsureNotClosed();
				if (value >= 0.0 && value <= 1000.0)
				{
					ushort num = (ushort)Math.Round(value * 1000.0);
					if (num != this.tabRatio)
					{
						this.tabRatio = num;
						this.Notify(WorkbookEventKind.Tabs);
						return;
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}
			}
		}

		public IWorkbook Workbook
		{
			get
			{
				return this.parentWorkbook;
			}
		}

		/// <summary>
		/// Defaults for a new workbook: all three display flags on, the first sheet both active and
		/// first, and tab ratio 600.
		/// </summary>
		internal WorkbookView2(Workbook2 workbook)
		{
			this.parentWorkbook = workbook;
			this.xWindow = 480;
			this.yWindow = 60;
			this.windowWidth = 18075;
			this.windowHeight = 9900;
			this.flags = Workbook2.WorkbookView2.WindowFlags.DefaultFlags;
			this.activeTab = 0;
			this.firstTab = 0;
			this.selectedTabCount = 1;
			this.tabRatio = 600;
		}

		internal WorkbookView2(Workbook2.WorkbookView2 source) : this(source.parentWorkbook)
		{
			this.CopyFrom(source);
		}

		internal int ActiveTabIndex()
		{
			return this.activeTab;
		}

		internal Worksheet2 ActiveSheetInternal()
		{
			return this.parentWorkbook.sheetArray[this.activeTab];
		}

		internal bool HasHorizontalScroll()
		{
			return (this.flags & Workbook2.WorkbookView2.WindowFlags.ShowHorizontalScroll) != 0;
		}

		internal void SetHorizontalScroll(bool show)
		{
			if (show)
			{
				this.flags |= Workbook2.WorkbookView2.WindowFlags.ShowHorizontalScroll;
				return;
			}
			this.flags &= ~Workbook2.WorkbookView2.WindowFlags.ShowHorizontalScroll;
		}

		internal bool HasVerticalScroll()
		{
			return (this.flags & Workbook2.WorkbookView2.WindowFlags.ShowVerticalScroll) != 0;
		}

		internal void SetVerticalScroll(bool show)
		{
			if (show)
			{
				this.flags |= Workbook2.WorkbookView2.WindowFlags.ShowVerticalScroll;
				return;
			}
			this.flags &= ~Workbook2.WorkbookView2.WindowFlags.ShowVerticalScroll;
		}

		internal bool HasSheetTabs()
		{
			return (this.flags & Workbook2.WorkbookView2.WindowFlags.ShowSheetTabs) != 0;
		}

		internal void SetSheetTabs(bool show)
		{
			if (show)
			{
				this.flags |= Workbook2.WorkbookView2.WindowFlags.ShowSheetTabs;
				return;
			}
			this.flags &= ~Workbook2.WorkbookView2.WindowFlags.ShowSheetTabs;
		}

		/// <summary>
		/// Finds a visible sheet starting at index and moving by step. Past either end, the search
		/// turns around. If no sheet is visible, a forward search returns 0 and a backward search
		/// returns the last index. Example: with four sheets and only sheet 1 visible, searching
		/// from 3 forward reaches the end, turns back, and returns 1.
		/// </summary>
		internal int FindVisibleSheet(int index, int step)
		{
			if (index >= this.parentWorkbook.sheetCount)
			{
				index = this.parentWorkbook.sheetCount - 1;
			}
			int initialStep = step;
			while (true)
			{
				if (index < this.parentWorkbook.sheetCount)
				{
					if (index < 0)
					{
						if (initialStep == 1)
						{
							return 0;
						}
						index = 0;
						step = 1;
					}
				}
				else
				{
					index = (ushort)(this.parentWorkbook.sheetCount - 1);
					if (initialStep == -1)
					{
						return index;
					}
					step = -1;
				}
				if (this.parentWorkbook.GetSheetByIndex(index).Visible == SheetVisibility.Visible)
				{
					return index;
				}
				index += step;
			}
		}

		internal void ValidateActiveTab()
		{
			this.activeTab = (ushort)this.FindVisibleSheet(this.activeTab, 1);
		}

		internal void ValidateFirstTab()
		{
			this.firstTab = (ushort)this.FindVisibleSheet(this.firstTab, -1);
		}

		internal void EnsureNotClosed()
		{
			this.parentWorkbook.EnsureNotClosed();
		}

		/// <summary>
		/// Copies every field and raises a single All notification, but only when at least one
		/// field differs.
		/// </summary>
		internal void CopyFrom(Workbook2.WorkbookView2 source)
		{
			if (this.xWindow != source.xWindow || this.yWindow != source.yWindow || this.windowWidth != source.windowWidth || this.windowHeight != source.windowHeight || this.flags != source.flags || this.activeTab != source.activeTab || this.firstTab != source.firstTab || this.selectedTabCount != source.selectedTabCount || this.tabRatio != source.tabRatio)
			{
				this.xWindow = source.xWindow;
				this.yWindow = source.yWindow;
				this.windowWidth = source.windowWidth;
				this.windowHeight = source.windowHeight;
				this.flags = source.flags;
				this.activeTab = source.activeTab;
				this.firstTab = source.firstTab;
				this.selectedTabCount = source.selectedTabCount;
				this.tabRatio = source.tabRatio;
				this.Notify(WorkbookEventKind.All);
			}
		}

		internal Worksheet2 CurrentSheet()
		{
			return this.parentWorkbook.sheetArray[this.activeTab];
		}

		internal void Notify(WorkbookEventKind kind)
		{
			this.parentWorkbook.NotifyWindowChanged(this, kind);
		}

		/// <summary>
		/// Reads the fields in record order; the selected-tab field is skipped and the count is
		/// forced to 1.
		/// </summary>
		internal void ReadWindow1(BiffRecordWriter reader)
		{
			this.xWindow = reader.ReadUInt16();
			this.yWindow = reader.ReadUInt16();
			this.windowWidth = reader.ReadUInt16();
			this.windowHeight = reader.ReadUInt16();
			this.flags = (Workbook2.WorkbookView2.WindowFlags)reader.ReadUInt16();
			this.activeTab = reader.ReadUInt16();
			this.firstTab = reader.ReadUInt16();
			this.selectedTabCount = 1;
			reader.SkipBytes(2);
			this.tabRatio = reader.ReadUInt16();
		}

		/// <summary>
		/// Attributes absent from the element keep the constructor defaults. The three show flags
		/// can only be turned off here, just as WriteBookView writes them only when they are off.
		/// </summary>
		internal void ReadBookView(ElementReader reader)
		{
			reader.ReadAttributes(() =>
			{
				switch (reader.GetLocalName())
				{
					case "windowWidth":
						this.windowWidth = reader.ReadUShort();
						break;
					case "windowHeight":
						this.windowHeight = reader.ReadUShort();
						break;
					case "activeTab":
						this.activeTab = reader.ReadUShort();
						break;
					case "autoFilterDateGrouping":
						// The flag records date grouping as turned off: it is set when the
						// attribute is false, and WriteBookView writes false when the flag is set.
						if (!reader.ReadBool())
							this.flags |= Workbook2.WorkbookView2.WindowFlags.AutoFilterDateGrouping;
						break;
					case "showVerticalScroll":
						if (!reader.ReadBool())
							this.SetVerticalScroll(false);
						break;
					case "minimized":
						if (reader.ReadBool())
							this.flags |= Workbook2.WorkbookView2.WindowFlags.Minimized;
						break;
					case "xWindow":
					{
						int value = reader.ReadInt();
						// Position values outside the ushort range are ignored.
						if ((ushort)value == value)
							this.xWindow = (ushort)value;
						break;
					}
					case "showSheetTabs":
						if (!reader.ReadBool())
							this.SetSheetTabs(false);
						break;
					case "visibility":
						if (reader.ReadString() == "hidden")
							this.flags |= Workbook2.WorkbookView2.WindowFlags.Hidden;
						break;
					case "yWindow":
					{
						int value = reader.ReadInt();
						if ((ushort)value == value)
							this.yWindow = (ushort)value;
						break;
					}
					case "showHorizontalScroll":
						if (!reader.ReadBool())
							this.SetHorizontalScroll(false);
						break;
					case "tabRatio":
						this.tabRatio = reader.ReadUShort();
						break;
					case "firstSheet":
						this.firstTab = reader.ReadUShort();
						break;
					default:
						reader.SkipAttribute();
						break;
				}
			});
			reader.ReadChildren(() =>
			{
				if (reader.GetLocalName() == "extLst")
				{
					reader.SkipElement();
					return;
				}
				reader.SkipElement();
			});
		}

		/// <summary>
		/// Leaves out values equal to the constructor defaults. The four window fields are written
		/// together unless all of them are zero.
		/// </summary>
		internal void WriteBookView(ElementWriter2 writer)
		{
			writer.WriteStartElement("workbookView");
			if ((this.xWindow | this.yWindow | this.windowWidth | this.windowHeight) != 0)
			{
				writer.WriteIntAttribute("xWindow", this.xWindow);
				writer.WriteIntAttribute("yWindow", this.yWindow);
				writer.WriteIntAttribute("windowWidth", this.windowWidth);
				writer.WriteIntAttribute("windowHeight", this.windowHeight);
			}
			if (this.tabRatio != 600)
			{
				writer.WriteIntAttribute("tabRatio", this.tabRatio);
			}
			if (this.firstTab != 0)
			{
				writer.WriteIntAttribute("firstSheet", this.firstTab);
			}
			if (this.activeTab != 0)
			{
				writer.WriteIntAttribute("activeTab", this.activeTab);
			}
			if ((this.flags & Workbook2.WorkbookView2.WindowFlags.Hidden) != 0)
			{
				writer.WriteStringAttribute("visibility", "hidden");
			}
			if ((this.flags & Workbook2.WorkbookView2.WindowFlags.Minimized) != 0)
			{
				writer.WriteBoolAttribute("minimized", true);
			}
			if (!this.HasHorizontalScroll())
			{
				writer.WriteBoolAttribute("showHorizontalScroll", false);
			}
			if (!this.HasVerticalScroll())
			{
				writer.WriteBoolAttribute("showVerticalScroll", false);
			}
			if (!this.HasSheetTabs())
			{
				writer.WriteBoolAttribute("showSheetTabs", false);
			}
			if ((this.flags & Workbook2.WorkbookView2.WindowFlags.AutoFilterDateGrouping) != 0)
			{
				writer.WriteBoolAttribute("autoFilterDateGrouping", false);
			}
			writer.CloseElement();
		}

		internal void ApplyToWorkbook()
		{
			this.parentWorkbook.windowInfo.CopyFrom(this);
		}

		/// <summary>
		/// A hidden sheet throws. The view scrolls so that the first tab is not after the new
		/// active tab.
		/// </summary>
		internal void Activate(Worksheet2 sheet)
		{
			if (sheet.Visible != SheetVisibility.Visible)
			{
				throw new InvalidOperationException("Cannot select a hidden sheet");
			}
			this.activeTab = (ushort)sheet.Index;
			this.selectedTabCount = 1;
			if (this.activeTab < this.firstTab)
			{
				this.firstTab = this.activeTab;
			}
			this.Notify(WorkbookEventKind.Activate);
		}

		/// <summary>
		/// Moves the first tab onto a visible sheet before writing it, so writing can change
		/// firstTab.
		/// </summary>
		internal void WriteWindow1(BiffRecordWriter writer)
		{
			writer.WriteShort(this.xWindow);
			writer.WriteShort(this.yWindow);
			writer.WriteShort(this.windowWidth);
			writer.WriteShort(this.windowHeight);
			writer.WriteShort((ushort)this.flags);
			writer.WriteShort(this.activeTab);
			this.ValidateFirstTab();
			writer.WriteShort(this.firstTab);
			writer.WriteShort(this.selectedTabCount);
			writer.WriteShort(this.tabRatio);
		}

		private ushort xWindow;

		private ushort yWindow;

		private ushort windowWidth;

		private ushort windowHeight;

		private Workbook2.WorkbookView2.WindowFlags flags;

		private ushort activeTab;

		private ushort firstTab;

		private ushort selectedTabCount;

		private ushort tabRatio;

		private Workbook2 parentWorkbook;

		/// <summary>
		/// DefaultFlags is 56 = 8 | 16 | 32: both scroll bars and the sheet tabs.
		/// </summary>
		[Flags]
		private enum WindowFlags : ushort
		{
			Hidden = 1,
			Minimized = 2,
			ShowHorizontalScroll = 8,
			ShowVerticalScroll = 16,
			ShowSheetTabs = 32,
			AutoFilterDateGrouping = 64,
			DefaultFlags = 56
		}
	}

	/// <summary>
	/// Opens a sheet's package part once, either from the scope's resource queue or on demand from
	/// ReadWorkbook; the lock makes both callers agree on a single open.
	/// </summary>
	private class PendingSheetPart
	{
		internal PendingSheetPart(string relationshipId, NameScope scope)
		{
			this.relationshipId = relationshipId;
			this.scope = scope;
			// An empty relationship id queues no load, so HasPart reports false for it.
			if (relationshipId.Length == 0)
			{
				return;
			}
			scope.Resources.Enqueue(new QueuedAction(this.Load));
		}

		internal bool HasPart()
		{
			lock (this)
			{
				if (this.reader != null)
				{
					return true;
				}
				return this.relationshipId.Length != 0;
			}
		}

		internal void Load()
		{
			lock (this)
			{
				if (this.reader == null && this.scope != null)
				{
					// Clearing the id and scope makes any later call do nothing.
					this.reader = this.scope.OpenRelationshipPart(this.scope.WorkbookPart, this.relationshipId, out this.part);
					this.relationshipId = null;
					this.scope = null;
				}
			}
		}

		/// <summary>
		/// Hands the opened reader to the caller, which disposes it, and forgets it here.
		/// </summary>
		internal ElementReader TakeReader()
		{
			ElementReader result = this.reader;
			this.reader = null;
			return result;
		}

		/// <summary>
		/// Disposes any reader already opened and stops a queued load from opening one.
		/// </summary>
		internal void Discard()
		{
			lock (this)
			{
				this.relationshipId = null;
				this.scope = null;
				if (this.reader != null)
				{
					this.reader.Dispose();
					this.reader = null;
				}
			}
		}

		internal IPackagePart Part()
		{
			return this.part;
		}

		private string relationshipId;

		private NameScope scope;

		private ElementReader reader;

		private IPackagePart part;
	}

	/// <summary>
	/// Holds the default fills and border created by PrepareStyles until Release drops them after
	/// the styles write.
	/// </summary>
	private struct StyleTables
	{
		internal Fill2 defaultFill;
		internal Fill2 grayFill;
		internal CellBorders defaultBorder;

		internal void Release()
		{
			this.defaultFill.Drop();
			this.grayFill.Drop();
			this.defaultBorder.Drop();
		}
	}

	private class WorkbookColors : IColors
	{
		#region IColors Members

		/// <summary>
		/// Public index i maps to palette slot i + 8, so index 0 is slot 8 and index 55 is slot 63.
		/// </summary>
		public Color this[int index]
		{
			get
			{
				this.EnsureNotClosed();
				Workbook2.WorkbookColors.ValidateIndex(index);
				return this.parentWorkbook.palette[index + 8];
			}
			set
			{
				this.EnsureNotClosed();
				Workbook2.WorkbookColors.ValidateIndex(index);
				SpreadsheetLimits.ValidateColor(value);
				// Goes through SetPaletteColor, so the shared default palette is copied before it
				// changes.
				this.parentWorkbook.SetPaletteColor(index + 8, value);
				this.parentWorkbook.NotifyWorkbookChanged(EditOperation.Palette);
			}
		}

		public int Count
		{
			get
			{
				return 56;
			}
		}

		#endregion IColors Members

		internal WorkbookColors(Workbook2 workbook)
		{
			this.parentWorkbook = workbook;
		}

		internal void EnsureNotClosed()
		{
			this.parentWorkbook.EnsureNotClosed();
		}

		private static void ValidateIndex(int index)
		{
			if (index < 0 || index > 55)
			{
				throw new IndexOutOfRangeException("Color index must be between 0 and 55");
			}
		}

		private readonly Workbook2 parentWorkbook;
	}

	internal class WorkbookSheets : IEnumerable, ISheets
	{
		#region ISheets Members

		public ISheet this[int index]
		{
			get
			{
				this.EnsureNotClosed();
				if (index < 0 || index >= this.parentWorkbook.sheetCount)
				{
					throw new IndexOutOfRangeException("Illegal Sheet Index");
				}
				return Workbook2.WorkbookSheets.ToSheet(this.parentWorkbook.GetSheetByIndex(index));
			}
		}

		public ISheet this[string name]
		{
			get
			{
				this.EnsureNotClosed();
				this.parentWorkbook.owningSet.scratchBuffer.method_56(name);
				return Workbook2.WorkbookSheets.ToSheet(this.parentWorkbook.GetSheetByName(this.parentWorkbook.owningSet.scratchBuffer));
			}
		}

		public IWorkbookSet WorkbookSet
		{
			get
			{
				this.EnsureNotClosed();
				return this.parentWorkbook.owningSet;
			}
		}

		public int Count
		{
			get
			{
				this.EnsureNotClosed();
				return this.parentWorkbook.sheetCount;
			}
		}

		public void AddSheet()
		{
			this.EnsureNotClosed();
			this.parentWorkbook.ThrowIfStructureProtected();
			this.parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
			this.parentWorkbook.AddSheetAt(this.parentWorkbook.GetSheetCount());
			this.parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
		}

		public bool Contains(ISheet sheet)
		{
			this.EnsureNotClosed();
			return this.parentWorkbook != null && sheet != null && sheet.Workbook == this.parentWorkbook;
		}

		/// <summary>
		/// Enumerates a snapshot taken now; adding or removing sheets during enumeration does not
		/// change it.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			this.EnsureNotClosed();
			int num = this.Count;
			object[] array = new object[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = this[i];
			}
			return array.GetEnumerator();
		}

		#endregion

		internal WorkbookSheets(Workbook2 workbook)
		{
			this.parentWorkbook = workbook;
		}

		internal void EnsureNotClosed()
		{
			this.parentWorkbook.EnsureNotClosed();
		}

		/// <summary>
		/// Null stays null; otherwise the sheet's public view is returned.
		/// </summary>
		internal static ISheet ToSheet(Worksheet2 sheet)
		{
			if (sheet == null)
			{
				return null;
			}
			return sheet.SheetView();
		}

		private readonly Workbook2 parentWorkbook;
	}

	/// <summary>
	/// Caches the sheets that are plain worksheets, in tab order, and rebuilds the cache after
	/// Invalidate. The workbook invalidates it whenever it adds, removes or moves sheets.
	/// </summary>
	private class WorkbookWorksheets : IEnumerable, IWorksheets
	{
		public IWorksheet this[int index]
		{
			get
			{
				this.EnsureNotClosed();
				// The index is checked against the worksheet count, not the workbook's sheet
				// count.
				this.EnsureCache();
				if (index < 0 || index >= this.count)
				{
					throw new IndexOutOfRangeException("Illegal Sheet Index");
				}
				return this.cache[index];
			}
		}

		public IWorksheet this[string name]
		{
			get
			{
				this.EnsureNotClosed();
				this.parentWorkbook.owningSet.scratchBuffer.method_56(name);
				// The name lookup searches all sheets directly and returns null for any other
				// sheet type.
				Worksheet2 sheet = this.parentWorkbook.GetSheetByName(this.parentWorkbook.owningSet.scratchBuffer);
				if (sheet != null && sheet.Type == SheetType.Worksheet)
				{
					return sheet;
				}
				return null;
			}
		}

		public int Count
		{
			get
			{
				this.EnsureNotClosed();
				this.EnsureCache();
				return this.count;
			}
		}

		public IWorkbookSet WorkbookSet
		{
			get
			{
				this.EnsureNotClosed();
				return this.parentWorkbook.owningSet;
			}
		}

		public IWorksheet Add()
		{
			this.EnsureNotClosed();
			this.parentWorkbook.ThrowIfStructureProtected();
			this.parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
			Worksheet2 sheet = this.parentWorkbook.AddSheetAt(this.parentWorkbook.GetSheetCount());
			this.parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
			return sheet;
		}

		public IWorksheet AddAfter(ISheet sheet)
		{
			this.EnsureNotClosed();
			this.parentWorkbook.ThrowIfStructureProtected();
			this.parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
			// Inserts right after the given sheet, shifting later sheets up by one.
			Worksheet2 newSheet = this.parentWorkbook.AddSheetAt(sheet.Index + 1);
			this.parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
			return newSheet;
		}

		public IWorksheet AddBefore(ISheet sheet)
		{
			this.EnsureNotClosed();
			this.parentWorkbook.ThrowIfStructureProtected();
			this.parentWorkbook.NotifyBeforeChange(WorkbookEmptyKind.SheetAdded);
			Worksheet2 newSheet = this.parentWorkbook.AddSheetAt(sheet.Index);
			this.parentWorkbook.NotifyWorkbookChanged(EditOperation.SheetsChanged);
			return newSheet;
		}

		public bool Contains(IWorksheet worksheet)
		{
			this.EnsureNotClosed();
			return this.parentWorkbook != null && worksheet != null && this.parentWorkbook == worksheet.Workbook && this.IsWorksheet((Worksheet2)worksheet);
		}

		public IEnumerator GetEnumerator()
		{
			this.EnsureNotClosed();
			this.EnsureCache();
			// The cache array is sized for all sheets, so it is trimmed to count first and the
			// enumerator yields no trailing nulls.
			if (this.cache.Length != this.count)
			{
				Worksheet2[] array = new Worksheet2[this.count];
				ArrayUtil.CopyElements(this.cache, array, this.count);
				this.cache = array;
			}
			return this.cache.GetEnumerator();
		}

		internal WorkbookWorksheets(Workbook2 workbook)
		{
			this.parentWorkbook = workbook;
		}

		internal void EnsureNotClosed()
		{
			this.parentWorkbook.EnsureNotClosed();
		}

		internal void Invalidate()
		{
			this.cache = null;
			this.count = 0;
		}

		internal bool IsWorksheet(Worksheet2 sheet)
		{
			return sheet.Type == SheetType.Worksheet && !sheet.IsSpecialSheet();
		}

		/// <summary>
		/// Fills the array front to back with the sheets that pass IsWorksheet; count tracks how
		/// many were kept.
		/// </summary>
		internal void EnsureCache()
		{
			if (this.cache == null)
			{
				this.cache = new Worksheet2[this.parentWorkbook.sheetCount];
				Worksheet2[] array = this.parentWorkbook.sheetArray;
				for (int i = 0; i < this.parentWorkbook.sheetCount; i++)
				{
					Worksheet2 sheet = array[i];
					if (this.IsWorksheet(sheet))
					{
						this.cache[this.count++] = sheet;
					}
				}
			}
		}

		private Worksheet2[] cache;

		private int count;

		private readonly Workbook2 parentWorkbook;
	}
}
