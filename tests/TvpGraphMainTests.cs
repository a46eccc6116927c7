/*
 * Tests that VP2 text is read into a TvpGraphFileItem. The VP2 text has an optional header, a
 * [COLUMNS] section and a tab-separated [DATA] section. ReadVp2File takes a file path, while
 * ParseVp2 takes the lines directly. SelectSeries then chooses which columns form X and Y, and the
 * assertions check the X/Y arrays, the per-row points, the FileStats summary lines and the kept
 * text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace zenvaRex.Tests
{
    public class TvpGraphMainTests
    {
        /// <summary>
        /// Under [DATA] come a row of column names, then a row of units (Time has none), then one
        /// tab-separated row per sample with a timestamp first.
        /// </summary>
        private const string Vp2 =
            "DeviceType=SVP\nSerialNumber=51234\nDataStartTime=2026/05/04 10:20:30\nRowCount=3\n" +
            "[COLUMNS]\nTime=\nDepth=m\nPressure=dBar\nSound Velocity=m/s\nTemperature=C\nSalinity=PSU\nDensity=kg/m3\n" +
            "[DATA]\nTime\tDepth\tPressure\tSound Velocity\tTemperature\tSalinity\tDensity\n" +
            "\tm\tdBar\tm/s\tC\tPSU\tkg/m3\n" +
            "2026/05/04 10:20:30.000\t0.512\t0.516\t1507.231\t14.210\t35.021\t1026.301\n" +
            "2026/05/04 10:20:31.500\t1.250\t1.260\t1506.500\t14.100\t35.030\t1026.400\n" +
            "2026/05/04 10:27:40.000\t42.310\t42.650\t1500.125\t12.000\t35.100\t1027.000\n";

        [Fact]
        public void Vp2FileGivesSoundVelocityAgainstDepthAndItsStats()
        {
            // A Guid name keeps concurrent runs from writing to the same temporary file.
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vp2");
            File.WriteAllText(sPath, Vp2);
            try
            {
                // The second argument becomes sFileName, so the item reports "cast1.vp2" rather
                // than the temporary path.
                TvpGraphFileItem item = TvpGraphMain.ReadVp2File(sPath, "cast1.vp2", "label");

                Assert.Equal("cast1.vp2", item.sFileName);
                // With no explicit selection, X holds the Sound Velocity column and Y holds Depth.
                Assert.Equal(new[] { 1507.231, 1506.5, 1500.125 }, item.ThisFileSeriesDataX);
                Assert.Equal(new[] { 0.512, 1.25, 42.31 }, item.ThisFileSeriesDataY);
                Assert.Equal(3, item.ThisFileSeriesData.Count);
                // The ".500" fraction in the Time field is kept as 500 milliseconds in XTime.
                Assert.Equal(new DateTime(2026, 5, 4, 10, 20, 31, 500), item.ThisFileSeriesData[1].XTime);
                Assert.Equal(1506.5, item.ThisFileSeriesData[1].X);
                // The first and last Time values give Start and End, and Duration is 10:27:40
                // minus 10:20:30, which is 00:07:10. Min/max follow for X and then Y, with units
                // from the units row. The expected numbers use the same "0.###" culture
                // formatting, so the test holds for any decimal separator.
                Assert.Equal(
                    new[] { "Rows: 3", "Start: 2026/05/04 10:20:30 UTC", "End: 2026/05/04 10:27:40 UTC", "Duration: 00:07:10",
                            "Sound Velocity minimum: " + 1500.125.ToString("0.###") + " m/s", "Sound Velocity maximum: " + 1507.231.ToString("0.###") + " m/s",
                            "Depth minimum: " + 0.512.ToString("0.###") + " m", "Depth maximum: " + 42.31.ToString("0.###") + " m" },
                    item.FileStats);
                // The kept text has no final newline and uses the platform line break.
                Assert.Equal(Vp2.TrimEnd('\n').Replace("\n", Environment.NewLine), item.sFileText);   // the text for the VPD view
            }
            finally
            {
                // Deleting in finally removes the file even when an assertion above fails.
                File.Delete(sPath);
            }
        }

        [Fact]
        public void ColumnsComeFromTheHeadingLinesAndABadFieldIsNaN()
        {
            // A header-free input with only a [DATA] section, where "bad" cannot be parsed as a
            // number.
            string[] lines = { "[DATA]", "Sound Velocity\tDepth", "m/s\tm", "1500.5\t2.5", "1501\tbad" };
            TvpGraphFileItem item = TvpGraphMain.ParseVp2(lines, "f.vp2", "f");

            Assert.Equal(new[] { "Sound Velocity", "Depth" }, item.Columns.Select(c => c.sDesc));
            // ColumnValues follows heading order, so index 1 is Depth.
            Assert.Equal(new[] { 2.5, double.NaN }, item.ColumnValues[1]);

            TvpGraphMain.SelectSeries(item, "Depth", "Sound Velocity", null);
            Assert.Equal(new[] { 2.5, double.NaN }, item.ThisFileSeriesDataX);
            // The NaN row still counts toward Rows but is left out of min/max, so both Depth
            // bounds are 2.5. With no Time column, no Start, End or Duration lines appear.
            Assert.Equal(new[] { "Rows: 2", "Depth minimum: " + 2.5.ToString("0.###") + " m", "Depth maximum: " + 2.5.ToString("0.###") + " m",
                                 "Sound Velocity minimum: " + 1500.5.ToString("0.###") + " m/s", "Sound Velocity maximum: 1501 m/s" }, item.FileStats);
        }
    }
}
