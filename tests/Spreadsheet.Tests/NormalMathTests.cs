using Xunit;

public class NormalMathTests
{
    [Fact]
    public void CdfAndItsInverseMeetOnEachRangeOfTheirFits()
    {
        Assert.Equal(0.5, NormalMath.StandardNormalCdf(0.0), 12);
        Assert.Equal(0.975002104851780, NormalMath.StandardNormalCdf(1.96), 9);
        Assert.Equal(1.0 - NormalMath.StandardNormalCdf(1.2), NormalMath.StandardNormalCdf(-1.2), 12);
        foreach (double p in new[] { 1e-10, 0.01, 0.3, 0.95, 0.999 })
            Assert.Equal(p, NormalMath.StandardNormalCdf(NormalMath.InverseStandardNormalCdf(p)), 9);
        Assert.Equal(double.NegativeInfinity, NormalMath.InverseStandardNormalCdf(0.0));
        Assert.True(double.IsNaN(NormalMath.InverseStandardNormalCdf(1.5)));
    }
}
