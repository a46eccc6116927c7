// Stand-in for the MapControl library (a WPF map canvas fed by a tile server), which cannot be had
// here. This is not that library: it draws no tiles and downloads nothing. MapCanvas only places
// its children by Web Mercator projection around its centre at its zoom; TileGenerator only
// carries the settings and events the project touches.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MapControl
{
    /// <summary>
    /// A canvas showing a Web Mercator map area (a world of 256 * 2^Zoom pixels). Children are
    /// placed with the attached Latitude/Longitude properties and centred on their point (a child
    /// with no Latitude of its own is placed by Canvas.Left/Top). The canvas's own Latitude/Longitude
    /// values are its centre.
    /// </summary>
    public class MapCanvas : Canvas
    {
        private const double TileSize = 256, MaxLatitude = 85.0511287798, MinZoom = 1, MaxZoom = 19;

        public static readonly DependencyProperty LatitudeProperty = DependencyProperty.RegisterAttached(
            "Latitude", typeof(double), typeof(MapCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty LongitudeProperty = DependencyProperty.RegisterAttached(
            "Longitude", typeof(double), typeof(MapCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(MapCanvas),
            new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsArrange, null,
                (d, v) => Math.Max(MinZoom, Math.Min(MaxZoom, (double)v))));

        public static double GetLatitude(DependencyObject element) => (double)element.GetValue(LatitudeProperty);
        public static void SetLatitude(DependencyObject element, double value) => element.SetValue(LatitudeProperty, value);
        public static double GetLongitude(DependencyObject element) => (double)element.GetValue(LongitudeProperty);
        public static void SetLongitude(DependencyObject element, double value) => element.SetValue(LongitudeProperty, value);

        public MapCanvas()
        {
            ClipToBounds = true;
        }

        /// <summary>Zoom level; each step doubles the scale.</summary>
        public double Zoom
        {
            get => (double)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        /// <summary>
        /// The visible area in degrees: X = west longitude, Y = south latitude, Width and Height
        /// the longitude and latitude spans (so TopLeft is south-west, BottomRight north-east).
        /// </summary>
        public Rect Viewport
        {
            get
            {
                Point c = WorldCentre();
                double hw = ActualWidth / 2, hh = ActualHeight / 2;
                Point sw = ToLatLon(c.X - hw, c.Y + hh), ne = ToLatLon(c.X + hw, c.Y - hh);
                return new Rect(new Point(sw.Y, sw.X), new Point(ne.Y, ne.X));
            }
        }

        /// <summary>
        /// Centres the map on a point and picks the largest whole zoom at which an area of
        /// size (Width = longitude span, Height = latitude span, in degrees) fits the view.
        /// Throws ArgumentException when both spans are zero or less; the map is then unchanged.
        /// </summary>
        public void Center(double latitude, double longitude, Size size)
        {
            if (!(size.Width > 0) && !(size.Height > 0))
                throw new ArgumentException("The area to show has no size.", nameof(size));
            double width = ActualWidth > 0 ? ActualWidth : TileSize, height = ActualHeight > 0 ? ActualHeight : TileSize;
            double zoom = MaxZoom;
            if (size.Width > 0)
                zoom = Math.Min(zoom, Math.Log(width * 360.0 / (TileSize * size.Width), 2));
            if (size.Height > 0)
            {
                // Projected span as a fraction of the world's height.
                double span = Math.Abs(MercatorY(latitude + size.Height / 2) - MercatorY(latitude - size.Height / 2));
                if (span > 0) zoom = Math.Min(zoom, Math.Log(height / (TileSize * span), 2));
            }
            SetLatitude(this, ClampLatitude(latitude));
            SetLongitude(this, longitude);
            Zoom = Math.Floor(zoom);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Point c = WorldCentre();
            foreach (UIElement child in InternalChildren)
            {
                if (child == null) continue;
                if (child.ReadLocalValue(LatitudeProperty) == DependencyProperty.UnsetValue)
                {
                    // Not on the map: placed as on a plain Canvas.
                    double left = GetLeft(child), top = GetTop(child);
                    child.Arrange(new Rect(new Point(double.IsNaN(left) ? 0 : left, double.IsNaN(top) ? 0 : top), child.DesiredSize));
                    continue;
                }
                Point p = ToWorld(GetLatitude(child), GetLongitude(child));
                double x = p.X - c.X + arrangeSize.Width / 2 - child.DesiredSize.Width / 2;
                double y = p.Y - c.Y + arrangeSize.Height / 2 - child.DesiredSize.Height / 2;
                child.Arrange(new Rect(new Point(x, y), child.DesiredSize));
            }
            return arrangeSize;
        }

        private double WorldSize => TileSize * Math.Pow(2, Zoom);

        private Point WorldCentre() => ToWorld(GetLatitude(this), GetLongitude(this));

        /// <summary>Latitude/longitude to world pixels (0,0 at the north-west corner).</summary>
        private Point ToWorld(double latitude, double longitude) =>
            new Point((longitude + 180.0) / 360.0 * WorldSize, MercatorY(ClampLatitude(latitude)) * WorldSize);

        /// <summary>World pixels to a point holding (X = latitude, Y = longitude).</summary>
        private Point ToLatLon(double x, double y)
        {
            double n = Math.PI * (1 - 2 * y / WorldSize);
            return new Point(ClampLatitude(Math.Atan(Math.Sinh(n)) * 180.0 / Math.PI), x / WorldSize * 360.0 - 180.0);
        }

        /// <summary>Mercator y as a fraction of the world's height, 0 at the north edge.</summary>
        private static double MercatorY(double latitude)
        {
            double r = ClampLatitude(latitude) * Math.PI / 180.0;
            return (1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2;
        }

        private static double ClampLatitude(double latitude) => Math.Max(-MaxLatitude, Math.Min(MaxLatitude, latitude));
    }

    /// <summary>
    /// Tile download settings and progress. The stand-in downloads nothing, so DownloadCount stays
    /// 0 and the events are never raised.
    /// </summary>
    public static class TileGenerator
    {
        /// <summary>Folder the tiles would be cached in.</summary>
        public static string CacheFolder { get; set; }

        /// <summary>Number of tiles waiting to be downloaded.</summary>
        public static int DownloadCount { get; private set; }

#pragma warning disable 67
        /// <summary>Raised (possibly off the UI thread) when DownloadCount changes.</summary>
        public static event EventHandler DownloadCountChanged;

        /// <summary>Raised (possibly off the UI thread) when a tile cannot be downloaded.</summary>
        public static event EventHandler DownloadError;
#pragma warning restore 67
    }
}
