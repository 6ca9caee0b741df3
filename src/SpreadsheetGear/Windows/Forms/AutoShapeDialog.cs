using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear.Shapes;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Inserts an AutoShape on the active worksheet (SelectionCommands.AddAutoShape). The shapes
	/// are chosen from the AutoShapePicker grid of the category picked above it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AutoShapeDialog : RENNOTIA.Windows.Forms.DialogFormBase
	{
		/// <summary>
		/// The picker categories in the order of the category list.
		/// </summary>
		private static readonly Hint[] Categories = new Hint[] { Hint.Prefer, Hint.None, Hint.Require };

		private TableLayoutPanel tableLayoutPanelMain;
		private Label labelCategory;
		private ComboBox comboBoxCategory;
		private CategoryShapePicker shapePicker;
		private Button buttonOK;
		private Button buttonCancel;

		internal AutoShapeDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
		}

		internal override void InitEx()
		{
			comboBoxCategory.SelectedIndex = 0;
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			return true;
		}

		/// <summary>
		/// A shape can be inserted once one is picked and the worksheet can take it.
		/// </summary>
		internal override void ValidateUIStateEx()
		{
			buttonOK.Enabled = shapePicker.HasSelectedItem() && Validator.CanActOnWorksheet;
		}

		private void Category_SelectedIndexChanged(object sender, EventArgs e)
		{
			shapePicker.SetCategory(Categories[comboBoxCategory.SelectedIndex]);
			ValidateUIStateEx();
		}

		private void Picker_SelectionChanged(object sender, EventArgs e)
		{
			ValidateUIStateEx();
		}

		private void OK_Click(object sender, EventArgs e)
		{
			AutoShapePickerItem item = shapePicker.GetSelectedItem();
			if (item == null)
				return;
			Host.GetSelectionTracker().AddAutoShape(item.GetShapeType());
			Close();
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.labelCategory = new Label();
			this.comboBoxCategory = new ComboBox();
			this.shapePicker = new CategoryShapePicker();
			this.tableLayoutPanelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelCategory, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxCategory, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.shapePicker, 0, 2);
			this.tableLayoutPanelMain.RowCount = 4;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// labelCategory
			// 
			this.labelCategory.AutoSize = true;
			this.labelCategory.Name = "labelCategory";
			this.labelCategory.TabIndex = 0;
			this.labelCategory.Text = "&Category:";
			// 
			// comboBoxCategory
			// 
			this.comboBoxCategory.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxCategory.FormattingEnabled = true;
			this.comboBoxCategory.Items.AddRange(new object[] { "Basic Shapes", "Block Arrows", "Flowchart" });
			this.comboBoxCategory.Name = "comboBoxCategory";
			this.comboBoxCategory.Size = new Size(150, 21);
			this.comboBoxCategory.TabIndex = 1;
			this.comboBoxCategory.SelectedIndexChanged += new EventHandler(this.Category_SelectedIndexChanged);
			// 
			// shapePicker
			// 
			this.shapePicker.Name = "shapePicker";
			this.shapePicker.TabIndex = 2;
			this.shapePicker.AddSelectionChanged(new EventHandler(this.Picker_SelectionChanged));
			LayOutFixedDialog(this.tableLayoutPanelMain, "AutoShapeDialog", "AutoShape", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}

		/// <summary>
		/// Shape grid over an AutoShapePicker whose category can be switched.
		/// </summary>
		private class CategoryShapePicker : PickerControl<AutoShapePickerItem>
		{
			private AutoShapePicker picker;

			/// <summary>
			/// Runs from the base constructor; the field has no initializer, so the picker kept here
			/// stays set.
			/// </summary>
			internal override PickerGrid<AutoShapePickerItem> CreateProvider()
			{
				picker = new AutoShapePicker();
				return picker;
			}

			/// <summary>
			/// The twelve items then stand for the shapes of the new category, so the selection is
			/// cleared and the grid repainted.
			/// </summary>
			internal void SetCategory(Hint category)
			{
				picker.SetCategory(category);
				ResetSelection();
				Invalidate();
			}

			protected override Size DefaultSize
			{
				get { return AutoShapePicker.PickerSize; }
			}
		}
	}
}
