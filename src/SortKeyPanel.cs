/*
 * Edits one key of a SortSpec: the column or row it sorts by, ascending or descending order, and
 * normal or text-as-numbers data. Load stores the spec and the key's index, then calls RunGuarded.
 * Apply rebuilds the key list from the spec's range and orientation and copies the key's settings
 * into the controls. Every control change goes through HandleAction to OnAction, which writes the
 * controls back to the key and has the SortHistory remember the spec. The panel is enabled only
 * while the active validator reports CanGroupSingleArea.
 */
using System;
using System.Windows.Forms;

partial class SortKeyPanel : OptionsPanelBase
{
	/// <summary>
	/// Caps the list, so a range wider or taller than this offers only its first 2000 columns or
	/// rows.
	/// </summary>
	const int MAX_CHOICES = 2000;
	SortSpec sortData;
	/// <summary>
	/// Zero-based index into sortData.GetKeys() of the key this panel edits.
	/// </summary>
	int nKey;

	#region Construction
	public SortKeyPanel() : this(null)
	{
	}

	internal SortKeyPanel(WorkbookSetContext dialogData) : base(dialogData)
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
	}
	
	#endregion

	#region API

	internal void Load(SortSpec sortData, int nKey)
	{
		this.sortData = sortData;
		this.nKey = nKey;

		// Shows the key one-based with an ampersand mnemonic, so nKey 0 gives "Key &1:".
		labelKey.Text = "Key &" + (nKey + 1) + ":";

		base.RunGuarded();
	}

	internal override void UpdateEnabled()
	{
		Enabled = GetActiveValidator().CanGroupSingleArea;
	}

	internal override void Apply()
	{
		UpdateKeyChoices();

		// The stored key index can exceed the rebuilt list, for instance after the 2000 cap, so it
		// falls back to the first entry before being selected.
		if (listBoxKey.Items.Count <= SortKey.Key)
			SortKey.Key = 0;

		listBoxKey.SelectedIndex = SortKey.Key;

		SpreadsheetGear.SortOrder order = SortKey.Order;

		switch (order)
		{
			case SpreadsheetGear.SortOrder.Descending: radioButtonOrderDescending.Checked = true; break;
			case SpreadsheetGear.SortOrder.Ascending: radioButtonOrderAscending.Checked = true; break;
		}

		SpreadsheetGear.SortDataOption dataOption = SortKey.DataOption;
		switch (dataOption)
		{
			case SpreadsheetGear.SortDataOption.TextAsNumbers: radioButtonDataOptionTextAsNumbers.Checked = true; break;
			case SpreadsheetGear.SortDataOption.Normal: radioButtonDataOptionNormal.Checked = true; break;
		}
	}

	internal override void OnAction(object sender)
	{
		SpreadsheetGear.SortKey sortKey = SortKey;

		// The list position becomes the key, so entry i means the i-th column or row counted from
		// the start of the range.
		SortKey.Key = listBoxKey.SelectedIndex;

		if (radioButtonOrderAscending.Checked)
			sortKey.Order = SpreadsheetGear.SortOrder.Ascending;
		else if (radioButtonOrderDescending.Checked)
			sortKey.Order = SpreadsheetGear.SortOrder.Descending;

		if (radioButtonDataOptionNormal.Checked)
			sortKey.DataOption = SpreadsheetGear.SortDataOption.Normal;
		else if (radioButtonDataOptionTextAsNumbers.Checked)
			sortKey.DataOption = SpreadsheetGear.SortDataOption.TextAsNumbers;

		DataManager.Remember(sortData);
	}

	internal override string GetTitle()
	{
		return null;
	}

	SpreadsheetGear.SortKey SortKey
	{
		get { return sortData.GetKeys()[this.nKey]; }
	}

	SortHistory DataManager
	{
		get { return GetContext().GetContext(); }
	}
	#endregion

	#region Event handlers
	private void radioButtonOrderDescending_CheckedChanged(object sender, System.EventArgs e)
	{
		HandleAction(sender);
	}

	private void listBoxKey_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		HandleAction(sender);
	}

	#endregion

	#region Private functions

	void UpdateKeyChoices()
	{
		// Header text is read only when CanGroupSingleArea is true; otherwise range stays null and
		// no headers are added.
		SpreadsheetGear.IRange range = GetActiveValidator().CanGroupSingleArea ? GetActiveValidator().Worksheet.Cells : null;
		CellRange theRange = sortData.GetRange();

		int rangeTop = theRange.Top();
		int rangeLeft = theRange.FirstColumn();
		int rangeBottom = theRange.Bottom();
		int rangeRight = theRange.LastColumn();

		listBoxKey.Items.Clear();

		// Rows orientation offers one choice per column of the range; the other branch offers one
		// per row.
		if (sortData.GetOrientation() == SpreadsheetGear.SortOrientation.Rows)
		{
			// Headers come from the row just above the range, so a range starting in the first row
			// gets none.
			bool bAreHeaders = range != null && rangeTop > 0;

			// Example: columns 5 to 3004 span 3000, so rangeRight becomes 5 + 2000 - 1 = 2004.
			if (rangeRight - rangeLeft + 1 > MAX_CHOICES)
				rangeRight = rangeLeft + MAX_CHOICES - 1;

			for (int col = rangeLeft; col <= rangeRight; col++)
			{
				string choice = "Column " + ColorPalette.ColumnNumberToName(GetContext().GetWorkbookSet(), col);
				if (bAreHeaders)
				{
					string header = range[rangeTop - 1, col].Text;
					if (header != null && header.Length > 0)
						choice += "   (" + header + ")";
				}

				listBoxKey.Items.Add(choice);
			}
		}
		else
		{
			bool bAreHeaders = range != null && rangeLeft > 0;

			if (rangeBottom - rangeTop + 1 > MAX_CHOICES)
				rangeBottom = rangeTop + MAX_CHOICES - 1;

			for (int row = rangeTop; row <= rangeBottom; row++)
			{
				// Row indices are zero-based, so row 0 is shown as "Row 1".
				string choice = "Row " + (row + 1);
				if (bAreHeaders)
				{
					// The header is the cell just left of the range's first column, so a range
					// starting in the first column gets none.
					string header = range[row, rangeLeft - 1].Text;
					if (header != null && header.Length > 0)
						choice += "   (" + header + ")";
				}

				listBoxKey.Items.Add(choice);
			}
		}
	}

	#endregion
}
