/*
 * Holds the metadata for built-in formula functions and two chained hash tables that find a
 * function by name from a FormulaCursor. It also holds static helpers: numeric bands of operator
 * kinds, masks over FunctionFlags, checks on whether text may be used as a name, and
 * normal-distribution math. ArgumentCheckedFunctionBase evaluates an argument node into a
 * ResultWriter and reads it back as a number, a count or a boolean. Each of its single-argument
 * evaluators pushes an evaluation level before reading and pops it afterwards. FunctionBase and
 * FunctionDefinition records are linked into bucket chains through their own next fields, so one
 * record can belong to only one chain of each kind.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// Describes one function for parsing: its id, the allowed argument count, the kind of its
	/// result and the kinds of its arguments. It also carries the name text that the lookup tables
	/// hash and match against.
	/// </summary>
	internal class FunctionBase
	{
		internal readonly short functionId;

		internal readonly byte minArgs;

		internal readonly byte maxArgs;

		internal readonly global::ArgumentKind returnKind;

		internal readonly global::ArgumentKind defaultArgKind;

		internal readonly global::ArgumentKind[] argumentKinds;

		/// <summary>
		/// Next record in the same FunctionBaseTable bucket chain. Add sets it, so a record added
		/// to two tables would have its chain rewired by the second Add.
		/// </summary>
		internal FormulaNodes.FunctionBase nextBase;

		/// <summary>
		/// Not readonly because FunctionDefinition replaces it in its own constructor, and because
		/// Find passes it by ref to TryMatchText.
		/// </summary>
		internal CharBuffer name;

		/// <summary>
		/// The casts are unchecked, so values outside the target range wrap rather than throw. For
		/// example, a maxArgs of 300 is stored as 44.
		/// </summary>
		internal FunctionBase(int functionId, int minArgs, int maxArgs, global::ArgumentKind returnKind, global::ArgumentKind defaultArgKind, global::ArgumentKind[] argumentKinds)
		{
			this.functionId = (short)functionId;
			this.minArgs = (byte)minArgs;
			this.maxArgs = (byte)maxArgs;
			this.returnKind = returnKind;
			this.defaultArgKind = defaultArgKind;
			this.argumentKinds = argumentKinds;
			// Id 261 is the one id with a hard-coded dotted name. Every other id takes the enum
			// member's name, and an id with no member becomes its digits, for example "999".
			this.name = new CharBuffer(functionId == 261 ? "ERROR.TYPE" : ((FormulaNodes.FuncNum)((short)functionId)).ToString());
		}

		[SpecialName]
		internal CharBuffer Name()
		{
			return this.name;
		}

		/// <summary>
		/// Positions past the explicit list fall back to the default kind. With two explicit kinds,
		/// index 3 returns defaultArgKind. A negative index is not handled and throws from the
		/// array access.
		/// </summary>
		internal global::ArgumentKind GetArgType(int index)
		{
			if (index >= this.argumentKinds.Length)
			{
				return this.defaultArgKind;
			}
			return this.argumentKinds[index];
		}

		/// <summary>
		/// Fixed 128-bucket table with chaining, keyed by function name. As a struct it copies the
		/// buckets reference, so copies made after the first Add share entries, but a copy made
		/// before the first Add keeps a null array.
		/// </summary>
		[DefaultMember("Item")]
		internal struct FunctionBaseTable
		{
			private const int BucketCount = 128;

			private const int BucketMask = 127;

			/// <summary>
			/// Created on the first Add. Find indexes it directly, so Find before any Add throws
			/// NullReferenceException.
			/// </summary>
			private FormulaNodes.FunctionBase[] buckets;

			[SpecialName]
			internal FormulaNodes.FunctionBase Find(FormulaCursor cursor)
			{
				// The position is saved before the prefix is skipped, so a miss can restore the
				// cursor exactly as it was given.
				int start = cursor.GetPosition();
				cursor.SkipXlfnPrefix();
				int afterPrefix = cursor.GetPosition();
				// Bucket choice relies on the cursor's value masked to 7 bits landing in the same
				// bucket as GetHash of the stored name in Add. If the two ever disagree, the name
				// is never found.
				FormulaNodes.FunctionBase entry = this.buckets[cursor.ToLongValue() & 127];
				FormulaNodes.FunctionBase result;
				while (entry != null)
				{
					// A successful match advances the cursor past the name. It counts only if
					// nothing follows, so a stored "SUM" does not satisfy the text "SUMIF" when
					// both share a bucket.
					if (cursor.TryMatchText(ref entry.name))
					{
						if (cursor.IsEnd())
						{
							result = entry;
							return result;
						}
						// A partial match rewinds to just after the prefix, not to the start, so
						// the next candidate is compared with the same unprefixed text.
						cursor.SetPosition(afterPrefix);
					}
					entry = entry.nextBase;
				}
				// On a miss the prefix skip is undone too, and null is returned.
				cursor.SetPosition(start);
				result = null;
				return result;
			}

			/// <summary>
			/// Prepends to the bucket chain. If a name is added twice, the later record shadows the
			/// earlier one in Find, and the earlier one stays linked behind it.
			/// </summary>
			internal void Add(FormulaNodes.FunctionBase function)
			{
				if (this.buckets == null)
				{
					this.buckets = new FormulaNodes.FunctionBase[128];
				}
				// Masking with 127 keeps the index in range for any hash, including a negative
				// one, because the sign bit is cleared.
				int index = function.name.GetHash() & 127;
				function.nextBase = this.buckets[index];
				this.buckets[index] = function;
			}
		}
	}

	/// <summary>
	/// Function record whose base id is always 255. Which function it is lives in functionNumber,
	/// and its name comes from the switch below rather than from FuncNum.
	/// </summary>
	internal class FunctionDefinition : FormulaNodes.FunctionBase
	{
		/// <summary>
		/// Chain link for ArgumentTable. It is separate from nextBase, so the same record could sit
		/// in both kinds of table.
		/// </summary>
		private FormulaNodes.FunctionDefinition nextDefinition;

		internal readonly FormulaNodes.ATFuncNum functionNumber;

		/// <summary>
		/// Set for the dotted names and for COUNTIFS, IFERROR and SUMIFS. It stays false for
		/// SQL.REQUEST and for every function reaching the default branch.
		/// </summary>
		internal readonly bool isAddInFunction;

		internal FunctionDefinition(FormulaNodes.ATFuncNum function, int minArgs, int maxArgs, global::ArgumentKind returnKind, global::ArgumentKind defaultArgKind, global::ArgumentKind[] argumentKinds) : base(255, minArgs, maxArgs, returnKind, defaultArgKind, argumentKinds)
		{
			// The base constructor has already set name from id 255. Every branch here overwrites
			// it, because the dotted names cannot be enum member names, which use underscores
			// instead.
			switch (function)
			{
			case FormulaNodes.ATFuncNum.LOGNORM_DIST:
				this.name = new CharBuffer("LOGNORM.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.LOGNORM_INV:
				this.name = new CharBuffer("LOGNORM.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.MODE_MULT:
				this.name = new CharBuffer("MODE.MULT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.MODE_SNGL:
				this.name = new CharBuffer("MODE.SNGL");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NEGBINOM_DIST:
				this.name = new CharBuffer("NEGBINOM.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NETWORKDAYS_INTL:
				this.name = new CharBuffer("NETWORKDAYS.INTL");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NORM_DIST:
				this.name = new CharBuffer("NORM.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NORM_INV:
				this.name = new CharBuffer("NORM.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NORM_S_DIST:
				this.name = new CharBuffer("NORM.S.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.NORM_S_INV:
				this.name = new CharBuffer("NORM.S.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.PERCENTILE_EXC:
				this.name = new CharBuffer("PERCENTILE.EXC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.PERCENTILE_INC:
				this.name = new CharBuffer("PERCENTILE.INC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.PERCENTRANK_EXC:
				this.name = new CharBuffer("PERCENTRANK.EXC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.PERCENTRANK_INC:
				this.name = new CharBuffer("PERCENTRANK.INC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.POISSON_DIST:
				this.name = new CharBuffer("POISSON.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.QUARTILE_EXC:
				this.name = new CharBuffer("QUARTILE.EXC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.QUARTILE_INC:
				this.name = new CharBuffer("QUARTILE.INC");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.RANK_AVG:
				this.name = new CharBuffer("RANK.AVG");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.RANK_EQ:
				this.name = new CharBuffer("RANK.EQ");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.SQL_REQUEST:
				this.name = new CharBuffer("SQL.REQUEST");
				break;
			case FormulaNodes.ATFuncNum.STDEV_P:
				this.name = new CharBuffer("STDEV.P");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.STDEV_S:
				this.name = new CharBuffer("STDEV.S");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_DIST:
				this.name = new CharBuffer("T.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_DIST_2T:
				this.name = new CharBuffer("T.DIST.2T");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_DIST_RT:
				this.name = new CharBuffer("T.DIST.RT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_INV:
				this.name = new CharBuffer("T.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_INV_2T:
				this.name = new CharBuffer("T.INV.2T");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.T_TEST:
				this.name = new CharBuffer("T.TEST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.VAR_P:
				this.name = new CharBuffer("VAR.P");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.VAR_S:
				this.name = new CharBuffer("VAR.S");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.WEIBULL_DIST:
				this.name = new CharBuffer("WEIBULL.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.WORKDAY_INTL:
				this.name = new CharBuffer("WORKDAY.INTL");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.Z_TEST:
				this.name = new CharBuffer("Z.TEST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.ERF_PRECISE:
				this.name = new CharBuffer("ERF.PRECISE");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.ERFC_PRECISE:
				this.name = new CharBuffer("ERFC.PRECISE");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.EXPON_DIST:
				this.name = new CharBuffer("EXPON.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.F_DIST:
				this.name = new CharBuffer("F.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.F_DIST_RT:
				this.name = new CharBuffer("F.DIST.RT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.F_INV:
				this.name = new CharBuffer("F.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.F_INV_RT:
				this.name = new CharBuffer("F.INV.RT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.FLOOR_PRECISE:
				this.name = new CharBuffer("FLOOR.PRECISE");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.F_TEST:
				this.name = new CharBuffer("F.TEST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.GAMMA_DIST:
				this.name = new CharBuffer("GAMMA.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.GAMMA_INV:
				this.name = new CharBuffer("GAMMA.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.GAMMALN_PRECISE:
				this.name = new CharBuffer("GAMMALN.PRECISE");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.HYPGEOM_DIST:
				this.name = new CharBuffer("HYPGEOM.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.BETA_DIST:
				this.name = new CharBuffer("BETA.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.BETA_INV:
				this.name = new CharBuffer("BETA.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.BINOM_DIST:
				this.name = new CharBuffer("BINOM.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.BINOM_INV:
				this.name = new CharBuffer("BINOM.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CEILING_PRECISE:
				this.name = new CharBuffer("CEILING.PRECISE");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CHISQ_DIST:
				this.name = new CharBuffer("CHISQ.DIST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CHISQ_DIST_RT:
				this.name = new CharBuffer("CHISQ.DIST.RT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CHISQ_INV:
				this.name = new CharBuffer("CHISQ.INV");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CHISQ_INV_RT:
				this.name = new CharBuffer("CHISQ.INV.RT");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CHISQ_TEST:
				this.name = new CharBuffer("CHISQ.TEST");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CONFIDENCE_NORM:
				this.name = new CharBuffer("CONFIDENCE.NORM");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.CONFIDENCE_T:
				this.name = new CharBuffer("CONFIDENCE.T");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.COVARIANCE_P:
				this.name = new CharBuffer("COVARIANCE.P");
				this.isAddInFunction = true;
				break;
			case FormulaNodes.ATFuncNum.COVARIANCE_S:
				this.name = new CharBuffer("COVARIANCE.S");
				this.isAddInFunction = true;
				break;
			// These three keep their enum name unchanged but are still flagged, unlike the
			// plain-name group below.
			case FormulaNodes.ATFuncNum.COUNTIFS:
			case FormulaNodes.ATFuncNum.IFERROR:
			case FormulaNodes.ATFuncNum.SUMIFS:
				this.isAddInFunction = true;
				this.name = new CharBuffer(function.ToString());
				break;
			case FormulaNodes.ATFuncNum.BIN2DEC:
			case FormulaNodes.ATFuncNum.BIN2HEX:
			case FormulaNodes.ATFuncNum.BIN2OCT:
			case FormulaNodes.ATFuncNum.COMPLEX:
			case FormulaNodes.ATFuncNum.CONVERT:
			case FormulaNodes.ATFuncNum.COUPDAYBS:
			case FormulaNodes.ATFuncNum.COUPDAYS:
			case FormulaNodes.ATFuncNum.COUPDAYSNC:
			case FormulaNodes.ATFuncNum.COUPNCD:
			case FormulaNodes.ATFuncNum.COUPNUM:
			case FormulaNodes.ATFuncNum.COUPPCD:
			case FormulaNodes.ATFuncNum.ERFC:
			case FormulaNodes.ATFuncNum.EUROCONVERT:
			case FormulaNodes.ATFuncNum.FACTDOUBLE:
			case FormulaNodes.ATFuncNum.FVSCHEDULE:
			case FormulaNodes.ATFuncNum.GCD:
			case FormulaNodes.ATFuncNum.GESTEP:
			case FormulaNodes.ATFuncNum.HEX2BIN:
			case FormulaNodes.ATFuncNum.HEX2DEC:
			case FormulaNodes.ATFuncNum.HEX2OCT:
			case FormulaNodes.ATFuncNum.MDURATION:
			case FormulaNodes.ATFuncNum.MROUND:
			case FormulaNodes.ATFuncNum.MULTINOMIAL:
			case FormulaNodes.ATFuncNum.NETWORKDAYS:
			case FormulaNodes.ATFuncNum.NOMINAL:
			case FormulaNodes.ATFuncNum.OCT2BIN:
			case FormulaNodes.ATFuncNum.OCT2DEC:
			case FormulaNodes.ATFuncNum.OCT2HEX:
			case FormulaNodes.ATFuncNum.ODDFPRICE:
			case FormulaNodes.ATFuncNum.ODDFYIELD:
			case FormulaNodes.ATFuncNum.ODDLPRICE:
			case FormulaNodes.ATFuncNum.ODDLYIELD:
			case FormulaNodes.ATFuncNum.PRICE:
			case FormulaNodes.ATFuncNum.PRICEDISC:
			case FormulaNodes.ATFuncNum.PRICEMAT:
			case FormulaNodes.ATFuncNum.QUOTIENT:
			case FormulaNodes.ATFuncNum.RANDBETWEEN:
			case FormulaNodes.ATFuncNum.RECEIVED:
			case FormulaNodes.ATFuncNum.SERIESSUM:
			case FormulaNodes.ATFuncNum.SQRTPI:
			case FormulaNodes.ATFuncNum.TBILLEQ:
			case FormulaNodes.ATFuncNum.TBILLPRICE:
			case FormulaNodes.ATFuncNum.TBILLYIELD:
			case FormulaNodes.ATFuncNum.WEEKNUM:
			case FormulaNodes.ATFuncNum.WORKDAY:
			case FormulaNodes.ATFuncNum.XIRR:
			case FormulaNodes.ATFuncNum.XNPV:
			case FormulaNodes.ATFuncNum.YEARFRAC:
			case FormulaNodes.ATFuncNum.YIELD:
			case FormulaNodes.ATFuncNum.YIELDDISC:
			case FormulaNodes.ATFuncNum.YIELDMAT:
			// The long case list above shares this branch with default, so listing a function
			// there changes nothing. All of them get the enum name and a false isAddInFunction.
			default:
				this.name = new CharBuffer(function.ToString());
				break;
			}
			this.functionNumber = function;
		}

		/// <summary>
		/// Same 128-bucket chained design as FunctionBaseTable, over FunctionDefinition records.
		/// Its lookup does not skip a prefix.
		/// </summary>
		[DefaultMember("Item")]
		internal struct ArgumentTable
		{
			private const int BucketCount = 128;

			private const int BucketMask = 127;

			private FormulaNodes.FunctionDefinition[] buckets;

			[SpecialName]
			internal FormulaNodes.FunctionDefinition Find(FormulaCursor cursor)
			{
				// The bucket is read before the position is saved. As with the other table, the
				// cursor value and GetHash in Insert must select the same bucket.
				FormulaNodes.FunctionDefinition entry = this.buckets[cursor.ToLongValue() & 127];
				int start = cursor.GetPosition();
				FormulaNodes.FunctionDefinition result;
				while (entry != null)
				{
					if (cursor.TryMatchText(ref entry.name))
					{
						if (cursor.IsEnd())
						{
							result = entry;
							return result;
						}
						// After a partial match the cursor goes back to where the lookup began, so
						// each candidate is compared against the same text.
						cursor.SetPosition(start);
					}
					entry = entry.nextDefinition;
				}
				// Unlike FunctionBaseTable.Find, this path does not reset the position before
				// returning null.
				result = null;
				return result;
			}

			internal void AddFunction(FormulaNodes.ATFuncNum function, int minArgs, int maxArgs, global::ArgumentKind returnKind, global::ArgumentKind defaultArgKind, global::ArgumentKind[] argumentKinds)
			{
				this.Insert(new FormulaNodes.FunctionDefinition(function, minArgs, maxArgs, returnKind, defaultArgKind, argumentKinds));
			}

			/// <summary>
			/// Defaults to a Value result, Any for unlisted arguments, and the shared
			/// CalcEngine.noArguments array as the explicit kinds. GetArgType then reads from that
			/// array before falling back to Any.
			/// </summary>
			internal void AddSimpleFunction(FormulaNodes.ATFuncNum function, int minArgs, int maxArgs)
			{
				this.AddFunction(function, minArgs, maxArgs, global::ArgumentKind.Value, global::ArgumentKind.Any, CalcEngine.noArguments);
			}

			/// <summary>
			/// Prepends to the chain, so a later definition with the same name shadows an earlier
			/// one in Find.
			/// </summary>
			internal void Insert(FormulaNodes.FunctionDefinition definition)
			{
				if (this.buckets == null)
				{
					this.buckets = new FormulaNodes.FunctionDefinition[128];
				}
				int index = definition.name.GetHash() & 127;
				definition.nextDefinition = this.buckets[index];
				this.buckets[index] = definition;
			}
		}
	}

	public FormulaNodes()
	{
	}

	/// <summary>
	/// Index 0 holds 0. The other twelve entries are the table's data.
	/// </summary>
	private static byte[] ArgCountTableA = new byte[]
	{
		0,
		31,
		28,
		31,
		30,
		31,
		30,
		31,
		31,
		30,
		31,
		30,
		31
	};

	/// <summary>
	/// Identical to ArgCountTableA except at index 2.
	/// </summary>
	private static byte[] ArgCountTableB = new byte[]
	{
		0,
		31,
		29,
		31,
		30,
		31,
		30,
		31,
		31,
		30,
		31,
		30,
		31
	};

	private static double UnitScale = 1.0;

	/// <summary>
	/// Seven rows of seven entries. Rows 0 and 6 are all zeros. Rows 1 to 5 have 0 at both ends,
	/// with the values 1 to 5 rotated one step further in each row.
	/// </summary>
	internal static int[][] WeekdayOrder = new int[][]
	{
		new int[7],
		new int[]
		{
			0,
			1,
			2,
			3,
			4,
			5,
			0
		},
		new int[]
		{
			0,
			5,
			1,
			2,
			3,
			4,
			0
		},
		new int[]
		{
			0,
			4,
			5,
			1,
			2,
			3,
			0
		},
		new int[]
		{
			0,
			3,
			4,
			5,
			1,
			2,
			0
		},
		new int[]
		{
			0,
			2,
			3,
			4,
			5,
			1,
			0
		},
		new int[7]
	};

	/// <summary>
	/// Any kind not listed falls through to inequality. With NaN, every listed comparison is false
	/// and the fallback is true.
	/// </summary>
	internal static bool CompareValues(FormulaNodes.ArgumentTypes.FunctionKind op, ref double left, ref double right)
	{
		switch (op)
		{
		case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
			return left < right;
		case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
			return left <= right;
		case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
			return left == right;
		case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
			return left >= right;
		case FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan:
			return left > right;
		}
		return left != right;
	}

	/// <summary>
	/// Folds the two upper bands of 32 onto the 32 to 63 band. For example, 100 becomes 36, 70
	/// becomes 38, and 40 stays 40. Below 32 nothing changes, and values of 128 or more stay at 64
	/// or above.
	/// </summary>
	internal static FormulaNodes.ArgumentTypes.FunctionKind NormalizeOperator(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		if ((int)kind >= 96)
		{
			return kind - 64;
		}
		if ((int)kind >= 64)
		{
			return kind - 32;
		}
		return kind;
	}

	internal static bool IsHighVariant(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return (int)kind >= 96;
	}

	/// <summary>
	/// True for 32 to 63 and for 96 upward, the two bands that IsOutsideRange32To63 excludes.
	/// </summary>
	internal static bool IsArrayOrVariant(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return FormulaNodes.IsHighVariant(kind) || FormulaNodes.IsInRange32To63(kind);
	}

	internal static bool MatchesFlagSet15Exact(FormulaNodes.FunctionFlags flags)
	{
		// The flags outside the mask are ignored. Among flag_3, flag_5, flag_6 and flag_15, only
		// flag_15 may be set.
		return (flags & (FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15)) == FormulaNodes.FunctionFlags.flag_15;
	}

	/// <summary>
	/// Number and flag_15 must both be set and flag_3, flag_5 and flag_6 must all be clear. Flags
	/// outside these five are ignored.
	/// </summary>
	internal static bool MatchesFlagSet8And15(FormulaNodes.FunctionFlags flags)
	{
		return (flags & (FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15)) == (FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15);
	}

	internal static bool MatchesFlagSet6And15(FormulaNodes.FunctionFlags flags)
	{
		// flag_3 and Number are not tested here. flag_5 must be clear, and flag_6 and flag_15 must both
		// be set.
		return (flags & (FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15)) == (FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.flag_15);
	}

	/// <summary>
	/// flag_15 and Number do not affect this test.
	/// </summary>
	internal static bool HasNoFlags3To6(FormulaNodes.FunctionFlags flags)
	{
		return (flags & (FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6)) == 0;
	}

	/// <summary>
	/// Differs from MatchesFlagSet8And15 only by ignoring flag_15.
	/// </summary>
	internal static bool MatchesFlag8Only(FormulaNodes.FunctionFlags flags)
	{
		return (flags & (FormulaNodes.FunctionFlags.flag_3 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_6 | FormulaNodes.FunctionFlags.Number)) == FormulaNodes.FunctionFlags.Number;
	}

	internal static bool IsBelow32(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return (int)kind < 32;
	}

	internal static bool IsInRange32To63(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return (int)kind >= 32 && (int)kind < 64;
	}

	internal static bool IsInRange64To95(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return (int)kind >= 64 && (int)kind < 96;
	}

	/// <summary>
	/// True below 32 and for 64 to 95. Kinds of 96 and above give false, so the result is the exact
	/// complement of IsArrayOrVariant.
	/// </summary>
	internal static bool IsOutsideRange32To63(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
		return FormulaNodes.IsInRange64To95(kind) || FormulaNodes.IsBelow32(kind);
	}

	/// <summary>
	/// x and the standard deviation are both squared under one square root, which gives x times the
	/// deviation as the divisor when both are positive. The exponent compares ln x against mean in
	/// units of the deviation.
	/// </summary>
	internal static double LogNormalDensity(double x, double mean, double standardDeviation)
	{
		return 1.0 / Math.Sqrt(6.2831853071795862 * x * x * standardDeviation * standardDeviation) * Math.Exp(-0.5 * Math.Pow((Math.Log(x) - mean) / standardDeviation, 2.0));
	}

	internal static bool IsInvalidNameToken(CalculationSettings settings, ref CharBuffer text, bool allowLeadingDigit)
	{
		return FormulaNodes.IsInvalidNameSpan(settings, ref text, 0, text.Length(), allowLeadingDigit);
	}

	/// <summary>
	/// Returns true when the span cannot be used as a name. An empty span (length 0) returns false
	/// without any checks.
	/// </summary>
	internal static bool IsInvalidNameSpan(CalculationSettings settings, ref CharBuffer text, int start, int length, bool allowLeadingDigit)
	{
		if (length > 0)
		{
			char c = text.CharAt(start);
			if (!CalculationSettings.IsNameStartChar(c))
			{
				// A leading digit is tolerated only when allowLeadingDigit is set. Any other
				// non-name-start character rejects the span at once.
				if (!allowLeadingDigit || !CalculationSettings.IsDigit(c))
				{
					return true;
				}
			}
			char upper = settings.ToUpper(c);
			// The letter is upper-cased through settings, so "r" and "c" are caught as well.
			if (upper == 'C' || upper == 'R')
			{
				// A lone C or R is always rejected.
				if (length == 1)
				{
					return true;
				}
				if (CalculationSettings.IsDigit(text.CharAt(start + 1)))
				{
					FormulaCursor digitCursor = new FormulaCursor(settings, text, start + 1, start + length);
					int number;
					if (digitCursor.TryParseDigits(out number))
					{
						// The parsed number is made zero-based before the limits check. "R10"
						// tests row index 9, and "C3" tests column index 2.
						number--;
						if ((upper == 'R' && SpreadsheetLimits.IsValidRowPosition(number)) || (upper != 'R' && SpreadsheetLimits.IsValidColumn(number)))
						{
							return true;
						}
					}
				}
			}
			// Starts from whether the first character is an ASCII letter. IsNamePair updates the
			// flag for each later character given its predecessor.
			bool looksLikeCell = FormulaCursor.IsAsciiLetter(c);
			for (int i = 1; i < length; i++)
			{
				char previous = c;
				c = text.CharAt(start + i);
				if (!CalculationSettings.IsNameChar(c))
				{
					return true;
				}
				looksLikeCell = FormulaCursor.IsNamePair(c, previous, looksLikeCell);
			}
			// If the whole span still has a cell-like shape and parses as an A1 reference, it is
			// rejected.
			if (looksLikeCell)
			{
				FormulaCursor cellCursor = new FormulaCursor(settings, text, start, start + length);
				CellPosition position;
				if (cellCursor.TryParseCell(0, 0, out position, ReferenceStyle.A1))
				{
					return true;
				}
			}
		}
		return false;
	}

	internal static double NormalCdf(double x, double mean, double standardDeviation)
	{
		return FormulaNodes.StandardNormalCdf((x - mean) / standardDeviation);
	}

	/// <summary>
	/// Scales the standard quantile back. For probability 0.5, mean 10 and deviation 2, the
	/// standard quantile 0 gives 10.
	/// </summary>
	internal static double NormalQuantile(double probability, double mean, double standardDeviation)
	{
		return FormulaNodes.StandardNormalQuantile(probability) * standardDeviation + mean;
	}

	internal static double StandardNormalPdf(double x)
	{
		return Math.Exp(-(x * x) * 0.5) * 0.3989422804014327;
	}

	/// <summary>
	/// Dividing by the deviation rescales the standard density. With deviation 2 the result is half
	/// the standard density at (x - mean) / 2.
	/// </summary>
	internal static double NormalPdf(double x, double mean, double standardDeviation)
	{
		return FormulaNodes.StandardNormalPdf((x - mean) / standardDeviation) / standardDeviation;
	}

	internal static double StandardNormalCdf(double x)
	{
		return NormalMath.StandardNormalCdf(x);
	}

	internal static double StandardNormalQuantile(double probability)
	{
		return NormalMath.InverseStandardNormalCdf(probability);
	}

	/// <summary>
	/// Sample standard deviation from running totals. For the values 2 and 4, sum = 6 and
	/// sumOfSquares = 20, giving (20 - 36 / 2) / 1 = 2 and a result of about 1.414. Math.Abs stops
	/// a slightly negative difference from giving NaN. With a count of 1 the divisor is zero.
	/// </summary>
	internal static double StandardDeviationFromSums(double sum, double sumOfSquares, int count)
	{
		return Math.Sqrt(Math.Abs((sumOfSquares - sum * sum / count) / (count - 1)));
	}

	/// <summary>
	/// Compares by enum order. On a tie, first is returned.
	/// </summary>
	internal static FormulaNodes.EvalMode MaxValueKind(FormulaNodes.EvalMode first, FormulaNodes.EvalMode second)
	{
		if (first < second)
		{
			return second;
		}
		return first;
	}

	private static bool IsErrorCodeAtLeast11(FormulaNodes.ArgumentKind kind)
	{
		return kind >= FormulaNodes.ArgumentKind.CellRef;
	}

	/// <summary>
	/// With the Conditional attribute, calls to this and LogArgument are removed from builds
	/// without the DEBUG symbol, argument expressions included.
	/// </summary>
	[Conditional("DEBUG")]
	internal static void LogOperator(FormulaNodes.ArgumentTypes.FunctionKind kind)
	{
	}

	[Conditional("DEBUG")]
	internal static void LogArgument(int argument)
	{
	}

	internal static int EvaluateCount(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
	{
		return node.ReadIndex(ref state);
	}

	internal static double EvaluateNumber(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
	{
		return node.ReadDouble(ref state);
	}

	internal static double EvaluateNumberWithDefault(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node, double defaultValue)
	{
		return node.ReadDoubleInto(ref state, ref defaultValue);
	}

	internal static bool EvaluateBoolean(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
	{
		return node.ReadBool(ref state);
	}

	internal static int CountCells(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		return writer.method_25(ref state);
	}

	internal static double GetContextValue(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		return writer.EvaluateDouble(ref state);
	}

	internal static double GetContextValueOrDefault(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, double defaultValue)
	{
		return writer.EvaluateDouble(ref state);
	}

	internal static double GetContextValueFallback(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, double defaultValue)
	{
		return writer.EvaluateDouble(ref state);
	}

	internal static bool HasContextValue(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
	{
		return writer.EvaluateBoolean(ref state);
	}

	internal partial class ArgumentCheckedFunctionBase : FormulaNodes.EvaluatorBase
	{
		internal ArgumentCheckedFunctionBase(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode[] arguments, FormulaNodes.FormulaNode owner) : base(engine, kind, flags, arguments, owner)
		{
		}

		/// <summary>
		/// Each count helper evaluates through the matching double evaluator, then passes the
		/// result through state.ToIntChecked for the integer conversion.
		/// </summary>
		internal int CountValues(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument)
		{
			return state.ToIntChecked(this.EvaluateValue(ref state, argument));
		}

		internal int CountNumbers(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument)
		{
			return state.ToIntChecked(this.EvaluateNumeric(ref state, argument));
		}

		internal int CountValuesWith(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument, double defaultValue)
		{
			return state.ToIntChecked(this.EvaluateNumericOr(ref state, argument, defaultValue));
		}

		internal int CountNumbersWith(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument, double defaultValue)
		{
			return state.ToIntChecked(this.EvaluateNumericOrDefault(ref state, argument, defaultValue));
		}

		/// <summary>
		/// Pattern shared by the evaluators below: push a level and take that level's writer, then
		/// fill it. Nodes whose ReturnsNumber is true Emit; all others BindTo. The writer is read
		/// before PopLevel, because the writer belongs to the pushed level.
		/// </summary>
		internal double EvaluateValue(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			double result = this.EvaluateNumber(ref state, writer);
			state.PopLevel();
			return result;
		}

		internal double EvaluateNumeric(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			// Same as EvaluateValue except the read goes through EvaluateNumberCoercingBool.
			double result = this.EvaluateNumberCoercingBool(ref state, writer);
			state.PopLevel();
			return result;
		}

		internal double EvaluateNumericOr(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument, double defaultValue)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			double result;
			// When method_3 is true, defaultValue is returned and the writer is not read. The
			// level is still popped.
			if (writer.method_3())
			{
				result = defaultValue;
			}
			else
			{
				result = this.EvaluateNumber(ref state, writer);
			}
			state.PopLevel();
			return result;
		}

		internal double EvaluateNumericOrDefault(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument, double defaultValue)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			double result;
			if (writer.method_3())
			{
				result = defaultValue;
			}
			else
			{
				result = this.EvaluateNumberCoercingBool(ref state, writer);
			}
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// Same fill step, read as a logical value through EvaluateLogical.
		/// </summary>
		internal bool EvaluateBool(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument)
		{
			state.PushLevel();
			FormulaNodes.ResultWriter writer = state.CurrentNode2();
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			bool result = this.EvaluateLogical(ref state, writer);
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// Uses the caller's writer and pushes no level, so the caller owns the level and must pop
		/// it. The result is whatever TryGetArray reports for that writer.
		/// </summary>
		internal bool EvaluateBoolInContext(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode argument, FormulaNodes.ResultWriter writer)
		{
			if (argument.ReturnsNumber())
			{
				argument.Emit(ref state, writer);
			}
			else
			{
				argument.BindTo(ref state, writer);
			}
			return this.TryGetArray(ref state, writer);
		}

		/// <summary>
		/// Too few arguments sets NA, too many sets Value, and both return false. With count 2,
		/// three arguments give Value and one gives NA.
		/// </summary>
		internal bool CheckExactCount(ref CalcEngine.EvalState state, int count)
		{
			bool result;
			if (this.ArgumentCount() < count)
			{
				state.set_Error(ValueError.NA);
				result = false;
			}
			else if (this.ArgumentCount() > count)
			{
				state.set_Error(ValueError.Value);
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Same error rules as CheckExactCount against an inclusive range. With range 1 to 3, zero
		/// arguments give NA and four give Value.
		/// </summary>
		internal bool CheckCountRange(ref CalcEngine.EvalState state, int minCount, int maxCount)
		{
			bool result;
			if (this.ArgumentCount() < minCount)
			{
				state.set_Error(ValueError.NA);
				result = false;
			}
			else if (this.ArgumentCount() > maxCount)
			{
				state.set_Error(ValueError.Value);
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// These writer-based counters read a writer the caller has already filled and push no
		/// level, unlike CountValues and its siblings.
		/// </summary>
		internal int CountCellsValue(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			return state.ToIntChecked(this.EvaluateNumber(ref state, writer));
		}

		internal int CountCellsWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, double defaultValue)
		{
			return state.ToIntChecked(this.EvaluateNumberOr(ref state, writer, defaultValue));
		}

		internal int CountCellsNumeric(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
		{
			return state.ToIntChecked(this.EvaluateNumberCoercingBool(ref state, writer));
		}

		internal int CountCellsNumericWith(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, double defaultValue)
		{
			return state.ToIntChecked(this.EvaluateNumberOrCoercingBool(ref state, writer, defaultValue));
		}
	}
}
