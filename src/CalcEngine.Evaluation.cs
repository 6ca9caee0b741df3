/*
 * Turns parsed formula pieces into formula nodes, parses formula text into a node tree, keeps the
 * engine's recalculation flags and dirty lists, and writes nodes out as bytecode or formula text.
 * The node factories choose a specialised node class when TryNormalizeOperands finds a constant
 * operand, or when an exponent can be read as a constant, and fall back to a general node
 * otherwise. Parsing first brings the calculation up to date, then sets DisableSharing and the
 * current workbook on the shared state for the duration of the parse, and restores both whether
 * the parse returns or throws. The serialising methods seed row and column values on the shared
 * evaluation state before EvaluateCore resets its writers and fills them.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Security.Permissions;

using System.Windows.Forms;
using System.Security.Cryptography;

internal sealed partial class CalcEngine : CalcBase
{
	/// <summary>
	/// Maps a numeric function id to a node class. Several ids share one class and pass functionId
	/// on so that class can tell them apart. Any id without a case becomes an UnsupportedFunction
	/// node, so an unknown id never throws here. The workbook is read only for its Date1904 setting
	/// (ids 70 and 220), mode is used only by id 78, and Context2 is passed only for id 344.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateFunction(FormulaNodes.ArgumentTypes.FunctionKind kind, int functionId, FormulaNodes.FormulaNode[] args, CalcMode2 mode, Workbook2 workbook)
	{
		FormulaNodes.FormulaNode result;
		switch (functionId)
		{
			case 0:
			case 169:
				result = new FormulaNodes.ArrayCountFunction(kind, args, functionId);
				break;
			case 4:
				result = new FormulaNodes.NumberSumFunction(kind, args);
				break;
			case 5:
			case 361:
				result = new FormulaNodes.AverageFunction(kind, args, functionId);
				break;
			case 6:
			case 363:
				result = new FormulaNodes.MinFunction(kind, args, functionId);
				break;
			case 7:
			case 362:
				result = new FormulaNodes.MaxFunction(kind, args, functionId);
				break;
			case 8:
				result = new FormulaNodes.RowFunction2(kind, args);
				break;
			case 9:
				result = new FormulaNodes.RowFunction(kind, args);
				break;
			case 11:
				result = new FormulaNodes.NetPresentValueFunction(kind, args);
				break;
			case 12:
			case 46:
			case 193:
			case 194:
			case 318:
				// Shares DeviationFunction2 with ids 364 to 367, which pass true instead of false
				// as the last argument.
				result = new FormulaNodes.DeviationFunction2(kind, args, functionId, false);
				break;
			case 13:
			case 14:
			case 204:
				result = new FormulaNodes.CurrencyTextFunction(kind, args, functionId);
				break;
			case 28:
				result = new FormulaNodes.LookupFunction(kind, args);
				break;
			case 29:
				result = new FormulaNodes.SeriesFunction(kind, args);
				break;
			case 36:
				result = new FormulaNodes.LogicalAndNode(kind, args);
				break;
			case 37:
				result = new FormulaNodes.LogicalOrNode(kind, args);
				break;
			case 40:
			case 41:
			case 42:
			case 43:
			case 44:
			case 45:
			case 47:
			case 189:
			case 195:
			case 196:
			case 199:
			case 235:
				// Reads args[0], args[1] and args[2] directly, so these ids need an array of at
				// least three entries, or an IndexOutOfRangeException is thrown.
				result = new FormulaNodes.StatisticalAggregate(kind, args[0], args[1], args[2], functionId);
				break;
			case 49:
			case 50:
			case 51:
			case 52:
				result = new FormulaNodes.RegressionFunction(kind, args, functionId);
				break;
			case 56:
				result = new FormulaNodes.PresentValueFunction(kind, args);
				break;
			case 57:
				result = new FormulaNodes.PeriodFunction(kind, args);
				break;
			case 58:
				result = new FormulaNodes.PeriodCountFunction(kind, args);
				break;
			case 59:
				result = new FormulaNodes.CashFlowEvaluator(kind, args);
				break;
			case 60:
				result = new FormulaNodes.RateSolver(kind, args);
				break;
			case 61:
				result = new FormulaNodes.ModifiedIrrFunction(kind, args);
				break;
			case 62:
				result = new FormulaNodes.IrrFunction(kind, args);
				break;
			case 64:
				result = new FormulaNodes.MatchFunction(kind, args);
				break;
			case 70:
				result = new FormulaNodes.WeekdayFunction(kind, args, workbook.Date1904);
				break;
			case 78:
				result = new FormulaNodes.OffsetFunction(kind, args, mode);
				break;
			case 82:
			case 124:
			case 205:
			case 206:
				result = new FormulaNodes.TextSearchFunction(kind, args, functionId);
				break;
			case 100:
				result = new FormulaNodes.ChooseFunction(kind, args);
				break;
			case 101:
			case 102:
				result = new FormulaNodes.TableLookupFunction(kind, args, functionId);
				break;
			case 109:
				result = new FormulaNodes.OneOrTwoArgFunction(kind, args);
				break;
			case 115:
			case 116:
			case 208:
			case 209:
				result = new FormulaNodes.RangeAssignFunction(kind, args, functionId);
				break;
			case 120:
				result = new FormulaNodes.TripleRangeFunction(kind, args);
				break;
			case 125:
				result = new FormulaNodes.CellFunction(kind, args);
				break;
			case 144:
				result = new FormulaNodes.DoubleDecliningFunction(kind, args);
				break;
			case 148:
				result = new FormulaNodes.ReferenceFunction(kind, args);
				break;
			case 167:
			case 168:
				result = new FormulaNodes.InterestFunction(kind, args, functionId);
				break;
			case 183:
				result = new FormulaNodes.NumberProductFunction(kind, args);
				break;
			case 197:
				result = new FormulaNodes.BinaryArgumentNode(kind, args);
				break;
			case 216:
				result = new FormulaNodes.NumberRankFunction(kind, args);
				break;
			case 219:
				result = new FormulaNodes.AddressNode(kind, args);
				break;
			case 220:
				result = new FormulaNodes.DayCountHelper(kind, args, workbook.Date1904);
				break;
			case 222:
				result = new FormulaNodes.CriticalBinomialFunction(kind, args);
				break;
			case 227:
				result = new FormulaNodes.MedianFunction(kind, args);
				break;
			case 228:
				result = new FormulaNodes.SumProductFunction(kind, args);
				break;
			case 247:
				result = new FormulaNodes.DecliningBalanceFunction(kind, args);
				break;
			case 252:
				result = new FormulaNodes.FrequencyFunction(kind, args);
				break;
			case 269:
				result = new FormulaNodes.AverageDeviationFunction(kind, args);
				break;
			case 270:
			case 272:
				result = new FormulaNodes.InterpolatedFunction(kind, args, functionId);
				break;
			case 310:
				result = new FormulaNodes.FTestFunction(kind, args);
				break;
			case 316:
				result = new FormulaNodes.TTestFunction(kind, args);
				break;
			case 317:
				result = new FormulaNodes.ProbabilityFunction(kind, args);
				break;
			case 319:
				result = new FormulaNodes.GeometricMeanFunction(kind, args);
				break;
			case 320:
				result = new FormulaNodes.HarmonicMeanFunction(kind, args);
				break;
			case 321:
				result = new FormulaNodes.SumOfSquaresFunction(kind, args);
				break;
			case 322:
			case 323:
				result = new FormulaNodes.MomentFunction(kind, args, functionId);
				break;
			case 324:
				result = new FormulaNodes.TStatisticFunction(kind, args);
				break;
			case 325:
			case 326:
			case 327:
			case 328:
			case 331:
				result = new FormulaNodes.RankedStatisticFunction(kind, args, functionId);
				break;
			case 329:
				result = new FormulaNodes.NumberPercentRankFunction(kind, args);
				break;
			case 330:
				result = new FormulaNodes.NumberModeFunction(kind, args);
				break;
			case 336:
				result = new FormulaNodes.RangeSumFunction(kind, args);
				break;
			case 344:
				result = new FormulaNodes.AggregateFunction(this.Context2, kind, args);
				break;
			case 345:
			case 346:
				result = new FormulaNodes.ConditionalFunction(kind, args, functionId);
				break;
			case 347:
				result = new FormulaNodes.ArrayAggregateFunction(kind, args);
				break;
			case 354:
				result = new FormulaNodes.RomanFunction(kind, args);
				break;
			case 359:
				result = new FormulaNodes.HyperlinkFunction(kind, args);
				break;
			case 364:
			case 365:
			case 366:
			case 367:
				result = new FormulaNodes.DeviationFunction2(kind, args, functionId, true);
				break;
			default:
				result = new FormulaNodes.UnsupportedFunction(kind, args, functionId);
				break;
		}
		return result;
	}

	/// <summary>
	/// TryNormalizeOperands may rewrite left and right through ref, and reports which side holds
	/// the constant and a number. A nonzero number picks a constant variant that stores it. Zero
	/// picks a sign variant that takes no number. For example, with the constant on the right and
	/// num 5, the result is RightConstantComparison&lt;T&gt; with 5. If normalisation fails, the
	/// plain ComparisonNode&lt;T&gt; is used.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateGenericComparison<T>(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, int index) where T : FormulaNodes.IComparisonPredicate
	{
		bool constantOnRight;
		bool otherFlag;
		double num = 0.0;
		FormulaNodes.FormulaNode result;
		if (this.TryNormalizeOperands(ref left, ref right, index, out constantOnRight, out otherFlag, ref num))
		{
			if (constantOnRight)
			{
				if (num != 0.0)
				{
					result = new FormulaNodes.RightConstantComparison<T>(kind, left, right, num);
				}
				else
				{
					result = new FormulaNodes.RightSignComparison<T>(kind, left, right);
				}
			}
			else if (num != 0.0)
			{
				result = new FormulaNodes.LeftConstantComparison<T>(kind, left, right, num);
			}
			else
			{
				result = new FormulaNodes.LeftSignComparison<T>(kind, left, right);
			}
		}
		else
		{
			result = new FormulaNodes.ComparisonNode<T>(kind, left, right);
		}
		return result;
	}

	internal FormulaNodes.FormulaNode CreateDoubleComparison(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, int index)
	{
		bool constantOnRight;
		bool otherFlag;
		double num = 0.0;
		FormulaNodes.FormulaNode result;
		// Uses the same normalisation as the comparisons, but any num, including zero, is passed
		// to the scaled node. Only the side of the constant decides between the left and right
		// variants.
		if (this.TryNormalizeOperands(ref left, ref right, index, out constantOnRight, out otherFlag, ref num))
		{
			if (!constantOnRight)
			{
				result = new FormulaNodes.ScaledLeftNode(left, right, num);
			}
			else
			{
				result = new FormulaNodes.ScaledRightNode(left, right, num);
			}
		}
		else
		{
			result = new FormulaNodes.MultiplyNode(left, right);
		}
		return result;
	}

	/// <summary>
	/// The fast paths apply only when the exponent is out of line and the base is not. The exponent
	/// is then read once here: 2 gives SquareNode, 3 gives CubeNode and 0.5 gives SqrtRangeNode.
	/// Any other error-free value, such as 4 or 1, gives PowerByConstantNode with that number.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateExponent(FormulaNodes.FormulaNode baseNode, FormulaNodes.FormulaNode exponent, int index)
	{
		FormulaNodes.FormulaNode result;
		if (exponent.IsOutOfLine() && !baseNode.IsOutOfLine())
		{
			// The error is cleared first, so IsErrorFree reflects only this read. A read that sets
			// an error skips all fast paths and falls through to the general node.
			this.Context.StateRef.ClearError();
			double num = exponent.ReadDouble(ref this.Context.StateRef);
			if (this.Context.StateRef.IsErrorFree())
			{
				if (num >= 2.0)
				{
					if (num == 2.0)
					{
						result = new FormulaNodes.SquareNode(baseNode, exponent);
						return result;
					}
					if (num == 3.0)
					{
						result = new FormulaNodes.CubeNode(baseNode, exponent);
						return result;
					}
				}
				else if (num == 0.5)
				{
					result = new FormulaNodes.SqrtRangeNode(baseNode, exponent);
					return result;
				}
				result = new FormulaNodes.PowerByConstantNode(baseNode, exponent, num);
				return result;
			}
		}
		// The general path builds its node from this.Arguments at index and index + 1, not from
		// the parameters. ResolveArrayRange over those two slots has to run first.
		this.ResolveArrayRange(index, 2);
		result = new FormulaNodes.OperatorNodeBase(this.Arguments[index], this.Arguments[index + 1]);
		return result;
	}

	/// <summary>
	/// A reference with no sheet is local to the current sheet. When a sheet is given, fully
	/// absolute row and column select the fixed variants, and any relative part keeps the flags.
	/// Kind ReferenceValue always selects the variant that does not take a kind.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateReference(FormulaNodes.ArgumentTypes.FunctionKind kind, Worksheet2 sheet, int row, bool rowAbsolute, int column, bool columnAbsolute, bool external)
	{
		FormulaNodes.FormulaNode result;
		// When sheet is null, the external flag is not passed on to either node.
		if (sheet == null)
		{
			if (kind != FormulaNodes.ArgumentTypes.FunctionKind.ReferenceValue)
			{
				result = new FormulaNodes.CellReference2(kind, row, rowAbsolute, column, columnAbsolute);
			}
			else
			{
				result = new FormulaNodes.DirectCellReference(row, rowAbsolute, column, columnAbsolute);
			}
		}
		else if (rowAbsolute & columnAbsolute)
		{
			if (kind != FormulaNodes.ArgumentTypes.FunctionKind.ReferenceValue)
			{
				result = new FormulaNodes.SheetOffsetReference(kind, sheet, row, column, external);
			}
			else
			{
				result = new FormulaNodes.FixedSheetReference(sheet, row, column, external);
			}
		}
		else if (kind != FormulaNodes.ArgumentTypes.FunctionKind.ReferenceValue)
		{
			result = new FormulaNodes.SheetCellReference(kind, sheet, row, rowAbsolute, column, columnAbsolute, external);
		}
		else
		{
			result = new FormulaNodes.LinkedSheetReference(sheet, row, rowAbsolute, column, columnAbsolute, external);
		}
		return result;
	}

	/// <summary>
	/// Only Reference3DValue selects AreaReferenceNode2, which takes no kind. Every other kind goes
	/// to NamedReference along with that kind.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateCellRef(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock block, int row, bool rowAbsolute, int column, bool columnAbsolute, bool external)
	{
		FormulaNodes.FormulaNode result;
		if (kind != FormulaNodes.ArgumentTypes.FunctionKind.Reference3DValue)
		{
			result = new FormulaNodes.NamedReference(kind, block, row, rowAbsolute, column, columnAbsolute, external);
		}
		else
		{
			result = new FormulaNodes.AreaReferenceNode2(block, row, rowAbsolute, column, columnAbsolute, external);
		}
		return result;
	}

	/// <summary>
	/// Empty text returns the engine's shared BlankValue instead of a new node. Otherwise a numeric
	/// constant is parsed from the text, using the Date1904 variant when the workbook uses the 1904
	/// date system.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateStructRef(ref CharBuffer text, Workbook2 workbook)
	{
		FormulaNodes.FormulaNode result;
		if (text.Length() != 0)
		{
			if (!workbook.Date1904)
			{
				result = new FormulaNodes.NumericConstantNode(text);
			}
			else
			{
				result = new FormulaNodes.NumericConstantNode.Date1904NumericNode(text);
			}
		}
		else
		{
			result = this.BlankValue;
		}
		return result;
	}

	/// <summary>
	/// Mirrors CreateStructRef, but reads from a cursor. A cursor already at its end yields
	/// BlankValue.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateStructRefFromRange(ref FormulaCursor cursor, Workbook2 workbook)
	{
		FormulaNodes.FormulaNode result;
		if (!cursor.IsEnd())
		{
			if (!workbook.Date1904)
			{
				result = new FormulaNodes.NumericConstantNode(ref cursor);
			}
			else
			{
				result = new FormulaNodes.NumericConstantNode.Date1904NumericNode(ref cursor);
			}
		}
		else
		{
			result = this.BlankValue;
		}
		return result;
	}

	/// <summary>
	/// Despite the name, every branch builds a subtraction node. With a normalised constant, the
	/// side it sits on picks ConstantMinusNode or MinusConstantNode, and num is passed along.
	/// </summary>
	internal FormulaNodes.FormulaNode CreateProduct(FormulaNodes.FormulaNode left, FormulaNodes.FormulaNode right, int index)
	{
		bool constantOnRight;
		bool otherFlag;
		double num = 0.0;
		FormulaNodes.FormulaNode result;
		if (this.TryNormalizeOperands(ref left, ref right, index, out constantOnRight, out otherFlag, ref num))
		{
			if (constantOnRight)
			{
				result = new FormulaNodes.ConstantMinusNode(left, right, num);
			}
			else
			{
				result = new FormulaNodes.MinusConstantNode(left, right, num);
			}
		}
		else
		{
			result = new FormulaNodes.SubtractNode(left, right);
		}
		return result;
	}

	/// <summary>
	/// The shallow recalculation runs before the state is reset, so it still sees the current
	/// state.
	/// </summary>
	internal void ResetCalculation()
	{
		this.RecalculateShallow(false, false);
		this.Context.StateRef.ResetState2();
	}

	/// <summary>
	/// The text is loaded into the buffer held on Context2, and the cursor reads from that buffer.
	/// Accept('=') is called on the cursor before the shared parse path runs.
	/// </summary>
	internal FormulaNodes.FormulaNode EvaluateFormulaText(CalculationSettings settings, string text, Worksheet2 sheet, int row, int column, CalcMode2 mode, SpreadsheetGear.ReferenceStyle style, Worksheet2 targetSheet, CalcEngine.CellLocation.ParseMode parseMode, bool parseFlag1, bool parseFlag2, bool wrapFlag, bool parseFlag3)
	{
		this.Context2.formulaBuffer.SetText(text);
		FormulaCursor cursor = new FormulaCursor(settings, this.Context2.formulaBuffer);
		cursor.Accept('=');
		return this.EvaluateInternal(ref cursor, sheet, row, column, mode, style, targetSheet, parseMode, parseFlag1, parseFlag2, wrapFlag, parseFlag3);
	}

	/// <summary>
	/// Brings the calculation up to date before parsing: RecalculateDirty when MarkDeepCalc has set
	/// hasPendingChanges, otherwise RecalculateChildren. sheet.parentWorkbook is read before the
	/// try block, so a null sheet throws with no state changed.
	/// </summary>
	internal FormulaNodes.FormulaNode EvaluateInternal(ref FormulaCursor cursor, Worksheet2 sheet, int row, int column, CalcMode2 mode, SpreadsheetGear.ReferenceStyle style, Worksheet2 targetSheet, CalcEngine.CellLocation.ParseMode parseMode, bool parseFlag1, bool parseFlag2, bool wrapFlag, bool parseFlag3)
	{
		if (this.hasPendingChanges)
		{
			this.RecalculateDirty();
		}
		else
		{
			this.RecalculateChildren();
		}
		this.DisableSharing = true;
		this.Context.StateRef.SetCurrentWorkbook(sheet.parentWorkbook);
		FormulaNodes.FormulaNode result;
		try
		{
			FormulaNodes.FormulaNode node = this.cellLocation.Parse(this, ref cursor, sheet, row, column, mode, style, targetSheet, parseMode, parseFlag1, parseFlag2, parseFlag3);

			// The workbook and DisableSharing are restored before RebindTarget and WrapResult run.
			// Those steps therefore run with sharing allowed again.
			this.Context.StateRef.SetCurrentWorkbook(null);
			this.DisableSharing = false;
			if (node != null)
			{
				result = this.WrapResult(node.RebindTarget(this), mode, wrapFlag);
			}
			else
			{
				// A parse that returns null still releases the call stack, the same as the
				// exception path below.
				this.ReleaseCallStack();
				result = null;
			}
		}
		catch (Exception)
		{
			// Undoes every setting made before the parse, then rethrows the original exception
			// unchanged.
			this.Context.StateRef.SetCurrentWorkbook(null);
			this.DisableSharing = false;
			this.ReleaseCallStack();
			throw;
		}
		return result;
	}

	/// <summary>
	/// Reads and clears DisableSharing in one step. A caller can keep the value and later restore
	/// it with SetEvaluatingFlag.
	/// </summary>
	internal bool TakeEvaluatingFlag()
	{
		bool result = this.DisableSharing;
		this.DisableSharing = false;
		return result;
	}

	internal void SetEvaluatingFlag(bool value)
	{
		this.DisableSharing = value;
	}

	internal void ReleaseCallStack()
	{
		this.parseReferences.method_2();
	}

	/// <summary>
	/// The cached lastFunction is only cleared, not removed from the dictionary. When GetWorkbookCount is
	/// nonzero, a forced recompute is scheduled so formulas using the function are re-evaluated.
	/// </summary>
	internal void RemoveFunction(SpreadsheetGear.CustomFunctions.Function function)
	{
		// The dictionary is keyed by function.Name, so the name is used for removal. When the
		// function is the cached lastFunction, only the cache is cleared.
		if (function != this.lastFunction)
		{
			this.customFunctions.Remove(function.Name);
		}
		else
		{
			this.lastFunction = null;
		}
		// With no workbooks open, no recompute is scheduled.
		if (this.Context2.GetWorkbookCount() != 0)
		{
			this.MarkVolatile();
			this.MarkTreeDirty();
		}
	}

	internal void RemoveFormulaCell(FormulaNodes.FormulaNode node)
	{
		this.FormulaCells.Remove(node);
	}

	internal void RemoveNameCell(FormulaNodes.Formula formula)
	{
		this.NameCells.Remove(formula);
	}

	/// <summary>
	/// Drops the given workbook's entries from all five lists, so no list still refers to a closed
	/// workbook.
	/// </summary>
	internal void ClearDirtyLists(Workbook2 workbook)
	{
		this.DirtyCells.RemoveOwnedBy(workbook);
		this.CurrentCell.RemoveOwnedBy(workbook);
		this.chain1.RemoveOwnedBy(workbook);
		this.chain2.RemoveOwnedBy(workbook);
		this.chain3.RemoveOwnedBy(workbook);
	}

	/// <summary>
	/// Only CachedNode instances have their stamp cleared. Other node types are ignored.
	/// </summary>
	internal void ReleaseCell(FormulaNodes.FormulaNode node)
	{
		FormulaNodes.CachedNode cached;
		if ((cached = (node as FormulaNodes.CachedNode)) != null)
		{
			cached.ClearStamp();
		}
	}

	internal void ReleaseAllCells()
	{
		// The visiting order does not matter, because each cell is handled on its own.
		this.FormulaCells.ForEachUnordered(new Action<FormulaNodes.FormulaNode>(this.ReleaseCell));
	}

	/// <summary>
	/// Runs only while IsVolatile is false and sets it to true at the end, so a second call does
	/// nothing until the flag is cleared elsewhere. Each list is walked through indices into the
	/// style table array, with index 0 ending the list. For example, head 5, then array[5] links to
	/// 9, then array[9] links to 0, so entries 5 and 9 are visited.
	/// </summary>
	internal void RecalculateDirty2()
	{
		if (!this.IsVolatile)
		{
			RunStore.RunBounds[] array = this.Context2.GetStyleTables();
			for (int i = this.DirtyCells.HeadIndex(); i != 0; i = array[i].method_26())
			{
				array[i].method_22();
			}
			// CurrentCell is normalised before its walk, so the links followed below are in their
			// final form.
			this.CurrentCell.Normalize(false);
			for (int i = this.CurrentCell.HeadIndex(); i != 0; i = array[i].method_26())
			{
				array[i].method_22();
			}
			this.CurrentCell.SetNeedsRefresh();
			this.IsVolatile = true;
		}
	}

	internal void MergeDirtyList()
	{
		// Moves the DirtyCells chain into CurrentCell.
		this.CurrentCell.AdoptChain(this.DirtyCells);
	}

	internal override void OnReset()
	{
		// Runs the base reset first, then marks chain3 for refresh and advances the calculation
		// id. The new id makes earlier stamps no longer current.
		base.OnReset();
		this.chain3.SetNeedsRefresh();
		this.IncrementCalcId();
	}

	internal void MarkNeedsRecalc()
	{
		// These three setters only raise flags. hasPendingChanges is read by EvaluateInternal to
		// choose a full dirty recalculation, and RemoveFunction calls MarkVolatile.
		this.needsChildRecalc = true;
	}

	internal void MarkVolatile()
	{
		this.mustRecompute = true;
	}

	internal void MarkDeepCalc()
	{
		this.hasPendingChanges = true;
	}

	/// <summary>
	/// Positions the state at the cursor and sets the reference style before the node writes its
	/// text. Chain state is reset afterwards so the next caller starts clean.
	/// </summary>
	internal void EvaluateReferenceStyle(ref CalcEngine.EvalState state, RunStore.RangeCursor cursor, FormulaNodes.FormulaNode node, SpreadsheetGear.ReferenceStyle style, ref CharBuffer output)
	{
		state.LoadCursor(cursor);
		state.ReferenceMode = style;
		node.WriteFormulaText(ref state, null, ref output);
		state.ResetChainState();
	}

	/// <summary>
	/// Seeds the row values from row and the current-row and column values from column. Formula is
	/// cleared again after writing.
	/// </summary>
	internal void EvaluateRangeAt(ref CalcEngine.EvalState state, Worksheet2 sheet, int row, int column, FormulaNodes.FormulaNode node, SpreadsheetGear.ReferenceStyle style, ref CharBuffer output)
	{
		state.set_Formula(sheet);
		int value;
		state.SetRowBase(value = row);
		state.set_RowSeed(value);
		int value2;
		state.SetCurrentRow(value2 = column);
		state.set_ColumnSeed(value2);
		state.ReferenceMode = style;
		node.WriteFormulaText(ref state, null, ref output);
		state.set_Formula(null);
	}

	/// <summary>
	/// Works like EvaluateReferenceStyle but produces bytecode for the formula at the cursor, using
	/// the full sheet limits. The shared state's chain state is reset afterwards.
	/// </summary>
	internal void EvaluateAt(RunStore.RangeCursor cursor, bool deferred, out FormulaNodes.ArgumentTypes.FormulaSerializer primary, out FormulaNodes.ArgumentTypes.FormulaSerializer secondary)
	{
		this.Context.StateRef.LoadCursor(cursor);
		this.EvaluateCore(cursor.FormulaAtCursor(), false, deferred, false, out primary, out secondary);
		this.Context.StateRef.ResetChainState();
	}

	/// <summary>
	/// Only the seeds are set here, and chain state is not reset afterwards. The full sheet limits
	/// are used.
	/// </summary>
	internal void EvaluateWithOffsets(int row, int column, FormulaNodes.FormulaNode node, bool flag, bool deferred, out FormulaNodes.ArgumentTypes.FormulaSerializer primary, out FormulaNodes.ArgumentTypes.FormulaSerializer secondary)
	{
		this.Context.StateRef.set_RowSeed(row);
		this.Context.StateRef.set_ColumnSeed(column);
		this.EvaluateCore(node, flag, deferred, false, out primary, out secondary);
	}

	/// <summary>
	/// Zero seeds together with legacy limits mean the node is written with fixed smaller bounds
	/// instead of SpreadsheetLimits.
	/// </summary>
	internal void EvaluateRelative(FormulaNodes.FormulaNode node, bool flag, bool deferred, out FormulaNodes.ArgumentTypes.FormulaSerializer primary, out FormulaNodes.ArgumentTypes.FormulaSerializer secondary)
	{
		this.Context.StateRef.set_ColumnSeed(0);
		this.Context.StateRef.set_RowSeed(0);
		this.EvaluateCore(node, flag, deferred, true, out primary, out secondary);
	}

	/// <summary>
	/// Both outputs are objects taken from the shared state, so callers receive whatever
	/// TokenWriter and SavedSerializer hold after this run. Each run resets them before writing.
	/// </summary>
	private void EvaluateCore(FormulaNodes.FormulaNode node, bool flag, bool deferred, bool useLegacyLimits, out FormulaNodes.ArgumentTypes.FormulaSerializer primary, out FormulaNodes.ArgumentTypes.FormulaSerializer secondary)
	{
		this.Context.StateRef.HasDeferred = deferred;
		this.Context.StateRef.TokenWriter.method_2(flag);
		// Normal calls use the SpreadsheetLimits maxima. Legacy calls fix the last row index at
		// 65535 and the last column index at 255.
		if (!useLegacyLimits)
		{
			this.Context.StateRef.TokenWriter.int_1 = SpreadsheetLimits.MaxRowIndex;
			this.Context.StateRef.TokenWriter.lastAddressableColumn = SpreadsheetLimits.MaxColumnIndex;
		}
		else
		{
			this.Context.StateRef.TokenWriter.int_1 = 65535;
			this.Context.StateRef.TokenWriter.lastAddressableColumn = 255;
		}
		// The saved serializer and the struct98_0 buffer are emptied so output from an earlier
		// call cannot mix with this one.
		this.Context.StateRef.SavedSerializer.method_2(false);
		this.Context.StateRef.struct98_0.SetLength(0);
		// An unevaluated node gets a preset kind and two counters in the primary serializer before
		// WriteBytecode runs.
		if (node.IsUnevaluated())
		{
			this.Context.StateRef.TokenWriter.WriteKind(FormulaNodes.ArgumentTypes.FunctionKind.Attribute);
			this.Context.StateRef.TokenWriter.WriteByte(1);
			this.Context.StateRef.TokenWriter.WriteZeros(2);
		}
		node.WriteBytecode(ref this.Context.StateRef);
		primary = this.Context.StateRef.TokenWriter;
		secondary = this.Context.StateRef.SavedSerializer;
	}
}
