using System;

namespace zenvaRex
{
    /// <summary>
    /// One plotted point of the graph tab, as its raw data column (GraphData) shows it:
    /// ChartDataDateTimeTemplate shows XTime and Y, ChartDataDoubleTemplate shows X and Y.
    /// </summary>
    public class TvpChartDataPoint
    {
        /// <summary>The row's time (UTC) from the file's Time column; when X is the Time column
        /// this is X as a date.</summary>
        public DateTime XTime { get; set; }
        /// <summary>The value on the X axis (a Time value as an OLE Automation date).</summary>
        public double X { get; set; }
        /// <summary>The value on the Y axis.</summary>
        public double Y { get; set; }
    }
}
