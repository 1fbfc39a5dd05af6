/*
 * Checks that FindStatValueTickerForValue picks a ticker type from the textual form of the two
 * values, and that the ticker interpolates and reports the increase. For 100 to 150, GetValue(0.5)
 * gives 125 and GetIncrease gives 50. A range ticks each end separately: 10 to 14 and 20 to 30
 * give 12 - 25.
 */
using Xunit;

namespace Zeus.Tests.UI
{
    public class StatValueTickerTests
    {
        [Fact]
        public void TickerIsPickedFromTheFormOfTheValuesAndTicksPartWay()
        {
            StatValueTicker ints = StatValueTicker.FindStatValueTickerForValue("100", "150");
            Assert.IsType<IntStatValueTicker>(ints);
            Assert.Equal("125", ints.GetValue(0.5f));
            Assert.Equal("50", ints.GetIncrease());

            StatValueTicker range = StatValueTicker.FindStatValueTickerForValue("10 - 20", "14 - 30");
            Assert.IsType<IntRangeStatValueTicker>(range);
            Assert.Equal("12 - 25", range.GetValue(0.5f));
            Assert.Equal("4 - 10", range.GetIncrease());

            StatValueTicker floats = StatValueTicker.FindStatValueTickerForValue("1.5", "2.25");
            Assert.IsType<FloatStatValueTicker>(floats);
            // Halfway from 1.5 to 2.25 is 1.875, shown with two decimals as 1.88.
            Assert.Equal("1.88", floats.GetValue(0.5f));
            Assert.Equal("0.75", floats.GetIncrease());

            StatValueTicker text = StatValueTicker.FindStatValueTickerForValue("Slow", "Fast");
            Assert.IsType<StringStatValueTicker>(text);
            Assert.Equal(string.Empty, text.GetIncrease());
        }

        [Fact]
        public void MixedIntAndFloatTicksAsFloatAndANegativeRangeFallsBackToText()
        {
            StatValueTicker mixed = StatValueTicker.FindStatValueTickerForValue("10", "12.5");
            Assert.IsType<FloatStatValueTicker>(mixed);
            Assert.Equal("12.5", mixed.GetValue(1f));

            // A range whose lower end is negative is not taken as a range and falls back to the
            // text ticker.
            Assert.IsType<StringStatValueTicker>(StatValueTicker.FindStatValueTickerForValue("-5 - 10", "0 - 10"));
        }
    }
}
