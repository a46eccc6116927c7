using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MoonSharp.Interpreter;
using Xunit;

namespace zenvaRex.Tests
{
    public class LuaScriptsTests
    {
        /// <summary>src/Scripts, found by walking up from the test's folder; else the copied Scripts.</summary>
        private static string ScriptsFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Scripts");
                if (Directory.Exists(candidate)) { return candidate; }
            }
            return Path.Combine(AppContext.BaseDirectory, "Scripts");
        }

        private static Script LoadFamilyScript(string name)
        {
            var script = new Script();
            // As TvpScriptEngine does, so that require("1Comms") finds the shared module.
            ((MoonSharp.Interpreter.Loaders.ScriptLoaderBase)script.Options.ScriptLoader).ModulePaths = new[] { Path.Combine(ScriptsFolder(), "?.lua") };
            script.DoString(File.ReadAllText(Path.Combine(ScriptsFolder(), name), Encoding.UTF8), null, name);
            return script;
        }

        [Fact]
        public void EveryShippedScriptParses()
        {
            string[] files = Directory.GetFiles(ScriptsFolder(), "*.lua");
            foreach (string name in new[] { "1Settings.lua", "1ProcessIncomingData.lua", "1RunMode.lua", "1Download.lua" })
            {
                Assert.Contains(files, f => Path.GetFileName(f) == name);
            }
            foreach (string file in files)
            {
                try
                {
                    new Script().LoadString(File.ReadAllText(file, Encoding.UTF8), null, Path.GetFileName(file));
                }
                catch (SyntaxErrorException ex)
                {
                    Assert.Fail(ex.DecoratedMessage);
                }
            }
        }

        [Theory]
        [InlineData("1Settings.lua", "PostConnection ReadSettingsFromInstrument SaveSettingsClicked SaveSettings DoLPSM")]
        [InlineData("1ProcessIncomingData.lua", "processIncomingMsg PutInRumMode SendGPSData")]
        [InlineData("1RunMode.lua", "PutInRumModeInNotContinuous")]
        [InlineData("1Download.lua", "SetupFilterScreen UpdateFilterScreen UpdateDownloadFilterScreenLabels GetFilesToday GetFilesYesterday GetFilesFilter GetFilesAll ListFiles calcdownloadtime DownloadAFile DownloadAutoFile DeleteAFile ClearSDCard ConvertBinToVp2")]
        public void ScriptDefinesTheFunctionsThatTheProgramCalls(string file, string functions)
        {
            Script script = LoadFamilyScript(file);
            foreach (string name in functions.Split(' '))
            {
                Assert.True(script.Globals.Get(name).Type == DataType.Function, file + " lacks " + name);
            }
        }

        /// <summary>
        /// ScriptHelper itself can't be built here (its constructor makes WPF DispatcherTimers and
        /// its files live under TvpPlatformSpecific's folders), so 1Download.lua's converter runs
        /// against a stand-in with the ScriptHelper members it uses, doing what they do.
        /// </summary>
        public class ConverterScriptSystem
        {
            public string RawFolder, DataFolder;
            public string SiteInfoIsUniCode;
            public bool InputBinaryEOF;
            public int ThumbnailPoints;
            private BinaryReader input;
            private StreamWriter output;

            private void CheckEof() { InputBinaryEOF = input.BaseStream.Position >= input.BaseStream.Length; }
            public void InputBinaryOpenFile(string name) { input = new BinaryReader(File.OpenRead(Path.Combine(RawFolder, name))); CheckEof(); }
            public void InputBinaryCloseFile() { input.Dispose(); }
            public string InputBinaryReadString(int n) { string s = Encoding.UTF8.GetString(input.ReadBytes(n)); CheckEof(); return s; }
            public float InputBinaryReadSingle() { float f = input.ReadSingle(); CheckEof(); return f; }
            public short InputBinaryReadSmallInt() { short v = input.ReadInt16(); CheckEof(); return v; }
            public string InputBinaryReadSiteInfo(int n)
            {
                byte[] a = input.ReadBytes(n);
                CheckEof();
                SiteInfoIsUniCode = (a[0] == 1 && a[1] == 1) ? "Y" : "N";
                if (SiteInfoIsUniCode == "Y")
                {
                    int end = n;
                    while (end > 2 && a[end - 1] == 0) { end--; }
                    return BitConverter.ToString(a, 2, end - 2).Replace("-", "");
                }
                int zero = Array.IndexOf(a, (byte)0);
                return Encoding.UTF8.GetString(a, 0, zero >= 0 ? zero : a.Length);
            }
            public string TrimStringAtFirstNull(string s) { int i = s.IndexOf('\0'); return i >= 0 ? s.Substring(0, i) : s; }
            public string ConvertToUTF16Compressed(string s) { return BitConverter.ToString(Encoding.Unicode.GetBytes(s)).Replace("-", ""); }
            public string ConvertUnicodeHexToString(string hex)
            {
                if (hex.Length % 4 == 2) { hex += "00"; }
                byte[] b = new byte[hex.Length / 2];
                for (int i = 0; i < b.Length; i++) { b[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16); }
                return Encoding.Unicode.GetString(b);
            }
            public void NewThumbnail() { ThumbnailPoints = 0; }
            public void AddPointToThumbnailList(double x, double y) { ThumbnailPoints++; }
            public double CalcDepth(float p, float lat) { return TvpCalculations.Instance.calc_unesco_depth(p, lat); }
            public double CalcSalinity(double t, double p, double sv) { return TvpCalculations.Instance.SalinityDASHThirdOrder(t, p, sv); }
            public double CalcDensity(double t, double p, double s) { return TvpCalculations.Instance.Density(t, p, s); }
            public string DateTimeSplitAndTickTimeToString(int y, int mo, int d, int h, int mi, int s, double secs)
            {
                return new DateTime(y, mo, d, h, mi, s).AddSeconds(secs).ToString("yyyy\\/MM\\/dd HH:mm:ss.fff");
            }
            public string GetSelectedInstrumentSerialNo() { return "51234"; }
            public string CurrentInstrumentCode() { return "0011"; }
            public void OutputOpenFile(string name) { output = new StreamWriter(Path.Combine(DataFolder, name), false); }
            public void OutputWriteline(string line) { output.WriteLine(line); }
            public void OutputCloseFile() { output.Dispose(); }
        }

        [Fact]
        public void RawCastBecomesTheVp2ThatTheImportAndTheGraphReadersTake()
        {
            string folder = Path.Combine(Path.GetTempPath(), "LuaScriptsTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // A raw cast in shared/design.md's layout: 5 records, 250 ms apart.
                float[][] records = { new[] { 0.5f, 14.2f, 1507.2f }, new[] { 10.1f, 13.9f, 1506.5f }, new[] { 20.3f, 12.0f, 1501.3f },
                                      new[] { 30.2f, 10.5f, 1497.0f }, new[] { 42.6f, 9.8f, 1495.1f } };
                using (var w = new BinaryWriter(File.Create(Path.Combine(folder, "SV260504102030.bin"))))
                {
                    w.Write(Encoding.ASCII.GetBytes("20260504102030"));
                    w.Write(50.42784f);
                    w.Write(-3.67352f);
                    byte[] site = new byte[40];
                    Encoding.ASCII.GetBytes("Harbour mouth").CopyTo(site, 0);
                    w.Write(site);
                    w.Write((short)250);
                    w.Write((short)records.Length);
                    foreach (float[] r in records) { w.Write(r[0]); w.Write(r[1]); w.Write(r[2]); }
                }

                UserData.RegisterType<ConverterScriptSystem>();
                var fake = new ConverterScriptSystem { RawFolder = folder, DataFolder = folder };
                Script script = LoadFamilyScript("1Download.lua");
                script.Globals["ScriptSystem"] = UserData.Create(fake);
                DynValue info = script.Call(script.Globals.Get("ConvertBinToVp2"), "SV260504102030.bin", "SV260504102030.vp2");
                Assert.Equal(DataType.Table, info.Type);
                Assert.Equal(records.Length, fake.ThumbnailPoints);

                string[] lines = File.ReadAllLines(Path.Combine(folder, "SV260504102030.vp2"));

                // The import (MainWindow.2): key=value lines up to [COLUMNS].
                var header = new Dictionary<string, string>();
                foreach (string line in lines.TakeWhile(l => l.ToUpper() != "[COLUMNS]"))
                {
                    int eq = line.IndexOf('=');
                    if (eq > -1) { header[line.Substring(0, eq)] = line.Substring(eq + 1); }
                }
                Assert.Equal("SVP", header["DeviceType"]);
                Assert.Equal("51234", header["SerialNumber"]);
                Assert.StartsWith("001", header["InstrumentCode"]);
                Assert.Equal("2026/05/04 10:20:30", header["DataStartTime"]);
                Assert.Equal(50.42784f, float.Parse(header["Latitude"], CultureInfo.InvariantCulture), 4);
                Assert.Equal(-3.67352f, float.Parse(header["Longitude"], CultureInfo.InvariantCulture), 4);
                Assert.Equal("Harbour mouth", header["SiteInfo"]);
                Assert.Equal("ASCII", header["SiteInfoType"]);
                Assert.Equal(records.Length.ToString(), header["RowCount"]);

                // After [DATA]: the column names, the units, then one row per record.
                int data = Array.IndexOf(lines, "[DATA]");
                Assert.Equal("Time\tDepth\tPressure\tSound Velocity\tTemperature\tSalinity\tDensity", lines[data + 1]);
                Assert.Equal("\tm\tdBar\tm/s\tC\tPSU\tkg/m3", lines[data + 2]);
                string[] rows = lines.Skip(data + 3).ToArray();
                Assert.Equal(records.Length, rows.Length);

                double maxDepth = 0;
                for (int i = 0; i < rows.Length; i++)
                {
                    string[] f = rows[i].Split('\t');
                    Assert.Equal(7, f.Length);
                    double p = records[i][0], t = records[i][1], sv = records[i][2];
                    double depth = TvpCalculations.Instance.calc_unesco_depth(records[i][0], 50.42784f);
                    double salinity = TvpCalculations.Instance.SalinityDASHThirdOrder(t, p, sv);
                    double density = TvpCalculations.Instance.Density(t, p, salinity);
                    maxDepth = Math.Max(maxDepth, depth);
                    Assert.Equal(new DateTime(2026, 5, 4, 10, 20, 30).AddMilliseconds(250 * i).ToString("yyyy'/'MM'/'dd HH':'mm':'ss'.'fff"), f[0]);
                    // The import draws field 3 against field 1; the graphs take 1, 3, 4 and 5.
                    Assert.Equal(depth, double.Parse(f[1], CultureInfo.InvariantCulture), 3);
                    Assert.Equal(p, double.Parse(f[2], CultureInfo.InvariantCulture), 3);
                    Assert.Equal(sv, double.Parse(f[3], CultureInfo.InvariantCulture), 3);
                    Assert.Equal(t, double.Parse(f[4], CultureInfo.InvariantCulture), 3);
                    Assert.Equal(salinity, double.Parse(f[5], CultureInfo.InvariantCulture), 3);
                    Assert.Equal(density, double.Parse(f[6], CultureInfo.InvariantCulture), 3);
                    Assert.InRange(salinity, 20, 40);
                    Assert.InRange(density, 1015, 1035);
                }
                Assert.Equal(maxDepth, double.Parse(header["MaxDepthM"], CultureInfo.InvariantCulture), 3);
                Assert.Equal(maxDepth, info.Table.Get("maxDepth").Number, 6);
                Assert.Equal(records.Length, (int)info.Table.Get("rows").Number);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
