/*
 * Holds the per-evaluation state of the calculation engine, along with the numeric helpers and
 * result writers that formula functions call. Most math helpers follow one pattern: compute with
 * System.Math or a gamma or combinatorics helper, record Num through set_Error when the result is
 * infinite or NaN, and flush zero and subnormal results to 0. set_Error keeps only the first error
 * until ClearError runs, so helpers can be chained and the earliest failure is the one reported.
 * RecalculateChain, ResolveDependency and ProcessDependency walk the block nodes under a cursor,
 * evaluating dependents or falling back to a full workbook calculation. TryEvaluateCell saves and
 * restores the position fields around one boolean evaluation.
 */
using System;
using SpreadsheetGear;

internal sealed partial class CalcEngine : CalcBase
{
	internal partial struct EvalState
	{
		internal Worksheet2 get_Formula()
		{
			return this.activeSheet;
		}

		internal void set_Formula(Worksheet2 sheet)
		{
			this.activeSheet = sheet;
		}

		internal FormulaNodes.ExternalLink get_Context()
		{
			return this.context;
		}

		internal void set_Context(FormulaNodes.ExternalLink link)
		{
			this.context = link;
		}

		internal NameScope get_Parent()
		{
			return this.parent;
		}

		internal void set_Parent(NameScope scope)
		{
			this.parent = scope;
		}

		/// <summary>
		/// Reads the errorOffset field, which IncrementIterations advances by one per call.
		/// </summary>
		internal int get_Iterations()
		{
			return this.errorOffset;
		}

		internal void IncrementIterations()
		{
			this.errorOffset++;
		}

		internal ValueError get_Error()
		{
			return this.error;
		}

		/// <summary>
		/// Sticky: a new error is stored only while none is recorded. Once Num is set, a later Div0
		/// is ignored until ClearError resets the field.
		/// </summary>
		internal void set_Error(ValueError value)
		{
			if (this.error == ValueError.None)
			{
				this.error = value;
			}
		}

		/// <summary>
		/// Backed by hasPendingFlag, which TryEvaluateCell clears during its evaluation and then
		/// restores.
		/// </summary>
		internal bool get_IsRecursive()
		{
			return this.hasPendingFlag;
		}

		/// <summary>
		/// Backed by ignoreCase, which only SetVolatile writes in this struct.
		/// </summary>
		internal bool get_IsVolatile()
		{
			return this.ignoreCase;
		}

		/// <summary>
		/// Builds the format once and caches it in lastFormula. The built-in format with index 4 is
		/// copied into struct98_0, a cursor is made over it, and the sections are parsed between
		/// PushLevel and PopLevel so the parse sees its own level. Later calls return the cached
		/// object without parsing again.
		/// </summary>
		internal NumberFormat2 GetResult()
		{
			if (this.lastFormula != null)
			{
				return this.lastFormula;
			}
			this.lastFormula = new NumberFormat2();
			CalculationSettings settings = this.GetWorkbookCalculator();
			int num = 4;
			settings.GetBuiltInFormat(ref this.struct98_0, num);
			FormulaCursor cursor = new FormulaCursor(this.GetWorkbookCalculator(), this.struct98_0);
			this.PushLevel();
			this.lastFormula.ParseSections(this.Book, ref cursor, ref this.CurrentNode2().struct98_0, false);
			this.PopLevel();
			return this.lastFormula;
		}

		internal bool IsWorkbookDirty()
		{
			return this.Book.IsCalculationPending();
		}

		/// <summary>
		/// Backed by errorSet, which set_IsIterating writes and TryEvaluateCell saves and restores.
		/// </summary>
		internal bool get_IsIterating()
		{
			return this.errorSet;
		}

		internal bool HasError()
		{
			return this.error != ValueError.None;
		}

		internal bool IsErrorFree()
		{
			return this.error == ValueError.None;
		}

		/// <summary>
		/// A NameScope parent, when set, supplies its own settings through Kind. Without one, the
		/// workbook calculator is used, the same object GetWorkbookCalculator returns.
		/// </summary>
		internal CalculationSettings GetActiveCalculator()
		{
			if (this.parent != null)
			{
				return this.parent.Kind;
			}
			return this.Book.method_79();
		}

		internal CalculationSettings GetWorkbookCalculator()
		{
			return this.Book.method_79();
		}

		internal double get_Tolerance()
		{
			return this.Tolerance;
		}

		internal void set_Tolerance(double value)
		{
			this.Tolerance = value;
		}

		/// <summary>
		/// The clock is initialized before every read. Under 1904 dates the serial is shifted down
		/// by 1462, so both date systems read from one timestamp.
		/// </summary>
		internal double get_DateSerial()
		{
			this.Compiler.InitializeClock();
			if (!this.Uses1904Dates())
			{
				return this.Compiler.timestamp;
			}
			return this.Compiler.timestamp - 1462;
		}

		/// <summary>
		/// Runs InitializeClock before the read, as the date and time getters do, and returns the
		/// compiler's currentYear.
		/// </summary>
		internal int GetEngineColumn()
		{
			this.Compiler.InitializeClock();
			return this.Compiler.currentYear;
		}

		internal bool IsCalcPaused()
		{
			return false;
		}

		internal int get_ColumnSeed()
		{
			return this.ColumnSeed;
		}

		internal void set_ColumnSeed(int value)
		{
			this.ColumnSeed = value;
		}

		internal int get_RowSeed()
		{
			return this.RowSeed;
		}

		internal void set_RowSeed(int value)
		{
			this.RowSeed = value;
		}

		/// <summary>
		/// Same shift as get_DateSerial, applied to the compiler's wholeTime.
		/// </summary>
		internal double get_TimeSerial()
		{
			this.Compiler.InitializeClock();
			if (!this.Uses1904Dates())
			{
				return this.Compiler.wholeTime;
			}
			return this.Compiler.wholeTime - 1462;
		}

		/// <summary>
		/// Lazily creates the scratch format and reuses it after that. Unlike GetResult, it does no
		/// parsing.
		/// </summary>
		internal NumberFormat2 GetBuffer()
		{
			if (this.buffer != null)
			{
				return this.buffer;
			}
			return this.buffer = new NumberFormat2();
		}

		internal FormulaNodes.ResultWriter[] get_Slots()
		{
			return this.Slots;
		}

		internal FormulaNodes.FormulaNode[] get_Writers()
		{
			return this.Writers;
		}

		internal int get_RowCount()
		{
			return this.argCount;
		}

		internal int get_SlotIndex()
		{
			return this.SlotIndex;
		}

		internal Workbook2 get_Scope()
		{
			return this.Scope;
		}

		/// <summary>
		/// Acos returns NaN for inputs outside -1..1, and NaN fails the MaxValue test, so it
		/// records Num. An input of 1 gives 0, which falls below the smallest normal double and is
		/// returned as plain 0.
		/// </summary>
		internal double ArcCosine(double value)
		{
			value = Math.Acos(value);
			if (value <= double.MaxValue)
			{
				if (value >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Inputs below 1 and results above 360 both record Num. An input of 1 gives Log(1 + 0) =
		/// 0, which is returned as 0.
		/// </summary>
		internal double InverseCosh(double value)
		{
			if (value >= 1)
			{
				value = Math.Log(value + Math.Sqrt(value * value - 1));
				if (value <= 360)
				{
					if (value >= 2.2250738585072014E-308)
					{
						return value;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// The magnitude is tested while the signed value is returned, so negative angles pass.
		/// Out-of-range input yields NaN and Num.
		/// </summary>
		internal double ArcSine(double value)
		{
			value = Math.Asin(value);
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Every real input is accepted, but results with magnitude above 360 record Num.
		/// </summary>
		internal double InverseSinh(double value)
		{
			value = Math.Log(value + Math.Sqrt(value * value + 1));
			double magnitude = Math.Abs(value);
			if (magnitude <= 360)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		internal double ArcTangent(double value)
		{
			value = Math.Atan(value);
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Atan2 takes y first, so the parameters are swapped on the call. For a zero angle, a
		/// nonzero x returns 0, for example (5, 0). When x is 0, as in (0, 0), Div0 is recorded
		/// first, and the Num that follows is ignored by set_Error.
		/// </summary>
		internal double ArcTangent2(double x, double y)
		{
			double num = Math.Atan2(y, x);
			double magnitude = Math.Abs(num);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return num;
				}
				if (x != 0)
				{
					return 0;
				}
				this.set_Error(ValueError.Div0);
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// An input of 1 divides by zero and gives infinity. An input above 1 gives a negative
		/// ratio and NaN. Both record Num.
		/// </summary>
		internal double InverseTanh(double value)
		{
			value = 0.5 * Math.Log((1 + value) / (1 - value));
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Applies the action to the engine's dirty and current cell lists first, then to the whole
		/// calculation tree.
		/// </summary>
		internal void AttachHandler(CalcEngine engine, IndexAction action)
		{
			engine.DirtyCells.ForEachNode(action);
			engine.CurrentCell.ForEachNode(action);
			this.AttachHandlerRecursive(engine, action);
		}

		/// <summary>
		/// Count bounds both arrays. When Children is non-null the method recurses into the first
		/// Count children. Otherwise it treats the owner as a leaf and visits its first Count block
		/// nodes. Either way, the owner's three chains are visited after its contents.
		/// </summary>
		internal void AttachHandlerRecursive(CalcBase owner, IndexAction action)
		{
			int num = owner.Count();
			CalcBase[] array = owner.Children();
			if (array != null)
			{
				for (int i = 0; i < num; i++)
				{
					CalcBase child = array[i];
					this.AttachHandlerRecursive(child, action);
				}
			}
			else
			{
				BlockNode[] array2 = owner.Nodes();
				for (int j = 0; j < num; j++)
				{
					array2[j].ForEachNode(action);
				}
			}
			owner.chain1.ForEachNode(action);
			owner.chain2.ForEachNode(action);
			owner.chain3.ForEachNode(action);
		}

		/// <summary>
		/// A multi-cell formula always triggers a full CalculateIfNeeded. Otherwise nothing happens
		/// unless method_70 holds for the cursor.
		/// </summary>
		internal void RecalculateChain(RunStore.RangeCursor cursor)
		{
			if (cursor.FormulaAtCursor().IsMultiCell())
			{
				this.Book.calcEngine.CalculateIfNeeded(true);
				return;
			}
			if (cursor.method_70())
			{
				this.ClearError();
				// In on-demand mode an unqueued node is first processed in place. If it is still
				// unqueued and the notify queue is empty, the method returns without walking
				// dependents.
				if (this.Book.CalculationOnDemand && !cursor.method_73().IsQueued())
				{
					this.MarkBlocked();
					cursor.method_42();
					this.LoadCursor(cursor);
					this.FormulaSource().ClearCollapsed();
					cursor.method_64();
					cursor.method_83(ref this);
					cursor.method_65();
					this.ResetChainState();
					cursor.method_15()[cursor.method_13()].method_21(cursor.method_55());
					if (!cursor.method_73().IsQueued() && this.Compiler.notifyQueue.Count == 0)
					{
						return;
					}
				}
				BlockNode current = cursor.method_73();
				// Walks successive nodes, evaluating each owner's dependents. It stops when the
				// cursor is exhausted and the next node is the same node, unqueued or not in need
				// of a refresh. If the cursor is not exhausted and the next node is the same one,
				// or is not of a higher Kind than the current node, it runs a full CalculateWith
				// and stops.
				while (true)
				{
					this.Compiler.EvaluateDependents(current.Owner(), ref this);
					BlockNode next = cursor.method_73();
					if (!cursor.method_70())
					{
						if (current == next || !next.IsQueued() || !next.NeedsRefresh())
						{
							break;
						}
					}
					if (current == next || current.Kind() >= next.Kind())
					{
						this.Book.CalculateWith(true);
						break;
					}
					current = next;
				}
				this.ResetChainState();
				// Notifications left queued by the walk are handled by a full CalculateIfNeeded.
				if (this.Compiler.notifyQueue.Count != 0)
				{
					this.Book.calcEngine.CalculateIfNeeded(true);
				}
			}
		}

		/// <summary>
		/// Stops as soon as the workbook reports a pending calculation, even if the cursor still
		/// has nodes.
		/// </summary>
		internal void DrainChain(RunStore.RangeCursor cursor)
		{
			while (!this.IsWorkbookDirty() && cursor.method_70())
			{
				this.Compiler.EvaluateDependents(cursor.method_73().Owner(), ref this);
			}
		}

		/// <summary>
		/// Returns the quotient rounded by the helper's Ceiling and multiplied back by divisor, not
		/// a remainder. When the guard fails or the product is infinite or NaN, Num is recorded
		/// only if both inputs are nonzero; with a zero input, 0 comes back with no error.
		/// </summary>
		internal double Modulus(double dividend, double divisor)
		{
			double num = MathHelper.RoundingHelper.Ceiling(dividend / divisor);
			if (num >= 1 || divisor > 0)
			{
				num *= divisor;
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			if (dividend != 0 && divisor != 0)
			{
				this.set_Error((divisor == 0) ? ValueError.Div0 : ValueError.Num);
			}
			return 0;
		}

		/// <summary>
		/// Passes half of the value and half of degrees to the regularized upper gamma. A negative
		/// value, degrees of 0 or less, or degrees above 10000000000 record Num.
		/// </summary>
		internal double Power(double value, long degrees)
		{
			if (value >= 0 && degrees > 0L && degrees <= 10000000000L)
			{
				double num = GammaFunctions.RegularizedUpperGamma(value * 0.5, degrees * 0.5);
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Same argument checks and halving as Power, but with the regularized lower gamma.
		/// </summary>
		internal double PowerAlt(double value, long degrees)
		{
			if (value >= 0 && degrees > 0L && degrees <= 10000000000L)
			{
				double num = GammaFunctions.RegularizedLowerGamma(value * 0.5, degrees * 0.5);
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Picks the branch from the inputs. Degrees up to 100, value up to 300 and log10(value) *
		/// degrees up to 100 use the direct formula. Otherwise the log-space form avoids overflow
		/// in the power and gamma terms. For example, value 50 with degrees 80 gives 1.7 * 80 =
		/// 136, so it takes the log path. A value of 0 makes log10 negative infinity, which
		/// satisfies the test, so it stays on the direct path.
		/// </summary>
		internal double ChiSquareDensity(double value, long degrees)
		{
			if (value >= 0 && degrees >= 1L && degrees <= 10000000000L)
			{
				double num = 0;
				if (degrees <= 100L && value <= 300 && Math.Log10(value) * degrees <= 100)
				{
					num = this.Exp(-value / 2) * this.SafePower(value, (double)degrees / 2 - 1) / (this.SafePower(2, (double)degrees / 2) * GammaFunctions.Gamma((double)degrees / 2));
				}
				else
				{
					num = Math.Exp(-value / 2 + Math.Log(value) * ((double)degrees / 2 - 1) - (Math.Log(2) * ((double)degrees / 2) + this.LogGamma((double)degrees / 2)));
				}
				if (num <= double.MaxValue)
				{
					if (num >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Inverts at 1 - probability, giving the right tail. Probability must lie in 0..1 and
		/// degrees in 1..10000000000.
		/// </summary>
		internal double ChiSquareInverseRight(double probability, long degrees)
		{
			if (probability >= 0 && probability <= 1 && degrees > 0L && degrees <= 10000000000L)
			{
				double num = GammaFunctions.InverseRegularizedGamma(1 - probability, degrees * 0.5) * 2;
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Same as ChiSquareInverseRight except that the probability is passed through unchanged.
		/// </summary>
		internal double ChiSquareInverseLeft(double probability, long degrees)
		{
			if (probability >= 0 && probability <= 1 && degrees > 0L && degrees <= 10000000000L)
			{
				double num = GammaFunctions.InverseRegularizedGamma(probability, degrees * 0.5) * 2;
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Only codes 1 through 255 are mapped, through the workbook calculator. Any other code
		/// records Value and returns the null character.
		/// </summary>
		internal char GetCharByCode(int code)
		{
			if (code >= 1 && code <= 255)
			{
				return this.Book.method_79().CharFromCode((byte)code);
			}
			this.set_Error(ValueError.Value);
			return '\0';
		}

		/// <summary>
		/// Validates the DateSerial field in place. A zero or subnormal serial is stored as 0, and
		/// an infinite or NaN serial records Num and is also stored as 0.
		/// </summary>
		internal void ValidateDateSerial()
		{
			double magnitude = Math.Abs(this.DateSerial);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return;
				}
				this.DateSerial = 0;
				return;
			}
			this.set_Error(ValueError.Num);
			this.DateSerial = 0;
		}

		internal double ValidateNumber(double value)
		{
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Same checks as ValidateNumber. The referenced variable is only read, and the checked
		/// result comes back as the return value.
		/// </summary>
		internal double ValidateNumberRef(ref double value)
		{
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Swaps the bounds so that ReferenceDepth &lt;= RowEnd and ArgumentCount &lt;= ColumnEnd.
		/// For example, 9 and 3 become 3 and 9.
		/// </summary>
		internal void OrderRange()
		{
			if (this.ReferenceDepth > this.RowEnd)
			{
				int num = this.ReferenceDepth;
				this.ReferenceDepth = this.RowEnd;
				this.RowEnd = num;
			}
			if (this.ArgumentCount > this.ColumnEnd)
			{
				int num2 = this.ArgumentCount;
				this.ArgumentCount = this.ColumnEnd;
				this.ColumnEnd = num2;
			}
		}

		internal void ClearError()
		{
			this.error = ValueError.None;
		}

		/// <summary>
		/// Also nulls activeSheet, so get_Formula returns null afterwards.
		/// </summary>
		internal void ResetChainState()
		{
			this.evalCursor.method_47();
			this.currentReference = null;
			this.activeSheet = null;
		}

		/// <summary>
		/// Drops the frame, writer and slot buffers and zeroes their counts. SlotIndex is set to -1
		/// rather than 0.
		/// </summary>
		internal void ResetState2()
		{
			this.callFrames = null;
			this.frameCount = 0;
			this.frameCapacity = 0;
			this.Writers = null;
			this.argCount = 0;
			this.argCapacity = 0;
			this.Slots = null;
			this.SlotIndex = -1;
			this.depthLimit = 0;
		}

		/// <summary>
		/// A code of 0 from CodeFromChar means the character cannot be mapped. It records Value and
		/// returns 0.
		/// </summary>
		internal int GetCharCode(char character)
		{
			byte b = this.Book.method_79().CodeFromChar(character);
			if (b == 0)
			{
				this.set_Error(ValueError.Value);
				return 0;
			}
			return b;
		}

		/// <summary>
		/// Unlike the other helpers, a zero or subnormal count is treated as an error: it records
		/// Num instead of returning 0.
		/// </summary>
		internal double ComputeSeries(int count, int chosen)
		{
			double num = DiscreteDistributions.Combinations(count, chosen);
			double magnitude = Math.Abs(num);
			if (magnitude <= double.MaxValue && magnitude >= 2.2250738585072014E-308)
			{
				return num;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Inputs whose magnitude reaches MaxFiniteTrigArg record Num before Cos is called.
		/// </summary>
		internal double CosineChecked(double value)
		{
			if (Math.Abs(value) < MaxFiniteTrigArg)
			{
				value = Math.Cos(value);
				if (Math.Abs(value) >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Cosh is never below 1 for finite input, so only overflow to infinity, or NaN input,
		/// records Num.
		/// </summary>
		internal double CoshChecked(double value)
		{
			value = Math.Cosh(value);
			if (value <= double.MaxValue)
			{
				if (value >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// A finite, normal sum is returned only when its exponent is no more than 49 below left's,
		/// or when either operand is 0. Otherwise a near-cancelling pair such as 1.0 and
		/// -0.9999999999999999 yields 0 instead of a rounding residue. An infinite or NaN sum
		/// records Num, while a zero or subnormal sum returns 0 with no error.
		/// </summary>
		internal double AddChecked(double left, double right)
		{
			double num = left + right;
			double magnitude = Math.Abs(num);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					int exponent = MathHelper.GetExponent(ref left);
					if (MathHelper.GetExponent(ref num) - exponent >= -49 || left == 0.0 || right == 0.0)
					{
						return num;
					}
				}
			}
			else
			{
				this.set_Error(ValueError.Num);
			}
			return 0;
		}

		/// <summary>
		/// Scales the input by a fixed factor. Results whose magnitude exceeds the bound record
		/// Num.
		/// </summary>
		internal double ToDegrees(double radians)
		{
			radians *= 57.29577951308232;
			if (Math.Abs(radians) <= 1.79769313486231E+308)
			{
				return radians;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Only a zero divisor is checked. The quotient is returned exactly as computed.
		/// </summary>
		internal double DivideChecked(double dividend, double divisor)
		{
			if (divisor != 0)
			{
				return dividend / divisor;
			}
			this.set_Error(ValueError.Div0);
			return 0;
		}

		/// <summary>
		/// Truncates toward zero, so 3.7 gives 3 and -3.7 gives -3. Values at or beyond the int
		/// range record Num and return 0.
		/// </summary>
		internal int ToIntChecked(double value)
		{
			int num = (int)value;
			if (num == value)
			{
				return num;
			}
			if (value <= -2.147483648E+09)
			{
				this.set_Error(ValueError.Num);
				return 0;
			}
			if (value >= 2.147483647E+09)
			{
				this.set_Error(ValueError.Num);
				return 0;
			}
			return num;
		}

		/// <summary>
		/// The value must be at least minimum, and its truncation at most maximum. With bounds
		/// 1..10, the value 10.9 gives 10, while 0.5 records Value and returns minimum (1).
		/// </summary>
		internal int ToIntInRange(double value, int minimum, int maximum)
		{
			if (value >= minimum)
			{
				int num = (int)value;
				if (num <= maximum)
				{
					return num;
				}
			}
			this.set_Error(ValueError.Value);
			return minimum;
		}

		/// <summary>
		/// Non-integers are nudged by 1e-7 away from zero before truncation. That absorbs float
		/// error just below an integer: 2.9999999999 becomes 3, while 2.5 still becomes 2.
		/// </summary>
		internal int RoundToInt(double value)
		{
			int num = (int)value;
			if (num == value)
			{
				return num;
			}
			if (value >= 0)
			{
				value += 1E-07;
				if (value >= 2.147483647E+09)
				{
					this.set_Error(ValueError.Num);
					return 0;
				}
			}
			else
			{
				value -= 1E-07;
				if (value <= -2.147483648E+09)
				{
					this.set_Error(ValueError.Num);
					return 0;
				}
			}
			return (int)value;
		}

		/// <summary>
		/// The 64-bit counterpart of ToIntChecked, with the same truncation and Num on overflow.
		/// </summary>
		internal long ToLongChecked(double value)
		{
			long num = (long)value;
			if (num == value)
			{
				return num;
			}
			if (value <= unchecked(-9223372036854775808L))
			{
				this.set_Error(ValueError.Num);
				return 0L;
			}
			if (value >= 9.2233720368547758E+18)
			{
				this.set_Error(ValueError.Num);
				return 0L;
			}
			return num;
		}

		/// <summary>
		/// The 64-bit counterpart of ToIntInRange. On failure it records Value and returns minimum.
		/// </summary>
		internal long ToLongInRange(double value, long minimum, long maximum)
		{
			if (value >= minimum)
			{
				long num = (long)value;
				if (num <= maximum)
				{
					return num;
				}
			}
			this.set_Error(ValueError.Value);
			return minimum;
		}

		internal void set_IsIterating(bool value)
		{
			this.errorSet = value;
		}

		/// <summary>
		/// Sets the flag that get_IsVolatile reports and stores value through the reference.
		/// </summary>
		internal void SetVolatile(object owner, ref int target, bool isVolatile, int value)
		{
			this.ignoreCase = isVolatile;
			target = value;
		}

		internal void WriteBool(bool value)
		{
			this.Iteration.Owner.PutBoolean(ref this, value);
		}

		internal void WriteNumber(double value)
		{
			this.Iteration.Owner.PutNumber(ref this, value);
		}

		internal void WriteValues(Worksheet2.ResultSlot[] values, int start, int count)
		{
			this.Iteration.Owner.PutValues(ref this, values, start, count);
		}

		/// <summary>
		/// Zeroes count entries starting at start, but only when HasErrorState is false. Otherwise
		/// it records Value and leaves the array untouched.
		/// </summary>
		internal void ClearArray(double[] values, int start, int count)
		{
			if (!this.HasErrorState)
			{
				for (int i = 0; i < count; i++)
				{
					values[start + i] = 0;
				}
				return;
			}
			this.set_Error(ValueError.Value);
		}

		internal void FillSlots(FormulaNodes.ArrayResult result, int row, int column, int count)
		{
			int i = result.GetIndex(row, column);
			for (int num = 0; num < count; num++)
			{
				result.GetCell(i + num).method_39();
			}
		}

		internal void WriteArray(double[] values, int count)
		{
			this.Iteration.Owner.PutNumbers(ref this, values, 0, count);
		}

		internal void WriteArrayRange(double[] values, int start, int count)
		{
			this.Iteration.Owner.PutNumbers(ref this, values, start, count);
		}

		/// <summary>
		/// The numeric conversion runs before the mode checks, so any error it records stays even
		/// when nothing is written. Outside array mode, the value is dropped and only an empty
		/// entry may be written.
		/// </summary>
		internal void WriteResult(ref CharBuffer text)
		{
			if (this.Iteration.CollectsLogicals())
			{
				this.WriteBool(this.TryGetBool(ref text));
				return;
			}
			double num = this.GetNumericValue(ref text);
			if (this.IsArrayMode)
			{
				this.WriteNumber(num);
				return;
			}
			if (this.Iteration.CountsAllValues())
			{
				this.WriteEmpty();
			}
		}

		/// <summary>
		/// A zero or subnormal value is written through Begin, as WriteEmpty does, not as the
		/// number 0. Infinite or NaN values record Num and write nothing.
		/// </summary>
		internal void WriteNumberResult(double value)
		{
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					this.Iteration.Owner.PutNumber(ref this, value);
					return;
				}
				this.Iteration.Owner.Begin(ref this);
				return;
			}
			this.set_Error(ValueError.Num);
		}

		internal void WriteEmpty()
		{
			this.Iteration.Owner.Begin(ref this);
		}

		internal void WriteEnd()
		{
			this.Iteration.Owner.BeginAll(ref this);
		}

		/// <summary>
		/// Saves nine position and flag fields and points conditionCursor at store. It reconciles
		/// the target node with FormulaSource, then evaluates the condition with fresh seeds and
		/// cleared flags before restoring everything. The error field is not saved, so an error
		/// raised during the evaluation remains set and also makes the result false.
		/// </summary>
		internal bool TryEvaluateCell(RunStore store, int rowOffset, FormulaNodes.ResultWriter writer)
		{
			int savedRowSeed = this.get_RowSeed();
			int savedColumnSeed = this.get_ColumnSeed();
			int num = this.ParseDepth;
			int num2 = this.ColumnCursor;
			int savedRowBase = this.RowBase();
			int savedCurrentRow = this.CurrentRow();
			bool savedRecursive = this.get_IsRecursive();
			bool savedIterating = this.get_IsIterating();
			bool savedFinal = this.IsFinal;
			this.conditionCursor.method_7(store, ref this.Cursor);
			int num3 = this.conditionCursor.method_13();
			BlockNode node = this.GetStyleTable()[num3].method_35();
			if (node != this.FormulaSource())
			{
				if (this.FormulaSource().Kind() <= node.Kind())
				{
					node = this.ResolveNodeChain(node);
					this.LinkNode(node);
					// The index is read again after the chain calls, so the style-table lookup
					// uses the cursor's current position.
					num3 = this.conditionCursor.method_13();
				}
				else if (this.FormulaSource().GroupKind() < node.GroupKind())
				{
					this.BuildDependencyChain(node.GroupKind());
					num3 = this.conditionCursor.method_13();
				}
			}
			int start;
			this.lastRowIndex = (start = this.conditionCursor.method_55());
			// Only the row seed is offset; the column seed takes the cursor's value unchanged.
			this.set_RowSeed(start + rowOffset);
			this.currentRow = (start = this.conditionCursor.method_58());
			this.set_ColumnSeed(start);
			this.ColumnCursor = (this.ParseDepth = 0);
			this.errorSet = (this.hasPendingFlag = false);
			this.IsFinal = true;
			bool result = this.GetStyleTable()[num3].method_37().ReadBool(ref this) && this.IsErrorFree();
			this.set_RowSeed(savedRowSeed);
			this.set_ColumnSeed(savedColumnSeed);
			this.ParseDepth = num;
			this.ColumnCursor = num2;
			this.IsFinal = savedFinal;
			this.lastRowIndex = savedRowBase;
			this.currentRow = savedCurrentRow;
			this.hasPendingFlag = savedRecursive;
			this.errorSet = savedIterating;
			return result;
		}

		/// <summary>
		/// Chooses how ProcessDependency handles one slot. When evalCursor reports method_45, the
		/// result depends only on whether calculation is enabled: Finished if it is, Idle if not.
		/// </summary>
		private PassKind ResolveDependency(WorkbookContext book, ref Worksheet2.ResultSlot slot)
		{
			if (this.evalCursor.method_45())
			{
				if (this.get_IsCalculationEnabled())
				{
					return PassKind.Finished;
				}
				return PassKind.Idle;
			}
			BlockNode node = book.GetStyleTables()[slot.GetNodeIndex()].method_35();
			// A node of a lower Kind than the formula source is normalized when its style table
			// and slot both confirm it.
			if (node.Kind() < this.FormulaSource().Kind() && book.GetStyleTables()[slot.GetNodeIndex()].method_65() && slot.method_47(book, this.conditionCursor.method_55()))
			{
				node.Normalize(false);
			}
			Worksheet2.ResultSlot.CellFlags flags = slot.GetFlags2();
			// The slot belongs to the block being evaluated, so it is either skipped (Tertiary on an
			// unexpanded node) or moved in place. Only with Primary is it redirected to the leaf
			// child.
			if (node == this.FormulaSource())
			{
				if ((flags & Worksheet2.ResultSlot.CellFlags.Tertiary) != 0 && !node.IsExpanded())
				{
					return PassKind.Idle;
				}
				if ((flags & Worksheet2.ResultSlot.CellFlags.Primary) == 0)
				{
					this.nextRunCursor.method_20(ref this.conditionCursor);
					if (this.evalCursor.method_39())
					{
						slot.SetVolatile();
					}
					node.MoveItemFast(ref this.evalCursor, ref this.conditionCursor);
					return this.ContinueDependency(node);
				}
				node = node.GetLeafChild();
				node.SetExpandedAndRefresh();
				this.RestoreStates();
				if (node == this.FormulaSource())
				{
					return PassKind.Idle;
				}
			}
			else if ((flags & Worksheet2.ResultSlot.CellFlags.Primary) != 0)
			{
				node = node.GetLeafChild();
				this.RestoreStates();
			}
			// A resolved chain that returns to the formula source continues directly when the
			// table's node has a lower Kind. Otherwise the node is linked and read from the table
			// again, and the checks below use the table's node.
			if (this.FormulaSource().Kind() <= node.Kind())
			{
				node = this.ResolveNodeChain(node);
				if (node == this.FormulaSource() && book.GetStyleTables()[slot.GetNodeIndex()].method_35().Kind() < node.Kind())
				{
					this.nextRunCursor.method_20(ref this.conditionCursor);
					return this.ContinueDependency(node);
				}
				this.LinkNode(node);
				node = book.GetStyleTables()[slot.GetNodeIndex()].method_35();
			}
			else if (this.FormulaSource().GroupKind() < book.GetStyleTables()[slot.GetNodeIndex()].method_35().GroupKind())
			{
				this.BuildDependencyChain(node.GroupKind());
			}
			if ((flags & Worksheet2.ResultSlot.CellFlags.Primary) != 0)
			{
				node.SetLocked();
				return PassKind.Idle;
			}
			if (!slot.method_47(book, this.conditionCursor.method_55()))
			{
				return PassKind.Idle;
			}
			return this.ContinueDependency(node);
		}

		/// <summary>
		/// A full frame buffer ends the formula and yields Idle. Nodes without flag_4 are scanned.
		/// Flagged nodes other than the formula source are locked, so they scan too, and an
		/// unlocked formula source is evaluated.
		/// </summary>
		private PassKind ContinueDependency(BlockNode node)
		{
			if (this.frameCount >= this.BufferCapacity)
			{
				this.FinishFormula();
				return PassKind.Idle;
			}
			if ((node.Flags() & NodeFlags.flag_4) == 0)
			{
				this.PrepareCursor();
				return PassKind.Scanning;
			}
			if (node != this.FormulaSource())
			{
				node.SetLocked();
			}
			this.PrepareCursor();
			if (node.IsLocked())
			{
				return PassKind.Scanning;
			}
			return PassKind.Evaluating;
		}

		/// <summary>
		/// Calculation counts as enabled unless the workbook is in manual mode or NeverRecalc is
		/// set.
		/// </summary>
		internal bool get_IsCalculationEnabled()
		{
			return this.Book.CalculationMode() != Calculation.Manual && !this.Book.NeverRecalc;
		}

		/// <summary>
		/// Scanning and Evaluating reset the state after their work. Finished suspends without a
		/// reset, and Idle does nothing.
		/// </summary>
		internal void ProcessDependency(ref Worksheet2.ResultSlot slot)
		{
			switch (this.ResolveDependency(this.Book, ref slot))
			{
			case PassKind.Scanning:
				this.GetStyleTable()[slot.GetNodeIndex()].method_37().ReadCoordinate(ref this, ref slot);
				this.ResetState();
				return;
			case PassKind.Evaluating:
				this.ExecuteCurrent();
				this.ResetState();
				return;
			case PassKind.Finished:
				this.SuspendCalc();
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// The node is evaluated inside its own frame, and the engine is marked blocked before that
		/// frame is popped.
		/// </summary>
		internal void SuspendCalc()
		{
			this.PushFrame();
			this.Compiler.EvaluateNode(this.conditionCursor, true);
			this.MarkBlocked();
			this.PopFrame();
		}

		/// <summary>
		/// MarkReady and MarkBlocked set opposite pairs: generation 1 with IsSuspended true, or
		/// generation 2 with it false.
		/// </summary>
		internal void MarkReady()
		{
			this.Compiler.Generation = 1;
			this.IsSuspended = true;
		}

		internal void MarkBlocked()
		{
			this.Compiler.Generation = 2;
			this.IsSuspended = false;
		}

		internal void ExecuteCurrent()
		{
			this.EvaluateInstruction(ref this.evalCursor.method_50()[this.evalCursor.method_53()]);
		}

		internal void EvaluateInstruction(ref Worksheet2.ResultSlot slot)
		{
			// The old number is captured only if the slot is Thin before the reread. Because the
			// kind is read again afterwards, the NoBorder case sees a nonzero old number only when
			// a Thin slot became NoBorder. With Tolerance 0.001, a change from 1.0 to 1.0005
			// leaves the block clean.
			double num = (slot.method_33() == Worksheet2.FilterKind.Thin) ? slot.NumberValue() : 0;
			slot.GetNode(this.Book).ReadCoordinate(ref this, ref slot);
			Worksheet2.FilterKind kind = slot.method_33();
			if (kind != Worksheet2.FilterKind.NoBorder)
			{
				// Each case compares the value from before the reread with the current one, within
				// Tolerance. For Thin that is the slot's old and new number; for NoBorder it is
				// the old number alone. Reaching Tolerance marks the block dirty.
				if (kind == Worksheet2.FilterKind.Thin && Math.Abs(slot.NumberValue() - num) >= this.get_Tolerance())
				{
					slot.GetBlock(this.Book).MarkDirty();
					return;
				}
			}
			else if (Math.Abs(num) >= this.get_Tolerance())
			{
				slot.GetBlock(this.Book).MarkDirty();
			}
		}

		/// <summary>
		/// Rounds away from zero to an even integer: 3 gives 4, 4 stays 4, -3 gives -4, and -0.4
		/// gives -2. A zero result is stored as a plain 0, so -0 comes back as 0.
		/// </summary>
		internal double RoundUpEven(double value)
		{
			if (value > 0)
			{
				value = Math.Ceiling(value * 0.5) * 2;
			}
			else
			{
				value = Math.Ceiling(value * -0.5);
				if (value != 0)
				{
					value *= -2;
				}
				else
				{
					value = 0;
				}
			}
			return value;
		}

		/// <summary>
		/// Underflow, as with Exp(-800), returns 0 with no error. Overflow to infinity, as with
		/// Exp(710), records Num.
		/// </summary>
		internal double Exp(double value)
		{
			value = Math.Exp(value);
			if (value <= double.MaxValue)
			{
				if (value >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Floors the input first, so 5.9 gives 5! and -0.5 floors to -1, which records Num. Only 0
		/// through 170 are accepted.
		/// </summary>
		internal double Factorial(double value)
		{
			int num = (int)Math.Floor(value);
			if (num >= 0 && num < 171)
			{
				return MathHelper.Factorial(num);
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Same result and checks as InverseTanh, with the ratio and the halving written in a
		/// different order.
		/// </summary>
		internal double InverseTanhAlt(double value)
		{
			value = Math.Log((value + 1) / (1 - value)) * 0.5;
			double magnitude = Math.Abs(value);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return value;
				}
				return 0;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// For a large input such as 400, Exp overflows and infinity over infinity gives NaN. The
		/// infinity check then returns 1. A NaN input records Num.
		/// </summary>
		internal double TanhChecked(double value)
		{
			value = Math.Exp(value * 2);
			double num = (value - 1) / (value + 1);
			double magnitude = Math.Abs(num);
			if (magnitude <= double.MaxValue)
			{
				if (magnitude >= 2.2250738585072014E-308)
				{
					return num;
				}
				return 0;
			}
			if (value == double.PositiveInfinity)
			{
				return 1;
			}
			if (value == double.NegativeInfinity)
			{
				return -1;
			}
			this.set_Error(ValueError.Num);
			return 0;
		}

		/// <summary>
		/// Like Modulus but with the helper's Floor and a guard of num &gt;= 0. On failure, any
		/// nonzero dividend records Div0 when the divisor is 0, or Num otherwise.
		/// </summary>
		internal double ModulusAlt(double dividend, double divisor)
		{
			double num = MathHelper.RoundingHelper.Floor(dividend / divisor);
			if (num >= 0 || divisor > 0)
			{
				num *= divisor;
				double magnitude = Math.Abs(num);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num;
					}
					return 0;
				}
			}
			if (dividend != 0)
			{
				this.set_Error((divisor == 0) ? ValueError.Div0 : ValueError.Num);
			}
			return 0;
		}

		/// <summary>
		/// Only positive inputs are accepted. The sign reported by the helper is discarded, so only
		/// the magnitude's log is returned.
		/// </summary>
		internal double LogGamma(double value)
		{
			if (value > 0)
			{
				int sign;
				double num2 = GammaFunctions.LogGammaWithSign(value, out sign);
				double magnitude = Math.Abs(num2);
				if (magnitude <= double.MaxValue)
				{
					if (magnitude >= 2.2250738585072014E-308)
					{
						return num2;
					}
					return 0;
				}
			}
			this.set_Error(ValueError.Num);
			return 0;
		}
	}
}
