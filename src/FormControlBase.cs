/*
 * Wraps a worksheet form control shape so a view can read and change its list index and value,
 * sending each change through the control's linked cell when it has one. FormControlBase keeps the
 * editor, an owner index and a disposed flag. Its getters read the shape's control format
 * directly. Its setters take the workbook set lock, compare the new value with the current one,
 * and then either run a range command through the editor's view controller or write the control
 * property. LockableControlShape records at bind time whether the shape is locked and then ignores
 * hit tests on it. HyperlinkOpener sorts a hyperlink into a kind by its address and sub-address,
 * opens the matching target, and shows any failure through the workbook set context.
 */
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Diagnostics;

/// <summary>
/// Once Release has run, editor is null and disposed is true, so the setters, ExecuteCommand and
/// ReportError all do nothing from then on.
/// </summary>
internal abstract class FormControlBase : LockableControlShape
{
    private ShapeEditorBase editor;
    /// <summary>
    /// Passed to GetShapeBounds in LocateCell together with the shape.
    /// </summary>
    private int ownerIndex;
    private bool disposed;
    internal FormControlBase(ShapeEditorBase A_0, ShapeBase.ShapeContainer A_1, int A_2) : base(A_1) { editor = A_0; ownerIndex = A_2; }
    [System.Runtime.CompilerServices.SpecialName]
    internal double GetLargeChange() { return (this.GetControlFormat().LargeChange); }
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetListIndex() { return (this.GetControlFormat().ListIndex - 1); }
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetListIndex(int A_0)
    { A_0++; if (!this.IsDisposed()) { this.AcquireLock(); try { DrawingTypes.ShapeImpl.ControlShape control = this.GetShapeControl(); if (control.ListIndex != A_0) { IRange listFillRange = control.GetLinkedRange(); if (listFillRange != null) { RangeCommands.SetControlListIndexCommand command = new RangeCommands.SetControlListIndexCommand(listFillRange, control, A_0); this.ExecuteCommand(command); } else control.ListIndex = A_0; } } catch (Exception E_0) { this.HandleError(E_0); } finally { this.ReleaseLock3(); } } }
    [System.Runtime.CompilerServices.SpecialName]
    internal double GetMax() { return (this.GetControlFormat().Max); }
    [System.Runtime.CompilerServices.SpecialName]
    internal double GetMin() { return (this.GetControlFormat().Min); }
    [System.Runtime.CompilerServices.SpecialName]
    internal double GetSmallChange() { return (this.GetControlFormat().SmallChange); }
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual double GetValue() { return (this.GetControlFormat().Value); }
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual void SetValue(double A_0)
    { if (!this.IsDisposed()) { this.AcquireLock(); try { DrawingTypes.ShapeImpl.ControlShape control = this.GetShapeControl(); if (control.Value != A_0) { IRange linkedCellRange = control.GetLinkedRange(); if (linkedCellRange != null) { RangeCommands.SetControlValueCommand command = new RangeCommands.SetControlValueCommand(linkedCellRange, control, A_0); this.ExecuteCommand(command); } else control.Value = A_0; } } catch (Exception E_0) { this.HandleError(E_0); } finally { this.ReleaseLock3(); } } }
    /// <summary>
    /// The Conditional attribute removes calls to this method from builds without DEBUG, and the
    /// result of HasControlLink is discarded.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    internal void CheckControl() { HasControlLink(); }
    [System.Runtime.CompilerServices.SpecialName]
    internal abstract void ApplyMode(CursorKind A_0);
    /// <summary>
    /// Reapplies the cursor mode only when IsModeEnabled allows it: a read-only control gets Move
    /// and an editable one gets const_3.
    /// </summary>
    internal void RefreshMode()
    {
        if (this.IsModeEnabled())
        {
            if (this.IsReadOnly()) this.ApplyMode(CursorKind.Move);
            else this.ApplyMode(CursorKind.const_3);
        }
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal CellEditController GetWorkbookSettings() { return this.GetWorkbookContext().GetNotifier(); }
    /// <summary>
    /// This only does real work when the control is alive, is linked to an application window and
    /// the context has pending notifications; in every other case it returns true. The notifier is
    /// switched off while CanEnterEdit is asked. When that call returns false, focus moves to the
    /// control source. The finally block restores the earlier enabled state and releases the lock,
    /// even if an exception is thrown.
    /// </summary>
    internal bool RecalculateSafely()
    {
        if (!this.IsDisposed() && this.HasControlLink() && this.GetWorkbookContext().HasPendingNotifications())
        {
            this.AcquireLock();
            bool wasEnabled = this.GetWorkbookSettings().IsEnabled();
            this.GetWorkbookSettings().IsEnabled(false);
            try
            {
                bool returnValue = this.GetWorkbookSettings().CanEnterEdit();
                if (!returnValue) this.GetControlSource().Focus();
                return returnValue;
            }
            finally
            {
                this.GetWorkbookSettings().IsEnabled(wasEnabled);
                this.ReleaseLock3();
            }
        }
        return true;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasSheetHost() { return (this.GetSheetHost() != null); }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasControlLink() { return (this.GetControlSource() != null); }
    [System.Runtime.CompilerServices.SpecialName]
    internal IControlFormat GetControlFormat() { return (this.GetShapeImpl().InternalControlFormat); }
    [System.Runtime.CompilerServices.SpecialName]
    internal DrawingTypes.ShapeImpl.ControlShape GetShapeControl() { return (DrawingTypes.ShapeImpl.ControlShape)this.GetControlFormat(); }
    /// <summary>
    /// After this runs, GetSheetHost and GetControlSource return null, because both of them read
    /// editor.
    /// </summary>
    internal override void Release() { editor = null; disposed = true; base.Release(); }
    /// <summary>
    /// The command is dropped silently when the control is disposed or has no view controller.
    /// </summary>
    internal void ExecuteCommand(SpreadsheetGear.Commands.Command command)
    {
        if (!this.IsDisposed() && this.HasSheetHost())
        {
            this.GetSheetHost().ExecuteCommand(command, false);
        }
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsDisposed() { return disposed; }
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetOwnerIndex() { return ownerIndex; }
    [System.Runtime.CompilerServices.SpecialName]
    internal ShapeEditorBase GetLinkedControl() { return editor; }
    [System.Runtime.CompilerServices.SpecialName]
    internal ViewControllerBase GetSheetHost() { if (editor == null) return null; return editor.ViewContext(); }
    [System.Runtime.CompilerServices.SpecialName]
    internal WorkbookSetContext GetWorkbookContext() { return this.GetSheetHost().GetSortService(); }
    /// <summary>
    /// The out value is lowered by 3 and floored at zero, so 5 becomes 2 and 1 becomes 0.
    /// </summary>
    internal IntRectangle LocateCell(out int I_0)
    {
        IntRectangle returnValue = this.GetLinkedControl().ShapeHost().GetShapeBounds(GetShape(), GetOwnerIndex(), out I_0);
        I_0 = Math.Max(I_0 - 3, 0);
        return returnValue;
    }
    /// <summary>
    /// Each AcquireLock is paired with ReleaseLock3 in a finally block by the callers in this
    /// class.
    /// </summary>
    internal void AcquireLock() { GetWorkbookSet().GetLock(); }
    internal void ReleaseLock3() { GetWorkbookSet().ReleaseLock(); }
    /// <summary>
    /// Virtual hook; the default forwards to ReportError, which shows the exception only while the
    /// control is alive and linked.
    /// </summary>
    internal virtual void HandleError(Exception E_0)
    {
        ReportError(E_0);
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual bool IsModeEnabled() { return true; }
    [System.Runtime.CompilerServices.SpecialName]
    internal IApplicationWindow GetControlSource() { if (editor == null) return null; return editor.WorkbookCommands(); }
    internal void ReportError(Exception E_0)
    {
        if (!this.IsDisposed() && this.HasControlLink())
        {
            this.GetWorkbookContext().ShowException(E_0);
        }
    }
}
/// <summary>
/// The shape base used for form controls.
/// </summary>
internal abstract class LockableControlShape : ShapeBase
{
    private bool isLocked;
    internal LockableControlShape(ShapeBase.ShapeContainer A_0) : base(A_0) { }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsLocked() { return isLocked; }
    [System.Runtime.CompilerServices.SpecialName]
    internal override bool HasCommentBox() { return true; }
    internal override void Release() { }
    /// <summary>
    /// The locked state is captured once here, so a later change to the shape's lock shows up only
    /// after Bind runs again.
    /// </summary>
    internal override void Bind(IShape A_0) { base.Bind(A_0); isLocked = ShapeHelpers2.IsLockedByObj(A_0); }
    /// <summary>
    /// A locked shape never reports a hit; an unlocked one tests the point against its bounds.
    /// </summary>
    internal override bool HitTest(int A_0, int A_1) { if (!isLocked) return (GetBounds().Contains(A_0, A_1)); return false; }
}
internal class HyperlinkOpener
{
    private WorkbookSetContext context;
    [System.Runtime.CompilerServices.SpecialName]
    private WorkbookSetContext GetContext() { return context; }
    internal HyperlinkOpener(WorkbookSetContext A_0) { context = A_0; }
    /// <summary>
    /// Http links get the sub-address appended after "#". Mailto links open the address as it
    /// stands. Workbook links reuse an open workbook with that name or open the file, and a load
    /// error whose message contains "Corrupt" becomes an ArgumentException. Sub-address-only links
    /// go to ValidateInput. A null hyperlink (Trace) matches no case and does nothing. Every
    /// exception is shown through the context rather than thrown.
    /// </summary>
    internal void FollowHyperlink(IHyperlink A_0, IApplicationWindow A_1)
    { try { Level linkKind = GetHyperlinkKind(A_0); switch (linkKind) { case Level.Debug: string address = A_0.Address; string subAddress = A_0.SubAddress; if (subAddress != null) address = address + "#" + subAddress; CommonHelpers.OpenUrlInBrowser(address); break; case Level.Info: CommonHelpers.OpenUrlInBrowser(A_0.Address); break; case Level.Warning: string workbookAddress = A_0.Address; if (workbookAddress != null && GetContext().IsDesignerAvailable()) { IWorkbook wb = RangeHelper.GetWorkbookByName(GetContext().GetWorkbooks(), workbookAddress); if (wb == null) { try { wb = GetContext().OpenWorkbook(workbookAddress); } catch (Exception ex0) { if (ex0.Message != null && ex0.Message.Contains("Corrupt"))throw new ArgumentException("Hyperlink must be linked to a valid workbook file."); else throw ex0; } } if (wb != null) { GetContext().GetHostFor(wb); string worksheetName = A_0.SubAddress; if (worksheetName != null && wb.Worksheets.Count > 0) GetContext().ApplyValidationRange(wb.Worksheets[0], worksheetName, Speed.Crawl); } } break; case Level.Critical: GetContext().ValidateInput(A_0.SubAddress); break; } } catch (Exception ex) { GetContext().ShowException(ex); } }
    internal IHyperlink GetHyperlink(IWorksheet A_0, int A_1, int A_2) { return ((Worksheet2)A_0).GetConditionalRuleAt(A_1, A_2); }
    /// <summary>
    /// The checks are case-insensitive and run in order: null gives Trace, a sub-address with an
    /// empty or null address gives Critical, "MAILTO:" gives Info, "HTTP:" or "HTTPS:" gives Debug,
    /// and anything else gives Warning.
    /// </summary>
    internal Level GetHyperlinkKind(IHyperlink A_0)
    {
        if (A_0 == null) return Level.Trace;
        string address = A_0.Address;
        if (address != null) address = address.ToUpper();
        string subAddress = A_0.SubAddress;
        if (subAddress != null) subAddress = subAddress.ToUpper();
        if (subAddress != null && (address == null || address.Length == 0)) return Level.Critical;
        if (address != null && address.StartsWith("MAILTO:")) return Level.Info;
        if (address != null && (address.StartsWith("HTTP:") || address.StartsWith("HTTPS:"))) return Level.Debug;
        return Level.Warning;
    }
    internal string GetAddress(IHyperlink A_0) { return A_0.Address; }
    internal string GetSubAddress(IHyperlink A_0) { return A_0.SubAddress; }
    internal string EnsureHttpPrefix(string A_0)
    { if (A_0.Length > 0 && !A_0.ToUpper().StartsWith("HTTP")) A_0 = A_0.Insert(0, "http://"); return A_0; }
    internal string CopyText(string A_0) { return A_0; }
    internal string GetAddressWithoutSubject(IHyperlink A_0) { return StripSubject(A_0.Address); }
    internal string GetEmailSubject(IHyperlink A_0) { return A_0.EmailSubject; }
    /// <summary>
    /// Adds a "mailto:" prefix when it is missing, then replaces any existing subject, so "name"
    /// with subject "Hi" becomes "mailto:name?subject=Hi". Empty input is returned as is, even when
    /// a subject is given.
    /// </summary>
    internal string BuildMailto(string A_0, string A_1)
    { if (A_0.Length > 0) { if (!A_0.ToUpper().StartsWith("MAILTO:")) A_0 = A_0.Insert(0, "mailto:"); if (A_1.Length > 0) A_0 = StripSubject(A_0) + "?subject=" + A_1; } return A_0; }
    internal string GetAddressValue(IHyperlink A_0) { return A_0.Address; }
    internal string GetSubAddressValue(IHyperlink A_0) { return A_0.SubAddress; }
    internal string CopyAddress(string A_0) { return A_0; }
    internal string CopyTarget(string A_0) { return A_0; }
    internal string GetTargetSubAddress(IHyperlink A_0) { return A_0.SubAddress; }
    internal string CopyDisplayText(string A_0) { return A_0; }
    /// <summary>
    /// Cuts everything from the first "?subject=" in any case, so "mailto:x?Subject=a" becomes
    /// "mailto:x".
    /// </summary>
    private string StripSubject(string A_0)
    { int subjectIndex = A_0.ToUpper().IndexOf("?SUBJECT="); if (subjectIndex >= 0) A_0 = A_0.Substring(0, subjectIndex); return A_0; }
}
