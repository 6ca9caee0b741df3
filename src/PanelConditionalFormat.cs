/*
 * Edits one conditional format: its type, its comparison operator and up to two formulas.
 * SetFormatCondition stores the condition; Apply copies its values into the controls only when
 * they differ from the last copy or a refresh is pending. Changing either combo box relayouts the
 * controls through GetFormulaLayout and runs OnAction. OnAction builds a FormatConditionCommand
 * from the control values for the active selection. If that command fails, refreshPending makes
 * the next Apply rewrite the controls from the condition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear;

class PanelConditionalFormat : OptionsPanelBase
{
	/// <summary>
	/// Condition being edited. Apply reads it without a null check, so SetFormatCondition must run
	/// before Apply.
	/// </summary>
	IFormatCondition formatCondition;
	TextBoxBinding formula1Binding;
	TextBoxBinding formula2Binding;
	/// <summary>
	/// Values last copied into the controls; Apply compares the condition against them and skips
	/// rewriting when all four match.
	/// </summary>
	FormatConditionType lastType;
	FormatConditionOperator lastOperator;
	string lastFormula1;
	string lastFormula2;
	/// <summary>
	/// Set when OnAction's command is not executed; forces the next Apply to rewrite the controls
	/// even if the cached values match, and Apply clears it.
	/// </summary>
	bool refreshPending;
	System.ComponentModel.IContainer components;
	System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	System.Windows.Forms.Label labelType;
	System.Windows.Forms.Label labelOperator;
	System.Windows.Forms.Label labelFormula1;
	System.Windows.Forms.Label labelFormula2;
	System.Windows.Forms.TextBox textBoxFormula1;
	System.Windows.Forms.TextBox textBoxFormula2;
	System.Windows.Forms.ComboBox comboBoxType;
	System.Windows.Forms.ComboBox comboBoxOperator;

	public PanelConditionalFormat() : this(null)
	{
	}

	internal PanelConditionalFormat(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();
		// Each combo box is filled with the display names of its list and passes the list length
		// to LimitDropDownItems.
		ControlHelper.SetItems(this.comboBoxType, ControlHelper.GetFormatConditionTypeNames(ControlHelper.FormatConditionTypeList));
		base.LimitDropDownItems(this.comboBoxType, ControlHelper.FormatConditionTypeList.Length);
		ControlHelper.SetItems(this.comboBoxOperator, ControlHelper.GetFormatConditionOperatorNames(ControlHelper.FormatConditionOperatorList));
		base.LimitDropDownItems(this.comboBoxOperator, ControlHelper.FormatConditionOperatorList.Length);
		// The bindings are kept so Apply can clear stale errors once it replaces the text.
		this.formula1Binding = base.CreateValidatorPair(this.textBoxFormula1, this.labelFormula1, true);
		this.formula2Binding = base.CreateValidatorPair(this.textBoxFormula2, this.labelFormula2, true);
	}

	internal override void UpdateEnabled()
	{
		// The whole panel is disabled when the selection cannot be accessed; only an enabled panel
		// relayouts its formula controls.
		base.Enabled = base.GetActiveValidator().CanAccessSelection;
		if (base.Enabled)
		{
			this.UpdateControls();
		}
	}

	internal void SetFormatCondition(IFormatCondition condition)
	{
		this.formatCondition = condition;
		base.RunGuarded();
	}

	internal override void Apply()
	{
		FormatConditionType type = this.formatCondition.Type;
		FormatConditionOperator @operator = this.formatCondition.Operator;
		string formula = this.formatCondition.Formula1;
		string formula2 = this.formatCondition.Formula2;
		// Without this check every Apply would reset the combo boxes and text boxes, even when the
		// condition is unchanged.
		if (!this.refreshPending && this.lastType == type && this.lastOperator == @operator && this.lastFormula1 == formula && this.lastFormula2 == formula2)
		{
			return;
		}
		this.refreshPending = false;
		this.lastType = type;
		this.lastOperator = @operator;
		this.lastFormula1 = formula;
		this.lastFormula2 = formula2;
		ControlHelper.SetListValue(this.comboBoxType, ControlHelper.GetFormatConditionTypeName(type), true);
		ControlHelper.SetListValue(this.comboBoxOperator, ControlHelper.GetFormatConditionOperatorName(@operator), true);
		this.textBoxFormula1.Text = formula;
		this.textBoxFormula2.Text = formula2;
		this.formula1Binding.ClearError();
		this.formula2Binding.ClearError();
	}

	internal override void OnAction(object args)
	{
		// The command takes the values from the controls, not from the condition, so it carries
		// what the user chose.
		FormatConditionType formatConditionType = ControlHelper.ParseFormatConditionType(this.comboBoxType.Text);
		FormatConditionOperator formatConditionOperator = ControlHelper.ParseFormatConditionOperator(this.comboBoxOperator.Text);
		bool showOperator;
		bool showFormula1;
		bool showFormula2;
		string formula1Label;
		string formula2Label;
		this.GetFormulaLayout(out showOperator, out showFormula1, out showFormula2, out formula1Label, out formula2Label);
		// Hidden boxes pass null: CellValue with Equal sends only Formula1, and Expression sends
		// only its formula.
		string formula = showFormula1 ? this.textBoxFormula1.Text : null;
		string formula2 = showFormula2 ? this.textBoxFormula2.Text : null;
		RangeCommands.FormatConditionCommand command = new RangeCommands.FormatConditionCommand(base.GetActiveValidator().SelectionRange, this.formatCondition, formatConditionType, formatConditionOperator, formula, formula2);
		// On failure, refreshPending is set before RunGuarded so the controls are rewritten from
		// the condition.
		if (!base.ExecuteCommand(command))
		{
			this.refreshPending = true;
			base.RunGuarded();
		}
	}

	/// <summary>
	/// Only Formula1 under the Expression type is checked. One leading '=' is dropped and the rest
	/// must evaluate on the active worksheet to non-null, so '=A1&gt;5' is evaluated as 'A1&gt;5'.
	/// An empty box and every other control pass.
	/// </summary>
	internal override bool Validate(object cell)
	{
		if (cell == this.textBoxFormula1 && ControlHelper.ParseFormatConditionType(this.comboBoxType.Text) == FormatConditionType.Expression)
		{
			string formulaOrConstant = this.textBoxFormula1.Text;
			if (formulaOrConstant.Length > 0)
			{
				if (formulaOrConstant.StartsWith("="))
				{
					formulaOrConstant = formulaOrConstant.Remove(0, 1);
				}
				return base.GetActiveValidator().Worksheet.EvaluateValue(formulaOrConstant) != null;
			}
		}
		return true;
	}

	/// <summary>
	/// Both combo boxes use this handler. It is ignored during programmatic updates; otherwise it
	/// relayouts first, so OnAction reads the new layout, and then applies the change at once.
	/// </summary>
	private void comboBoxOperator_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (base.IsUpdating())
		{
			return;
		}
		this.UpdateControls();
		this.HandleAction(sender);
	}

	internal override string GetTitle()
	{
		return "Select or enter conditional format options";
	}

	/// <summary>
	/// The operator is disabled, not hidden, while each formula label and box is shown or hidden as
	/// a pair.
	/// </summary>
	private void UpdateControls()
	{
		bool showOperator;
		bool showFormula1;
		bool showFormula2;
		string formula1Label;
		string formula2Label;
		this.GetFormulaLayout(out showOperator, out showFormula1, out showFormula2, out formula1Label, out formula2Label);
		this.labelOperator.Enabled = showOperator;
		this.comboBoxOperator.Enabled = showOperator;
		this.labelFormula1.Text = formula1Label;
		this.labelFormula1.Visible = showFormula1;
		this.textBoxFormula1.Visible = showFormula1;
		this.labelFormula2.Text = formula2Label;
		this.labelFormula2.Visible = showFormula2;
		this.textBoxFormula2.Visible = showFormula2;
	}

	/// <summary>
	/// The layout comes from the current combo text. Expression hides the operator and shows one
	/// Formula box. CellValue, and any unlisted type, gives Value for the six comparison operators
	/// and Minimum/Maximum otherwise: Greater gives one box, Between gives two.
	/// </summary>
	private void GetFormulaLayout(out bool showOperator, out bool showFormula1, out bool showFormula2, out string formula1Label, out string formula2Label)
	{
		FormatConditionType formatConditionType = ControlHelper.ParseFormatConditionType(this.comboBoxType.Text);
		FormatConditionOperator formatConditionOperator = ControlHelper.ParseFormatConditionOperator(this.comboBoxOperator.Text);
		showOperator = true;
		formula1Label = "";
		formula2Label = "";
		switch (formatConditionType)
		{
		case FormatConditionType.CellValue:
		default:
		{
			switch (formatConditionOperator)
			{
			case FormatConditionOperator.Between:
			case FormatConditionOperator.NotBetween:
				break;
			default:
				switch (formatConditionOperator)
				{
				case FormatConditionOperator.Equal:
				case FormatConditionOperator.NotEqual:
				case FormatConditionOperator.Greater:
				case FormatConditionOperator.Less:
				case FormatConditionOperator.GreaterEqual:
				case FormatConditionOperator.LessEqual:
					formula1Label = "&Value:";
					break;
				}
				break;
			}
			// Reached with an empty label for Between, NotBetween or any unlisted operator, each
			// treated as a two-bound range.
			if (formula1Label.Length == 0)
			{
				formula1Label = "&Minimum:";
				formula2Label = "Ma&ximum:";
			}
			break;
		}
		case FormatConditionType.Expression:
			showOperator = false;
			formula1Label = "&Formula:";
			break;
		}
		// A box is shown exactly when it has a label.
		showFormula1 = (formula1Label.Length > 0);
		showFormula2 = (formula2Label.Length > 0);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.labelType = new System.Windows.Forms.Label();
		this.labelOperator = new System.Windows.Forms.Label();
		this.labelFormula1 = new System.Windows.Forms.Label();
		this.labelFormula2 = new System.Windows.Forms.Label();
		this.textBoxFormula1 = new System.Windows.Forms.TextBox();
		this.textBoxFormula2 = new System.Windows.Forms.TextBox();
		this.comboBoxType = new System.Windows.Forms.ComboBox();
		this.comboBoxOperator = new System.Windows.Forms.ComboBox();
		this.tableLayoutPanelMain.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 2;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.labelType, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelOperator, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.labelFormula1, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.labelFormula2, 0, 9);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxFormula1, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxFormula2, 0, 10);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxType, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxOperator, 0, 4);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(320, 220);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
		this.tableLayoutPanelMain.RowCount = 11;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.labelType.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelType.AutoSize = true;
		this.labelType.Location = new System.Drawing.Point(11, 8);
		this.labelType.Name = "labelType";
		this.labelType.Size = new System.Drawing.Size(34, 13);
		this.labelType.TabIndex = 0;
		this.labelType.Text = "&Type:";
		this.labelOperator.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.labelOperator.AutoSize = true;
		this.labelOperator.Location = new System.Drawing.Point(11, 53);
		this.labelOperator.Name = "labelOperator";
		this.labelOperator.Size = new System.Drawing.Size(51, 13);
		this.labelOperator.TabIndex = 2;
		this.labelOperator.Text = "&Operator:";
		this.labelFormula1.AutoSize = true;
		this.tableLayoutPanelMain.SetColumnSpan(this.labelFormula1, 2);
		this.labelFormula1.Location = new System.Drawing.Point(11, 103);
		this.labelFormula1.Name = "labelFormula1";
		this.labelFormula1.Size = new System.Drawing.Size(70, 13);
		this.labelFormula1.TabIndex = 4;
		this.labelFormula1.Text = "Formula One:";
		this.labelFormula2.AutoSize = true;
		this.tableLayoutPanelMain.SetColumnSpan(this.labelFormula2, 2);
		this.labelFormula2.Location = new System.Drawing.Point(11, 147);
		this.labelFormula2.Name = "labelFormula2";
		this.labelFormula2.Size = new System.Drawing.Size(71, 13);
		this.labelFormula2.TabIndex = 6;
		this.labelFormula2.Text = "Formula Two:";
		this.tableLayoutPanelMain.SetColumnSpan(this.textBoxFormula1, 2);
		this.textBoxFormula1.Dock = System.Windows.Forms.DockStyle.Fill;
		this.textBoxFormula1.Location = new System.Drawing.Point(11, 119);
		this.textBoxFormula1.Name = "textBoxFormula1";
		this.textBoxFormula1.Size = new System.Drawing.Size(458, 20);
		this.textBoxFormula1.TabIndex = 5;
		this.tableLayoutPanelMain.SetColumnSpan(this.textBoxFormula2, 2);
		this.textBoxFormula2.Dock = System.Windows.Forms.DockStyle.Fill;
		this.textBoxFormula2.Location = new System.Drawing.Point(11, 163);
		this.textBoxFormula2.Name = "textBoxFormula2";
		this.textBoxFormula2.Size = new System.Drawing.Size(458, 20);
		this.textBoxFormula2.TabIndex = 7;
		this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxType.FormattingEnabled = true;
		this.comboBoxType.Location = new System.Drawing.Point(11, 24);
		this.comboBoxType.Name = "comboBoxType";
		this.comboBoxType.Size = new System.Drawing.Size(160, 21);
		this.comboBoxType.TabIndex = 1;
		this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxOperator_SelectedIndexChanged);
		this.comboBoxOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.comboBoxOperator.FormattingEnabled = true;
		this.comboBoxOperator.Location = new System.Drawing.Point(11, 69);
		this.comboBoxOperator.Name = "comboBoxOperator";
		this.comboBoxOperator.Size = new System.Drawing.Size(160, 21);
		this.comboBoxOperator.TabIndex = 3;
		this.comboBoxOperator.SelectedIndexChanged += new System.EventHandler(this.comboBoxOperator_SelectedIndexChanged);
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelConditionalFormat";
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		base.ResumeLayout(false);
	}
}
