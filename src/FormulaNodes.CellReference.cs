/*
 * Defines expression-tree nodes for spreadsheet formulas: references to names and areas, numeric
 * constants, parentheses, percent, and the power operator with its cube, square, fixed-exponent
 * and square-root variants. Every node gives structural equality through MatchesNode plus
 * GetHashCode, which lets NodeVisitor.Intern reuse equal nodes; CloneWith returns the node itself
 * when nothing below it changed. Evaluation reaches a node through several entry points (BindTo,
 * Emit, ReadDouble, StoreNumber, ReadCoordinate, EvaluateInPlace, Resolve), and WriteFormulaText
 * and WriteBytecode render it as text or postfix bytecode. Reference nodes keep use counts: the
 * first AddRef calls method_17 on what they point at, and vmethod_49 drops it once the count is
 * back to zero. Accept rebinds references against the workbook's defined names, recomputes flags
 * and updates the engine's tracking when a hash changes.
 */
using System;

internal partial class FormulaNodes {
	internal sealed partial class CellReference : FormulaNodes.FormulaNode {
		/// <summary>
		/// The cast assumes the caller passes a node of this same type; any other type throws
		/// InvalidCastException. Sheet and reference container are compared by identity, and the
		/// name is compared through IsSameNameAs.
		/// </summary>
		internal override bool MatchesNode(FormulaNodes.FormulaNode node) {
			FormulaNodes.CellReference other = (FormulaNodes.CellReference)(object)node;
			return object.ReferenceEquals(this.sheet, other.sheet) && object.ReferenceEquals(this.reference.Container(), other.reference.Container()) && this.reference.IsSameNameAs(other.reference);
		}

		/// <summary>
		/// Returns the value cached by the constructor or by UpdateHash, not one computed on the
		/// spot, so the engine sees a stable hash until UpdateHash refreshes it.
		/// </summary>
		public override int GetHashCode() {
			return this.hashCode;
		}

		/// <summary>
		/// The flag mask passed to the base here is the same one Accept passes to SetFlags; if
		/// either changes, the other must change too, or flags set at construction will differ from
		/// flags after Accept.
		/// </summary>
		internal CellReference(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.CellReference3 reference, Worksheet2 sheet) : base(kind, FormulaNodes.CellReference.ComputeFlags(kind, reference), reference.FormulaKind() & (FormulaNodes.FunctionFlags.flag_1 | FormulaNodes.FunctionFlags.flag_2 | FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.Boolean | FormulaNodes.FunctionFlags.Error | FormulaNodes.FunctionFlags.flag_12 | FormulaNodes.FunctionFlags.flag_13 | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15 | FormulaNodes.FunctionFlags.flag_16), 0) {
			this.reference = reference;
			this.sheet = sheet;
			this.hashCode = this.ComputeHashCode();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.CellReference3 Reference() {
			return this.reference;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Worksheet2 Sheet() {
			return this.sheet;
		}

		/// <summary>
		/// The use count is checked before base.AddRef increments it, so method_17 runs on the
		/// reference only for the first user, going from 0 to 1; vmethod_49 is the matching
		/// release.
		/// </summary>
		internal override void AddRef() {
			if (this.GetUseCount() == 0u) {
				this.reference.method_17();
			}
			base.AddRef();
		}

		/// <summary>
		/// Passes false as the middle argument, whereas AreaReferenceNode.WriteAreaTo passes true
		/// to the same AppendName.
		/// </summary>
		internal void WriteReferenceTo(ref CharBuffer buffer, bool qualify) {
			this.reference.AppendName(ref buffer, false, qualify);
		}

		/// <summary>
		/// Needed after Accept may have swapped the reference or its name text changed, since both
		/// feed ComputeHashCode; when the hash is unchanged the engine is left alone.
		/// </summary>
		internal void UpdateHash() {
			int newHash = this.ComputeHashCode();
			bool changed = this.hashCode != newHash;
			if (changed) {
				CalcEngine engine = this.reference.Registry().calcEngine;
				// Removal happens while hashCode still holds the old value, so any hash lookup
				// RemoveFormulaCell makes finds the entry; the node is then re-added under the new
				// hash.
				engine.RemoveFormulaCell(this);
				this.hashCode = newHash;
				engine.AddTrackedExpression(this);
			}
		}

		/// <summary>
		/// This method and the evaluation members below, through Visit, forward to the held
		/// reference and add no logic of their own.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.reference.BindTo(ref state, writer);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.reference.Emit(ref state, writer);
		}

		internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value) {
			return this.reference.ReadNumberCount(ref state, ref value);
		}

		internal override int ReadLength(ref CalcEngine.EvalState state) {
			return this.reference.ReadLength(ref state);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			this.reference.ReadCoordinate(ref state, ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return this.reference.ReadDouble(ref state);
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state) {
			this.reference.PushValue(ref state);
		}

		/// <summary>
		/// Delegates to the visitor, which decides whether to reuse or rebuild the node.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			return visitor.VisitCellReference(this);
		}

		internal SpreadsheetGear.CustomFunctions.Function Function() {
			return this.reference.Function();
		}

		internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode) {
			return this.reference.EvaluateFormula(ref state, index, mode);
		}

		internal string GetText(bool qualify) {
			return this.reference.FormatName(qualify);
		}

		internal override void Visit(ref CalcEngine.EvalState state) {
			this.reference.PushReference(ref state);
		}

		/// <summary>
		/// Outside batching the reference is rebound by name; inside batching only a deferred
		/// formula behind it is refreshed. In both cases flags and hash are recomputed at the end.
		/// </summary>
		internal override void Accept(CalcEngine engine) {
			bool batching = engine.isBatching;
			if (!batching) {
				// Stays null when there is no sheet or when a scoped reference already has a
				// formula, and in that case nothing is replaced.
				FormulaNodes.CellReference3 replacement = null;
				bool hasSheet = this.sheet != null;
				if (hasSheet) {
					bool scoped = this.reference.Scope() != null;
					if (scoped) {
						bool noFormula = this.reference.Formula() == null;
						if (noFormula) {
							// A scoped reference without a formula is looked up again through
							// method_20 with only its name text.
							replacement = this.sheet.parentWorkbook.GetDefinedNamesState().method_20(this.reference.NameText(), null);
						}
					}
					else {
						// An unscoped reference is looked up through method_29 by name against
						// this node's sheet.
						replacement = this.sheet.parentWorkbook.GetDefinedNamesState().method_29(this.reference.NameText(), this.sheet, true);
					}
				}
				// Replacing with the same instance is skipped, so its use count is not raised and
				// dropped for nothing.
				bool replace = replacement != null && !object.ReferenceEquals(replacement, this.reference);
				if (replace) {
					// The new reference is acquired before the old one is dropped, keeping exactly
					// one hold per node across the swap.
					replacement.method_17();
					this.reference.Drop();
					this.reference = replacement;
				}
			}
			else {
				// Only a deferred formula whose reference reports NeedsRefresh is accepted again,
				// and the reference is then invalidated so its cached state is not reused.
				FormulaNodes.FormulaNode formula = this.reference.Formula();
				bool refresh = formula != null && formula.IsDeferred() && this.reference.NeedsRefresh();
				if (refresh) {
					formula.Accept(engine);
					this.reference.Invalidate();
				}
			}
			// Recomputed because the reference may have been replaced, or its formula refreshed,
			// which can change FormulaKind and therefore the flag_16 test in ComputeFlags.
			this.SetFlags(engine, FormulaNodes.CellReference.ComputeFlags(this.GetNodeType(), this.reference), this.reference.FormulaKind() & (FormulaNodes.FunctionFlags.flag_1 | FormulaNodes.FunctionFlags.flag_2 | FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Text | FormulaNodes.FunctionFlags.Boolean | FormulaNodes.FunctionFlags.Error | FormulaNodes.FunctionFlags.flag_12 | FormulaNodes.FunctionFlags.flag_13 | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15 | FormulaNodes.FunctionFlags.flag_16));
			this.UpdateHash();
		}

		internal void GetRange(out FormulaCursor range) {
			this.reference.GetRange(out range);
		}

		/// <summary>
		/// base.vmethod_49 runs first and lowers the use count; only when that count reaches zero
		/// is the reference dropped, mirroring AddRef.
		/// </summary>
		internal override void vmethod_49(CalcEngine engine) {
			base.vmethod_49(engine);
			bool unused = this.GetUseCount() == 0u;
			if (unused) {
				this.reference.Drop();
			}
		}

		/// <summary>
		/// The reference is written qualified when the state has a parent or the previous node is
		/// an ArrayNode, and unqualified otherwise.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer) {
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			bool hasParent = state.get_Parent() != null;
			this.WriteReferenceTo(ref buffer, hasParent || state.LastNode is FormulaNodes.ArrayNode);
			this.WriteOperandSuffix(ref state, ref buffer);
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Layout is node kind, then the reference index plus one as UInt16 (index 0 is written as
		/// 1), then WriteZeros(2).
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state) {
			state.serializer.WriteKind(this.GetNodeType());
			state.serializer.WriteUInt16(this.reference.Index() + 1);
			state.serializer.WriteZeros(2);
		}

		/// <summary>
		/// Builds a node with a different kind but the same reference and sheet; location is not
		/// read.
		/// </summary>
		protected override FormulaNodes.FormulaNode CreateNode(ref CalcEngine.CellLocation location, FormulaNodes.ArgumentTypes.FunctionKind kind) {
			return new FormulaNodes.CellReference(kind, this.reference, this.sheet);
		}

		/// <summary>
		/// Example: a kind in the 64 to 95 range with flag_16 in the reference's FormulaKind gives
		/// flag_3|flag_5; any other case gives flag_3 alone.
		/// </summary>
		private static FormulaNodes.FunctionFlags ComputeFlags(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.CellReference3 reference) {
			bool spills = FormulaNodes.IsInRange64To95(kind) && (reference.FormulaKind() & FormulaNodes.FunctionFlags.flag_16) != 0;
			FormulaNodes.FunctionFlags result;
			if (spills) {
				result = (FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5);
			}
			else {
				result = FormulaNodes.FunctionFlags.flag_3;
			}
			return result;
		}

		/// <summary>
		/// Hashes the node type, the sheet's base hash (79 when there is no sheet) and the name
		/// text's hash; nodes that MatchesNode accepts share a sheet and a name, so their hashes
		/// agree.
		/// </summary>
		private int ComputeHashCode() {
			return Hashing.Mix3((int)this.GetNodeType(), (this.sheet != null) ? this.sheet.GetBaseHashCode() : 79, this.reference.NameText().GetHash());
		}
	}

	/// <summary>
	/// Holds a sheet reference block plus either an area reference or a cell reference, and
	/// dispatches each operation to whichever of the two is set.
	/// </summary>
	internal sealed class AreaReferenceNode : FormulaNodes.FormulaNode {
		/// <summary>
		/// Can be replaced by Accept when the reference needs rebinding; set when the node refers
		/// to a named cell rather than an area.
		/// </summary>
		private FormulaNodes.CellReference3 cellReference;

		/// <summary>
		/// Can be replaced by Accept when the owner's table maps it to another instance.
		/// </summary>
		private FormulaNodes.AreaReference areaReference;

		/// <summary>
		/// Read without a null check in AddRef, vmethod_49, WriteFormulaText and WriteBytecode, so
		/// those paths need it set; only the hash and match code tolerate null.
		/// </summary>
		private readonly FormulaNodes.ArrayFormulaBlock sheetReference;

		/// <summary>
		/// All three references are compared by identity, and two nulls count as equal, matching
		/// GetHashCode, which skips null parts.
		/// </summary>
		internal override bool MatchesNode(FormulaNodes.FormulaNode node) {
			FormulaNodes.AreaReferenceNode other = (FormulaNodes.AreaReferenceNode)(object)node;
			return object.ReferenceEquals(this.cellReference, other.cellReference) && object.ReferenceEquals(this.sheetReference, other.sheetReference) && object.ReferenceEquals(this.areaReference, other.areaReference);
		}

		/// <summary>
		/// Not cached, unlike CellReference; Accept removes the node from the engine before
		/// changing a field and re-adds it afterwards, so the engine never holds it under a stale
		/// hash.
		/// </summary>
		public override int GetHashCode() {
			int hash = (int)this.GetNodeType();
			bool hasSheet = this.sheetReference != null;
			if (hasSheet) {
				hash = Hashing.Mix2(hash, this.sheetReference.GetBaseHashCode());
			}
			bool hasArea = this.areaReference != null;
			if (hasArea) {
				hash = Hashing.Mix2(hash, this.areaReference.GetBaseHashCode());
			}
			bool hasCell = this.cellReference != null;
			if (hasCell) {
				hash = Hashing.Mix2(hash, this.cellReference.GetBaseHashCode());
			}
			return hash;
		}

		/// <summary>
		/// The base flags come from the area when present, otherwise from the cell reference, so at
		/// least one of the two must be non-null. The sheet argument is not stored.
		/// </summary>
		internal AreaReferenceNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock sheetReference, FormulaNodes.AreaReference areaReference, FormulaNodes.CellReference3 cellReference, Worksheet2 sheet) : base(kind, FormulaNodes.AreaReferenceNode.ComputeFlags(kind, sheetReference, areaReference, cellReference), (areaReference != null) ? areaReference.Flags() : cellReference.FormulaKind(), 0) {
			this.sheetReference = sheetReference;
			this.areaReference = areaReference;
			this.cellReference = cellReference;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.CellReference3 Reference() {
			return this.cellReference;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.AreaReference AreaRef() {
			return this.areaReference;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal FormulaNodes.ArrayFormulaBlock SheetRef() {
			return this.sheetReference;
		}

		/// <summary>
		/// On first use the sheet block is acquired, plus the area if there is one, otherwise the
		/// cell reference; vmethod_49 releases the same pair.
		/// </summary>
		internal override void AddRef() {
			bool unused = this.GetUseCount() == 0u;
			if (unused) {
				this.sheetReference.method_17();
				bool hasArea = this.areaReference != null;
				if (hasArea) {
					this.areaReference.method_17();
				}
				else {
					this.cellReference.method_17();
				}
			}
			base.AddRef();
		}

		/// <summary>
		/// Without an area, the cell reference's name is written with true as the middle argument
		/// of AppendName; with one, the area writes its own text.
		/// </summary>
		internal void WriteAreaTo(ref CharBuffer buffer, bool qualify) {
			bool noArea = this.areaReference == null;
			if (noArea) {
				this.cellReference.AppendName(ref buffer, true, qualify);
			}
			else {
				this.areaReference.AppendText(ref buffer, qualify);
			}
		}

		/// <summary>
		/// BindTo and the other dispatching members test the cell reference first and fall back to
		/// the area, while AddRef, Accept, GetRange and vmethod_49 test the area first.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			bool hasCell = this.cellReference != null;
			if (hasCell) {
				this.cellReference.BindTo(ref state, writer);
			}
			else {
				this.areaReference.BindTo(ref state, writer);
			}
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			bool hasCell = this.cellReference != null;
			if (hasCell) {
				this.cellReference.Emit(ref state, writer);
			}
			else {
				this.areaReference.Emit(ref state, writer);
			}
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state) {
			bool hasCell = this.cellReference != null;
			if (hasCell) {
				this.cellReference.PushValue(ref state);
			}
			else {
				this.areaReference.PushValue(ref state);
			}
		}

		internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode) {
			bool hasCell = this.cellReference != null;
			FormulaNodes.FormulaNode.EvalResult result;
			if (hasCell) {
				result = this.cellReference.EvaluateFormula(ref state, index, mode);
			}
			else {
				result = this.areaReference.Resolve(ref state, index, mode);
			}
			return result;
		}

		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			return visitor.VisitAreaReference(this);
		}

		internal SpreadsheetGear.CustomFunctions.Function Function() {
			bool noCell = this.cellReference == null;
			SpreadsheetGear.CustomFunctions.Function result;
			if (noCell) {
				result = this.areaReference.Function();
			}
			else {
				result = this.cellReference.Function();
			}
			return result;
		}

		internal string GetText(bool qualify) {
			bool noCell = this.cellReference == null;
			string result;
			if (noCell) {
				result = this.areaReference.GetText(qualify);
			}
			else {
				result = this.cellReference.FormatName(qualify);
			}
			return result;
		}

		internal override void Visit(ref CalcEngine.EvalState state) {
			bool hasCell = this.cellReference != null;
			if (hasCell) {
				this.cellReference.PushReference(ref state);
			}
			else {
				this.areaReference.PushReference(ref state);
			}
		}

		internal override FormulaNodes.ArrayFormulaBlock GetSheet() {
			return this.sheetReference;
		}

		/// <summary>
		/// The area branch adopts the current instance its owner maps it to; the cell branch
		/// rebinds a stale name in the linked book and refreshes deferred formulas while batching.
		/// Flags are then reset from whichever reference remains.
		/// </summary>
		internal override void Accept(CalcEngine engine) {
			bool hasArea = this.areaReference != null;
			FormulaNodes.FunctionFlags flags;
			if (hasArea) {
				// Captured from the area held before any replacement below, and these are the
				// flags handed to SetFlags.
				flags = this.areaReference.CurrentFlags();
				// Looks the area up in its owner's table; a different instance there means this
				// one was superseded.
				FormulaNodes.AreaReference current = this.areaReference.Owner2()[this.areaReference];
				bool replaced = !object.ReferenceEquals(current, this.areaReference);
				if (replaced) {
					// The node leaves the engine before the field changes and returns after, so
					// tracking keyed on its hash follows the new area.
					engine.RemoveFormulaCell(this);
					current.method_17();
					this.areaReference.Drop();
					this.areaReference = current;
					engine.AddTrackedExpression(this);
				}
			}
			else {
				bool rebind = this.cellReference.NeedsRebind();
				if (rebind) {
					// The name is resolved in the book linked from the sheet block, not in the
					// book of the engine passed in.
					Workbook2 book = this.sheetReference.Link().LinkedBook();
					FormulaNodes.CellReference3 replacement = book.GetDefinedNamesState().method_29(this.cellReference.NameText(), null, false);
					bool missing = replacement == null;
					if (missing) {
						// When method_29 finds no name, one is created in that book, so rebinding
						// always ends with a usable reference.
						replacement = book.GetDefinedNamesState().Create(this.cellReference.NameText(), null, true);
					}
					// The new reference is acquired before the old one is dropped; removal and
					// re-adding use that book's own calc engine.
					replacement.method_17();
					book.GetCalcEngine().RemoveFormulaCell(this);
					this.cellReference.Drop();
					this.cellReference = replacement;
					book.GetCalcEngine().AddTrackedExpression(this);
				}
				// Runs after any rebind, so the refresh applies to the reference now held.
				bool batching = engine.isBatching;
				if (batching) {
					FormulaNodes.FormulaNode formula = this.cellReference.Formula();
					bool refresh = formula != null && formula.IsDeferred() && this.cellReference.NeedsRefresh();
					if (refresh) {
						formula.Accept(engine);
						this.cellReference.Invalidate();
					}
				}
				// Read after rebind and refresh, so the flags reflect the current cell reference.
				flags = this.cellReference.FormulaKind();
			}
			this.SetFlags(engine, FormulaNodes.AreaReferenceNode.ComputeFlags(this.GetNodeType(), this.sheetReference, this.areaReference, this.cellReference), flags);
		}

		internal void GetRange(out FormulaCursor range) {
			bool hasArea = this.areaReference != null;
			if (hasArea) {
				this.areaReference.GetRange(out range);
			}
			else {
				this.cellReference.GetRange(out range);
			}
		}

		/// <summary>
		/// Releases the sheet block and whichever of area or cell reference AddRef acquired, only
		/// once base.vmethod_49 has brought the use count to zero.
		/// </summary>
		internal override void vmethod_49(CalcEngine engine) {
			base.vmethod_49(engine);
			bool unused = this.GetUseCount() == 0u;
			if (unused) {
				this.sheetReference.Drop();
				bool hasArea = this.areaReference != null;
				if (hasArea) {
					this.areaReference.Drop();
				}
				else {
					this.cellReference.Drop();
				}
			}
		}

		/// <summary>
		/// Areas with a link source get an external prefix and may be quoted; other references get
		/// a sheet prefix only at top level.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer) {
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			bool linked = this.areaReference != null && this.areaReference.Link().HasLinkSource();
			if (linked) {
				// Writes the link's prefix and reports whether the result must be quoted.
				bool quotePrefix = this.sheetReference.AppendQuotedPrefix(ref state, ref buffer);
				// Remembers where the area text starts so that exactly this span, including any
				// operand suffix, can be quoted afterwards.
				int start = buffer.Length();
				this.WriteAreaTo(ref buffer, true);
				this.WriteOperandSuffix(ref state, ref buffer);
				// Quotes the span if the prefix demanded it or if the written text is not a valid
				// name span; the span then becomes 'text' with the quote character around it.
				bool needsQuotes = quotePrefix || FormulaNodes.IsInvalidNameSpan(state.GetActiveCalculator(), ref buffer, start, buffer.Length() - start, false);
				if (needsQuotes) {
					buffer.Quote(start, buffer.Length() - start, '\'');
				}
			}
			else {
				// A null LastNode marks the start of a formula, where the sheet prefix is written
				// and the area is always qualified.
				bool topLevel = state.LastNode == null;
				if (topLevel) {
					// A volatile cell reference gets no sheet prefix; the sheet index passed is
					// the area's, or -1 when only a cell reference is held.
					bool writePrefix = this.cellReference == null || !this.cellReference.IsVolatile();
					if (writePrefix) {
						this.sheetReference.AppendPrefix(ref state, (this.areaReference != null) ? this.areaReference.SheetIndex() : -1, ref buffer, true);
					}
					this.WriteAreaTo(ref buffer, true);
				}
				else {
					// Inside a formula, qualification follows the same parent or ArrayNode rule as
					// CellReference.
					bool hasParent = state.get_Parent() != null;
					this.WriteAreaTo(ref buffer, hasParent || state.LastNode is FormulaNodes.ArrayNode);
				}
				this.WriteOperandSuffix(ref state, ref buffer);
			}
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Layout is node kind, the sheet block via method_4, then the cell index (or the area
		/// index when there is no cell) plus one as UInt16, then a zero UInt16.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state) {
			state.serializer.WriteKind(this.GetNodeType());
			state.serializer.method_4(this.sheetReference);
			state.serializer.WriteUInt16(((this.cellReference != null) ? this.cellReference.Index() : this.areaReference.Index()) + 1);
			state.serializer.WriteUInt16(0);
		}

		/// <summary>
		/// Keeps all three references and changes only the kind; the sheet from location is passed
		/// but the constructor does not store it.
		/// </summary>
		protected override FormulaNodes.FormulaNode CreateNode(ref CalcEngine.CellLocation location, FormulaNodes.ArgumentTypes.FunctionKind kind) {
			return new FormulaNodes.AreaReferenceNode(kind, this.sheetReference, this.areaReference, this.cellReference, location.GetCurrentRef());
		}

		/// <summary>
		/// Always includes flag_3|flag_4; flag_5 is added only for kinds in the 64 to 95 range
		/// whose area flags, or cell FormulaKind when there is no area, carry flag_16.
		/// </summary>
		private static FormulaNodes.FunctionFlags ComputeFlags(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock sheetReference, FormulaNodes.AreaReference areaReference, FormulaNodes.CellReference3 cellReference) {
			bool inRange = FormulaNodes.IsInRange64To95(kind);
			if (inRange) {
				FormulaNodes.FunctionFlags flags = (areaReference != null) ? areaReference.Flags() : cellReference.FormulaKind();
				bool spills = (flags & FormulaNodes.FunctionFlags.flag_16) != 0;
				if (spills) {
					return FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.flag_5;
				}
			}
			return FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_4;
		}
	}

	/// <summary>
	/// Numeric constant node; it reads no other node, so every evaluation path writes or returns
	/// the stored double directly.
	/// </summary>
	internal sealed class NumberNode : FormulaNodes.FormulaNode {
		private double number;

		/// <summary>
		/// == compares doubles by value, so 0.0 and -0.0 match while NaN matches nothing, not even
		/// itself.
		/// </summary>
		internal override bool MatchesNode(FormulaNodes.FormulaNode node) {
			FormulaNodes.NumberNode other = (FormulaNodes.NumberNode)(object)node;
			return this.number == other.number;
		}

		public override int GetHashCode() {
			return Hashing.MixDouble((int)this.GetNodeType(), ref this.number);
		}

		internal NumberNode(double number) : base(FormulaNodes.ArgumentTypes.FunctionKind.Number, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Number, 0) {
			this.number = number;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.SetNumber(this.number);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.SetNumber(this.number);
		}

		/// <summary>
		/// Returns 1 for a positive number and -1 for anything else, so 0, negatives and NaN (NaN
		/// &gt; 0.0 is false) all give -1; ReadLength uses the same rule.
		/// </summary>
		internal override int ReadCount(ref CalcEngine.EvalState state) {
			int result;
			bool positive = this.number > 0.0;
			if (positive) {
				result = 1;
			}
			else {
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Compares the stored number with value through MathHelper.Compare, passing both by
		/// reference.
		/// </summary>
		internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value) {
			return global::MathHelper.Compare(ref this.number, ref value);
		}

		/// <summary>
		/// The comparison is made by the other node against this number, so the sign is flipped to
		/// read as if this node were the first operand; ReadCell does the same with the writer.
		/// </summary>
		internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node) {
			return -node.ReadNumberCount(ref state, ref this.number);
		}

		internal override int ReadCell(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			return -writer.CompareDouble(ref state, ref this.number);
		}

		internal override int ReadLength(ref CalcEngine.EvalState state) {
			int result;
			bool positive = this.number > 0.0;
			if (positive) {
				result = 1;
			}
			else {
				result = -1;
			}
			return result;
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			slot.SetNumberValue(ref state, this.number);
		}

		internal override void WriteBack(ref CalcEngine.EvalState state) {
			state.WriteNumber(this.number);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return this.number;
		}

		/// <summary>
		/// Replaces the current argument with a new level holding this number: pop first, then
		/// push, then set the value on the new current node.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state) {
			state.PopArgument();
			state.PushLevel();
			state.CurrentNode2().SetNumber(this.number);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.valueStack.Push(this.number);
		}

		/// <summary>
		/// Constants are shared as they are unless the visitor requires copies.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			bool keep = !visitor.AlwaysCopy();
			FormulaNodes.FormulaNode result;
			if (keep) {
				result = this;
			}
			else {
				// Zero reuses the visitor's shared zeroValue node, and since -0.0 == 0.0 is true,
				// -0.0 maps to it as well; any other value gets a fresh node, which is interned.
				FormulaNodes.FormulaNode copy = (this.number == 0.0) ? visitor.method_0().zeroValue : new FormulaNodes.NumberNode(this.number);
				result = visitor.Intern(copy);
			}
			return result;
		}

		internal override void Accept(CalcEngine engine) {
			this.method_44(engine, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Number);
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer) {
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			buffer.AppendNumber(this.number, state.GetActiveCalculator());
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// The kind is followed by the raw double, with no operand section.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state) {
			state.serializer.WriteKind(this.GetNodeType());
			state.serializer.WriteDouble(ref this.number);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal double Number() {
			return this.number;
		}

		/// <summary>
		/// MatchesNode and GetHashCode both read this field, so changing it changes the node's
		/// equality and hash.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetNumber(double value) {
			this.number = value;
		}
	}

	/// <summary>
	/// Keeps explicit parentheses from the formula text; evaluation is inherited from UnaryNode,
	/// and this class adds text, bytecode and copying.
	/// </summary>
	internal sealed class ParenthesisNode : FormulaNodes.UnaryNode {
		internal override bool MatchesNode(FormulaNodes.FormulaNode node) {
			FormulaNodes.ParenthesisNode other = (FormulaNodes.ParenthesisNode)(object)node;
			return object.ReferenceEquals(this.operand, other.operand);
		}

		/// <summary>
		/// Mixes the fixed seed 21 with the operand's hash instead of the node type.
		/// </summary>
		public override int GetHashCode() {
			return Hashing.Mix2(21, this.operand.GetBaseHashCode());
		}

		internal ParenthesisNode(FormulaNodes.FormulaNode operand) : base(FormulaNodes.ArgumentTypes.FunctionKind.Parenthesis, operand) {
		}

		/// <summary>
		/// Returns this node when the operand came back unchanged, so unchanged subtrees keep their
		/// identity; otherwise a new node is interned.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode copy = this.operand.CloneWith(visitor);
			return object.ReferenceEquals(copy, this.operand) ? this : visitor.Intern(new FormulaNodes.ParenthesisNode(copy));
		}

		/// <summary>
		/// The operand is written with a null parent, so it adds no prefix or suffix of its own
		/// inside the brackets.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer) {
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append('(');
			this.operand.WriteFormulaText(ref state, null, ref buffer);
			buffer.Append(')');
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Postfix order: the operand's bytecode first, then the Parenthesis kind.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state) {
			this.operand.WriteBytecode(ref state);
			state.serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Parenthesis);
		}

		/// <summary>
		/// Same sequence as WriteBytecode, with the sink's attribute written between the operand
		/// and the kind.
		/// </summary>
		internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink) {
			this.operand.WriteBytecode(ref state);
			sink.WriteAttribute(ref state);
			state.serializer.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Parenthesis);
		}
	}

	/// <summary>
	/// Postfix percent operator: it divides its single operand by 100 on every numeric path and
	/// passes Resolve through to the operand.
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	internal sealed class PercentNode : FormulaNodes.FormulaNode {
		private FormulaNodes.FormulaNode operand;

		internal override bool MatchesNode(FormulaNodes.FormulaNode node) {
			FormulaNodes.PercentNode other = (FormulaNodes.PercentNode)(object)node;
			return object.ReferenceEquals(this.operand, other.operand);
		}

		public override int GetHashCode() {
			return Hashing.Mix2((int)this.GetNodeType(), this.operand.GetBaseHashCode());
		}

		/// <summary>
		/// The node's flags start from the operand's flags, which the constructor reads, so operand
		/// must not be null.
		/// </summary>
		internal PercentNode(FormulaNodes.FormulaNode operand) : base(FormulaNodes.ArgumentTypes.FunctionKind.Percent, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, operand.GetFlags(), 1) {
			this.operand = operand;
		}

		/// <summary>
		/// The index is ignored, because the node has exactly one child; SetChild likewise replaces
		/// that single operand whatever the index.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal override FormulaNodes.FormulaNode GetChild(int index) {
			return this.operand;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override void SetChild(int index, FormulaNodes.FormulaNode node) {
			this.operand = node;
		}

		/// <summary>
		/// Percent divides the operand by 100, e.g. 5% gives 0.05; the result is validated except
		/// in StoreNumber, which pushes it unchecked.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.method_54(ref state, this.operand.ReadDouble(ref state) / 100.0);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink) {
			sink.method_54(ref state, source.EvaluateDouble(ref state) / 100.0);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.EvaluateSingle(ref state, writer, this.operand);
		}

		/// <summary>
		/// Stores the quotient through StoreCheckedNumber, while ReadDouble validates it through
		/// state.ValidateNumber.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			slot.StoreCheckedNumber(ref state, this.operand.ReadDouble(ref state) / 100.0);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return state.ValidateNumber(this.operand.ReadDouble(ref state) / 100.0);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.valueStack.Push(this.operand.ReadDouble(ref state) / 100.0);
		}

		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode copy = this.operand.CloneWith(visitor);
			return object.ReferenceEquals(copy, this.operand) ? this : visitor.Intern(new FormulaNodes.PercentNode(copy));
		}

		/// <summary>
		/// Resolve is delegated to the operand without dividing by 100.
		/// </summary>
		internal override FormulaNodes.FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode) {
			return this.operand.Resolve(ref state, index, mode);
		}

		internal override void Accept(CalcEngine engine) {
			this.AcceptOperand(engine, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, this.operand);
		}

		/// <summary>
		/// This node is pushed as the argument before the operand is visited, so the operand's
		/// visit sees it.
		/// </summary>
		internal override void Visit(ref CalcEngine.EvalState state) {
			state.PushArgument(this);
			this.operand.Visit(ref state);
		}

		/// <summary>
		/// % is postfix, so the operand text comes first and the parent's prefix and suffix
		/// surround only the percent sign.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode parent, ref CharBuffer buffer) {
			this.operand.WriteFormulaText(ref state, null, ref buffer);
			FormulaNodes.FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append('%');
			FormulaNodes.FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Example: 5% becomes the bytecode for 5 followed by the Percent kind.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state) {
			this.operand.WriteBytecode(ref state);
			state.serializer.WriteKind(this.GetNodeType());
		}

		internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink) {
			this.operand.WriteBytecode(ref state);
			sink.WriteAttribute(ref state);
			state.serializer.WriteKind(this.GetNodeType());
		}
	}

	/// <summary>
	/// Binary power node with operator text ^; each numeric path reads the left and then the right
	/// operand and combines them through state.SafePower.
	/// </summary>
	internal class OperatorNodeBase : FormulaNodes.BinaryNode2 {
		internal OperatorNodeBase(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right) : base(FormulaNodes.ArgumentTypes.FunctionKind.Power, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, left, right) {
		}

		/// <summary>
		/// Arguments are evaluated left to right, so the left operand is always read before the
		/// right.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.SetNumber(state.SafePower(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter first, FormulaNodes.ResultWriter second, FormulaNodes.ResultSink sink) {
			sink.SetNumber(state.SafePower(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			slot.StoreCheckedNumber(ref state, state.SafePower(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return state.SafePower(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.valueStack.Push(state.SafePower(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state)));
		}

		/// <summary>
		/// VisitOperands updates newLeft and newRight and returns true when either changed; only
		/// then is a new node built and interned.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode newLeft = this.left;
			FormulaNodes.FormulaNode newRight = this.right;
			return visitor.VisitOperands(ref newLeft, ref newRight) ? visitor.Intern(new FormulaNodes.OperatorNodeBase(newLeft, newRight)) : this;
		}

		protected override string OperatorText(ref CalcEngine.EvalState state) {
			return "^";
		}
	}

	/// <summary>
	/// Power node specialised to cubing; the right operand is kept for copying but is never
	/// evaluated, and every path reads only the left.
	/// </summary>
	internal sealed class CubeNode : FormulaNodes.OperatorNodeBase {
		internal CubeNode(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right) : base(left, right) {
		}

		/// <summary>
		/// Multiplies rather than calling SafePower; for example 2 gives 8 and -3 gives -27.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			double value = this.left.ReadDouble(ref state);
			writer.method_54(ref state, value * value * value);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink) {
			double value = source.EvaluateDouble(ref state);
			sink.method_54(ref state, value * value * value);
		}

		/// <summary>
		/// Only the left operand is passed to EvaluateSingle, matching the other paths, which
		/// ignore the right.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.EvaluateSingle(ref state, writer, this.left);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			double value = this.left.ReadDouble(ref state);
			slot.StoreCheckedNumber(ref state, value * value * value);
		}

		/// <summary>
		/// Validated here through ValidateNumber; StoreNumber pushes the same product unchecked.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			double value = this.left.ReadDouble(ref state);
			return state.ValidateNumber(value * value * value);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			double value = this.left.ReadDouble(ref state);
			state.valueStack.Push(value * value * value);
		}

		/// <summary>
		/// Overridden so that copying keeps the CubeNode type; the base version would rebuild a
		/// plain power node that evaluates the right operand.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode newLeft = this.left;
			FormulaNodes.FormulaNode newRight = this.right;
			return visitor.VisitOperands(ref newLeft, ref newRight) ? visitor.Intern(new FormulaNodes.CubeNode(newLeft, newRight)) : this;
		}
	}

	/// <summary>
	/// Power node whose exponent is fixed at construction; the right operand is kept only for
	/// copying and text, and the evaluation paths read this.exponent instead.
	/// </summary>
	internal sealed class PowerByConstantNode : FormulaNodes.OperatorNodeBase {
		/// <summary>
		/// Passed to SafePower in place of the right operand; for example a left value of 9 with
		/// exponent 0.5 is evaluated as SafePower(9, 0.5).
		/// </summary>
		private readonly double exponent;

		internal PowerByConstantNode(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, double exponent) : base(left, right) {
			this.exponent = exponent;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.SetNumber(state.SafePower(this.left.ReadDouble(ref state), this.exponent));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink) {
			sink.SetNumber(state.SafePower(source.EvaluateDouble(ref state), this.exponent));
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.EvaluateSingle(ref state, writer, this.left);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			slot.StoreCheckedNumber(ref state, state.SafePower(this.left.ReadDouble(ref state), this.exponent));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			return state.SafePower(this.left.ReadDouble(ref state), this.exponent);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			state.valueStack.Push(state.SafePower(this.left.ReadDouble(ref state), this.exponent));
		}

		/// <summary>
		/// The exponent is passed to the copy, since it cannot be recovered from the operands.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode newLeft = this.left;
			FormulaNodes.FormulaNode newRight = this.right;
			return visitor.VisitOperands(ref newLeft, ref newRight) ? visitor.Intern(new FormulaNodes.PowerByConstantNode(newLeft, newRight, this.exponent)) : this;
		}
	}

	/// <summary>
	/// Power node specialised to squaring through multiplication; the right operand is carried but
	/// never evaluated.
	/// </summary>
	internal sealed class SquareNode : FormulaNodes.OperatorNodeBase {
		internal SquareNode(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right) : base(left, right) {
		}

		/// <summary>
		/// For example -4 gives 16, since the value is multiplied by itself.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			double value = this.left.ReadDouble(ref state);
			writer.method_54(ref state, value * value);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink) {
			double value = source.EvaluateDouble(ref state);
			sink.method_54(ref state, value * value);
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.EvaluateSingle(ref state, writer, this.left);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot) {
			double value = this.left.ReadDouble(ref state);
			slot.StoreCheckedNumber(ref state, value * value);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state) {
			double value = this.left.ReadDouble(ref state);
			return state.ValidateNumber(value * value);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state) {
			double value = this.left.ReadDouble(ref state);
			state.valueStack.Push(value * value);
		}

		/// <summary>
		/// Rebuilds a SquareNode so the specialised evaluation survives copying.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor) {
			FormulaNodes.FormulaNode newLeft = this.left;
			FormulaNodes.FormulaNode newRight = this.right;
			return visitor.VisitOperands(ref newLeft, ref newRight) ? visitor.Intern(new FormulaNodes.SquareNode(newLeft, newRight)) : this;
		}
	}

	internal sealed partial class SqrtRangeNode : FormulaNodes.OperatorNodeBase {
		internal SqrtRangeNode(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right) : base(left, right) {
		}

		/// <summary>
		/// Math.Sqrt returns NaN for a negative left value; that result goes on to method_54 like
		/// any other.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			writer.method_54(ref state, Math.Sqrt(this.left.ReadDouble(ref state)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter source, FormulaNodes.ResultSink sink) {
			sink.method_54(ref state, Math.Sqrt(source.EvaluateDouble(ref state)));
		}

		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer) {
			this.EvaluateSingle(ref state, writer, this.left);
		}
	}
}
