/*
 * Checks GS1 parsing of raw, GS-separated and bracketed text, the inputs it must reject, and the
 * decimal position read from a weight AI.
 */
using BraroLin.Barcode;
using Xunit;

namespace BraroLin.Tests.P008 {
    public class GS1Tests {
        /// <summary>
        /// The raw form needs no separator because AI 10 comes last, after the fixed-length AIs 01
        /// and 17. ToString keeps the input order, and parsing its own output gives the same text.
        /// </summary>
        [Theory]
        [InlineData("01046012345678901725123110ABC", "(01)04601234567890(17)251231(10)ABC")]
        [InlineData("]C1\x1d" + "0104601234567890" + "10ABC\x1d" + "17251231", "(01)04601234567890(10)ABC(17)251231")]
        [InlineData("(01)04601234567890(17)251231(10)ABC", "(01)04601234567890(17)251231(10)ABC")]
        public void ParsesRawGsSeparatedAndBracketed(string text, string hri) {
            GS1 gs1;
            Assert.True(GS1.TryParse(text, out gs1));
            Assert.Equal("04601234567890", gs1[AI.Gtin]);
            Assert.Equal("ABC", gs1[AI.All["10"]]);
            // An AI that is absent from the data reads as null.
            Assert.Null(gs1[AI.SerialNumber]);
            Assert.Equal(hri, gs1.ToString());
            GS1 again;
            Assert.True(GS1.TryParse(gs1.ToString(), out again));
            Assert.Equal(hri, again.ToString());
        }

        /// <summary>
        /// Covers a plain EAN-13 number, values too short for their AI, leftover digits, an unknown
        /// AI, a stray bracket, and a lone ]C1 with no elements.
        /// </summary>
        [Theory]
        [InlineData("4601234567890")]
        [InlineData("0112345")]
        [InlineData("010460123456789012")]
        [InlineData("(01)0460123456789")]
        [InlineData("(46)123")]
        [InlineData("(01)04601234567890)")]
        [InlineData("8001" + "12345678901234" + "10ABC")]
        [InlineData("]C1")]
        public void RejectsUnknownAiWrongLengthAndLeftovers(string text) {
            GS1 gs1;
            Assert.False(GS1.TryParse(text, out gs1));
            // On failure, TryParse leaves the out value null.
            Assert.Null(gs1);
        }

        /// <summary>
        /// In AI 3103, the last digit is the decimal position, so the value 001250 means 1.250 kg.
        /// </summary>
        [Theory]
        [InlineData("3103001250")]
        [InlineData("(3103)001250")]
        public void ReadsTheDecimalPositionOfAPointAi(string text) {
            GS1 gs1;
            Assert.True(GS1.TryParse(text, out gs1));
            GS1.Element element = Assert.Single(gs1);
            Assert.Equal(AI.NetWeightKg, element.AI);
            Assert.Equal("001250", element.Value);
            Assert.Equal(3, element.DecimalPosition);
            Assert.Equal("(3103)001250", gs1.ToString());
        }
    }
}
