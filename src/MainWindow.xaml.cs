/*
 * Holds the main window's shared state as fields and properties: status flags, external GPS
 * settings, winch control over UDP, map thumbnail coordinates, and collections for graph choices,
 * files, networks and countries. Most members are public, so other code reads and sets them
 * directly. AutoModeColour switches the top button row background between two fixed colours.
 * LocalFilesMap and LocalFilesList share one backing field, so assigning either one replaces the
 * collection seen through both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Versioning;
using System.Security.RightsManagement;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net.Configuration;


namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool DateChangeBusy, bDoingNewGraphTab, bMapBeenDisplayedBefore;
        private string RestoreFormMax;
        public int nUDPCount;
        public SettingsScreen settingsScreen;
        private DispatcherTimer FirstMapDelayTimer;
        public TopPanel topPanel;
        private bool bFormClosing;
        public bool bSleepAvailable, bSleepEnabled;
        public bool bDoingMasterCheckbox;
        public string NewVersId;
        /// <summary>
        /// ObservableCollection raises change events when items are added or removed, so bound
        /// lists update; assigning a new collection object to the field raises no such event.
        /// </summary>
        public ObservableCollection<TvpGraphFileItem> GraphComboFileList;
        public ObservableCollection<TvpGraphAxisItem> GraphComboAList;
        public ObservableCollection<TvpGraphAxisItem> GraphComboBList;
        private bool SettingsClicked;
        private bool ConnectClicked;

        public DateTime FileListFromDate;
        public DateTime FileListToDate;
        public int downloadFileCount;
        public int downloadFileProgress;
        public int DownloadableFileListIndex;
        public int ExternalGpsChosenNmeaStringIndex;
        public string ExternalGPSInd;
        public string ExternalGpsComPort;
        public int ExternalGpsBaud;
        public string ExternalGpsNmea;
        /// <summary>
        /// These index fields are plain ints and start at 0, the default for an int field, so each
        /// one points at the first position until it is set.
        /// </summary>
        public int ExternalGpsValidIndex;
        public string ExternalGpsValidValue;
        public int ExternalGpsUtcIndex;
        public int ExternalGpsLatIndex;
        public int ExternalGpsNSIndex;
        public int ExternalGpsLonIndex;
        public int ExternalGpsEWIndex;
        private string ExternalGpsUtcValue;
        private string EGPSLbl1Content;
        private string EGPSLbl1ContentBad;
        private string ExternalGpsLatValue;
        private string ExternalGpsRawLatValue;
        private string ExternalGpsRawLatNSValue;
        private string ExternalGpsLonValue;
        private string ExternalGpsRawLonValue;
        private string ExternalGpsRawLonEWValue;

        //Winch Jogging -------------------------------------------
        public bool IsWinchJoggleOn;
        public string WinchJoggleReply;

        // Winch control over UDP
        public System.Net.IPAddress WinchIp;
        public int WinchPortNo;


        //Set for the whole of DoUDPJoggleWinch() -------------------
        public bool bDoingJoggleWinch;
        //---------------------------------------

        public string sDebugAD;
        public bool bDebugADCB;

        public int MapPinCountShowing;
        public int MapPinCountNoPin;

        /// <summary>
        /// Both arrays get 1500 slots when the window object is built; an index of 1500 or more
        /// throws IndexOutOfRangeException.
        /// </summary>
        public double[] thumbnailX = new double[1500];
        public double[] thumbnailY = new double[1500];

        public bool SettingMasterCheckBox;
        public int nDeleteFileIndex;
        private List<string> _Networks;
        private List<System.Net.IPAddress> ipAddresses;
        private ObservableCollection<ACountry> countryList;
        public int nImportFileIndex;

        /// <summary>
        /// Reads and writes _LocalFiles, the same field LocalFilesList uses, so both names always
        /// return the same collection instance.
        /// </summary>
        public ObservableCollection<TvpLocalFile> LocalFilesMap
        {
            get { return _LocalFiles; }
            set { _LocalFiles = value; }
        }

        /// <summary>
        /// Each call parses a hex colour string into a new SolidColorBrush: true gives #f17a0a and
        /// false gives #B0C5D9.
        /// </summary>
        internal void AutoModeColour(bool On)
        {
            if (On)
            {
                TopPanelButtonRow.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f17a0a"));
            }
            else
            {
                TopPanelButtonRow.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B0C5D9"));
            }
        }

        /// <summary>
        /// Same getter and setter as LocalFilesMap, so a change made through either name shows
        /// through the other.
        /// </summary>
        public ObservableCollection<TvpLocalFile> LocalFilesList
        {
            get { return _LocalFiles; }
            set { _LocalFiles = value; }
        }

        // This object will contain file information provided by the downloader
        public ObservableCollection<TvpDownloadFile> DownloadableFilesList { get; set; }
        /// <summary>
        /// Returns the list itself with no copy, so a caller that adds or removes items changes the
        /// window's own list.
        /// </summary>
        public List<string> Networks
        {
            get { return _Networks; }
            set { _Networks = value; }
        }

        /// <summary>
        /// Returns the countryList field as it is; the field has no initializer here, so it stays
        /// null until something assigns it.
        /// </summary>
        public ObservableCollection<ACountry> CountryList
        {
            get
            {
                return countryList;
            }
            set
            {
                countryList = value;
            }
        }
        private string WinchUDPWaitFor;
        /// <summary>
        /// Static, so one value is shared by every MainWindow instance rather than kept per window.
        /// </summary>
        static bool bContinue;
    }
}
