using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal partial class DrawingTypes
{
	internal partial class ShapeImpl
	{
		/// <summary>
		/// The control settings of a form-control shape, read from and written to its object
		/// record.
		/// </summary>
		internal class ControlShape : IControlFormat
		{
			private readonly ShapeImpl shape;

			internal ControlShape(ShapeImpl shape)
			{
				this.shape = shape;
			}

			private ControlEnums Control
			{
				get { return shape.Obj; }
			}

			private void Changed()
			{
				shape.NotifyChanged(ObjectChangeKind.const_7);
			}

			public int DropDownLines
			{
				get { return Control.GetLineCount(); }
				set
				{
					Control.SetLineCount(value);
					Changed();
				}
			}

			public double LargeChange
			{
				get { return Control.GetLargeChange(); }
				set
				{
					Control.SetLargeChange(value);
					Changed();
				}
			}

			public double SmallChange
			{
				get { return Control.GetSmallChange(); }
				set
				{
					Control.SetSmallChange(value);
					Changed();
				}
			}

			public double Max
			{
				get { return Control.GetMaximum(); }
				set
				{
					Control.SetMaximum(value);
					Changed();
				}
			}

			public double Min
			{
				get { return Control.GetMinimum(); }
				set
				{
					Control.SetMinimum(value);
					Changed();
				}
			}

			/// <summary>
			/// The formula of the cell the control's value is linked to. A new link takes the
			/// cell's value into the control; the cell is written only when the control changes.
			/// </summary>
			public string LinkedCell
			{
				get { return Control.GetLinkText(); }
				set
				{
					Control.LinkToFormula(value, false);
					Changed();
				}
			}

			/// <summary>
			/// The formula of the range a list control takes its items from.
			/// </summary>
			public string ListFillRange
			{
				get { return Control.GetLinkFormulaText(); }
				set
				{
					Control.SetLinkFormulaText(value);
					Changed();
				}
			}

			public string[] List
			{
				get { return Control.GetItems(); }
			}

			/// <summary>
			/// The selected item of a list control, 1-based, 0 for none.
			/// </summary>
			public int ListIndex
			{
				get { return (int)Control.ReadCurrentValue(true) + 1; }
				set
				{
					Control.ApplyValue(value - 1, true);
					Changed();
				}
			}

			public double Value
			{
				get { return Control.ReadCurrentValue(true); }
				set
				{
					Control.ApplyValue(value, true);
					Changed();
				}
			}

			/// <summary>
			/// The cell the control's value is linked to, or null.
			/// </summary>
			internal IRange GetLinkedRange()
			{
				Worksheet2 sheet;
				int row;
				int column;
				if (Control.TryGetCellRef(out sheet, out row, out column))
				{
					return ((IWorksheet)sheet).Cells[row, column];
				}
				return null;
			}
		}
	}
}
