/*
 * Represents one file available for download as a bindable row. The constructor stores the name,
 * folder and size, parses the UTC date and time into a local DateTime, and looks up the local
 * database by the matching .vp2 name to decide whether the file was already downloaded. Files not
 * found there start selected, and files found start unselected. Selection changes made through
 * selected and InvertSelected move the shared DownloadFileSelected counter on
 * TvpModelMaster.Instance by one and ask the main window to refresh its counts. The string
 * properties isSelected, sDownloaded and sFileSize convert to and from the text forms used by the
 * view, and each construction increments the shared DownloadFileCount.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace zenvaRex
{
    public class TvpDownloadFile : INotifyPropertyChanged
    {
        private String FileName;
        private String Folder;
        /// <summary>
        /// Raw date text, which ConvertToDateTime joins with UtcFileTime before parsing.
        /// </summary>
        private string UtcFileDate;
        private string UtcFileTime;
        /// <summary>
        /// Stays at DateTime.MinValue until both UtcFileDate and UtcFileTime hold non-empty text.
        /// </summary>
        private DateTime UtcFileDateTime;
        private DateTime LocalFileDateTime;
        private int NFileSize;
        private bool Downloaded;   // whether this file has previously been downloaded
        
        private bool Selected;     // whether this file has been selected for download

        public event PropertyChangedEventHandler PropertyChanged;

        public String fileName
        {
            get { return FileName; }
            set { FileName = value; }
        }
        public String folder
        {
            get { return Folder; }
            set { Folder = value; }
        }
        public string utcFileDate
        {
            get { return UtcFileDate; }
            // Either setter reconverts, but the conversion only runs once both parts are present,
            // so the constructor's call after setting the date is skipped while the time is still
            // null.
            set { UtcFileDate = value; ConvertToDateTime(); }
        }
        public string utcFileTime
        {
            get { return UtcFileTime; }
            set { UtcFileTime = value; ConvertToDateTime(); }
        }

        /// <summary>
        /// Joins date and time with a space and parses them exactly as "yyyy/MM/dd HH:mm:ss", and
        /// text that doesn't match throws FormatException. With a null provider the current culture
        /// applies, and its date separator stands in for '/'. The parsed value has unspecified
        /// kind, which ToLocalTime treats as UTC.
        /// </summary>
        void ConvertToDateTime()
        {
            if ((UtcFileDate != "") && (UtcFileDate != null ) &&
                ( UtcFileTime != "" ) && (UtcFileTime != null ))
            {
                string sUtcFileDateTime = UtcFileDate + " " + UtcFileTime;
                UtcFileDateTime = DateTime.ParseExact(sUtcFileDateTime, "yyyy/MM/dd HH:mm:ss", null);
                LocalFileDateTime = UtcFileDateTime.ToLocalTime();
            }
        }


        public string localFileDateRO
        {
            // Before a successful conversion this returns the short date of DateTime.MinValue.
            get { return LocalFileDateTime.ToShortDateString(); }
        }

        public string localFileTimeRO
        {
            get { return LocalFileDateTime.ToShortTimeString(); }
        }
 

        public string sFileSize
        {
            get { return NFileSize.ToString();  }
            // Text that is not a whole number, such as "12 KB", leaves the size at 0, while "2048"
            // gives 2048.
            set { NFileSize = 0; Int32.TryParse(value, out NFileSize); }
        }
        public int nFileSize
        {
            get { return NFileSize; }
            set { NFileSize = value; }
        }
        public bool downloaded   // whether this file has previously been downloaded
        {
            get { return Downloaded; }
            set { Downloaded = value; }
        }
        public string sDownloaded   // whether this file has previously been downloaded
        {
            get { if (Downloaded) return "Y"; else return "N"; }
            // Any value other than exactly "Y", including null or "y", clears the flag.
            set {if (value == "Y") Downloaded = true; else Downloaded = false;}
        }
        public bool selected     // whether this file has been selected for download
        {
            get { return Selected; }
            // Every assignment moves the shared counter by one, adding one for true and
            // subtracting one for false, without comparing against the previous value. It then
            // notifies the "isSelected" binding and refreshes the main window's counts.
            set
            {
                Selected = value;
                if (Selected)
                    TvpModelMaster.Instance.DownloadFileSelected++;
                else
                    TvpModelMaster.Instance.DownloadFileSelected--;
                OnPropertyChanged("isSelected");
                TvpModelMaster.Instance.mainWindow.UpdateDownloadCounts();
            }
        }
        public string isSelected     // whether this file has been selected for download
        {
            get
            {
                if (Selected) return "True";
                else return "False";
            }
            // Writes the field directly rather than through selected, so the shared counter and
            // the window's counts are not changed here. Only the exact text "True" selects.
            set
            {
                if (value == "True")
                    Selected = true;
                else
                    Selected = false;
                OnPropertyChanged("isSelected");
            }
        }
        /// <summary>
        /// Flips the selection and moves the shared counter by one in the matching direction, then
        /// notifies the binding and refreshes the counts.
        /// </summary>
        public void InvertSelected()
        {
            if (!Selected)
            {
                Selected = true;
                TvpModelMaster.Instance.DownloadFileSelected++;
            }
            else
            {
                Selected = false;
                TvpModelMaster.Instance.DownloadFileSelected--;
            }
            OnPropertyChanged("isSelected");
            TvpModelMaster.Instance.mainWindow.UpdateDownloadCounts();
        }

        public TvpDownloadFile(string inFileName, string inFolder, string inUtcFileDate, string inUtcFileTime, string inFileSize)
        {
            fileName = inFileName;
            folder = inFolder;
            utcFileDate = inUtcFileDate;
            utcFileTime = inUtcFileTime;
            sFileSize = inFileSize;
            TvpModelMaster.Instance.DownloadFileCount++;
            // Drops the last three characters and appends "vp2", so "data.pdb" becomes "data.vp2".
            // A name shorter than three characters makes Substring throw.
            string sLocalFileName = inFileName.Substring(0, (inFileName.Length - 3)) + "vp2";    // change file name from .pdb to .vp2
            // With no matching row in the local database the file counts as not yet downloaded,
            // and setting selected to true adds one to the counter.
            if (TvpModelMaster.Instance.vpDB.GetFilesByName(sLocalFileName).Count == 0)
            {
                downloaded = false;
                selected = true;
            }
            else
            {
                downloaded = true;
                // Paired with selected = false below, which subtracts one, so an
                // already-downloaded file leaves the counter unchanged overall.
                TvpModelMaster.Instance.DownloadFileSelected++;
                selected = false;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copies the handler first so that a subscriber removed between the null check and the
            // call can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
