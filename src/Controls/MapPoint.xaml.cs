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

        /// <summary>
        /// The pin is placed on the map canvas at the item's coordinates and keeps the item's Id;
        /// clicks and colour changes work on the item through the DataContext.
        /// </summary>
        public MapPoint(MapPointItem res)
        {
            InitializeComponent();

            MapCanvas.SetLatitude(this, res.Latitude);
            MapCanvas.SetLongitude(this, res.Longitude);
            _guid = res.Id;

            this.DataContext = res;
        }

        private void MapPinClicked(object sender, MouseButtonEventArgs e)
        {
            Path thepath = (Path)sender;
            MapPointItem lp = (MapPointItem)thepath.DataContext;
            // Green means selected. The check compares instances, so any brush other than the
            // shared Brushes.Green counts as not selected and a click turns it green.
            if (lp.ColourBrush == Brushes.Green)
            {
                lp.ColourBrush = Brushes.Red;
                TvpModelMaster.Instance.mainWindow.toggleFileSelected(lp.Id, false);
            }
            else
            {
                lp.ColourBrush = Brushes.Green;
                TvpModelMaster.Instance.mainWindow.toggleFileSelected(lp.Id, true);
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
        /// Works on the pin passed in, not on this one. Any brush other than Brushes.Green itself
        /// sets red.
        /// </summary>
        public void DoPinColour(MapPoint sender, SolidColorBrush thebrush)
        {
            MapPointItem lp = (MapPointItem)sender.DataContext;
            if (thebrush == Brushes.Green)
            {
                lp.ColourBrush = Brushes.Green;
            }
            else
            {
                lp.ColourBrush = Brushes.Red;
            }
        }

    }

}
