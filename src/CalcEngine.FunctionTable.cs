/*
 * Fills CalcEngine's static function tables once, from the static constructor that C# runs before
 * the type is first used. It first builds shared ArgumentKind arrays, including two long
 * Reference/Value pair arrays grown from a list. It then adds rows keyed by FormulaNodes.ATFuncNum
 * to argumentTable, and rows with plain numeric ids through RegisterRule. Every row passes a
 * minimum count, a maximum count, two ArgumentKind values and an array of kinds for the leading
 * argument positions. The order matters: the arrays and argumentTable must exist before any row
 * uses them, and FormulaNodes.RegisterArgumentCounts runs last, taking argumentTable by ref once
 * all AddFunction rows are in it.
 */
using System.Collections.Generic;

internal sealed partial class CalcEngine : CalcBase
{
    /// <summary>
    /// C# runs a static constructor at most once, before the first instance is created or any
    /// static member is used, so the tables are built once, up front. If a call in here throws, the
    /// type fails to initialize and each later use of CalcEngine raises
    /// TypeInitializationException. A bad row here therefore stops the whole engine, not just one
    /// function.
    /// </summary>
    static CalcEngine()
    {
        IsBusy = false;
        // noArguments is one empty array that every row without per-position kinds passes in. It
        // has to be assigned before the first AddFunction call. Otherwise those rows would receive
        // null, the default of an unassigned static array field, instead of an empty array.
        noArguments = new ArgumentKind[0];
        // calcLevels lists const_1 to const_10 in ascending order, so calcLevels[0] is const_1 and
        // calcLevels[9] is const_10.
        calcLevels = new CalcLevel[]
        {
            CalcLevel.const_1,
            CalcLevel.const_2,
            CalcLevel.const_3,
            CalcLevel.const_4,
            CalcLevel.const_5,
            CalcLevel.const_6,
            CalcLevel.const_7,
            CalcLevel.const_8,
            CalcLevel.const_9,
            CalcLevel.const_10
        };
        // FunctionTable gets 383 slots, with valid indices 0 to 382. The numeric ids passed to
        // RegisterRule below run from 0 up to 0x17e = 382, so the largest id equals the last
        // index. An id of 383 or more would fall past the end of this array if it were used as an
        // index.
        FunctionTable = new FormulaNodes.FunctionBase[383];
        // functionsByName is set to the default value of FunctionBaseTable before any row is
        // registered.
        functionsByName = default(FormulaNodes.FunctionBase.FunctionBaseTable);

        // messageArray2 to messageArray15 are per-position kind arrays that several rows share.
        // For example, messageArray15 serves twelve numeric ids, and messageArray7 serves six
        // ATFuncNum rows and seven numeric ids. Each is one array object passed to several calls,
        // so changing an element changes the input of every row that names it. messageArray2 is
        // the only one holding Array entries and is used by ids 0x13c and 0x13d.
        ArgumentKind[] messageArray2 = new ArgumentKind[]
        {  
            ArgumentKind.Array, ArgumentKind.Array
        };
        // messageArray3, messageArray4 and messageArray5 hold one, two and three const_11 entries.
        // messageArray3 serves Z_TEST and ids 0x1d, 0x3d and 0x3e. messageArray4 serves T_TEST and
        // ids 0x31, 0x33 and 0xfc. messageArray5 serves ids 50 and 0x34.
        ArgumentKind[] messageArray3 = new ArgumentKind[]
        { 
            ArgumentKind.const_11
        };
        ArgumentKind[] messageArray4 = new ArgumentKind[]
        {   
            ArgumentKind.const_11, ArgumentKind.const_11
        };
        ArgumentKind[] messageArray5 = new ArgumentKind[]
        {  
            ArgumentKind.const_11, ArgumentKind.const_11, ArgumentKind.const_11
        };
        // messageArray6, a single const_7, is used by IFERROR and by ids 1 and 100. All three use
        // Reference as their fifth value, but they accept 2 to 2, 2 to 3 and 2 to 255 arguments.
        ArgumentKind[] messageArray6 = new ArgumentKind[]
        {  
            ArgumentKind.const_7
        };
        // messageArray7 sets only the first position to Any. Every row using it has a minimum of
        // 2, so every call that meets the minimum has at least one argument past the array's
        // single entry.
        ArgumentKind[] messageArray7 = new ArgumentKind[]
        {          
            ArgumentKind.Any
        };
        // messageArray8, one Reference, is used by id 0x4e, which takes 3 to 5 arguments, and by
        // id 0x15a, which takes exactly 2.
        ArgumentKind[] messageArray8 = new ArgumentKind[]
        {          
            ArgumentKind.Reference
        };
        // messageArray9 lists Reference then Value. It is used by AVERAGEIF and id 0x159, and both
        // rows pass the same five values after their key: 2, 3, Value, Reference and this array.
        ArgumentKind[] messageArray9 = new ArgumentKind[]
        {          
            ArgumentKind.Reference, ArgumentKind.Value
        };
        // messageArray10, one Value, serves ids 11, 0x1c, 0x7d, 0x135 and 0x158. Their fifth
        // values differ: Any, const_11, Reference, Array and Reference.
        ArgumentKind[] messageArray10 = new ArgumentKind[]
        {          
            ArgumentKind.Value
        };
        // messageArray11 lists three Value entries for NETWORKDAYS_INTL and WORKDAY_INTL. Both
        // accept up to 4 arguments, so a fourth argument falls past the array.
        ArgumentKind[] messageArray11 = new ArgumentKind[]
        {           
            ArgumentKind.Value, ArgumentKind.Value, ArgumentKind.Value
        };
        // messageArray12, which lists Value then Any, is used by id 0x40 alone.
        ArgumentKind[] messageArray12 = new ArgumentKind[]
        {           
            ArgumentKind.Value, ArgumentKind.Any
        };
        // messageArray13 lists Value then Reference. It serves RANK_AVG, RANK_EQ and id 0xd8,
        // which all pass counts of 2 to 3 and Value for both kinds.
        ArgumentKind[] messageArray13 = new ArgumentKind[]
        {         
            ArgumentKind.Value, ArgumentKind.Reference
        };
        // messageArray14 has three entries, but ids 0x65 and 0x66 accept up to 4 arguments, so a
        // fourth argument falls past the array.
        ArgumentKind[] messageArray14 = new ArgumentKind[]
        {      
            ArgumentKind.Value, ArgumentKind.Reference, ArgumentKind.Reference
        };
        // messageArray15 has two entries, while every row using it takes exactly 3 arguments, so
        // the third argument always falls past the array.
        ArgumentKind[] messageArray15 = new ArgumentKind[]
        {          
            ArgumentKind.Reference, ArgumentKind.const_6
        };
        // argumentTable is given the default value of its type before any AddFunction call. The
        // rows below build on that starting value, and the same field is handed by ref to
        // FormulaNodes.RegisterArgumentCounts at the end.
        argumentTable = default(FormulaNodes.FunctionDefinition.ArgumentTable);
        // The initial capacity of 256 is one more than the 255 entries the list ends up holding,
        // so List<T> never has to grow its backing array while it is being filled.
        List<ArgumentKind> list = new List<ArgumentKind>(256);
        // This seed Reference becomes the leading position of rangeValuePairs. RemoveAt(0) drops
        // it again before messageArray18 is taken.
        list.Add(ArgumentKind.Reference);
        // The loop runs 0x7f = 127 times and adds two kinds each time, so with the seed entry
        // above the list holds 1 + 127 * 2 = 255 kinds. The pattern is Reference, then
        // Reference/Value pairs. If the loop bound changes, the maximum counts of AVERAGEIFS,
        // SUMIFS and COUNTIFS change with it, because they read the array lengths.
        for (int i = 0; i < 0x7f; i++)
        {
            list.Add(ArgumentKind.Reference);
            list.Add(ArgumentKind.Value);
        }
        // List<T>.ToArray returns a new array, so rangeValuePairs keeps all 255 entries after the
        // list is shortened next. Taking this copy after the RemoveAt instead would lose the
        // leading Reference and change the maximum count of AVERAGEIFS and SUMIFS to 254.
        ArgumentKind[] rangeValuePairs = list.ToArray();
        // Removing only the seed entry leaves 254 kinds that start directly on a pair: Reference,
        // Value, Reference, Value and so on. This is 127 complete pairs for functions that have
        // no leading extra argument.
        list.RemoveAt(0);
        // This second copy is 254 entries long and shares no storage with rangeValuePairs. The
        // list is not used after this line.
        ArgumentKind[] messageArray18 = list.ToArray();
        // The arguments are, in order: function, minimum count, maximum count, two ArgumentKind
        // values, and an array of kinds for the leading argument positions. AVERAGEIF takes 2 or 3
        // arguments, and messageArray9 lists Reference then Value for the first two.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.AVERAGEIF,       2,   3  , ArgumentKind.Value, ArgumentKind.Reference, messageArray9);
        // AVERAGEIFS accepts 3 to 255 arguments, where the upper bound is rangeValuePairs.Length.
        // Its minimum of 3 is the leading argument plus one pair. Seven arguments map to
        // Reference, Reference, Value, Reference, Value, Reference, Value: the leading argument
        // followed by three pairs.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.AVERAGEIFS,      3,   rangeValuePairs.Length, ArgumentKind.Value, ArgumentKind.Value, rangeValuePairs);
        // BETA_DIST accepts 4, 5 or 6 arguments, and BETA_INV accepts 3, 4 or 5. With noArguments,
        // no position has its own listed kind.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.BETA_DIST,       4,   6  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.BETA_INV,        3,   5  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // BINOM_DIST and BINOM_INV take a fixed count, with the minimum equal to the maximum, as
        // many rows that follow do.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.BINOM_DIST,      4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.BINOM_INV,       3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CEILING_PRECISE, 1,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CHISQ_DIST,      3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CHISQ_DIST_RT,   2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CHISQ_INV,       2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CHISQ_INV_RT,    2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // CHISQ_TEST, COVARIANCE_P, COVARIANCE_S and F_TEST take exactly two arguments. They are
        // the only ATFuncNum rows whose fifth value is Array.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CHISQ_TEST,      2,   2  , ArgumentKind.Value, ArgumentKind.Array, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CONFIDENCE_NORM, 3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CONFIDENCE_T,    3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // COUNTIFS uses messageArray18, which has no leading slot, so its minimum of 2 is exactly
        // one pair. Its maximum is 254, the length of that array. Example: five arguments would
        // take the kinds Reference, Value, Reference, Value, Reference.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.COUNTIFS,        2,   messageArray18.Length, ArgumentKind.Value, ArgumentKind.Value, messageArray18);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.COVARIANCE_P,    2,   2  , ArgumentKind.Value, ArgumentKind.Array, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.COVARIANCE_S,    2,   2  , ArgumentKind.Value, ArgumentKind.Array, noArguments);
        // The CUBE rows use Value for both kinds and differ only in their counts. For example,
        // CUBESET takes 2 to 5 arguments and CUBESETCOUNT takes exactly 1.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBEKPIMEMBER,   3,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBEMEMBER,     2,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBEMEMBERPROPERTY, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBERANKEDMEMBER, 3, 4 , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBESET,         2,   5  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBESETCOUNT,    1,   1  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // CUBEVALUE accepts 1 to 255 arguments but keeps Value as its fifth value. MODE_*, STDEV_*
        // and VAR_* instead pair their open range of 1 to 254 with Any.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.CUBEVALUE,       1,   255, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.ERF_PRECISE,     1,   1  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.ERFC_PRECISE,    1,   1  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.EXPON_DIST,      3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.F_DIST,          4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.F_DIST_RT,       3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.F_INV,           3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.F_INV_RT,        3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.F_TEST,          2,   2  , ArgumentKind.Value, ArgumentKind.Array, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.FLOOR_PRECISE,   1,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.GAMMA_DIST,      4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.GAMMA_INV,       3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.GAMMALN_PRECISE, 1,   1  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.HYPGEOM_DIST,    5,   5  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // IFERROR's array lists only its first position, const_7, so the second of its two
        // arguments is not covered by the array.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.IFERROR,         2,   2  , ArgumentKind.Value, ArgumentKind.Reference, messageArray6);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.LOGNORM_DIST,    4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.LOGNORM_INV,     3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // MODE_MULT, MODE_SNGL, STDEV_* and VAR_* accept 1 to 254 arguments and differ from the
        // scalar statistics rows only in the fifth kind, Any.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.MODE_MULT,       1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.MODE_SNGL,       1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NEGBINOM_DIST,   4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // NETWORKDAYS_INTL and WORKDAY_INTL are the only ATFuncNum rows with const_11 as the fifth
        // value. Both accept 2 to 4 arguments.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NETWORKDAYS_INTL,2,   4  , ArgumentKind.Value, ArgumentKind.const_11, messageArray11);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NORM_DIST,       4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NORM_INV,        3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NORM_S_DIST,     2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.NORM_S_INV,      1,   1  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // The PERCENTILE, PERCENTRANK and QUARTILE rows share messageArray7. The _EXC and _INC
        // variant of each name is registered identically, and only PERCENTRANK allows a third
        // argument.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.PERCENTILE_EXC,  2,   2  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.PERCENTILE_INC,  2,   2  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.PERCENTRANK_EXC, 2,   3  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.PERCENTRANK_INC, 2,   3  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.POISSON_DIST,    3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.QUARTILE_EXC,    2,   2  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.QUARTILE_INC,    2,   2  , ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        // RANK_AVG and RANK_EQ are registered the same way, with 2 or 3 arguments. The third
        // argument falls past the two entries of messageArray13.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.RANK_AVG,        2,   3  , ArgumentKind.Value, ArgumentKind.Value, messageArray13);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.RANK_EQ,         2,   3  , ArgumentKind.Value, ArgumentKind.Value, messageArray13);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.STDEV_P,         1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.STDEV_S,         1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // SUMIFS uses the same layout and limits as AVERAGEIFS (3 to 255). Example: five arguments
        // take the kinds Reference, Reference, Value, Reference, Value, which is the leading
        // argument followed by two pairs.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.SUMIFS,          3,   rangeValuePairs.Length, ArgumentKind.Value, ArgumentKind.Value, rangeValuePairs);
        // T_DIST takes exactly 3 arguments, while T_DIST_2T, T_DIST_RT, T_INV and T_INV_2T take
        // exactly 2.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_DIST,          3,   3  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_DIST_2T,       2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_DIST_RT,       2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_INV,           2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_INV_2T,        2,   2  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // T_TEST requires 4 arguments, but messageArray4 lists kinds only for the first two.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.T_TEST,          4,   4  , ArgumentKind.Value, ArgumentKind.Value, messageArray4);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.VAR_P,           1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.VAR_S,           1,   254, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.WEIBULL_DIST,    4,   4  , ArgumentKind.Value, ArgumentKind.Value, noArguments);
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.WORKDAY_INTL,    2,   4  , ArgumentKind.Value, ArgumentKind.const_11, messageArray11);
        // Z_TEST takes 2 or 3 arguments, and messageArray3 lists only the first. It is the last
        // AddFunction row; the RegisterRule rows follow.
        argumentTable.AddFunction(FormulaNodes.ATFuncNum.Z_TEST,          2,   3  , ArgumentKind.Value, ArgumentKind.Value, messageArray3);
        // RegisterRule takes the same six values as AddFunction, with a number as its first value
        // instead of an ATFuncNum. Id 0xff = 255 is registered first, out of numeric order. It is
        // the only open-ended row with a minimum of 0, so it accepts anywhere from 0 to 255
        // arguments. From id 0 on, the ids rise in order, apart from 0xcc, which sits between 13
        // and 14.
        CalcEngine.RegisterRule(0xff, 0, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Id 0 and ids 4 to 7 all take the same shape: 1 to 255 arguments, Value and Any, and no
        // per-position kinds. Many later ids repeat it.
        CalcEngine.RegisterRule(0, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Id 1 is registered like IFERROR, except that it accepts a third argument.
        CalcEngine.RegisterRule(1, 2, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray6);
        CalcEngine.RegisterRule(2, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(3, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(4, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(5, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(6, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(7, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Ids 8 and 9 take either no argument or one, with Reference as the fifth value.
        CalcEngine.RegisterRule(8, 0, 1, ArgumentKind.Value, ArgumentKind.Reference, noArguments);
        CalcEngine.RegisterRule(9, 0, 1, ArgumentKind.Value, ArgumentKind.Reference, noArguments);
        // Id 10 takes exactly zero arguments, as do ids 0x13, 0x22, 0x23, 0x3f, 0x4a and 0xdd. For
        // these rows both counts are 0 and the per-position array is the empty noArguments.
        CalcEngine.RegisterRule(10, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 11 needs at least 2 arguments and accepts up to 255. messageArray10 gives Value to
        // the first argument, and Any is the fifth value.
        CalcEngine.RegisterRule(11, 2, 0xff, ArgumentKind.Value, ArgumentKind.Any, messageArray10);
        CalcEngine.RegisterRule(12, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(13, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0xcc = 204 is placed here, next to id 13, rather than in numeric order. It is
        // registered with the same values as id 13: 1 to 2 arguments, Value and Value.
        CalcEngine.RegisterRule(0xcc, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 14 accepts 1 to 3 arguments, and the one-argument rows from 15 to 0x1a that follow
        // all use Value for both kinds.
        CalcEngine.RegisterRule(14, 1, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(15, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x10, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x13, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(20, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x15, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x16, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x17, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x18, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x19, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x1a, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x1b, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x1c accepts 2 or 3 arguments. messageArray10 gives the first argument Value, and the
        // fifth value is const_11.
        CalcEngine.RegisterRule(0x1c, 2, 3, ArgumentKind.Value, ArgumentKind.const_11, messageArray10);
        // This is one of the few rows whose result kind is Reference instead of Value. It also
        // pairs a const_13 kind with a one-entry per-position array.
        CalcEngine.RegisterRule(0x1d, 1, 4, ArgumentKind.Reference, ArgumentKind.const_13, messageArray3);
        CalcEngine.RegisterRule(30, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x1f, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x20, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x21, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x22, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x23, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x24, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x25, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x26, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x27, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 40 through 0x2f (except 0x2e) and 0xbd, 0xc3, 0xc4, 0xc7 and 0xeb all take exactly 3
        // arguments. They share messageArray15, which fixes the kinds of the first two positions
        // as Reference and const_6.
        CalcEngine.RegisterRule(40, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x29, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x2a, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x2b, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x2c, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x2d, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0x2e, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x2f, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        // The call for id 0x30 is spread over several lines but passes the same six values in the
        // same order as the single-line calls: exactly 2 arguments, Value, Value and noArguments.
        CalcEngine.RegisterRule(
            0x30, 
            2, 
            2, 
            ArgumentKind.Value, 
            ArgumentKind.Value, 
            noArguments);
        // Ids 0x31 through 0x34 use Array as the result kind. They alternate between
        // messageArray4 (two positions) and messageArray5 (three positions), while all accept 1 to
        // 4 arguments.
        CalcEngine.RegisterRule(0x31, 1, 4, ArgumentKind.Array, ArgumentKind.const_6, messageArray4);
        CalcEngine.RegisterRule(50, 1, 4, ArgumentKind.Array, ArgumentKind.const_6, messageArray5);
        CalcEngine.RegisterRule(0x33, 1, 4, ArgumentKind.Array, ArgumentKind.const_6, messageArray4);
        CalcEngine.RegisterRule(0x34, 1, 4, ArgumentKind.Array, ArgumentKind.const_6, messageArray5);
        // Ids 0x38 to 0x3b accept 3 to 5 arguments and id 60 accepts 3 to 6, all with Value kinds
        // and no per-position array.
        CalcEngine.RegisterRule(0x38, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x39, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x3a, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x3b, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(60, 3, 6, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 0x3d and 0x3e both use messageArray3, whose single const_11 entry covers the first
        // position. A call to id 0x3d always has two more arguments past it, while id 0x3e with
        // one argument is covered entirely.
        CalcEngine.RegisterRule(0x3d, 3, 3, ArgumentKind.Value, ArgumentKind.Value, messageArray3);
        CalcEngine.RegisterRule(0x3e, 1, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray3);
        CalcEngine.RegisterRule(0x3f, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // This row takes 2 or 3 arguments. messageArray12 sets the first to Value and the second
        // to Any, and the fifth kind, const_15, appears in only a few rows.
        CalcEngine.RegisterRule(0x40, 2, 3, ArgumentKind.Value, ArgumentKind.const_15, messageArray12);
        CalcEngine.RegisterRule(0x41, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x42, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x43, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x44, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x45, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x46, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x47, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x48, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x49, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x4a, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x4b takes one argument with Reference as the fifth value, and ids 0x4c and 0x4d take
        // one argument with const_11.
        CalcEngine.RegisterRule(0x4b, 1, 1, ArgumentKind.Value, ArgumentKind.Reference, noArguments);
        CalcEngine.RegisterRule(0x4c, 1, 1, ArgumentKind.Value, ArgumentKind.const_11, noArguments);
        CalcEngine.RegisterRule(0x4d, 1, 1, ArgumentKind.Value, ArgumentKind.const_11, noArguments);
        // Id 0x4e shares Reference and const_13 as its fourth and fifth values with ids 0x1d and
        // 0x94, the only three rows that use const_13. It takes 3 to 5 arguments, and
        // messageArray8 lists Reference for the first.
        CalcEngine.RegisterRule(0x4e, 3, 5, ArgumentKind.Reference, ArgumentKind.const_13, messageArray8);
        CalcEngine.RegisterRule(0x52, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x53 is the only row with const_10 as its fifth value, and id 0x56 on the next line
        // is the only one with const_8.
        CalcEngine.RegisterRule(0x53, 1, 1, ArgumentKind.Array, ArgumentKind.const_10, noArguments);
        CalcEngine.RegisterRule(0x56, 1, 1, ArgumentKind.Value, ArgumentKind.const_8, noArguments);
        CalcEngine.RegisterRule(0x61, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x62, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x63, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 100 uses the same fifth value and per-position array as IFERROR and id 1, but accepts
        // 2 to 255 arguments.
        CalcEngine.RegisterRule(100, 2, 0xff, ArgumentKind.Value, ArgumentKind.Reference, messageArray6);
       // Ids 0x65 and 0x66 take 3 or 4 arguments. messageArray14 gives Value for the first
       // position and Reference for the next two.
       CalcEngine.RegisterRule(0x65, 3, 4, ArgumentKind.Value, ArgumentKind.Value, messageArray14);
        CalcEngine.RegisterRule(0x66, 3, 4, ArgumentKind.Value, ArgumentKind.Value, messageArray14);
        // Id 0x69 takes exactly one argument but uses Any as its fifth value, while the
        // neighbouring one-argument rows use Value.
        CalcEngine.RegisterRule(0x69, 1, 1, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x6d, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x6f, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x70, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x71, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x72, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x73, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x74, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x75, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x76, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x77 takes exactly 4 arguments, and id 120 takes 3 or 4.
        CalcEngine.RegisterRule(0x77, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(120, 3, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x79, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x7c, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x7d takes 1 or 2 arguments. messageArray10 gives the first argument Value, and the
        // fifth value is Reference.
        CalcEngine.RegisterRule(0x7d, 1, 2, ArgumentKind.Value, ArgumentKind.Reference, messageArray10);
        CalcEngine.RegisterRule(0x7e, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x7f, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x80, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x81, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 130 and 0x83 take one argument. Together with id 0x40, they are the three rows using
        // const_15 as the fifth value.
        CalcEngine.RegisterRule(130, 1, 1, ArgumentKind.Value, ArgumentKind.const_15, noArguments);
        CalcEngine.RegisterRule(0x83, 1, 1, ArgumentKind.Value, ArgumentKind.const_15, noArguments);
        CalcEngine.RegisterRule(140, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x8d, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 0x8e, 0x8f and 0x90 take 3, 4 and 4 to 5 arguments, all with Value kinds.
        CalcEngine.RegisterRule(0x8e, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x8f, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x90, 4, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x94 takes 1 or 2 arguments with Reference and const_13 but passes noArguments, while
        // ids 0x1d and 0x4e pass per-position arrays.
        CalcEngine.RegisterRule(0x94, 1, 2, ArgumentKind.Reference, ArgumentKind.const_13, noArguments);
        // Id 150 is another row with 1 to 255 arguments and Any.
        CalcEngine.RegisterRule(150, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0xa2, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0xa3 takes one argument with Array as its fifth value but Value as its fourth, while
        // ids 0xa4 and 0xa5 that follow use Array for both.
        CalcEngine.RegisterRule(0xa3, 1, 1, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        // Ids 0xa4 and 0xa5 use Array both as the result kind and as the fifth kind.
        CalcEngine.RegisterRule(0xa4, 1, 1, ArgumentKind.Array, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0xa5, 2, 2, ArgumentKind.Array, ArgumentKind.Array, noArguments);
        // Ids 0xa7 and 0xa8 accept 4 to 6 arguments.
        CalcEngine.RegisterRule(0xa7, 4, 6, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xa8, 4, 6, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 0xa9 and 0xb7 are open-ended rows with 1 to 255 arguments and Any.
        CalcEngine.RegisterRule(0xa9, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0xb7, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0xb8, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xbd, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(190, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xc1, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0xc2, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0xc3, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0xc4, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0xc5, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xc6, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xc7, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        // Ids 0xcd and 0xce accept 2 or 3 arguments, and id 0xcf takes exactly 4.
        CalcEngine.RegisterRule(0xcd, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xce, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xcf, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd0, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd1, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(210, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd3, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd4, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd5, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd6, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xd7, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0xd8 is registered exactly like RANK_AVG and RANK_EQ: 2 or 3 arguments, Value, Value
        // and messageArray13.
        CalcEngine.RegisterRule(0xd8, 2, 3, ArgumentKind.Value, ArgumentKind.Value, messageArray13);
        // Id 0xdb accepts 2 to 5 arguments.
        CalcEngine.RegisterRule(0xdb, 2, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(220, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xdd, 0, 0, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0xde needs at least 5 arguments and accepts up to 7. Its minimum of 5 is the highest
        // of any RegisterRule row.
        CalcEngine.RegisterRule(0xde, 5, 7, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xe3, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // This row allows up to 255 arguments but uses Array as its fifth kind instead of the
        // Any used by most open-ended rows.
        CalcEngine.RegisterRule(0xe4, 1, 0xff, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        // Ids 0xe5 to 0xea each take exactly one argument, with Value for both kinds.
        CalcEngine.RegisterRule(0xe5, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(230, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xe7, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xe8, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xe9, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xea, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0xeb, 3, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray15);
        CalcEngine.RegisterRule(0xf4, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0xf7 accepts 4 or 5 arguments, after id 0xf4, which takes one.
        CalcEngine.RegisterRule(0xf7, 4, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // This row uses Array as the result kind and Reference as the fifth kind, with
        // messageArray4 giving const_11 for both of its exactly two arguments.
        CalcEngine.RegisterRule(0xfc, 2, 2, ArgumentKind.Array, ArgumentKind.Reference, messageArray4);
        CalcEngine.RegisterRule(0x105, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x10b accepts 2 or 3 arguments, and id 0x10d is open-ended with Any.
        CalcEngine.RegisterRule(0x10b, 2, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x10d, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Ids 270 and 0x110 accept 3 to 5 arguments, and id 0x10f between them takes exactly one.
        CalcEngine.RegisterRule(270, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x10f, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x110, 3, 5, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // From 0x111 to 0x12e, every id takes a fixed count between 1 and 4, with Value kinds and
        // no per-position array.
        CalcEngine.RegisterRule(0x111, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x112, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x113, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x114, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x115, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x116, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x117, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(280, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x119, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11a, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11b, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11c, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11d, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 0x11e, 0x121, 0x125 and 0x12e in this run take 4 arguments, the largest count in it.
        CalcEngine.RegisterRule(0x11e, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x11f, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x120, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x121, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(290, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x123, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x124, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x125, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x126, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x127, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x128, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x129, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12a, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12b, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12c, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12d, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x12e, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Ids 0x12f through 0x13b mostly take exactly two arguments with Array as the fifth
        // kind. The exception is 0x135, which takes three and adds messageArray10 for the first
        // position.
        CalcEngine.RegisterRule(0x12f, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x130, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x131, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x132, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x133, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x134, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        // Id 0x135's messageArray10 covers the first of its three arguments; the other two fall
        // past the array.
        CalcEngine.RegisterRule(0x135, 3, 3, ArgumentKind.Value, ArgumentKind.Array, messageArray10);
        CalcEngine.RegisterRule(310, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x137, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x138, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x139, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x13a, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x13b, 2, 2, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        // messageArray2 sets the first two positions to Array, while these rows take 4 and 3–4
        // arguments respectively.
        CalcEngine.RegisterRule(0x13c, 4, 4, ArgumentKind.Value, ArgumentKind.Value, messageArray2);
        // Id 0x13d may take 3 arguments, leaving one past the two Array entries, or 4, leaving two
        // past them. Id 0x13c always leaves two.
        CalcEngine.RegisterRule(0x13d, 3, 4, ArgumentKind.Value, ArgumentKind.Value, messageArray2);
       // Ids 0x13e to 0x143 form a run of six rows with 1 to 255 arguments and Any.
       CalcEngine.RegisterRule(0x13e, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x13f, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(320, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x141, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x142, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x143, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Ids 0x144 through 0x14b mostly share messageArray7, which sets the first position to
        // Any. Some rows accept 2 or 3 arguments and others exactly 2.
        CalcEngine.RegisterRule(0x144, 2, 3, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        CalcEngine.RegisterRule(0x145, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        CalcEngine.RegisterRule(0x146, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        CalcEngine.RegisterRule(0x147, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        CalcEngine.RegisterRule(0x148, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        // Id 0x149 allows an optional third argument, as id 0x144 does, while 0x145 to 0x148 take
        // exactly 2.
        CalcEngine.RegisterRule(0x149, 2, 3, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        // Id 330 sits inside the messageArray7 run but is open-ended, with 1 to 255 arguments and
        // Array as its fifth value, the same values as id 0xe4.
        CalcEngine.RegisterRule(330, 1, 0xff, ArgumentKind.Value, ArgumentKind.Array, noArguments);
        CalcEngine.RegisterRule(0x14b, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray7);
        // Id 0x14c takes exactly 2 Value arguments and, unlike its neighbours, passes no
        // per-position array.
        CalcEngine.RegisterRule(0x14c, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // This row accepts up to 255 arguments, but its fifth kind is Value rather than the
        // Any used by most open-ended rows.
        CalcEngine.RegisterRule(0x150, 1, 0xff, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x151, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x156, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x157, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // This row requires at least 2 arguments, with messageArray10 setting the first position
        // to Value and no fixed upper limit below 255.
        CalcEngine.RegisterRule(0x158, 2, 0xff, ArgumentKind.Value, ArgumentKind.Reference, messageArray10);
        // Id 0x159 is registered exactly like AVERAGEIF: 2 or 3 arguments, Value, Reference and
        // messageArray9.
        CalcEngine.RegisterRule(0x159, 2, 3, ArgumentKind.Value, ArgumentKind.Reference, messageArray9);
        // Id 0x15a takes exactly 2 arguments. messageArray8 gives the first Reference, and Value
        // is the fifth value.
        CalcEngine.RegisterRule(0x15a, 2, 2, ArgumentKind.Value, ArgumentKind.Value, messageArray8);
        // Id 0x15b takes one argument with Reference as its fifth value, as ids 0x4b and 0x168 do.
        CalcEngine.RegisterRule(0x15b, 1, 1, ArgumentKind.Value, ArgumentKind.Reference, noArguments);
        // Id 350 takes exactly 4 arguments and id 0x15f exactly 3.
        CalcEngine.RegisterRule(350, 4, 4, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x15f, 3, 3, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x160, 1, 1, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x161, 2, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
       CalcEngine.RegisterRule(0x162, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        // Id 0x166 requires at least 2 arguments and allows 255. Like id 0x150 and CUBEVALUE, it
        // pairs its open range with Value rather than Any.
        CalcEngine.RegisterRule(0x166, 2, 0xff, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x167, 1, 2, ArgumentKind.Value, ArgumentKind.Value, noArguments);
        CalcEngine.RegisterRule(0x168, 1, 1, ArgumentKind.Value, ArgumentKind.Reference, noArguments);
        // Ids 0x169 to 0x16f form another run of rows with 1 to 255 arguments and Any. Id 0x16a is
        // written over several lines but passes the same values as its neighbours.
        CalcEngine.RegisterRule(0x169, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(
            0x16a, 
            1, 
            0xff, 
            ArgumentKind.Value, 
            ArgumentKind.Any, 
            noArguments);
        CalcEngine.RegisterRule(0x16b, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x16c, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x16d, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x16e, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        CalcEngine.RegisterRule(0x16f, 1, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Id 0x17b requires at least 3 arguments, the largest minimum among the open-ended rows
        // that use Any as the fifth value.
        CalcEngine.RegisterRule(0x17b, 3, 0xff, ArgumentKind.Value, ArgumentKind.Any, noArguments);
        // Ids 380 to 0x17e are the last rule ids, and 0x17e = 382 is the highest index
        // FunctionTable can hold. They use Reference both as the result kind and as the fifth kind.
        CalcEngine.RegisterRule(380, 2, 2, ArgumentKind.Reference, ArgumentKind.Reference, noArguments);
        CalcEngine.RegisterRule(0x17d, 2, 2, ArgumentKind.Reference, ArgumentKind.Reference, noArguments);
        CalcEngine.RegisterRule(0x17e, 2, 2, ArgumentKind.Reference, ArgumentKind.Reference, noArguments);
        // Runs last, so the table it receives already holds every AddFunction row from above.
        // argumentTable is passed by ref, so the method works on the static field itself, and any
        // change it makes to the field remains after the constructor ends.
        FormulaNodes.RegisterArgumentCounts(ref argumentTable);
    }
}
