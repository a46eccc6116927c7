/*
 * Holds one locally stored file record, combining the fields stored through the SQLite mapping
 * with display values used by a bound list and the map, such as column widths, formatted dates,
 * extras text and images. Selection lives in a private flag exposed as the "True"/"False" string
 * isChecked. Setting isChecked from the list informs the main window about the map pin identified
 * by PinGuid and then has the window recalculate selection. SetSelectedFromPin takes a change that
 * comes from the pin side instead. Properties with explicit setters raise PropertyChanged so the
 * bound view refreshes.
 */
using System;
using System.Windows.Media;
using SQLite;
using System.ComponentModel;

namespace zenvaRex
{
    public class TvpLocalFile : MapMarker, INotifyPropertyChanged
    {
        private Boolean Selected;

        private Boolean DoSubsequentUpdate = true;

        private int dateColumnWidth;
        /// <summary>
        /// Raises a change on each set so that columns bound to this width resize.
        /// </summary>
        public int DateColumnWidth
        {
            get { return dateColumnWidth; }
            set { dateColumnWidth = value; OnPropertyChanged("DateColumnWidth"); }
        }
        private int dateColumnWidth2;
        public int DateColumnWidth2
        {
            get { return dateColumnWidth2; }
            set { dateColumnWidth2 = value; OnPropertyChanged("DateColumnWidth2"); }
        }
        private int dateColumnWidth3;
        public int DateColumnWidth3
        {
            get { return dateColumnWidth3; }
            set { dateColumnWidth3 = value; OnPropertyChanged("DateColumnWidth3"); }
        }

        public bool RefreshDeleteInd { get; set; }
        public Guid PinGuid { get; set; }                  // used by the TvpMapPins to relate pin to file
        private String _sDisplaySiteInfo;
        public string sDisplaySiteInfo                   
        {
            get { return _sDisplaySiteInfo; }
            set { _sDisplaySiteInfo = value; OnPropertyChanged("sDisplaySiteInfo"); }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Marked as the auto-increment primary key, so the SQLite library assigns SerNo on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int SerNo { get; set; }
        public DateTime Created { get; set; }
        public int Device { get; set; }
        public String FileName { get; set; }
        public String SiteInfo { get; set; }
        public String SiteInfoUnicode { get; set; }
        public byte[] ImageBlob { get; set; }

        private String extrasDisp1;
        public String ExtrasDisp1
        {
            get { return extrasDisp1; }
            set { extrasDisp1 = value; OnPropertyChanged("ExtrasDisp1"); }
        }
        private String extrasDisp2;
        public String ExtrasDisp2
        {
            get { return extrasDisp2; }
            set { extrasDisp2 = value; OnPropertyChanged("ExtrasDisp2"); }
        }
        private String extrasDisp3;
        public String ExtrasDisp3
        {
            get { return extrasDisp3; }
            set { extrasDisp3 = value; OnPropertyChanged("ExtrasDisp3"); }
        }

        public int ExtrasID1 { get; set; }
        public int ExtrasID2 { get; set; }
        public int ExtrasID3 { get; set; }
        public String ExtrasVal1 { get; set; }
        public String ExtrasVal2 { get; set; }
        public String ExtrasVal3 { get; set; }

        public ImageSource ImageName { get; set; }
        public String sImageName { get; set; }
        public String sGraphImgFileName { get; set; }
        public String sFileDate { get; set; }
        public String sFileTime { get; set; }
        public String sLocalFileDate { get; set; }
        public String sLocalFileTime { get; set; }
        public String sDeviceSerialNo { get; set; }
        public String sSiteInfo { get; set; }

        public String sDeviceImage { get; set; }

        /// <summary>
        /// Read-only mirror of the selection flag in the same "True"/"False" form as isChecked, and
        /// no change event is raised under this name.
        /// </summary>
        public string Label
        {
            get
            {
                if (Selected)
                    return "True";
                else
                    return "False";
            }
        }
        public string isChecked
        {
            get
            {
                if (Selected)
                    return "True";
                else
                    return "False";
            }
            // Any value other than exactly "True" deselects. The main window is told about the pin
            // for PinGuid before selection is recalculated, and then the checkbox binding is
            // notified.
            set
            {
                if (value == "True")
                {
                    Selected = true;
                    TvpModelMaster.Instance.mainWindow.MapPinSelectedChange(PinGuid, Selected);
                    CalcSelected();
                }
                else
                {
                    Selected = false;
                    TvpModelMaster.Instance.mainWindow.MapPinSelectedChange(PinGuid, Selected);
                    CalcSelected();
                }
                OnPropertyChanged("isChecked");
            }
        }
        /// <summary>
        /// Unlike the isChecked setter, this does not call MapPinSelectedChange, so the change is
        /// not passed back to the map pin. It still has the window recalculate and notifies the
        /// checkbox binding.
        /// </summary>
        public void SetSelectedFromPin(Boolean Checked)
        {
            Selected = Checked;
            CalcSelected();
            OnPropertyChanged("isChecked");
        }
        /// <summary>
        /// Delegates entirely to the main window's CalcSelected and changes nothing in this record.
        /// </summary>
        public void CalcSelected()
        {
            TvpModelMaster.Instance.mainWindow.CalcSelected();
        }
        /// <summary>
        /// Flips the flag and notifies the binding only, so neither the map pin nor the main
        /// window's CalcSelected is updated here.
        /// </summary>
        public void InvertChecked()
        {
            if (!Selected)
            {
                Selected = true;
            }
            else
            {
                Selected = false;
            }
            OnPropertyChanged("isChecked");
        }

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied before the null check so that an unsubscribe in between cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
