/*
 * Keeps a chart element's layout as fractions of the chart area (left, top, width, height), with
 * separate auto-position and auto-size flags, and converts it to and from two stored forms. Binary
 * records are read raw into ManualLayoutData and held until LoadLayout turns them into fractions,
 * after which the raw data is dropped. The Write* methods produce records again, from the raw data
 * if still held or else from the current fractions. XML layout elements are parsed through the
 * nested handler classes and written by WriteLayout. The scaled getters and setters convert
 * fractions to and from chart-area units after asking the host's chart to recalculate, and when
 * layoutTarget is inner the values live on a nested ElementLayout.
 */
using SpreadsheetGear.Charts;
using System;
using System.Diagnostics;

internal class ElementLayout
{
    /// <summary>
    /// Passed on to the inner layout when GetOrCreateInnerLayout creates it; Reset sets it to null.
    /// </summary>
    private ElementLayout.IChartHost host;
    /// <summary>
    /// Second layout used when target is Mark.Clear (XML layoutTarget inner); created lazily and
    /// may be null.
    /// </summary>
    private ElementLayout innerLayout;
    /// <summary>
    /// Raw values from a binary record, kept until LoadLayout converts them; null once consumed or
    /// when never read.
    /// </summary>
    private ElementLayout.ManualLayoutData primaryData;
    private ElementLayout.ManualLayoutData secondaryData;
    /// <summary>
    /// Side.Front is written as edge; ClampValues keeps left and top inside the area only in that
    /// mode.
    /// </summary>
    private Side xMode;
    private Side yMode;
    private Mark target;
    /// <summary>
    /// Fractions of the chart area, not area units; width and height are clamped to 0..1 by
    /// ClampValues.
    /// </summary>
    private double left;
    private double top;
    private double width;
    private double height;
    private bool autoPosition;
    private bool autoSize;
    /// <summary>
    /// Backs the overlay flag; WriteOverlay writes its negation.
    /// </summary>
    private bool isEnabled;

    internal ChartElementPosition GetPosition()
    {
      // Converts any pending binary data first so the answer reflects it; Custom is returned when
      // either auto flag is off.
      this.LoadLayout();
      if (!this.IsAutomatic())
        return ChartElementPosition.Custom;
      return ChartElementPosition.Automatic;
    }

    internal void SetPosition(ChartElementPosition position)
    {
      // An unchanged position sends no change notification; validation runs after this comparison,
      // so only a differing value is validated.
      if (this.GetPosition() == position)
        return;
      ChartPositionHelper.ValidateChartElementPosition(position);
      if (position == ChartElementPosition.Automatic)
      {
        // Automatic turns both flags on and resets any inner layout; Custom turns both off but
        // keeps the current fractions, which then act as the manual layout.
        this.SetAutomatic(true);
        this.ResetInnerLayout();
      }
      else
        this.SetAutomatic(false);
      this.NotifyChanged(CellEventKind.const_9, EffectFlags.Blur | EffectFlags.Emboss);
    }

    internal double GetScaledHeight()
    {
      // Recalculates first so the chart area size is current; a fraction of 0.25 on an area height
      // of 400 gives 100.
      this.EnsureLayoutUpdated();
      return this.height * this.GetAreaHeight();
    }

    internal void SetScaledHeight(double value)
    {
      this.EnsureLayoutUpdated();
      // Divides by the area height floored at 1, so a zero-height area causes no division by zero;
      // only autoSize is cleared and the position is kept.
      this.height = value / this.GetSafeAreaHeight();
      this.autoSize = false;
      // The inner layout is reset and the target returned to outer so the new value applies to
      // this layout; clamping comes last so the fraction stays within 0..1.
      this.ResetInnerLayout();
      this.ClampValues();
      this.NotifyChanged(CellEventKind.const_10, EffectFlags.Blur);
    }

    internal bool IsOverlay()
    {
      return this.OverlayFlag();
    }

    internal void SetOverlay(bool value)
    {
      // Only the worksheet requirement is checked, with no recalculation, since the area size is
      // not used here.
      this.EnsureChartUpdated();
      this.SetOverlayFlag(value);
      this.NotifyChanged(CellEventKind.const_9, EffectFlags.Blur | EffectFlags.Emboss);
    }

    internal double GetScaledLeft()
    {
      this.EnsureLayoutUpdated();
      // Left is stored relative to the full area, so the plot area's X inset is subtracted to give
      // the caller's coordinate.
      return this.left * this.GetAreaWidth() - this.GetPlotArea().GetInsetX();
    }

    internal void SetScaledLeft(double value)
    {
      this.EnsureLayoutUpdated();
      double num = this.GetSafeAreaWidth();
      double x = this.GetPlotArea().GetInsetX();
      // Inverse of GetScaledLeft: with area width 500 and inset 10, a value of 90 becomes 90/500 +
      // 10/500 = 0.2, and GetScaledLeft gives back 0.2*500 - 10 = 90. The round trip holds only
      // while the area width is at least 1.
      this.left = value / num;
      this.left += x / num;
      this.autoPosition = false;
      this.ResetInnerLayout();
      this.ClampValues();
      this.NotifyChanged(CellEventKind.const_10, EffectFlags.Blur);
    }

    internal double GetScaledTop()
    {
      this.EnsureLayoutUpdated();
      return this.top * this.GetAreaHeight() - this.GetPlotArea().GetInsetY();
    }

    internal void SetScaledTop(double value)
    {
      this.EnsureLayoutUpdated();
      double num = this.GetSafeAreaHeight();
      double y = this.GetPlotArea().GetInsetY();
      // Same conversion as SetScaledLeft, using the area height and the Y inset.
      this.top = value / num;
      this.top += y / num;
      this.autoPosition = false;
      this.ResetInnerLayout();
      this.ClampValues();
      this.NotifyChanged(CellEventKind.const_10, EffectFlags.Blur);
    }

    internal double GetScaledWidth()
    {
      this.EnsureLayoutUpdated();
      return this.width * this.GetAreaWidth();
    }

    internal void SetScaledWidth(double value)
    {
      this.EnsureLayoutUpdated();
      this.width = value / this.GetSafeAreaWidth();
      this.autoSize = false;
      this.ResetInnerLayout();
      this.ClampValues();
      this.NotifyChanged(CellEventKind.const_10, EffectFlags.Blur);
    }

    internal bool HasPrimaryData()
    {
      return this.primaryData != null;
    }

    internal bool HasSecondaryData()
    {
      return this.secondaryData != null;
    }

    /// <summary>
    /// True if either raw record is present; LoadLayout uses the primary one when both exist.
    /// </summary>
    internal bool HasData()
    {
      if (!this.HasPrimaryData())
        return this.HasSecondaryData();
      return true;
    }

    internal bool HasInnerLayout()
    {
      return this.innerLayout != null;
    }

    internal bool OverlayFlag()
    {
      return this.isEnabled;
    }

    internal void SetOverlayFlag(bool value)
    {
      this.isEnabled = value;
    }

    /// <summary>
    /// Automatic only when both position and size are automatic.
    /// </summary>
    internal bool IsAutomatic()
    {
      if (this.autoPosition)
        return this.autoSize;
      return false;
    }

    internal void SetAutomatic(bool value)
    {
      this.autoPosition = this.autoSize = value;
    }

    internal bool IsAutoPosition()
    {
      return this.autoPosition;
    }

    internal void SetAutoPosition(bool value)
    {
      this.autoPosition = value;
    }

    internal bool IsAutoSize()
    {
      return this.autoSize;
    }

    internal void SetAutoSize(bool value)
    {
      this.autoSize = value;
    }

    internal bool IsPositionZero()
    {
      if (this.left == 0.0)
        return this.top == 0.0;
      return false;
    }

    internal bool IsSizeZero()
    {
      if (this.width == 0.0)
        return this.height == 0.0;
      return false;
    }

    internal bool IsEffectivelyEmpty()
    {
      // Returns true when any checked position or size is all zero. With an auto flag set, both
      // this layout and the inner layout are checked; otherwise only this layout is checked when
      // the target is inner, and only the inner layout when it is not. The branches that read
      // innerLayout need it to be non-null.
      bool flag = false;
      if (this.IsAutoPosition())
        flag |= this.IsPositionZero() || this.innerLayout.IsPositionZero();
      else if (this.IsInnerTarget())
        flag |= this.IsPositionZero();
      else
        flag |= this.innerLayout.IsPositionZero();
      if (this.IsAutoSize())
        flag |= this.IsSizeZero() || this.innerLayout.IsSizeZero();
      else if (this.IsInnerTarget())
        flag |= this.IsSizeZero();
      else
        flag |= this.innerLayout.IsSizeZero();
      return flag;
    }

    internal bool IsInnerTarget()
    {
      // Mark.Clear is what ReadTarget produces for the XML value inner.
      return this.target == Mark.Clear;
    }

    internal ElementLayout GetInnerLayout()
    {
      return this.innerLayout;
    }

    internal Mark GetTarget()
    {
      return this.target;
    }

    internal void SetTarget(Mark value)
    {
      this.target = value;
    }

    internal double GetHeight()
    {
      return this.height;
    }

    internal void SetHeight(double value)
    {
      this.height = value;
    }

    internal double GetLeft()
    {
      return this.left;
    }

    internal void SetLeft(double value)
    {
      this.left = value;
    }

    internal double GetTop()
    {
      return this.top;
    }

    internal void SetTop(double value)
    {
      this.top = value;
    }

    internal double GetWidth()
    {
      return this.width;
    }

    internal void SetWidth(double value)
    {
      this.width = value;
    }

    [Conditional("DEBUG")]
    internal void DebugDump()
    {
      // Compiled out of non-DEBUG builds; does nothing unless the host is a ChartDebugView.
      if (!(this.host is ChartAdapter.ChartDebugView))
        return;
      ((ChartAdapter.ChartDebugView) this.host).GetInnerLayout();
    }

    internal void ClampValues()
    {
      // Size is clamped first because the left and top bounds depend on it.
      this.width = Math.Min(this.width, 1.0);
      this.width = Math.Max(this.width, 0.0);
      this.height = Math.Min(this.height, 1.0);
      this.height = Math.Max(this.height, 0.0);
      if (this.xMode == Side.Front)
      {
        // In edge mode left is kept within 0..1-width, e.g. width 0.3 and left 0.9 give left 0.7;
        // in factor mode left and top are not touched.
        this.left = Math.Min(this.left, 1.0 - this.width);
        this.left = Math.Max(this.left, 0.0);
      }
      if (this.yMode != Side.Front)
        return;
      this.top = Math.Min(this.top, 1.0 - this.height);
      this.top = Math.Max(this.top, 0.0);
    }

    internal void CopyFrom(ElementLayout source)
    {
      // The host is not copied; nested objects are copied into existing or newly created ones on
      // this layout, and dropped when the source has none.
      this.autoPosition = source.autoPosition;
      this.autoSize = source.autoSize;
      this.isEnabled = source.isEnabled;
      this.left = source.left;
      this.top = source.top;
      this.width = source.width;
      this.height = source.height;
      this.xMode = source.xMode;
      this.yMode = source.yMode;
      this.target = source.target;
      if (source.HasPrimaryData())
        this.GetOrCreatePrimaryData().CopyFrom(source.primaryData);
      else
        this.primaryData = null;
      if (source.HasSecondaryData())
        this.GetOrCreateSecondaryData().CopyFrom(source.secondaryData);
      else
        this.secondaryData = null;
      if (source.HasInnerLayout())
        this.GetOrCreateInnerLayout().CopyFrom(source.innerLayout);
      else
        this.innerLayout = null;
    }

    internal void Reset()
    {
      // Detaches this layout and, recursively, its inner layout from the host; fractions and flags
      // are left as they are.
      this.ClearData();
      this.host = null;
      if (!this.HasInnerLayout())
        return;
      this.innerLayout.Reset();
      this.innerLayout = null;
    }

    internal void ResetToDefaults()
    {
      // Defaults are zero fractions, all auto flags and the overlay flag on, edge modes and the
      // outer target; applied to the inner layout whenever a scaled setter or SetPosition changes
      // the outer one.
      this.primaryData = null;
      this.secondaryData = null;
      this.height = this.width = this.top = this.left = 0.0f;
      this.isEnabled = this.autoSize = this.autoPosition = true;
      this.yMode = Side.Front;
      this.xMode = Side.Front;
      this.target = Mark.Set;
    }

    internal ElementLayout GetOrCreateInnerLayout()
    {
      if (!this.HasInnerLayout())
        this.innerLayout = new ElementLayout(this.host);
      return this.innerLayout;
    }

    internal void ClearData()
    {
      this.primaryData = null;
      this.secondaryData = null;
    }

    internal void LoadLayout()
    {
      if (this.HasData())
      {
        // Primary data wins when both records are present.
        ElementLayout.ManualLayoutData data = this.primaryData ?? this.secondaryData;
        // Without a loaded host layout the raw values cannot be converted, so the element falls
        // back to automatic; either way the raw data is then cleared, so conversion happens at
        // most once.
        if (this.host.IsLayoutLoaded())
        {
          double num1 = this.GetSafeAreaWidth();
          double num2 = this.GetSafeAreaHeight();
          double num3 = 4.0;
          // A margin of 4 area units per side, as a fraction of the area. Example: area width 400
          // gives num4 = 0.01, and X = 800 gives left = 800/4000 + 0.01 = 0.21.
          double num4 = 4.0 / num1;
          double num5 = num3 / num2;
          int num6 = data.GetX();
          int num7 = data.GetY();
          int num8 = data.GetWidth();
          int num9 = data.GetHeight();
          this.left = num6 / 4000.0 + num4;
          this.top = num7 / 4000.0 + num5;
          // A bottom-right mode of Step2.Second means width and height are plain area units
          // divided by the area size; otherwise they are on the 4000 scale minus the margin on
          // both sides, e.g. W = 1200 with num4 = 0.01 gives 0.3 - 0.02 = 0.28.
          if (data.GetYMode() != Step2.Second)
          {
            this.width = num8 / 4000.0 - num4 * 2.0;
            this.height = num9 / 4000.0 - num5 * 2.0;
          }
          else
          {
            this.width = num8 / num1;
            this.height = num9 / num2;
          }
          this.ClampValues();
        }
        else
          this.SetAutomatic(true);
        this.ClearData();
      }
      if (!this.HasInnerLayout())
        return;
      // The inner layout converts its own pending data too, even when this level had none.
      this.innerLayout.LoadLayout();
    }

    /// <summary>
    /// Reads the two mode shorts and four ints of a full record, replacing any earlier primary
    /// data.
    /// </summary>
    internal void ReadPrimaryData(BiffRecordWriter reader)
    {
      this.GetOrCreatePrimaryData().ReadFrom(reader);
    }

    /// <summary>
    /// Reads only the four ints; both modes are set to Step2.Third.
    /// </summary>
    internal void ReadPrimaryDefaults(BiffRecordWriter reader)
    {
      this.GetOrCreatePrimaryData().ReadDefaults(reader);
    }

    internal void WritePrimaryData(BiffRecordWriter writer)
    {
      // Writes four ints with no header: the raw data if still held, otherwise the current
      // fractions on the 4000 scale.
      if (this.HasPrimaryData())
        this.primaryData.WriteValues(writer);
      else
        this.WriteDefaultValues(writer);
    }

    internal void ReadSecondaryDefaults(BiffRecordWriter reader)
    {
      this.GetOrCreateSecondaryData().ReadDefaults(reader);
    }

    internal void WriteSecondaryData(BiffRecordWriter writer, bool A_1)
    {
      // With A_1 and no data, 16 bytes of padding are written in place of values.
      if (this.HasSecondaryData())
        this.secondaryData.WriteValues(writer);
      else if (A_1)
        writer.WritePadding(16);
      else
        this.WriteDefaultValues(writer);
    }

    internal void WritePrimaryRecord(BiffRecordWriter writer, bool A_1)
    {
      // Raw data is written back unchanged when it has not yet been loaded.
      if (this.HasPrimaryData())
      {
        this.primaryData.WriteTo(writer);
      }
      else
      {
        // A_1 gives a record with 16 padding bytes. Otherwise position is always written on the
        // 4000 scale; size is written in area units with mode Step2.Second when autoSize is off,
        // which LoadLayout reads back as area units, and as zeros with mode Third when it is on.
        // All values are zero unless host.Refresh() returns true.
        if (A_1)
          ElementLayout.WriteEmptyLayoutRecord(writer, Step2.Fourth, Step2.Third);
        else
          this.WriteLayoutRecord(writer, Step2.Last, this.IsAutoSize() ? Step2.Third : Step2.Second, Unit.Centimetre, Unit.Inch, false, true);
      }
    }

    internal void WritePrimaryDefaultRecord(BiffRecordWriter writer, bool A_1)
    {
      // A_1 writes all four values on the 4000 scale regardless of the auto flags, still subject
      // to host.Refresh(); without it an empty record is written.
      if (this.HasPrimaryData())
        this.primaryData.WriteTo(writer);
      else if (A_1)
        this.WriteLayoutRecord(writer, Step2.Third, Step2.Third, Unit.Centimetre, Unit.Centimetre, false, false);
      else
        ElementLayout.WriteEmptyLayoutRecord(writer, Step2.Third, Step2.Third);
    }

    /// <summary>
    /// Same body as ReadSecondaryDefaults.
    /// </summary>
    internal void ResetSecondaryData(BiffRecordWriter reader)
    {
      this.GetOrCreateSecondaryData().ReadDefaults(reader);
    }

    internal void WriteSecondaryRecord(BiffRecordWriter writer, bool A_1)
    {
      if (this.HasSecondaryData())
        this.secondaryData.WriteValues(writer);
      else if (A_1)
        this.WriteDefaultValues(writer);
      else
      {
        // Two fixed ints followed by 8 bytes of padding.
        writer.WriteInt32(-55);
        writer.WriteInt32(-79);
        writer.WritePadding(8);
      }
    }

    internal void WriteSecondaryDefaultRecord(BiffRecordWriter writer, bool A_1)
    {
      // Checks and writes the primary data, not the secondary. With A_1, position is written only
      // when autoPosition is off, as left*1000 and top*1000, and size only when autoSize is off,
      // on the 4000 scale.
      if (this.HasPrimaryData())
        this.primaryData.WriteTo(writer);
      else if (A_1)
        this.WriteLayoutRecord(writer, Step2.Third, Step2.Third, Unit.Point, Unit.Centimetre, true, true);
      else
        ElementLayout.WriteEmptyLayoutRecord(writer, Step2.Third, Step2.Third);
    }

    /// <summary>
    /// Record shape: header, two mode shorts, then x, y, w, h from WriteValues, which here requires
    /// host.Refresh().
    /// </summary>
    private void WriteLayoutRecord(BiffRecordWriter writer, Step2 topLeftMode, Step2 bottomRightMode, Unit A_3, Unit A_4, bool A_5, bool A_6)
    {
      writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pos);
      writer.WriteShort((int) topLeftMode);
      writer.WriteShort((int) bottomRightMode);
      this.WriteValues(writer, A_3, A_4, A_5, A_6, true);
      writer.FinishRecord();
    }

    /// <summary>
    /// Same record shape with the four ints replaced by 16 bytes of padding.
    /// </summary>
    private static void WriteEmptyLayoutRecord(BiffRecordWriter writer, Step2 topLeftMode, Step2 bottomRightMode)
    {
      writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pos);
      writer.WriteShort((int) topLeftMode);
      writer.WriteShort((int) bottomRightMode);
      writer.WritePadding(16);
      writer.FinishRecord();
    }

    private void WriteDefaultValues(BiffRecordWriter writer)
    {
      // Both auto checks off and no refresh check, so all four values always come from the
      // fractions on the 4000 scale.
      this.WriteValues(writer, Unit.Centimetre, Unit.Centimetre, false, false, false);
    }

    private void WriteValues(BiffRecordWriter writer, Unit A_1, Unit A_2, bool A_3, bool A_4, bool A_5)
    {
      int x = 0;
      int y = 0;
      int w = 0;
      int h = 0;
      // A_3 and A_4 let the auto flags suppress position or size, and a suppressed part is written
      // as 0. A_5 makes the whole computation depend on host.Refresh(), giving four zeros if it
      // returns false.
      bool flag1 = !A_3 || !this.IsAutoPosition();
      bool flag2 = !A_4 || !this.IsAutoSize();
      if ((flag1 || flag2) && (!A_5 || this.host.Refresh()))
      {
        double num1 = this.GetSafeAreaWidth();
        double num2 = this.GetSafeAreaHeight();
        double num3 = 4.0;
        double num4 = 4.0 / num1;
        double num5 = num3 / num2;
        if (flag1)
        {
          if (A_1 != Unit.Point)
          {
            // Inverse of LoadLayout: with area width 400 and left 0.21, x = (0.21 - 0.01) * 4000 =
            // 800. Negative results are raised to 0.
            x = Math.Max(0, (int) ((this.left - num4) * 4000.0));
            y = Math.Max(0, (int) ((this.top - num5) * 4000.0));
          }
          else
          {
            // The Point unit writes the fraction times 1000 with no margin.
            x = (int) (this.left * 1000.0);
            y = (int) (this.top * 1000.0);
          }
        }
        if (flag2)
        {
          if (A_2 != Unit.Inch)
          {
            // Width 0.28 with margin 0.01 gives (0.28 + 0.02) * 4000 = 1200; results are capped at
            // 4000.
            w = Math.Min(4000, (int) ((this.width + num4 * 2.0) * 4000.0));
            h = Math.Min(4000, (int) ((this.height + num5 * 2.0) * 4000.0));
          }
          else
          {
            // The Inch unit writes area units, truncated to int.
            w = (int) (this.width * num1);
            h = (int) (this.height * num2);
          }
        }
      }
      writer.WriteInt32(x);
      writer.WriteInt32(y);
      writer.WriteInt32(w);
      writer.WriteInt32(h);
    }

    internal void BindReader(ElementReader xmlReader)
    {
      // The handler is called back once per child of the current element.
      ElementLayout.ManualLayoutHandler handler = new ElementLayout.ManualLayoutHandler();
      handler.layout = this;
      handler.reader = xmlReader;
      handler.reader.ReadChildren(new ReaderCallback(handler.HandleElement));
    }

    internal void WriteLayout(ElementWriter2 writer)
    {
      // Pending binary data is converted first; an automatic layout writes no element at all.
      this.LoadLayout();
      if (this.IsAutomatic())
        return;
      writer.WriteStartNsElement("c", "layout");
      this.WriteManualLayout(writer);
      writer.CloseElement();
    }

    internal void WriteOverlay(ElementWriter2 writer)
    {
      // The written value is the negation of the stored flag, so the default flag of true writes
      // overlay false.
      writer.WriteBoolValueElementNs("c", "overlay", !this.OverlayFlag());
    }

    private void ReadManualLayout(ElementReader xmlReader)
    {
      ElementLayout.LayoutElementParser parser = new ElementLayout.LayoutElementParser();
      parser.owner = this;
      parser.reader = xmlReader;
      parser.layout = this;
      // The parser starts from factor modes and zero values; each value read is kept in the parser
      // and applied at the end to parser.layout, which becomes the inner layout if layoutTarget
      // inner is read, whatever the order of the children.
      parser.yModeValue = Side.Back;
      parser.xModeValue = Side.Back;
      parser.xValue = 0.0;
      parser.yValue = 0.0;
      parser.widthValue = 0.0;
      parser.heightValue = 0.0;
      parser.reader.ReadChildren(new ReaderCallback(parser.ParseAttribute));
      // Auto flags are only cleared by the parser, never set, so they keep their prior value when
      // x/y or w/h are absent; the destination layout gets every value, including zeros for ones
      // not present.
      parser.layout.xMode = parser.xModeValue;
      parser.layout.yMode = parser.yModeValue;
      parser.layout.left = parser.xValue;
      parser.layout.top = parser.yValue;
      parser.layout.width = parser.widthValue;
      parser.layout.height = parser.heightValue;
      parser.layout.ClampValues();
    }

    private void WriteManualLayout(ElementWriter2 writer)
    {
      // With an inner target the fractions and modes come from the inner layout, while the auto
      // flags that decide what is written stay on this one.
      ElementLayout source = this.target == Mark.Clear ? this.innerLayout : this;
      writer.WriteStartNsElement("c", "manualLayout");
      this.WriteTarget(writer, this.target);
      if (!this.autoPosition)
      {
        // Modes are written only when edge; factor is left out.
        this.WriteMode(writer, source.xMode, "xMode");
        this.WriteMode(writer, source.yMode, "yMode");
        writer.WriteNsDoubleValue("c", "x", source.left);
        writer.WriteNsDoubleValue("c", "y", source.top);
      }
      if (!this.autoSize)
      {
        writer.WriteNsDoubleValue("c", "w", source.width);
        writer.WriteNsDoubleValue("c", "h", source.height);
      }
      writer.CloseElement();
    }

    /// <summary>
    /// "edge" maps to Front and "factor" to Back. Any other value goes to ReportError and leaves
    /// Back.
    /// </summary>
    private Side ReadMode(ElementReader reader)
    {
      Side side = Side.Back;
      string str = reader.ReadStringVal("factor");
      if (!(str == "edge"))
      {
        if (!(str == "factor"))
          reader.ReportError();
        else
          side = Side.Back;
      }
      else
        side = Side.Front;
      return side;
    }

    private void WriteMode(ElementWriter2 writer, Side side, string elementName)
    {
      if (side == Side.Back)
        return;
      writer.WriteNsValueElement("c", elementName, "edge");
    }

    private Mark ReadTarget(ElementReader reader)
    {
      // Unknown values are reported and treated as outer.
      Mark mark = Mark.Set;
      string str = reader.ReadStringVal("outer");
      if (!(str == "inner"))
      {
        if (!(str == "outer"))
          reader.ReportError();
        else
          mark = Mark.Set;
      }
      else
        mark = Mark.Clear;
      return mark;
    }

    private void WriteTarget(ElementWriter2 writer, Mark target)
    {
      if (target == Mark.Set)
        return;
      writer.WriteNsValueElement("c", "layoutTarget", "inner");
    }

    private ChartAdapter.ChartArea2 GetPlotArea()
    {
      // Chart area of the host's chart adapter; its size and insets drive every scaled conversion.
      return this.GetChart().GetChartArea();
    }

    private double GetAreaHeight()
    {
      return this.GetPlotArea().GetHeight();
    }

    private double GetSafeAreaHeight()
    {
      // Floored at 1 so conversions never divide by zero or by a fraction; an area height of 0.5
      // is treated as 1.
      return Math.Max(1.0, this.GetAreaHeight());
    }

    private double GetAreaWidth()
    {
      return this.GetPlotArea().GetWidth();
    }

    private double GetSafeAreaWidth()
    {
      return Math.Max(1.0, this.GetAreaWidth());
    }

    private ChartAdapter GetChart()
    {
      return this.host.UseLegacyLayout();
    }

    private void EnsureLayoutUpdated()
    {
      this.EnsureChartUpdated();
      // Ensures the chart has a worksheet, then asks it to recalculate so area sizes are current.
      this.GetChart().OnRecalculate(Rank.Mid);
    }

    private void EnsureChartUpdated()
    {
      this.GetChart().RequireWorksheet();
    }

    private void ResetInnerLayout()
    {
      // Without an inner layout nothing happens; otherwise its values return to defaults and the
      // target goes back to outer, so this layout's own values are used again.
      if (!this.HasInnerLayout())
        return;
      this.innerLayout.ResetToDefaults();
      this.target = Mark.Set;
    }

    private ElementLayout.ManualLayoutData GetOrCreatePrimaryData()
    {
      if (!this.HasPrimaryData())
        this.primaryData = new ElementLayout.ManualLayoutData(this);
      return this.primaryData;
    }

    private ElementLayout.ManualLayoutData GetOrCreateSecondaryData()
    {
      if (!this.HasSecondaryData())
        this.secondaryData = new ElementLayout.ManualLayoutData(this);
      return this.secondaryData;
    }

    private void NotifyChanged(CellEventKind kind, EffectFlags effects)
    {
      // Marks the chart dirty with the given event kind and effects.
      this.GetChart().MarkDirty(kind, effects);
    }

    internal ElementLayout(ElementLayout.IChartHost chartHost)
    {
      this.host = chartHost;
    }

    /// <summary>
    /// Raw binary layout values: two modes, then x, y, width and height as ints in the units the
    /// record used.
    /// </summary>
    private class ManualLayoutData
    {
      private ElementLayout owner;
      private Step2 xMode;
      private Step2 yMode;
      private int x;
      private int y;
      private int width;
      private int height;

      internal Step2 GetXMode()
      {
        return this.xMode;
      }

      internal Step2 GetYMode()
      {
        return this.yMode;
      }

      internal int GetX()
      {
        return this.x;
      }

      internal int GetWidth()
      {
        return this.width;
      }

      internal int GetY()
      {
        return this.y;
      }

      internal int GetHeight()
      {
        return this.height;
      }

      internal void CopyFrom(ElementLayout.ManualLayoutData source)
      {
        this.xMode = source.xMode;
        this.yMode = source.yMode;
        this.x = source.x;
        this.y = source.y;
        this.width = source.width;
        this.height = source.height;
      }

      internal void ReadFrom(BiffRecordWriter reader)
      {
        // Order is x mode and y mode as shorts, then four ints; WriteTo writes the same order
        // back.
        this.xMode = (Step2) reader.ReadUInt16();
        this.yMode = (Step2) reader.ReadUInt16();
        this.x = reader.ReadInt32();
        this.y = reader.ReadInt32();
        this.width = reader.ReadInt32();
        this.height = reader.ReadInt32();
      }

      internal void WriteTo(BiffRecordWriter writer)
      {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pos);
        writer.WriteShort((int) this.xMode);
        writer.WriteShort((int) this.yMode);
        writer.WriteInt32(this.x);
        writer.WriteInt32(this.y);
        writer.WriteInt32(this.width);
        writer.WriteInt32(this.height);
        writer.FinishRecord();
      }

      internal void ReadDefaults(BiffRecordWriter reader)
      {
        // Default-form data carries no modes, so both are set to Step2.Third.
        this.xMode = Step2.Third;
        this.yMode = Step2.Third;
        this.x = reader.ReadInt32();
        this.y = reader.ReadInt32();
        this.width = reader.ReadInt32();
        this.height = reader.ReadInt32();
      }

      /// <summary>
      /// The same four ints as WriteTo, without header and modes.
      /// </summary>
      internal void WriteValues(BiffRecordWriter writer)
      {
        writer.WriteInt32(this.x);
        writer.WriteInt32(this.y);
        writer.WriteInt32(this.width);
        writer.WriteInt32(this.height);
      }

      internal ManualLayoutData(ElementLayout layout)
      {
        this.owner = layout;
      }
    }

    /// <summary>
    /// Only manualLayout is parsed. extLst goes to SkipElement and any other child to SkipElement.
    /// </summary>
    private sealed class ManualLayoutHandler
    {
      public ElementReader reader;
      public ElementLayout layout;

      internal void HandleElement()
      {
        string str = this.reader.GetLocalName();
        if (!(str == "manualLayout"))
        {
          if (!(str == "extLst"))
            this.reader.SkipElement();
          else
            this.reader.SkipElement();
        }
        else
          this.layout.ReadManualLayout(this.reader);
      }
    }

    /// <summary>
    /// Callback state for one manualLayout element: owner takes the flags and target, layout
    /// receives the values.
    /// </summary>
    private sealed class LayoutElementParser
    {
      public ElementReader reader;
      public ElementLayout layout;
      public Side xModeValue;
      public Side yModeValue;
      public double xValue;
      public double yValue;
      public double widthValue;
      public double heightValue;
      public ElementLayout owner;

      internal void ParseAttribute()
      {
        string str = this.reader.GetLocalName();
        switch (str)
        {
          case "x":
            this.xValue = this.reader.ReadDoubleVal();
            // Any x or y marks the position as manual, any w or h the size.
            this.owner.autoPosition = false;
            break;
          case "y":
            this.yValue = this.reader.ReadDoubleVal();
            this.owner.autoPosition = false;
            break;
          case "w":
            this.widthValue = this.reader.ReadDoubleVal();
            this.owner.autoSize = false;
            break;
          case "h":
            this.heightValue = this.reader.ReadDoubleVal();
            this.owner.autoSize = false;
            break;
          case "xMode":
            this.xModeValue = this.owner.ReadMode(this.reader);
            break;
          case "yMode":
            this.yModeValue = this.owner.ReadMode(this.reader);
            break;
          case "layoutTarget":
            // Only inner switches the value destination to the inner layout; outer keeps this
            // layout.
            this.owner.target = this.owner.ReadTarget(this.reader);
            if (this.owner.target != Mark.Clear)
              break;
            this.layout = this.owner.GetOrCreateInnerLayout();
            break;
          case "extLst":
          // hMode and wMode are passed to SkipElement and not stored.
          case "hMode":
          case "wMode":
            this.reader.SkipElement();
            break;
          default:
            this.reader.SkipElement();
            break;
        }
      }
    }

    /// <summary>
    /// Chart access the layout needs: the chart adapter, whether binary data can be converted, and
    /// whether computed values may be written.
    /// </summary>
    internal interface IChartHost
    {
      ChartAdapter UseLegacyLayout();

      bool IsLayoutLoaded();

      bool Refresh();
    }
  }
