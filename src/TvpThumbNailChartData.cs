/*
 * Keeps one shared, observable list of chart points that callers empty or extend through this
 * instance, raising a change notice after each call.
 */
using System.ComponentModel;

namespace zenvaRex
{
    public sealed class TvpThumbNailChartData : INotifyPropertyChanged
    {
        public static readonly TvpThumbNailChartData instance = new TvpThumbNailChartData();
        static TvpThumbNailChartData()
        {

        }
        private TvpThumbNailChartData()
        {

        }
        public static TvpThumbNailChartData Instance
        {
            get
            {

                // Creates the list on first read through this getter, and again whenever it was
                // set to null through the public setter.
                if (instance.ChartThumbNailData == null)
                {
                    instance.ChartThumbNailData = new System.Collections.ObjectModel.ObservableCollection<TvpChartPoint>();
                }

                return instance;
            }

        }

        public System.Collections.ObjectModel.ObservableCollection<TvpChartPoint> ChartThumbNailData { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public void ClearData()
        {
            ChartThumbNailData.Clear();
            // Clearing and adding both report the name "xVal", so listeners get one notice per
            // call.
            OnPropertyChanged("xVal");
        }
        public void AddData(double xVal, double yVal)
        {
            ChartThumbNailData.Add(new TvpChartPoint(xVal, yVal));
            OnPropertyChanged("xVal");
        }

        public void OnPropertyChanged(string name)
        {
            // The local copy keeps a subscriber removed after the null check from leaving nothing
            // to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }
    }
}
