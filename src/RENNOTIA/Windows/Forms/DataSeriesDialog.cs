using System;
using System.Drawing;
using System.Windows.Forms;

using SpreadsheetGear;

namespace RENNOTIA.Windows.Forms
{
	/// <summary>
	/// Fills the selection with a series (IRange.DataSeries through the data series command). The
	/// step must be a number; the stop value may be empty, which means no limit.
	/// </summary>
	class DataSeriesDialog : DialogFormBase
	{
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelValues;
		private GroupBox groupBoxSeriesIn;
		private GroupBox groupBoxType;
		private GroupBox groupBoxDateUnit;
		private RadioButton[] radioButtonsSeriesIn;
		private RadioButton[] radioButtonsType;
		private RadioButton[] radioButtonsDateUnit;
		private CheckBox checkBoxTrend;
		private Label labelStep;
		private TextBox textBoxStep;
		private Label labelStop;
		private TextBox textBoxStop;
		private Button buttonOK;
		private Button buttonCancel;
		private NumericValidator stepValidator;
		private NumericValidator stopValidator;

		/// <summary>
		/// Same order as the Type radio buttons; CheckedIndex picks the entry by position.
		/// </summary>
		private static readonly DataSeriesType[] SeriesTypes = new DataSeriesType[]
		{
			DataSeriesType.DataSeriesLinear,
			DataSeriesType.Growth,
			DataSeriesType.Chronological,
			DataSeriesType.AutoFill
		};

		/// <summary>
		/// Same order as the Date unit radio buttons.
		/// </summary>
		private static readonly DataSeriesDate[] DateUnits = new DataSeriesDate[]
		{
			DataSeriesDate.Day,
			DataSeriesDate.Weekday,
			DataSeriesDate.Month,
			DataSeriesDate.Year
		};

		internal DataSeriesDialog(IWorkbookSet workbookSet) : base(workbookSet)
		{
			InitializeComponent();
			stepValidator = new NumericValidator(Host, _errorProvider, textBoxStep, textBoxStep, new ChangeHandler(Value_Change), Tone.Zero, 0, 0);
			stopValidator = new NumericValidator(Host, _errorProvider, textBoxStop, textBoxStop, new ChangeHandler(Value_Change), Tone.Zero, 0, 0);
			// An empty stop value passes validation and becomes NaN on OK.
			stopValidator.SetAllowEmpty(true);
		}

		/// <summary>
		/// A selection taller than it is wide fills down its columns; any other fills along its
		/// rows.
		/// </summary>
		internal override void InitEx()
		{
			GetLock();
			try
			{
				IRange range = SelectedRange;
				// A null range fills along rows. For example, A1:A10 (10 rows, 1 column) fills
				// down columns, while A1:C3 fills along rows.
				bool columns = range != null && range.RowCount > range.ColumnCount;
				radioButtonsSeriesIn[columns ? 1 : 0].Checked = true;
			}
			finally
			{
				ReleaseLock();
			}
			// Called explicitly because a button that is already checked raises no CheckedChanged,
			// so the date unit group would otherwise keep its last enabled state.
			radioButtonsType[0].Checked = true;
			radioButtonsDateUnit[0].Checked = true;
			textBoxStep.Text = "1";
			textBoxStop.Text = "";
			UpdateDateUnit();
		}

		internal override bool CheckUIStateChange(HostEventArgs e)
		{
			return true;
		}

		internal override void ValidateUIStateEx()
		{
			buttonOK.Enabled = Validator.CanActOnWorksheet;
		}

		/// <summary>
		/// The bounds are fixed, so the validator's change notice has nothing to adjust.
		/// </summary>
		private void Value_Change(object sender, ChangeEventArgs e)
		{
		}

		/// <summary>
		/// The date unit applies only to a date series.
		/// </summary>
		private void UpdateDateUnit()
		{
			// Index 2 is Date, matching Chronological in SeriesTypes.
			groupBoxDateUnit.Enabled = radioButtonsType[2].Checked;
		}

		private void Type_CheckedChanged(object sender, EventArgs e)
		{
			UpdateDateUnit();
		}

		private void OK_Click(object sender, EventArgs e)
		{
			// The step is validated first, on its own line, so both validators always run and each
			// shows its own error.
			bool stepValid = stepValidator.ValidateInput();
			if (!stopValidator.ValidateInput() || !stepValid)
				return;
			// NaN means no stop value.
			double stop = stopValidator.IsTextEmpty() ? double.NaN : stopValidator.GetParsedValue();
			// The range fills down its columns when the series is in columns.
			ExecuteAndClose(() => new RangeCommands.DataSeriesCommand(SelectedRange, SeriesTypes[CheckedIndex(radioButtonsType)], DateUnits[CheckedIndex(radioButtonsDateUnit)], radioButtonsSeriesIn[1].Checked, checkBoxTrend.Checked, stepValidator.GetParsedValue(), stop));
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanelMain = new TableLayoutPanel();
			this.tableLayoutPanelValues = new TableLayoutPanel();
			this.groupBoxSeriesIn = new GroupBox();
			this.groupBoxType = new GroupBox();
			this.groupBoxDateUnit = new GroupBox();
			this.checkBoxTrend = new CheckBox();
			this.labelStep = new Label();
			this.textBoxStep = new TextBox();
			this.labelStop = new Label();
			this.textBoxStop = new TextBox();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelValues.SuspendLayout();
			this.groupBoxSeriesIn.SuspendLayout();
			this.groupBoxType.SuspendLayout();
			this.groupBoxDateUnit.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 3;
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxSeriesIn, 0, 0);
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxType, 1, 0);
			this.tableLayoutPanelMain.Controls.Add(this.groupBoxDateUnit, 2, 0);
			this.tableLayoutPanelMain.Controls.Add(this.checkBoxTrend, 0, 1);
			this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelValues, 0, 2);
			this.tableLayoutPanelMain.RowCount = 4;
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
			// 
			// groupBoxSeriesIn
			// 
			this.radioButtonsSeriesIn = CreateRadioButtons(this.groupBoxSeriesIn, "radioButtonSeriesIn", new string[] { "&Rows", "&Columns" });
			this.groupBoxSeriesIn.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.groupBoxSeriesIn.Name = "groupBoxSeriesIn";
			this.groupBoxSeriesIn.Size = new Size(110, 76);
			this.groupBoxSeriesIn.TabIndex = 0;
			this.groupBoxSeriesIn.TabStop = false;
			this.groupBoxSeriesIn.Text = "Series in";
			// 
			// groupBoxType
			// 
			this.radioButtonsType = CreateRadioButtons(this.groupBoxType, "radioButtonType", new string[] { "&Linear", "&Growth", "&Date", "Auto&Fill" });
			for (int i = 0; i < this.radioButtonsType.Length; i++)
				this.radioButtonsType[i].CheckedChanged += new EventHandler(this.Type_CheckedChanged);
			this.groupBoxType.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.groupBoxType.Name = "groupBoxType";
			this.groupBoxType.Size = new Size(110, 122);
			this.groupBoxType.TabIndex = 1;
			this.groupBoxType.TabStop = false;
			this.groupBoxType.Text = "Type";
			// 
			// groupBoxDateUnit
			// 
			this.radioButtonsDateUnit = CreateRadioButtons(this.groupBoxDateUnit, "radioButtonDateUnit", new string[] { "Da&y", "&Weekday", "&Month", "Y&ear" });
			this.groupBoxDateUnit.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			this.groupBoxDateUnit.Name = "groupBoxDateUnit";
			this.groupBoxDateUnit.Size = new Size(110, 122);
			this.groupBoxDateUnit.TabIndex = 2;
			this.groupBoxDateUnit.TabStop = false;
			this.groupBoxDateUnit.Text = "Date unit";
			// 
			// checkBoxTrend
			// 
			this.checkBoxTrend.AutoSize = true;
			this.tableLayoutPanelMain.SetColumnSpan(this.checkBoxTrend, 3);
			this.checkBoxTrend.Name = "checkBoxTrend";
			this.checkBoxTrend.TabIndex = 3;
			this.checkBoxTrend.Text = "&Trend";
			this.checkBoxTrend.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanelValues
			// 
			this.tableLayoutPanelValues.AutoSize = true;
			this.tableLayoutPanelValues.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelValues.ColumnCount = 4;
			this.tableLayoutPanelValues.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelValues.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelValues.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelValues.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanelValues.Controls.Add(this.labelStep, 0, 0);
			this.tableLayoutPanelValues.Controls.Add(this.textBoxStep, 1, 0);
			this.tableLayoutPanelValues.Controls.Add(this.labelStop, 2, 0);
			this.tableLayoutPanelValues.Controls.Add(this.textBoxStop, 3, 0);
			this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelValues, 3);
			this.tableLayoutPanelValues.Name = "tableLayoutPanelValues";
			this.tableLayoutPanelValues.RowCount = 1;
			this.tableLayoutPanelValues.RowStyles.Add(new RowStyle());
			this.tableLayoutPanelValues.TabIndex = 4;
			// 
			// labelStep
			// 
			this.labelStep.Anchor = AnchorStyles.Left;
			this.labelStep.AutoSize = true;
			this.labelStep.Name = "labelStep";
			this.labelStep.TabIndex = 0;
			this.labelStep.Text = "&Step value:";
			// 
			// textBoxStep
			// 
			this.textBoxStep.Name = "textBoxStep";
			this.textBoxStep.Size = new Size(80, 20);
			this.textBoxStep.TabIndex = 1;
			// 
			// labelStop
			// 
			this.labelStop.Anchor = AnchorStyles.Left;
			this.labelStop.AutoSize = true;
			this.labelStop.Name = "labelStop";
			this.labelStop.TabIndex = 2;
			this.labelStop.Text = "St&op value:";
			// 
			// textBoxStop
			// 
			this.textBoxStop.Name = "textBoxStop";
			this.textBoxStop.Size = new Size(80, 20);
			this.textBoxStop.TabIndex = 3;
			this.groupBoxSeriesIn.ResumeLayout(false);
			this.groupBoxSeriesIn.PerformLayout();
			this.groupBoxType.ResumeLayout(false);
			this.groupBoxType.PerformLayout();
			this.groupBoxDateUnit.ResumeLayout(false);
			this.groupBoxDateUnit.PerformLayout();
			this.tableLayoutPanelValues.ResumeLayout(false);
			this.tableLayoutPanelValues.PerformLayout();
			LayOutFixedDialog(this.tableLayoutPanelMain, "DataSeriesDialog", "Series", new EventHandler(this.OK_Click), out this.buttonOK, out this.buttonCancel);
		}
	}
}
