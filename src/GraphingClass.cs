using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ScottPlot;
using static zenvaRex.MainWindow;

namespace zenvaRex
{
    public class TvpGraphAxisItem : INotifyPropertyChanged
    {
        public string sDesc { get; set; }
        public string TransDesc { get; set; }
        public string TransUnits { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Shown text, e.g. "Sound Velocity (m/s)", for the axis labels (XLabel, YLabel).</summary>
        public override string ToString() => string.IsNullOrEmpty(TransUnits) ? TransDesc : TransDesc + " (" + TransUnits + ")";
    }

    /// <summary>
    /// One loaded file: label, file name, points as a list and as X/Y arrays, its drawn scatter series
    /// and summary statistics.
    /// </summary>
    public class TvpGraphFileItem : INotifyPropertyChanged
    {
        public string sFileLabel { get; set; }
        public string sFileName { get; set; }

        public List<TvpChartDataPoint> ThisFileSeriesData { get; set; }

        /// <summary>
        /// These arrays are fields rather than properties, so WPF data binding cannot reach them.
        /// </summary>
        public double[] ThisFileSeriesDataX;
        public double[] ThisFileSeriesDataY;


        public ScottPlot.Plottable.ScatterPlot scatterplot;

        public List<String> FileStats { get; set; }

        /// <summary>
        /// The file's columns in data order (sDesc the English name) and each column's values by
        /// row, Time as OLE Automation dates and NaN where a field is missing or unreadable.
        /// </summary>
        public List<TvpGraphAxisItem> Columns = new List<TvpGraphAxisItem>();
        public List<double[]> ColumnValues = new List<double[]>();

        /// <summary>The whole file as text, for the VPD view.</summary>
        public string sFileText;

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
