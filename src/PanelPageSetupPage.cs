/*
 * Shows and edits the page setup of one printable item: orientation, zoom or fit-to-pages scaling,
 * and first page number, with print and preview buttons. SetPrintable stores the target. Apply
 * copies its settings, or fixed defaults when there is none, into the controls through
 * NumericInput wrappers. OnAction writes back the one setting that the sending control changed.
 * Every read and write fetches the IPageSetup again through ControlHelper, and charts get the
 * scaling group disabled.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;

class PanelPageSetupPage : OptionsPanelBase
{
	public PanelPageSetupPage() : this(null)
	{
	}

	/// <summary>
	/// Each wrapper's range matches its control's designer limits: zoom 10 to 400, fit-to-pages 0
	/// to 32767, and first page 0 to 65535. The wrappers are built after InitializeComponent
	/// because they need the controls to exist.
	/// </summary>
	internal PanelPageSetupPage(WorkbookSetContext context) : base(context)
	{
		this.InitializeComponent();

		this.numericUpDownZoom_ = this.CreateRangeValidator(this.numericUpDownZoom, Tone.Five, 10.0, 400.0);
		this.numericUpDownFitToPagesWide_ = this.CreateRangeValidator(this.numericUpDownFitToPagesWide, Tone.Five, 0.0, 32767.0);
		this.numericUpDownFitToPagesTall_ = this.CreateRangeValidator(this.numericUpDownFitToPagesTall, Tone.Five, 0.0, 32767.0);
		this.textBoxFirstPageNumber_ = this.CreateRangeValidator(this.textBoxFirstPageNumber, Tone.Five, 0.0, 65535.0);
	}

	/// <summary>
	/// The base result is narrowed by '&amp;=', so the page is disabled whenever there is no
	/// printable. Scaling is then disabled for IChart targets even when the rest of the page stays
	/// enabled.
	/// </summary>
	internal override void UpdateEnabled()
	{
		base.UpdateEnabled();
		this.Enabled &= this.HasPrintable();
		this.tableLayoutPanelScaling.Enabled = this.Enabled && !(this.printable is SpreadsheetGear.Charts.IChart);
	}

	/// <summary>
	/// The field is set before RunGuarded because Apply, UpdateEnabled and OnAction all read it.
	/// </summary>
	internal void SetPrintable(IPrintable printable)
	{
		this.printable = printable;
		base.RunGuarded();
	}

	/// <summary>
	/// With no printable, the controls show portrait, zoom 100, 1 by 1 pages and first page 1. An
	/// orientation other than Landscape or Portrait leaves both radio buttons as they were.
	/// Validation runs only after all four texts are set.
	/// </summary>
	internal override void Apply()
	{
		PageOrientation orientation;
		bool fitToPages;
		int zoom;
		int fitToPagesWide;
		int fitToPagesTall;
		int firstPageNumber;

		if (this.HasPrintable())
		{
			orientation = this.GetPageSetup().Orientation;
			fitToPages = this.GetPageSetup().FitToPages;
			zoom = this.GetPageSetup().Zoom;
			fitToPagesWide = this.GetPageSetup().FitToPagesWide;
			fitToPagesTall = this.GetPageSetup().FitToPagesTall;
			firstPageNumber = this.GetPageSetup().FirstPageNumber;
		}
		else
		{
			orientation = PageOrientation.Portrait;
			fitToPages = false;
			zoom = 100;
			fitToPagesWide = 1;
			fitToPagesTall = 1;
			firstPageNumber = 1;
		}

		if (orientation == PageOrientation.Landscape)
			this.radioButtonLandscape.Checked = true;
		else if (orientation == PageOrientation.Portrait)
			this.radioButtonPortrait.Checked = true;
		if (fitToPages)
			this.radioButtonFitToPages.Checked = true;
		else
			this.radioButtonZoom.Checked = true;
		this.numericUpDownZoom_.SetText(zoom.ToString());
		this.numericUpDownFitToPagesWide_.SetText(fitToPagesWide.ToString());
		this.numericUpDownFitToPagesTall_.SetText(fitToPagesTall.ToString());
		this.textBoxFirstPageNumber_.SetText(firstPageNumber.ToString());

		this.numericUpDownZoom_.ValidateInput();
		this.numericUpDownFitToPagesWide_.ValidateInput();
		this.numericUpDownFitToPagesTall_.ValidateInput();
		this.textBoxFirstPageNumber_.ValidateInput();
	}

	/// <summary>
	/// This method does nothing when there is no printable. Each numeric sender writes exactly one
	/// IPageSetup property and returns. A radio pair raises CheckedChanged for both the button
	/// losing the check and the button gaining it. Because the handler reads the Checked state
	/// rather than the sender, either event writes the same value. For example, switching to
	/// Landscape writes Landscape twice.
	/// </summary>
	internal override void OnAction(object sender)
	{
		if (this.HasPrintable())
		{
			if (sender == this.numericUpDownZoom)
			{
				this.GetPageSetup().Zoom = numericUpDownZoom_.GetParsedInteger();
				return;
			}

			if (sender == this.numericUpDownFitToPagesWide)
			{
				this.GetPageSetup().FitToPagesWide = numericUpDownFitToPagesWide_.GetParsedInteger();
				return;
			}

			if (sender == this.numericUpDownFitToPagesTall)
			{
				this.GetPageSetup().FitToPagesTall = numericUpDownFitToPagesTall_.GetParsedInteger();
				return;
			}

			if (sender == this.textBoxFirstPageNumber)
			{
				this.GetPageSetup().FirstPageNumber = textBoxFirstPageNumber_.GetParsedInteger();
				return;
			}

			if (sender == this.radioButtonZoom || sender == this.radioButtonFitToPages)
			{
				if (this.radioButtonZoom.Checked)
				{
					this.GetPageSetup().FitToPages = false;
					return;
				}

				if (this.radioButtonFitToPages.Checked)
				{
					this.GetPageSetup().FitToPages = true;
					return;
				}
			}

			if (sender != this.radioButtonPortrait && sender != this.radioButtonLandscape)
				return;

			if (this.radioButtonPortrait.Checked)
				this.GetPageSetup().Orientation = PageOrientation.Portrait;
			else if (this.radioButtonLandscape.Checked)
				this.GetPageSetup().Orientation = PageOrientation.Landscape;
		}
	}

	internal override string GetTitle()
	{
		return "Select or enter page setup options";
	}

	private bool HasPrintable()
	{
		return this.printable != null;
	}

	private IPageSetup GetPageSetup()
	{
		return ControlHelper.GetPageSetup(this.printable);
	}

	/// <summary>
	/// The Portrait, Landscape, Zoom and Fit to pages buttons all share this handler, and OnAction
	/// tells them apart by sender.
	/// </summary>
	private void radioButtonFitToPages_CheckedChanged(object sender, EventArgs e)
	{
		this.HandleAction(sender);
	}

	/// <summary>
	/// Both print buttons pass the current printable and differ only in the two flags.
	/// </summary>
	private void buttonPrint_Click(object sender, EventArgs e)
	{
		this.PrintItem(this.printable, false, true);
	}

	private void buttonPrintPreview_Click(object sender, EventArgs e)
	{
		this.PrintItem(this.printable, true, false);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// The zoom spinner steps by 5 within 10 to 400. The print panel sits in main column 2 and
	/// spans all 8 rows, beside the three labelled groups in column 0.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
		this.lineLabelOrientation = new LineLabel();
		this.tableLayoutPanelOrientation = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonPortrait = new System.Windows.Forms.RadioButton();
		this.radioButtonLandscape = new System.Windows.Forms.RadioButton();
		this.lineLabelScaling = new LineLabel();
		this.tableLayoutPanelScaling = new System.Windows.Forms.TableLayoutPanel();
		this.radioButtonZoom = new System.Windows.Forms.RadioButton();
		this.radioButtonFitToPages = new System.Windows.Forms.RadioButton();
		this.labelWide = new System.Windows.Forms.Label();
		this.numericUpDownFitToPagesWide = new System.Windows.Forms.NumericUpDown();
		this.numericUpDownZoom = new System.Windows.Forms.NumericUpDown();
		this.numericUpDownFitToPagesTall = new System.Windows.Forms.NumericUpDown();
		this.labelTall = new System.Windows.Forms.Label();
		this.lineLabelOptions = new LineLabel();
		this.tableLayoutPanelOptions = new System.Windows.Forms.TableLayoutPanel();
		this.labelFirstPageNumber = new System.Windows.Forms.Label();
		this.textBoxFirstPageNumber = new System.Windows.Forms.TextBox();
		this.tableLayoutPanelPrint = new System.Windows.Forms.TableLayoutPanel();
		this.buttonPrint = new System.Windows.Forms.Button();
		this.buttonPrintPreview = new System.Windows.Forms.Button();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelOrientation.SuspendLayout();
		this.tableLayoutPanelScaling.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownFitToPagesWide)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownZoom)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownFitToPagesTall)).BeginInit();
		this.tableLayoutPanelOptions.SuspendLayout();
		this.tableLayoutPanelPrint.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOrientation, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOrientation, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelScaling, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelScaling, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOptions, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOptions, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelPrint, 2, 0);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(372, 220);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// lineLabelOrientation
		// 
		this.lineLabelOrientation.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
		this.lineLabelOrientation.Location = new System.Drawing.Point(11, 8);
		this.lineLabelOrientation.Name = "lineLabelOrientation";
		this.lineLabelOrientation.Size = new System.Drawing.Size(362, 13);
		this.lineLabelOrientation.TabIndex = 0;
		this.lineLabelOrientation.TabStop = false;
		this.lineLabelOrientation.Text = "Orientation";
		// 
		// tableLayoutPanelOrientation
		// 
		this.tableLayoutPanelOrientation.AutoSize = true;
		this.tableLayoutPanelOrientation.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOrientation.ColumnCount = 3;
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonPortrait, 0, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonLandscape, 2, 0);
		this.tableLayoutPanelOrientation.Location = new System.Drawing.Point(11, 27);
		this.tableLayoutPanelOrientation.Name = "tableLayoutPanelOrientation";
		this.tableLayoutPanelOrientation.RowCount = 1;
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelOrientation.Size = new System.Drawing.Size(173, 23);
		this.tableLayoutPanelOrientation.TabIndex = 1;
		// 
		// radioButtonPortrait
		// 
		this.radioButtonPortrait.AutoSize = true;
		this.radioButtonPortrait.Location = new System.Drawing.Point(3, 3);
		this.radioButtonPortrait.Name = "radioButtonPortrait";
		this.radioButtonPortrait.Size = new System.Drawing.Size(58, 17);
		this.radioButtonPortrait.TabIndex = 0;
		this.radioButtonPortrait.TabStop = true;
		this.radioButtonPortrait.Text = "Por&trait";
		this.radioButtonPortrait.UseVisualStyleBackColor = true;
		this.radioButtonPortrait.CheckedChanged += new System.EventHandler(this.radioButtonFitToPages_CheckedChanged);
        // 
        // radioButtonLandscape
        // 
        this.radioButtonLandscape.AutoSize = true;
        this.radioButtonLandscape.Location = new System.Drawing.Point(92, 3);
        this.radioButtonLandscape.Name = "radioButtonLandscape";
        this.radioButtonLandscape.Size = new System.Drawing.Size(78, 17);
        this.radioButtonLandscape.TabIndex = 1;
        this.radioButtonLandscape.TabStop = true;
        this.radioButtonLandscape.Text = "&Landscape";
        this.radioButtonLandscape.UseVisualStyleBackColor = true;
        this.radioButtonLandscape.CheckedChanged += new System.EventHandler(this.radioButtonFitToPages_CheckedChanged);
        // 
        // lineLabelScaling
        // 
        this.lineLabelScaling.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
        this.lineLabelScaling.Location = new System.Drawing.Point(11, 66);
        this.lineLabelScaling.Name = "lineLabelScaling";
        this.lineLabelScaling.Size = new System.Drawing.Size(362, 13);
        this.lineLabelScaling.TabIndex = 2;
        this.lineLabelScaling.TabStop = false;
        this.lineLabelScaling.Text = "Scaling";
        // 
        // tableLayoutPanelScaling
        // 
        this.tableLayoutPanelScaling.AutoSize = true;
        this.tableLayoutPanelScaling.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelScaling.ColumnCount = 3;
        this.tableLayoutPanelScaling.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelScaling.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelScaling.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelScaling.Controls.Add(this.radioButtonZoom, 0, 0);
        this.tableLayoutPanelScaling.Controls.Add(this.radioButtonFitToPages, 0, 2);
        this.tableLayoutPanelScaling.Controls.Add(this.labelWide, 2, 2);
        this.tableLayoutPanelScaling.Controls.Add(this.numericUpDownFitToPagesWide, 1, 2);
        this.tableLayoutPanelScaling.Controls.Add(this.numericUpDownZoom, 1, 0);
        this.tableLayoutPanelScaling.Controls.Add(this.numericUpDownFitToPagesTall, 1, 3);
        this.tableLayoutPanelScaling.Controls.Add(this.labelTall, 2, 3);
        this.tableLayoutPanelScaling.Location = new System.Drawing.Point(11, 85);
        this.tableLayoutPanelScaling.Name = "tableLayoutPanelScaling";
        this.tableLayoutPanelScaling.RowCount = 4;
        this.tableLayoutPanelScaling.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelScaling.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelScaling.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelScaling.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelScaling.Size = new System.Drawing.Size(190, 83);
        this.tableLayoutPanelScaling.TabIndex = 3;
        // 
        // radioButtonZoom
        // 
        this.radioButtonZoom.AutoSize = true;
        this.radioButtonZoom.Location = new System.Drawing.Point(3, 3);
        this.radioButtonZoom.Name = "radioButtonZoom";
        this.radioButtonZoom.Size = new System.Drawing.Size(55, 17);
        this.radioButtonZoom.TabIndex = 0;
        this.radioButtonZoom.TabStop = true;
        this.radioButtonZoom.Text = "&Zoom:";
        this.radioButtonZoom.UseVisualStyleBackColor = true;
        this.radioButtonZoom.CheckedChanged += new System.EventHandler(this.radioButtonFitToPages_CheckedChanged);
        // 
        // radioButtonFitToPages
        // 
        this.radioButtonFitToPages.AutoSize = true;
        this.radioButtonFitToPages.Location = new System.Drawing.Point(3, 34);
        this.radioButtonFitToPages.Name = "radioButtonFitToPages";
        this.radioButtonFitToPages.Size = new System.Drawing.Size(83, 17);
        this.radioButtonFitToPages.TabIndex = 2;
        this.radioButtonFitToPages.TabStop = true;
        this.radioButtonFitToPages.Text = "&Fit to pages:";
        this.radioButtonFitToPages.UseVisualStyleBackColor = true;
        this.radioButtonFitToPages.CheckedChanged += new System.EventHandler(this.radioButtonFitToPages_CheckedChanged);
        // 
        // labelWide
        // 
        this.labelWide.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelWide.AutoSize = true;
        this.labelWide.Location = new System.Drawing.Point(158, 37);
        this.labelWide.Name = "labelWide";
        this.labelWide.Size = new System.Drawing.Size(29, 13);
        this.labelWide.TabIndex = 4;
        this.labelWide.Text = "wide";
        // 
        // numericUpDownFitToPagesWide
        // 
        this.numericUpDownFitToPagesWide.Location = new System.Drawing.Point(92, 34);
        this.numericUpDownFitToPagesWide.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
        this.numericUpDownFitToPagesWide.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
        this.numericUpDownFitToPagesWide.Name = "numericUpDownFitToPagesWide";
        this.numericUpDownFitToPagesWide.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownFitToPagesWide.TabIndex = 3;
        this.numericUpDownFitToPagesWide.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
        // 
        // numericUpDownZoom
        // 
        this.numericUpDownZoom.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
        this.numericUpDownZoom.Location = new System.Drawing.Point(92, 3);
        this.numericUpDownZoom.Maximum = new decimal(new int[] {
            400,
            0,
            0,
            0});
        this.numericUpDownZoom.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
        this.numericUpDownZoom.Name = "numericUpDownZoom";
        this.numericUpDownZoom.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownZoom.TabIndex = 1;
        this.numericUpDownZoom.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
        // 
        // numericUpDownFitToPagesTall
        // 
        this.numericUpDownFitToPagesTall.Location = new System.Drawing.Point(92, 60);
        this.numericUpDownFitToPagesTall.Maximum = new decimal(new int[] {
            32767,
            0,
            0,
            0});
        this.numericUpDownFitToPagesTall.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
        this.numericUpDownFitToPagesTall.Name = "numericUpDownFitToPagesTall";
        this.numericUpDownFitToPagesTall.Size = new System.Drawing.Size(60, 20);
        this.numericUpDownFitToPagesTall.TabIndex = 5;
        this.numericUpDownFitToPagesTall.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
        // 
        // labelTall
        // 
        this.labelTall.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelTall.AutoSize = true;
        this.labelTall.Location = new System.Drawing.Point(158, 63);
        this.labelTall.Name = "labelTall";
        this.labelTall.Size = new System.Drawing.Size(20, 13);
        this.labelTall.TabIndex = 6;
        this.labelTall.Text = "tall";
        // 
        // lineLabelOptions
        // 
        this.lineLabelOptions.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
        this.lineLabelOptions.Location = new System.Drawing.Point(11, 184);
        this.lineLabelOptions.Name = "lineLabelOptions";
        this.lineLabelOptions.Size = new System.Drawing.Size(362, 13);
        this.lineLabelOptions.TabIndex = 4;
        this.lineLabelOptions.TabStop = false;
        this.lineLabelOptions.Text = "Options";
        // 
        // tableLayoutPanelOptions
        // 
        this.tableLayoutPanelOptions.AutoSize = true;
        this.tableLayoutPanelOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanelOptions.ColumnCount = 3;
        this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanelOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
        this.tableLayoutPanelOptions.Controls.Add(this.labelFirstPageNumber, 0, 0);
        this.tableLayoutPanelOptions.Controls.Add(this.textBoxFirstPageNumber, 1, 0);
        this.tableLayoutPanelOptions.Location = new System.Drawing.Point(11, 203);
        this.tableLayoutPanelOptions.Name = "tableLayoutPanelOptions";
        this.tableLayoutPanelOptions.RowCount = 1;
        this.tableLayoutPanelOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelOptions.Size = new System.Drawing.Size(186, 26);
        this.tableLayoutPanelOptions.TabIndex = 5;
        // 
        // labelFirstPageNumber
        // 
        this.labelFirstPageNumber.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.labelFirstPageNumber.AutoSize = true;
        this.labelFirstPageNumber.Location = new System.Drawing.Point(3, 6);
        this.labelFirstPageNumber.Name = "labelFirstPageNumber";
        this.labelFirstPageNumber.Size = new System.Drawing.Size(94, 13);
        this.labelFirstPageNumber.TabIndex = 0;
        this.labelFirstPageNumber.Text = "Fi&rst page number:";
        // 
        // textBoxFirstPageNumber
        // 
        this.textBoxFirstPageNumber.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.textBoxFirstPageNumber.Location = new System.Drawing.Point(103, 3);
        this.textBoxFirstPageNumber.Name = "textBoxFirstPageNumber";
        this.textBoxFirstPageNumber.Size = new System.Drawing.Size(60, 20);
        this.textBoxFirstPageNumber.TabIndex = 1;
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
        this.tableLayoutPanelMain.SetRowSpan(this.tableLayoutPanelPrint, 8);
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
        this.tableLayoutPanelPrint.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanelPrint.Size = new System.Drawing.Size(85, 63);
        this.tableLayoutPanelPrint.TabIndex = 6;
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
        // PanelPageSetupPage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.tableLayoutPanelMain);
        this.Name = "PanelPageSetupPage";
        this.Size = new System.Drawing.Size(480, 480);
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelMain.PerformLayout();
        this.tableLayoutPanelOrientation.ResumeLayout(false);
        this.tableLayoutPanelOrientation.PerformLayout();
        this.tableLayoutPanelScaling.ResumeLayout(false);
        this.tableLayoutPanelScaling.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFitToPagesWide)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownZoom)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFitToPagesTall)).EndInit();
        this.tableLayoutPanelOptions.ResumeLayout(false);
        this.tableLayoutPanelOptions.PerformLayout();
        this.tableLayoutPanelPrint.ResumeLayout(false);
        this.tableLayoutPanelPrint.PerformLayout();
        this.ResumeLayout(false);

	}

	/// <summary>
	/// This field is null until SetPrintable supplies a target, and every edit is skipped while it
	/// is null.
	/// </summary>
	private IPrintable printable;
	/// <summary>
	/// Each NumericInput wraps the control named without the trailing underscore. Apply sets its
	/// text, and OnAction reads its parsed integer.
	/// </summary>
	private NumericInput numericUpDownZoom_;
	private NumericInput numericUpDownFitToPagesWide_;
	private NumericInput numericUpDownFitToPagesTall_;
	private NumericInput textBoxFirstPageNumber_;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
	private LineLabel lineLabelOrientation;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOrientation;
	private System.Windows.Forms.RadioButton radioButtonPortrait;
	private System.Windows.Forms.RadioButton radioButtonLandscape;
	private LineLabel lineLabelScaling;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelScaling;
	private System.Windows.Forms.RadioButton radioButtonZoom;
	private System.Windows.Forms.RadioButton radioButtonFitToPages;
	private System.Windows.Forms.Label labelWide;
	private System.Windows.Forms.Label labelTall;
	private LineLabel lineLabelOptions;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOptions;
	private System.Windows.Forms.Label labelFirstPageNumber;
	private System.Windows.Forms.TextBox textBoxFirstPageNumber;
	private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPrint;
	private System.Windows.Forms.Button buttonPrint;
	private System.Windows.Forms.Button buttonPrintPreview;
	private System.Windows.Forms.NumericUpDown numericUpDownFitToPagesWide;
	private System.Windows.Forms.NumericUpDown numericUpDownFitToPagesTall;
	private System.Windows.Forms.NumericUpDown numericUpDownZoom;
}
