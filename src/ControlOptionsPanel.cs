/*
 * Three WinForms option panels built on OptionsPanelBase work on the current shape selection.
 * ControlOptionsPanel builds a grid of text boxes, spinners and radio buttons and hands them to a
 * ShapeTextAndValueBinder. On each RunGuarded it shows only the rows that the selection's
 * ShapeFlags2 bits allow, then calls Apply on the binder. ProtectionOptionsPanel2 does the same
 * with two check boxes and a ShapeLockBinder. ShapesDebugPanel only stores an IShapes and calls
 * the base RunGuarded. Each constructor runs InitializeComponent before creating its binder,
 * because the binder is given the controls that call creates.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpreadsheetGear.Shapes;

internal class ControlOptionsPanel : OptionsPanelBase
{
	public ControlOptionsPanel() : this(null) { }

	internal ControlOptionsPanel(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();

		// The binder receives the radio buttons in this order: unchecked, checked, indeterminate.
		// The capacity of 3 matches those three buttons.
		List<RadioButton> checkedValueRadioButtons = new List<RadioButton>(3);
		checkedValueRadioButtons.Add(this.radioButtonUnchecked);
		checkedValueRadioButtons.Add(this.radioButtonChecked);
		checkedValueRadioButtons.Add(this.radioButtonIndeterminate);

		// The binder must be created after InitializeComponent, otherwise every control passed
		// here would still be null.
		this._shapeControlsHelper = new ShapeBinderBase.ShapeTextAndValueBinder(
			this.GetContext(),
			this,
			this.GetErrorProvider(),
			this.textBoxText,
			this.textBoxLinkedCell,
			this.textBoxListFillRange,
			this.textBoxDropDownLines,
			this.numericUpDownMinimum,
			this.numericUpDownMaximum,
			this.numericUpDownSmallChange,
			this.numericUpDownLargeChange,
			checkedValueRadioButtons);
	}

	internal override void RunGuarded()
	{
		// Without a shape selection the rows keep whatever visibility they last had, and Apply
		// still runs below.
		if (this.GetActiveValidator().HasShapeSelection)
		{
			ShapeFlags2 supportedProperties = this.GetActiveValidator().GetSelectionKind;

			// Each flag tests one bit of the selection kind. For example, a kind with ScrollValues
			// set but ScrollLargeChange clear shows the scroll table with the large-change spinner
			// disabled.
			bool supportsText = (supportedProperties & ShapeFlags2.Text) != 0;
			bool supportsLinkedCell = (supportedProperties & ShapeFlags2.LinkedCell) != 0;
			bool supportsListFillRange = (supportedProperties & ShapeFlags2.ListFillRange) != 0;
			bool supportsDropDownLines = (supportedProperties & ShapeFlags2.DropDownLines) != 0;
			bool supportsScrollValues = (supportedProperties & ShapeFlags2.ScrollValues) != 0;
			bool supportsScrollLargeChange = (supportedProperties & ShapeFlags2.ScrollLargeChange) != 0;
			bool supportsCheckedValue = (supportedProperties & ShapeFlags2.CheckedValue) != 0;
			bool supportsIndeterminate = (supportedProperties & ShapeFlags2.Indeterminate) != 0;

			this.labelText.Visible = supportsText;
			this.textBoxText.Visible = supportsText;

			this.labelLinkedCell.Visible = supportsLinkedCell;
			this.textBoxLinkedCell.Visible = supportsLinkedCell;

			this.labelListFillRange.Visible = supportsListFillRange;
			this.textBoxListFillRange.Visible = supportsListFillRange;

			this.labelDropDownLines.Visible = supportsDropDownLines;
			this.textBoxDropDownLines.Visible = supportsDropDownLines;

			this.tableLayoutPanelScrollValues.Visible = supportsScrollValues;

			// Large change is disabled rather than hidden, so the four-row scroll table keeps its
			// shape.
			this.labelLargeChange.Enabled = supportsScrollLargeChange;
			this.numericUpDownLargeChange.Enabled = supportsScrollLargeChange;

			this.tableLayoutPanelCheckedValues.Visible = supportsCheckedValue;

			this.radioButtonIndeterminate.Enabled = supportsIndeterminate;

			// A section header is hidden when none of the rows beneath it is visible.
			this.lineLabelProperties.Visible = supportsText || supportsLinkedCell || supportsListFillRange || supportsDropDownLines;
			this.lineLabelValue.Visible = supportsScrollValues || supportsCheckedValue;
		}

		// Apply runs after visibility is settled, whether or not there was a selection.
		this._shapeControlsHelper.Apply();
	}

	#region private Control members

	internal override string GetTitle() { return "Select or enter control options"; }

	#endregion

	protected override void Dispose(bool disposing)
	{
		// The components container is disposed only when called with disposing true.
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// The main table has 13 rows. Each content row is followed by a 5-pixel spacer, a 15-pixel gap
	/// sits before the Value header, and the final percent row absorbs the leftover height. Each
	/// numeric spinner is capped at 30000.
	/// </summary>
	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.lineLabelValue = new LineLabel();
		this.labelText = new Label();
		this.textBoxText = new TextBox();
		this.labelLinkedCell = new Label();
		this.textBoxLinkedCell = new TextBox();
		this.labelListFillRange = new Label();
		this.textBoxListFillRange = new TextBox();
		this.labelDropDownLines = new Label();
		this.textBoxDropDownLines = new TextBox();
		this.lineLabelProperties = new LineLabel();
		this.tableLayoutPanelCheckedValues = new TableLayoutPanel();
		this.radioButtonUnchecked = new RadioButton();
		this.radioButtonChecked = new RadioButton();
		this.radioButtonIndeterminate = new RadioButton();
		this.tableLayoutPanelScrollValues = new TableLayoutPanel();
		this.labelMinimum = new Label();
		this.labelMaximum = new Label();
		this.labelSmallChange = new Label();
		this.labelLargeChange = new Label();
		this.numericUpDownMinimum = new NumericUpDown();
		this.numericUpDownMaximum = new NumericUpDown();
		this.numericUpDownSmallChange = new NumericUpDown();
		this.numericUpDownLargeChange = new NumericUpDown();
		this.tableLayoutPanelMain.SuspendLayout();
		this.tableLayoutPanelCheckedValues.SuspendLayout();
		this.tableLayoutPanelScrollValues.SuspendLayout();
		((ISupportInitialize)this.numericUpDownMinimum).BeginInit();
		((ISupportInitialize)this.numericUpDownMaximum).BeginInit();
		((ISupportInitialize)this.numericUpDownSmallChange).BeginInit();
		((ISupportInitialize)this.numericUpDownLargeChange).BeginInit();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.ColumnCount = 3;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15F));
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelValue, 0, 9);
		this.tableLayoutPanelMain.Controls.Add(this.labelText, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxText, 1, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelLinkedCell, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxLinkedCell, 1, 3);
		this.tableLayoutPanelMain.Controls.Add(this.labelListFillRange, 0, 5);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxListFillRange, 1, 5);
		this.tableLayoutPanelMain.Controls.Add(this.labelDropDownLines, 0, 7);
		this.tableLayoutPanelMain.Controls.Add(this.textBoxDropDownLines, 1, 7);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelProperties, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCheckedValues, 0, 10);
		this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelScrollValues, 0, 11);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.MinimumSize = new Size(280, 220);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8);
		this.tableLayoutPanelMain.RowCount = 13;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 15F));
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// lineLabelValue
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelValue, 3);
		this.lineLabelValue.Dock = DockStyle.Top;
		this.lineLabelValue.Location = new Point(11, 166);
		this.lineLabelValue.Name = "lineLabelValue";
		this.lineLabelValue.Size = new Size(458, 15);
		this.lineLabelValue.TabIndex = 9;
		this.lineLabelValue.TabStop = false;
		this.lineLabelValue.Text = "Value";
		//
		// labelText
		//
		this.labelText.Anchor = AnchorStyles.Left | AnchorStyles.Right;
		this.labelText.AutoSize = true;
		this.labelText.Location = new Point(11, 35);
		this.labelText.Name = "labelText";
		this.labelText.Size = new Size(86, 13);
		this.labelText.TabIndex = 1;
		this.labelText.Text = "&Text:";
		//
		// textBoxText
		//
		this.textBoxText.Dock = DockStyle.Fill;
		this.textBoxText.Location = new Point(103, 32);
		this.textBoxText.Name = "textBoxText";
		this.textBoxText.Size = new Size(351, 20);
		this.textBoxText.TabIndex = 2;
		//
		// labelLinkedCell
		//
		this.labelLinkedCell.Anchor = AnchorStyles.Left;
		this.labelLinkedCell.AutoSize = true;
		this.labelLinkedCell.Location = new Point(11, 66);
		this.labelLinkedCell.Name = "labelLinkedCell";
		this.labelLinkedCell.Size = new Size(46, 13);
		this.labelLinkedCell.TabIndex = 3;
		this.labelLinkedCell.Text = "&Cell link:";
		//
		// textBoxLinkedCell
		//
		this.textBoxLinkedCell.Dock = DockStyle.Fill;
		this.textBoxLinkedCell.Location = new Point(103, 63);
		this.textBoxLinkedCell.Name = "textBoxLinkedCell";
		this.textBoxLinkedCell.Size = new Size(351, 20);
		this.textBoxLinkedCell.TabIndex = 4;
		//
		// labelListFillRange
		//
		this.labelListFillRange.Anchor = AnchorStyles.Left;
		this.labelListFillRange.AutoSize = true;
		this.labelListFillRange.Location = new Point(11, 97);
		this.labelListFillRange.Name = "labelListFillRange";
		this.labelListFillRange.Size = new Size(64, 13);
		this.labelListFillRange.TabIndex = 5;
		this.labelListFillRange.Text = "&Input range:";
		//
		// textBoxListFillRange
		//
		this.textBoxListFillRange.Dock = DockStyle.Fill;
		this.textBoxListFillRange.Location = new Point(103, 94);
		this.textBoxListFillRange.Name = "textBoxListFillRange";
		this.textBoxListFillRange.Size = new Size(351, 20);
		this.textBoxListFillRange.TabIndex = 6;
		//
		// labelDropDownLines
		//
		this.labelDropDownLines.Anchor = AnchorStyles.Left;
		this.labelDropDownLines.AutoSize = true;
		this.labelDropDownLines.Location = new Point(11, 128);
		this.labelDropDownLines.Name = "labelDropDownLines";
		this.labelDropDownLines.Size = new Size(86, 13);
		this.labelDropDownLines.TabIndex = 7;
		this.labelDropDownLines.Text = "&Drop down lines:";
		//
		// textBoxDropDownLines
		//
		this.textBoxDropDownLines.Location = new Point(103, 125);
		this.textBoxDropDownLines.Name = "textBoxDropDownLines";
		this.textBoxDropDownLines.Size = new Size(80, 20);
		this.textBoxDropDownLines.TabIndex = 8;
		//
		// lineLabelProperties
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelProperties, 3);
		this.lineLabelProperties.Dock = DockStyle.Top;
		this.lineLabelProperties.Location = new Point(11, 11);
		this.lineLabelProperties.Name = "lineLabelProperties";
		this.lineLabelProperties.Size = new Size(458, 15);
		this.lineLabelProperties.TabIndex = 0;
		this.lineLabelProperties.TabStop = false;
		this.lineLabelProperties.Text = "Properties";
		//
		// tableLayoutPanelCheckedValues
		//
		this.tableLayoutPanelCheckedValues.AutoSize = true;
		this.tableLayoutPanelCheckedValues.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelCheckedValues.ColumnCount = 1;
		this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelCheckedValues, 3);
		this.tableLayoutPanelCheckedValues.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelCheckedValues.Controls.Add(this.radioButtonUnchecked, 0, 0);
		this.tableLayoutPanelCheckedValues.Controls.Add(this.radioButtonChecked, 0, 1);
		this.tableLayoutPanelCheckedValues.Controls.Add(this.radioButtonIndeterminate, 0, 2);
		this.tableLayoutPanelCheckedValues.Location = new Point(11, 187);
		this.tableLayoutPanelCheckedValues.Name = "tableLayoutPanelCheckedValues";
		this.tableLayoutPanelCheckedValues.RowCount = 3;
		this.tableLayoutPanelCheckedValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelCheckedValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelCheckedValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelCheckedValues.Size = new Size(95, 69);
		this.tableLayoutPanelCheckedValues.TabIndex = 10;
		//
		// radioButtonUnchecked
		//
		this.radioButtonUnchecked.AutoSize = true;
		this.radioButtonUnchecked.Location = new Point(3, 3);
		this.radioButtonUnchecked.Name = "radioButtonUnchecked";
		this.radioButtonUnchecked.Size = new Size(81, 17);
		this.radioButtonUnchecked.TabIndex = 0;
		this.radioButtonUnchecked.TabStop = true;
		this.radioButtonUnchecked.Text = "&Unchecked";
		this.radioButtonUnchecked.UseVisualStyleBackColor = true;
		//
		// radioButtonChecked
		//
		this.radioButtonChecked.AutoSize = true;
		this.radioButtonChecked.Location = new Point(3, 26);
		this.radioButtonChecked.Name = "radioButtonChecked";
		this.radioButtonChecked.Size = new Size(68, 17);
		this.radioButtonChecked.TabIndex = 1;
		this.radioButtonChecked.TabStop = true;
		this.radioButtonChecked.Text = "C&hecked";
		this.radioButtonChecked.UseVisualStyleBackColor = true;
		//
		// radioButtonIndeterminate
		//
		this.radioButtonIndeterminate.AutoSize = true;
		this.radioButtonIndeterminate.Location = new Point(3, 49);
		this.radioButtonIndeterminate.Name = "radioButtonIndeterminate";
		this.radioButtonIndeterminate.Size = new Size(89, 17);
		this.radioButtonIndeterminate.TabIndex = 2;
		this.radioButtonIndeterminate.TabStop = true;
		this.radioButtonIndeterminate.Text = "I&ndeterminate";
		this.radioButtonIndeterminate.UseVisualStyleBackColor = true;
		//
		// tableLayoutPanelScrollValues
		//
		this.tableLayoutPanelScrollValues.AutoSize = true;
		this.tableLayoutPanelScrollValues.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelScrollValues.ColumnCount = 2;
		this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelScrollValues, 3);
		this.tableLayoutPanelScrollValues.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelScrollValues.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelScrollValues.Controls.Add(this.labelMinimum, 0, 0);
		this.tableLayoutPanelScrollValues.Controls.Add(this.labelMaximum, 0, 1);
		this.tableLayoutPanelScrollValues.Controls.Add(this.labelSmallChange, 0, 2);
		this.tableLayoutPanelScrollValues.Controls.Add(this.labelLargeChange, 0, 3);
		this.tableLayoutPanelScrollValues.Controls.Add(this.numericUpDownMinimum, 1, 0);
		this.tableLayoutPanelScrollValues.Controls.Add(this.numericUpDownMaximum, 1, 1);
		this.tableLayoutPanelScrollValues.Controls.Add(this.numericUpDownSmallChange, 1, 2);
		this.tableLayoutPanelScrollValues.Controls.Add(this.numericUpDownLargeChange, 1, 3);
		this.tableLayoutPanelScrollValues.Location = new Point(11, 262);
		this.tableLayoutPanelScrollValues.Name = "tableLayoutPanelScrollValues";
		this.tableLayoutPanelScrollValues.RowCount = 4;
		this.tableLayoutPanelScrollValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScrollValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScrollValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScrollValues.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelScrollValues.Size = new Size(169, 104);
		this.tableLayoutPanelScrollValues.TabIndex = 11;
		//
		// labelMinimum
		//
		this.labelMinimum.Anchor = AnchorStyles.Left;
		this.labelMinimum.AutoSize = true;
		this.labelMinimum.Location = new Point(3, 6);
		this.labelMinimum.Name = "labelMinimum";
		this.labelMinimum.Size = new Size(51, 13);
		this.labelMinimum.TabIndex = 0;
		this.labelMinimum.Text = "&Minimum:";
		//
		// labelMaximum
		//
		this.labelMaximum.Anchor = AnchorStyles.Left;
		this.labelMaximum.AutoSize = true;
		this.labelMaximum.Location = new Point(3, 32);
		this.labelMaximum.Name = "labelMaximum";
		this.labelMaximum.Size = new Size(54, 13);
		this.labelMaximum.TabIndex = 2;
		this.labelMaximum.Text = "Ma&ximum:";
		//
		// labelSmallChange
		//
		this.labelSmallChange.Anchor = AnchorStyles.Left;
		this.labelSmallChange.AutoSize = true;
		this.labelSmallChange.Location = new Point(3, 58);
		this.labelSmallChange.Name = "labelSmallChange";
		this.labelSmallChange.Size = new Size(75, 13);
		this.labelSmallChange.TabIndex = 4;
		this.labelSmallChange.Text = "&Small Change:";
		//
		// labelLargeChange
		//
		this.labelLargeChange.Anchor = AnchorStyles.Left;
		this.labelLargeChange.AutoSize = true;
		this.labelLargeChange.Location = new Point(3, 84);
		this.labelLargeChange.Name = "labelLargeChange";
		this.labelLargeChange.Size = new Size(77, 13);
		this.labelLargeChange.TabIndex = 6;
		this.labelLargeChange.Text = "&Large Change:";
		//
		// numericUpDownMinimum
		//
		this.numericUpDownMinimum.Location = new Point(86, 3);
		this.numericUpDownMinimum.Maximum = new decimal(new int[] { 30000, 0, 0, 0 });
		this.numericUpDownMinimum.Name = "numericUpDownMinimum";
		this.numericUpDownMinimum.Size = new Size(80, 20);
		this.numericUpDownMinimum.TabIndex = 1;
		//
		// numericUpDownMaximum
		//
		this.numericUpDownMaximum.Location = new Point(86, 29);
		this.numericUpDownMaximum.Maximum = new decimal(new int[] { 30000, 0, 0, 0 });
		this.numericUpDownMaximum.Name = "numericUpDownMaximum";
		this.numericUpDownMaximum.Size = new Size(80, 20);
		this.numericUpDownMaximum.TabIndex = 3;
		//
		// numericUpDownSmallChange
		//
		this.numericUpDownSmallChange.Location = new Point(86, 55);
		this.numericUpDownSmallChange.Maximum = new decimal(new int[] { 30000, 0, 0, 0 });
		this.numericUpDownSmallChange.Name = "numericUpDownSmallChange";
		this.numericUpDownSmallChange.Size = new Size(80, 20);
		this.numericUpDownSmallChange.TabIndex = 5;
		//
		// numericUpDownLargeChange
		//
		this.numericUpDownLargeChange.Location = new Point(86, 81);
		this.numericUpDownLargeChange.Maximum = new decimal(new int[] { 30000, 0, 0, 0 });
		this.numericUpDownLargeChange.Name = "numericUpDownLargeChange";
		this.numericUpDownLargeChange.Size = new Size(80, 20);
		this.numericUpDownLargeChange.TabIndex = 7;
		//
		// ControlOptionsPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelShapeRangeControl";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.tableLayoutPanelCheckedValues.ResumeLayout(false);
		this.tableLayoutPanelCheckedValues.PerformLayout();
		this.tableLayoutPanelScrollValues.ResumeLayout(false);
		this.tableLayoutPanelScrollValues.PerformLayout();
		((ISupportInitialize)this.numericUpDownMinimum).EndInit();
		((ISupportInitialize)this.numericUpDownMaximum).EndInit();
		((ISupportInitialize)this.numericUpDownSmallChange).EndInit();
		((ISupportInitialize)this.numericUpDownLargeChange).EndInit();
		this.ResumeLayout(false);
	}

	#region private ShapeBinderBase.ShapeTextAndValueBinder _shapeControlsHelper = null;

	/// <summary>
	/// Stays null until the constructor assigns it. RunGuarded dereferences it without a check.
	/// </summary>
	private ShapeBinderBase.ShapeTextAndValueBinder _shapeControlsHelper = null;

	#endregion

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private Label labelText;
	private TextBox textBoxText;
	private Label labelLinkedCell;
	private TextBox textBoxLinkedCell;
	private Label labelListFillRange;
	private TextBox textBoxListFillRange;
	private Label labelDropDownLines;
	private TextBox textBoxDropDownLines;
	private TableLayoutPanel tableLayoutPanelCheckedValues;
	private LineLabel lineLabelValue;
	private RadioButton radioButtonUnchecked;
	private RadioButton radioButtonChecked;
	private RadioButton radioButtonIndeterminate;
	private LineLabel lineLabelProperties;
	private TableLayoutPanel tableLayoutPanelScrollValues;
	private Label labelMinimum;
	private Label labelMaximum;
	private Label labelSmallChange;
	private Label labelLargeChange;
	private NumericUpDown numericUpDownMinimum;
	private NumericUpDown numericUpDownMaximum;
	private NumericUpDown numericUpDownSmallChange;
	private NumericUpDown numericUpDownLargeChange;
}

internal class ProtectionOptionsPanel2 : OptionsPanelBase
{
	public ProtectionOptionsPanel2() : this(null) { }

	internal ProtectionOptionsPanel2(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();

		// The binder is given the two check boxes right after InitializeComponent creates them.
		this._shapeProtectionHelper = new ShapeBinderBase.ShapeLockBinder(this.GetContext(), this, this.checkBoxLocked, this.checkBoxLockText);
	}

	internal override void RunGuarded()
	{
		// Unlike the control panel, this panel changes no visibility and only asks the binder to
		// apply.
		this._shapeProtectionHelper.Apply();
	}

	#region private Control members

	internal override string GetTitle() { return "Select protection options"; }

	#endregion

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
		this.labelNotes = new Label();
		this.checkBoxLockText = new CheckBox();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.AutoSize = true;
		this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMain.ColumnCount = 2;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxLocked, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelNotes, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxLockText, 0, 1);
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
		// labelNotes
		//
		this.labelNotes.AutoSize = true;
		this.tableLayoutPanelMain.SetColumnSpan(this.labelNotes, 2);
		this.labelNotes.Location = new Point(11, 97);
		this.labelNotes.Margin = new Padding(3);
		this.labelNotes.Name = "labelNotes";
		this.labelNotes.Size = new Size(319, 39);
		this.labelNotes.TabIndex = 2;
		this.labelNotes.Text = "You must enable worksheet protection in order for these options to\r\ntake affect.  Use the Workbook Explorer to enable and disable \r\nworksheet protection for any worksheet in a workbook.";
		//
		// checkBoxLockText
		//
		this.checkBoxLockText.AutoSize = true;
		this.checkBoxLockText.Location = new Point(11, 34);
		this.checkBoxLockText.Name = "checkBoxLockText";
		this.checkBoxLockText.Size = new Size(70, 17);
		this.checkBoxLockText.TabIndex = 1;
		this.checkBoxLockText.Text = "Lock &text";
		this.checkBoxLockText.UseVisualStyleBackColor = true;
		//
		// ProtectionOptionsPanel2
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelShapeRangeProtection";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#region private ShapeBinderBase.ShapeLockBinder _shapeProtectionHelper = null;

	private ShapeBinderBase.ShapeLockBinder _shapeProtectionHelper = null;

	#endregion

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private CheckBox checkBoxLocked;
	private CheckBox checkBoxLockText;
	private Label labelNotes;
}

internal class ShapesDebugPanel : OptionsPanelBase
{
	public ShapesDebugPanel() : this(null) { }

	internal ShapesDebugPanel(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();
	}

	/// <summary>
	/// Replaces the stored collection on every call, including with null, and then runs the base
	/// RunGuarded.
	/// </summary>
	internal void SetShapes(SpreadsheetGear.Shapes.IShapes shapes)
	{
		this._shapes = shapes;
		base.RunGuarded();
	}

	/// <summary>
	/// Apply is overridden with an empty body, so this panel writes nothing back to the selection.
	/// </summary>
	internal override void Apply()
	{
	}

	/// <summary>
	/// Actions passed to this panel are ignored.
	/// </summary>
	internal override void OnAction(object obj)
	{
	}

	internal override string GetTitle() { return "Shapes (Debug Build Only)"; }

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.SuspendLayout();
		//
		// ShapesDebugPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.AutoScroll = true;
		this.Name = "PanelShapes";
		this.Size = new Size(324, 307);
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Holds whatever SetShapes last received; nothing shown here reads it.
	/// </summary>
	private SpreadsheetGear.Shapes.IShapes _shapes = null;
	private IContainer components = null;
}
