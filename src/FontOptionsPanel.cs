using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options panel for the font of a range, a shape or a chart element: name, style, size,
/// underline, color and strikethrough, bound through a FontBinder to the target the node passes.
/// </summary>
internal class FontOptionsPanel : OptionsPanelBase
{
	/// <summary>
	/// Parameterless form for the designer; it passes no workbook set context to the base.
	/// </summary>
	public FontOptionsPanel() : this(null) { }

	internal FontOptionsPanel(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();
		// The binder's two further effect boxes have no effect it applies, so they are created
		// here without being placed on the panel, as FormatCellsPanel does.
		this.fontBinder = new ValidatedControlBinder.FontBinder(this.GetContext(), this, this.labelFontName, this.labelFontSize, this.comboBoxFontName, this.comboBoxFontStyle, this.comboBoxFontSize, this.comboBoxUnderline, this.colorPickerFontColor, this.checkBoxStrikethrough, new CheckBox(), new CheckBox());
	}

	/// <summary>
	/// Points the panel at the font of the node's target and loads its values.
	/// </summary>
	internal void ApplySelection(FontFormatCommands.FontFormatTarget target)
	{
		this.fontBinder.SetSource(target);
	}

	internal override string GetTitle() { return "Select font options"; }

	/// <summary>
	/// Only the designer container is released here; the binder's extra check boxes are never
	/// placed on the panel.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Labels take even tab indexes just before their combo boxes, so each label's &amp; mnemonic
	/// moves focus to its combo box.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.labelFontName = new Label();
		this.labelFontStyle = new Label();
		this.labelFontSize = new Label();
		this.comboBoxFontName = new ComboBox();
		this.comboBoxFontStyle = new ComboBox();
		this.comboBoxFontSize = new ComboBox();
		this.labelUnderline = new Label();
		this.labelColor = new Label();
		this.comboBoxUnderline = new ComboBox();
		this.colorPickerFontColor = new ColorDropDownControl();
		this.checkBoxStrikethrough = new CheckBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
		this.tableLayoutPanelMain.Controls.Add(this.labelFontName, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelFontStyle, 1, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelFontSize, 2, 0);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxFontName, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxFontStyle, 1, 1);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxFontSize, 2, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelUnderline, 0, 2);
		this.tableLayoutPanelMain.Controls.Add(this.labelColor, 1, 2);
		this.tableLayoutPanelMain.Controls.Add(this.comboBoxUnderline, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.colorPickerFontColor, 1, 3);
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxStrikethrough, 0, 4);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8);
		this.tableLayoutPanelMain.RowCount = 6;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// labelFontName
		//
		this.labelFontName.AutoSize = true;
		this.labelFontName.Name = "labelFontName";
		this.labelFontName.TabIndex = 0;
		this.labelFontName.Text = "&Font:";
		//
		// labelFontStyle
		//
		this.labelFontStyle.AutoSize = true;
		this.labelFontStyle.Name = "labelFontStyle";
		this.labelFontStyle.TabIndex = 2;
		this.labelFontStyle.Text = "F&ont style:";
		//
		// labelFontSize
		//
		this.labelFontSize.AutoSize = true;
		this.labelFontSize.Name = "labelFontSize";
		this.labelFontSize.TabIndex = 4;
		this.labelFontSize.Text = "&Size:";
		//
		// comboBoxFontName
		//
		this.comboBoxFontName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.comboBoxFontName.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxFontName.FormattingEnabled = true;
		this.comboBoxFontName.Name = "comboBoxFontName";
		this.comboBoxFontName.TabIndex = 1;
		//
		// comboBoxFontStyle
		//
		this.comboBoxFontStyle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.comboBoxFontStyle.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxFontStyle.FormattingEnabled = true;
		this.comboBoxFontStyle.Name = "comboBoxFontStyle";
		this.comboBoxFontStyle.TabIndex = 3;
		//
		// comboBoxFontSize
		//
		this.comboBoxFontSize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.comboBoxFontSize.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxFontSize.FormattingEnabled = true;
		this.comboBoxFontSize.Name = "comboBoxFontSize";
		this.comboBoxFontSize.TabIndex = 5;
		//
		// labelUnderline
		//
		this.labelUnderline.AutoSize = true;
		this.labelUnderline.Margin = new Padding(3, 10, 3, 0);
		this.labelUnderline.Name = "labelUnderline";
		this.labelUnderline.TabIndex = 6;
		this.labelUnderline.Text = "&Underline:";
		//
		// labelColor
		//
		this.labelColor.AutoSize = true;
		this.labelColor.Margin = new Padding(3, 10, 3, 0);
		this.labelColor.Name = "labelColor";
		this.labelColor.TabIndex = 8;
		this.labelColor.Text = "&Color:";
		//
		// comboBoxUnderline
		//
		this.comboBoxUnderline.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.comboBoxUnderline.DropDownStyle = ComboBoxStyle.DropDownList;
		this.comboBoxUnderline.FormattingEnabled = true;
		this.comboBoxUnderline.Name = "comboBoxUnderline";
		this.comboBoxUnderline.TabIndex = 7;
		//
		// colorPickerFontColor
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.colorPickerFontColor, 2);
		this.colorPickerFontColor.Name = "colorPickerFontColor";
		this.colorPickerFontColor.TabIndex = 9;
		//
		// checkBoxStrikethrough
		//
		this.checkBoxStrikethrough.AutoSize = true;
		this.checkBoxStrikethrough.Margin = new Padding(3, 10, 3, 3);
		this.checkBoxStrikethrough.Name = "checkBoxStrikethrough";
		this.checkBoxStrikethrough.TabIndex = 10;
		this.checkBoxStrikethrough.Text = "Stri&kethrough";
		this.checkBoxStrikethrough.UseVisualStyleBackColor = true;
		//
		// FontOptionsPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelFont";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
	}

	private ValidatedControlBinder.FontBinder fontBinder;

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private Label labelFontName;
	private Label labelFontStyle;
	private Label labelFontSize;
	private ComboBox comboBoxFontName;
	private ComboBox comboBoxFontStyle;
	private ComboBox comboBoxFontSize;
	private Label labelUnderline;
	private Label labelColor;
	private ComboBox comboBoxUnderline;
	private ColorDropDownControl colorPickerFontColor;
	private CheckBox checkBoxStrikethrough;
}
