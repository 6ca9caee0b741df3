using SpreadsheetGear.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options panel of the shape selection: size, placement relative to the cells and printing.
/// </summary>
internal class PlacementOptionsPanel : OptionsPanelBase
{
	/// <summary>
	/// This passes All, so the binders are built even without a context.
	/// </summary>
	public PlacementOptionsPanel() : this(null, ShapeExplorerCategoryFlags.All) { }

	/// <summary>
	/// As in FormatCellsPanel, only the exact All value builds the binders; any subset of flags
	/// hides the sections and leaves the binders null.
	/// </summary>
	internal PlacementOptionsPanel(WorkbookSetContext workbookSetContext, ShapeExplorerCategoryFlags categories)
		: base(workbookSetContext)
	{
		InitializeComponent();
		if (categories == ShapeExplorerCategoryFlags.All)
		{
			this.sizeBinder = new ShapeBinderBase.ShapeSizeBinder(this.GetContext(), this, this.GetErrorProvider(), this.numericUpDownWidth, this.numericUpDownHeight);
			// The binder expects the buttons in the order Move, MoveAndSize, FreeFloating.
			List<RadioButton> placement = new List<RadioButton>(3);
			// The layout shows MoveAndSize above Move, but the binder reads the order of this list
			// and not the row order.
			placement.Add(this.radioButtonMove);
			placement.Add(this.radioButtonMoveAndSize);
			placement.Add(this.radioButtonFreeFloating);
			this.placementBinder = new ShapeBinderBase.PlacementBinder(this.GetContext(), this, placement, this.checkBoxPrintObject);
		}
		else
		{
			// With the table hidden the panel shows nothing, and RunGuarded applies nothing
			// because both binders stay null.
			this.tableLayoutPanelMain.Visible = false;
		}
	}

	internal override void RunGuarded()
	{
		// The binders exist only when the categories were exactly All.
		if (this.sizeBinder != null)
			this.sizeBinder.Apply();
		if (this.placementBinder != null)
			this.placementBinder.Apply();
	}

	internal override string GetTitle() { return "Select shape options"; }

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.lineLabelSize = new LineLabel();
		this.labelWidth = new Label();
		this.numericUpDownWidth = new NumericUpDown();
		this.labelHeight = new Label();
		this.numericUpDownHeight = new NumericUpDown();
		this.lineLabelPlacement = new LineLabel();
		this.radioButtonMoveAndSize = new RadioButton();
		this.radioButtonMove = new RadioButton();
		this.radioButtonFreeFloating = new RadioButton();
		this.checkBoxPrintObject = new CheckBox();
		((ISupportInitialize)this.numericUpDownWidth).BeginInit();
		((ISupportInitialize)this.numericUpDownHeight).BeginInit();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.ColumnCount = 2;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelSize, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.labelWidth, 0, 1);
		this.tableLayoutPanelMain.Controls.Add(this.numericUpDownWidth, 1, 1);
		this.tableLayoutPanelMain.Controls.Add(this.labelHeight, 0, 2);
		this.tableLayoutPanelMain.Controls.Add(this.numericUpDownHeight, 1, 2);
		this.tableLayoutPanelMain.Controls.Add(this.lineLabelPlacement, 0, 3);
		this.tableLayoutPanelMain.Controls.Add(this.radioButtonMoveAndSize, 0, 4);
		this.tableLayoutPanelMain.Controls.Add(this.radioButtonMove, 0, 5);
		this.tableLayoutPanelMain.Controls.Add(this.radioButtonFreeFloating, 0, 6);
		this.tableLayoutPanelMain.Controls.Add(this.checkBoxPrintObject, 0, 7);
		this.tableLayoutPanelMain.Dock = DockStyle.Fill;
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8, 5, 8, 8);
		this.tableLayoutPanelMain.RowCount = 9;
		for (int i = 0; i < 8; i++)
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
		this.tableLayoutPanelMain.Size = new Size(480, 480);
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// lineLabelSize
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelSize, 2);
		this.lineLabelSize.Dock = DockStyle.Top;
		this.lineLabelSize.Name = "lineLabelSize";
		this.lineLabelSize.TabIndex = 0;
		this.lineLabelSize.TabStop = false;
		this.lineLabelSize.Text = "Size";
		//
		// labelWidth
		//
		this.labelWidth.Anchor = AnchorStyles.Left;
		this.labelWidth.AutoSize = true;
		this.labelWidth.Name = "labelWidth";
		this.labelWidth.TabIndex = 1;
		this.labelWidth.Text = "&Width:";
		//
		// numericUpDownWidth
		//
		this.numericUpDownWidth.DecimalPlaces = 2;
		this.numericUpDownWidth.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
		this.numericUpDownWidth.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
		this.numericUpDownWidth.Name = "numericUpDownWidth";
		this.numericUpDownWidth.Size = new Size(80, 20);
		this.numericUpDownWidth.TabIndex = 2;
		//
		// labelHeight
		//
		this.labelHeight.Anchor = AnchorStyles.Left;
		this.labelHeight.AutoSize = true;
		this.labelHeight.Name = "labelHeight";
		this.labelHeight.TabIndex = 3;
		this.labelHeight.Text = "H&eight:";
		//
		// numericUpDownHeight
		//
		this.numericUpDownHeight.DecimalPlaces = 2;
		this.numericUpDownHeight.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
		this.numericUpDownHeight.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
		this.numericUpDownHeight.Name = "numericUpDownHeight";
		this.numericUpDownHeight.Size = new Size(80, 20);
		this.numericUpDownHeight.TabIndex = 4;
		//
		// lineLabelPlacement
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.lineLabelPlacement, 2);
		this.lineLabelPlacement.Dock = DockStyle.Top;
		this.lineLabelPlacement.Margin = new Padding(3, 10, 3, 3);
		this.lineLabelPlacement.Name = "lineLabelPlacement";
		this.lineLabelPlacement.TabIndex = 5;
		this.lineLabelPlacement.TabStop = false;
		this.lineLabelPlacement.Text = "Object positioning";
		//
		// radioButtonMoveAndSize
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.radioButtonMoveAndSize, 2);
		this.radioButtonMoveAndSize.AutoSize = true;
		this.radioButtonMoveAndSize.Name = "radioButtonMoveAndSize";
		this.radioButtonMoveAndSize.TabIndex = 6;
		this.radioButtonMoveAndSize.Text = "Move and &size with cells";
		this.radioButtonMoveAndSize.UseVisualStyleBackColor = true;
		//
		// radioButtonMove
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.radioButtonMove, 2);
		this.radioButtonMove.AutoSize = true;
		this.radioButtonMove.Name = "radioButtonMove";
		this.radioButtonMove.TabIndex = 7;
		this.radioButtonMove.Text = "&Move but don't size with cells";
		this.radioButtonMove.UseVisualStyleBackColor = true;
		//
		// radioButtonFreeFloating
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.radioButtonFreeFloating, 2);
		this.radioButtonFreeFloating.AutoSize = true;
		this.radioButtonFreeFloating.Name = "radioButtonFreeFloating";
		this.radioButtonFreeFloating.TabIndex = 8;
		this.radioButtonFreeFloating.Text = "&Don't move or size with cells";
		this.radioButtonFreeFloating.UseVisualStyleBackColor = true;
		//
		// checkBoxPrintObject
		//
		this.tableLayoutPanelMain.SetColumnSpan(this.checkBoxPrintObject, 2);
		this.checkBoxPrintObject.AutoSize = true;
		this.checkBoxPrintObject.Margin = new Padding(3, 10, 3, 3);
		this.checkBoxPrintObject.Name = "checkBoxPrintObject";
		this.checkBoxPrintObject.TabIndex = 9;
		this.checkBoxPrintObject.Text = "&Print object";
		this.checkBoxPrintObject.UseVisualStyleBackColor = true;
		//
		// PlacementOptionsPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelShapeRange";
		this.Size = new Size(480, 480);
		((ISupportInitialize)this.numericUpDownWidth).EndInit();
		((ISupportInitialize)this.numericUpDownHeight).EndInit();
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
	}

	/// <summary>
	/// Both binders are null unless the constructor received All.
	/// </summary>
	private ShapeBinderBase.ShapeSizeBinder sizeBinder;
	private ShapeBinderBase.PlacementBinder placementBinder;

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private LineLabel lineLabelSize;
	private Label labelWidth;
	private NumericUpDown numericUpDownWidth;
	private Label labelHeight;
	private NumericUpDown numericUpDownHeight;
	private LineLabel lineLabelPlacement;
	private RadioButton radioButtonMoveAndSize;
	private RadioButton radioButtonMove;
	private RadioButton radioButtonFreeFloating;
	private CheckBox checkBoxPrintObject;
}
