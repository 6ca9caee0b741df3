/*
 * Moves a worksheet's page setup between its in-memory fields and two stored forms: binary records
 * read through BiffRecordWriter, and XML elements read through ElementReader callbacks and written
 * through ElementWriter2. Header and footer text is kept as three-entry arrays indexed left,
 * center and right. WriteSections joins them into one string with &L, &C and &R codes, and
 * ParseSections splits such a string back. XML reading hands each attribute or child to a small
 * reader object that holds the ElementReader and the target PageSetup2; LoadAttributes restores
 * defaults and clears Flag4 before any attribute is applied. The CellArea part resolves
 * sub-ranges, hyperlinks, counts and navigation against the worksheet, and treats a null area
 * array as a single area held in its range field.
 */
using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
    internal sealed partial class PageSetup2 : SpreadsheetGear.IPageSetup
    {
        // Methods
        internal void CopyFrom(PageSetup2 source)
        {
            // Copies the settings one field at a time from source. The header and footer arrays
            // get fresh arrays of the source's length, so later edits to one page setup's sections
            // do not show in the other. PrinterData is assigned by reference, so both instances
            // share the same byte array.
            this.Zoom2 = source.Zoom2;
            this.HeaderMargin2 = source.HeaderMargin2;
            this.CenterHorizontally2 = source.CenterHorizontally2;
            this.CenterVertically2 = source.CenterVertically2;
            this.ImageQuality = source.ImageQuality;
            this.Copies = source.Copies;
            this.GridLinesSet = source.GridLinesSet;
            this.FirstPageNumber2 = source.FirstPageNumber2;
            this.Draft2 = source.Draft2;
            this.FitToHeight = source.FitToHeight;
            this.FitToWidth = source.FitToWidth;
            this.FooterTexts = new string[source.FooterTexts.Length];
            int index = 0;
            while (index < this.FooterTexts.Length)
            {
                this.FooterTexts[index] = source.FooterTexts[index];
                index = index + 1;
            }
            this.FooterMargin = source.FooterMargin;
            this.HeaderTexts = new string[source.HeaderTexts.Length];
            int headerIndex = 0;
            while (headerIndex < this.HeaderTexts.Length)
            {
                this.HeaderTexts[headerIndex] = source.HeaderTexts[headerIndex];
                headerIndex = headerIndex + 1;
            }
            this.TopMargin2 = source.TopMargin2;
            this.LeftMargin2 = source.LeftMargin2;
            this.PaperKind = source.PaperKind;
            this.PrinterData = source.PrinterData;
            this.PrintGridLines = source.PrintGridLines;
            this.PrintHeadings2 = source.PrintHeadings2;
            this.HorizontalDpi = source.HorizontalDpi;
            this.VerticalDpi = source.VerticalDpi;
            this.RightMargin2 = source.RightMargin2;
            this.PrintAreaMargin = source.PrintAreaMargin;
            this.Scale = source.Scale;
        }

        internal void WriteFooter(ref CharBuffer text)
        {
            // Fills text with the footer sections in &L/&C/&R form; see WriteSections.
            this.WriteSections(ref text, this.FooterTexts);
        }

        internal void WriteHeader(ref CharBuffer text)
        {
            this.WriteSections(ref text, this.HeaderTexts);
        }

        internal void WriteSections(ref CharBuffer text, string[] A_1)
        {
            // The buffer is cleared first, so its earlier contents are replaced rather than
            // appended to. Entry i is tagged with the first char of SectionCodes[i], so A_1 may
            // have at most three entries. Each entry must be non-null because WriteSection reads
            // its Length. Example: {"", "Title", "p1"} becomes "&CTitle&Rp1", and the empty left
            // section leaves no code.
            text.SetLength(0);
            int index = 0;
            while (index < A_1.Length)
            {
                WriteSection(ref text, A_1[index], SectionCodes[index][0]);
                index = index + 1;
            }
        }

        internal void ReadImageQuality(BiffRecordWriter reader)
        {
            // Image quality is a single unsigned 16-bit value read from the record.
            this.ImageQuality = reader.ReadUInt16();
        }

        internal void ReadHeader(BiffRecordWriter reader)
        {
            // An empty record leaves the current sections unchanged. Otherwise the text is read
            // into the reader's shared textBuffer and split by ParseHeader, which fills
            // FooterTexts.
            if (reader.AvailableBytes() != 0)
            {
                reader.ReadRangeOperand(ref reader.textBuffer);
                this.ParseHeader(ref reader.textBuffer);
            }
        }

        internal void ReadFooter(BiffRecordWriter reader)
        {
            // Works like ReadHeader, but the text goes through ParseFooter, which fills
            // HeaderTexts.
            if (reader.AvailableBytes() != 0)
            {
                reader.ReadRangeOperand(ref reader.textBuffer);
                this.ParseFooter(ref reader.textBuffer);
            }
        }

        internal void ReadPrinterData(BiffRecordWriter reader)
        {
            // Takes all bytes left in the record as the new printer data and replaces any earlier
            // block. AppendPrinterData then adds later continuation bytes to it.
            byte[] buffer = new byte[reader.AvailableBytes()];
            reader.ReadBytes(buffer, 0, buffer.Length);
            this.PrinterData = buffer;
        }

        internal void AppendPrinterData(BiffRecordWriter A_0)
        {
            // Builds a larger array that holds the stored bytes followed by the record's remaining
            // bytes. For example, 10 stored bytes plus 5 available give a 15-byte array with the
            // new data at offsets 10 to 14. PrinterData must already be non-null because its
            // Length is read.
            byte[] destinationArray = new byte[this.PrinterData.Length + A_0.AvailableBytes()];
            ArrayUtil.CopyBytes(this.PrinterData, destinationArray, this.PrinterData.Length);
            A_0.ReadBytes(destinationArray, this.PrinterData.Length, A_0.AvailableBytes());
            this.PrinterData = destinationArray;
        }

        internal void ReadPageSetup(BiffRecordWriter reader)
        {
            // Fields are read in a fixed record order: paper size, scale, first page number, fit
            // width, fit height, zoom, both DPI values, two margins and copies. Reordering these
            // lines would assign every later value to the wrong field.
            this.PaperKind = (SpreadsheetGear.PaperSize)reader.ReadUInt16();
            this.Scale = reader.ReadUInt16();
            this.FirstPageNumber2 = reader.ReadUInt16();
            this.FitToWidth = reader.ReadUInt16();
            this.FitToHeight = reader.ReadUInt16();
            this.Zoom2 = reader.ReadUInt16();
            this.HorizontalDpi = reader.ReadUInt16();
            this.VerticalDpi = reader.ReadUInt16();
            // The margins are passed by ref, so ReadDoubleIfValid writes into the fields directly.
            reader.ReadDoubleIfValid(ref this.TopMargin2);
            reader.ReadDoubleIfValid(ref this.BottomMargin2);
            this.Copies = reader.ReadUInt16();
        }

        internal void LoadOptions(ElementReader xmlReader)
        {
            // The reader object carries this page setup and the XML reader into the callback.
            // ReadAttributes calls ReadOption for each attribute, and SkipElement then moves past
            // the element.
            Worksheet2.PageSetup2.PageSetupOptionReader reader = new Worksheet2.PageSetup2.PageSetupOptionReader();
            reader.PageSetup = this;
            reader.Reader = xmlReader;
            reader.Reader.ReadAttributes(new ReaderCallback(reader.ReadOption));
            reader.Reader.SkipElement();
        }

        internal void WriteOptions(ElementWriter2 writer)
        {
            // The printOptions element is written only when some option differs from its default:
            // one of the four flags is set, or GridLinesSet is false. GridLinesSet is the only
            // value written through WriteFalseAttribute, which matches its false-triggers test in
            // the condition.
            if (((this.CenterHorizontally2 || this.CenterVertically2) || (this.PrintHeadings2 || this.PrintGridLines)) || !this.GridLinesSet)
            {
                writer.WriteStartElement("printOptions");
                writer.WriteTrueAttribute("horizontalCentered", this.CenterHorizontally2);
                writer.WriteTrueAttribute("verticalCentered", this.CenterVertically2);
                writer.WriteTrueAttribute("headings", this.PrintHeadings2);
                writer.WriteTrueAttribute("gridLines", this.PrintGridLines);
                writer.WriteFalseAttribute("gridLinesSet", this.GridLinesSet);
                writer.CloseElement();
            }
        }

        internal void LoadAttributes(ElementReader xmlReader)
        {
            // ApplyDefaults runs and Flag4 is cleared before the attributes are read. Any
            // attribute missing from the element therefore keeps its default. A usePrinterDefaults
            // attribute may set Flag4 again.
            Worksheet2.PageSetup2.PageSetupAttributeReader reader = new Worksheet2.PageSetup2.PageSetupAttributeReader();
            reader.PageSetup = this;
            reader.Reader = xmlReader;
            this.ApplyDefaults();
            this.SetFlag4(false);
            reader.Reader.ReadAttributes(new ReaderCallback(reader.ReadSetting));
            reader.Reader.SkipElement();
        }

        internal void WritePageSetup(ElementWriter2 writer, string A_1, bool A_2)
        {
            // The element is written only when some attribute would be emitted. When A_2 is true,
            // the fit, page order, comment and error settings neither trigger the element nor get
            // written. Flag4 being clear, black and white, draft, a used first page number or more
            // than one copy trigger it regardless of A_2.
            if ((!A_2 && ((this.FitToWidth != 1) || (this.FitToHeight != 1) || (this.GetOrder() != SpreadsheetGear.Order.DownThenOver) || (this.GetPrintComments() != SpreadsheetGear.PrintLocation.NoComments) || (this.GetPrintErrors() != SpreadsheetGear.PrintErrors.AsDisplayed))) || (!this.GetFlag4() || this.GetBlackAndWhite() || this.GetDraft() || this.HasFirstPageNumber() || (this.Copies > 1)))
            {
                writer.WriteStartElementOptionalNs(A_1, "pageSetup");
                // Paper size and scale are written only while Flag4 is clear. Letter and 100 are
                // left out as defaults, and scale is also left out when A_2 is true.
                if (!this.GetFlag4())
                {
                    if (this.PaperKind != SpreadsheetGear.PaperSize.Letter)
                    {
                        writer.WriteIntAttribute("paperSize", (int)this.PaperKind);
                    }
                    if ((this.Scale != 100) && !A_2)
                    {
                        writer.WriteIntAttribute("scale", this.Scale);
                    }
                }
                // The first page number is written only when it is in use and differs from 1.
                if (this.HasFirstPageNumber() && (this.FirstPageNumber2 != 1))
                {
                    writer.WriteIntAttribute("firstPageNumber", this.FirstPageNumber2);
                }
                if (!A_2)
                {
                    if (this.FitToWidth != 1)
                    {
                        writer.WriteIntAttribute("fitToWidth", this.FitToWidth);
                    }
                    if (this.FitToHeight != 1)
                    {
                        writer.WriteIntAttribute("fitToHeight", this.FitToHeight);
                    }
                    if (this.GetOrder() != SpreadsheetGear.Order.DownThenOver)
                    {
                        writer.WriteStringAttribute("pageOrder", "overThenDown");
                    }
                }
                // With Flag4 set, usePrinterDefaults=false is written in place of orientation.
                // This matches the reader, which sets Flag4 to the negation of that attribute.
                if (this.GetFlag4())
                {
                    if (!A_2)
                    {
                        writer.WriteBoolAttribute("usePrinterDefaults", false);
                    }
                }
                else
                {
                    writer.WriteStringAttribute("orientation", (this.GetOrientation() == SpreadsheetGear.PageOrientation.Portrait) ? "portrait" : "landscape");
                }
                writer.WriteTrueAttribute("blackAndWhite", this.GetBlackAndWhite());
                writer.WriteTrueAttribute("draft", this.GetDraft());
                // InPlace is stored as asDisplayed and SheetEnd as atEnd; NoComments writes
                // nothing.
                if ((this.GetPrintComments() != SpreadsheetGear.PrintLocation.NoComments) && !A_2)
                {
                    writer.WriteStringAttribute("cellComments", (this.GetPrintComments() == SpreadsheetGear.PrintLocation.InPlace) ? "asDisplayed" : "atEnd");
                }
                writer.WriteTrueAttribute("useFirstPageNumber", this.HasFirstPageNumber());
                if (!A_2)
                {
                    // AsDisplayed matches no case, so valueName stays null and no errors attribute
                    // is written. The reader likewise treats "displayed" as no change.
                    string valueName = null;
                    switch (this.GetPrintErrors())
                    {
                        case SpreadsheetGear.PrintErrors.AsBlank:
                            valueName = "blank";
                            break;

                        case SpreadsheetGear.PrintErrors.AsDash:
                            valueName = "dash";
                            break;

                        case SpreadsheetGear.PrintErrors.AsNA:
                            valueName = "NA";
                            break;
                    }
                    if (valueName != null)
                    {
                        writer.WriteStringAttribute("errors", valueName);
                    }
                }
                if (!this.GetFlag4())
                {
                    // A DPI of 0 or 600 is omitted. 600 is the value ApplyDefaults sets, so an
                    // omitted DPI comes back as 600 when loaded through LoadAttributes.
                    if ((this.HorizontalDpi != 0) && (this.HorizontalDpi != 600))
                    {
                        writer.WriteIntAttribute("horizontalDpi", this.HorizontalDpi);
                    }
                    if ((this.VerticalDpi != 0) && (this.VerticalDpi != 600))
                    {
                        writer.WriteIntAttribute("verticalDpi", this.VerticalDpi);
                    }
                    if (this.Copies > 1)
                    {
                        writer.WriteIntAttribute("copies", this.Copies);
                    }
                }
                writer.CloseElement();
            }
        }

        internal void LoadHeaderFooter(ElementReader xmlReader)
        {
            // Attributes of the headerFooter element go to ReadHeaderFooterOption first, then each
            // child element goes to ReadHeaderFooterSection.
            Worksheet2.PageSetup2.HeaderFooterReader reader = new Worksheet2.PageSetup2.HeaderFooterReader();
            reader.PageSetup = this;
            reader.Reader = xmlReader;
            reader.Reader.ReadAttributes(new ReaderCallback(reader.ReadHeaderFooterOption));
            reader.Reader.ReadChildren(new ReaderCallback(reader.ReadHeaderFooterSection));
        }

        internal void WriteHeaderFooter(ElementWriter2 writer, string A_1)
        {
            // The element is written only when at least one header or footer section has text.
            // Only the oddHeader and oddFooter children are produced.
            bool flag = this.HasAnyText(this.HeaderTexts);
            bool flag2 = this.HasAnyText(this.FooterTexts);
            if (flag || flag2)
            {
                writer.WriteStartElementOptionalNs(A_1, "headerFooter");
                if (flag)
                {
                    this.WriteHeaderFooterSection(writer, A_1, "oddHeader", this.HeaderTexts);
                }
                if (flag2)
                {
                    this.WriteHeaderFooterSection(writer, A_1, "oddFooter", this.FooterTexts);
                }
                writer.CloseElement();
            }
        }

        private bool HasAnyText(string[] A_0)
        {
            // Returns true at the first entry that is neither null nor empty. Null and empty
            // entries count as no text, so an all-empty array gives false.
            int index = 0;
            while (index < A_0.Length)
            {
                if ((A_0[index] != null) && (A_0[index].Length != 0))
                {
                    return true;
                }
                index++;
            }
            return false;
        }

        private void WriteHeaderFooterSection(ElementWriter2 writer, string A_1, string A_2, string[] A_3)
        {
            // Writes one child element whose content is each non-empty section prefixed by & and
            // its code letter. For example, {"a", null, "b"} gives &La&Rb. The ampersand and
            // letter are written straight to the underlying writer, and only the section text goes
            // through WriteEscapedText.
            writer.WriteStartElementOptionalNs(A_1, A_2);
            int index = 0;
            while (index < A_3.Length)
            {
                string str = A_3[index];
                if ((str != null) && (str.Length != 0))
                {
                    writer.Writer().WriteString("&");
                    writer.Writer().WriteString(SectionCodes[index]);
                    writer.WriteEscapedText(str);
                }
                index = index + 1;
            }
            writer.CloseElement();
        }

        internal void ParseHeader(ref CharBuffer buffer)
        {
            // Splits the buffer into FooterTexts. HeaderFooterReader calls this for oddFooter, and
            // ReadHeader calls it for binary header text.
            this.ParseSections(ref buffer, this.FooterTexts);
        }

        internal void ParseFooter(ref CharBuffer text)
        {
            // Splits the text into HeaderTexts. HeaderFooterReader calls this for oddHeader, and
            // ReadFooter calls it for binary footer text.
            this.ParseSections(ref text, this.HeaderTexts);
        }

        internal void ParseSections(ref CharBuffer buffer, string[] A_1)
        {
            // All three sections are reset to empty first, so a section that has no code in the
            // text ends up empty instead of keeping old text. A_1 needs at least three entries.
            A_1[0] = A_1[1] = A_1[2] = "";
            FormulaCursor cursor = new FormulaCursor(this.class723_0.GetFormatter(), buffer);
            // Text that comes before the first section code belongs to the center section, which
            // is why section starts at 1.
            int section = 1;
            int start = 0;
            CalculationSettings settings = this.class723_0.GetFormatter();
            while (!cursor.IsEnd())
            {
                // A & followed by at least one more char is a code candidate. A lone & at the very
                // end is treated as plain text.
                if ((cursor.PeekAt(0) == '&') && (cursor.Remaining() > 1))
                {
                    int nextSection;
                    // The code letter is compared after ToUpper, so &l, &c and &r work as well.
                    switch (settings.ToUpper(cursor.PeekAt(1)))
                    {
                        case 'L':
                            nextSection = 0;
                            break;

                        case 'C':
                            nextSection = 1;
                            break;

                        case 'R':
                            nextSection = 2;
                            break;

                        // Any other code, such as &P, is stepped over as two chars. Start is not
                        // moved, so that code stays in the current section's text.
                        default:
                            cursor.AdvanceBy(2);
                            continue;
                    }
                    // Text from start up to the code goes to the section currently in effect. If
                    // the same code appears twice, the pieces are concatenated. Example: for
                    // "&LLeft&RRight", nothing goes to center at position 0, "Left" goes into left
                    // when &R is met, and "Right" goes into right after the loop.
                    AppendSectionText(ref A_1[section], ref cursor, start);
                    cursor.AdvanceBy(2);
                    start = cursor.GetPosition();
                    section = nextSection;
                }
                else
                {
                    cursor.Advance();
                }
            }
            // Flushes the text that follows the last section code into the section in effect.
            AppendSectionText(ref A_1[section], ref cursor, start);
        }

        private static void WriteSection(ref CharBuffer buffer, string A_1, char A_2)
        {
            // An empty section produces nothing, not even its code.
            if (A_1.Length != 0)
            {
                buffer.Append('&');
                buffer.Append(A_2);
                buffer.Append(A_1);
            }
        }

        private static void AppendSectionText(ref string A_0, ref FormulaCursor A_1, int A_2)
        {
            // Nothing is added when the cursor has not moved past start, so two adjacent codes add
            // no empty text.
            if (A_1.GetPosition() > A_2)
            {
                if (A_0.Length != 0)
                {
                    A_0 = A_0 + A_1.Substring(A_2, A_1.GetPosition() - A_2);
                }
                else
                {
                    A_0 = A_1.Substring(A_2, A_1.GetPosition() - A_2);
                }
            }
        }

        private static void ValidateFitToPages(int A_0)
        {
            // Accepts 0 through 32767 inclusive; any other value throws.
            if ((A_0 < 0) || (A_0 > 0x7fff))
            {
                throw new ArgumentOutOfRangeException("Fit to pages value must be between 0 and 32767.");
            }
        }

        private void ResetDefaults()
        {
            // Passes false, so the viewport is not told about the reset.
            this.ResetIfDefault(false);
        }

        private void ApplyDefaults()
        {
            // The defaults are one copy, portrait, Letter paper, 600 DPI in both directions and
            // scale 100.
            this.Copies = 1;
            this.SetOrientation(SpreadsheetGear.PageOrientation.Portrait);
            this.PaperKind = SpreadsheetGear.PaperSize.Letter;
            PageSetup2 pageSetup = this;
            ushort dpi = 600;
            pageSetup.HorizontalDpi = 600;
            pageSetup.VerticalDpi = dpi;
            this.Scale = 100;
        }

        internal void ResetIfDefault(bool A_0)
        {
            // This does something only while Flag4 is set. It restores the defaults and, if asked,
            // passes the page setup on through GetViewport; any exception from that notification is
            // swallowed so the reset still completes.
            if (this.GetFlag4())
            {
                this.ApplyDefaults();
                this.SetFlag4(false);
                if (A_0)
                {
                    try
                    {
                        this.class723_0.GetViewport().ApplyPageSetup(this);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void NotifyChanged()
        {
            // Reports a PageSetup change kind through class723_0 after a setting has actually
            // changed.
            this.class723_0.ApplyChange(SheetChangeKind.PageSetup);
        }

        private void SetStringIfChanged(ref string A_0, string A_1)
        {
            // Null is stored as the empty string. NotifyChanged runs only when the value really
            // differs, so setting the same text twice notifies once.
            if (A_1 == null)
            {
                A_1 = "";
            }
            if (!A_1.Equals(A_0))
            {
                A_0 = A_1;
                this.NotifyChanged();
            }
        }

        /// <summary>
        /// Index order 0, 1, 2 must match the left, center and right slots used by WriteSections,
        /// ParseSections and WriteHeaderFooterSection.
        /// </summary>
        private static readonly string[] SectionCodes = new string[] { "L", "C", "R" };

        private sealed class PageSetupOptionReader
        {
            // Fields
            public ElementReader Reader;
            /// <summary>
            /// Both fields are set by LoadOptions before ReadAttributes starts calling ReadOption.
            /// </summary>
            public Worksheet2.PageSetup2 PageSetup;

            // Methods
            internal void ReadOption()
            {
                // Each known printOptions attribute is read as a bool into the matching setting.
                // Any other attribute is skipped.
                string str = this.Reader.GetLocalName();
                if (!(str == "horizontalCentered"))
                {
                    if (!(str == "verticalCentered"))
                    {
                        if (!(str == "headings"))
                        {
                            if (!(str == "gridLines"))
                            {
                                if (!(str == "gridLinesSet"))
                                {
                                    this.Reader.SkipAttribute();
                                }
                                else
                                {
                                    this.PageSetup.GridLinesSet = this.Reader.ReadBool();
                                }
                            }
                            else
                            {
                                this.PageSetup.PrintGridLines = this.Reader.ReadBool();
                            }
                        }
                        else
                        {
                            this.PageSetup.PrintHeadings2 = this.Reader.ReadBool();
                        }
                    }
                    else
                    {
                        this.PageSetup.CenterVertically2 = this.Reader.ReadBool();
                    }
                }
                else
                {
                    this.PageSetup.CenterHorizontally2 = this.Reader.ReadBool();
                }
            }
        }

        private sealed class PageSetupAttributeReader
        {
            // Fields
            public ElementReader Reader;
            /// <summary>
            /// Set by LoadAttributes before ReadSetting is called for each attribute.
            /// </summary>
            public Worksheet2.PageSetup2 PageSetup;

            // Methods
            internal void ReadSetting()
            {
                // Handles one pageSetup attribute per call. Settings not named in the element keep
                // the values ApplyDefaults gave them.
                string str = this.Reader.GetLocalName();
                switch (str)
                {
                    case "verticalDpi":
                    {
                        ushort verticalDpi;
                        // When TryReadUShort cannot read the value, the DPI already in place is kept.
                        if (!this.Reader.TryReadUShort(out verticalDpi))
                        {
                            return;
                        }
                        this.PageSetup.VerticalDpi = verticalDpi;
                        return;
                    }
                    case "paperSize":
                        // The integer is cast to PaperSize without a range check.
                        this.PageSetup.PaperKind = (SpreadsheetGear.PaperSize)this.Reader.ReadInt();
                        return;

                    case "usePrinterDefaults":
                        // usePrinterDefaults is stored inverted: false sets Flag4 and true clears
                        // it.
                        this.PageSetup.SetFlag4(!this.Reader.ReadBool());
                        return;

                    case "fitToWidth":
                        this.PageSetup.FitToWidth = (ushort)this.Reader.ReadInt();
                        return;

                    case "scale":
                        this.PageSetup.Scale = this.Reader.ReadInt();
                        return;

                    case "copies":
                        this.PageSetup.Copies = (ushort)this.Reader.ReadInt();
                        return;

                    // The id attribute is accepted and ignored.
                    case "id":
                        return;

                    case "horizontalDpi":
                    {
                        ushort horizontalDpi;
                        if (!this.Reader.TryReadUShort(out horizontalDpi))
                        {
                            return;
                        }
                        this.PageSetup.HorizontalDpi = horizontalDpi;
                        return;
                    }
                    case "firstPageNumber":
                    {
                        // The value is read as a long so that values beyond int range can be
                        // rejected. Only 1 to 2147483647 is stored; anything else leaves
                        // FirstPageNumber2 unchanged.
                        long firstPageNumber = this.Reader.ReadLong();
                        if ((firstPageNumber < 1L) || (firstPageNumber > 0x7fffffffL))
                        {
                            return;
                        }
                        this.PageSetup.FirstPageNumber2 = (int)firstPageNumber;
                        return;
                    }
                    case "fitToHeight":
                        this.PageSetup.FitToHeight = (ushort)this.Reader.ReadInt();
                        return;

                    case "useFirstPageNumber":
                        this.PageSetup.SetFirstPageNumberFlag(this.Reader.ReadBool());
                        return;

                    case "orientation":
                        // "default" leaves the orientation as ApplyDefaults set it, which is
                        // portrait. An unknown value is passed to ReportError.
                        str = this.Reader.ReadString();
                        if (!(str == "default"))
                        {
                            if (str != "landscape")
                            {
                                if (str != "portrait")
                                {
                                    this.Reader.ReportError();
                                }
                                else
                                {
                                    this.PageSetup.SetOrientation(SpreadsheetGear.PageOrientation.Portrait);
                                }
                            }
                            else
                            {
                                this.PageSetup.SetOrientation(SpreadsheetGear.PageOrientation.Landscape);
                            }
                        }
                        return;

                    case "draft":
                        this.PageSetup.SetDraft(this.Reader.ReadBool());
                        return;

                    case "errors":
                        // "displayed" leaves PrintErrors unchanged, which matches the writer
                        // emitting no errors attribute for AsDisplayed. Unknown values go to
                        // ReportError.
                        str = this.Reader.ReadString();
                        if (str == "displayed")
                        {
                            return;
                        }
                        if (str != "blank")
                        {
                            if (str != "dash")
                            {
                                if (str != "NA")
                                {
                                    this.Reader.ReportError();
                                    return;
                                }
                                this.PageSetup.SetPrintErrors(SpreadsheetGear.PrintErrors.AsNA);
                                return;
                            }
                            this.PageSetup.SetPrintErrors(SpreadsheetGear.PrintErrors.AsDash);
                            return;
                        }
                        this.PageSetup.SetPrintErrors(SpreadsheetGear.PrintErrors.AsBlank);
                        return;

                    case "pageOrder":
                        // downThenOver keeps the current order; only overThenDown calls SetOrder.
                        str = this.Reader.ReadString();
                        if (!(str == "downThenOver"))
                        {
                            if (str != "overThenDown")
                            {
                                this.Reader.ReportError();
                                return;
                            }
                            this.PageSetup.SetOrder(SpreadsheetGear.Order.OverThenDown);
                        }
                        return;

                    case "cellComments":
                        // asDisplayed maps to InPlace and atEnd maps to SheetEnd. "none" changes
                        // nothing, and any other value is reported.
                        str = this.Reader.ReadString();
                        if (!(str == "asDisplayed"))
                        {
                            if (!(str == "atEnd"))
                            {
                                if (str == "none")
                                {
                                    return;
                                }
                                this.Reader.ReportError();
                                return;
                            }
                            this.PageSetup.SetPrintComments(SpreadsheetGear.PrintLocation.SheetEnd);
                            return;
                        }
                        this.PageSetup.SetPrintComments(SpreadsheetGear.PrintLocation.InPlace);
                        return;

                    case "blackAndWhite":
                        this.PageSetup.SetBlackAndWhite(this.Reader.ReadBool());
                        return;

                    default:
                        // Unrecognised attributes are skipped.
                        this.Reader.SkipAttribute();
                        return;
                }
            }
        }

        private sealed class HeaderFooterReader
        {
            // Fields
            public ElementReader Reader;
            /// <summary>
            /// Set by LoadHeaderFooter before any callback runs.
            /// </summary>
            public Worksheet2.PageSetup2 PageSetup;

            // Methods
            internal void ReadHeaderFooterOption()
            {
                // Every attribute is skipped, whether or not it is one of the four named options.
                string str = this.Reader.GetLocalName();
                if (((str != "differentOddEven") && (str != "differentFirst")) && ((str != "scaleWithDoc") && (str != "alignWithMargins")))
                {
                    this.Reader.SkipAttribute();
                }
                else
                {
                    this.Reader.SkipAttribute();
                }
            }

            internal void ReadHeaderFooterSection()
            {
                string str = this.Reader.GetLocalName();
                // oddHeader text is read into the workbook set's shared scratchBuffer and split by
                // ParseFooter into HeaderTexts. oddFooter goes through ParseHeader into
                // FooterTexts.
                if (str == "oddHeader")
                {
                    this.Reader.ReadRichText(ref this.PageSetup.class723_0.workbookSet.scratchBuffer);
                    this.PageSetup.ParseFooter(ref this.PageSetup.class723_0.workbookSet.scratchBuffer);
                }
                else
                {
                    if (str == "oddFooter")
                    {
                        this.Reader.ReadRichText(ref this.PageSetup.class723_0.workbookSet.scratchBuffer);
                        this.PageSetup.ParseHeader(ref this.PageSetup.class723_0.workbookSet.scratchBuffer);
                        return;
                    }
                    // Even-page and first-page headers and footers are skipped, like any other
                    // child element.
                    if (((str != "evenHeader") && (str != "evenFooter")) && ((str != "firstHeader") && (str != "firstFooter")))
                    {
                        this.Reader.SkipElement();
                    }
                    else
                    {
                        this.Reader.SkipElement();
                    }
                }
            }
        }
    }

    internal partial class CellArea : System.Collections.IEnumerable, SpreadsheetGear.IPrintable, SpreadsheetGear.IRange, SpreadsheetGear.IHyperlinks
    {
        // Fields
        private readonly Worksheet2 worksheet;
        private Worksheet2.CellArea.FormatState Format;
        /// <summary>
        /// Holds the first or only area. When GetAreaArray returns an array, its element 0 is
        /// treated as this same area, since CellCount and Equals start their loops at 1.
        /// </summary>
        private CellRange range;

        // Methods
        [System.Runtime.CompilerServices.SpecialName]
        internal virtual CellRange[] GetAreaArray()
        {
            // Null here means a single area held in range. CellCount, GetSubRange and
            // EntireMergeArea branch on that.
            return null;
        }

        SpreadsheetGear.IHyperlink SpreadsheetGear.IHyperlinks.Add(SpreadsheetGear.IRange A_0, string A_1, string A_2, string A_3, string A_4)
        {
            // A_0 is passed through as the target range, so this range is used here only for the
            // validity check.
            this.EnsureValid();
            return this.worksheet.Hyperlinks2.Add(A_0, A_1, A_2, A_3, A_4);
        }

        SpreadsheetGear.IHyperlink SpreadsheetGear.IHyperlinks.this[int A_0]
        {
            get
            {
                this.EnsureValid();
                // Walks the worksheet's hyperlinks in list order and counts only those that
                // overlap this range, counting A_0 down at each match. Example: with overlaps at
                // list positions 1 and 2, A_0 = 1 returns position 2. An index past the last
                // match, or a negative index, throws IndexOutOfRangeException.
                ConditionalRule.ConditionalRuleList hyperlinks = this.worksheet.Hyperlinks2;
                int count = hyperlinks.GetCount();
                int index = 0;
                while (index < count)
                {
                    ConditionalRule hyperlink = hyperlinks.GetAt(index);
                    if (hyperlink.GetRange().OverlapsRange(this.range))
                    {
                        if (A_0 == 0)
                        {
                            return hyperlink;
                        }
                        A_0--;
                    }
                    index++;
                }
                throw new IndexOutOfRangeException();
            }
        }

        int SpreadsheetGear.IHyperlinks.Count
        {
            get
            {
                this.EnsureValid();
                // Counts overlapping hyperlinks over the whole list, from index 0 up to count.
                int count = this.worksheet.Hyperlinks2.GetCount();
                return this.worksheet.Hyperlinks2.CountOverlapping(ref this.range, 0, count);
            }
        }

        void SpreadsheetGear.IHyperlinks.Delete()
        {
            this.EnsureValid();
            ConditionalRule.ConditionalRuleList hyperlinks = this.worksheet.Hyperlinks2;
            // Walks from the end so that deleting an entry does not shift the indexes still to be
            // visited.
            int index = hyperlinks.GetCount();
            while (index != 0)
            {
                ConditionalRule hyperlink = hyperlinks.GetAt(--index);
                if (hyperlink.GetRange().OverlapsRange(this.range))
                {
                    hyperlink.Delete();
                }
            }
        }

        public override bool Equals(object obj)
        {
            CellArea other = obj as CellArea;
            // Two objects are equal when they share the worksheet, the area count, the range flags
            // and the first area. The remaining areas are then compared by position, so the same
            // areas in a different order are not equal.
            if (((other != null) && (this.worksheet == other.worksheet)) && ((this.GetAreaCount() == other.GetAreaCount()) && ((this.GetRangeFlags() == other.GetRangeFlags()) && this.range.IsSameRange(other.range))))
            {
                for (int i = 1; i < this.GetAreaCount(); i++)
                {
                    if (!this.GetAreaArray()[i].IsSameRange(other.GetAreaArray()[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Mixes only the worksheet hash, the flags and the first area's bounds. Areas after
            // the first are left out, which stays consistent with Equals because equal objects
            // share all of these values.
            return Hashing.Mix2(Hashing.Mix2(Hashing.Mix2(Hashing.Mix2(Hashing.Mix2(this.worksheet.GetBaseHashCode(), (int)this.GetRangeFlags()), this.range.FirstColumn()), this.range.LastColumn()), this.range.Top()), this.range.Bottom());
        }

        public override string ToString()
        {
            // The sheet prefix with ! is added only when the worksheet has a workbook set.
            if (this.worksheet.workbookSet != null)
            {
                return (this.worksheet.ToString() + "!" + this.Address);
            }
            return this.Address;
        }

        public SpreadsheetGear.IRange this[string reference]
        {
            get
            {
                this.EnsureValid();
                CellRange area;
                WorkbookContext context = this.worksheet.workbookSet;
                // The reference text is loaded into the shared scratchBuffer and parsed from
                // there.
                context.scratchBuffer.method_56(reference);
                FormulaCursor cursor = new FormulaCursor(this.GetFormulaContext(), context.scratchBuffer);
                // Parsed areas are shifted by this range's top row and first column, so the
                // address is relative to this range's top-left cell.
                int rowOffset = this.range.Top();
                int columnOffset = this.range.FirstColumn();
                int areaCount = 0;
                CellRange[] areas = null;
                // Parses separated references one at a time. The first area is held only in area.
                // When a separator follows it, areas is created with two slots, and each further
                // area grows the array to exactly areaCount. For example, three areas give array
                // lengths 2, 2 and 3.
                while (cursor.TryParseReference(rowOffset, columnOffset, out area, SpreadsheetGear.ReferenceStyle.A1, true, false))
                {
                    // A reference whose shifted rows or columns would fall outside the sheet stops
                    // reference parsing, and the text is then tried as a defined name below.
                    if ((!area.IsFullColumn() && !SpreadsheetLimits.IsValidRowSpan(area.Top() + rowOffset, area.Bottom() + rowOffset)) || (!area.IsFullRow() && !SpreadsheetLimits.IsValidColumnSpan(area.FirstColumn() + columnOffset, area.LastColumn() + columnOffset)))
                    {
                        break;
                    }
                    area.ClearSelectedIfSingleCell();
                    if (areaCount++ > 0)
                    {
                        if (areaCount >= areas.Length)
                        {
                            CellRange[] array = new CellRange[areaCount];
                            ArrayUtil.CopyElements(areas, array, areaCount - 1);
                            areas = array;
                        }
                        areas[areaCount - 1] = area;
                    }
                    cursor.SkipWhitespace();
                    if (!cursor.AcceptSeparator())
                    {
                        // Without a separator, the text must be at its end; otherwise the address
                        // is rejected.
                        if (!cursor.IsEnd())
                        {
                            throw new ArgumentException(context.method_79().InvalidAddressMessage);
                        }
                        // A single area is validated, shifted and returned as a plain CellArea.
                        if (areas == null)
                        {
                            if (SpreadsheetLimits.IsValidRangeAddress(area.Top() + rowOffset, area.FirstColumn() + columnOffset, area.Bottom() + rowOffset, area.LastColumn() + columnOffset))
                            {
                                area.Shift(rowOffset, columnOffset);
                                return new Worksheet2.CellArea(this.worksheet, area);
                            }
                            throw new ArgumentException(context.method_79().InvalidAddressMessage);
                        }
                        // With several areas, the last one is still in area. The loop validates,
                        // shifts and stores it, then walks back through the stored areas to index
                        // 0, shifting each one in place.
                        int index = areas.Length - 1;
                        while (true)
                        {
                            if (!SpreadsheetLimits.IsValidRangeAddress(area.Top() + rowOffset, area.FirstColumn() + columnOffset, area.Bottom() + rowOffset, area.LastColumn() + columnOffset))
                            {
                                throw new ArgumentException(context.method_79().InvalidAddressMessage);
                            }
                            area.Shift(rowOffset, columnOffset);
                            areas[index] = area;
                            if (index == 0)
                            {
                                break;
                            }
                            area = areas[--index];
                        }
                        return new Worksheet2.CellArea.CellAreaList(this.worksheet, areas);
                    }
                    if (areaCount == 1)
                    {
                        areas = new CellRange[2];
                        areas[0] = area;
                    }
                }
                // Falls back to a defined name, first from the cursor's current position and then
                // from the whole buffer. A missing name, or a name without a formula, throws.
                FormulaNodes.CellReference3 name = this.worksheet.parentWorkbook.GetDefinedNamesState().method_28(ref cursor, this.worksheet, true);
                if (name == null)
                {
                    name = this.worksheet.parentWorkbook.GetDefinedNamesState().method_20(context.scratchBuffer, null);
                }
                if ((name == null) || (name.Formula() == null))
                {
                    throw new ArgumentException(context.method_79().InvalidAddressMessage);
                }
                return name.method_70(this.worksheet);
            }
        }

        public SpreadsheetGear.IRange this[int row, int col]
        {
            get
            {
                // Row and column are offsets from this range's top-left cell. Example: with the
                // range starting at row 5, column 2, [1, 1] gives row 6, column 3 before
                // validation.
                row += this.range.Top();
                col += this.range.FirstColumn();
                if (!SpreadsheetLimits.IsValidCellAddress(row, col))
                {
                    throw new ArgumentException(this.worksheet.parentWorkbook.GetCalcSettings().InvalidCellMessage);
                }
                return new Worksheet2.CellArea(this.worksheet, row, col);
            }
        }

        public SpreadsheetGear.IRange this[int row1, int column1, int row2, int column2]
        {
            get
            {
                // All four bounds are offset from this range's top-left cell and then validated
                // together.
                row1 += this.range.Top();
                row2 += this.range.Top();
                column1 += this.range.FirstColumn();
                column2 += this.range.FirstColumn();
                if (!SpreadsheetLimits.IsValidRangeAddress(row1, column1, row2, column2))
                {
                    throw new ArgumentException(this.worksheet.parentWorkbook.GetCalcSettings().InvalidCellMessage);
                }
                return new Worksheet2.CellArea(this.worksheet, new CellRange(row1, column1, row2, column2));
            }
        }

        public bool AddIndent
        {
            get
            {
                return this.GetFormatState().GetAddIndent();
            }
            set
            {
                // Each cell is checked against JustifyLastLine and ApplyAlignment. Only cells that
                // differ get an editable format, where both values are set. CommitChange runs once
                // at the end, and only if some cell changed.
                this.EnsureValid();
                this.ValidateEdit(false, false, false, true);
                bool changed = false;
                Worksheet2.CellArea.CellEnumerator cells = new Worksheet2.CellArea.CellEnumerator(this, false);
                while (cells.Current() != null)
                {
                    if ((cells.Current().JustifyLastLine() != value) || !cells.Current().ApplyAlignment())
                    {
                        CellFormat2 format = cells.GetEditable();
                        format.SetJustifyLastLine(value);
                        format.SetApplyAlignment(true);
                        changed = true;
                    }
                    cells.MoveNext();
                }
                if (changed)
                {
                    this.CommitChange(CalcRequest.Formats);
                }
            }
        }

        public bool AddIndentDefined
        {
            get
            {
                return this.GetFormatState().IsAddIndentDefined();
            }
        }

        public string Address
        {
            get
            {
                return this.GetAddress(true, true, SpreadsheetGear.ReferenceStyle.A1, false, null);
            }
        }

        public bool AllowEdit
        {
            get
            {
                // An unprotected sheet allows editing. On a protected sheet, the format state must
                // report Locked as false and defined.
                if (!this.worksheet.ProtectContents)
                {
                    return true;
                }
                Worksheet2.CellArea.FormatState state = this.GetFormatState();
                return !state.GetLocked() && state.IsLockedDefined();
            }
        }

        public int AreaCount
        {
            get
            {
                return this.GetAreaCount();
            }
        }

        public SpreadsheetGear.IAreas Areas
        {
            get
            {
                return new Worksheet2.CellArea.AreaCollection(this);
            }
        }

        public SpreadsheetGear.IBorders Borders
        {
            get
            {
                return this.GetFormatState().Borders2();
            }
        }

        public SpreadsheetGear.IRange Cells
        {
            get
            {
                // default(RangeKind) is the flag value GetSubRange compares against, so a range
                // that already carries it is returned as is.
                return this.GetSubRange(default(Worksheet2.CellArea.RangeKind));
            }
        }

        public int Column
        {
            get
            {
                return this.range.FirstColumn();
            }
        }

        public int ColumnCount
        {
            get
            {
                return this.range.ColumnCount();
            }
        }

        private Worksheet2.CellArea GetSubRange(Worksheet2.CellArea.RangeKind A_0)
        {
            // Returns this when the flags already match. Otherwise it returns a new object over
            // the same area or areas with the requested flags.
            if (this.GetRangeFlags() == A_0)
            {
                return this;
            }
            CellRange[] areas = this.GetAreaArray();
            if (areas == null)
            {
                return new Worksheet2.CellArea(this.worksheet, this.range, A_0);
            }
            return new Worksheet2.CellArea.CellAreaList(this.worksheet, areas, A_0);
        }

        public SpreadsheetGear.IRange Columns
        {
            get
            {
                return this.GetSubRange(Worksheet2.CellArea.RangeKind.ColumnsOnly);
            }
        }

        public double ColumnWidth
        {
            get
            {
                this.EnsureValid();
                bool defined;
                // The defined flag is discarded here; ColumnWidthDefined reads it instead.
                return this.GetColumnWidth(out defined);
            }
            set
            {
                this.EnsureValid();
                this.SetColumnWidth(value);
            }
        }

        public bool ColumnWidthDefined
        {
            get
            {
                this.EnsureValid();
                bool defined;
                this.GetColumnWidth(out defined);
                return defined;
            }
        }

        public SpreadsheetGear.IComment Comment
        {
            get
            {
                this.EnsureValid();
                // Requires a single cell. With no shapes collection there can be no comment, so
                // null is returned.
                this.CheckSingleCell();
                DrawingTypes.ShapeImpl.ShapeCollection shapes = this.worksheet.shapes;
                if (shapes != null)
                {
                    return shapes.FindCommentAt(this.Row, this.Column);
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                // Whole-row ranges count rows and whole-column ranges count columns, both from the
                // first area only. Other ranges count cells and throw above int.MaxValue. Example:
                // 50,000 rows by 50,000 columns is 2,500,000,000 cells, which exceeds
                // 2,147,483,647 and throws.
                if (this.CoversEntireRows())
                {
                    return this.range.RowCount();
                }
                if (this.CoversEntireColumns())
                {
                    return this.range.ColumnCount();
                }
                long cellCount = this.CellCount;
                if (cellCount > 0x7fffffffL)
                {
                    throw new InvalidOperationException(string.Format("IRange.Count of {0} cannot be returned as an Int32, use IRange.CellCount.", cellCount));
                }
                return (int)cellCount;
            }
        }

        public long CellCount
        {
            get
            {
                // Starts from the first area held in range and adds areas 1 onward.
                long cellCount = this.range.CellCount();
                CellRange[] areas = this.GetAreaArray();
                if (areas != null)
                {
                    for (int i = 1; i < areas.Length; i++)
                    {
                        cellCount += areas[i].CellCount();
                    }
                }
                return cellCount;
            }
        }

        public SpreadsheetGear.IRange CurrentArray
        {
            get
            {
                this.EnsureValid();
                // Looks only at the top-left cell. When its formula covers a range, that range's
                // bounds are returned; otherwise the result is null.
                RunStore.RangeCursor cursor = this.worksheet.method_27(this.range.Top(), this.range.FirstColumn());
                if (!cursor.method_45() && cursor.FormulaAtCursor().IsRange())
                {
                    return new Worksheet2.CellArea(this.worksheet, cursor.FormulaAtCursor().GetBounds());
                }
                return null;
            }
        }

        public SpreadsheetGear.IRange CurrentRegion
        {
            get
            {
                this.EnsureValid();
                // Starts from the top-left cell alone and grows it to merged bounds. Returns this
                // when the result equals the current range.
                CellRange region = new CellRange(this.range.Top(), this.range.FirstColumn());
                this.worksheet.ExpandToMergedBounds(ref region);
                if (!region.IsSameRange(this.range))
                {
                    return new Worksheet2.CellArea(this.worksheet, region);
                }
                return this;
            }
        }

        public SpreadsheetGear.IRange EndDown
        {
            get
            {
                this.EnsureValid();
                // End navigation uses the active cell taken from startCell, not the top-left
                // corner. The step of +1 or -1 sets the direction.
                return new Worksheet2.CellArea(this.worksheet, this.worksheet.FindNextVisibleRowFrom(this.range.startCell.Row(), this.range.startCell.Column(), 1), this.range.startCell.Column());
            }
        }

        public SpreadsheetGear.IRange EndLeft
        {
            get
            {
                this.EnsureValid();
                // Works like EndDown but across columns; -1 searches to the left.
                return new Worksheet2.CellArea(this.worksheet, this.range.startCell.Row(), this.worksheet.FindNextVisibleColumnFrom(this.range.startCell.Row(), this.range.startCell.Column(), -1));
            }
        }

        public SpreadsheetGear.IRange EndRight
        {
            get
            {
                this.EnsureValid();
                return new Worksheet2.CellArea(this.worksheet, this.range.startCell.Row(), this.worksheet.FindNextVisibleColumnFrom(this.range.startCell.Row(), this.range.startCell.Column(), 1));
            }
        }

        public SpreadsheetGear.IRange EndUp
        {
            get
            {
                this.EnsureValid();
                return new Worksheet2.CellArea(this.worksheet, this.worksheet.FindNextVisibleRowFrom(this.range.startCell.Row(), this.range.startCell.Column(), -1), this.range.startCell.Column());
            }
        }

        public SpreadsheetGear.IRange EntireColumn
        {
            get
            {
                // Returns a view of the same areas flagged as whole columns.
                return this.WithRangeFlags(Worksheet2.CellArea.RangeKind.ColumnsOnly);
            }
        }

        public SpreadsheetGear.IRange EntireMergeArea
        {
            get
            {
                this.EnsureValid();
                // Each area is grown by UnionMergedArea. The area array is copied only when the
                // first grown area is met, so when nothing is merged this object itself is
                // returned. Example: for areas {A, B} where only B grows, the result is a copy
                // with B replaced by its grown bounds.
                CellRange area = this.range;
                bool merged = this.worksheet.UnionMergedArea(ref area);
                CellRange[] areas = this.GetAreaArray();
                if (areas == null)
                {
                    if (!merged)
                    {
                        return this;
                    }
                    return new Worksheet2.CellArea(this.worksheet, area);
                }
                CellRange[] result = null;
                int index = 0;
                while (true)
                {
                    if (merged)
                    {
                        if (result == null)
                        {
                            result = new CellRange[areas.Length];
                            ArrayUtil.CopyElements(areas, result, result.Length);
                        }
                        result[index] = area;
                    }
                    if (++index == areas.Length)
                    {
                        break;
                    }
                    area = areas[index];
                    merged = this.worksheet.UnionMergedArea(ref area);
                }
                if (result == null)
                {
                    return this;
                }
                return new Worksheet2.CellArea.CellAreaList(this.worksheet, result);
            }
        }
    }
}
