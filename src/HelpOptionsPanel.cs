using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Help panel of a chart explorer node whose formatting is done on the node's children, so there
/// is nothing to apply here: a heading, and notes that name the children. The derived panels hand
/// in their texts; the registry finds each by its own type.
/// </summary>
abstract class HelpOptionsPanel : OptionsPanelBase
{
	System.ComponentModel.IContainer components;
	System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	System.Windows.Forms.Label labelNotes;
	LineLabel lineLabelFormat;
	readonly string title;

	/// <summary>
	/// title is kept for GetTitle, heading and notes only fill the two labels, and name becomes the
	/// control's Name.
	/// </summary>
	internal HelpOptionsPanel(WorkbookSetContext context, string title, string heading, string notes, string name) : base(context)
	{
		this.title = title;
		this.InitializeComponent(heading, notes, name);
	}

	internal override string GetTitle()
	{
		return title;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The heading sits in row 0 and the notes in row 1, and both rows size to their content.
	/// </summary>
	private void InitializeComponent(string heading, string notes, string name)
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.labelNotes = new System.Windows.Forms.Label();
		this.lineLabelFormat = new LineLabel();
		this.tableLayoutPanelMain.SuspendLayout();
		base.SuspendLayout();
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelFormat, 0, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 2;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		this.labelNotes.AutoSize = true;
		this.labelNotes.Location = new System.Drawing.Point(11, 29);
		this.labelNotes.Margin = new System.Windows.Forms.Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.TabIndex = 1;
		this.labelNotes.Text = notes;
		this.lineLabelFormat.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelFormat.Location = new System.Drawing.Point(11, 8);
		this.lineLabelFormat.Name = "lineLabelFormat";
		this.lineLabelFormat.Size = new System.Drawing.Size(458, 15);
		this.lineLabelFormat.TabIndex = 0;
		this.lineLabelFormat.TabStop = false;
		this.lineLabelFormat.Text = heading;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.tableLayoutPanelMain);
		base.Name = name;
		base.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		base.ResumeLayout(false);
	}
}
