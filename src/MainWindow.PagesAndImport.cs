/*
 * Sets up the main window and drives page switching and file import. The constructor reads saved
 * settings through TvpModelMaster.Instance.vpDB (language, window bounds, download and data
 * thinning toggles, external GPS serial settings), fills the controls, and sets StartingApp to
 * false only once everything is loaded. DoStaticLabels sets every fixed caption from message keys;
 * the constructor calls it at startup and DoLanguageChange calls it again. Import is a chain that
 * works through ImportFileNames using nImportFileIndex: DoImport reads a file's header,
 * MoveToNextImportFile advances past files it cannot handle, and ImportConvertedSwift copies a
 * supported file and saves its details and thumbnail through the script helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using MapControl;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // flags, indicators, variables
        public bool StartingApp = true;  // app is starting - used to prevent events before app finished loading
        /// <summary>
        /// Read by the graph page code to decide whether it draws a single graph or several.
        /// </summary>
        public bool bMultiGraph = true;  // draw 1 or multi graphs on graph page

        // Variables
        public ObservableCollection<TopPanelMsg> topPanelMsgs = new ObservableCollection<TopPanelMsg>();
        /// <summary>
        /// Local file rows; OneOrMoreThanFileSelected scans this collection to check that at least
        /// one file is ticked.
        /// </summary>
        private ObservableCollection<TvpLocalFile> _LocalFiles = new ObservableCollection<TvpLocalFile>();
        /// <summary>
        /// Points at the same collection the thumbnail chart singleton holds, so changes made
        /// through either reference show up in both.
        /// </summary>
        public ObservableCollection<TvpChartPoint> SfChartData = TvpThumbNailChartData.Instance.ChartThumbNailData;
        /// <summary>
        /// Full paths chosen in the import dialog, processed in order through nImportFileIndex.
        /// </summary>
        public List<string> ImportFileNames = new List<string>();

        // External GPS
        public string SendGPSCommand = "";
        public string WinchJoggleSend = "";
        public string WinchResponse = "";
        public int UDPWaitTime = 10000;
        public SerialPort ExternalGpsSerialPort = new SerialPort();
        private int _maxDownload = -1;
        /// <summary>
        /// The three sentence ids a configured NMEA id is looked up in; the position found becomes
        /// ExternalGpsChosenNmeaStringIndex, or -1 when there is no match.
        /// </summary>
        public string[] ExternalGpsBaseNmeaStrings =
            {
                "$GPGGA",
                "$GPRMC",
                "$GPGLL"
            };
        /// <summary>
        /// Each row starts with the same sentence id as the matching entry in
        /// ExternalGpsBaseNmeaStrings, in the same order, so one index selects the row for a chosen
        /// sentence.
        /// </summary>
        public string[,] GpsNmeaDefinitionsStrings =
                {
                    { "$GPGGA", "|1|2|3|4|5|6|7|8|9|", "hhmmss.sss", "DM"  },
                    { "$GPRMC", "|A|", "hhmmss.sss", "DM"  },
                    { "$GPGLL", "|A|", "hhmmss.sss", "DM"  }
                };
        /// <summary>
        /// One row per sentence id, in the same order as the two tables above.
        /// </summary>
        public int[,] GpsNmeaDefinitionsIndexes =
                {
                    { 0, 6, 1, 2, 3, 4, 5 },      // GPGGA is  6 characters
                    { 0, 2, 1, 3, 4, 5, 6 },      // GPRMC is  6 characters
                    { 0, 6, 5, 1, 2, 3, 4 }       // GPGLL is  6 characters
                };


        // Used by Import
        private List<string> headerName = new List<string>();
        /// <summary>
        /// Kept in step with headerName: an entry here is the value for the name at the same index.
        /// </summary>
        private List<string> headerValue = new List<string>();
        // Header values read from a file for the UDP export
        private string sLat = "";
        private string sLon = "";
        private string sDateTime = "";
        // External GPS port and the part of a sentence received so far
        private SerialPort ExternalGPS = new SerialPort();
        /// <summary>
        /// Received serial text that is not yet a complete sentence is kept here until the rest of
        /// it arrives.
        /// </summary>
        private string BufferedData = "";

        public MainWindow()
        {
            InitializeComponent();
            // Binding the window to itself lets the XAML bind directly to this class's public
            // members.
            DataContext = this;

            // A relative folder name, so cached map tiles go under the process's current
            // directory.
            TileGenerator.CacheFolder = "ImageCache";
            TileGenerator.DownloadCountChanged += OnDownloadCountChanged;
            TileGenerator.DownloadError += OnDownloadError;
            // The interval is set later, when the map page is first opened; here only the handler
            // is attached.
            FirstMapDelayTimer = new DispatcherTimer();
            FirstMapDelayTimer.Tick += FirstMapDelayTimer_Tick;

            // Sets the thread pool minimum to 2 worker threads and 4 I/O completion threads, so
            // the pool does not hold back before starting that many threads for concurrent tile
            // downloads.
            ThreadPool.SetMinThreads(2, 4);     // faster image download

            string sLanguageId;
            sLanguageId = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("Language");
            // No saved language means a first run: the country list is filled and the selection
            // panel shown so the user can pick one.
            if (sLanguageId == "")
            {
                CountryList = new ObservableCollection<ACountry>();

                foreach (ACountry CountryItem in TvpModelMaster.Instance.vpDB.GetCountries())
                {
                    CountryList.Add(CountryItem);
                }

                LanguageSelection.Visibility = Visibility.Visible;
                lvCountries.ItemsSource = CountryList;
            }
            else
            {    // we know language
                // Int32.Parse throws if the saved value is not a whole number, which would stop
                // the constructor.
                TvpModelMaster.Instance.vpDB.LanguageId = Int32.Parse(sLanguageId);
            }

            // ---------------------------------------

            // Restore form size from last time
            RestoreFormMax = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("FormMax");
            // Saved bounds are restored only when both corners fall inside some monitor's working
            // area; the two corners may be on different monitors. Example: top 100, left 50,
            // height 800, width 1200 on a 1920 by 1080 working area at 0,0 gives a bottom-right of
            // 900,1250, so both checks pass.
            if (RestoreFormMax != "")
            {    // we have a setting

                double nFormTop = Convert.ToDouble(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("FormTop"));
                double nFormLeft = Convert.ToDouble(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("FormLeft"));
                double nFormHeight = Convert.ToDouble(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("FormHeight"));
                double nFormWidth = Convert.ToDouble(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("FormWidth"));
                bool bTopLeftOk = false;
                bool bBottomRightOk = false;

                foreach (Monitor WhichMonitor in Monitor.AllMonitors)
                {
                    if (nFormTop <= WhichMonitor.WorkingArea.Bottom && nFormTop >= WhichMonitor.WorkingArea.Top && nFormLeft >= WhichMonitor.WorkingArea.Left && nFormLeft <= WhichMonitor.WorkingArea.Right)
                    {
                        bTopLeftOk = true;
                    }
                    if (nFormTop + nFormHeight <= WhichMonitor.WorkingArea.Bottom && nFormTop + nFormHeight >= WhichMonitor.WorkingArea.Top && nFormLeft + nFormWidth >= WhichMonitor.WorkingArea.Left && nFormLeft + nFormWidth <= WhichMonitor.WorkingArea.Right)
                    {
                        bBottomRightOk = true;
                    }
                }
                // If either corner is off every monitor, for example after a display was removed,
                // the window falls back to filling the primary monitor's working area.
                if (bTopLeftOk
                    && bBottomRightOk)
                {

                    Top = nFormTop;
                    Left = nFormLeft;
                    Height = nFormHeight;
                    Width = nFormWidth;
                }
                else
                {
                    foreach (Monitor WhichMonitor in Monitor.AllMonitors)
                    {
                        if (WhichMonitor.IsPrimary)
                        {
                            Top = WhichMonitor.WorkingArea.Top;
                            Left = WhichMonitor.WorkingArea.Left;
                            Height = WhichMonitor.WorkingArea.Height;
                            Width = WhichMonitor.WorkingArea.Width;
                        }
                    }
                }

            }
            // The title and the version text both come from this assembly's version number.
            Title = "Syvelor Ocean - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            AppVers1.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            TvpModelMaster.Instance.mainWindow = this;
            topPanel = new TopPanel();
            // ---------------------------------------
            DoStaticLabels();
            // ---------------------------------------
            CheckLatestVersion();
            // ---------------------------------------
            TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();

            TopPanelMsg heading1 = new TopPanelMsg
            {
                IsHeading = true,
                ItemString = TvpModelMaster.Instance.vpUtility.getMsg("M-1")
            };

            // After this the top panel list holds just the heading row.
            TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(heading1);

            // Clearing ItemsSource and then setting it again makes the list view rebind and redraw
            // from topPanelMsgs.
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;

            // ---------------------------------------
            // Set date picker dates
            // ---------------------------------------
            DateTime OldestDate;
            // Only the date part is kept, so the pickers start at midnight of the newest file
            // date.
            OldestDate = TvpModelMaster.Instance.vpDB.GetLastFileDate().Date;
            // A date before 1950 counts as no usable date, and today tagged as UTC is used so the
            // later UTC-to-local conversion still applies.
            if (OldestDate < new DateTime(1950, 1, 1))
            {    // use arbitrary date if none in db or db corrupted
                OldestDate = DateTime.Today;
                OldestDate = DateTime.SpecifyKind(OldestDate, DateTimeKind.Utc);
            }
            // Date picker is with local time - we have db in UTC so convert
            datePickerListTo.SelectedDate = TimeZoneInfo.ConvertTimeFromUtc(OldestDate, TimeZoneInfo.Local);
            // The From date is six days before To, which gives a seven-day span counting both
            // ends; if this throws, for example because To has no value, From is left as it was.
            try
            {
                datePickerListFrom.SelectedDate = datePickerListTo.SelectedDate.Value.AddDays(-6);
            }
            catch
            {
                // ignore error
            }
            // ---------------------------------------
            // Graph Tab
            // ---------------------------------------
            GraphComboFileList = TvpGraphMain.Instance.GraphComboFileList;
            GraphComboFile.ItemsSource = GraphComboFileList;                // always has All Files entry
            GraphComboAList = TvpGraphMain.Instance.GraphComboAList;
            GraphComboBList = TvpGraphMain.Instance.GraphComboBList;
            GraphComboA.ItemsSource = GraphComboAList;                      // A should have detail on load
            GraphComboB.ItemsSource = GraphComboBList;                      // B is empty initially
            // ---------------------------------------
            // Download Tab
            // ---------------------------------------
            DownloadableFilesList = new ObservableCollection<TvpDownloadFile>();
            // ---------------------------------------
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("DownloadMethodToggle") == "1")
            {
                // A saved value of "1" means the enhanced download toggle is on; any other value,
                // including an empty one, leaves it off.
                ToggleEnhancedDownload.IsChecked = true;
            }
            else
            {
                ToggleEnhancedDownload.IsChecked = false;
            }
            // ---------------------------------------
            string sThinningTolerance = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("DataThinningTolerance");
            // If nothing is saved the text box keeps its XAML default.
            if (sThinningTolerance.Length > 0)
            {
                try
                {
                    // The saved text is parsed with the invariant culture and then written back in
                    // the current culture, so "0.5" can appear as "0,5" under a comma-decimal
                    // culture; text that cannot be parsed becomes "1".
                    sThinningTolerance = (float.Parse(sThinningTolerance, CultureInfo.InvariantCulture.NumberFormat)).ToString();
                }
                catch
                {
                    sThinningTolerance = "1";
                }
                ThinningTolerance.Text = sThinningTolerance;
            }
            // ---------------------------------------
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ToggleDataThinning") == "1")
            {
                ToggleDataThinning.IsChecked = true;
            }
            else
            {
                ToggleDataThinning.IsChecked = false;
            }
            // ---------------------------------------
            // External GPS
            // ---------------------------------------
            string sExternalGPSInd = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExternalGPSInd");
            EGPSLastReceived.Content = "";
            EGPSLastLat.Content = "";
            EGPSLastLon.Content = "";

            // The serial port is opened only when the saved flag is exactly "yes".
            if (sExternalGPSInd == "yes")
            {    // process serial port
                ExternalGPSPanel.Visibility = Visibility.Visible;
                // If the saved baud rate is not a number, TryParse sets it to 0.
                Int32.TryParse(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSBaud"), out int baud);
                ExternalGpsBaud = baud;
                ExternalGpsComPort = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSComPort");
                ExternalGpsNmea = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSNMEAId");
                // If the saved NMEA id is not one of the three known ids, this index is -1.
                ExternalGpsChosenNmeaStringIndex = Array.IndexOf(ExternalGpsBaseNmeaStrings, ExternalGpsNmea);
                // If opening the port, checking the instrument or showing the panel throws, an
                // error message is shown and the GPS panel is hidden, so startup continues without
                // the external GPS.
                try
                {
                    OpenSerialPort("Y");
                    CheckInstrumentAndExternalGPS();
                    ExternalGPSVisible("Y");
                }
                catch
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3253"));
                    ExternalGPSPanel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                ExternalGPSPanel.Visibility = Visibility.Collapsed;
            }

            // ---------------------------------------
            // Do At startup
            // ---------------------------------------
            StartingApp = false;
            // StartingApp is cleared before this, so events raised while the lists refresh are
            // handled normally rather than treated as startup noise.
            RefreshFileLists();
            ZoomMapToAllPins();
        }

        internal void DoLanguageChange()
        {
            // Lists are refreshed before the labels are redone so that list text produced from
            // messages uses the new language too.
            RefreshFileLists();
            DoStaticLabels();
            // The version alert text is only reset while the alert is showing; otherwise it keeps
            // its old text until it is shown.
            if (NewVersionAlert.IsVisible)
            {
                NewVersLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3020");                  // message about version update
                NewVersLabel3.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3021");                  // message about version update
            }
        }

        /// <summary>
        /// Each caption comes from a message key through getMsg, so calling this again after
        /// LanguageId changes relabels the whole window in the new language.
        /// </summary>
        internal void DoStaticLabels()
        {
            // Do all the labels that don't change once and for all on start up or when language changes
            // map Page
            ListMasterCheckboxWords.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-84");
            MainMapListFilesFrom.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3012");
            MainMapListFilesTo.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3013");          // to text in filter panel
            // ListFiles Page
            MainListFilesFrom.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3012");
            MainListFilesTo.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3013");          // to text in filter panel
            // ExportFiles Page
            ExportSelectHeading.Text= TvpModelMaster.Instance.vpUtility.getMsg("M-3014");
            ExportSelectFolderLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3015");
            ExportExportBtn.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3016");
            ExportStartBtn.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3018");
            // Download Page
            AMDownloadMethodHeading.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-4010");
            AMDownloadMethodLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-4010") + " :";
            DownlodM1Robust.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3038");
            DownlodM1Fast.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3039");
            DownloadMainHead1.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3071");
            DownloadMainHead2.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3072");
            DownloadMainHead3.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3073");
            btnDoDownload.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-138");
            btnSelectExportDir.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3108");
            checkBoxUDPKongsberg.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3123");
            checkBoxUDPKongsberg.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3123");             // need to do againg to show on page
            KongsbergExtensionFileLabel.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3122");
            SelectExtensionBtn.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3108");
            Port4001Lbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3124");
            Port14002Lbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3125");
            DataThinOn.Content=TvpModelMaster.Instance.vpUtility.getMsg("M-3131");
            DataThinOff.Content=TvpModelMaster.Instance.vpUtility.getMsg("M-3132");
            DataThinNote1.Content=TvpModelMaster.Instance.vpUtility.getMsg("M-3133");
            DataThinNote2.Content=TvpModelMaster.Instance.vpUtility.getMsg("M-3134");
            ThinningToleranceLabel.Content=TvpModelMaster.Instance.vpUtility.getMsg("M-3139");
            SPKongsbergNetworkCardLabel.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3140");
            // Panel For Control messages - Winch Pal special
            WinchSendMsg.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3217");
            cmbWinchNetworkCardLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3218");
            WinchPortLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3219");
            WinchPauseLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3220");
            WinchMsgLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3221");
            WinchAppendSerialNoLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3222");
            WinchAppendDepthLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3223");
            WinchSeperatorLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3224");
            WinchEndMarkerLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3225");
            WinchJoggleOptionLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3226");
            WinchFailCommsMsgLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3227");
            WinchFailCommsReplyLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3228");
            WinchControlTitle.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-4011");
            WinchTestLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4012");
            WinchTestOutLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4013");
            WinchTestInLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4014");
            MsgFromWinchCastCompleteLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4015");
            WinchPauseLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3220");
            WinchMsgLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3221");
            WinchAppendSerialNoLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3222");
            WinchAppendDepthLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3223");
            WinchSeperatorLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3224");
            // The map pin count label is updated here along with the other captions.
            WinchEndMarkerLbl.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3225"); DoMapPinCountLabel();
            Hyperlink SyvelorLink1 = new Hyperlink(new Run("support@instrument-maker.example"))
            {
                NavigateUri = new Uri("mailto:support@instrument-maker.example")
            };
            // The paragraph is cleared before new inlines are added, so calling this again on each
            // language change replaces the text instead of adding another copy.
            Paragraph firmwareErrorParagraph = WinchFirmwareErrorText;
            firmwareErrorParagraph.Inlines.Clear();
            firmwareErrorParagraph.Inlines.Add(new Run(TvpModelMaster.Instance.vpUtility.getMsg("M-3229") + " "));
            firmwareErrorParagraph.Inlines.Add(SyvelorLink1);
            Hyperlink SyvelorLink2 = new Hyperlink(new Run("support@instrument-maker.example"))
            {
                NavigateUri = new Uri("mailto:support@instrument-maker.example")
            };
            // Same clear-then-add pattern as the firmware error paragraph, for the dongle error
            // text.
            Paragraph dongleErrorParagraph = WinchBTDongleErrorText;
            dongleErrorParagraph.Inlines.Clear();
            dongleErrorParagraph.Inlines.Add(new Run(TvpModelMaster.Instance.vpUtility.getMsg("M-3230") + " "));
            dongleErrorParagraph.Inlines.Add(SyvelorLink2);

            // External GPS panel

            EGPSLbl0.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3255");
            EGPSLbl2.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3256");
            EGPSLbl3.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3257");
            EGPSLbl4.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3258");
            UpdateGPSFromExternal.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3260");
            EGPSLbl5.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3261");
            EGPSInstUpdated.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3262");
            EGPSLbl6.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3259");
            EGPSLbl7.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-1");
            ListMasterDirText.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3263");
            ListMasterDirRBAsc.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3264");
            ListMasterDirRBDesc.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3265");
            // To allow language change button names to change, rebind downloadable files list
            if (DownloadableFilesList != null)
            {
                // When the download list exists its count label is rebuilt in the current
                // language; if not, a zero count with the translated word is shown.
                UpdateDownloadCounts();
            }
            else
            {
                DownloadMainCountLabel.Content = "0 / 0 " + TvpModelMaster.Instance.vpUtility.getMsg("M-84");
            }
            btnDeleteSelected.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-139");
            btnDeleteAll.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3065");
            AMDMCI1.Content = DownlodM1Robust.Text;
            AMDMCI2.Content = DownlodM1Fast.Text;
            InterruptedText.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3058");
            // btnRun is enabled only while an instrument is connected (see DoButtons), so the
            // download script is asked to relabel its filter screen; otherwise the top panel is
            // reset to just the heading.
            if (btnRun.IsEnabled)
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "UpdateDownloadFilterScreenLabels");
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();

                TopPanelMsg heading1 = new TopPanelMsg
                {
                    IsHeading = true,
                    ItemString = TvpModelMaster.Instance.vpUtility.getMsg("M-1")
                };

                TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(heading1);

                TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
                TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;

            }

        }

        /// <summary>
        /// Only the two event strings checked below have any effect; any other value does nothing.
        /// </summary>
        internal void DoButtons(string EventThatHappened)
        {
            if (EventThatHappened == "InstConnected")
            {
                // Only the run button is enabled on connect; the robot and download buttons stay
                // as they were.
                btnRun.IsEnabled = true;
                // List changes as we just connected to instrument
                ResetDownloadFileList();
            }
            if (EventThatHappened == "InstDisconnected")
            {
                btnRun.IsEnabled = false;
                btnRobot.IsEnabled = false;
                btnDownload.IsEnabled = false;
                // List changes as we just disconnected from instrument
                ResetDownloadFileList();
            }
        }
        /// <summary>
        /// Clears the downloadable files and updates the counts. If the download page, tab 4, is
        /// showing, the selection is recalculated and the view moves to the list page, tab 0, so an
        /// emptied download list is not left on screen.
        /// </summary>
        public void ResetDownloadFileList()
        {
            DownloadableFilesList.Clear();
            UpdateDownloadCounts();
            if (MainTabView.SelectedIndex == 4)
            {
                CalcSelected();
                DoMainTabSelectPage(0);
            }
        }

        // ------------------------------------------------
        // Events from controls 
        // ------------------------------------------------
        private void ListBtnClicked(object sender, RoutedEventArgs e)
        {
            DoListButtonClicked();
        }
        public void DoListButtonClicked()
        {
            CalcSelected();
            DoMainTabSelectPage(0);
        }
        private void OnExpandClickedP(object sender, RoutedEventArgs e)
        {
            // Toggles between span 1 and span 2. At span 2 the tab view also covers the info
            // column and the top panel row is hidden; going back to span 1 shows the row again.
            if ((int)MainTabView.GetValue(Grid.ColumnSpanProperty) == 1)
            {
                Grid.SetColumnSpan(MainTabView, 2);
                TopPanelInfoRow.Visibility = Visibility.Hidden;
            }
            else
            {
                Grid.SetColumnSpan(MainTabView, 1);
                TopPanelInfoRow.Visibility = Visibility.Visible;
            }
        }
        private void MapBtnClicked(object sender, RoutedEventArgs e)
        {
            DoMainTabSelectPage(1);
            // The first time the map is opened the zoom waits 500 ms with the busy indicator on,
            // which gives the map control time to load; after that the zoom happens at once.
            if (!bMapBeenDisplayedBefore)
            {                                             // First Time displayed
                BusyOn("");
                bMapBeenDisplayedBefore = true;
                FirstMapDelayTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                FirstMapDelayTimer.Start();
            }
            else
            {
                ZoomMapToAllPins();
            }
        }
        
        public void FirstMapDelayTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the delayed zoom happens only once.
            FirstMapDelayTimer.Stop();
            // Invoke runs the zoom on the dispatcher thread and waits, so BusyOff happens only
            // after the zoom is done.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { ZoomMapToAllPins(); }));
            BusyOff();
        }
        private void ChartBtnClicked(object sender, RoutedEventArgs e)
        {
            // Clicking while the graph page is already showing does nothing, so the graph data is
            // not prepared again.
            if (MainTabView.SelectedIndex != 2)
            {
                DoChartButtonClicked();
            }
        }
        public void DoChartButtonClicked()
        {
            // Nothing happens unless at least one local file is ticked; the check shows its own
            // error message.
            if (OneOrMoreThanFileSelected())
            {
                // Use the last observed tvplocalfile list filter as a list/map/graph filter
                bDoingNewGraphTab = true;
                DoMainTabSelectPage(2);
                TvpGraphMain.Instance.PrepareData(GraphComboFile, GraphComboA, GraphComboB);
                bDoingNewGraphTab = false;
            }
        }
        public void DoMainTabSelectPage(int nPageNo)
        {
            // Setting SelectedIndex switches the visible page; the bin button is then enabled only
            // for pages 0, 1 and 4.
            MainTabView.SelectedIndex = nPageNo;
            if (nPageNo == 0 || nPageNo == 1 || nPageNo == 4)
            {    // list or charts or download list
                btnBin.IsEnabled = true;
            }
            else
            {
                btnBin.IsEnabled = false;
            }
            // Opening the download page also asks the download script to redraw its filter panel.
            if (nPageNo == 4)
            {    // download screen page
                DoDownloadFilterPageUpdate();
            }
        }
        /// <summary>
        /// Fills in the script helper's file, target panel, step and procedure names before running
        /// the function, so the script runs with this context; calling the function first would
        /// leave it using whatever context was there before.
        /// </summary>
        private void DoDownloadFilterPageUpdate()
        {
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.componentStackLayout = DownloadFilterPanel;
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "UpdateFilterScreen";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "UpdateFilterScreen";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "UpdateFilterScreen");
        }
        /// <summary>
        /// isChecked is a string, so a row counts as ticked only if it holds exactly "True". The
        /// loop does not stop at the first match; the result is just whether any row matched, and
        /// an error is shown when none did.
        /// </summary>
        public bool OneOrMoreThanFileSelected()
        {
            bool bResult = false;
            foreach (TvpLocalFile LocalFile in _LocalFiles)
            {
                if (LocalFile.isChecked == "True")
                {
                    bResult = true;
                }
            }
            if (!bResult)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-87");
            }

            return bResult;
        }
        // Import Tab
        private void ImportBtnClicked(object sender, RoutedEventArgs e)
        {
            // The last used import folder comes from the ini file; if none is saved, the user's
            // Documents folder is used.
            string s = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ImportFolder");
            if (s == "")
            {
                s = Environment.GetFolderPath(Environment.SpecialFolder.Personal);       // chose default user startup folder
            }
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Syvelor data Files (*.vp2)|*.vp2|All files (*.*)|*.*",
                Multiselect = true,
                InitialDirectory = s
            };
            var selectedFile = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so this is true only when the user confirmed the
            // dialog.
            if (selectedFile == true)
            {
                // FileName is the first selected file, so its folder is saved as the next starting
                // folder.
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ImportFolder", Path.GetDirectoryName(openFileDialog.FileName));
                ImportFileNames.Clear();
                foreach (string FileName in openFileDialog.FileNames)
                {
                    ImportFileNames.Add(FileName);
                }
                nImportFileIndex = 0;
                // The import flag stays set while the chain runs and is cleared by DoImport once
                // the index passes the last file.
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoingImport = true;
                DoImport();
            }
        }
        /// <summary>
        /// Processes the file at nImportFileIndex, or ends the chain when the index has passed the
        /// end of the list. A file that is missing required header keys or has an unknown
        /// instrument code shows an error and moves on through MoveToNextImportFile, which calls
        /// back here. After ImportConvertedSwift handles a file, this method does not move the
        /// index forward; the chain continues only when MoveToNextImportFile is called.
        /// </summary>
        public void DoImport()
        {
            if (nImportFileIndex < ImportFileNames.Count)
            {
                // The whole file is read into memory once and the same lines are passed on to the
                // import routine.
                string[] lines = File.ReadAllLines(ImportFileNames[nImportFileIndex]);
                // Extract header lines into lists
                headerName.Clear();
                headerValue.Clear();
                int i = 0;
                bool bLoop = true;
                // Header lines are read until a line equal to "[COLUMNS]", in any letter case. If
                // that marker is missing, the whole file is scanned for name=value pairs.
                while (bLoop && (i < lines.Length))
                {
                    if (lines[i].ToUpper() == "[COLUMNS]")
                    {
                        bLoop = false;
                    }
                    else
                    {
                        // A line is split at its first "=" only, so "Note=a=b" gives the name
                        // "Note" and the value "a=b". Lines without "=" are skipped.
                        int nEqPos = lines[i].IndexOf("=");
                        if (nEqPos > -1)
                        {
                            string sName = lines[i].Substring(0, nEqPos);
                            string sValue = lines[i].Substring(nEqPos + 1);
                            headerName.Add(sName);
                            headerValue.Add(sValue);
                        }
                    }
                    i++;
                }
                // Pick out insert info
                int serialNumberIndex = headerName.IndexOf("SerialNumber");
                int instrumentCodeIndex = headerName.IndexOf("InstrumentCode");
                if ((serialNumberIndex == -1) || (instrumentCodeIndex == -1))
                {     // Required parameters not there so bomb out
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3059") + ImportFileNames[nImportFileIndex]);
                    MoveToNextImportFile();
                }
                else
                {   // we have at least two data we need for any instrument type
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.ImportSerialNumber = headerValue[serialNumberIndex];
                    TvpModelMaster.Instance.vpDB.AddKnownInstrument(headerValue[serialNumberIndex], headerValue[instrumentCodeIndex]);
                    bool bProcessed = false;
                    // Only the first three characters of the instrument code pick the importer; a
                    // code starting with "001" goes to ImportConvertedSwift.
                    if (headerValue[instrumentCodeIndex].Substring(0, 3) == "001")
                    {    // convertedSwift     - first 3 characters indicate instrument. 2nd three characters indicate the sensors on board
                        ImportConvertedSwift(lines);
                        bProcessed = true;
                    }
                    if (!bProcessed)
                    {    // can cater for other types here as we make them
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3060") + ImportFileNames[nImportFileIndex]);
                        MoveToNextImportFile();
                    }
                }

            }
            else
            {
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoingImport = false;
            }
        }
        public void MoveToNextImportFile()
        {
            nImportFileIndex++;
            DoImport();
        }
        /// <summary>
        /// Copies the file into the data folder and reads position, site info, depth, row count and
        /// start time from the header lists that DoImport filled. It then builds a thumbnail from
        /// the rows after [DATA] and passes everything to DoChartPicAndSaveFileDetailsToDb. Any
        /// unreadable number makes float.Parse or Int16.Parse throw.
        /// </summary>
        public void ImportConvertedSwift(string[] lines)
        {
            // copy the whole file to our data folder
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.StopUDPMsg();
            // UDP messages are stopped before the import begins.
            string fName = Path.GetFileName(ImportFileNames[nImportFileIndex]);
            string sFileNameSource = ImportFileNames[nImportFileIndex];
            string sFileNameTarget = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), fName);
            // An existing file with the same name in the data folder is overwritten.
            File.Copy(sFileNameSource, sFileNameTarget, true);
            // The copy's last write time is set to the moment of import rather than kept from the
            // source file.
            File.SetLastWriteTime(sFileNameTarget, DateTime.Now);
            // extract the info from alreay fetched header info
            string sLat;
            int latitudeIndex = headerName.IndexOf("Latitude");
            // If the header has no Latitude, the string 999.000 is parsed instead; Longitude below
            // works the same way.
            sLat = "999.000";
            if (latitudeIndex != -1)
            {
                sLat = headerValue[latitudeIndex];
            }
            float nLat = float.Parse(sLat, CultureInfo.InvariantCulture.NumberFormat);

            string sLon;
            int longitudeIndex = headerName.IndexOf("Longitude");
            sLon = "999.000";
            if (longitudeIndex != -1)
            {
                sLon = headerValue[longitudeIndex];
            }
            float nLon = float.Parse(sLon, CultureInfo.InvariantCulture.NumberFormat);

            string sSiteInfo;
            int siteInfoIndex = headerName.IndexOf("SiteInfo");
            sSiteInfo = "";
            if (siteInfoIndex != -1)
            {
                sSiteInfo = headerValue[siteInfoIndex];
            }
            int siteInfoTypeIndex = headerName.IndexOf("SiteInfoType");
            string sSiteInfoWide = "N";
            // Site info is marked as wide text only when SiteInfoType is exactly "Unicode"; in
            // every other case it is "N".
            if ((siteInfoTypeIndex != -1) && (headerValue[siteInfoTypeIndex] == "Unicode"))
            {
                sSiteInfoWide = "Y";
            }
            string sMaxDepth;
            sMaxDepth = "";
            int maxDepthIndex = headerName.IndexOf("MaxDepthM");
            if (maxDepthIndex != -1)
            {
                sMaxDepth = headerValue[maxDepthIndex];
            }
            string sTotRows;
            sTotRows = "";
            int rowCountIndex = headerName.IndexOf("RowCount");
            if (rowCountIndex != -1)
            {
                sTotRows = headerValue[rowCountIndex];
            }
            string sFirmwareVersion;
            sFirmwareVersion = "";
            short nYY;
            short nMM;
            short nDD;
            short nHH;
            short nMN;
            short nSS;
            string sDateTime = "";
            // The start time is read from DateStartTime, or from DataStartTime if that name is
            // missing.
            int DateTimePos = headerName.IndexOf("DateStartTime");
            if (DateTimePos == -1)
            {    // try logged name
                DateTimePos = headerName.IndexOf("DataStartTime");
            }
            if (DateTimePos != -1)
            {
                sDateTime = headerValue[DateTimePos];
                // A 19-character value has one separator after each field, so year, month, day,
                // hour, minute and second are read at offsets 0, 5, 8, 11, 14 and 17.
                if (sDateTime.Length == 19)
                {
                    nYY = Int16.Parse(sDateTime.Substring(0, 4));
                    nMM = Int16.Parse(sDateTime.Substring(5, 2));
                    nDD = Int16.Parse(sDateTime.Substring(8, 2));
                    nHH = Int16.Parse(sDateTime.Substring(11, 2));
                    nMN = Int16.Parse(sDateTime.Substring(14, 2));
                    nSS = Int16.Parse(sDateTime.Substring(17, 2));
                }
                else if (sDateTime.Length == 14)
                {    // Converted format
                    nYY = Int16.Parse(sDateTime.Substring(0, 4));
                    nMM = Int16.Parse(sDateTime.Substring(4, 2));
                    nDD = Int16.Parse(sDateTime.Substring(6, 2));
                    nHH = Int16.Parse(sDateTime.Substring(8, 2));
                    nMN = Int16.Parse(sDateTime.Substring(10, 2));
                    nSS = Int16.Parse(sDateTime.Substring(12, 2));
                }
                else
                {
                    // Any other length, like a missing start time, sets every date and time part
                    // to zero.
                    nYY = 0;
                    nMM = 0;
                    nDD = 0;
                    nHH = 0;
                    nMN = 0;
                    nSS = 0;
                }
            }
            else
            {
                nYY = 0;
                nMM = 0;
                nDD = 0;
                nHH = 0;
                nMN = 0;
                nSS = 0;
            }

            // get chart data
            // draw graph thumbnail from collected data and save it as picture
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.NewThumbnail();
            int i = 0; // index for readying file
                       // find header
            bool bData = false;
            // Unlike the "[COLUMNS]" check, this match is case-sensitive; i ends up on the line
            // after "[DATA]".
            while (!bData && (i < lines.Length))
            {
                if (lines[i] == "[DATA]")
                {
                    bData = true;
                }
                i++;
            }
            // Two more lines after the marker are skipped, so data starts three lines below
            // "[DATA]". Without a marker, i is already past the end and no points are added.
            i += 2; // skip past next line heading entries
                    // Data is tab separated
            while (i < lines.Length)
            {
                string[] elements = lines[i].Split('\t');
                // Only rows with at least five tab-separated fields are used, which lets blank or
                // short lines through without an error. Column 1 is read as the depth value and column
                // 3 as the velocity value.
                if (elements.Length > 4)
                {
                    string sDepth = elements[1];
                    string sSoundVelocity = elements[3];
                    float nDepth = float.Parse(sDepth, CultureInfo.InvariantCulture.NumberFormat);
                    float nSoundVelocity = float.Parse(sSoundVelocity, CultureInfo.InvariantCulture.NumberFormat);
                    // The arguments are passed with velocity first, as xVal, then depth, as
                    // yVal.
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.AddPointToThumbnailList(nSoundVelocity, nDepth);   // SoundVelocity,Depth
                }
                i++;
            }
            // The firmware version is always an empty string on this path.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.DoChartPicAndSaveFileDetailsToDb(nLat, nLon, fName, sSiteInfo, 106, sMaxDepth, 105, sTotRows, 0, sFirmwareVersion, nYY, nMM, nDD, nHH, nMN, nSS, sSiteInfoWide);
        }
    }
}
