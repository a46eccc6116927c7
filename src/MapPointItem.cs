using System;
using System.ComponentModel;
using System.Windows.Media;

namespace zenvaRex
{
    /// <summary>
    /// One map pin: its position, the id that links it to its file, and its colour.
    /// </summary>
    public class MapPointItem : INotifyPropertyChanged
    {
        private SolidColorBrush _ColourBrush;

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Guid Id { get; set; }

        public SolidColorBrush ColourBrush
        {
            get { return _ColourBrush; }
            set
            {
                _ColourBrush = value;
                OnPropertyChanged("ColourBrush");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
