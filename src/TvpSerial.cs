/*
 * Runs one serial connection to an instrument: a dialog collects port settings, the port is
 * opened, and incoming bytes are passed to the UI thread for ReceivedSomeData. ConnectWithDialog
 * fills the Connect form from the ini file and from the remembered _ConLast values, applies the
 * chosen settings, sets the script engine's family prefix, opens the port and runs the Settings
 * PostConnection Lua function. Outgoing data goes through SendSomeData or SendByteArray, paced by
 * CharDelay, and both open the port first if it is closed. DoDisconnectInstrument resets the UI
 * and clears the remembered settings. The Bluetooth helpers read the DSR line and query WMI and
 * the FTDI driver to classify the adapter behind a port.
 */
using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace zenvaRex
{
    /// <summary>
    /// ReceivedSomeData, _BytesLeftAfterAck and LastInstrumentPath are used here but come from the
    /// base class.
    /// </summary>
    public class TvpSerial : vpCommsDataHelper
    {
        /// <summary>
        /// Running count of bytes read since construction, or since the last "#402" message longer
        /// than 10 characters was sent. It is incremented on the serial event thread.
        /// </summary>
        public int nBytesReceived = 0;

        /// <summary>
        /// While true, received data is dropped instead of being passed to the UI.
        /// </summary>
        public bool bFormClosing = false;

        /// <summary>
        /// One port object is reused across connections. Its settings are rewritten each time the
        /// dialog is confirmed, and its event handlers are attached once in the constructor.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Send pacing in milliseconds. 99999 writes the whole message at once, 0 writes one
        /// character per call with no pause, and any other value sleeps that long after every
        /// character.
        /// </summary>
        public int CharDelay;
        public int storedCharDelay;


        /// <summary>
        /// Empty until a connection through the dialog opens successfully, and empty again after
        /// DoDisconnectInstrument.
        /// </summary>
        public string ConLastInstrument { get { return _ConLastInst; } }

        //Used for saved last connections to the serial port
        private string _ConLastInst = ""; //Text string
        private string _ConLastCom = ""; //Text string
        private string _ConLastBaud = ""; //Text string
        private string _ConLastData = ""; //Text string
        private string _ConLastParity = ""; //Text string
        private string _ConLastStop = ""; //Text string
        private string _ConLastFlow = ""; //Text string
        private string _ConLastChar = ""; //Text string

        /// <summary>
        /// Read from the ini file each time the dialog opens and used to preselect the instrument
        /// and port lists.
        /// </summary>
        private string sIniInst = "";
        private string sIniComPort = "";

        // Result of DoesBTDongleDetectSignalDropped for the connected port
        public int nBluetoothMonitorsLine = -1;

        /// <summary>
        /// ReadBufferSize is set here while the port is still closed, because SerialPort does not
        /// allow changing it while the port is open.
        /// </summary>
        public TvpSerial()
        {
            _serialPort = new SerialPort();
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(Recieve);
            _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(Error);
            _serialPort.ReadBufferSize = 8192;
        }

        private void Error(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// SerialPort raises this on a background thread, not the UI thread. It reads exactly the
        /// bytes reported as available at that moment; bytes that arrive later raise another event.
        /// Example: with 12 bytes waiting, a 12-byte array is read, 12 is added to nBytesReceived
        /// and the array is passed on.
        /// </summary>
        private void Recieve(object sender, SerialDataReceivedEventArgs e)
        {

            byte[] bytes = new byte[_serialPort.BytesToRead];
            int numBytes = _serialPort.Read(bytes, 0, bytes.Length);
            nBytesReceived += numBytes;
            DoGotSomething(bytes);
        }

        /// <summary>
        /// Opens the port on demand. If opening fails, the error is shown and the message is not
        /// sent.
        /// </summary>
        public override void SendSomeData(string sSendMsg)
        {
            // Check if the 402 message has just been sent, reset the number of bytes to 0
            if (sSendMsg.Length > 10)
            {
                // The length check comes first so Substring cannot throw on short messages. A
                // "#402" message of 10 characters or fewer does not reset the count.
                if (sSendMsg.Substring(0, 4) == "#402")
                {
                    nBytesReceived = 0;
                }
            }


            bool bok = true;
            try
            {
                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open();
                }
            }
            catch (Exception ex)
            {
                bok = false;
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(ex.Message);
            }


            if (bok)
            {
                // Example: CharDelay 20 with a 5-character message gives five single-character
                // writes with a 20 ms sleep after each, about 100 ms in total.
                // SerialPort.Write(string) encodes the text with the port's Encoding.
                if (CharDelay == 99999)
                {
                    _serialPort.Write(sSendMsg);
                }
                else if (CharDelay == 0)
                {
                    foreach (char cc in sSendMsg)
                    {
                        _serialPort.Write(cc.ToString());
                    }
                }
                else
                {
                    foreach (char cc in sSendMsg)
                    {
                        _serialPort.Write(cc.ToString());
                        System.Threading.Thread.Sleep(CharDelay);
                    }
                }
            }
        }

        /// <summary>
        /// Same pacing rules as SendSomeData, but the bytes are written raw with no text encoding.
        /// Here a failure to open the port is not caught and reaches the caller.
        /// </summary>
        public override void SendByteArray(byte[] aSendMsg)
        {

            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
            }

            if (CharDelay == 99999)
            {
                _serialPort.Write(aSendMsg, 0, aSendMsg.Length);
            }
            else if (CharDelay == 0)
            {
                for (int i = 0; i < aSendMsg.Length; i++)
                {
                    _serialPort.Write(aSendMsg, i, 1);
                }
            }
            else
            {
                for (int i = 0; i < aSendMsg.Length; i++)
                {
                    _serialPort.Write(aSendMsg, i, 1);
                    System.Threading.Thread.Sleep(CharDelay);
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the serial event thread waits until
        /// ReceivedSomeData finishes on the UI thread. The empty catch discards any exception
        /// thrown there.
        /// </summary>
        public void DoGotSomething(byte[] bytes)
        {
            if (!bFormClosing)
            {
                // this most noteably happens with buetooth tool because
                // when we close the instrument port, it can then hold on to data
                // that it receives and then process it when reopened.
                // Therefore, we never process the data when form is closing
                try{
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ReceivedSomeData(bytes);
                    });
                }
                catch{}
            } //if (!bFormClosing)
        } // DoGotSomething

        /// <summary>
        /// Modal connection flow. Everything after ShowDialog runs only when the dialog returns
        /// true, and the button that closed it decides between disconnecting and connecting.
        /// </summary>
        internal void ConnectWithDialog()
        {
            Connect theConnectForm = new Connect();
            sIniInst = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("LastInstrument");
            sIniComPort = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("LastComPort");

            // Every label and choice text comes from a message key, so the form follows the
            // current language.
            theConnectForm.UpdcntInstrumentLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3040"));
			theConnectForm.UpdcntComPortLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3041"));
			theConnectForm.UpdcntBaudLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3042"));
			theConnectForm.UpdcntDataBitLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3043"));
			theConnectForm.UpdcntParityLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3044"));
			theConnectForm.UpdcntStopBitsLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3045"));
			theConnectForm.UpdcntFlowControlLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3046"));
			theConnectForm.UpdcntCharDelayLbl(TvpModelMaster.Instance.vpUtility.getMsg("M-3047"));
			theConnectForm.UpdcntCBNone(TvpModelMaster.Instance.vpUtility.getMsg("M-3048"));
			theConnectForm.UpdcntCBOdd(TvpModelMaster.Instance.vpUtility.getMsg("M-3049"));
			theConnectForm.UpdcntCBEven(TvpModelMaster.Instance.vpUtility.getMsg("M-3050"));
			theConnectForm.UpdcntCB2None(TvpModelMaster.Instance.vpUtility.getMsg("M-3051"));
			theConnectForm.UpdcntCB2XonXoff(TvpModelMaster.Instance.vpUtility.getMsg("M-3052"));
			theConnectForm.UpdcntCB2RTS(TvpModelMaster.Instance.vpUtility.getMsg("M-3053"));
			theConnectForm.UpdcntCB2RTSXOXO(TvpModelMaster.Instance.vpUtility.getMsg("M-3054"));
			theConnectForm.UpdbtnConnectOK(TvpModelMaster.Instance.vpUtility.getMsg("M-3055"));
			theConnectForm.UpdbtnConnectCancel(TvpModelMaster.Instance.vpUtility.getMsg("M-3056"));
			theConnectForm.UpdbtnNoInstrument(TvpModelMaster.Instance.vpUtility.getMsg("M-3057"));

            // Get the available com ports and add them to the ComboBox
            theConnectForm.ConnectComPort.Items.Clear();
            int comIndex = 0;
            // Example: ports COM1 and COM3 with COM3 saved in the ini file give comIndex 1. With
            // no match, index 0 stays selected.
            foreach (string s in SerialPort.GetPortNames())
            {
                theConnectForm.ConnectComPort.Items.Add(s);
                if (s == sIniComPort)
                {
                    comIndex = theConnectForm.ConnectComPort.Items.Count - 1;
                }

            }

            //Get the instruments from the Database
            List<dbR_instrument_lu_family> DBInstruments = TvpModelMaster.Instance.vpDB.GetAllInstrumentsFromDB();
            theConnectForm.ConnectInstrument.Items.Clear();
            int iniIndex = 0; //assume first instrument of the list
            // Matching uses the Description text. If several entries share the saved description,
            // the last one wins.
            foreach (dbR_instrument_lu_family dbInst in DBInstruments)
            {
                theConnectForm.ConnectInstrument.Items.Add(dbInst.Description);
                if (dbInst.Description == sIniInst)
                {
                    iniIndex = theConnectForm.ConnectInstrument.Items.Count - 1;
                }
            }

            //Keep these instruments in memory for when the user connects
            theConnectForm.TheInstruments = DBInstruments;

            // These restore the choices of the last successful connection and are empty strings
            // before one exists. The SelectedIndex assignments below come after them.
            theConnectForm.ConnectInstrument.Text = _ConLastInst;
            theConnectForm.ConnectBaud.Text = _ConLastBaud;
            theConnectForm.ConnectData.Text = _ConLastData;

            theConnectForm.ConnectParity.Text = _ConLastParity;

            theConnectForm.ConnectStop.Text = _ConLastStop;
            theConnectForm.ConnectFlow.Text = _ConLastFlow;
            theConnectForm.ConnectChar.Text = _ConLastChar;
            theConnectForm.ConnectAckLeft = _BytesLeftAfterAck;

            theConnectForm.ConnectComPort.SelectedIndex = comIndex;
            theConnectForm.ConnectInstrument.SelectedIndex = iniIndex;

            if (theConnectForm.ShowDialog() == true)
            {
                TvpModelMaster.Instance.mainWindow.HideFirmwareAlert();

                //Need to clear this on the connect form
                //so that it will be reloaded in main window
                //otherwise the instruments overview shows the last
                LastInstrumentPath = "";

                // The two button checks are independent; any other button value leads to no
                // action.
                if (theConnectForm.theButtonThatWasClicked == "btnNoInstrument")
                {
                    DoDisconnectInstrument();
                    TvpModelMaster.Instance.mainWindow.CheckInstrumentAndExternalGPS();
                }

                if (theConnectForm.theButtonThatWasClicked == "btnConnectOK")
                {
                    // SerialPort does not allow changing PortName while the port is open, so the
                    // port is closed first.
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }

                    _BytesLeftAfterAck = theConnectForm.ConnectAckLeft;

                    _serialPort.PortName = theConnectForm.ConnectComPort.SelectedItem.ToString();
                    TvpModelMaster.Instance.mainWindow.WriteToLog("About to invoke DoesBTDongleDetectSignalDropped(sPort)");
                    TvpModelMaster.Instance.mainWindow.WriteToLog(" - sPort = " + theConnectForm.ConnectComPort.SelectedItem.ToString());
                    // Checked before the port opens. The stored result is -1, 0 or 1.
                    nBluetoothMonitorsLine = DoesBTDongleDetectSignalDropped(theConnectForm.ConnectComPort.SelectedItem.ToString());
                    TvpModelMaster.Instance.mainWindow.WriteToLog("DoesBTDongleDetectSignalDropped(sPort) returned " + nBluetoothMonitorsLine.ToString());


                    // Throws if no item is selected or its content is not an integer, and nothing
                    // in this method catches that.
                    int nBaud = int.Parse(((ComboBoxItem)theConnectForm.ConnectBaud.SelectedItem).Content.ToString());
                    _serialPort.BaudRate = nBaud;

                    int nDataBits = int.Parse(((ComboBoxItem)theConnectForm.ConnectData.SelectedItem).Content.ToString());
                    _serialPort.DataBits = nDataBits;

                    string sParity = ((ComboBoxItem)theConnectForm.ConnectParity.SelectedItem).Content.ToString();
                    // The shown text is localized, so it is mapped back to its English key before
                    // the switch. Unknown text falls back to no parity.
                    sParity = TvpModelMaster.Instance.vpDB.GetEnglishMsgFromLanguage(sParity);
                    switch(sParity)
                    {
                        case "None":
                            _serialPort.Parity = System.IO.Ports.Parity.None;
                            break;
                        case "Odd":
                            _serialPort.Parity = System.IO.Ports.Parity.Odd;
                            break;
                        case "Even":
                            _serialPort.Parity = System.IO.Ports.Parity.Even;
                            break;
                        default:
                            _serialPort.Parity = System.IO.Ports.Parity.None;
                            break;
                    }


					string sStop = ((ComboBoxItem)theConnectForm.ConnectStop.SelectedItem).Content.ToString();
                    switch (sStop)
                    {
                        case "0":
                            // The framework's SerialPort rejects StopBits.None with an exception,
                            // so "0" and unmatched values take one stop bit.
                            _serialPort.StopBits = System.IO.Ports.StopBits.One;
                            break;
                        case "1":
                            _serialPort.StopBits = System.IO.Ports.StopBits.One;
                            break;
                        case "1.5":
                            _serialPort.StopBits = System.IO.Ports.StopBits.OnePointFive;
                            break;
                        case "2":
                            _serialPort.StopBits = System.IO.Ports.StopBits.Two;
                            break;
                        default:
                            _serialPort.StopBits = System.IO.Ports.StopBits.One;
                            break;
                    }

					string sFlow = ((ComboBoxItem)theConnectForm.ConnectFlow.SelectedItem).Content.ToString();
                    // Translated the same way as parity. Unmatched values give no handshake.
                    sFlow = TvpModelMaster.Instance.vpDB.GetEnglishMsgFromLanguage(sFlow);
                    switch (sFlow)
                    {
                        case "None":
                            _serialPort.Handshake = System.IO.Ports.Handshake.None;
                            break;
                        case "XonXoff":
                            _serialPort.Handshake = System.IO.Ports.Handshake.XOnXOff;
                            break;
                        case "RequestToSend":
                            _serialPort.Handshake = System.IO.Ports.Handshake.RequestToSend;
                            break;
                        case "RequestToSendXOnXOff":
                            _serialPort.Handshake = System.IO.Ports.Handshake.RequestToSendXOnXOff;
                            break;
                        default:
                            _serialPort.Handshake = System.IO.Ports.Handshake.None;
                            break;
                    }

                    // Accepts any integer text, including 99999 for whole-message writes.
                    // Non-numeric text throws here.
                    CharDelay = int.Parse(theConnectForm.ConnectChar.Text);
                    storedCharDelay = CharDelay;

                    _BytesLeftAfterAck = theConnectForm.ConnectAckLeft;

                    // From here on the script engine adds this family ID to script names, so the
                    // PostConnection call below resolves to that family's Settings script.
                    TvpModelMaster.Instance.vpScriptEngine.instrumentFamilyId = theConnectForm.LastFamilyID;

                    TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();
                    TopPanelMsg tmsg = new TopPanelMsg();
                    tmsg.IsHeading = true;
                    tmsg.ItemString = theConnectForm.ConnectInstrument.Text;
                    TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(tmsg);

                    TopPanelMsg tmsg2 = new TopPanelMsg();
                    tmsg2.IsHeading = false;
                    tmsg2.ItemString = TvpModelMaster.Instance.vpUtility.getMsg("M-3019");
                    TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(tmsg2);
                    // Clearing ItemsSource before assigning the same collection again makes the
                    // list view rebuild its items.
                    TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
                    TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;

                    bool bok = true;
                    try
                    {
                        _serialPort.Open();
                    }
                    catch (Exception ex)
                    {
                        bok = false;
                        // On failure the panel already shows the new instrument heading, while the
                        // remembered settings and ini values stay as they were.
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3068") + "\n" + ex.Message + "\n" + ex.InnerException);
                    }
                    if (bok)
                    {
                        // Waits 200 ms after a successful open before the download page is shown
                        // and the script runs.
                        System.Threading.Thread.Sleep(200);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TvpModelMaster.Instance.mainWindow.DoDownloadFilterPage();
                            // The helper fields are set before the call so the script can read
                            // them through the ScriptSystem global.
                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Settings";
                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "PostConnection";
                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "PostConnection";
                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "20";
                            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Settings", "PostConnection");

                            TvpModelMaster.Instance.mainWindow.DoButtons("InstConnected");
                        });


                        // These values are remembered only after a successful open, so the next
                        // dialog starts from settings that opened the port.
                        _ConLastInst = theConnectForm.ConnectInstrument.Text;
                        _ConLastCom = theConnectForm.ConnectComPort.Text;
                        _ConLastBaud = theConnectForm.ConnectBaud.Text;
                        _ConLastData = theConnectForm.ConnectData.Text;
                        _ConLastParity = theConnectForm.ConnectParity.Text;
                        _ConLastStop = theConnectForm.ConnectStop.Text;
                        _ConLastFlow = theConnectForm.ConnectFlow.Text;
                        _ConLastChar = theConnectForm.ConnectChar.Text;

                        TvpModelMaster.Instance.vpDB.SaveValueInIniFile("LastInstrument", theConnectForm.ConnectInstrument.Text);
                        TvpModelMaster.Instance.vpDB.SaveValueInIniFile("LastComPort", theConnectForm.ConnectComPort.Text);
                    }

                }
            }
        }

        /// <summary>
        /// Closing is skipped when the port is not open. All UI and state resets run through the
        /// dispatcher.
        /// </summary>
        public void DoDisconnectInstrument()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();
                TvpModelMaster.Instance.mainWindow.HideSleepButton();

                TopPanelMsg tmsg = new TopPanelMsg();
                tmsg.IsHeading = true;
                tmsg.ItemString = TvpModelMaster.Instance.vpUtility.getMsg("M-1");
                TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(tmsg);
                TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = null;
                TvpModelMaster.Instance.mainWindow.TopPanelListView.ItemsSource = TvpModelMaster.Instance.mainWindow.topPanelMsgs;

                _ConLastInst = "";
                _ConLastCom = "";
                _ConLastBaud = "";
                _ConLastData = "";
                _ConLastParity = "";
                _ConLastStop = "";
                _ConLastFlow = "";
                _ConLastChar = "";

                TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument = null;
                // Clearing the prefix makes later script calls use names without a family ID.
                TvpModelMaster.Instance.vpScriptEngine.instrumentFamilyId = "";
                TvpModelMaster.Instance.mainWindow.InstImage.Visibility = System.Windows.Visibility.Hidden;
                TvpModelMaster.Instance.mainWindow.DoButtons("InstDisconnected");
                TvpModelMaster.Instance.mainWindow.DoListButtonClicked();
                TvpModelMaster.Instance.mainWindow.HideFirmwareAlert();
            });
        }

        /// <summary>
        /// Close errors are ignored. The Open after the 500 ms pause is not guarded, so its
        /// exceptions reach the caller.
        /// </summary>
        public void ResetSerialPort()
        {
            try
            {
                _serialPort.Close();
            }catch(Exception e)
            {

            }

            System.Threading.Thread.Sleep(500);
            _serialPort.Open();
        }

        /// <summary>
        /// Returns the DSR line state. SerialPort throws InvalidOperationException when this is
        /// read while the port is closed.
        /// </summary>
        public bool IsBluetoothConnected()
        {
            return _serialPort.DsrHolding;
        }

        public bool WaitBluetoothConnection()
        {
            // Polls the DSR line until the device responds or the attempts run out
            bool bPass = false;
            // The condition is tested before each pass, and the iterator reads DSR after each
            // sleep. So the first check happens after 450 ms, with at most 230 checks, about 103.5
            // s in total.
            for (int i = 230; i > 0 && bPass == false; bPass = IsBluetoothConnected(), i--)
            {
                System.Threading.Thread.Sleep(15 * 30);
            }

            return bPass;

        }

        /// <summary>
        /// Returns -1 when no PnP entry or no matching FTDI device is found, or when anything
        /// throws. It returns 1 for the first two adapter descriptions below and 0 for the third.
        /// </summary>
        public int DoesBTDongleDetectSignalDropped(string ComPort)
        {
            int nResult = 0;

            try
            {
                string deviceId = "";

                // Backslashes and single quotes are escaped so the port name stays inside the WQL
                // string literal; a null port becomes an empty pattern. Example: COM5 gives the
                // pattern %(COM5)%, which matches captions ending in "(COM5)".
                string safeComPort = (ComPort ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(" + safeComPort + ")%'"))
                {
                    string[] FORCE_INITIALIZE_FTDI_OBJECT_WITHOUT_AN_EXCEPTION = SerialPort.GetPortNames();
                    foreach (ManagementBaseObject port in searcher.Get())
                    {
                        // If several entries match, the DeviceID of the last one is kept.
                        deviceId = (string) port.GetPropertyValue("DeviceID");
                        TvpModelMaster.Instance.mainWindow.WriteToLog("   - port.GetPropertyValue(\"DeviceID\") = \"" + deviceId + "\"" );                        
                    }
                }

                if (deviceId == "")
                {
                    TvpModelMaster.Instance.mainWindow.WriteToLog("Result = -1");
                    nResult = -1;
                }
                else
                {
                    // make the comparison independent of case
                    deviceId = deviceId.ToUpper();
                    TvpModelMaster.Instance.mainWindow.WriteToLog("Uppercase = " + deviceId);

                    // Find the BT adapter using the code below to make sure it is indeed connected
                    FTD2XX_NET.FTDI ftdi = new FTD2XX_NET.FTDI();

                    // If the driver returns no devices, the count stays 0, the loop is skipped and
                    // the result is -1.
                    uint ftdiDeviceCount = 0;
                    ftdi.GetNumberOfDevices(ref ftdiDeviceCount);
                    FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                    ftdi.GetDeviceList(ftdiDeviceList);

                    nResult = -1;  // Assume Negative
                    for (uint i = 0; i < ftdiDeviceCount; i++)
                    {
                        TvpModelMaster.Instance.mainWindow.WriteToLog("Does " + deviceId + " Contains " +  ftdiDeviceList[i].SerialNumber);
                        // The PnP ID was uppercased, but the serial number is compared as the
                        // driver reports it. Example: an ID containing A1B2 matches a node whose
                        // SerialNumber is A1B2.
                        if (deviceId.Contains(ftdiDeviceList[i].SerialNumber))
                        {
                            TvpModelMaster.Instance.mainWindow.WriteToLog(" - YES!! and pDest[i].Description = " + ftdiDeviceList[i].Description);

                            // A later match overwrites an earlier one, so the last matching node
                            // decides. A match with any other description leaves the result at its
                            // previous value.
                            if (ftdiDeviceList[i].Description == "Serial Port Adapter" || ftdiDeviceList[i].Description.ToUpper() == "VP_WIRELESS_MKIII")
                            {
                                TvpModelMaster.Instance.mainWindow.WriteToLog("   - Result = 1");
                                nResult = 1;
                            }

                            if (ftdiDeviceList[i].Description == "FT232R USB UART")
                            {
                                TvpModelMaster.Instance.mainWindow.WriteToLog("   - Result = 0");
                                nResult = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TvpModelMaster.Instance.mainWindow.WriteToLog("Exception so Result = -1");
                TvpModelMaster.Instance.mainWindow.WriteToLog(ex.Message);
                nResult = -1;
            }

            return nResult;
        } // DoesBTDongleDetectSignalDropped
    }
}
