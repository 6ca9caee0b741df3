/*
 * Records the smallest and largest argument count for each of a fixed set of spreadsheet function
 * numbers, and builds the formula node object that evaluates a function call. CreateFunction finds
 * the function name by walking down the parse tree to the first cell or area reference node, then
 * looks that name up in the shared CalcEngine.argumentTable. If the call's argument count fits the
 * definition's bounds, a switch on the function number picks the node class; if it does not fit, a
 * ScaledRangeFunction is built instead. CreateFunction therefore needs the table to hold a
 * definition for the name before it runs. A small token reader parses a comparison from a
 * character buffer and trims the consumed characters off the front.
 */
using System.Reflection.Emit;
using System.Resources;
using System.Windows.Forms;

internal partial class FormulaNodes
{
  /// <summary>
  /// Because this is a const, any code that reads it gets 7 copied in when that code is compiled,
  /// so changing it here only reaches callers after they are rebuilt.
  /// </summary>
  internal const int SupportedVersion = 7;

  /// <summary>
  /// Fills the given table with one entry per function number, each holding its smallest and
  /// largest accepted argument count, both inclusive. The table is passed by ref, so the caller's
  /// own variable is the one that is updated, even if ArgumentTable is a value type. Adding a call
  /// here, or changing one, changes which argument counts CreateFunction accepts for that function
  /// once the table is the one CreateFunction searches.
  /// </summary>
  internal static void RegisterArgumentCounts(ref FormulaNodes.FunctionDefinition.ArgumentTable table)
  {
    // ACCRINT accepts 6, 7 or 8 arguments: 6 is the required minimum and 8 is the most it takes.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ACCRINT, 6, 8);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ACCRINTM, 3, 5);
    // An upper bound of 255 is used for the open-ended functions in this list, such as AGGREGATE,
    // GCD, LCM, IMSUM, IMPRODUCT and MULTINOMIAL. Unlike those, AGGREGATE also needs at least 3
    // arguments.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.AGGREGATE, 3, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.AMORDEGRC, 6, 7);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.AMORLINC, 6, 7);
    // When min and max are equal, as with BAHTTEXT's 1 and 1, exactly that many arguments are
    // accepted.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BAHTTEXT, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BESSELI, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BESSELJ, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BESSELK, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BESSELY, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BIN2DEC, 1, 1);
    // A range of 1 to 2, as for BIN2HEX, means the second argument may be left out.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BIN2HEX, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.BIN2OCT, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COMPLEX, 2, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.CONVERT, 3, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPDAYBS, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPDAYS, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPDAYSNC, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPNCD, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPNUM, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.COUPPCD, 3, 4);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.CUMIPMT, 6, 6);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.CUMPRINC, 6, 6);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DEC2BIN, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DEC2HEX, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DEC2OCT, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DELTA, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DISC, 4, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DOLLARDE, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DOLLARFR, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.DURATION, 5, 6);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.EDATE, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.EFFECT, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.EOMONTH, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ERF, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ERFC, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.FACTDOUBLE, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.FVSCHEDULE, 2, 2);
    // With bounds of 1 and 255, GCD accepts a single argument as well as a long list.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.GCD, 1, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.GESTEP, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.HEX2BIN, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.HEX2DEC, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.HEX2OCT, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMABS, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMAGINARY, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMARGUMENT, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMCONJUGATE, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMCOS, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMDIV, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMEXP, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMLN, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMLOG10, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMLOG2, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMPOWER, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMPRODUCT, 1, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMREAL, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMSIN, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMSQRT, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMSUB, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.IMSUM, 1, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.INTRATE, 4, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ISEVEN, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ISODD, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.LCM, 1, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.MDURATION, 5, 6);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.MROUND, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.MULTINOMIAL, 1, 255);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.NETWORKDAYS, 2, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.NOMINAL, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.OCT2BIN, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.OCT2DEC, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.OCT2HEX, 1, 2);
    // ODDFPRICE and ODDFYIELD have the largest minimum in this table: 8 required arguments, with a
    // ninth allowed.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ODDFPRICE, 8, 9);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ODDFYIELD, 8, 9);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ODDLPRICE, 7, 8);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.ODDLYIELD, 7, 8);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.PRICE, 6, 7);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.PRICEDISC, 4, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.PRICEMAT, 5, 6);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.QUOTIENT, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.RANDBETWEEN, 2, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.RECEIVED, 4, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.SERIESSUM, 4, 4);
    // SQL_REQUEST has the widest range here that does not end at 255: any count from 1 to 5.
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.SQL_REQUEST, 1, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.SQRTPI, 1, 1);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.TBILLEQ, 3, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.TBILLPRICE, 3, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.TBILLYIELD, 3, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.WEEKNUM, 1, 2);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.WORKDAY, 2, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.XIRR, 2, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.XNPV, 3, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.YEARFRAC, 2, 3);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.YIELD, 6, 7);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.YIELDDISC, 4, 5);
    table.AddSimpleFunction(FormulaNodes.ATFuncNum.YIELDMAT, 5, 6);
  }

  /// <summary>
  /// Builds the evaluator node for one function call, or returns null. It returns null when the
  /// feature flag is off, when the name found under formulaNode has no definition, or when the
  /// count fits but the function number has no case below. The same engine, kind, arguments and
  /// formulaNode go to every constructor. The date-based nodes also receive the workbook's Date1904
  /// flag.
  /// </summary>
  internal static FormulaNodes.FormulaNode CreateFunction(
    Workbook2 workbook,
    FormulaNodes.ArgumentTypes.FunctionKind kind,
    FormulaNodes.FormulaNode[] arguments,
    FormulaNodes.FormulaNode formulaNode)
  {
    // The engine is fetched before the feature check. GetCalcEngine therefore runs even on calls
    // that then return null.
    CalcEngine engine = workbook.GetCalcEngine();
    // When WorkbookContext.FeatureEnabled is false, nothing is built. The caller gets the same
    // null as it does for an unknown name, so it cannot tell the two cases apart from the result.
    if (!WorkbookContext.FeatureEnabled)
      return null;
    // Starts at formulaNode and walks down through first children until it reaches a node that can
    // supply a cursor over the function name.
    FormulaNodes.FormulaNode parseNode = formulaNode;
    FormulaCursor cursor;
    // The loop ends only through the two breaks, so formulaNode must have a CellReference or
    // AreaReferenceNode on its chain of first children. If GetChild(0) returns null, the next pass
    // calls GetChild on null and throws NullReferenceException.
    while (true)
    {
      // A cell reference is tested before an area reference. An object that matches both types
      // would take this branch.
      FormulaNodes.CellReference cellReference = parseNode as FormulaNodes.CellReference;
      if (cellReference != null)
      {
        // GetRange sets cursor through its out parameter. That is what lets the compiler accept
        // the uses of cursor after the loop.
        cellReference.GetRange(out cursor);
        break;
      }
      FormulaNodes.AreaReferenceNode areaReference = parseNode as FormulaNodes.AreaReferenceNode;
      if (areaReference != null)
      {
        areaReference.GetRange(out cursor);
        break;
      }
      // Neither reference type matched, so the walk moves one level down through child 0 only.
      // Other children are never examined.
      parseNode = parseNode.GetChild(0);
    }
    // SkipXlfnPrefix runs before Find, so Find starts reading from wherever this call leaves the
    // cursor. Calling Find first would hand it the cursor's earlier position.
    cursor.SkipXlfnPrefix();
    FormulaNodes.FunctionDefinition definition;
    // The lookup goes to the static table on CalcEngine, which is shared by every workbook, not
    // the engine instance fetched above. A name with no definition makes the whole call return
    // null.
    if ((definition = CalcEngine.argumentTable.Find(cursor)) == null)
      return null;
    // Both bounds are inclusive. For a definition carrying 6 and 8, calls with 6, 7 or 8 arguments
    // reach the switch. Calls with 5 or 9 skip it and fall through to the ScaledRangeFunction at
    // the end.
    if (arguments.Length >= definition.minArgs && arguments.Length <= definition.maxArgs)
    {
      // Each case passes the same four values to its constructor. The cases that also pass
      // workbook.Date1904 are the ones whose node class takes the workbook's date system as a
      // fifth parameter.
      switch (definition.functionNumber)
      {
        case FormulaNodes.ATFuncNum.ACCRINT:
          // ACCRINT's node receives Date1904, so it is built with the workbook's date system flag
          // read at creation time. A later change to the flag does not reach an existing node
          // through this call.
          return new FormulaNodes.OddPeriodPriceFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ACCRINTM:
          return new FormulaNodes.AccruedInterestFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.AGGREGATE:
          // AGGREGATE gets its own node class. No value from its definition is passed on, only the
          // shared four arguments.
          return new FormulaNodes.UnimplementedThreeOrMoreFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.AMORDEGRC:
          return new FormulaNodes.ExtendedPeriodFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.AMORLINC:
          return new FormulaNodes.AmortizationFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.AVERAGEIF:
          // AVERAGEIF and AVERAGEIFS take the same four constructor values and differ only in the
          // class built.
          return new FormulaNodes.AverageRangeNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.AVERAGEIFS:
          return new FormulaNodes.ChoiceNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BAHTTEXT:
          return new FormulaNodes.UnimplementedSingleArgFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BESSELI:
          return new FormulaNodes.GammaFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BESSELJ:
          return new FormulaNodes.GammaVariantFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BESSELK:
          return new FormulaNodes.BesselKFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BESSELY:
          return new FormulaNodes.BesselYFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BETA_DIST:
          return new FormulaNodes.DistributionNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BETA_INV:
          return new FormulaNodes.InverseDistributionNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BIN2DEC:
          return new FormulaNodes.BinaryToDecimalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BIN2HEX:
          return new FormulaNodes.BaseConverter(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BIN2OCT:
          return new FormulaNodes.UnboundedOctalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BINOM_DIST:
          return new FormulaNodes.FourArgumentNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.BINOM_INV:
          return new FormulaNodes.ThreeArgumentNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CEILING_PRECISE:
          return new FormulaNodes.FloorFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CHISQ_DIST:
          return new FormulaNodes.FlaggedPairNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CHISQ_DIST_RT:
          return new FormulaNodes.PairArgumentNode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CHISQ_INV:
          return new FormulaNodes.TwoArgumentFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CHISQ_INV_RT:
          return new FormulaNodes.TwoArgumentTextFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CHISQ_TEST:
          return new FormulaNodes.ConcatenateFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.COMPLEX:
          return new FormulaNodes.ComplexFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CONFIDENCE_NORM:
          return new FormulaNodes.ThreeArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CONFIDENCE_T:
          return new FormulaNodes.StandardErrorFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CONVERT:
          return new FormulaNodes.ConvertFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.COUNTIFS:
          return new FormulaNodes.CountIfsFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.COUPDAYBS:
          return new FormulaNodes.CleanPriceAmount(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COUPDAYS:
          return new FormulaNodes.CouponDayCount(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COUPDAYSNC:
          return new FormulaNodes.AccruedDays(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COUPNCD:
          return new FormulaNodes.PreviousCouponDate(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COUPNUM:
          return new FormulaNodes.CouponCount(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COUPPCD:
          return new FormulaNodes.CouponBoundaryHelper(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.COVARIANCE_P:
          // COVARIANCE_P and COVARIANCE_S build the same class. The only difference is the
          // integer, 37 or 38, so that constant is what separates the two results inside
          // CovarianceFunction.
          return new FormulaNodes.CovarianceFunction(engine, kind, arguments, formulaNode, 37);
        case FormulaNodes.ATFuncNum.COVARIANCE_S:
          return new FormulaNodes.CovarianceFunction(engine, kind, arguments, formulaNode, 38);
        case FormulaNodes.ATFuncNum.CUBEKPIMEMBER:
          // The cube function numbers each map to a separate class, selected here only by function
          // number.
          return new FormulaNodes.UnimplementedThreeOrFourArgFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBEMEMBER:
          return new FormulaNodes.UnimplementedTwoToThreeArgFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBEMEMBERPROPERTY:
          return new FormulaNodes.UnimplementedThreeArgFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBERANKEDMEMBER:
          return new FormulaNodes.UnimplementedThreeOrFourArgAltFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBESET:
          return new FormulaNodes.UnimplementedTwoToFiveArgFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBESETCOUNT:
          return new FormulaNodes.UnimplementedSingleArgAltFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUBEVALUE:
          // CUBEVALUE builds a NumericFunction, named as it stands, with the shared four values.
          return new FormulaNodes.NumericFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUMIPMT:
          return new FormulaNodes.CumulativeInterestFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.CUMPRINC:
          return new FormulaNodes.CumulativePrincipalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DEC2BIN:
          return new FormulaNodes.BinaryFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DEC2HEX:
          return new FormulaNodes.HexFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DEC2OCT:
          return new FormulaNodes.OctalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DELTA:
          return new FormulaNodes.EqualFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DISC:
          // DISC and the coupon, price and yield cases around it all pass Date1904, so their nodes
          // get the workbook's date system flag along with their arguments.
          return new FormulaNodes.DiscountYieldRate(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.DOLLARDE:
          return new FormulaNodes.ToDecimalDollarFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DOLLARFR:
          return new FormulaNodes.ToFractionalDollarFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.DURATION:
          return new FormulaNodes.CompoundInterestRate(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.EDATE:
          return new FormulaNodes.EdateFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.EFFECT:
          return new FormulaNodes.EffectiveRate(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.EOMONTH:
          return new FormulaNodes.EomonthFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ERF:
          // ERF and ERF_PRECISE share NormalDistribution and are told apart only by the integer 59
          // or 60.
          return new FormulaNodes.NormalDistribution(engine, kind, arguments, formulaNode, 59);
        case FormulaNodes.ATFuncNum.ERF_PRECISE:
          return new FormulaNodes.NormalDistribution(engine, kind, arguments, formulaNode, 60);
        case FormulaNodes.ATFuncNum.ERFC:
          // ERFC and ERFC_PRECISE build ErfFunction with identical parameter lists and no extra
          // constant. Anything that separates them must come from kind, arguments or formulaNode.
          return new FormulaNodes.ErfFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.ERFC_PRECISE:
          return new FormulaNodes.ErfFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.EXPON_DIST:
          return new FormulaNodes.ThreeArgumentSelectFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.FACTDOUBLE:
          return new FormulaNodes.DoubleFactorialFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.F_DIST:
          return new FormulaNodes.FDistributionFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.F_DIST_RT:
          return new FormulaNodes.ChiSquareFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.F_INV:
          return new FormulaNodes.FInverseSimpleFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.F_INV_RT:
          return new FormulaNodes.ChiSquareTestFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.FLOOR_PRECISE:
          return new FormulaNodes.CeilingFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.F_TEST:
          return new FormulaNodes.FTest(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.FVSCHEDULE:
          return new FormulaNodes.FvScheduleFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.GAMMA_DIST:
          return new FormulaNodes.QuadrupleArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.GAMMA_INV:
          return new FormulaNodes.TripleArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.GAMMALN_PRECISE:
          return new FormulaNodes.UnaryArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.GCD:
          return new FormulaNodes.GcdFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.GESTEP:
          return new FormulaNodes.GreaterEqualFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.HEX2BIN:
          return new FormulaNodes.BinaryFromHexFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.HEX2DEC:
          return new FormulaNodes.DecimalFromHexFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.HEX2OCT:
          return new FormulaNodes.OctalFromHexFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.HYPGEOM_DIST:
          return new FormulaNodes.HypergeometricFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IFERROR:
          // IFERROR gets its own node with the shared four values. Whether the arguments are
          // evaluated, and in what order, is left to that class.
          return new FormulaNodes.IfErrorFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMABS:
          return new FormulaNodes.ComplexModulus(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMAGINARY:
          return new FormulaNodes.ComplexArgument(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMARGUMENT:
          return new FormulaNodes.ComplexReciprocal(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMCONJUGATE:
          return new FormulaNodes.ComplexSqrt(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMCOS:
          return new FormulaNodes.ComplexLog10(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMDIV:
          // IMDIV is one of the two-argument complex cases. Its count was checked against the
          // definition's bounds before this switch, so the node receives an array within those
          // bounds.
          return new FormulaNodes.ComplexDivide(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMEXP:
          return new FormulaNodes.ComplexLog2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMLN:
          return new FormulaNodes.ComplexCosine(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMLOG10:
          return new FormulaNodes.ComplexSine(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMLOG2:
          return new FormulaNodes.ComplexTangent(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMPOWER:
          return new FormulaNodes.PairedReferenceFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMPRODUCT:
          return new FormulaNodes.ProductFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMREAL:
          return new FormulaNodes.ValueOnlyFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMSIN:
          return new FormulaNodes.NegatedReferenceFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMSQRT:
          return new FormulaNodes.ReciprocalReferenceFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMSUB:
          return new FormulaNodes.BinaryOperatorFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.IMSUM:
          // IMSUM's definition allows up to 255 arguments, so SumFunction can receive any length
          // in that range.
          return new FormulaNodes.SumFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.INTRATE:
          return new FormulaNodes.SimpleYieldRate(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ISEVEN:
          return new FormulaNodes.IsEvenFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.ISODD:
          return new FormulaNodes.IsOddFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.LCM:
          return new FormulaNodes.LcmFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.LOGNORM_DIST:
          return new FormulaNodes.LogNormalFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.LOGNORM_INV:
          return new FormulaNodes.ArrayThreeArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.MDURATION:
          return new FormulaNodes.CompoundPresentValue(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.MODE_MULT:
          return new FormulaNodes.ModeFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.MODE_SNGL:
          return new FormulaNodes.Mode(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.MROUND:
          return new FormulaNodes.RoundedDivisionFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.MULTINOMIAL:
          return new FormulaNodes.MultinomialFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NEGBINOM_DIST:
          return new FormulaNodes.ScaledFourArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NETWORKDAYS:
          // NETWORKDAYS and NETWORKDAYS_INTL build different classes, and both take the Date1904
          // flag.
          return new FormulaNodes.NetworkDaysFixedWeekendFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.NETWORKDAYS_INTL:
          return new FormulaNodes.NetworkDaysIntlFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.NOMINAL:
          return new FormulaNodes.NominalRate(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NORM_DIST:
          return new FormulaNodes.FourArgumentFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NORM_INV:
          return new FormulaNodes.ThreeArgumentFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NORM_S_DIST:
          return new FormulaNodes.ConditionalTwoArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.NORM_S_INV:
          return new FormulaNodes.SingleArgumentFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.OCT2BIN:
          return new FormulaNodes.BinaryFromOctalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.OCT2DEC:
          return new FormulaNodes.DecimalFromOctalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.OCT2HEX:
          return new FormulaNodes.HexFromOctalFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.ODDFPRICE:
          return new FormulaNodes.OddLastPriceFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ODDFYIELD:
          return new FormulaNodes.OddLastYieldFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ODDLPRICE:
          return new FormulaNodes.BondYieldFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.ODDLYIELD:
          return new FormulaNodes.SecurityFunctions(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.PERCENTILE_EXC:
          // PERCENTILE_EXC, PERCENTILE_INC, QUARTILE_EXC and QUARTILE_INC all build
          // PercentileFunction. They are separated only by the integers 126, 127, 134 and 135
          // passed here.
          return new FormulaNodes.PercentileFunction(engine, kind, arguments, formulaNode, 126);
        case FormulaNodes.ATFuncNum.PERCENTILE_INC:
          return new FormulaNodes.PercentileFunction(engine, kind, arguments, formulaNode, 127);
        case FormulaNodes.ATFuncNum.PERCENTRANK_EXC:
          // PERCENTRANK_EXC and PERCENTRANK_INC share PercentRankFunction and are separated by 128
          // and 129.
          return new FormulaNodes.PercentRankFunction(engine, kind, arguments, formulaNode, 128);
        case FormulaNodes.ATFuncNum.PERCENTRANK_INC:
          return new FormulaNodes.PercentRankFunction(engine, kind, arguments, formulaNode, 129);
        case FormulaNodes.ATFuncNum.POISSON_DIST:
          return new FormulaNodes.ThreeArgumentLookupFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.PRICE:
          return new FormulaNodes.PeriodicPriceFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.PRICEDISC:
          return new FormulaNodes.DiscountedSecurityPrice(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.PRICEMAT:
          return new FormulaNodes.DollarDecimalPrice(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.QUARTILE_EXC:
          return new FormulaNodes.PercentileFunction(engine, kind, arguments, formulaNode, 134);
        case FormulaNodes.ATFuncNum.QUARTILE_INC:
          return new FormulaNodes.PercentileFunction(engine, kind, arguments, formulaNode, 135);
        case FormulaNodes.ATFuncNum.QUOTIENT:
          return new FormulaNodes.QuotientFunction2(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.RANDBETWEEN:
          return new FormulaNodes.RandBetweenFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.RANK_AVG:
          // RANK_AVG and RANK_EQ share RankFunction and are separated by 138 and 139.
          return new FormulaNodes.RankFunction(engine, kind, arguments, formulaNode, 138);
        case FormulaNodes.ATFuncNum.RANK_EQ:
          return new FormulaNodes.RankFunction(engine, kind, arguments, formulaNode, 139);
        case FormulaNodes.ATFuncNum.RECEIVED:
          return new FormulaNodes.BillEquivalentPrice(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.SERIESSUM:
          return new FormulaNodes.SeriesSumFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.SQL_REQUEST:
          return new FormulaNodes.LimitedNumericFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.SQRTPI:
          return new FormulaNodes.SqrtPiFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.STDEV_P:
          // STDEV_P, STDEV_S, VAR_P and VAR_S all build DeviationFunction. They are separated by
          // 144, 145, 156 and 157, so changing one of these integers changes which case the node
          // handles.
          return new FormulaNodes.DeviationFunction(engine, kind, arguments, formulaNode, 144);
        case FormulaNodes.ATFuncNum.STDEV_S:
          return new FormulaNodes.DeviationFunction(engine, kind, arguments, formulaNode, 145);
        case FormulaNodes.ATFuncNum.SUMIFS:
          return new FormulaNodes.SumIfsFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.TBILLEQ:
          return new FormulaNodes.TreasuryBillEquivalentYield(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.TBILLPRICE:
          return new FormulaNodes.TreasuryBillPrice(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.TBILLYIELD:
          return new FormulaNodes.TreasuryBillYield(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.T_DIST:
          return new FormulaNodes.CumulativeThreeArgumentFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.T_DIST_2T:
          return new FormulaNodes.PowerFunction3(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.T_DIST_RT:
          return new FormulaNodes.SignedPowerFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.T_INV:
          return new FormulaNodes.SymmetricPowerFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.T_INV_2T:
          return new FormulaNodes.CalcPowerFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.T_TEST:
          return new FormulaNodes.TTest(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.VAR_P:
          return new FormulaNodes.DeviationFunction(engine, kind, arguments, formulaNode, 156);
        case FormulaNodes.ATFuncNum.VAR_S:
          return new FormulaNodes.DeviationFunction(engine, kind, arguments, formulaNode, 157);
        case FormulaNodes.ATFuncNum.WEEKNUM:
          // WEEKNUM takes the Date1904 flag, so its node knows the workbook's date system.
          return new FormulaNodes.ArgumentCountFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.WEIBULL_DIST:
          return new FormulaNodes.FourParameterFunction(engine, kind, arguments, formulaNode);
        case FormulaNodes.ATFuncNum.WORKDAY:
          return new FormulaNodes.WorkdayFixedWeekendFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.WORKDAY_INTL:
          // WORKDAY_INTL builds NetworkDaysFunction, not the class used for NETWORKDAYS_INTL.
          // Names here are kept as they stand, and the class built is what decides the behaviour.
          return new FormulaNodes.NetworkDaysFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.XIRR:
          return new FormulaNodes.YearFrac(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.XNPV:
          return new FormulaNodes.XnpvFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.YEARFRAC:
          return new FormulaNodes.DaySpanAmount(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.YIELD:
          return new FormulaNodes.OddFirstPriceFunction(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.YIELDDISC:
          return new FormulaNodes.SimpleInterestRate(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.YIELDMAT:
          return new FormulaNodes.TreasuryBillYield2(engine, kind, arguments, formulaNode, workbook.Date1904);
        case FormulaNodes.ATFuncNum.Z_TEST:
          return new FormulaNodes.ZTest(engine, kind, arguments, formulaNode);
        // A function number that has a definition and an in-range count, but no case here, yields
        // null. This is the same result as an unknown name or a disabled feature.
        default:
          return null;
      }
    }
    // Reached only when the count is outside the definition's bounds. For example, ACCRINT with 5
    // or 9 arguments gets a ScaledRangeFunction that receives the definition itself, so this path
    // returns a node rather than null.
    return new FormulaNodes.ScaledRangeFunction(engine, kind, arguments, formulaNode, definition);
  }

  /// <summary>
  /// Returns the entry at index from ArgCountTableB when DateHelper.IsLeapYear(value) is true, and
  /// from ArgCountTableA otherwise. Both tables are indexed by the same index, so it must be valid
  /// for whichever table is chosen.
  /// </summary>
  private static int ReadMinArgCount(int value, int index)
  {
    return !DateHelper.IsLeapYear(value) ? FormulaNodes.ArgCountTableA[index] : FormulaNodes.ArgCountTableB[index];
  }

  /// <summary>
  /// Same selection as ReadMinArgCount, except that the choice between the two tables uses
  /// DateHelper.IsLeapYear1900. For a value where the two predicates disagree, the two methods read
  /// from different tables at the same index.
  /// </summary>
  private static int ReadMaxArgCount(int value, int index)
  {
    return !DateHelper.IsLeapYear1900(value) ? FormulaNodes.ArgCountTableA[index] : FormulaNodes.ArgCountTableB[index];
  }

  /// <summary>
  /// Tries to parse a comparison at the start of buffer. On success, the parsed kind is stored in
  /// kind and buffer is cut down to the characters after what was read. On failure it returns false
  /// and this method does not trim buffer.
  /// </summary>
  internal static bool TryReadFormulaToken(
    CalculationSettings settings,
    ref CharBuffer buffer,
    ref FormulaNodes.ArgumentTypes.FunctionKind kind)
  {
    // The cursor is built over settings and the current buffer. Its position after parsing is what
    // decides how much is cut off.
    FormulaCursor cursor = new FormulaCursor(settings, buffer);
    // kind is passed by ref, so the caller's variable receives whatever TryParseComparison writes
    // into it, including on the failing path.
    if (!cursor.TryParseComparison(ref kind))
      return false;
    // Passes the count of characters left after the cursor position. With a length of 10 and a
    // position of 3, that count is 7. A position of 0 passes the full length, and a position equal
    // to the length passes 0.
    buffer.KeepRight(buffer.Length() - cursor.GetPosition());
    return true;
  }
}
