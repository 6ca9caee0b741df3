/*
 * Shows a heading and fixed instructions for adding a defined name. SetNames stores the collection
 * and calls RunGuarded, but Apply and OnAction do nothing, so this panel changes no values itself.
 */
using SpreadsheetGear;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

internal class DefinedNamesPanel : OptionsPanelBase
{
    private INames names;
    private IContainer components;
    private TableLayoutPanel tableLayoutPanelMain;
    private Label labelNotes;
    private LineLabel lineLabelDefinedNames;

    public DefinedNamesPanel() : this(null)
    {
    }

    internal DefinedNamesPanel(WorkbookSetContext context) : base(context)
    {
        this.InitializeComponent();
    }

    internal void SetNames(INames value)
    {
        this.names = value;
        base.RunGuarded();
    }

    internal override void Apply()
    {
    }

    internal override void OnAction(object sender)
    {
    }

    internal override string GetTitle()
    {
        // The title is fixed and does not depend on the stored collection.
        return "Right click Defined Names for available actions";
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
        this.labelNotes = new Label();
        this.lineLabelDefinedNames = new LineLabel();
        this.tableLayoutPanelMain.SuspendLayout();
        base.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 1;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelDefinedNames, 0, 0);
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
        this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.labelNotes.AutoSize = true;
        this.labelNotes.Location = new System.Drawing.Point(11, 0x1d);
        this.labelNotes.Margin = new Padding(3);
        this.labelNotes.Name = "labelNotes";
        this.labelNotes.Size = new System.Drawing.Size(0x161, 0x1a);
        this.labelNotes.TabIndex = 1;
        this.labelNotes.Text = "To Add a Defined Name:\r\n\r\n  Right click on \"Defined Names\",\r\n\r\n  Choose \"New Defined Name\".\r\n\r\n  Type the name of the new defined name.\r\n\r\n  Set the defined name formula.";
        this.lineLabelDefinedNames.Dock = DockStyle.Top;
        this.lineLabelDefinedNames.Location = new System.Drawing.Point(11, 8);
        this.lineLabelDefinedNames.Name = "lineLabelDefinedNames";
        this.lineLabelDefinedNames.Size = new System.Drawing.Size(458, 15);
        this.lineLabelDefinedNames.TabIndex = 0;
        this.lineLabelDefinedNames.TabStop = false;
        this.lineLabelDefinedNames.Text = "Defined names";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelNames";
        base.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        base.ResumeLayout(false);
    }
}
