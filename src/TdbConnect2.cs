/*
 * Opens three SQLite databases (system lookups, downloaded files and ini settings) in the platform
 * database folder, builds each one from a shipped SQL script on first use, and answers the
 * program's queries against them. The system database supplies translated messages, instrument
 * option codes and image rules. The files database records known instruments and downloaded files.
 * The ini database holds key/value settings. Translated lookups read the public LanguageId, so
 * changing it switches the language of later messages. Instrument images and names are both chosen
 * by matching the instrument code against ordered InstImages rules through TestImageCodes, and
 * images are looked up in the cache before the database.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace zenvaRex {
    public class TdbConnect2 {
        /// <summary>
        /// Checked by getInstrumentImage before the database is read for an image blob.
        /// </summary>
        public InstrumentImageCache instrumentImageCache;
        string dbLocationOfSystemDB;
        string dbLocationOfFilesDB;
        string dbLocationOfIniDB;
        SQLiteConnection dbDatabaseConnectionSystem;
        SQLiteConnection dbDatabaseConnectionFiles;
        SQLiteConnection dbDatabaseConnectionIni;
        /// <summary>
        /// Read by GetMessage, GetInstrumentCode, GetMsgIDFromSetLanguage and GetMeasurementMsgID;
        /// the English-only lookups use the fixed id 1 instead.
        /// </summary>
        public int LanguageId = 1;    // Assume it's English to start with

        /// <summary>
        /// Each database file is created if it is missing before its connection opens, so a first
        /// run on an empty folder ends with all three built. The true argument makes sqlite-net
        /// store DateTime values as ticks, so the Created values written by InsertFile and compared
        /// in GetLocalFiles share one encoding.
        /// </summary>
        public TdbConnect2() {
            dbLocationOfSystemDB = Path.Combine(TvpPlatformSpecific.ThisDbLocation(), "vpSystem.db3");
            CreateDbWhenMissing(dbLocationOfSystemDB);
            dbDatabaseConnectionSystem = new SQLiteConnection(dbLocationOfSystemDB, true);

            dbLocationOfFilesDB = Path.Combine(TvpPlatformSpecific.ThisDbLocation(), "vpFiles.db3");
            CreateDbWhenMissing(dbLocationOfFilesDB);
            dbDatabaseConnectionFiles = new SQLiteConnection(dbLocationOfFilesDB, true);

            dbLocationOfIniDB = Path.Combine(TvpPlatformSpecific.ThisDbLocation(), "vpIniFileDB.db3");
            CreateDbWhenMissing(dbLocationOfIniDB);
            dbDatabaseConnectionIni = new SQLiteConnection(dbLocationOfIniDB, true);
            instrumentImageCache = new InstrumentImageCache();
        }

        /// <summary>
        /// Makes a missing database file from the SQL shipped in the Db folder beside the exe
        /// (vpSystem.sql for vpSystem.db3 and so on), and copies baseThumb.png from there when it is
        /// missing. The SQL's statements each end with ';' at the end of a line.
        /// </summary>
        private static void CreateDbWhenMissing(string sDbFile) {
            // The shipped scripts and the thumbnail come from a Db folder under the application
            // base directory, not from the database folder.
            string sShipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Db");
            string sThumb = Path.Combine(Path.GetDirectoryName(sDbFile), "baseThumb.png");
            // This check runs before the early return, so a deleted baseThumb.png is restored even
            // when the database already exists; File.Copy throws if the shipped copy is absent.
            if (!File.Exists(sThumb))
                File.Copy(Path.Combine(sShipped, "baseThumb.png"), sThumb);
            if (File.Exists(sDbFile))
                return;
            // The script name comes from the database file name; for example, vpFiles.db3 reads
            // Db/vpFiles.sql.
            string sScript = File.ReadAllText(Path.Combine(sShipped, Path.GetFileNameWithoutExtension(sDbFile) + ".sql"));
            using (SQLiteConnection db = new SQLiteConnection(sDbFile, true)) {
                // All statements run in one transaction, so a failing statement rolls back the
                // ones before it.
                db.RunInTransaction(() => {
                    // The multiline pattern splits only where ';' is followed by optional
                    // whitespace up to a line end, so a semicolon in the middle of a line stays
                    // part of its statement; the Trim check skips the blank remainder after the
                    // last ';'.
                    foreach (string sStatement in Regex.Split(sScript, @";\s*$", RegexOptions.Multiline)) {
                        if (sStatement.Trim().Length > 0)
                            db.Execute(sStatement);
                    }
                });
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the key has no row or its value is null.
        /// </summary>
        public string GetValueFromIniFile(string sKey) {
            string ReturnString = "";
            string sSQLCommand = string.Format("Select TheValue from iniSettings where TheKey = ?");
            dbDatabaseConnectionIni.CreateCommand(sSQLCommand);
            string sReturnValue = dbDatabaseConnectionIni.ExecuteScalar<string>(sSQLCommand, sKey);
            if (sReturnValue != null)
                ReturnString = sReturnValue;

            return ReturnString;
        }

        /// <summary>
        /// Upserts one setting: it looks up the key first, then inserts a row when none exists or
        /// updates otherwise. If duplicate key rows exist, the update changes all of them.
        /// </summary>
        public void SaveValueInIniFile(string sKey, string sNewValue) {
            string sSQLCommand = string.Format("Select * from iniSettings where TheKey = ?");
            dbDatabaseConnectionIni.CreateCommand(sSQLCommand);
            // Only the row count matters here; QueryScalars returns the first column of each
            // matching row.
            var vRecArray = dbDatabaseConnectionIni.QueryScalars<string>(sSQLCommand, sKey);

            if (vRecArray.Count == 0) {
                sSQLCommand = "insert into iniSettings(TheValue, TheKey) values (?,?)";
                dbDatabaseConnectionIni.Execute(sSQLCommand, sNewValue, sKey);
            }
            else {
                sSQLCommand = "update iniSettings set TheValue = ? where TheKey = ?";
                dbDatabaseConnectionIni.Execute(sSQLCommand, sNewValue, sKey);
            }

        }

        /// <summary>
        /// Reads every family row, unfiltered, into dbR_instrument_lu_family, matching columns to
        /// properties by name.
        /// </summary>
        public List<dbR_instrument_lu_family> GetAllInstrumentsFromDB() {
            string sSQLCommand = string.Format("Select * from instrument_lu_family");
            dbDatabaseConnectionSystem.CreateCommand(sSQLCommand);
            var records = dbDatabaseConnectionSystem.Query<dbR_instrument_lu_family>(sSQLCommand);
            return records;

        }

        /// <summary>
        /// Unlike GetValueFromIniFile, this returns null when there is no Version row.
        /// </summary>
        public string GetIniVersionFromDB() {
            string sSQLCommand = string.Format("Select TheValue from iniSettings where TheKey = 'Version'");
            string Vers = dbDatabaseConnectionIni.ExecuteScalar<string>(sSQLCommand);
            return Vers;
        }
        /// <summary>
        /// The inner join with BTDetails leaves out known instruments that have no details row
        /// there; the aliases map the joined columns to db_KnownInstrument_summary property names.
        /// </summary>
        public List<db_KnownInstrument_summary> GetAllKnownInstruments() {

            string sSQLCommand = "Select A.SerialNo as InstSerial, A.InstName, A.InstCode, A.NickName, B.AdvertisedDeviceName as AdDeviceName, B.AdvertisedManuCompID as AdManuCompID, B.AdvertisedService as AdService from KnownInstruments A, BTDetails B where A.InstID = B.InstID";
            var Recordlist = dbDatabaseConnectionFiles.Query<db_KnownInstrument_summary>(sSQLCommand);
            return Recordlist;
        }

        /// <summary>
        /// Returns the customer-visible options of one family with their text in the current
        /// LanguageId; the join drops any option whose message has no row in that language.
        /// </summary>
        public List<dbR_instrument_lu_options> GetInstrumentCode(string family_code) {
            string sSQLCommand = string.Format("Select a.codePos, a.codeVal, b.TheMessage from instrument_lu_options a, Messages b where family=? and ShowCustomer = 'Y' and b.MessageId = a.TranslateMsgId and LanguageId=?");
            var records = dbDatabaseConnectionSystem.Query<dbR_instrument_lu_options>(sSQLCommand, family_code, LanguageId);
            return records;
        }
        /// <summary>
        /// A LanguageCode of 0 means the current LanguageId. Matching ignores case and is limited
        /// to message ids 1000 to 1999; the result is 0 when nothing matches.
        /// </summary>
        public int GetMeasurementMsgID(string EnglishMsg, int LanguageCode) {
            if (LanguageCode == 0)
                LanguageCode = LanguageId;
            string sSQLCommand = string.Format("Select MessageId from Messages where upper(TheMessage) = upper(?) and LanguageID = ? and MessageID > 999 and MessageID < 2000");
            return dbDatabaseConnectionSystem.ExecuteScalar<int>(sSQLCommand, EnglishMsg, LanguageCode);

        }

        /// <summary>
        /// Looks up the id by English text (language 1), ignoring case; the result is 0 when no
        /// message matches.
        /// </summary>
        public int GetMsgIDFromEnglish(string EnglishMsg) {
            string sSQLCommand = string.Format("Select MessageId from Messages where upper(TheMessage) = upper(?) and LanguageID = 1");
            return dbDatabaseConnectionSystem.ExecuteScalar<int>(sSQLCommand, EnglishMsg);
        }
        /// <summary>
        /// Does the same lookup as GetMsgIDFromEnglish, but in the current LanguageId.
        /// </summary>
        public int GetMsgIDFromSetLanguage(string LanguageMsg) {
            string sSQLCommand = string.Format("Select MessageId from Messages where upper(TheMessage) = upper(?) and LanguageID = ?");
            return dbDatabaseConnectionSystem.ExecuteScalar<int>(sSQLCommand, LanguageMsg, LanguageId);
        }

        /// <summary>
        /// Translates English text into the current language through its message id. Unknown text
        /// yields id 0, so the result is the not-found form; for example, "NF0/2 - Message not
        /// found" when LanguageId is 2.
        /// </summary>
        public string GetMsgFromEnglish(string EnglishMsg) {
            int iMsgId = GetMsgIDFromEnglish(EnglishMsg);
            return GetMessage(iMsgId, false);
        }

        /// <summary>
        /// Works the reverse of GetMsgFromEnglish: it maps current-language text to its id, then
        /// returns the English text for that id.
        /// </summary>
        public string GetEnglishMsgFromLanguage(string LanguageMsg) {
            int iMsgId = GetMsgIDFromSetLanguage(LanguageMsg);
            return GetEnglishMessage(iMsgId, false);
        }

        /// <summary>
        /// Returns the newest Created value across all downloaded files.
        /// </summary>
        public DateTime GetLastFileDate() {
            string sSQLCommand = string.Format("Select max(Created) from DownloadedFiles");
            DateTime DateRecord = dbDatabaseConnectionFiles.ExecuteScalar<DateTime>(sSQLCommand);
            return DateRecord;
        }
        /// <summary>
        /// Picks an image by testing the rules of the code's family, taken from its first three
        /// characters, in Sequence order; the first rule that passes wins and later ones are
        /// ignored. Returns null when no rule matches. The cache is tried before the instPNG blob
        /// is read.
        /// </summary>
        public byte[] getInstrumentImage(string InstCode) {
            byte[] imageArray = null;
            // Throws ArgumentOutOfRangeException for codes shorter than three characters.
            string sFamilyCode = InstCode.Substring(0, 3);
            string sSQLCommand = string.Format("Select id, FamilyCode, Sequence, Code1Pos, Code1Val, Code2Pos, Code2Val, Code3Pos, Code3Val from InstImages where FamilyCode=? order by Sequence");
            List<db_ImageCodes> imageRules = dbDatabaseConnectionSystem.Query<db_ImageCodes>(sSQLCommand, sFamilyCode);
            int chosenImageId = -1;
            foreach (db_ImageCodes rec in imageRules) {
                if (chosenImageId == -1) {
                    if (TestImageCodes(InstCode, rec.Code1Pos, rec.Code1Val, rec.Code2Pos, rec.Code2Val, rec.Code3Pos, rec.Code3Val))
                        chosenImageId = rec.id;
                }
            }
            if (chosenImageId == -1) {
                imageArray = null;
            }
            else {
                imageArray = instrumentImageCache.FindImage(chosenImageId);
                if (imageArray == null) {
                    sSQLCommand = string.Format("Select instPNG from InstImages where id=?");
                    imageArray = dbDatabaseConnectionSystem.ExecuteScalar<byte[]>(sSQLCommand, chosenImageId);
                }
            }
            return imageArray;
        }
        /// <summary>
        /// Each of the three tests passes when its position is -999 or when the single character at
        /// that position equals the value's decimal text; all three must pass. Example: code
        /// "1234567" with Code1Pos 3 and Code1Val 4 compares "4" to "4" and passes. A value of 10
        /// or more can never equal one character, and a position past the end of the code throws.
        /// </summary>
        public bool TestImageCodes(string InstCode, int Code1Pos, int Code1Val, int Code2Pos, int Code2Val, int Code3Pos, int Code3Val) {
            bool code1Matches = false;
            bool code2Matches = false;
            bool code3Matches = false;
            if ((Code1Pos == -999) || (InstCode.Substring(Code1Pos, 1) == Code1Val.ToString()))
                code1Matches = true;
            if ((Code2Pos == -999) || (InstCode.Substring(Code2Pos, 1) == Code2Val.ToString()))
                code2Matches = true;
            if ((Code3Pos == -999) || (InstCode.Substring(Code3Pos, 1) == Code3Val.ToString()))
                code3Matches = true;

            if (code1Matches && code2Matches && code3Matches)
                return true;

            return false;
        }

        /// <summary>
        /// The inner join drops downloaded files whose Device has no KnownInstruments row.
        /// </summary>
        public List<TvpLocalFile> GetAllFiles() {
            string sSQLCommand = string.Format("Select A.Created, A.Latitude, A.Longitude, A.filename, A.SiteInfo, A.SiteInfoUnicode, A.Thumbnail, B.InstName from DownloadedFiles A, KnownInstruments B where A.Device = B.InstID");
            var localFiles = dbDatabaseConnectionFiles.Query<TvpLocalFile>(sSQLCommand);
            return localFiles;
        }

        /// <summary>
        /// Matching ignores case because both the column and the argument are upper-cased.
        /// </summary>
        public List<TvpLocalFile> GetFilesByName(string sFileName) {
            string sSQLCommand = string.Format("Select A.Created, A.Latitude, A.Longitude, A.filename, A.SiteInfo, A.SiteInfoUnicode, A.Thumbnail, B.InstName from DownloadedFiles A, KnownInstruments B where upper(A.FileName)=? and A.Device = B.InstID");
            var localFiles = dbDatabaseConnectionFiles.Query<TvpLocalFile>(sSQLCommand, sFileName.ToUpper());
            return localFiles;
        }

        /// <summary>
        /// Unlike GetFilesByName, this match is exact and case-sensitive.
        /// </summary>
        public void DeleteFileFromName(string sFileName) {
            string sSQLCommand = string.Format("Delete from DownloadedFiles where FileName=?");
            dbDatabaseConnectionFiles.Execute(sSQLCommand, sFileName);
        }

        /// <summary>
        /// Uses the same rule selection as getInstrumentImage but returns the rule's Description,
        /// or an empty string when no rule matches.
        /// </summary>
        internal string getInstrumentName(string instrumentCode) {
            string sInstName = "";
            string sFamilyCode = instrumentCode.Substring(0, 3);
            string sSQLCommand = string.Format("Select id, FamilyCode, Sequence, Code1Pos, Code1Val, Code2Pos, Code2Val, Code3Pos, Code3Val from InstImages where FamilyCode=? order by Sequence");
            List<db_ImageCodes> imageRules = dbDatabaseConnectionSystem.Query<db_ImageCodes>(sSQLCommand, sFamilyCode);
            int chosenImageId = -1;
            foreach (db_ImageCodes rec in imageRules) {
                if (chosenImageId == -1) {
                    if (TestImageCodes(instrumentCode, rec.Code1Pos, rec.Code1Val, rec.Code2Pos, rec.Code2Val, rec.Code3Pos, rec.Code3Val))
                        chosenImageId = rec.id;
                }
            }
            if (chosenImageId == -1) {
                sInstName = "";
            }
            else {
                sSQLCommand = string.Format("Select Description from InstImages where id=?");
                sInstName = dbDatabaseConnectionSystem.ExecuteScalar<string>(sSQLCommand, chosenImageId);
            }
            return sInstName;
        }
        /// <summary>
        /// Looks up the message in the current LanguageId. A missing row gives the not-found text;
        /// for example, id 5 in language 2 gives "NF5/2 - Message not found". Otherwise
        /// bIncludeNumber adds the id in front, as in "M5 - text".
        /// </summary>
        internal string GetMessage(int nMessageID, bool bIncludeNumber) {
            string sSQLCommand = string.Format("Select TheMessage from Messages where MessageId=? and LanguageId=?");
            string sMessage = dbDatabaseConnectionSystem.ExecuteScalar<string>(sSQLCommand, nMessageID, LanguageId);
            if (sMessage == null)
                sMessage = "NF" + nMessageID.ToString() + "/" + LanguageId.ToString() + " - Message not found";
            else if (bIncludeNumber)
                sMessage = "M" + nMessageID.ToString() + " - " + sMessage;
            return sMessage;
        }
        /// <summary>
        /// Works like GetMessage but always reads language 1.
        /// </summary>
        internal string GetEnglishMessage(int nMessageID, bool bIncludeNumber) {
            string sSQLCommand = string.Format("Select TheMessage from Messages where MessageId=? and LanguageId=1");
            string sMessage = dbDatabaseConnectionSystem.ExecuteScalar<string>(sSQLCommand, nMessageID);
            if (sMessage == null)
                sMessage = "NF" + nMessageID.ToString() + "/1 - Message not found";
            else if (bIncludeNumber)
                sMessage = "M" + nMessageID.ToString() + " - " + sMessage;
            return sMessage;
        }
        /// <summary>
        /// Countries come back sorted by Language_cntry.
        /// </summary>
        public List<ACountry> GetCountries() {
            string sSQLCommand = string.Format("Select Id_cntry, Language_cntry, Flag_cntry, English_cntry, CountryCode_cntry from Language_cntry order by Language_cntry");
            List<ACountry> countries = dbDatabaseConnectionSystem.Query<ACountry>(sSQLCommand);
            return countries;
        }
        /// <summary>
        /// The range is half-open: rows at dtFrom are included and rows at dtTo are not, so
        /// back-to-back ranges never return a file twice. Results are ordered by Created and
        /// include only files whose device is known.
        /// </summary>
        public List<ALocalFile> GetLocalFiles(DateTime dtFrom, DateTime dtTo) {
            string sSQLCommand = string.Format("Select a.Device, a.Created, a.Latitude, a.longitude, a.Filename, a.SiteInfo, a.SiteInfoUnicode, a.ThumbNail, a.ExtrasID1, a.ExtrasID2, a.ExtrasID3, a.ExtrasVal1, a.ExtrasVal2, a.ExtrasVal3, b.InstID, b.InstName, b.NickName, b.SerialNo from DownloadedFiles a, KnownInstruments b where a.Device = b.InstID and Created >= ? and Created < ?  order by Created");
            var records = dbDatabaseConnectionFiles.Query<ALocalFile>(sSQLCommand, dtFrom, dtTo);
            return records;
        }
        /// <summary>
        /// Matches the file name exactly, with case.
        /// </summary>
        public List<ALocalFile> GetLocalFileByName(string sFileName) {
            string sSQLCommand = string.Format("Select a.Device, a.Created, a.Latitude, a.longitude, a.Filename, a.SiteInfo, a.SiteInfoUnicode, a.ThumbNail, a.ExtrasID1, a.ExtrasID2, a.ExtrasID3, a.ExtrasVal1, a.ExtrasVal2, a.ExtrasVal3, b.InstID, b.InstName, b.NickName, b.SerialNo from DownloadedFiles a, KnownInstruments b where a.Device = b.InstID and a.Filename = ?");
            var records = dbDatabaseConnectionFiles.Query<ALocalFile>(sSQLCommand, sFileName);
            return records;
        }

        /// <summary>
        /// A serial number that is already present leaves its row unchanged, even if InstCode
        /// differs.
        /// </summary>
        public void AddKnownInstrument(string InstSerial, string InstCode) {
            // Firstly, make sure and don't store anything twice.
            string sSQLCommand = string.Format("Select InstID from KnownInstruments where SerialNo=?");
            if (dbDatabaseConnectionFiles.ExecuteScalar<int>(sSQLCommand, InstSerial) == 0) {
                // The name comes from the InstImages rules and is empty when none match. The
                // family is the first three characters read as an integer, so a non-numeric prefix
                // throws FormatException.
                string sInstName = getInstrumentName(InstCode);
                int iInstFamilyCode = Convert.ToInt32(InstCode.Substring(0, 3));
                string sNickName = "";
                sSQLCommand = "insert into KnownInstruments(SerialNo, InstName, InstFamily, InstCode, NickName) values (?,?,?,?,?)";
                dbDatabaseConnectionFiles.Execute(sSQLCommand, InstSerial, sInstName, iInstFamilyCode, InstCode, sNickName);
            }
        }

        /// <summary>
        /// Stores one downloaded file against the instrument with the given serial number, together
        /// with the thumbnail file's bytes, then sends "DownloadFile"/"Done". An unregistered
        /// serial gives DeviceId 0.
        /// </summary>
        public void InsertFile(string TheInstSerNo, float Lat, float Lon, string OutFilename, string SiteInfo, string SiteInfoIsUnicode, int ExtrasID1, string ExtrasVal1, int ExtrasID2, string ExtrasVal2, int ExtrasID3, string ExtrasVal3, string sPicName, DateTime dtDateStart) {
            // Given the instrument serial no, we can work out the instrument ID
            string sSQLCommand = string.Format("Select InstID from KnownInstruments where SerialNo=?");
            int DeviceId = dbDatabaseConnectionFiles.ExecuteScalar<int>(sSQLCommand, TheInstSerNo);

            byte[] currentImage;
            // The thumbnail is read before any row is touched, so a missing file throws before the
            // existing record is deleted.
            using (FileStream fs = new FileStream(Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sPicName), FileMode.Open)) {
                long nFileLength = fs.Length;
                currentImage = new byte[nFileLength];
                fs.Read(currentImage, 0, (int)nFileLength);
            }
            // Any row with the same Created time and device is replaced, so downloading the same
            // recording again leaves a single row.
            sSQLCommand = "select count(*) from DownloadedFiles where Created = ? and Device = ?";
            if (dbDatabaseConnectionFiles.ExecuteScalar<int>(sSQLCommand, dtDateStart, DeviceId) > 0) {
                sSQLCommand = "delete from DownloadedFiles where Created = ? and Device = ?";
                dbDatabaseConnectionFiles.Execute(sSQLCommand, dtDateStart, DeviceId);
            }
            sSQLCommand = "insert into DownloadedFiles(Created, Device, Latitude, longitude, FileName, SiteInfo, SiteInfoUnicode, Thumbnail, ExtrasID1, ExtrasVal1, ExtrasID2, ExtrasVal2, ExtrasID3, ExtrasVal3) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
            dbDatabaseConnectionFiles.Execute(sSQLCommand, dtDateStart, DeviceId, Lat, Lon, OutFilename, SiteInfo, SiteInfoIsUnicode, currentImage, ExtrasID1, ExtrasVal1, ExtrasID2, ExtrasVal2, ExtrasID3, ExtrasVal3);

            // if this happens, the file was downloaded. Add a marker to this effect.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.MessagingCenterSend("DownloadFile", "Done");

        }

        /// <summary>
        /// Returns the option's message id as "M-" followed by the number; when no option matches,
        /// the result is "M-0".
        /// </summary>
        public string GetInstOptionMsgIdFromPosAndVal(string InstFamily, int CodePos, string CodeVal) {
            string sSQLCommand = string.Format("Select TranslateMsgId from instrument_lu_options where family = ? and codePos = ? and codeVal = ?");
            int iMsgId = dbDatabaseConnectionSystem.ExecuteScalar<int>(sSQLCommand, InstFamily, CodePos, CodeVal);
            return "M-" + iMsgId.ToString();
        }
    }
}
