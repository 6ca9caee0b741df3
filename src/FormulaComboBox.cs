/*
 * Combo box attached to a FormulaBar. Key events are converted to OptionsState, handed to the bar
 * with the combo flag set to true, and written back before the base control sees them. Opening the
 * list refills it from the validation addresses. A selection made after the list has closed sends
 * the chosen text to the bar's Goto.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear.Windows.Forms;

internal class FormulaComboBox : System.Windows.Forms.ComboBox
{
    private FormulaBar formulaBar;

    private bool dropDownClosed;

    internal FormulaComboBox(FormulaBar owner)
    {
        formulaBar = owner;
    }

    protected override bool IsInputKey(Keys keyData)
    {
        // Tab is claimed as an input key so that it reaches OnKeyDown instead of moving focus.
        if (keyData == Keys.Tab) 
        {
            return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        OptionsState eventArgsAdapter = ControlHelper.ToOptionsState(e);
        GetFormulaBar().HandleKeyDown(this, eventArgsAdapter, true);
        ControlHelper.ApplyOptionsState(e, eventArgsAdapter);
        // The base handler runs only if the formula bar did not mark the key as handled.
        if (!e.Handled) 
        {
            base.OnKeyDown(e);
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        OptionsState eventArgsAdapter = ControlHelper.ToOptionsState(e);
        GetFormulaBar().HandleKeyUp(this, eventArgsAdapter, true);
        ControlHelper.ApplyOptionsState(e, eventArgsAdapter);
        if (!e.Handled) 
        {
            base.OnKeyUp(e);
        }
    }

    protected override void OnDropDown(EventArgs e)
    {
        dropDownClosed = false;
        base.OnDropDown(e);
        if (IsUIManagerAvailable()) 
        {
            // Items are rebuilt on every open; while the bar is editing, the list stays empty.
            Items.Clear();
            if (!IsEditing()) 
            {
                List<string> list = GetUIManager().GetValidationAddresses(false);
                Items.AddRange(list.ToArray());
                ControlHelper.AdjustDropDownWidth(this, list, 320);
            }
        }
    }

    protected override void OnDropDownClosed(EventArgs e)
    {
        dropDownClosed = true;
        base.OnDropDownClosed(e);
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        base.OnSelectedIndexChanged(e);
        // The flag is false from open until close, so selection changes while the list is open
        // don't trigger Goto. After a close it stays true until the next open.
        if (dropDownClosed) 
        {
            OptionsState eventArgsAdapter = new OptionsState(Key.None);
            Keys modifierKeys = Control.ModifierKeys;
            // Holding Ctrl while choosing sets the secondary flag, and holding Shift sets the
            // extended flag.
            eventArgsAdapter.WriteSecondary((modifierKeys & Keys.Control) != Keys.None);
            eventArgsAdapter.WriteExtended((modifierKeys & Keys.Shift) != Keys.None);
            GetFormulaBar().Goto(eventArgsAdapter, this.Text);
        }
    }

    private FormulaBar GetFormulaBar()
    {
        return formulaBar;
    }

    private bool IsUIManagerAvailable()
    {
        return GetFormulaBar().HasUIManager;
    }

    private WorkbookSetContext GetUIManager()
    {
        return GetFormulaBar().UIManager;
    }

    private bool IsEditing()
    {
        return GetFormulaBar().IsEditing;
    }
}
