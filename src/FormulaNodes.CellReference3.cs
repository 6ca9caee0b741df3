using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// A defined name: its text, the sheet it is local to (null for a workbook name), its flags
	/// and the formula it refers to. A name without a formula stands for a name that formulas use
	/// but that is not defined; it evaluates to #NAME?. A defined name holds one reference on
	/// itself, so it stays in its pool while it has a formula.
	/// </summary>
	internal sealed partial class CellReference3
	{
		/// <summary>Set on a name local to a removed sheet that references must leave.</summary>
		private const byte NeedsRebindFlag = 1;

		bool IKeyedSet<FormulaNodes.CellReference3>.IsEquivalentTo(FormulaNodes.CellReference3 other)
		{
			return this.method_50(other);
		}

		/// <summary>
		/// True for a name of the same text (in any case), the same sheet and the same kind.
		/// </summary>
		internal bool method_50(FormulaNodes.CellReference3 other)
		{
			return other != null && this.scope == other.scope && this.IsFunctionName() == other.IsFunctionName() && CharBuffer.Compare(ref this.name, ref other.name, this.Clock()) == 0;
		}

		internal bool IsSameNameAs(FormulaNodes.CellReference3 other)
		{
			return this.method_50(other);
		}

		/// <summary>The pool (the names of one workbook) the name belongs to.</summary>
		internal FormulaNodes.CellReference3.CellRecordInfo Container()
		{
			return this.Owner2();
		}

		/// <summary>
		/// Writes what the name refers to as formula text, relative to cell A1 of its sheet (the
		/// first sheet for a workbook name), after '=' unless withoutEquals is set; #NAME? when the
		/// name has no formula.
		/// </summary>
		internal void method_61(ReferenceStyle style, bool withoutEquals, ref CharBuffer buffer)
		{
			buffer.SetLength(0);
			if (!withoutEquals)
			{
				buffer.Append('=');
			}
			if (this.formula == null)
			{
				buffer.Append(this.Clock().ErrorText(ValueError.Name));
				return;
			}
			Worksheet2 sheet = this.scope ?? this.Manager().GetSheetByIndex(0);
			CalcEngine engine = this.Storage();
			engine.EvaluateRangeAt(ref engine.Context.State, sheet, 0, 0, this.formula, style, ref buffer);
		}

		/// <summary>
		/// Parses text (a formula, with or without '=') as what the name refers to, relative to
		/// cell A1 of the sheet the name is local to, or of the active sheet.
		/// </summary>
		internal void method_74(CharBuffer text, CalculationSettings settings, bool asArray, ReferenceStyle style)
		{
			CalcEngine engine = this.Storage();
			// As in a workbook file, a list separator at the top of a name's formula is the union
			// operator ("=$A:$A,$1:$1").
			FormulaNodes.FormulaNode node = engine.EvaluateFormulaText(settings, text.ToString(), this.ResolvedScope(), 0, 0, asArray ? CalcMode2.Array : CalcMode2.Normal, style, null, CalcEngine.CellLocation.ParseMode.Suspended, true, false, false, false);
			this.method_75(node, true);
			engine.ReleaseCallStack();
		}

		/// <summary>
		/// The cells the name refers to, evaluated for sheet; null when the name has no formula or
		/// its value is not a reference.
		/// </summary>
		internal SpreadsheetGear.IRange method_70(Worksheet2 sheet)
		{
			if (this.formula == null)
			{
				return null;
			}
			CalcEngine engine = this.Storage();
			try
			{
				return engine.Evaluate(sheet, this.formula, 0, 0, false).GetSheetArea();
			}
			finally
			{
				engine.ReleaseCallStack();
			}
		}

		/// <summary>
		/// True when the name, evaluated for sheet, refers to exactly the one area range of sheet.
		/// </summary>
		internal bool RefersToArea(Worksheet2 sheet, ref CellRange range)
		{
			SpreadsheetGear.IRange cells = this.method_70(sheet);
			return cells != null && cells.Worksheet == sheet && cells.AreaCount == 1 && cells.Row == range.Top() && cells.Column == range.FirstColumn() && cells.RowCount == range.RowCount() && cells.ColumnCount == range.ColumnCount();
		}

		/// <summary>
		/// Sets the formula (null makes the name undefined). Giving an undefined name a formula
		/// takes the name's reference on itself, taking the formula away gives it back. With
		/// notify the pool is reordered and formulas that use names are calculated again.
		/// </summary>
		internal void method_75(FormulaNodes.FormulaNode value, bool notify)
		{
			FormulaNodes.FormulaNode old = this.formula;
			if (object.ReferenceEquals(old, value))
			{
				return;
			}
			bool pooled = this.Count2() != 0u;
			if (pooled && value != null)
			{
				value.AddRef();
			}
			this.formula = value;
			if (pooled && old != null)
			{
				old.vmethod_49(this.Storage());
			}
			this.cachedIndex = 0;
			if (old == null)
			{
				this.method_17();
			}
			else if (value == null)
			{
				this.Drop();
			}
			if (notify)
			{
				this.Owner2().method_42();
				this.Registry().calcEngine.MarkVolatile();
				this.Registry().calcEngine.MarkDeepCalc();
			}
		}

		/// <summary>The formula is let go together with the name.</summary>
		internal override void OnReleased()
		{
			if (this.formula != null)
			{
				this.formula.vmethod_49(this.Storage());
			}
		}

		/// <summary>
		/// Sets up a name taken from the pool: its text, sheet, formula and flags.
		/// </summary>
		internal void method_63(CharBuffer text, Worksheet2 scope, FormulaNodes.FormulaNode formula, bool hidden, bool function)
		{
			this.name = new CharBuffer(text.ToString());
			this.scope = scope;
			this.SetHidden(hidden);
			this.method_88(function);
			this.method_75(formula, false);
		}

		/// <summary>Tells the pool that a name was added.</summary>
		internal void method_64()
		{
			this.Owner2().method_42();
		}

		/// <summary>
		/// Sets up a name taken from the pool as an undefined name whose text is the range of
		/// cursor; with notify the pool is told that a name was added.
		/// </summary>
		internal void method_65(ref FormulaCursor cursor, Worksheet2 scope, bool visible, bool notify)
		{
			CharBuffer text = new CharBuffer(cursor.GetEnd() - cursor.GetPosition());
			cursor.CopyRangeTo(ref text);
			this.method_63(text, scope, null, !visible, false);
			if (notify)
			{
				this.method_64();
			}
		}

		/// <summary>True for a built-in name such as Print_Area.</summary>
		internal bool method_79()
		{
			return (this.nameFlags & FormulaNodes.CellReference3.NameFlags.BuiltIn) != 0;
		}

		internal void SetBuiltIn(bool value)
		{
			if (value)
			{
				this.nameFlags |= FormulaNodes.CellReference3.NameFlags.BuiltIn;
			}
			else
			{
				this.nameFlags &= ~FormulaNodes.CellReference3.NameFlags.BuiltIn;
			}
		}

		/// <summary>
		/// Marks a name local to a removed sheet, which references rebind to the workbook name of
		/// the same text.
		/// </summary>
		internal void method_80(bool value)
		{
			if (value)
			{
				this.extraFlags |= NeedsRebindFlag;
			}
			else
			{
				this.extraFlags &= unchecked((byte)~NeedsRebindFlag);
			}
		}

		internal bool NeedsRebind()
		{
			return (this.extraFlags & NeedsRebindFlag) != 0;
		}

		/// <summary>IName.Visible: not hidden.</summary>
		internal bool method_81()
		{
			return !this.IsHidden();
		}

		internal void method_82(bool visible)
		{
			this.SetHidden(!visible);
		}

		/// <summary>True for a name that stands for a function (macro or add-in).</summary>
		internal bool IsFunctionName()
		{
			return (this.nameFlags & FormulaNodes.CellReference3.NameFlags.Function) != 0;
		}

		internal void method_88(bool value)
		{
			if (value)
			{
				this.nameFlags |= FormulaNodes.CellReference3.NameFlags.Function;
			}
			else
			{
				this.nameFlags &= ~FormulaNodes.CellReference3.NameFlags.Function;
			}
		}

		/// <summary>
		/// True while the formula was set and not yet taken up again (see Invalidate).
		/// </summary>
		internal bool NeedsRefresh()
		{
			return this.HasIndex();
		}

		/// <summary>The name's text, for the name to be looked up again.</summary>
		internal void GetRange(out FormulaCursor range)
		{
			range = new FormulaCursor(this.Clock(), this.name);
		}

		void FormulaNodes.IDataSeriesSink.imethod_3(CalcEngine engine, FormulaNodes.FormulaNode node)
		{
			this.method_75(node, true);
		}

		internal void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				this.formula.BindTo(ref state, writer);
				state.PopGuard(this.formula);
			}
			else
			{
				writer.method_42(ref state, ValueError.Name);
			}
		}

		internal void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				this.formula.Emit(ref state, writer);
				state.PopGuard(this.formula);
			}
			else
			{
				writer.method_42(ref state, ValueError.Name);
			}
		}

		internal int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				int result = this.formula.ReadNumberCount(ref state, ref value);
				state.PopGuard(this.formula);
				return result;
			}
			state.set_Error(ValueError.Name);
			return 0;
		}

		internal int ReadLength(ref CalcEngine.EvalState state)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				int result = this.formula.ReadLength(ref state);
				state.PopGuard(this.formula);
				return result;
			}
			state.set_Error(ValueError.Name);
			return 0;
		}

		internal void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				this.formula.ReadCoordinate(ref state, ref slot);
				state.PopGuard(this.formula);
				return;
			}
			state.WriteResultOrError(ref slot, ValueError.Name);
		}

		internal double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (this.formula != null && state.TryPushGuard(this.formula))
			{
				double result = this.formula.ReadDouble(ref state);
				state.PopGuard(this.formula);
				return result;
			}
			state.set_Error(ValueError.Name);
			return 0.0;
		}

		/// <summary>
		/// Takes the referring node off the argument stack and leaves the name's value in a new
		/// level.
		/// </summary>
		internal void PushValue(ref CalcEngine.EvalState state)
		{
			state.PopArgument();
			state.PushLevel();
			this.Emit(ref state, state.CurrentNode2());
		}

		/// <summary>
		/// Puts the name's formula on the argument stack to be evaluated in its place; with no
		/// formula the #NAME? error is put there.
		/// </summary>
		internal void PushReference(ref CalcEngine.EvalState state)
		{
			FormulaNodes.FormulaNode target = this.formula;
			if (target == null)
			{
				target = state.Compiler.GetError(ValueError.Name);
			}
			target.Visit(ref state);
		}
	}
}
