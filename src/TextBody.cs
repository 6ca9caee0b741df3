/*
 * Holds a drawing shape's text as a character buffer plus an array of format runs, where each run
 * gives the character position at which a font format starts. It moves that content between three
 * forms: the binary Txo record with its Continue records, the XML text body made of bodyPr,
 * lstStyle and p elements, and the host object that owns the text. XML reading starts at
 * BindToSource, whose handlers share one LayoutState taken from the reader and feed AddRun, which
 * appends runs at the current text length. Writing goes through WriteLines, which splits the text
 * at line feeds and writes one paragraph per line. Alignment and auto-fit live in packed paragraph
 * flags, while orientation, insets and auto-size go to the host's property bag when it has one.
 * Run formats are copied and stored through the workbook's style collection with TakeFor and Swap,
 * and TrimRuns, DetachRuns and ApplyRunFormatting call Drop on the formats they remove.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// Text of one shape; nearly every member reaches the worksheet, workbook, property bag or default
/// run format through the host, so a TextBody needs a host with a worksheet before it is read or
/// written.
/// </summary>
internal class TextBody : IFileStream {
  /// <summary>
  /// Binary writer for a TextBody; WriteState needs a chunk record, which InitializeState,
  /// SetChunkRecord or the three-argument constructor provides.
  /// </summary>
  internal class TextBodyWriter {
    internal static void InitializeState(TextBody body, ChunkStream.ChunkCursor cursor) {
      body.chunkRecord = new ChunkStream.ChunkRecord(cursor);
    }

    /// <summary>
    /// Writes the chunk record, then a header record, then up to two Continue records (characters,
    /// then runs), each closed. The run block byte count in the header must
    /// match what the second Continue record actually writes.
    /// </summary>
    internal static void WriteState(TextBody body, ChunkStream.ChunkCursor cursor) {
      // The record that the chunk record data went into is closed before the Txo header starts a
      // new one.
      body.chunkRecord.WriteTo(cursor);
      BiffRecordWriter xlbiff8Record_0 = cursor.Source;
      xlbiff8Record_0.FinishRecord();
      xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Txo);
      xlbiff8Record_0.WriteShort((ushort) body.flags);
      xlbiff8Record_0.WriteShort((ushort) body.orientationKind);
      xlbiff8Record_0.WritePadding(6); // reserved
      // The character count goes into the header; a count of 0 means no Continue records follow.
      int num = body.content.Length();
      xlbiff8Record_0.WriteShort(num);
      // Non-empty text with no runs gets a default run here, so text without formatting still
      // writes one run entry.
      body.EnsureRuns(false);
      int num2 = 0;
      int num3 = 0;
      if (body.runs != null) {
        num2 = body.runs.Length;
        // num3 adds a closing entry when the last run starts before the end of the text. Example:
        // 10 characters with runs at 0 and 4 give num2 = 2 and num3 = 1, so the header below
        // states 24 bytes.
        if (body.runs[num2 - 1].Position() < body.content.Length()) {
          num3 = 1;
        }
      }
      // The header counts 8 bytes per entry; it is 0 whenever the text is empty, matching the
      // skipped Continue records.
      xlbiff8Record_0.WriteShort(num != 0 && body.runs != null ? (num2 + num3) * 8 : 0);
      xlbiff8Record_0.WritePadding(4); // reserved
      xlbiff8Record_0.FinishRecord();
      if (num != 0) {
        xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
        // The first Continue record carries the characters from the content buffer.
        xlbiff8Record_0.WriteCellValueBlocks(num, -1, ref body.content);
        xlbiff8Record_0.FinishRecord();
        xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
        // One entry per run: its start position, its font reference and four reserved bytes.
        for(int num4 = 0; num4 < num2; num4++) {
          xlbiff8Record_0.WriteShort(body.runs[num4].Position());
          xlbiff8Record_0.WriteSheetReference(body.runs[num4].Font());
          xlbiff8Record_0.WritePadding(4); // reserved
        }
        // The closing entry is the text length followed by six reserved bytes, 8 bytes as the
        // header counts.
        if (num3 != 0) {
          xlbiff8Record_0.WriteShort(body.content.Length());
          xlbiff8Record_0.WritePadding(6); // reserved
        }
        xlbiff8Record_0.FinishRecord();
      }
    }
  }

  /// <summary>
  /// The four orientations stored in the Txo record; the Orientation property maps the six
  /// TextOrientation values onto these.
  /// </summary>
  internal enum TextOrientationKind : ushort {
    Horizontal,
    Vertical,
    Upward,
    Downward
  }

  /// <summary>
  /// Packs two three-bit fields and one flag into a ushort: bits 1-3 (mask 14) hold horizontal
  /// alignment, bits 4-6 (mask 112) vertical alignment, and 512 is auto-fit. These are field values
  /// and not separate bits, which is why HorizontalDistributed equals HorizontalMask and
  /// VerticalSpan equals VerticalMask; compare masked fields with equality, not HasFlag. Example:
  /// HorizontalCenter | VerticalCenter | AutoFit is 4 + 32 + 512 = 548.
  /// </summary>
  [Flags]
  internal enum ParagraphFlags : ushort {
    HorizontalDistributed = 14,
    HorizontalLeft = 2,
    HorizontalCenter = 4,
    HorizontalRight = 6,
    HorizontalJustify = 8,
    HorizontalMask = 14,
    VerticalMask = 112,
    VerticalTop = 16,
    VerticalCenter = 32,
    VerticalBottom = 48,
    VerticalJustify = 64,
    VerticalSpan = 112,
    AutoFit = 512
  }

  /// <summary>
  /// Supplied by the shape that owns the text. Properties may be null, in which case reading and
  /// writing skip insets and auto-size, and orientation comes from the Txo field.
  /// </summary>
  internal interface ITextBodyHost {
    bool UseLegacyLayout {
      get;
    }

    PropertyBag.GradientStopOps Properties {
      get;
    }

    Worksheet2 Worksheet {
      get;
    }

    bool HasCustomRunFormat(bool A_0);

    void NotifyState(ObjectChangeKind A_0);

    CellFormat GetDefaultRunFormat(bool A_0);

    string GetFallbackText();

    void Refresh();

    void GetRotation(
      out double A_0,
      out bool A_1,
      out bool A_2);

    void SetRotation(double A_0, bool A_1);

    void ApplyRunFormat(CellFormat A_0);
  }

  /// <summary>
  /// Callback for children of the text body element: bodyPr goes to ReadBodyProperties, each p goes
  /// to BeginParagraphs, and lstStyle and any other element are skipped.
  /// </summary>
  private sealed class RootElementHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public TextBody owner;

    public RootElementHandler() {  }

    internal void HandleRootElement() {
      string text = reader.GetLocalName();
      if(!(text == "bodyPr")) {
        if(!(text == "lstStyle")) {
          if(!(text == "p")) {
            reader.SkipElement();
            return;
          }
          // IsDirty is set once the first p is read, so this branch runs for every later paragraph
          // and appends the newline that separates paragraphs. When Active and the previous
          // paragraph had an endParaRPr (NeedsLayout), that format is first added as a run at the
          // current end, so the newline starts under it.
          if(paragraphState.IsDirty) {
            if(paragraphState.Active && paragraphState.NeedsLayout) {
              owner.FlushPendingFormat(paragraphState);
              owner.AddRun(paragraphState, paragraphState.PrimaryNode);
            }
            owner.content.Append("\n");
          }
          else if(!owner.UseLegacyLayout) {
            owner.HorizontalAlignment = HAlign.Left;
          }
          owner.BeginParagraphs(reader);
          paragraphState.IsDirty = true;
          return;
        }
        reader.SkipElement();
        return;
      }
      owner.ReadBodyProperties(reader);
    }
  }

  /// <summary>
  /// Reads bodyPr; the rotation fields gather rot and vert while attributes arrive in any order, so
  /// ReadBodyProperties can pass them to the host in one call afterwards.
  /// </summary>
  private sealed class BodyPropertiesHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public double rotation;
    public bool hasRotation;
    public bool isWordArtVertical;
    public TextBody owner;

    public BodyPropertiesHandler() {  }

    internal void HandleBodyProperty() {
      string text = reader.GetLocalName();
      switch(text) {
        // lIns, tIns, rIns and bIns go to property ids Id0081, Id0082, Id0083 and Id0084, the same
        // ids WriteBodyProperties writes them from.
        case "bIns":
          owner.ReadInset(reader, PropertyBag.LinePropertyId.Id0084);
          return;
        case "rot":
          // rot is used only when Active, and then only for host.SetRotation; otherwise it is read
          // by nothing.
          if(paragraphState.Active) {
            rotation = reader.ReadAngle();
            hasRotation = true;
          }
          return;
        case "anchor":
          switch(reader.ReadString()) {
            // "t" leaves Top in place, which ReadBodyProperties sets before reading attributes.
            case "t":
              return;
            case "ctr":
              owner.VerticalAlignment = VAlign.Center;
              return;
            case "b":
              owner.VerticalAlignment = VAlign.Bottom;
              return;
            case "just":
              owner.VerticalAlignment = VAlign.Justify;
              return;
            case "dist":
              owner.VerticalAlignment = VAlign.Distributed;
              return;
            default:
              reader.ReportError(); // Unsupported
              return;
          }
        case "rIns":
          owner.ReadInset(reader, PropertyBag.LinePropertyId.Id0083);
          return;
        case "lIns":
          owner.ReadInset(reader, PropertyBag.LinePropertyId.Id0081);
          return;
        case "tIns":
          owner.ReadInset(reader, PropertyBag.LinePropertyId.Id0082);
          return;
        case "vert": {
          string value = reader.ReadString();
          // When Active, vert only records whether the text is word-art vertical; any value, even
          // one reported as unsupported, sets hasRotation, so SetRotation runs with the rot value
          // or 0.
          if(paragraphState.Active) {
            switch(value) {
              case "wordArtVert":
                isWordArtVertical = true;
                break;
              case "eaVert":
              case "vert270":
              case "horz":
              case "wordArtVertRtl":
              case "vert":
              case "mongolianVert":
                break;
              default:
                reader.ReportError(); // Unsupported
                break;
            }
            hasRotation = true;
            return;
          }
          // Otherwise vert sets the orientation directly; wordArtVertRtl has no mapping and is
          // skipped.
          switch(value) {
            case "wordArtVert":
              owner.Orientation = TextOrientation.HorizontalRotatedFarEast;
              return;
            case "eaVert":
              owner.Orientation = TextOrientation.VerticalFarEast;
              return;
            case "vert270":
              owner.Orientation = TextOrientation.Upward;
              return;
            case "horz":
              owner.Orientation = TextOrientation.Horizontal;
              return;
            case "wordArtVertRtl":
              reader.SkipAttribute();
              return;
            case "vert":
              owner.Orientation = TextOrientation.Downward;
              return;
            case "mongolianVert":
              owner.Orientation = TextOrientation.Vertical;
              return;
            default:
              reader.ReportError(); // Unsupported
              return;
          }
        }
        default:
          reader.SkipAttribute();
          return;
      }
    }

    /// <summary>
    /// Reads bodyPr children; only spAutoFit is used, and its toggle becomes the host's auto-size.
    /// ReadBodyProperties calls this only when the host has a property bag.
    /// </summary>
    internal void HandleAutoFit() {
      string text = reader.GetLocalName();
      if(!(text == "spAutoFit")) {
        if(!(text == "extLst")) {
          reader.SkipElement();
          return;
        }
        reader.SkipElement();
        return;
      }
      owner.host.Properties.SetAutoSize(reader.ReadToggleValue());
    }
  }

  /// <summary>
  /// Callback for the children of one p; it shares the LayoutState with run-property reading, so
  /// the formats seen in pPr, rPr and endParaRPr decide which runs AddRun appends.
  /// </summary>
  private sealed class ParagraphElementHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public TextBody owner;

    public ParagraphElementHandler() {  }

    internal void HandleParagraphElement() {
      string text = reader.GetLocalName();
      if(!(text == "pPr")) {
        if(!(text == "br")) {
          if(!(text == "fld")) {
            if(!(text == "r")) {
              if(!(text == "endParaRPr")) {
                reader.SkipElement();
                return;
              }
              // When Active, the endParaRPr format is only kept in PrimaryNode for
              // RootElementHandler to add when the next paragraph starts; otherwise the pending
              // format is flushed and a run is added now. NeedsLayout records that this paragraph
              // had one.
              if(paragraphState.Active) {
                owner.ReadRunProperties(reader, false);
              }
              else {
                owner.FlushPendingFormat(paragraphState);
                owner.ReadRunProperties(reader, true);
              }
              paragraphState.NeedsLayout = true;
              return;
            }
            else {
              // Unlocking lets the first t of this r begin a new run unless an rPr inside the r
              // locks it first.
              paragraphState.Unlock();
              reader.ReadChildren(new ReaderCallback(HandleTextElement));
              return;
            }
          }
          else {
            // Field elements are skipped, so their text does not enter the content.
            reader.SkipElement();
            return;
          }
        }
        else {
          // A line break's rPr may add a run; then a line feed goes into the content, which
          // WriteLines later turns into a paragraph break.
          reader.ReadChildren(new ReaderCallback(HandleRunProperties));
          owner.content.Append("\n");
          return;
        }
      }
      else {
        // Only the first paragraph's pPr is read. Afterwards CachedNode holds the run that its
        // defRPr added, which FlushPendingFormat discards when real run content arrives.
        if(!paragraphState.IsDirty) {
          owner.ReadParagraphProperties(reader);
          paragraphState.CachedNode = paragraphState.SecondaryNode;
          return;
        }
        reader.SkipElement();
        return;
      }
    }

    internal void HandleRunProperties() {
      string text = reader.GetLocalName();
      if(text == "rPr") {
        owner.FlushPendingFormat(paragraphState);
        owner.ReadRunProperties(reader, true);
        return;
      }
      reader.SkipElement();
    }

    internal void HandleTextElement() {
      string text = reader.GetLocalName();
      if(!(text == "rPr")) {
        if(!(text == "t")) {
          reader.SkipElement();
          return;
        }
        // The first t of an r without its own rPr begins a run with the layout state's current
        // format; the lock keeps later t elements of the same r from adding runs.
        if(!paragraphState.IsLocked) {
          owner.FlushPendingFormat(paragraphState);
          owner.BeginRun(paragraphState);
          paragraphState.IsLocked = true;
        }
        string value;
        // Text is read with ReadText when the workbook carries the Version4 or Version5 flag, and
        // with ReadElementText otherwise.
        if((owner.Worksheet2.GetParentWorkbook().GetVersionFlags() & (Workbook2.FormatFlags2.Version4 | Workbook2.FormatFlags2.Version5)) != 0)
          value = reader.ReadText();
        else
          value = reader.ReadElementText();
        owner.content.Append(value);
        return;
      }
      // An rPr inside an r adds its run and locks it, so the following t adds no second run.
      owner.FlushPendingFormat(paragraphState);
      owner.ReadRunProperties(reader, true);
      paragraphState.IsLocked = true;
    }
  }

  /// <summary>
  /// Reads pPr; only algn is used, and a defRPr child becomes a run through ReadRunProperties.
  /// </summary>
  private sealed class ParagraphPropertiesHandler {
    public ElementReader reader;
    public TextBody owner;

    public ParagraphPropertiesHandler() {  }

    internal void HandleParagraphProperty() {
      string text = reader.GetLocalName();
      switch(text) {
        case "hangingPunct":
        case "eaLnBrk":
        case "latinLnBrk":
        case "rtl":
        case "fontAlgn":
        case "defTabSz":
        case "lvl":
        case "indent":
        case "marL":
        case "marR":
          reader.SkipAttribute();
          return;
        case "algn":
          // Only the horizontal field is replaced; vertical alignment and auto-fit bits are kept.
          owner.flags = (owner.flags & ~ParagraphFlags.HorizontalMask) | TextBody.ParseAlignment(reader.ReadString());
          return;
        default:
          reader.SkipAttribute();
          return;
      }
    }

    internal void HandleDefaultRunProperties() {
      string text = reader.GetLocalName();
      if(!(text == "defRPr")) {
        if(!(text == "extLst")) {
          reader.SkipElement();
          return;
        }
        reader.SkipElement();
        return;
      }
      owner.ReadRunProperties(reader, true);
    }
  }

  /// <summary>
  /// Builds one run format from an rPr-like element; every property it reads also sets that
  /// property's override flag, which marks the value as given explicitly when formats are merged.
  /// </summary>
  private sealed class RunPropertiesHandler {
    public ElementReader reader;
    public CellFormat runFormat;
    public TextBody owner;

    public RunPropertiesHandler() {  }

    internal void HandleRunProperty() {
      string text = reader.GetLocalName();
      switch(text) {
        case "smtClean":
        case "cap":
        case "normalizeH":
        case "altLang":
        case "bmk":
        case "lang":
        case "err":
        case "dirty":
        case "smtId":
        case "noProof":
        case "kumimoji":
        case "spc":
        case "kern":
          reader.SkipAttribute();
          return;
        case "strike":
          // Only sngStrike turns strikethrough on; any other value, such as noStrike, turns it off
          // and still marks it overridden.
          runFormat.SetStrikethrough(reader.ReadString() == "sngStrike");
          runFormat.SetStrikeOverride(true);
          return;
        case "sz":
          // sz is scaled by 0.2 and rounded: 1100 gives 220 and 1099 also gives 220.
          // WriteRunProperties multiplies by 5, so 220 writes back as 1100.
          runFormat.SetSize((int) Math.Round(reader.ReadInt() * 0.2));
          runFormat.SetSizeOverride(true);
          return;
        case "baseline": {
          // -25000 or below means subscript and 30000 or above means superscript; values in
          // between, such as -10000, change nothing and set no override.
          int num2 = reader.ReadInt();
          if(num2 <= -25000) {
            runFormat.SetSubscript(true);
            runFormat.SetVertAlignOverride(true);
          }
          else if(num2 >= 30000) {
            runFormat.SetSuperscript(true);
            runFormat.SetVertAlignOverride(true);
          }
          return;
        }
        case "b":
          runFormat.SetBold(reader.ReadBool());
          runFormat.SetBoldOverride(true);
          return;
        case "u":
          // sng and words become a single underline and dbl a double one; any other style leaves
          // the format and its override unchanged.
          switch(reader.ReadString()) {
            case "sng":
            case "words":
              runFormat.SetUnderlineStyle(UnderlineStyle.Single);
              runFormat.SetUnderlineOverride(true);
              return;
            case "dbl":
              runFormat.SetUnderlineStyle(UnderlineStyle.Double);
              runFormat.SetUnderlineOverride(true);
              return;
            default:
              return;
          }
        case "i":
          runFormat.SetItalic(reader.ReadBool());
          runFormat.SetItalicOverride(true);
          return;
        default:
          reader.SkipAttribute();
          return;
      }
    }

    /// <summary>
    /// Reads rPr children: solidFill gives the color and latin the font name; everything else is
    /// skipped.
    /// </summary>
    internal void HandleRunFontOrFill() {
      string text = reader.GetLocalName();
      if(!(text == "solidFill")) {
        if(!(text == "latin")) {
          if(!(text == "extLst")) {
            reader.SkipElement();
            return;
          }
          reader.SkipElement();
          return;
        }
        string text2 = reader.GetReader().GetAttribute("typeface");

        // A typeface that IsValidFontName rejects is replaced by the workbook set's default font
        // name.
        if(!SpreadsheetLimits.IsValidFontName(text2))
          text2 = owner.Worksheet2.workbookSet.DefaultFontName;
        runFormat.SetName(text2);
        runFormat.SetNameOverride(true);
        return;
      }
      // An empty solidFill yields a default ColorValue instead of reading a child color; the color
      // is then resolved against the workbook theme.
      ColorValue color = (reader.GetReader().IsEmptyElement ? new ColorValue() : ColorValue.ColorIo.Read(reader, true));
      runFormat.SetColor(color.ToStyle(owner.Worksheet2.parentWorkbook.GetThemeState()));
      runFormat.SetColorOverride(true);
    }
  }

  /// <summary>
  /// Paragraph flags, read from and written to the Txo header as they are.
  /// </summary>
  private ParagraphFlags flags;
  /// <summary>
  /// Written by WriteState ahead of the Txo record.
  /// </summary>
  private ChunkStream.ChunkRecord chunkRecord;

  /// <summary>
  /// Whether the text box record the text was read with is kept for writing back.
  /// </summary>
  internal bool HasChunkRecord() {
    return chunkRecord != null;
  }

  internal void SetChunkRecord(ChunkStream.ChunkRecord record) {
    chunkRecord = record;
  }

  /// <summary>
  /// Txo orientation; Orientation reads it only when the host has no property bag.
  /// </summary>
  private TextOrientationKind orientationKind;
  /// <summary>
  /// Null means no runs. Reading appends runs at increasing positions, and WriteParagraph and
  /// WriteState expect positions in ascending order.
  /// </summary>
  private CharBuffer.TextRun[] runs;
  private CharBuffer content;
  private ITextBodyHost host;

  public override string ToString() {
    return content.ToString();
  }

  internal TextBody(ITextBodyHost textHost) {
    content = CharBuffer.Empty;
    host = textHost;
  }

  /// <summary>
  /// Builds new text with the given flags and an empty chunk record of kind F00D, so WriteState can
  /// run; non-empty text also gets a default run.
  /// </summary>
  internal TextBody(ITextBodyHost textHost, string text, ParagraphFlags paragraphFlags) {
    flags = paragraphFlags;
    host = textHost;
    content = CharBuffer.Empty;
    chunkRecord = new ChunkStream.ChunkRecord(0, ChunkStream.ChunkKind.KindF00D, TextAndByteHelpers.EmptyBytes, 0);

    if(text != null && text.Length != 0) {
      SetText(text);
      EnsureRuns(false);
    }
  }

  /// <summary>
  /// Defaults to centered both ways with auto-fit, flags 4 + 32 + 512 = 548.
  /// </summary>
  internal TextBody(ITextBodyHost host, string text) : this(host, text, ParagraphFlags.HorizontalCenter | ParagraphFlags.VerticalCenter | ParagraphFlags.AutoFit) { }

  internal ShapeNote AsRichText {
    get { return (this as ShapeNote); }
  }

  internal CellFormat FirstRun {
    // Needs a non-null, non-empty runs array; the callers in this class check HasRuns first.
    get { return runs[0].Font(); }
  }

  internal bool HasRuns {
    get { return (runs != null && runs.Length != 0); }
  }

  internal bool HasMultipleRuns {
    get { return (runs != null && runs.Length > 1); }
  }

  internal bool HasText {
    get { return !content.IsEmpty(); }
  }

  internal HAlign HorizontalAlignment {
    get {
      // The 14 mask isolates bits 1-3. 2, 0 and unlisted patterns such as 10 or 12 all read as
      // Left.
      switch(flags & ParagraphFlags.HorizontalDistributed) {
        case ParagraphFlags.HorizontalDistributed:
          return HAlign.Distributed;
        case ParagraphFlags.HorizontalCenter:
          return HAlign.Center;
        case ParagraphFlags.HorizontalRight:
          return HAlign.Right;
        case ParagraphFlags.HorizontalJustify:
          return HAlign.Justify;
      }
      return HAlign.Left;
    }
    set {
      ParagraphFlags alignment;
      switch(value) {
        case HAlign.Left:
          alignment = ParagraphFlags.HorizontalLeft;
          break;
        case HAlign.Distributed:
          alignment = ParagraphFlags.HorizontalDistributed;
          break;
        case HAlign.Justify:
          alignment = ParagraphFlags.HorizontalJustify;
          break;
        case HAlign.Center:
          alignment = ParagraphFlags.HorizontalCenter;
          break;
        case HAlign.Right:
          alignment = ParagraphFlags.HorizontalRight;
          break;
        default:
          throw new ArgumentOutOfRangeException("Unsupported horizontal alignment.");
      }
      // Only the horizontal bits change: setting Right on flags 548 gives 548 & ~14 = 544, then
      // 544 | 6 = 550.
      flags = (flags & ~ParagraphFlags.HorizontalMask) | alignment;
    }
  }

  internal bool IsAutoFit {
    get { return (flags & ParagraphFlags.AutoFit) != 0; }
    set {
      if(value) {
        flags |= ParagraphFlags.AutoFit;
      }
      else {
        flags &= ~ParagraphFlags.AutoFit;
      }
    }
  }

  internal VAlign VerticalAlignment {
    get {
      // With mask 112, the value 112 reads as Distributed, and 0, 80 and 96 read as Top.
      ParagraphFlags alignment = flags & ParagraphFlags.VerticalMask;
      switch(alignment) {
        case ParagraphFlags.VerticalMask:
          return VAlign.Distributed;
        case ParagraphFlags.VerticalTop:
          return VAlign.Top;
        case ParagraphFlags.VerticalCenter:
          return VAlign.Center;
        case ParagraphFlags.VerticalBottom:
          return VAlign.Bottom;
        case ParagraphFlags.VerticalJustify:
          return VAlign.Justify;
      }
      return VAlign.Top;
    }
    set {
      // Justify and Distributed are stored as Center, so after setting either the getter returns
      // Center; only Top, Center and Bottom round-trip. Example: Bottom on 548 gives 548 & ~112 =
      // 516, then 516 | 48 = 564.
      ParagraphFlags alignment = flags & ~ParagraphFlags.VerticalSpan;
      switch(value) {
        case VAlign.Top:
          alignment |= ParagraphFlags.VerticalTop;
          break;
        case VAlign.Center:
        case VAlign.Justify:
        case VAlign.Distributed:
          alignment |= ParagraphFlags.VerticalCenter;
          break;
        case VAlign.Bottom:
          alignment |= ParagraphFlags.VerticalBottom;
          break;
        default:
          throw new ArgumentOutOfRangeException("Unsupported vertical alignment.");
      }
      flags = alignment;
    }
  }

  /// <summary>
  /// Calls method_17 on each run's format; ReadBinary and EnsureRuns call it on the formats they
  /// create.
  /// </summary>
  internal void FinishRuns() {
    if(runs != null) {
      for(int i = 0; i < runs.Length; i++)
        runs[i].Font().method_17();
    }
  }

  /// <summary>
  /// Each run's format is copied, merged with the given formats (either may be null), passed
  /// through the workbook's format table, and swapped in; the old format gets Drop, as
  /// DetachRuns does.
  /// </summary>
  internal void ApplyRunFormatting(CellFormat baseFormat, CellFormat extraFormat) {
    if(runs != null) {
      for(int i = 0; i < runs.Length; i++) {
        CellFormat format = runs[i].Font();
        CellFormat.ItemZetaRecord formats = Worksheet2.GetParentWorkbook().GetStyleCollection();
        CellFormat updated = formats.TakeFor(format);
        if(baseFormat != null)
          updated.MergeFrom(baseFormat);
        if(extraFormat != null)
          updated.MergeFrom(extraFormat);
        updated.ClearAllButDefault();
        updated.ClearOverridesKeepDefault();
        updated = formats.Swap(updated);
        updated.method_17();
        format.Drop();
        runs[i].SetFont(updated);
      }
    }
  }

  /// <summary>
  /// Releases run formats; with keepFirst true the first run is kept unreleased and left alone at
  /// position 0, so text stays formatted after a reset.
  /// </summary>
  internal void TrimRuns(bool keepFirst) {
    if(runs != null) {
      for(int i = keepFirst ? 1 : 0; i < runs.Length; i++)
        runs[i].Font().Drop();
      if(keepFirst && HasRuns) {
        CellFormat first = FirstRun;
        runs = new CharBuffer.TextRun[1];
        runs[0] = new CharBuffer.TextRun(0, first);
      }
      else
        runs = null;
    }
  }

  /// <summary>
  /// Empties the text but keeps the first run's format as a single run at 0.
  /// </summary>
  internal void ResetText() {
    content = CharBuffer.Empty;
    TrimRuns(true);
  }

  internal void SetSingleRun(CellFormat format) {
    // Drops the old run formats before the array is replaced just below.
    DetachRuns();
    runs = new CharBuffer.TextRun[1];
    runs[0] = new CharBuffer.TextRun(0, format);
  }

  internal void GetContents(out CharBuffer textBuffer, out CharBuffer.TextRun[] textRuns) {
    // EnsureRuns(true) means textRuns holds at least one run even for empty text.
    EnsureRuns(true);
    textBuffer = content;
    // In legacy layout the host's fallback text is returned for empty content but not stored, so
    // content stays empty.
    if(textBuffer.IsEmpty() && UseLegacyLayout) {
      string text = host.GetFallbackText();
      if(!string.IsNullOrEmpty(text))
        textBuffer = new CharBuffer(text);
    }

    textRuns = runs;
  }

  internal string GetPlainText() {
    return content.ToString();
  }

  internal void SetText(string text) {
    content = new CharBuffer(text);
  }

  internal void CopyFrom(TextBody source) {
    flags = source.flags;
    orientationKind = source.orientationKind;

    // Run formats are cloned from the source's workbook into this host's style collection, so the
    // copy may belong to a different workbook.
    if(source.runs != null)
      runs = host.Worksheet.parentWorkbook.GetStyleCollection().CloneRuns(source.runs, source.Worksheet2.parentWorkbook, true);

    chunkRecord = source.chunkRecord;
    content.Assign(ref source.content);
  }

  internal virtual TextBody Clone(ITextBodyHost host) {
    TextBody textBody = new TextBody(host);
    textBody.CopyFrom(this);
    return textBody;
  }

  internal void DetachRuns() {
    if(runs != null) {
      for(int i = 0; i < runs.Length; i++)
        runs[i].Font().Drop();
    }
  }

  /// <summary>
  /// The same array, including both null, is equal; exactly one null is not; otherwise lengths must
  /// match and each pair of runs must be Equals.
  /// </summary>
  internal bool RunsEqual(TextBody other) {
    if(runs == other.runs)
      return true;
    if(runs != null && other.runs != null) {
      int num = runs.Length;
      if(num == other.runs.Length) {
        for(int i = 0; i < num; i++) {
          if(!runs[i].Equals(ref other.runs[i]))
            return false;
        }
        return true;
      }
    }
    return false;
  }

  internal virtual void Render(FormulaNodes.NodeVisitor A_0, Worksheet2 A_1) { }

  /// <summary>
  /// Entry point for reading the text body element; the reader's StyleTable is the LayoutState
  /// every handler shares, and it is initialized with the layout mode before any child is read.
  /// </summary>
  internal void BindToSource(ElementReader xmlReader) {
    RootElementHandler handler = new RootElementHandler();
    handler.owner = this;
    handler.reader = xmlReader;
    handler.paragraphState = handler.reader.StyleTable;
    handler.paragraphState.Initialize(UseLegacyLayout);
    handler.reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(handler.HandleRootElement));
  }

  internal void WriteLines(ElementWriter2 writer, string prefix, string localName) {
    writer.WriteStartNsElement(prefix, localName);
    WriteBodyProperties(writer);
    writer.WriteStartNsElement("a", "lstStyle");
    writer.CloseElement();
    char c = '\r';
    char c2 = '\n';
    int num = 0;
    int num2 = 0;
    // Each line feed ends a paragraph, and a carriage return just before it is dropped. Example:
    // "a\r\nb" finds the feed at 2, sees the CR at 1, writes [0,1), resumes at 3, then writes "b"
    // as [3,4). Text ending in a feed yields a final empty paragraph. num2 carries the run index
    // across paragraphs.
    for(;;) {
      int num3;
      if((num3 = content.IndexOf(c2, num)) == -1)
        break;
      int num4 = num3;
      bool flag = num4 > 0 && content.CharAt(num4 - 1) == c;
      bool flag2;
      if(flag2 = flag)
        num4--;
      WriteParagraph(writer, num, num4, ref num2);
      num = num4 + (flag2 ? 2 : 1);
    }
    WriteParagraph(writer, num, content.Length(), ref num2);
    writer.CloseElement();
  }

  private void ReadBodyProperties(ElementReader xmlReader) {
    BodyPropertiesHandler handler = new BodyPropertiesHandler();
    handler.owner = this;
    handler.reader = xmlReader;
    handler.paragraphState = handler.reader.StyleTable;
    handler.hasRotation = false;
    handler.isWordArtVertical = false;
    handler.rotation = 0;
    // Reset to Top first, so a bodyPr without an anchor reads as top-aligned.
    VerticalAlignment = VAlign.Top;
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleBodyProperty));
    // Rotation reaches the host only after all attributes, because rot and vert can come in either
    // order.
    if(handler.hasRotation) {
      host.SetRotation(handler.rotation, handler.isWordArtVertical);
      handler.reader.RootPackage.FinishCurrentAxis();
    }
    // Without a property bag the children are skipped, so spAutoFit has no effect.
    if(host.Properties != null)
      handler.reader.ReadChildren(new ReaderCallback(handler.HandleAutoFit));
    else
      handler.reader.SkipElement();
  }

  private void ReadInset(ElementReader reader, PropertyBag.LinePropertyId propertyId) {
    PropertyBag.GradientStopOps properties = host.Properties;
    if(properties != null) {
      // The inset is read as an int and stored as its uint bit pattern; without a property bag the
      // attribute is skipped.
      int num = reader.ReadInt();
      properties.SetValue(propertyId, (uint) num);
      return;
    }
    reader.SkipAttribute();
  }

  /// <summary>
  /// Writes an inset only when the property bag holds one, so unset insets stay absent.
  /// </summary>
  private void WriteInset(ElementWriter2 writer, string attributeName, PropertyBag.GradientStopOps properties, PropertyBag.LinePropertyId propertyId) {
    PropertyBag value = properties.Find(propertyId);
    if(value != null)
      writer.WriteStringAttribute(attributeName, value.GetUInt().ToString());
  }

  private void WriteBodyProperties(ElementWriter2 writer) {
    writer.WriteStartNsElement("a", "bodyPr");
    if(UseLegacyLayout) {
      double num;
      bool flag;
      bool flag2;
      host.GetRotation(out num, out flag, out flag2);
      // The third value from GetRotation suppresses both rot and vert when true.
      if(!flag2) {
        writer.WriteAngleAttribute("rot", num);
        string text = flag ? "wordArtVert" : "horz";
        writer.WriteStringAttribute("vert", text);
      }
    }
    else {
      PropertyBag.GradientStopOps properties = host.Properties;
      string text = null;
      switch(Orientation) {
        case TextOrientation.VerticalFarEast:
          text = "eaVert";
          break;
        case TextOrientation.Upward:
          text = "vert270";
          break;
        case TextOrientation.Downward:
          text = "vert";
          break;
        case TextOrientation.HorizontalRotatedFarEast:
          text = "wordArtVert";
          break;
        case TextOrientation.Vertical:
          text = "mongolianVert";
          break;
      }
      if(text != null)
        writer.WriteStringAttribute("vert", text);
      if(properties != null) {
        WriteInset(writer, "lIns", properties, PropertyBag.LinePropertyId.Id0081);  // left
        WriteInset(writer, "tIns", properties, PropertyBag.LinePropertyId.Id0082);  // top
        WriteInset(writer, "rIns", properties, PropertyBag.LinePropertyId.Id0083);  // right
        WriteInset(writer, "bIns", properties, PropertyBag.LinePropertyId.Id0084);  // bottom
      }
      // rtlCol is always written as false.
      writer.WriteBoolAttribute("rtlCol", false);
      text = null;
      // Top writes no anchor, which matches the default set on read; Justify and Distributed are
      // written as ctr, as the setter stores them.
      switch(VerticalAlignment) {
        case VAlign.Bottom:
          text = "b";
          break;
        case VAlign.Center:
        case VAlign.Justify:
        case VAlign.Distributed:
          text = "ctr";
          break;
      }
      if(text != null)
        writer.WriteStringAttribute("anchor", text);
      if(properties != null && properties.GetAutoSize())
        writer.WriteToggleElementNs("a", "spAutoFit", true);
    }
    writer.CloseElement();
  }

  /// <summary>
  /// Resets the shared layout state with the host's default run format, then reads the children of
  /// one p.
  /// </summary>
  internal void BeginParagraphs(ElementReader xmlReader) {
    ParagraphElementHandler handler = new ParagraphElementHandler();
    handler.owner = this;
    handler.reader = xmlReader;
    handler.paragraphState = handler.reader.StyleTable;
    handler.paragraphState.ResetState(GetDefaultRunFormat(true));
    handler.reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(handler.HandleParagraphElement));
  }

  /// <summary>
  /// Does nothing unless a pPr default run is cached. When Active, that format becomes PendingNode,
  /// which AddRun merges into each later run. All runs are then dropped, the default run included,
  /// and SecondaryNode is cleared so the next AddRun always appends.
  /// </summary>
  private void FlushPendingFormat(LayoutState state) {
    if(state.CachedNode != null) {
      if(state.Active)
        state.PendingNode = Worksheet2.GetParentWorkbook().GetStyleCollection().TakeFor(state.CachedNode);
      TrimRuns(false);
      state.CachedNode = null;
      state.SecondaryNode = null;
    }
  }

  /// <summary>
  /// Writes one paragraph for characters [start, end). runIndex indexes the run to start from and is
  /// advanced so the next paragraph does not rescan finished runs.
  /// </summary>
  private void WriteParagraph(ElementWriter2 writer, int start, int end, ref int runIndex) {
    writer.WriteStartNsElement("a", "p");
    bool flag = UseLegacyLayout;
    CellFormat defaultFormat = GetDefaultRunFormat(true);
    WriteParagraphProperties(writer, defaultFormat, flag);
    if(runs != null) {
      int num = end - start;
      int num2 = runs.Length;
      // Example: "ab\ncd" with runs F1 at 0 and F2 at 4. In [0,2), run 0 writes "ab" in F1; run 1
      // starts past 2, so stepping back to run 0 gives start 2 at the end, and endParaRPr gets F1.
      // In [3,5) from index 1, run 1 starts after 3, so run 0 writes "c" up to 4, then run 1
      // writes "d" in F2.
      for(int i = runIndex; i < num2; i++) {
        int num3 = runs[i].Position();
        // A run that starts before this paragraph is skipped when a later run exists; the last run
        // is clamped to start because it covers the rest of the text.
        if(num3 < start) {
          if(i + 1 < num2)
            continue;
          num3 = start;
        }
        else if(num3 > start) {
          num3 = start;
          i--;
        }
        // Once start reaches end, whether the paragraph is empty or fully written, endParaRPr gets
        // the covering run's format and the loop ends.
        if(num3 >= end) {
          if(num == 0 || num3 >= end)
            WriteRunProperties(writer, "endParaRPr", runs[i].Font(), defaultFormat, flag);
          break;
        }
        writer.WriteStartNsElement("a", "r");
        CellFormat runFormat = runs[i].Font();
        WriteRunProperties(writer, "rPr", runFormat, defaultFormat, flag);
        int num4 = i + 1;
        int num5;
        // The text stops at the next run's position or the paragraph end, and runIndex moves to
        // that next run.
        if(num4 < num2) {
          num5 = runs[num4].Position();
          num5 = Math.Min(num5, end);
          runIndex = num4;
        }
        else
          num5 = end;

        if(num5 > start) {
          writer.WriteStartNsElement("a", "t");
          writer.WriteBufferRange(ref content, start, num5 - start);
          start = num5;
          writer.CloseElement();
        }

        writer.CloseElement();
      }
    }
    writer.CloseElement();
  }

  /// <summary>
  /// Takes the masked horizontal field; any unlisted pattern writes "l".
  /// </summary>
  private static string AlignmentToString(ParagraphFlags alignment) {
    switch(alignment) {
      case ParagraphFlags.HorizontalDistributed:
        return "dist";
      case ParagraphFlags.HorizontalLeft:
        return "l";
      case ParagraphFlags.HorizontalCenter:
        return "ctr";
      case ParagraphFlags.HorizontalRight:
        return "r";
      case ParagraphFlags.HorizontalJustify:
        return "just";
    }
    return "l";
  }

  /// <summary>
  /// Both "l" and any unknown value give Left.
  /// </summary>
  private static ParagraphFlags ParseAlignment(string value) {
    if(!(value == "dist")) {
      if(!(value == "just")) {
        if(!(value == "ctr")) {
          if(!(value == "l")) {
            if(value == "r")
              return ParagraphFlags.HorizontalRight;
            return ParagraphFlags.HorizontalLeft;
          }
          return ParagraphFlags.HorizontalLeft;
        }
        return ParagraphFlags.HorizontalCenter;
      }
      return ParagraphFlags.HorizontalJustify;
    }
    return ParagraphFlags.HorizontalDistributed;
  }

  private void ReadParagraphProperties(ElementReader xmlReader) {
    ParagraphPropertiesHandler handler = new ParagraphPropertiesHandler();
    handler.owner = this;
    handler.reader = xmlReader;
    // SecondaryNode is cleared so the defRPr run is always appended, even when its format matches
    // the previous run; the caller then caches it.
    handler.reader.StyleTable.SecondaryNode = null;
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleParagraphProperty));
    handler.reader.ReadChildren(new ReaderCallback(handler.HandleDefaultRunProperties));
  }

  private void WriteParagraphProperties(ElementWriter2 writer, CellFormat defaultFormat, bool legacyLayout) {
    writer.WriteStartNsElement("a", "pPr");
    if(legacyLayout) {
      // In legacy layout algn is omitted when the text is centered.
      if(HorizontalAlignment != HAlign.Center)
        writer.WriteStringAttribute("algn", TextBody.AlignmentToString(flags & ParagraphFlags.HorizontalDistributed));
      // For runs without text, defRPr carries the first run's format so an empty box keeps it.
      if(HasRuns && !HasText)
        WriteRunProperties(writer, "defRPr", FirstRun, defaultFormat, legacyLayout);
      else {
        writer.WriteStartNsElement("a", "defRPr");
        writer.CloseElement();
      }
    }
    else
      writer.WriteStringAttribute("algn", TextBody.AlignmentToString(flags & ParagraphFlags.HorizontalDistributed));
    writer.CloseElement();
  }

  private void ReadRunProperties(ElementReader xmlReader, bool addRun) {
    RunPropertiesHandler handler = new RunPropertiesHandler();
    handler.owner = this;
    handler.reader = xmlReader;
    LayoutState paragraphState = handler.reader.StyleTable;
    // Starts from CreateRunFormat; the result is kept as PrimaryNode so an endParaRPr read without
    // a run can be added later by RootElementHandler.
    handler.runFormat = CreateRunFormat(paragraphState);
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleRunProperty));
    handler.reader.ReadChildren(new ReaderCallback(handler.HandleRunFontOrFill));
    paragraphState.PrimaryNode = handler.runFormat;
    if(addRun)
      AddRun(paragraphState, handler.runFormat);
  }

  private void WriteRunProperties(ElementWriter2 writer, string elementName, CellFormat runFormat, CellFormat defaultFormat, bool legacyLayout) {
    bool flag;
    // Writes an empty element when the host has no custom run format and the run format equals the
    // default.
    if(!(flag = host.HasCustomRunFormat(false)) && defaultFormat == runFormat) {
      writer.WriteStartNsElement("a", elementName);
      writer.CloseElement();
      return;
    }

    writer.WriteStartNsElement("a", elementName);

    if(!legacyLayout)
      writer.WriteStringAttribute("lang", "en-US");
    // sz and b are always written when the host has a custom format, and otherwise only when they
    // differ from the default; sz 220 writes 1100. Italic, underline, strike and baseline are
    // written only when set.
    if(flag || defaultFormat.GetSize() != runFormat.GetSize())
      writer.WriteIntAttribute("sz", runFormat.GetSize() * 5);
    if(flag || defaultFormat.IsBold() != runFormat.IsBold())
      writer.WriteBoolAttribute("b", runFormat.IsBold());
    if(runFormat.IsItalic())
      writer.WriteBoolAttribute("i", runFormat.IsItalic());
    if(runFormat.GetUnderlineStyle() != UnderlineStyle.None) {
      string text = null;
      switch(runFormat.GetUnderlineStyle()) {
        case UnderlineStyle.Single:
          text = "sng";
          break;
        case UnderlineStyle.Double:
          text = "dbl";
          break;
      }
      if(text != null)
        writer.WriteStringAttribute("u", text);
    }
    if(runFormat.IsStrikethrough())
      writer.WriteStringAttribute("strike", "sngStrike");
    int num = 0;
    // Subscript wins when both are set; the values are the thresholds ReadRunProperties accepts.
    if(runFormat.IsSubscript())
      num = -25000;
    else if(runFormat.IsSuperscript())
      num = 30000;
    if(num != 0)
      writer.WriteIntAttribute("baseline", num);
    // Color and latin font are written only when they differ from the default format.
    if(ColorValue2.AreDifferent(defaultFormat.GetColor(), runFormat.GetColor())) {
      writer.WriteStartNsElement("a", "solidFill");
      ColorValue.ColorIo.Write(runFormat.GetColor().ToShapeColor(Worksheet2.GetParentWorkbook(), true), writer);
      writer.CloseElement();
    }
    if(defaultFormat.GetName() != runFormat.GetName()) {
      writer.WriteStartNsElement("a", "latin");
      writer.WriteStringAttribute("typeface", runFormat.GetName());
      writer.CloseElement();
    }

    writer.CloseElement();
  }

  internal void ApplyColor(BiffRecordWriter reader, int rgb, bool A_2) {
    CellFormat format = reader.GetSheetReference();
    CellFormat.ItemZetaRecord formats = Worksheet2.GetParentWorkbook().GetStyleCollection();
    // The font is read from the record through GetSheetReference, and a copy of it takes the new
    // color before Swap.
    CellFormat updated = formats.TakeFor(format);
    // rgb packs red, green and blue in bits 16-23, 8-15 and 0-7; for example 0x336699 gives 51,
    // 102, 153.
    updated.SetColor(ColorValue2.FromRgb((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255));
    format = formats.Swap(updated);
    if(A_2)
      format.method_17();
    SetSingleRun(format);
  }

  internal void WriteDefaultRunProperties(BiffRecordWriter writer) {
    if(HasRuns) {
      CellFormat format = FirstRun;
      // The FontX record carries the first run's format only when the host has a custom format or
      // that format differs from the default.
      if(host.HasCustomRunFormat(true) || format != GetDefaultRunFormat(false)) {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.FontX);
        writer.WriteSheetReference(format);
        writer.FinishRecord();
      }
    }
  }

  internal void ReadRuns(BiffRecordWriter reader) {
    // Reads a run count, then a position and a font reference for each run.
    ushort num = reader.ReadUInt16();
    runs = new CharBuffer.TextRun[num];
    for(int i = 0; i < num; i++) {
      int num2 = reader.ReadInt16();
      CellFormat format = reader.GetSheetReference();
      runs[i] = new CharBuffer.TextRun(num2, format);
    }
  }

  internal void WriteRuns(BiffRecordWriter writer) {
    // Written only for more than one run; a single run is not written here.
    if(HasMultipleRuns) {
      writer.WriteRecordHeader(BiffRecordWriter.RecordType2.AlRuns);
      int num = runs.Length;
      writer.WriteShort(num);
      for(int i = 0; i < num; i++) {
        writer.WriteShort(runs[i].Position());
        writer.WriteSheetReference(runs[i].Font());
      }
      writer.FinishRecord();
    }
  }

  internal void ReadBinary(BiffRecordWriter reader) {
    flags = (ParagraphFlags) reader.ReadUInt16();
    orientationKind = (TextOrientationKind) reader.ReadUInt16();
    reader.SkipBytes(6); // reserved
    int num = reader.ReadUInt16();
    // The run byte count is divided by 8, so 24 bytes give 3 entries; unread bytes left in the
    // header record are skipped.
    int num2 = reader.ReadUInt16() / 8;
    reader.SkipBytes(4); // reserved
    if(reader.AvailableBytes() != 0)
      reader.SkipBytes(reader.AvailableBytes());
    // Continue data is read when either count is non-zero: a flags byte that is passed to
    // ReadContinuedFlags with the character count, then the run entries.
    if(num != 0 || num2 != 0) {
      int num3 = reader.ReadByte();
      reader.ReadContinuedFlags(num, num3, ref content);
      runs = new CharBuffer.TextRun[num2];
      for(int i = 0; i < num2; i++) {
        int num4 = reader.ReadUInt16();
        CellFormat format;
        if(i < num2 - 1) {
          format = reader.GetSheetReference();
        }
        else {
          // The last entry's format is not read from the record but taken from the tracker's
          // Items737 through method_0(0), with two bytes skipped in its place.
          format = reader.Tracker.Items737.method_0(0);
          reader.SkipBytes(2); // reserved
        }
        runs[i] = new CharBuffer.TextRun(num4, format);
        format.method_17();
        reader.SkipBytes(4); // reserved
      }
    }
  }

  internal TextOrientation Orientation {
    get {
      // With a property bag, orientation comes from Id0088 with all six values, and
      // orientationKind is ignored; without one it comes from orientationKind, where unknown
      // values read as Vertical.
      PropertyBag.GradientStopOps properties = host.Properties;
      if(properties != null)
        return (TextOrientation) properties.Get(PropertyBag.LinePropertyId.Id0088).GetInt();

      switch(orientationKind) {
        case TextOrientationKind.Horizontal:
          return TextOrientation.Horizontal;
        case TextOrientationKind.Vertical:
          return TextOrientation.Vertical;
        case TextOrientationKind.Upward:
          return TextOrientation.Upward;
        case TextOrientationKind.Downward:
          return TextOrientation.Downward;
      }
      return TextOrientation.Vertical;
    }
    set {
      // The Txo field collapses HorizontalRotatedFarEast to Horizontal and VerticalFarEast to
      // Vertical, while the property bag keeps the exact value.
      switch(value) {
        case TextOrientation.Horizontal:
        case TextOrientation.HorizontalRotatedFarEast:
          orientationKind = TextOrientationKind.Horizontal;
          break;
        case TextOrientation.VerticalFarEast:
        case TextOrientation.Vertical:
          orientationKind = TextOrientationKind.Vertical;
          break;
        case TextOrientation.Upward:
          orientationKind = TextOrientationKind.Upward;
          break;
        case TextOrientation.Downward:
          orientationKind = TextOrientationKind.Downward;
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      PropertyBag.GradientStopOps properties = host.Properties;
      if(properties != null)
        properties.SetValue(PropertyBag.LinePropertyId.Id0088, (uint) value);
    }
  }

  private void EnsureRuns(bool evenIfEmpty) {
    // Empty text gets a default run only when evenIfEmpty asks for one; otherwise runs stays null.
    if(evenIfEmpty || content.Length() != 0) {
      // An existing run array is left as it is; a new one gets a single run at 0 in the host's
      // default format.
      if(runs == null) {
        runs = new CharBuffer.TextRun[1];
        Workbook2 workbook = host.Worksheet.parentWorkbook;
        CellFormat format = GetDefaultRunFormat(false);
        runs[0] = new CharBuffer.TextRun(0, format);
        format.method_17();
      }
    }
  }

  /// <summary>
  /// Begins a run in the layout state's current format at the current text length.
  /// </summary>
  private void BeginRun(LayoutState state) {
    CellFormat format = CreateRunFormat(state);
    AddRun(state, format);
  }

  private void AddRun(LayoutState state, CellFormat format) {
    // The pending format from a flushed pPr default run is merged first, then the host adjusts the
    // format before Swap.
    if(state.PendingNode != null)
      format.MergeFrom(state.PendingNode);
    host.ApplyRunFormat(format);
    format = Worksheet2.GetParentWorkbook().GetStyleCollection().Swap(format);
    // A run is appended only when the swapped format differs from the last one added, so
    // consecutive text in a matching format adds no new run.
    if(format != state.SecondaryNode) {
      runs = CharBuffer.TextRun.DependentHasher.Append(runs, content.Length(), format);
      state.SecondaryNode = format;
    }
  }

  private CellFormat GetDefaultRunFormat(bool A_0) {
    return host.GetDefaultRunFormat(A_0);
  }

  private CellFormat CreateRunFormat(LayoutState state) {
    // Copies the layout state's CurrentNode; when Active, overrides are cleared and the format is
    // marked default.
    CellFormat format = Worksheet2.GetParentWorkbook().GetStyleCollection().TakeFor(state.CurrentNode);
    if(state.Active) {
      format.ClearOverridesKeepDefault();
      format.MarkDefault();
    }

    return format;
  }

  internal Worksheet2 Worksheet2 {
    get { return host.Worksheet; }
  }

  [SpecialName]
  Workbook2 IFileStream.GetWorkbook() {
    return host.Worksheet.parentWorkbook;
  }

  [SpecialName]
  long IFileStream.Checksum() {
    // The checksum is the worksheet's last-modified stamp.
    return host.Worksheet.LastModifiedStamp();
  }

  void IFileStream.Read(out CharBuffer text, out CharBuffer.TextRun[] textRuns) {
    GetContents(out text, out textRuns);
  }

  void IFileStream.Write(ref CharBuffer text, CharBuffer.TextRun[] textRuns) {
    // The incoming text replaces the current text only when it differs.
    if(!content.Equals(ref text))
      content.Assign(ref text);
    // The given array replaces the runs; EnsureRuns then adds a default run if it is null and the
    // text is non-empty, and the host is notified afterwards.
    runs = textRuns;
    EnsureRuns(false);
    host.NotifyState(ObjectChangeKind.const_2);
  }

  internal void NotifyChanged() {
    // Asks the host to refresh.
    host.Refresh();
  }

  internal bool UseLegacyLayout {
    get { return Host.UseLegacyLayout; }
  }

  internal ITextBodyHost Host {
    get { return host; }
  }
}
