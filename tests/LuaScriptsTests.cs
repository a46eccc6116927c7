/*
 * Tests the shipped Lua scripts and parts of ScriptHelper, each test in a new temporary data
 * folder that the constructor makes and Dispose deletes. Scripts run in MoonSharp with a module
 * path at the scripts folder, so `require` finds sibling modules. One test writes a binary cast
 * into the raw data folder and runs the script converter on it. The converter gets a ScriptHelper
 * made without its constructor, exposed through a reduced descriptor. The test then parses the
 * `.vp2` it writes and checks it against TvpCalculations. The other tests call ScriptHelper
 * directly on an uninitialised instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Xunit;

namespace zenvaRex.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel; this matters because each test sets
    /// the process-wide XDG_DATA_HOME variable.
    /// </summary>
    [Collection("User folders")]
    public class LuaScriptsTests : IDisposable
    {
        private readonly string sTempDir;

        /// <summary>The data folders under a new temporary LocalApplicationData, as in TdbConnect2Tests.</summary>
        public LuaScriptsTests()
        {
            // A GUID-named folder per test, so tests never share data files.
            sTempDir = Path.Combine(Path.GetTempPath(), "zenvaRexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sTempDir);
            // On Linux, .NET takes LocalApplicationData from XDG_DATA_HOME, so the program's data
            // folders land under the temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", sTempDir);
        }

        public void Dispose()
        {
            // An IOException from the delete is ignored, so a leftover temporary folder does not
            // fail the test.
            try { Directory.Delete(sTempDir, true); } catch (IOException) { }
        }

        /// <summary>src/Scripts, found by walking up from the test's folder; else the copied Scripts.</summary>
        private static string ScriptsFolder()
        {
            // Walks from the output folder up to the filesystem root. The first ancestor that has
            // src/Scripts wins, so the source tree's scripts come before the copies in the output
            // folder.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Scripts");
                if (Directory.Exists(candidate)) { return candidate; }
            }
            return Path.Combine(AppContext.BaseDirectory, "Scripts");
        }

        /// <summary>
        /// Returns a Script whose globals hold everything the named file defined at top level.
        /// </summary>
        private static Script LoadFamilyScript(string name)
        {
            var script = new Script();
            // As TvpScriptEngine does, so that require("1Comms") finds the shared module.
            ((MoonSharp.Interpreter.Loaders.ScriptLoaderBase)script.Options.ScriptLoader).ModulePaths = new[] { Path.Combine(ScriptsFolder(), "?.lua") };
            // The chunk is named after the file, so messages name the script. A parse error raises
            // SyntaxErrorException, and a failing `require` at top level raises during this call.
            script.DoString(File.ReadAllText(Path.Combine(ScriptsFolder(), name), Encoding.UTF8), null, name);
            return script;
        }

        [Fact]
        public void EveryShippedScriptLoadsAndDefinesTheFunctionsThatTheProgramCalls()
        {
            var functions = new Dictionary<string, string>
            {
                ["1Settings.lua"] = "PostConnection ReadSettingsFromInstrument SaveSettingsClicked SaveSettings DoLPSM",
                ["1ProcessIncomingData.lua"] = "processIncomingMsg PutInRunMode SendGPSData",
                ["1RunMode.lua"] = "PutInRunModeInNotContinuous",
                ["1Download.lua"] = "SetupFilterScreen UpdateFilterScreen UpdateDownloadFilterScreenLabels GetFilesToday GetFilesYesterday GetFilesFilter GetFilesAll ListFiles calcdownloadtime DownloadAFile DownloadAutoFile DeleteAFile ClearSDCard ConvertBinToVp2",
            };
            string[] files = Directory.GetFiles(ScriptsFolder(), "*.lua").Select(Path.GetFileName).ToArray();
            // The superset comes first: every script named in the map must exist in the folder,
            // while extra scripts are allowed.
            Assert.Subset(new HashSet<string>(files), new HashSet<string>(functions.Keys));
            foreach (string file in files)
            {
                Script script;
                try
                {
                    script = LoadFamilyScript(file);
                }
                catch (SyntaxErrorException ex)
                {
                    // Assert.Fail throws, but the compiler cannot tell, so the `return` keeps
                    // `script` definitely assigned below.
                    Assert.Fail(ex.DecoratedMessage);
                    return;
                }
                // Scripts missing from the map only have to load.
                if (!functions.TryGetValue(file, out string names)) { continue; }
                foreach (string name in names.Split(' '))
                {
                    // Globals.Get gives Nil for an undefined name, so a missing or non-function
                    // global fails with the file and the name.
                    Assert.True(script.Globals.Get(name).Type == DataType.Function, file + " lacks " + name);
                }
            }
        }

        /// <summary>
        /// ScriptHelper's public fields and methods, as MoonSharp's standard descriptor hands them to
        /// the scripts, less those whose signatures name a WPF type: WPF doesn't load here, and the
        /// standard descriptor stops at the first of them.
        /// </summary>
        private class ScriptHelperWithoutWpf : DispatchingUserDataDescriptor
        {
            public ScriptHelperWithoutWpf() : base(typeof(ScriptHelper))
            {
                // Only public instance members are used, so static members stay hidden from the
                // scripts.
                foreach (MemberInfo member in typeof(ScriptHelper).GetMembers(BindingFlags.Public | BindingFlags.Instance))
                {
                    try
                    {
                        // IsSpecialName drops property and event accessors, so only plain fields
                        // and methods are exposed.
                        if (member is FieldInfo field) { AddMember(field.Name, new FieldMemberDescriptor(field, InteropAccessMode.Default)); }
                        else if (member is MethodInfo method && !method.IsSpecialName) { AddMember(method.Name, new MethodMemberDescriptor(method, InteropAccessMode.Default)); }
                    }
                    catch (FileNotFoundException) { }
                }
            }
        }

        [Fact]
        public void RawCastBecomesTheVp2ThatTheImportAndTheGraphReadersTake()
        {
            // A raw cast as ScriptHelper's InputBinary* calls read it: 5 records, 250 ms apart.
            float[][] records = { new[] { 0.5f, 14.2f, 1507.2f }, new[] { 10.1f, 13.9f, 1506.5f }, new[] { 20.3f, 12.0f, 1501.3f },
                                  new[] { 30.2f, 10.5f, 1497.0f }, new[] { 42.6f, 9.8f, 1495.1f } };
            // The file layout, little-endian: 14 ASCII timestamp characters, latitude and
            // longitude floats, a 40-byte zero-padded site name, interval and count shorts, then
            // three floats per record. That gives 66 header bytes plus 5 × 12 record bytes, 126
            // bytes in all.
            using (var w = new BinaryWriter(File.Create(Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), "SV260504102030.bin"))))
            {
                // The timestamp is yyyyMMddHHmmss; the `.vp2` header carries it again with slashes
                // and colons.
                w.Write(Encoding.ASCII.GetBytes("20260504102030"));
                w.Write(50.42784f);
                w.Write(-3.67352f);
                // The name is padded with zero bytes to 40; SiteInfo must come back without the
                // padding.
                byte[] site = new byte[40];
                Encoding.ASCII.GetBytes("Harbour mouth").CopyTo(site, 0);
                w.Write(site);
                w.Write((short)250);
                w.Write((short)records.Length);
                // Each record holds pressure, temperature and sound velocity, in the order the row
                // checks below read them.
                foreach (float[] r in records) { w.Write(r[0]); w.Write(r[1]); w.Write(r[2]); }
            }

            // The program's own ScriptHelper; its constructor makes WPF DispatcherTimers, which
            // the converter doesn't use. Only the instrument's serial number and code, which it
            // reads from the main window, come from a stand-in in front of it.
            var helper = (ScriptHelper)RuntimeHelpers.GetUninitializedObject(typeof(ScriptHelper));
            // The registration is global to MoonSharp's UserData, so it must happen before
            // UserData.Create.
            UserData.RegisterType(typeof(ScriptHelper), new ScriptHelperWithoutWpf());
            Script script = LoadFamilyScript("1Download.lua");
            // Set before the next chunk, which captures this userdata as `helper` and then
            // replaces the global.
            script.Globals["ScriptSystem"] = UserData.Create(helper);
            // The table answers the serial number and instrument code itself; __index sends every
            // other lookup on to the ScriptHelper userdata.
            script.DoString("local helper = ScriptSystem\n" +
                "ScriptSystem = setmetatable({ GetSelectedInstrumentSerialNo = function() return '51234' end, CurrentInstrumentCode = function() return '0011' end },\n" +
                "  { __index = helper })");
            // The arguments are the input `.bin` name in the raw folder and the output `.vp2`
            // name.
            DynValue info = script.Call(script.Globals.Get("ConvertBinToVp2"), "SV260504102030.bin", "SV260504102030.vp2");
            Assert.Equal(DataType.Table, info.Type);
            // The thumbnail data holds one point per converted record.
            Assert.Equal(records.Length, TvpThumbNailChartData.Instance.ChartThumbNailData.Count);

            // The output goes to the data folder, not to the raw folder the input came from.
            string[] lines = File.ReadAllLines(Path.Combine(TvpPlatformSpecific.ThisDataLocation(), "SV260504102030.vp2"));

            // The import (MainWindow.PagesAndImport): key=value lines up to [COLUMNS].
            var header = new Dictionary<string, string>();
            // Matching is case-insensitive. Lines after [COLUMNS] are not read as header.
            foreach (string line in lines.TakeWhile(l => l.ToUpper() != "[COLUMNS]"))
            {
                int eq = line.IndexOf('=');
                // The split is at the first '=', so a value may contain '='; lines without '=' are
                // skipped.
                if (eq > -1) { header[line.Substring(0, eq)] = line.Substring(eq + 1); }
            }
            Assert.Equal("SVP", header["DeviceType"]);
            Assert.Equal("51234", header["SerialNumber"]);
            // Only the first three characters of the code are checked.
            Assert.StartsWith("001", header["InstrumentCode"]);
            Assert.Equal("2026/05/04 10:20:30", header["DataStartTime"]);
            // Both values are rounded to 4 decimals before they are compared.
            Assert.Equal(50.42784f, float.Parse(header["Latitude"], CultureInfo.InvariantCulture), 4);
            Assert.Equal(-3.67352f, float.Parse(header["Longitude"], CultureInfo.InvariantCulture), 4);
            Assert.Equal("Harbour mouth", header["SiteInfo"]);
            Assert.Equal("ASCII", header["SiteInfoType"]);
            Assert.Equal(records.Length.ToString(), header["RowCount"]);

            // After [DATA]: the column names, the units, then one row per record.
            int data = Array.IndexOf(lines, "[DATA]");
            // The Time column has no unit, so the units line starts with an empty field and both
            // lines have seven fields.
            Assert.Equal("Time\tDepth\tPressure\tSound Velocity\tTemperature\tSalinity\tDensity", lines[data + 1]);
            Assert.Equal("\tm\tdBar\tm/s\tC\tPSU\tkg/m3", lines[data + 2]);
            // Every line after the units must be a data row, so trailing lines would fail the
            // count check.
            string[] rows = lines.Skip(data + 3).ToArray();
            Assert.Equal(records.Length, rows.Length);

            double maxDepth = 0;
            for (int i = 0; i < rows.Length; i++)
            {
                string[] f = rows[i].Split('\t');
                Assert.Equal(7, f.Length);
                double p = records[i][0], t = records[i][1], sv = records[i][2];
                // The expected values come from the program's own TvpCalculations, with pressure
                // and the file's latitude. The test therefore checks which inputs feed each
                // column, while the InRange checks give a plausibility bound.
                double depth = TvpCalculations.Instance.calc_unesco_depth(records[i][0], 50.42784f);
                double salinity = TvpCalculations.Instance.SalinityDASHThirdOrder(t, p, sv);
                double density = TvpCalculations.Instance.Density(t, p, salinity);
                maxDepth = Math.Max(maxDepth, depth);
                // Row i is the start time plus 250·i ms; for example, row 4 is one second after
                // the start, with ".000". The separators are quoted so the culture cannot change
                // them.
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
            // Here the deepest row is the last one, since the pressures rise record by record.
            Assert.Equal(maxDepth, double.Parse(header["MaxDepthM"], CultureInfo.InvariantCulture), 3);
            // The table the converter returns must agree with the header and the row count.
            Assert.Equal(maxDepth, info.Table.Get("maxDepth").Number, 6);
            Assert.Equal(records.Length, (int)info.Table.Get("rows").Number);
        }

        [Fact]
        public void TextInputEndsAfterItsLastLineNotWhenTheReaderHasBufferedIt()
        {
            File.WriteAllLines(Path.Combine(TvpPlatformSpecific.ThisDataLocation(), "three.txt"), new[] { "a", "b", "c" });
            // The constructor is skipped, as in the converter test; only members that need none of
            // its state can be used.
            var helper = (ScriptHelper)RuntimeHelpers.GetUninitializedObject(typeof(ScriptHelper));
            helper.OpenTextInputFile("three.txt");
            Assert.Equal("a", helper.InTextReadLine());
            // InputTextEOF is only refreshed by CheckInputTextEOF, so each check comes before the
            // flag is read.
            helper.CheckInputTextEOF();
            Assert.False(helper.InputTextEOF);
            helper.InTextReadLine();
            helper.InTextReadLine();
            helper.CheckInputTextEOF();
            Assert.True(helper.InputTextEOF);
            // Closing the file lets Dispose delete the folder.
            helper.CloseTextInputFile();
        }

        [Fact]
        public void GeodeticFormatKeepsTheSignUnderOneDegree()
        {
            var helper = (ScriptHelper)RuntimeHelpers.GetUninitializedObject(typeof(ScriptHelper));
            Assert.Equal("-000:30:00", helper.FormatGeodetic("DDD:MM:SS", -0.5));
            Assert.Equal("-010:30:00", helper.FormatGeodetic("DDD:MM:SS", -10.5));
        }
    }
}
