/// <summary>
/// Keeps a category list box and a chart type picker in step with the chart type of a chosen
/// source. The base class exposes the active chart and enables the bound control only when the
/// chart sheet can be edited. ApplyCore reads the type from chartTypeSource and selects its
/// category and type. A picker selection becomes a command from that source. A category list change
/// only moves the picker to the new category and issues no command.
/// </summary>
abstract class ChartBinderBase : ValidatedControlBinder {
	internal ChartBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control) : base(settings, control) {}
	internal ChartBinderBase(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ErrorProvider errorProvider) : base(settings, control, errorProvider) {}

	internal bool HasChart() {
		return Validator.HasActiveChart;
	}

	internal SpreadsheetGear.Charts.IChart CurrentChart() {
		return Validator.ActiveChart;
	}

	internal override void OnRefresh() {
		if (BoundControl != null) BoundControl.Enabled = Validator.CanEditChartSheet;
	}

	internal class ChartTypeBinder : ChartBinderBase {
		ChartTypePicker chartTypePicker;
		System.Windows.Forms.ListBox categoryList;
		ChartTypeFormatting.ChartTypeSource chartTypeSource;

		internal ChartTypeBinder(WorkbookSetContext settings, System.Windows.Forms.Control control, System.Windows.Forms.ListBox listBox, ChartTypePicker chartTypePicker) : base(settings, control) {
			categoryList = listBox;
			this.chartTypePicker = chartTypePicker;
			ControlHelper.SetItems(listBox, ControlHelper.GetCategoryNames(ControlHelper.ChartTypeCategoryList));

			categoryList.SelectedIndexChanged += new System.EventHandler(OnCategoryListSelectedIndexChanged);
			this.chartTypePicker.AddSelectionChanged(new System.EventHandler(OnPickerValueChanged));
		}

		/// <summary>
		/// ApplyCore and ApplySenderCore both dereference chartTypeSource, so it must be set here
		/// before either of them runs.
		/// </summary>
		internal void SetCommandSource(ChartTypeFormatting.ChartTypeSource source) {
			chartTypeSource = source;
			Apply();
		}

		internal override void ApplyCore() {
			ShowChartType(chartTypeSource.GetChartType());
		}

		internal override void ApplySenderCore(object sender) {
			if (chartTypePicker.HasSelectedItem()) {
				SpreadsheetGear.Charts.ChartType chartType = chartTypePicker.GetChartType();
				SpreadsheetGear.Commands.Command command = chartTypeSource.CreateCommand(chartType);
				// When ExecuteCommand returns false, the controls are put back to the source's
				// current chart type under the category now shown in the list.
				if (!ExecuteCommand(command)) ShowCategoryAndType(CurrentCategory(), chartTypeSource.GetChartType());
			}
		}

		ChartCategory CurrentCategory() {
			return ControlHelper.ParseChartCategory(categoryList.Text);
		}

		void ShowChartType(SpreadsheetGear.Charts.ChartType chartType) {
			ChartCategory category = ControlHelper.GetChartCategory(chartType);

			// A chart type whose category has an empty name clears the list selection and leaves
			// the picker on the Column category with nothing selected.
			if (ControlHelper.GetChartCategoryName(category).Length == 0) {
				categoryList.SelectedIndex = -1;
				chartTypePicker.SetCategory(ChartCategory.Column);
				chartTypePicker.ResetSelection();
				return;
			}

			ShowCategoryAndType(category, chartType);
		}

		void ShowCategoryAndType(ChartCategory category, SpreadsheetGear.Charts.ChartType chartType) {
			categoryList.Text = ControlHelper.GetChartCategoryName(category);
			chartTypePicker.SetCategory(category);
			chartTypePicker.SetChartType(chartType);
		}

		void OnPickerValueChanged(object sender, System.EventArgs e) {
			ApplySender(sender);
		}

		void OnCategoryListSelectedIndexChanged(object sender, System.EventArgs e) {
			chartTypePicker.SetCategory(CurrentCategory());
		}
	}
}
