/*
 * Window code-behind for the winch, external GPS and live map parts of the main window. For the
 * winch joggle, DoUDPJoggleWinch broadcasts a command through SendWinchUDPMsg, starts
 * UDP_Listen_For_Winch on a task and spins until that listener writes the shared WinchResponse
 * field; after a good reply it waits for the instrument's Bluetooth link. For the external GPS, a
 * serial port opened by OpenSerialPort feeds GotGPSData, which buffers text until it ends a line
 * and then passes whole lines to ProcessGPSLine on a new thread. ProcessGPSLine checks each line's
 * checksum, converts the position with ConvertToDouble and ConvertDmToDd, and stores it in fields
 * that UpdateGPSFromExternal_Click later packs into a sentence for the script engine. Map pins are
 * found by a Guid stored on each local file, and two counters, for files with and without a
 * position, feed the pin count label.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using MapControl;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// The tolerance box can only be edited while thinning is on (the toggle unchecked). Both
        /// the toggle and the current tolerance text are saved on each change, as "1" or "0" and as text.
        /// </summary>
        public void ThinningToggleChanged(object sender, RoutedEventArgs e) {
            string ToggleValue = "0";
            ThinningTolerance.IsEnabled = true;
            if (ToggleDataThinning.IsChecked == true) { ToggleValue = "1"; ThinningTolerance.IsEnabled = false; }
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ToggleDataThinning", ToggleValue);
            // The tolerance text is saved on every toggle change, even while its box is disabled,
            // so the last entered value survives a round trip through the ini file.
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DataThinningTolerance", ThinningTolerance.Text);
        }
        public bool GetDataThinning() {
            bool retVal = false;
            // Only an explicit true counts as checked, so both false and null (indeterminate)
            // return true here.
            if (ToggleDataThinning.IsChecked != true) { retVal = true; }
            return retVal;
        }
        /// <summary>
        /// Enables the port box only while the UDP option is selected; the paired handler below
        /// disables it again.
        /// </summary>
        private void KongsbergUDPAvailable(object sender, RoutedEventArgs e) { KongsbergPort.IsEnabled=true; }            
        private void KongsbergUDPUnavailable(object sender, RoutedEventArgs e) { KongsbergPort.IsEnabled = false; }
        /// <summary>
        /// The joggle panels follow the joggle option's current state rather than being enabled
        /// outright, so re-enabling the winch restores them exactly as the user left them.
        /// </summary>
        private void WinchAvailable(object sender, RoutedEventArgs e) {
            WinchIndented.IsEnabled = true;
            if (WinchJoggleOption.IsChecked == true) {
                WinchJoggleOptionsPanel1.IsEnabled = true;
                WinchJoggleOptionsPanel2.IsEnabled = true;
            } else {
                WinchJoggleOptionsPanel1.IsEnabled = false;
                WinchJoggleOptionsPanel2.IsEnabled = false;
            }
        }
        /// <summary>
        /// Turning the winch off disables all three groups regardless of the joggle option.
        /// </summary>
        private void WinchUnavailable(object sender, RoutedEventArgs e) {
            WinchIndented.IsEnabled = false;
            WinchJoggleOptionsPanel1.IsEnabled = false;
            WinchJoggleOptionsPanel2.IsEnabled = false;
        }
        public void SendWinchUDPMsg(byte[] theBytes) {
            // The payload is logged as ASCII before sending, so the log holds the command even
            // when the send fails.
            TvpModelMaster.Instance.vpUtility.LogAMessage(" Sending winch message - " + System.Text.Encoding.ASCII.GetString(theBytes, 0, theBytes.Length));
            // The client is created with the winch address and port as its local end point, while
            // the datagram goes to the broadcast address on that same port.
            IPEndPoint localEndPoint = new IPEndPoint(WinchIp, WinchPortNo);
            IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, WinchPortNo);
            MyUdpClient udpClient = new MyUdpClient(localEndPoint);
            try {
                // Any send failure is shown to the user as message M-3148 followed by the
                // exception text, and the client is closed in every case.
                udpClient.Send(theBytes, theBytes.Length, broadcastEndPoint);
            } catch (Exception ex) { TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3148") + ex.Message); }
            finally { udpClient.Close(); }
        }
        /// <summary>
        /// Lets the joggle option's own Checked and Unchecked events drive the two option panels
        /// directly.
        /// </summary>
        private void WinchJoggleAvailable(object sender, RoutedEventArgs e) {
            WinchJoggleOptionsPanel1.IsEnabled = true;
            WinchJoggleOptionsPanel2.IsEnabled = true;
        }
        private void WinchJoggleUnavailable(object sender, RoutedEventArgs e) {
            WinchJoggleOptionsPanel1.IsEnabled = false;
            WinchJoggleOptionsPanel2.IsEnabled = false;
        }
        /// <summary>
        /// Sends the configured joggle command, then blocks until the listener sets WinchResponse
        /// to text holding the expected reply or to "TimeOut". After a good reply it also waits for
        /// the instrument's Bluetooth link. On failure the instrument is disconnected and its ack retry
        /// count is reset to 0.
        /// </summary>
        public bool DoUDPJoggleWinch() {
            bool bAckGood = false;
            bDoingJoggleWinch = true;
            // The send and reply strings are read from the window held by TvpModelMaster.Instance
            // and copied into this instance's fields before use.
            string wjSend = TvpModelMaster.Instance.mainWindow.WinchJoggleSend;
            string wjReply = TvpModelMaster.Instance.mainWindow.WinchJoggleReply;
            WinchJoggleSend = wjSend;
            WinchJoggleReply = wjReply;
            byte[] cmdToSend = System.Text.Encoding.ASCII.GetBytes(WinchJoggleSend);
            SendWinchUDPMsg(cmdToSend);
            // The wait fields are reset before the listener task starts, because the loop below
            // and the listener both read and write them.
            bContinue = true;
            WinchResponse = "";
            // This 20000 ms becomes the socket receive timeout of each Receive call in
            // UDP_Listen_For_Winch.
            UDPWaitTime = 20000;
            WinchUDPWaitFor = wjReply;
            Task.Factory.StartNew(() => UDP_Listen_For_Winch());
            // A busy loop on the calling thread; it ends only when WinchResponse holds the
            // expected reply text or equals exactly "TimeOut", both of which are set by the
            // listener.
            while (bContinue) {
                if (WinchResponse.Contains(WinchUDPWaitFor)){ bContinue = false; bAckGood = true; }
                if (WinchResponse == "TimeOut") { 
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3149")); 
                    bContinue = false; bAckGood = false; 
                }
            }
            if (bAckGood) {
                // A good UDP reply is not enough on its own: the result becomes whatever
                // WaitBluetoothConnection returns.
                bAckGood = TvpModelMaster.Instance.vpSerial.WaitBluetoothConnection();
                if (!bAckGood) {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3150"));
                    TvpModelMaster.Instance.vpSerial.DoDisconnectInstrument();
                    TvpModelMaster.Instance.vpSerial.AckRetryCount = 0;
                }
            }
            // The flag is cleared before returning on both the success path and the failure path.
            bDoingJoggleWinch = false;
            return bAckGood;

        }
        public string UDP_Listen_For_Winch() {
            // Binds to the winch address and port so replies sent to that port reach this client.
            UdpClient udpClient = new UdpClient(new IPEndPoint(WinchIp, WinchPortNo));
            udpClient.Client.ReceiveTimeout = UDPWaitTime;
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, WinchPortNo);
            bool bStopListening = false;
            string returnData = "";
            try {
                // Each pass of the loop costs at least the 500 ms pause, so this count limits how
                // many passes happen before WinchResponse is set to "TimeOut".
                int iRetryCount = 12;
                while (!bStopListening) // listen until someone contacts
                {
                    try {
                        Byte[] receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);
                        // Datagrams are appended, so a reply split across packets still matches
                        // once all its parts have arrived.
                        returnData += Encoding.ASCII.GetString(receiveBytes);
                        if (returnData.Contains(WinchUDPWaitFor)) { bStopListening = true; }
                    }
                    catch (SocketException) { returnData = "TimeOut"; bStopListening = true; }
                    //give it a moment to see if another packet arrives in case a single packet is split for some reason
                    Task.Delay(500).Wait();
                    iRetryCount = iRetryCount - 1;
                    // After 13 passes WinchResponse is set to "TimeOut", which ends the wait loop
                    // in DoUDPJoggleWinch even while this loop keeps running.
                    if (iRetryCount < 0) { WinchResponse = "TimeOut"; }
                }
            } finally {
                udpClient.Close();
            }
            // Publishing the final text here is what lets DoUDPJoggleWinch see either the expected
            // reply or "TimeOut" and stop waiting.
            WinchResponse = returnData;
            return returnData;
        }
        /// <summary>
        /// Callback for asynchronous receives. It re-arms itself until a datagram holds the
        /// expected reply, then stops the wait loop. Exceptions, including those from a
        /// closed client, are ignored.
        /// </summary>
        public void WinchUDPReceiveCallback(IAsyncResult ar) {
            try {
                // The state object passed to BeginReceive carries both the client and the remote
                // end point needed by EndReceive.
                UdpClient udpClient = ((UDPState)(ar.AsyncState)).client;
                IPEndPoint remoteEndPoint = ((UDPState)(ar.AsyncState)).endPoint;
                Byte[] bResponse = udpClient.EndReceive(ar, ref remoteEndPoint);
                string sResponse = System.Text.Encoding.ASCII.GetString(bResponse);
                // Each datagram is checked on its own, not joined to earlier ones, so a reply
                // split across packets does not match here.
                if (sResponse.Contains(WinchUDPWaitFor)) {
                    //stop listening
                    bContinue = false;
                } else {
                    //loop listening
                    udpClient.BeginReceive(new AsyncCallback(WinchUDPReceiveCallback), ar.AsyncState);
                }
            } catch (Exception) { }
        }
        /// <summary>
        /// Every check runs even after one fails, so several error messages can appear together;
        /// the joggle is attempted only when all of them pass.
        /// </summary>
        private void test(object sender, MouseButtonEventArgs e) {
            bool bAllGood = true;
            int iPortNo;
            // The regex limits the port to digits only, so the range check just has to catch
            // values above 65535. An input too big for int fails TryParse and is refused too.
            if (Regex.IsMatch(WinchPort.Text, "^\\d+$")) {
                iPortNo = 0;
                if (!int.TryParse(WinchPort.Text, out iPortNo) || iPortNo < 0 || iPortNo > 65535) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3010"); bAllGood = false; }
            } else { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3010"); bAllGood = false; }
            // The pause must be digits only; unlike the port, no range check follows.
            if (!Regex.IsMatch(WinchPause.Text, "^\\d+$")) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3011"); bAllGood = false; }
            if (cmbWinchNetworkCard.SelectedIndex == -1) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3137"); bAllGood = false; }
            if (WinchJoggleOption.IsChecked == true) {
                // The two text boxes are required only when the joggle option is checked.
                if (WinchFailCommsMsg.Text.Length == 0) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-99991"); bAllGood = false; }
                if (WinchFailCommsReply.Text.Length == 0) { TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-99992"); bAllGood = false; }
            }
            // The test also requires the serial layer's Bluetooth monitor value to be exactly 1;
            // any other value is written to the debug log as well as reported.
            if (TvpModelMaster.Instance.vpSerial.nBluetoothMonitorsLine != 1) {
                WriteToLog("In Test function  AND  TvpModelMaster.Instance.vpSerial.nBluetoothMonitorsLine != 1");
                TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3138");
                bAllGood = false;
            }
            if (bAllGood) { DoUDPJoggleWinch(); }
        }
        /// <summary>
        /// Sorts the local file list by its Created property; the null check skips this while the
        /// list view field is unset.
        /// </summary>
        private void SortAsc(object sender, RoutedEventArgs e) {
            if (LocalFileListView != null) {
                LocalFileListView.Items.SortDescriptions.Clear();
                LocalFileListView.Items.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
            }
        }
        private void SortDesc(object sender, RoutedEventArgs e) {
            if (LocalFileListView != null) {
                LocalFileListView.Items.SortDescriptions.Clear();
                LocalFileListView.Items.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Descending));
            }
        }
        /// <summary>
        /// Sorts the downloadable list by its fileName property, replacing any earlier sort.
        /// </summary>
        private void DLSortAsc(object sender, RoutedEventArgs e) {
            if (DownloadableFileListView != null) {
                DownloadableFileListView.Items.SortDescriptions.Clear();
                DownloadableFileListView.Items.SortDescriptions.Add(new SortDescription("fileName", ListSortDirection.Ascending));
            }
        }
        private void DLSortDesc(object sender, RoutedEventArgs e) {
            if (DownloadableFileListView != null) {
                DownloadableFileListView.Items.SortDescriptions.Clear();
                DownloadableFileListView.Items.SortDescriptions.Add(new SortDescription("fileName", ListSortDirection.Descending));
            }
        }
        /// <summary>
        /// Opens the hyperlink's target through the shell and marks the event handled so it is not
        /// routed further.
        /// </summary>
        private void HandleEmailLinkClick(object sender, RoutedEventArgs e) {
            Process.Start(new ProcessStartInfo(((System.Windows.Documents.Hyperlink)sender).NavigateUri.ToString()));
            e.Handled = true;
        }
        private void MapZoomIn_OnClicked(object sender, RoutedEventArgs e) {
            // Zoom moves in whole steps within 1 to 19; for example, a click at 19 leaves it at
            // 19.
            if (tileCanvas.Zoom <19) { tileCanvas.Zoom = tileCanvas.Zoom + 1; }

        }
        private void MapZoomOut_OnClicked(object sender, RoutedEventArgs e) {
            if (tileCanvas.Zoom > 1) { tileCanvas.Zoom = tileCanvas.Zoom - 1; }
        }

        private void CopiedToClipboardOKClicked(object sender, RoutedEventArgs e) {
            ClipboardDoneConfirmation.Visibility = Visibility.Hidden;
            // The hide choice is saved only when the box is ticked; unticking it later writes
            // nothing.
            if(CopiedToClipboardDontShow.IsChecked == true) { TvpModelMaster.Instance.vpDB.SaveValueInIniFile("HideCopiedMsgBox", "yes"); }
        }

        /// <summary>
        /// Both test panels are enabled and disabled together.
        /// </summary>
        private void DoingWinchTest(object sender, RoutedEventArgs e) { WinchTestOutPnl.IsEnabled = true; WinchTestInPnl.IsEnabled = true; }
        private void NotDoingWinchTest(object sender, RoutedEventArgs e) { WinchTestOutPnl.IsEnabled = false; WinchTestInPnl.IsEnabled = false; ; }

        private void UpdateGPSFromExternal_Click(object sender, RoutedEventArgs e) {
            // The sentence uses the raw latitude and longitude text kept from the last valid fix,
            // with the current UTC time and date; the format FFF drops trailing zeros, so
            // 12:35:19.500 gives "123519.5".
            string nmeaSentence="$PVRMC,"+DateTime.UtcNow.ToString("HHmmss.FFF")+",A,"+ExternalGpsRawLatValue+","+ExternalGpsRawLatNSValue+","+ExternalGpsRawLonValue+","+ExternalGpsRawLonEWValue+",,,"+DateTime.UtcNow.ToString("ddMMyy")+",,,,*";
            // The checksum is the XOR of every character between '$' and the closing '*'; the loop
            // stops one before the end to leave out the '*'. For example, a body of "AB" gives
            // 0x41 ^ 0x42 = 0x03, which is written as "03".
            int checksum = Convert.ToByte(nmeaSentence[1]);
            for (int i = 2; i < nmeaSentence.Length - 1; i++) { checksum ^= Convert.ToByte(nmeaSentence[i]); }
            nmeaSentence += checksum.ToString("X2");
            string gpsCommand = "#407;" + nmeaSentence;

            // The finished command is stored in a field that GetGPSCommand returns.
            SendGPSCommand = gpsCommand;
            // The script helper's position fields are set before the function is run.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "ProcessIncomingData";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "SendGPSData";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "SendGPSData";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "20";

            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("ProcessIncomingData", "SendGPSData");
        }
        public string GetGPSCommand() { return SendGPSCommand; }
        public void UpdateGPSTimeOnInstrument() {
            // Marshals the label update onto the UI thread so it can be called from any thread;
            // the local time is shown first and UTC in brackets, and any exception is ignored.
            try { Application.Current.Dispatcher.Invoke(() => { EGPSInstUpdated.Content = DateTime.Now.ToString("HH:mm:ss") + "  ( " + DateTime.UtcNow.ToString("HH:mm:ss") + " UTC )"; ; }); } catch { }
        }
        /// <summary>
        /// Touches the label directly, so it must run on the UI thread; unlike the method above, it
        /// shows UTC first and local time in brackets.
        /// </summary>
        public void UpdateGPSTimeLabel() { EGPSInstUpdated.Content = string.Format("{0:HH:mm:ss}", DateTime.UtcNow) + string.Format(" ({0:HH:mm:ss})", DateTime.Now); }
        /// <summary>
        /// Computes the same XOR as the sentence builder, but finds its bounds by searching for '$'
        /// and '*'; when there is no '*', the loop runs zero times.
        /// </summary>
        private string getChecksum(string sentence) {
            int checksum = Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);

            for (int i = sentence.IndexOf('$') + 2; i < sentence.IndexOf('*'); i++) {
                checksum ^= Convert.ToByte(sentence[i]);
            }
            return checksum.ToString("X2");
        }
        public void OpenSerialPort(string DoGPSError = "N") {
            try {
                // Any port already open is closed and replaced with a new SerialPort, so handler
                // subscriptions on the old port are not carried over.
                if (ExternalGPS.IsOpen) ExternalGPS.Close();
                ExternalGPS = new System.IO.Ports.SerialPort();
                ExternalGPS.PortName = ExternalGpsComPort;   //Set your board COM
                ExternalGPS.BaudRate = ExternalGpsBaud;    //Set your board BaudRate
                ExternalGPS.DataReceived += GotGPSData;
                ExternalGPS.Open();
            } catch (Exception ex) {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message); 
                // Only when "Y" is passed does a failure also turn the external GPS off for this
                // session and hide its panel.
                if (DoGPSError=="Y") {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3253"));
                    ExternalGPSInd = "no";
                    ExternalGPSPanel.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Serial data can arrive in arbitrary pieces, so text is buffered and handed on only when
        /// the buffer ends with CR LF and holds more than two characters.
        /// </summary>
        public void GotGPSData(object sender, System.IO.Ports.SerialDataReceivedEventArgs e) {
            string indata;
            indata = ExternalGPS.ReadExisting();
            BufferedData += indata;
            int nBufferedLength = BufferedData.Length;
            if (nBufferedLength > 2 && (BufferedData[nBufferedLength - 2] == '\r') && (BufferedData[nBufferedLength - 1] == '\n')) {
                string sData = BufferedData;
                BufferedData = "";
                // Parsing runs on a new thread so that the serial event handler returns quickly;
                // the buffer is cleared before that thread starts.
                new System.Threading.Thread(() => {
                    ProcessWholeLinesGPSData(sData);
                }).Start();
            }
        }
        public void ProcessWholeLinesGPSData(string sData) {
            // Splitting on CR LF leaves a trailing empty string, which ProcessGPSLine rejects
            // through its length check.
            var lines = sData.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach (string aLine in lines) { ProcessGPSLine(aLine); }
        }
        public void ProcessGPSLine (string theLine) {
            // A line is accepted only if it starts with '$' and has '*' followed by exactly two
            // characters at its end.
            if (theLine.Length>=5 && theLine[0]=='$' && theLine[theLine.Length-3]=='*') {
                int checksum = Convert.ToByte(theLine[1]);
                // XORs the characters from just after '$' up to just before '*' and compares the
                // result, as two uppercase hex digits, with the last two characters, so lowercase
                // hex in the line does not match.
                for (int i = 2; i < theLine.Length-3; i++) { checksum ^= Convert.ToByte(theLine[i]); }
                if (checksum.ToString("X2")== (theLine[theLine.Length - 2].ToString()+ theLine[theLine.Length - 1].ToString()))
                {
                    // Cuts off "*hh" so the last field does not carry the checksum.
                    if (theLine.Length > 3) { theLine = theLine.Remove(theLine.Length - 3); }
                    string[] parts = theLine.Split(new[] { "," }, StringSplitOptions.None);
                    // The chosen sentence definition supplies the sentence name, the valid-status
                    // text and the index of each field: validity, UTC, latitude, N/S, longitude
                    // and E/W.
                    ExternalGpsNmea = GpsNmeaDefinitionsStrings[ExternalGpsChosenNmeaStringIndex, 0];
                    ExternalGpsValidValue = GpsNmeaDefinitionsStrings[ExternalGpsChosenNmeaStringIndex, 1];
                    string ExternalGpsSignalModeValue = GpsNmeaDefinitionsStrings[ExternalGpsChosenNmeaStringIndex, 3];
                    ExternalGpsValidIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 1];
                    ExternalGpsUtcIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 2];
                    ExternalGpsLatIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 3];
                    ExternalGpsNSIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 4];
                    ExternalGpsLonIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 5];
                    ExternalGpsEWIndex = GpsNmeaDefinitionsIndexes[ExternalGpsChosenNmeaStringIndex, 6];
                    // Only the configured sentence type updates the stored values; other sentences
                    // with a correct checksum still reach the label refresh below, which shows the
                    // last stored values.
                    if (parts[0] == ExternalGpsNmea) {
                        string rawUtc = parts[ExternalGpsUtcIndex];
                        EGPSLbl1ContentBad = "N";
                        EGPSLbl1Content = "";
                        // A time field of at least hhmmss, for example "123519.00", becomes
                        // "12:35:19 (UTC)"; a shorter one, as from a receiver without a fix, gives "".
                        string utcText = rawUtc.Length < 6 ? "" : rawUtc.Substring(0, 2) + ":" + rawUtc.Substring(2, 2) + ":" + rawUtc.Substring(4, 2) + " (UTC)";
                        // The status must be found after the first character of the valid-values
                        // string; a match at position 0, no match (-1) or an empty status (IndexOf
                        // returns 0) all count as no fix.
                        if (ExternalGpsValidValue.IndexOf(parts[ExternalGpsValidIndex]) > 0) {
                            Application.Current.Dispatcher.Invoke(() => { UpdateGPSFromExternal.IsEnabled = true; });
                            ExternalGpsRawLatValue= parts[ExternalGpsLatIndex];
                            ExternalGpsRawLatNSValue = parts[ExternalGpsNSIndex];
                            // NMEA gives latitude as ddmm.mmmm; it is parsed with the invariant
                            // culture and then converted to decimal degrees, negated for the
                            // southern hemisphere.
                            double rawLatDm = ConvertToDouble(parts[ExternalGpsLatIndex], CultureInfo.InvariantCulture);
                            double latDegrees = ConvertDmToDd(rawLatDm);
                            if (parts[ExternalGpsNSIndex] == "S") { latDegrees = (latDegrees * -1); }

                            ExternalGpsLatValue = latDegrees.ToString("0.00000");

                            ExternalGpsRawLonValue = parts[ExternalGpsLonIndex];
                            ExternalGpsRawLonEWValue = parts[ExternalGpsEWIndex];
                            double rawLonDm = ConvertToDouble(parts[ExternalGpsLonIndex], CultureInfo.InvariantCulture);
                            double lonDegrees = ConvertDmToDd(rawLonDm);
                            // Longitude is dddmm.mmmm and is negated for west, so 12311.12 W
                            // becomes -123.18533.
                            if (parts[ExternalGpsEWIndex] == "W") { lonDegrees = (lonDegrees * -1); }
                            ExternalGpsLonValue = lonDegrees.ToString("0.00000");

                            ExternalGpsUtcValue = utcText;
                        }
                        else { EGPSLbl1Content = utcText;  }
                    }
                   
                    try {
                        // Invoke blocks this worker thread until the UI thread has applied the
                        // labels; errors inside and outside the call are ignored.
                        Application.Current.Dispatcher.Invoke(() => {
                            try {
                                EGPSLastReceived.Content = ExternalGpsUtcValue;
                                EGPSLastLat.Content = ExternalGpsLatValue;
                                EGPSLastLon.Content = ExternalGpsLonValue;
                                EGPSLbl1.Content = EGPSLbl1Content;
                            }
                            catch { }
                        });

                    } catch { }
                }
            }
        }
        /// <summary>
        /// Splits ddmm.mmmm into degrees and minutes: 4916.45 / 100 = 49.1645, whole degrees 49,
        /// minutes 16.45, and 16.45 / 60 = 0.274167, giving 49.274167.
        /// </summary>
        public double ConvertDmToDd(double RawDM) {
            double degreesAndMinutes = (RawDM / 100);
            double wholeDegrees = Math.Truncate(degreesAndMinutes);
            double minutes = ((degreesAndMinutes - wholeDegrees) * 100);
            double minutesAsDegrees = minutes / 60;
            double returnVal = wholeDegrees + minutesAsDegrees;

            return returnVal;
        }
        /// <summary>
        /// Unparseable, null, NaN or infinite input all yield 0 rather than throwing. A position of
        /// 0 cannot be told apart from a bad value. TryParse uses the given culture, else the
        /// current one: NMEA text always has a "." decimal point.
        /// </summary>
        public static double ConvertToDouble(string Value, IFormatProvider provider = null) {
            if (Value == null) { return 0; }
            double result;
            // TryParse leaves result at 0 when parsing fails; AllowThousands means "1,234.5" reads
            // as 1234.5 under the invariant culture.
            double.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, provider, out result);
            if (double.IsNaN(result) || double.IsInfinity(result)) { return 0; }
            return result;
        }
        public void CheckInstrumentAndExternalGPS() {
            //only needed when ExternalGpsInd is Yes but do the error message
            if (TvpModelMaster.Instance.vpScriptEngine.instrumentFamilyId != "") { // instrument installed
                if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.InstrumentAllowsExternalGPS) { //Instrument allows external GPS
                    SetGPSPanelVisible(GPSInstOK);
                } else { //Instrument doesnt allow external GPS
                    SetGPSPanelVisible(GPSInstNo);
                }
            } else { //No instrument installed
                SetGPSPanelVisible(GPSInstNone); 
            }  
        }
        /// <summary>
        /// Hides all three panels, then shows the one passed in; any other panel passed leaves all
        /// three hidden. It runs through Dispatcher.Invoke, so it can be called from any thread.
        /// </summary>
        public void SetGPSPanelVisible(StackPanel theVisibleOne) { 
            Application.Current.Dispatcher.Invoke(() => {
            GPSInstOK.Visibility=Visibility.Hidden;
            GPSInstNo.Visibility = Visibility.Hidden;
            GPSInstNone.Visibility = Visibility.Hidden;
                if(theVisibleOne==GPSInstOK) { GPSInstOK.Visibility = Visibility.Visible; }
                if (theVisibleOne == GPSInstNo) { GPSInstNo.Visibility = Visibility.Visible; }
                if (theVisibleOne == GPSInstNone) { GPSInstNone.Visibility = Visibility.Visible; }
            }); 
        }
        public void UrgentFirmwareNoticeUpdate() {
            // Clearing first keeps repeated calls from stacking copies of the message and link.
            UrgentFirmwareTextBlock.Inlines.Clear();
            UrgentFirmwareTextBlock.Inlines.Add(TvpModelMaster.Instance.vpUtility.getMsg("M-3247") + "\n");
            Hyperlink url = new Hyperlink { NavigateUri = new Uri("https://docs.example/static_content/SWiFT_Logger_Firmware_Bootloader_Procedure.pdf") };
            url.Inlines.Add("https://docs.example/static_content/SWiFT_Logger_Firmware_Bootloader_Procedure.pdf");
            // Clicking the link starts its target through the shell.
            url.RequestNavigate += (sender, e) => { Process.Start(e.Uri.ToString()); };
            UrgentFirmwareTextBlock.Inlines.Add(url);
            UrgentFirmwareNotice.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Moves the same message and link into the second notice and hides the first, so only one
        /// notice is visible at a time.
        /// </summary>
        private void UFWOKClicked(object sender, RoutedEventArgs e) {
            UrgentFirmwareTextBlock2.Inlines.Clear();
            UrgentFirmwareTextBlock2.Inlines.Add(TvpModelMaster.Instance.vpUtility.getMsg("M-3247") + "\n");
            Hyperlink url = new Hyperlink { NavigateUri = new Uri("https://docs.example/static_content/SWiFT_Logger_Firmware_Bootloader_Procedure.pdf") };
            url.Inlines.Add("https://docs.example/static_content/SWiFT_Logger_Firmware_Bootloader_Procedure.pdf");
            url.RequestNavigate += (sender2, e2) => { Process.Start(e2.Uri.ToString()); };
            UrgentFirmwareTextBlock2.Inlines.Add(url);
            UrgentFirmwareNotice2.Visibility = Visibility.Visible;
            UrgentFirmwareNotice.Visibility = Visibility.Hidden;
        }
        public void HideFirmwareAlert() { UrgentFirmwareNotice2.Visibility = Visibility.Hidden; }
        public void ExternalGPSVisible(string theSetting) { 
            // Any value other than "Y" hides the panel.
            if (theSetting == "Y") { ExternalGPSPanel.Visibility = Visibility.Visible; } else { ExternalGPSPanel.Visibility = Visibility.Hidden; }
        }
        /// <summary>
        /// Returns "OK" when the two ports differ, else "Error"; a blank argument is filled from
        /// the ini file only when the GPS is turned on or a last instrument is recorded. For
        /// example, if both are blank and neither condition holds, "" equals "" and the result is
        /// "Error".
        /// </summary>
        public string checkGPSAndInstrumentOnDifferentComPorts(string gpsComPort, string instrumentComPort) {
            string retval = "Error";
            string gpsTurnedOn = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExternalGPSInd");
            if (gpsComPort=="" && gpsTurnedOn=="yes") { gpsComPort = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSComPort"); }
            if (instrumentComPort == "" && TvpModelMaster.Instance.vpSerial.ConLastInstrument != "" ) { instrumentComPort = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("LastComPort"); }
            if (gpsComPort!= instrumentComPort) { retval = "OK"; }
            return retval;
        }
        public void WriteToLog(string sMsg) {
            string sPath = AppDomain.CurrentDomain.BaseDirectory;
            string debugFilePath = System.IO.Path.Combine(sPath, "Ocean_debug.txt");
            // The header is written only when the file is first created; every call then appends
            // one line stamped with the local time.
            if (!File.Exists(debugFilePath)) {
                using (StreamWriter sw = File.CreateText(debugFilePath)) {
                    sw.WriteLine("Ocean Log File For Debugging");
                    sw.WriteLine("============================");
                    sw.WriteLine("");
                }
            }
            using (StreamWriter sw = File.AppendText(debugFilePath)) {
                sw.WriteLine(DateTime.Now.ToString() + " " + sMsg);
            }
        }
        /// <summary>
        /// When the zoom animation ends, the overlay is collapsed and its image released.
        /// </summary>
        private void OnZoomStoryboardCompleted(object sender, EventArgs e) {
            zoomGrid.Visibility = Visibility.Collapsed;                       
            zoomImage.Source = null;                         
        }
        private void OnHyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e) {
            Process.Start(e.Uri.AbsoluteUri);
        }
        private void OnDownloadCountChanged(object sender, EventArgs e) {
            // Tile events can fire on other threads, so the handler re-posts itself to the UI
            // thread and returns.
            if (Dispatcher.Thread != Thread.CurrentThread) {
                Dispatcher.BeginInvoke(new Action(() => OnDownloadCountChanged(sender, e)));
                return;
            }

            // A count of 0 ends the batch: both indicators are hidden and the peak is reset to -1
            // so that the next batch starts fresh.
            if (TileGenerator.DownloadCount == 0) {
                label.Visibility = Visibility.Collapsed;
                progress.Visibility = Visibility.Collapsed;
                _maxDownload = -1;
                return;
            }

            errorBar.Visibility = Visibility.Hidden;
            // _maxDownload tracks the highest count seen in the current batch, so progress shows
            // the share done: with a peak of 8 and 2 left, the bar reads 100 - 25 = 75.
            if (_maxDownload < TileGenerator.DownloadCount) {
                _maxDownload = TileGenerator.DownloadCount;
            }

            progress.Value = 100 - ((TileGenerator.DownloadCount * 100.0) / _maxDownload);
            progress.Visibility = Visibility.Visible;
            // The plural suffix is the character 's', or a space for exactly one item.
            label.Text = string.Format(CultureInfo.CurrentUICulture, "Downloading {0} item{1}", TileGenerator.DownloadCount, TileGenerator.DownloadCount != 1 ? 's' : ' ');
            label.Visibility = Visibility.Visible;
        }
        private void OnDownloadError(object sender, EventArgs e) {
            if (Dispatcher.Thread != Thread.CurrentThread) {
                Dispatcher.BeginInvoke(new Action(() => OnDownloadError(sender, e)));
                return;
            }

            // The error text stays visible until the next download count change hides it.
            errorBar.Text = "Unable to contact the server to download map data.";
            errorBar.Visibility = Visibility.Visible;
        }

        //LIVE MAP

        public void MapPinAdd(TvpLocalFile theFileDetails) {
            // A latitude of "999" marks a file with no position: it gets no pin, but it is still
            // counted in the no-pin counter.
            if(theFileDetails.Latitude!="999") {
                Guid pinGuid= Guid.NewGuid();
                MapPointItem mapPoint = new MapPointItem();
                // Pin colour reflects the file's checked state, green for checked and red
                // otherwise, the same colours MapPinSelectedChange uses.
                if (theFileDetails.isChecked=="True") { mapPoint.ColourBrush = Brushes.Green; } else { mapPoint.ColourBrush = Brushes.Red; }
                // No provider is passed, so these values are parsed with the current culture.
                mapPoint.Latitude = ConvertToDouble(theFileDetails.Latitude);
                mapPoint.Longitude = ConvertToDouble(theFileDetails.Longitude);
                mapPoint.Id= pinGuid;
                Controls.MapPoint pin = new Controls.MapPoint(mapPoint);
                tileCanvas.Children.Add(pin);
                // The pin's Guid is stored on the file so that MapPinRemove and toggleFileSelected
                // can find the matching pin or file later.
                theFileDetails.PinGuid = pinGuid;
            }
            UpdatePinCount(theFileDetails.Latitude, theFileDetails.Longitude,1);
        }
        public void MapPinRemove(TvpLocalFile theFileDetails) {
            Controls.MapPoint pinToRemove = null;
            // The whole canvas is scanned; if several pins share the Guid, the last one found is
            // removed.
            foreach (object element in tileCanvas.Children) {
                    Controls.MapPoint pin = element as Controls.MapPoint;
                if (pin != null && pin.Id == theFileDetails.PinGuid) { pinToRemove = pin; }
            }
            // The count is decremented when a pin was found and removed, or for a file that has no
            // position and so never had a pin.
            if (pinToRemove != null) { 
                tileCanvas.Children.Remove(pinToRemove);
                UpdatePinCount(theFileDetails.Latitude, theFileDetails.Longitude, -1);
            }
            else if (theFileDetails.Latitude == "999") { UpdatePinCount(theFileDetails.Latitude, theFileDetails.Longitude, -1); }
        }
        /// <summary>
        /// Sends the change to the no-pin counter for "999" latitudes and to the showing counter
        /// otherwise, then rebuilds the label.
        /// </summary>
        public void UpdatePinCount(string Lat, string Lon, int PinCountChange ) { 
            if(Lat=="999") { MapPinCountNoPin+= PinCountChange; } else { MapPinCountShowing+= PinCountChange; }
            DoMapPinCountLabel();
        }
        /// <summary>
        /// With 3 pins showing and 2 without a position, the label reads "3 &lt;M-3273&gt;
        /// (&lt;M-3274&gt; 2 &lt;M-3275&gt;)"; the M-3274 part is left out when no pins are
        /// showing.
        /// </summary>
        public void DoMapPinCountLabel() {
            MapPinCount.Text = MapPinCountShowing.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-3273");
            if (MapPinCountNoPin != 0) { MapPinCount.Text = MapPinCount.Text + " ("; 
                if(MapPinCountShowing!=0) { MapPinCount.Text = MapPinCount.Text +  TvpModelMaster.Instance.vpUtility.getMsg("M-3274") + " "; }
                MapPinCount.Text = MapPinCount.Text + MapPinCountNoPin.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-3275") + ")";
            }
        }
        public void MapPinSelectedChange(Guid PinGuid, bool Selected) {
            // An empty Guid is ignored, so no pin is recoloured for it.
            if (PinGuid != Guid.Empty) { 
                foreach (object element in tileCanvas.Children) {
                    Controls.MapPoint pin = element as Controls.MapPoint;
                    if (pin != null && pin.Id == PinGuid) {
                        if (Selected) { pin.DoPinColour(pin, Brushes.Green); }
                        else { pin.DoPinColour(pin, Brushes.Red); }
                    }
                }
            }
        }
        /// <summary>
        /// Carries a click on a pin back to the list: every file with the matching Guid has its
        /// selection set to match.
        /// </summary>
        public void toggleFileSelected(Guid theItemGuid, bool IsSelected) {
            foreach (TvpLocalFile item in _LocalFiles) {
                if(item.PinGuid== theItemGuid) {
                    if (IsSelected) {item.SetSelectedFromPin(true); 
                    } else { item.SetSelectedFromPin(false); }
                }
            }
        }
        private void CMOKClicked(object sender, RoutedEventArgs e) {
            // Saves the acknowledgement to the ini file before hiding the startup message.
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CustomerMsgDisplay", "Yes");
            StartupCustomerMessage.Visibility = Visibility.Hidden;
        }
    }
}
