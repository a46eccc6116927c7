/*
 * Tests TvpUtility's CRC-16 check on a byte array and on a stream ending in its CRC, its two-digit
 * hex XOR checksum, and its hex UTF-16 encoding and decoding.
 */
using System.IO;
using System.Text;
using Xunit;

namespace zenvaRex.Tests
{
    public class TvpUtilityTests
    {
        private readonly TvpUtility vpUtility = new TvpUtility();

        // CRC-16, reflected polynomial 0xA001 from 0xFFFF: "123456789" gives 0x4B37.
        private static readonly byte[] aCheckBytes = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void CheckCRCTakesLowByteFirstAndFailsOnSwappedBytes()
        {
            // The CRC 0x4B37 is passed as low byte 0x37, then high byte 0x4B, and the swapped
            // order must fail.
            Assert.True(vpUtility.CheckCRC(aCheckBytes, 0x37, 0x4B));
            Assert.False(vpUtility.CheckCRC(aCheckBytes, 0x4B, 0x37));
        }

        [Fact]
        public void CheckMemoryStreamCRCReadsTheTrailingBytesLowFirst()
        {
            var good = new MemoryStream();
            good.Write(aCheckBytes, 0, aCheckBytes.Length);
            // The CRC is appended low byte first, the same order CheckCRC takes.
            good.Write(new byte[] { 0x37, 0x4B }, 0, 2);
            Assert.True(vpUtility.CheckMemoryStreamCRC(good));

            var bad = new MemoryStream();
            bad.Write(aCheckBytes, 0, aCheckBytes.Length);
            bad.Write(new byte[] { 0x4B, 0x37 }, 0, 2);
            Assert.False(vpUtility.CheckMemoryStreamCRC(bad));
        }

        [Fact]
        public void XorChecksumIsTwoUpperCaseHexDigits()
        {
            Assert.Equal("1A", vpUtility.Compute_Simple_XOR_Checksum("$PVCST,20260504,SV260504102030.pdb,3628"));
            // An empty string still yields two digits, "00".
            Assert.Equal("00", vpUtility.Compute_Simple_XOR_Checksum(""));
        }

        [Fact]
        public void UTF16CompressedRoundTripsAndPadsLengthFourNPlusTwo()
        {
            string sHex = vpUtility.ConvertToUTF16Compressed("Baie d'Été");
            // Each character becomes four uppercase hex digits, low byte first: 'B' (0x0042) gives
            // "4200" and 'É' (0x00C9) gives "C900".
            Assert.Equal("4200610069006500200064002700C9007400E900", sHex);
            // Lowercase hex decodes the same way.
            Assert.Equal("Baie d'Été", vpUtility.ConvertFromUTF16Compressed(sHex.ToLower()));
            // A length of 4n+2 is accepted, with the final two digits read as a lone low byte:
            // "42" gives 'B'.
            Assert.Equal("AB", vpUtility.ConvertFromUTF16Compressed("410042"));
        }
    }
}
