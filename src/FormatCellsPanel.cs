/*
 * Shows four groups of cell-formatting controls (alignment, font, interior fill and number format)
 * in a two-column table. The constructor either wires all four groups to the shared context or
 * hides them all. When wired, each group gets a source or target object and a binder that ties it
 * to the panel's controls. RunGuarded later hands each source to its binder, so it must run after
 * construction. It does nothing for groups whose binders were never created.
 */
using SpreadsheetGear.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal class FormatCellsPanel : OptionsPanelBase {
    // Fields
    private ValidatedControlBinder.AlignmentBinder alignmentBinder;
    private ValidatedControlBinder.FontBinder fontBinder;
    private ValidatedControlBinder.FillBinder fillBinder;
    private ValidatedControlBinder.NumberFormatBinder numberFormatBinder;
    private AlignmentFormatting.AlignmentSource alignmentSource;
    private FontFormatCommands.FontFormatTarget fontTarget;
    private InteriorFormatCommands.InteriorFormatTarget interiorTarget;
    private NumberFormatting.NumberFormatSource numberFormatSource;
    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelAlignment;
    private ComboBox comboBoxHorizontal;
    private Label labelHorizontal;
    private Label labelVertical;
    private ComboBox comboBoxVertical;
    private TableLayoutPanel tableLayoutPanelFont;
    private ComboBox comboBoxFontSize;
    private Label labelFontSize;
    private ComboBox comboBoxFontStyle;
    private Label labelFontStyle;
    private Label labelFontName;
    private ComboBox comboBoxFontName;
    private TableLayoutPanel tableLayoutPanelInterior;
    private Label labelInteriorPattern;
    private Label labelInteriorPatternColor;
    private Label labelInteriorColor;
    private PatternPicker patternPickerInterior;
    private TableLayoutPanel tableLayoutPanelNumberFormat;
    private Label labelFormatCategory;
    private Label labelFormat;
    private ComboBox comboBoxNumberFormatCategory;
    private ListBox listBoxFormat;
    private LineLabel lineLabelAlignment;
    private LineLabel lineLabelFont;
    private LineLabel lineLabelInterior;
    private LineLabel lineLabelNumberFormat;
    private ColorDropDownControl colorPickerInteriorColor;
    private ColorDropDownControl colorPickerInteriorPatternColor;

    // Methods
    public FormatCellsPanel() : this(null, RangeExplorerCategoryFlags.All)
    {
    }

    /// <summary>
    /// Categories is only tested for equality with All. Any other value, including a partial
    /// combination of flags, hides every group and leaves all binders null.
    /// </summary>
    internal FormatCellsPanel(WorkbookSetContext context, RangeExplorerCategoryFlags categories) : base(context)
    {
        this.InitializeComponent();
        if (categories == RangeExplorerCategoryFlags.All)
        {
            // The four sources and targets are only stored here. They reach their binders when
            // RunGuarded calls SetSource.
            this.alignmentSource = new AlignmentFormatting.AlignmentSource.RangeAlignmentSource(base.GetContext());
            this.fontTarget = new FontFormatCommands.FontFormatTarget.DefaultValueBinder(base.GetContext());
            this.interiorTarget = new InteriorFormatCommands.InteriorFormatTarget.DefaultPresenterBinder(base.GetContext());
            this.numberFormatSource = new NumberFormatting.NumberFormatSource.RangeNumberFormatSource(base.GetContext());
            // The radio buttons, numeric box and check boxes are created on the spot and never
            // added to a container, so these binder inputs stay invisible. Only the two combo
            // boxes are shown.
            this.alignmentBinder = new ValidatedControlBinder.AlignmentBinder(base.GetContext(), this, base.GetErrorProvider(), this.comboBoxHorizontal, this.comboBoxVertical, new System.Windows.Forms.RadioButton(), new System.Windows.Forms.RadioButton(), new System.Windows.Forms.RadioButton(), new System.Windows.Forms.RadioButton(), new System.Windows.Forms.NumericUpDown(), new System.Windows.Forms.CheckBox(), new System.Windows.Forms.CheckBox());
            this.fontBinder = new ValidatedControlBinder.FontBinder(base.GetContext(), this, this.labelFontName, this.labelFontSize, this.comboBoxFontName, this.comboBoxFontStyle, this.comboBoxFontSize, new System.Windows.Forms.ComboBox(), new ColorDropDownControl(), new System.Windows.Forms.CheckBox(), new System.Windows.Forms.CheckBox(), new System.Windows.Forms.CheckBox());
            // The fill binder gets the swatch controls inside the two color drop-downs, not the
            // drop-downs themselves.
            this.fillBinder = new ValidatedControlBinder.FillBinder(base.GetContext(), this, this.colorPickerInteriorColor.GetSwatchControl(), this.colorPickerInteriorPatternColor.GetSwatchControl(), this.patternPickerInterior);
            this.numberFormatBinder = new ValidatedControlBinder.NumberFormatBinder(base.GetContext(), this, base.GetErrorProvider(), this.comboBoxNumberFormatCategory, this.listBoxFormat, new System.Windows.Forms.TextBox(), new System.Windows.Forms.CheckBox());
        }
        else
        {
            // The binders stay null on this branch, and the null checks in RunGuarded depend on
            // that.
            this.lineLabelAlignment.Visible = false;
            this.lineLabelFont.Visible = false;
            this.lineLabelInterior.Visible = false;
            this.lineLabelNumberFormat.Visible = false;
            this.tableLayoutPanelAlignment.Visible = false;
            this.tableLayoutPanelFont.Visible = false;
            this.tableLayoutPanelInterior.Visible = false;
            this.tableLayoutPanelNumberFormat.Visible = false;
        }
    }

    /// <summary>
    /// Each null check matches the hidden-groups branch of the constructor. Without them, this
    /// method would throw whenever categories was not All.
    /// </summary>
    internal override void RunGuarded()
    {
        if (this.alignmentBinder != null)
        {
            this.alignmentBinder.SetSource(this.alignmentSource);
        }
        if (this.fontBinder != null)
        {
            this.fontBinder.SetSource(this.fontTarget);
        }
        if (this.fillBinder != null)
        {
            this.fillBinder.SetSource(this.interiorTarget);
        }
        if (this.numberFormatBinder != null)
        {
            this.numberFormatBinder.SetSource(this.numberFormatSource);
        }
    }

    internal override string GetTitle()
    {
        return "Select formatting options";
    }

    /// <summary>
    /// The components field is never assigned in this class, so it stays null. Child controls are
    /// released by the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Suspends layout, builds the controls, then resumes layout. The main table has three columns:
    /// two 50% halves split by a 5-pixel gap. Its left column stacks alignment in rows 0–1, font in
    /// rows 3–4 and interior in rows 6–7, with 10-pixel spacer rows 2 and 5. The number-format
    /// table sits at column 2, row 1, and spans eight rows, so its format list fills the height.
    /// </summary>
    private void InitializeComponent()
    {
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.lineLabelAlignment = new LineLabel();
        this.tableLayoutPanelAlignment = new TableLayoutPanel();
        this.labelHorizontal = new Label();
        this.labelVertical = new Label();
        this.comboBoxHorizontal = new ComboBox();
        this.comboBoxVertical = new ComboBox();
        this.lineLabelFont = new LineLabel();
        this.tableLayoutPanelFont = new TableLayoutPanel();
        this.comboBoxFontStyle = new ComboBox();
        this.labelFontName = new Label();
        this.labelFontStyle = new Label();
        this.comboBoxFontName = new ComboBox();
        this.labelFontSize = new Label();
        this.comboBoxFontSize = new ComboBox();
        this.tableLayoutPanelInterior = new TableLayoutPanel();
        this.labelInteriorColor = new Label();
        this.labelInteriorPatternColor = new Label();
        this.labelInteriorPattern = new Label();
        this.patternPickerInterior = new PatternPicker();
        this.lineLabelInterior = new LineLabel();
        this.lineLabelNumberFormat = new LineLabel();
        this.tableLayoutPanelNumberFormat = new TableLayoutPanel();
        this.listBoxFormat = new ListBox();
        this.labelFormatCategory = new Label();
        this.labelFormat = new Label();
        this.comboBoxNumberFormatCategory = new ComboBox();
        this.colorPickerInteriorColor = new ColorDropDownControl();
        this.colorPickerInteriorPatternColor = new ColorDropDownControl();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelAlignment.SuspendLayout();
        this.tableLayoutPanelFont.SuspendLayout();
        this.tableLayoutPanelInterior.SuspendLayout();
        this.tableLayoutPanelNumberFormat.SuspendLayout();
        base.SuspendLayout();
        this.tableLayoutPanelMain.ColumnCount = 3;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 5f));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelAlignment, 0, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelAlignment, 0, 1);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelFont, 0, 3);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelFont, 0, 4);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelInterior, 0, 7);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelInterior, 0, 6);
        this.tableLayoutPanelMain.Controls.Add(this.lineLabelNumberFormat, 2, 0);
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelNumberFormat, 2, 1);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new Point(0, 0);
        this.tableLayoutPanelMain.Margin = new Padding(0);
        this.tableLayoutPanelMain.MinimumSize = new Size(380, 330);
        this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
        this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
        this.tableLayoutPanelMain.RowCount = 9;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 10f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.Size = new Size(480, 480);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.lineLabelAlignment.Dock = DockStyle.Top;
        this.lineLabelAlignment.Location = new Point(11, 8);
        this.lineLabelAlignment.Name = "lineLabelAlignment";
        this.lineLabelAlignment.Size = new Size(0xdf, 15);
        this.lineLabelAlignment.TabIndex = 0;
        this.lineLabelAlignment.TabStop = false;
        this.lineLabelAlignment.Text = "Alignment";
        this.tableLayoutPanelAlignment.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelAlignment.AutoSize = true;
        this.tableLayoutPanelAlignment.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelAlignment.ColumnCount = 2;
        this.tableLayoutPanelAlignment.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelAlignment.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelAlignment.Controls.Add(this.labelHorizontal, 0, 0);
        this.tableLayoutPanelAlignment.Controls.Add(this.labelVertical, 0, 1);
        this.tableLayoutPanelAlignment.Controls.Add(this.comboBoxHorizontal, 1, 0);
        this.tableLayoutPanelAlignment.Controls.Add(this.comboBoxVertical, 1, 1);
        this.tableLayoutPanelAlignment.Location = new Point(11, 0x1d);
        this.tableLayoutPanelAlignment.Name = "tableLayoutPanelAlignment";
        this.tableLayoutPanelAlignment.RowCount = 2;
        this.tableLayoutPanelAlignment.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelAlignment.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelAlignment.Size = new Size(0xdf, 0x36);
        this.tableLayoutPanelAlignment.TabIndex = 1;
        this.labelHorizontal.Anchor = AnchorStyles.Left;
        this.labelHorizontal.AutoSize = true;
        this.labelHorizontal.Location = new Point(3, 7);
        this.labelHorizontal.Margin = new Padding(3, 0, 0, 0);
        this.labelHorizontal.Name = "labelHorizontal";
        this.labelHorizontal.Size = new Size(0x39, 13);
        this.labelHorizontal.TabIndex = 0;
        this.labelHorizontal.Text = "&Horizontal:";
        this.labelVertical.Anchor = AnchorStyles.Left;
        this.labelVertical.AutoSize = true;
        this.labelVertical.Location = new Point(3, 0x22);
        this.labelVertical.Margin = new Padding(3, 0, 0, 0);
        this.labelVertical.Name = "labelVertical";
        this.labelVertical.Size = new Size(0x2d, 13);
        this.labelVertical.TabIndex = 2;
        this.labelVertical.Text = "&Vertical:";
        this.comboBoxHorizontal.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.comboBoxHorizontal.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxHorizontal.FormattingEnabled = true;
        this.comboBoxHorizontal.Location = new Point(0x3f, 3);
        this.comboBoxHorizontal.Name = "comboBoxHorizontal";
        this.comboBoxHorizontal.Size = new Size(0x9d, 0x15);
        this.comboBoxHorizontal.TabIndex = 1;
        this.comboBoxVertical.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.comboBoxVertical.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxVertical.FormattingEnabled = true;
        this.comboBoxVertical.Location = new Point(0x3f, 30);
        this.comboBoxVertical.Name = "comboBoxVertical";
        this.comboBoxVertical.Size = new Size(0x9d, 0x15);
        this.comboBoxVertical.TabIndex = 3;
        this.lineLabelFont.Dock = DockStyle.Top;
        this.lineLabelFont.Location = new Point(11, 0x63);
        this.lineLabelFont.Name = "lineLabelFont";
        this.lineLabelFont.Size = new Size(0xdf, 15);
        this.lineLabelFont.TabIndex = 2;
        this.lineLabelFont.TabStop = false;
        this.lineLabelFont.Text = "Font";
        this.tableLayoutPanelFont.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelFont.AutoSize = true;
        this.tableLayoutPanelFont.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelFont.ColumnCount = 3;
        this.tableLayoutPanelFont.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelFont.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
        this.tableLayoutPanelFont.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
        this.tableLayoutPanelFont.Controls.Add(this.comboBoxFontStyle, 1, 1);
        this.tableLayoutPanelFont.Controls.Add(this.labelFontName, 0, 0);
        this.tableLayoutPanelFont.Controls.Add(this.labelFontStyle, 0, 1);
        this.tableLayoutPanelFont.Controls.Add(this.comboBoxFontName, 1, 0);
        this.tableLayoutPanelFont.Controls.Add(this.labelFontSize, 0, 2);
        this.tableLayoutPanelFont.Controls.Add(this.comboBoxFontSize, 1, 2);
        this.tableLayoutPanelFont.Location = new Point(11, 120);
        this.tableLayoutPanelFont.Name = "tableLayoutPanelFont";
        this.tableLayoutPanelFont.RowCount = 3;
        this.tableLayoutPanelFont.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelFont.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelFont.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelFont.Size = new Size(0xdf, 0x51);
        this.tableLayoutPanelFont.TabIndex = 3;
        this.comboBoxFontStyle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.comboBoxFontStyle.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxFontStyle.FormattingEnabled = true;
        this.comboBoxFontStyle.Location = new Point(0x2c, 30);
        this.comboBoxFontStyle.Name = "comboBoxFontStyle";
        this.comboBoxFontStyle.Size = new Size(0x67, 0x15);
        this.comboBoxFontStyle.TabIndex = 3;
        this.labelFontName.Anchor = AnchorStyles.Left;
        this.labelFontName.AutoSize = true;
        this.labelFontName.Location = new Point(3, 7);
        this.labelFontName.Margin = new Padding(3, 0, 0, 0);
        this.labelFontName.Name = "labelFontName";
        this.labelFontName.Size = new Size(0x26, 13);
        this.labelFontName.TabIndex = 0;
        this.labelFontName.Text = "&Name:";
        this.labelFontStyle.Anchor = AnchorStyles.Left;
        this.labelFontStyle.AutoSize = true;
        this.labelFontStyle.Location = new Point(3, 0x22);
        this.labelFontStyle.Margin = new Padding(3, 0, 0, 0);
        this.labelFontStyle.Name = "labelFontStyle";
        this.labelFontStyle.Size = new Size(0x21, 13);
        this.labelFontStyle.TabIndex = 2;
        this.labelFontStyle.Text = "S&tyle:";
        this.comboBoxFontName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelFont.SetColumnSpan(this.comboBoxFontName, 2);
        this.comboBoxFontName.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxFontName.FormattingEnabled = true;
        this.comboBoxFontName.Location = new Point(0x2c, 3);
        this.comboBoxFontName.Name = "comboBoxFontName";
        this.comboBoxFontName.Size = new Size(0xb0, 0x15);
        this.comboBoxFontName.TabIndex = 1;
        this.labelFontSize.Anchor = AnchorStyles.Left;
        this.labelFontSize.AutoSize = true;
        this.labelFontSize.Location = new Point(3, 0x3d);
        this.labelFontSize.Margin = new Padding(3, 0, 0, 0);
        this.labelFontSize.Name = "labelFontSize";
        this.labelFontSize.Size = new Size(30, 13);
        this.labelFontSize.TabIndex = 4;
        this.labelFontSize.Text = "&Size:";
        this.comboBoxFontSize.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.comboBoxFontSize.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxFontSize.FormattingEnabled = true;
        this.comboBoxFontSize.Location = new Point(0x2c, 0x39);
        this.comboBoxFontSize.Name = "comboBoxFontSize";
        this.comboBoxFontSize.Size = new Size(0x67, 0x15);
        this.comboBoxFontSize.TabIndex = 5;
        this.tableLayoutPanelInterior.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelInterior.AutoSize = true;
        this.tableLayoutPanelInterior.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelInterior.ColumnCount = 2;
        this.tableLayoutPanelInterior.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelInterior.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelInterior.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelInterior.Controls.Add(this.labelInteriorColor, 0, 0);
        this.tableLayoutPanelInterior.Controls.Add(this.labelInteriorPatternColor, 0, 1);
        this.tableLayoutPanelInterior.Controls.Add(this.labelInteriorPattern, 0, 2);
        this.tableLayoutPanelInterior.Controls.Add(this.patternPickerInterior, 1, 2);
        this.tableLayoutPanelInterior.Controls.Add(this.colorPickerInteriorColor, 1, 0);
        this.tableLayoutPanelInterior.Controls.Add(this.colorPickerInteriorPatternColor, 1, 1);
        this.tableLayoutPanelInterior.Location = new Point(11, 0xee);
        this.tableLayoutPanelInterior.Name = "tableLayoutPanelInterior";
        this.tableLayoutPanelInterior.RowCount = 3;
        this.tableLayoutPanelInterior.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelInterior.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelInterior.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelInterior.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        this.tableLayoutPanelInterior.Size = new Size(0xdf, 0x51);
        this.tableLayoutPanelInterior.TabIndex = 5;
        this.labelInteriorColor.Anchor = AnchorStyles.Left;
        this.labelInteriorColor.AutoSize = true;
        this.labelInteriorColor.Location = new Point(3, 7);
        this.labelInteriorColor.Margin = new Padding(3, 0, 0, 0);
        this.labelInteriorColor.Name = "labelInteriorColor";
        this.labelInteriorColor.Size = new Size(0x22, 13);
        this.labelInteriorColor.TabIndex = 0;
        this.labelInteriorColor.Text = "&Color:";
        this.labelInteriorPatternColor.Anchor = AnchorStyles.Left;
        this.labelInteriorPatternColor.AutoSize = true;
        this.labelInteriorPatternColor.Location = new Point(3, 0x22);
        this.labelInteriorPatternColor.Margin = new Padding(3, 0, 0, 0);
        this.labelInteriorPatternColor.Name = "labelInteriorPatternColor";
        this.labelInteriorPatternColor.Size = new Size(70, 13);
        this.labelInteriorPatternColor.TabIndex = 2;
        this.labelInteriorPatternColor.Text = "Pattern c&olor:";
        this.labelInteriorPattern.Anchor = AnchorStyles.Left;
        this.labelInteriorPattern.AutoSize = true;
        this.labelInteriorPattern.Location = new Point(3, 0x3d);
        this.labelInteriorPattern.Margin = new Padding(3, 0, 0, 0);
        this.labelInteriorPattern.Name = "labelInteriorPattern";
        this.labelInteriorPattern.Size = new Size(0x2c, 13);
        this.labelInteriorPattern.TabIndex = 4;
        this.labelInteriorPattern.Text = "&Pattern:";
        this.patternPickerInterior.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.patternPickerInterior.Location = new Point(0x4c, 0x39);
        this.patternPickerInterior.Name = "patternPickerInterior";
        this.patternPickerInterior.Size = new Size(0x90, 0x15);
        this.patternPickerInterior.TabIndex = 5;
        this.lineLabelInterior.Dock = DockStyle.Top;
        this.lineLabelInterior.Location = new Point(11, 0xd9);
        this.lineLabelInterior.Name = "lineLabelInterior";
        this.lineLabelInterior.Size = new Size(0xdf, 15);
        this.lineLabelInterior.TabIndex = 4;
        this.lineLabelInterior.TabStop = false;
        this.lineLabelInterior.Text = "Interior";
        this.lineLabelNumberFormat.Dock = DockStyle.Top;
        this.lineLabelNumberFormat.Location = new Point(0xf5, 8);
        this.lineLabelNumberFormat.Name = "lineLabelNumberFormat";
        this.lineLabelNumberFormat.Size = new Size(0xe0, 15);
        this.lineLabelNumberFormat.TabIndex = 6;
        this.lineLabelNumberFormat.TabStop = false;
        this.lineLabelNumberFormat.Text = "Number Format";
        this.tableLayoutPanelNumberFormat.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelNumberFormat.ColumnCount = 2;
        this.tableLayoutPanelNumberFormat.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelNumberFormat.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelNumberFormat.Controls.Add(this.listBoxFormat, 0, 2);
        this.tableLayoutPanelNumberFormat.Controls.Add(this.labelFormatCategory, 0, 0);
        this.tableLayoutPanelNumberFormat.Controls.Add(this.labelFormat, 0, 1);
        this.tableLayoutPanelNumberFormat.Controls.Add(this.comboBoxNumberFormatCategory, 1, 0);
        this.tableLayoutPanelNumberFormat.Location = new Point(0xf5, 0x1d);
        this.tableLayoutPanelNumberFormat.Name = "tableLayoutPanelNumberFormat";
        this.tableLayoutPanelNumberFormat.RowCount = 3;
        this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelNumberFormat, 8);
        this.tableLayoutPanelNumberFormat.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelNumberFormat.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelNumberFormat.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelNumberFormat.Size = new Size(0xe0, 440);
        this.tableLayoutPanelNumberFormat.TabIndex = 7;
        this.tableLayoutPanelNumberFormat.SetColumnSpan(this.listBoxFormat, 2);
        this.listBoxFormat.Dock = DockStyle.Fill;
        this.listBoxFormat.FormattingEnabled = true;
        this.listBoxFormat.IntegralHeight = false;
        this.listBoxFormat.Location = new Point(3, 0x31);
        this.listBoxFormat.Name = "listBoxFormat";
        this.listBoxFormat.ScrollAlwaysVisible = true;
        this.listBoxFormat.Size = new Size(0xda, 0x184);
        this.listBoxFormat.TabIndex = 3;
        this.labelFormatCategory.Anchor = AnchorStyles.Left;
        this.labelFormatCategory.AutoSize = true;
        this.labelFormatCategory.Location = new Point(3, 7);
        this.labelFormatCategory.Margin = new Padding(3, 0, 0, 0);
        this.labelFormatCategory.Name = "labelFormatCategory";
        this.labelFormatCategory.Size = new Size(0x34, 13);
        this.labelFormatCategory.TabIndex = 0;
        this.labelFormatCategory.Text = "C&ategory:";
        this.labelFormat.Anchor = AnchorStyles.Left;
        this.labelFormat.AutoSize = true;
        this.tableLayoutPanelNumberFormat.SetColumnSpan(this.labelFormat, 2);
        this.labelFormat.Location = new Point(3, 0x21);
        this.labelFormat.Margin = new Padding(3, 6, 0, 0);
        this.labelFormat.Name = "labelFormat";
        this.labelFormat.Size = new Size(0x2a, 13);
        this.labelFormat.TabIndex = 2;
        this.labelFormat.Text = "&Format:";
        this.comboBoxNumberFormatCategory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.comboBoxNumberFormatCategory.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxNumberFormatCategory.FormattingEnabled = true;
        this.comboBoxNumberFormatCategory.Location = new Point(0x3a, 3);
        this.comboBoxNumberFormatCategory.Name = "comboBoxNumberFormatCategory";
        this.comboBoxNumberFormatCategory.Size = new Size(0xa3, 0x15);
        this.comboBoxNumberFormatCategory.TabIndex = 1;
        this.colorPickerInteriorColor.Location = new Point(0x4c, 3);
        this.colorPickerInteriorColor.Name = "colorPickerInteriorColor";
        this.colorPickerInteriorColor.Size = new Size(0x90, 0x15);
        this.colorPickerInteriorColor.TabIndex = 6;
        this.colorPickerInteriorColor.Text = "themeColorPickerDropDown1";
        this.colorPickerInteriorPatternColor.Location = new Point(0x4c, 30);
        this.colorPickerInteriorPatternColor.Name = "colorPickerInteriorPatternColor";
        this.colorPickerInteriorPatternColor.Size = new Size(0x90, 0x15);
        this.colorPickerInteriorPatternColor.TabIndex = 7;
        this.colorPickerInteriorPatternColor.Text = "themeColorPickerDropDown1";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.tableLayoutPanelMain);
        base.Name = "PanelRange";
        base.Size = new Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelAlignment.ResumeLayout(false);
        this.tableLayoutPanelAlignment.PerformLayout();
        this.tableLayoutPanelFont.ResumeLayout(false);
        this.tableLayoutPanelFont.PerformLayout();
        this.tableLayoutPanelInterior.ResumeLayout(false);
        this.tableLayoutPanelInterior.PerformLayout();
        this.tableLayoutPanelNumberFormat.ResumeLayout(false);
        this.tableLayoutPanelNumberFormat.PerformLayout();
        base.ResumeLayout(false);
    }
}
