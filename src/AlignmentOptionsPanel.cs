/*
 * Three WinForms user controls for editing cell formatting, built on a shared base panel that
 * holds a workbook set context and a lazily created ErrorProvider. The base wraps each user
 * action, validation and apply step in a lock taken and released through the context, and shows
 * any exception through the context instead of rethrowing it. Two flags guard against re-entry:
 * HandleAction does nothing while an apply is updating, and RunGuarded does nothing while
 * validation runs. The alignment and border panels build their controls first and then give them
 * to a binder, which receives its formatting source later through UpdateVisibility or
 * UpdateBorders.
 */
using System.ComponentModel;

internal class AlignmentOptionsPanel : OptionsPanelBase 
{
	#region Constructor
	/// <summary>
	/// Chains with a null context, so GetContext returns null for a panel built this way, and the
	/// binder is given that null.
	/// </summary>
	public AlignmentOptionsPanel ()
		: this (null)
	{
	}

	internal AlignmentOptionsPanel (WorkbookSetContext context): base (context)
	{
		InitializeComponent ();
		// The binder must be built after InitializeComponent, because the control fields it
		// receives are null until then.
		alignmentBinder = new ValidatedControlBinder.AlignmentBinder (GetContext (), this, GetErrorProvider (), listBoxHorizontal, listBoxVertical, radioButtonOrientHorz, radioButtonOrientUp, 
			radioButtonOrientDown, radioButtonOrientVert, numericUpDownOrientCustom, checkBoxWrapText, checkBoxMergeCells);
	}
	#endregion

	#region Methods
	/// <summary>
	/// Shows only the controls the source supports, then gives the source to the binder once
	/// visibility is settled.
	/// </summary>
	internal void UpdateVisibility (AlignmentFormatting.AlignmentSource source)
	{
		labelHorizontal.Visible = source.IsApplicable ();
		labelVertical.Visible = source.IsApplicable ();
		listBoxHorizontal.Visible = source.IsApplicable ();
		listBoxVertical.Visible = source.IsApplicable ();

		// Row 2 of the main table is the 10-pixel spacer below the list boxes; a height of 0
		// closes the gap they leave when hidden.
		if (!source.IsApplicable ())
			tableLayoutPanelMain.RowStyles[2].Height = 0;

		tableLayoutPanelOrientCustom.Visible = source.CanSetOrientation ();
		checkBoxMergeCells.Visible = source.CanMergeCells ();
		checkBoxWrapText.Visible = source.CanWrapText ();
		// The heading stays visible while either check box is shown.
		lineLabelTextOptions.Visible = source.CanMergeCells () || source.CanWrapText ();
		alignmentBinder.SetSource (source);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetTitle ()
	{
		return "Select alignment options";
	}
	#endregion

	#region Dispose / InitializeComponent
	/// <summary>
	/// The base Dispose also disposes the error provider, if one was created.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The main table has two 50% columns with a 5-pixel gap column between them. Its rows hold the
	/// labels, the list boxes, a spacer, the orientation heading and group, a spacer, and the text
	/// options heading and group. Layout is suspended until every child is placed. The
	/// NumericUpDown's BeginInit/EndInit bracket its bounds: the decimal with the sign bit set in
	/// its flags word is -90, so the range is -90 to 90.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel ();
		this.labelHorizontal = new System.Windows.Forms.Label ();
		this.labelVertical = new System.Windows.Forms.Label ();
		this.listBoxHorizontal = new System.Windows.Forms.ListBox ();
		this.listBoxVertical = new System.Windows.Forms.ListBox ();
		this.lineLabelTextOptions = new LineLabel ();
		this.tableLayoutPanelTextOptions = new System.Windows.Forms.TableLayoutPanel ();
		this.checkBoxMergeCells = new System.Windows.Forms.CheckBox ();
		this.checkBoxWrapText = new System.Windows.Forms.CheckBox ();
		this.lineLabelOrientation = new LineLabel ();
		this.tableLayoutPanelOrientation = new System.Windows.Forms.TableLayoutPanel ();
		this.radioButtonOrientHorz = new System.Windows.Forms.RadioButton ();
		this.radioButtonOrientDown = new System.Windows.Forms.RadioButton ();
		this.radioButtonOrientUp = new System.Windows.Forms.RadioButton ();
		this.radioButtonOrientVert = new System.Windows.Forms.RadioButton ();
		this.tableLayoutPanelOrientCustom = new System.Windows.Forms.TableLayoutPanel ();
		this.label1 = new System.Windows.Forms.Label ();
		this.numericUpDownOrientCustom = new System.Windows.Forms.NumericUpDown ();

		this.tableLayoutPanelMain.SuspendLayout ();
		this.tableLayoutPanelTextOptions.SuspendLayout ();
		this.tableLayoutPanelOrientation.SuspendLayout ();
		this.tableLayoutPanelOrientCustom.SuspendLayout ();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownOrientCustom)).BeginInit();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 50F));
		this.tableLayoutPanelMain.Controls.Add(this.labelHorizontal, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelVertical, 2, 0);
		this.tableLayoutPanelMain.Controls.Add(this.listBoxHorizontal, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.listBoxVertical, 2, 1);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelTextOptions, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTextOptions, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelOrientation, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelOrientation, 0, 4);
		this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.MinimumSize = new System.Drawing.Size(320, 220);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
		this.tableLayoutPanelMain.RowCount = 8;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// labelHorizontal
		// 
		this.labelHorizontal.AutoSize = true;
		this.labelHorizontal.Location = new System.Drawing.Point(11, 8);
		this.labelHorizontal.Name = "labelHorizontal";
		this.labelHorizontal.Size = new System.Drawing.Size(57, 13);
		this.labelHorizontal.TabIndex = 0;
		this.labelHorizontal.Text = "&Horizontal:";
		// 
		// labelVertical
		// 
		this.labelVertical.AutoSize = true;
		this.labelVertical.Location = new System.Drawing.Point(245, 8);
		this.labelVertical.Name = "labelVertical";
		this.labelVertical.Size = new System.Drawing.Size(45, 13);
		this.labelVertical.TabIndex = 2;
		this.labelVertical.Text = "&Vertical:";
		// 
		// listBoxHorizontal
		// 
		this.listBoxHorizontal.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.listBoxHorizontal.FormattingEnabled = true;
		this.listBoxHorizontal.Location = new System.Drawing.Point(11, 24);
		this.listBoxHorizontal.Name = "listBoxHorizontal";
		this.listBoxHorizontal.ScrollAlwaysVisible = true;
		this.listBoxHorizontal.Size = new System.Drawing.Size(223, 108);
		this.listBoxHorizontal.TabIndex = 1;
		// 
		// listBoxVertical
		// 
		this.listBoxVertical.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.listBoxVertical.FormattingEnabled = true;
		this.listBoxVertical.Location = new System.Drawing.Point(245, 24);
		this.listBoxVertical.Name = "listBoxVertical";
		this.listBoxVertical.ScrollAlwaysVisible = true;
		this.listBoxVertical.Size = new System.Drawing.Size(224, 108);
		this.listBoxVertical.TabIndex = 3;
		// 
		// lineLabelTextOptions
		// 
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelTextOptions, 3);
		this.lineLabelTextOptions.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelTextOptions.Location = new System.Drawing.Point(11, 245);
		this.lineLabelTextOptions.Name = "lineLabelTextOptions";
		this.lineLabelTextOptions.Size = new System.Drawing.Size(458, 15);
		this.lineLabelTextOptions.TabIndex = 6;
		this.lineLabelTextOptions.TabStop = false;
		this.lineLabelTextOptions.Text = "Text options";
		// 
		// tableLayoutPanelTextOptions
		// 
		this.tableLayoutPanelTextOptions.AutoSize = true;
		this.tableLayoutPanelTextOptions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelTextOptions.ColumnCount = 2;
		this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelTextOptions, 3);
		this.tableLayoutPanelTextOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTextOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
		this.tableLayoutPanelTextOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelTextOptions.Controls.Add(this.checkBoxMergeCells, 0, 0);
		this.tableLayoutPanelTextOptions.Controls.Add(this.checkBoxWrapText, 0, 0);
		this.tableLayoutPanelTextOptions.Location = new System.Drawing.Point(11, 266);
		this.tableLayoutPanelTextOptions.Name = "tableLayoutPanelTextOptions";
		this.tableLayoutPanelTextOptions.RowCount = 1;
		this.tableLayoutPanelTextOptions.RowStyles.Add(new System.Windows.Forms.RowStyle());
		this.tableLayoutPanelTextOptions.Size = new System.Drawing.Size(164, 23);
		this.tableLayoutPanelTextOptions.TabIndex = 7;
		// 
		// checkBoxMergeCells
		// 
		this.checkBoxMergeCells.AutoSize = true;
		this.checkBoxMergeCells.Location = new System.Drawing.Point(81, 3);
		this.checkBoxMergeCells.Name = "checkBoxMergeCells";
		this.checkBoxMergeCells.Size = new System.Drawing.Size(80, 17);
		this.checkBoxMergeCells.TabIndex = 1;
		this.checkBoxMergeCells.Text = "&Merge cells";
		this.checkBoxMergeCells.UseVisualStyleBackColor = true;
		// 
		// checkBoxWrapText
		// 
		this.checkBoxWrapText.AutoSize = true;
		this.checkBoxWrapText.Location = new System.Drawing.Point(3, 3);
		this.checkBoxWrapText.Name = "checkBoxWrapText";
		this.checkBoxWrapText.Size = new System.Drawing.Size(72, 17);
		this.checkBoxWrapText.TabIndex = 0;
		this.checkBoxWrapText.Text = "&Wrap text";
		this.checkBoxWrapText.UseVisualStyleBackColor = true;
		// 
		// lineLabelOrientation
		// 
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelOrientation, 3);
		this.lineLabelOrientation.Dock = System.Windows.Forms.DockStyle.Top;
		this.lineLabelOrientation.Location = new System.Drawing.Point(11, 148);
		this.lineLabelOrientation.Name = "lineLabelOrientation";
		this.lineLabelOrientation.Size = new System.Drawing.Size(458, 15);
		this.lineLabelOrientation.TabIndex = 4;
		this.lineLabelOrientation.TabStop = false;
		this.lineLabelOrientation.Text = "Orientation";
		// 
		// tableLayoutPanelOrientation
		// 
		this.tableLayoutPanelOrientation.AutoSize = true;
		this.tableLayoutPanelOrientation.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOrientation.ColumnCount = 4;
		this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelOrientation, 3);
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientation.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientHorz, 0, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientDown, 2, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientUp, 1, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.radioButtonOrientVert, 3, 0);
		this.tableLayoutPanelOrientation.Controls.Add(this.tableLayoutPanelOrientCustom, 0, 2);
		this.tableLayoutPanelOrientation.Location = new System.Drawing.Point(11, 169);
		this.tableLayoutPanelOrientation.Name = "tableLayoutPanelOrientation";
		this.tableLayoutPanelOrientation.RowCount = 3;
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle ());
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 5F));
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle ());
		this.tableLayoutPanelOrientation.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelOrientation.Size = new System.Drawing.Size(294, 60);
		this.tableLayoutPanelOrientation.TabIndex = 5;
		// 
		// radioButtonOrientHorz
		// 
		this.radioButtonOrientHorz.AutoSize = true;
		this.radioButtonOrientHorz.Location = new System.Drawing.Point(3, 3);
		this.radioButtonOrientHorz.Name = "radioButtonOrientHorz";
		this.radioButtonOrientHorz.Size = new System.Drawing.Size(72, 17);
		this.radioButtonOrientHorz.TabIndex = 0;
		this.radioButtonOrientHorz.TabStop = true;
		this.radioButtonOrientHorz.Text = "H&orizontal";
		this.radioButtonOrientHorz.UseVisualStyleBackColor = true;
		// 
		// radioButtonOrientDown
		// 
		this.radioButtonOrientDown.AutoSize = true;
		this.radioButtonOrientDown.Location = new System.Drawing.Point(149, 3);
		this.radioButtonOrientDown.Name = "radioButtonOrientDown";
		this.radioButtonOrientDown.Size = new System.Drawing.Size(76, 17);
		this.radioButtonOrientDown.TabIndex = 2;
		this.radioButtonOrientDown.TabStop = true;
		this.radioButtonOrientDown.Text = "&Downward";
		this.radioButtonOrientDown.UseVisualStyleBackColor = true;
		// 
		// radioButtonOrientUp
		// 
		this.radioButtonOrientUp.AutoSize = true;
		this.radioButtonOrientUp.Location = new System.Drawing.Point(81, 3);
		this.radioButtonOrientUp.Name = "radioButtonOrientUp";
		this.radioButtonOrientUp.Size = new System.Drawing.Size(62, 17);
		this.radioButtonOrientUp.TabIndex = 1;
		this.radioButtonOrientUp.TabStop = true;
		this.radioButtonOrientUp.Text = "Upw&ard";
		this.radioButtonOrientUp.UseVisualStyleBackColor = true;
		// 
		// radioButtonOrientVert
		// 
		this.radioButtonOrientVert.AutoSize = true;
		this.radioButtonOrientVert.Location = new System.Drawing.Point(231, 3);
		this.radioButtonOrientVert.Name = "radioButtonOrientVert";
		this.radioButtonOrientVert.Size = new System.Drawing.Size(60, 17);
		this.radioButtonOrientVert.TabIndex = 3;
		this.radioButtonOrientVert.TabStop = true;
		this.radioButtonOrientVert.Text = "V&ertical";
		this.radioButtonOrientVert.UseVisualStyleBackColor = true;
		// 
		// tableLayoutPanelOrientCustom
		// 
		this.tableLayoutPanelOrientCustom.AutoSize = true;
		this.tableLayoutPanelOrientCustom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelOrientCustom.ColumnCount = 2;
		this.tableLayoutPanelOrientation.SetColumnSpan(this.tableLayoutPanelOrientCustom, 4);
		this.tableLayoutPanelOrientCustom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientCustom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelOrientCustom.Controls.Add(this.label1, 0, 0);
		this.tableLayoutPanelOrientCustom.Controls.Add(this.numericUpDownOrientCustom, 1, 0);
		this.tableLayoutPanelOrientCustom.Location = new System.Drawing.Point(3, 31);
		this.tableLayoutPanelOrientCustom.Name = "tableLayoutPanelOrientCustom";
		this.tableLayoutPanelOrientCustom.RowCount = 1;
		this.tableLayoutPanelOrientCustom.RowStyles.Add(new System.Windows.Forms.RowStyle ());
		this.tableLayoutPanelOrientCustom.Size = new System.Drawing.Size(136, 26);
		this.tableLayoutPanelOrientCustom.TabIndex = 4;
		// 
		// label1
		// 
		this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(3, 6);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(74, 13);
		this.label1.TabIndex = 0;
		this.label1.Text = "C&ustom angle:";
		// 
		// numericUpDownOrientCustom
		// 
		this.numericUpDownOrientCustom.Location = new System.Drawing.Point(83, 3);
		this.numericUpDownOrientCustom.Maximum = new decimal (new int[] {90, 0, 0, 0});
		this.numericUpDownOrientCustom.Minimum = new decimal (new int[] {90, 0, 0, System.Int32.MinValue});
		this.numericUpDownOrientCustom.Name = "numericUpDownOrientCustom";
		this.numericUpDownOrientCustom.Size = new System.Drawing.Size(50, 20);
		this.numericUpDownOrientCustom.TabIndex = 1;
		// 
		// PanelAlignment
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelAlignment";
		this.Size = new System.Drawing.Size(480, 480);
		
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelTextOptions.ResumeLayout(false);
		this.tableLayoutPanelTextOptions.PerformLayout();
		this.tableLayoutPanelOrientation.ResumeLayout(false);
		this.tableLayoutPanelOrientation.PerformLayout();
		this.tableLayoutPanelOrientCustom.ResumeLayout(false);
		this.tableLayoutPanelOrientCustom.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownOrientCustom)).EndInit();
		this.ResumeLayout(false);
	}
	#endregion
	#region Variables

    /// <summary>
    /// Created once in the constructor and given each new source by UpdateVisibility.
    /// </summary>
    private ValidatedControlBinder.AlignmentBinder alignmentBinder;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private System.Windows.Forms.Label labelHorizontal;
    private System.Windows.Forms.Label labelVertical;
    private System.Windows.Forms.ListBox listBoxHorizontal;
    private System.Windows.Forms.ListBox listBoxVertical;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTextOptions;
    private System.Windows.Forms.CheckBox checkBoxMergeCells;
    private System.Windows.Forms.CheckBox checkBoxWrapText;
    private LineLabel lineLabelTextOptions;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOrientation;
    private System.Windows.Forms.NumericUpDown numericUpDownOrientCustom;
    private System.Windows.Forms.RadioButton radioButtonOrientVert;
    private System.Windows.Forms.RadioButton radioButtonOrientDown;
    private System.Windows.Forms.RadioButton radioButtonOrientUp;
    private System.Windows.Forms.RadioButton radioButtonOrientHorz;
    private LineLabel lineLabelOrientation;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOrientCustom;
    private System.Windows.Forms.Label label1;
	#endregion
}

/// <summary>
/// Holds the context and the re-entry flags, and routes control events through locked,
/// exception-reporting wrappers to the virtual hooks Apply, OnAction and Validate.
/// </summary>
internal class OptionsPanelBase : System.Windows.Forms.UserControl {
    public OptionsPanelBase() {
    }
    internal OptionsPanelBase(WorkbookSetContext setContext) {
        this.context = setContext;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal SelectionState GetActiveValidator() {
        // Reached through the context's command manager, so the panel needs a non-null context.
        return this.GetCommandManager().ActiveValidator;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal SpreadsheetGear.Commands.CommandManager GetCommandManager() {
        return this.GetContext().GetCommandManager();
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual System.Windows.Forms.IButtonControl GetDefaultButton() {
        return null;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal System.Windows.Forms.ErrorProvider GetErrorProvider() {
        // Built once on first use and shared by every binding that CreateValidatorPair and
        // CreateRangeValidator make. Its ContainerControl is this panel.
        if (this.errorProvider == null) {
            this.errorProvider = new System.Windows.Forms.ErrorProvider();
            ((System.ComponentModel.ISupportInitialize)this.errorProvider).BeginInit();
            this.errorProvider.ContainerControl = this;
            ((System.ComponentModel.ISupportInitialize)this.errorProvider).EndInit();
        }
        return this.errorProvider;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsUpdating() {
        return this.updating;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetUpdating(bool value) {
        this.updating = value;
    }
    /// <summary>
    /// Subclasses override this; the base answers Bucket.Four.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual Bucket GetPanelMode() {
        return Bucket.Four;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal SelectionCommands GetViewState() {
        return this.GetContext().GetSelectionTracker();
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal virtual string GetTitle() {
        return null;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal WorkbookSetContext GetContext() {
        return this.context;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsValidating() {
        return this.validating;
    }
    /// <summary>
    /// Empty hook that CreateRangeValidator passes to each NumericInput as its change handler.
    /// </summary>
    internal virtual void HandleChange(object sender, ChangeEventArgs e) {
    }
    internal TextBoxBinding CreateValidator(System.Windows.Forms.Control A_0, bool A_1) {
        // Passes A_0 as both controls of the pair.
        return this.CreateValidatorPair(A_0, A_0, A_1);
    }
    internal TextBoxBinding CreateValidatorPair(System.Windows.Forms.Control A_0, System.Windows.Forms.Control A_1, bool A_2) {
        // The binding reports validation to HandleValidating and actions to HandleEvent.
        return new TextBoxBinding(this.GetContext(), this.GetErrorProvider(), A_0, A_1, new CancelEventHandler(this.HandleValidating), new ActionHandler(this.HandleEvent), A_2);
    }
    internal NumericInput CreateRangeValidator(System.Windows.Forms.Control control, Tone tone, double minimum, double maximum) {
        return new NumericInput(this.GetContext(), this.GetErrorProvider(), control, control, new ChangeHandler(this.HandleChange), new ActionHandler(this.HandleEvent), tone, minimum, maximum);
    }
    protected override void Dispose(bool disposing) {
        if (disposing && (this.errorProvider != null)) {
            this.errorProvider.Dispose();
        }
        base.Dispose(disposing);
    }
    internal virtual void OnComboDropDown(object sender, System.EventArgs e) {
        // LimitDropDownItems attaches this to each combo box it is given.
        ControlHelper.AdjustDropDownWidth(sender as System.Windows.Forms.ComboBox, null, 320);
    }
    internal virtual void UpdateEnabled() {
        // The panel stays disabled while the context has pending notifications.
        base.Enabled = !this.GetContext().HasPendingNotifications();
    }
    internal bool ExecuteCommand(SpreadsheetGear.Commands.Command command) {
        // UseIntegration is set only for commands whose type full name contains that namespace;
        // other commands run as given. The method returns the command manager's result.
        if (command.GetType().FullName.Contains("SpreadsheetGear.Windows.Controls")) {
            command.UseIntegration = true;
        }
        return this.GetCommandManager().Execute(command);
    }
    internal void BeginOperation() {
        this.GetContext().AcquireLock();
    }
    internal void LimitDropDownItems(System.Windows.Forms.ListControl control, int maxItems) {
        // ListControls that are not ComboBoxes are left unchanged. Each call adds another DropDown
        // handler, so two calls on one box attach it twice.
        System.Windows.Forms.ComboBox box = control as System.Windows.Forms.ComboBox;
        if (box != null) {
            box.MaxDropDownItems = maxItems;
            box.DropDown += new System.EventHandler(this.OnComboDropDown);
        }
    }
    /// <summary>
    /// Skipped while validating. The updating flag makes HandleAction ignore control events raised
    /// while Apply writes to the controls. Errors are shown and swallowed. Here the flag is cleared
    /// before the lock is released.
    /// </summary>
    internal virtual void RunGuarded() {
        if (!this.IsValidating()) {
            this.updating = true;
            this.BeginOperation();
            try {
                this.Apply();
                this.UpdateEnabled();
            }
            catch (System.Exception exception) {
                this.GetContext().ShowException(exception);
            }
            finally {
                this.updating = false;
                this.EndOperation();
            }
        }
    }
    /// <summary>
    /// Empty by default; RunGuarded calls it under the lock.
    /// </summary>
    internal virtual void Apply() {
    }
    internal void PrintItem(SpreadsheetGear.IPrintable printable, bool A_1, bool A_2) {
        // The print command takes a list, so the single item is wrapped in a list with a capacity
        // of 1; A_1 and A_2 pass through unchanged.
        System.Collections.Generic.List<SpreadsheetGear.IPrintable> collection = new System.Collections.Generic.List<SpreadsheetGear.IPrintable>(1);
        collection.Add(printable);
        this.ExecuteCommand(this.GetCommandManager().CreateCommandPrint(collection, A_1, A_2));
    }
    internal void EndOperation() {
        this.GetContext().ReleaseLock5();
    }
    /// <summary>
    /// If OnAction throws, UpdateEnabled is skipped, but the lock is still released.
    /// </summary>
    internal void HandleAction(object sender) {
        if (!this.IsUpdating()) {
            this.BeginOperation();
            try {
                this.OnAction(sender);
                this.UpdateEnabled();
            }
            catch (System.Exception exception) {
                this.GetContext().ShowException(exception);
            }
            finally {
                this.EndOperation();
            }
        }
    }
    internal virtual void OnAction(object sender) {
    }
    /// <summary>
    /// Adapts the EventHandler signature so bindings can call HandleAction.
    /// </summary>
    internal void HandleEvent(object sender, System.EventArgs e) {
        this.HandleAction(sender);
    }
    internal void HandleValidating(object sender, System.ComponentModel.CancelEventArgs e) {
        this.validating = true;
        this.BeginOperation();
        try {
            // If Validate throws, e.Cancel keeps its incoming value and the exception is shown.
            e.Cancel = !this.Validate(sender);
        }
        catch (System.Exception exception) {
            this.GetContext().ShowException(exception);
        }
        finally {
            // The lock is released first: its release refreshes the panel, which must still see
            // the validation running.
            this.EndOperation();
            this.validating = false;
        }
    }
    /// <summary>
    /// By default nothing is rejected, so no validation is cancelled.
    /// </summary>
    internal virtual bool Validate(object A_0) {
        return true;
    }

	#region Variables
    private WorkbookSetContext context;
    private System.Windows.Forms.ErrorProvider errorProvider;
    /// <summary>
    /// True only inside RunGuarded; HandleAction checks it.
    /// </summary>
    private bool updating;
    /// <summary>
    /// True only inside HandleValidating; RunGuarded checks it.
    /// </summary>
    private bool validating;
    #endregion
}

/// <summary>
/// Border panel that pairs a color swatch with a line style picker, both driven by a BorderBinder.
/// </summary>
internal class BorderOptionsPanel : OptionsPanelBase 
{
	#region Constructor
	public BorderOptionsPanel () : this (null)
	{
	}

	internal BorderOptionsPanel (WorkbookSetContext context) : base (context)
	{
		InitializeComponent();
        // Built after InitializeComponent so the picker fields already exist.
        borderBinder = new ValidatedControlBinder.BorderBinder(GetContext(), this, borderPickerStyle, themeColorPickerColor);
	}
	#endregion

	#region Methods
	/// <summary>
	/// Only forwards the source and edges; unlike the alignment panel, nothing is shown or hidden
	/// here.
	/// </summary>
	internal void UpdateBorders (BorderFormatting.BorderSource source, BorderEdges edges)
	{
		borderBinder.SetSource (source, edges);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override string GetTitle ()
	{
		return "Select border options";
	}
	#endregion

	#region Dispose / InitializeComponent
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The color swatch sits in column 0 and the style picker in column 2, separated by a 10-pixel
	/// column, with their labels in the row above.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel ();
		this.labelColor = new System.Windows.Forms.Label ();
		this.labelStyle = new System.Windows.Forms.Label ();
		this.borderPickerStyle = new BorderStylePicker ();
		this.themeColorPickerColor = new ColorSwatchControl ();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanelMain
		// 
		this.tableLayoutPanelMain.AutoSize = true;
		this.tableLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Absolute, 10F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle ());
		this.tableLayoutPanelMain.Controls.Add(this.labelColor, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelStyle, 2, 0);
		this.tableLayoutPanelMain.Controls.Add(this.borderPickerStyle, 2, 1);
		this.tableLayoutPanelMain.Controls.Add(this.themeColorPickerColor, 0, 1);
		this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
		this.tableLayoutPanelMain.Margin = new System.Windows.Forms.Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(8);
		this.tableLayoutPanelMain.RowCount = 2;
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle ());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle ());
		this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
		this.tableLayoutPanelMain.Size = new System.Drawing.Size(375, 208);
		this.tableLayoutPanelMain.TabIndex = 0;
		// 
		// labelColor
		// 
		this.labelColor.AutoSize = true;
		this.labelColor.Location = new System.Drawing.Point(11, 8);
		this.labelColor.Name = "labelColor";
		this.labelColor.Size = new System.Drawing.Size(34, 13);
		this.labelColor.TabIndex = 0;
		this.labelColor.Text = "&Color:";
		// 
		// labelStyle
		// 
		this.labelStyle.AutoSize = true;
		this.labelStyle.Location = new System.Drawing.Point(214, 8);
		this.labelStyle.Name = "labelStyle";
		this.labelStyle.Size = new System.Drawing.Size(54, 13);
		this.labelStyle.TabIndex = 2;
		this.labelStyle.Text = "Line &style:";
		// 
		// borderPickerStyle
		// 
		this.borderPickerStyle.Location = new System.Drawing.Point(214, 24);
		this.borderPickerStyle.Name = "borderPickerStyle";
		this.borderPickerStyle.Size = new System.Drawing.Size(150, 79);
		this.borderPickerStyle.TabIndex = 3;
		// 
		// themeColorPickerColor
		// 
		this.themeColorPickerColor.Location = new System.Drawing.Point(11, 24);
		this.themeColorPickerColor.Name = "themeColorPickerColor";
		this.themeColorPickerColor.Size = new System.Drawing.Size(187, 173);
		this.themeColorPickerColor.TabIndex = 4;
		this.themeColorPickerColor.Text = "themeColorPicker1";
		// 
		// PanelBorders
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelBorders";
		this.Size = new System.Drawing.Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

	#region Variables
    /// <summary>
    /// Set once in the constructor; UpdateBorders gives it each new source.
    /// </summary>
    private ValidatedControlBinder.BorderBinder borderBinder;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
    private System.Windows.Forms.Label labelStyle;
    private System.Windows.Forms.Label labelColor;
    private BorderStylePicker borderPickerStyle;
    private ColorSwatchControl themeColorPickerColor;
	#endregion
}
