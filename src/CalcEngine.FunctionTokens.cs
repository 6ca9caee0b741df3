internal sealed partial class CalcEngine : CalcBase
{
	// Builds the node for a function call. The nArgCount arguments start
	// at index nArgIndex of the argument array.
	internal FormulaNodes.FormulaNode CreateToken(FormulaNodes.ArgumentTypes.FunctionKind eA, int nA, int nArgIndex, int nArgCount, Workbook2 oConvention)
	{
		// ResolveArrayRange is called over the span of argument slots only when there are two or
		// more arguments. With zero or one argument the slots are read exactly as stored. The call
		// comes before this.Arguments is fetched, so every case below reads the array after it has
		// run.
		if (nArgCount > 1)
			ResolveArrayRange(nArgIndex, nArgCount);
		// Every case indexes this one array relative to nArgIndex. Fixed-arity cases read a set
		// number of slots without looking at nArgCount, so the caller must have pushed at least
		// that many arguments. For example, a four-argument case with nArgIndex 6 reads slots 6
		// through 9, and a slot past the end of the array throws IndexOutOfRangeException.
		FormulaNodes.FormulaNode[] adArg = this.Arguments;
		// Dispatch is purely on the numeric code nA. Where several codes share one node class, nA
		// is passed into the constructor so that node can tell the codes apart; codes that have a
		// class of their own do not pass it.
		switch(nA)
		{
			// Eight codes share one node class, each built from the single slot at nArgIndex, with
			// the code forwarded.
			case 2:
			case 3:
			case 126:
			case 127:
			case 128:
			case 129:
			case 190:
			case 198:
				return new FormulaNodes.ErrorTypeTestFunction(eA, adArg[nArgIndex], nA);
			// Both codes read four consecutive slots, nArgIndex through nArgIndex + 3, and forward
			// the code.
			case 119:
			case 207:
				return new FormulaNodes.MidFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3], nA);
			// Both codes read three slots and forward the code.
			case 31:
			case 210:
				return new FormulaNodes.SubstringFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], nA);
			case 32:
			case 211:
				return new FormulaNodes.CodedValueFunction(eA, adArg[nArgIndex], nA);

			// Twelve codes share this class and all read three slots. The code is forwarded so the
			// node can pick its behaviour.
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
				return new FormulaNodes.StatisticalAggregate(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], nA);
			
			case 142:
				return new FormulaNodes.RatioFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);

			// Unlike most cases here, the arguments are handed over as a new three-element array
			// rather than as separate parameters. The array holds references to the same argument
			// nodes.
			case 61:
			{
				FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[]{
					adArg[nArgIndex],
					adArg[nArgIndex + 1],
					adArg[nArgIndex + 2]
				};
				return new FormulaNodes.ModifiedIrrFunction(eA, adArg2);
			}
				
			// Same array pattern with two elements, plus the code.
			case 346:
			{
				FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[]{
					adArg[nArgIndex],
					adArg[nArgIndex + 1]
				};
				return new FormulaNodes.ConditionalFunction(eA, adArg2, nA);
			}
			// Single-element array form, without the code.
			case 347:
			{
				FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[]{
					adArg[nArgIndex]
				};
				return new FormulaNodes.ArrayAggregateFunction(eA, adArg2);
			}				

			case 342:
				return new FormulaNodes.RadiansFunction(eA, adArg[nArgIndex]);
			case 343:
				return new FormulaNodes.DegreesFunction(eA, adArg[nArgIndex]);
			
			case 350:
				return new FormulaNodes.ComputeRatioFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			// This case reads oConvention.Date1904, so oConvention must be non-null on this path;
			// a null here throws NullReferenceException. Cases that never touch oConvention do not
			// have this requirement.
			case 351:
				return new FormulaNodes.DateDifferenceFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], oConvention.Date1904);

			// Five codes share the two-element array form, with the code forwarded.
			case 325:
			case 326:
			case 327:
			case 328:
			case 331:
			{
				FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[]{
					adArg[nArgIndex],
					adArg[nArgIndex + 1]
				};
				return new FormulaNodes.RankedStatisticFunction(eA, adArg2, nA);
			}	
			case 332:
				return new FormulaNodes.StudentTInverseFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 337:
				return new FormulaNodes.RaiseToPowerFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 162:
				return new FormulaNodes.ReferenceFlattenFunction(eA, adArg[nArgIndex]);

			case 163:
				return new FormulaNodes.MatrixDeterminantFunction(eA, adArg[nArgIndex]);

			case 164:
				return new FormulaNodes.MatrixInverseFunction(eA, adArg[nArgIndex]);

			case 165:
				return new FormulaNodes.MatrixMultiplyFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 140:
				return new FormulaNodes.PassThroughFunction(eA, adArg[nArgIndex]);

			case 141:
				return new FormulaNodes.TimeValueFunction(eA, adArg[nArgIndex]);

			case 143:
				return new FormulaNodes.SumOfYearsDepreciationFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);

			// This case reads no slots at all, even when nArgCount is above zero. The same holds
			// for codes 19, 34, 35, 63, 74 and 221.
			case 10:
				return new FormulaNodes.NotAvailableLiteral(eA);

			case 15:
				return new FormulaNodes.TrigonometricFunction(eA, adArg[nArgIndex]);

			case 16:
				return new FormulaNodes.UnaryMathFunction(eA, adArg[nArgIndex]);

			case 17:
				return new FormulaNodes.TangentFunction(eA, adArg[nArgIndex]);

			case 18:
				return new FormulaNodes.SingleArgumentFunctionAltTwo(eA, adArg[nArgIndex]);

			case 19:
				return new FormulaNodes.PiLiteral(eA);

			case 20:
				return new FormulaNodes.SquareRootFunction(eA, adArg[nArgIndex]);

			case 21:
				return new FormulaNodes.ExponentialFunction(eA, adArg[nArgIndex]);

			case 22:
				return new FormulaNodes.UnaryMathFunction2(eA, adArg[nArgIndex]);

			case 23:
				return new FormulaNodes.UnaryTransformFunction(eA, adArg[nArgIndex]);

			case 24:
				return new FormulaNodes.AbsNode(eA, adArg[nArgIndex]);

			case 25:
				return new FormulaNodes.RoundingFunction(eA, adArg[nArgIndex]);

			case 26:
				return new FormulaNodes.AbsoluteValueFunction(eA, adArg[nArgIndex]);

			case 27:
				return new FormulaNodes.PowerFunction2(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 30:
				return new FormulaNodes.ReferencedValueFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 33:
				return new FormulaNodes.ValueNode(eA, adArg[nArgIndex]);

			case 34:
				return new FormulaNodes.TrueLiteral(eA);

			case 35:
				return new FormulaNodes.FalseLiteral(eA);

			case 38:
				return new FormulaNodes.NotFunction(eA, adArg[nArgIndex]);

			case 39:
				return new FormulaNodes.ModuloFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 48:
				return new FormulaNodes.TextFormatFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 63:
				return new FormulaNodes.RandomNode(eA);

			// The date and time cases, and the date-component group below, forward
			// oConvention.Date1904. Because it is a bool passed by value, the node keeps the
			// flag's value as it was when the node was built.
			case 65:
				return new FormulaNodes.DateFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], oConvention.Date1904);		

			case 66:
				return new FormulaNodes.TimeFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], oConvention.Date1904);

			// Six codes (67 to 69 and 71 to 73) share one class with one argument. Both the code
			// and the Date1904 flag are forwarded.
			case 67:
			case 68:
			case 69:
			case 71:
			case 72:
			case 73:
				return new FormulaNodes.DateComponentFunction(eA, adArg[nArgIndex], nA, oConvention.Date1904);

			case 74:
				return new FormulaNodes.NowNode(eA);

			case 75:
				return new FormulaNodes.CountFunction(eA, adArg[nArgIndex]);

			case 76:
				return new FormulaNodes.CountFunction2(eA, adArg[nArgIndex]);

			case 77:
				return new FormulaNodes.DimensionFunction(eA, adArg[nArgIndex]);

			case 83:
				return new FormulaNodes.TransposeFunction(eA, adArg[nArgIndex]);

			case 86:
				return new FormulaNodes.ByteCountFunction(eA, adArg[nArgIndex]);

			case 97:
				return new FormulaNodes.TwoArgumentFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 98:
				return new FormulaNodes.SingleArgumentFunction(eA, adArg[nArgIndex]);

			case 99:
				return new FormulaNodes.RoundNode(eA, adArg[nArgIndex]);

			case 105:
				return new FormulaNodes.BoolToNumberFunction(eA, adArg[nArgIndex]);

			case 111:
				return new FormulaNodes.ValueAppendFunction(eA, adArg[nArgIndex]);

			case 112:
				return new FormulaNodes.LowerCaseFunction(eA, adArg[nArgIndex]);

			case 113:
				return new FormulaNodes.CellReferenceNode(eA, adArg[nArgIndex]);

			case 114:
				return new FormulaNodes.ProperCaseFunction(eA, adArg[nArgIndex]);

			case 117:
				return new FormulaNodes.ExactMatchFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);

			case 118:
				return new FormulaNodes.TrimFunction(eA, adArg[nArgIndex]);

			case 121:
				return new FormulaNodes.SingleValueFunction(eA, adArg[nArgIndex]);

			case 130:
				return new FormulaNodes.TextValueFunction(eA, adArg[nArgIndex]);

			case 131:
				return new FormulaNodes.NumberValueFunction(eA, adArg[nArgIndex]);

			case 184:
				return new FormulaNodes.FactorialFunction(eA, adArg[nArgIndex]);

			// Two codes share two arguments, with the code forwarded.
			case 212:
			case 213:
				return new FormulaNodes.RoundFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], nA);

			case 221:
				return new FormulaNodes.ReferenceValueNode(eA);

			case 229:
				return new FormulaNodes.UnaryMathFunction3(eA, adArg[nArgIndex]);

			case 230:
				return new FormulaNodes.CoshFunction(eA, adArg[nArgIndex]);

			case 231:
				return new FormulaNodes.HyperbolicTangentFunction(eA, adArg[nArgIndex]);

			case 232:
				return new FormulaNodes.SingleArgumentFunctionAlt(eA, adArg[nArgIndex]);

			case 233:
				return new FormulaNodes.TruncateNode(eA, adArg[nArgIndex]);

			case 234:
				return new FormulaNodes.SingleArgumentFunctionAltThree(eA, adArg[nArgIndex]);

			case 244:
				return new FormulaNodes.InfoFunction(eA, adArg[nArgIndex]);

			// These two arguments are passed as an array. Codes 310 and 316 do the same with two
			// and four arguments.
			case 252:
				return new FormulaNodes.FrequencyFunction(eA, new FormulaNodes.FormulaNode[]{adArg[nArgIndex], adArg[nArgIndex + 1]});

			case 261:
				return new FormulaNodes.ErrorTypeFunction(eA, adArg[nArgIndex]);

			case 271:
				return new FormulaNodes.GammaLnFunction(eA, adArg[nArgIndex]);

			case 273:
				return new FormulaNodes.FourArgumentFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			case 274:
				// Three codes share two arguments and forward the code. The group of seven codes
				// below follows the same pattern with a different class.
				return new FormulaNodes.PowerFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 275:
				return new FormulaNodes.LogFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 276:
				return new FormulaNodes.BinaryOperatorFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 277:
				return new FormulaNodes.TripleCombiner(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 278:
				return new FormulaNodes.MathHelpers(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 279:
				return new FormulaNodes.EvenFunction(eA, adArg[nArgIndex]);
			case 280:
				return new FormulaNodes.ConditionalCombiner(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 281:
			case 282:
				return new FormulaNodes.FDistributionNode(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], nA);
			case 283:
				return new FormulaNodes.FisherFunction(eA, adArg[nArgIndex]);
			case 284:
				return new FormulaNodes.FisherInverseFunction(eA, adArg[nArgIndex]);
			case 285:
				return new FormulaNodes.FloorNode(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 286:
				return new FormulaNodes.QuadrupleMath(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			case 287:
				return new FormulaNodes.TripleMath(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 288:
				return new FormulaNodes.QuotientFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 289:
				return new FormulaNodes.HypergeometricNode(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			case 290:
				return new FormulaNodes.LogNormalInvFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 291:
				return new FormulaNodes.LogNormalFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 292:
				return new FormulaNodes.BinomialDistribution(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 293:
				return new FormulaNodes.FourArgumentMath(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			case 294:
				return new FormulaNodes.StandardNormalFunction(eA, adArg[nArgIndex]);
			case 295:
				return new FormulaNodes.ThreeArgumentSeries(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 296:
				return new FormulaNodes.StandardNormalInverseFunction(eA, adArg[nArgIndex]);
			case 297:
				return new FormulaNodes.RatioFunction2(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 298:
				return new FormulaNodes.OddFunction(eA, adArg[nArgIndex]);
			case 299:
				return new FormulaNodes.PermutationFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 300:
				return new FormulaNodes.ThreeArgumentLookup(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 301:
				return new FormulaNodes.StudentTFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 302:
				return new FormulaNodes.QuadArgumentFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]);
			case 303:
			case 304:
			case 305:
				return new FormulaNodes.SumOfSquaresFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], nA);
			case 306:
				return new FormulaNodes.CellCombiner(eA, adArg[nArgIndex], adArg[nArgIndex + 1]);
			case 307:
			case 308:
			case 311:
			case 312:
			case 313:
			case 314:
			case 315:
				return new FormulaNodes.StatisticFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], nA);
			case 309:
				return new FormulaNodes.ForecastFunction(eA, adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2]);
			case 310:
				return new FormulaNodes.FTestFunction(eA, new FormulaNodes.FormulaNode[]{adArg[nArgIndex], adArg[nArgIndex + 1]});
			case 316:
				return new FormulaNodes.TTestFunction(eA, new FormulaNodes.FormulaNode[]{adArg[nArgIndex], adArg[nArgIndex + 1], adArg[nArgIndex + 2], adArg[nArgIndex + 3]});

			// Any code not listed above lands here. It copies exactly nArgCount slots into a fresh
			// array, so the node gets its own array instead of the shared one. With nArgIndex 5
			// and nArgCount 3, slots 5, 6 and 7 become entries 0, 1 and 2. With nArgCount 0 the
			// copy is skipped and the array is empty. The code is forwarded.
			default:
			{
				FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[nArgCount];
				if (nArgCount > 0)
					ArrayUtil.CopyElementsAt(adArg, nArgIndex, adArg2, 0, nArgCount);
				return new FormulaNodes.UnsupportedFunction(eA, adArg2, nA);
			}
		}
	}

	// Builds the node for a function call with a variable argument count.
	// Code 255 takes the function's name node from just before the arguments.
	internal FormulaNodes.FormulaNode CreateFunctionToken(FormulaNodes.ArgumentTypes.FunctionKind eA, int nA, int nArgIndex, int nArgCount, CalcMode2 eRefStyle, Workbook2 oConvention)
	{
		// As in CreateToken, two or more arguments trigger ResolveArrayRange over the span before
		// the array is read.
		if (nArgCount > 1)
			ResolveArrayRange(nArgIndex, nArgCount);

		FormulaNodes.FormulaNode[] adArg = this.Arguments;
		// Code 4 gets the single-argument node only when exactly one argument was given; with any
		// other count it falls through to the general path below. Code 1 always reads two slots
		// and reads a third only when nArgCount is exactly 3, passing null otherwise. So with
		// nArgCount 2, the third operand is null.
		if (nA == 4 && nArgCount == 1)
			return new FormulaNodes.SingleSumFunction(eA, adArg[nArgIndex]);
		else if (nA == 1)
			return new FormulaNodes.ConditionalNode(eA, adArg[nArgIndex], adArg[nArgIndex + 1], nArgCount == 3 ? adArg[nArgIndex + 2] : null);
		else
		{
			// On the general path, the nArgCount arguments are copied into a fresh array, as in
			// the default case of CreateToken. An empty array results when there are no arguments.
			FormulaNodes.FormulaNode[] adArg2 = new FormulaNodes.FormulaNode[nArgCount];
			if (nArgCount > 0)
				ArrayUtil.CopyElementsAt(adArg, nArgIndex, adArg2, 0, nArgCount);
			// Every code except 255 is handed to CreateFunction together with the reference style
			// and the workbook. The branches above use neither of these.
			if (nA != 255)
				return CreateFunction(eA, nA, adArg2, eRefStyle, oConvention);
			else
			{
				// The pre-decrement reads the slot just before the first argument, which is not
				// among the copied arguments. With nArgIndex 4 and nArgCount 2, the arguments are
				// slots 4 and 5, and this node comes from slot 3. The caller must therefore leave
				// that node in place, and nArgIndex must be at least 1. The decremented index is
				// not used again.
				FormulaNodes.FormulaNode _3Da = adArg[--nArgIndex];
				// The static FormulaNodes.CreateFunction is tried first with the workbook, the
				// copied arguments and that preceding node.
				FormulaNodes.FormulaNode _3Db = FormulaNodes.CreateFunction(oConvention, eA, adArg2, _3Da);
				// A null result means no node was built. In that case the fallback ArrayNode is
				// created, given this engine along with the same arguments and preceding node.
				if (_3Db != null)
					return _3Db;
				else
					return new FormulaNodes.ArrayNode(this, eA, adArg2, _3Da);
			}
		}
	}
}
