using Xunit;

namespace zenvaRex.Tests
{
    /// <summary>
    /// Check values from UNESCO Technical Papers in Marine Science 44 (1983), plus round trips
    /// through the two inversions.
    /// </summary>
    public class TvpCalculationsTests
    {
        private static readonly TvpCalculations Calc = TvpCalculations.Instance;

        // Published check values (S 40, 40 C, 10000 dBar; latitude 30 degrees).

        [Fact]
        public void Depth_MatchesUnescoCheckValue()
        {
            Assert.Equal(9712.653, Calc.calc_unesco_depth(10000, 30), 3);
        }

        [Fact]
        public void Salinity_MatchesPss78CheckValue()
        {
            double conductivity = 1.888091 * TvpCalculations.StandardConductivity;
            Assert.Equal(40.0000, Calc.Salinity(40, 10000, conductivity), 4);
        }

        [Fact]
        public void SoundSpeed_MatchesChenMilleroCheckValue()
        {
            Assert.Equal(1731.995, Calc.SoundSpeed(40, 10000, 40), 3);
        }

        [Fact]
        public void Density_MatchesEos80CheckValue()
        {
            Assert.Equal(1059.82037, Calc.Density(40, 10000, 40), 4);
        }

        // Inversions: feeding the forward result back in returns the starting salinity.

        [Theory]
        [InlineData(2.0, 2000.0, 34.7)]
        public void SalinityDASHThirdOrder_InvertsSoundSpeed(double temperature, double pressure, double salinity)
        {
            double soundSpeed = Calc.SoundSpeed(temperature, pressure, salinity);
            Assert.Equal(salinity, Calc.SalinityDASHThirdOrder(temperature, pressure, soundSpeed), 3);
        }

        [Theory]
        [InlineData(10.0, 100.0, 35.0)]
        public void Conductivity_InvertsSalinity(double temperature, double pressure, double salinity)
        {
            double conductivity = Calc.Conductivity(salinity, temperature, pressure);
            Assert.Equal(salinity, Calc.Salinity(temperature, pressure, conductivity), 6);
        }
    }
}
