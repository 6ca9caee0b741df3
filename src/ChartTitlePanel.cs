/*
 * Edits the title of the active chart, which it reads from GetActiveValidator: its text and
 * whether it is included in automatic layout. Apply fills the text box and checkbox from the
 * title, or clears them when there is none. The Apply button and the checkbox go through
 * HandleAction to OnAction, which gets commands from virtual factory methods and runs them with
 * ExecuteCommand. A subclass can override the read and factory members to point the panel at
 * another title. It can also use SetCaptions to relabel the checkbox and rename the panel.
 */
using SpreadsheetGear.Charts;
using System;
using System.Windows.Forms;
using System.Drawing;

internal class ChartTitlePanel : OptionsPanelBase
{
	private System.ComponentModel.IContainer components;

	private TableLayoutPanel tableLayoutPanelMain;

	private Label labelText;

	private TextBox textBoxText;

	private TableLayoutPanel tableLayoutPanelButtons;

	private Button buttonApply;

	private CheckBox checkBoxIncludeInLayout;

	public ChartTitlePanel() : 
		this(null)
	{
	}

	internal ChartTitlePanel(WorkbookSetContext context) : 
		base(context)
	{
		InitializeComponent();
	}

	internal override void UpdateEnabled()
	{
		// Enabled state comes only from the validator's CanEditChartSheet, and base.UpdateEnabled
		// is not called.
		this.Enabled = this.IsHosted();
		if (this.Enabled)
		{
			// The checkbox needs an existing title. The text box and Apply button stay enabled
			// without one.
			this.checkBoxIncludeInLayout.Enabled = this.HasEditableTitle();
		}
	}

	internal override void Apply()
	{
		string text = "";
		bool includeInLayout = false;
		// With no active chart, or a chart without a title, the panel shows empty text and an
		// unchecked box.
		if (this.HasEditableTitle())
		{
			text = this.GetTitleText();
			includeInLayout = this.GetTitleIncludeInLayout();
		}
		this.textBoxText.Text = text;
		this.checkBoxIncludeInLayout.Checked = includeInLayout;
	}

	internal override void OnAction(object sender)
	{
		if (sender == this.buttonApply)
		{
			// The text is sent exactly as typed, including an empty string or line breaks from the
			// multiline box. It is committed only when Apply is clicked, not on each keystroke.
			string text = this.textBoxText.Text;
			SpreadsheetGear.Commands.Command command = this.CreateTextCommand(text);
			this.ExecuteCommand(command);
		}
		else
		{
			if (sender == this.checkBoxIncludeInLayout)
			{
				bool includeInLayout = this.checkBoxIncludeInLayout.Checked;
				SpreadsheetGear.Commands.Command command = this.CreateLayoutCommand(includeInLayout);
				// The result is ignored, so a command that is not executed leaves the checkbox as
				// the user set it.
				this.ExecuteCommand(command);
			}
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetTitle()
	{
		return "Select or enter chart title options";
	}

	[System.Runtime.CompilerServices.SpecialName]
	private IChart GetChart()
	{
		return this.GetActiveValidator().ActiveChart;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private IChartTitle GetChartTitle()
	{
		return this.GetChart().ChartTitle;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ChartAdapter.ChartTitleAdapter GetChartTitleAdapter()
	{
		// The cast requires the chart's title object to be a ChartAdapter.ChartTitleAdapter.
		return (ChartAdapter.ChartTitleAdapter)this.GetChartTitle();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool IsHosted()
	{
		return this.GetActiveValidator().CanEditChartSheet;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool HasHost()
	{
		return this.GetActiveValidator().HasActiveChart;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal virtual bool HasEditableTitle()
	{
		// HasHost is checked first so that GetChart is only called when an active chart exists.
		return this.HasHost() && this.GetChart().HasTitle;
	}

	// What the panel reads and the commands it makes; PanelChartAxisTitle points them at an
	// axis title.
	internal virtual string GetTitleText()
	{
		return this.GetChartTitleAdapter().GetResolvedText();
	}

	internal virtual bool GetTitleIncludeInLayout()
	{
		return this.GetChartTitle().IncludeInLayout;
	}

	internal virtual SpreadsheetGear.Commands.Command CreateTextCommand(string text)
	{
		return new ChartCommand.ChartTitleCommand(this.GetChart(), text);
	}

	internal virtual SpreadsheetGear.Commands.Command CreateLayoutCommand(bool includeInLayout)
	{
		return new ChartCommand.ChartTitleLayoutCommand(this.GetChart(), includeInLayout);
	}

	internal void SetCaptions(string includeInLayoutText, string name)
	{
		this.checkBoxIncludeInLayout.Text = includeInLayoutText;
		// This replaces the Name "PanelChartTitle" and the checkbox caption set in
		// InitializeComponent, so it must be called after construction.
		base.Name = name;
	}

	private void buttonApply_Click(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	private void checkBoxIncludeInLayout_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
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
		this.checkBoxIncludeInLayout = new CheckBox();
		this.tableLayoutPanelButtons = new TableLayoutPanel();
		this.buttonApply = new Button();
		this.labelText = new Label();
		this.textBoxText = new TextBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelButtons.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxIncludeInLayout, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 2);
		this.tableLayoutPanelMain.Controls.Add(this.labelText, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxText, 0, 1);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8);
		this.tableLayoutPanelMain.RowCount = 5;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5f));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.checkBoxIncludeInLayout.AutoSize = true;
		this.checkBoxIncludeInLayout.Location = new Point(11, 164);
		this.checkBoxIncludeInLayout.Name = "checkBoxIncludeInLayout";
		this.checkBoxIncludeInLayout.Size = new Size(243, 17);
		this.checkBoxIncludeInLayout.TabIndex = 3;
		this.checkBoxIncludeInLayout.Text = "&Include the chart title in automatic chart layout";
		this.checkBoxIncludeInLayout.UseVisualStyleBackColor = true;
		this.checkBoxIncludeInLayout.CheckedChanged += new EventHandler(this.checkBoxIncludeInLayout_CheckedChanged);
		this.tableLayoutPanelButtons.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
		this.tableLayoutPanelButtons.AutoSize = true;
		this.tableLayoutPanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelButtons.ColumnCount = 1;
		this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
		this.tableLayoutPanelButtons.Controls.Add(this.buttonApply, 0, 0);
		this.tableLayoutPanelButtons.Location = new Point(391, 124);
		this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
		this.tableLayoutPanelButtons.RowCount = 1;
		this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelButtons.Size = new Size(78, 29);
		this.tableLayoutPanelButtons.TabIndex = 2;
		this.buttonApply.AutoSize = true;
		this.buttonApply.Location = new Point(3, 3);
		this.buttonApply.Margin = new Padding(3, 3, 0, 3);
		this.buttonApply.MinimumSize = new Size(75, 0);
		this.buttonApply.Name = "buttonApply";
		this.buttonApply.Size = new Size(75, 23);
		this.buttonApply.TabIndex = 0;
		this.buttonApply.Text = "&Apply";
		this.buttonApply.UseVisualStyleBackColor = true;
		this.buttonApply.Click += new EventHandler(this.buttonApply_Click);
		this.labelText.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
		this.labelText.AutoSize = true;
		this.labelText.Location = new Point(11, 8);
		this.labelText.Name = "labelText";
		this.labelText.Size = new Size(458, 13);
		this.labelText.TabIndex = 0;
		this.labelText.Text = "&Text:";
		this.textBoxText.AcceptsReturn = true;
		this.textBoxText.Dock = DockStyle.Fill;
		this.textBoxText.Location = new Point(11, 24);
		this.textBoxText.Multiline = true;
		this.textBoxText.Name = "textBoxText";
		this.textBoxText.Size = new Size(458, 94);
		this.textBoxText.TabIndex = 1;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = "PanelChartTitle";
		base.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelButtons.ResumeLayout(false);
		this.tableLayoutPanelButtons.PerformLayout();
		base.ResumeLayout(false);
	}
}
