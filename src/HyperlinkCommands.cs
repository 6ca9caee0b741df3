/*
 * Holds the hyperlink shown for the current cell selection and writes a hyperlink back to a range.
 * CaptureFrom reads the selection's hyperlinks through the context's ActiveValidator. It updates
 * the stored fields only when something differs and returns whether it did. ApplyTo removes
 * hyperlinks lying inside the range while keeping the cells' formats, then adds one hyperlink
 * built from the stored address, subaddress, screen tip and text.
 */
using System;
using SpreadsheetGear;

internal abstract class HyperlinkCommands
{
	#region Constructor and Overrides

	protected HyperlinkCommands()
	{
	}

	#endregion

	#region Nested Types

	internal class HyperlinkState
	{
		#region Internal Fields

		private Level _hyperlinkType;
		private string _address;
		private string _subAddress;
		private string _screenTip;
		private string _textToDisplay;
		private bool _hasHyperlink;

		#endregion

		#region Constructor and Overrides

		public HyperlinkState()
		{
		}

		#endregion

		#region Public Properties and Methods

		internal string GetAddress()
		{
			return _address;
		}

		internal void SetAddress(string address)
		{
			_address = address;
		}

		internal bool HasLink { get { return _hasHyperlink; } }

		internal void SetLinkPresent(bool hasHyperlink)
		{
			_hasHyperlink = hasHyperlink;
		}

		internal string GetSubAddress()
		{
			return _subAddress;
		}

		internal void SetSubAddress(string subAddress)
		{
			_subAddress = subAddress;
		}

		internal string GetScreenTip()
		{
			return _screenTip;
		}

		internal void SetScreenTip(string screenTip)
		{
			_screenTip = screenTip;
		}

		internal string GetTextToDisplay()
		{
			return _textToDisplay;
		}

		internal void SetTextToDisplay(string textToDisplay)
		{
			_textToDisplay = textToDisplay;
		}

		internal Level GetLinkType()
		{
			return _hyperlinkType;
		}

		internal void SetLinkType(Level hyperlinkType)
		{
			_hyperlinkType = hyperlinkType;
		}

		internal bool CaptureFrom(WorkbookSetContext context)
		{
			// Starts from Level.Trace and empty strings, which are also the values compared and
			// stored when no selection range exists.
			Level hyperlinkType = Level.Trace;
			string address = "";
			string subAddress = "";
			string screenTip = "";
			string textToDisplay = "";
			
			bool hasHyperlink = false;
			SelectionState validator = context.GetCommandManager().ActiveValidator;
			if (validator.HasSelectionRange)
			{
				IRange range = validator.SelectionRange;
				IHyperlinks hyperlinks = range.Hyperlinks;
				int n = hyperlinks.Count;
				IHyperlink hyperlink = (n > 0 ? hyperlinks[0] : null);

				// With no hyperlinks the flag is set while hyperlink stays null. With exactly one
				// it is set only when that link's range matches the selection rectangle exactly.
				// With two or more it stays false and the defaults are kept.
				if (n == 0)
				{
					hasHyperlink = true;
				}
				else if (n == 1)
				{
					CellRange cellRange = RangeHelper.ToCellRect(range);
					hasHyperlink = RangeHelper.ToCellRect(hyperlink.Range).IsSameRange(cellRange);
				}

				if (hasHyperlink)
				{
					hyperlinkType = context.GetDataStore().GetHyperlinkKind(hyperlink);
					// The zero-hyperlink case reaches here with hyperlink null, leaving the
					// strings empty.
					if (hyperlink != null)
					{
						address = hyperlink.Address;
						subAddress = hyperlink.SubAddress;
						screenTip = hyperlink.ScreenTip;
						textToDisplay = hyperlink.TextToDisplay;
					}
				}
			}

			// String == compares by value, so capturing the same link again returns false without
			// touching the fields.
			if (hasHyperlink == HasLink &&
				hyperlinkType == GetLinkType() &&
				address == GetAddress() &&
				subAddress == GetSubAddress() &&
				screenTip == GetScreenTip() &&
				textToDisplay == GetTextToDisplay())
			{
				return false;
			}

			SetLinkPresent(hasHyperlink);
			SetLinkType(hyperlinkType);
			SetAddress(address);
			SetSubAddress(subAddress);
			SetScreenTip(screenTip);
			SetTextToDisplay(textToDisplay);
			return true;
		}

		internal void ApplyTo(IRange range)
		{
			IHyperlinks hyperlinks = range.Hyperlinks;
			CellRange cellRange = RangeHelper.ToCellRect(range);
			IRange reusableFormats = null;

			int i = hyperlinks.Count;
			// Walking from the last index down means deleting entry i does not shift the indices
			// still to be visited.
			while (i-- > 0)
			{
				IHyperlink hyperlink = hyperlinks[i];
				CellRange hyperlinkRange = RangeHelper.ToCellRect(hyperlink.Range);
				// Only hyperlinks wholly inside the range are deleted; ones that only overlap it
				// stay.
				if (cellRange.ContainsRange(hyperlinkRange))
				{
					// Before the first deletion the range's formats are copied once to the same
					// cells on a new scratch workbook's first worksheet. They are pasted back
					// after the loop, so the cells end with the formats they had before any
					// deletion.
					if (reusableFormats == null)
					{
						IWorkbook workbook = Factory.GetWorkbook(range.WorkbookSet.Culture);
						reusableFormats = RangeHelper.GetRectRange(workbook.Worksheets[0], cellRange);
						range.Copy(reusableFormats, PasteType.Formats, PasteOperation.None, false, false);
					}
					hyperlink.Delete();
				}
			}

			if (reusableFormats != null)
				reusableFormats.Copy(range, PasteType.Formats, PasteOperation.None, false, false);
			
			// Adds a single hyperlink over the whole range, even when nothing was deleted.
			range.Hyperlinks.Add(range, _address, _subAddress, _screenTip, _textToDisplay);
		}

		#endregion
	}

	#endregion
}
