/*
 * Edits the formula of one defined name through a single text box. SetName stores the IName and
 * then calls RunGuarded. Apply copies its RefersTo into the box, while OnAction and Validate write
 * the box text back, so SetName must come before any of them.
 */
using SpreadsheetGear;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

internal class DefinedNamePanel : OptionsPanelBase
{
    private IName name;
    private TextBoxBinding refersToBinding;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private LineLabel lineLabelFormula;
    private TableLayoutPanel tableLayoutPanelFormula;
    private Label labelRefersTo;
    private TextBox textBoxRefersTo;

    public DefinedNamePanel() : this(null)
    {
    }

    internal DefinedNamePanel(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
        // The binding is made after InitializeComponent because the text box has to exist first.
        this.refersToBinding = this.CreateValidator(this.textBoxRefersTo, true);
    }

    internal void SetName(IName value)
    {
        this.name = value;
        base.RunGuarded();
    }

    internal override void Apply()
    {
        this.textBoxRefersTo.Text = this.name.RefersTo;
        // Clears any error left on the text box by an earlier rejected entry.
        this.refersToBinding.ClearError();
    }

    internal override void OnAction(object sender)
    {
        if (sender == this.textBoxRefersTo)
        {
            this.name.RefersTo = this.textBoxRefersTo.Text;
        }
    }

    internal override bool Validate(object sender)
    {
        bool flag = true;
        try
        {
            TextBox textBox = sender as TextBox;
            string text = textBox.Text;
            // The formula is assigned only when the text differs, so unchanged text is not written
            // back.
            if ((textBox == this.textBoxRefersTo) && !string.Equals(this.name.RefersTo, text))
            {
                this.name.RefersTo = text;
            }
        }
        catch (Exception)
        {
            // Any exception makes validation fail, for example when the name rejects the formula
            // text or when the sender is not a TextBox.
            flag = false;
        }
        return flag;
    }

    internal override string GetTitle()
    {
        return string.Format("Set defined name options, or right click {0} for available actions", this.name.Name);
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
        this.lineLabelFormula = new LineLabel();
        this.tableLayoutPanelFormula = new TableLayoutPanel();
        this.labelRefersTo = new Label();
        this.textBoxRefersTo = new TextBox();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelFormula.SuspendLayout();
        base.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelFormula, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelFormula, 0, 1);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 2;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.lineLabelFormula.Dock = DockStyle.Top;
        this.lineLabelFormula.Location = new System.Drawing.Point(11, 8);
        this.lineLabelFormula.Name = "lineLabelFormula";
        this.lineLabelFormula.Size = new System.Drawing.Size(458, 15);
        this.lineLabelFormula.TabIndex = 0;
        this.lineLabelFormula.TabStop = false;
        this.lineLabelFormula.Text = "Defined name formula";
        this.tableLayoutPanelFormula.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelFormula.AutoSize = true;
        this.tableLayoutPanelFormula.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelFormula.ColumnCount = 3;
        this.tableLayoutPanelFormula.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelFormula.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelFormula.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15f));
        this.tableLayoutPanelFormula.Controls.Add(this.labelRefersTo, 0, 0);
        this.tableLayoutPanelFormula.Controls.Add(this.textBoxRefersTo, 1, 0);
        this.tableLayoutPanelFormula.Location = new System.Drawing.Point(11, 29);
        this.tableLayoutPanelFormula.Name = "tableLayoutPanelFormula";
        this.tableLayoutPanelFormula.RowCount = 1;
        this.tableLayoutPanelFormula.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelFormula.RowStyles.Add(new RowStyle(SizeType.Absolute, 26f));
        this.tableLayoutPanelFormula.Size = new System.Drawing.Size(458, 26);
        this.tableLayoutPanelFormula.TabIndex = 1;
        this.labelRefersTo.Anchor = AnchorStyles.Left;
        this.labelRefersTo.AutoSize = true;
        this.labelRefersTo.Location = new System.Drawing.Point(3, 6);
        this.labelRefersTo.Name = "labelRefersTo";
        this.labelRefersTo.Size = new System.Drawing.Size(0x35, 13);
        this.labelRefersTo.TabIndex = 0;
        this.labelRefersTo.Text = "&Refers to:";
        this.textBoxRefersTo.Dock = DockStyle.Fill;
        this.textBoxRefersTo.Location = new System.Drawing.Point(0x3e, 3);
        this.textBoxRefersTo.Name = "textBoxRefersTo";
        this.textBoxRefersTo.Size = new System.Drawing.Size(0x17a, 20);
        this.textBoxRefersTo.TabIndex = 1;
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelName";
        base.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelFormula.ResumeLayout(false);
        this.tableLayoutPanelFormula.PerformLayout();
        base.ResumeLayout(false);
    }
}
