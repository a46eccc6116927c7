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
    }

    /// <summary>
    /// One loaded file: label, path, points as a list and as X/Y arrays, its drawn scatter series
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

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
