using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Options panel for the AutoShape type of the selected shapes.
/// </summary>
internal class AutoShapeOptionsPanel : OptionsPanelBase
{
	/// <summary>
	/// Chains to the main constructor with a null workbook set context.
	/// </summary>
	public AutoShapeOptionsPanel() : this(null) { }

	internal AutoShapeOptionsPanel(WorkbookSetContext workbookSetContext)
		: base(workbookSetContext)
	{
		InitializeComponent();
		// Must follow InitializeComponent, because the binder is handed shapeTypePicker, which is
		// still null before that call.
		this.shapeTypeBinder = new ShapeBinderBase.AutoShapeTypeBinder(this.GetContext(), this, this.shapeTypePicker);
	}

	internal override void RunGuarded()
	{
		this.shapeTypeBinder.Apply();
	}

	internal override string GetTitle() { return "Select AutoShape options"; }

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
			this.components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.tableLayoutPanelMain = new TableLayoutPanel();
		this.labelShapeType = new Label();
		this.shapeTypePicker = new ShapeTypePicker();
		this.tableLayoutPanelMain.SuspendLayout();
		this.SuspendLayout();
		//
		// tableLayoutPanelMain
		//
		this.tableLayoutPanelMain.AutoSize = true;
		this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		this.tableLayoutPanelMain.ColumnCount = 1;
		this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
		this.tableLayoutPanelMain.Controls.Add(this.labelShapeType, 0, 0);
		this.tableLayoutPanelMain.Controls.Add(this.shapeTypePicker, 0, 1);
		this.tableLayoutPanelMain.Location = new Point(0, 0);
		this.tableLayoutPanelMain.Margin = new Padding(0);
		this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
		this.tableLayoutPanelMain.Padding = new Padding(8);
		this.tableLayoutPanelMain.RowCount = 2;
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		this.tableLayoutPanelMain.TabIndex = 0;
		//
		// labelShapeType
		//
		this.labelShapeType.AutoSize = true;
		this.labelShapeType.Name = "labelShapeType";
		this.labelShapeType.TabIndex = 0;
		this.labelShapeType.Text = "&Shape type:";
		//
		// shapeTypePicker
		//
		this.shapeTypePicker.Name = "shapeTypePicker";
		this.shapeTypePicker.TabIndex = 1;
		//
		// AutoShapeOptionsPanel
		//
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this.tableLayoutPanelMain);
		this.Name = "PanelAutoShape";
		this.Size = new Size(480, 480);
		this.tableLayoutPanelMain.ResumeLayout(false);
		this.tableLayoutPanelMain.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private ShapeBinderBase.AutoShapeTypeBinder shapeTypeBinder;

	private IContainer components = null;
	private TableLayoutPanel tableLayoutPanelMain;
	private Label labelShapeType;
	private ShapeTypePicker shapeTypePicker;
}
