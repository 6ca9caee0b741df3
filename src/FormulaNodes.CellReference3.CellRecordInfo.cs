using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal sealed partial class CellReference3
	{
		/// <summary>
		/// The defined names of a workbook (IWorkbook.Names): a pool of names keyed by text, sheet
		/// and kind. The names are ordered as CompareTo orders them (defined names first, then by
		/// text); the order gives each name its index, which the .xls format refers to names by.
		/// </summary>
		internal sealed class CellRecordInfo : PooledItem<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo>.LocalPool, SpreadsheetGear.INames
		{
			/// <summary>The built-in names of the .xls format, by their code.</summary>
			private static readonly string[] BuiltInNames = new string[]
			{
				"Consolidate_Area", "Auto_Open", "Auto_Close", "Extract", "Database", "Criteria", "Print_Area", "Print_Titles", "Recorder", "Data_Form", "Auto_Activate", "Auto_Deactivate", "Sheet_Title", "_FilterDatabase"
			};

			/// <summary>The prefix of built-in names in the .xlsx format.</summary>
			private const string BuiltInPrefix = "_xlnm.";

			private FormulaNodes.CellReference3[] ordered = new FormulaNodes.CellReference3[0];

			private FormulaNodes.CellReference3[] defined = new FormulaNodes.CellReference3[0];

			private bool orderValid;

			/// <summary>Name records read so far from an .xls file.</summary>
			private int namesRead;

			internal CellRecordInfo(Workbook2 workbook) : base(workbook, 0)
			{
			}

			internal override FormulaNodes.CellReference3 CreateValue()
			{
				return new FormulaNodes.CellReference3(this);
			}

			/// <summary>Tells the pool that names were added, removed or changed.</summary>
			internal void method_42()
			{
				this.orderValid = false;
			}

			/// <summary>
			/// Orders the names and gives each its index, when names changed since the last time.
			/// </summary>
			internal void method_23()
			{
				if (this.orderValid)
				{
					return;
				}
				FormulaNodes.CellReference3[] values = this.ValuesUnordered;
				Array.Sort(values, (first, second) => first.CompareTo(second));
				List<FormulaNodes.CellReference3> visible = new List<FormulaNodes.CellReference3>();
				for (int i = 0; i < values.Length; i++)
				{
					values[i].method_2(i);
					if (values[i].Formula() != null && values[i].IsInScope())
					{
						visible.Add(values[i]);
					}
				}
				this.ordered = values;
				this.defined = visible.ToArray();
				this.orderValid = true;
			}

			/// <summary>The defined names, in order.</summary>
			internal IEnumerable<FormulaNodes.CellReference3> GetNames()
			{
				this.method_23();
				return this.defined;
			}

			/// <summary>The names of workbook local to sheet, as that sheet's Names.</summary>
			internal CellLinkNode CreateSheetNames(Worksheet2 sheet)
			{
				return new CellLinkNode(this, sheet);
			}

			/// <summary>The name of the given text, sheet and kind, or null.</summary>
			private FormulaNodes.CellReference3 Lookup(CharBuffer text, Worksheet2 scope, bool function)
			{
				FormulaNodes.CellReference3 probe = this.Take();
				probe.name = text;
				probe.scope = scope;
				probe.nameFlags = function ? FormulaNodes.CellReference3.NameFlags.Function : 0;
				FormulaNodes.CellReference3 found = this[probe];
				probe.name = CharBuffer.Empty;
				probe.nameFlags = 0;
				this.Return(probe);
				return found;
			}

			/// <summary>
			/// The name of text local to scope (a workbook name for null); with definedOnly, null
			/// for a name that is not defined.
			/// </summary>
			internal FormulaNodes.CellReference3 method_29(CharBuffer text, Worksheet2 scope, bool definedOnly)
			{
				FormulaNodes.CellReference3 found = this.Lookup(text, scope, false);
				if (definedOnly && found != null && found.Formula() == null)
				{
					return null;
				}
				return found;
			}

			/// <summary>As method_29, for the name in the range of cursor.</summary>
			internal FormulaNodes.CellReference3 method_28(ref FormulaCursor cursor, Worksheet2 scope, bool definedOnly)
			{
				CharBuffer text = new CharBuffer(cursor.GetEnd() - cursor.GetPosition());
				cursor.CopyRangeTo(ref text);
				return this.method_29(text, scope, definedOnly);
			}

			/// <summary>
			/// The name text stands for: "Sheet1!Name" gives the name local to that sheet,
			/// otherwise the name local to scope.
			/// </summary>
			internal FormulaNodes.CellReference3 method_20(CharBuffer text, Worksheet2 scope)
			{
				string value = text.ToString();
				int separator = value.LastIndexOf('!');
				if (separator > 0)
				{
					string sheetName = value.Substring(0, separator);
					if (sheetName.Length > 1 && sheetName[0] == '\'' && sheetName[sheetName.Length - 1] == '\'')
					{
						sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
					}
					Worksheet2 sheet = this.GetManager().GetSheetByName(new CharBuffer(sheetName));
					if (sheet == null)
					{
						return null;
					}
					return this.Lookup(new CharBuffer(value.Substring(separator + 1)), sheet, false);
				}
				return this.Lookup(text, scope, false);
			}

			/// <summary>
			/// The name in the range of cursor local to scope; a name that is not there yet is
			/// made as an undefined name, outside the pool until something holds it.
			/// </summary>
			internal FormulaNodes.CellReference3 method_36(FormulaCursor cursor, Worksheet2 scope, bool visible)
			{
				FormulaNodes.CellReference3 found = this.method_28(ref cursor, scope, false);
				if (found != null)
				{
					return found;
				}
				FormulaNodes.CellReference3 name = this.NewName();
				name.method_65(ref cursor, scope, visible, true);
				return name;
			}

			/// <summary>
			/// Makes an undefined name of text local to scope, outside the pool until something
			/// holds it.
			/// </summary>
			internal FormulaNodes.CellReference3 Create(CharBuffer text, Worksheet2 scope, bool visible)
			{
				FormulaNodes.CellReference3 name = this.NewName();
				name.method_63(text, scope, null, !visible, false);
				name.method_64();
				return name;
			}

			/// <summary>A name taken from the pool's spare or made new, with no leftovers.</summary>
			private FormulaNodes.CellReference3 NewName()
			{
				FormulaNodes.CellReference3 name = this.Take();
				name.comment = null;
				name.extraFlags = 0;
				name.nameFlags = 0;
				name.cachedIndex = -1;
				return name;
			}

			/// <summary>
			/// Defines text (which may start with a sheet, "Sheet1!Name") as referring to
			/// refersTo, local to scope unless the text names a sheet.
			/// </summary>
			internal FormulaNodes.CellReference3 Define(string text, string refersTo, ReferenceStyle style, Worksheet2 scope)
			{
				if (text == null || refersTo == null)
				{
					throw new ArgumentNullException();
				}
				this.FlushManager();
				int separator = text.LastIndexOf('!');
				if (separator > 0)
				{
					string sheetName = text.Substring(0, separator).Trim('\'');
					scope = this.GetManager().GetSheetByName(new CharBuffer(sheetName));
					if (scope == null)
					{
						throw new ArgumentException("Unknown sheet: " + sheetName);
					}
					text = text.Substring(separator + 1);
				}
				CharBuffer nameText = new CharBuffer(text);
				// The same rule as IName.Name: a name, not a cell reference or other text.
				if (!new FormulaCursor(this.GetRegistry().method_79(), nameText).IsUnquotedName(this.GetRegistry()))
				{
					throw new ArgumentException("Illegal defined name.");
				}
				FormulaNodes.CellReference3 name = this.Lookup(nameText, scope, false);
				if (name == null)
				{
					name = this.NewName();
					name.method_63(nameText, scope, null, false, false);
				}
				WorkbookContext context = this.GetRegistry();
				context.formulaBuffer.SetText(refersTo);
				name.method_74(context.formulaBuffer, context.method_79(), false, style);
				this.GetManager().NotifyWorkbookChanged(EditOperation.DefinedNames);
				return name;
			}

			/// <summary>
			/// The sheets first to last are removed: the names local to them go (or move to the
			/// workbook while formulas still use them).
			/// </summary>
			internal void method_22(int first, int last)
			{
				foreach (FormulaNodes.CellReference3 name in this.ValuesUnordered)
				{
					name.RemoveFromScope(first, last);
				}
				this.method_42();
			}

			/// <summary>The workbook is closed: every name lets its formula go.</summary>
			internal void method_24()
			{
				foreach (FormulaNodes.CellReference3 name in this.ValuesUnordered)
				{
					if (name.Formula() != null)
					{
						name.method_75(null, false);
					}
				}
				this.method_42();
			}

			/// <summary>Rewrites the formulas of the names with visitor.</summary>
			internal void method_30(FormulaNodes.NodeVisitor visitor)
			{
				foreach (FormulaNodes.CellReference3 name in this.ValuesUnordered)
				{
					FormulaNodes.FormulaNode formula = name.Formula();
					if (formula != null)
					{
						Worksheet2 sheet = name.Scope() ?? this.GetManager().GetSheetByIndex(0);
						FormulaNodes.FormulaNode rewritten = visitor.Visit(sheet, 0, 0, 1, false, CalcMode2.Normal, formula);
						if (!object.ReferenceEquals(rewritten, formula))
						{
							name.method_75(rewritten, true);
						}
					}
				}
				visitor.method_0().ReleaseCallStack();
			}

			/// <summary>
			/// source was copied whole onto target: the names local to source that target does not
			/// have yet are made local to target, their formulas rewritten by context (references
			/// to source go to target).
			/// </summary>
			internal void method_27(Worksheet2 source, Worksheet2 target, FormulaNodes.ChartEventArgs context)
			{
				if (context == null || source == target || !context.CopiesWholeSheet())
				{
					return;
				}
				List<FormulaNodes.CellReference3> local = new List<FormulaNodes.CellReference3>();
				foreach (FormulaNodes.CellReference3 name in source.parentWorkbook.GetDefinedNamesState().ValuesUnordered)
				{
					if (name.Scope() == source && name.Formula() != null)
					{
						local.Add(name);
					}
				}
				foreach (FormulaNodes.CellReference3 name in local)
				{
					FormulaNodes.CellReference3 copy = this.Lookup(name.NameText(), target, false);
					if (copy != null && copy.Formula() != null)
					{
						continue;
					}
					if (copy == null)
					{
						copy = this.NewName();
						copy.method_63(name.NameText(), target, null, name.IsHidden(), false);
					}
					copy.method_75(context.Visit(target, 0, 0, 1, false, CalcMode2.Normal, name.Formula()), true);
				}
				context.method_0().ReleaseCallStack();
			}

			/// <summary>
			/// Formulas of the names are taken up again (their flags worked out) after the engine
			/// was rebuilt.
			/// </summary>
			internal void RebuildFormulas()
			{
				CalcEngine engine = this.GetStorage();
				foreach (FormulaNodes.CellReference3 name in this.ValuesUnordered)
				{
					FormulaNodes.FormulaNode formula = name.Formula();
					if (formula != null && formula.IsDeferred())
					{
						formula.Accept(engine);
					}
					name.Invalidate();
				}
			}

			/// <summary>
			/// The name at index (from 0) of the name records of an .xls file. A name that a
			/// formula refers to before its record is read is made now and set up when the record
			/// comes.
			/// </summary>
			internal FormulaNodes.CellReference3 method_37(TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo> names, int index, bool shared)
			{
				while (names.Count <= index)
				{
					names.AddRaw(this.NewName());
				}
				return names[index];
			}

			/// <summary>
			/// Reads a NAME record of an .xls file: flags, key, text length, formula length, sheet
			/// (from 1; 0 for a workbook name), the text (or the code of a built-in name) and the
			/// formula.
			/// </summary>
			internal void method_41(BiffRecordWriter reader)
			{
				TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo> names = reader.Tracker.Items732;
				int flags = reader.ReadUInt16();
				reader.ReadByte();
				int length = reader.ReadByte();
				int formulaLength = reader.ReadUInt16();
				reader.ReadUInt16();
				int sheetIndex = reader.ReadUInt16();
				reader.SkipBytes(4);
				bool builtIn = (flags & (int)FormulaNodes.CellReference3.NameFlags.BuiltIn) != 0;
				CharBuffer text = new CharBuffer(Math.Max(length, 1));
				bool wide = (reader.ReadByte() & 1) != 0;
				for (int i = 0; i < length; i++)
				{
					text.Append(wide ? reader.ReadChar() : (char)reader.ReadByte());
				}
				if (builtIn && length == 1 && text.CharAt(0) < BuiltInNames.Length)
				{
					text.SetText(BuiltInNames[text.CharAt(0)]);
				}
				Worksheet2 scope = (sheetIndex > 0 && sheetIndex <= this.GetManager().GetSheetCount()) ? this.GetManager().GetSheetByIndex(sheetIndex - 1) : null;
				FormulaNodes.CellReference3 name;
				if (this.namesRead < names.Count)
				{
					name = names[this.namesRead];
				}
				else
				{
					name = this.NewName();
					names.AddRaw(name);
				}
				this.namesRead++;
				uint count = name.ReleaseAll();
				name.method_63(text, scope, null, (flags & (int)FormulaNodes.CellReference3.NameFlags.Hidden) != 0, (flags & (int)FormulaNodes.CellReference3.NameFlags.Function) != 0);
				name.SetBuiltIn(builtIn);
				name.Restore(count);
				((ICounterSource)name).Acquire();
				if (formulaLength > 0)
				{
					Worksheet2 sheet = scope ?? ((this.GetManager().GetSheetCount() != 0) ? this.GetManager().GetSheetByIndex(0) : reader.GetContext());
					name.method_75(this.GetStorage().DecodeFormula(formulaLength, reader, null, false, false, CalcMode2.Normal, sheet, false, true, false, false), false);
				}
				this.method_42();
			}

			/// <summary>
			/// The .xls file is read: the names read (or made for references) are let go by the
			/// list; names made for references whose record never came are dropped.
			/// </summary>
			internal void method_32(TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo> names)
			{
				for (int i = 0; i < names.Count; i++)
				{
					if (names[i].Count2() != 0u)
					{
						((ICounterSource)names[i]).Release();
					}
				}
				names.Clear();
				this.namesRead = 0;
			}

			/// <summary>
			/// Writes the names as NAME records, in index order, so that formulas refer to them
			/// by that index.
			/// </summary>
			internal void method_45(BiffRecordWriter writer)
			{
				this.method_23();
				CalcEngine engine = this.GetStorage();
				for (int i = 0; i < this.ordered.Length; i++)
				{
					FormulaNodes.CellReference3 name = this.ordered[i];
					FormulaNodes.ArgumentTypes.FormulaSerializer tokens = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
					FormulaNodes.ArgumentTypes.FormulaSerializer extra = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
					if (name.Formula() != null)
					{
						engine.EvaluateRelative(name.Formula(), false, false, out tokens, out extra);
					}
					int code = name.method_79() ? Array.IndexOf(BuiltInNames, name.NameText().ToString()) : -1;
					int flags = (int)(name.nameFlags & (FormulaNodes.CellReference3.NameFlags.Hidden | FormulaNodes.CellReference3.NameFlags.Function));
					if (code >= 0)
					{
						flags |= (int)FormulaNodes.CellReference3.NameFlags.BuiltIn;
					}
					string text = name.NameText().ToString();
					bool wide = false;
					for (int j = 0; j < text.Length; j++)
					{
						wide |= text[j] > 255;
					}
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Name);
					writer.WriteUInt16(flags);
					writer.WriteByte(0);
					writer.WriteByte((code >= 0) ? 1 : text.Length);
					writer.WriteUInt16(tokens.GetLength());
					writer.WriteUInt16(0);
					writer.WriteUInt16((name.Scope() != null) ? name.Scope().Index + 1 : 0);
					writer.WriteUInt32(0u);
					if (code >= 0)
					{
						writer.WriteByte(0);
						writer.WriteByte(code);
					}
					else
					{
						writer.WriteByte(wide ? 1 : 0);
						for (int j = 0; j < text.Length; j++)
						{
							if (wide)
							{
								writer.WriteChar(text[j]);
							}
							else
							{
								writer.WriteByte(text[j]);
							}
						}
					}
					if (tokens.GetLength() != 0)
					{
						writer.WriteBytes(tokens.GetBuffer(), 0, tokens.GetLength());
					}
					if (extra.GetLength() != 0)
					{
						writer.WriteBytes(extra.GetBuffer(), 0, extra.GetLength());
					}
					writer.FinishRecord();
				}
			}

			/// <summary>
			/// Reads the definedNames element of an .xlsx workbook: each definedName gives the
			/// text (built-in names start with "_xlnm."), the sheet it is local to, whether it is
			/// hidden or a function, its comment, and as content the formula.
			/// </summary>
			internal void method_39(ElementReader reader)
			{
				reader.ReadChildren(() =>
				{
					if (reader.GetLocalName() != "definedName")
					{
						reader.SkipElement();
						return;
					}
					string text = null;
					string comment = null;
					int sheetIndex = -1;
					bool hidden = false;
					bool function = false;
					reader.ReadAttributes(() =>
					{
						switch (reader.GetLocalName())
						{
						case "name":
							text = reader.ReadString();
							break;
						case "localSheetId":
							sheetIndex = reader.ReadInt();
							break;
						case "hidden":
							hidden = reader.ReadBool();
							break;
						case "function":
							function = reader.ReadBool();
							break;
						case "comment":
							comment = reader.ReadString();
							break;
						default:
							reader.SkipAttribute();
							break;
						}
					});
					string formula = reader.ReadElementText();
					if (string.IsNullOrEmpty(text))
					{
						return;
					}
					bool builtIn = text.StartsWith(BuiltInPrefix, StringComparison.Ordinal);
					if (builtIn)
					{
						text = text.Substring(BuiltInPrefix.Length);
					}
					Worksheet2 scope = (sheetIndex >= 0 && sheetIndex < this.GetManager().GetSheetCount()) ? this.GetManager().GetSheetByIndex(sheetIndex) : null;
					CharBuffer nameText = new CharBuffer(text);
					FormulaNodes.CellReference3 name = this.Lookup(nameText, scope, function);
					if (name == null)
					{
						name = this.NewName();
						name.method_63(nameText, scope, null, hidden, function);
					}
					else
					{
						name.SetHidden(hidden);
					}
					name.SetBuiltIn(builtIn);
					name.comment = comment;
					if (formula.Length != 0)
					{
						CalcEngine engine = this.GetStorage();
						Worksheet2 sheet = scope ?? this.GetManager().GetSheetByIndex(0);
						FormulaNodes.FormulaNode node = engine.EvaluateFormulaText(CalculationSettings.Invariant, formula, sheet, 0, 0, CalcMode2.Normal, ReferenceStyle.A1, null, CalcEngine.CellLocation.ParseMode.Suspended, false, false, false, false);
						name.method_75(node, false);
						engine.ReleaseCallStack();
					}
				});
				this.method_42();
			}

			/// <summary>
			/// Writes the defined names as the definedNames element of an .xlsx workbook.
			/// </summary>
			internal void method_40(ElementWriter2 writer)
			{
				this.method_23();
				if (this.defined.Length == 0)
				{
					return;
				}
				WorkbookContext context = this.GetRegistry();
				writer.WriteStartElement("definedNames");
				for (int i = 0; i < this.defined.Length; i++)
				{
					FormulaNodes.CellReference3 name = this.defined[i];
					writer.WriteStartElement("definedName");
					writer.WriteStringAttribute("name", (name.method_79() ? BuiltInPrefix : string.Empty) + name.NameText().ToString());
					if (name.comment != null)
					{
						writer.WriteEscapedStringAttribute("comment", name.comment);
					}
					if (name.Scope() != null)
					{
						writer.WriteIntAttribute("localSheetId", name.Scope().Index);
					}
					if (name.IsHidden())
					{
						writer.WriteBoolAttribute("hidden", true);
					}
					if (name.IsFunctionName())
					{
						writer.WriteBoolAttribute("function", true);
					}
					name.method_61(ReferenceStyle.A1, true, ref context.scratchBuffer);
					writer.WriteEscapedText(context.scratchBuffer.ToString());
					writer.CloseElement();
				}
				writer.CloseElement();
			}

			SpreadsheetGear.IName SpreadsheetGear.INames.this[int index]
			{
				get
				{
					this.FlushManager();
					this.method_23();
					return this.defined[index];
				}
			}

			SpreadsheetGear.IName SpreadsheetGear.INames.this[string text]
			{
				get
				{
					this.FlushManager();
					FormulaNodes.CellReference3 name = this.method_20(new CharBuffer(text), null);
					return (name != null && name.Formula() != null) ? name : null;
				}
			}

			int SpreadsheetGear.INames.Count
			{
				get
				{
					this.FlushManager();
					this.method_23();
					return this.defined.Length;
				}
			}

			SpreadsheetGear.IName SpreadsheetGear.INames.Add(string name, string refersTo)
			{
				return this.Define(name, refersTo, this.GetRegistry().GetReferenceStyle(), null);
			}

			SpreadsheetGear.IName SpreadsheetGear.INames.Add(string name, string refersTo, ReferenceStyle referenceStyle)
			{
				return this.Define(name, refersTo, referenceStyle, null);
			}

			bool SpreadsheetGear.INames.Contains(SpreadsheetGear.IName name)
			{
				FormulaNodes.CellReference3 item = name as FormulaNodes.CellReference3;
				return item != null && item.Owner2() == this && item.Formula() != null && item.Count2() != 0u;
			}

			/// <summary>
			/// The names local to one sheet (IWorksheet.Names).
			/// </summary>
			internal sealed class CellLinkNode : SpreadsheetGear.INames
			{
				private readonly CellRecordInfo names;

				private readonly Worksheet2 sheet;

				internal CellLinkNode(CellRecordInfo names, Worksheet2 sheet)
				{
					this.names = names;
					this.sheet = sheet;
				}

				private List<FormulaNodes.CellReference3> Local()
				{
					this.names.FlushManager();
					List<FormulaNodes.CellReference3> local = new List<FormulaNodes.CellReference3>();
					foreach (FormulaNodes.CellReference3 name in this.names.GetNames())
					{
						if (name.Scope() == this.sheet)
						{
							local.Add(name);
						}
					}
					return local;
				}

				SpreadsheetGear.IName SpreadsheetGear.INames.this[int index]
				{
					get
					{
						return this.Local()[index];
					}
				}

				SpreadsheetGear.IName SpreadsheetGear.INames.this[string text]
				{
					get
					{
						this.names.FlushManager();
						FormulaNodes.CellReference3 name = this.names.method_29(new CharBuffer(text), this.sheet, true);
						return name;
					}
				}

				int SpreadsheetGear.INames.Count
				{
					get
					{
						return this.Local().Count;
					}
				}

				SpreadsheetGear.IName SpreadsheetGear.INames.Add(string name, string refersTo)
				{
					return this.names.Define(name, refersTo, this.names.GetRegistry().GetReferenceStyle(), this.sheet);
				}

				SpreadsheetGear.IName SpreadsheetGear.INames.Add(string name, string refersTo, ReferenceStyle referenceStyle)
				{
					return this.names.Define(name, refersTo, referenceStyle, this.sheet);
				}

				bool SpreadsheetGear.INames.Contains(SpreadsheetGear.IName name)
				{
					FormulaNodes.CellReference3 item = name as FormulaNodes.CellReference3;
					return item != null && item.Scope() == this.sheet && ((SpreadsheetGear.INames)this.names).Contains(name);
				}
			}
		}
	}
}
