using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed partial class ExternalLink
	{
		/// <summary>
		/// One sheet of a linked workbook, at its index in that workbook: the sheet itself while the
		/// workbook is open, its name, and a sheet of cached values for when it is not.
		/// </summary>
		internal sealed class SelectionItem
		{
			private readonly ExternalLink link;

			private int index;

			private CharBuffer name;

			private Worksheet2 sheet;

			private Worksheet2 cache;

			/// <summary>
			/// The cell format index read from a record, as it stands.
			/// </summary>
			internal static int smethod_0(int value)
			{
				return value;
			}

			internal SelectionItem(ExternalLink link, Worksheet2 sheet, int index)
			{
				this.link = link;
				this.sheet = sheet;
				this.name = sheet.SheetName();
				this.index = index;
			}

			internal SelectionItem(ExternalLink link, CharBuffer name, int index)
			{
				this.link = link;
				this.name = name;
				this.index = index;
			}

			/// <summary>
			/// Drops the open sheet and the cached values, as when the link is reset.
			/// </summary>
			internal void method_0()
			{
				this.sheet = null;
				this.cache = null;
			}

			/// <summary>
			/// The cell store of the given column positioned at row, read from the open sheet or
			/// else from the cached values; #REF! when there is neither.
			/// </summary>
			internal RunStore method_2(ref CalcEngine.EvalState state, int row, int column)
			{
				WorksheetBase source = this.method_3();
				if (source == null)
				{
					return WorksheetBase.SetError(ref state, ValueError.Ref);
				}
				return state.Cursor.WithPosition(source.GetColumnRuns(column), row);
			}

			/// <summary>
			/// The sheet that values are read from: the open sheet, or else the cached values.
			/// </summary>
			internal WorksheetBase method_3()
			{
				if (this.sheet != null)
				{
					return this.sheet;
				}
				return this.cache;
			}

			/// <summary>
			/// The cached values, or null when none were read or made.
			/// </summary>
			internal WorksheetBase method_4()
			{
				return this.cache;
			}

			internal int method_5()
			{
				return this.index;
			}

			internal void method_6(int value)
			{
				this.index = value;
			}

			/// <summary>
			/// The sheet name: the open sheet's current name, or the name last known.
			/// </summary>
			internal CharBuffer method_7()
			{
				if (this.sheet != null)
				{
					return this.sheet.SheetName();
				}
				return this.name;
			}

			internal Worksheet2 method_9()
			{
				return this.sheet;
			}

			/// <summary>
			/// Evaluates the state's current area of this sheet into the state.
			/// </summary>
			internal void method_11(ref CalcEngine.EvalState state)
			{
				WorksheetBase source = this.method_3();
				if (source == null)
				{
					state.set_Error(ValueError.Ref);
					return;
				}
				source.EvaluateToState(ref state);
			}

			/// <summary>
			/// Pushes the state's current area of this sheet.
			/// </summary>
			internal void method_12(ref CalcEngine.EvalState state)
			{
				WorksheetBase source = this.method_3();
				if (source == null)
				{
					state.set_Error(ValueError.Ref);
					return;
				}
				source.PushArea(ref state);
			}

			/// <summary>
			/// Sets the open sheet, or detaches it with null; the name of a detached sheet is kept,
			/// and its values too when the workbook holding the link saves link values.
			/// </summary>
			internal void method_15(Worksheet2 value)
			{
				if (this.sheet != null)
				{
					this.name = this.sheet.SheetName();
					if (value == null && this.link.Manager().SaveLinkValues)
					{
						this.cache = null;
						this.sheet.CopyValuesTo(this.EnsureCache());
					}
				}
				this.sheet = value;
			}

			/// <summary>
			/// Starts the cached values of this sheet from an XCT record; the CRN records that
			/// follow fill them. False when the link has no workbook to keep them in.
			/// </summary>
			internal bool method_16(BiffRecordWriter reader)
			{
				return this.EnsureCache() != null;
			}

			/// <summary>
			/// Drops the cached values.
			/// </summary>
			internal void method_17()
			{
				this.cache = null;
			}

			/// <summary>
			/// Reads one CRN record into the cached values: the last and first column, the row, then
			/// one value a column, each a type byte and eight bytes (empty, number, text, logical or
			/// error).
			/// </summary>
			internal void method_18(BiffRecordWriter reader)
			{
				Worksheet2 target = this.EnsureCache();
				int lastColumn = reader.ReadByte();
				int firstColumn = reader.ReadByte();
				int row = reader.ReadUInt16();
				byte[] bytes = new byte[8];
				for (int column = firstColumn; column <= lastColumn; column++)
				{
					switch (reader.ReadByte())
					{
					case 1:
						reader.ReadBytes(bytes, 0, 8);
						target.SetCellNumber(row, column, BitConverter.ToDouble(bytes, 0), false);
						break;
					case 2:
					{
						int length = reader.ReadUInt16();
						int options = reader.ReadByte();
						CharBuffer text = new CharBuffer(length);
						reader.ReadContinuedValues(length, options, ref text);
						target.SetCellText(row, column, target.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref text));
						break;
					}
					case 4:
						target.SetCellLogical(row, column, reader.ReadByte() != 0);
						reader.SkipBytes(7);
						break;
					case 16:
						target.SetCellError(row, column, Worksheet2.ToValueError((ErrorCode)reader.ReadByte()));
						reader.SkipBytes(7);
						break;
					default:
						reader.SkipBytes(8);
						break;
					}
				}
			}

			/// <summary>
			/// Reads a sheetData element into the cached values: rows of cells, each with its
			/// reference, its type (n, s or str, b, e) and its value.
			/// </summary>
			internal void ReadCachedValues(ElementReader reader)
			{
				Worksheet2 target = this.EnsureCache();
				if (target == null)
				{
					return;
				}
				reader.ReadChildren(delegate
				{
					if (reader.GetLocalName() != "row")
					{
						return;
					}
					reader.ReadChildren(delegate
					{
						if (reader.GetLocalName() != "cell")
						{
							return;
						}
						int row = 0;
						int column = 0;
						string type = "n";
						reader.ReadAttributes(delegate
						{
							if (reader.GetLocalName() == "r")
							{
								reader.ReadCellRange(ref row, ref column);
							}
							else if (reader.GetLocalName() == "t")
							{
								type = reader.GetReader().Value;
							}
						});
						string text = null;
						reader.ReadChildren(delegate
						{
							if (reader.GetLocalName() == "v")
							{
								text = reader.ReadElementText();
							}
						});
						if (text != null)
						{
							this.SetCachedValue(target, row, column, type, text);
						}
					});
				});
			}

			private void SetCachedValue(Worksheet2 target, int row, int column, string type, string text)
			{
				switch (type)
				{
				case "b":
					target.SetCellLogical(row, column, text == "1" || text == "true");
					break;
				case "e":
					for (ValueError error = ValueError.Null; error <= ValueError.NA; error++)
					{
						if (CalculationSettings.Invariant.ErrorText(error) == text)
						{
							target.SetCellError(row, column, error);
							break;
						}
					}
					break;
				case "s":
				case "str":
				{
					CharBuffer value = new CharBuffer(text);
					target.SetCellText(row, column, target.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref value));
					break;
				}
				default:
					double number;
					if (XmlReaderWrapper.TryParseDouble(text, out number))
					{
						target.SetCellNumber(row, column, number, false);
					}
					break;
				}
			}

			/// <summary>
			/// True when the state's area of this sheet is done, so the caller moves on to the next
			/// sheet.
			/// </summary>
			internal bool method_20(ref CalcEngine.EvalState state, ResultWriter writer)
			{
				WorksheetBase source = this.method_3();
				if (source == null)
				{
					state.set_Error(ValueError.Ref);
					return true;
				}
				return source.AdvanceArea(ref state, writer);
			}

			/// <summary>
			/// Writes the state's current area of this sheet as the result.
			/// </summary>
			internal void method_22(ref CalcEngine.EvalState state)
			{
				WorksheetBase source = this.method_3();
				if (source == null)
				{
					state.set_Error(ValueError.Ref);
					return;
				}
				source.WriteResult(ref state);
			}

			/// <summary>
			/// The cached values, made on first use as a sheet of the workbook that holds the link
			/// (not one of its sheets); null when the link has no such workbook.
			/// </summary>
			private Worksheet2 EnsureCache()
			{
				if (this.cache == null && this.link.Manager() != null)
				{
					this.cache = new Worksheet2(this.link.Manager(), 0);
				}
				return this.cache;
			}
		}
	}
}
