namespace zenvaRex
{
    /// <summary>
    /// The model every part reaches through Instance: the main window, the databases, the
    /// utilities, the script engine and the serial link, and the download and auto mode state.
    /// Each part is created on first use.
    /// </summary>
    public sealed class TvpModelMaster
    {
        public static readonly TvpModelMaster instance = new TvpModelMaster();
        /// <summary>
        /// The empty static constructor defers creating instance until the type is first used.
        /// </summary>
        static TvpModelMaster()
        {

        }
        private TvpModelMaster()
        {

        }
        public static TvpModelMaster Instance
        {
            get { return instance; }
        }

        public MainWindow mainWindow;

        private TdbConnect2 _vpDB;
        private TvpUtility _vpUtility;
        private TvpScriptEngine _vpScriptEngine;
        private TvpSerial _vpSerial;

        public TdbConnect2 vpDB
        {
            get { return _vpDB ?? (_vpDB = new TdbConnect2()); }
        }
        public TvpUtility vpUtility
        {
            get { return _vpUtility ?? (_vpUtility = new TvpUtility()); }
        }
        public TvpScriptEngine vpScriptEngine
        {
            get { return _vpScriptEngine ?? (_vpScriptEngine = new TvpScriptEngine()); }
        }
        public TvpSerial vpSerial
        {
            get { return _vpSerial ?? (_vpSerial = new TvpSerial()); }
        }

        public int DownloadFileCount;
        public int DownloadFileSelected;
        public bool AutoModeActive = false;
        /// <summary>
        /// Empty until a script names a reported cast; vpCommsDataHelper starts an auto download
        /// whenever the folder isn't "".
        /// </summary>
        public string FileToAutoDownloadFolder = "";
        public string FileToAutoDownloadFile = "";
        public string sLastReportedFileDateTime = "";
    }
}
