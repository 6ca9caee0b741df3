using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

/// <summary>
/// Text of a drawing shape or cell note, held as characters plus formatted runs, with alignment,
/// orientation and auto-fit packed into one flags word; the host supplies worksheet, default run
/// format, rotation and shape properties.
/// </summary>
internal class TextBody : IFileStream {
  internal class TextBodyWriter {
    internal static void InitializeState(TextBody A_0, ChunkStream.ChunkCursor A_1) {
      A_0.chunkRecord = new ChunkStream.ChunkRecord(A_1);
    }

    /// <summary>
    /// Writes the chunk record, then a header record, then up to two Continue records (characters,
    /// then runs), each closed. The run block byte count in the header must
    /// match what the second Continue record actually writes.
    /// </summary>
    internal static void WriteState(TextBody A_0, ChunkStream.ChunkCursor A_1) {
      A_0.chunkRecord.WriteTo(A_1);
      BiffRecordWriter xlbiff8Record_0 = A_1.Source;
      xlbiff8Record_0.FinishRecord();
      xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Txo);
      xlbiff8Record_0.WriteShort((ushort) A_0.flags);
      xlbiff8Record_0.WriteShort((ushort) A_0.orientationKind);
      xlbiff8Record_0.WritePadding(6); // reserved
      int num = A_0.content.Length();
      xlbiff8Record_0.WriteShort(num);
      // Runs must exist before the run count is taken; with any text this leaves at least one run,
      // so runs[num2 - 1] below is never taken on an empty array.
      A_0.EnsureRuns(false);
      int num2 = 0;
      int num3 = 0;
      if (A_0.runs != null) {
        num2 = A_0.runs.Length;
        // If the last run starts before the end of the text, an extra terminator entry holding the
        // text length is appended, so the count grows by one.
        if (A_0.runs[num2 - 1].Position() < A_0.content.Length()) {
          num3 = 1;
        }
      }
      // Each run entry takes 8 bytes (2 for the start, 2 for the format reference, 4 reserved).
      // Example: 3 runs plus a terminator gives (3 + 1) * 8 = 32. Empty text writes 0 even when
      // runs exist.
      xlbiff8Record_0.WriteShort(num != 0 && A_0.runs != null ? (num2 + num3) * 8 : 0);
      xlbiff8Record_0.WritePadding(4); // reserved
      xlbiff8Record_0.FinishRecord();
      // Both Continue records are skipped for empty text, matching the zero byte count written
      // above.
      if (num != 0) {
        xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
        xlbiff8Record_0.WriteCellValueBlocks(num, -1, ref A_0.content);
        xlbiff8Record_0.FinishRecord();
        xlbiff8Record_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Continue);
        for(int num4 = 0; num4 < num2; num4++) {
          xlbiff8Record_0.WriteShort(A_0.runs[num4].Position());
          xlbiff8Record_0.WriteSheetReference(A_0.runs[num4].Font());
          xlbiff8Record_0.WritePadding(4); // reserved
        }
        if (num3 != 0) {
          // The terminator entry has the text length as its start and 6 reserved bytes in place of
          // a format reference.
          xlbiff8Record_0.WriteShort(A_0.content.Length());
          xlbiff8Record_0.WritePadding(6); // reserved
        }
        xlbiff8Record_0.FinishRecord();
      }
    }
  }

  internal enum TextOrientationKind : ushort {
    Horizontal,
    Vertical,
    Upward,
    Downward
  }

  /// <summary>
  /// Horizontal alignment lives in bits 1-3 and vertical in bits 4-6, so several names share
  /// values: HorizontalDistributed equals HorizontalMask (14) and VerticalSpan equals VerticalMask
  /// (112). Members must be tested after masking, not one bit at a time.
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

  private sealed class RootElementHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public TextBody owner;

    public RootElementHandler() {  }

    /// <summary>
    /// Dispatches the children of the text body root: body properties, list style (skipped whole),
    /// and paragraphs.
    /// </summary>
    internal void HandleRootElement() {
      string text = reader.GetLocalName();
      if(!(text == "bodyPr")) {
        if(!(text == "lstStyle")) {
          if(!(text == "p")) {
            reader.SkipElement();
            return;
          }
          // From the second paragraph on, a newline is appended to join paragraphs into a single
          // buffer; in the legacy layout a pending run format is flushed first so the newline
          // takes it.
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

  private sealed class BodyPropertiesHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public double rotation;
    public bool hasRotation;
    public bool isWordArtVertical;
    public TextBody owner;

    public BodyPropertiesHandler() {  }

    /// <summary>
    /// Reads the attributes of bodyPr. In the legacy layout, rotation and vertical text are only
    /// collected here and handed to the host afterwards; otherwise "vert" sets Orientation straight
    /// away.
    /// </summary>
    internal void HandleBodyProperty() {
      string text = reader.GetLocalName();
      switch(text) {
        case "bIns":
          owner.ReadInset(reader, PropertyBag.LinePropertyId.Id0084);
          return;
        case "rot":
          if(paragraphState.Active) {
            rotation = reader.ReadAngle();
            hasRotation = true;
          }
          return;
        case "anchor":
          switch(reader.ReadString()) {
            case "t":
              // Top is already set by ReadBodyProperties before the attributes are read, so "t"
              // needs no work.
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
            // In the legacy layout any "vert" value, even "horz", marks rotation as present so the
            // host gets SetRotation.
            hasRotation = true;
            return;
          }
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
      // Only spAutoFit is taken; its value is stored on the host's shape properties.
      owner.host.Properties.SetAutoSize(reader.ReadToggleValue());
    }
  }

  private sealed class ParagraphElementHandler {
    public ElementReader reader;
    public LayoutState paragraphState;
    public TextBody owner;

    public ParagraphElementHandler() {  }

    /// <summary>
    /// Handles the children of one paragraph: properties, line breaks, fields (skipped), text runs
    /// and the end-of-paragraph run properties.
    /// </summary>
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
              // In the legacy layout endParaRPr only updates the last read format without adding a
              // run; otherwise the pending format is flushed and a run is added.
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
              paragraphState.Unlock();
              reader.ReadChildren(new ReaderCallback(HandleTextElement));
              return;
            }
          }
          else {
            reader.SkipElement();
            return;
          }
        }
        else {
          reader.ReadChildren(new ReaderCallback(HandleRunProperties));
          // A line break becomes a newline inside the buffer; any rPr on it is applied before the
          // newline is appended, so the newline carries that format.
          owner.content.Append("\n");
          return;
        }
      }
      else {
        // Paragraph properties are taken only from the first paragraph; later ones are skipped,
        // since alignment is kept once for the whole body.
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
        // A run that had no rPr still needs a run entry; it is created once per r element before
        // its text is appended.
        if(!paragraphState.IsLocked) {
          owner.FlushPendingFormat(paragraphState);
          owner.BeginRun(paragraphState);
          paragraphState.IsLocked = true;
        }
        string value;
        // Which text read is used depends on two workbook format flags.
        if((owner.Worksheet2.GetParentWorkbook().GetVersionFlags() & (Workbook2.FormatFlags2.Version4 | Workbook2.FormatFlags2.Version5)) != 0)
          value = reader.ReadText();
        else
          value = reader.ReadElementText();
        owner.content.Append(value);
        return;
      }
      owner.FlushPendingFormat(paragraphState);
      owner.ReadRunProperties(reader, true);
      paragraphState.IsLocked = true;
    }
  }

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
          // Only the horizontal bits are replaced; vertical alignment and AutoFit are kept.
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
          runFormat.SetStrikethrough(reader.ReadString() == "sngStrike");
          runFormat.SetStrikeOverride(true);
          return;
        case "sz":
          // The size is stored in hundredths of a point and kept in twentieths: 1100 * 0.2 = 220.
          runFormat.SetSize((int) Math.Round(reader.ReadInt() * 0.2));
          runFormat.SetSizeOverride(true);
          return;
        case "baseline": {
          int num2 = reader.ReadInt();
          // Offsets of -25000 or less count as subscript and 30000 or more as superscript; values
          // in between are dropped. WriteRunProperties writes back exactly these two values.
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
            // Underline styles other than single, words and double are ignored, leaving the format
            // unchanged.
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

        // Typefaces that fail the font name check fall back to the workbook's default font.
        if(!SpreadsheetLimits.IsValidFontName(text2))
          text2 = owner.Worksheet2.workbookSet.DefaultFontName;
        runFormat.SetName(text2);
        runFormat.SetNameOverride(true);
        return;
      }
      // An empty solidFill element yields a default color value instead of being parsed.
      ColorValue color = (reader.GetReader().IsEmptyElement ? new ColorValue() : ColorValue.ColorIo.Read(reader, true));
      runFormat.SetColor(color.ToStyle(owner.Worksheet2.parentWorkbook.GetThemeState()));
      runFormat.SetColorOverride(true);
    }
  }

  private ParagraphFlags flags;
  private ChunkStream.ChunkRecord chunkRecord;

  /// <summary>
  /// Whether the text box record the text was read with is kept for writing back.
  /// </summary>
  internal bool HasChunkRecord() {
    return chunkRecord != null;
  }

  internal void SetChunkRecord(ChunkStream.ChunkRecord A_0) {
    chunkRecord = A_0;
  }

  private TextOrientationKind orientationKind;
  private CharBuffer.TextRun[] runs;
  private CharBuffer content;
  private ITextBodyHost host;

  public override string ToString() {
    return content.ToString();
  }

  /// <summary>
  /// Leaves flags, orientation, runs and the chunk record unset; used by Clone, which fills them
  /// through CopyFrom.
  /// </summary>
  internal TextBody(ITextBodyHost A_0) {
    content = CharBuffer.Empty;
    host = A_0;
  }

  internal TextBody(ITextBodyHost A_0, string A_1, ParagraphFlags A_2) {
    flags = A_2;
    host = A_0;
    content = CharBuffer.Empty;
    // A fresh body carries an empty chunk record so WriteState always has one to write.
    chunkRecord = new ChunkStream.ChunkRecord(0, ChunkStream.ChunkKind.KindF00D, TextAndByteHelpers.EmptyBytes, 0);

    if(A_1 != null && A_1.Length != 0) {
      SetText(A_1);
      EnsureRuns(false);
    }
  }

  /// <summary>
  /// New bodies default to centered both ways with auto-fit on.
  /// </summary>
  internal TextBody(ITextBodyHost A_0, string A_1) : this(A_0, A_1, ParagraphFlags.HorizontalCenter | ParagraphFlags.VerticalCenter | ParagraphFlags.AutoFit) { }

  internal ShapeNote AsRichText {
    get { return (this as ShapeNote); }
  }

  internal CellFormat FirstRun {
    // Throws when runs is null or empty; callers check HasRuns first.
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
      // Masked with 14 (the horizontal mask); a masked value of 0 also reads as Left.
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
          // Only five horizontal alignments map onto the flag bits; any other value throws.
          throw new ArgumentOutOfRangeException("Unsupported horizontal alignment.");
      }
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
      // Justify and Distributed are stored as Center, so reading them back gives Center, and the
      // writer emits "ctr" for all three.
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
  /// Calls method_17 on each run's format; ReadBinary and EnsureRuns call the same method after
  /// taking a format.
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
  internal void ApplyRunFormatting(CellFormat A_0, CellFormat A_1) {
    if(runs != null) {
      for(int i = 0; i < runs.Length; i++) {
        CellFormat format = runs[i].Font();
        CellFormat.ItemZetaRecord formats = Worksheet2.GetParentWorkbook().GetStyleCollection();
        CellFormat updated = formats.TakeFor(format);
        if(A_0 != null)
          updated.MergeFrom(A_0);
        if(A_1 != null)
          updated.MergeFrom(A_1);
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
  /// Releases run formats; with A_0 true the first run is kept unreleased and left alone at
  /// position 0, so text stays formatted after a reset.
  /// </summary>
  internal void TrimRuns(bool A_0) {
    if(runs != null) {
      for(int i = A_0 ? 1 : 0; i < runs.Length; i++)
        runs[i].Font().Drop();
      if(A_0 && HasRuns) {
        CellFormat first = FirstRun;
        runs = new CharBuffer.TextRun[1];
        runs[0] = new CharBuffer.TextRun(0, first);
      }
      else
        runs = null;
    }
  }

  internal void ResetText() {
    content = CharBuffer.Empty;
    TrimRuns(true);
  }

  internal void SetSingleRun(CellFormat A_0) {
    // Existing run formats are released before being replaced.
    DetachRuns();
    runs = new CharBuffer.TextRun[1];
    runs[0] = new CharBuffer.TextRun(0, A_0);
  }

  internal void GetContents(out CharBuffer A_0, out CharBuffer.TextRun[] A_1) {
    // The caller always gets at least one run, even for empty text.
    EnsureRuns(true);
    A_0 = content;
    // In the legacy layout, empty text falls back to the host's text without changing the stored
    // content.
    if(A_0.IsEmpty() && UseLegacyLayout) {
      string text = host.GetFallbackText();
      if(!string.IsNullOrEmpty(text))
        A_0 = new CharBuffer(text);
    }

    A_1 = runs;
  }

  internal string GetPlainText() {
    return content.ToString();
  }

  internal void SetText(string A_0) {
    content = new CharBuffer(A_0);
  }

  internal void CopyFrom(TextBody A_0) {
    flags = A_0.flags;
    orientationKind = A_0.orientationKind;

    // Runs are mapped from the source workbook into this host's workbook, since their formats
    // belong to a workbook.
    if(A_0.runs != null)
      runs = host.Worksheet.parentWorkbook.GetStyleCollection().CloneRuns(A_0.runs, A_0.Worksheet2.parentWorkbook, true);

    chunkRecord = A_0.chunkRecord;
    content.Assign(ref A_0.content);
  }

  internal virtual TextBody Clone(ITextBodyHost A_0) {
    TextBody textBody = new TextBody(A_0);
    textBody.CopyFrom(this);
    return textBody;
  }

  internal void DetachRuns() {
    if(runs != null) {
      for(int i = 0; i < runs.Length; i++)
        runs[i].Font().Drop();
    }
  }

  internal bool RunsEqual(TextBody A_0) {
    // The same array, or both null, counts as equal; one null array and one non-null do not.
    if(runs == A_0.runs)
      return true;
    if(runs != null && A_0.runs != null) {
      int num = runs.Length;
      if(num == A_0.runs.Length) {
        for(int i = 0; i < num; i++) {
          if(!runs[i].Equals(ref A_0.runs[i]))
            return false;
        }
        return true;
      }
    }
    return false;
  }

  internal virtual void Render(FormulaNodes.NodeVisitor A_0, Worksheet2 A_1) { }

  internal void BindToSource(ElementReader A_0) {
    RootElementHandler handler = new RootElementHandler();
    handler.owner = this;
    handler.reader = A_0;
    handler.paragraphState = handler.reader.StyleTable;
    handler.paragraphState.Initialize(UseLegacyLayout);
    handler.reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(handler.HandleRootElement));
  }

  /// <summary>
  /// Writes the body element, then one paragraph per line; "\r\n" and "\n" both end a line. The run
  /// cursor is shared so each paragraph resumes from the last run used.
  /// </summary>
  internal void WriteLines(ElementWriter2 A_0, string A_1, string A_2) {
    A_0.WriteStartNsElement(A_1, A_2);
    WriteBodyProperties(A_0);
    A_0.WriteStartNsElement("a", "lstStyle");
    A_0.CloseElement();
    char c = '\r';
    char c2 = '\n';
    int num = 0;
    int num2 = 0;
    for(;;) {
      int num3;
      if((num3 = content.IndexOf(c2, num)) == -1)
        break;
      int num4 = num3;
      bool flag = num4 > 0 && content.CharAt(num4 - 1) == c;
      bool flag2;
      if(flag2 = flag)
        num4--;
      WriteParagraph(A_0, num, num4, ref num2);
      // Skips two characters after "\r\n" and one after a bare "\n". Example: "ab\r\ncd" gives
      // paragraphs [0,2) and [4,6).
      num = num4 + (flag2 ? 2 : 1);
    }
    // The text after the last newline, possibly empty, is always written as a final paragraph.
    WriteParagraph(A_0, num, content.Length(), ref num2);
    A_0.CloseElement();
  }

  private void ReadBodyProperties(ElementReader A_0) {
    BodyPropertiesHandler handler = new BodyPropertiesHandler();
    handler.owner = this;
    handler.reader = A_0;
    handler.paragraphState = handler.reader.StyleTable;
    handler.hasRotation = false;
    handler.isWordArtVertical = false;
    handler.rotation = 0;
    // Top is the default whenever bodyPr is read, so a missing anchor attribute leaves the text
    // top-aligned.
    VerticalAlignment = VAlign.Top;
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleBodyProperty));
    if(handler.hasRotation) {
      host.SetRotation(handler.rotation, handler.isWordArtVertical);
      handler.reader.RootPackage.FinishCurrentAxis();
    }
    // Without shape properties there is nowhere to store auto-fit, so the children are skipped.
    if(host.Properties != null)
      handler.reader.ReadChildren(new ReaderCallback(handler.HandleAutoFit));
    else
      handler.reader.SkipElement();
  }

  private void ReadInset(ElementReader A_0, PropertyBag.LinePropertyId A_1) {
    PropertyBag.GradientStopOps properties = host.Properties;
    if(properties != null) {
      int num = A_0.ReadInt();
      // Insets are stored as unsigned values; a negative attribute is carried over through the
      // cast.
      properties.SetValue(A_1, (uint) num);
      return;
    }
    A_0.SkipAttribute();
  }

  private void WriteInset(ElementWriter2 A_0, string A_1, PropertyBag.GradientStopOps A_2, PropertyBag.LinePropertyId A_3) {
    PropertyBag value = A_2.Find(A_3);
    if(value != null)
      A_0.WriteStringAttribute(A_1, value.GetUInt().ToString());
  }

  private void WriteBodyProperties(ElementWriter2 A_0) {
    A_0.WriteStartNsElement("a", "bodyPr");
    if(UseLegacyLayout) {
      double num;
      bool flag;
      bool flag2;
      host.GetRotation(out num, out flag, out flag2);
      // In the legacy layout rotation is written only when the host's third flag is false.
      if(!flag2) {
        A_0.WriteAngleAttribute("rot", num);
        string text = flag ? "wordArtVert" : "horz";
        A_0.WriteStringAttribute("vert", text);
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
        A_0.WriteStringAttribute("vert", text);
      if(properties != null) {
        WriteInset(A_0, "lIns", properties, PropertyBag.LinePropertyId.Id0081);  // left
        WriteInset(A_0, "tIns", properties, PropertyBag.LinePropertyId.Id0082);  // top
        WriteInset(A_0, "rIns", properties, PropertyBag.LinePropertyId.Id0083);  // right
        WriteInset(A_0, "bIns", properties, PropertyBag.LinePropertyId.Id0084);  // bottom
      }
      // Always written as false; the reader ignores it.
      A_0.WriteBoolAttribute("rtlCol", false);
      text = null;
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
        A_0.WriteStringAttribute("anchor", text);
      if(properties != null && properties.GetAutoSize())
        A_0.WriteToggleElementNs("a", "spAutoFit", true);
    }
    A_0.CloseElement();
  }

  internal void BeginParagraphs(ElementReader A_0) {
    ParagraphElementHandler handler = new ParagraphElementHandler();
    handler.owner = this;
    handler.reader = A_0;
    handler.paragraphState = handler.reader.StyleTable;
    handler.paragraphState.ResetState(GetDefaultRunFormat(true));
    handler.reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(handler.HandleParagraphElement));
  }

  /// <summary>
  /// Only acts when a format is pending; in the legacy layout the pending format is first copied
  /// and kept in the state, then runs past the first are dropped and both pending entries cleared.
  /// </summary>
  private void FlushPendingFormat(LayoutState A_0) {
    if(A_0.CachedNode != null) {
      if(A_0.Active)
        A_0.PendingNode = Worksheet2.GetParentWorkbook().GetStyleCollection().TakeFor(A_0.CachedNode);
      TrimRuns(false);
      A_0.CachedNode = null;
      A_0.SecondaryNode = null;
    }
  }

  /// <summary>
  /// Writes one paragraph for characters [A_1, A_2). A_3 indexes the run to start from and is
  /// advanced so the next paragraph does not rescan finished runs.
  /// </summary>
  private void WriteParagraph(ElementWriter2 A_0, int A_1, int A_2, ref int A_3) {
    A_0.WriteStartNsElement("a", "p");
    bool flag = UseLegacyLayout;
    CellFormat defaultFormat = GetDefaultRunFormat(true);
    WriteParagraphProperties(A_0, defaultFormat, flag);
    if(runs != null) {
      int num = A_2 - A_1;
      int num2 = runs.Length;
      for(int i = A_3; i < num2; i++) {
        int num3 = runs[i].Position();
        // Runs that start before the paragraph are skipped, except the last one, which is moved to
        // the paragraph start so it still formats it.
        if(num3 < A_1) {
          if(i + 1 < num2)
            continue;
          num3 = A_1;
        }
        else if(num3 > A_1) {
          num3 = A_1;
          i--;
        }
        if(num3 >= A_2) {
          // A run that would start at or past the paragraph end becomes the end-of-paragraph
          // properties instead of a text run.
          if(num == 0 || num3 >= A_2)
            WriteRunProperties(A_0, "endParaRPr", runs[i].Font(), defaultFormat, flag);
          break;
        }
        A_0.WriteStartNsElement("a", "r");
        CellFormat runFormat = runs[i].Font();
        WriteRunProperties(A_0, "rPr", runFormat, defaultFormat, flag);
        int num4 = i + 1;
        int num5;
        if(num4 < num2) {
          num5 = runs[num4].Position();
          // The run's text is cut at the paragraph end even if the next run starts later.
          num5 = Math.Min(num5, A_2);
          A_3 = num4;
        }
        else
          num5 = A_2;

        if(num5 > A_1) {
          A_0.WriteStartNsElement("a", "t");
          A_0.WriteBufferRange(ref content, A_1, num5 - A_1);
          A_1 = num5;
          A_0.CloseElement();
        }

        A_0.CloseElement();
      }
    }
    A_0.CloseElement();
  }

  private static string AlignmentToString(ParagraphFlags A_0) {
    switch(A_0) {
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
    // Any value outside the five known alignments is written as left.
    return "l";
  }

  private static ParagraphFlags ParseAlignment(string A_0) {
    if(!(A_0 == "dist")) {
      if(!(A_0 == "just")) {
        if(!(A_0 == "ctr")) {
          if(!(A_0 == "l")) {
            if(A_0 == "r")
              return ParagraphFlags.HorizontalRight;
            // Unknown alignment values are read as left.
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

  private void ReadParagraphProperties(ElementReader A_0) {
    ParagraphPropertiesHandler handler = new ParagraphPropertiesHandler();
    handler.owner = this;
    handler.reader = A_0;
    // Clears the state's last run format before reading, so the first run of the paragraph is
    // always added.
    handler.reader.StyleTable.SecondaryNode = null;
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleParagraphProperty));
    handler.reader.ReadChildren(new ReaderCallback(handler.HandleDefaultRunProperties));
  }

  private void WriteParagraphProperties(ElementWriter2 A_0, CellFormat A_1, bool A_2) {
    A_0.WriteStartNsElement("a", "pPr");
    if(A_2) {
      // In the legacy layout centered text omits algn, and an empty body keeps the first run's
      // format in defRPr so it survives a round trip.
      if(HorizontalAlignment != HAlign.Center)
        A_0.WriteStringAttribute("algn", TextBody.AlignmentToString(flags & ParagraphFlags.HorizontalDistributed));
      if(HasRuns && !HasText)
        WriteRunProperties(A_0, "defRPr", FirstRun, A_1, A_2);
      else {
        A_0.WriteStartNsElement("a", "defRPr");
        A_0.CloseElement();
      }
    }
    else
      A_0.WriteStringAttribute("algn", TextBody.AlignmentToString(flags & ParagraphFlags.HorizontalDistributed));
    A_0.CloseElement();
  }

  private void ReadRunProperties(ElementReader A_0, bool A_1) {
    RunPropertiesHandler handler = new RunPropertiesHandler();
    handler.owner = this;
    handler.reader = A_0;
    LayoutState paragraphState = handler.reader.StyleTable;
    handler.runFormat = CreateRunFormat(paragraphState);
    handler.reader.ReadAttributes(new ReaderCallback(handler.HandleRunProperty));
    handler.reader.ReadChildren(new ReaderCallback(handler.HandleRunFontOrFill));
    paragraphState.PrimaryNode = handler.runFormat;
    if(A_1)
      AddRun(paragraphState, handler.runFormat);
  }

  private void WriteRunProperties(ElementWriter2 A_0, string A_1, CellFormat A_2, CellFormat A_3, bool A_4) {
    bool flag;
    // With no custom host format and a run equal to the default, an empty element is written.
    if(!(flag = host.HasCustomRunFormat(false)) && A_3 == A_2) {
      A_0.WriteStartNsElement("a", A_1);
      A_0.CloseElement();
      return;
    }

    A_0.WriteStartNsElement("a", A_1);

    if(!A_4)
      A_0.WriteStringAttribute("lang", "en-US");
    if(flag || A_3.GetSize() != A_2.GetSize())
      A_0.WriteIntAttribute("sz", A_2.GetSize() * 5);
    if(flag || A_3.IsBold() != A_2.IsBold())
      A_0.WriteBoolAttribute("b", A_2.IsBold());
    // Italic, underline, strike and baseline are written only when set, since a run without them
    // matches the default.
    if(A_2.IsItalic())
      A_0.WriteBoolAttribute("i", A_2.IsItalic());
    if(A_2.GetUnderlineStyle() != UnderlineStyle.None) {
      string text = null;
      switch(A_2.GetUnderlineStyle()) {
        case UnderlineStyle.Single:
          text = "sng";
          break;
        case UnderlineStyle.Double:
          text = "dbl";
          break;
      }
      if(text != null)
        A_0.WriteStringAttribute("u", text);
    }
    if(A_2.IsStrikethrough())
      A_0.WriteStringAttribute("strike", "sngStrike");
    int num = 0;
    if(A_2.IsSubscript())
      num = -25000;
    else if(A_2.IsSuperscript())
      num = 30000;
    if(num != 0)
      A_0.WriteIntAttribute("baseline", num);
    if(ColorValue2.AreDifferent(A_3.GetColor(), A_2.GetColor())) {
      A_0.WriteStartNsElement("a", "solidFill");
      ColorValue.ColorIo.Write(A_2.GetColor().ToShapeColor(Worksheet2.GetParentWorkbook(), true), A_0);
      A_0.CloseElement();
    }
    if(A_3.GetName() != A_2.GetName()) {
      A_0.WriteStartNsElement("a", "latin");
      A_0.WriteStringAttribute("typeface", A_2.GetName());
      A_0.CloseElement();
    }

    A_0.CloseElement();
  }

  internal void ApplyColor(BiffRecordWriter A_0, int A_1, bool A_2) {
    CellFormat format = A_0.GetSheetReference();
    CellFormat.ItemZetaRecord formats = Worksheet2.GetParentWorkbook().GetStyleCollection();
    CellFormat updated = formats.TakeFor(format);
    // A_1 packs red, green and blue in bits 16-23, 8-15 and 0-7; for example 0x336699 gives 51,
    // 102, 153.
    updated.SetColor(ColorValue2.FromRgb((A_1 >> 16) & 255, (A_1 >> 8) & 255, A_1 & 255));
    format = formats.Swap(updated);
    if(A_2)
      format.method_17();
    SetSingleRun(format);
  }

  internal void WriteDefaultRunProperties(BiffRecordWriter A_0) {
    if(HasRuns) {
      CellFormat format = FirstRun;
      // Written only when the first run's format differs from the default or the host forces
      // custom formats.
      if(host.HasCustomRunFormat(true) || format != GetDefaultRunFormat(false)) {
        A_0.WriteRecordHeader(BiffRecordWriter.RecordType2.FontX);
        A_0.WriteSheetReference(format);
        A_0.FinishRecord();
      }
    }
  }

  internal void ReadRuns(BiffRecordWriter A_0) {
    ushort num = A_0.ReadUInt16();
    // The count is read as unsigned, so up to 65535 runs; an empty record gives an empty, non-null
    // array.
    runs = new CharBuffer.TextRun[num];
    for(int i = 0; i < num; i++) {
      int num2 = A_0.ReadInt16();
      CellFormat format = A_0.GetSheetReference();
      runs[i] = new CharBuffer.TextRun(num2, format);
    }
  }

  internal void WriteRuns(BiffRecordWriter A_0) {
    // A single run is already the default run, so the record is written only for two or more.
    if(HasMultipleRuns) {
      A_0.WriteRecordHeader(BiffRecordWriter.RecordType2.AlRuns);
      int num = runs.Length;
      A_0.WriteShort(num);
      for(int i = 0; i < num; i++) {
        A_0.WriteShort(runs[i].Position());
        A_0.WriteSheetReference(runs[i].Font());
      }
      A_0.FinishRecord();
    }
  }

  internal void ReadBinary(BiffRecordWriter A_0) {
    flags = (ParagraphFlags) A_0.ReadUInt16();
    orientationKind = (TextOrientationKind) A_0.ReadUInt16();
    A_0.SkipBytes(6); // reserved
    int num = A_0.ReadUInt16();
    // The run block size is stored in bytes; 8 bytes per entry gives the run count.
    int num2 = A_0.ReadUInt16() / 8;
    A_0.SkipBytes(4); // reserved
    // Any bytes left in the header record are skipped so reading starts at the continuation data.
    if(A_0.AvailableBytes() != 0)
      A_0.SkipBytes(A_0.AvailableBytes());
    if(num != 0 || num2 != 0) {
      int num3 = A_0.ReadByte();
      A_0.ReadContinuedFlags(num, num3, ref content);
      runs = new CharBuffer.TextRun[num2];
      for(int i = 0; i < num2; i++) {
        int num4 = A_0.ReadUInt16();
        CellFormat format;
        if(i < num2 - 1) {
          format = A_0.GetSheetReference();
        }
        else {
          format = A_0.Tracker.Items737.method_0(0);
          A_0.SkipBytes(2); // reserved
        }
        runs[i] = new CharBuffer.TextRun(num4, format);
        format.method_17();
        A_0.SkipBytes(4); // reserved
      }
    }
  }

  internal TextOrientation Orientation {
    get {
      PropertyBag.GradientStopOps properties = host.Properties;
      // When the host has shape properties, orientation is taken from them and orientationKind is
      // ignored.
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
      // Values outside the four known kinds read as Vertical.
      return TextOrientation.Vertical;
    }
    set {
      switch(value) {
        case TextOrientation.Horizontal:
        // The binary format has only four kinds, so the far-east variants collapse onto Horizontal
        // and Vertical; the full value survives only in the shape properties.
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

  private void EnsureRuns(bool A_0) {
    // Empty text gets a default run only when A_0 asks for one; otherwise runs stays null.
    if(A_0 || content.Length() != 0) {
      if(runs == null) {
        runs = new CharBuffer.TextRun[1];
        Workbook2 workbook = host.Worksheet.parentWorkbook;
        CellFormat format = GetDefaultRunFormat(false);
        runs[0] = new CharBuffer.TextRun(0, format);
        format.method_17();
      }
    }
  }

  private void BeginRun(LayoutState A_0) {
    CellFormat format = CreateRunFormat(A_0);
    AddRun(A_0, format);
  }

  private void AddRun(LayoutState A_0, CellFormat A_1) {
    // The paragraph's pending format is merged in, the host adjusts it, and the result is passed
    // through the workbook's format table before comparing.
    if(A_0.PendingNode != null)
      A_1.MergeFrom(A_0.PendingNode);
    host.ApplyRunFormat(A_1);
    A_1 = Worksheet2.GetParentWorkbook().GetStyleCollection().Swap(A_1);
    // A run is added only when the format differs from the last one, so repeated identical formats
    // do not split runs; the run starts at the current text end.
    if(A_1 != A_0.SecondaryNode) {
      runs = CharBuffer.TextRun.DependentHasher.Append(runs, content.Length(), A_1);
      A_0.SecondaryNode = A_1;
    }
  }

  private CellFormat GetDefaultRunFormat(bool A_0) {
    return host.GetDefaultRunFormat(A_0);
  }

  private CellFormat CreateRunFormat(LayoutState A_0) {
    CellFormat format = Worksheet2.GetParentWorkbook().GetStyleCollection().TakeFor(A_0.CurrentNode);
    // In the legacy layout the copied format has two properties reset before the run's own
    // attributes are applied.
    if(A_0.Active) {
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
    return host.Worksheet.LastModifiedStamp();
  }

  void IFileStream.Read(out CharBuffer A_0, out CharBuffer.TextRun[] A_1) {
    GetContents(out A_0, out A_1);
  }

  void IFileStream.Write(ref CharBuffer A_0, CharBuffer.TextRun[] A_1) {
    // The incoming text replaces the current text only when it differs.
    if(!content.Equals(ref A_0))
      content.Assign(ref A_0);
    runs = A_1;
    // Run formats from the caller are taken as given; a default run is added only if none exist
    // and text is present.
    EnsureRuns(false);
    host.NotifyState(ObjectChangeKind.const_2);
  }

  internal void NotifyChanged() {
    host.Refresh();
  }

  internal bool UseLegacyLayout {
    get { return Host.UseLegacyLayout; }
  }

  internal ITextBodyHost Host {
    get { return host; }
  }
}
