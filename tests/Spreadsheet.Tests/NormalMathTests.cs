using SpreadsheetGear;
using Xunit;

public class NormalMathTests
{
    public NormalMathTests()
    {
        LicensedState.Ensure();
    }

    /// <summary>NORMSDIST and NORMSINV, through cells, meet on each range of their fits.</summary>
    [Fact]
    public void CdfAndItsInverseMeetOnEachRangeOfTheirFits()
    {
        IRange cells = Factory.GetWorkbook().Worksheets[0].Cells;
        string[] formulas = { "=NORMSDIST(1.96)", "=NORMSDIST(-1.2)+NORMSDIST(1.2)", "=NORMSINV(0)", "=NORMSINV(1.5)" };
        for (int i = 0; i < formulas.Length; i++)
            cells[i, 0].Formula = formulas[i];
        // Φ(1.96) ≈ 0.975, checked to 9 decimals.
        Assert.Equal(0.975002104851780, (double)cells["A1"].Value, 9);
        // Φ(-x) + Φ(x) must be 1 to 12 decimals.
        Assert.Equal(1.0, (double)cells["A2"].Value, 12);
        // Probabilities outside (0, 1) give #NUM!. This is read through Text because the value is
        // an error.
        Assert.Equal("#NUM!", cells["A3"].Text);
        Assert.Equal("#NUM!", cells["A4"].Text);
        foreach (double p in new[] { 1e-10, 0.01, 0.3, 0.95, 0.999 })
        {
            // "R" with the invariant culture writes p exactly and with a period, whatever the
            // current culture is.
            cells["B1"].Formula = "=NORMSDIST(NORMSINV(" + p.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "))";
            Assert.Equal(p, (double)cells["B1"].Value, 9);
        }
    }
}
