/*
 * Checks TdbConnect2 against the databases it creates in a temporary folder. The constructor
 * redirects LocalApplicationData and confirms the redirect before it builds TdbConnect2, so the
 * databases are made under the temporary folder. Tests call TdbConnect2 methods, then read or seed
 * the SQLite files directly through short-lived sqlite-net connections. Each connection is
 * disposed before TdbConnect2 is called again.
 */
using System;
using System.IO;
using SQLite;
using Xunit;

namespace zenvaRex.Tests
{
    /// <summary>
    /// Each test starts with no database files: LocalApplicationData (XDG_DATA_HOME on Linux) points
    /// at a new temporary folder, so TdbConnect2 creates the three databases from the shipped SQL
    /// just as the program does on a fresh install.
    /// </summary>
    [Collection("User folders")]
    public class TdbConnect2Tests : IDisposable
    {
        private readonly string sTempDir;
        private readonly TdbConnect2 db;

        public TdbConnect2Tests()
        {
            sTempDir = Path.Combine(Path.GetTempPath(), "zenvaRexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sTempDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", sTempDir);
            // If the platform ignores XDG_DATA_HOME, construction fails here, before TdbConnect2
            // can create its databases anywhere else.
            Assert.StartsWith(sTempDir, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // Built after the redirect, so its database files are created under the temporary
            // folder.
            db = new TdbConnect2();
        }

        public void Dispose()
        {
            try { Directory.Delete(sTempDir, true); } catch (IOException) { }
        }

        private SQLiteConnection Open(string sDbName)
        {
            // The second argument makes sqlite-net store DateTime values as ticks. The Created
            // values seeded below go through this setting and are compared again as DateTime.
            return new SQLiteConnection(Path.Combine(TvpPlatformSpecific.ThisDbLocation(), sDbName), true);
        }

        // The insert InsertFile makes, with the same statement and parameter types.
        private void StoreFile(int nDevice, DateTime dtCreated, string sFileName)
        {
            using (SQLiteConnection files = Open("vpFiles.db3"))
            {
                // Fourteen columns take fourteen placeholders. ExtrasID1 is 106, and the
                // date-range test reads it back.
                files.Execute("insert into DownloadedFiles(Created, Device, Latitude, longitude, FileName, SiteInfo, SiteInfoUnicode, Thumbnail, ExtrasID1, ExtrasVal1, ExtrasID2, ExtrasVal2, ExtrasID3, ExtrasVal3) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                    dtCreated, nDevice, 50.5f, -3.5f, sFileName, "Harbour", "", new byte[] { 1, 2 }, 106, "42.310", 105, "431", 0, "");
            }
        }

        private int DeviceOf(string sSerial)
        {
            using (SQLiteConnection files = Open("vpFiles.db3"))
            {
                return files.ExecuteScalar<int>("select InstID from KnownInstruments where SerialNo = ?", sSerial);
            }
        }

        [Fact]
        public void FreshInstallGetsTheDatabasesAndBaseThumb()
        {
            foreach (string sName in new[] { "vpSystem.db3", "vpFiles.db3", "vpIniFileDB.db3", "baseThumb.png" })
                Assert.True(File.Exists(Path.Combine(TvpPlatformSpecific.ThisDbLocation(), sName)), sName);
            // A key that was never saved reads as an empty string, and an empty file table gives
            // DateTime.MinValue.
            Assert.Equal("", db.GetValueFromIniFile("Language"));
            Assert.Equal(DateTime.MinValue, db.GetLastFileDate());
        }

        [Fact]
        public void SaveValueInIniFileInsertsThenUpdatesOneRowPerKey()
        {
            db.SaveValueInIniFile("Language", "1");
            Assert.Equal("1", db.GetValueFromIniFile("Language"));
            db.SaveValueInIniFile("Language", "2");
            Assert.Equal("2", db.GetValueFromIniFile("Language"));
            using (SQLiteConnection ini = Open("vpIniFileDB.db3"))
            {
                // The second save must update the existing row, so the key has one row, not two.
                Assert.Equal(1, ini.ExecuteScalar<int>("select count(*) from iniSettings where TheKey = ?", "Language"));
            }
        }

        [Fact]
        public void GetMessageAddsTheNumberOnRequestAndReportsAMissingId()
        {
            // Message 1 must exist, so its text must not be the not-found form.
            string sText = db.GetMessage(1, false);
            Assert.False(sText.StartsWith("NF"), sText);
            // With the flag set, the text is prefixed with "M", the id and " - ".
            Assert.Equal("M1 - " + sText, db.GetMessage(1, true));
            Assert.Equal("NF424242/1 - Message not found", db.GetMessage(424242, false));
        }

        [Fact]
        public void GetEnglishMsgFromLanguageGivesTheWordsTvpSerialTests()
        {
            // Message ids 3048 to 3054 map in order to these words; "None" comes twice, for 3048
            // and 3051.
            string[] sWords = { "None", "Odd", "Even", "None", "XonXoff", "RequestToSend", "RequestToSendXOnXOff" };
            for (int i = 0; i < sWords.Length; i++)
                Assert.Equal(sWords[i], db.GetEnglishMsgFromLanguage(db.GetMessage(3048 + i, false)));
            // A lower-case word gives the same result as the stored spelling.
            Assert.Equal("XonXoff", db.GetEnglishMsgFromLanguage("xonxoff"));
        }

        [Fact]
        public void AddKnownInstrumentStoresASerialOnceWithItsFamilyFromTheCode()
        {
            db.AddKnownInstrument("51234", "0011");
            // The second call with the same serial must not add a row.
            db.AddKnownInstrument("51234", "0011");
            using (SQLiteConnection files = Open("vpFiles.db3"))
            {
                Assert.Equal(1, files.ExecuteScalar<int>("select count(*) from KnownInstruments where SerialNo = ?", "51234"));
                Assert.Equal(1, files.ExecuteScalar<int>("select InstFamily from KnownInstruments where SerialNo = ?", "51234"));
                // The stored name is the one getInstrumentName gives for the same code.
                Assert.Equal(db.getInstrumentName("0011"), files.ExecuteScalar<string>("select InstName from KnownInstruments where SerialNo = ?", "51234"));
            }
        }

        [Fact]
        public void GetLocalFilesTakesFromInclusiveAndToExclusiveInDateOrder()
        {
            db.AddKnownInstrument("51234", "0011");
            // Files refer to the instrument by its InstID.
            int nDevice = DeviceOf("51234");
            DateTime dtStart = new DateTime(2026, 5, 4, 10, 20, 30);
            // The rows are stored out of time order, so the expected order must come from sorting.
            // "a" sits on the lower bound, and "c" sits on the upper bound, which is excluded.
            StoreFile(nDevice, dtStart.AddHours(1), "b.vp2");
            StoreFile(nDevice, dtStart, "a.vp2");
            StoreFile(nDevice, dtStart.AddHours(2), "c.vp2");

            var files = db.GetLocalFiles(dtStart, dtStart.AddHours(2));
            Assert.Equal(new[] { "a.vp2", "b.vp2" }, files.ConvertAll(f => f.Filename));
            Assert.Equal(dtStart, files[0].Created);
            Assert.Equal("51234", files[0].SerialNo);
            Assert.Equal(106, files[0].ExtrasID1);
            // The last file date counts every stored file, including "c", which the range
            // excluded.
            Assert.Equal(dtStart.AddHours(2), db.GetLastFileDate());
        }

        [Fact]
        public void InstrumentImageAndNameComeFromTheFirstMatchingRuleBySequence()
        {
            using (SQLiteConnection system = Open("vpSystem.db3"))
            {
                // Sequence 0 comes before the shipped rule (Sequence 1, which matches every family 1
                // code); Sequence 5 comes after it, so it is never reached.
                string sInsert = "insert into InstImages (id, FamilyCode, Sequence, Code1Pos, Code1Val, Code2Pos, Code2Val, Code3Pos, Code3Val, Description, instPNG) values (?,1,?,3,?,-999,0,-999,0,?,?)";
                system.Execute(sInsert, 20, 0, 7, "Seven", new byte[] { 7 });
                system.Execute(sInsert, 30, 5, 8, "Eight", new byte[] { 8 });
            }
            // Code "0017" matches the Sequence 0 rule, with Code1Val 7 at Code1Pos 3, ahead of the
            // shipped rule.
            Assert.Equal("Seven", db.getInstrumentName("0017"));
            Assert.Equal(new byte[] { 7 }, db.getInstrumentImage("0017"));

            string sShipped = db.getInstrumentName("0011");
            Assert.NotEqual("", sShipped);
            Assert.Equal(sShipped, db.getInstrumentName("0018"));
            // "0018" stops at the shipped rule, so its image is the shipped one, whose first byte
            // is neither inserted byte (7 or 8).
            Assert.Equal(0x89, db.getInstrumentImage("0018")[0]);

            // No rule matches "0021": the name is empty and the image is null.
            Assert.Equal("", db.getInstrumentName("0021"));
            Assert.Null(db.getInstrumentImage("0021"));
        }

        [Fact]
        public void GetCountriesListsEnglishWithAFlag()
        {
            // The first country must be English with id 1 and a non-empty flag.
            ACountry country = db.GetCountries()[0];
            Assert.Equal(1, country.Id_cntry);
            Assert.Equal("English", country.Language_cntry);
            Assert.NotEmpty(country.Flag_cntry);
        }
    }
}
