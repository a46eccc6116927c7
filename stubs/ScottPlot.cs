// Stand-in for ScottPlot 4 (a plotting library), which NuGet here does not serve. This is not
// ScottPlot: it draws plain line/marker series with System.Drawing and nothing else.
//
// API of this stand-in:
//   ScottPlot.Plot(int width = 800, int height = 600)          figure of that size in pixels
//     Plottable.ScatterPlot AddScatter(double[] xs, double[] ys, Color? color = null,
//                                      float lineWidth = 1, float markerSize = 5)
//     void Remove(Plottable.ScatterPlot)   void Clear()         remove one / all series
//     Renderable.Axis XAxis, YAxis                              axis label and manual ticks
//     void XLabel(string)   void YLabel(string)                 same as XAxis.Label / YAxis.Label
//     bool YAxisInverted                                        true: Y grows downwards
//     void Frameless(bool enable = true)                        no margins, frame, ticks or labels
//     void AxisAuto(double horizontalMargin = .05, double verticalMargin = .1)
//                                                               fit visible series (margins: fractions)
//     void SaveFig(string path)                                 the figure saved as PNG
//   ScottPlot.Plottable.ScatterPlot: double[] Xs, Ys; Color LineColor; float LineWidth;
//     float MarkerSize (0: no markers); bool IsVisible = true
//   ScottPlot.Renderable.Axis: void Label(string);
//     void ManualTickPositions(double[] positions, string[] labels) (empty arrays: no ticks)
//     void DateTimeFormat(bool enable) values are OLE Automation dates, ticked as times of day
//   ScottPlot.WpfPlot (WPF control): Plot Plot; void Refresh() draws Plot at the control's size
//     (also redrawn when the control is resized).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;

namespace ScottPlot
{
    /// <summary>A figure: series, axes and limits, drawn with System.Drawing.</summary>
    public class Plot
    {
        private readonly List<Plottable.ScatterPlot> _series = new List<Plottable.ScatterPlot>();
        private bool _frameless;
        private double? _xMin, _xMax, _yMin, _yMax;

        public Plot(int width = 800, int height = 600)
        {
            Resize(width, height);
        }

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        public Renderable.Axis XAxis { get; } = new Renderable.Axis();
        public Renderable.Axis YAxis { get; } = new Renderable.Axis();
        public bool YAxisInverted { get; set; }

        internal void Resize(int width, int height)
        {
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
        }

        public Plottable.ScatterPlot AddScatter(double[] xs, double[] ys, Color? color = null, float lineWidth = 1, float markerSize = 5)
        {
            var s = new Plottable.ScatterPlot(xs, ys)
            {
                LineColor = color ?? Palette[_series.Count % Palette.Length],
                LineWidth = lineWidth,
                MarkerSize = markerSize,
            };
            _series.Add(s);
            return s;
        }

        public void Remove(Plottable.ScatterPlot plottable) => _series.Remove(plottable);
        public void Clear() => _series.Clear();
        public void XLabel(string label) => XAxis.Label(label);
        public void YLabel(string label) => YAxis.Label(label);
        public void Frameless(bool enable = true) => _frameless = enable;

        /// <summary>Fits the limits to the visible series' finite points, widened by the margins.</summary>
        public void AxisAuto(double horizontalMargin = .05, double verticalMargin = .1)
        {
            var (x0, x1) = Range(s => s.Xs);
            var (y0, y1) = Range(s => s.Ys);
            double dx = (x1 - x0) * horizontalMargin / 2, dy = (y1 - y0) * verticalMargin / 2;
            _xMin = x0 - dx; _xMax = x1 + dx; _yMin = y0 - dy; _yMax = y1 + dy;
        }

        public void SaveFig(string path)
        {
            using (Bitmap bmp = Render())
                bmp.Save(path, ImageFormat.Png);
        }

        /// <summary>Draws the figure onto a new Width x Height bitmap.</summary>
        internal Bitmap Render()
        {
            var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.Clear(Color.White);
                g.SmoothingMode = SmoothingMode.AntiAlias;

                var (x0, x1) = _xMin.HasValue && _xMax.HasValue ? (_xMin.Value, _xMax.Value) : Range(s => s.Xs);
                var (y0, y1) = _yMin.HasValue && _yMax.HasValue ? (_yMin.Value, _yMax.Value) : Range(s => s.Ys);
                if (x1 <= x0) { x0 -= 0.5; x1 += 0.5; }
                if (y1 <= y0) { y0 -= 0.5; y1 += 0.5; }

                // Data area: the whole bitmap when frameless, else inside margins for ticks and labels.
                RectangleF area = _frameless ? new RectangleF(0, 0, Width - 1, Height - 1)
                    : new RectangleF(55, 10, Math.Max(1, Width - 65), Math.Max(1, Height - 50));
                float PX(double x) => (float)(area.Left + (x - x0) / (x1 - x0) * area.Width);
                float PY(double y) => YAxisInverted
                    ? (float)(area.Top + (y - y0) / (y1 - y0) * area.Height)
                    : (float)(area.Bottom - (y - y0) / (y1 - y0) * area.Height);

                if (!_frameless)
                {
                    var sf = new StringFormat { Alignment = StringAlignment.Center };
                    foreach (var (v, text) in Ticks(XAxis, x0, x1))
                    {
                        g.DrawLine(Pens.LightGray, PX(v), area.Top, PX(v), area.Bottom);
                        g.DrawString(text, font, Brushes.Black, PX(v), area.Bottom + 3, sf);
                    }
                    var sfr = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
                    foreach (var (v, text) in Ticks(YAxis, y0, y1))
                    {
                        g.DrawLine(Pens.LightGray, area.Left, PY(v), area.Right, PY(v));
                        g.DrawString(text, font, Brushes.Black, area.Left - 3, PY(v), sfr);
                    }
                    g.DrawRectangle(Pens.Black, area.X, area.Y, area.Width, area.Height);
                    if (!string.IsNullOrEmpty(XAxis.LabelText))
                        g.DrawString(XAxis.LabelText, font, Brushes.Black, area.Left + area.Width / 2, Height - 16, sf);
                    if (!string.IsNullOrEmpty(YAxis.LabelText))
                    {
                        var state = g.Save();
                        g.TranslateTransform(2, area.Top + area.Height / 2);
                        g.RotateTransform(-90);
                        g.DrawString(YAxis.LabelText, font, Brushes.Black, 0, 0, sf);
                        g.Restore(state);
                    }
                }

                g.SetClip(area);
                foreach (var s in _series.Where(s => s.IsVisible && s.Xs != null && s.Ys != null))
                {
                    var pts = new List<PointF>();
                    int n = Math.Min(s.Xs.Length, s.Ys.Length);
                    for (int i = 0; i < n; i++)
                        if (IsFinite(s.Xs[i]) && IsFinite(s.Ys[i]))
                            pts.Add(new PointF(PX(s.Xs[i]), PY(s.Ys[i])));
                    if (s.LineWidth > 0 && pts.Count > 1)
                        using (var pen = new Pen(s.LineColor, s.LineWidth) { LineJoin = LineJoin.Round })
                            g.DrawLines(pen, pts.ToArray());
                    if (s.MarkerSize > 0)
                        using (var brush = new SolidBrush(s.LineColor))
                            foreach (var p in pts)
                                g.FillEllipse(brush, p.X - s.MarkerSize / 2, p.Y - s.MarkerSize / 2, s.MarkerSize, s.MarkerSize);
                }
            }
            return bmp;
        }

        private static readonly Color[] Palette =
            { Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14), Color.FromArgb(44, 160, 44), Color.FromArgb(214, 39, 40), Color.FromArgb(148, 103, 189) };

        private static bool IsFinite(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

        /// <summary>Smallest and largest finite value over the visible series (0..1 when none).</summary>
        private (double, double) Range(Func<Plottable.ScatterPlot, double[]> pick)
        {
            var values = _series.Where(s => s.IsVisible && pick(s) != null).SelectMany(pick).Where(IsFinite).ToList();
            return values.Count == 0 ? (0.0, 1.0) : (values.Min(), values.Max());
        }

        /// <summary>The axis's manual ticks inside the range, or about five round ones.</summary>
        private static IEnumerable<(double, string)> Ticks(Renderable.Axis axis, double min, double max)
        {
            if (axis.TickPositions != null)
            {
                for (int i = 0; i < axis.TickPositions.Length; i++)
                    if (axis.TickPositions[i] >= min && axis.TickPositions[i] <= max)
                        yield return (axis.TickPositions[i], axis.TickLabels != null && i < axis.TickLabels.Length ? axis.TickLabels[i] : "");
                yield break;
            }
            if (axis.IsDateTime)
            {   // round steps in seconds, labelled with the time of day (or the date)
                double span = (max - min) * 86400;
                double sec = new double[] { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200 }
                    .FirstOrDefault(c => span / c <= 6);
                if (sec == 0) sec = 86400 * Math.Max(1, Math.Ceiling(span / 86400 / 6));
                for (double t = Math.Ceiling(min * 86400 / sec) * sec; t <= max * 86400 + sec * 1e-9; t += sec)
                    if (t / 86400 > -657435 && t / 86400 < 2958466)
                        yield return (t / 86400, DateTime.FromOADate(t / 86400).ToString(sec < 86400 ? "HH:mm:ss" : "yyyy/MM/dd", CultureInfo.InvariantCulture));
                yield break;
            }
            double raw = (max - min) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / mag;
            double step = (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10) * mag;
            for (double v = Math.Ceiling(min / step) * step; v <= max + step * 1e-9; v += step)
                yield return (v, Math.Round(v, 10).ToString("G6", CultureInfo.CurrentCulture));
        }
    }

    /// <summary>A WPF control that shows a Plot, drawn by Refresh() at the control's size.</summary>
    public class WpfPlot : System.Windows.Controls.ContentControl
    {
        private readonly System.Windows.Controls.Image _image = new System.Windows.Controls.Image { Stretch = System.Windows.Media.Stretch.Fill };

        public WpfPlot()
        {
            Content = _image;
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            SizeChanged += (s, e) => Refresh();
        }

        public Plot Plot { get; } = new Plot();

        /// <summary>Draws the plot at the control's current size into the control.</summary>
        public void Refresh()
        {
            int w = (int)Math.Round(ActualWidth), h = (int)Math.Round(ActualHeight);
            if (w < 1 || h < 1) return;
            Plot.Resize(w, h);
            using (Bitmap bmp = Plot.Render())
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    _image.Source = System.Windows.Media.Imaging.BitmapSource.Create(w, h, 96, 96,
                        System.Windows.Media.PixelFormats.Bgra32, null, data.Scan0, data.Stride * h, data.Stride);
                }
                finally { bmp.UnlockBits(data); }
            }
        }
    }
}

namespace ScottPlot.Plottable
{
    /// <summary>A series of X/Y points drawn as a line with optional round markers.</summary>
    public class ScatterPlot
    {
        public ScatterPlot(double[] xs, double[] ys)
        {
            Xs = xs;
            Ys = ys;
        }

        public double[] Xs { get; set; }
        public double[] Ys { get; set; }
        public Color LineColor { get; set; } = Color.Blue;
        public float LineWidth { get; set; } = 1;
        public float MarkerSize { get; set; } = 5;
        public bool IsVisible { get; set; } = true;
    }
}

namespace ScottPlot.Renderable
{
    /// <summary>One axis: its label and, when set, its manual tick positions and labels.</summary>
    public class Axis
    {
        internal string LabelText { get; private set; }
        internal double[] TickPositions { get; private set; }
        internal string[] TickLabels { get; private set; }

        internal bool IsDateTime { get; private set; }

        public void Label(string label) => LabelText = label;

        public void DateTimeFormat(bool enable) => IsDateTime = enable;

        public void ManualTickPositions(double[] positions, string[] labels)
        {
            TickPositions = positions ?? new double[0];
            TickLabels = labels ?? new string[0];
        }
    }
}

namespace ScottPlot.WPF
{
    // The project imports this namespace; the control itself is ScottPlot.WpfPlot.
    internal static class NamespaceMarker { }
}
