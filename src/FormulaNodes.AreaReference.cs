using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// A name reached through a link: a defined name of another workbook, or an item of a DDE or
	/// OLE link. While the linked workbook is open the name is bound to its defined name there;
	/// otherwise it evaluates the formula kept for it (the cached value of a link item), or #REF!
	/// when there is none. Names are pooled per link.
	/// </summary>
	internal sealed class AreaReference : PooledItem<AreaReference, AreaReference.ItemSetDeltaRecord>, IKeyedSet<AreaReference>
	{
		/// <summary>
		/// What a linked name stands for.
		/// </summary>
		internal enum LinkedNameKind
		{
			/// <summary>A defined name of the linked workbook.</summary>
			DefinedName,
			/// <summary>An item of a DDE or OLE link.</summary>
			LinkItem,
		}

		private CharBuffer name;

		private int sheetIndex;

		private FormulaNode formula;

		private CellReference3 definedName;

		private LinkedNameKind kind;

		/// <summary>The refersTo text read for the name, written back unchanged.</summary>
		private string refersTo;

		internal AreaReference(ItemSetDeltaRecord pool) : base(pool)
		{
			this.name = CharBuffer.Empty;
			this.sheetIndex = -1;
		}

		internal override AreaReference GetItem()
		{
			return this;
		}

		internal override void Attach(AreaReference source)
		{
			this.name = source.name;
			this.sheetIndex = source.sheetIndex;
			this.formula = source.formula;
			this.definedName = source.definedName;
			this.kind = source.kind;
			this.refersTo = source.refersTo;
		}

		internal override void Reset()
		{
			base.Reset();
			this.name = CharBuffer.Empty;
			this.sheetIndex = -1;
			this.formula = null;
			this.definedName = null;
			this.kind = LinkedNameKind.DefinedName;
			this.refersTo = null;
		}

		/// <summary>
		/// Names compare without regard to case, so the hash is taken over the upper-case text.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = this.sheetIndex;
			int length = this.name.Length();
			for (int i = 0; i < length; i++)
			{
				hash = Hashing.Mix2(hash, char.ToUpperInvariant(this.name.CharAt(i)));
			}
			return hash;
		}

		bool IKeyedSet<AreaReference>.IsEquivalentTo(AreaReference other)
		{
			return this.sheetIndex == other.sheetIndex && this.Clock().TextEquals(ref this.name, ref other.name);
		}

		internal override void OnAcquired()
		{
			if (this.formula != null)
			{
				this.formula.AddRef();
			}
		}

		internal ExternalLink Link()
		{
			return this.Owner2().Link();
		}

		/// <summary>
		/// The sheet of the linked workbook that the name belongs to, or -1 for the workbook.
		/// </summary>
		internal int SheetIndex()
		{
			return this.sheetIndex;
		}

		internal LinkedNameKind Kind()
		{
			return this.kind;
		}

		internal CharBuffer NameText()
		{
			return this.name;
		}

		/// <summary>
		/// The formula the name evaluates: the bound defined name's, or else the one kept.
		/// </summary>
		private FormulaNode Target()
		{
			if (this.definedName != null)
			{
				return this.definedName.Formula();
			}
			return this.formula;
		}

		internal FunctionFlags Flags()
		{
			FormulaNode target = this.Target();
			if (target == null)
			{
				return FunctionFlags.None;
			}
			return target.GetFlags();
		}

		internal FunctionFlags CurrentFlags()
		{
			return this.Flags();
		}

		internal string GetText(bool qualify)
		{
			return this.name.ToString((qualify || !this.name.HasXlfnPrefix()) ? 0 : 6);
		}

		internal void AppendText(ref CharBuffer buffer, bool qualify)
		{
			if (qualify)
			{
				buffer.Append(ref this.name);
			}
			else
			{
				buffer.AppendWithoutXlfnPrefix(ref this.name);
			}
		}

		internal void GetRange(out FormulaCursor range)
		{
			range = new FormulaCursor(this.Clock(), this.name);
		}

		/// <summary>
		/// A custom function registered under the name, as an add-in name may stand for one.
		/// </summary>
		internal SpreadsheetGear.CustomFunctions.Function Function()
		{
			return this.Registry().calcEngine.FindFunction(this.GetText(true));
		}

		internal void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			FormulaNode target = this.Target();
			if (target != null && state.TryPushGuard(target))
			{
				target.BindTo(ref state, writer);
				state.PopGuard(target);
			}
			else
			{
				writer.method_42(ref state, ValueError.Ref);
			}
		}

		internal void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			FormulaNode target = this.Target();
			if (target != null && state.TryPushGuard(target))
			{
				target.Emit(ref state, writer);
				state.PopGuard(target);
			}
			else
			{
				writer.method_42(ref state, ValueError.Ref);
			}
		}

		/// <summary>
		/// Leaves the name's value in one new level, as a node taken off the argument stack does.
		/// </summary>
		internal void PushValue(ref CalcEngine.EvalState state)
		{
			state.PopArgument();
			state.PushLevel();
			this.Emit(ref state, state.CurrentNode2());
		}

		/// <summary>
		/// Puts the name's formula on the argument stack to be evaluated in its place; with no
		/// formula the #REF! error is put there.
		/// </summary>
		internal void PushReference(ref CalcEngine.EvalState state)
		{
			FormulaNode target = this.Target();
			if (target == null)
			{
				target = state.Compiler.GetError(ValueError.Ref);
			}
			target.Visit(ref state);
		}

		internal FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int count, EvalMode mode)
		{
			FormulaNode target = this.Target();
			if (target != null && state.TryPushGuard(target))
			{
				FormulaNode.EvalResult result = target.Resolve(ref state, count, mode);
				state.PopGuard(target);
				return result;
			}
			return FormulaNode.EvalResult.flag_1 | FormulaNode.EvalResult.flag_2;
		}

		internal void SetName(int sheetIndex, CharBuffer name, FormulaNode formula, CellReference3 definedName, LinkedNameKind kind)
		{
			this.sheetIndex = sheetIndex;
			this.name = name;
			this.formula = formula;
			this.definedName = definedName;
			this.kind = kind;
		}

		/// <summary>
		/// The names that one link uses, pooled so equal names share one entry; names read from a
		/// file are also kept in the order read, as BIFF formulas number them.
		/// </summary>
		internal sealed class ItemSetDeltaRecord : PooledItem<AreaReference, ItemSetDeltaRecord>.LocalPool
		{
			private readonly ExternalLink link;

			private readonly List<AreaReference> readOrder = new List<AreaReference>();

			internal ItemSetDeltaRecord(ExternalLink link) : base(link.Manager(), 0)
			{
				this.link = link;
			}

			internal ExternalLink Link()
			{
				return this.link;
			}

			internal override AreaReference CreateValue()
			{
				return new AreaReference(this);
			}

			/// <summary>
			/// The name read at index (counted from 0) for this link; a missing one is reported to
			/// the reader as bad data.
			/// </summary>
			internal AreaReference method_20(BiffRecordWriter reader, int index)
			{
				if (index < 0 || index >= this.readOrder.Count)
				{
					reader.OnEndOfData();
					return null;
				}
				return this.readOrder[index];
			}

			/// <summary>
			/// Keeps a name read from a file: it is taken as a reference, so it stays in the pool
			/// with what was read for it, and it is numbered in the order read.
			/// </summary>
			internal void Keep(AreaReference area)
			{
				area.method_17();
				this.readOrder.Add(area);
			}

			/// <summary>
			/// The name of the given sheet (-1 for the workbook) with this text, or null.
			/// </summary>
			internal AreaReference method_21(int sheetIndex, FormulaCursor text)
			{
				AreaReference key = this.Take();
				CharBuffer name = new CharBuffer(text.ToString());
				key.SetName(sheetIndex, name, null, null, LinkedNameKind.DefinedName);
				AreaReference found = this[key];
				this.Return(key);
				return found;
			}

			/// <summary>
			/// Before the workbook closes: names bound to its defined names are unbound and keep
			/// only the formula kept for them.
			/// </summary>
			internal void method_23(Workbook2 workbook)
			{
				foreach (AreaReference area in this.ValuesUnordered)
				{
					if (area.definedName != null && area.definedName.Manager() == workbook)
					{
						area.definedName = null;
					}
				}
			}

			/// <summary>
			/// The name of the given sheet with this text; a new entry is made when none is held.
			/// </summary>
			internal AreaReference method_24(int sheetIndex, FormulaCursor text, FormulaNode formula, CellReference3 definedName, LinkedNameKind kind)
			{
				AreaReference area = this.Take();
				area.SetName(sheetIndex, new CharBuffer(text.ToString()), formula, definedName, kind);
				AreaReference found = this.Swap(area);
				if (found != area && definedName != null && found.definedName == null)
				{
					found.definedName = definedName;
				}
				return found;
			}

			/// <summary>
			/// After the link found its workbook open: each defined name is bound to the name of
			/// that workbook with its text and sheet.
			/// </summary>
			internal void method_25()
			{
				Workbook2 workbook = this.link.LinkedBook();
				if (workbook == null)
				{
					return;
				}
				foreach (AreaReference area in this.ValuesUnordered)
				{
					if (area.kind != LinkedNameKind.DefinedName)
					{
						continue;
					}
					Worksheet2 sheet = (area.sheetIndex >= 0 && area.sheetIndex < this.link.SheetCount()) ? this.link.GetSheetLinkAt(area.sheetIndex).method_9() : null;
					FormulaCursor cursor = new FormulaCursor(this.GetClock(), area.name);
					area.definedName = workbook.GetDefinedNamesState().method_28(ref cursor, sheet, false);
				}
			}

			/// <summary>
			/// Reads the ddeItems of a ddeLink element: each item's name and its cached value.
			/// </summary>
			internal void method_26(ElementReader reader)
			{
				this.ReadItems(reader, "ddeItem");
			}

			/// <summary>
			/// Writes the items of a DDE link as ddeItems.
			/// </summary>
			internal void method_27(ElementWriter2 writer)
			{
				this.WriteItems(writer, "ddeItems", "ddeItem");
			}

			/// <summary>
			/// Reads the oleItems of an oleLink element.
			/// </summary>
			internal void method_28(ElementReader reader)
			{
				this.ReadItems(reader, "oleItem");
			}

			/// <summary>
			/// Writes the items of an OLE link as oleItems.
			/// </summary>
			internal void method_29(ElementWriter2 writer)
			{
				this.WriteItems(writer, "oleItems", "oleItem");
			}

			/// <summary>
			/// Writes the defined names of an external book as definedNames, each with its name,
			/// the refersTo text read for it and its sheet.
			/// </summary>
			internal void method_31(ElementWriter2 writer)
			{
				AreaReference[] names = this.GetSortedValues();
				bool open = false;
				foreach (AreaReference area in names)
				{
					if (area.kind != LinkedNameKind.DefinedName)
					{
						continue;
					}
					if (!open)
					{
						writer.WriteStartElement("definedNames");
						open = true;
					}
					writer.WriteStartElement("definedName");
					writer.WriteBufferAttributeCopy("name", area.name);
					if (area.refersTo != null)
					{
						writer.WriteStringAttribute("refersTo", area.refersTo);
					}
					if (area.sheetIndex >= 0)
					{
						writer.WriteIntAttribute("sheetId", area.sheetIndex);
					}
					writer.CloseElement();
				}
				if (open)
				{
					writer.CloseElement();
				}
			}

			/// <summary>
			/// Reads the definedNames of an externalBook element: name, refersTo and sheetId.
			/// </summary>
			internal void ReadDefinedNames(ElementReader reader)
			{
				reader.ReadChildren(delegate
				{
					if (reader.GetLocalName() != "definedName")
					{
						reader.SkipElement();
						return;
					}
					XmlReaderAccess(reader, out string text, out string refers, out int sheet);
					AreaReference area = this.method_24(sheet, new FormulaCursor(this.GetClock(), text ?? ""), null, null, LinkedNameKind.DefinedName);
					area.refersTo = refers;
					this.Keep(area);
					reader.SkipElement();
				});
			}

			private static void XmlReaderAccess(ElementReader reader, out string text, out string refers, out int sheet)
			{
				System.Xml.XmlReader xml = reader.GetReader();
				text = xml.GetAttribute("name");
				refers = xml.GetAttribute("refersTo");
				string sheetId = xml.GetAttribute("sheetId");
				if (sheetId == null || !XmlReaderWrapper.TryParseInt(sheetId, out sheet))
				{
					sheet = -1;
				}
			}

			/// <summary>
			/// Reads the items of a DDE or OLE link; a single cached value (number, text, logical
			/// or error) becomes the item's formula.
			/// </summary>
			private void ReadItems(ElementReader reader, string itemName)
			{
				reader.ReadChildren(delegate
				{
					reader.ReadChildren(delegate
					{
						if (reader.GetLocalName() != itemName)
						{
							reader.SkipElement();
							return;
						}
						string text = reader.GetReader().GetAttribute("name") ?? "";
						FormulaNode value = null;
						if (!reader.GetReader().IsEmptyElement)
						{
							value = this.ReadItemValue(reader);
						}
						else
						{
							reader.SkipElement();
						}
						this.Keep(this.method_24(0, new FormulaCursor(this.GetClock(), text), value, null, LinkedNameKind.LinkItem));
					});
				});
			}

			/// <summary>
			/// Reads the values element of an item and returns its first value as a constant.
			/// </summary>
			private FormulaNode ReadItemValue(ElementReader reader)
			{
				CalcEngine engine = this.GetStorage();
				FormulaNode result = null;
				reader.ReadChildren(delegate
				{
					if (reader.GetLocalName() != "values")
					{
						reader.SkipElement();
						return;
					}
					reader.ReadChildren(delegate
					{
						if (reader.GetLocalName() != "value" || result != null)
						{
							reader.SkipElement();
							return;
						}
						string type = reader.GetReader().GetAttribute("t") ?? "n";
						string text = null;
						reader.ReadChildren(delegate
						{
							if (reader.GetLocalName() == "val")
							{
								text = reader.ReadElementText();
							}
							else
							{
								reader.SkipElement();
							}
						});
						result = CreateConstant(engine, this.GetManager(), type, text ?? "");
					});
				});
				return result;
			}

			private static FormulaNode CreateConstant(CalcEngine engine, Workbook2 workbook, string type, string text)
			{
				double number;
				switch (type)
				{
				case "b":
					return engine.GetBool(text == "1" || text == "true");
				case "e":
					for (ValueError error = ValueError.Null; error <= ValueError.NA; error++)
					{
						if (CalculationSettings.Invariant.ErrorText(error) == text)
						{
							return engine.GetError(error);
						}
					}
					return engine.GetError(ValueError.NA);
				case "str":
				{
					CharBuffer value = new CharBuffer(text);
					return engine.CreateStructRef(ref value, workbook);
				}
				default:
					return XmlReaderWrapper.TryParseDouble(text, out number) ? engine.GetNumber(number) : null;
				}
			}

			private void WriteItems(ElementWriter2 writer, string listName, string itemName)
			{
				AreaReference[] items = this.GetSortedValues();
				bool open = false;
				foreach (AreaReference area in items)
				{
					if (area.kind != LinkedNameKind.LinkItem)
					{
						continue;
					}
					if (!open)
					{
						writer.WriteStartElement(listName);
						open = true;
					}
					writer.WriteStartElement(itemName);
					writer.WriteBufferAttributeCopy("name", area.name);
					writer.CloseElement();
				}
				if (open)
				{
					writer.CloseElement();
				}
			}
		}
	}
}
