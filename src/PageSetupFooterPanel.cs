/*
 * Edits three text fields of a printable object's page setup (left, center and right) through
 * three multiline text boxes, and offers print and print preview buttons. SetPrintable stores the
 * target. Apply reads the three texts into the boxes, and OnAction writes the edited box back to
 * the matching text. The reads and writes go through virtual properties, so a subclass can
 * redirect them to other page setup fields and relabel the panel with SetCaptions. While no
 * printable is set the panel is disabled, the boxes are cleared and edits are not written.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear;

internal class PageSetupFooterPanel : OptionsPanelBase
{
    #region Private Fields

    private IPrintable printable;
    private TextBoxBinding leftBinding;
    private TextBoxBinding centerBinding;
    private TextBoxBinding rightBinding;

    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelPrint;
    private Button buttonPrintPreview;
    private Button buttonPrint;
    private Label labelLeft;
    private Label labelCenter;
    private Label labelRight;
    private TextBox textBoxLeft;
    private TextBox textBoxCenter;
    private TextBox textBoxRight;
    #endregion Private Fields

    #region Constructors

    public PageSetupFooterPanel() : this(null)
    {
    }

    internal PageSetupFooterPanel(WorkbookSetContext context) : base(context)
    {
        InitializeComponent();
        // Bindings are made after InitializeComponent because the text boxes are only created
        // there; before that the fields are still null.
        leftBinding = CreateValidator(textBoxLeft, false);
        centerBinding = CreateValidator(textBoxCenter, false);
        rightBinding = CreateValidator(textBoxRight, false);
    }

    #endregion Constructors

    #region Internal Methods

    internal override void UpdateEnabled()
    {
        base.UpdateEnabled();
        // Forces the panel disabled whenever no printable is set, whatever the base decided.
        this.Enabled &= HasPrintable();
    }

    internal void SetPrintable(SpreadsheetGear.IPrintable printable)
    {
        this.printable = printable;
        base.RunGuarded();
    }

    internal override void Apply()
    {
        string leftFooter, centerFooter, rightFooter;
        if (HasPrintable())
        {
            leftFooter = LeftText;
            centerFooter = CenterText;
            rightFooter = RightText;
        }
        else
            leftFooter = (centerFooter = (rightFooter = ""));

        textBoxLeft.Text = leftFooter;
        textBoxCenter.Text = centerFooter;
        textBoxRight.Text = rightFooter;
    }

    internal override void OnAction(object source)
    {
        if (HasPrintable())
        {
            // Each box maps to exactly one text; a source that is none of the three boxes changes
            // nothing.
            if (source == textBoxLeft)
                LeftText = textBoxLeft.Text;
            else if (source == textBoxCenter)
                CenterText = textBoxCenter.Text;
            else if (source == textBoxRight)
                RightText = textBoxRight.Text;
        }
    }

    internal override bool Validate(object source)
    {
        // Every source is accepted, so no text is rejected here.
        return true;
    }

    internal override string GetTitle()
    {
        return "Select or enter page setup options";
    }

    #endregion Internal Methods

    #region Protected Members

    // The three texts the panel shows and edits; PageSetupHeaderPanel points them at the headers.
    protected virtual string LeftText
    {
        get { return GetPageSetup().LeftFooter; }
        set { GetPageSetup().LeftFooter = value; }
    }

    protected virtual string CenterText
    {
        get { return GetPageSetup().CenterFooter; }
        set { GetPageSetup().CenterFooter = value; }
    }

    protected virtual string RightText
    {
        get { return GetPageSetup().RightFooter; }
        set { GetPageSetup().RightFooter = value; }
    }

    /// <summary>
    /// Gives subclasses the same page setup lookup the built-in texts use.
    /// </summary>
    protected IPageSetup PageSetup
    {
        get { return GetPageSetup(); }
    }

    /// <summary>
    /// The labels are created in InitializeComponent, so this works only after construction; the
    /// name given here replaces the one set there.
    /// </summary>
    protected void SetCaptions(string left, string center, string right, string name)
    {
        labelLeft.Text = left;
        labelCenter.Text = center;
        labelRight.Text = right;
        this.Name = name;
    }

    #endregion Protected Members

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
        this.textBoxLeft = new TextBox();
        this.labelLeft = new Label();
        this.labelCenter = new Label();
        this.textBoxRight = new TextBox();
        this.textBoxCenter = new TextBox();
        this.labelRight = new Label();
        this.tableLayoutPanelPrint = new TableLayoutPanel();
        this.buttonPrintPreview = new Button();
        this.buttonPrint = new Button();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelPrint.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanelMain
        // 
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.Controls.Add(this.textBoxLeft, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.labelLeft, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.labelCenter, 0, 3);
        this.tableLayoutPanelMain.Controls.Add(this.textBoxRight, 0, 7);
        this.tableLayoutPanelMain.Controls.Add(this.textBoxCenter, 0, 4);
        this.tableLayoutPanelMain.Controls.Add(this.labelRight, 0, 6);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrint, 2, 0);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new Size(372, 220);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8);
        this.tableLayoutPanelMain.RowCount = 7;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
        this.tableLayoutPanelMain.Size = new Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        // 
        // textBoxLeft
        // 
        this.textBoxLeft.Dock = DockStyle.Fill;
        this.textBoxLeft.Location = new Point(11, 24);
        this.textBoxLeft.Multiline = true;
        this.textBoxLeft.Name = "textBoxLeft";
        this.textBoxLeft.Size = new Size(362, 132);
        this.textBoxLeft.TabIndex = 1;
        // 
        // labelLeft
        // 
        this.labelLeft.AutoSize = true;
        this.labelLeft.Location = new Point(11, 8);
        this.labelLeft.Name = "labelLeft";
        this.labelLeft.Size = new Size(58, 13);
        this.labelLeft.TabIndex = 0;
        this.labelLeft.Text = "&Left Footer";
        // 
        // labelCenter
        // 
        this.labelCenter.AutoSize = true;
        this.labelCenter.Location = new Point(11, 164);
        this.labelCenter.Name = "labelCenter";
        this.labelCenter.Size = new Size(71, 13);
        this.labelCenter.TabIndex = 2;
        this.labelCenter.Text = "&Center Footer";
        // 
        // textBoxRight
        // 
        this.textBoxRight.Dock = DockStyle.Fill;
        this.textBoxRight.Location = new Point(11, 336);
        this.textBoxRight.Multiline = true;
        this.textBoxRight.Name = "textBoxRight";
        this.textBoxRight.Size = new Size(362, 133);
        this.textBoxRight.TabIndex = 5;
        // 
        // textBoxCenter
        // 
        this.textBoxCenter.Dock = DockStyle.Fill;
        this.textBoxCenter.Location = new Point(11, 180);
        this.textBoxCenter.Multiline = true;
        this.textBoxCenter.Name = "textBoxCenter";
        this.textBoxCenter.Size = new Size(362, 132);
        this.textBoxCenter.TabIndex = 3;
        // 
        // labelRight
        // 
        this.labelRight.AutoSize = true;
        this.labelRight.Location = new Point(11, 320);
        this.labelRight.Name = "labelRight";
        this.labelRight.Size = new Size(65, 13);
        this.labelRight.TabIndex = 4;
        this.labelRight.Text = "&Right Footer";
        // 
        // tableLayoutPanelPrint
        // 
        this.tableLayoutPanelPrint.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.tableLayoutPanelPrint.AutoSize = true;
        this.tableLayoutPanelPrint.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelPrint.ColumnCount = 1;
        this.tableLayoutPanelPrint.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrintPreview, 0, 2);
        this.tableLayoutPanelPrint.Controls.Add(this.buttonPrint, 0, 0);
        this.tableLayoutPanelPrint.Location = new Point(384, 8);
        this.tableLayoutPanelPrint.Margin = new Padding(3, 0, 3, 3);
        this.tableLayoutPanelPrint.Name = "tableLayoutPanelPrint";
        this.tableLayoutPanelPrint.RowCount = 3;
        this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelPrint, 6);
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
        this.tableLayoutPanelPrint.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelPrint.Size = new Size(85, 63);
        this.tableLayoutPanelPrint.TabIndex = 6;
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
        // PageSetupFooterPanel
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelPageSetupFooter";
        this.Size = new Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelPrint.ResumeLayout(false);
        this.tableLayoutPanelPrint.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion Component Designer generated code
}
