/*
 * Lets the user pick or type a number format. The category list, format list, format text box and
 * "linked to source" check box are all handed to one NumberFormatBinder, and SetFormatSource then
 * points that binder at a source.
 */
using SpreadsheetGear;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

internal class NumberFormatPanel : OptionsPanelBase
{
    private ValidatedControlBinder.NumberFormatBinder numberFormatBinder;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private Label labelCategory;
    private ListBox listBoxCategory;
    private Label labelFormat;
    private ListBox listBoxFormat;
    private TextBox textBoxFormat;
    private TableLayoutPanel tableLayoutPanelLeft;
    private CheckBox checkBoxLinked;

    public NumberFormatPanel() : this(null)
    {
    }

    internal NumberFormatPanel(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
        // Created after InitializeComponent because the binder is given the list boxes, text box
        // and check box, so they must already exist.
        this.numberFormatBinder = new ValidatedControlBinder.NumberFormatBinder(base.GetContext(), this, base.GetErrorProvider(), this.listBoxCategory, this.listBoxFormat, this.textBoxFormat, this.checkBoxLinked);
    }

    internal void SetFormatSource(NumberFormatting.NumberFormatSource source)
    {
        // The linked check box is shown only for a chart source, and its visibility is set before
        // the binder receives the source.
        this.checkBoxLinked.Visible = source.IsChartSource();
        this.numberFormatBinder.SetSource(source);
    }

    internal override string GetTitle()
    {
        return "Select or enter a number format";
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
        this.labelCategory = new Label();
        this.labelFormat = new Label();
        this.listBoxFormat = new ListBox();
        this.textBoxFormat = new TextBox();
        this.tableLayoutPanelLeft = new TableLayoutPanel();
        this.listBoxCategory = new ListBox();
        this.checkBoxLinked = new CheckBox();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelLeft.SuspendLayout();
        base.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5f));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Controls.Add(this.labelCategory, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.labelFormat, 2, 0);
        this.tableLayoutPanelMain.Controls.Add(this.listBoxFormat, 2, 1);
        this.tableLayoutPanelMain.Controls.Add(this.textBoxFormat, 2, 2);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelLeft, 0, 1);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(320, 220);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8);
        this.tableLayoutPanelMain.RowCount = 3;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.labelCategory.AutoSize = true;
        this.labelCategory.Location = new System.Drawing.Point(11, 8);
        this.labelCategory.Name = "labelCategory";
        this.labelCategory.Size = new System.Drawing.Size(0x34, 13);
        this.labelCategory.TabIndex = 0;
        this.labelCategory.Text = "C&ategory:";
        this.labelFormat.AutoSize = true;
        this.labelFormat.Location = new System.Drawing.Point(130, 8);
        this.labelFormat.Name = "labelFormat";
        this.labelFormat.Size = new System.Drawing.Size(0x2a, 13);
        this.labelFormat.TabIndex = 2;
        this.labelFormat.Text = "&Format:";
        this.listBoxFormat.Dock = DockStyle.Fill;
        this.listBoxFormat.FormattingEnabled = true;
        this.listBoxFormat.IntegralHeight = false;
        this.listBoxFormat.Location = new System.Drawing.Point(130, 0x18);
        this.listBoxFormat.Name = "listBoxFormat";
        this.listBoxFormat.ScrollAlwaysVisible = true;
        this.listBoxFormat.Size = new System.Drawing.Size(0x153, 0x1a3);
        this.listBoxFormat.TabIndex = 3;
        this.textBoxFormat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.textBoxFormat.Location = new System.Drawing.Point(130, 0x1c1);
        this.textBoxFormat.Name = "textBoxFormat";
        this.textBoxFormat.Size = new System.Drawing.Size(0x153, 20);
        this.textBoxFormat.TabIndex = 4;
        this.tableLayoutPanelLeft.AutoSize = true;
        this.tableLayoutPanelLeft.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelLeft.ColumnCount = 1;
        this.tableLayoutPanelLeft.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelLeft.Controls.Add(this.listBoxCategory, 0, 0);
        this.tableLayoutPanelLeft.Controls.Add(this.checkBoxLinked, 0, 2);
        this.tableLayoutPanelLeft.Location = new System.Drawing.Point(8, 0x15);
        this.tableLayoutPanelLeft.Margin = new Padding(0);
        this.tableLayoutPanelLeft.Name = "tableLayoutPanelLeft";
        this.tableLayoutPanelLeft.RowCount = 3;
        this.tableLayoutPanelLeft.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelLeft.RowStyles.Add(new RowStyle(SizeType.Absolute, 8f));
        this.tableLayoutPanelLeft.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelLeft.Size = new System.Drawing.Size(0x72, 0xab);
        this.tableLayoutPanelLeft.TabIndex = 5;
        this.listBoxCategory.FormattingEnabled = true;
        this.listBoxCategory.Location = new System.Drawing.Point(3, 3);
        this.listBoxCategory.Name = "listBoxCategory";
        this.listBoxCategory.Size = new System.Drawing.Size(0x6c, 0x86);
        this.listBoxCategory.TabIndex = 1;
        this.checkBoxLinked.AutoSize = true;
        this.checkBoxLinked.Location = new System.Drawing.Point(3, 0x97);
        this.checkBoxLinked.Name = "checkBoxLinked";
        this.checkBoxLinked.Size = new System.Drawing.Size(0x69, 0x11);
        this.checkBoxLinked.TabIndex = 2;
        this.checkBoxLinked.Text = "&Linked to source";
        this.checkBoxLinked.UseVisualStyleBackColor = true;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelNumberFormat";
        base.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelLeft.ResumeLayout(false);
        this.tableLayoutPanelLeft.PerformLayout();
        base.ResumeLayout(false);
    }
}
