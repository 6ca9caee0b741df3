/// <summary>
/// Implements the public sheet interfaces by forwarding each property and method to the Worksheet2
/// given at construction. It holds no other state.
/// </summary>
internal class SheetBase : SpreadsheetGear.IPrintable, SpreadsheetGear.ISheet
{
  /// <summary>
  /// Assigned only by the constructor and never checked for null.
  /// </summary>
  private Worksheet2 worksheet;

  public int Index
  {
    get
    {
      return this.worksheet.Index;
    }
  }

  public string Name
  {
    get
    {
      return this.worksheet.Name;
    }
    set
    {
      this.worksheet.Name = value;
    }
  }

  public SpreadsheetGear.ITab Tab
  {
    get
    {
      // The worksheet itself serves as the tab, so tab changes act on the same object everything
      // here forwards to.
      return this.worksheet;
    }
  }

  public SpreadsheetGear.SheetType Type
  {
    get
    {
      return this.worksheet.Type;
    }
  }

  public SpreadsheetGear.SheetVisibility Visible
  {
    get
    {
      return this.worksheet.Visible;
    }
    set
    {
      this.worksheet.Visible = value;
    }
  }

  public SpreadsheetGear.IWorkbook Workbook
  {
    get
    {
      // Workbook and WorkbookSet are looked up through the worksheet on every get, not cached.
      return this.worksheet.GetParentWorkbook();
    }
  }

  public SpreadsheetGear.IWorkbookSet WorkbookSet
  {
    get
    {
      return this.worksheet.GetWorkbookSet();
    }
  }

  public SpreadsheetGear.ISheet CopyAfter(SpreadsheetGear.ISheet sheet)
  {
    // The returned ISheet is whatever the worksheet call gives back, not necessarily this wrapper.
    return this.worksheet.CopyAfter(sheet);
  }

  public SpreadsheetGear.ISheet CopyBefore(SpreadsheetGear.ISheet sheet)
  {
    return this.worksheet.CopyBefore(sheet);
  }

  public void Delete()
  {
    this.worksheet.Delete();
  }

  public SpreadsheetGear.IRange EvaluateRange(string formula)
  {
    return this.worksheet.EvaluateRange(formula);
  }

  public SpreadsheetGear.IRange[] EvaluateRanges(string formula)
  {
    return this.worksheet.EvaluateRanges(formula);
  }

  public object EvaluateValue(string formula)
  {
    return this.worksheet.EvaluateValue(formula);
  }

  public object[] EvaluateValues(string formula)
  {
    return this.worksheet.EvaluateValues(formula);
  }

  public SpreadsheetGear.ISheet MoveAfter(SpreadsheetGear.ISheet sheet)
  {
    return this.worksheet.MoveAfter(sheet);
  }

  public SpreadsheetGear.ISheet MoveBefore(SpreadsheetGear.ISheet sheet)
  {
    return this.worksheet.MoveBefore(sheet);
  }

  public void Select()
  {
    this.worksheet.Select();
  }

  internal SheetBase(Worksheet2 worksheet)
  {
    this.worksheet = worksheet;
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal Worksheet2 GetSheet()
  {
    // Returns the same Worksheet2 that the public members forward to.
    return this.worksheet;
  }
}
