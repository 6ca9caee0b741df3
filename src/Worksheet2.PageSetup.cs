using System;
using System.Text;
using SpreadsheetGear.Functions;

/// <summary>
/// Worksheet2 implements IWorksheet
/// </summary>
internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	internal sealed partial class PageSetup2 : SpreadsheetGear.IPageSetup
	{
		internal ushort Zoom2;
		internal double HeaderMargin2;
		internal bool CenterHorizontally2;
		internal bool CenterVertically2;
		internal ushort ImageQuality;
		internal ushort Copies;
		internal bool GridLinesSet;
		internal int FirstPageNumber2;
		internal bool Draft2;
		internal ushort FitToHeight;
		internal ushort FitToWidth;
		internal string[] FooterTexts;
		internal double BottomMargin2;
		internal string[] HeaderTexts;
		internal double TopMargin2;
		internal double LeftMargin2;
		internal SpreadsheetGear.PaperSize PaperKind;
		internal byte[] PrinterData;
		internal bool PrintGridLines;
		internal bool PrintHeadings2;
		internal ushort HorizontalDpi;
		internal ushort VerticalDpi;
		internal double RightMargin2;
		internal double PrintAreaMargin;
		internal int Scale;
		private const int LeftSection = 0;
		private const int CenterSection = 1;
		private const int RightSection = 2;
		private readonly Worksheet2 class723_0;

		/// <summary>
		/// True if the sheet should be printed using black and white color scheme else False
		/// </summary>
		public bool BlackAndWhite
		{
			get
			{
				return GetBlackAndWhite();
			}
			set
			{
				EnsureSheetReady();
				if (GetBlackAndWhite() != value)
				{
					SetBlackAndWhite(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Sheet's bottom margin expressed in points
		/// </summary>
		public double BottomMargin
		{
			get
			{
				// Margins are stored in inches, at 72 points per inch. The bottom margin lives in
				// HeaderMargin2, so 0.75 inches reads as 54 points.
				return HeaderMargin2 * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (HeaderMargin2 != value)
				{
					HeaderMargin2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Center footer
		/// </summary>
		public string CenterFooter
		{
			get
			{
				EnsureSheetReady();
				return FooterTexts[1];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref FooterTexts[1], value);
			}
		}

		/// <summary>
		/// Center header
		/// </summary>
		public string CenterHeader
		{
			get
			{
				EnsureSheetReady();
				return HeaderTexts[1];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref HeaderTexts[1], value);
			}
		}

		/// <summary>
		/// True if the worksheet contents are horizontally center else False
		/// </summary>
		public bool CenterHorizontally
		{
			get
			{
				return CenterHorizontally2;
			}
			set
			{
				EnsureSheetReady();
				if (CenterHorizontally2 != value)
				{
					CenterHorizontally2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if the worksheet contents are vertically center else False
		/// </summary>
		public bool CenterVertically
		{
			get
			{
				return CenterVertically2;
			}
			set
			{
				EnsureSheetReady();
				if (CenterVertically2 != value)
				{
					CenterVertically2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if the sheet should be printed on draft-quality printer else False
		/// </summary>
		public bool Draft
		{
			get
			{
				return GetDraft();
			}
			set
			{
				EnsureSheetReady();
				if (GetDraft() != value)
				{
					SetDraft(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Starting page number
		/// </summary>
		public int FirstPageNumber
		{
			get
			{
				// While the 0x80 flag is clear, 0 is reported whatever FirstPageNumber2 holds.
				if (!HasFirstPageNumber())
				{
					return 0;
				}
				return FirstPageNumber2;
			}
			set
			{
				EnsureSheetReady();
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException(string.Format("IPageSetup.FirstPageNumber must be between 0 and {0}.", int.MaxValue));
				}
				// Zero clears the flag rather than storing 0, and FirstPageNumber2 keeps its old
				// value.
				if (value == 0)
				{
					if (HasFirstPageNumber())
					{
						SetFirstPageNumberFlag(false);
						NotifyChanged();
					}
					return;
				}
				if (!HasFirstPageNumber() || FirstPageNumber2 != value)
				{
					SetFirstPageNumberFlag(true);
					FirstPageNumber2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if the sheet should be fit to a certain number of pages is True else False
		/// </summary>
		public bool FitToPages
		{
			get
			{
				// The fit-to-pages state is stored in Draft2. Zoom reads it too.
				return Draft2;
			}
			set
			{
				EnsureSheetReady();
				if (Draft2 != value)
				{
					Draft2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Specifies the number of vertical pages to use when printing the associated worksheet.
		/// </summary>
		public int FitToPagesTall
		{
			get
			{
				return FitToHeight;
			}
			set
			{
				EnsureSheetReady();
				ValidateFitToPages(value);
				// A non-zero count switches fit-to-pages on. Zero switches it off only when the
				// width count is also zero. A change in the flag alone still counts as a change.
				bool flag = Draft2;
				if (value != 0)
				{
					flag = true;
				}
				else if (FitToWidth == 0)
				{
					flag = false;
				}
				if (FitToHeight != value || flag != Draft2)
				{
					Draft2 = flag;
					FitToHeight = (ushort)value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Specifies the number of horizontal pages to use when printing the associated worksheet.
		/// </summary>
		/// <remarks>If both this and <see cref="FitToPagesTall"/> are set to zero then FitToPages will be False.  If either are set to 
		/// a non-zero value then FitToPages will be set to True.</remarks>
		public int FitToPagesWide
		{
			get
			{
				return FitToWidth;
			}
			set
			{
				EnsureSheetReady();
				ValidateFitToPages(value);
				bool flag = Draft2;
				if (value != 0)
				{
					flag = true;
				}
				else if (FitToHeight == 0)
				{
					flag = false;
				}
				if (FitToWidth != value || flag != Draft2)
				{
					Draft2 = flag;
					FitToWidth = (ushort)value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Sheet's footer margin expressed in points
		/// </summary>
		public double FooterMargin
		{
			get
			{
				// The footer margin is stored in inches in BottomMargin2. For example, 0.3 inches
				// reads as 21.6 points.
				return BottomMargin2 * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (BottomMargin2 != value)
				{
					BottomMargin2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Sheet's header margin expressed in points
		/// </summary>
		public double HeaderMargin
		{
			get
			{
				// The header margin is stored in inches in TopMargin2.
				return TopMargin2 * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (TopMargin2 != value)
				{
					TopMargin2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Left footer
		/// </summary>
		public string LeftFooter
		{
			get
			{
				EnsureSheetReady();
				return FooterTexts[0];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref FooterTexts[0], value);
			}
		}

		/// <summary>
		/// Left header
		/// </summary>
		public string LeftHeader
		{
			get
			{
				EnsureSheetReady();
				return HeaderTexts[0];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref HeaderTexts[0], value);
			}
		}

		/// <summary>
		/// Sheet's left margin expressed in points
		/// </summary>
		public double LeftMargin
		{
			get
			{
				return LeftMargin2 * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (LeftMargin2 != value)
				{
					LeftMargin2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Page order
		/// </summary>
		public SpreadsheetGear.Order Order
		{
			get
			{
				return GetOrder();
			}
			set
			{
				EnsureSheetReady();
				if (GetOrder() != value)
				{
					SetOrder(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// The orientation for the output page.
		/// </summary>
		public SpreadsheetGear.PageOrientation Orientation
		{
			get
			{
				EnsureSheetReady();
				// ResetDefaults runs before both the read and the comparison, so the setter
				// compares against the same state the getter reports.
				ResetDefaults();
				return GetOrientation();
			}
			set
			{
				EnsureSheetReady();
				ResetDefaults();
				if (GetOrientation() != value)
				{
					SetOrientation(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Print resolution
		/// </summary>
		/// <remarks>
		/// Setting 0 also resets <see cref="PrintQualityVertical"/> to 0.
		/// </remarks>
		public int PrintQuality
		{
			get
			{
				EnsureSheetReady();
				ResetDefaults();
				return HorizontalDpi;
			}
			set
			{
				EnsureSheetReady();
				// The cast round-trip rejects negatives and anything above 65535.
				if ((ushort)value != value)
				{
					throw new ArgumentOutOfRangeException("PrintQuality must be between 0 and 65535.");
				}
				ResetDefaults();
				// Setting 0 also clears VerticalDpi. When the vertical value is still non-zero,
				// that counts as a change even if HorizontalDpi is already 0.
				if (HorizontalDpi != value || (value == 0 && VerticalDpi != 0))
				{
					HorizontalDpi = (ushort)value;
					if (value == 0)
					{
						VerticalDpi = 0;
					}
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Vertical print resolution
		/// </summary>
		public int PrintQualityVertical
		{
			get
			{
				EnsureSheetReady();
				ResetDefaults();
				return VerticalDpi;
			}
			set
			{
				EnsureSheetReady();
				if ((ushort)value != value)
				{
					throw new ArgumentOutOfRangeException("PrintQualityVertical must be between 0 and 65535.");
				}
				ResetDefaults();
				if (VerticalDpi != value)
				{
					VerticalDpi = (ushort)value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Paper size
		/// </summary>
		public SpreadsheetGear.PaperSize PaperSize
		{
			get
			{
				EnsureSheetReady();
				ResetDefaults();
				return PaperKind;
			}
			set
			{
				EnsureSheetReady();
				ResetDefaults();
				if (PaperKind != value)
				{
					PaperKind = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Where to print cell comments.
		/// </summary>
		/// <remarks>Default is <see cref="SpreadsheetGear.PrintLocation.NoComments"/>.</remarks>
		public SpreadsheetGear.PrintLocation PrintComments
		{
			get
			{
				return GetPrintComments();
			}
			set
			{
				EnsureSheetReady();
				if (GetPrintComments() != value)
				{
					SetPrintComments(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// How to print cell error content.
		/// </summary>
		public SpreadsheetGear.PrintErrors PrintErrors
		{
			get
			{
				return GetPrintErrors();
			}
			set
			{
				EnsureSheetReady();
				if (GetPrintErrors() != value)
				{
					SetPrintErrors(value);
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if the sheet's gridlines should be printed else False
		/// </summary>
		public bool PrintGridlines
		{
			get
			{
				return PrintGridLines;
			}
			set
			{
				EnsureSheetReady();
				// The first explicit set always notifies and marks gridlines as set, even when the
				// value is unchanged.
				if (PrintGridLines != value || !GridLinesSet)
				{
					PrintGridLines = value;
					GridLinesSet = true;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if the worksheet's column and row headers should be printed else False
		/// </summary>
		public bool PrintHeadings
		{
			get
			{
				return PrintHeadings2;
			}
			set
			{
				EnsureSheetReady();
				if (PrintHeadings2 != value)
				{
					PrintHeadings2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// True if notes should be printed else False.
		/// </summary>
		/// <remarks>A convenience method that gets/sets <see cref="PrintComments"/>.</remarks>
		public bool PrintNotes
		{
			get
			{
				// InPlace and SheetEnd both read as true. Setting true always selects SheetEnd.
				return GetPrintComments() != SpreadsheetGear.PrintLocation.NoComments;
			}
			set
			{
				PrintComments = ((!value) ? SpreadsheetGear.PrintLocation.NoComments : SpreadsheetGear.PrintLocation.SheetEnd);
			}
		}

		/// <summary>
		/// The range of cells that have been designated as the print range.
		/// </summary>
		/// <remarks>When getting the property, the string returned is a formatted 
		/// A1-style reference containing absolute row and column references, or
		/// an empty string if no print area is defined.</remarks>
		public string PrintArea
		{
			get
			{
				EnsureSheetReady();
				// Any failure to evaluate the defined name yields "" rather than an exception.
				try
				{
					SpreadsheetGear.IRange range = class723_0.EvaluateRange(class723_0.GetFormatter().PrintAreaName);
					if (range != null)
					{
						return range.Address;
					}
				}
				catch
				{
				}
				return "";
			}
			set
			{
				EnsureSheetReady();
				// A null or empty value deletes the print area name. Otherwise the name is stored
				// as "=" followed by the absolute address.
				if (value != null && value.Length != 0)
				{
					SpreadsheetGear.IRange range = class723_0.ParseRangeAddress(value, SpreadsheetGear.ReferenceStyle.A1);
					if (range == null)
					{
						throw new ArgumentException("Invalid print area: '" + value + "'.");
					}
					class723_0.Names.Add(class723_0.GetFormatter().PrintAreaName, "=" + range.Address, (SpreadsheetGear.ReferenceStyle)1);
				}
				else
				{
					SpreadsheetGear.IName name = class723_0.Names[class723_0.GetFormatter().PrintAreaName];
					if (name != null)
					{
						name.Delete();
					}
				}
			}
		}

		/// <summary>
		/// The column or columns to repeat at the left edge of the page.
		/// </summary>
		/// <remarks>Empty if none of the columns are to be repeated on each page.
		/// The returned range is a formatted A1-style reference containing 
		/// absolute row and column references.</remarks>
		public string PrintTitleColumns
		{
			get
			{
				EnsureSheetReady();
				try
				{
					// Print title columns and rows share one defined name. Only the areas that are
					// entire columns are returned here, joined with the workbook's list separator.
					SpreadsheetGear.IRange range = class723_0.ParseRangeAddress(class723_0.GetFormatter().PrintTitlesName, SpreadsheetGear.ReferenceStyle.A1);
					if (range != null)
					{
						StringBuilder stringBuilder = new StringBuilder();
						for (int i = 0; i < range.AreaCount; i++)
						{
							SpreadsheetGear.IRange area = range.GetArea(i);
							if (area.IsEntireColumns)
							{
								if (stringBuilder.Length != 0)
								{
									stringBuilder.Append(class723_0.GetFormatter().ListSeparator());
								}
								stringBuilder.Append(area.Address);
							}
						}
						return stringBuilder.ToString();
					}
				}
				catch
				{
				}
				return "";
			}
			set
			{
				EnsureSheetReady();
				SpreadsheetGear.IRange range = null;
				if (value != null && value.Length != 0)
				{
					range = class723_0.ParseRangeAddress(value, SpreadsheetGear.ReferenceStyle.A1);
					// Accepts a single area that is not entire rows. A partial range is widened to
					// its entire columns.
					if (range == null || range.AreaCount != 1 || range.IsEntireRows)
					{
						throw new ArgumentException("Invalid print title columns: '" + value + "'.");
					}
				}
				WorkbookContext workbook = class723_0.workbookSet;
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append('=');
				if (range != null)
				{
					if (!range.IsEntireColumns)
					{
						range = range.EntireColumn;
					}
					stringBuilder.Append(range.Address);
				}
				// The shared name is rebuilt as the columns followed by the current title rows.
				// For example, with a comma separator, "$A:$B" and "$1:$2" give "=$A:$B,$1:$2".
				string printTitleRows = PrintTitleRows;
				if (printTitleRows.Length != 0)
				{
					if (stringBuilder.Length > 1)
					{
						stringBuilder.Append(workbook.method_79().ListSeparator());
					}
					stringBuilder.Append(printTitleRows);
				}
				// The builder starts with "=", so a length of 1 means neither part is set, and the
				// name is deleted instead of stored.
				if (stringBuilder.Length > 1)
				{
					class723_0.Names.Add(class723_0.GetFormatter().PrintTitlesName, stringBuilder.ToString(), (SpreadsheetGear.ReferenceStyle)1);
					return;
				}
				SpreadsheetGear.IName name = class723_0.Names[class723_0.GetFormatter().PrintTitlesName];
				if (name != null)
				{
					name.Delete();
				}
			}
		}

		/// <summary>
		/// The row or rows to repeat at the top of the page.
		/// </summary>
		/// <remarks>Empty if none of the rows are to be repeated on each page.
		/// The returned range is a formatted A1-style reference containing 
		/// absolute row and column references.</remarks>
		public string PrintTitleRows
		{
			get
			{
				EnsureSheetReady();
				try
				{
					SpreadsheetGear.IRange range = class723_0.ParseRangeAddress(class723_0.GetFormatter().PrintTitlesName, SpreadsheetGear.ReferenceStyle.A1);
					if (range != null)
					{
						StringBuilder stringBuilder = new StringBuilder();
						for (int i = 0; i < range.AreaCount; i++)
						{
							SpreadsheetGear.IRange area = range.GetArea(i);
							if (area.IsEntireRows)
							{
								if (stringBuilder.Length != 0)
								{
									stringBuilder.Append(class723_0.GetFormatter().ListSeparator());
								}
								stringBuilder.Append(area.Address);
							}
						}
						return stringBuilder.ToString();
					}
				}
				catch
				{
				}
				return "";
			}
			set
			{
				EnsureSheetReady();
				SpreadsheetGear.IRange range = null;
				if (value != null && value.Length != 0)
				{
					range = class723_0.ParseRangeAddress(value, SpreadsheetGear.ReferenceStyle.A1);
					if (range == null || range.AreaCount != 1 || range.IsEntireColumns)
					{
						throw new ArgumentException("Invalid print title rows: '" + value + "'.");
					}
				}
				WorkbookContext workbook = class723_0.workbookSet;
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append('=');
				// The current title columns are kept and placed first in the shared name, ahead of
				// the new rows.
				stringBuilder.Append(PrintTitleColumns);
				if (range != null)
				{
					if (!range.IsEntireRows)
					{
						range = range.EntireRow;
					}
					if (stringBuilder.Length > 1)
					{
						stringBuilder.Append(workbook.method_79().ListSeparator());
					}
					stringBuilder.Append(range.Address);
				}
				if (stringBuilder.Length > 1)
				{
					class723_0.Names.Add(class723_0.GetFormatter().PrintTitlesName, stringBuilder.ToString(), (SpreadsheetGear.ReferenceStyle)1);
					return;
				}
				SpreadsheetGear.IName name = class723_0.Names[class723_0.GetFormatter().PrintTitlesName];
				if (name != null)
				{
					name.Delete();
				}
			}
		}

		/// <summary>
		/// Right footer
		/// </summary>
		public string RightFooter
		{
			get
			{
				EnsureSheetReady();
				return FooterTexts[2];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref FooterTexts[2], value);
			}
		}

		/// <summary>
		/// Right header
		/// </summary>
		public string RightHeader
		{
			get
			{
				EnsureSheetReady();
				return HeaderTexts[2];
			}
			set
			{
				EnsureSheetReady();
				SetStringIfChanged(ref HeaderTexts[2], value);
			}
		}

		/// <summary>
		/// Sheet's right margin expressed in points
		/// </summary>
		public double RightMargin
		{
			get
			{
				return RightMargin2 * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (RightMargin2 != value)
				{
					RightMargin2 = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// Sheet's top margin expressed in points
		/// </summary>
		public double TopMargin
		{
			get
			{
				// The top margin is stored in inches in PrintAreaMargin.
				return PrintAreaMargin * 72.0;
			}
			set
			{
				EnsureSheetReady();
				value /= 72.0;
				if (PrintAreaMargin != value)
				{
					PrintAreaMargin = value;
					NotifyChanged();
				}
			}
		}

		/// <summary>
		/// The amount to scale the print size by.
		/// </summary>
		/// <remarks>If <see cref="FitToPages"/> is True then Zoom returns 100.
		/// If you set Zoom, FitToPages will be set to False.
		/// </remarks>
		public int Zoom
		{
			get
			{
				EnsureSheetReady();
				ResetDefaults();
				// While fit-to-pages is on, Zoom reports 100 regardless of Scale.
				if (!Draft2)
				{
					return Scale;
				}
				return 100;
			}
			set
			{
				EnsureSheetReady();
				// Only 10 to 400 is accepted. Setting a value also switches fit-to-pages off, so
				// it counts as a change even when Scale is already equal.
				if (value >= 10 && value <= 400)
				{
					ResetDefaults();
					if (Scale != value || Draft2)
					{
						Draft2 = false;
						Scale = value;
						NotifyChanged();
					}
					return;
				}
				throw new ArgumentOutOfRangeException("Page setup zoom must be between 10 and 400.");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		internal PageSetup2(Worksheet2 sheet)
		{
			class723_0 = sheet;
			Zoom2 = 4;
			// Index 0, 1 and 2 are the left, center and right sections. Starting them as empty
			// strings means the getters return "" until a value is set.
			HeaderTexts = new string[3];
			HeaderTexts[0] = (HeaderTexts[1] = (HeaderTexts[2] = ""));
			FitToHeight = (FitToWidth = 1);
			FirstPageNumber2 = 1;
			FooterTexts = new string[3];
			FooterTexts[0] = (FooterTexts[1] = (FooterTexts[2] = ""));
			// Starting margins in inches: top and bottom 0.75 (54 points), left and right 0.7
			// (50.4 points), header and footer 0.3 (21.6 points).
			PrintAreaMargin = (HeaderMargin2 = 0.75);
			RightMargin2 = (LeftMargin2 = 0.7);
			BottomMargin2 = (TopMargin2 = 0.3);
			Scale = 255;
			GridLinesSet = true;
		}

		/// <summary>
		/// Applies the default margins.
		/// </summary>
		internal void SetDefaultMargins()
		{
			// Top and bottom become 72 points, left and right 54 points, header and footer 36
			// points.
			PrintAreaMargin = (HeaderMargin2 = 1.0);
			RightMargin2 = (LeftMargin2 = 0.75);
			BottomMargin2 = (TopMargin2 = 0.5);
		}

		/// <summary>
		/// Indicates whether a worksheet should be printed using a black and white color scheme.
		/// </summary>
		/// <returns>This indicates that the worksheet should be printed using a black and white color 
		/// scheme, e.g., making font colors black and replacing shaded backgrounds with white space.</returns>
		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetBlackAndWhite()
		{
			// Zoom2 packs several flags into one 16-bit value. Bit 1 is page order, bit 2 is
			// orientation (set means Portrait), bit 4 is read by GetFlag4, bit 8 is black and
			// white, 0x80 marks that a first page number is set, 0x20 and 0x200 hold comment
			// placement, and bits 10 to 11 hold error printing.
			return (Zoom2 & 8) != 0;
		}

		/// <summary>
		/// Indicates whether a worksheet should be printed using a black and white color scheme.
		/// </summary>
		/// <param name="a_0">This indicates that the worksheet should be printed using a black and white color 
		/// scheme, e.g., making font colors black and replacing shaded backgrounds with white space.</param>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetBlackAndWhite(bool a_0)
		{
			if (a_0)
			{
				Zoom2 |= 8;
			}
			else
			{
				Zoom2 &= 0xFFF7;
			}
		}

		/// <summary>
		/// Indicates whether the worksheet should be printed as a draft.
		/// </summary>
		/// <returns>Indicates that the worksheet should be printed without graphics, effectively in a 'draft' mode.</returns>
		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetDraft()
		{
			return (Zoom2 & CollapsedFlag) != 0;
		}

		/// <summary>
		/// Indicates whether the worksheet should be printed as a draft.
		/// </summary>
		/// <param name="a_0">Indicates that the worksheet should be printed without graphics, effectively in a 'draft' mode.</param>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetDraft(bool a_0)
		{
			if (a_0)
			{
				Zoom2 |= CollapsedFlag;
			}
			else
			{
				Zoom2 &= 0xFFEF;
			}
		}

		/// <summary>
		/// Indicates whether a first page number has been set.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasFirstPageNumber()
		{
			return (Zoom2 & 0x80) != 0;
		}

		/// <summary>
		/// Sets whether a first page number has been set.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetFirstPageNumberFlag(bool a_0)
		{
			if (a_0)
			{
				Zoom2 |= 128;
			}
			else
			{
				Zoom2 &= 0xFF7F;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetFlag4()
		{
			return (Zoom2 & 4) != 0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetFlag4(bool a_0)
		{
			if (a_0)
			{
				Zoom2 |= 4;
			}
			else
			{
				Zoom2 &= 0xFFFB;
			}
		}

		/// <summary>
		/// Gets the page order.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal SpreadsheetGear.Order GetOrder()
		{
			if ((Zoom2 & 1) != 0)
			{
				return SpreadsheetGear.Order.OverThenDown;
			}
			return SpreadsheetGear.Order.DownThenOver;
		}

		/// <summary>
		/// Sets the page order.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetOrder(SpreadsheetGear.Order a_0)
		{
			if (a_0 == SpreadsheetGear.Order.OverThenDown)
			{
				Zoom2 |= 1;
			}
			else
			{
				Zoom2 &= 0xFFFE;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal SpreadsheetGear.PageOrientation GetOrientation()
		{
			// A clear bit means Landscape. The constructor's starting value of 4 leaves this bit
			// clear.
			if ((Zoom2 & 2) == 0)
			{
				return SpreadsheetGear.PageOrientation.Landscape;
			}
			return SpreadsheetGear.PageOrientation.Portrait;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetOrientation(SpreadsheetGear.PageOrientation A_0)
		{
			if (A_0 == SpreadsheetGear.PageOrientation.Landscape)
			{
				Zoom2 &= 0xFFFD;
			}
			else
			{
				Zoom2 |= 2;
			}
		}

		/// <summary>
		/// Get the <see cref="SpreadsheetGear.PrintLocation"/> value
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal SpreadsheetGear.PrintLocation GetPrintComments()
		{
			// Both bits (0x220 = 544) mean SheetEnd, 0x20 alone means InPlace, and anything else
			// means NoComments.
			switch (Zoom2 & 0x220)
			{
			case 544:
				return SpreadsheetGear.PrintLocation.SheetEnd;
			case 32:
				return SpreadsheetGear.PrintLocation.InPlace;
			default:
				return SpreadsheetGear.PrintLocation.NoComments;
			}
		}

		/// <summary>
		/// Set the <see cref="SpreadsheetGear.PrintLocation"/> value
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetPrintComments(SpreadsheetGear.PrintLocation A_0)
		{
			// Clears both comment bits first, so NoComments leaves them both clear.
			Zoom2 &= 0xFDDF;
			if (A_0 == SpreadsheetGear.PrintLocation.SheetEnd)
			{
				Zoom2 |= 544;
			}
			else if (A_0 == SpreadsheetGear.PrintLocation.InPlace)
			{
				Zoom2 |= CustomWidthFlag;
			}
		}

		/// <summary>
		/// Gets printed errors settings.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal SpreadsheetGear.PrintErrors GetPrintErrors()
		{
			return (SpreadsheetGear.PrintErrors)((Zoom2 & 0xC00) >> 10);
		}

		/// <summary>
		/// Sets printed errors settings.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetPrintErrors(SpreadsheetGear.PrintErrors A_0)
		{
			// Clears bits 10 to 11 and then stores the value shifted into them. Only values 0 to 3
			// fit in those two bits.
			Zoom2 = (ushort)(Zoom2 & 0xF3FFu | (uint)((int)A_0 << 10));
		}

		internal void EnsureSheetReady()
		{
			class723_0.BeginAccess();
		}
	}

	internal sealed partial class ConditionalFormatList : SpreadsheetGear.IHPageBreaks, SpreadsheetGear.IVPageBreaks
	{
		/// <summary>
		/// One manual page break. Position is the row or column index the break sits at; minExtent
		/// and maxExtent are the first and last cell it spans across. When owner.bool_0 is set, the
		/// position is a column and the extent runs over rows.
		/// </summary>
		internal class PageBreak2 : SpreadsheetGear.IHPageBreak, SpreadsheetGear.IVPageBreak
		{
			/// <summary>
			/// The index of the first breaking cell.  0-based.
			/// </summary>
			private int minExtent;

			/// <summary>
			/// The index of the last breaking cell.
			/// </summary>
			private int maxExtent;

			/// <summary>
			/// This page break's collection.
			/// </summary>
			private ConditionalFormatList owner;

			private int position;

			/// <summary>
			/// Gets the extent of a page break.
			/// </summary>
			/// <value>Returns <see cref="SpreadsheetGear.PageBreakExtent.Full"/> for a full page break or <see cref="SpreadsheetGear.PageBreakExtent.Partial"/> for a partial page break.</value>
			public SpreadsheetGear.PageBreakExtent Extent
			{
				get
				{
					// Full only when the break spans from the first cell to the last row (1048575)
					// or last column (16383).
					if (minExtent == 0 && maxExtent == ((!owner.bool_0) ? SpreadsheetLimits.MaxColumnIndex : SpreadsheetLimits.MaxRowIndex))
					{
						return SpreadsheetGear.PageBreakExtent.Full;
					}
					return SpreadsheetGear.PageBreakExtent.Partial;
				}
			}

			/// <summary>
			/// The location of the page break in row or column terms.
			/// </summary>
			/// <value>The location of the horizontal page break in row terms or the location of the vertical page break in column terms.</value>
			public SpreadsheetGear.IRange Location
			{
				get
				{
					InvalidateSheet();
					return ToRange(owner);
				}
				set
				{
					// The owner is captured first because Delete clears owner. If adding the new
					// location fails, the old range is added back before the exception is
					// rethrown.
					ConditionalFormatList breaks = owner;
					Delete();
					try
					{
						breaks.GetOrAddBreak(value);
					}
					catch (Exception)
					{
						breaks.GetOrAddBreak(ToRange(breaks));
						throw;
					}
					NotifyChanged();
				}
			}

			/// <summary>
			/// Deletes the page break.
			/// </summary>
			public void Delete()
			{
				InvalidateSheet();
				int i;
				// Finds this break by reference. If it is no longer in the collection, nothing
				// changes.
				for (i = 0; i < owner.int_0 && owner.pageBreaks[i] != this; i++)
				{
				}
				if (i != owner.int_0)
				{
					owner.RemoveAtIndex(i);
					NotifyChanged();
					// Cleared so a deleted break no longer forwards change notifications.
					owner = null;
				}
			}

			internal PageBreak2(ConditionalFormatList formats, int A_1, int A_2, int A_3)
			{
				owner = formats;
				position = A_1;
				minExtent = A_2;
				maxExtent = A_3;
			}

			internal int GetMinExtent()
			{
				return minExtent;
			}

			internal void SetMinExtent(int A_0)
			{
				minExtent = A_0;
			}

			internal int GetMaxExtent()
			{
				return maxExtent;
			}

			internal void SetMaxExtent(int A_0)
			{
				maxExtent = A_0;
			}

			internal int GetPosition()
			{
				return position;
			}

			internal void SetPosition(int A_0)
			{
				position = A_0;
			}

			internal void InvalidateSheet()
			{
				owner.class723_0.BeginAccess();
			}

			internal void GetWriteValues(int A_0, int A_1, out int A_2, out int A_3, out int A_4)
			{
				A_2 = position;
				A_3 = minExtent;
				A_4 = Math.Min(maxExtent, A_1);
			}

			/// <summary>
			/// Converts this to an appropriate SpreadsheetGear.IRange
			/// </summary>
			/// <param name="formats">Our parent</param>
			/// <returns>Fitting range</returns>
			private SpreadsheetGear.IRange ToRange(ConditionalFormatList formats)
			{
				if (formats.bool_0)
				{
					return new CellArea(formats.class723_0, new CellRange(minExtent, position, maxExtent, position));
				}
				return new CellArea(formats.class723_0, new CellRange(position, minExtent, position, maxExtent));
			}

			internal bool CoversSpan(int A_0, int A_1)
			{
				// Tells WriteBreaks whether the break fits the format limits: the position must be
				// within A_0 and the extent must start within A_1.
				if (position <= A_0)
				{
					return minExtent <= A_1;
				}
				return false;
			}

			private void NotifyChanged()
			{
				if (owner != null)
				{
					owner.NotifyChanged();
				}
			}

			internal bool IsEquivalentTo(PageBreak2 A_0)
			{
				if (position == A_0.position && minExtent == A_0.minExtent)
				{
					return maxExtent == A_0.maxExtent;
				}
				return false;
			}
		}

		/// <summary>
		/// A shared empty break collection.
		/// </summary>
		private static PageBreak2[] emptyBreaks = new PageBreak2[0];

		/// <summary>
		/// Moves every break at or after A_0 by A_1 and clamps the result to A_2. A break is
		/// dropped if it lands below A_0 (inside a removed span), lands at 0, or after clamping
		/// equals the break just before it. For example, with A_0 = 4 and A_1 = -3, a break at 5
		/// moves to 2 and is removed, and a break at 10 moves to 7 and is kept.
		/// </summary>
		private void AdjustBreaks(int A_0, int A_1, int A_2)
		{
			for (int i = 0; i < int_0; i++)
			{
				PageBreak2 pageBreak = pageBreaks[i];
				if (pageBreak.GetPosition() < A_0)
				{
					continue;
				}
				int num = pageBreak.GetPosition() + A_1;
				if (num > A_2)
				{
					num = A_2;
				}
				pageBreak.SetPosition(num);
				// Only the neighbour before is compared. That is enough because positions stay in
				// ascending order, and clamping to A_2 can only stack breaks at the end.
				if (num < A_0 || num == 0 || (i > 0 && pageBreak.IsEquivalentTo(pageBreaks[i - 1])))
				{
					RemoveAtIndex(i);
					// Steps back so the break shifted into slot i is examined on the next pass.
					i--;
				}
			}
		}

		/// <summary>
		/// Deletes the page break at the given index.
		/// </summary>
		/// <param name="A_0">The index from which it is being deleted.</param>
		private void RemoveAtIndex(int A_0)
		{
			// Shifts the tail left one slot and clears the freed last slot so it holds no stale
			// reference.
			ArrayUtil.CopyElementsAt(pageBreaks, A_0 + 1, pageBreaks, A_0, int_0 - (A_0 + 1));
			pageBreaks[--int_0] = null;
		}

		/// <summary>
		/// Adds a page break based on the given values.
		/// </summary>
		/// <param name="A_0">The index of the first cell.  0-based.</param>
		/// <param name="A_1">The index of the first breaking cell.  0-based.</param>
		/// <param name="A_2">The index of the last breaking cell.  0-based.</param>
		/// <returns>Returns the new page break.</returns>
		internal PageBreak2 AddBreak(int A_0, int A_1, int A_2)
		{
			// Keeps the array sorted by ascending position, which FindBreakAfter's binary search
			// relies on. A second break at an existing position is not added. Instead, the
			// existing one is widened to cover both extents, and that break is returned.
			if (A_0 == 0)
			{
				throw new ArgumentOutOfRangeException("Page break cannot be before first row/column.");
			}
			if (int_0 == pageBreaks.Length)
			{
				// Grows by about five thirds. For example, a full array of 3 becomes 4 * 5 / 3 = 6
				// slots, and an empty array becomes 1 slot.
				PageBreak2[] array = new PageBreak2[(int_0 + 1) * 5 / 3];
				ArrayUtil.CopyElements(pageBreaks, array, int_0);
				pageBreaks = array;
			}
			int num = -1;
			int i = 0;
			while (i != int_0)
			{
				PageBreak2 pageBreak = pageBreaks[i];
				if (A_0 > num && A_0 < pageBreak.GetPosition())
				{
					PageBreak2 inserted = new PageBreak2(this, A_0, A_1, A_2);
					ArrayUtil.CopyElementsAt(pageBreaks, i, pageBreaks, i + 1, int_0 - i);
					pageBreaks[i] = inserted;
					int_0++;
					return inserted;
				}
				if (A_0 == pageBreak.GetPosition())
				{
					if (A_1 < pageBreak.GetMinExtent())
					{
						pageBreak.SetMinExtent(A_1);
					}
					if (A_2 > pageBreak.GetMaxExtent())
					{
						pageBreak.SetMaxExtent(A_2);
					}
					return pageBreak;
				}
				num = pageBreak.GetPosition();
				i++;
			}
			PageBreak2 appended = new PageBreak2(this, A_0, A_1, A_2);
			pageBreaks[i] = appended;
			int_0++;
			return appended;
		}

		internal void InvalidateSheet()
		{
			class723_0.BeginAccess();
		}

		internal void CopyFrom(ConditionalFormatList source)
		{
			// Deep copy: each break is recreated with this collection as its owner, and the array
			// is sized exactly to the count.
			pageBreaks = new PageBreak2[source.int_0];
			for (int i = 0; i < pageBreaks.Length; i++)
			{
				PageBreak2 pageBreak = source.pageBreaks[i];
				pageBreaks[i] = new PageBreak2(this, pageBreak.GetPosition(), pageBreak.GetMinExtent(), pageBreak.GetMaxExtent());
			}
			int_0 = source.int_0;
			bool_0 = source.bool_0;
		}

		/// <summary>
		/// Gets the index at which to split the column or row.
		/// </summary>
		/// <param name="A_0">The index of the column or row that is splitting.</param>
		/// <param name="A_1">The index at which to split if no page break exists.</param>
		/// <returns>Returns the position of the first page break after <paramref name="A_0"/>, or <paramref name="A_1"/> if there is none.</returns>
		internal int FindBreakAfter(int A_0, int A_1)
		{
			// Binary search over the sorted positions for the smallest position greater than A_0.
			// For example, with breaks at 5, 10 and 20, A_0 = 10 gives 20 and A_0 = 25 gives A_1.
			int num = 0;
			int num2 = int_0 - 1;
			int result = A_1;
			while (num <= num2)
			{
				int num3 = (num + num2) / 2;
				int num4 = pageBreaks[num3].GetPosition();
				if (num4 <= A_0)
				{
					num = num3 + 1;
					continue;
				}
				result = num4;
				num2 = num3 - 1;
			}
			return result;
		}

		/// <summary>
		/// Deletes the breaks at the given column/row.
		/// </summary>
		/// <param name="A_0">The column/row.</param>
		internal void RemoveBreaksAt(int A_0)
		{
			// Compacts in place, keeping order. Every slot is cleared first, so slots past the new
			// count end up null.
			int num = 0;
			for (int i = 0; i < int_0; i++)
			{
				PageBreak2 pageBreak = pageBreaks[i];
				pageBreaks[i] = null;
				if (pageBreak.GetPosition() != A_0)
				{
					pageBreaks[num++] = pageBreak;
				}
			}
			int_0 = num;
		}

		internal void Reset()
		{
			pageBreaks = emptyBreaks;
			int_0 = 0;
		}

		/// <summary>
		/// Read our break collection from BIFF.
		/// </summary>
		/// <param name="reader">The record stream reader</param>
		internal void ReadBreaks(BiffRecordWriter reader)
		{
			// Entries are stored from int_0 upward, so the collection is expected to be empty on
			// entry. The array is sized to the declared count, but invalid entries are skipped, so
			// int_0 may end up smaller.
			int num = reader.ReadUInt16();
			PageBreak2[] array = new PageBreak2[num];
			for (int i = 0; i < num; i++)
			{
				int num2 = reader.ReadUInt16();
				int num3 = reader.ReadUInt16();
				int num4 = reader.ReadUInt16();
				if (num2 != 0 && num3 <= num4)
				{
					// The binary format has at most 256 columns and 65536 rows. A column break
					// beyond column 255 is dropped. A full-height column break (starting at row 0
					// and reaching 65535) is widened to the last row, 1048575, so it still reads
					// as Full. Any other break that overruns the binary limits is dropped.
					if (bool_0)
					{
						if (num2 > 255)
						{
							continue;
						}
						if (num3 == 0 && num4 >= 65535)
						{
							num4 = SpreadsheetLimits.MaxRowIndex;
						}
						else if (num4 > 65535)
						{
							continue;
						}
					}
					else
					{
						if (num2 > 65535)
						{
							continue;
						}
						// The same rule for row breaks: a full-width break starting at column 0
						// and reaching 255 is widened to the last column, 16383.
						if (num3 == 0 && num4 >= 255)
						{
							num4 = SpreadsheetLimits.MaxColumnIndex;
						}
						else if (num4 > 255)
						{
							continue;
						}
					}
					array[int_0++] = new PageBreak2(this, num2, num3, num4);
				}
			}
			pageBreaks = array;
		}

		/// <summary>
		/// Write our break collection to BIFF.
		/// </summary>
		/// <param name="writer">The record stream writer.</param>
		internal void WriteBreaks(BiffRecordWriter writer)
		{
			// a_ is the largest position the binary format can hold and a_2 the largest extent.
			// Column breaks swap the two limits.
			int num = 0;
			int a_ = 65535;
			int a_2 = 255;
			if (bool_0)
			{
				a_ = 255;
				a_2 = 65535;
			}
			for (int i = 0; i < int_0; i++)
			{
				// The record count is taken before writing, so it must use the same CoversSpan
				// test as the write loop. Otherwise the count would not match the entries written.
				if (pageBreaks[i].CoversSpan(a_, a_2))
				{
					num++;
				}
			}
			if (num != 0)
			{
				writer.WriteRecordHeader(bool_0 ? BiffRecordWriter.RecordType2.VerticalPageBreaks : BiffRecordWriter.RecordType2.HorizontalPageBreaks);
				writer.WriteUInt16(num);
				for (int j = 0; j < int_0; j++)
				{
					PageBreak2 pageBreak = pageBreaks[j];
					if (pageBreak.CoversSpan(a_, a_2))
					{
						int breakPosition;
						int breakMin;
						int breakMax;
						// maxExtent is clamped to the format limit, so a full column break ending
						// at row 1048575 is written ending at 65535.
						pageBreak.GetWriteValues(a_, a_2, out breakPosition, out breakMin, out breakMax);
						writer.WriteUInt16(breakPosition);
						writer.WriteUInt16(breakMin);
						writer.WriteUInt16(breakMax);
					}
				}
				writer.FinishRecord();
			}
		}

		/// <summary>
		/// Reads the break collection from XML.
		/// </summary>
		/// <param name="reader">Reader</param>
		/// <param name="A_1">Limits selector</param>
		internal void ReadXml(ElementReader reader, bool A_1)
		{
			// A_1 selects the limits. True allows positions up to 16383 and extents up to 1048575;
			// false is the reverse.
			int extentLimit = ((!A_1) ? SpreadsheetLimits.MaxColumnIndex : SpreadsheetLimits.MaxRowIndex);
			int positionLimit = ((!A_1) ? SpreadsheetLimits.MaxRowIndex : SpreadsheetLimits.MaxColumnIndex);
			reader.ReadAttributes(delegate
			{
				string attributeName = reader.GetLocalName();
				if (attributeName == "manualBreakCount")
				{
					// manualBreakCount only sizes the starting array and is clamped to 0 through
					// positionLimit. AddBreak grows the array if more breaks follow.
					int capacity = reader.ReadInt();
					if (capacity < 0)
					{
						capacity = 0;
					}
					else if (capacity > positionLimit)
					{
						capacity = positionLimit;
					}
					pageBreaks = new PageBreak2[capacity];
				}
				else if (!(attributeName == "count"))
				{
					reader.SkipAttribute();
				}
			});
			reader.ReadChildren(delegate
			{
				string elementName = reader.GetLocalName();
				if (elementName == "brk")
				{
					int position = 0;
					int minExtent = 0;
					int maxExtent = 0;
					bool isManual = false;
					bool isPointBreak = false;
					reader.ReadAttributes(delegate
					{
						string text = reader.GetLocalName();
						if (text == "id")
						{
							position = reader.ReadInt();
						}
						else if (text == "min")
						{
							minExtent = reader.ReadInt();
						}
						else if (text == "max")
						{
							maxExtent = reader.ReadInt();
						}
						else if (text == "man")
						{
							isManual = reader.ReadBool();
						}
						else if (text == "pt")
						{
							isPointBreak = reader.ReadBool();
						}
						else
						{
							reader.SkipAttribute();
						}
					});
					// A break starting at 0 that runs past the limit is treated as full and
					// clamped to the last row or column.
					if (minExtent == 0 && maxExtent > extentLimit)
					{
						maxExtent = extentLimit;
					}
					// Only manual breaks that are not point breaks, and whose position and extents
					// lie within the limits, are kept.
					if (isManual && !isPointBreak && position > 0 && position <= positionLimit && minExtent >= 0 && minExtent <= maxExtent && maxExtent <= extentLimit)
					{
						AddBreak(position, minExtent, maxExtent);
					}
				}
				else
				{
					reader.SkipElement();
				}
			});
		}

		/// <summary>
		/// Save
		/// </summary>
		/// <param name="writer">Writer</param>
		/// <param name="A_1">rows?</param>
		internal void WriteXml(ElementWriter2 writer, bool A_1)
		{
			if (int_0 != 0)
			{
				writer.WriteStartElement(A_1 ? "rowBreaks" : "colBreaks");
				writer.WriteIntAttribute("count", int_0);
				// Every stored break is manual, so both counts equal int_0.
				writer.WriteIntAttribute("manualBreakCount", int_0);
				for (int i = 0; i < int_0; i++)
				{
					PageBreak2 pageBreak = pageBreaks[i];
					int num = pageBreak.GetPosition();
					int num2 = pageBreak.GetMinExtent();
					int num3 = pageBreak.GetMaxExtent();
					writer.WriteStartElement("brk");
					writer.WriteIntAttribute("id", num);
					// min and max are left out when zero, and ReadXml defaults a missing value to
					// 0.
					if (num2 != 0)
					{
						writer.WriteIntAttribute("min", num2);
					}
					if (num3 != 0)
					{
						writer.WriteIntAttribute("max", num3);
					}
					writer.WriteBoolAttribute("man", true);
					writer.CloseElement();
				}
				writer.CloseElement();
			}
		}

		/// <summary>
		/// Inform our grand parent that we need evaluation.
		/// </summary>
		private void NotifyChanged()
		{
			// Every break change is reported to the sheet as a page setup change.
			class723_0.ApplyChange(SheetChangeKind.PageSetup);
		}
	}
}
