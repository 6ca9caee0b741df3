/*
 * Carries a shape's layout and text for drawing. Four DoublePoint fields each pair a value in Y
 * with a limit in X, for left, width, right and height. A flag word backs the boolean properties.
 * Text lives in CharacterRuns, whose first style serves the single-font accessors. Reset calls
 * InitializeDefaults, which rebuilds flags, runs, alignment and sort key. ResetBounds, set_Content
 * and ApplyRuns call ResetDefaults, which sets IsFixed and clears geometry and effects. ApplyRuns
 * splits a CharBuffer into one style per run, and CopyFrom copies every field from another
 * element.
 */
using System.Diagnostics;
using SpreadsheetGear;

internal class ShapeElement : TabBarElement
{
    internal class ShapeElementList : UIElement.UIList<ShapeElement>
    {
        public ShapeElementList()
        {
        }

        /// <summary>
        /// Lets the list create new entries as ShapeElement instances.
        /// </summary>
        internal override UIElement CreateUIElement()
        {
            return new ShapeElement();
        }
    }

    /// <summary>
    /// InitializeDefaults starts this with the Grouped, Placed, Outlined, Multiline and Fixed bits
    /// set.
    /// </summary>
    private ShapeFlags flags;

    /// <summary>
    /// This and the next three points store the value in Y and its limit in X, and ResetDefaults
    /// clears all four.
    /// </summary>
    private DoublePoint leftPoint;

    private DoublePoint widthPoint;

    private DoublePoint rightPoint;

    private DoublePoint heightPoint;

    /// <summary>
    /// IsOverflowing adds X to RightLimit and Y to Right before comparing them with the element's
    /// size.
    /// </summary>
    private Vector4D effects;

    private HAlign horizontalAlign;

    private VAlign verticalAlign;

    private int rotation;

    /// <summary>
    /// int.MinValue marks "no key". InitializeDefaults sets it, and Offset leaves it unchanged.
    /// </summary>
    private int sortKey;

    private int padding;

    private int level;

    /// <summary>
    /// Created on the first InitializeDefaults and reused afterwards, so the formatting accessors
    /// need Reset to have run first.
    /// </summary>
    private CellStyle.CharacterRuns runs;

    /// <summary>
    /// The count of fills in this state is what RunCount reports.
    /// </summary>
    internal NumberFormat2.RenderState textFormat;

    internal int get_SortKey()
    {
        return this.sortKey;
    }

    internal void set_SortKey(int value)
    {
        this.sortKey = value;
    }

    internal double get_Width()
    {
        return this.widthPoint.Y();
    }

    internal void set_Width(double value)
    {
        this.widthPoint.Y(value);
    }

    internal double get_WidthLimit()
    {
        return this.widthPoint.X();
    }

    internal void set_WidthLimit(double value)
    {
        this.widthPoint.X(value);
    }

    internal double get_Height()
    {
        return this.heightPoint.Y();
    }

    internal void set_Height(double value)
    {
        this.heightPoint.Y(value);
    }

    internal double get_HeightLimit()
    {
        return this.heightPoint.X();
    }

    internal void set_HeightLimit(double value)
    {
        this.heightPoint.X(value);
    }

    internal int get_Level()
    {
        return this.level;
    }

    internal void set_Level(int value)
    {
        this.level = value;
    }

    internal string get_Title()
    {
        return this.get_Formatting().JoinedDisplayText;
    }

    /// <summary>
    /// Reads and writes the first style's FontColor. UsesDefaultFill compares this value with
    /// SystemColors.WindowText.
    /// </summary>
    internal Color get_FillColor()
    {
        return this.get_Style().FontColor;
    }

    internal void set_FillColor(Color value)
    {
        this.get_Style().FontColor = value;
    }

    internal string get_FontName()
    {
        return this.get_Style().FontName;
    }

    internal void set_FontName(string value)
    {
        this.get_Style().FontName = value;
    }

    /// <summary>
    /// Returns the number of runs, so IsFormatted is true for any count above zero.
    /// </summary>
    internal int get_StyleIndex()
    {
        return this.get_Formatting().Count;
    }

    internal CellStyle get_Style()
    {
        return this.get_Formatting().First;
    }

    internal CellStyle.CharacterRuns get_Formatting()
    {
        return this.runs;
    }

    internal float get_FontSize()
    {
        return this.get_Style().FontSize;
    }

    internal void set_FontSize(float value)
    {
        this.get_Style().FontSize = value;
    }

    internal FontStyle2 get_FontStyle()
    {
        return this.get_Style().Style;
    }

    internal void set_FontStyle(FontStyle2 value)
    {
        this.get_Style().Style = value;
    }

    internal HAlign get_HorizontalAlign()
    {
        return this.horizontalAlign;
    }

    internal void set_HorizontalAlign(HAlign value)
    {
        this.horizontalAlign = value;
    }

    /// <summary>
    /// Whether the text keeps the default colour, the window text colour.
    /// </summary>
    internal bool UsesDefaultFill()
    {
        return this.get_FillColor() == SystemColors.WindowText;
    }

    internal bool get_IsFormatted()
    {
        return this.get_StyleIndex() > 0;
    }

    /// <summary>
    /// True for nonzero rotations from -90 to 90 inclusive. For example, 45 and -90 give true,
    /// while 0 and 120 give false.
    /// </summary>
    internal bool get_IsRotated()
    {
        return this.rotation != 0 && -90 <= this.rotation && this.rotation <= 90;
    }

    internal bool get_IsQuarterTurn()
    {
        return this.rotation == -90 || this.rotation == 90;
    }

    internal bool get_HasCharacters()
    {
        return this.get_RunCount() > 0;
    }

    internal bool get_IsAutoSized()
    {
        return this.get_Style().HasText;
    }

    internal bool get_IsUnrotated()
    {
        return this.rotation == 255;
    }

    internal bool get_IsEnabled()
    {
        return (this.flags & ShapeFlags.flag_12) != 0;
    }

    internal void set_IsEnabled(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_12;
            return;
        }
        this.flags &= ~ShapeFlags.flag_12;
    }

    internal bool get_IsSelected()
    {
        return (this.flags & ShapeFlags.flag_1) != 0;
    }

    internal void set_IsSelected(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_1;
            return;
        }
        this.flags &= ~ShapeFlags.flag_1;
    }

    internal bool get_IsGrouped()
    {
        return (this.flags & ShapeFlags.flag_2) != 0;
    }

    internal void set_IsGrouped(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_2;
            return;
        }
        this.flags &= ~ShapeFlags.flag_2;
    }

    internal bool get_IsPlaced()
    {
        return (this.flags & ShapeFlags.flag_3) != 0;
    }

    internal void set_IsPlaced(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_3;
            return;
        }
        this.flags &= ~ShapeFlags.flag_3;
    }

    internal bool get_IsMirrored()
    {
        return (this.flags & ShapeFlags.flag_14) != 0;
    }

    internal void set_IsMirrored(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_14;
            return;
        }
        this.flags &= ~ShapeFlags.flag_14;
    }

    internal bool get_IsFlipped()
    {
        return (this.flags & ShapeFlags.flag_11) != 0;
    }

    internal void set_IsFlipped(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_11;
            return;
        }
        this.flags &= ~ShapeFlags.flag_11;
    }

    internal bool get_CanEdit()
    {
        return true;
    }

    internal bool get_IsFixed()
    {
        return (this.flags & ShapeFlags.flag_13) != 0;
    }

    /// <summary>
    /// Setting this bit also clears the IsMirrored bit; clearing it leaves IsMirrored as it was.
    /// </summary>
    internal void set_IsFixed(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_13;
            this.flags &= ~ShapeFlags.flag_14;
            return;
        }
        this.flags &= ~ShapeFlags.flag_13;
    }

    /// <summary>
    /// AcceptVisitor draws the element only when this holds, that is, when it is fixed and its
    /// first style reports HasText.
    /// </summary>
    internal bool get_IsFixedPosition()
    {
        return this.get_IsFixed() && this.get_IsAutoSized();
    }

    internal bool get_IsSticky()
    {
        return (this.flags & ShapeFlags.flag_4) != 0;
    }

    internal void set_IsSticky(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_4;
            return;
        }
        this.flags &= ~ShapeFlags.flag_4;
    }

    internal bool get_IsRelative()
    {
        return (this.flags & ShapeFlags.flag_5) != 0;
    }

    internal void set_IsRelative(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_5;
            return;
        }
        this.flags &= ~ShapeFlags.flag_5;
    }

    internal bool get_IsClipped()
    {
        return (this.flags & ShapeFlags.flag_6) != 0;
    }

    internal void set_IsClipped(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_6;
            return;
        }
        this.flags &= ~ShapeFlags.flag_6;
    }

    internal bool get_IsShadowed()
    {
        return (this.flags & ShapeFlags.flag_7) != 0;
    }

    internal void set_IsShadowed(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_7;
            return;
        }
        this.flags &= ~ShapeFlags.flag_7;
    }

    internal bool get_IsSnapped()
    {
        return (this.flags & ShapeFlags.flag_8) != 0;
    }

    internal void set_IsSnapped(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_8;
            return;
        }
        this.flags &= ~ShapeFlags.flag_8;
    }

    /// <summary>
    /// The Outlined bit alone reads false unless the Multiline bit is also set.
    /// </summary>
    internal bool get_IsOutlined()
    {
        return this.get_IsMultiline() && (this.flags & ShapeFlags.flag_9) != 0;
    }

    internal void set_IsOutlined(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_9;
            return;
        }
        this.flags &= ~ShapeFlags.flag_9;
    }

    internal bool get_IsMultiline()
    {
        return (this.flags & ShapeFlags.flag_10) != 0;
    }

    internal void set_IsMultiline(bool value)
    {
        if (value)
        {
            this.flags |= ShapeFlags.flag_10;
            return;
        }
        this.flags &= ~ShapeFlags.flag_10;
    }

    internal int get_Padding()
    {
        return this.padding;
    }

    internal void set_Padding(int value)
    {
        this.padding = value;
    }

    internal Vector4D get_Effects()
    {
        return this.effects;
    }

    internal void set_Effects(Vector4D value)
    {
        this.effects = value;
    }

    internal int get_Rotation()
    {
        return this.rotation;
    }

    internal void set_Rotation(int value)
    {
        this.rotation = value;
    }

    /// <summary>
    /// When runs exist, the last character is dropped, so "Abc" becomes "Ab". Text must then be
    /// non-empty, or Remove receives index -1 and throws.
    /// </summary>
    internal string get_DisplayText()
    {
        string text = this.get_Content();
        if (this.get_HasCharacters())
        {
            int index = text.Length - 1;
            text = text.Remove(index, 1);
        }
        return text;
    }

    /// <summary>
    /// Negates the rotation, so 30 gives -30.
    /// </summary>
    internal int get_ReverseRotation()
    {
        return -this.rotation;
    }

    internal int get_RunCount()
    {
        return this.textFormat.GetFillCount();
    }

    internal string get_Content()
    {
        return this.get_Formatting().JoinedText;
    }

    /// <summary>
    /// Replacing the text also runs ResetDefaults, which sets IsFixed and clears geometry and
    /// effects.
    /// </summary>
    internal void set_Content(string value)
    {
        this.get_Style().Text = value;
        this.ResetDefaults();
    }

    internal double get_Left()
    {
        return this.leftPoint.Y();
    }

    internal void set_Left(double value)
    {
        this.leftPoint.Y(value);
    }

    internal double get_LeftLimit()
    {
        return this.leftPoint.X();
    }

    internal void set_LeftLimit(double value)
    {
        this.leftPoint.X(value);
    }

    internal double get_Right()
    {
        return this.rightPoint.Y();
    }

    internal void set_Right(double value)
    {
        this.rightPoint.Y(value);
    }

    internal double get_RightLimit()
    {
        return this.rightPoint.X();
    }

    internal void set_RightLimit(double value)
    {
        this.rightPoint.X(value);
    }

    internal override ElementKind GetElementKind()
    {
        return ElementKind.const_18;
    }

    internal bool get_HasSortKey()
    {
        return this.sortKey != -2147483648;
    }

    /// <summary>
    /// Requires IsPlaced. Then selection, rotation, or an extent beyond the size is enough. For
    /// example, RightLimit 90 plus effects X 15 makes 105, which exceeds a Width() of 100 and gives
    /// true.
    /// </summary>
    internal bool IsOverflowing()
    {
        return this.get_IsPlaced() && (this.get_IsSelected() || this.get_IsRotated() || this.get_RightLimit() + this.get_Effects().GetX() > this.Width() || this.get_Right() + this.get_Effects().GetY() > this.Height());
    }

    internal VAlign get_VerticalAlign()
    {
        return this.verticalAlign;
    }

    internal void set_VerticalAlign(VAlign value)
    {
        this.verticalAlign = value;
    }

    [Conditional("DEBUG")]
    internal void TraceState()
    {
    }

    internal void AcceptVisitor(RenderContext context)
    {
        if (this.get_IsFixedPosition())
        {
            context.DrawObject(this);
        }
    }

    /// <summary>
    /// ResetDefaults runs first and sets IsFixed, so AcceptVisitor then draws whenever the first
    /// style has text. Both limits are written after that clearing, so they survive it.
    /// </summary>
    internal void PrepareForVisit(RenderContext context)
    {
        this.ResetDefaults();
        this.set_WidthLimit(this.Width());
        // set_Width receives Height() here, while set_WidthLimit receives Width().
        this.set_Width(this.Height());
        this.AcceptVisitor(context);
    }

    /// <summary>
    /// element must be a ShapeElement, or other is null and the next line throws. Runs are copied
    /// into this element's existing list, so it must already have been initialized.
    /// </summary>
    internal override void CopyFrom(UIElement element)
    {
        base.CopyFrom(element);
        ShapeElement other = element as ShapeElement;
        this.runs.CopyFrom(other.runs);
        this.textFormat.CopyFrom(ref other.textFormat);
        this.flags = other.flags;
        this.leftPoint = other.leftPoint;
        this.widthPoint = other.widthPoint;
        this.rightPoint = other.rightPoint;
        this.heightPoint = other.heightPoint;
        this.effects = other.effects;
        this.horizontalAlign = other.horizontalAlign;
        this.verticalAlign = other.verticalAlign;
        this.rotation = other.rotation;
        this.sortKey = other.sortKey;
        this.padding = other.padding;
        this.level = other.level;
    }

    internal int GetCharacterIndex(int index)
    {
        return this.textFormat.GetFillPosition(index);
    }

    /// <summary>
    /// Reset rebuilds everything through InitializeDefaults, while ResetBounds only reapplies
    /// ResetDefaults and keeps flags, runs and alignment apart from IsFixed.
    /// </summary>
    internal override void Reset()
    {
        base.Reset();
        this.InitializeDefaults();
    }

    internal override void ResetBounds()
    {
        base.ResetBounds();
        this.ResetDefaults();
    }

    internal void ResetDefaults()
    {
        this.set_IsFixed(true);
        this.leftPoint = DoublePoint.Empty;
        this.widthPoint = DoublePoint.Empty;
        this.rightPoint = DoublePoint.Empty;
        this.heightPoint = DoublePoint.Empty;
        this.effects = Vector4D.Empty;
    }

    /// <summary>
    /// Leaves exactly one run, centred alignment, no rotation and no sort key. The runs object is
    /// created only when missing, so existing references stay valid.
    /// </summary>
    internal void InitializeDefaults()
    {
        this.flags = (ShapeFlags.flag_2 | ShapeFlags.flag_3 | ShapeFlags.flag_9 | ShapeFlags.flag_10 | ShapeFlags.flag_13);
        if (this.runs == null)
        {
            this.runs = new CellStyle.CharacterRuns(this);
        }
        this.runs.ResetRuns(1);
        this.textFormat.Reset();
        this.horizontalAlign = HAlign.Center;
        this.verticalAlign = VAlign.Center;
        this.rotation = 0;
        this.sortKey = int.MinValue;
        this.padding = 0;
        this.level = 0;
    }

    /// <summary>
    /// Only a real sort key moves, and only horizontally: key 100 with dx 5 becomes 105. The
    /// int.MinValue marker is skipped so it keeps meaning "no key".
    /// </summary>
    internal override void Offset(int dx, int dy)
    {
        base.Offset(dx, dy);
        if (this.get_HasSortKey())
        {
            this.sortKey += dx;
        }
    }

    /// <summary>
    /// These font setters affect only the first style, not later runs.
    /// </summary>
    internal void SetFont(string name, float size, FontStyle2 style, Color color)
    {
        this.get_Style().SetAll(name, size, style, color);
    }

    internal void ApplyFont(IFont font)
    {
        this.get_Style().FromFont(font);
    }

    internal void ApplyFontToSelection(IFont font)
    {
        this.get_Style().FromFontKeepingColor(font);
    }

    internal void ApplyRichText(CellFormat format)
    {
        this.get_Style().FromTextSource(format);
    }

    internal void LoadTextFrame(SpreadsheetGear.Shapes.ITextFrame textFrame)
    {
        CharBuffer buffer;
        CharBuffer.TextRun[] textRuns;
        ColorPalette.GetTextRuns(textFrame, out buffer, out textRuns);
        this.ApplyRuns(ref buffer, textRuns);
    }

    /// <summary>
    /// PrependRunSegment receives the array by ref and may replace it before the runs are applied.
    /// </summary>
    internal void LoadRuns(ref CharBuffer buffer, CharBuffer.TextRun[] textRuns, CellFormat format)
    {
        ColorPalette.PrependRunSegment(ref textRuns, format);
        this.ApplyRuns(ref buffer, textRuns);
    }

    /// <summary>
    /// Needs at least one run. Trailing runs at or past the text end are dropped: text length 10
    /// with runs at 0, 4 and 10 leaves two styles, for [0,4) and [4,10). The first style always
    /// starts at character 0, whatever the first run's position.
    /// </summary>
    internal void ApplyRuns(ref CharBuffer buffer, CharBuffer.TextRun[] textRuns)
    {
        int count = textRuns.Length;
        int textLength = buffer.Length();
        while (count > 1 && textRuns[count - 1].Position() >= textLength)
        {
            count--;
        }
        if (count > 1)
        {
            this.get_Formatting().ResetRuns(count);
            int start = 0;
            for (int i = 0; i < count; i++)
            {
                int next = i + 1;
                int end = (next < count) ? textRuns[next].Position() : textLength;
                int length = end - start;
                CellStyle style = this.get_Formatting()[i];
                style.FromTextSource(textRuns[i].Font());
                style.Text = buffer.ToString(start, length);
                start = end;
            }
            // The multi-run path calls ResetDefaults directly; the single-run path gets the same
            // reset through set_Content.
            this.ResetDefaults();
            return;
        }
        this.ApplyRichText(textRuns[0].Font());
        this.set_Content(buffer.ToString());
    }
}
