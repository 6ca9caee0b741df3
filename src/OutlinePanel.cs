/*
 * Edits where a worksheet's outline puts its summary rows and columns, using two check boxes.
 * SetWorksheet stores the worksheet and calls RunGuarded. Apply reads the outline into the boxes.
 * Both boxes raise CheckedChanged through one handler to HandleAction, and OnAction writes the
 * change back to the outline.
 */
using SpreadsheetGear;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

internal class OutlinePanel : OptionsPanelBase
{
    private IWorksheet worksheet;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelOutline;
    private CheckBox checkBoxSummaryColumn;
    private CheckBox checkBoxSummaryRow;
    private LineLabel lineLabelDirection;

    public OutlinePanel() : this(null)
    {
    }

    internal OutlinePanel(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
    }

    internal override void UpdateEnabled()
    {
        base.UpdateEnabled();
        // When the worksheet contents are protected, both boxes are disabled even though the panel
        // itself is enabled.
        if (base.Enabled)
        {
            this.checkBoxSummaryRow.Enabled = !this.worksheet.ProtectContents;
            this.checkBoxSummaryColumn.Enabled = !this.worksheet.ProtectContents;
        }
    }

    internal void SetWorksheet(IWorksheet value)
    {
        this.worksheet = value;
        base.RunGuarded();
    }

    internal override void Apply()
    {
        // Checked means Below for rows and Right for columns, and any other value clears the box.
        // Setting Checked raises CheckedChanged whenever the value changes.
        this.checkBoxSummaryRow.Checked = this.GetOutline().SummaryRow == SummaryRow.Below;
        this.checkBoxSummaryColumn.Checked = this.GetOutline().SummaryColumn == SummaryColumn.Right;
    }

    internal override void OnAction(object sender)
    {
        // The shared handler passes its sender through, so the sender decides which outline
        // property is set.
        if (sender == this.checkBoxSummaryRow)
        {
            this.GetOutline().SummaryRow = this.checkBoxSummaryRow.Checked ? SummaryRow.Below : SummaryRow.Above;
        }
        else if (sender == this.checkBoxSummaryColumn)
        {
            this.GetOutline().SummaryColumn = this.checkBoxSummaryColumn.Checked ? SummaryColumn.Right : SummaryColumn.Left;
        }
    }

    internal override string GetTitle()
    {
        return "Select outline options";
    }

    private void checkBoxSummaryRow_CheckedChanged(object sender, EventArgs e)
    {
        base.HandleAction(sender);
    }

    private IOutline GetOutline()
    {
        // The outline is read again on each call, so SetWorksheet must have run first.
        return this.worksheet.Outline;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.tableLayoutPanelOutline = new TableLayoutPanel();
        this.checkBoxSummaryColumn = new CheckBox();
        this.checkBoxSummaryRow = new CheckBox();
        this.lineLabelDirection = new LineLabel();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelOutline.SuspendLayout();
        base.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOutline, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelDirection, 0, 0);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.tableLayoutPanelOutline.AutoSize = true;
        this.tableLayoutPanelOutline.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelOutline.ColumnCount = 1;
        this.tableLayoutPanelOutline.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelOutline.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelOutline.Controls.Add(this.checkBoxSummaryRow, 0, 0);
        this.tableLayoutPanelOutline.Controls.Add(this.checkBoxSummaryColumn, 0, 1);
        this.tableLayoutPanelOutline.Location = new System.Drawing.Point(11, 0x1d);
        this.tableLayoutPanelOutline.Name = "tableLayoutPanelOutline";
        this.tableLayoutPanelOutline.RowCount = 2;
        this.tableLayoutPanelOutline.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelOutline.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelOutline.Size = new System.Drawing.Size(0xfc, 0x2e);
        this.tableLayoutPanelOutline.TabIndex = 8;
        this.checkBoxSummaryColumn.AutoSize = true;
        this.checkBoxSummaryColumn.Location = new System.Drawing.Point(3, 0x1a);
        this.checkBoxSummaryColumn.Name = "checkBoxSummaryColumn";
        this.checkBoxSummaryColumn.Size = new System.Drawing.Size(0xf6, 0x11);
        this.checkBoxSummaryColumn.TabIndex = 1;
        this.checkBoxSummaryColumn.Text = "Summary columns to the &right of detail columns";
        this.checkBoxSummaryColumn.UseVisualStyleBackColor = true;
        this.checkBoxSummaryColumn.CheckedChanged += new EventHandler(this.checkBoxSummaryRow_CheckedChanged);
        this.checkBoxSummaryRow.AutoSize = true;
        this.checkBoxSummaryRow.Location = new System.Drawing.Point(3, 3);
        this.checkBoxSummaryRow.Name = "checkBoxSummaryRow";
        this.checkBoxSummaryRow.Size = new System.Drawing.Size(0xb2, 0x11);
        this.checkBoxSummaryRow.TabIndex = 0;
        this.checkBoxSummaryRow.Text = "Summary rows &below detail rows";
        this.checkBoxSummaryRow.UseVisualStyleBackColor = true;
        this.checkBoxSummaryRow.CheckedChanged += new EventHandler(this.checkBoxSummaryRow_CheckedChanged);
        this.lineLabelDirection.Dock = DockStyle.Top;
        this.lineLabelDirection.Location = new System.Drawing.Point(11, 8);
        this.lineLabelDirection.Name = "lineLabelDirection";
        this.lineLabelDirection.Size = new System.Drawing.Size(458, 15);
        this.lineLabelDirection.TabIndex = 7;
        this.lineLabelDirection.TabStop = false;
        this.lineLabelDirection.Text = "Direction";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelOutline";
        base.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelOutline.ResumeLayout(false);
        this.tableLayoutPanelOutline.PerformLayout();
        base.ResumeLayout(false);
    }
}
