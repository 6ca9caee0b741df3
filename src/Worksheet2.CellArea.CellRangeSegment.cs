/*
 * Handles three kinds of work: writing one pending fill value into a worksheet cell, registering a
 * dependent on matching rows and marking them dirty in the calc engine, and exposing a range's
 * conditional-format rules and data-validation messages through SpreadsheetGear interfaces.
 * FormatConditions2 looks up the range's entry in the worksheet's ConditionalFormats on every call
 * and hands out FormatCondition objects that store only the collection and an index. Each
 * FormatCondition getter rereads its rule through GetRecord. Each setter calls BeginUpdate, builds
 * a ConditionEditor, writes only fields that differ from the original, and then commits.
 * ConditionBorders and RangeValidation follow the same edit-then-commit order for borders and
 * validation text.
 */
using System;
using System.Collections;
using SpreadsheetGear;
using SpreadsheetGear.Themes;
using System.Runtime.CompilerServices;

internal partial class Worksheet2
{
  internal partial class CellArea : IEnumerable, IPrintable, IRange, IHyperlinks
  {
    internal partial class CellRangeSegment : IDisposable
    {
      /// <summary>
      /// Each named option has its own bit, from 0x1 up to 0x800, so the twelve options can be
      /// combined with | and tested with &amp;. None is the empty combination.
      /// </summary>
      [Flags]
      internal enum UpdateOptions
      {
        None = 0x0,
        Option1 = 0x1,
        Option2 = 0x2,
        Option3 = 0x4,
        Option4 = 0x8,
        Option5 = 0x10,
        Option6 = 0x20,
        Option7 = 0x40,
        Option8 = 0x80,
        Option9 = 0x100,
        Option10 = 0x200,
        Option11 = 0x400,
        Option12 = 0x800,
      }

      internal partial class FillWriter
      {
        /// <summary>
        /// Writes the pending value into its cell according to its kind, then calls Release and
        /// raises the cell-change notification. The notification runs for every kind, including the
        /// default.
        /// </summary>
        internal void ApplyFill()
        {
          // Row and column are read once, before the switch, so the write, Release and the
          // notification that follows all use the same coordinates.
          int row = position.Row();
          int column = position.Column();
          switch (kind)
          {
            // Any kind without its own case below falls here, and the cell is cleared through
            // ClearCells instead of written.
            default:
              worksheet.ClearCells(row, column, 1, true);
              break;
            // Numbers are stored straight from the double field, with no conversion.
            case RunStore.RunKind.Number:
              worksheet.SetCellNumber(row, column, fillValue, false);
              break;
            // Formulas come from fillSource rather than from the numeric field.
            case RunStore.RunKind.Formula:
              worksheet.SetCellFormula(row, column, fillSource);
              break;
            case RunStore.RunKind.Text:
              // Text kinds keep an integer in the double field, read back through GetFillCount. It
              // is passed both to the cell and to SharedStrings together with this column's
              // GetColumnRuns value.
              worksheet.SetStringIndex(row, column, this.GetFillCount());
              worksheet.SharedStrings.ApplyFormat(this.GetFillCount(), worksheet.GetColumnRuns(column), row);
              break;
            // Booleans reuse the double field. GetFillOffset truncates it to an int before it is
            // passed to method_47.
            case RunStore.RunKind.Boolean:
              worksheet.method_47(row, column, this.GetFillOffset());
              break;
          }
          // Release runs after the cell write, so the notification that follows is raised once the
          // cell already holds its new content.
          this.Release();
          worksheet.NotifyCellChange(row, column, false);
        }

        /// <summary>
        /// The cast truncates toward zero, so a stored 3.9 reads back as 3. GetFillCount,
        /// GetFillOffset and the Number case all share fillValue, so only one of them is meaningful
        /// at a time.
        /// </summary>
        [SpecialName]
        private int GetFillCount()
        {
          return (int) fillValue;
        }

        /// <summary>
        /// Converting any int to double is exact, so SetFillCount(n) followed by GetFillCount()
        /// returns n.
        /// </summary>
        [SpecialName]
        private void SetFillCount(int value)
        {
          fillValue = value;
        }

        /// <summary>
        /// Reads the same field and uses the same truncation as GetFillCount.
        /// </summary>
        [SpecialName]
        private int GetFillOffset()
        {
          return (int) fillValue;
        }

        /// <summary>
        /// Writing here also overwrites any count or number held in fillValue.
        /// </summary>
        [SpecialName]
        private void SetFillOffset(int value)
        {
          fillValue = value;
        }
      }

      /// <summary>
      /// Pairs the RunStore that a row must belong to with the shared UpdateContext. RowCellUpdater
      /// reads both through Scope.
      /// </summary>
      private sealed class RowContext
      {
        public RunStore Target;
        public Worksheet2.CellArea.CellRangeSegment.UpdateContext Context;

        public RowContext()
        {
        }
      }

      /// <summary>
      /// Per-row callback. Owner is the RunStore registered as a dependent on each row that matches
      /// Scope.Target.
      /// </summary>
      private sealed class RowCellUpdater
      {
        public RunStore Owner;
        public Worksheet2.CellArea.CellRangeSegment.RowContext Scope;

        public RowCellUpdater()
        {
        }

        /// <summary>
        /// Gets the slot array and the current slot index from the cursor, then resolves the node
        /// that the slot points to. Only when that node's rowBlocks is Scope.Target does it add the
        /// dependent and pass the cursor's position to MarkCellDirty.
        /// </summary>
        internal void ApplyToRow(ref RunStore.RangeCursor cursor)
        {
          Worksheet2.ResultSlot[] slots = cursor.method_50();
          int slotIndex = cursor.method_53();
          int nodeIndex = slots[slotIndex].GetNodeIndex();
          // A row owned by any other RunStore is skipped entirely: nothing is registered and
          // nothing is marked dirty.
          if (cursor.method_15()[nodeIndex].rowBlocks != this.Scope.Target)
            return;
          // The dependent is registered on the slot before MarkCellDirty is given the cursor position,
          // and only for rows that passed the check above.
          slots[slotIndex].AddDependent(this.Owner, this.Scope.Context.Owner.firstRow);
          this.Scope.Context.Worksheet.GetCalcEngine().MarkCellDirty(cursor.method_13());
        }
      }

      /// <summary>
      /// Shared by every RowContext of one update. It supplies the worksheet whose calc engine
      /// receives MarkCellDirty, and the segment whose firstRow is passed to AddDependent.
      /// </summary>
      private sealed class UpdateContext
      {
        public Worksheet2 Worksheet;
        public Worksheet2.CellArea.CellRangeSegment Owner;

        public UpdateContext()
        {
        }
      }
    }

    /// <summary>
    /// Collection view over the conditional formats of one CellArea. It keeps only the range and
    /// looks up the worksheet's ConditionalFormats entry on each call, so it always reflects the
    /// current state rather than a snapshot.
    /// </summary>
    internal class FormatConditions2 : IFormatConditions
    {
      /// <summary>
      /// The range every lookup, edit and commit in this class and in its FormatCondition objects
      /// is made against.
      /// </summary>
      private Worksheet2.CellArea range;

      /// <summary>
      /// The index is checked against the current set, which throws when the range has no
      /// conditional formats or inconsistent ones. The returned FormatCondition stores only this
      /// collection and the index.
      /// </summary>
      public IFormatCondition this[int index]
      {
        get
        {
          this.GetConditionSet().ValidateIndex(index);
          return new Worksheet2.CellArea.FormatCondition(this, index);
        }
      }

      /// <summary>
      /// Unlike GetConditionSet, Count does not throw. It returns 0 both when the range has no
      /// entry and when the entry is not consistent across the range.
      /// </summary>
      public int Count
      {
        get
        {
          this.Refresh();
          bool flag;
          Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection formats = this.range.worksheet.ConditionalFormats.FindEntry(this.range, out flag);
          if (!(formats != null & flag))
            return 0;
          return formats.GetRuleCount();
        }
      }

      /// <summary>
      /// Appends one rule and returns a view of it. The new rule's index is the old rule count:
      /// with two rules present the result is this[2], and with three present the call throws
      /// before anything changes. Edits go into a clone, or into a new collection, and are attached
      /// only through SetRanges.
      /// </summary>
      public IFormatCondition Add(FormatConditionType type, FormatConditionOperator op, string formula1, string formula2)
      {
        this.Refresh();
        Worksheet2 sheet = this.range.worksheet;
        bool flag;
        Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection formatsOld = sheet.ConditionalFormats.FindEntry(this.range, out flag);
        // A range whose cells carry differing conditional formats is rejected here, before any
        // collection is cloned or created.
        this.CheckConsistency(flag);
        Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection formatsNew = formatsOld;
        int index = 0;
        if (formatsOld != null)
        {
          index = formatsOld.GetRuleCount();
          // At most three rules per range: the check runs against the existing count, so a fourth
          // Add is refused.
          if (index >= 3)
            throw new InvalidOperationException("Maximum number of format conditions already exists.");
          // The existing collection is cloned rather than edited, so it stays unchanged if AddRule
          // or a later step fails.
          formatsNew = formatsOld.Clone(true);
        }
        else
          formatsNew = new Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection(sheet);
        try
        {
          formatsNew.AddRule(type, op, formula1, formula2, this.range.Row, this.range.Column);
          // UpdateForRanges is called only when the range already had an entry, and always before
          // SetRanges attaches the new collection.
          if (formatsOld != null)
            sheet.ConditionalFormats.UpdateForRanges(this.range);
          sheet.ConditionalFormats.SetRanges(formatsNew, this.range);
          // The change is committed with the Formats request only after the new collection is in
          // place, so this[index] below reads the updated set.
          this.range.CommitChange(CalcRequest.Formats);
          return this[index];
        }
        catch
        {
          // On any failure the rules of the new collection are reset and the exception is
          // rethrown. When an entry existed, its original collection was never modified.
          formatsNew.ResetRules();
          throw;
        }
      }

      /// <summary>
      /// Checks that the range may be edited through ValidateEdit, applies SetColumnStyle to the
      /// range, and commits with the Formats request. ConditionEditor.CommitWith calls this before
      /// attaching a cloned collection.
      /// </summary>
      public void Delete()
      {
        this.Refresh();
        this.range.ValidateEdit(false, false, true, true);
        this.range.worksheet.SetColumnStyle(this.range);
        this.range.CommitChange(CalcRequest.Formats);
      }

      internal FormatConditions2(Worksheet2.CellArea range)
      {
        this.range = range;
      }

      /// <summary>
      /// Order matters: a missing entry throws "does not contain" before consistency is checked, so
      /// a range with no formats never reports the inconsistency message.
      /// </summary>
      internal Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection GetConditionSet()
      {
        Worksheet2.CellArea area = range;
        area.EnsureValid();
        bool flag;
        Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection formats = area.worksheet.ConditionalFormats.FindEntry(area, out flag);
        if (formats == null)
          throw new InvalidOperationException("Range does not contain conditional formats.");
        CheckConsistency(flag);
        return formats;
      }

      /// <summary>
      /// Throws when the flag from FindEntry is false. The cells of the range then do not share one
      /// conditional-format set.
      /// </summary>
      internal void CheckConsistency(bool consistent)
      {
        if (!consistent)
          throw new InvalidOperationException("Range does not contain consistent conditional formats.");
      }

      /// <summary>
      /// Called at the start of every public entry point, and through BeginUpdate by every setter,
      /// so each operation first checks the range with EnsureValid.
      /// </summary>
      internal void Refresh()
      {
        range.EnsureValid();
      }

      [SpecialName]
      internal Worksheet2.CellArea GetRange()
      {
        return range;
      }
    }

    /// <summary>
    /// View of one rule, identified by its collection and index. Getters reread the rule through
    /// GetRecord on every access. Setters call BeginUpdate, create a ConditionEditor, write only
    /// values that differ from the original, and commit. Font and interior members with no backing
    /// data throw: some use InvalidOperationException and others NotSupportedException.
    /// </summary>
    internal class FormatCondition : IFontWithStyle, IFont, IInteriorStyle, IInterior, IFormatCondition
    {
      private Worksheet2.CellArea.FormatConditions2 conditions;
      private int index;

      /// <summary>
      /// Formula text is produced relative to the range's top-left cell, given by Row and Column.
      /// </summary>
      public string Formula1
      {
        get
        {
          return this.GetRecord().GetFormula1Text(this.GetRow(), this.GetColumn());
        }
      }

      public string Formula2
      {
        get
        {
          return this.GetRecord().GetFormula2Text(this.GetRow(), this.GetColumn());
        }
      }

      public FormatConditionOperator Operator
      {
        get
        {
          return this.GetRecord().Operator;
        }
      }

      public FormatConditionType Type
      {
        get
        {
          return this.GetRecord().ConditionType;
        }
      }

      /// <summary>
      /// Builds formula nodes for slots 1 and 2 relative to the range's top-left cell. They are
      /// written to the working record only when the original does not already match all four
      /// values. The finally block passes each created node to vmethod_49 with the calc engine,
      /// whether or not the commit succeeded.
      /// </summary>
      public void Modify(FormatConditionType type, FormatConditionOperator op, string formula1, string formula2)
      {
        // The result is discarded. The call makes a stale index throw before any formula is
        // created.
        this.GetRecord();
        ConditionEditor editor = new ConditionEditor(this);
        FormulaNodes.FormulaNode formula1_0 = null;
        FormulaNodes.FormulaNode formula2_0 = null;
        Worksheet2 sheet = this.GetRange().worksheet;
        try
        {
          CalculationSettings settings = sheet.GetFormatter();
          formula1_0 = sheet.ConditionalFormats.CreateFormula(type, op, formula1, 1, this.GetRange().Row, this.GetRange().Column, false, settings);
          formula2_0 = sheet.ConditionalFormats.CreateFormula(type, op, formula2, 2, this.GetRange().Row, this.GetRange().Column, false, settings);
          // When nothing differs, GetWorking is never called, so Commit returns without touching
          // the worksheet.
          if (!editor.GetOriginal().Matches(type, op, formula1_0, formula2_0))
            editor.GetWorking().SetConditions(type, op, formula1_0, formula2_0);
          editor.Commit();
        }
        finally
        {
          // A node stays null when CreateFormula threw before producing it, and it is then
          // skipped.
          if (formula1_0 != null)
            formula1_0.vmethod_49(sheet.GetCalcEngine());
          if (formula2_0 != null)
            formula2_0.vmethod_49(sheet.GetCalcEngine());
        }
      }

      /// <summary>
      /// Removes the rule at this index from the collection that owns the record, then commits with
      /// the Formats request.
      /// </summary>
      public void Delete()
      {
        this.GetRecord().Range.RemoveRuleAt(this.index);
        this.GetRange().CommitChange(CalcRequest.Formats);
      }

      internal FormatCondition(Worksheet2.CellArea.FormatConditions2 conditions, int index)
      {
        this.conditions = conditions;
        this.index = index;
      }

      /// <summary>
      /// Refetches the whole set on each call and checks the index, so a removed rule or a changed
      /// range throws here instead of returning a stale record.
      /// </summary>
      internal Worksheet2.BorderCache.ConditionalFormat GetRecord()
      {
        Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection formats = conditions.GetConditionSet();
        formats.ValidateIndex(index);
        return formats[index];
      }

      [SpecialName]
      private int GetColumn()
      {
        return this.GetRange().Column;
      }

      [SpecialName]
      internal int GetIndex()
      {
        return index;
      }

      [SpecialName]
      private int GetRow()
      {
        return this.GetRange().Row;
      }

      [SpecialName]
      internal Worksheet2.CellArea GetRange()
      {
        return conditions.GetRange();
      }

      /// <summary>
      /// The workbook is used as the palette: indexes stored in the rule are turned into colours
      /// through it.
      /// </summary>
      [SpecialName]
      private Workbook2 GetPalette()
      {
        return this.GetRange().worksheet.parentWorkbook;
      }

      /// <summary>
      /// Each access creates a new ConditionBorders covering all four sides. Single sides are
      /// reached through its indexer.
      /// </summary>
      public IBorders Borders
      {
        get
        {
          return new ConditionBorders(this, ConditionBorders.BorderSides.All);
        }
      }

      /// <summary>
      /// Font and Interior both return this object, so their members are the explicit interface
      /// implementations below.
      /// </summary>
      public IFont Font
      {
        get
        {
          return this;
        }
      }

      public IInterior Interior
      {
        get
        {
          return this;
        }
      }

      /// <summary>
      /// Colours are stored as palette indexes. The setter maps the value to the closest palette
      /// entry, so reading back may return a different colour than the one set.
      /// </summary>
      Color IInterior.Color
      {
        get
        {
          int color = this.GetRecord().GetPatternBackgroundIndex();
          return this.GetPalette().GetPaletteColor(color);
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          int ifromColor = this.GetRange().worksheet.parentWorkbook.FindClosestColorIndex(value);
          // Writes only when no background is defined yet or the index differs. Otherwise
          // GetWorking is never called and nothing is committed.
          if (!editor.GetOriginal().HasPatternBackground() || editor.GetOriginal().GetPatternBackgroundIndex() != ifromColor)
            editor.GetWorking().SetPatternBackgroundIndex(ifromColor);
          editor.Commit();
        }
      }

      bool IInterior.ColorDefined
      {
        get
        {
          return this.GetRecord().HasPatternBackground();
        }
      }

      /// <summary>
      /// The getter converts the stored index with ToOffsetCode. The setter converts the other way
      /// with ToBiasedDefaultCode, while PatternColorIndex uses ToBiasedCode.
      /// </summary>
      int IInterior.ColorIndex
      {
        get
        {
          return CodeMapper.ToOffsetCode(this.GetRecord().GetPatternBackgroundIndex());
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          int ifromColorIndex = CodeMapper.ToBiasedDefaultCode(value);
          if (!editor.GetOriginal().HasPatternBackground() || editor.GetOriginal().GetPatternBackgroundIndex() != ifromColorIndex)
            editor.GetWorking().SetPatternBackgroundIndex(ifromColorIndex);
          editor.Commit();
        }
      }

      /// <summary>
      /// The pattern is written when it is undefined or differs from the new value.
      /// </summary>
      Pattern IInterior.Pattern
      {
        get
        {
          return this.GetRecord().GetPatternType();
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          if (!editor.GetOriginal().HasPattern() || editor.GetOriginal().GetPatternType() != value)
            editor.GetWorking().SetPatternType(value);
          editor.Commit();
        }
      }

      bool IInterior.PatternDefined
      {
        get
        {
          return this.GetRecord().HasPattern();
        }
      }

      /// <summary>
      /// Same nearest-palette mapping as the background colour, applied to the pattern colour
      /// index.
      /// </summary>
      Color IInterior.PatternColor
      {
        get
        {
          int patternColor = this.GetRecord().GetPatternColorIndex();
          return this.GetPalette().GetPaletteColor(patternColor);
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          int ifromColor = this.GetRange().worksheet.parentWorkbook.FindClosestColorIndex(value);
          if (!editor.GetOriginal().HasPatternColor() || editor.GetOriginal().GetPatternColorIndex() != ifromColor)
            editor.GetWorking().SetPatternColorIndex(ifromColor);
          editor.Commit();
        }
      }

      bool IInterior.PatternColorDefined
      {
        get
        {
          return this.GetRecord().HasPatternColor();
        }
      }

      int IInterior.PatternColorIndex
      {
        get
        {
          return CodeMapper.ToOffsetCode(this.GetRecord().GetPatternColorIndex());
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          int ifromColorIndex = CodeMapper.ToBiasedCode(value);
          if (!editor.GetOriginal().HasPatternColor() || editor.GetOriginal().GetPatternColorIndex() != ifromColorIndex)
            editor.GetWorking().SetPatternColorIndex(ifromColorIndex);
          editor.Commit();
        }
      }

      /// <summary>
      /// Returns the stored colour value without palette conversion. The setter shares SetFontColor
      /// with Color and ColorIndex.
      /// </summary>
      [SpecialName]
      ColorValue2 IFontWithStyle.ColorValue()
      {
        return this.GetRecord().GetFontColor();
      }

      [SpecialName]
      void IFontWithStyle.SetColorValue(ColorValue2 value)
      {
        this.SetFontColor(value);
      }

      bool IFont.Bold
      {
        get
        {
          return this.GetRecord().GetFontItalic();
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          if (!editor.GetOriginal().GetFontStrikethrough() || editor.GetOriginal().GetFontItalic() != value)
            editor.GetWorking().SetFontItalic(value);
          editor.Commit();
        }
      }

      bool IFont.BoldDefined
      {
        get
        {
          return this.GetRecord().GetFontStrikethrough();
        }
      }

      /// <summary>
      /// The getter resolves the stored colour value against the workbook palette. The setter wraps
      /// the colour with FromCellColor and then uses the common SetFontColor path.
      /// </summary>
      Color IFont.Color
      {
        get
        {
          return this.GetRecord().GetFontColor().ToColor(this.GetPalette(), true);
        }
        set
        {
          this.SetFontColor(ColorValue2.FromCellColor(value, true));
        }
      }

      /// <summary>
      /// Common path for every font-colour setter. It compares values with AreDifferent and writes
      /// only when the colour is undefined or different.
      /// </summary>
      private void SetFontColor(ColorValue2 value)
      {
        this.BeginUpdate();
        ConditionEditor editor = new ConditionEditor(this);
        if (!editor.GetOriginal().HasFontColor() || ColorValue2.AreDifferent(editor.GetOriginal().GetFontColor(), value))
          editor.GetWorking().SetFontColor(value);
        editor.Commit();
      }

      bool IFont.ColorDefined
      {
        get
        {
          return this.GetRecord().HasFontColor();
        }
      }

      /// <summary>
      /// The setter builds the value from the index with FromColorIndex instead of mapping to the
      /// nearest palette colour.
      /// </summary>
      int IFont.ColorIndex
      {
        get
        {
          return this.GetRecord().GetFontColor().ToColorIndex(this.GetPalette(), true);
        }
        set
        {
          this.SetFontColor(ColorValue2.FromColorIndex(value));
        }
      }

      bool IFont.Italic
      {
        get
        {
          return this.GetRecord().GetFontBold();
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          if (!editor.GetOriginal().GetFontShadow() || editor.GetOriginal().GetFontBold() != value)
            editor.GetWorking().SetFontBold(value);
          editor.Commit();
        }
      }

      bool IFont.ItalicDefined
      {
        get
        {
          return this.GetRecord().GetFontShadow();
        }
      }

      /// <summary>
      /// Name and the members that follow throw through ThrowUnsupported. The return statements
      /// after it never run and exist only to satisfy the compiler.
      /// </summary>
      string IFont.Name
      {
        get
        {
          this.ThrowUnsupported();
          return null;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.NameDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      bool IFont.OutlineFont
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.OutlineFontDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      bool IFont.Shadow
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.ShadowDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      double IFont.Size
      {
        get
        {
          this.ThrowUnsupported();
          return 0.0;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.SizeDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      bool IFont.Strikethrough
      {
        get
        {
          return this.GetRecord().GetFontOutline();
        }
        set
        {
          this.BeginUpdate();
          ConditionEditor editor = new ConditionEditor(this);
          if (!editor.GetOriginal().HasFontShadow() || editor.GetOriginal().GetFontOutline() != value)
            editor.GetWorking().SetFontOutline(value);
          editor.Commit();
        }
      }

      bool IFont.StrikethroughDefined
      {
        get
        {
          return this.GetRecord().HasFontShadow();
        }
      }

      bool IFont.Subscript
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.SubscriptDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      bool IFont.Superscript
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
        set
        {
          this.ThrowUnsupported();
        }
      }

      bool IFont.SuperscriptDefined
      {
        get
        {
          this.ThrowUnsupported();
          return false;
        }
      }

      /// <summary>
      /// The setter accepts only None, Single and Double. Any other style throws after BeginUpdate
      /// but before an editor exists, so the rule is left unchanged.
      /// </summary>
      UnderlineStyle IFont.Underline
      {
        get
        {
          return this.GetRecord().GetUnderlineStyle();
        }
        set
        {
          this.BeginUpdate();
          switch (value)
          {
            default:
              this.ThrowUnsupported();
              break;
            case UnderlineStyle.None:
            case UnderlineStyle.Single:
            case UnderlineStyle.Double:
              ConditionEditor editor = new ConditionEditor(this);
              if (!editor.GetOriginal().HasUnderline() || editor.GetOriginal().GetUnderlineStyle() != value)
                editor.GetWorking().SetUnderlineStyle(value);
              editor.Commit();
              break;
          }
        }
      }

      /// <summary>
      /// Runs before each setter creates an editor, so an invalid range fails before any record is
      /// read or cloned.
      /// </summary>
      internal void BeginUpdate()
      {
        conditions.Refresh();
      }

      /// <summary>
      /// Unsupported font members raise InvalidOperationException, while the theme and tint members
      /// below raise NotSupportedException. Callers catching one type do not catch the other.
      /// </summary>
      private void ThrowUnsupported()
      {
        throw new InvalidOperationException("The operation is unsupported by conditional formats.");
      }

      bool IFont.UnderlineDefined
      {
        get
        {
          return this.GetRecord().HasUnderline();
        }
      }

      IWorkbookSet IFont.WorkbookSet
      {
        get
        {
          return this.GetPalette().WorkbookSet;
        }
      }

      /// <summary>
      /// Theme colour and tint are not stored in conditional formats, so both accessors throw.
      /// </summary>
      SpreadsheetGear.Themes.ColorSchemeIndex IFont.ThemeColor
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      double IFont.TintAndShade
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      SpreadsheetGear.Themes.ColorSchemeIndex IInterior.PatternThemeColor
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      double IInterior.PatternTintAndShade
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      SpreadsheetGear.Themes.ColorSchemeIndex IInterior.ThemeColor
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      double IInterior.TintAndShade
      {
        get
        {
          throw new NotSupportedException();
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      /// <summary>
      /// Reads and writes ColorValue2 directly, with no nearest-palette mapping, unlike
      /// IInterior.Color.
      /// </summary>
      [SpecialName]
      ColorValue2 IInteriorStyle.ColorSpec()
      {
        return this.GetRecord().GetPatternBackground();
      }

      [SpecialName]
      void IInteriorStyle.ColorSpec(ColorValue2 value)
      {
        this.BeginUpdate();
        ConditionEditor editor = new ConditionEditor(this);
        if (!editor.GetOriginal().HasPatternBackground() || ColorValue2.AreDifferent(editor.GetOriginal().GetPatternBackground(), value))
          editor.GetWorking().SetPatternBackground(value);
        editor.Commit();
      }

      [SpecialName]
      ColorValue2 IInteriorStyle.PatternColorSpec()
      {
        return this.GetRecord().GetPatternColor();
      }

      [SpecialName]
      void IInteriorStyle.PatternColorSpec(ColorValue2 value)
      {
        this.BeginUpdate();
        ConditionEditor editor = new ConditionEditor(this);
        if (!editor.GetOriginal().HasPatternColor() || ColorValue2.AreDifferent(editor.GetOriginal().GetPatternColor(), value))
          editor.GetWorking().SetPatternColor(value);
        editor.Commit();
      }

      /// <summary>
      /// Copy-on-write editor for one rule. It captures the original record when built and creates
      /// a working record only on the first GetWorking call. Because it is a struct with mutable
      /// fields, it must stay in one local variable: a copy would track its own working field.
      /// </summary>
      private struct ConditionEditor
      {
        private Worksheet2.CellArea.FormatCondition formatCondition;
        private Worksheet2.BorderCache.ConditionalFormat original;
        private Worksheet2.BorderCache.ConditionalFormat working;

        /// <summary>
        /// The record is read at construction, so an invalid index throws here before any change is
        /// made.
        /// </summary>
        internal ConditionEditor(Worksheet2.CellArea.FormatCondition condition)
        {
          this.formatCondition = condition;
          this.original = condition.GetRecord();
          this.working = null;
        }

        [SpecialName]
        internal Worksheet2.BorderCache.ConditionalFormat GetOriginal()
        {
          return this.original;
        }

        /// <summary>
        /// The first call chooses and caches the working record. Later calls in the same edit
        /// return that cached record, so several fields can be set before one commit.
        /// </summary>
        internal Worksheet2.BorderCache.ConditionalFormat GetWorking()
        {
          if (this.working != null)
            return this.working;
          this.working = this.original;
          // When the record's collection also covers cells outside this range, it is cloned and
          // the rule at this index is edited in the clone, so the other cells keep their formats.
          // Either way the record is then detached from its format set and edited in place.
          if (!this.working.Range.GetRangeIndex().IsWithin(this.formatCondition.GetRange()))
            this.working = this.working.Range.Clone(true)[this.formatCondition.index];
          this.working.DetachFormatSet();
          return this.working;
        }

        /// <summary>
        /// Font, fill and formula edits commit with the Formats request.
        /// </summary>
        internal void Commit()
        {
          this.CommitWith(CalcRequest.Formats);
        }

        /// <summary>
        /// Does nothing when no field was written. Otherwise it compacts the format set. When the
        /// working record is a clone, it first removes the range's formats through Delete and then
        /// attaches the clone's collection to the range. Only after that does it commit with the
        /// given request.
        /// </summary>
        internal void CommitWith(CalcRequest request)
        {
          if (this.working == null)
            return;
          Worksheet2.CellArea range = this.formatCondition.GetRange();
          this.working.CompactFormatSet();
          if (this.working != this.original)
          {
            this.formatCondition.conditions.Delete();
            range.worksheet.ConditionalFormats.SetRanges(this.working.Range, range);
          }
          range.CommitChange(request);
        }
      }

      /// <summary>
      /// Border view of one rule for a set of sides: all four through Borders, or one through the
      /// indexer. Reads go through GetRecord. Writes use a ConditionEditor and commit with the
      /// Borders request.
      /// </summary>
      internal class ConditionBorders : IBorders, IBorderStyle, IBorder
      {
        private Worksheet2.CellArea.FormatCondition condition;
        private Worksheet2.CellArea.FormatCondition.ConditionBorders.BorderSides sides;

        /// <summary>
        /// Only the four outer edges are accepted. Diagonal, inside and other indexes throw
        /// IndexOutOfRangeException.
        /// </summary>
        IBorder IBorders.this[BordersIndex index]
        {
          get
          {
            switch (index)
            {
              case BordersIndex.EdgeBottom:
                return new Worksheet2.CellArea.FormatCondition.ConditionBorders(this.condition, BorderSides.Bottom);
              case BordersIndex.EdgeLeft:
                return new Worksheet2.CellArea.FormatCondition.ConditionBorders(this.condition, BorderSides.Left);
              case BordersIndex.EdgeRight:
                return new Worksheet2.CellArea.FormatCondition.ConditionBorders(this.condition, BorderSides.Right);
              case BordersIndex.EdgeTop:
                return new Worksheet2.CellArea.FormatCondition.ConditionBorders(this.condition, BorderSides.Top);
              default:
                throw new IndexOutOfRangeException("Invalid conditional format border: " + index);
            }
          }
        }

        /// <summary>
        /// The workbook set comes from the palette workbook's owningSet.
        /// </summary>
        public IWorkbookSet WorkbookSet
        {
          get
          {
            return this.condition.GetPalette().owningSet;
          }
        }

        /// <summary>
        /// The setter snaps the colour to the closest palette index before applying it to every
        /// included side.
        /// </summary>
        public Color Color
        {
          get
          {
            return this.condition.GetPalette().GetPaletteColor(this.GetSideColorIndex());
          }
          set
          {
            this.BeginUpdate();
            this.ApplySideColorIndex(this.condition.GetRange().worksheet.parentWorkbook.FindClosestColorIndex(value));
          }
        }

        /// <summary>
        /// For a single side it reads one flag of the rule. For All it falls to the default branch
        /// and is true only when all four flags are set.
        /// </summary>
        [SpecialName]
        private bool IsSideDefined()
        {
          Worksheet2.BorderCache.ConditionalFormat format = this.condition.GetRecord();
          switch (this.sides)
          {
            case BorderSides.Top:
              return format.HasTopFlag();
            case BorderSides.Left:
              return format.GetStopIfTrue();
            case BorderSides.Bottom:
              return format.HasRightFlag();
            case BorderSides.Right:
              return format.HasLeftFlag();
            default:
              return format.HasTopFlag() & format.GetStopIfTrue() & format.HasRightFlag() & format.HasLeftFlag();
          }
        }

        public bool ColorDefined
        {
          get
          {
            return this.IsSideDefined();
          }
        }

        /// <summary>
        /// The setter converts with ToBiasedDefaultCode and the getter reverses with ToOffsetCode,
        /// the same pair used by the interior ColorIndex.
        /// </summary>
        public int ColorIndex
        {
          get
          {
            return CodeMapper.ToOffsetCode(this.GetSideColorIndex());
          }
          set
          {
            this.BeginUpdate();
            this.ApplySideColorIndex(CodeMapper.ToBiasedDefaultCode(value));
          }
        }

        /// <summary>
        /// For All, the switch falls to the default branch, which it shares with Top, so one side's
        /// value is reported.
        /// </summary>
        [SpecialName]
        private int GetSideColorIndex()
        {
          Worksheet2.BorderCache.ConditionalFormat format = this.condition.GetRecord();
          switch (this.sides)
          {
            case BorderSides.Left:
              return format.GetLeftColorIndex();
            case BorderSides.Bottom:
              return format.GetBottomColorIndex();
            case BorderSides.Right:
              return format.GetTopColorIndex();
            case BorderSides.Top:
            default:
              return format.GetRightColorIndex();
          }
        }

        /// <summary>
        /// Each included side is compared and written on its own, all through one editor. A
        /// multi-side change is therefore cloned and committed once.
        /// </summary>
        [SpecialName]
        private void ApplySideColorIndex(int colorIndex)
        {
          Worksheet2.CellArea.FormatCondition.ConditionEditor editor = new Worksheet2.CellArea.FormatCondition.ConditionEditor(this.condition);
          if (this.IncludesTop() && (!editor.GetOriginal().HasTopFlag() || editor.GetOriginal().GetRightColorIndex() != colorIndex))
            editor.GetWorking().SetRightColorIndex(colorIndex);
          if (this.IncludesLeft() && (!editor.GetOriginal().GetStopIfTrue() || editor.GetOriginal().GetLeftColorIndex() != colorIndex))
            editor.GetWorking().SetLeftColorIndex(colorIndex);
          if (this.IncludesBottom() && (!editor.GetOriginal().HasRightFlag() || editor.GetOriginal().GetBottomColorIndex() != colorIndex))
            editor.GetWorking().SetBottomColorIndex(colorIndex);
          if (this.IncludesRight() && (!editor.GetOriginal().HasLeftFlag() || editor.GetOriginal().GetTopColorIndex() != colorIndex))
            editor.GetWorking().SetTopColorIndex(colorIndex);
          // Border edits commit with Borders, while font and fill edits use Formats through
          // Commit.
          editor.CommitWith(CalcRequest.Borders);
        }

        /// <summary>
        /// Always four, matching the four edge indexes the indexer accepts.
        /// </summary>
        int IBorders.Count
        {
          get
          {
            return 4;
          }
        }

        /// <summary>
        /// Uses the same side-to-record mapping as GetSideColorIndex, including the shared default
        /// branch for All.
        /// </summary>
        [SpecialName]
        private BorderStyle3 GetSideLineStyle()
        {
          Worksheet2.BorderCache.ConditionalFormat format = this.condition.GetRecord();
          switch (this.sides)
          {
            case BorderSides.Left:
              return format.GetLeftStyle();
            case BorderSides.Bottom:
              return format.GetBottomStyle();
            case BorderSides.Right:
              return format.GetTopStyle();
            case BorderSides.Top:
            default:
              return format.GetRightStyle();
          }
        }

        /// <summary>
        /// The setter keeps each side's current weight, taken from its stored style, and combines
        /// it with the new line style, so setting the line style alone does not reset thickness.
        /// </summary>
        public LineStyle LineStyle
        {
          get
          {
            return BorderEdge.ToLineStyle(this.GetSideLineStyle());
          }
          set
          {
            this.BeginUpdate();
            Worksheet2.CellArea.FormatCondition.ConditionEditor editor = new Worksheet2.CellArea.FormatCondition.ConditionEditor(this.condition);
            if (this.IncludesTop())
            {
              BorderStyle3 borderStyle = BorderEdge.FromLineStyle(value, BorderEdge.ToWeight(editor.GetOriginal().GetRightStyle()));
              if (!editor.GetOriginal().HasTopFlag() || editor.GetOriginal().GetRightStyle() != borderStyle)
                editor.GetWorking().SetRightStyle(borderStyle);
            }
            if (this.IncludesLeft())
            {
              BorderStyle3 borderStyle = BorderEdge.FromLineStyle(value, BorderEdge.ToWeight(editor.GetOriginal().GetLeftStyle()));
              if (!editor.GetOriginal().GetStopIfTrue() || editor.GetOriginal().GetLeftStyle() != borderStyle)
                editor.GetWorking().SetLeftStyle(borderStyle);
            }
            if (this.IncludesBottom())
            {
              BorderStyle3 borderStyle = BorderEdge.FromLineStyle(value, BorderEdge.ToWeight(editor.GetOriginal().GetBottomStyle()));
              if (!editor.GetOriginal().HasRightFlag() || editor.GetOriginal().GetBottomStyle() != borderStyle)
                editor.GetWorking().SetBottomStyle(borderStyle);
            }
            if (this.IncludesRight())
            {
              BorderStyle3 borderStyle = BorderEdge.FromLineStyle(value, BorderEdge.ToWeight(editor.GetOriginal().GetTopStyle()));
              if (!editor.GetOriginal().HasLeftFlag() || editor.GetOriginal().GetTopStyle() != borderStyle)
                editor.GetWorking().SetTopStyle(borderStyle);
            }
            editor.CommitWith(CalcRequest.Borders);
          }
        }

        public bool LineStyleDefined
        {
          get
          {
            return this.IsSideDefined();
          }
        }

        public SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor
        {
          get
          {
            throw new NotSupportedException();
          }
          set
          {
            throw new NotSupportedException();
          }
        }

        public double TintAndShade
        {
          get
          {
            throw new NotSupportedException();
          }
          set
          {
            throw new NotSupportedException();
          }
        }

        /// <summary>
        /// The mirror of LineStyle: each side keeps its current line style and only the weight is
        /// replaced before the style is rebuilt.
        /// </summary>
        public BorderWeight Weight
        {
          get
          {
            return BorderEdge.ToWeight(this.GetSideLineStyle());
          }
          set
          {
            this.BeginUpdate();
            Worksheet2.CellArea.FormatCondition.ConditionEditor editor = new Worksheet2.CellArea.FormatCondition.ConditionEditor(this.condition);
            if (this.IncludesTop())
            {
              BorderStyle3 borderWeight = BorderEdge.FromWeightAndLineStyle(value, BorderEdge.ToLineStyle(editor.GetOriginal().GetRightStyle()));
              if (!editor.GetOriginal().HasTopFlag() || editor.GetOriginal().GetRightStyle() != borderWeight)
                editor.GetWorking().SetRightStyle(borderWeight);
            }
            if (this.IncludesLeft())
            {
              BorderStyle3 borderWeight = BorderEdge.FromWeightAndLineStyle(value, BorderEdge.ToLineStyle(editor.GetOriginal().GetLeftStyle()));
              if (!editor.GetOriginal().GetStopIfTrue() || editor.GetOriginal().GetLeftStyle() != borderWeight)
                editor.GetWorking().SetLeftStyle(borderWeight);
            }
            if (this.IncludesBottom())
            {
              BorderStyle3 borderWeight = BorderEdge.FromWeightAndLineStyle(value, BorderEdge.ToLineStyle(editor.GetOriginal().GetBottomStyle()));
              if (!editor.GetOriginal().HasRightFlag() || editor.GetOriginal().GetBottomStyle() != borderWeight)
                editor.GetWorking().SetBottomStyle(borderWeight);
            }
            if (this.IncludesRight())
            {
              BorderStyle3 borderWeight = BorderEdge.FromWeightAndLineStyle(value, BorderEdge.ToLineStyle(editor.GetOriginal().GetTopStyle()));
              if (!editor.GetOriginal().HasLeftFlag() || editor.GetOriginal().GetTopStyle() != borderWeight)
                editor.GetWorking().SetTopStyle(borderWeight);
            }
            editor.CommitWith(CalcRequest.Borders);
          }
        }

        public bool WeightDefined
        {
          get
          {
            return this.IsSideDefined();
          }
        }

        /// <summary>
        /// sides is a BorderSides combination. The Borders property passes All and the indexer
        /// passes a single side.
        /// </summary>
        internal ConditionBorders(Worksheet2.CellArea.FormatCondition condition, BorderSides sides)
        {
          this.condition = condition;
          this.sides = sides;
        }

        /// <summary>
        /// Bit tests on sides: with All (15) every Includes method returns true, and with a single
        /// side exactly one does.
        /// </summary>
        [SpecialName]
        internal bool IncludesTop()
        {
          return (this.sides & BorderSides.Top) != 0;
        }

        [SpecialName]
        internal bool IncludesLeft()
        {
          return (this.sides & BorderSides.Left) != 0;
        }

        [SpecialName]
        internal bool IncludesBottom()
        {
          return (this.sides & BorderSides.Bottom) != 0;
        }

        [SpecialName]
        internal bool IncludesRight()
        {
          return (this.sides & BorderSides.Right) != 0;
        }

        internal void BeginUpdate()
        {
          this.condition.BeginUpdate();
        }

        /// <summary>
        /// Rebuilds a colour value from the stored palette index, so it reports only palette
        /// colours.
        /// </summary>
        [SpecialName]
        public ColorValue2 GetColor()
        {
          return ColorValue2.FromIndex(this.GetSideColorIndex());
        }

        [SpecialName]
        public void SetColor(ColorValue2 value)
        {
          this.BeginUpdate();
          // The colour value is resolved to a palette index first, so borders store only indexes
          // and GetColor rebuilds a value from that index.
          this.ApplySideColorIndex(value.ToIndex(this.condition.GetPalette(), true));
        }

        /// <summary>
        /// The four sides are separate bits, and All is 1|2|4|8 = 15.
        /// </summary>
        [Flags]
        internal enum BorderSides
        {
          Top = 1,
          Left = 2,
          Bottom = 4,
          Right = 8,
          All = 15,
        }
      }
    }

    internal partial class RangeValidation : IValidation
    {
      /// <summary>
      /// The range whose data-validation entry is read, and edited through ValidationEditor.
      /// </summary>
      private Worksheet2.CellArea cellRange;

      /// <summary>
      /// When the range has no validation, Warning is reported as the alert style.
      /// </summary>
      public ValidationAlertStyle AlertStyle
      {
        get
        {
          Worksheet2.DataValidationSet.DataValidation validation = this.GetValidation();
          if (validation != null)
            return validation.GetErrorStyle();
          return ValidationAlertStyle.Warning;
        }
      }

      /// <summary>
      /// The getter returns an empty string when there is no validation. The setter checks access,
      /// enforces the string length limit, writes only when the text differs from the original, and
      /// commits.
      /// </summary>
      public string ErrorMessage
      {
        get
        {
          Worksheet2.DataValidationSet.DataValidation validation = this.GetValidation();
          if (validation != null)
            return validation.GetErrorMessage();
          return "";
        }
        set
        {
          this.EnsureAccess();
          // The length check runs before the editor is created, so an oversized message throws
          // without starting an edit.
          value = SpreadsheetLimits.ValidateStringLength(value);
          Worksheet2.CellArea.RangeValidation.ValidationEditor editor = new Worksheet2.CellArea.RangeValidation.ValidationEditor(this);
          if (!value.Equals(editor.Original().GetErrorMessage()))
            editor.Working().SetErrorMessage(value);
          editor.Commit();
        }
      }

      /// <summary>
      /// Follows the same pattern as ErrorMessage, applied to the error dialog title.
      /// </summary>
      public string ErrorTitle
      {
        get
        {
          Worksheet2.DataValidationSet.DataValidation validation = this.GetValidation();
          if (validation != null)
            return validation.GetErrorTitle();
          return "";
        }
        set
        {
          this.EnsureAccess();
          value = SpreadsheetLimits.ValidateStringLength(value);
          Worksheet2.CellArea.RangeValidation.ValidationEditor editor = new Worksheet2.CellArea.RangeValidation.ValidationEditor(this);
          if (!value.Equals(editor.Original().GetErrorTitle()))
            editor.Working().SetErrorTitle(value);
          editor.Commit();
        }
      }
    }
  }
}
