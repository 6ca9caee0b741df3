/*
 * Gathers shared helpers for a SpreadsheetGear-based workbook interface: string constants, ordered
 * enum arrays and static methods. File names and save-dialog positions are converted to and from
 * FileFormat values through ToFormatCode, FromFormatCode, ParseFileFormat and
 * StripWorkbookExtension. Autofilter operators and date criteria are turned into display text.
 * ParseFilterOperator and ParseDynamicCriteria map that text back by scanning ComparisonKindOrder
 * and DynamicFilterCriteriaOrder, so those arrays and the text methods must stay in step. Tree
 * helpers push a node's check state down to its descendants or recompute parents from their
 * children. No mutable state is shared; every member is const or static.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal class CommonHelpers
{
    /// <summary>
    /// Keys naming dialogs and explorers. Each string is its constant's name without the trailing
    /// Key; for example, AboutDialogKey holds AboutDialog.
    /// </summary>
    internal const string AboutDialogKey = "AboutDialog";
    internal const string AutoFilterCustomDialogKey = "AutoFilterCustomDialog";
    internal const string AutoFilterTop10DialogKey = "AutoFilterTop10Dialog";
    internal const string AutoFilterDateDialogKey = "AutoFilterDateDialog";
    internal const string AutoShapeDialogKey = "AutoShapeDialog";
    internal const string ChartExplorerKey = "ChartExplorer";
    internal const string ColumnWidthDialogKey = "ColumnWidthDialog";
    internal const string DataSeriesDialogKey = "DataSeriesDialog";
    internal const string DeleteCellsDialogKey = "DeleteCellsDialog";
    internal const string FindReplaceDialogKey = "FindReplaceDialog";
    internal const string GoalSeekDialogKey = "GoalSeekDialog";
    internal const string GotoDialogKey = "GotoDialog";
    internal const string GroupDialogKey = "GroupDialog";
    internal const string InsertCellsDialogKey = "InsertCellsDialog";
    internal const string OptionsDialogKey = "OptionsDialog";
    internal const string PasswordDialogKey = "PasswordDialog";
    internal const string PasteSpecialDialogKey = "PasteSpecialDialog";
    internal const string RangeExplorerKey = "RangeExplorer";
    internal const string RowHeightDialogKey = "RowHeightDialog";
    internal const string ShapeExplorerKey = "ShapeExplorer";
    internal const string SortExplorerKey = "SortExplorer";
    internal const string StandardWidthDialogKey = "StandardWidthDialog";
    internal const string TrialDialogKey = "TrialDialog";
    internal const string UngroupDialogKey = "UngroupDialog";
    internal const string WorkbookExplorerKey = "WorkbookExplorer";
    internal const string RedoCommandName = "Redo";
    internal const string UndoCommandName = "Undo";
    /// <summary>
    /// User-facing messages for sheet types that cannot be shown and for a workbook or display
    /// reference that is not valid.
    /// </summary>
    internal const string DialogSheetNotSupportedMessage = "Dialog Sheet Not Supported";
    internal const string MacroSheetNotSupportedMessage = "Macro Sheet Not Supported";
    internal const string VbModuleSheetNotSupportedMessage = "Visual Basic Module Sheet Not Supported";
    internal const string InvalidWorkbookReferenceMessage = "Invalid Workbook or Display Reference";
    internal const string ProductName = "SpreadsheetGear";
    /// <summary>
    /// Confirmation warnings shown before lossy or permanent actions. The multi-line ones embed two
    /// CRLF pairs, which puts a blank line between their two sentences.
    /// </summary>
    internal const string DeleteSeriesWarning = "This series will be permanently deleted from the chart.";
    internal const string DeleteShapesWarning = "The selected shapes will be permanently deleted.";
    internal const string DeleteSheetWarning = "This sheet will be permanently deleted from the workbook.";
    internal const string VeryHiddenSheetWarning = "Making the sheet very hidden will make it inaccessible from the user interface.";
    internal const string UnhideSheetWarning = "The sheet will be unhidden in order to display it in the Workbook Designer.";
    internal const string MergeCellsWarning = "Merging cells will cause all data to be lost except for the upper-left most cell.";
    internal const string PrecisionAsDisplayedWarning = "Precision as displayed will cause data to permanently lose accuracy.";
    internal const string RemoveWorkbookWarning = "This workbook will be permanently removed from the workbook set.";
    internal const string MultipleValidationWarning = "The selection contains more than one type of validation.\r\n\r\nAll validation will be replaced.";
    internal const string MultipleConditionalFormatWarning = "The selection contains more than one type of conditional format.\r\n\r\nAll conditional formats will be replaced.";
    internal const string HyperlinkInvalidMessage = "Hyperlink must be linked to a valid workbook file.";
    /// <summary>
    /// Messages for protected or unusable selections. MultipleRangesMessage is the text that
    /// ThrowIfMultipleAreas throws.
    /// </summary>
    internal const string LockedCellsMessage = "Locked cells cannot be modified when protection is enabled.";
    internal const string LockedShapesMessage = "Locked shapes cannot be modified when protection is enabled.";
    internal const string SelectionNotEditableMessage = "Unable to edit the current selection.";
    internal const string MultipleRangesMessage = "Unable to perform this action on multiple ranges.\r\n\r\nSelect a single range and try again.";
    /// <summary>
    /// Messages for optional assemblies or designer support that could not be loaded.
    /// </summary>
    internal const string MissingGraphicsAssemblyMessage = "Unable to load MinoDex.Drawing.dll or MinoDex.Windows.WPF.dll which contain graphics capabilities needed for the current operation.  Add a reference to one of these to your project.  If you still get this exception (common in libraries) try adding a dummy reference such as \"internal static SpreadsheetGear.Drawing.Color _dummyReference;\" for MinoDex.Drawing.dll or \"internal static SpreadsheetGear.Windows.Media.Image _dummyReference = null;\" for MinoDex.Windows.WPF.dll.";
    internal const string MissingWinFormsIntegrationMessage = "Unable to load MinoDex.Windows.Forms.Integration.dll which contains Windows Forms and WPF integration capabilities.";
    internal const string SilverlightDesignerUnavailableMessage = "Silverlight designer and dialogs not currently available.";
    internal const string SilverlightToolkitMissingMessage = "Unable to load the Silverlight Toolkit.";
    internal const string EvaluationVersionTitle = "SpreadsheetGear Evaluation Version";
    internal const string LicenseContactMessage = "Please contact SpreadsheetGear LLC to license SpreadsheetGear for .NET.";
    /// <summary>
    /// Lowercase extensions. ParseFileFormat and StripWorkbookExtension compare them against
    /// lowercased file names, so an uppercase constant here would never match.
    /// </summary>
    internal const string XlsxExtension = ".xlsx";
    internal const string XlsmExtension = ".xlsm";
    internal const string XlsExtension = ".xls";
    internal const string TxtExtension = ".txt";
    internal const string CsvExtension = ".csv";
    /// <summary>
    /// Filters use the Windows file dialog format: label and pattern alternate, separated by pipes,
    /// and patterns within one entry are split by semicolons. The five SaveFileFilter entries run
    /// xlsx, xlsm, xls, txt, csv, the same order as codes 1 to 5 from ToFormatCode.
    /// </summary>
    internal const string OpenFileFilter = "All Files (*.*)|*.*|Microsoft Excel Workbooks (*.xlsx;*.xlsm;*.xls;*.xlt)|*.xlsx;*.xlsm;*.xls;*.xlt|Text Files (*.txt;*.csv)|*.txt;*.csv";
    internal const string SaveFileFilter = "Microsoft Excel Workbook (*.xlsx)|*.xlsx|Microsoft Excel Macro-Enabled Workbook (*.xlsm)|*.xlsm|Microsoft Excel 97-2003 Workbook (*.xls)|*.xls|Unicode Text (*.txt)|*.txt|CSV (Comma delimited) (*.csv)|*.csv";
    internal const string PictureFileFilter = "All Files (*.*)|*.*|All Pictures (*.emf;*.wmf;*.jpg;*.jpeg;*.png;*.bmp;*.dib;*.rle;*.gif)|*.emf;*.wmf;*.jpg;*.jpeg;*.png;*.bmp;*.dib;*.rle;*.gif|Windows Metafile (*.emf;*.wmf)|*.emf;*.wmf|JPEG File Interchange Format (*.jpg;*.jpeg)|*.jpg;*.jpeg|Portable Network Graphics (*.png)|*.png|Windows Bitmap (*.bmp;*.dib;*.rle)|*.bmp;*.dib;*.rle|Graphics Interchange Format (*.gif)|*.gif";
    /// <summary>
    /// Full set of eight horizontal alignments in a fixed order.
    /// </summary>
    internal static readonly HAlign[] HorizontalAlignments = new HAlign[8]
    {
      HAlign.General,
      HAlign.Left,
      HAlign.Center,
      HAlign.Right,
      HAlign.Fill,
      HAlign.Justify,
      HAlign.Distributed,
      HAlign.CenterAcrossSelection
    };
    /// <summary>
    /// Five-value subset of HorizontalAlignments without General, Fill and CenterAcrossSelection.
    /// </summary>
    internal static readonly HAlign[] ReducedHorizontalAlignments = new HAlign[5]
    {
      HAlign.Left,
      HAlign.Center,
      HAlign.Right,
      HAlign.Justify,
      HAlign.Distributed
    };
    /// <summary>
    /// Five underline styles. BasicUnderlineStyles keeps only the first three and drops the two
    /// accounting styles.
    /// </summary>
    internal static readonly UnderlineStyle[] UnderlineStyles = new UnderlineStyle[5]
    {
      UnderlineStyle.None,
      UnderlineStyle.Single,
      UnderlineStyle.Double,
      UnderlineStyle.SingleAccounting,
      UnderlineStyle.DoubleAccounting
    };
    internal static readonly UnderlineStyle[] BasicUnderlineStyles = new UnderlineStyle[3]
    {
      UnderlineStyle.None,
      UnderlineStyle.Single,
      UnderlineStyle.Double
    };
    /// <summary>
    /// Five vertical alignments; unlike the horizontal set, there is no General entry.
    /// </summary>
    internal static readonly VAlign[] VerticalAlignments = new VAlign[5]
    {
      VAlign.Top,
      VAlign.Center,
      VAlign.Bottom,
      VAlign.Justify,
      VAlign.Distributed
    };
    /// <summary>
    /// Lookup table for ParseFilterOperator. None must stay listed: it is the only kind whose text
    /// is a single space, and without it that text would parse to Equal. Order matters only if two
    /// kinds share a text, since the first match wins.
    /// </summary>
    internal static readonly ComparisonKind[] ComparisonKindOrder = new ComparisonKind[13]
    {
      ComparisonKind.None,
      ComparisonKind.Equal,
      ComparisonKind.NotEqual,
      ComparisonKind.Greater,
      ComparisonKind.GreaterOrEqual,
      ComparisonKind.Less,
      ComparisonKind.LessOrEqual,
      ComparisonKind.BeginsWith,
      ComparisonKind.NotBeginsWith,
      ComparisonKind.EndsWith,
      ComparisonKind.NotEndsWith,
      ComparisonKind.Contains,
      ComparisonKind.NotContains
    };
    /// <summary>
    /// Lookup table for ParseDynamicCriteria, with 32 entries. They run through relative days,
    /// weeks, months, quarters and years, then year to date, the twelve months and the four
    /// quarters. AboveAverage and BelowAverage are absent, so their text cannot be parsed back.
    /// </summary>
    internal static readonly DynamicFilterCriteria[] DynamicFilterCriteriaOrder = new DynamicFilterCriteria[32]
    {
      DynamicFilterCriteria.Tomorrow,
      DynamicFilterCriteria.Today,
      DynamicFilterCriteria.Yesterday,
      DynamicFilterCriteria.NextWeek,
      DynamicFilterCriteria.ThisWeek,
      DynamicFilterCriteria.LastWeek,
      DynamicFilterCriteria.NextMonth,
      DynamicFilterCriteria.ThisMonth,
      DynamicFilterCriteria.LastMonth,
      DynamicFilterCriteria.NextQuarter,
      DynamicFilterCriteria.ThisQuarter,
      DynamicFilterCriteria.LastQuarter,
      DynamicFilterCriteria.NextYear,
      DynamicFilterCriteria.ThisYear,
      DynamicFilterCriteria.LastYear,
      DynamicFilterCriteria.YearToDate,
      DynamicFilterCriteria.AllDatesInPeriodJanuary,
      DynamicFilterCriteria.AllDatesInPeriodFebruary,
      DynamicFilterCriteria.AllDatesInPeriodMarch,
      DynamicFilterCriteria.AllDatesInPeriodApril,
      DynamicFilterCriteria.AllDatesInPeriodMay,
      DynamicFilterCriteria.AllDatesInPeriodJune,
      DynamicFilterCriteria.AllDatesInPeriodJuly,
      DynamicFilterCriteria.AllDatesInPeriodAugust,
      DynamicFilterCriteria.AllDatesInPeriodSeptember,
      DynamicFilterCriteria.AllDatesInPeriodOctober,
      DynamicFilterCriteria.AllDatesInPeriodNovember,
      DynamicFilterCriteria.AllDatesInPeriodDecember,
      DynamicFilterCriteria.AllDatesInPeriodQuarter1,
      DynamicFilterCriteria.AllDatesInPeriodQuarter2,
      DynamicFilterCriteria.AllDatesInPeriodQuarter3,
      DynamicFilterCriteria.AllDatesInPeriodQuarter4
    };

    /// <summary>
    /// Gives codes 1 to 5 in the order of the SaveFileFilter entries. Formats not named in the
    /// switch are treated as Excel8.
    /// </summary>
    internal static int ToFormatCode(FileFormat format)
    {
        int num;
        switch (format)
        {
            case FileFormat.Excel8:
                num = 4;
                break;
            case FileFormat.OpenXMLWorkbook:
                num = 1;
                break;
            case FileFormat.CSV:
                num = 6;
                break;
            case FileFormat.UnicodeText:
                num = 5;
                break;
            case FileFormat.OpenXMLWorkbookMacroEnabled:
                num = 2;
                break;
            default:
                num = 4;
                break;
        }
        // The switch leaves 3 unused, and this shift closes the gap. Excel8 goes from 4 to 3,
        // UnicodeText from 5 to 4 and CSV from 6 to 5, while OpenXMLWorkbook stays 1 and
        // OpenXMLWorkbookMacroEnabled stays 2.
        if (num >= 3)
            --num;
        return num;
    }

    /// <summary>
    /// Inverse of ToFormatCode. Codes of 3 or more are first shifted up by one to reopen the gap,
    /// so 3 becomes 4 (Excel8), 4 becomes 5 (UnicodeText) and 5 becomes 6 (CSV). Zero, negative
    /// codes and codes above 5 fall to the default Excel8; for example, 6 becomes 7 and lands
    /// there.
    /// </summary>
    internal static FileFormat FromFormatCode(int code)
    {
        if (code >= 3)
            ++code;
        switch (code)
        {
            case 1:
                return FileFormat.OpenXMLWorkbook;
            case 2:
                return FileFormat.OpenXMLWorkbookMacroEnabled;
            case 5:
                return FileFormat.UnicodeText;
            case 6:
                return FileFormat.CSV;
            default:
                return FileFormat.Excel8;
        }
    }

    /// <summary>
    /// Chooses a format from the extension, compared case-insensitively, and returns a recognized
    /// name unchanged. Any other name, including one with no extension, is treated as xlsx and gets
    /// .xlsx appended: report becomes report.xlsx and data.xlt becomes data.xlt.xlsx. A null
    /// fileName throws at ToLower.
    /// </summary>
    internal static FileFormat ParseFileFormat(string fileName, out string resultFileName)
    {
        resultFileName = fileName;
        FileFormat fileFormat;
        // Checking .xlsx before .xls is not needed for correctness. EndsWith compares the whole
        // suffix, and book.xlsx does not end in .xls.
        if (fileName.ToLower().EndsWith(XlsxExtension))
        {
            fileFormat = FileFormat.OpenXMLWorkbook;
        }
        else if (fileName.ToLower().EndsWith(XlsmExtension))
        {
            fileFormat = FileFormat.OpenXMLWorkbookMacroEnabled;
        }
        else if (fileName.ToLower().EndsWith(XlsExtension))
        {
            fileFormat = FileFormat.Excel8;
        }
        else if (fileName.ToLower().EndsWith(TxtExtension))
        {
            fileFormat = FileFormat.UnicodeText;
        }
        else if (fileName.ToLower().EndsWith(CsvExtension))
        {
            fileFormat = FileFormat.CSV;
        }
        else
        {
            fileFormat = FileFormat.OpenXMLWorkbook;
            resultFileName = fileName + XlsxExtension;
        }
        return fileFormat;
    }

    /// <summary>
    /// Removes one recognized extension, matched case-insensitively, by cutting its length from the
    /// end. The rest of the name keeps its casing, so Book.XLSX gives Book. Only the last extension
    /// goes: a.xls.xlsx gives a.xls. Unrecognized names come back unchanged.
    /// </summary>
    internal static string StripWorkbookExtension(string fileName)
    {
        if (fileName.ToLower().EndsWith(XlsExtension))
            fileName = fileName.Remove(fileName.Length - XlsExtension.Length);
        else if (fileName.ToLower().EndsWith(XlsxExtension))
            fileName = fileName.Remove(fileName.Length - XlsxExtension.Length);
        else if (fileName.ToLower().EndsWith(XlsmExtension))
            fileName = fileName.Remove(fileName.Length - XlsmExtension.Length);
        else if (fileName.ToLower().EndsWith(TxtExtension))
            fileName = fileName.Remove(fileName.Length - TxtExtension.Length);
        else if (fileName.ToLower().EndsWith(CsvExtension))
            fileName = fileName.Remove(fileName.Length - CsvExtension.Length);
        return fileName;
    }

    /// <summary>
    /// Display text for each filter operator. Kinds with no case here, such as None (the first
    /// entry of ComparisonKindOrder), return a single space, so that entry shows as blank.
    /// </summary>
    internal static string GetFilterOperatorText(ComparisonKind kind)
    {
        switch (kind)
        {
            case ComparisonKind.BeginsWith:
                return "Begins with";
            case ComparisonKind.Contains:
                return "Contains";
            case ComparisonKind.EndsWith:
                return "Ends with";
            case ComparisonKind.Equal:
                return "Equals";
            case ComparisonKind.Greater:
                return "Greater than";
            case ComparisonKind.GreaterOrEqual:
                return "Greater than or equal to";
            case ComparisonKind.Less:
                return "Less than";
            case ComparisonKind.LessOrEqual:
                return "Less than or equal to";
            case ComparisonKind.NotBeginsWith:
                return "Does not begin with";
            case ComparisonKind.NotContains:
                return "Does not contain";
            case ComparisonKind.NotEndsWith:
                return "Does not end with";
            case ComparisonKind.NotEqual:
                return "Does not equal";
            default:
                return " ";
        }
    }

    /// <summary>
    /// Returns one text per entry in the same order as kinds, so a list index matches the same
    /// index in the input array. Duplicate kinds give duplicate texts.
    /// </summary>
    internal static List<string> GetFilterOperatorTexts(ComparisonKind[] kinds)
    {
        List<string> stringList = new List<string>();
        for (int index = 0; index < kinds.Length; ++index)
            stringList.Add(CommonHelpers.GetFilterOperatorText(kinds[index]));
        return stringList;
    }

    /// <summary>
    /// Reverse lookup by exact, case-sensitive text over ComparisonKindOrder. Unknown text gives
    /// Equal, shown as "Equals". Because ComparisonKindOrder lists None first, the
    /// single-space text maps back to None.
    /// </summary>
    internal static ComparisonKind ParseFilterOperator(string text)
    {
        // Each candidate's text is regenerated through GetFilterOperatorText. A change to any
        // display text is therefore picked up here without a second table to edit.
        for (int index = 0; index < CommonHelpers.ComparisonKindOrder.Length; ++index)
        {
            ComparisonKind kind = CommonHelpers.ComparisonKindOrder[index];
            if (string.Equals(CommonHelpers.GetFilterOperatorText(kind), text))
                return kind;
        }
        return ComparisonKind.Equal;
    }

    /// <summary>
    /// Builds display text from the enum member name, so renaming a member changes its text. Spaces
    /// go in at fixed positions, which assumes each relative name starts with a four-letter word:
    /// ThisWeek becomes This Week, and LastQuarter becomes Last Quarter.
    /// </summary>
    internal static string GetDynamicCriteriaText(DynamicFilterCriteria criteria)
    {
        switch (criteria)
        {
            case DynamicFilterCriteria.Today:
            case DynamicFilterCriteria.Yesterday:
            case DynamicFilterCriteria.Tomorrow:
                return criteria.ToString();
            case DynamicFilterCriteria.ThisWeek:
            case DynamicFilterCriteria.LastWeek:
            case DynamicFilterCriteria.NextWeek:
            case DynamicFilterCriteria.ThisMonth:
            case DynamicFilterCriteria.LastMonth:
            case DynamicFilterCriteria.NextMonth:
            case DynamicFilterCriteria.ThisQuarter:
            case DynamicFilterCriteria.LastQuarter:
            case DynamicFilterCriteria.NextQuarter:
            case DynamicFilterCriteria.ThisYear:
            case DynamicFilterCriteria.LastYear:
            case DynamicFilterCriteria.NextYear:
                return criteria.ToString().Insert(4, " ");
            case DynamicFilterCriteria.YearToDate:
                // After the first insert the text is Year ToDate. Index 7 then falls right after
                // Year To, giving Year To Date.
                return criteria.ToString().Insert(4, " ").Insert(7, " ");
            case DynamicFilterCriteria.AllDatesInPeriodQuarter1:
            case DynamicFilterCriteria.AllDatesInPeriodQuarter2:
            case DynamicFilterCriteria.AllDatesInPeriodQuarter3:
            case DynamicFilterCriteria.AllDatesInPeriodQuarter4:
                // The first 16 characters are the AllDatesInPeriod prefix.
                // AllDatesInPeriodQuarter3 becomes Quarter3, then Quarter 3, because Quarter has
                // seven letters.
                return criteria.ToString().Remove(0, 16).Insert(7, " ");
            case DynamicFilterCriteria.AllDatesInPeriodJanuary:
            case DynamicFilterCriteria.AllDatesInPeriodFebruary:
            case DynamicFilterCriteria.AllDatesInPeriodMarch:
            case DynamicFilterCriteria.AllDatesInPeriodApril:
            case DynamicFilterCriteria.AllDatesInPeriodMay:
            case DynamicFilterCriteria.AllDatesInPeriodJune:
            case DynamicFilterCriteria.AllDatesInPeriodJuly:
            case DynamicFilterCriteria.AllDatesInPeriodAugust:
            case DynamicFilterCriteria.AllDatesInPeriodSeptember:
            case DynamicFilterCriteria.AllDatesInPeriodOctober:
            case DynamicFilterCriteria.AllDatesInPeriodNovember:
            case DynamicFilterCriteria.AllDatesInPeriodDecember:
                // Months need only the prefix removed: AllDatesInPeriodMay gives May.
                return criteria.ToString().Remove(0, 16);
            default:
                // Other members, such as AboveAverage and BelowAverage, show their raw names
                // without spaces.
                return criteria.ToString();
        }
    }

    /// <summary>
    /// Same order-preserving mapping as GetFilterOperatorTexts, giving one text per criteria entry.
    /// </summary>
    internal static List<string> GetDynamicCriteriaTexts(DynamicFilterCriteria[] criteria)
    {
        List<string> stringList = new List<string>();
        for (int index = 0; index < criteria.Length; ++index)
            stringList.Add(CommonHelpers.GetDynamicCriteriaText(criteria[index]));
        return stringList;
    }

    /// <summary>
    /// Reverse lookup by exact, case-sensitive text over DynamicFilterCriteriaOrder; the first
    /// match wins. Text that matches no entry falls back to Today. This includes the AboveAverage
    /// and BelowAverage texts, since neither member is in that array.
    /// </summary>
    internal static DynamicFilterCriteria ParseDynamicCriteria(string text)
    {
        for (int index = 0; index < CommonHelpers.DynamicFilterCriteriaOrder.Length; ++index)
        {
            DynamicFilterCriteria filterCriteria = CommonHelpers.DynamicFilterCriteriaOrder[index];
            if (string.Equals(CommonHelpers.GetDynamicCriteriaText(filterCriteria), text))
                return filterCriteria;
        }
        return DynamicFilterCriteria.Today;
    }

    /// <summary>
    /// Returns false only for AboveAverage and BelowAverage. Every other value gives true,
    /// including values outside the named members.
    /// </summary>
    internal static bool IsNotAverageCriteria(DynamicFilterCriteria criteria)
    {
        switch (criteria)
        {
            case DynamicFilterCriteria.AboveAverage:
            case DynamicFilterCriteria.BelowAverage:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Appends to whatever the list already holds and clears nothing, so calling it twice adds
    /// duplicates. A null items array throws when its Length is read.
    /// </summary>
    internal static void AddAllConditionalItems(System.Collections.IList list, IControlItem[] items)
    {
        for (int index = 0; index < items.Length; ++index)
            list.Add(items[index]);
    }

    /// <summary>
    /// Same append-only copy for strings, in list order.
    /// </summary>
    internal static void AddAllStrings(System.Collections.IList list, List<string> items)
    {
        for (int index = 0; index < items.Count; ++index)
            list.Add(items[index]);
    }

    /// <summary>
    /// Removes every existing item, and then appends every new node.
    /// </summary>
    internal static void ReplaceAllItems(System.Collections.IList list, ITreeNode[] items)
    {
        while (list.Count > 0)
            list.RemoveAt(0);
        for (int index = 0; index < items.Length; ++index)
            list.Add(items[index]);
    }

    /// <summary>
    /// Copies this node's checked value to every descendant, depth first. Each child is set before
    /// the recursion, and the recursion reads that child's now-equal value, so grandchildren also
    /// end with this node's value. The node itself is not changed, and a node with no children
    /// leaves nothing changed.
    /// </summary>
    internal static void SetDescendantsCheckState(ITreeNode node)
    {
        bool flag = node.GetChecked();
        int num = node.GetNodeCount();
        for (int index = 0; index < num; ++index)
        {
            ITreeNode child = node.GetNode(index);
            child.SetChecked(flag);
            CommonHelpers.SetDescendantsCheckState(child);
        }
    }

    /// <summary>
    /// Recomputes, bottom up, the check state of every descendant that has children; the node
    /// passed in is not changed. Deeper levels are refreshed first, so their state is current
    /// before this level reads it. Example: root, A, B, and leaves b1 checked and b2 unchecked. The
    /// call on A sets B unchecked, then the call on root sets A unchecked from B.
    /// </summary>
    internal static void RefreshParentCheckStates(ITreeNode node)
    {
        bool flag = false;
        int num = node.GetNodeCount();
        for (int index = 0; index < num; ++index)
        {
            ITreeNode child = node.GetNode(index);
            if (child.GetNodeCount() > 0)
            {
                flag = true;
                CommonHelpers.RefreshParentCheckStates(child);
            }
        }
        // If no child has children there is nothing to recompute at this level, so leaves keep
        // their states.
        if (!flag)
            return;
        for (int index = 0; index < num; ++index)
        {
            ITreeNode child = node.GetNode(index);
            if (child.GetNodeCount() > 0)
                CommonHelpers.UpdateCheckStateFromChildren(child);
        }
    }

    /// <summary>
    /// A node is checked only if every child is checked, and the loop stops at the first unchecked
    /// child. With zero children allChecked stays true, so a childless node passed here becomes
    /// checked.
    /// </summary>
    internal static void UpdateCheckStateFromChildren(ITreeNode node)
    {
        bool allChecked = true;
        int num = node.GetNodeCount();
        for (int index = 0; index < num; ++index)
        {
            if (!node.GetNode(index).GetChecked())
            {
                allChecked = false;
                break;
            }
        }
        node.SetChecked(allChecked);
    }

    /// <summary>
    /// Walks up from the parent to the root, recomputing each ancestor from its children. Going up
    /// one level at a time means each ancestor reads its child's freshly updated state. The root
    /// has no parent, so the walk ends there; a call on the root changes nothing.
    /// </summary>
    internal static void UpdateAncestorCheckStates(ITreeNode node)
    {
        ITreeNode parent = node.GetParent();
        if (parent == null)
            return;
        CommonHelpers.UpdateCheckStateFromChildren(parent);
        CommonHelpers.UpdateAncestorCheckStates(parent);
    }

    internal static void DoNothing()
    {
    }

    /// <summary>
    /// Parameter order is min, value, max. A value below min gives min and one above max gives max:
    /// (0, 12, 9) gives 9 and (0, -3, 9) gives 0. The min test runs first, so when min exceeds max,
    /// (10, 7, 5) gives 10.
    /// </summary>
    internal static int ClampToRange(int min, int value, int max)
    {
        return value >= min ? (value <= max ? value : max) : min;
    }

    /// <summary>
    /// A SpreadsheetGear range can hold several separate areas. More than one area throws
    /// InvalidOperationException carrying MultipleRangesMessage; a single area returns normally.
    /// </summary>
    internal static void ThrowIfMultipleAreas(IRange range)
    {
        if (range.AreaCount > 1)
            throw new InvalidOperationException(CommonHelpers.MultipleRangesMessage);
    }

    /// <summary>
    /// Checks the lengths, then compares position by position with ordinal, case-sensitive
    /// string.Equals. Two empty lists give true, and the same strings in another order give false.
    /// A null entry matches only null, and a non-string element in second makes the cast throw.
    /// </summary>
    internal static bool AreStringListsEqual(string[] first, System.Collections.IList second)
    {
        if (first.Length != second.Count)
            return false;
        for (int index = 0; index < first.Length; ++index)
        {
            string expected = first[index];
            if (!string.Equals(expected, (string) second[index]))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Null entries are skipped. Returns true on the first item whose GetChecked is true; an empty
    /// array gives false.
    /// </summary>
    internal static bool AnyItemFlagged(IControlItem[] items)
    {
        for (int index = 0; index < items.Length; ++index)
        {
            IControlItem item = items[index];
            if (item != null && item.GetChecked())
                return true;
        }
        return false;
    }

    /// <summary>
    /// UseShellExecute lets the operating system shell open FileName with its registered handler,
    /// which for a web address is normally the default browser. RedirectStandardOutput must stay
    /// false, because redirection requires UseShellExecute to be false. The using block disposes
    /// only this Process object, not the program it launched.
    /// </summary>
    internal static void OpenUrlInBrowser(string url)
    {
        using (Process process = new Process())
        {
            process.StartInfo.Arguments = "";
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.FileName = url;
            process.StartInfo.RedirectStandardOutput = false;
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }
    }

    /// <summary>
    /// Passes a fixed web address to OpenUrlInBrowser.
    /// </summary>
    internal static void OpenPurchasePage()
    {
        CommonHelpers.OpenUrlInBrowser("https://www.product-vendor.example/downloads/purchase.aspx");
    }

    /// <summary>
    /// Text longer than maxLength keeps its first maxLength minus 3 characters and is padded with
    /// dots back to maxLength: Spreadsheet with maxLength 8 gives Sprea followed by three dots.
    /// Text of maxLength characters or fewer comes back unchanged. If maxLength is below 3 and the
    /// text is longer, Substring gets a negative length and throws.
    /// </summary>
    internal static string TruncateWithEllipsis(string text, int maxLength)
    {
        if (text.Length > maxLength)
        {
            text = text.Substring(0, maxLength - 3);
            text = text.PadRight(maxLength, '.');
        }
        return text;
    }
}
