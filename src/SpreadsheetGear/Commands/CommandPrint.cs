/*
 * Defines a print command that records either one sheet with a print scope or a collection of
 * printable objects, together with preview and dialog flags. A Windows Forms subclass's Execute
 * reads that state through the read-only properties, builds a PrintDocument, and sends it to a
 * preview window, a print dialog or straight to the printer. The namespace below also holds
 * event-argument classes that carry sheet, tab, range, shape or error data to handlers. Several of
 * them expose a writable Cancel or Handled flag that handlers can set for the raiser to read back.
 */
namespace SpreadsheetGear.Commands
{
	public abstract class CommandPrint : Command
	{
		/// <summary>
		/// Stays null when the sheet constructor is used, and Execute relies on that null to choose
		/// the sheet-and-scope path.
		/// </summary>
		private System.Collections.Generic.ICollection<IPrintable> _printables;
		private ISheet _sheet;
		private SpreadsheetGear.Printing.PrintWhat _printWhat;
		private bool _printPreview;
		private bool _showPrintDialog;

		/// <summary>
		/// Reads sheet.Workbook before anything else, so a null sheet fails here before any field
		/// is set.
		/// </summary>
		public CommandPrint(ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool printPreview, bool showPrintDialog)
		{
			Init(sheet.Workbook);
			_sheet = sheet;
			_printWhat = printWhat;
			_printPreview = printPreview;
			_showPrintDialog = showPrintDialog;
		}

		/// <summary>
		/// Only the first element is inspected, to find the owning sheet whose workbook goes to
		/// Init. With an empty collection _sheet stays null, so reading _sheet.Workbook at Init
		/// throws a NullReferenceException.
		/// </summary>
		public CommandPrint(System.Collections.Generic.ICollection<IPrintable> printables, bool printPreview, bool showPrintDialog)
		{
			using (System.Collections.Generic.IEnumerator<IPrintable> enumerator = printables.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					IPrintable first = enumerator.Current;
					// Checked in order sheet, range, chart. A range gives its Worksheet and a
					// chart its Sheet, and any other first element throws before Init runs.
					if (first is ISheet)
					{
						_sheet = (ISheet)first;
					}
					else if (first is IRange)
					{
						_sheet = ((IRange)first).Worksheet;
					}
					else if (first is SpreadsheetGear.Charts.IChart)
					{
						_sheet = ((SpreadsheetGear.Charts.IChart)first).Sheet;
					}
					else
					{
						throw new System.InvalidOperationException("Invalid printable object.");
					}
				}
			}
			Init(_sheet.Workbook);
			// Keeps the caller's collection reference itself, so later changes to that collection
			// are what Execute prints.
			_printables = printables;
			_printPreview = printPreview;
			_showPrintDialog = showPrintDialog;
		}

		public override string DisplayText
		{
			get
			{
				return "Print";
			}
		}

		public bool IsPrintPreview
		{
			get
			{
				return _printPreview;
			}
		}

		public bool IsShowPrintDialog
		{
			get
			{
				return _showPrintDialog;
			}
		}

		public System.Collections.Generic.ICollection<IPrintable> Printables
		{
			get
			{
				return _printables;
			}
		}

		public SpreadsheetGear.Printing.PrintWhat PrintWhat
		{
			get
			{
				return _printWhat;
			}
		}

		public ISheet Sheet
		{
			get
			{
				return _sheet;
			}
		}

		public override CommandUndoSupport UndoSupport
		{
			get
			{
				return CommandUndoSupport.Ignore;
			}
		}
	}
}

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// Carries a sheet and tab index fixed at construction; the internal constructor keeps creation
	/// inside the assembly.
	/// </summary>
	public class ActiveTabChangedEventArgs : System.EventArgs
	{
		private ISheet _sheet;
		private int _activeTabIndex;

		internal ActiveTabChangedEventArgs(ISheet sheet, int activeTabIndex)
		{
			_sheet = sheet;
			_activeTabIndex = activeTabIndex;
		}

		public ISheet Sheet
		{
			get
			{
				return _sheet;
			}
		}

		public int TabIndex
		{
			get
			{
				return _activeTabIndex;
			}
		}
	}

	/// <summary>
	/// Cancel starts false and is the only writable member, so the raiser can read a handler's
	/// choice back after the event.
	/// </summary>
	public class ActiveTabChangingEventArgs : System.EventArgs
	{
		private ISheet _sheet;
		private int _activeTabIndex;
		private bool _cancel;

		internal ActiveTabChangingEventArgs(ISheet sheet, int activeTabIndex)
		{
			_sheet = sheet;
			_activeTabIndex = activeTabIndex;
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public ISheet Sheet
		{
			get
			{
				return _sheet;
			}
		}

		public int TabIndex
		{
			get
			{
				return _activeTabIndex;
			}
		}
	}

	public class CalculateEventArgs : System.EventArgs
	{
		public CalculateEventArgs()
		{
		}
	}

	/// <summary>
	/// The reason is fixed at construction, while Cancel and Entry are left for handlers to set.
	/// </summary>
	public class CellBeginEditEventArgs : System.EventArgs
	{
		private bool _cancel;
		private string _entry;
		private CellBeginEditReason _reason;

		internal CellBeginEditEventArgs(CellBeginEditReason reason)
		{
			_reason = reason;
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public string Entry
		{
			get
			{
				// Returns an empty string when Entry is unset or set to null, so readers never see
				// null here.
				if (_entry != null)
				{
					return _entry;
				}
				return "";
			}
			set
			{
				_entry = value;
			}
		}

		public CellBeginEditReason Reason
		{
			get
			{
				return _reason;
			}
		}
	}

	/// <summary>
	/// Unlike CellBeginEditEventArgs, Entry here returns the raw field, which is null until set.
	/// </summary>
	public class CellCancelEditEventArgs : System.EventArgs
	{
		private bool _cancel;
		private string _entry;
		private IRange _rangeSelection;
		private IRange _activeCell;

		internal CellCancelEditEventArgs(IRange rangeSelection, IRange activeCell)
		{
			_rangeSelection = rangeSelection;
			_activeCell = activeCell;
		}

		public IRange ActiveCell
		{
			get
			{
				return _activeCell;
			}
		}

		public IRange RangeSelection
		{
			get
			{
				return _rangeSelection;
			}
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public string Entry
		{
			get
			{
				return _entry;
			}
			set
			{
				_entry = value;
			}
		}
	}

	/// <summary>
	/// Same shape as CellCancelEditEventArgs: Entry may be null, and Cancel starts false.
	/// </summary>
	public class CellEndEditEventArgs : System.EventArgs
	{
		private bool _cancel;
		private string _entry;
		private IRange _rangeSelection;
		private IRange _activeCell;

		internal CellEndEditEventArgs(IRange rangeSelection, IRange activeCell)
		{
			_rangeSelection = rangeSelection;
			_activeCell = activeCell;
		}

		public IRange ActiveCell
		{
			get
			{
				return _activeCell;
			}
		}

		public IRange RangeSelection
		{
			get
			{
				return _rangeSelection;
			}
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public string Entry
		{
			get
			{
				return _entry;
			}
			set
			{
				_entry = value;
			}
		}
	}

	public class CommandPrint : SpreadsheetGear.Commands.CommandPrint
	{
		public CommandPrint(ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat, bool printPreview, bool showPrintDialog)
			: base(sheet, printWhat, printPreview, showPrintDialog)
		{
		}

		public CommandPrint(System.Collections.Generic.ICollection<IPrintable> printables, bool printPreview, bool showPrintDialog)
			: base(printables, printPreview, showPrintDialog)
		{
		}

		/// <summary>
		/// Virtual so a subclass can supply a different document type; the default wraps the sheet
		/// and scope in a WorkbookPrintDocument.
		/// </summary>
		protected virtual System.Drawing.Printing.PrintDocument CreatePrintDocument(ISheet sheet, SpreadsheetGear.Printing.PrintWhat printWhat)
		{
			return new SpreadsheetGear.Drawing.Printing.WorkbookPrintDocument(sheet, printWhat);
		}

		protected virtual System.Drawing.Printing.PrintDocument CreatePrintDocument(System.Collections.Generic.ICollection<IPrintable> printables)
		{
			return new SpreadsheetGear.Drawing.Printing.WorkbookPrintDocument(printables);
		}

		/// <summary>
		/// Chooses the collection path whenever Printables is non-null, then applies preview,
		/// dialog or direct print in that order of precedence.
		/// </summary>
		protected override bool Execute()
		{
			System.Drawing.Printing.PrintDocument printDocument;
			if (Printables != null)
			{
				printDocument = CreatePrintDocument(Printables);
			}
			else
			{
				printDocument = CreatePrintDocument(Sheet, PrintWhat);
			}
			// Disposes the document only after the modal preview or dialog has returned, or after
			// Print finishes.
			using (printDocument)
			{
				// Preview wins over the dialog flag: if both are true, only the preview window is
				// shown.
				if (IsPrintPreview)
				{
					PrintPreviewWindow previewDialog = new PrintPreviewWindow();
					previewDialog.Document = printDocument;
					previewDialog.ShowDialog();
				}
				else if (IsShowPrintDialog)
				{
					System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
					printDialog.Document = printDocument;
					// IntPtr.Size is 8 in a 64-bit process, which turns on the extended dialog
					// style; in a 32-bit process (size 4) the default style is kept.
					if (System.IntPtr.Size > 4)
					{
						printDialog.UseEXDialog = true;
					}
					// Any result other than OK prints nothing.
					if (printDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						printDocument.Print();
					}
				}
				else
				{
					printDocument.Print();
				}
			}
			// Returns true on every path, including a cancelled print dialog.
			return true;
		}
	}

	/// <summary>
	/// Holds only the range passed at construction.
	/// </summary>
	public class RangeChangedEventArgs : System.EventArgs
	{
		private IRange _range;

		internal RangeChangedEventArgs(IRange range)
		{
			_range = range;
		}

		public IRange Range
		{
			get
			{
				return _range;
			}
		}
	}

	/// <summary>
	/// Holds the new selection range; the property name differs from the field name.
	/// </summary>
	public class RangeSelectionChangedEventArgs : System.EventArgs
	{
		private IRange _range;

		internal RangeSelectionChangedEventArgs(IRange range)
		{
			_range = range;
		}

		public IRange RangeSelection
		{
			get
			{
				return _range;
			}
		}
	}

	/// <summary>
	/// Like RangeSelectionChangedEventArgs but with a Cancel flag that starts false for handlers to
	/// set.
	/// </summary>
	public class RangeSelectionChangingEventArgs : System.EventArgs
	{
		private bool _cancel;
		private IRange _range;

		internal RangeSelectionChangingEventArgs(IRange range)
		{
			_range = range;
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public IRange RangeSelection
		{
			get
			{
				return _range;
			}
		}
	}

	/// <summary>
	/// Carries no data; only the event itself matters to handlers.
	/// </summary>
	public class ScrollPositionChangedEventArgs : System.EventArgs
	{
		public ScrollPositionChangedEventArgs()
		{
		}
	}

	/// <summary>
	/// Passes the control along with the shape and action type, so a handler can reach the hosting
	/// control.
	/// </summary>
	public class ShapeActionEventArgs : System.EventArgs
	{
		private SpreadsheetGear.Shapes.IShape _shape;
		private ShapeActionType _shapeActionType;
		private System.Windows.Forms.Control _control;

		internal ShapeActionEventArgs(SpreadsheetGear.Shapes.IShape shape, ShapeActionType shapeActionType, System.Windows.Forms.Control control)
		{
			_shape = shape;
			_shapeActionType = shapeActionType;
			_control = control;
		}

		public System.Windows.Forms.Control Control
		{
			get
			{
				return _control;
			}
		}

		public SpreadsheetGear.Shapes.IShape Shape
		{
			get
			{
				return _shape;
			}
		}
		public ShapeActionType ShapeActionType
		{
			get
			{
				return _shapeActionType;
			}
		}
	}

	public class ShapeSelectionChangedEventArgs : System.EventArgs
	{
		private SpreadsheetGear.Shapes.IShapeRange _shapeRange;

		internal ShapeSelectionChangedEventArgs(SpreadsheetGear.Shapes.IShapeRange shapeRange)
		{
			_shapeRange = shapeRange;
		}

		public SpreadsheetGear.Shapes.IShapeRange ShapeSelection
		{
			get
			{
				return _shapeRange;
			}
		}
	}

	/// <summary>
	/// Cancel starts false, and the shape range stays fixed after construction.
	/// </summary>
	public class ShapeSelectionChangingEventArgs : System.EventArgs
	{
		private bool _cancel;
		private SpreadsheetGear.Shapes.IShapeRange _shapeRange;

		internal ShapeSelectionChangingEventArgs(SpreadsheetGear.Shapes.IShapeRange shapeRange)
		{
			_shapeRange = shapeRange;
		}

		public bool Cancel
		{
			get
			{
				return _cancel;
			}
			set
			{
				_cancel = value;
			}
		}
		public SpreadsheetGear.Shapes.IShapeRange ShapeSelection
		{
			get
			{
				return _shapeRange;
			}
		}
	}

	/// <summary>
	/// Has no explicit constructor, so Caption and Message start null and Handled starts false.
	/// </summary>
	public class ShowErrorEventArgs : System.EventArgs
	{
		private bool _handled;
		private string _message;
		private string _caption;

		public string Caption
		{
			get
			{
				// Returns an empty string while Caption is unset or set to null.
				if (_caption != null)
				{
					return _caption;
				}
				return "";
			}
			set
			{
				_caption = value;
			}
		}
		public bool Handled
		{
			get
			{
				return _handled;
			}
			set
			{
				_handled = value;
			}
		}
		public string Message
		{
			get
			{
				// Same rule as Caption: a null Message reads back as an empty string.
				if (_message != null)
				{
					return _message;
				}
				return "";
			}
			set
			{
				_message = value;
			}
		}
	}
}
