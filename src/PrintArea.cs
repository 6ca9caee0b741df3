/*
 * Lays out and draws printed pages for either a worksheet cell range or a single chart, with
 * header and footer text on each page. PrintArea turns the page setup margins into device
 * rectangles, tracks which section (page, header, body, footer) is current, and wraps each page's
 * header, body and footer in section calls. Derived classes supply three steps: StartPagination
 * resets the paging position, LayoutPages measures and counts pages, and RenderPage draws the page
 * at the current position and says whether another follows. The zoom field is shared state: the
 * sheet layout searches over it to fit pages, and the chart layout changes it for one page and
 * restores it. SheetPrintLayout also acts as an IGridView whose row and column answers depend on
 * which of its four panes is active.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

/// <summary>
/// Base for print layouts: owns the header and footer sections, computes page and content
/// rectangles in ComputeLayout, and keeps the current section that the section calls set.
/// </summary>
internal abstract class PrintArea : UIElement.ElementBase 
{
    /// <summary>
    /// Stored once by the constructor; the page setup is read through get_PageSetup, which wraps
    /// this field on every call.
    /// </summary>
    private readonly IWorksheet worksheet;
    private readonly IWorksheetWindowInfo windowInfo;
    private readonly IPageSetup pageSetup;
    private readonly IRangeIterator iterator;
    private readonly HeaderFooterSection.HeaderSection header;
    private readonly HeaderFooterSection.FooterSection footer;
    /// <summary>
    /// Printable page rectangle filled by the iterator's GetPageBounds; get_MarginBounds returns
    /// it, and the header and footer boxes start from it.
    /// </summary>
    private IntRectangle pageBounds;
    /// <summary>
    /// pageBounds shrunk by the four margins; derived classes lay out their content inside it.
    /// </summary>
    private IntRectangle contentBounds;
    /// <summary>
    /// Set by BeginSection and EndSection to the section being opened or closed.
    /// </summary>
    private PrintSection currentSection;
    /// <summary>
    /// Printer offsets from GetPageBounds: every margin is raised to at least the offset on its
    /// axis, and PrintPage shifts drawing by them unless the iterator is a preview.
    /// </summary>
    private int printerOffsetX;
    private int printerOffsetY;
    /// <summary>
    /// Reset to zero by ComputeLayout and set by each LayoutPages once the count is known.
    /// </summary>
    private int pageCount;
    /// <summary>
    /// Starts at the page setup's Zoom; changed by the sheet layout's fit-to-pages search and
    /// briefly by the chart layout, and read back through IGridView.GetZoom.
    /// </summary>
    private int zoom;
    /// <summary>
    /// Translation applied around page rendering to center content; each RenderPage sets both
    /// values before drawing.
    /// </summary>
    private int centerOffsetX;
    private int centerOffsetY;
    
    /// <summary>
    /// Subclasses must implement all three: StartPagination moves to the first page, LayoutPages
    /// measures and sets pageCount, and RenderPage draws the current page and returns true while
    /// more pages remain.
    /// </summary>
    protected abstract void StartPagination ();
    protected abstract void LayoutPages (RenderContext context);
    protected abstract bool RenderPage (RenderContext context);

    internal PrintArea (
        IWorksheet worksheet, 
        IWorksheetWindowInfo windowInfo, 
        IPageSetup pageSetup, 
        IRangeIterator iterator
        )
    {
        this.worksheet  = worksheet;
        this.windowInfo = windowInfo;
        this.pageSetup  = pageSetup;
        this.iterator   = iterator;

        // Must follow the assignment of pageSetup, because get_PageSetup reads that field; moving
        // it earlier would read the field before it is set.
        zoom            = get_PageSetup ().Zoom;
        // Each section keeps this owner and reads its page setup when it renders, so the text
        // shown reflects the setup at render time.
        header          = new HeaderFooterSection.HeaderSection (this);
        footer          = new HeaderFooterSection.FooterSection (this);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int get_CenterOffsetX ()
    {
        return centerOffsetX;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void set_CenterOffsetX (
        int value
        )
    {
        centerOffsetX = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int get_CenterOffsetY ()
    {
        return centerOffsetY;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void set_CenterOffsetY (
        int value
        )
    {
        centerOffsetY = value;
    }

    /// <summary>
    /// Returns the full printable rectangle, not the area inside the margins; that is
    /// get_ContentBounds.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal IntRectangle get_MarginBounds ()
    {
        return pageBounds;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal IntRectangle get_ContentBounds ()
    {
        return contentBounds;
    }

    /// <summary>
    /// Passes the stored page setup through RangeHelper.EnablePageSetupUpdate on each call rather
    /// than caching the result.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal IPageSetup get_PageSetup ()
    {
        return RangeHelper.EnablePageSetupUpdate (GetRawPageSetup ());
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal PrintSection get_CurrentSection ()
    {
        return currentSection;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int get_PageCount ()
    {
        return pageCount;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override ElementKind GetElementKind()
    {
        return ElementKind.PrintArea;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal IWorkbook get_Workbook ()
    {
        return get_Sheet ().Workbook;
    }

    /// <summary>
    /// The as-cast gives null when the workbook is not a Workbook2; header and footer rendering
    /// calls into the result without a check.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal Workbook2 GetWorkbookInternal ()
    {
        return get_Workbook () as Workbook2;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal IWorkbookSet get_WorkbookSet ()
    {
        return get_Workbook ().WorkbookSet;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal IWorksheet get_Sheet ()
    {
        return worksheet;
    }

    /// <summary>
    /// A hard cast, so a sheet that is not a Worksheet2 throws InvalidCastException here.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal Worksheet2 GetSheetInternal ()
    {
        return (Worksheet2) get_Sheet ();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int get_Zoom ()
    {
        return zoom;
    }

    /// <summary>
    /// Runs layout with the same Page then Body nesting that printing uses, passing rendering false
    /// to each section call, and closes the sections in reverse order of opening.
    /// </summary>
    internal void LayoutAndPrint (
        RenderContext context
        )
    {
        BeginSection (context, false, PrintSection.Page);
        BeginSection (context, false, PrintSection.Body);
        LayoutPages (context);
        EndSection (context, false, PrintSection.Body);
        EndSection (context, false, PrintSection.Page);
    }

    /// <summary>
    /// Draws one page in a fixed order: header, body through RenderPage, then footer, each inside
    /// its own section calls, and returns RenderPage's answer on whether another page follows.
    /// </summary>
    internal bool PrintPage (
        RenderContext context
        )
    {
        BeginSection (context, true, PrintSection.Page);

        // The printer offset applies only outside preview and only when nonzero. Example: offsets
        // 25 and 30 shift the scale by -25 and -30 before drawing and by 25 and 30 afterwards,
        // which returns the context to where it started.
        bool offsetPage = ! SkipsPrinterOffset () && HasPrinterOffset ();
        
        if (offsetPage)
        {
            context.SetScale (- printerOffsetX, - printerOffsetY, false);
        }

        header.Render (context);

        BeginSection (context, true, PrintSection.Body);

        // RenderPage also advances the subclass's paging position, so this call must happen
        // exactly once per page.
        bool morePages = RenderPage (context);
        
        EndSection (context, true, PrintSection.Body);

        footer.Render (context);

        // Uses the flag computed before drawing so the undo shift matches the one that was
        // applied.
        if (offsetPage)
        {
            context.SetScale (printerOffsetX, printerOffsetY, false);
        }

        EndSection (context, true, PrintSection.Page);

        return morePages;
    }

    /// <summary>
    /// Resets the paging position; for a sheet this puts the current row and column at the print
    /// range's top-left.
    /// </summary>
    internal void Begin ()
    {
        StartPagination ();
    }

    /// <summary>
    /// Context used by IGridView.BeginGraphics to obtain metrics outside a page render.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private RenderContext GetIteratorContext ()
    {
        return GetIterator ().GetGraphicsUI ();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private bool HasCenterOffset ()
    {
        return centerOffsetX != 0 || centerOffsetY != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private bool HasPrinterOffset ()
    {
        return printerOffsetX != 0 || printerOffsetY != 0;
    }

    /// <summary>
    /// True once the iterator reports printing cancelled; the sheet layout's page-counting loop
    /// stops on it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private bool IsIterationDone ()
    {
        return GetIterator ().IsPrintCancelled ();
    }

    /// <summary>
    /// The iterator's preview flag decides whether PrintPage applies the printer offset.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    private bool SkipsPrinterOffset ()
    {
        return GetIterator ().IsPreview2 ();
    }

    [System.Runtime.CompilerServices.SpecialName]
    private IPageSetup GetRawPageSetup ()
    {
        return pageSetup;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private IRangeIterator GetIterator ()
    {
        return iterator;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private IWorksheetWindowInfo GetWindowInfo ()
    {
        return windowInfo;
    }

    /// <summary>
    /// Converts the page setup margins from points, 72 to the inch, into device units, using
    /// context.Width for the horizontal resolution and context.Height for the vertical one, then
    /// carves the content area and positions the header and footer boxes. Example: LeftMargin 54 at
    /// 600 gives round(54 × 600 / 72) = 450; with printerOffsetX 100 that stays 450, while a
    /// 6-point margin would give 50 and be raised to 100.
    /// </summary>
    private void ComputeLayout (
        RenderContext context
        )
    {
        // Cleared here so a fresh layout never reports an earlier count; LayoutPages sets the real
        // value afterwards.
        pageCount                      = 0;

        double dpiX = context.Width ();
        double dpiY = context.Height ();

        // Fills pageBounds and both printer offsets, which every margin below depends on.
        GetIterator ().GetPageBounds (out pageBounds, out printerOffsetX, out printerOffsetY);
        
        IPageSetup setup = get_PageSetup ();
        
        int left = Math.Max (
            (int) Math.Round (setup.LeftMargin   * dpiX * (1.0 / 72.0)), 
            printerOffsetX
            );
        int right = Math.Max (
            (int) Math.Round (setup.RightMargin  * dpiX * (1.0 / 72.0)), 
            printerOffsetX
            );
        int top = Math.Max (
            (int) Math.Round (setup.TopMargin    * dpiY * (1.0 / 72.0)), 
            printerOffsetY
            );
        int bottom = Math.Max (
            (int) Math.Round (setup.BottomMargin * dpiY * (1.0 / 72.0)), 
            printerOffsetY
            );
        int headerMargin = Math.Max (
            (int) Math.Round (setup.HeaderMargin * dpiY * (1.0 / 72.0)), 
            printerOffsetY
            );
        int footerMargin = Math.Max (
            (int) Math.Round (setup.FooterMargin * dpiY * (1.0 / 72.0)), 
            printerOffsetY
            );

        // Header and footer take their bounds from the full page before the content area is shrunk
        // by the margins.
        contentBounds = pageBounds;

        header.AssignBounds (contentBounds);
        footer.AssignBounds (contentBounds);

        // we know that left >= printerOffsetX and top >= printerOffsetY.
        contentBounds.SetX (contentBounds.GetX () + left);
        contentBounds.SetY (contentBounds.GetY () + top);
        // Width loses both side margins. Example: page width 5100 with left and right 450 leaves
        // 4200. Margins wider than the page give a width that is not positive, which
        // SheetPrintLayout rejects with an exception.
        contentBounds.SetWidth (contentBounds.GetWidth () - (left + right));
        contentBounds.SetHeight (contentBounds.GetHeight () - (top + bottom));
        
        // The header spans the content width, its top is headerMargin, and its height is its
        // current height less headerMargin.
        header.SetLeft (contentBounds.GetX ());
        header.SetTop (headerMargin);
        header.SetWidth (contentBounds.GetWidth ());
        
        header.SetHeight (header.Height () - headerMargin);
        
        // The footer keeps the top it got from AssignBounds; only its left, width and height
        // change, the height losing footerMargin.
        footer.SetLeft (contentBounds.GetX ());
        footer.SetWidth (contentBounds.GetWidth ());

        footer.SetHeight (footer.Height () - footerMargin);
    }

    /// <summary>
    /// Sets currentSection to the section being closed, not to the enclosing one, before DetachFrom
    /// runs, so DetachFrom sees the section it is closing.
    /// </summary>
    private void EndSection (
        RenderContext context, 
        bool rendering, 
        PrintSection section
        )
    {
        currentSection = section;
        DetachFrom (context, rendering);
    }

    /// <summary>
    /// Sets currentSection before CompleteFrom so that call sees the section being opened.
    /// </summary>
    private void BeginSection (
        RenderContext context, 
        bool rendering, 
        PrintSection section
        )
    {
        currentSection = section;
        CompleteFrom (context, rendering);
    }

    /// <summary>
    /// Turns the left, center and right header or footer strings into drawn text, expanding
    /// ampersand codes into values and font settings, and draws one shape element per nonempty
    /// part. Subclasses choose the three strings, the section and the vertical alignment.
    /// </summary>
    internal abstract class HeaderFooterSection : TabBarElement
    {
        private readonly PrintArea owner;
        /// <summary>
        /// Reused on every render: reset at the start and its elements removed from the context at
        /// the end.
        /// </summary>
        private readonly ShapeElement.ShapeElementList elements;

        internal HeaderFooterSection (
            PrintArea owner
            )
        {
            this.owner     = owner;
            elements       = new ShapeElement.ShapeElementList ();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal abstract string get_CenterText ();

        [System.Runtime.CompilerServices.SpecialName]
        internal abstract string get_LeftText ();

        [System.Runtime.CompilerServices.SpecialName]
        internal abstract string get_RightText ();

        [System.Runtime.CompilerServices.SpecialName]
        internal abstract PrintSection get_Section ();
        
        [System.Runtime.CompilerServices.SpecialName]
        internal abstract VAlign get_VerticalAlignment ();

        [System.Runtime.CompilerServices.SpecialName]
        internal IPageSetup GetSheetPageSetup ()
        {
            return GetOwner ().get_PageSetup ();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal PrintArea GetOwner ()
        {
            return owner;
        }

        internal override void Render (
            RenderContext context
            )
        {
            // Every render is bracketed by the owner's section calls, even when there is no text
            // to draw.
            GetOwner ().BeginSection (context, true, get_Section ());
            
            elements.Reset (0);

            string left   = get_LeftText ();
            string center = get_CenterText ();
            string right  = get_RightText ();
            
            // When all three strings are empty no element is created, but the element list is
            // still reset and cleared and the section calls still run.
            if ((left.Length + center.Length + right.Length) != 0)
            {
                VAlign valign = get_VerticalAlignment ();
                StringBuilder stringBuilder_ = new StringBuilder ();
                // Pass 0 handles the left part, 1 the center and 2 the right; the default case
                // covers 0.
                for (int num = 0; num < 3; num++)
                {
                    string text_;
                    HAlign halign;
                    switch (num)
                    {
                    case 1:
                        text_ = center;
                        halign = HAlign.Center;
                        break;
                    case 2:
                        text_ = right;
                        halign = HAlign.Right;
                        break;
                    default:
                        text_ = left;
                        halign = HAlign.Left;
                        break;
                    }

                    if (text_.Length != 0)
                    {
                        // The builder is cleared per part, and the font values below are declared
                        // inside the loop, so each part starts from the workbook's default style.
                        // Example: a style size of 220 gives 220 / 20 = 11 points.
                        stringBuilder_.Length = 0;
                        
                        Workbook2 workbook = GetOwner ().GetWorkbookInternal ();
                        CalculationSettings settings = workbook.GetCalcSettings ();
                        
                        CellFormat format = workbook.GetCellStyleHelper ();
                        string fontName = format.GetName ();
                        float fontSize = (float) format.GetSize () / 20;
                        FontStyle2 fontStyle = FontStyle2.Regular;
                        // Plain characters are copied; an ampersand starts a code. A lone
                        // ampersand at the very end of the string has no code character and is
                        // dropped.
                        for (int i = 0; i < text_.Length; i++)
                        {
                            char char_ = text_[i];
                            if (char_ != '&')
                            {
                                stringBuilder_.Append (char_);
                            }
                            else if (i + 1 < text_.Length)
                            {
                                char_ = text_[++i];
                                // Codes are matched after mapping through settings.ToUpper, so a
                                // code's case or form may differ from the labels below.
                                switch (settings.ToUpper (char_))
                                {
                                // The sheet name is inserted as it is at render time.
                                case 'A':
                                    stringBuilder_.Append (GetOwner ().get_Sheet ().Name);
                                    continue;
                                // Bold, italic and underline apply only while nothing has been
                                // written for this part, because one element has one font.
                                // Example: "&BTitle" is bold, while "Title&B" prints plain
                                // "Title".
                                case 'B':
                                    if (stringBuilder_.Length == 0)
                                    {
                                        fontStyle |= FontStyle2.Bold2;
                                    }
                                    continue;
                                // Today's date as a short date string in the current culture; the
                                // T code gives the current time the same way.
                                case 'D':
                                    stringBuilder_.Append (DateTime.Today.ToShortDateString ());
                                    continue;
                                case 'F':
                                    stringBuilder_.Append (workbook.Name);
                                    continue;
                                case 'I':
                                    if (stringBuilder_.Length == 0)
                                    {
                                        fontStyle |= FontStyle2.Italic2;
                                    }
                                    continue;
                                case 'P':
                                {
                                    // Starts from the iterator's current page; an optional +n or
                                    // -n right after the code adjusts it, which needs a sign and
                                    // at least one digit to follow.
                                    int num2 = GetOwner ().GetIterator ().GetCurrentPage ();
                                    if (i + 2 < text_.Length)
                                    {
                                        char char_2 = text_[i + 1];
                                        bool isPlus;
                                        if ((isPlus = char_2 == '+') || char_2 == '-')
                                        {
                                            if (char.IsDigit (text_ [i + 2]))
                                            {
                                                // Reads the first digit, moves i onto it, then takes
                                                // further digits. Example: "&P+10" on page 3 gives
                                                // 1, then 10, and prints 13. If the sign is not
                                                // followed by a digit, nothing is consumed and "+x"
                                                // is copied as text.
                                                int num4 = text_[i + 2] - 48;
                                                i += 2;
                                                while (i + 1 < text_.Length)
                                                {
                                                    if (!char.IsDigit (text_ [i + 1]))
                                                    {
                                                        break;
                                                    }
                                                    num4 = num4 * 10 + (text_[++i] - '0');
                                                }
                                                if (isPlus)
                                                {
                                                    num2 += num4;
                                                }
                                                else
                                                {
                                                    num2 -= num4;
                                                }
                                            }
                                        }
                                    }
                                    stringBuilder_.Append (num2);
                                    continue;
                                }
                                case 'N':
                                    // The total comes from the iterator, not from this area's
                                    // pageCount.
                                    stringBuilder_.Append (GetOwner ().GetIterator ().GetPageCount ());
                                    continue;
                                case 'T':
                                    stringBuilder_.Append (DateTime.Now.ToShortTimeString ());
                                    continue;
                                case 'U':
                                    if (stringBuilder_.Length == 0)
                                    {
                                        fontStyle |= FontStyle2.Underline;
                                    }
                                    continue;
                                case '&':
                                    // A doubled ampersand prints one ampersand.
                                    stringBuilder_.Append (char_);
                                    continue;
                                case '"':
                                {
                                    // Quoted font name and style.
                                    int num3 = text_.IndexOf ('"', i + 1);
                                    // Without a closing quote the switch breaks out, the digit
                                    // test fails, and the ampersand and quote are copied as text.
                                    if (num3 >= 0)
                                    {
                                        if (stringBuilder_.Length == 0)
                                        {
                                            // The quoted text is split on commas: the first item
                                            // is the font name unless it is empty or "-", and the
                                            // rest are style names matched after upper-casing,
                                            // with no trimming. Example: "&\"Arial,Bold\"" selects
                                            // bold Arial. Unknown style names are ignored.
                                            string[] array = text_.Substring (
                                                i + 1, 
                                                num3 - i - 1
                                                ).Split (',');
                                            
                                            if (array.Length != 0)
                                            {
                                                if (array [0].Length != 0 && array[0] != "-")
                                                {
                                                    fontName = array[0];
                                                }

                                                for (int j = 1; j < array.Length; j++)
                                                {
                                                    switch (array[j].ToUpperInvariant ())
                                                    {
                                                    case "REGULAR":
                                                        continue;
                                                    case "BOLD":
                                                        fontStyle |= FontStyle2.Bold2;
                                                        continue;
                                                    case "BOLD ITALIC":
                                                        fontStyle |= FontStyle2.Bold2 | FontStyle2.Italic2;
                                                        continue;
                                                    case "ITALIC":
                                                        fontStyle |= FontStyle2.Italic2;
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                        // i moves to the closing quote, so the loop's increment
                                        // steps past it and the quoted text is never printed,
                                        // whether or not the font was applied.
                                        i = num3;
                                        continue;
                                    }
                                    break;
                                }
                                }
                            
                                // Digits after an ampersand give a font size in points, read until
                                // a non-digit or until the value reaches 1000. Example: "&14" sets
                                // 14; "&12345" reads 1234 and then prints "5" as text. The digits
                                // are consumed even when text already exists and the size is not
                                // applied.
                                if (char.IsDigit (char_))
                                {
                                    int num5 = char_ - 48;
                                    while (i + 1 < text_.Length)
                                    {
                                        if (num5 >= 1000)
                                        {
                                            break;
                                        }
                                        if (!char.IsDigit (char_ = text_[i + 1]))
                                        {
                                            break;
                                        }
                                        i++;
                                        num5 = num5 * 10 + (char_ - 48);
                                    }
                                    if (stringBuilder_.Length == 0)
                                    {
                                        fontSize = num5;
                                    }
                                }
                                else
                                {
                                    // Unsupported code, simply pass through.
                                    stringBuilder_.Append ('&');
                                    stringBuilder_.Append (char_);
                                }
                            }
                        }
                        
                        // Each nonempty part gets its own element with the same section bounds,
                        // differing only in horizontal alignment; the text color is always black.
                        // PrepareForVisit must precede Render.
                        ShapeElement element = elements.Add ();
                        element.set_HorizontalAlign (halign);
                        element.set_VerticalAlign (valign);
                        element.set_Content (stringBuilder_.ToString ());
                        element.SetFont (
                            fontName, 
                            fontSize, 
                            fontStyle, 
                            Colors.Black
                            );
                        element.AssignBounds (GetBounds ());
                        element.PrepareForVisit (context);
                        element.Render (context);
                    }
                }
            }

            // Elements added during this render are removed in ascending order once all parts are
            // drawn.
            elements.RemoveUIElements (context, SortOrder2.Ascending);

            GetOwner ().EndSection (context, true, get_Section ());
        }

        /// <summary>
        /// Reads the footer strings, reports the Footer section and aligns text to the bottom of
        /// its box.
        /// </summary>
        internal class FooterSection : HeaderFooterSection
        {
            internal FooterSection (
                PrintArea owner
                ) : base (owner)
            {
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_CenterText ()
            {
                return GetSheetPageSetup ().CenterFooter;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_LeftText ()
            {
                return GetSheetPageSetup ().LeftFooter;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_RightText ()
            {
                return GetSheetPageSetup ().RightFooter;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override PrintSection get_Section ()
            {
                return PrintSection.Footer;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override VAlign get_VerticalAlignment ()
            {
                return VAlign.Bottom;
            }
        }

        /// <summary>
        /// Reads the header strings, reports the Header section and aligns text to the top of its
        /// box.
        /// </summary>
        internal class HeaderSection : HeaderFooterSection
        {
            internal HeaderSection (
                PrintArea owner
                ) : base (owner)
            {
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_CenterText ()
            {
                return GetSheetPageSetup ().CenterHeader;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_LeftText ()
            {
                return GetSheetPageSetup ().LeftHeader;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override string get_RightText ()
            {
                return GetSheetPageSetup ().RightHeader;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override PrintSection get_Section ()
            {
                return PrintSection.Header;
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal override VAlign get_VerticalAlignment ()
            {
                return VAlign.Top;
            }
        }
    }

    /// <summary>
    /// Prints one chart on a single page, scaled to fit the content area with its aspect ratio kept
    /// and centered in the leftover space.
    /// </summary>
    internal class ChartPrintLayout : PrintArea, IChartHost
    {
        private readonly IChart chart;

        /// <summary>
        /// The chart must be a ChartAdapter, since the worksheet and window info are taken from
        /// that cast; the chart's own page setup is used, not the sheet's.
        /// </summary>
        internal ChartPrintLayout (
            IChart chart, 
            IRangeIterator iterator
            ) : base (
                ((ChartAdapter) chart).GetWorksheet (), 
                ((ChartAdapter) chart).GetWorksheet ().GetWindowInfo (), 
                chart.PageSetup, 
                iterator
                )
        {
            this.chart = chart;
        }

        /// <summary>
        /// A chart always occupies exactly one page, so layout only needs the margin computation.
        /// </summary>
        protected override void LayoutPages (
            RenderContext context
            )
        {
            ComputeLayout (context);

            pageCount = 1;
        }
        
        /// <summary>
        /// Converts the chart area's size to pixels through the view metrics, fits it into
        /// contentBounds, then draws it at the fitted size under a temporary zoom and translation.
        /// </summary>
        protected override bool RenderPage (
            RenderContext context
            )
        {
            ViewMetrics metrics = context.Metrics ();

            ChartAdapter.ChartArea2 chartArea = GetChartAdapter ().GetChartArea ();

            ChartLayoutController layout = new ChartLayoutController (this);
            
            // All border flags are set on the layout's update state before it is sized and drawn.
            layout.GetUpdateState ().SetFlags (BorderFlag.All);

            double chartWidth  = chartArea.GetWidth ();
            double chartHeight = chartArea.GetHeight ();
            
            int widthPixels  = metrics.GetIndentFromPosition (chartWidth);
            int heightPixels = metrics.GetRowOverflow (chartHeight);

            IntRectangle chartBounds = new IntRectangle (0, 0, widthPixels, heightPixels);

            IntRectangle fittedBounds;
            float ratio;
            
            FitToBounds (chartBounds, contentBounds, out fittedBounds, out ratio);
            
            // zoom is set to RenderOrder () / ratio for this page only and restored below, and
            // each change is followed by RefreshGraphics. Example: 100 / 1.5 truncates to 66.
            int scaledZoom = (int) (context.RenderOrder () / ratio);
            // The restore below compares against this saved value, so zoom is put back and
            // graphics refreshed only when it was changed.
            int savedZoom  = zoom;
            if (scaledZoom != savedZoom)
            {
                zoom = scaledZoom;
                GetIterator ().RefreshGraphics ();
            }
            
            // The fitted rectangle's origin already includes the content area's origin plus the
            // centering gap, so it becomes the translation used around both draws.
            set_CenterOffsetX (fittedBounds.GetX ());
            set_CenterOffsetY (fittedBounds.GetY ());

            layout.SetSize (fittedBounds.GetWidth (), fittedBounds.GetHeight ());

            if (HasCenterOffset ())
            {
                context.SetScale (get_CenterOffsetX (), get_CenterOffsetY (), false);
            }

            // The element itself is drawn first, then the chart layout, both inside the
            // translation.
            Render (context);
            layout.Render (context);

            if (HasCenterOffset ())
            {
                context.SetScale (- get_CenterOffsetX (), - get_CenterOffsetY (), false);
            }

            if (savedZoom != zoom)
            {
                zoom = savedZoom;
                GetIterator ().RefreshGraphics ();
            }

            // Always false: a chart never continues onto another page.
            return false;
        }

        /// <summary>
        /// Nothing to reset, since there is only one page.
        /// </summary>
        protected override void StartPagination ()
        {
        }

        [System.Runtime.CompilerServices.SpecialName]
        private IChart GetChart ()
        {
            return chart;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private ChartAdapter GetChartAdapter ()
        {
            return (ChartAdapter) GetChart ();
        }

        /// <summary>
        /// Scales the source to fit inside the target and centers it on both axes. Example: source
        /// 1200 × 600 into a target 800 × 800 gives ratio 1.5 and size 800 × 400, placed at the
        /// target's X and 200 below its Y, then rounded to integers.
        /// </summary>
        private void FitToBounds (
            IntRectangle source, 
            IntRectangle target,
            out IntRectangle fitted, 
            out float ratio
            )
        {
            float sourceWidth  = source.GetWidth ();
            float sourceHeight = source.GetHeight ();
            float targetWidth  = target.GetWidth ();
            float targetHeight = target.GetHeight ();

            FloatPoint2 size;
            
            ComputeFit (
                sourceWidth, 
                sourceHeight,
                targetWidth, 
                targetHeight, 
                out size,
                out ratio
                );

            float fittedWidth  = size.X ();
            float fittedHeight = size.Y ();

            // The fitted size never exceeds the target on either axis, so the absolute value is
            // simply the leftover space, and half of it centers the result.
            float x = target.GetX () + Math.Abs (fittedWidth - targetWidth) / 2;
            float y = target.GetY () + Math.Abs (fittedHeight - targetHeight) / 2;

            FloatRectangle bounds = new FloatRectangle (
                x, 
                y,
                fittedWidth, 
                fittedHeight
                );

            fitted = IntRectangle.Round (bounds);
        }

        private void ComputeFit (
            float sourceWidth, 
            float sourceHeight, 
            float targetWidth,
            float targetHeight,
            out FloatPoint2 size, 
            out float ratio
            )
        {
            // The larger of the two ratios makes the limiting dimension fill the target exactly; a
            // ratio above 1 shrinks and below 1 enlarges. A zero target dimension makes the ratio
            // infinite and the size zero under float division.
            ratio = Math.Max (sourceWidth / targetWidth, sourceHeight / targetHeight);
            size  = new FloatPoint2 (sourceWidth / ratio, sourceHeight / ratio);
        }

        [System.Runtime.CompilerServices.SpecialName]
        IChart IChartHost.Chart ()
        {
            return GetChart ();
        }

        [System.Runtime.CompilerServices.SpecialName]
        ChartAdapter.SelectionState IChartHost.ChartInfo ()
        {
            // No selection state is supplied while printing.
            return null;
        }
    }

    /// <summary>
    /// Prints a cell range across pages, with optional title rows and columns repeated on each page
    /// and optional headings. The page is split into up to four panes, title corner, title rows,
    /// title columns and body, each drawn by its own renderer, and the IGridView members answer for
    /// whichever pane is active.
    /// </summary>
    internal class SheetPrintLayout : PrintArea, IGridView
    {
        /// <summary>
        /// GetActiveRenderer indexes this list by the pane's integer value, so every PrintPane
        /// value used must fall in 0 to 3.
        /// </summary>
        private readonly List<SheetRenderer> renderers;
        private readonly SheetModel sheetModel;
        /// <summary>
        /// Rows run Top to Bottom and columns FirstColumn to LastColumn; LastColumn can grow during
        /// layout when fromOrigin is set.
        /// </summary>
        private CellRange printRange;
        private IntRectangle titleCornerBounds;
        private IntRectangle titleRowsBounds;
        private IntRectangle titleColumnsBounds;
        private IntRectangle bodyBounds;
        /// <summary>
        /// Set by SelectPane; every pane-dependent IGridView answer reads it.
        /// </summary>
        private PrintPane activePane;
        private bool fromOrigin;
        /// <summary>
        /// A count of zero means there are no titles on that axis, and the start then stays 0.
        /// </summary>
        private int titleRowStart;
        private int titleRowCount;
        private int titleColumnStart;
        private int titleColumnCount;
        /// <summary>
        /// Top-left cell of the page being measured or printed; pagination and the scroll answers
        /// both read these.
        /// </summary>
        private int currentRow;
        private int currentColumn;
        /// <summary>
        /// Full heading sizes; the page variants below are zeroed when the title panes already draw
        /// the headings.
        /// </summary>
        private int rowHeadingWidth;
        private int columnHeadingHeight;
        private int pageRowHeadingWidth;
        private int pageColumnHeadingHeight;

        /// <summary>
        /// Entire-column ranges take their last row from the sheet's visible range, and entire-row
        /// ranges take their last column from it. Example: columns A:C with a visible range
        /// starting at row 5 with 45 rows give last row 49. The visible range is fetched at most
        /// once.
        /// </summary>
        internal SheetPrintLayout (
            IRange range, 
            IRangeIterator iterator,
            bool fromOrigin
            ) : base (
                range.Worksheet, 
                range.Worksheet.WindowInfo, 
                range.Worksheet.PageSetup, 
                iterator
                )
        {
            IWorksheet sheet = range.Worksheet;
            
            int lastRow    = range.Row + range.RowCount - 1;
            int lastColumn = range.Column + range.ColumnCount - 1;
            IRange visibleRange = null;

            if (range.IsEntireColumns)
            {
                visibleRange = ((Worksheet2) sheet).GetVisibleRange ();
                lastRow      = visibleRange.Row + visibleRange.RowCount - 1;
            }

            if (range.IsEntireRows)
            {
                if (visibleRange == null)
                {
                    visibleRange = ((Worksheet2) sheet).GetVisibleRange ();
                }
                lastColumn = visibleRange.Column + visibleRange.ColumnCount - 1;
            }

            // One renderer per pane, in PrintPane order.
            renderers = new List<SheetRenderer> (4);
            
            for (int i = 0; i < 4; i++)
            {
                renderers.Add (new SheetRenderer (this));
            }
            
            sheetModel = new SheetModel ();
            sheetModel.SetModeB ();

            printRange = new CellRange (
                range.Row,
                range.Column,
                lastRow,
                lastColumn
                );

            this.fromOrigin = fromOrigin;
            // Printing from the origin forces the range to start at row 0 and column 0.
            if (fromOrigin)
            {
                printRange.Top(0);
                printRange.FirstColumn(0);
            }

            // Print titles come from the sheet's Print_Titles name. Each area must be entire
            // columns, setting the title columns, or entire rows, setting the title rows, each at
            // most once. An area covering the whole sheet, a second area of one kind, or an area
            // of neither kind stops the loop and throws. Example: areas $A:$A and $1:$2 give title
            // columns 0 for 1 and title rows 0 for 2.
            IName printTitles = sheet.Names ["Print_Titles"];
            
            if (printTitles != null)
            {
                range = printTitles.RefersToRange;
                if (range != null)
                {
                    int index;
                    IRange area = null;
                    for (index = 0; index < range.AreaCount; index++)
                    {
                        area = range.GetArea (index);
                        if (area.IsEntireColumns && titleColumnCount == 0)
                        {
                            if (area.IsEntireRows)
                            {
                                break;
                            }
                            titleColumnStart = area.Column;
                            titleColumnCount = area.ColumnCount;
                        }
                        else
                        {
                            if (!area.IsEntireRows || titleRowCount != 0)
                            {
                                break;
                            }
                            titleRowStart = area.Row;
                            titleRowCount = area.RowCount;
                        }
                    }
                    // The index falls short of the area count only when the loop broke on an area
                    // it cannot use.
                    if (index < range.AreaCount)
                    {
                        throw new InvalidOperationException (
                            string.Format (
                                "Invalid print title: {0}.", 
                                area.Address
                                )
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Lays out every page to count them. With fit to pages on, the whole pass repeats at
        /// different zooms in a binary search between 10 and 100 until the page counts fit at the
        /// largest zoom that allows it.
        /// </summary>
        protected override void LayoutPages (
            RenderContext context
            )
        {
            ViewMetrics metrics = context.Metrics ();

            IPageSetup setup = get_PageSetup ();

            int maxZoom = 100;
            int minZoom = 10;

            while (true)
            {
                // Each pass restarts from the top-left and recomputes the margins, since the zoom
                // may have changed.
                StartPagination ();

                ComputeLayout (context);
                bodyBounds = contentBounds;

                bool printHeadings = setup.PrintHeadings;

                // The row heading width is sized for the digits of the largest row number printed;
                // the column heading height comes from metrics.PixelWidth.
                rowHeadingWidth = printHeadings                            ? 
                    metrics.GetDigitWidth (GetLastHeadingRow ())           :
                    0
                    ;
                pageRowHeadingWidth = rowHeadingWidth;
                columnHeadingHeight = printHeadings                        ? 
                    metrics.PixelWidth ()                                  : 
                    0
                    ;
                pageColumnHeadingHeight = columnHeadingHeight;

                // All four pane rectangles start as the whole content area and are cut down below.
                titleCornerBounds = titleColumnsBounds = titleRowsBounds = bodyBounds;
                
                if (titleRowCount != 0)
                {
                    // There are title rows:
                    if (titleColumnCount != 0)
                    {
                        // LayoutPane must run first, because the corner size is read back from the
                        // active layout's GetWidth and GetHeight plus the headings.
                        LayoutPane (context, PrintPane.TitleCorner, bodyBounds, rowHeadingWidth, columnHeadingHeight);
                        // Both title rows and title columns were found.
                        int cornerWidth     = GetActiveLayout ().GetWidth () + rowHeadingWidth;
                        int cornerHeight    = GetActiveLayout ().GetHeight () + columnHeadingHeight;
                        // Example: content 4000 × 6000, a corner layout of 300 × 200 and headings
                        // 80 and 40 give a corner of 380 × 240 and leave 3620 × 5760 for the body,
                        // which starts one past the corner's right and bottom edges.
                        int remainingWidth  = bodyBounds.GetWidth () - cornerWidth;
                        int remainingHeight = bodyBounds.GetHeight () - cornerHeight;
                        
                        titleColumnsBounds.SetWidth (cornerWidth);
                        titleCornerBounds.SetWidth (cornerWidth);
                        titleRowsBounds.SetHeight (cornerHeight);
                        titleCornerBounds.SetHeight (cornerHeight);

                        bodyBounds.SetX (titleCornerBounds.GetRight () + 1);
                        titleRowsBounds.SetX (titleCornerBounds.GetRight () + 1);
                        bodyBounds.SetWidth (remainingWidth);
                        titleRowsBounds.SetWidth (remainingWidth);

                        bodyBounds.SetY (titleCornerBounds.GetBottom () + 1);
                        titleColumnsBounds.SetY (titleCornerBounds.GetBottom () + 1);
                        bodyBounds.SetHeight (remainingHeight);
                        titleColumnsBounds.SetHeight (remainingHeight);

                        // The title panes draw the headings here, so body pages get none of their
                        // own.
                        pageColumnHeadingHeight = 0;
                        pageRowHeadingWidth = 0;
                    }
                    else
                    {
                        // Title rows span the full width above the body; their band holds the
                        // laid-out title rows plus the column headings, which is why body pages
                        // drop the column heading.
                        LayoutPane (context, PrintPane.TitleRows, bodyBounds, rowHeadingWidth, columnHeadingHeight);
                        // Only title rows found.
                        titleRowsBounds.SetHeight (GetActiveLayout ().GetHeight () + columnHeadingHeight);

                        bodyBounds.SetY (titleRowsBounds.GetBottom () + 1);
                        bodyBounds.SetHeight (bodyBounds.GetHeight () - titleRowsBounds.GetHeight ());

                        pageColumnHeadingHeight = 0;
                    }
                }
                else if (titleColumnCount != 0)
                {
                    // Only title columns found.
                    LayoutPane (context, PrintPane.TitleColumns, bodyBounds, rowHeadingWidth, columnHeadingHeight);

                    // Title columns run down the left of the body; their width includes the row
                    // headings, so body pages drop the row heading.
                    titleColumnsBounds.SetWidth (GetActiveLayout ().GetWidth () + rowHeadingWidth);

                    bodyBounds.SetX (titleColumnsBounds.GetRight () + 1);
                    bodyBounds.SetWidth (bodyBounds.GetWidth () - titleColumnsBounds.GetWidth ());

                    pageRowHeadingWidth = 0;
                }

                if (bodyBounds.GetWidth () <= 0 || bodyBounds.GetHeight () <= 0)
                {
                    // Reached when margins, headings and titles leave no positive width or height
                    // for the body.
                    throw new Exception("Page margins or titles are too large for paper.");
                }

                // Counts pages by walking down the first column strip, counting pagesTall, then
                // across the top band, counting pagesWide; the total is their product.
                int pagesTall = 1;
                int pagesWide = 1;
                bool growColumns = this.fromOrigin;
                bool columnsStarted = false;
                while (!IsIterationDone ())
                {
                    IntRectangle paneBounds = bodyBounds;
                    int headingWidth = pageRowHeadingWidth;
                    int headingHeight = pageColumnHeadingHeight;

                    // Pages that start above the title rows do not repeat them; the pane is
                    // extended up over the title band and uses the full heading height. With no
                    // title rows the start is 0, so this never applies.
                    if (currentRow < titleRowStart)
                    {
                        headingHeight = columnHeadingHeight;
                        paneBounds.SetY (titleRowsBounds.GetY ());
                        paneBounds.SetHeight (paneBounds.GetHeight () + titleRowsBounds.GetHeight ());
                    }

                    if (currentColumn < titleColumnStart)
                    {
                        headingWidth = rowHeadingWidth;
                        paneBounds.SetX (titleColumnsBounds.GetX ());
                        paneBounds.SetWidth (paneBounds.GetWidth () + titleColumnsBounds.GetWidth ());
                    }

                    // With fromOrigin, the print range's last column is extended one column at a
                    // time while the body renderer reports IsItemVisible for the pane at the
                    // current last column; each extension restarts from the top row and resets
                    // pagesTall.
                    if (growColumns && printRange.LastColumn() < SpreadsheetLimits.MaxColumnIndex)
                    {
                        currentColumn = printRange.LastColumn();

                        SelectPane (PrintPane.Body, paneBounds, headingWidth, headingHeight);

                        if (GetActiveRenderer ().IsItemVisible (context))
                        {
                            currentRow = printRange.Top();
                            printRange.LastColumn(currentColumn + 1);
                            pagesTall = 1;
                            continue;
                        }
                    }
                    else
                    {
                        LayoutPane (context, PrintPane.Body, paneBounds, headingWidth, headingHeight);
                    }

                    // currentRow advances to GetNextRow of the pane just laid out. Once that passes
                    // printRange.Bottom(), the row strip is finished.
                    currentRow = GetActiveLayout ().GetNextRow ();

                    // Once the first strip is finished, the next pass resets to the first column
                    // without counting a page wide. Every later pass moves one column strip right,
                    // adding to pagesWide, until the next column passes the last.
                    if (currentRow > printRange.Bottom() || columnsStarted)
                    {
                        growColumns = false;
                        bool wasStarted = columnsStarted;
                        if (!columnsStarted)
                        {
                            currentColumn = printRange.FirstColumn();
                            columnsStarted = true;
                        }
                        else
                        {
                            currentColumn = GetActiveLayout ().GetNextColumn ();
                        }
                        currentRow = printRange.Top();
                        // Done if we've passed the last column.
                        if (currentColumn > printRange.LastColumn())
                        {
                            break;
                        }
                        if (wasStarted)
                        {
                            pagesWide++;
                        }
                        continue;
                    }
                    pagesTall++;
                }

                // Adjust zoom to fit.
                if (setup.FitToPages)
                {
                    // A limit of zero or less places no bound on that axis. Pages that fit raise
                    // the lower bound to the current zoom; otherwise the upper bound drops to one
                    // below it, never under the lower bound.
                    if ((pagesTall <= setup.FitToPagesTall 
                        || setup.FitToPagesTall <= 0) 
                        && (pagesWide <= setup.FitToPagesWide 
                        || setup.FitToPagesWide <= 0))
                    {
                        minZoom = zoom;
                    }
                    else
                    {
                        maxZoom = Math.Max (zoom - 1, minZoom);
                    }

                    if (minZoom != zoom || maxZoom != zoom)
                    {
                        // Addition binds tighter than the shift, so this takes the midpoint, or
                        // the upper bound when the two are adjacent. Example: zoom 100 too large
                        // sets the bounds to 10 and 99 and tries 54; if that fits, 76 follows, and
                        // so on. The search ends when both bounds equal the zoom.
                        zoom = minZoom + 1 == maxZoom ? maxZoom : minZoom + maxZoom >> 1;
                        GetIterator ().RefreshGraphics ();
                        continue;
                    }
                }

                // The count reflects the final zoom, since a pass at a trial zoom loops back
                // before reaching here.
                pageCount = pagesWide * pagesTall;

                break;
            }
        }

        protected override bool RenderPage (
            RenderContext context
            )
        {
            // Draws the page at the current row and column, then advances to the next page in the
            // setup's order and returns false once the range is exhausted.
            bool morePages = true;

            IPageSetup setup = get_PageSetup ();

            context.Metrics ();

            // Local copies let a page that starts above the titles widen its body without changing
            // the stored layout.
            IntRectangle rowTitles    = titleRowsBounds;
            IntRectangle columnTitles = titleColumnsBounds;
            IntRectangle body         = bodyBounds;

            int headingWidth = pageRowHeadingWidth;
            int headingHeight = pageColumnHeadingHeight;
            int rowTitleCount = titleRowCount;
            int columnTitleCount = titleColumnCount;

            // A page whose first row lies above the title rows extends the body and title-column
            // rectangles up over the title band and paints no title rows.
            if (currentRow < titleRowStart)
            {
                headingHeight = columnHeadingHeight;
                body.SetY (rowTitles.GetY ());
                columnTitles.SetY (rowTitles.GetY ());
                body.SetHeight (body.GetHeight () + rowTitles.GetHeight ());
                columnTitles.SetHeight (body.GetHeight ());
                rowTitleCount = 0;
            }

            // Likewise, a page whose first column lies before the title columns extends the body
            // and title-row rectangles left over the title band and paints no title columns.
            if (currentColumn < titleColumnStart)
            {
                headingWidth = rowHeadingWidth;
                body.SetX (titleColumnsBounds.GetX ());
                rowTitles.SetX (titleColumnsBounds.GetX ());
                body.SetWidth (body.GetWidth () + titleColumnsBounds.GetWidth ());
                rowTitles.SetWidth (body.GetWidth ());
                columnTitleCount = 0;
            }

            // The offsets are cleared for every page so centering from an earlier page never
            // carries over.
            set_CenterOffsetY (0);
            set_CenterOffsetX (0);
            
            if (setup.CenterHorizontally || setup.CenterVertically)
            {
                // The body is laid out before painting only to measure it for centering.
                LayoutPane (context, PrintPane.Body, body, headingWidth, headingHeight);
                if (setup.CenterHorizontally)
                {
                    // The offset is half the space left in bodyBounds beside the laid-out cells
                    // and headings, never negative. Example: width 900, GetWidth 700 and heading
                    // 40 give (900 − 740) / 2 = 80.
                    set_CenterOffsetX (Math.Max ((bodyBounds.GetWidth () - (GetActiveLayout ().GetWidth () + headingWidth)) / 2, 0));
                }
                if (setup.CenterVertically)
                {
                    // Same rule vertically: half the unused height beside the laid-out rows and
                    // heading, never below zero.
                    set_CenterOffsetY (Math.Max((bodyBounds.GetHeight () - (GetActiveLayout ().GetHeight () + headingHeight)) / 2, 0));
                }
            }

            if (HasCenterOffset ())
            {
                context.SetScale (get_CenterOffsetX (), get_CenterOffsetY (), false);
            }

            // The element is drawn before any pane, inside the centering translation.
            Render (context);

            // With both kinds of titles, the corner gets both headings, the title rows only the
            // column heading and the title columns only the row heading, matching the zeroed body
            // headings from layout.
            if (rowTitleCount != 0)
            {
                if (columnTitleCount != 0)
                {
                    PaintPane (context, PrintPane.TitleCorner, titleCornerBounds, rowHeadingWidth, columnHeadingHeight);
                    PaintPane (context, PrintPane.TitleRows, titleRowsBounds, 0, columnHeadingHeight);
                    PaintPane (context, PrintPane.TitleColumns, titleColumnsBounds, rowHeadingWidth, 0);
                }
                else
                {
                    PaintPane (context, PrintPane.TitleRows, rowTitles, rowHeadingWidth, columnHeadingHeight);
                }
            }
            else if (columnTitleCount != 0)
            {
                PaintPane (context, PrintPane.TitleColumns, columnTitles, rowHeadingWidth, columnHeadingHeight);
            }
            
            // The body uses this page's heading sizes, which are the full sizes on pages that
            // start before the titles.
            PaintPane (context, PrintPane.Body, body, headingWidth, headingHeight);

            if (setup.PrintGridlines || setup.PrintHeadings)
            {
                // The frame is drawn after the body pane, so GetRight and GetBottom come from the
                // body layout. It spans from the title corner's origin to those values.
                LineStyle2 line = context.CreateLineWithWidth (Colors.Black, context.ThinWidth ());
                context.StrokeIntRect (
                    line, 
                    (int) (titleCornerBounds.GetX () + 0.5f), 
                    (int) (titleCornerBounds.GetY () + 0.5f), 
                    GetActiveLayout ().GetRight () - titleCornerBounds.GetX (), 
                    GetActiveLayout ().GetBottom () - titleCornerBounds.GetY ()
                    );
            }

            // The translation is removed before advancing so the next page starts from an
            // unshifted context.
            if (HasCenterOffset ())
            {
                context.SetScale (- get_CenterOffsetX (), - get_CenterOffsetY (), false);
            }

            // Move on to the next page.
            if (setup.Order == SpreadsheetGear.Order.DownThenOver)
            {
                // GetNextRow and GetNextColumn must come from the body layout, which is active because
                // the body was painted last. This order moves down first and wraps to the next
                // column strip at the bottom. The other order moves across and wraps to the next
                // row band at the right edge.
                currentRow = GetActiveLayout ().GetNextRow ();
                // Example: a body ending at the last row wraps to the top row and takes the next
                // column from the same layout; if that passes the last column, no page remains.
                if (currentRow > printRange.Bottom()) 
                {
                    currentRow = printRange.Top();
                    currentColumn = GetActiveLayout ().GetNextColumn ();
                    if (currentColumn > printRange.LastColumn())
                    {
                        morePages = false;
                    }
                }
            }
            else
            {
                currentColumn = GetActiveLayout ().GetNextColumn ();
                if (currentColumn > printRange.LastColumn())
                {
                    // Across order wraps back to the first column and moves to the next row band
                    // of this page's body layout.
                    currentColumn = printRange.FirstColumn();
                    currentRow = GetActiveLayout ().GetNextRow ();
                    if (currentRow > printRange.Bottom())
                    {
                        morePages = false;
                    }
                }
            }

            // After the last page the position sits past the range, so StartPagination must run
            // again before another print.
            return morePages;
        }

        /// <summary>
        /// Called at the start of every layout pass and by Begin.
        /// </summary>
        protected override void StartPagination ()
        {
            currentRow = printRange.Top();
            currentColumn = printRange.FirstColumn();
        }

        [System.Runtime.CompilerServices.SpecialName]
        private SheetRenderer GetActiveRenderer ()
        {
            return renderers [(int) activePane];
        }

        /// <summary>
        /// The larger of the print range's bottom row and the last title row, so the heading width
        /// fits every row number printed. Example: bottom 99 and title rows 0 to 1 give 99.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private int GetLastHeadingRow ()
        {
            return Math.Max (printRange.Bottom(), titleRowStart + titleRowCount - 1);
        }

        /// <summary>
        /// Returns the cell model of whichever pane was selected last, so its sizes and next row or
        /// column refer to that pane's latest update.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private GridLayout GetActiveLayout ()
        {
            return GetActiveRenderer ().GetCellModel ();
        }

        /// <summary>
        /// Selects a pane and gives its renderer the bounds, heading sizes and full flags; it does
        /// not lay out, so the layout's figures stay as they were until Update runs.
        /// </summary>
        private void SelectPane (
            PrintPane pane, 
            IntRectangle bounds, 
            int headingWidth, 
            int headingHeight
            )
        {
            activePane = pane;
            // activePane is set first because the grid view answers that the renderer reads depend
            // on it.
            GetActiveRenderer ().UpdateBounds (bounds, headingWidth, headingHeight, 0, 0);
            GetActiveRenderer ().GetOptions ().ApplyFlags (
                BorderFlags.All,
                ViewFlags.Full,
                BorderFlag.All
                );
            sheetModel.SetModeB ();
        }

        /// <summary>
        /// After this returns, GetActiveLayout reflects the pane at the current position and
        /// bounds.
        /// </summary>
        private void LayoutPane (
            RenderContext context, 
            PrintPane pane, 
            IntRectangle bounds, 
            int headingWidth, 
            int headingHeight
            )
        {
            SelectPane (pane, bounds, headingWidth, headingHeight);
            
            GetActiveLayout ().Update (context.Metrics ());
        }

        /// <summary>
        /// Paints the pane at the current position using the renderer's own paint step.
        /// </summary>
        private void PaintPane (
            RenderContext context, 
            PrintPane pane, 
            IntRectangle bounds, 
            int headingWidth, 
            int headingHeight
            )
        {
            SelectPane (pane, bounds, headingWidth, headingHeight);

            GetActiveRenderer ().PaintItem (context);
        }

        ViewMetrics IGridView.BeginGraphics ()
        {
            // Metrics come from the iterator's graphics context; EndGraphics has nothing to
            // release.
            return GetIteratorContext ().Metrics ();
        }

        void IGridView.EndGraphics ()
        {
        }

        [System.Runtime.CompilerServices.SpecialName]
        bool IGridView.ShowFormulas ()
        {
            // Printed cells show values, never formulas.
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        bool IGridView.ShowZeros ()
        {
            // Zero display follows the sheet's window setting.
            return get_Sheet ().WindowInfo.DisplayZeros;
        }

        /// <summary>
        /// First column for the active pane. Title panes start at the title columns. The body
        /// starts at the current column when it lies before the titles, otherwise just past them.
        /// Example: title columns 0 to 1 with the current column 0 give 2.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetScrollColumn ()
        {
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleColumns:
                return titleColumnStart;
            case PrintPane.TitleRows:
            default:
                return currentColumn < titleColumnStart ? currentColumn : Math.Max (currentColumn, titleColumnStart + titleColumnCount);
            }
        }

        /// <summary>
        /// Ignored; the scroll position comes only from pagination.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void IGridView.SetScrollColumn (
            int value
            )
        {
        }

        /// <summary>
        /// Same rule for rows: title panes start at the title rows, and the body starts at the
        /// current row or just past the title rows.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetScrollRow ()
        {
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleRows:
                return titleRowStart;
            case PrintPane.TitleColumns:
            case PrintPane.Body:
            default:
                return currentRow < titleRowStart ? currentRow : Math.Max (currentRow, titleRowStart + titleRowCount);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        void IGridView.SetScrollRow (
            int value
            )
        {
        }

        [System.Runtime.CompilerServices.SpecialName]
        bool IGridView.IsRowUnfrozen ()
        {
            // Every row is treated as unfrozen when printing.
            return true;
        }

        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetLastColumn ()
        {
            // Title panes end at their last title column; with no title columns that is one before
            // the start.
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleColumns:
                return titleColumnStart + titleColumnCount - 1;
            case PrintPane.TitleRows:
            default:
                // When fitting to pages wide, the body may run to the last column. Otherwise it
                // ends one before the column FindBreakAfter returns from GetVPageBreaks for
                // currentColumn, and never past the print range.
                return get_PageSetup ().FitToPages && get_PageSetup ().FitToPagesWide != 0 ? 
                    printRange.LastColumn() : 
                    Math.Min (GetSheetInternal ().GetVPageBreaks ().FindBreakAfter (currentColumn, SpreadsheetLimits.ColumnBoundary) - 1, printRange.LastColumn());
            }
        }

        /// <summary>
        /// Title panes end at their last title row; the body's end follows the rule below.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetLastRow ()
        {
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleRows:
                return titleRowStart + titleRowCount - 1;
            case PrintPane.TitleColumns:
            case PrintPane.Body:
            default:
                // When fitting to pages tall, the body may run to the bottom row. Otherwise it
                // ends one before the row FindBreakAfter returns from GetHPageBreaks, and never past
                // the print range.
                return get_PageSetup ().FitToPages && get_PageSetup ().FitToPagesTall != 0 ? 
                    printRange.Bottom() : 
                    Math.Min (GetSheetInternal ().GetHPageBreaks ().FindBreakAfter (currentRow, SpreadsheetLimits.RowBoundary) - 1, printRange.Bottom());
            }
        }

        /// <summary>
        /// Title panes begin at the first title column; other panes begin at the print range's
        /// first column.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetFirstColumn ()
        {
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleColumns:
                return titleColumnStart;
            case PrintPane.TitleRows:
            default:
                return printRange.FirstColumn();
            }
        }

        /// <summary>
        /// Title panes begin at the first title row; other panes begin at the print range's top
        /// row.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetFirstRow ()
        {
            switch (activePane)
            {
            case PrintPane.TitleCorner:
            case PrintPane.TitleRows:
                return titleRowStart;
            case PrintPane.TitleColumns:
            case PrintPane.Body:
            default:
                return printRange.Top();
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        bool IGridView.ShowsComments ()
        {
            // Cell comments are never printed by this view.
            return false;
        }

        [System.Runtime.CompilerServices.SpecialName]
        SheetModel IGridView.GetSheetModel ()
        {
            return sheetModel;
        }

        [System.Runtime.CompilerServices.SpecialName]
        ShapeLayout IGridView.GetLayout ()
        {
            // No shape layout or layout info is supplied, and the create members below return
            // none, so no shapes are built for print.
            return null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        ShapeLayoutInfo IGridView.GetShapeLayoutInfo ()
        {
            return null;
        }

        [System.Runtime.CompilerServices.SpecialName]
        IWorksheet IGridView.GetWorksheet ()
        {
            return get_Sheet ();
        }

        [System.Runtime.CompilerServices.SpecialName]
        IWorksheetWindowInfo IGridView.GetWindowInfo ()
        {
            return GetWindowInfo ();
        }

        [System.Runtime.CompilerServices.SpecialName]
        int IGridView.GetZoom ()
        {
            // Returns the shared zoom, so after RefreshGraphics the grid picks up each trial zoom
            // from the fit-to-pages search.
            return zoom;
        }

        LockableControlShape IGridView.CreateCustomShape (
            ShapeBase.ShapeContainer container, 
            IShape shape
            )
        {
            return null;
        }

        LockableControlShape IGridView.CreateFormControl (
            ShapeBase.ShapeContainer container, 
            IShape shape
            )
        {
            return null;
        }

        bool IGridView.IsShapeAllowed (
            IShape shape
            )
        {
            // Every shape is refused for print.
            return false;
        }

        void IGridView.GetGridlineColor (
            out Color color, 
            out int colorIndex, 
            out bool showGridlines
            )
        {
            // Gridlines use the system window text color with no palette index, and appear only
            // when the page setup prints gridlines.
            color         = SystemColors.WindowText;
            colorIndex    = - 1;
            showGridlines = get_PageSetup ().PrintGridlines;
        }
    }
}
