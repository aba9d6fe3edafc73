/*
 * Checks the CVC820 decoder against hand-built 14-byte meter frames. Frame encodes segment bits
 * into each byte's low nibble, Decode feeds the frame to a new decoder through SetBuffer, and the
 * tests then read the digits, the value, the scale and the display symbols it derived.
 */
using Xunit;

namespace VC_820_Test_WPF.Tests
{
    public class CVC820Tests
    {
        /// <summary>
        /// Builds a frame as the meter sends it: byte i carries i+1 in its high nibble and the given
        /// data in its low nibble. Bytes not given are 0; the last one ends as 0xE8, the sync byte.
        /// </summary>
        private static byte[] Frame(params (int index, int low)[] data)
        {
            byte[] frame = new byte[14];
            for (int i = 0; i < 14; i++)
            {
                // The high nibble numbers the byte from 1 to 14, so byte 0 is 0x10 and byte 12 is
                // 0xD0.
                frame[i] = (byte)((i + 1) << 4);
            }
            // Byte 13 becomes 0xE0 | 0x08 = 0xE8.
            frame[13] |= 0x08;
            foreach (var (index, low) in data)
            {
                // Data values are ORed in, so they must stay below 0x10 or they would change the
                // byte number. A repeated index combines its bits.
                frame[index] |= (byte)low;
            }
            return frame;
        }

        private static CVC820 Decode(byte[] frame)
        {
            CVC820 vc820 = new CVC820();
            vc820.SetBuffer(frame);
            return vc820;
        }

        [Fact]
        public void DecodesTheReadingAndSymbolsThatTheDisplayShows()
        {
            // -12.34 mV, AC, AUTO, HOLD: digits 1 2 3 4, sign with digit 1, point before digit 3.
            CVC820 vc820 = Decode(Frame(
                (0, 0x08 | 0x02),
                (1, 0x08 | 0x00), (2, 0x05),
                (3, 0x05), (4, 0x0B),
                (5, 0x08 | 0x01), (6, 0x0F),
                (7, 0x02), (8, 0x07),
                (10, 0x08), (11, 0x01), (12, 0x04)));

            // Sign, digits and point combine as -1 × 1234 × 0.01 = -12.34.
            Assert.Equal(-12.34, vc820.Measurement, 10);
            Assert.Equal(-1, vc820.Negativ);
            Assert.Equal(0.01, vc820.Factor);
            Assert.True(vc820.AC);
            Assert.False(vc820.DC);
            Assert.True(vc820.AUTO);
            Assert.True(vc820.Hold);
            Assert.Equal("mV", vc820.Prefix + vc820.Unit);
            Assert.False(vc820.OverLoad);

            // " 2.34": the blank first digit weighs nothing.
            vc820 = Decode(Frame((3, 0x05), (4, 0x0B), (5, 0x08 | 0x01), (6, 0x0F), (7, 0x02), (8, 0x07)));
            // The all-zero digit 1 is skipped, so the value is 234 × 0.01.
            Assert.Equal(2.34, vc820.Measurement, 10);
        }

        [Theory]
        [InlineData(0, 0x07, 0x0D)]
        [InlineData(1, 0x00, 0x05)]
        [InlineData(2, 0x05, 0x0B)]
        [InlineData(3, 0x01, 0x0F)]
        [InlineData(4, 0x02, 0x07)]
        [InlineData(5, 0x03, 0x0E)]
        [InlineData(6, 0x07, 0x0E)]
        [InlineData(7, 0x01, 0x05)]
        [InlineData(8, 0x07, 0x0F)]
        [InlineData(9, 0x03, 0x0F)]
        public void GetNumberReadsEachDigitWithOrWithoutTheSignOrPointBit(int digit, int first, int second)
        {
            // Digit n is read from bytes 2n-1 and 2n: digit 1 from bytes 1 and 2, digit 4 from
            // bytes 7 and 8. The 0x08 bit on the first byte must not change the digit.
            Assert.Equal(digit, Decode(Frame((1, first), (2, second))).GetNumber(1));
            Assert.Equal(digit, Decode(Frame((7, first | 0x08), (8, second))).GetNumber(4));
        }

        [Fact]
        public void GetNumberGivesMinusOneForABlankOrUnknownDigit()
        {
            // Digit 1 has no segments set and digit 2 has a pattern no table entry matches. Both
            // must give -1.
            CVC820 vc820 = Decode(Frame((3, 0x06), (4, 0x08)));

            Assert.Equal(-1, vc820.GetNumber(1));
            Assert.Equal(-1, vc820.GetNumber(2));
        }

        [Fact]
        public void FactorPrefixAndUnitLetTheLastSetBitWin()
        {
            // With no flag bits set, the factor stays 1 and the prefix and unit stay empty.
            CVC820 vc820 = Decode(Frame());
            Assert.Equal(1, vc820.Factor);
            Assert.Equal("", vc820.Prefix + vc820.Unit);

            // Two point bits, two prefix bits and two unit bits are set, and each result comes
            // from the bit checked last.
            vc820 = Decode(Frame((3, 0x08), (7, 0x08), (9, 0x08 | 0x02), (11, 0x04), (12, 0x04)));
            Assert.Equal(0.1, vc820.Factor);
            Assert.Equal("k", vc820.Prefix);
            Assert.Equal("V", vc820.Unit);

            vc820 = Decode(Frame((9, 0x08), (10, 0x02), (12, 0x08 | 0x02)));
            Assert.Equal("M", vc820.Prefix);
            Assert.Equal("Hz", vc820.Unit);
        }

        [Fact]
        public void OverLoadIsTheLWithPointInTheThirdDigit()
        {
            // The display shows 0.L: digit 2 is 0, digit 3 is L (segments d, e, f) with its point.
            CVC820 vc820 = Decode(Frame((3, 0x07), (4, 0x0D), (5, 0x08 | 0x06), (6, 0x08)));
            Assert.True(vc820.OverLoad);
            Assert.Equal(0.01, vc820.Factor);

            // The same L without its point bit is not treated as an overload.
            Assert.False(Decode(Frame((5, 0x06), (6, 0x08))).OverLoad);
        }
    }
}
