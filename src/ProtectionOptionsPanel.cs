using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options panel for the Locked and Hidden protection of the selected cells.
/// </summary>
internal class ProtectionOptionsPanel : OptionsPanelBase
{
	/// <summary>
	/// This passes a null context, and the binder is still created with it.
	/// </summary>
	public ProtectionOptionsPanel() : this(null) { }

	internal ProtectionOptionsPanel(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();

		// Created after InitializeComponent so both boxes exist.
		this._cellProtectionHelper = new CellProtectionBinderBase.CellProtectionBinder(this.GetContext(), this, this.checkBoxLocked, this.checkBoxHidden);
	}

	internal override void RunGuarded()
	{
		// The binder is always built in the constructor, so unlike the placement panel no null
		// check is needed.
		this._cellProtectionHelper.Apply();
	}

	internal override string GetTitle() { return "Select protection options"; }

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.checkBoxLocked = new CheckBox();
		this.checkBoxHidden = new CheckBox();
		this.labelNotes = new Label();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.AutoSize = true;
		this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxLocked, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxHidden, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 3);
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8);
		this.tableLayoutPanelMain.RowCount = 4;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.Size = new Size(341, 147);
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// checkBoxLocked
		//
		this.checkBoxLocked.AutoSize = true;
		this.checkBoxLocked.Location = new Point(11, 11);
		this.checkBoxLocked.Name = "checkBoxLocked";
		this.checkBoxLocked.Size = new Size(62, 17);
		this.checkBoxLocked.TabIndex = 0;
		this.checkBoxLocked.Text = "&Locked";
		this.checkBoxLocked.UseVisualStyleBackColor = true;
		//
		// checkBoxHidden
		//
		this.checkBoxHidden.AutoSize = true;
		this.checkBoxHidden.Location = new Point(11, 34);
		this.checkBoxHidden.Name = "checkBoxHidden";
		this.checkBoxHidden.Size = new Size(60, 17);
		this.checkBoxHidden.TabIndex = 1;
		this.checkBoxHidden.Text = "H&idden";
		this.checkBoxHidden.UseVisualStyleBackColor = true;
		//
		// labelNotes
		//
		this.labelNotes.AutoSize = true;
		this.labelNotes.Location = new Point(11, 97);
		this.labelNotes.Margin = new Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.Size = new Size(319, 39);
		this.labelNotes.TabIndex = 2;
		this.labelNotes.Text = "You must enable worksheet protection in order for these options to\r\ntake affect.  Use the Workbook Explorer to enable and disable \r\nworksheet protection for any worksheet in a workbook.";
		//
		// ProtectionOptionsPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelRangeProtection";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	/// <summary>
	/// This is set once in the constructor and never reset.
	/// </summary>
	private CellProtectionBinderBase.CellProtectionBinder _cellProtectionHelper = null;

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private CheckBox checkBoxLocked;
	private CheckBox checkBoxHidden;
	private Label labelNotes;
}
