/*
 * Edits one page setup option, black-and-white printing, for the printable object last passed to
 * SetPrintable, and offers print and print preview buttons for it. Apply copies the setting from
 * the page setup into the check box. OnAction copies the check box back when the box is the
 * source. The stored printable is the only shared state: while it is null the panel is disabled,
 * the box shows unchecked and nothing is written.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear;

internal class PageSetupChartPanel : OptionsPanelBase
{
    #region Private Fields

    private IPrintable printable;

    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelPrintOptions;
    private TableLayoutPanel tableLayoutPanelPrintOptions;
    private TableLayoutPanel tableLayoutPanelPrint;
    private Button buttonPrint;
    private Button buttonPrintPreview;
    private CheckBox checkBoxBlackWhite;
    #endregion Private Fields

    #region Constructors

    public PageSetupChartPanel() : this(null)
    {
    }

    internal PageSetupChartPanel(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
    }

    #endregion Constructors

    #region Internal Methods
    internal override void UpdateEnabled()
    {
        base.UpdateEnabled();
        // Anding keeps the base decision but forces the panel disabled whenever no printable is
        // set, so the base can never enable it on its own.
        this.Enabled &= HasPrintable();
    }

    internal void SetPrintable(SpreadsheetGear.IPrintable printable)
    {
        this.printable = printable;
        base.RunGuarded();
    }

    internal override void Apply()
    {
        bool value;
        // With no printable the box shows unchecked instead of reading a page setup.
        if (HasPrintable())
            value = GetPageSetup().BlackAndWhite;
        else
            value = false;
        this.checkBoxBlackWhite.Checked = value;
    }

    internal override void OnAction(object source)
    {
        // Any other source is ignored, and nothing is written while no printable is set.
        if (this.HasPrintable() && (source == this.checkBoxBlackWhite))
            this.GetPageSetup().BlackAndWhite = this.checkBoxBlackWhite.Checked;
    }

    internal override string GetTitle()
    {
        return "Select or enter page setup options";
    }

    #endregion Internal Methods

    #region Private Methods
    private bool HasPrintable()
    {
        return (printable != null);
    }

    private IPageSetup GetPageSetup()
    {
        return ControlHelper.GetPageSetup(printable);
    }

    private void buttonPrint_Click(object sender, EventArgs e)
    {
        PrintItem(printable, false, true);
    }

    private void buttonPrintPreview_Click(object sender, EventArgs e)
    {
        PrintItem(printable, true, false);
    }

    private void checkBoxBlackWhite_CheckedChanged(object sender, EventArgs e)
    {
        HandleAction(sender);
    }

    #endregion Private Methods
    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    #endregion Dispose

    #region Component Designer generated code

    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.lineLabelPrintOptions = new LineLabel();
        this.tableLayoutPanelPrintOptions = new TableLayoutPanel();
        this.tableLayoutPanelPrint = new TableLayoutPanel();
        this.buttonPrint = new Button();
        this.buttonPrintPreview = new Button();
        this.checkBoxBlackWhite = new CheckBox();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelPrintOptions.SuspendLayout();
        this.tableLayoutPanelPrint.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelPrintOptions, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrint, 2, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrintOptions, 0, 1);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new Size(372, 220);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.Size = new Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // lineLabelPrintOptions
        // 
        this.lineLabelPrintOptions.Dock = DockStyle.Top;
        this.lineLabelPrintOptions.Location = new Point(11, 8);
        this.lineLabelPrintOptions.Name = "lineLabelPrintOptions";
        this.lineLabelPrintOptions.Size = new Size(362, 15);
        this.lineLabelPrintOptions.TabIndex = 2;
        this.lineLabelPrintOptions.TabStop = false;
        this.lineLabelPrintOptions.Text = "Print options";
        // 
        // tableLayoutPanelPrintOptions
        // 
        this.tableLayoutPanelPrintOptions.AutoSize = true;
        this.tableLayoutPanelPrintOptions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrintOptions.ColumnCount = 1;
        this.tableLayoutPanelPrintOptions.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelPrintOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        this.tableLayoutPanelPrintOptions.Controls.Add(this.checkBoxBlackWhite, 0, 0);
        this.tableLayoutPanelPrintOptions.Location = new Point(11, 29);
        this.tableLayoutPanelPrintOptions.Name = "tableLayoutPanelPrintOptions";
        this.tableLayoutPanelPrintOptions.RowCount = 1;
        this.tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelPrintOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        this.tableLayoutPanelPrintOptions.Size = new Size(108, 23);
        this.tableLayoutPanelPrintOptions.TabIndex = 3;
        // 
        // tableLayoutPanelPrint
        // 
        this.tableLayoutPanelPrint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.tableLayoutPanelPrint.AutoSize = true;
        this.tableLayoutPanelPrint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrint.ColumnCount = 1;
        this.tableLayoutPanelPrint.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrint, 0, 0);
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrintPreview, 0, 2);
        this.tableLayoutPanelPrint.Location = new Point(384, 8);
        this.tableLayoutPanelPrint.Name = "tableLayoutPanelPrint";
        this.tableLayoutPanelPrint.RowCount = 3;
        this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelPrint, 2);
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelPrint.Size = new Size(85, 63);
        this.tableLayoutPanelPrint.TabIndex = 7;
        // 
        // buttonPrint
        // 
        this.buttonPrint.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.buttonPrint.AutoSize = true;
        this.buttonPrint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.buttonPrint.Location = new Point(3, 3);
        this.buttonPrint.Name = "buttonPrint";
        this.buttonPrint.Size = new Size(79, 23);
        this.buttonPrint.TabIndex = 0;
        this.buttonPrint.Text = "&Print...";
        this.buttonPrint.UseVisualStyleBackColor = true;
        this.buttonPrint.Click += new EventHandler(this.buttonPrint_Click);
        // 
        // buttonPrintPreview
        // 
        this.buttonPrintPreview.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.buttonPrintPreview.AutoSize = true;
        this.buttonPrintPreview.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.buttonPrintPreview.Location = new Point(3, 37);
        this.buttonPrintPreview.Name = "buttonPrintPreview";
        this.buttonPrintPreview.Size = new Size(79, 23);
        this.buttonPrintPreview.TabIndex = 1;
        this.buttonPrintPreview.Text = "Print Previe&w";
        this.buttonPrintPreview.UseVisualStyleBackColor = true;
        this.buttonPrintPreview.Click += new EventHandler(this.buttonPrintPreview_Click);
        // 
        // checkBoxBlackWhite
        // 
        this.checkBoxBlackWhite.AutoSize = true;
        this.checkBoxBlackWhite.Location = new Point(3, 3);
        this.checkBoxBlackWhite.Name = "checkBoxBlackWhite";
        this.checkBoxBlackWhite.Size = new Size(102, 17);
        this.checkBoxBlackWhite.TabIndex = 1;
        this.checkBoxBlackWhite.Text = "&Black and white";
        this.checkBoxBlackWhite.UseVisualStyleBackColor = true;
        this.checkBoxBlackWhite.CheckedChanged += new EventHandler(this.checkBoxBlackWhite_CheckedChanged);
        // 
        // PageSetupChartPanel
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelPageSetupChart";
        this.Size = new Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelPrintOptions.ResumeLayout(false);
        this.tableLayoutPanelPrintOptions.PerformLayout();
        this.tableLayoutPanelPrint.ResumeLayout(false);
        this.tableLayoutPanelPrint.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion Component Designer generated code
}
