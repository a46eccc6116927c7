/*
 * Serves as the bridge between MoonSharp Lua scripts and the rest of the application: scripts call
 * its methods, and nearly every call is forwarded to the shared TvpModelMaster.Instance services
 * (serial link, utility, database, main window). Serial reads run as a step machine:
 * ReadUntil/ReadBytes record which step follows success or failure, the serial layer calls
 * ReadUntilIsFinished or ReadBytesIsFinished when done, and that callback stores nextstep and
 * re-enters the script function named by scriptFile and proc. Binary and text readers and one text
 * writer are kept open in fields between script calls, so an Open call must come before the reads
 * or writes that use it. After a cast is parsed, DoChartPicAndSaveFileDetailsToDb renders a
 * thumbnail and a 500 ms one-shot timer then saves the file record. In auto mode this is followed
 * by an export and, when enabled, repeating winch UDP messages on a 10-second timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ScottPlot;
using System.Threading.Tasks;
using System.Threading;
using MoonSharp.Interpreter;
using zenvaRex.Controls;
using System.Windows.Threading;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace zenvaRex
{
    public class ScriptHelper
    {
        // for UDP winch msg
        Timer AllowChartRefresh;
        /// <summary>
        /// Sends the winch UDP message on each tick; FinishUpAutoMode sets its 10-second interval,
        /// StartUDPTimer starts it after a pause, and only StopUDPMsg stops it.
        /// </summary>
        DispatcherTimer UDPMsgTimer;
        /// <summary>
        /// One-shot timer: DoChartPic starts it with a 500 ms interval and its tick stops it before
        /// saving the pending file details.
        /// </summary>
        DispatcherTimer ThumbnailUpdateTimer;
        /// <summary>
        /// Message counter for the winch UDP text: incremented once per FinishUpAutoMode that
        /// enables winch messages, shown as three digits, and reset to 0 in the tick once it passes
        /// 999.
        /// </summary>
        private int UDPCount = 0;

        /// <summary>
        /// "Y" or "N", set by InputBinaryReadSiteInfo according to the two leading marker bytes of
        /// the site info block.
        /// </summary>
        public string SiteInfoIsUniCode;
        public string SiteInfoASCII;

        /// <summary>
        /// Upper-case hex of the site info bytes after the two marker bytes, or "~~ N/A ~~" when
        /// the block was not marked as unicode.
        /// </summary>
        public string SiteInfoHexUNICODE;

        /// <summary>
        /// Stop request flag that scripts poll through DoStopClicked; PutInRunModeInNotContinuous
        /// resets it to false.
        /// </summary>
        public bool bDoStop = false;

        #region Properties
        public int downloadNumFiles;
        public int downloadNumBytes;
        public int downloadtype;
        public double downloadsecs;
        public string downloadDoWarning;
        public string PostConnectionOK;
        /// <summary>
        /// Base folder for OutputOpenFileLocalFolder and CopyDataFileToExportFolder; it must be
        /// assigned before either is called.
        /// </summary>
        public string ExportFolder;
        /// <summary>
        /// File types handed to the 999Export script by ExportAutoMode; when it is empty, that
        /// export is skipped and FinishUpAutoMode runs directly.
        /// </summary>
        public string AutoModeExportFileTypes;
        public string AutoModeKongsbergUDPExtensionFile;
        public int nRetries;

        public int FilesToDeleteCount;
        public int FilesToDeleteIndex;
        /// <summary>
        /// Full path of the composited thumbnail written by DoChartPic; SaveFileDetailsToDb deletes
        /// it after the record is inserted.
        /// </summary>
        private string sPicPath;
        /// <summary>
        /// Full path of the bare 53 x 53 chart image written by DoChartPic before it is drawn onto
        /// the base thumbnail; deleted in SaveFileDetailsToDb.
        /// </summary>
        private string sChartPicPath;

        #endregion

        /// <summary>
        /// Counter that keeps image names distinct within a session: the first DoChartPic writes
        /// "100.png" and "100a.png", the next "101.png" and "101a.png".
        /// </summary>
        private int filenum = 100;

        /// <summary>
        /// When true, SaveFileDetailsToDb records ImportSerialNumber instead of the selected
        /// instrument and then moves to the next import file, and the download selection is left
        /// untouched.
        /// </summary>
        public bool bDoingImport = false;
        
        #region KeepERunner
        public bool GotCrLf = false;
        /// <summary>
        /// Set only by ExternalGPSAllowed: true for "Y", false for anything else.
        /// </summary>
        public bool InstrumentAllowsExternalGPS = false;
        
        /// <summary>
        /// Target panel for the add* form builders; it must be assigned through
        /// componentStackLayout before any of them is called, or adding a child throws.
        /// </summary>
        private StackPanel ComponentStackLayout;

        /// <summary>
        /// Set by SetSelectedInstrumentSerialNo; used as the serial number in database inserts
        /// outside import mode and appended to winch UDP messages.
        /// </summary>
        public string TheSelectedInstrumentSerialNo;
        public string TheSelectedInstrumentCode;
        private string DownloadLocalDateFrom;
        private string DownloadUTCDateTime;
        private string DownloadLocalTimeFrom;
        private string DownloadLocalTimeTo;
        /// <summary>
        /// Local start and end of the requested download window, filled by
        /// DownloadLocalFrom/DownloadLocalTo; the UTC twins feed the Download*utc properties.
        /// </summary>
        private DateTime DownloadLocalFromDate;
        private DateTime DownloadLocalToDate;
        private DateTime DownloadUTCFromDate;
        private DateTime DownloadUTCToDate;
        /// <summary>
        /// Single open binary input stream shared by every InputBinary* method; InputBinaryOpenFile
        /// assigns it and InputBinaryCloseFile closes it.
        /// </summary>
        private BinaryReader InputBinaryFile;
        /// <summary>
        /// Single open text reader used by InTextReadLine, inTextfileStartOver and
        /// CheckInputTextEOF.
        /// </summary>
        private StreamReader InputTextStreamReader;
        private FileStream OutputTextFile;
        /// <summary>
        /// Writer used by every Output* method; each OutputOpenFile variant assigns it and
        /// OutputCloseFile disposes it.
        /// </summary>
        private StreamWriter OutputTextStreamWriter;
        /// <summary>
        /// Refreshed by CheckInputBinaryEOF after opening and after each successful binary read or
        /// seek, so scripts can loop until it becomes true.
        /// </summary>
        public bool InputBinaryEOF;
        /// <summary>
        /// Refreshed only when a script calls CheckInputTextEOF; InTextReadLine itself does not
        /// update it.
        /// </summary>
        public bool InputTextEOF;
        public int nExportCount;

        // SendAndReceiveInstrumentStorage stuff...
        public string PreWinchOK = "";
        public string WinchFirmware = "Y";
        /// <summary>
        /// "Y" or "N"; CheckBTDongle overwrites it with the result of the Bluetooth wait.
        /// </summary>
        public string WinchBTDongle = "Y";
        /// <summary>
        /// Step name the running script dispatches on; the read-completion callbacks set it before
        /// re-entering the script.
        /// </summary>
        private string NextStep;
        public string _CmdResult;
        /// <summary>
        /// Script file and function that ReadUntilIsFinished and ReadBytesIsFinished call back
        /// into, so they must name the function that issued the read.
        /// </summary>
        private string ScriptFile;
        private string Proc;
        private string SubProc;
        /// <summary>
        /// Retries already made for the last stored read; reset to 0 by each fresh
        /// ReadUntil/ReadBytes and counted up by the Redo methods.
        /// </summary>
        private int StorednRetryCount;
        /// <summary>
        /// Parameters of the most recent ReadUntil or ReadBytes, kept so the Redo methods can
        /// resend them; the command, timeout, residual and step fields are shared by both kinds of
        /// read, so a Redo must follow a call of its own kind.
        /// </summary>
        private string StoredsCmd;
        private string StoredsSrch;
        private int StorednTimeout;
        private string StoredsClearResidual;
        private string StoredsRemoveSrch;
        private string StoredsRemoveCmd;
        private string StoredsGoodStep;
        private string StoredsErrorStep;
        private string StoredsSrchMustBeAtEnd;
        private int StoredNumBytes;
        private string StoredsFileName;
        /// <summary>
        /// Cast details captured by DoChartPicAndSaveFileDetailsToDb and consumed by
        /// SaveFileDetailsToDb when the thumbnail timer fires, so only one file can be pending at a
        /// time.
        /// </summary>
        private float pendingLat;
        private float pendingLon;
        private string pendingOutFilename;
        private string pendingSiteInfo;
        private int pendingExtrasID1;
        private int pendingExtrasID2;
        private int pendingExtrasID3;
        private string pendingExtrasVal1;
        private string pendingExtrasVal2;
        private string pendingExtrasVal3;
        private DateTime pendingDateStart;
        /// <summary>
        /// File name only of the composited thumbnail, which is what InsertFile receives.
        /// </summary>
        private string sPicName;
        private string pendingSiteInfoIsUnicode;
        /// <summary>
        /// Serial number recorded by SaveFileDetailsToDb when bDoingImport is true.
        /// </summary>
        public string ImportSerialNumber;

        /// <summary>
        /// Cleared by ExportAutoMode before the export script runs and filled by that script
        /// through AddToExportFileList.
        /// </summary>
        public List<string> ExportFileList = new List<string>();

        /// <summary>
        /// Three parallel lists read by the FilesToDeleteGet* methods with the same index, so
        /// entries must be added to all three in step.
        /// </summary>
        public List<string> FilesToDeleteFileNames  = new List<string>();
        public List<string> FilesToDeleteFolders = new List<string>();
        public List<int> FilesToDeleteListIndex = new List<int>();

        /// <summary>
        /// StoreMaxDepth sets it, and UDPMsgTimer_Tick sends nothing while it still holds -999.
        /// </summary>
        public double nLastMaxDepth = -999; // this is also used to flag as invalid nLastMaxDepth is -999

        #endregion // KeepERunner

        /// <summary>
        /// Steps chosen by the read-completion callbacks on failure and on success; a "-1" argument
        /// is stored as "", which makes the callback skip re-entering the script.
        /// </summary>
        private string _ErrorStep = "";
        private string _CmdCompleteStep = "";

        /// <summary>
        /// Only wires the tick handlers; neither timer is started here.
        /// </summary>
        public ScriptHelper()
        {
            UDPMsgTimer = new System.Windows.Threading.DispatcherTimer();
            UDPMsgTimer.Tick += UDPMsgTimer_Tick;
            ThumbnailUpdateTimer = new System.Windows.Threading.DispatcherTimer();
            ThumbnailUpdateTimer.Tick += ThumbnailUpdateTimer_Tick;
        }

        /// <summary>
        /// Sets "N" first, so a wait that returns false leaves the flag at "N".
        /// </summary>
        public void CheckBTDongle()
        {
            // check BT connection
            WinchBTDongle = "N";
            if(TvpModelMaster.Instance.vpSerial.WaitBluetoothConnection())
            {
                WinchBTDongle = "Y";
            }
        }

        /// <summary>
        /// Index-based accessors for scripts; an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string FilesToDeleteGetDir(int nIndex)
        {
            return FilesToDeleteFolders[nIndex];
        }

        public string FilesToDeleteGetFilename(int nIndex)
        {
            return FilesToDeleteFileNames[nIndex];
        }

        public int FilesToDeleteGetIndex(int nIndex)
        {
            return FilesToDeleteListIndex[nIndex];
        }

        /// <summary>
        /// Pass deletion progress from the script to the main window, which owns the file lists.
        /// </summary>
        public void DoneDeletingAFiles(int TheIndex)
        {
            TvpModelMaster.Instance.mainWindow.DoneDeletingAFiles(TheIndex);
        }

        public void DoneDeletingAllFiles()
        {
            TvpModelMaster.Instance.mainWindow.DoneDeletingAllFiles();
        }

        public void DoneClearingSDCard()
        {
            TvpModelMaster.Instance.mainWindow.DoneClearingSDCard();
        }

        public void StopDownload(bool SendTerminateChar)
        {
            TvpModelMaster.Instance.vpSerial.StopDownload(SendTerminateChar);
        }

        public void DoInstrumentImage(string instCode)
        {
            TvpModelMaster.Instance.mainWindow.topPanel.UpdateInstrumentImage(instCode);
        }

        /// <summary>
        /// Cached decoded HTML of the last instrument shown, reused while the instrument code stays
        /// the same.
        /// </summary>
        string sInstrumentHtml = "";

        /// <summary>
        /// Decodes the instrument code only when it differs from the top panel's current
        /// instrument; otherwise the HTML cached in sInstrumentHtml by an earlier call is reused.
        /// The image and CurrentInstrument are updated after the HTML is built, so both checks
        /// compare against the old instrument.
        /// </summary>
        public void DecoderInstrumentToTopPanel(string instrumentCode, string TopPanelAfterInstrument)
        {
            if (instrumentCode != TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument)
            {
                sInstrumentHtml = TvpModelMaster.Instance.vpUtility.DecodeInstrumentToListOrHTML(instrumentCode, "H");
            }

            TvpModelMaster.Instance.mainWindow.topPanel.htmlChangeable = sInstrumentHtml + TopPanelAfterInstrument;
            TvpModelMaster.Instance.mainWindow.topPanel.BuildHTML();

            if (instrumentCode != TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument)
            {
                TvpModelMaster.Instance.mainWindow.topPanel.UpdateInstrumentImage(instrumentCode);
                TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument = instrumentCode;
            }

            // Setting ItemsSource to null and back makes the ListView re-read the message
            // collection, which a plain collection does not announce by itself.
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;
        }

        public void AddTopPanelMessages(string sFormat, string sMessage)
        {
        }

        /// <summary>
        /// Clears the message collection; the list on screen changes only if bRefresh is true,
        /// which rebinds it.
        /// </summary>
        public void ClearTopPanelMessages(bool bRefresh)
        {
            TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();
            if (bRefresh == true)
            {
                RefreshTopPanelMessages();
            }
        }

        public void RefreshTopPanelMessages()
        {
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
            TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;
        }

        public string DecodeInstrumentCode(string instrumentCode)
        {
            // in MoonSharp,  passing a string[] to a LUA script is not easy,  therefore, decode to html
            return TvpModelMaster.Instance.vpUtility.DecodeInstrumentToListOrHTML(instrumentCode,"H");
        }

        /// <summary>
        /// Replaces the whole top panel HTML, unlike DecoderInstrumentToTopPanel, which prefixes
        /// the decoded instrument HTML.
        /// </summary>
        public void UpdateTopPanelCompleteText(string TopPanelCompleteText)
        {
            TvpModelMaster.Instance.mainWindow.topPanel.htmlChangeable = TopPanelCompleteText;
            TvpModelMaster.Instance.mainWindow.topPanel.BuildHTML();
            RefreshTopPanelMessages();
        }

        /// <summary>
        /// Reads the code from the top panel, which DecoderInstrumentToTopPanel and
        /// SetSelectedInstrumentSerialNo keep current.
        /// </summary>
        public string CurrentInstrumentCode()
        {
            return TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument;
        }

        // set the StackPanel that will be populated with components
        public StackPanel componentStackLayout
        {
            get { return ComponentStackLayout; }
            set { ComponentStackLayout = value; }
        }

        /// <summary>
        /// Builds an edit box with its label text looked up by message id through getMsg, appends
        /// it to ComponentStackLayout, and returns it wrapped as UserData so the script can read
        /// and change it later. The change script and function are stored on the control for it to
        /// call.
        /// </summary>
        public DynValue addEditBox(string sLabel, string sValue, string sError, string sName, string ChangeScript, string ChangeFunction)
        {
            zenvaRex.Controls.FormEditBox eb = new zenvaRex.Controls.FormEditBox();
            eb.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            eb.xText = sValue;
            eb.xError = sError;
            eb.xCompName = sName;
            eb.onChangeScriptFile = ChangeScript;
            eb.onChangeScriptFunction = ChangeFunction;
            ComponentStackLayout.Children.Add(eb);
            eb.bLoading = "N"; // prevent recursion on display
            return UserData.Create(eb);

        }

        /// <summary>
        /// Adds an empty StackPanel of the given height as a vertical spacer.
        /// </summary>
        public void AddBlankSpace(int BlankHeight)
        {
            StackPanel blankPanel = new StackPanel();
            blankPanel.Height = BlankHeight;
            ComponentStackLayout.Children.Add(blankPanel);
        }

        /// <summary>
        /// An empty sValue leaves the date picker's own default text in place.
        /// </summary>
        public DynValue addDatePickerBox(string sLabel, string sValue, string sError, string sName, string ChangeScript, string ChangeFunction)
        {
            zenvaRex.Controls.FormDatePicker dp = new zenvaRex.Controls.FormDatePicker();
            dp.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            if (sValue != "") { dp.xText = sValue; }
            dp.xError = sError;
            dp.xCompName = sName;
            dp.onChangeScriptFile = ChangeScript;
            dp.onChangeScriptFunction = ChangeFunction;
            ComponentStackLayout.Children.Add(dp);
            dp.bLoading = "N"; // prevent recursion on display
            return UserData.Create(dp);
        }

        /// <summary>
        /// The choices arrive as a string array from the script; the selected index is applied as
        /// given, with no range check here.
        /// </summary>
        public DynValue addComboBox(String[] sChoices, string sLabel, int iSelectedIndex, string sError, string sName, string ChangeScript, string ChangeFunction)
        {
            zenvaRex.Controls.FormComboBox cb = new zenvaRex.Controls.FormComboBox();
            cb.xChoices = sChoices;
            cb.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            cb.xSelectedIndex = iSelectedIndex;
            cb.xError = sError;
            cb.onChangeScriptFile = ChangeScript;
            cb.onChangeScriptFunction = ChangeFunction;
            cb.xCompName = sName;
            ComponentStackLayout.Children.Add(cb);
            cb.bLoading = "N"; // prevent recursion on display
            return UserData.Create(cb);
        }

        public DynValue addCheckBox(string sLabel, string sChecked, string sError, string sName, string ChangeScript, string ChangeFunction)
        {
            zenvaRex.Controls.FormCheckBox chk = new zenvaRex.Controls.FormCheckBox();
            chk.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            chk.xState = sChecked;
            chk.xError = sError;
            chk.onChangeScriptFile = ChangeScript;
            chk.onChangeScriptFunction = ChangeFunction;
            chk.xCompName = sName;
            ComponentStackLayout.Children.Add(chk);
            chk.bLoading = "N"; // prevent recursion on display
            return UserData.Create(chk);
        }

        /// <summary>
        /// Unlike the input controls, buttons get no bLoading change; the click script and function
        /// are stored on the button.
        /// </summary>
        public DynValue addButton(string sLabel, string sName, string ClickScript, string ClickFunction)
        {
            zenvaRex.Controls.FormButton btn = new zenvaRex.Controls.FormButton();
            btn.onClickScriptFile = ClickScript;
            btn.onClickScriptFunction = ClickFunction;
            btn.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            btn.xCompName = sName;
            ComponentStackLayout.Children.Add(btn);
            return UserData.Create(btn);
        }
        /// <summary>
        /// Places the button in the main window's DownloadButtonGrid at the given cell rather than
        /// in ComponentStackLayout.
        /// </summary>
        public DynValue addGridButton(string sLabel, string sName, string ClickScript, string ClickFunction, int nColumn, int nRow)
        {
            zenvaRex.Controls.FormButton btn = new zenvaRex.Controls.FormButton();
            btn.onClickScriptFile = ClickScript;
            btn.onClickScriptFunction = ClickFunction;
            btn.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            btn.xCompName = sName;
            TvpModelMaster.Instance.mainWindow.DownloadButtonGrid.Children.Add(btn);
            Grid.SetRow(btn, nRow);
            Grid.SetColumn(btn, nColumn);
            return UserData.Create(btn);
        }

        /// <summary>
        /// Looks the grid up by name on the main window; because of the "as" cast, a missing name
        /// or a non-Grid element gives null and the Add call then throws NullReferenceException.
        /// </summary>
        public DynValue addButton2(string sLabel, string sName, string ClickScript, string ClickFunction, string sGridName, int nGridRow, int nGridCol)
        {
            zenvaRex.Controls.FormButton btn = new zenvaRex.Controls.FormButton();
            btn.onClickScriptFile = ClickScript;
            btn.onClickScriptFunction = ClickFunction;
            btn.xLabel = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            btn.xCompName = sName;
            Grid targetGrid = TvpModelMaster.Instance.mainWindow.FindName(sGridName) as Grid;
            targetGrid.Children.Add(btn);
            Grid.SetRow(btn, nGridRow);
            Grid.SetColumn(btn, nGridCol);
            return UserData.Create(btn);
        }

        public DynValue addGrid()
        {
            zenvaRex.Controls.FormGrid grid = new zenvaRex.Controls.FormGrid();
            ComponentStackLayout.Children.Add(grid);
            return UserData.Create(grid);
        }

        /// <summary>
        /// Column and row sizes of the download button grid are handled by the main window; these
        /// only forward the names and size texts.
        /// </summary>
        public void DWBGCSize(string sColumnName, string sColumnSize)
        {
            TvpModelMaster.Instance.mainWindow.DWBGCSize(sColumnName, sColumnSize);
        }

        public void DWBGRSize(string sRowName, string sRowSize)
        {
            TvpModelMaster.Instance.mainWindow.DWBGRSize(sRowName, sRowSize);
        }

        public void AddDWBGButton(string sText, int nRow, int nCol)
        {
            TvpModelMaster.Instance.mainWindow.AddDWBGButton(sText, nRow, nCol);
        }

        /// <summary>
        /// Section header whose title is looked up by message id, like the other builders.
        /// </summary>
        public DynValue addHeading(string sLabel, string sName)
        {
            zenvaRex.Controls.FormSectionHeader header = new zenvaRex.Controls.FormSectionHeader();
            header.xTitle = TvpModelMaster.Instance.vpUtility.getMsg(sLabel);
            header.xCompName = sName;
            ComponentStackLayout.Children.Add(header);
            return UserData.Create(header);
        }

        /// <summary>
        /// Shows the text exactly as given, with no getMsg lookup, and with a 20-unit margin on all
        /// sides.
        /// </summary>
        public void addTextBlock(string sLabelContents)
        {
            TextBlock tb = new TextBlock();
            tb.Text = sLabelContents;
            tb.Margin = new Thickness(20);
            ComponentStackLayout.Children.Add(tb);
        }

        /// <summary>
        /// Only an exact "Y" turns the setting on; any other value turns it off.
        /// </summary>
        public void NoFileFromReadByte(string bYN)
        {
            if (bYN == "Y")
            {
                TvpModelMaster.Instance.vpSerial.NoFileFromReadByte = true;
            }
            else
            {
                TvpModelMaster.Instance.vpSerial.NoFileFromReadByte = false;
            }
        }

        /// <summary>
        /// Joins the date and time with a space and parses them in the current culture; the result
        /// is treated as local time and converted to UTC. If parsing fails, an M-78 error is shown
        /// with the exception text and both stored dates keep their previous values.
        /// </summary>
        public void DownloadLocalFrom(string sDateFrom, string sTimeFrom)
        { 
            string sFrom = sDateFrom + " " + sTimeFrom;

            try
            {
                DownloadLocalFromDate = DateTime.Parse(sFrom);
                DownloadUTCFromDate = DownloadLocalFromDate.ToUniversalTime();

            }
            catch (Exception ex)
            {
                ErrorStop(getMsg("M-78") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Same parsing and error handling as DownloadLocalFrom, for the end of the window.
        /// </summary>
        public void DownloadLocalTo(string sDateTo, string sTimeTo)
        {
            string sTo = sDateTo + " " + sTimeTo;

            try
            {
                DownloadLocalToDate = DateTime.Parse(sTo);
                DownloadUTCToDate = DownloadLocalToDate.ToUniversalTime();

            }
            catch (Exception ex)
            {
                ErrorStop(getMsg("M-78") + ":" + ex.Message);
            }
        }

        /// <summary>
        /// In a custom format string "/" is replaced by the current culture's date separator,
        /// unlike the escaped "\\/" in DateTimeSplitAndTickTimeToString.
        /// </summary>
        public string DownloadYYYYMMDDutcFrom
        {
            get
            {
                return DownloadUTCFromDate.ToString("yyyy/MM/dd");
            }
        }

        public string DownloadYYYYMMDDutcTo
        {
            get
            {
                return DownloadUTCToDate.ToString("yyyy/MM/dd");
            }
        }

        /// <summary>
        /// Year and month as six digits, for example "YYYYMM", with no separator.
        /// </summary>
        public string DownloadYYYYMMutcFrom
        {
            get
            {
                return DownloadUTCFromDate.ToString("yyyyMM");
            }
        }

        public string DownloadYYYYMMutcTo
        {
            get
            {
                return DownloadUTCToDate.ToString("yyyyMM");
            }
        }

        public string DownloadDDutcFrom
        {
            get
            {
                return DownloadUTCFromDate.ToString("dd");
            }
        }

        public string DownloadDDutcTo
        {
            get
            {
                return DownloadUTCToDate.ToString("dd");
            }
        }

        /// <summary>
        /// "H" gives the hour without a leading zero, so seven o'clock gives "7:05:09", and ":" is
        /// the culture's time separator.
        /// </summary>
        public string DownloadHHMMSSutcFrom
        {
            get
            {
                return DownloadUTCFromDate.ToString("H:mm:ss");
            }
        }

        public string DownloadHHMMSSutcTo
        {
            get
            {
                return DownloadUTCToDate.ToString("H:mm:ss");
            }
        }
        
        /// <summary>
        /// Read and written by scripts to pick their next step; the read callbacks overwrite it.
        /// </summary>
        public string nextstep
        {
            get { return NextStep; }
            set { NextStep = value; }
        }

        public string CmdResult
        {
            get { return _CmdResult; }
            set { _CmdResult = value; }
        }

        public string scriptFile
        {
            get { return ScriptFile; }
            set { ScriptFile = value; }
        }

        public string proc
        {
            get { return Proc; }
            set { Proc = value; }
        }

        public string subProc
        {
            get { return SubProc; }
            set { SubProc = value; }
        }

        /// <summary>
        /// Index into the main window's downloadable files; DoChartPicAndSaveFileDetailsToDb uses
        /// it to clear that file's selection.
        /// </summary>
        public int DownloadableFileIndex
        {
            get;
            internal set;
        }

        public void logStatusMsg(string sMsg)
        {
            TvpModelMaster.Instance.vpUtility.logMsg(sMsg);
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the current step.
        /// </summary>
        public bool CheckNextStepIs(string theStepToTest)
        {
            bool bRetVal = false;
            if (theStepToTest == nextstep)
            {
                bRetVal = true;
            }
            return bRetVal;
        }

        /// <summary>
        /// Only forwards the text to DoErrorMessage; no step or script state is changed here.
        /// </summary>
        public void ErrorStop(string sMsg)
        {
            TvpModelMaster.Instance.vpUtility.DoErrorMessage(sMsg);
        }

        public void ErrorStopNoMainThread(string sMsg)
        {
            TvpModelMaster.Instance.vpUtility.NoMainThreadDoErrorMessage(sMsg);
        }

        public void ShowMsg(string sMsg)
        {
            TvpModelMaster.Instance.vpUtility.DoInfoMessage(sMsg);
        }

        public void DoDebugMsg(string sMsg)
        {
        }

        public int GetMsgIDFromEnglish(string sText)
        {
            return TvpModelMaster.Instance.vpDB.GetMsgIDFromEnglish(sText);
        }

        /// <summary>
        /// Blocks the calling thread for delayms through Sleep before taking up to nNumBytes
        /// characters from the serial residual buffer.
        /// </summary>
        public string NextCharsFromResidual(int nNumBytes, int delayms)
        {
            Sleep(delayms);
            return TvpModelMaster.Instance.vpSerial.NextCharsFromResidual(nNumBytes);
        }

        /// <summary>
        /// Returns the UTF-16 code of the character, so 'A' gives 65 and '0' gives 48.
        /// </summary>
        public int ByteFromChar(char TheChar)
        {
            return (int)TheChar; // or Subtract(48)
        }

        /// <summary>
        /// Turns the utility's bool into "Y"/"N", the form scripts test for.
        /// </summary>
        public string checksum(string TheData, int nCS1, int nCS0)
        {
            if (TvpModelMaster.Instance.vpUtility.Checksum(TheData, nCS1, nCS0))
            {
                return "Y";
            }
            else
            {
                return "N";
            }
        }

        /// <summary>
        /// Expects the line to end with "*" and two checksum characters: for "ABC*41", the length
        /// is 6, the star is at index 3, the payload is "ABC" and "41" is compared as a string with
        /// the computed checksum, so letter case must match. A line shorter than 3 characters makes
        /// the index negative and throws IndexOutOfRangeException.
        /// </summary>
        public string ChecksumCheck(string sline)
        {
            // radcal instruments use simple xor checksum,  last byte is *Checksum
            string retString = "N";
            int nLen = sline.Length;

            int nStarPos = nLen - 3;
            int nChecksumPos = nLen - 2;
            if (sline[nStarPos].ToString() == "*")
            {
                string sPayload = sline.Substring(0, nStarPos);
                string sChecksum = sline.Substring(nChecksumPos);
                if (TvpModelMaster.Instance.vpUtility.Compute_Simple_XOR_Checksum(sPayload) == sChecksum)
                {
                    retString = "Y";
                }
            }
            return retString;
        }

        #region readcengineSAW

        /// <summary>
        /// The two public entry points differ only in the "search must be at end" flag they pass:
        /// "N" here, "Y" in ReadUntilWithNoMore.
        /// </summary>
        public void ReadUntil(string sCmd, string sSrch, int nTimeout, string sClearResidual, string sRemoveSrch, string sRemoveCmd, string sGoodStep, string sErrorStep)
        {
            TheReadUntil(sCmd, sSrch, nTimeout, sClearResidual, sRemoveSrch, sRemoveCmd, "N", sGoodStep, sErrorStep);
        }

        public void ReadUntilWithNoMore(string sCmd, string sSrch, int nTimeout, string sClearResidual, string sRemoveSrch, string sRemoveCmd, string sGoodStep, string sErrorStep)
        {
            TheReadUntil(sCmd, sSrch, nTimeout, sClearResidual, sRemoveSrch, sRemoveCmd, "Y", sGoodStep, sErrorStep);
        }

        /// <summary>
        /// Resets the retry count and records every argument so RedoLastReadUntil can resend the
        /// same read.
        /// </summary>
        public void TheReadUntil(string sCmd, string sSrch, int nTimeout, string sClearResidual, string sRemoveSrch, string sRemoveCmd, string sNoMore, string sGoodStep, string sErrorStep)
        {
            StorednRetryCount = 0;

            StoredsCmd = sCmd;
            StoredsSrch = sSrch;
            StorednTimeout = nTimeout;
            StoredsClearResidual = sClearResidual;
            StoredsRemoveSrch = sRemoveSrch;
            StoredsRemoveCmd = sRemoveCmd;
            StoredsGoodStep = sGoodStep;
            StoredsErrorStep = sErrorStep;
            StoredsSrchMustBeAtEnd = sNoMore;

            ReadUntil2(sCmd, sSrch, nTimeout, sClearResidual, sRemoveSrch, sRemoveCmd, sNoMore, sGoodStep, sErrorStep);
        }

        /// <summary>
        /// Converts the "Y"/"N" script flags to bools (anything but "Y" is false) and starts the
        /// serial read with ReadUntilIsFinished as its completion callback. It leaves the retry
        /// count alone, which lets RedoLastReadUntil call it repeatedly.
        /// </summary>
        public void ReadUntil2(string sCmd, string sSrch, int nTimeout, string sClearResidual, string sRemoveSrch, string sRemoveCmd, string sNoMore, string sGoodStep, string sErrorStep)
        {
            _ErrorStep = sErrorStep;
            _CmdCompleteStep = sGoodStep;
            if (_ErrorStep == "-1") { _ErrorStep = ""; }
            if (_CmdCompleteStep == "-1") { _CmdCompleteStep = ""; }

            bool bClearResidual = (sClearResidual == "Y") ? true : false;
            bool bRemoveCmd = (sRemoveCmd == "Y") ? true : false;
            bool bRemoveSrch = (sRemoveSrch == "Y") ? true : false;
            bool bNoMore = (sNoMore == "Y") ? true : false;

            TvpModelMaster.Instance.vpSerial.ReadUntil(sCmd, sSrch, nTimeout, bClearResidual, bRemoveCmd, bRemoveSrch, bNoMore, ReadUntilIsFinished);
        }

        /// <summary>
        /// Allows three resends after the first attempt: the count goes 0 to 1, 2 and 3 and returns
        /// true each time, and the fourth call shows message M-3151 and returns false without
        /// sending.
        /// </summary>
        public bool RedoLastReadUntil()
        {
            bool bRetVal = false;
            if (StorednRetryCount < 3)
            {
                StorednRetryCount++;
                ReadUntil2(StoredsCmd, StoredsSrch, StorednTimeout, StoredsClearResidual, StoredsRemoveSrch, StoredsRemoveCmd, StoredsSrchMustBeAtEnd, StoredsGoodStep, StoredsErrorStep);
                bRetVal = true;
            }
            else
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3151"));
            }
            return bRetVal;
        }
        #endregion

        #region readcengineBYTE

        /// <summary>
        /// Byte-count read; records its arguments for RedoLastReadBytes, then issues the read
        /// through ReadBytes2.
        /// </summary>
        public void ReadBytes(string sCmd, int NumBytes, int nTimeout, string sClearResidual, string sRemoveCmd, string sGoodStep, string sErrorStep, string sFileName)
        {
            StorednRetryCount = 0;

            StoredsCmd = sCmd;
            StoredNumBytes = NumBytes;
            StorednTimeout = nTimeout;
            StoredsClearResidual = sClearResidual;
            StoredsRemoveCmd = sRemoveCmd;
            StoredsGoodStep = sGoodStep;
            StoredsErrorStep = sErrorStep;
            StoredsFileName = sFileName;

            ReadBytes2(sCmd, NumBytes, nTimeout, sClearResidual, sRemoveCmd, sGoodStep, sErrorStep, sFileName);
        }

        /// <summary>
        /// The serial layer takes the remove-command flag before the timeout, which is a different
        /// order from this method's parameters; ReadBytesIsFinished is the completion callback.
        /// </summary>
        public void ReadBytes2(string sCmd, int NumBytes, int nTimeout, string sClearResidual, string sRemoveCmd, string sGoodStep, string sErrorStep, string sFileName)
        {
            _ErrorStep = sErrorStep;
            _CmdCompleteStep = sGoodStep;
            if (_ErrorStep == "-1") { _ErrorStep = ""; }
            if (_CmdCompleteStep == "-1") { _CmdCompleteStep = ""; }

            bool bClearResidual = (sClearResidual == "Y") ? true : false;
            bool bRemoveCmd = (sRemoveCmd == "Y") ? true : false;

            TvpModelMaster.Instance.vpSerial.ReadBytes(sCmd, NumBytes, bRemoveCmd, nTimeout, bClearResidual, ReadBytesIsFinished, sFileName);

        }

        /// <summary>
        /// Same three-resend limit as RedoLastReadUntil, using the shared counter, with message
        /// M-3152 once it is used up.
        /// </summary>
        public bool RedoLastReadBytes()
        {
            bool bRetVal = false;
            if (StorednRetryCount < 3)
            {
                StorednRetryCount++;
                ReadBytes2(StoredsCmd, StoredNumBytes, StorednTimeout, StoredsClearResidual, StoredsRemoveCmd, StoredsGoodStep, StoredsErrorStep, StoredsFileName);
                bRetVal = true;
            }
            else
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3152"));
            }
            return bRetVal;
        }

        /// <summary>
        /// Turns the main window's bool into 1 or 0 for the script.
        /// </summary>
        public int RequestedDownloadWithAck()
        {
            int retVal = 0;
            if (TvpModelMaster.Instance.mainWindow.DownloadWithAck())
            {
                retVal = 1;
            }
            return retVal;
        }

        public string ScriptElevate1()
        {
            // script generation of the elevate command
            return "#000;NIGNE";

        }

        public string ScriptElevate2()
        {
            // script generation of the elevate command
            return "$000;NIGNE";
        }

        /// <summary>
        /// Sets the steps like ReadBytes2 but stores nothing for RedoLastReadBytes; it completes
        /// through ReadBytesIsFinished as well.
        /// </summary>
        public void ReadBytesWithAck(string sCmd, int NumBytes, string sGoodStep, string sErrorStep, string sFileName)
        {

            _ErrorStep = sErrorStep;
            _CmdCompleteStep = sGoodStep;
            if (_ErrorStep == "-1") { _ErrorStep = ""; }
            if (_CmdCompleteStep == "-1") { _CmdCompleteStep = ""; }

            TvpModelMaster.Instance.vpSerial.ReadBytesWithAck(sCmd, NumBytes, ReadBytesIsFinished, sFileName);
        }

        #endregion
        
        /// <summary>
        /// SendCmd and SendCmd2 behave the same: the text goes straight to SendSomeData, with no
        /// read or step change.
        /// </summary>
        public void SendCmd(string sCmd)
        {
            TvpModelMaster.Instance.vpSerial.SendSomeData(sCmd);
        }

        public void SendCmd2(string sCmd)
        {
            TvpModelMaster.Instance.vpSerial.SendSomeData(sCmd);
        }

        public string getMsg(string sMsg)
        {
            return TvpModelMaster.Instance.vpUtility.getMsg(sMsg);
        }

        /// <summary>
        /// Delay
        /// </summary>
        /// <param name="nMs">Milliseconds to Delay</param>
        public void Sleep(int nMs)
        {
            Task.Delay(nMs).Wait();
        }

        /// <summary>
        /// Called by the serial layer when a ReadUntil ends. Only a Timeout status counts as
        /// failure, and then CmdResult keeps its previous value. After the next step is chosen, the
        /// script function in scriptFile/proc runs again unless the step is empty, so that function
        /// must dispatch on nextstep.
        /// </summary>
        public void ReadUntilIsFinished()
        {
            TvpModelMaster.Instance.vpSerial.SetReadModeToNone();
            if (TvpModelMaster.Instance.vpSerial.vpStatus == vpCommsDataHelper.VpCommsStatus.Timeout)
            {
                nextstep = _ErrorStep;
            }
            else
            {
                CmdResult = TvpModelMaster.Instance.vpSerial.LastResult;
                nextstep = _CmdCompleteStep;
            }
            if (nextstep != "")
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(scriptFile, proc);
            }
        }

        /// <summary>
        /// Restores the serial character delay from its stored value before anything else. Timeout
        /// and ErrorState both choose the error step, unlike ReadUntilIsFinished, which treats only
        /// Timeout as failure.
        /// </summary>
        public void ReadBytesIsFinished()
        {
            TvpModelMaster.Instance.vpSerial.CharDelay = TvpModelMaster.Instance.vpSerial.storedCharDelay;
            if ((TvpModelMaster.Instance.vpSerial.vpStatus == vpCommsDataHelper.VpCommsStatus.Timeout) || (TvpModelMaster.Instance.vpSerial.vpStatus == vpCommsDataHelper.VpCommsStatus.ErrorState))
            {
                nextstep = _ErrorStep;
            }
            else
            {
                CmdResult = TvpModelMaster.Instance.vpSerial.LastResult;
                nextstep = _CmdCompleteStep;
            }
            if (nextstep != "")
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None(scriptFile, proc);
            }
        }

        
        public bool IsNumeric(string sTheNumber)
        {
            return TvpModelMaster.Instance.vpUtility.IsNumeric(sTheNumber);
        }
        

        /// <summary>
        /// Parses with the current culture only when the text contains that culture's decimal
        /// separator, otherwise with the invariant culture; the output always uses "." and two
        /// decimals. With a "," culture, "3,5" becomes "3.50", and "1234.567" with no comma is
        /// parsed invariantly to "1234.57". Text that cannot be parsed throws FormatException.
        /// </summary>
        public string GetUKFormatTextFromDoubleText(string TheInNumber)
        {   // we are assuming InNumber is in current culture ,convert it to an Double and back to string with F2
            System.Double nValue;
            string sDecimalSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if ((TheInNumber.IndexOf(sDecimalSep) > -1))
            {
                nValue = System.Double.Parse(TheInNumber);
            }
            else
            {
                nValue = System.Double.Parse(TheInNumber, System.Globalization.CultureInfo.InvariantCulture);    //  Avoid exception
            }

            return nValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Acts only when the text contains "."; trailing '0' characters are then removed one at a
        /// time, so "2.500" becomes "2.5", "3.000" becomes "3." and "100" stays unchanged.
        /// </summary>
        public string RemoveInsignificantZeros(string TheInNumber)
        {
            // remove trailing zeros in a string version of a float
            string retVal = TheInNumber;
            if (TheInNumber.IndexOf(".") > -1)
            {
                while (TheInNumber[TheInNumber.Length - 1] == '0')
                {
                    TheInNumber = TheInNumber.Remove(TheInNumber.Length - 1, 1);
                }
                retVal = TheInNumber;
            }

            return retVal;
        }

        public string ConvertToUTF16Compressed(string sMsg)
        {
            return TvpModelMaster.Instance.vpUtility.ConvertToUTF16Compressed(sMsg);
        }

        public string ConvertFromUTF16Compressed(string sHex)
        {
            return TvpModelMaster.Instance.vpUtility.ConvertFromUTF16Compressed(sHex);
        }

        public string vpTrim(string inp)
        {
            return inp.Trim();
        }

        /// <summary>
        /// The file record is built in the order name, folder, date, time, size, which differs from
        /// this method's parameter order; the download counts are refreshed after each add.
        /// </summary>
        public void AddFileDesc(string sFileDate, string sFileTime, string sFileSize, string sFileName, string sFolder)
        {

            TvpDownloadFile downloadFile = new TvpDownloadFile(sFileName, sFolder , sFileDate, sFileTime, sFileSize);
            TvpModelMaster.Instance.mainWindow.DownloadableFilesList.Add(downloadFile);
            TvpModelMaster.Instance.mainWindow.UpdateDownloadCounts();

        }

        /// <summary>
        /// Opens from the data folder; OpenTextInputFileFromRaw opens the same kind of reader from
        /// the raw data folder. A missing file throws FileNotFoundException.
        /// </summary>
        public void OpenTextInputFile(string sFileName)
        {
            string sPath = Path.Combine(TvpPlatformSpecific.ThisDataLocation() , sFileName);
            InputTextStreamReader = new StreamReader(sPath);

        }

        public void OpenTextInputFileFromRaw(string sFileName)
        {
            string sPath = Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), sFileName);
            InputTextStreamReader = new StreamReader(sPath);

        }

        public void CloseTextInputFile()
        {
            InputTextStreamReader.Close();
        }

        public string InTextReadLine()
        {
            return InputTextStreamReader.ReadLine();
        }

        /// <summary>
        /// The reader's buffer must be discarded before seeking the base stream back to 0,
        /// otherwise characters buffered from the old position would be returned first.
        /// </summary>
        public void inTextfileStartOver()
        {
            this.InputTextStreamReader.DiscardBufferedData();
            this.InputTextStreamReader.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Opens from the raw data folder with FileMode.Open, so a missing file throws; the EOF
        /// check right after sets InputBinaryEOF to true at once for an empty file.
        /// </summary>
        public void InputBinaryOpenFile(string sFileName)
        {
            string sPath = Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), sFileName);
            this.InputBinaryFile = new BinaryReader(File.Open(sPath, System.IO.FileMode.Open));
            CheckInputBinaryEOF();
        }

        public void InputBinaryCloseFile()
        {
            InputBinaryFile.Close();
            InputBinaryFile.Dispose(); // there is no difference between close and dispose

        }

        /// <summary>
        /// This is only the filename,  set the connection folder to either DataLocation for Raw or imported and location root folder.
        /// </summary>
        /// <param name="sFileName"></param>
        public void OutputOpenFile(string sFileName)
        {

            string sPath = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sFileName);

            if (File.Exists(sPath))
            {
                File.Delete(sPath);
            }
            OutputTextStreamWriter = new StreamWriter(sPath, true);
        }

        /// <summary>
        /// Same delete-then-append behaviour as OutputOpenFile, but under ExportFolder.
        /// </summary>
        public void OutputOpenFileLocalFolder(string sFileName)
        {
            string sPath = Path.Combine(ExportFolder, sFileName);

            if (File.Exists(sPath))
            {
                File.Delete(sPath);
            }
            OutputTextStreamWriter = new StreamWriter(sPath, true);
        }

        /// <summary>
        /// Writes to the same data folder as OutputOpenFile.
        /// </summary>
        public void OutputOpenFileInCacheDirectory(string sFileName)
        {
            OutputOpenFile(sFileName);
        }

        /// <summary>
        /// Disposing flushes and closes the writer; any later Output* call needs a new Open.
        /// </summary>
        public void OutputCloseFile()
        {
            OutputTextStreamWriter.Dispose();
        }

        /// <summary>
        /// Overwrites any copy already in the export folder and stamps it with the current time; if
        /// the source file does not exist, nothing happens.
        /// </summary>
        public void CopyDataFileToExportFolder(string sFileNameWithExt)
        {
            string sSourcePath = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sFileNameWithExt);
            string sExportPath = Path.Combine(ExportFolder, sFileNameWithExt);
            if (File.Exists(sSourcePath))
            {
                File.Copy(sSourcePath, sExportPath, true);
                File.SetLastWriteTime(sExportPath, DateTime.Now);
            }
        }

        /// <summary>
        /// Maps each char to one byte; a char above 255 makes Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        public byte[] ToByteArray(string value)
        {
            char[] charArr = value.ToCharArray();
            byte[] arrByte = new byte[charArr.Length];

            for (int x = 0; x < charArr.Length; x++)
            {
                byte b = Convert.ToByte(charArr[x]);
                arrByte[x] = b;
            }
            return arrByte;
        }
        
        /// <summary>
        /// Reads forward one byte at a time into a 100-byte window and, when the last byte of the
        /// pattern arrives, compares the whole pattern against the bytes just read. At index 99 the
        /// last pattern-length bytes move to the front so a match across the boundary is still
        /// found: for "AB", bytes 98 and 99 go to 0 and 1 and the next byte is stored at 2. The
        /// pattern must be non-empty and shorter than the window. After a match the stream sits
        /// just past it, and that position is returned.
        /// </summary>
        public long InputBinaryGotoPastNext(string sSearchVal)
        {
            byte[] aPrevChars = new byte[100];  //just 100 here we return immediately if success
            byte[] aSearchVal = ToByteArray(sSearchVal);
            byte bSearchLast = aSearchVal[aSearchVal.Length - 1];
            bool bFound = false;

            int PrevCharsIndex = 0;
            int ReadValue;
            bool bKeepGoing = true;

            while (bKeepGoing == true && bFound == false)
            {
                ReadValue = InputBinaryFile.ReadByte();
                if (ReadValue == -1)
                {
                    bKeepGoing = false;
                }
                else
                {
                    aPrevChars[PrevCharsIndex] = (byte)ReadValue;

                    //first check for the last byte of string
                    if ((aPrevChars[PrevCharsIndex] == bSearchLast) && (PrevCharsIndex >= (aSearchVal.Length - 1)))
                    {
                        // lets check the other bytes of the string
                        bFound = true;
                        for (int j = 0; j < aSearchVal.Length; j++)
                        {
                            if (aPrevChars[PrevCharsIndex - aSearchVal.Length + j + 1] != aSearchVal[j]) bFound = false;
                        }
                    }

                    if (PrevCharsIndex == 99)
                    {
                        // shift the search strings bytes back to the beginning and reset index
                        for (int jj = 0; jj < aSearchVal.Length; jj++)
                        {
                            aPrevChars[jj] = aPrevChars[99 - aSearchVal.Length + jj + 1];
                        }
                        PrevCharsIndex = aSearchVal.Length - 1;
                    }

                    PrevCharsIndex++;

                }
            }
            CheckInputBinaryEOF();
            return InputBinaryFile.BaseStream.Position;
        }

        /// <summary>
        /// A relative seek; moving beyond the end is allowed by the stream and simply sets
        /// InputBinaryEOF.
        /// </summary>
        public void InputBinaryGoForward(int NumBytes)
        {
            InputBinaryFile.BaseStream.Seek(NumBytes, SeekOrigin.Current);  // will throw if not contiguous
            CheckInputBinaryEOF();
        }

        /// <summary>
        /// NumChars counts bytes, decoded as UTF-8. Near the end, ReadBytes returns fewer bytes,
        /// GetString then throws on the too-large count and "[EOF]" is returned, although the
        /// stream has already moved past the bytes that were read.
        /// </summary>
        public string InputBinaryReadString(int NumChars)
        {
            string thestring = "";
            // note the encoding flags in md files
            byte[] aStringVal = new byte[NumChars];
            try
            {
                aStringVal = InputBinaryFile.ReadBytes(NumChars);

                thestring = System.Text.Encoding.UTF8.GetString(aStringVal, 0, NumChars);

            }
            catch (Exception ex)
            {
                thestring = "[EOF]";
            }
            CheckInputBinaryEOF();
            return thestring;
        }

        /// <summary>
        /// Absolute seek from the start of the file, followed by an EOF refresh.
        /// </summary>
        public void InputBinaryGoto(long NewPos)
        {
            InputBinaryFile.BaseStream.Seek(NewPos, SeekOrigin.Begin);
            CheckInputBinaryEOF();
        }

        /// <summary>
        /// BinaryReader reads little-endian; fewer than two bytes left throws EndOfStreamException.
        /// </summary>
        public Int16 InputBinaryReadSmallInt()
        {
            Int16 retVal = InputBinaryFile.ReadInt16();
            CheckInputBinaryEOF();
            return retVal;
        }

        public byte InputBinaryReadByte()
        {
            byte retVal = InputBinaryFile.ReadByte();
            CheckInputBinaryEOF();
            return retVal;
        }

        /// <summary>
        /// Two leading bytes of 1 mark a unicode block. Trailing zero bytes are then trimmed,
        /// scanning back no further than index 2, and the remaining bytes become hex: for 8 bytes
        /// 01 01 00 41 00 42 00 00, the scan stops at index 5 and the result is "00410042".
        /// Otherwise the text is cut at the first zero byte (the backward loop keeps overwriting
        /// nTermPos, so the lowest index wins), so "AB\0C\0" gives "AB".
        /// </summary>
        public string InputBinaryReadSiteInfo(int NumBytes)
        {
            // might be unicode!  if the first two bytes are 1,  it is unicode!
            string sRetVal = "";
            byte[] aStringVal = InputBinaryFile.ReadBytes(NumBytes);

            if ((aStringVal[0] == 1) & (aStringVal[1] == 1))
            {
                SiteInfoIsUniCode = "Y";
                // trim off the right hand end of the string
                // these unicode chars will be terminated with zeros following

                int n = NumBytes;
                bool bSearching = true;
                while (bSearching)
                {
                    n--;
                    if (aStringVal[n] != 0) { bSearching = false; }
                    if (n < 2) { bSearching = false; }

                }

                int nTermPos = n + 1;
                string sHex = "";
                for (int j = 2; j < nTermPos; j++)
                {
                    sHex += (aStringVal[j]).ToString("X2");
                }


                SiteInfoHexUNICODE = sHex;


                string sUnicode = ConvertUnicodeHexToString(SiteInfoHexUNICODE);
                SiteInfoASCII = ConvertUnicodeToASCII(sUnicode);

                sRetVal = sHex;
            }
            else
            {
                SiteInfoIsUniCode = "N";
                // cut the string at the first 0 if one exists
                int nTermPos = -1;
                for (int j = aStringVal.Length - 1; j >= 0; j--)
                {
                    if (aStringVal[j] == 0) { nTermPos = j; }
                }
                if (nTermPos >= 0)
                {
                    sRetVal = System.Text.Encoding.UTF8.GetString(aStringVal, 0, nTermPos);
                }
                else
                {
                    sRetVal = System.Text.Encoding.UTF8.GetString(aStringVal, 0, aStringVal.Length);
                }
                SiteInfoASCII = sRetVal;
                SiteInfoHexUNICODE = "~~ N/A ~~";
            }

            CheckInputBinaryEOF();
            return sRetVal;
        }

        public long InputBinaryCurrentPosition()
        {
            return InputBinaryFile.BaseStream.Position;
        }

        /// <summary>
        /// Returns the last nNumChars characters; asking for more than the text holds throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string RightStr(string InText, int nNumChars)
        {
            return InText.Substring(InText.Length - nNumChars);
        }

        /// <summary>
        /// Needs at least 14 characters in the order YYYYMMDDhhmmss and returns "YYYY/MM/DD
        /// hh:mm:ss.000", always with zero milliseconds.
        /// </summary>
        public string AddPunctuationToDateTimeAsString(string InText)
        {
            return InText.Substring(0, 4) + "/" + InText.Substring(4, 2) + "/" + InText.Substring(6, 2) + " " + InText.Substring(8, 2) + ":" + InText.Substring(10, 2) + ":" + InText.Substring(12, 2) + ".000";
        }

        /// <summary>
        /// -999.999 is returned when the read throws, for example at the end of the stream, and in
        /// that case the EOF flag is not refreshed.
        /// </summary>
        public float InputBinaryReadSingle()
        {
            float fReal = -999.999f;
            try
            {
                fReal = InputBinaryFile.ReadSingle();
                if (fReal == 0) { fReal = 0; }  //converting -0 to 0
                CheckInputBinaryEOF();
            }
            catch
            {
            }
            return fReal;
        }

        public bool IsNaN(double theNumber)
        {
            return Double.IsNaN(theNumber);
        }

        /// <summary>
        /// Needs an open binary file; a position at or past the length counts as end of file.
        /// </summary>
        public void CheckInputBinaryEOF()
        {
            if (InputBinaryFile.BaseStream.Position >= InputBinaryFile.BaseStream.Length)
            {
                InputBinaryEOF = true;
            }
            else
            {
                InputBinaryEOF = false;
            }
        }

        public void CheckInputTextEOF()
        {
            if (InputTextStreamReader.EndOfStream)
            {
                InputTextEOF = true;
            }
            else
            {
                InputTextEOF = false;
            }
        }

        /// <summary>
        /// The pattern is a .NET numeric format applied in the invariant culture, so Format("0.00",
        /// 3.14159) gives "3.14".
        /// </summary>
        public string Format(string sPattern, float InFloat)
        {
            return InFloat.ToString(sPattern, System.Globalization.CultureInfo.InvariantCulture); // Avoid exception;
        }

        /// <summary>
        /// Prefixes 24 zeros and keeps the rightmost characters: ("42", 5) gives "00042", and a
        /// longer input is cut from the left, so ("123456", 3) gives "456".
        /// </summary>
        public string PadWithZeros(string theString, int theTotalLength)
        {
            string PadOutStr = "000000000000000000000000" + theString;
            return PadOutStr.Substring(PadOutStr.Length - theTotalLength);
        }

        public string FloatToStr(float InFloat)
        {
            return InFloat.ToString(System.Globalization.CultureInfo.InvariantCulture); // Avoid exception;
        }

        /// <summary>
        /// A NaN pressure or latitude gives NaN without calling the UNESCO depth calculation.
        /// </summary>
        public double CalcDepth(float nPressure, float fLatitude)
        {
            double nDepth = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if(double.IsNaN(nPressure))
            {
                nDepth = double.NaN;
            }
            else if (double.IsNaN(fLatitude))
            {
                nDepth = double.NaN;
            }
            else
            {
                nDepth = TvpCalculations.Instance.calc_unesco_depth(nPressure, fLatitude);
            }
            return nDepth;
        }

        /// <summary>
        /// Salinity from temperature, pressure and sound speed; any NaN input gives NaN without
        /// calculating.
        /// </summary>
        public double CalcSalinity(double nTemp, double nPressure, double nSOS)
        {
            double nSalinity = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if (double.IsNaN(nTemp))
            {
                nSalinity = double.NaN;
            }
            else if (double.IsNaN(nPressure))
            {
                nSalinity = double.NaN;
            }
            else if (double.IsNaN(nSOS))
            {
                nSalinity = double.NaN;
            }
            else
            {

                nSalinity = TvpCalculations.Instance.SalinityDASHThirdOrder(nTemp, nPressure, nSOS);
            }
            return nSalinity;
        }

        /// <summary>
        /// Salinity from conductivity rather than sound speed, through the Salinity calculation,
        /// with the same NaN pass-through.
        /// </summary>
        public double CalcSalinitySAL78(double nTemp, double nPressure, double nConductivity)
        {
            double nSalinity = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if (double.IsNaN(nTemp))
            {
                nSalinity = double.NaN;
            }
            else if (double.IsNaN(nPressure))
            {
                nSalinity = double.NaN;
            }
            else if (double.IsNaN(nConductivity))
            {
                nSalinity = double.NaN;
            }
            else
            {

                nSalinity = TvpCalculations.Instance.Salinity(nTemp, nPressure, nConductivity);
            }
            return nSalinity;
        }

        /// <summary>
        /// Any NaN input gives NaN; otherwise the shared calculation singleton is used.
        /// </summary>
        public double CalcSoundSpeed(double Temperature, double Pressure, double Salinity)
        {
            double nSoundSpeed = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if (double.IsNaN(Temperature))
            {
                nSoundSpeed = double.NaN;
            }
            else if (double.IsNaN(Pressure))
            {
                nSoundSpeed = double.NaN;
            }
            else if (double.IsNaN(Salinity))
            {
                nSoundSpeed = double.NaN;
            }
            else
            {
            nSoundSpeed = TvpCalculations.Instance.SoundSpeed(Temperature, Pressure, Salinity);
            }
            return nSoundSpeed;
        }

        public void Debugwrite(string sMsg)
        {
        }

        /// <summary>
        /// Same NaN pass-through as the other Calc methods, for density.
        /// </summary>
        public double CalcDensity(double nTemp, double nPressure, double nSalinity)
        {
            double nDensity = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if (double.IsNaN(nTemp))
            {
                nDensity = double.NaN;
            }
            else if (double.IsNaN(nPressure))
            {
                nDensity = double.NaN;
            }
            else if (double.IsNaN(nSalinity))
            {
                nDensity = double.NaN;
            }
            else
            {
                nDensity = TvpCalculations.Instance.Density(nTemp, nPressure, nSalinity);
            }
            return nDensity;
        }

        /// <summary>
        /// Salinity comes first here, unlike the other Calc methods, and the same order goes to the
        /// calculation.
        /// </summary>
        public double CalcConductivity(double nSalinity, double nTemperature, double nPressure)
        {
            double nConductivity = -1; // this is used for all the caclulation func's to mean div by 0 or out of range
            if (double.IsNaN(nSalinity))
            {
                nConductivity = double.NaN;
            }
            else if (double.IsNaN(nTemperature))
            {
                nConductivity = double.NaN;
            }
            else if (double.IsNaN(nPressure))
            {
                nConductivity = double.NaN;
            }
            else
            {
                nConductivity = TvpCalculations.Instance.Conductivity(nSalinity, nTemperature, nPressure);
            }
            return nConductivity;
        }

        /// <summary>
        /// Builds the base time from its parts and adds a fractional second offset; the escaped
        /// slashes stay literal in every culture, so a 12:00:00 base plus 1.5 s gives a time part
        /// of "12:00:01.500". Invalid parts throw ArgumentOutOfRangeException.
        /// </summary>
        public string DateTimeSplitAndTickTimeToString(int iyear, int imonth, int iday, int ihour, int imin, int isec, double iSampleTimeInc)
        {
            DateTime dt = new DateTime(iyear, imonth, iday, ihour, imin, isec);
            dt = dt.AddSeconds(iSampleTimeInc);
            return dt.ToString("yyyy\\/MM\\/dd HH:mm:ss.fff");
        }

        // New function created for the LOG Calculations

        public string DateTimeSplitAndTickTimeToStringNoPunctuationOrMillis(int iyear, int imonth, int iday, int ihour, int imin, int isec, double iSampleTimeInc)
        {
            // Same base-plus-offset arithmetic, but formatted as 14 digits, so fractional seconds
            // are dropped rather than rounded.
            DateTime dt = new DateTime(iyear, imonth, iday, ihour, imin, isec);
            dt = dt.AddSeconds(iSampleTimeInc);
            return dt.ToString("yyyyMMddHHmmss");
        }

        public long DateTimeSplitAndTickTimeToDateTime(int iyear, int imonth, int iday, int ihour, int imin, int isec, double iSampleTimeInc)
        {
            DateTime dt = new DateTime(iyear, imonth, iday, ihour, imin, isec);
            dt = dt.AddSeconds(iSampleTimeInc);
            // The DateTime built here has Kind Unspecified, which DateTimeOffset treats as local
            // time, so the Unix seconds depend on the machine's time zone.
            DateTimeOffset dto = new DateTimeOffset(dt);
            return dto.ToUnixTimeSeconds();

        }

        /// <summary>
        /// These writers need an open OutputTextStreamWriter; OutputWriteKeyPair writes one
        /// "key=value" line.
        /// </summary>
        public void OutputWriteline(string sLine)
        {
            OutputTextStreamWriter.WriteLine(sLine);
        }

        public void OutputWrite(string sLine)
        {
            OutputTextStreamWriter.Write(sLine);
        }

        public void OutputWriteKeyPair(string key, string value)
        {
            OutputTextStreamWriter.WriteLine(key + "=" + value);
        }

        /// <summary>
        /// Thumbnail points go to a shared singleton; NewThumbnail clears them before a new cast is
        /// added.
        /// </summary>
        public void NewThumbnail()
        {
            TvpThumbNailChartData.Instance.ClearData();
        }

        public void AddPointToThumbnailList(double xVal, double yVal)
        {
            TvpThumbNailChartData.Instance.AddData(xVal, yVal);
        }

        public void LogMsg(string smsg)
        {
            TvpModelMaster.Instance.vpUtility.LogAMessage(smsg);
        }

        /// <summary>
        /// Empties the main window's thumbnail arrays; DoChartPic also does this before rebuilding
        /// them.
        /// </summary>
        public void SetupChart()
        {
            TvpModelMaster.Instance.mainWindow.thumbnailX = new double[] { };
            TvpModelMaster.Instance.mainWindow.thumbnailY = new double[] { };
        }



        /// <summary>
        /// Captures the cast details into the pending fields, clears this file's download selection
        /// unless in auto mode or importing, and then runs DoChartPic synchronously on the
        /// application dispatcher. The database insert follows later, when the thumbnail timer
        /// fires.
        /// </summary>
        public void DoChartPicAndSaveFileDetailsToDb( float Lat, float Lon, string OutFilename, string SiteInfo, int ExtrasID1, string ExtrasVal1, int ExtrasID2, string ExtrasVal2, int ExtrasID3, string ExtrasVal3, int nYYYY, int nMM, int nDD, int nHH, int nNN, int nSS , string SiteInfoUnicode)
        {

            pendingDateStart = new DateTime(nYYYY, nMM, nDD, nHH, nNN, nSS);
            pendingLat = Lat; pendingLon = Lon; pendingOutFilename = OutFilename; pendingSiteInfo = SiteInfo;
            pendingSiteInfoIsUnicode = SiteInfoUnicode;
            pendingExtrasID1 = ExtrasID1; pendingExtrasID2 = ExtrasID2; pendingExtrasID3 = ExtrasID3;
            pendingExtrasVal1 = ExtrasVal1; pendingExtrasVal2 = ExtrasVal2; pendingExtrasVal3 = ExtrasVal3;

            if (TvpModelMaster.Instance.AutoModeActive == false)
            {
                if (bDoingImport == false)  // just extra security against bad programming
                {
                    TvpModelMaster.Instance.mainWindow.ClearThisFilesDownloadSelected(DownloadableFileIndex);
                }
            }

            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {

                DoChartPic();
                return;
            }));
        }

        /// <summary>
        /// Copies the non-NaN points of the main chart into the thumbnail arrays, renders them as a
        /// frameless 53 x 53 scatter with no ticks, draws that image onto baseThumb.png and saves
        /// the result. The timer started at the end triggers SaveFileDetailsToDb.
        /// </summary>
        public void DoChartPic()
        {
            TvpModelMaster.Instance.mainWindow.thumbnailX = new double[] { };
            TvpModelMaster.Instance.mainWindow.thumbnailY = new double[] { };

            foreach (var c in  TvpModelMaster.Instance.mainWindow.SfChartData)
            {
                if (double.IsNaN(c.xVal) == false && double.IsNaN(c.yVal) == false)
                {
                    // A point is skipped if either coordinate is NaN, which keeps the two arrays
                    // the same length.
                    TvpModelMaster.Instance.mainWindow.thumbnailX = TvpModelMaster.Instance.mainWindow.thumbnailX.Append(c.xVal).ToArray();
                    TvpModelMaster.Instance.mainWindow.thumbnailY = TvpModelMaster.Instance.mainWindow.thumbnailY.Append(c.yVal).ToArray();
                }
            }

            string sName = filenum.ToString() + ".png";
            sChartPicPath = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sName);
            sPicName = filenum.ToString() + "a.png";
            sPicPath = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sPicName);
            filenum++;

            var plt = new ScottPlot.Plot(53, 53);
            var scatr = plt.AddScatter(TvpModelMaster.Instance.mainWindow.thumbnailX, TvpModelMaster.Instance.mainWindow.thumbnailY);
            scatr.LineColor = System.Drawing.Color.FromArgb(255, 0, 0, 255);
            scatr.LineWidth = 1;

            double[] noTickPositions = new double[] { };
            string[] noTickLabels = new string[] { };

            plt.XAxis.ManualTickPositions(noTickPositions, noTickLabels);
            plt.YAxis.ManualTickPositions(noTickPositions, noTickLabels);
            plt.Frameless(true);
            // Zero margins let the line fill the whole 53-pixel image.
            plt.AxisAuto(0, 0);
            plt.SaveFig(sChartPicPath);

            // add chart to image
            using (System.Drawing.Image imageBase = System.Drawing.Image.FromFile(Path.Combine(TvpPlatformSpecific.ThisDbLocation(), "baseThumb.png")))
            {
                // Both images are disposed by the using blocks; the base image is changed only in
                // memory and saved under sPicPath, so baseThumb.png itself is untouched.
                using (System.Drawing.Image imageSmaller = System.Drawing.Image.FromFile(sChartPicPath))
                {
                    using (Graphics g = Graphics.FromImage(imageBase))
                    {
                        g.DrawImage(imageSmaller, new System.Drawing.Rectangle(11, 2, 53, 53));
                    }
                    imageBase.Save(sPicPath);
                }
            }

            // Saving the record waits for this 500 ms tick instead of running straight after the
            // images are written.
            ThumbnailUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            ThumbnailUpdateTimer.Start(); // and is halted in the tick 500ms later

        }

        /// <summary>
        /// Inserts the pending file record under the import or selected serial number, refreshes
        /// the main window lists and deletes both temporary images. Import mode then moves to the
        /// next file, and auto mode starts the export chain.
        /// </summary>
        public void SaveFileDetailsToDb()
        {
            if (bDoingImport == false)
            {
                TvpModelMaster.Instance.vpDB.InsertFile(TheSelectedInstrumentSerialNo, pendingLat, pendingLon, pendingOutFilename, pendingSiteInfo, pendingSiteInfoIsUnicode, pendingExtrasID1, pendingExtrasVal1, pendingExtrasID2, pendingExtrasVal2, pendingExtrasID3, pendingExtrasVal3, sPicName, pendingDateStart);
            }
            else
            {
                TvpModelMaster.Instance.vpDB.InsertFile(ImportSerialNumber, pendingLat, pendingLon, pendingOutFilename, pendingSiteInfo, pendingSiteInfoIsUnicode, pendingExtrasID1, pendingExtrasVal1, pendingExtrasID2, pendingExtrasVal2, pendingExtrasID3, pendingExtrasVal3, sPicName, pendingDateStart);
            }
            TvpModelMaster.Instance.mainWindow.IncludeDateInList(pendingDateStart);
            TvpModelMaster.Instance.mainWindow.RefreshFileLists();
            TvpModelMaster.Instance.mainWindow.LocalFilesRefresh();
            TvpModelMaster.Instance.vpUtility.DeleteFile(sChartPicPath);
            TvpModelMaster.Instance.vpUtility.DeleteFile(sPicPath);
            if (bDoingImport == true)
            {
                TvpModelMaster.Instance.mainWindow.MoveToNextImportFile();
            }
            if(IsAutoMode() == "Y")
            {
                ExportAutoMode(pendingOutFilename);
            }

        }

        /// <summary>
        /// Updates this object, the top panel and the known-instrument table together;
        /// GetSelectedInstrumentSerialNo reads the top panel copy, not this field.
        /// </summary>
        public void SetSelectedInstrumentSerialNo(string sSer, string InstCode)
        {
            this.TheSelectedInstrumentSerialNo = sSer;
            TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrumentSerialNo = sSer;
            TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument = InstCode;
            TvpModelMaster.Instance.vpDB.AddKnownInstrument(sSer, InstCode);
        }

        public string GetSelectedInstrumentSerialNo()
        {
            return TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrumentSerialNo;
        }

        /// <summary>
        /// Empties the download list and resets both shared counters.
        /// </summary>
        public void ClearDownloads()
        {
            TvpModelMaster.Instance.mainWindow.DownloadableFilesList.Clear();
            TvpModelMaster.Instance.DownloadFileCount = 0;
            TvpModelMaster.Instance.DownloadFileSelected = 0;
        }

        /// <summary>
        /// Invalid parts throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime DoEncodeDateTime(int nYYYY, int nMM, int nDD, int nHH, int nNN, int nSS, int nMillis)
        {
            return new DateTime(nYYYY, nMM, nDD, nHH, nNN, nSS, nMillis);
        }

        /// <summary>
        /// Uses the format string as padding: the value is rounded (midpoint to even) and appended,
        /// then the rightmost format-length characters are kept. So ("0000", 12.6) gives "0013",
        /// and ("0000", -5) gives "00-5".
        /// </summary>
        public string SWiFTFloatToStr(string sFormat, double nValue)
        {
            int nLen = sFormat.Length;
            int nValInt = (int)Math.Round(nValue);
            string sValInt = nValInt.ToString();

            string sRetVal = sFormat + sValInt;

            sRetVal = sRetVal.Substring(sRetVal.Length - nLen);

            return sRetVal;

        }
        public int GetMillis(DateTime inputDateTime)
        {
            return inputDateTime.Millisecond;
        }

        /// <summary>
        /// Only "DDD:MM:SS" is handled; any other format returns "". The coordinate is rounded to
        /// whole seconds and the sign is taken from the total, so 12.5 gives "012:30:00" and -0.5
        /// gives "-000:30:00".
        /// </summary>
        public string FormatGeodetic(string sFormat, double coord)
        {
            string retString = "";
            if (sFormat == "DDD:MM:SS")
            {
                int seconds = (int)Math.Round(coord * 3600);
                string sSign = (seconds < 0) ? "-" : "";
                int degrees = Math.Abs(seconds / 3600);
                seconds = Math.Abs(seconds % 3600); // this stays positive.
                int minutes = seconds / 60;
                seconds %= 60;
                retString = sSign + degrees.ToString("D3") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }
            return retString;
        }

        public async void UploadFileToDropBoxAsync(string sFileNameNoPath, DynValue theAsyncCallback)
        {
            string theFilePath = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sFileNameNoPath);
            byte[] data = File.ReadAllBytes(theFilePath);
        }

        public void MessagingCenterSend(string MessageName, string MessagePayload)
        {
            TvpMessageCenter.Instance.Send(MessageName, MessagePayload);
        }

        /// <summary>
        /// Turns the model's auto mode flag into "Y"/"N" for scripts.
        /// </summary>
        public string IsAutoMode()
        {
            string sRetVal = "N";
            if(TvpModelMaster.Instance.AutoModeActive == true)
            {
                sRetVal = "Y";
            }
            return sRetVal;
        }
        public void SetLastFileDateTime(string sLastFileDateTime)
        {
            TvpModelMaster.Instance.sLastReportedFileDateTime = sLastFileDateTime;
        }
        public string GetLastFileDateTime()
        {
            return TvpModelMaster.Instance.sLastReportedFileDateTime;
        }
        /// <summary>
        /// Stores the folder and file name on the model for the next automatic download.
        /// </summary>
        public void PrepareForDownload(string sFolderName, string sFileName)
        {
            TvpModelMaster.Instance.FileToAutoDownloadFolder = sFolderName;
            TvpModelMaster.Instance.FileToAutoDownloadFile = sFileName;
        }
        /// <summary>
        /// Only an exact "Off" hides the busy indicator; any other text is passed to BusyOn.
        /// </summary>
        public void BusyInd(string sOnOff)
        {
            if(sOnOff == "Off")
            {
                TvpModelMaster.Instance.mainWindow.BusyOff();
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.BusyOn(sOnOff);
            }
        }

        public void DoSettingsBusy(string sOnOff)
        {
            if (sOnOff == "Off")
            {
                TvpModelMaster.Instance.mainWindow.settingsScreen.BusyOff();
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.settingsScreen.BusyOn(sOnOff);
            }

        }
        /// <summary>
        /// Turns bDoStop into "Y"/"N" so scripts can poll for a stop request.
        /// </summary>
        public string DoStopClicked()
        {
            string retVal;
            if (bDoStop)
            {
                retVal = "Y";
            }
            else
            {
                retVal = "N";
            }
            return retVal;
        }

        public void AddToExportFileList(string theFile)
        {
            ExportFileList.Add(theFile);
        }

        /// <summary>
        /// Switches the extension to .vp2, so "cast.txt" becomes "cast.vp2", and sets the step
        /// state so the 999Export script's ExportFile starts at step "10". With no export types,
        /// FinishUpAutoMode gets the name unchanged.
        /// </summary>
        public void ExportAutoMode(string sFileName)
        {
            string sFileNameVp2 = Path.ChangeExtension(sFileName, ".vp2");
            if (AutoModeExportFileTypes != "")
            {
                ExportFileList.Clear();
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "999Export";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "ExportFile";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "ExportFile";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
                TvpModelMaster.Instance.vpScriptEngine.RunFunctionSSS_None("999Export", "ExportFile", AutoModeExportFileTypes, sFileNameVp2, "F");
            }
            else
            {
                FinishUpAutoMode(sFileName);
            }
        }

        /// <summary>
        /// async void, so the caller gets control back at the first await and BusyInd("Off") runs
        /// only after the winch pause. Marks the matching local file as checked, runs the optional
        /// Kongsberg UDP export, shows the chart and stops the download without the terminate
        /// character before the winch timer is armed.
        /// </summary>
        public async void FinishUpAutoMode(string sVP2FileName)
        {
            foreach (var TheFile in TvpModelMaster.Instance.mainWindow.LocalFilesMap)
            {
                if (TheFile.FileName == sVP2FileName) { TheFile.isChecked = "True"; }
            }

            if(TvpModelMaster.Instance.mainWindow.AutoKongsbergUDP() == "Y")
            {
                TvpModelMaster.Instance.mainWindow.ExportUDPKonsbergByName(sVP2FileName);
            }
            TvpModelMaster.Instance.mainWindow.DoChartButtonClicked();
            TvpModelMaster.Instance.vpSerial.StopDownload(false); // without terminate char
            if (TvpModelMaster.Instance.mainWindow.GetWinchSendMsg() == "Y")
            {
                // Ten-second repeat interval for the winch message; the counter is bumped once
                // here, so every tick of this cast sends the same number.
                UDPMsgTimer.Interval = new TimeSpan(0, 0, 10);

                UDPCount++;
                TvpModelMaster.Instance.vpUtility.LogAMessage("######################################## Start Timer " + DateTime.Now.ToString());
                await StartUDPTimer(TvpModelMaster.Instance.mainWindow.GetWinchPause());
                TvpModelMaster.Instance.vpUtility.LogAMessage("######################################## End Timer " + DateTime.Now.ToString());
            }
            BusyInd("Off");
        }

        /// <summary>
        /// Only this method stops the winch message timer.
        /// </summary>
        public void StopUDPMsg()
        {
            TvpModelMaster.Instance.vpUtility.LogAMessage("######################################## StopUDPMsg - " + DateTime.Now.ToString());
            UDPMsgTimer.Stop();
        }

        // V IMPORTANT NOTE V
        // Now using 'Task.Delay(nms)' to create a  Dispatcher based method delay in the place of 'Thread.Sleep(nms)' 
        // This needs only one Async/Await back at the root caller in Mainwindow.xaml.cs
        // V IMPORTANT NOTE V

        public async System.Threading.Tasks.Task StartUDPTimer(string sSecs)
        {
            // The pause is whole seconds as text, so "5" becomes 5000 ms and non-integer text
            // throws FormatException. Awaiting the delay keeps the UI thread free, and the first
            // tick comes one interval after Start.
            int nMs = int.Parse(sSecs)*1000;
            TvpModelMaster.Instance.vpUtility.LogAMessage("****************************************************************** Start delay : " + DateTime.Now.ToString());
            await Task.Delay(nMs);
            TvpModelMaster.Instance.vpUtility.LogAMessage("****************************************************************** Done delay : " + DateTime.Now.ToString());
            TvpModelMaster.Instance.vpUtility.LogAMessage("######################################## StartUDPMsg - " + DateTime.Now.ToString());
            UDPMsgTimer.Start(); 
        }

        public void DebugMsg(string sMsg)
        {
        }

        public string DebugADData()
        {
            return TvpModelMaster.Instance.mainWindow.sDebugAD;
        }

        public bool DebugADCb()
        {
            return TvpModelMaster.Instance.mainWindow.bDebugADCB;
        }

        /// <summary>
        /// Only 1 shows the toggle; any other value hides it.
        /// </summary>
        public void SetDownloadToggleVisible(int TrueFalse)
        {
            if(TrueFalse == 1)
            {
                TvpModelMaster.Instance.mainWindow.SetDownloadToggleVisible(true);
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.SetDownloadToggleVisible(false);
            }
        }

        public void SetDownloadAndRobotButtonsDisabled()
        {
            TvpModelMaster.Instance.mainWindow.SetDownloadAndRobotEnabled(false);

        }

        public void SetDownloadAndRobotButtonsEnabled()
        {
            TvpModelMaster.Instance.mainWindow.SetDownloadAndRobotEnabled(true);

        }

        public void CloseSettingsForm()
        {
            TvpModelMaster.Instance.mainWindow.CloseSettingsForm();

        }

        public string TrimStringAtFirstNull(string theString)
        {
            return TvpModelMaster.Instance.vpUtility.TrimAtNull(theString);
        }

        /// <summary>
        /// Any value other than -999 lets the winch timer start sending messages.
        /// </summary>
        public void StoreMaxDepth(double MaxDepth)
        {
            nLastMaxDepth = MaxDepth;
        }

        /// <summary>
        /// Stopping first makes the timer one-shot; the tick already runs on the dispatcher thread,
        /// so Invoke runs the save directly.
        /// </summary>
        public void ThumbnailUpdateTimer_Tick(object sender, EventArgs e)
        {
            ThumbnailUpdateTimer.Stop();
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                SaveFileDetailsToDb();
                return;
            }));
        }

        /// <summary>
        /// Both methods pass the call to the main window on the application dispatcher and wait for
        /// it to finish.
        /// </summary>
        public void Interrupted()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                TvpModelMaster.Instance.mainWindow.Interrupted();
                return;
            }));
        }
        public void NotInterrupted()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                TvpModelMaster.Instance.mainWindow.NotInterrupted();
                return;
            }));
        }

        /// <summary>
        /// Clears the stop flag and points the step machine at RunMode/PutInRunModeInNotContinuous,
        /// step "10000", before running it, so that callbacks from its serial reads return there.
        /// </summary>
        public void PutInRunModeInNotContinuous()
        {
            bDoStop = false;
            scriptFile = "RunMode";
            nextstep = "10000";
            proc = "PutInRunModeInNotContinuous";
            subProc = "PutInRunModeInNotContinuous";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("RunMode", "PutInRunModeInNotContinuous");
        }

        /// <summary>
        /// Builds "VP-" + three-digit counter + separator + message, then optionally serial and
        /// depth (three decimals, invariant culture), then the end marker, and sends it as ASCII.
        /// With count 7, separator ",", message "DOWN", serial "123" and depth 45.6789, the text is
        /// "VP-007,DOWN,123,45.679" followed by the end marker.
        /// </summary>
        public void UDPMsgTimer_Tick(object sender, EventArgs e)
        {
            if (nLastMaxDepth != -999) // then we have a Max Depth to use for the send.
            {
                string WinchMsg = TvpModelMaster.Instance.mainWindow.GetWinchMsg();
                double dLastMaxDepth = nLastMaxDepth;
                string SerialNumber = TheSelectedInstrumentSerialNo;
                int nWinchPort = int.Parse(TvpModelMaster.Instance.mainWindow.GetWinchPort());
                string sSep = TvpModelMaster.Instance.mainWindow.GetWinchSeperator();
                string sMarkerEnd = TvpModelMaster.Instance.mainWindow.GetWinchEndMarker();
                if (UDPCount > 999) { UDPCount = 0; }
                string wholemsg = "VP-" + UDPCount.ToString("000") + sSep + WinchMsg;
                if(TvpModelMaster.Instance.mainWindow.GetWinchAppendSerialNo() == "Y")
                {
                    wholemsg = wholemsg + sSep + SerialNumber;
                }
                if (TvpModelMaster.Instance.mainWindow.GetWinchAppendDepth() == "Y")
                {
                    wholemsg = wholemsg + sSep + dLastMaxDepth.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                }
                wholemsg += sMarkerEnd;

                byte[] sendbyte = System.Text.Encoding.ASCII.GetBytes(wholemsg);

                TvpModelMaster.Instance.mainWindow.SendWinchUDPMsg(sendbyte);
            }
        }

        /// <summary>
        /// "1" shows or enables the sleep button; any other value hides or disables it.
        /// </summary>
        public void DoSleepAvailability(string sIntAvailable)
        {
            if(sIntAvailable == "1")
            {
                TvpModelMaster.Instance.mainWindow.ShowSleepButton();
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.HideSleepButton();
            }
        }
        public void DoSleepOnOff(string sIntOnOff)
        {
            if (sIntOnOff == "1")
            {
                TvpModelMaster.Instance.mainWindow.EnableSleepButton();
            }
            else
            {
                TvpModelMaster.Instance.mainWindow.DisableSleepButton();
            }
        }

        /// <summary>
        /// Main window sleep flags turned into "Y"/"N" for scripts.
        /// </summary>
        public string GetSleepAvailability()
        {
            string sRetVal = "N";
            if(TvpModelMaster.Instance.mainWindow.bSleepAvailable == true)
            {
                sRetVal = "Y";
            }
            return sRetVal;
        }

        public string GetSleepEnabled()
        {
            string sRetVal = "N";
            if (TvpModelMaster.Instance.mainWindow.bSleepEnabled == true)
            {
                sRetVal = "Y";
            }
            return sRetVal;
        }

        public string IsUnicodeString(string sString)
        {
            string sRetVal = "";
            if (TvpModelMaster.Instance.vpUtility.IsUnicode(sString))
            { sRetVal = "Y"; }
            else
            { sRetVal = "N"; }
            return sRetVal;
        }

        /// <summary>
        /// Uses the same conversion as ConvertFromUTF16Compressed; InputBinaryReadSiteInfo uses it
        /// to turn its hex back into text.
        /// </summary>
        public string ConvertUnicodeHexToString(string sString)
        {
            return TvpModelMaster.Instance.vpUtility.ConvertFromUTF16Compressed(sString);
        }

        public string ConvertUnicodeToASCII(string sString)
        {
            return TvpModelMaster.Instance.vpUtility.ConvertUnicodeToASCII(sString);
        }

        public void ResetSerialPort()
        {
            TvpModelMaster.Instance.vpSerial.ResetSerialPort();
        }

        public string GetLastInstrumentPath()
        {
            return TvpModelMaster.Instance.vpSerial.LastInstrumentPath;
        }

        public void SetLastInstrumentPath(string ThePath)
        {
            TvpModelMaster.Instance.vpSerial.LastInstrumentPath = ThePath;
        }

        /// <summary>
        /// Returns 0 when the thinning toggle is checked and 1 otherwise, including when IsChecked
        /// is null.
        /// </summary>
        public int DoingThinning()
        {
            int retInt = 1;
            if (TvpModelMaster.Instance.mainWindow.ToggleDataThinning.IsChecked == true)
            {
                retInt = 0;
            }
            return retInt;
        }

        public double GetThinningTolerance()
        {
            return Convert.ToDouble(TvpModelMaster.Instance.mainWindow.ThinningTolerance.Text);
        }

        /// <summary>
        /// Scans from the right for the first non-digit and returns true if at most DPs digits
        /// follow it: "3.14" with 2 gives true and "3.14159" with 2 gives false. The scan ends at
        /// index 0 when there is no non-digit or the only one is the first character, and then the
        /// result is always true, also for an empty string.
        /// </summary>
        public bool CheckDPs(string TheNumber, int DPs)
        {
            bool bRetVal = false;
            bool bSearching = true;
            TheNumber = TheNumber.Trim();
            int nPos = TheNumber.Length;

            while ((nPos > 0) && (bSearching != false))
            {
                nPos--;
                if ((TheNumber[nPos] < '0') || (TheNumber[nPos] > '9'))
                {
                    if ((TheNumber.Length - 1 - nPos) <= DPs) { bRetVal = true; }
                    bSearching = false;
                }
            }

            if (nPos == 0)
            {
                bRetVal = true;
            }


            return bRetVal;
        }
        public void DownloadIndOff(bool bDoRunMode)
        {
            TvpModelMaster.Instance.mainWindow.DownloadIndOff(bDoRunMode);
        }

        public string GetInstOptionMsgIdFromPosAndVal(string InstCode, int nPos)
        {
            return TvpModelMaster.Instance.vpUtility.GetInstrumentOption(InstCode, nPos);
        }

        

        /// <summary>
        /// Only "Y" allows the external GPS; any other value disallows it.
        /// </summary>
        public void ExternalGPSAllowed(string IsAllowed)
        {
            if (IsAllowed == "Y")
            {
                this.InstrumentAllowsExternalGPS = true;
            }
            else
            {
                this.InstrumentAllowsExternalGPS = false;
            }
        }

        /// <summary>
        /// These GPS and firmware calls forward straight to the main window, which holds the GPS
        /// panel and its state.
        /// </summary>
        public void UpdateGPSPanel()
        {
            TvpModelMaster.Instance.mainWindow.CheckInstrumentAndExternalGPS();
        }

        public void doBadFirmware()
        {
            TvpModelMaster.Instance.mainWindow.UrgentFirmwareNoticeUpdate();
        }

        public void ExternalGPSVisible(string theSetting)
        {
            TvpModelMaster.Instance.mainWindow.ExternalGPSVisible(theSetting);
        }

        public string GetGPSCommand()
        {
            return TvpModelMaster.Instance.mainWindow.GetGPSCommand();
        }

        public void UpdateGPSTimeOnInstrument()
        {
            TvpModelMaster.Instance.mainWindow.UpdateGPSTimeOnInstrument();
        }
    }
}
