/*
 * Tests the formula engine by writing formulas into a fresh worksheet and comparing the value it
 * calculates. A theory runs one formula per function family against a small table shared by all
 * its rows. Two facts check an array result that lies past an error element and the spread of a
 * random function. A last fact reads the function names from the library's internal enums by
 * reflection, and checks that each name parses with some argument count and does not evaluate to
 * #NAME?. The constructor calls LicensedState.Ensure before any test runs.
 */
using SpreadsheetGear;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Spreadsheet.Tests.Calc
{
    public class FunctionTests
    {
        public FunctionTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>
        /// Most numeric rows scale each part by a power of ten, so each digit of the expected sum
        /// comes from one function. For example, the conditional row adds SUMIF = 1+3 = 4, COUNTIFS
        /// = 1 row times 10, and AVERAGEIF over "b" = 2 times 100, giving 214. The math row sums 4
        /// + 3.14 + 2 - 3 + 4 + 1 + 8 = 19.14, because MOD(-7,3) takes the sign of the divisor and
        /// INT rounds -2.5 down to -3. The string rows join their parts with &amp; or CONCATENATE,
        /// and the expected text is read in order.
        /// </summary>
        [Theory]
        [InlineData("math", "=SUMPRODUCT((A2:A4=\"a\")*B2:B4)+ROUND(PI(),2)+MOD(-7,3)+INT(-2.5)+SQRT(16)+ABS(-1)+POWER(2,3)", 19.14)]
        [InlineData("statistics", "=MEDIAN(1,5,3,8)+STDEV(2,4,4,4,5,5,7,9)^2*7/8+LARGE({3,9,4},2)+COUNTA(1,\"a\",)+LINEST({2,4,6},{1,2,3})", 17.0)]
        [InlineData("regression over dependent columns", "=SUMPRODUCT(TREND({3;5;4;8;9;12},{3,2,1,4;6,4,2,8;9,6,3,12;12,8,4,16;15,10,5,20;18,12,6,24}),{1;2;3;4;5;6})", 174.0)]
        [InlineData("distributions", "=NORMSDIST(0)+NORM.S.INV(0.5)+BINOMDIST(1,2,0.5,FALSE)+T.DIST.2T(0,3)", 2.0)]
        [InlineData("paired t-test of equal differences", "=ERROR.TYPE(TTEST(B2:B4,{0;1;2},2,1))+ERROR.TYPE(T.TEST(B2:B4,{0;1;2},2,1))*10", 22.0)]
        [InlineData("conditional", "=SUMIF(A2:A4,\"a\",B2:B4)+COUNTIFS(A2:A4,\"a\",B2:B4,\">1\")*10+AVERAGEIF(A2:A4,\"b\",B2:B4)*100", 214.0)]
        [InlineData("database", "=DSUM(A1:B4,\"Amt\",D1:D2)+DCOUNT(A1:B4,2,D1:D2)*10+DMAX(A1:B4,\"Amt\",D1:D2)*100", 324.0)]
        [InlineData("lookup", "=VLOOKUP(2,{1,\"a\";2,\"b\"},2,FALSE)&INDEX({\"x\",\"y\",\"z\"},MATCH(5,{1,5,9},0))&HLOOKUP(3,{1,3;\"p\",\"q\"},2)&LOOKUP(2.5,{1,2,3},{\"u\",\"v\",\"w\"})", "byqv")]
        [InlineData("reference", "=ROWS(A1:B4)+COLUMNS(A1:B4)*10+SUM(OFFSET(A1,1,1,2,1))*100+SUM(INDIRECT(\"B2:B4\"))*1000+ROW(B3)*10000", 36324.0)]
        [InlineData("text", "=CONCATENATE(UPPER(LEFT(\"hello\",2)),MID(\"abcdef\",3,2),TEXT(1.5,\"0.00\"),SUBSTITUTE(\"a-b\",\"-\",\"+\"),LEN(TRIM(\"  x  y \")),FIND(\"c\",\"abc\"),REPT(\"z\",2),VALUE(\"7\"))", "HEcd1.50a+b33zz7")]
        [InlineData("date", "=DATE(2024,3,1)-DATE(2024,2,1)+YEAR(DATE(2020,12,31))+WEEKDAY(DATE(2024,1,1))+DAYS360(DATE(2024,1,1),DATE(2024,3,1))+HOUR(TIME(5,30,0))+DATEVALUE(\"29-Feb-2024\")-DATEVALUE(\"2/28/2024\")+ISERROR(DATEVALUE(\"29-Feb-2023\"))*10000+(YEAR(DATE(23,1,1))=1923)*100000", 112117.0)]
        [InlineData("analysis dates", "=EOMONTH(DATE(2024,1,15),1)-DATE(2024,1,1)+NETWORKDAYS(DATE(2024,1,1),DATE(2024,1,7))+YEARFRAC(DATE(2024,1,1),DATE(2024,7,1))", 64.5)]
        [InlineData("financial", "=ROUND(PMT(0.1,2,100),4)+NPV(0.1,110,121)+FV(0.1,2,-10)+ROUND(RATE(2,-57.619047619,100),6)+IRR({-100,110})", 163.581)]
        [InlineData("analysis financial", "=EFFECT(0.12,12)+XNPV(0.1,{-100,110},{0,365})", 0.12682503013197)]
        [InlineData("information", "=TYPE(\"a\")+ISBLANK(Z99)+ISNUMBER(1)*10+ISERROR(1/0)*100+ERROR.TYPE(1/0)*1000+ISTEXT(A1)*10000", 12113.0)]
        [InlineData("logical", "=IF(AND(TRUE,NOT(FALSE),OR(FALSE,1)),\"y\",\"n\")&IFERROR(1/0,\"e\")&CHOOSE(2,\"a\",\"b\")&OR(0,1)", "yebTRUE")]
        [InlineData("rounding up to a multiple", "=CEILING.PRECISE(-2.5,5)+CEILING.PRECISE(2.5,5)", 5.0)]
        [InlineData("logical argument", "=PRODUCT(FALSE,2)+PRODUCT(TRUE,3)", 3.0)]
        [InlineData("engineering", "=DEC2BIN(10)&\" \"&HEX2DEC(\"FF\")&\" \"&GCD(12,18)&\" \"&COMPLEX(3,4)&\" \"&IMABS(\"3+4i\")&\" \"&CONVERT(1,\"in\",\"cm\")&\" \"&IMSUM(\"1+i\",\"2\")", "1010 255 6 3+4i 5 2.54 3+i")]
        [InlineData("complex division of huge parts", "=IMDIV(\"1E+300\",\"1E+150\")", "1E+150")]
        [InlineData("complex division whose squares leave the double range", "=IMDIV(\"1E+200\",\"1E+155\")&\" \"&IMDIV(\"1E-300\",\"1E-250\")", "1E+45 1E-50")]
        [InlineData("complex division rescaling the imaginary part", "=IMDIV(\"1E+300i\",\"1E+306\")&\" \"&IMDIV(\"1+1E-200i\",\"1E-200\")&\" \"&IMDIV(\"1E+300i\",\"1E+200\")", "0.000001i 1E+200+i 1E+100i")]
        [InlineData("matrix", "=MDETERM({1,2;3,4})+MMULT({1,2},{3;4})+INDEX(MINVERSE({2,0;0,4}),2,2)+SUM(TRANSPOSE({1,2}))", 12.25)]
        public void FunctionFamiliesCalculate(string family, string formula, object expected)
        {
            // Each row gets its own workbook, so formulas from earlier rows leave nothing behind.
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // Name/Amt table with rows a=1, b=2, a=3. The conditional, database, reference and
            // text rows all read this table.
            cells["A1:B4"].Value = new object[,] { { "Name", "Amt" }, { "a", 1.0 }, { "b", 2.0 }, { "a", 3.0 } };
            // Criteria block for the D-functions: a header matching the "Name" column and the
            // value "a". DSUM therefore adds 1 and 3.
            cells["D1:D2"].Value = new object[,] { { "Name" }, { "a" } };
            cells["F1"].Formula = formula;

            // Doubles must agree within 1e-9, and the failure message shows the family and the
            // actual value. Strings and other types must be equal exactly.
            if (expected is double)
                Assert.True(cells["F1"].Value is double && Math.Abs((double)cells["F1"].Value - (double)expected) < 1e-9, family + ": " + cells["F1"].Value);
            else
                Assert.Equal(expected, cells["F1"].Value);
        }

        [Fact]
        public void PercentRankOverAnArrayKeepsItsDataPastAnErrorElement()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // The lookup value #N/A sits in the middle of the second argument. INDEX(...,1,3)
            // picks the third result, so the test fails if the error stops the values after it.
            // The rank of 3 among {1,2,3,4} is 2/3, cut to three digits as 0.666.
            cells["A1"].FormulaArray = "=INDEX(PERCENTRANK.INC({1,2,3,4},{3,#N/A,3}),1,3)";
            Assert.Equal(0.666, cells["A1"].Value);
        }

        [Fact]
        public void RandBetweenGivesEachWholeNumberTheSameChance()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // 3000 draws give an expected 1000 for each of 1, 2 and 3. The window 850 to 1150
            // allows random spread but fails a clear bias toward the ends.
            cells["A1:A3000"].Formula = "=RANDBETWEEN(1,3)";
            cells["C1"].Formula = "=COUNTIF(A1:A3000,2)";
            double middle = (double)cells["C1"].Value;
            Assert.True(middle > 850 && middle < 1150, "2 came " + middle + " times in 3000");
        }

        private static IEnumerable<string> HeldFunctionNames()
        {
            // Passing true to GetType makes a missing type throw instead of returning null. The
            // names of both non-public nested enums are joined, and underscores in enum names
            // become the dots used in formulas.
            Type nodes = typeof(Factory).Assembly.GetType("FormulaNodes", true);
            return Enum.GetNames(nodes.GetNestedType("FuncNum", System.Reflection.BindingFlags.NonPublic))
                .Concat(Enum.GetNames(nodes.GetNestedType("ATFuncNum", System.Reflection.BindingFlags.NonPublic)))
                .Select(name => name.Replace('_', '.')).Concat(new[] { "ERROR.TYPE" });
        }

        [Fact]
        public void EveryHeldFunctionIsReachedByItsName()
        {
            IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
            // Range arguments then point at numbers instead of blanks.
            cells["A1:B2"].Value = 1.0;
            List<string> failed = new List<string>();
            foreach (string name in HeldFunctionNames())
            {
                // Every candidate formula goes into the same cell. A formula that is accepted
                // replaces the one left by the previous name.
                IRange cell = cells["D1"];
                string parsed = null;
                // The loop tries counts from 0 to 8 arguments, first with scalar 1s and then with
                // ranges, and stops at the first formula the setter accepts. Setting the formula
                // throws ArgumentException when parsing fails, and that exception only moves on to
                // the next candidate.
                for (int count = 0; count <= 8 && parsed == null; count++)
                {
                    foreach (string argument in new[] { "1", "A1:B2" })
                    {
                        string formula = "=" + name + "(" + string.Join(",", Enumerable.Repeat(argument, count)) + ")";
                        try
                        {
                            cell.Formula = formula;
                            parsed = formula;
                            break;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                // A name that parses only fails if its calculated value is the #NAME? error. Any
                // other error, such as #VALUE!, counts as reached.
                object value = parsed == null ? null : cell.Value;
                // The expected string lists the failures in the order the names come back from the
                // enums, so adding or reordering enum members changes it.
                if (parsed == null || ValueError.Name.Equals(value))
                    failed.Add(name + (parsed == null ? " not parsed" : " #NAME?"));
            }
            // The code's own unsupported-function nodes give #NAME? for these names.
            Assert.Equal("CALL #NAME?; ASC #NAME?; DBCS #NAME?; REGISTER.ID #NAME?; DATESTRING #NAME?; NUMBERSTRING #NAME?; GETPIVOTDATA #NAME?; PHONETIC #NAME?; "
                + "CUBEKPIMEMBER #NAME?; CUBEMEMBER #NAME?; CUBEMEMBERPROPERTY #NAME?; CUBERANKEDMEMBER #NAME?; CUBESET #NAME?; CUBESETCOUNT #NAME?; CUBEVALUE #NAME?; "
                + "AGGREGATE #NAME?; BAHTTEXT #NAME?; SQL.REQUEST #NAME?; EUROCONVERT #NAME?", string.Join("; ", failed));
        }
    }
}
