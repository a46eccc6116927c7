/*
 * Holds a map marker's latitude, longitude and label as strings, and raises PropertyChanged with
 * the property's name after each set so bound views can refresh.
 */
using System.ComponentModel;

namespace zenvaRex
{
    public class MapMarker : INotifyPropertyChanged
    {
        /// <summary>
        /// Coordinates stay unparsed strings, with no format or range check.
        /// </summary>
        private string _Latitude;
        private string _Longitude;
        private string _Label;

        public string Latitude
        {
            get { return _Latitude; }
            set
            {
                // The event fires even when the new value equals the old one.
                _Latitude = value;
                OnPropertyChanged("Latitude");
            }
        }
        public string Longitude
        {
            get { return _Longitude; }
            set
            {
                _Longitude = value;
                OnPropertyChanged("Longitude");
            }
        }

        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyname)
        {
            // With no subscribers, the null check skips raising the event.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
