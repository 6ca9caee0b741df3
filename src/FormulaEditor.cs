/*
 * Rewrites the cell reference inside a formula being edited and reports each new text and
 * selection to an IFormulaTextSink. The reference is tracked as referenceStart plus
 * trailingLength, the count of characters after it, so a replacement keeps the text on both sides
 * and the reference length follows the inserted text. BeginEdit must run first to set the text and
 * primary host; ApplyFormulaReference and TryInsertCellReference then build new reference text and
 * pass it through ReplaceReferenceText. A pending host, when set, replaces the primary host as the
 * source of the worksheet and workbook set.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Formulas;

internal class FormulaEditor
{
    internal interface IFormulaTextSink
    {
        void UpdateText(string text, int selectionStart, int selectionLength);
    }
    internal interface IFormulaHost
    {
        [SpecialName]
        SpreadsheetGear.IWorksheet GetWorksheet();

        void Attach(FormulaEditor editor);

        void Detach();
    }
    private FormulaEditor.IFormulaTextSink textSink;
    private FormulaEditor.IFormulaHost primaryHost;
    private FormulaEditor.IFormulaHost pendingHost;
    private string formulaText;
    private int referenceStart;
    /// <summary>
    /// Count of characters after the reference; replacements never change it, so the text after the
    /// reference stays fixed.
    /// </summary>
    private int trailingLength;
    private bool autoCompleting;
    private bool anchored;
    private bool isEnabled;
    private bool inputChanged;
    /// <summary>
    /// When true, ReplaceReferenceText selects the inserted reference; otherwise it places the
    /// caret just after it.
    /// </summary>
    private bool selectInserted;
    [SpecialName]
    private int ReferenceStart()
    {
        return referenceStart;
    }

    [SpecialName]
    private int ReferenceLength()
    {
        // Example: "=SUM(A1)" has length 8; with referenceStart 5 and trailingLength 1 this gives
        // 2, which covers "A1".
        return formulaText.Length - trailingLength - referenceStart;
    }

    [SpecialName]
    private string ReferenceText()
    {
        return formulaText.Substring(ReferenceStart(), ReferenceLength());
    }

    [SpecialName]
    private IWorksheet CurrentWorksheet()
    {
        return ActiveHost().GetWorksheet();
    }

    [SpecialName]
    private IWorkbook CurrentWorkbook()
    {
        return CurrentWorksheet().Workbook;
    }

    [SpecialName]
    private WorkbookContext GetWorkbookContext()
    {
        // The cast throws InvalidCastException if the worksheet's WorkbookSet is not a
        // WorkbookContext.
        return (WorkbookContext)this.CurrentWorksheet().WorkbookSet;
    }

    [SpecialName]
    private FormulaEditor.IFormulaHost ActiveHost()
    {
        if (!HasPendingHost())
        {
            return PrimaryHost();
        }
        return PendingHost();
    }

    [SpecialName]
    private FormulaEditor.IFormulaHost PrimaryHost()
    {
        return primaryHost;
    }

    [SpecialName]
    private FormulaEditor.IFormulaHost PendingHost()
    {
        return pendingHost;
    }

    [SpecialName]
    private bool HasPendingHost()
    {
        return this.PendingHost() != null;
    }

    internal FormulaEditor(FormulaEditor.IFormulaTextSink sink)
    {
        textSink = sink;
    }

    [SpecialName]
    internal bool HasPendingEdits()
    {
        // SetRefreshing writes isEnabled, so either it or inputChanged makes edits count as
        // pending.
        return inputChanged || isEnabled;
    }

    [SpecialName]
    internal void SetRefreshing(bool value)
    {
        isEnabled = value;
    }

    [SpecialName]
    internal bool IsInputChanged()
    {
        return inputChanged;
    }

    [SpecialName]
    internal void SetInputChanged(bool value)
    {
        inputChanged = value;
    }

    [SpecialName]
    internal bool IsAutoCompleting()
    {
        return autoCompleting;
    }

    [SpecialName]
    internal void SetAutoCompleting(bool value)
    {
        autoCompleting = value;
    }

    [SpecialName]
    internal bool IsAnchored()
    {
        return anchored;
    }

    [SpecialName]
    internal void SetAnchored(bool value)
    {
        anchored = value;
    }

    /// <summary>
    /// Does nothing when host is already the primary host; otherwise clears the old edit, detaching
    /// its hosts, and for a non-null host stores the text and resets the flags. Since
    /// trailingLength is text.Length - end - start, end acts as the reference length: "=SUM(A1)"
    /// with start 5 and end 2 gives trailingLength 1.
    /// </summary>
    internal void BeginEdit(FormulaEditor.IFormulaHost host, string text, int start, int end, bool selectReference, bool attach)
    {
        if (primaryHost != host)
        {
            ResetEdit();
            if (host != null)
            {
                primaryHost = host;
                formulaText = text;
                referenceStart = start;
                trailingLength = this.formulaText.Length - end - referenceStart;
                selectInserted = selectReference;
                this.inputChanged = false;
                isEnabled = false;
                this.anchored = false;
                this.autoCompleting = false;
                if (attach)
                {
                    primaryHost.Attach(this);
                }
            }
        }
    }

    /// <summary>
    /// Detaches both hosts before dropping them, then zeros the reference bounds and every flag.
    /// </summary>
    internal void ResetEdit()
    {
        if (primaryHost != null)
        {
            primaryHost.Detach();
            primaryHost = null;
        }
        ClearPendingHost();
        formulaText = null;
        trailingLength = 0;
        referenceStart = 0;
        selectInserted = false;
        inputChanged = false;
        isEnabled = false;
        anchored = false;
        autoCompleting = false;
    }

    /// <summary>
    /// Acts only during an edit and when host differs from the current pending host. Passing the
    /// primary host reattaches it; another non-null host becomes pending and attached while the
    /// primary is detached; null only clears the pending host.
    /// </summary>
    internal void SetPendingHost(FormulaEditor.IFormulaHost host)
    {
        if (primaryHost != null && pendingHost != host)
        {
            ClearPendingHost();
            if (host == primaryHost)
            {
                primaryHost.Attach(this);
                return;
            }
            if (host != null)
            {
                pendingHost = host;
                pendingHost.Attach(this);
                primaryHost.Detach();
            }
        }
    }

    private void ClearPendingHost()
    {
        if (pendingHost != null)
        {
            pendingHost.Detach();
            pendingHost = null;
        }
    }

    internal void ApplyFormulaReference(RangeIndex reference)
    {
        // The worksheet is passed to BuildAddressList only while HasPendingEdits is true;
        // otherwise null goes in.
        SpreadsheetGear.IWorksheet worksheet = HasPendingEdits() ? CurrentWorksheet() : null;
        string referenceText = RangeHelper.BuildAddressList(this.GetWorkbookContext(), worksheet, reference, IsInputChanged(), IsAutoCompleting(), IsAnchored());
        ReplaceReferenceText(referenceText);
    }

    /// <summary>
    /// Returns false and leaves the text unchanged when the part after the last "!" does not parse
    /// as an A1 reference. Example: "Data!B3" splits into prefix "Data!" and "B3", and the prefix
    /// is put back in front of the rebuilt address.
    /// </summary>
    internal bool TryInsertCellReference()
    {
        string text = ReferenceText();
        string sheetPrefix = null;
        int separatorIndex = text.LastIndexOf("!");
        if (separatorIndex != -1)
        {
            sheetPrefix = text.Substring(0, separatorIndex + 1);
            text = text.Substring(separatorIndex + 1);
        }
        CharBuffer buffer = new CharBuffer(text);
        FormulaCursor cursor = new FormulaCursor(this.GetWorkbookContext().method_79(), buffer);
        CellRange range;
        if (cursor.TryParseReference(0, 0, out range, SpreadsheetGear.ReferenceStyle.A1, true, false))
        {
            CellPosition position = range.startCell;
            bool flag = !position.Marked();
            bool flag2 = !position.Pinned();
            // autoCompleting becomes true when the start cell's Marked and Pinned agree, and
            // anchored takes the Pinned value.
            bool isVertical = flag == flag2;
            SetAutoCompleting(isVertical);
            bool autoFill = !flag2;
            SetAnchored(autoFill);
            string referenceText = RangeHelper.BuildRectAddress(this.GetWorkbookContext(), null, range, false, IsAutoCompleting(), IsAnchored());
            if (sheetPrefix != null)
            {
                referenceText = sheetPrefix + referenceText;
            }
            ReplaceReferenceText(referenceText);
            return true;
        }
        return false;
    }

    /// <summary>
    /// After Remove and Insert, ReferenceLength equals the new text's length because trailingLength
    /// is unchanged. Example: replacing "A1" in "=SUM(A1)" with "A1:B2" gives "=SUM(A1:B2)"; with
    /// selectInserted the sink gets start 5 and length 5, otherwise start 10 and length 0.
    /// </summary>
    private void ReplaceReferenceText(string referenceText)
    {
        formulaText = formulaText.Remove(ReferenceStart(), ReferenceLength());
        formulaText = formulaText.Insert(ReferenceStart(), referenceText);
        int num = referenceText.Length;
        int selectionStart = selectInserted ? ReferenceStart() : (ReferenceStart() + num);
        int selectionLength = selectInserted ? num : 0;
        textSink.UpdateText(formulaText, selectionStart, selectionLength);
    }
}
