/*
 * Edits the settings that apply to the whole SortSpec: its orientation and the flag tied to the
 * check box. Load stores the spec and calls RunGuarded. Apply copies the orientation and
 * GetHasHeader into the controls. Each control change goes through HandleAction to OnAction, which
 * writes the values back and has the SortHistory remember the spec.
 */
using System;
using System.Windows.Forms;

partial class SortOrientationPanel : OptionsPanelBase
{
	SortSpec sortData;
	
	#region Construction
	public SortOrientationPanel() : this(null)
	{
	}

	internal SortOrientationPanel(WorkbookSetContext dialogData) : base(dialogData)
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
	}
	
	#endregion

	#region API

	internal void Load(SortSpec sortData)
	{
		this.sortData = sortData;
		base.RunGuarded();
	}

	internal override void UpdateEnabled()
	{
		Enabled = GetActiveValidator().CanGroupSingleArea;
	}

	internal override void Apply()
	{
		switch (sortData.GetOrientation())
		{
			case SpreadsheetGear.SortOrientation.Columns: radioButtonOrientationColumns.Checked = true; break;
			case SpreadsheetGear.SortOrientation.Rows: radioButtonOrientationRows.Checked = true; break;
		}

		checkBoxCaseSensitive.Checked = sortData.GetHasHeader();
	}

	internal override void OnAction(object sender)
	{
		// If neither radio button is checked, the spec keeps its current orientation.
		if (radioButtonOrientationRows.Checked)
			sortData.SetOrientation(SpreadsheetGear.SortOrientation.Rows);
		else if (radioButtonOrientationColumns.Checked)
			sortData.SetOrientation(SpreadsheetGear.SortOrientation.Columns);
		
		sortData.SetHasHeader(checkBoxCaseSensitive.Checked);

		DataManager.Remember(sortData);
	}

	internal override string GetTitle()
	{
		return null;
	}

	SortHistory DataManager
	{
		get { return GetContext().GetContext(); }
	}
	#endregion

	#region Event handlers

	private void radioButtonOrientationColumns_CheckedChanged(object sender, System.EventArgs e)
	{
		HandleAction(sender);
	}

	#endregion
}
