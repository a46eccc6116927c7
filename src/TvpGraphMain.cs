using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace zenvaRex
{
    /// <summary>
    /// The graph tab's logic: the checked .vp2 files as TvpGraphFileItems (GraphComboFile), their
    /// columns as axis choices (GraphComboA on X, GraphComboB on Y), their series on pTheChart,
    /// and the chosen file's points, stats and text.
    /// The file-reading part (ReadVp2File, ParseVp2, SelectSeries) uses no WPF type; neither do
    /// the field initialisers, so it runs without WPF.
    /// </summary>
    public sealed class TvpGraphMain
    {
        public static readonly TvpGraphMain instance = new TvpGraphMain();
        /// <summary>
        /// The empty static constructor defers creating instance until the type is first used.
        /// </summary>
        static TvpGraphMain()
        {

        }
        private TvpGraphMain()
        {

        }
        public static TvpGraphMain Instance
        {
            get { return instance; }
        }

        /// <summary>English column names the graph tab treats specially.</summary>
        public const string TimeColumn = "Time";
        public const string DepthColumn = "Depth";
        public const string PressureColumn = "Pressure";
        public const string SoundVelocityColumn = "Sound Velocity";

        /// <summary>The loaded files, shown by GraphComboFile.</summary>
        public ObservableCollection<TvpGraphFileItem> GraphComboFileList { get; } = new ObservableCollection<TvpGraphFileItem>();
        /// <summary>The columns of the loaded files: GraphComboA picks X, GraphComboB picks Y.</summary>
        public ObservableCollection<TvpGraphAxisItem> GraphComboAList { get; } = new ObservableCollection<TvpGraphAxisItem>();
        public ObservableCollection<TvpGraphAxisItem> GraphComboBList { get; } = new ObservableCollection<TvpGraphAxisItem>();

        // ---------------------------------------------------------------------------------------
        // The window side
        // ---------------------------------------------------------------------------------------

        /// <summary>
        /// Loads every checked local file into GraphComboFileList, fills the axis lists from their
        /// columns, selects sound velocity (X) against depth (Y) and draws. The file chosen before
        /// stays chosen when it is still loaded, else the first. Files that can't be read are left
        /// out.
        /// </summary>
        public void PrepareData(ComboBox comboFile, ComboBox comboA, ComboBox comboB)
        {
            MainWindow mw = TvpModelMaster.Instance.mainWindow;
            string sChosen = (comboFile.SelectedItem as TvpGraphFileItem)?.sFileName;
            GraphComboFileList.Clear();
            GraphComboAList.Clear();
            GraphComboBList.Clear();

            foreach (TvpLocalFile localFile in mw.LocalFilesList.ToList())
            {
                if (localFile.isChecked != "True" || string.IsNullOrEmpty(localFile.FileName))
                    continue;
                TvpGraphFileItem item;
                try
                {
                    item = ReadVp2File(Path.Combine(TvpPlatformSpecific.ThisDataLocation(), localFile.FileName), localFile.FileName, FileLabel(localFile));
                }
                catch (Exception)
                {
                    continue;     // missing or unreadable: not graphed
                }
                GraphComboFileList.Add(item);
                foreach (TvpGraphAxisItem col in item.Columns)
                {
                    if (GraphComboAList.Any(a => a.sDesc == col.sDesc))
                        continue;
                    GraphComboAList.Add(new TvpGraphAxisItem { sDesc = col.sDesc, TransDesc = Translate(col.sDesc), TransUnits = col.TransUnits });
                    GraphComboBList.Add(new TvpGraphAxisItem { sDesc = col.sDesc, TransDesc = Translate(col.sDesc), TransUnits = col.TransUnits });
                }
            }

            comboA.SelectedItem = GraphComboAList.FirstOrDefault(a => a.sDesc == SoundVelocityColumn) ?? GraphComboAList.FirstOrDefault();
            comboB.SelectedItem = GraphComboBList.FirstOrDefault(b => b.sDesc == DepthColumn) ?? GraphComboBList.LastOrDefault();
            comboFile.SelectedItem = GraphComboFileList.FirstOrDefault(f => f.sFileName == sChosen) ?? GraphComboFileList.FirstOrDefault();
            DoGenerateGraph();
        }

        /// <summary>
        /// Redraws every file's series on pTheChart, axis A's column on X and axis B's on Y (depth
        /// and pressure growing downwards), then ColorGraph.
        /// </summary>
        public void DoGenerateGraph()
        {
            MainWindow mw = TvpModelMaster.Instance.mainWindow;
            ScottPlot.Plot plot = mw.pTheChart.Plot;
            TvpGraphAxisItem axisA = mw.GraphComboA.SelectedItem as TvpGraphAxisItem;
            TvpGraphAxisItem axisB = mw.GraphComboB.SelectedItem as TvpGraphAxisItem;

            plot.Clear();
            foreach (TvpGraphFileItem file in GraphComboFileList)
            {
                file.scatterplot = null;
                if (axisA == null || axisB == null)
                    continue;
                SelectSeries(file, axisA.sDesc, axisB.sDesc, Translate);
                file.scatterplot = plot.AddScatter(file.ThisFileSeriesDataX, file.ThisFileSeriesDataY);
            }
            plot.XLabel(axisA?.ToString() ?? "");
            plot.YLabel(axisB?.ToString() ?? "");
            plot.XAxis.DateTimeFormat(axisA?.sDesc == TimeColumn);
            plot.YAxis.DateTimeFormat(axisB?.sDesc == TimeColumn);
            plot.YAxisInverted = axisB?.sDesc == DepthColumn || axisB?.sDesc == PressureColumn;
            ColorGraph();
        }

        /// <summary>
        /// Makes the file chosen in GraphComboFile stand out (drawn last, in colour, with markers)
        /// from the others (thin and grey, hidden when bMultiGraph is false), and shows its points
        /// in GraphData, its stats in GraphStatsList and its text in VPDFileViewer.
        /// </summary>
        public void ColorGraph()
        {
            MainWindow mw = TvpModelMaster.Instance.mainWindow;
            ScottPlot.Plot plot = mw.pTheChart.Plot;
            TvpGraphFileItem chosen = mw.GraphComboFile.SelectedItem as TvpGraphFileItem;
            TvpGraphAxisItem axisA = mw.GraphComboA.SelectedItem as TvpGraphAxisItem;

            foreach (TvpGraphFileItem file in GraphComboFileList)
            {
                if (file.scatterplot == null)
                    continue;
                if (file == chosen)
                {   // re-added so that it is drawn over the others
                    plot.Remove(file.scatterplot);
                    file.scatterplot = plot.AddScatter(file.ThisFileSeriesDataX, file.ThisFileSeriesDataY, System.Drawing.Color.FromArgb(0, 90, 200), 2, 4);
                }
                else
                {
                    file.scatterplot.LineColor = System.Drawing.Color.FromArgb(175, 175, 175);
                    file.scatterplot.LineWidth = 1;
                    file.scatterplot.MarkerSize = 0;
                    file.scatterplot.IsVisible = mw.bMultiGraph;
                }
            }
            plot.AxisAuto();
            mw.pTheChart.Refresh();

            mw.SelectGraphDataTemplate(axisA?.sDesc == TimeColumn ? "Time" : "Double");
            mw.GraphData.ItemsSource = chosen?.ThisFileSeriesData;
            mw.GraphStatsList.ItemsSource = chosen?.FileStats;
            mw.VPDFileViewer.Text = chosen?.sFileText ?? "";
        }

        /// <summary>The file's local date and time and its site, as the file list shows them.</summary>
        private static string FileLabel(TvpLocalFile localFile)
        {
            string sLabel = (localFile.sLocalFileDate + " " + localFile.sLocalFileTime + "  " + localFile.sDisplaySiteInfo).Trim();
            return sLabel == "" ? localFile.FileName : sLabel;
        }

        /// <summary>
        /// English text in the current language through the message table, or the English text
        /// when there is no translation.
        /// </summary>
        public string Translate(string sEnglish)
        {
            string sShown = TvpModelMaster.Instance.vpDB.GetMsgFromEnglish(sEnglish);
            // GetMessage's not found text starts with NF; the English text is shown then.
            return sShown.StartsWith("NF") ? sEnglish : sShown;
        }

        // ---------------------------------------------------------------------------------------
        // The file side (no WPF)
        // ---------------------------------------------------------------------------------------

        /// <summary>Reads a .vp2 file: ParseVp2, then sound velocity (X) against depth (Y).</summary>
        public static TvpGraphFileItem ReadVp2File(string sPath, string sFileName, string sFileLabel)
        {
            TvpGraphFileItem item = ParseVp2(File.ReadAllLines(sPath), sFileName, sFileLabel);
            SelectSeries(item, SoundVelocityColumn, DepthColumn, null);
            return item;
        }

        /// <summary>
        /// Parses a .vp2 text into a TvpGraphFileItem with its columns, their
        /// values and the text. The columns are the first heading line after [DATA], their units
        /// the second heading line. No series is selected yet.
        /// </summary>
        public static TvpGraphFileItem ParseVp2(IList<string> lines, string sFileName, string sFileLabel)
        {
            var item = new TvpGraphFileItem
            {
                sFileName = sFileName,
                sFileLabel = sFileLabel,
                sFileText = string.Join(Environment.NewLine, lines),
                ThisFileSeriesData = new List<TvpChartDataPoint>(),
                ThisFileSeriesDataX = new double[0],
                ThisFileSeriesDataY = new double[0],
                FileStats = new List<string>(),
            };

            int i = 0;
            for (; i < lines.Count; i++)
            {
                if (lines[i].Trim() == "[DATA]") { i++; break; }
            }

            string[] names = i < lines.Count ? lines[i].Split('\t').Select(n => n.Trim()).ToArray() : new string[0];
            string[] units = i + 1 < lines.Count ? lines[i + 1].Split('\t').Select(u => u.Trim()).ToArray() : new string[0];
            i += 2;

            var values = new List<List<double>>();
            for (int c = 0; c < names.Length; c++)
            {
                string sUnits = c < units.Length ? units[c] : "";
                item.Columns.Add(new TvpGraphAxisItem { sDesc = names[c], TransDesc = names[c], TransUnits = sUnits });
                values.Add(new List<double>());
            }
            for (; i < lines.Count; i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i]))
                    continue;
                string[] fields = lines[i].Split('\t');
                for (int c = 0; c < names.Length; c++)
                    values[c].Add(c < fields.Length ? ParseField(fields[c], names[c] == TimeColumn) : double.NaN);
            }
            item.ColumnValues = values.Select(v => v.ToArray()).ToList();
            return item;
        }

        private static readonly string[] TimeFormats =
        {
            "yyyy/MM/dd HH:mm:ss.FFF", "yyyy-MM-dd HH:mm:ss.FFF", "yyyyMMddHHmmss", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss",
        };

        /// <summary>A field as a number (invariant), a Time field as an OLE Automation date; NaN when
        /// unreadable.</summary>
        private static double ParseField(string sField, bool bTime)
        {
            sField = sField.Trim();
            if (bTime)
                return DateTime.TryParseExact(sField, TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) ? t.ToOADate() : double.NaN;
            return double.TryParse(sField, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN;
        }

        /// <summary>
        /// Sets the file's series to column xDesc on X against column yDesc on Y (the X/Y arrays
        /// and one TvpChartDataPoint per row, XTime the row's time) and its FileStats to the rows,
        /// time span and minimum and maximum of the two columns. A column the file lacks gives an
        /// empty series. translate turns English words into shown text (null: English).
        /// </summary>
        public static void SelectSeries(TvpGraphFileItem item, string xDesc, string yDesc, Func<string, string> translate)
        {
            Func<string, string> tr = translate ?? (s => s);
            int xc = item.Columns.FindIndex(c => c.sDesc == xDesc);
            int yc = item.Columns.FindIndex(c => c.sDesc == yDesc);
            int tc = item.Columns.FindIndex(c => c.sDesc == TimeColumn);
            bool bBoth = xc >= 0 && yc >= 0;
            item.ThisFileSeriesDataX = bBoth ? item.ColumnValues[xc] : new double[0];
            item.ThisFileSeriesDataY = bBoth ? item.ColumnValues[yc] : new double[0];
            var points = new List<TvpChartDataPoint>();
            for (int r = 0; r < item.ThisFileSeriesDataX.Length; r++)
            {
                points.Add(new TvpChartDataPoint
                {
                    X = item.ThisFileSeriesDataX[r],
                    Y = item.ThisFileSeriesDataY[r],
                    XTime = tc >= 0 ? FromOADate(item.ColumnValues[tc][r]) : default(DateTime),
                });
            }
            item.ThisFileSeriesData = points;

            int nRows = item.ColumnValues.Count > 0 ? item.ColumnValues[0].Length : 0;
            var stats = new List<string> { tr("Rows") + ": " + nRows.ToString(CultureInfo.CurrentCulture) };
            double[] times = tc >= 0 ? item.ColumnValues[tc].Where(IsFinite).ToArray() : new double[0];
            if (times.Length > 0)
            {
                stats.Add(tr("Start") + ": " + FormatValue(times.Min(), true) + " UTC");
                stats.Add(tr("End") + ": " + FormatValue(times.Max(), true) + " UTC");
                stats.Add(tr("Duration") + ": " + TimeSpan.FromSeconds(Math.Round((times.Max() - times.Min()) * 86400)).ToString("c"));
            }
            foreach (int c in new[] { xc, yc }.Where(c => c >= 0).Distinct())
            {
                double[] v = item.ColumnValues[c].Where(IsFinite).ToArray();
                if (v.Length == 0)
                    continue;
                TvpGraphAxisItem col = item.Columns[c];
                bool bTime = col.sDesc == TimeColumn;
                string sUnits = bTime || string.IsNullOrEmpty(col.TransUnits) ? "" : " " + col.TransUnits;
                stats.Add(tr(col.sDesc) + " " + tr("minimum") + ": " + FormatValue(v.Min(), bTime) + sUnits);
                stats.Add(tr(col.sDesc) + " " + tr("maximum") + ": " + FormatValue(v.Max(), bTime) + sUnits);
            }
            item.FileStats = stats;
        }

        private static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);

        private static DateTime FromOADate(double d)
        {
            return IsFinite(d) ? DateTime.SpecifyKind(DateTime.FromOADate(d), DateTimeKind.Utc) : default(DateTime);
        }

        private static string FormatValue(double d, bool bTime)
        {
            return bTime ? FromOADate(d).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) : d.ToString("0.###", CultureInfo.CurrentCulture);
        }
    }
}
