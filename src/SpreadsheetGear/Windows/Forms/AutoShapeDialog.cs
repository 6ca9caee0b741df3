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
		private TableLayoutPanel tableLayoutPanelButtons;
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

		private void Cancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.tableLayoutPanelButtons = new TableLayoutPanel();
			this.labelCategory = new Label();
			this.comboBoxCategory = new ComboBox();
			this.shapePicker = new CategoryShapePicker();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.AutoSize = true;
			this.tableLayoutPanelMain.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.labelCategory, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.comboBoxCategory, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.shapePicker, 0, 2);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 3);
			this.tableLayoutPanelMain.Location = new Point(10, 10);
			this.tableLayoutPanelMain.Margin = new Padding(0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 4;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.TabIndex = 0;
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
			// 
			// tableLayoutPanelButtons
			// 
			this.tableLayoutPanelButtons.Anchor = AnchorStyles.Right;
			this.tableLayoutPanelButtons.AutoSize = true;
			this.tableLayoutPanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelButtons.ColumnCount = 2;
			this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelButtons.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelButtons.Controls.Add(this.buttonOK, 0, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.buttonCancel, 1, 0);
			this.tableLayoutPanelButtons.Margin = new Padding(3, 10, 0, 0);
			this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
			this.tableLayoutPanelButtons.RowCount = 1;
			this.tableLayoutPanelButtons.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelButtons.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.AutoSize = true;
			this.buttonOK.MinimumSize = new Size(75, 0);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.OK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.MinimumSize = new Size(75, 0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.Cancel_Click);
			// 
			// AutoShapeDialog
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.tableLayoutPanelMain);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutoShapeDialog";
			this.Padding = new Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "AutoShape";
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.tableLayoutPanelButtons.PerformLayout();
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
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
