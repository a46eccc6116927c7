/*
 * Reads a sound-velocity cast file and an optional comma-separated extension file into depth rows,
 * thins them with a recursive line-simplification pass, and broadcasts the kept rows as one
 * checksummed $VPS01 UDP datagram; it also handles file deletion, folder and file picking,
 * language choice and a winch echo check. ExportUDPKonsbergByName drives the export:
 * LoadDataWithThinning fills five parallel lists and marks rows to keep through douglas_peucker,
 * then the header fields, kept rows and position are written into one sentence. Both parsers share
 * the window's sDateTime, sLat and sLon fields, which they reset or overwrite from the file
 * header, so the export reads them only after a parse has run. Remote deletion hands the selected
 * files to the script engine, which reports back through DoneDeletingAFiles and
 * DoneDeletingAllFiles.
 */
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads sInputFile, builds one $VPS01 sentence from the kept rows, and broadcasts it from
        /// the card chosen in KongsbergNetworkCard. A send failure shows message M-3145 and the
        /// method returns without retrying.
        /// </summary>
        public void ExportUDPKonsbergByName(string sInputFile)
        {
            // nUDPCount is a sequence number kept across calls; after 65535 it goes back to 0, so
            // it stays within 0 to 65535 and always fits the five digits of the D5 field below.
            nUDPCount++;
            if (nUDPCount > 65535)
            { 
                nUDPCount = 0;
            }
            List<double> DepthList = new List<double>();
            List<double> SVList = new List<double>();
            List<double> DegCList = new List<double>();
            List<double> SalinityList = new List<double>();
            List<bool> FlagList = new List<bool>();
            // The five lists are parallel: index i in each describes one accepted row, and
            // FlagList[i] says whether thinning kept it. When GetDataThinning gives false, every
            // flag stays true and all rows are exported.
            LoadDataWithThinning(DepthList, SVList, SalinityList, DegCList, FlagList, sInputFile, GetDataThinning());
            // Called with WriteOutput false, this pass writes nothing, so a null writer is
            // acceptable; it reads the header again and so sets sDateTime, sLat and sLon once more
            // from the same file.
            ProcessRecordsInFileForUDP(sInputFile, false, null);
            int nFilteredCount = 0;
            // nFilteredCount is the number of rows that will be written and goes into the sentence
            // header; for example 42 kept rows become "0042".
            for (int i = 0; i <= FlagList.Count-1; i++)
            {
                if (FlagList[i])
                {
                    nFilteredCount++;
                }
            }
            string sYear;
            string sMonth;
            string sDay;
            string sTime;
            var mem = new MemoryStream();
            using (var writer = new StreamWriter(mem, Encoding.UTF8))
            {
                // sDateTime is read at fixed character positions. With slashes, positions 0-3, 5-6
                // and 8-9 give year, month and day, and 11-12, 14-15 and 17-18 give hours, minutes
                // and seconds joined as hhmmss; without slashes the same fields are packed at 0-3,
                // 4-5, 6-7, 8-9, 10-11 and 12-13. A shorter string makes Substring throw here,
                // outside the try below.
                if (sDateTime.Length > 0)
                {
                    if (sDateTime.Contains("/"))
                    {
                        sYear = sDateTime.Substring(0, 4);
                        sMonth = sDateTime.Substring(5, 2);
                        sDay = sDateTime.Substring(8, 2);
                        sTime = sDateTime.Substring(11, 2);
                        sTime += sDateTime.Substring(14, 2);
                        sTime += sDateTime.Substring(17, 2);
                    }
                    else {
                        sYear = sDateTime.Substring(0, 4);
                        sMonth = sDateTime.Substring(4, 2);
                        sDay = sDateTime.Substring(6, 2);
                        sTime = sDateTime.Substring(8, 2);
                        sTime += sDateTime.Substring(10, 2);
                        sTime += sDateTime.Substring(12, 2);
                    }
                }
                else
                {
                    // When the header had no start-time key, fixed placeholder values are sent in
                    // the time and date fields.
                    sYear = "1800";
                    sMonth = "01";
                    sDay = "01";
                    sTime = "000100";
                }
                // Header fields in order: sentence tag, five-digit sequence number, four-digit row
                // count, then time, day, month and year, each followed by a comma.
                writer.Write("$VPS01,");
                writer.Write(nUDPCount.ToString("D5") + ",");
                writer.Write(nFilteredCount.ToString("D4")+",");
                writer.Write(sTime+",");
                writer.Write(sDay+",");
                writer.Write(sMonth+",");
                writer.Write(sYear+",");
                string sLatHemisphere;
                double dLatDeg;
                double dLatMins;
                string sLonHemisphere;
                double dLonDeg;

                double dLonMins;
                string sDeg, sMin;
                // Only rows kept by thinning are written, one per line as depth, sound velocity,
                // temperature, salinity. These use the current culture's default ToString, unlike
                // the invariant-culture parsing of the input.
                for (int j = 0; j < FlagList.Count; j++)
                {
                    if (FlagList[j])
                    {
                        writer.Write(DepthList[j].ToString() + "," + SVList[j].ToString() + "," + DegCList[j].ToString() + "," + SalinityList[j].ToString() + ",\r\n");
                    }
                }

                // Position is converted from signed decimal degrees to whole degrees and decimal
                // minutes with a hemisphere letter. Example: sLat "-12.5" gives S, 12 degrees and
                // 30 minutes, written as "1230,S,". sLat and sLon hold whatever was last assigned,
                // so a file without a Latitude or Longitude line reuses an earlier value.
                double dLat = Convert.ToDouble(sLat, CultureInfo.InvariantCulture);
                sLatHemisphere = "N";
                if (dLat < 0) sLatHemisphere = "S";
                double dAbsLat = Math.Abs(dLat);
                dLatDeg = Math.Truncate(dAbsLat);
                dLatMins = (dAbsLat - dLatDeg) * 60.0;

                double dLon = Convert.ToDouble(sLon, CultureInfo.InvariantCulture);
                sLonHemisphere = "E";
                if (dLon < 0) sLonHemisphere = "W";
                double dAbsLon = Math.Abs(dLon);
                dLonDeg = Math.Truncate(dAbsLon);
                dLonMins = (dAbsLon - dLonDeg) * 60.0;
            
                // Degrees are padded to at least two digits and minutes to two integer digits with
                // up to two decimals, using the current culture's separator. For example, 5.125
                // degrees gives "05" and "07.5", written together as "0507.5".
                sDeg = dLatDeg.ToString("00");
                sMin = dLatMins.ToString("00.##");
                writer.Write(sDeg + sMin + "," + sLatHemisphere + ",");
                sDeg = dLonDeg.ToString("00");
                sMin = dLonMins.ToString("00.##");
                writer.Write(sDeg + sMin + "," + sLonHemisphere + ",");

                // The two empty fields and the SYVELOR tag end the payload, and the '*' is
                // followed directly by the checksum.
                writer.Write(",,SYVELOR*");
                // Flush pushes the buffered text into mem so that GetBuffer and mem.Length see the
                // whole payload before the checksum is taken.
                writer.Flush();

                // Encoding.UTF8 makes the writer emit a three-byte byte-order mark at the start of
                // mem. Skip(4) passes over that mark and the '$', and Take(Length - 5) stops
                // before the trailing '*', so the XOR covers exactly the characters between '$'
                // and '*'. GetBuffer may hold unused capacity past Length, and the Take bound
                // excludes it.
                var checksum = mem.GetBuffer().Skip(4).Take((int)(mem.Length - 5)).Aggregate(0, (int p, byte v) => p ^ v);

                // The XOR of bytes is at most 0xFF, so X2 always gives two uppercase hex digits. A
                // backslash and CRLF follow them.
                writer.Write(checksum.ToString("X2") + "\\");
                writer.Write("\r\n");
                writer.Flush();
            }
            IPEndPoint broadcastEp;
            // The destination is the limited broadcast address on port 4001 when that option is
            // checked and on port 14002 otherwise.
            if (Port4001.IsChecked == true)
            {
                broadcastEp = new IPEndPoint(IPAddress.Broadcast, 4001);
            }
            else
            {
                broadcastEp = new IPEndPoint(IPAddress.Broadcast, 14002);
            }
            try
            {
                // The local endpoint binds to the selected card's address with port 0, so the
                // system picks the source port and the datagram carries that card's address as its
                // source. A selection index outside ipAddresses throws into the catch below.
                var ep = new IPEndPoint(ipAddresses[KongsbergNetworkCard.SelectedIndex], 0);
                using var udpClient = new MyUdpClient(ep);
                // mem.ToArray still works after the writer has closed the stream; Skip(3) drops
                // the byte-order mark so the datagram starts with '$'.
                var rawData = mem.ToArray().Skip(3).ToArray();
                udpClient.Send(rawData, rawData.Length, broadcastEp);
                udpClient.Close();
            }
            catch(Exception ex)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3145") + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Runs the same header parse and row filter as LoadDataWithThinning, but when WriteOutput
        /// is true it writes each accepted row as text to writer instead of filling lists. Returns
        /// the number of accepted rows, counting the synthetic zero-depth row, and returns 0 when
        /// the file has no [DATA] line.
        /// </summary>
        public int ProcessRecordsInFileForUDP(string sInputFile, bool WriteOutput, StreamWriter writer)
        {
            int nPointsCount = 0;
            string sFilePath = System.IO.Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sInputFile);

            // sDateTime is cleared first, so a file without a start-time key leaves it empty
            // rather than holding the previous file's value; sLat and sLon are not cleared.
            sDateTime = "";
            string str;
            // The reader is opened outside any try, so a missing cast file throws to the caller.
            StreamReader file = new StreamReader(sFilePath);
            string DevType = "";
            // The first line is read here and only compared with "[DATA]"; each loop pass reads
            // the next line and then checks its key, so keys on the very first line are not picked
            // up. A value is everything after the first '='; with no '=', IndexOf gives -1 and the
            // whole line is taken.
            str = file.ReadLine();
            while (str != "[DATA]" && str != null)
            {
                str = file.ReadLine();
                if (str == null)
                {
                    break;
                }
                if (str.StartsWith("DeviceType"))
                {
                    int nEqPos = str.IndexOf("=");
                    DevType = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("DataStartTime")|| str.StartsWith("DateStartTime"))
                {
                    int nEqPos = str.IndexOf("=");
                    sDateTime = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("Latitude"))
                {
                    int nEqPos = str.IndexOf("=");
                    sLat = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("Longitude"))
                {
                    int nEqPos = str.IndexOf("=");
                    sLon = str.Substring(nEqPos + 1);
                }
            }
            // Reaching end of file before [DATA] closes the reader and skips all row processing,
            // the extension file included, so the count stays 0.
            if (str == null) { file.Close(); }
            if (str != null)
            {
                double dLastDepth = 0;
                try
                {
                    // The first two lines after [DATA] are discarded; the third read is the first
                    // data row the loop handles.
                    str = file.ReadLine();
                    str = file.ReadLine();
                    str = file.ReadLine();
                    while (str != null)
                    {
                        // Each GetNthIndex call finds the next tab after the previous one, so
                        // nTabPosK is the position of the (K+1)-th tab. A row with too few tabs
                        // yields -1, a Substring then throws, and the catch ends the cast rows.
                        int nTabPos0 = GetNthIndex(str, '\t', 1, 0);
                        int nTabPos1 = GetNthIndex(str, '\t', 1, nTabPos0 + 1);
                        int nTabPos2 = GetNthIndex(str, '\t', 1, nTabPos1 + 1);
                        int nTabPos3 = GetNthIndex(str, '\t', 1, nTabPos2 + 1);
                        int nTabPos4 = GetNthIndex(str, '\t', 1, nTabPos3 + 1);
                        int nTabPos5 = GetNthIndex(str, '\t', 1, nTabPos4 + 1);
                        int nTabPos6 = GetNthIndex(str, '\t', 1, nTabPos5 + 1);
                        string sDepth = str.Substring(nTabPos0 + 1, nTabPos1 - nTabPos0 - 1);
                        string sSalinity = str.Substring(nTabPos4 + 1, nTabPos5 - nTabPos4 - 1);
                        string sSound = "0";
                        string sTemp = "0";
                        if (DevType == "SVP")
                        {
                            sSound = str.Substring(nTabPos2 + 1, nTabPos3 - nTabPos2 - 1);
                            sTemp = str.Substring(nTabPos3 + 1, nTabPos4 - nTabPos3 - 1);
                        }
                        else
                        {
                            sSound = str.Substring(nTabPos2 + 1, nTabPos3 - nTabPos2 - 1);
                            sTemp = str.Substring(nTabPos3 + 1, nTabPos4 - nTabPos3 - 1);
                        }
                        // Counting from 0: depth is column 1, sound velocity column 3,
                        // temperature column 4 and salinity column 5. Time, pressure and
                        // density are not used.
                        double depth = Convert.ToDouble(sDepth, CultureInfo.InvariantCulture);
                        double sound = Convert.ToDouble(sSound, CultureInfo.InvariantCulture);
                        double salinity = Convert.ToDouble(sSalinity, CultureInfo.InvariantCulture);
                        double temp = Convert.ToDouble(sTemp, CultureInfo.InvariantCulture);
                        // A row is accepted only if its depth exceeds dLastDepth and its sound
                        // velocity lies from 1400 to 1700 inclusive. After each accepted row
                        // dLastDepth becomes that depth plus 0.01, so later rows must be more than
                        // 0.01 deeper; shallower, repeated or out-of-range rows are skipped
                        // without stopping the loop.
                        if ((depth > dLastDepth) && (sound >= 1400.0) && (sound <= 1700.0))
                        {
                            // The first accepted row adds an extra row at depth 0 that uses that
                            // row's sound, temperature and salinity. Example: a first row at depth
                            // 0.5 with sound 1480 gives a 0 row and a 0.5 row, count 2 and
                            // dLastDepth 0.51; a first row at depth 0.005 gives only the 0 row,
                            // because 0.005 is not above 0.01.
                            if (dLastDepth == 0)
                            {
                                sDepth = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", 0.0f);
                                sSound = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)sound);
                                sSalinity = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)salinity);
                                sTemp = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)temp);
                                if (WriteOutput)
                                {
                                    writer.Write(sDepth + "," + sSound + "," + sTemp + "," + sSalinity + ",\r\n");
                                }
                                dLastDepth = 0.01;
                                nPointsCount++;
                            }
                            if (depth > dLastDepth)
                            {
                                sDepth = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)depth);
                                sSound = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)sound);
                                sSalinity = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)salinity);
                                sTemp = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)temp);
                                if (WriteOutput)
                                {
                                    writer.Write(sDepth + "," + sSound + "," + sTemp + "," + sSalinity + ",\r\n");
                                }
                                dLastDepth = depth + 0.01;
                                nPointsCount++;
                            }
                        }
                        str = file.ReadLine();
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    // A parse or read error stops the cast rows here and shows M-3146, but
                    // processing goes on to the extension file with the dLastDepth and count
                    // reached so far.
                    file.Close();
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3146") + ex.Message);
                }
                try
                {
                    // Rows from the file named in txtExtensionFile are appended after the cast and
                    // must be deeper than the last accepted depth plus 0.01. An empty or missing
                    // path makes the constructor throw into the catch, which shows M-3147 and
                    // keeps the cast rows.
                    file = new StreamReader(txtExtensionFile.Text);
                    str = file.ReadLine();
                    while (str != null)
                    {
                        int nPos0 = 0;
                        // Each line is depth, sound velocity, temperature and salinity separated
                        // by commas, with the last field running to the end of the line;
                        // "12.5,1490.2,8.1,35.0" has commas at 4, 11 and 15. A line with fewer
                        // than three commas gives a negative Substring length, which throws and
                        // ends the extension rows.
                        int nPos1 = GetNthIndex(str, ',', 1, 0);
                        int nPos2 = nPos1 + 1;
                        int nPos3 = GetNthIndex(str, ',', 1, nPos2);
                        int nPos4 = nPos3 + 1;
                        int nPos5 = GetNthIndex(str, ',', 1, nPos4);
                        int nPos6 = nPos5 + 1;
                        int nPos7 = str.Length;
                        string sDepth = str.Substring(nPos0, nPos1 - nPos0);
                        string sSound = str.Substring(nPos2, nPos3 - nPos2);
                        string sTemp = str.Substring(nPos4, nPos5 - nPos4);
                        string sSalinity = str.Substring(nPos6, nPos7 - nPos6);
                        double depth = Convert.ToDouble(sDepth, CultureInfo.InvariantCulture);
                        double sound = Convert.ToDouble(sSound, CultureInfo.InvariantCulture);
                        double temp = Convert.ToDouble(sTemp, CultureInfo.InvariantCulture);
                        double salinity = Convert.ToDouble(sSalinity, CultureInfo.InvariantCulture);
                        // No synthetic zero row is added here, even when no cast row was accepted.
                        if ((depth > dLastDepth) && (sound >= 1400.0) && (sound <= 1700.0))
                        {
                            sDepth = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)depth);
                            sSound = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)sound);
                            sTemp = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)temp);
                            sSalinity = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Format("F3", (float)salinity);
                            if (WriteOutput)
                            {
                                writer.Write(sDepth + "," + sSound + "," + sTemp + "," + sSalinity + ",\r\n");
                            }
                            dLastDepth = depth+0.01;
                            nPointsCount++;
                        }
                        str = file.ReadLine();
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    file.Close();
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3147") + ex.Message);
                }
            } 
            return nPointsCount;
        }

        /// <summary>
        /// Fills the five caller-supplied lists in parallel with accepted rows, using the same
        /// header parse, two-line skip, acceptance rule and synthetic zero row as
        /// ProcessRecordsInFileForUDP, then thins them if asked. The lists are appended to and
        /// never cleared; thinning indexes from 0 to nPointsCount - 1, which matches the lists only
        /// when they start empty.
        /// </summary>
        public void LoadDataWithThinning(List<double> DepthList, List<double> SVList, List<double> SalinityList, List<double> DegCList, List<bool> FlagList, string sInputFile, bool DoThinning)
        {
            int nPointsCount = 0;
            string sFilePath = System.IO.Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sInputFile);

            sDateTime = "";
            string str;
            StreamReader file = new StreamReader(sFilePath);
            string DevType = "";
            str = file.ReadLine();
            while (str != "[DATA]" && str != null)
            {
                str = file.ReadLine();
                if (str == null)
                {
                    break;
                }
                if (str.StartsWith("DeviceType"))
                {
                    int nEqPos = str.IndexOf("=");
                    DevType = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("DataStartTime") || str.StartsWith("DateStartTime"))
                {
                    int nEqPos = str.IndexOf("=");
                    sDateTime = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("Latitude"))
                {
                    int nEqPos = str.IndexOf("=");
                    sLat = str.Substring(nEqPos + 1);
                }
                if (str.StartsWith("Longitude"))
                {
                    int nEqPos = str.IndexOf("=");
                    sLon = str.Substring(nEqPos + 1);
                }
            }
            if (str == null) { file.Close(); }
            if (str != null)
            {
                double dLastDepth = 0;
                try
                {
                    str = file.ReadLine();
                    str = file.ReadLine();
                    str = file.ReadLine();
                    while (str != null)
                    {
                        int nTabPos0 = GetNthIndex(str, '\t', 1, 0);
                        int nTabPos1 = GetNthIndex(str, '\t', 1, nTabPos0 + 1);
                        int nTabPos2 = GetNthIndex(str, '\t', 1, nTabPos1 + 1);
                        int nTabPos3 = GetNthIndex(str, '\t', 1, nTabPos2 + 1);
                        int nTabPos4 = GetNthIndex(str, '\t', 1, nTabPos3 + 1);
                        int nTabPos5 = GetNthIndex(str, '\t', 1, nTabPos4 + 1);
                        int nTabPos6 = GetNthIndex(str, '\t', 1, nTabPos5 + 1);
                        string sDepth = str.Substring(nTabPos0 + 1, nTabPos1 - nTabPos0 - 1);
                        string sSalinity = str.Substring(nTabPos4 + 1, nTabPos5 - nTabPos4 - 1);
                        string sSound = "0";
                        string sTemp = "0";
                        if (DevType == "SVP")
                        {
                            sSound = str.Substring(nTabPos2 + 1, nTabPos3 - nTabPos2 - 1);
                            sTemp = str.Substring(nTabPos3 + 1, nTabPos4 - nTabPos3 - 1);
                        }
                        else
                        {
                            sSound = str.Substring(nTabPos2 + 1, nTabPos3 - nTabPos2 - 1);
                            sTemp = str.Substring(nTabPos3 + 1, nTabPos4 - nTabPos3 - 1);
                        }
                        double depth = Convert.ToDouble(sDepth, CultureInfo.InvariantCulture);
                        double sound = Convert.ToDouble(sSound, CultureInfo.InvariantCulture);
                        double salinity = Convert.ToDouble(sSalinity, CultureInfo.InvariantCulture);
                        double temp = Convert.ToDouble(sTemp, CultureInfo.InvariantCulture);
                        if ((depth > dLastDepth) && (sound >= 1400.0) && (sound <= 1700.0))
                        {
                            if (dLastDepth == 0)
                            {
                                 // Each accepted row, the synthetic one included, adds exactly one
                                 // entry to all five lists, so they grow together with
                                 // nPointsCount.
                                 DepthList.Add(0);
                                SVList.Add(sound);
                                SalinityList.Add(salinity);
                                DegCList.Add(temp);
                                FlagList.Add(true);
                                dLastDepth = 0.01;
                                nPointsCount++;
                            }
                            if (depth > dLastDepth)
                            {
                                DepthList.Add(depth);
                                SVList.Add(sound);
                                SalinityList.Add(salinity);
                                DegCList.Add(temp);
                                FlagList.Add(true);
                                dLastDepth = depth + 0.01;
                                nPointsCount++;
                            }
                        }
                        str = file.ReadLine();
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    // An error ends the cast rows and keeps those already added; the extension
                    // file is still read.
                    file.Close();
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3146") + ex.Message);
                }

                try
                {
                    file = new StreamReader(txtExtensionFile.Text);
                    str = file.ReadLine();
                    while (str != null)
                    {
                        int nPos0 = 0;
                        int nPos1 = GetNthIndex(str, ',', 1, 0);
                        int nPos2 = nPos1 + 1;
                        int nPos3 = GetNthIndex(str, ',', 1, nPos2);
                        int nPos4 = nPos3 + 1;
                        int nPos5 = GetNthIndex(str, ',', 1, nPos4);
                        int nPos6 = nPos5 + 1;
                        int nPos7 = str.Length;
                        string sDepth = str.Substring(nPos0, nPos1 - nPos0);
                        string sSound = str.Substring(nPos2, nPos3 - nPos2);
                        string sTemp = str.Substring(nPos4, nPos5 - nPos4);
                        string sSalinity = str.Substring(nPos6, nPos7 - nPos6);
                        double depth = Convert.ToDouble(sDepth, CultureInfo.InvariantCulture);
                        double sound = Convert.ToDouble(sSound, CultureInfo.InvariantCulture);
                        double temp = Convert.ToDouble(sTemp, CultureInfo.InvariantCulture);
                        double salinity = Convert.ToDouble(sSalinity, CultureInfo.InvariantCulture);
                        if ((depth > dLastDepth) && (sound >= 1400.0) && (sound <= 1700.0))
                        {
                            DepthList.Add(depth);
                            SVList.Add(sound);
                            // The third field goes to DegCList and the fourth to SalinityList, as
                            // temperature and salinity do for cast rows.
                            SalinityList.Add(salinity);
                            DegCList.Add(temp);
                            FlagList.Add(true);
                            dLastDepth = depth + 0.01;
                            nPointsCount++;
                        }
                        str = file.ReadLine();
                    }
                    file.Close();
                }
                catch (Exception ex)
                {
                    file.Close();
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3147") + ex.Message);
                }
            }
            if (DoThinning && nPointsCount > 0)
            {
                // All flags are cleared, so only the points douglas_peucker marks are exported.
                for (int i = 0; i < FlagList.Count; i++)
                {
                    FlagList[i] = false;
                }
                // Uses nPointsCount-1 as the end index. The tolerance is parsed with the current
                // culture, unlike the data. A profile with no accepted points is not thinned.
                douglas_peucker(0, nPointsCount - 1, Convert.ToDouble(ThinningTolerance.Text), SVList, DepthList, FlagList);
            }
        }

        /// <summary>
        /// Recursive line simplification of the (depth, sound velocity) profile between two
        /// indices. It marks both ends, measures each point's vertical sound-velocity gap from the
        /// straight line joining the ends, and if the largest gap exceeds tolerance it keeps that
        /// point and repeats on both halves. Accepted depths strictly increase, so the slope's
        /// denominator is positive whenever start_point &lt; end_point.
        /// </summary>
        public void douglas_peucker(int start_point, int end_point, double tolerance, List<double> SVList, List<double> DepthList, List<bool> FlagList)
        {
            FlagList[start_point] = true;
            FlagList[end_point] = true;
            double dSlope = (SVList[end_point] - SVList[start_point]) / (DepthList[end_point] - DepthList[start_point]);
            double dMaxDistance = 0;
            int nMaxIndex = 0;
            // The loop includes end_point, whose gap is zero apart from rounding, so the maximum
            // comes from the interior points.
            for (int i = start_point + 1; i <= end_point; i++)
            {
                double dDistance = Math.Abs(SVList[start_point] + dSlope * (DepthList[i] - DepthList[start_point]) - SVList[i]);
                if (dDistance != double.NaN || dMaxDistance != 0 && !double.IsInfinity(dMaxDistance))
                {
                    if (dDistance > dMaxDistance)
                    {
                        dMaxDistance = dDistance;
                        nMaxIndex = i;
                    }
                }
            }
            // Example: depths 0, 10, 20 with sound 1500, 1510, 1500 give slope 0 and gaps 0, 10,
            // 0; with tolerance 2 index 1 is kept, both sub-ranges have gap 0 and stop, and all
            // three points stay flagged. With tolerance 12 only the two ends are kept.
            if (dMaxDistance <= tolerance)
            {
                return;
            }
            FlagList[nMaxIndex] = true;
            douglas_peucker(start_point, nMaxIndex, tolerance, SVList, DepthList, FlagList);
            douglas_peucker(nMaxIndex, end_point, tolerance, SVList, DepthList, FlagList);
        }

        /// <summary>
        /// Returns the index of the nOccurence-th cSearchChar at or after nStart, or -1 if there
        /// are fewer. Every caller here passes 1, which gives the next occurrence: for "a\tb\tc"
        /// with nStart 2 it returns 3.
        /// </summary>
        private int GetNthIndex(string s, char cSearchChar, int nOccurence, int nStart = 0)
        {
            int nCount = 0;
            for (int i = nStart; i < s.Length; i++)
            {
                if (s[i] == cSearchChar)
                {
                    nCount++;
                    if (nCount == nOccurence)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The chosen folder replaces txtExportFolder only when the dialog returns true; cancelling
        /// leaves the text as it was.
        /// </summary>
        private void btnSelectExportFolder_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new VistaFolderBrowserDialog();
            dlg.SelectedPath = txtExportFolder.Text;
            dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
            if (dlg.ShowDialog(this) == true)
            {
                txtExportFolder.Text = dlg.SelectedPath;
            }
            return;
        }

        private void btnSelectExtensionFolder_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // The dialog opens at the folder and name of the current extension file;
            // txtExtensionFile, which both parsers read, changes only when the dialog returns
            // true.
            dlg.InitialDirectory = Path.GetDirectoryName(txtExtensionFile.Text);
            dlg.FileName = Path.GetFileName(txtExtensionFile.Text);
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                txtExtensionFile.Text = dlg.FileName;
            }

        }


        /// <summary>
        /// Stores the chosen language id on the database object and in the ini file under
        /// "Language", then calls DoLanguageChange and hides the selection panel.
        /// </summary>
        private void InitialLanguageClicked(object sender, SelectionChangedEventArgs e)
        {
            ACountry li = (ACountry)lvCountries.SelectedItem;
            TvpModelMaster.Instance.vpDB.LanguageId = li.Id_cntry;
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("Language", li.Id_cntry.ToString());
            DoLanguageChange();
            LanguageSelection.Visibility = Visibility.Collapsed;
        }

        private void DeleteYesClicked(object sender, RoutedEventArgs e)
        {
            DeleteConfirmation.Visibility = Visibility.Collapsed;
            nDeleteFileIndex = DownloadableFilesList.Count;

            BusyOn(TvpModelMaster.Instance.vpUtility.getMsg("M-3067"));
            // These three lists on scriptHelper are parallel: for each selected file they hold its
            // name, folder and position in DownloadableFilesList, in ascending position order.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteFileNames = new List<string>();
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteFolders = new List<string>();
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteListIndex = new List<int>();
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteCount = 0;
            for (int i = 0; i <= DownloadableFilesList.Count - 1; i++)
            {
                if (DownloadableFilesList[i].selected)
                {
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteFileNames.Add(DownloadableFilesList[i].fileName);
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteFolders.Add(DownloadableFilesList[i].folder);
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteListIndex.Add(i);
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteCount++;
                }
            }
            // When files are selected, FilesToDeleteIndex starts at the last collected entry and
            // the Download script's DeleteAFile procedure starts at step "10"; BusyOff is then
            // left to DoneDeletingAllFiles. With no selection, BusyOff runs at once.
            if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteCount > 0)
            {
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteIndex = TvpModelMaster.Instance.vpScriptEngine.scriptHelper.FilesToDeleteCount - 1;
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "DeleteAFile";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "DeleteAFile";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "DeleteAFile");
            }
            else
            {
                BusyOff();
            }
        }

        public void DoneDeletingAllFiles()
        {
            BusyOff();
        }

        /// <summary>
        /// RemoveAt shifts every later entry down by one, so the positions stored in
        /// FilesToDeleteListIndex stay correct only if entries are removed from the highest
        /// position down.
        /// </summary>
        public void DoneDeletingAFiles(int nIndex)
        {
            DownloadableFilesList.RemoveAt(nIndex);
            UpdateDownloadCounts();
        }

        /// <summary>
        /// Empties the whole list, refreshes the counts and ends the busy display in one step.
        /// </summary>
        public void DoneClearingSDCard()
        {
            DownloadableFilesList.Clear();
            UpdateDownloadCounts();
            BusyOff();
        }

        private void DeleteNoClicked(object sender, RoutedEventArgs e)
        {
            DeleteConfirmation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// For each checked local file, deletes its .vp2 in the data folder and its .bin and .vp2
        /// in the raw folder, each only if present, then removes its database record. Only the base
        /// name of FileName is used, so all three paths share it.
        /// </summary>
        private void DeleteLocalYesClicked(object sender, RoutedEventArgs e)
        {
            DeleteLocalConfirmation.Visibility = Visibility.Collapsed;
            // Both loops enumerate a ToList copy, because the second loop removes items from
            // _LocalFiles while going through it. isChecked is a string and must equal "True"
            // exactly.
            foreach (var ft in _LocalFiles.ToList())
            {
                if (ft.isChecked == "True")
                {
                    string sFileName = System.IO.Path.GetFileNameWithoutExtension(ft.FileName);
                    string sLocalFile = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), sFileName + ".vp2");
                    if (File.Exists(sLocalFile))
                    {
                        TvpModelMaster.Instance.vpUtility.DeleteFile(sLocalFile);
                    }
                    sLocalFile = Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), sFileName + ".bin");
                    if (File.Exists(sLocalFile))
                    {
                        TvpModelMaster.Instance.vpUtility.DeleteFile(sLocalFile);
                    }
                    sLocalFile = Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), sFileName + ".vp2");
                    if (File.Exists(sLocalFile))
                    {
                        TvpModelMaster.Instance.vpUtility.DeleteFile(sLocalFile);
                    }
                    TvpModelMaster.Instance.vpDB.DeleteFileFromName(ft.FileName);
                }
            }
            // Entries leave the list and the map only after the first loop has handled every file
            // and record; CalcSelected runs once after all removals.
            foreach (var ft in _LocalFiles.ToList())
            {
                if (ft.isChecked == "True")
                {
                    _LocalFiles.Remove(ft);
                    MapPinRemove(ft);
                }
            }
            CalcSelected();
        }

        private void DeleteLocalNoClicked(object sender, RoutedEventArgs e)
        {
            DeleteLocalConfirmation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Broadcasts the test text to the winch port, then busy-waits until UDP_Listen_For_Winch
        /// sets WinchResponse to text holding the expected reply or to "TimeOut". This blocks the calling
        /// thread, and bContinue must be cleared by one of those outcomes for the loop to end.
        /// </summary>
        public bool DoUDPCheckWinch()
        {
            bool bReturn = false;
            int nWinchPortNumber = WinchPortNo;
            string sWinchSend = WinchTestOut.Text;
            string sWinchReceived = WinchTestIn.Text;

            // The socket is bound to WinchIp on the same port number that it broadcasts to.
            IPEndPoint ep = new IPEndPoint(WinchIp, nWinchPortNumber);
            IPEndPoint broadcastEp = new System.Net.IPEndPoint(IPAddress.Broadcast, nWinchPortNumber);

            using (var udpClient = new MyUdpClient(ep))
            {
                byte[] sndData = Encoding.ASCII.GetBytes(sWinchSend);
                udpClient.Send(sndData, sndData.Length, broadcastEp);
                udpClient.Close();
            }
            // WinchResponse is cleared before the listener starts, so text left from an earlier
            // check does not end the loop at once. An empty WinchTestIn text makes Contains true
            // on the first pass, so the method returns true without waiting.
            WinchUDPWaitFor = sWinchReceived;
            bReturn = true;
            bContinue = true;
            WinchResponse = "";
            UDPWaitTime = 2000;
            Task.Factory.StartNew(UDP_Listen_For_Winch);
            while (bContinue) 
            {
                // The reply test comes before the timeout test, and bReturn is already true, so
                // the result turns false only when "TimeOut" is seen, after M-3149 is shown.
                if (WinchResponse.Contains(WinchUDPWaitFor))
                {
                    bContinue = false;
                    bReturn = true;
                }
                if (WinchResponse == "TimeOut")
                {
                    bContinue = false;
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3149"));
                    bReturn = false;
                }
            }

            return bReturn;
        }
    }
}
