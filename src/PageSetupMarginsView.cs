/*
 * A Windows Forms options panel that shows and edits the six margins and two centering flags of a
 * printable item's page setup. SetPrintable stores the item that every other member reads. Apply
 * copies the item's values into the inputs, or fixed fallback values when no item is set. OnAction
 * writes back only the value whose control raised the event. UpdateEnabled turns the panel off
 * without an item and turns the centering checkboxes off for charts.
 */
using System;
using System.Windows.Forms;

class PageSetupMarginsView : OptionsPanelBase
{
    /// <summary>
    /// Initialize a new instance of this class.
    /// </summary>
    public PageSetupMarginsView()
        : this(null) // retain Visual Studio designer compatibility
    {
    }

    /// <summary>
    /// Initialize a new instance of this class.
    /// </summary>
    internal PageSetupMarginsView(WorkbookSetContext context)
        : base(context)
    {
        // Must run first: the NumericUpDown fields passed to CreateRangeValidator below are null
        // until the designer code creates them.
        this.InitializeComponent();

        // Each margin control is wrapped once here. Apply and OnAction go through these wrappers
        // rather than the NumericUpDown controls.
        this.topMarginInput = this.CreateRangeValidator(this.numericUpDownTopMargin, Tone.Four, 0, 0);
        this.leftMarginInput = this.CreateRangeValidator(this.numericUpDownLeftMargin, Tone.Four, 0, 0);
        this.headerMarginInput = this.CreateRangeValidator(this.numericUpDownHeaderMargin, Tone.Four, 0, 0);
        this.bottomMarginInput = this.CreateRangeValidator(this.numericUpDownBottomMargin, Tone.Four, 0, 0);
        this.rightMarginInput = this.CreateRangeValidator(this.numericUpDownRightMargin, Tone.Four, 0, 0);
        this.footerMarginInput = this.CreateRangeValidator(this.numericUpDownFooterMargin, Tone.Four, 0, 0);
    }

    internal override void UpdateEnabled()
    {
        base.UpdateEnabled();
        // The &= keeps the base class's decision and adds one more condition, so the panel is
        // disabled whenever no item is set, even if the base enables it.
        this.Enabled &= this.HasPrintable();
        // Reads this.Enabled after the line above has combined it. A chart keeps its margins
        // editable, but the centering row is disabled.
        this.tableLayoutPanelCenterOnPage.Enabled = this.Enabled && !(this.printable is SpreadsheetGear.Charts.IChart);
    }

    internal void SetPrintable(SpreadsheetGear.IPrintable value)
    {
        // The field is assigned before RunGuarded, so anything the base runs sees the new item.
        this.printable = value;
        base.RunGuarded();
    }

    internal override void Apply()
    {
        double topMargin, leftMargin, headerMargin, bottomMargin, rightMargin, footerMargin;
        bool centerHorz, centerVert;
        // Each value goes through GetPageSetup separately, so the page setup is looked up eight
        // times.
        if (this.HasPrintable())
        {
            topMargin = this.GetPageSetup().TopMargin;
            leftMargin = this.GetPageSetup().LeftMargin;
            headerMargin = this.GetPageSetup().HeaderMargin;
            bottomMargin = this.GetPageSetup().BottomMargin;
            rightMargin = this.GetPageSetup().RightMargin;
            footerMargin = this.GetPageSetup().FooterMargin;
            centerHorz = this.GetPageSetup().CenterHorizontally;
            centerVert = this.GetPageSetup().CenterVertically;
        }
        else
        {
            // Fallback when no item is set: top equals bottom, left equals right, and header
            // equals footer. Both centering flags start unchecked.
            topMargin = 54.0;
            bottomMargin = 54.0;
            leftMargin = 50.4;
            rightMargin = 50.4;
            headerMargin = 21.6;
            footerMargin = 21.6;
            centerHorz = false;
            centerVert = false;
        }

        // Values are converted with ToDisplayUnits and passed as text from double.ToString(),
        // which formats with the current culture. OnAction later uses FromDisplayUnits for the
        // reverse conversion.
        this.topMarginInput.SetText(ControlHelper.ToDisplayUnits(topMargin).ToString());
        this.leftMarginInput.SetText(ControlHelper.ToDisplayUnits(leftMargin).ToString());
        this.headerMarginInput.SetText(ControlHelper.ToDisplayUnits(headerMargin).ToString());
        this.bottomMarginInput.SetText(ControlHelper.ToDisplayUnits(bottomMargin).ToString());
        this.rightMarginInput.SetText(ControlHelper.ToDisplayUnits(rightMargin).ToString());
        this.footerMarginInput.SetText(ControlHelper.ToDisplayUnits(footerMargin).ToString());
        this.checkBoxCenterHorizontal.Checked = centerHorz;
        this.checkBoxCenterVertical.Checked = centerVert;
    }

    internal override void OnAction(object sender)
    {
        // With no item, every change is ignored, so values typed into a panel without an item are
        // never stored.
        if (this.HasPrintable())
        {
            // The sender is compared by reference with the NumericUpDown controls, not with their
            // NumericInput wrappers. Only the one matching property is written on each event.
            if (sender == this.numericUpDownTopMargin)
                this.GetPageSetup().TopMargin = ControlHelper.FromDisplayUnits(this.topMarginInput.GetParsedValue());
            else if (sender == this.numericUpDownLeftMargin)
                this.GetPageSetup().LeftMargin = ControlHelper.FromDisplayUnits(this.leftMarginInput.GetParsedValue());
            else if (sender == this.numericUpDownHeaderMargin)
                this.GetPageSetup().HeaderMargin = ControlHelper.FromDisplayUnits(this.headerMarginInput.GetParsedValue());
            else if (sender == this.numericUpDownBottomMargin)
                this.GetPageSetup().BottomMargin = ControlHelper.FromDisplayUnits(this.bottomMarginInput.GetParsedValue());
            else if (sender == this.numericUpDownRightMargin)
                this.GetPageSetup().RightMargin = ControlHelper.FromDisplayUnits(this.rightMarginInput.GetParsedValue());
            else if (sender == this.numericUpDownFooterMargin)
                this.GetPageSetup().FooterMargin = ControlHelper.FromDisplayUnits(this.footerMarginInput.GetParsedValue());
            else if (sender == this.checkBoxCenterHorizontal)
                this.GetPageSetup().CenterHorizontally = this.checkBoxCenterHorizontal.Checked;
            else if (sender == this.checkBoxCenterVertical)
                this.GetPageSetup().CenterVertically = this.checkBoxCenterVertical.Checked;
        }
    }

    internal override string GetTitle()
    {
        return "Select or enter page setup options";
    }

    /// <summary>
    /// A null printable is the single "no item" test that Apply, OnAction and UpdateEnabled share.
    /// </summary>
    private bool HasPrintable()
    {
        return this.printable != null;
    }

    private SpreadsheetGear.IPageSetup GetPageSetup()
    {
        // No caching: every call resolves the page setup again from the current printable.
        return ControlHelper.GetPageSetup(this.printable);
    }

    private void checkBoxCenterVertical_CheckedChanged(object sender, EventArgs e)
    {
        // Both checkboxes' CheckedChanged events are wired to this handler in InitializeComponent,
        // so it forwards either box, and OnAction tells them apart by sender.
        this.HandleAction(sender);
    }

    private void buttonPrint_Click(object sender, EventArgs e)
    {
        // The two print buttons differ only in these two flags, which are swapped between them.
        this.PrintItem(this.printable, false, true);
    }

    private void buttonPrintPreview_Click(object sender, EventArgs e)
    {
        this.PrintItem(this.printable, true, false);
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Components are released only on an explicit Dispose call, not from a finalizer, before
        // the base class cleans up.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    //---------------------------
    // Managed code here:
    private SpreadsheetGear.IPrintable printable;
    /// <summary>
    /// Created in the constructor from the matching NumericUpDown controls, in the same order as
    /// the fields.
    /// </summary>
    private NumericInput topMarginInput;
    private NumericInput leftMarginInput;
    private NumericInput headerMarginInput;
    private NumericInput bottomMarginInput;
    private NumericInput rightMarginInput;
    private NumericInput footerMarginInput;
    //---------------------------

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    //---------------------------
    // BEGIN Visual Studio Designer generated code:
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelMargins;
    private LineLabel lineLabelCenterOnPage;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrint;
    private System.Windows.Forms.Button buttonPrint;
    private System.Windows.Forms.Button buttonPrintPreview;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMargins;
    private System.Windows.Forms.Label labelTop;
    private System.Windows.Forms.Label labelLeft;
    private System.Windows.Forms.Label labelHeader;
    private System.Windows.Forms.Label labelBottom;
    private System.Windows.Forms.Label labelRight;
    private System.Windows.Forms.Label labelFooter;
    /// <summary>
    /// The designer sets each of these to two decimal places. Their values are read and written
    /// through the NumericInput fields.
    /// </summary>
    private System.Windows.Forms.NumericUpDown numericUpDownTopMargin;
    private System.Windows.Forms.NumericUpDown numericUpDownLeftMargin;
    private System.Windows.Forms.NumericUpDown numericUpDownHeaderMargin;
    private System.Windows.Forms.NumericUpDown numericUpDownBottomMargin;
    private System.Windows.Forms.NumericUpDown numericUpDownRightMargin;
    private System.Windows.Forms.NumericUpDown numericUpDownFooterMargin;
    /// <summary>
    /// Its Enabled state is set directly in UpdateEnabled, apart from the rest of the panel.
    /// </summary>
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCenterOnPage;
    private System.Windows.Forms.CheckBox checkBoxCenterHorizontal;
    private System.Windows.Forms.CheckBox checkBoxCenterVertical;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
        this.tableLayoutPanelPrint = new System.Windows.Forms.TableLayoutPanel();
        this.buttonPrint = new System.Windows.Forms.Button();
        this.buttonPrintPreview = new System.Windows.Forms.Button();
        this.lineLabelMargins = new LineLabel();
        this.lineLabelCenterOnPage = new LineLabel();
        this.tableLayoutPanelMargins = new System.Windows.Forms.TableLayoutPanel();
        this.labelTop = new System.Windows.Forms.Label();
        this.labelLeft = new System.Windows.Forms.Label();
        this.labelRight = new System.Windows.Forms.Label();
        this.labelFooter = new System.Windows.Forms.Label();
        this.numericUpDownTopMargin = new System.Windows.Forms.NumericUpDown();
        this.numericUpDownLeftMargin = new System.Windows.Forms.NumericUpDown();
        this.numericUpDownRightMargin = new System.Windows.Forms.NumericUpDown();
        this.numericUpDownFooterMargin = new System.Windows.Forms.NumericUpDown();
        this.labelHeader = new System.Windows.Forms.Label();
        this.numericUpDownHeaderMargin = new System.Windows.Forms.NumericUpDown();
        this.labelBottom = new System.Windows.Forms.Label();
        this.numericUpDownBottomMargin = new System.Windows.Forms.NumericUpDown();
        this.tableLayoutPanelCenterOnPage = new System.Windows.Forms.TableLayoutPanel();
        this.checkBoxCenterHorizontal = new System.Windows.Forms.CheckBox();
        this.checkBoxCenterVertical = new System.Windows.Forms.CheckBox();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelPrint.SuspendLayout();
        this.tableLayoutPanelMargins.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTopMargin)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLeftMargin)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRightMargin)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFooterMargin)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeaderMargin)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBottomMargin)).BeginInit();
        this.tableLayoutPanelCenterOnPage.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrint, 2, 0);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelMargins, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelCenterOnPage, 0, 3);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelMargins, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCenterOnPage, 0, 4);
        this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(372, 220);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 5;
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // tableLayoutPanelPrint
        // 
        this.tableLayoutPanelPrint.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
        this.tableLayoutPanelPrint.AutoSize = true;
        this.tableLayoutPanelPrint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrint.ColumnCount = 1;
        this.tableLayoutPanelPrint.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrint, 0, 0);
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrintPreview, 0, 2);
        this.tableLayoutPanelPrint.Location = new System.Drawing.Point(384, 8);
        this.tableLayoutPanelPrint.Name = "tableLayoutPanelPrint";
        this.tableLayoutPanelPrint.RowCount = 3;
        this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelPrint, 5);
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrint.Size = new System.Drawing.Size(85, 63);
        this.tableLayoutPanelPrint.TabIndex = 4;
        // 
        // buttonPrint
        // 
        this.buttonPrint.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
        this.buttonPrint.AutoSize = true;
        this.buttonPrint.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonPrint.Location = new System.Drawing.Point(3, 3);
        this.buttonPrint.Name = "buttonPrint";
        this.buttonPrint.Size = new System.Drawing.Size(79, 23);
        this.buttonPrint.TabIndex = 0;
        this.buttonPrint.Text = "&Print...";
        this.buttonPrint.UseVisualStyleBackColor = true;
        this.buttonPrint.Click += new System.EventHandler(this.buttonPrint_Click);
        // 
        // buttonPrintPreview
        // 
        this.buttonPrintPreview.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
        this.buttonPrintPreview.AutoSize = true;
        this.buttonPrintPreview.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.buttonPrintPreview.Location = new System.Drawing.Point(3, 37);
        this.buttonPrintPreview.Name = "buttonPrintPreview";
        this.buttonPrintPreview.Size = new System.Drawing.Size(79, 23);
        this.buttonPrintPreview.TabIndex = 1;
        this.buttonPrintPreview.Text = "Print Previe&w";
        this.buttonPrintPreview.UseVisualStyleBackColor = true;
        this.buttonPrintPreview.Click += new System.EventHandler(this.buttonPrintPreview_Click);
        // 
        // lineLabelMargins
        // 
        this.lineLabelMargins.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelMargins.Location = new System.Drawing.Point(11, 8);
        this.lineLabelMargins.Name = "lineLabelMargins";
        this.lineLabelMargins.Size = new System.Drawing.Size(362, 15);
        this.lineLabelMargins.TabIndex = 0;
        this.lineLabelMargins.TabStop = false;
        this.lineLabelMargins.Text = "Margins";
        // 
        // lineLabelCenterOnPage
        // 
        this.lineLabelCenterOnPage.Dock = System.Windows.Forms.DockStyle.Top;
        this.lineLabelCenterOnPage.Location = new System.Drawing.Point(11, 123);
        this.lineLabelCenterOnPage.Name = "lineLabelCenterOnPage";
        this.lineLabelCenterOnPage.Size = new System.Drawing.Size(362, 15);
        this.lineLabelCenterOnPage.TabIndex = 2;
        this.lineLabelCenterOnPage.TabStop = false;
        this.lineLabelCenterOnPage.Text = "Center printed pages";
        // 
        // tableLayoutPanelMargins
        // 
        this.tableLayoutPanelMargins.AutoSize = true;
        this.tableLayoutPanelMargins.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelMargins.ColumnCount = 5;
        this.tableLayoutPanelMargins.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMargins.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMargins.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelMargins.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMargins.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelMargins.Controls.Add(this.labelTop, 0, 0);
        this.tableLayoutPanelMargins.Controls.Add(this.labelLeft, 0, 1);
        this.tableLayoutPanelMargins.Controls.Add(this.labelRight, 3, 1);
        this.tableLayoutPanelMargins.Controls.Add(this.labelFooter, 3, 2);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownTopMargin, 1, 0);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownLeftMargin, 1, 1);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownRightMargin, 4, 1);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownFooterMargin, 4, 2);
        this.tableLayoutPanelMargins.Controls.Add(this.labelHeader, 3, 0);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownHeaderMargin, 4, 0);
        this.tableLayoutPanelMargins.Controls.Add(this.labelBottom, 0, 2);
        this.tableLayoutPanelMargins.Controls.Add(this.numericUpDownBottomMargin, 1, 2);
        this.tableLayoutPanelMargins.Location = new System.Drawing.Point(11, 29);
        this.tableLayoutPanelMargins.Name = "tableLayoutPanelMargins";
        this.tableLayoutPanelMargins.RowCount = 3;
        this.tableLayoutPanelMargins.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMargins.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMargins.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelMargins.Size = new System.Drawing.Size(246, 78);
        this.tableLayoutPanelMargins.TabIndex = 1;
        // 
        // labelTop
        // 
        this.labelTop.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelTop.AutoSize = true;
        this.labelTop.Location = new System.Drawing.Point(3, 6);
        this.labelTop.Name = "labelTop";
        this.labelTop.Size = new System.Drawing.Size(26, 13);
        this.labelTop.TabIndex = 0;
        this.labelTop.Text = "&Top";
        // 
        // labelLeft
        // 
        this.labelLeft.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelLeft.AutoSize = true;
        this.labelLeft.Location = new System.Drawing.Point(3, 32);
        this.labelLeft.Name = "labelLeft";
        this.labelLeft.Size = new System.Drawing.Size(25, 13);
        this.labelLeft.TabIndex = 4;
        this.labelLeft.Text = "&Left";
        // 
        // labelRight
        // 
        this.labelRight.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelRight.AutoSize = true;
        this.labelRight.Location = new System.Drawing.Point(135, 32);
        this.labelRight.Name = "labelRight";
        this.labelRight.Size = new System.Drawing.Size(32, 13);
        this.labelRight.TabIndex = 6;
        this.labelRight.Text = "&Right";
        // 
        // labelFooter
        // 
        this.labelFooter.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelFooter.AutoSize = true;
        this.labelFooter.Location = new System.Drawing.Point(135, 58);
        this.labelFooter.Name = "labelFooter";
        this.labelFooter.Size = new System.Drawing.Size(37, 13);
        this.labelFooter.TabIndex = 10;
        this.labelFooter.Text = "&Footer";
        // 
        // numericUpDownTopMargin
        // 
        this.numericUpDownTopMargin.DecimalPlaces = 2;
        this.numericUpDownTopMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownTopMargin.Location = new System.Drawing.Point(49, 3);
        this.numericUpDownTopMargin.Name = "numericUpDownTopMargin";
        this.numericUpDownTopMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownTopMargin.TabIndex = 1;
        // 
        // numericUpDownLeftMargin
        // 
        this.numericUpDownLeftMargin.DecimalPlaces = 2;
        this.numericUpDownLeftMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownLeftMargin.Location = new System.Drawing.Point(49, 29);
        this.numericUpDownLeftMargin.Name = "numericUpDownLeftMargin";
        this.numericUpDownLeftMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownLeftMargin.TabIndex = 5;
        // 
        // numericUpDownRightMargin
        // 
        this.numericUpDownRightMargin.DecimalPlaces = 2;
        this.numericUpDownRightMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownRightMargin.Location = new System.Drawing.Point(183, 29);
        this.numericUpDownRightMargin.Name = "numericUpDownRightMargin";
        this.numericUpDownRightMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownRightMargin.TabIndex = 7;
        // 
        // numericUpDownFooterMargin
        // 
        this.numericUpDownFooterMargin.DecimalPlaces = 2;
        this.numericUpDownFooterMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownFooterMargin.Location = new System.Drawing.Point(183, 55);
        this.numericUpDownFooterMargin.Name = "numericUpDownFooterMargin";
        this.numericUpDownFooterMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownFooterMargin.TabIndex = 11;
        // 
        // labelHeader
        // 
        this.labelHeader.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelHeader.AutoSize = true;
        this.labelHeader.Location = new System.Drawing.Point(135, 6);
        this.labelHeader.Name = "labelHeader";
        this.labelHeader.Size = new System.Drawing.Size(42, 13);
        this.labelHeader.TabIndex = 2;
        this.labelHeader.Text = "He&ader";
        // 
        // numericUpDownHeaderMargin
        // 
        this.numericUpDownHeaderMargin.DecimalPlaces = 2;
        this.numericUpDownHeaderMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownHeaderMargin.Location = new System.Drawing.Point(183, 3);
        this.numericUpDownHeaderMargin.Name = "numericUpDownHeaderMargin";
        this.numericUpDownHeaderMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownHeaderMargin.TabIndex = 3;
        // 
        // labelBottom
        // 
        this.labelBottom.Anchor = (System.Windows.Forms.AnchorStyles.Left);
        this.labelBottom.AutoSize = true;
        this.labelBottom.Location = new System.Drawing.Point(3, 58);
        this.labelBottom.Name = "labelBottom";
        this.labelBottom.Size = new System.Drawing.Size(40, 13);
        this.labelBottom.TabIndex = 8;
        this.labelBottom.Text = "&Bottom";
        // 
        // numericUpDownBottomMargin
        // 
        this.numericUpDownBottomMargin.DecimalPlaces = 2;
        this.numericUpDownBottomMargin.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
        this.numericUpDownBottomMargin.Location = new System.Drawing.Point(49, 55);
        this.numericUpDownBottomMargin.Name = "numericUpDownBottomMargin";
        this.numericUpDownBottomMargin.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownBottomMargin.TabIndex = 9;
        // 
        // tableLayoutPanelCenterOnPage
        // 
        this.tableLayoutPanelCenterOnPage.AutoSize = true;
        this.tableLayoutPanelCenterOnPage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelCenterOnPage.ColumnCount = 3;
        this.tableLayoutPanelCenterOnPage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCenterOnPage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelCenterOnPage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelCenterOnPage.Controls.Add(this.checkBoxCenterHorizontal, 0, 0);
        this.tableLayoutPanelCenterOnPage.Controls.Add(this.checkBoxCenterVertical, 2, 0);
        this.tableLayoutPanelCenterOnPage.Location = new System.Drawing.Point(11, 144);
        this.tableLayoutPanelCenterOnPage.Name = "tableLayoutPanelCenterOnPage";
        this.tableLayoutPanelCenterOnPage.RowCount = 1;
        this.tableLayoutPanelCenterOnPage.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelCenterOnPage.Size = new System.Drawing.Size(180, 23);
        this.tableLayoutPanelCenterOnPage.TabIndex = 3;
        // 
        // checkBoxCenterHorizontal
        // 
        this.checkBoxCenterHorizontal.AutoSize = true;
        this.checkBoxCenterHorizontal.Location = new System.Drawing.Point(3, 3);
        this.checkBoxCenterHorizontal.Name = "checkBoxCenterHorizontal";
        this.checkBoxCenterHorizontal.Size = new System.Drawing.Size(80, 17);
        this.checkBoxCenterHorizontal.TabIndex = 0;
        this.checkBoxCenterHorizontal.Text = "Hori&zontally";
        this.checkBoxCenterHorizontal.UseVisualStyleBackColor = true;
        this.checkBoxCenterHorizontal.CheckedChanged += new System.EventHandler(this.checkBoxCenterVertical_CheckedChanged);
        // 
        // checkBoxCenterVertical
        // 
        this.checkBoxCenterVertical.AutoSize = true;
        this.checkBoxCenterVertical.Location = new System.Drawing.Point(109, 3);
        this.checkBoxCenterVertical.Name = "checkBoxCenterVertical";
        this.checkBoxCenterVertical.Size = new System.Drawing.Size(68, 17);
        this.checkBoxCenterVertical.TabIndex = 1;
        this.checkBoxCenterVertical.Text = "&Vertically";
        this.checkBoxCenterVertical.UseVisualStyleBackColor = true;
        this.checkBoxCenterVertical.CheckedChanged += new System.EventHandler(this.checkBoxCenterVertical_CheckedChanged);
        // 
        // PanelPageSetupMargins
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelPageSetupMargins";
        this.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelPrint.ResumeLayout(false);
        this.tableLayoutPanelPrint.PerformLayout();
        this.tableLayoutPanelMargins.ResumeLayout(false);
        this.tableLayoutPanelMargins.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTopMargin)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLeftMargin)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRightMargin)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFooterMargin)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHeaderMargin)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownBottomMargin)).EndInit();
        this.tableLayoutPanelCenterOnPage.ResumeLayout(false);
        this.tableLayoutPanelCenterOnPage.PerformLayout();
        this.ResumeLayout(false);

    }
}
