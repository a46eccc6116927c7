/*
 * Shows a map pin placed at the latitude and longitude of a MapPointItem on the map canvas. The
 * item becomes the DataContext, so its colour brush drives the pin's look. Clicking the pin
 * toggles it between green (selected) and red and reports the new state to the main window by item
 * Id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MapControl;
using System;

namespace zenvaRex.Controls
{
    public partial class MapPoint : UserControl
    {
        private Guid _guid;

        public MapPoint(MapPointItem item)
        {
            InitializeComponent();

            MapCanvas.SetLatitude(this, item.Latitude);
            MapCanvas.SetLongitude(this, item.Longitude);
            // This copy of the Id is changed only through the Id setter. The click handler uses
            // item.Id instead.
            _guid = item.Id;

            this.DataContext = item;
        }

        private void MapPinClicked(object sender, MouseButtonEventArgs e)
        {
            Path pinPath = (Path)sender;
            MapPointItem item = (MapPointItem)pinPath.DataContext;
            // This is a reference check against the shared Brushes.Green instance. Any other
            // brush, even another green one, counts as unselected, so the click turns the pin
            // green and selects it.
            if (item.ColourBrush == Brushes.Green)
            {
                item.ColourBrush = Brushes.Red;
                TvpModelMaster.Instance.mainWindow.toggleFileSelected(item.Id, false);
            }
            else
            {
                item.ColourBrush = Brushes.Green;
                TvpModelMaster.Instance.mainWindow.toggleFileSelected(item.Id, true);
            }
        }

        public Guid Id
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Acts on the pin passed in rather than on this instance. Any brush except the shared
        /// Brushes.Green instance sets red, and the main window is not notified.
        /// </summary>
        public void DoPinColour(MapPoint pin, SolidColorBrush brush)
        {
            MapPointItem item = (MapPointItem)pin.DataContext;
            if (brush == Brushes.Green)
            {
                item.ColourBrush = Brushes.Green;
            }
            else
            {
                item.ColourBrush = Brushes.Red;
            }
        }

    }

}
