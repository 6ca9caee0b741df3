/*
 * Shows whether one chart sheet is hidden and what color its tab is, and turns edits to either
 * control into sheet commands. SetSheet must be called first, because Apply, OnAction,
 * UpdateEnabled and GetWorkbook all read the stored sheet. Apply copies the sheet's state into the
 * checkbox and color picker. Both controls' events go through HandleAction to OnAction, which
 * builds a visibility or tab-color command and runs it with ExecuteCommand.
 */
using SpreadsheetGear;
using System;
using System.Windows.Forms;
using System.Drawing;

internal class ChartSheetOptionsPanel : OptionsPanelBase
{
	private ISheet sheet;

	private System.ComponentModel.IContainer components;

	private TableLayoutPanel tableLayoutPanelMain;

	private CheckBox checkBoxHidden;

	private Label labelNotes;

	private LineLabel lineLabelProtection;

	private TableLayoutPanel tableLayoutPanelProtection;

	private LineLabel lineLabelSeparator1;

	private LineLabel lineLabelTabOptions;

	private TableLayoutPanel tableLayoutPanelTabColor;

	private Label labelTabColor;

	private ColorDropDownControl colorPickerDropDownTabs;

	public ChartSheetOptionsPanel() : 
		this(null)
	{
	}

	internal ChartSheetOptionsPanel(WorkbookSetContext context) : 
		base(context)
	{
		InitializeComponent();
	}

	internal override void UpdateEnabled()
	{
		base.UpdateEnabled();
		if (this.Enabled)
		{
			// The hide checkbox is only enabled while the workbook's structure is unprotected, and
			// this check runs only when the base call left the panel enabled.
			this.checkBoxHidden.Enabled = !(this.GetWorkbook().ProtectStructure);
		}
	}

	internal void SetSheet(ISheet sheet)
	{
		this.sheet = sheet;
		base.RunGuarded();
	}

	internal override void Apply()
	{
		// Only SheetVisibility.Hidden shows as checked, so any other visibility value shows
		// unchecked.
		this.checkBoxHidden.Checked = (this.sheet.Visible == SheetVisibility.Hidden);
		this.colorPickerDropDownTabs.SetSelection((Workbook2)this.GetWorkbook(), false);
		this.colorPickerDropDownTabs.SetUseTint(false);
		// The cast requires the sheet's Tab to implement ITabStyle, or it throws.
		this.colorPickerDropDownTabs.SetStyle(((ITabStyle)this.sheet.Tab).GetColor());
	}

	internal override void OnAction(object sender)
	{
		if (sender == this.checkBoxHidden)
		{
			SheetVisibility visibility = this.checkBoxHidden.Checked ? SheetVisibility.Hidden : SheetVisibility.Visible;
			SheetCommand.SetSheetVisibilityCommand command = new SheetCommand.SetSheetVisibilityCommand(this.sheet, visibility);
			if (!(this.ExecuteCommand(command)))
			{
				// When the command is not executed, the checkbox is set back from the sheet so it
				// matches the real visibility.
				this.checkBoxHidden.Checked = (this.sheet.Visible == SheetVisibility.Hidden);
			}
		}
		else
		{
			// The picker must have a selected item, so a change that leaves nothing selected
			// issues no tab-color command.
			if (sender == this.colorPickerDropDownTabs && this.colorPickerDropDownTabs.HasSelectedItem())
			{
				SheetCommand.SetTabColorCommand command = new SheetCommand.SetTabColorCommand(this.sheet, this.colorPickerDropDownTabs.GetStyle());
				this.ExecuteCommand(command);
			}
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetTitle()
	{
		return "Select chart sheet options";
	}

	private void checkBoxHidden_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	private void colorPickerDropDownTabs_SelectionChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	[System.Runtime.CompilerServices.SpecialName]
	private IWorkbook GetWorkbook()
	{
		return this.sheet.Workbook;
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
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.labelNotes = new Label();
		this.lineLabelProtection = new LineLabel();
		this.tableLayoutPanelProtection = new TableLayoutPanel();
		this.checkBoxHidden = new CheckBox();
		this.lineLabelSeparator1 = new LineLabel();
		this.lineLabelTabOptions = new LineLabel();
		this.tableLayoutPanelTabColor = new TableLayoutPanel();
		this.labelTabColor = new Label();
		this.colorPickerDropDownTabs = new ColorDropDownControl();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelProtection.SuspendLayout();
		this.tableLayoutPanelTabColor.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelProtection, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelProtection, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelSeparator1, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelTabOptions, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTabColor, 0, 4);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 35f));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.labelNotes.AutoSize = true;
		this.labelNotes.Location = new Point(11, 178);
		this.labelNotes.Margin = new Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.Size = new Size(278, 39);
		this.labelNotes.TabIndex = 5;
		this.labelNotes.Text = "Rendering of chart sheets is not currently supported in\r\nthe WorkbookView control.  These sheets are maintained\r\nin memory and in the file format.";
		this.lineLabelProtection.Dock = DockStyle.Top;
		this.lineLabelProtection.Location = new Point(11, 8);
		this.lineLabelProtection.Name = "lineLabelProtection";
		this.lineLabelProtection.Size = new Size(458, 15);
		this.lineLabelProtection.TabIndex = 0;
		this.lineLabelProtection.TabStop = false;
		this.lineLabelProtection.Text = "Protection";
		this.tableLayoutPanelProtection.AutoSize = true;
		this.tableLayoutPanelProtection.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelProtection.ColumnCount = 1;
		this.tableLayoutPanelProtection.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelProtection.Controls.Add(this.checkBoxHidden, 0, 0);
		this.tableLayoutPanelProtection.Location = new Point(11, 29);
		this.tableLayoutPanelProtection.Name = "tableLayoutPanelProtection";
		this.tableLayoutPanelProtection.RowCount = 1;
		this.tableLayoutPanelProtection.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelProtection.Size = new Size(110, 23);
		this.tableLayoutPanelProtection.TabIndex = 1;
		this.checkBoxHidden.AutoSize = true;
		this.checkBoxHidden.Location = new Point(3, 3);
		this.checkBoxHidden.Name = "checkBoxHidden";
		this.checkBoxHidden.Size = new Size(104, 17);
		this.checkBoxHidden.TabIndex = 0;
		this.checkBoxHidden.Text = "H&ide chart sheet";
		this.checkBoxHidden.UseVisualStyleBackColor = true;
		this.checkBoxHidden.CheckedChanged += new EventHandler(this.checkBoxHidden_CheckedChanged);
		this.lineLabelSeparator1.Dock = DockStyle.Top;
		this.lineLabelSeparator1.Location = new Point(11, 157);
		this.lineLabelSeparator1.Name = "lineLabelSeparator1";
		this.lineLabelSeparator1.Size = new Size(458, 15);
		this.lineLabelSeparator1.TabIndex = 4;
		this.lineLabelSeparator1.TabStop = false;
		this.lineLabelTabOptions.Dock = DockStyle.Top;
		this.lineLabelTabOptions.Location = new Point(11, 68);
		this.lineLabelTabOptions.Name = "lineLabelTabOptions";
		this.lineLabelTabOptions.Size = new Size(458, 15);
		this.lineLabelTabOptions.TabIndex = 2;
		this.lineLabelTabOptions.TabStop = false;
		this.lineLabelTabOptions.Text = "Tab options";
		this.tableLayoutPanelTabColor.AutoSize = true;
		this.tableLayoutPanelTabColor.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelTabColor.ColumnCount = 2;
		this.tableLayoutPanelTabColor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelTabColor.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelTabColor.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
		this.tableLayoutPanelTabColor.Controls.Add(this.labelTabColor, 0, 0);
		this.tableLayoutPanelTabColor.Controls.Add(this.colorPickerDropDownTabs, 1, 0);
		this.tableLayoutPanelTabColor.Location = new Point(11, 89);
		this.tableLayoutPanelTabColor.Name = "tableLayoutPanelTabColor";
		this.tableLayoutPanelTabColor.RowCount = 1;
		this.tableLayoutPanelTabColor.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelTabColor.Size = new Size(222, 27);
		this.tableLayoutPanelTabColor.TabIndex = 3;
		this.labelTabColor.Anchor = AnchorStyles.Left;
		this.labelTabColor.AutoSize = true;
		this.labelTabColor.Location = new Point(3, 7);
		this.labelTabColor.Name = "labelTabColor";
		this.labelTabColor.Size = new Size(55, 13);
		this.labelTabColor.TabIndex = 0;
		this.labelTabColor.Text = "T&ab color:";
		this.colorPickerDropDownTabs.Location = new Point(64, 3);
		this.colorPickerDropDownTabs.Name = "colorPickerDropDownTabs";
		this.colorPickerDropDownTabs.Size = new Size(155, 21);
		this.colorPickerDropDownTabs.TabIndex = 2;
		this.colorPickerDropDownTabs.Text = "themeColorPickerDropDown1";
		this.colorPickerDropDownTabs.AddSelectionChanged(new EventHandler(this.colorPickerDropDownTabs_SelectionChanged));
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartSheet";
		base.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelProtection.ResumeLayout(false);
		this.tableLayoutPanelProtection.PerformLayout();
		this.tableLayoutPanelTabColor.ResumeLayout(false);
		this.tableLayoutPanelTabColor.PerformLayout();
		base.ResumeLayout(false);
	}
}
