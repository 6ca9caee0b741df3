/*
 * Formula text box that forwards focus, key, mouse and text-change events to its FormulaBar and
 * lets the bar drive it through ITextEditor and ISynchronizedInvoke. Key events go through the
 * same OptionsState or TextState round trip as in the combo, but with the combo flag false. The
 * base handler runs only for events the bar leaves unhandled. Snapshots from the bar replace the
 * text and, when a snapshot is restored, place the caret.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

internal class FormulaTextBox : System.Windows.Forms.TextBox, ISynchronizedInvoke, ITextEditor
{
    private FormulaBar formulaBar;

    internal FormulaTextBox(FormulaBar owner)
    {
        formulaBar = owner;
    }

    protected override bool IsInputKey(Keys keyData)
    {
        if (keyData == Keys.Tab) 
        {
            return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnGotFocus(EventArgs e)
    {
        // Focus gain is passed straight to the bar without calling the base handler.
        GetFormulaBar().HandleGotFocus();
    }

    protected override void OnLostFocus(EventArgs e)
    {
        base.OnLostFocus(e);
        // The base handler runs first here, so the bar sees focus as already gone.
        GetFormulaBar().HandleLostFocus();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        OptionsState eventArgsAdapter = ControlHelper.ToOptionsState(e);
        GetFormulaBar().HandleKeyDown(this, eventArgsAdapter, false);
        ControlHelper.ApplyOptionsState(e, eventArgsAdapter);
        if (!e.Handled) 
        {
            base.OnKeyDown(e);
        }
    }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
        // Character input uses TextState rather than OptionsState, and the adapter is written back
        // to the event after the bar handles it.
        TextState eventArgsAdapter = ControlHelper.ToTextState(e);
        GetFormulaBar().HandleKeyPress(this, eventArgsAdapter);
        ControlHelper.ApplyTextState(e, eventArgsAdapter);
        if (!e.Handled) 
        {
            base.OnKeyPress(e);
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        OptionsState eventArgsAdapter = ControlHelper.ToOptionsState(e);
        GetFormulaBar().HandleKeyUp(this, eventArgsAdapter, false);
        ControlHelper.ApplyOptionsState(e, eventArgsAdapter);
        if (!e.Handled) 
        {
            base.OnKeyUp(e);
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        GetFormulaBar().HandleMouseDown(this, ControlHelper.ToMouseState(e));
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        GetFormulaBar().HandleTextChanged(this);
    }

    internal string GetEditorText()
    {
        return this.Text;
    }

    internal void SetEditorText(string text)
    {
        // Assigning only on a real change avoids raising TextChanged, which would call
        // HandleTextChanged again; Update then repaints immediately.
        if (!string.Equals(this.Text, text)) 
        {
            this.Text = text;
            this.Update();
        }
    }

    private FormulaBar GetFormulaBar()
    {
        return formulaBar;
    }

    private void LoadSnapshot(EditSnapshot snapshot)
    {
        string content = snapshot.get_Content();
        SetEditorText(content);
        // Without a restored snapshot, the caret and selection are left as the text assignment set
        // them.
        if (snapshot.IsRestored()) 
        {
            int caretOffset = snapshot.CaretOffset();
            // An offset of -1 means the end of the text: for content "=A1" the caret goes to
            // offset 3 with nothing selected.
            if (caretOffset == -1) 
            {
                caretOffset = content.Length;
            }
            this.Select(caretOffset, 0);
        }
    }

    bool ISynchronizedInvoke.ContainsFocus()
    {
        return this.ContainsFocus;
    }

    bool ISynchronizedInvoke.IsFocused()
    {
        return this.Focused;
    }

    bool ISynchronizedInvoke.InvokeRequired
    {
        get
        {
            // Reports that no marshalling is needed. The location is fixed at FloatPoint2.Empty,
            // and SetLocation and BeginInvoke do nothing.
            return false;
        }
    }

    FloatPoint2 ISynchronizedInvoke.GetLocation()
    {
        return FloatPoint2.Empty;
    }

    void ISynchronizedInvoke.SetLocation(FloatPoint2 value)
    {
    }

    void ISynchronizedInvoke.BeginInvoke(Delegate method, object[] args)
    {
    }

    void ISynchronizedInvoke.Focus()
    {
        this.Focus();
    }

    bool ITextEditor.IsFontSet()
    {
        // The box has no font of its own: IsFontSet is false and GetFont returns null.
        return false;
    }

    IFont ITextEditor.GetFont()
    {
        return null;
    }

    int ITextEditor.SelectionLength
    {
        get
        {
            return this.SelectionLength;
        }
    }

    int ITextEditor.SelectionStart
    {
        get
        {
            return this.SelectionStart;
        }
    }

    void ITextEditor.InsertLineBreak()
    {
    }

    void ITextEditor.Cut()
    {
        this.Cut();
    }

    void ITextEditor.Copy()
    {
        this.Copy();
    }

    void ITextEditor.Paste()
    {
        base.Paste();
    }

    void ITextEditor.MoveCaretToEnd()
    {
        // Collapses the selection to a caret after the last character.
        this.Select(this.Text.Length, 0);
    }

    void ITextEditor.Select(int start, int length)
    {
        this.Select(start, length);
    }

    void ITextEditor.ApplySnapshot(EditSnapshot snapshot)
    {
        LoadSnapshot(snapshot);
    }
}
