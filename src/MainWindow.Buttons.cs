/*
 * Handles the main window's button and toggle actions: export preferences, the delete
 * confirmation, help, graph layout, a grid of download buttons, the busy and download indicators,
 * and the settings and connect dialogs. Export preferences round-trip through the ini store on
 * TvpModelMaster.Instance.vpDB: SaveExportPreferences writes each control under a key, and
 * LoadExportPreferences reads the same keys back, with eleven export checkboxes packed into one
 * Y/N string by position. Download buttons are created by AddDWBGButton and routed by comparing
 * their caption with localized message texts, while DWBGRSize and DWBGCSize size the grid that
 * holds them. The script helper's bDoStop flag is shared state: BusyOn and DownloadIndOn clear it
 * and StopButtonClicked sets it. Two plain data classes hold plotted points and map trail points.
 */
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using IODirectory = System.IO.Directory;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Threading;
using System;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Management;
using System.IO;
using Ookii.Dialogs.Wpf;

namespace zenvaRex
{
    // A little class that described a single pixel
    public class Pixel
    {
        public double X { get; set; }    // take note of the X, Y properties
        public double Y { get; set; }    // because these will be our bindings
        /// <summary>
        /// Size sits beside the X, Y bindings; nothing in this class constrains it.
        /// </summary>
        public double Size { get; set; }
    }

    /// <summary>
    /// One map trail point with every value held as a string, including the trail colour split into
    /// separate A, R, G and B channel strings; IsBreak starts as "N" unless set.
    /// </summary>
    public class TvpMapPixel
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string DCurrentTime { get; set; }
        public string DEndTime { get; set; }
        public string DStartTime { get; set; }
        public string TrailColorA { get; set; }
        public string TrailColorR { get; set; }
        public string TrailColorG { get; set; }
        public string TrailColorB { get; set; }
        public string IsBreak { get; set; } = "N";
    }

    public partial class MainWindow : Window
    {       
        /// <summary>
        /// Widens the From/To date pickers outward so the range covers the given day, and never
        /// narrows it. Example: with a range of 5 to 10 March, 12 March moves To to 12 March and
        /// leaves From alone. If a picker has no date, the lifted comparison with null is false, so
        /// that bound stays unset.
        /// </summary>
        public void IncludeDateInList(DateTime DateToInclude)
        {
            if (DateToInclude.Date < datePickerListFrom.SelectedDate)
            {
                datePickerListFrom.SelectedDate = DateToInclude.Date;
            }
            if (DateToInclude.Date > datePickerListTo.SelectedDate)
            {
                datePickerListTo.SelectedDate = DateToInclude.Date;
            }
        }

        #region Export

        /// <summary>
        /// Does nothing unless OneOrMoreThanFileSelected returns true. It shows the Export button
        /// in place of the automation start button and collapses the winch and download-method rows
        /// to zero height. Preferences are loaded before page 3 is selected, so the controls
        /// already hold the stored values when the page appears.
        /// </summary>
        private void ExportBtnClicked(object sender, RoutedEventArgs e)
        {

            if (OneOrMoreThanFileSelected())
            {
                StartAutomationBtn.Visibility = Visibility.Hidden;
                ExportBtn.Visibility = Visibility.Visible;

                ExportWinchHeader.Height = new GridLength(0);
                ExportWinchSpacing1.Height = new GridLength(0);
                ExportWinchDetail.Height = new GridLength(0);
                ExportWinchSpacing2.Height = new GridLength(0);

                RDAMDownloadMethodHeading.Height = new GridLength(0);
                RDAMDownloadMethodLabel.Height = new GridLength(0);
                RDAMDownloadMethod.Height = new GridLength(0);

                LoadExportPreferences();
                DoMainTabSelectPage(3);
            }
        }

        /// <summary>
        /// Writes every export and winch control to the ini store, one key per control;
        /// LoadExportPreferences reads the same keys, so a renamed key here must be renamed there
        /// too. Check-boxes are tested with == true, so an unchecked or indeterminate (null) box is
        /// saved as "N".
        /// </summary>
        private void SaveExportPreferences()
        {
            // Only index 1 stores "1"; index 0 and no selection (-1) both store "0".
            if (AMDownloadMethod.SelectedIndex == 1)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DownloadMethodToggle", "1");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DownloadMethodToggle", "0");
            

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportDir", txtExportFolder.Text);
            // Builds one character per export checkbox in a fixed order that must match the
            // indices 0 to 10 in LoadExportPreferences. Example: only the first and last boxes
            // checked gives "YNNNNNNNNNY". A new checkbox belongs at the end so strings saved
            // earlier still line up.
            string sExportCheckBoxes = "";
            if (checkBoxVP.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxAML.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxCARIS.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxELAC.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxHypack.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxKongsberg.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxResonSimplifiedProfile.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxResonVelocityProfile.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxSonardynePRO.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxSonardyneSPI.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";
            if (checkBoxCSV.IsChecked == true)
                sExportCheckBoxes += "Y";
            else
                sExportCheckBoxes += "N";

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportCheckBoxes", sExportCheckBoxes);

            if (ToggleDataThinning.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DataThinning", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DataThinning", "N");
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DataThinningTolerance", ThinningTolerance.Text);

            if (checkBoxUDPKongsberg.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDP", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDP", "N");

            // The two port keys are always written as an opposite pair; loading only reads the
            // 14002 key and derives the other radio button from it.
            if (Port14002.IsChecked == true)
            {
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPPort14002", "Y");
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPPort4001", "N");
            }
            else
            {
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPPort14002", "N");
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPPort4001", "Y");
            }
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPExtentionFile", txtExtensionFile.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExportUDPNetworkCard", KongsbergNetworkCard.Text);

            if (WinchSendMsg.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("SendWinchMsg", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("SendWinchMsg", "N");

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchNetworkCard", cmbWinchNetworkCard.Text);

            if (WinchTest.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchTest", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchTest", "N");

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchTestOut", WinchTestOut.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchTestIn", WinchTestIn.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("MsgFromWinchCastComplete", MsgFromWinchCastComplete.Text);

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchPort", WinchPort.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchPause", WinchPause.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchMsg", WinchMsg.Text);

            if (WinchAppendSerialNo.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchAppendSerialNo", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchAppendSerialNo", "N");

            if (WinchAppendDepth.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchAppendDepth", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchAppendDepth", "N");

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchSeperator", WinchSeperator.Text);

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchEndMarker", WinchEndMarker.Text);

            if (WinchJoggleOption.IsChecked == true)
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchJoggleOption", "Y");
            else
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchJoggleOption", "N");

            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchFailCommsMsg", WinchFailCommsMsg.Text);
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("WinchFailCommsReply", WinchFailCommsReply.Text);

        }

        /// <summary>
        /// Restores the export page from the ini store. Yes/no flags mostly count as set only on an
        /// exact "Y", while the two winch append options count as set unless the value is exactly
        /// "N". Many text fields keep their current content when the stored value is empty.
        /// </summary>
        private void LoadExportPreferences()
        {
            string sValue = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("DownloadMethodToggle");
            if (sValue == "1")
            {
                AMDownloadMethod.SelectedIndex = 1;
            }
            else
            {
                AMDownloadMethod.SelectedIndex = 0;
            }

            // An empty stored folder falls back to the platform's shared documents path.
            string sFolder = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportDir");
            if (sFolder == "")
            {
                sFolder = TvpPlatformSpecific.ThisSharedDocumentsPath();
            }
            txtExportFolder.Text = sFolder;

            string sCheckboxes = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportCheckBoxes");
            // Pads the string with 'N' to eleven characters so indexing 0 to 10 never runs past
            // its end; for example "YY" becomes "YYNNNNNNNNN". Characters after the eleventh are
            // ignored.
            if (sCheckboxes == "")
            {
                sCheckboxes = "NNNNNNNNNNN";
            }
            while (sCheckboxes.Length < 11)
            {
                sCheckboxes += "N";
            }

            checkBoxVP.IsChecked = (sCheckboxes[0] == 'Y');
            checkBoxAML.IsChecked = (sCheckboxes[1] == 'Y');
            checkBoxCARIS.IsChecked = (sCheckboxes[2] == 'Y');
            checkBoxELAC.IsChecked = (sCheckboxes[3] == 'Y');
            checkBoxHypack.IsChecked = (sCheckboxes[4] == 'Y');
            checkBoxKongsberg.IsChecked = (sCheckboxes[5] == 'Y');
            checkBoxResonSimplifiedProfile.IsChecked = (sCheckboxes[6] == 'Y');
            checkBoxResonVelocityProfile.IsChecked = (sCheckboxes[7] == 'Y');
            checkBoxSonardynePRO.IsChecked = (sCheckboxes[8] == 'Y');
            checkBoxSonardyneSPI.IsChecked = (sCheckboxes[9] == 'Y');
            checkBoxCSV.IsChecked = (sCheckboxes[10] == 'Y');

            // Thinning option.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("DataThinning") == "Y")
            {
                ToggleDataThinning.IsChecked = true;
            }
            else
            {
                ToggleDataThinning.IsChecked = false;
            }

            // Kongsberg UDP option.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportUDP") == "Y")
            {
                checkBoxUDPKongsberg.IsChecked = true;
            }
            else
            {
                checkBoxUDPKongsberg.IsChecked = false;
            }

            // Populate Network Card dropdown list.
            PopNetworkCards();

            // Saved Network Card.
            string sKongsbergNetworkCard = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportUDPNetworkCard");
            // The saved card is restored only if it exactly equals a current entry, IP address in
            // brackets included; if the adapter's address or name has changed, nothing matches and
            // the combo text is left unchanged.
            foreach(string sCardName in KongsbergNetworkCard.Items)
            {
                if(sCardName == sKongsbergNetworkCard)
                {
                    KongsbergNetworkCard.Text = sKongsbergNetworkCard;
                }
            }

            // Winch network card.
            string sWinchNetworkCard = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchNetworkCard");
            foreach (string sCardName in cmbWinchNetworkCard.Items)
            {
                if (sCardName == sWinchNetworkCard)
                {
                    cmbWinchNetworkCard.Text = sWinchNetworkCard;
                }
            }


            // Only an exact "Y" selects port 14002; any other value, including empty, selects
            // 4001.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportUDPPort14002") == "Y")
            {
                Port14002.IsChecked = true;
                Port4001.IsChecked = false;
            }
            else
            {
                Port14002.IsChecked = false;
                Port4001.IsChecked = true;
            }

            txtExtensionFile.Text = GetExtensionFileFromIni();

            // Winch option.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("SendWinchMsg") == "Y")
            {
                WinchSendMsg.IsChecked = true;
            }
            else
            {
                WinchSendMsg.IsChecked = false;
            }

            // comm port
            string sWinchPort = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchPort");
            // Text fields like this one are overwritten only by a non-empty stored value, so an
            // empty key keeps whatever the control already shows.
            if (sWinchPort != "")
                WinchPort.Text = sWinchPort;

            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchTest") == "Y")
            {
                WinchTest.IsChecked = true;
            }
            else
            {
                WinchTest.IsChecked = false;
            }

            string sWinchTestOut = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchTestOut");
            if (sWinchTestOut != "")
                WinchTestOut.Text = sWinchTestOut;

            string sWinchTestIn = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchTestIn");
            if (sWinchTestIn != "")
                WinchTestIn.Text = sWinchTestIn;

            string sMsgFromWinchCastComplete = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("MsgFromWinchCastComplete");
            if (sMsgFromWinchCastComplete != "")
                MsgFromWinchCastComplete.Text = sMsgFromWinchCastComplete;

            string sWinchPause = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchPause");
            if (sWinchPause != "")
                WinchPause.Text = sWinchPause;


            string sWinchMsg = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchMsg");
            if (sWinchMsg != "")
                WinchMsg.Text = sWinchMsg;

            // Reversed test: an empty or missing value leaves this option checked, and only an
            // explicit "N" clears it. The same holds for WinchAppendDepth below.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchAppendSerialNo") == "N")
            {
                WinchAppendSerialNo.IsChecked = false;
            }
            else
            {
                WinchAppendSerialNo.IsChecked = true;
            }

            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchAppendDepth") == "N")
            {
                WinchAppendDepth.IsChecked = false;
            }
            else
            {
                WinchAppendDepth.IsChecked = true;
            }

            string sWinchSeperator = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchSeperator");
            if (sWinchSeperator != "")
                WinchSeperator.Text = sWinchSeperator;

            string sWinchEndMarker = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchEndMarker");
            if (sWinchEndMarker != "")
                WinchEndMarker.Text = sWinchEndMarker;

            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchJoggleOption") == "Y")
            {
                WinchJoggleOption.IsChecked = true;
            }
            else
            {
                WinchJoggleOption.IsChecked = false;
            }

            // Unlike the fields above, the two fail-comms texts are assigned even when empty,
            // which clears the control.
            string sWinchFailCommsMsg = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchFailCommsMsg");
            WinchFailCommsMsg.Text = sWinchFailCommsMsg;

            string sWinchFailCommsReply = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("WinchFailCommsReply");
            WinchFailCommsReply.Text = sWinchFailCommsReply;
        }

        /// <summary>
        /// Rebuilds the ipAddresses and _Networks lists from scratch on each call, so repeated
        /// calls do not pile up duplicates. Only interfaces that are Up contribute, and of those
        /// only IPv4 unicast addresses other than 127.0.0.1. Each such address adds one entry, so
        /// an interface with two IPv4 addresses appears twice. The two lists are appended together,
        /// so index i in _Networks names the address at index i in ipAddresses.
        /// </summary>
        private void PopNetworkCards()
        {
            // Fill local IP list with all local IPs that have the type InterNetwork (ipv4).
            ipAddresses = new List<IPAddress>();
            _Networks = new List<string>();

            // Get a list of all network interfaces (usually one per network card, dialup, and VPN connection)
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface network in networkInterfaces)
            {
                if (network.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in network.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (unicastIPAddressInformation.Address.ToString() != "127.0.0.1")
                            {
                                // Entry text has the form "Name : Description (address)"; saved
                                // card names are compared against this exact text when preferences
                                // load.
                                _Networks.Add(network.Name + " : " + network.Description + " (" + unicastIPAddressInformation.Address.ToString() + ")");
                                ipAddresses.Add(unicastIPAddressInformation.Address);
                            }
                        }
                    }
                }
            }

            // Both combos are bound to the same Networks list, so they always offer the same
            // choices.
            cmbWinchNetworkCard.ItemsSource = Networks;
            KongsbergNetworkCard.ItemsSource = Networks;
        }

        /// <summary>
        /// Returns the stored extension file path if that file exists; otherwise, including when
        /// the value is empty, it returns a default file in a subfolder next to the executing
        /// assembly. The fallback path is not itself checked for existence.
        /// </summary>
        private string GetExtensionFileFromIni()
        {

            string sFile = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExportUDPExtentionFile");
            if (!File.Exists(sFile))
            {
                sFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\KongsbergExtentionFiles\\vpDefault.txt";
            }

            return sFile;
        }

        /// <summary>
        /// Counts local files whose isChecked string is exactly "True". With none, it shows error
        /// M-87 and stops. Otherwise it only fills and shows the confirmation panel and deletes
        /// nothing itself; with three files checked the label reads M-89's text, then 3, then
        /// M-90's text.
        /// </summary>
        private void DeleteBtnClicked(object sender, RoutedEventArgs e)
        {
            // Count checked files.  Any checked ?
            int iCheckedCount = 0;
            foreach (TvpLocalFile vpLocalFile in _LocalFiles)
            {
                if (vpLocalFile.isChecked == "True") {
                    iCheckedCount++;                    
                }
            }
            if (iCheckedCount == 0)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-87");
                return;
            }

            // need the confirmation.
            DeleteLocalLabelTextBlock.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-89") + " " + iCheckedCount.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-90");
            DeleteLocalNo.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-92");
            DeleteLocalYes.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-91");
            DeleteLocalConfirmation.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Switches the main tab to page 4.
        /// </summary>
        private void DownloadBtnClicked(object sender, RoutedEventArgs e)
        {
            DoMainTabSelectPage(4);
        }

        /// <summary>
        /// When the application base directory equals one fixed path, the script helper's file,
        /// proc, subProc and nextstep are set before ConvertFileToVPD in the Download script is run
        /// on a fixed input file. In every other location the button only shows the about box.
        /// </summary>
        private void HelpBtnClicked(object sender, RoutedEventArgs e)
        {
            if(AppDomain.CurrentDomain.BaseDirectory== "C:\\Syvelor_CSharp\\projects\\vpPhraseManager\\vpPhraseManager\\bin\\Debug\\net6.0-windows\\")
            {          
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "ConvertFileToVPD";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "ConvertFileToVPD";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
                TvpModelMaster.Instance.vpScriptEngine.RunFunctionSSN_None("Download", "ConvertFileToVPD", "C:\\Temp\\File1.bin", "",0);
            }
            else
            {
                AboutBox.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Salinity is computed first from temperature, pressure and sound speed, because density
        /// and conductivity both take that salinity as an input; the argument order differs between
        /// the three calculation calls.
        /// </summary>
        private void DebugSalinity(double dPressure, double dSoS, double dTemp)
        {
            double dSalinity = TvpCalculations.Instance.SalinityDASHThirdOrder(dTemp, dPressure, dSoS);
            double dRho = TvpCalculations.Instance.Density(dTemp, dPressure, dSalinity);
            double dConductivity = TvpCalculations.Instance.Conductivity(dSalinity, dTemp, dPressure);
        }
        private void GraphStatsClicked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Checking the stats toggle gives the info area a fixed 200 height; unchecking collapses
        /// it to zero.
        /// </summary>
        private void GraphStatsChecked(object sender, RoutedEventArgs e)
        {
            GraphInfoArea.Height = new GridLength(200);
        }

        private void GraphStatsUnhecked(object sender, RoutedEventArgs e)
        {
            GraphInfoArea.Height = new GridLength(0);
        }

        /// <summary>
        /// Lays out the graph page from the toggles. The VPD view takes the whole width when
        /// selected; otherwise the chart takes the star width and the raw data column is 200 wide
        /// only when raw data is checked. The stats area here is sized Auto rather than the fixed
        /// 200 used by GraphStatsChecked.
        /// </summary>
        private void DoGraphWindows(object sender, RoutedEventArgs e)
        {
            if (GraphVPDBtn.IsChecked == true)
            {
                GraphVPDColDef.Width = new GridLength(1, GridUnitType.Star);
                GraphChartColDef.Width = new GridLength(0);
                GraphDataColDef.Width = new GridLength(0);
            }
            else
            {
                GraphChartColDef.Width = new GridLength(1, GridUnitType.Star);
                GraphVPDColDef.Width = new GridLength(0);
                if (GraphRawData.IsChecked == true)
                {
                    GraphDataColDef.Width = new GridLength(200);
                }
                else
                {
                    GraphDataColDef.Width = new GridLength(0);
                }
            }

            if (GraphStats.IsChecked == true)
            {
                GraphInfoArea.Height = new GridLength(0, GridUnitType.Auto);
            }
            else
            {
                GraphInfoArea.Height = new GridLength(0);
            }

        }

        #endregion








        /// <summary>
        /// Adds one styled button to DownloadButtonGrid at the given row and column. Its caption is
        /// the localized text for message id sText, and that caption is also what
        /// ADownloadButtonIsClicked later matches on.
        /// </summary>
        internal void AddDWBGButton(string sText, int nRow, int nCol)
        {

            Button dynamicButton = new Button();
            dynamicButton.Width = 120;
            dynamicButton.FontWeight = FontWeights.Bold;
            dynamicButton.Foreground = Brushes.Black;
            dynamicButton.FontSize = 16;
            dynamicButton.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C3D8ED"));
            dynamicButton.Content = TvpModelMaster.Instance.vpUtility.getMsg(sText);
            dynamicButton.Click += new RoutedEventHandler(ADownloadButtonIsClicked);

            this.DownloadButtonGrid.Children.Add(dynamicButton);
            Grid.SetRow(dynamicButton, nRow);
            Grid.SetColumn(dynamicButton, nCol);
        }


        /// <summary>
        /// Picks the Download script function by comparing the clicked button's caption with the
        /// localized texts for M-72, M-73, M-71 and M-79. A button whose caption matches none of
        /// them does nothing. The tests are separate ifs, so if two ids localize to the same text,
        /// each matching function runs in turn.
        /// </summary>
        private void ADownloadButtonIsClicked(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).Content.ToString() == TvpModelMaster.Instance.vpUtility.getMsg("M-72")) 
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "GetFilesToday");
            }
            if ((sender as Button).Content.ToString() == TvpModelMaster.Instance.vpUtility.getMsg("M-73"))
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "GetFilesYesterday");
            }
            if ((sender as Button).Content.ToString() == TvpModelMaster.Instance.vpUtility.getMsg("M-71"))
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "GetFilesFilter");
            }
            if ((sender as Button).Content.ToString() == TvpModelMaster.Instance.vpUtility.getMsg("M-79"))
            {
                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "GetFilesAll");
            }
            
        }


        internal void DWBGRSize(string sRowName, string sRowSize)
        {
            RowDefinition rowDef;
            switch (sRowName)
            {
                case "DBGR0":
                    rowDef = DBGR0;
                    break;
                case "DBGR1":
                    rowDef = DBGR1;
                    break;
                case "DBGR2":
                    rowDef = DBGR2;
                    break;
                case "DBGR3":
                    rowDef = DBGR3;
                    break;
                default:
                    rowDef = DBGR0;
                    break;
            }
            if (sRowSize == "*")
            {
                rowDef.Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                rowDef.Height = new GridLength(Convert.ToDouble(sRowSize));
            }
        }

        /// <summary>
        /// Same as DWBGRSize but for the six download-grid columns; an unknown name falls back to
        /// DBGC0.
        /// </summary>
        internal void DWBGCSize(string sColumnName, string sColumnSize)
        {
            ColumnDefinition colDef;
            switch (sColumnName)
            {
                case "DBGC0":
                    colDef = DBGC0;
                    break;
                case "DBGC1":
                    colDef = DBGC1;
                    break;
                case "DBGC2":
                    colDef = DBGC2;
                    break;
                case "DBGC3":
                    colDef = DBGC3;
                    break;
                case "DBGC4":
                    colDef = DBGC4;
                    break;
                case "DBGC5":
                    colDef = DBGC5;
                    break;
                default:
                    colDef = DBGC0;
                    break;
            }
            if (sColumnSize == "*")
            {
                colDef.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                colDef.Width = new GridLength(Convert.ToDouble(sColumnSize));
            }
        }


        /// <summary>
        /// Decodes the byte array through a MemoryStream into a BitmapImage and shows it in
        /// InstImage.
        /// </summary>
        public void UpdateInstImage(byte[] TheInstImage)
        {
            MemoryStream ms = new MemoryStream(TheInstImage);
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = ms;
            bmp.EndInit();
            InstImage.Source = bmp;
            InstImage.Visibility = Visibility.Visible;
        }




        /// <summary>
        /// Skipped while bDoingMasterCheckbox is set. The master checkbox ends up checked only when
        /// no file's isChecked is "False", so an empty list gives a checked box and a "0 / 0"
        /// label. Any value other than "False" is counted as selected; for example, two selected
        /// out of five gives "2 / 5".
        /// </summary>
        public void CalcSelected()
        {
            if (bDoingMasterCheckbox == false)
            {
                bool bIsSet = true;
                int nSelCount = 0;
                foreach (TvpLocalFile vpLocalFile in _LocalFiles)
                {
                    if (vpLocalFile.isChecked == "False")
                    {
                        bIsSet = false;
                    }
                    else
                    {
                        nSelCount++;
                    }
                }
                SetMasterCheckBox(bIsSet);
                ListMasterCheckboxLabel.Text = nSelCount.ToString() + " / " + _LocalFiles.Count.ToString();
            }
        }

        /// <summary>
        /// SettingMasterCheckBox is raised only for the duration of the assignment, so code reading
        /// that flag can tell this change came from here rather than from the user.
        /// </summary>
        public void SetMasterCheckBox(bool IsSet)
        {
            SettingMasterCheckBox = true;
            ListMasterCheckBox.IsChecked = IsSet;
            SettingMasterCheckBox = false;
        }

        /// <summary>
        /// Counts download files whose isSelected is exactly "True"; with three of ten selected the
        /// label reads "3/10" followed by M-84's text.
        /// </summary>
        public void UpdateDownloadCounts()
        {
            int nChecked = 0;
            foreach (TvpDownloadFile vpDownloadFile in DownloadableFilesList)
            {
                if (vpDownloadFile.isSelected == "True")
                {
                    nChecked++;
                }
            }
            DownloadMainCountLabel.Content = nChecked.ToString() + "/" + DownloadableFilesList.Count.ToString() + " " + TvpModelMaster.Instance.vpUtility.getMsg("M-84");
        }

        public void DisplayAlert(string sTitle, string sMsg)
        {
            MessageBox.Show(sMsg, sTitle, MessageBoxButton.OK);
        }

        /// <summary>
        /// Hides the progress bar and unsubscribes MainWindow from DownloadFile messages. With
        /// bDoRunMode, the calling thread first sleeps 500 ms before the script helper is asked to
        /// return to run mode.
        /// </summary>
        public void DownloadIndOff(bool bDoRunMode)
        {
            DownloadProgress.Visibility = Visibility.Hidden;
            TvpMessageCenter.Instance.Unsubscribe("MainWindow", "DownloadFile");
            if (bDoRunMode)
            {
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.Sleep(500);
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.PutInRunModeInNotContinuous();
            }
        }
        public void RunMode()
        {
            InterruptedPanel.Visibility = Visibility.Hidden;
            // Use the message from vp-1 that goes to ScriptHandlerProcessIncomingData so we can get to the right function in a round about way.
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("ProcessIncomingData", "PutInRunMode");
        }

        /// <summary>
        /// Clears bDoStop so a stop requested during an earlier operation does not end the new
        /// download at once. sMsg is not shown anywhere.
        /// </summary>
        public void DownloadIndOn(string sMsg)
        {
            DownloadProgress.Visibility = Visibility.Visible;
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoStop = false;
        }




        internal void BusyOff()
        {
            BusyIndicator.BusyOff();
        }

        /// <summary>
        /// The z-index of 9999 lifts the indicator above its sibling panels. The cancel button is
        /// hidden, and bDoStop is cleared so an earlier stop request does not carry over.
        /// </summary>
        internal void BusyOn(string sMsg)
        {
            System.Windows.Controls.Panel.SetZIndex(BusyIndicator, 9999); 
            BusyIndicator.CancelButtonVisible(false);
            BusyIndicator.SetMessage(sMsg);
            BusyIndicator.BusyOn();


            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoStop = false;
        }

        public void StopButtonClicked(object sender, RoutedEventArgs e)
        {
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoStop = true;
            // Only when no read is running (incoming lines are handled automatically) is the
            // indicator hidden at once. Otherwise it stays up until the running operation sees bDoStop.
            if (TvpModelMaster.Instance.vpSerial.GetCurrentReadMode() == vpCommsDataHelper.VpCommsReadMode.None)
            {
                BusyOff();
            }
        }

        /// <summary>
        /// SettingsClicked stops a second settings dialog from opening while one is in use. A fresh
        /// SettingsScreen is built each time, and its instrument tab is enabled only when a current
        /// instrument exists. The external GPS panel is updated only when the modal dialog returns
        /// true.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!SettingsClicked)
            {
                SettingsClicked = true;
                settingsScreen = new SettingsScreen();
                if (TvpModelMaster.Instance.mainWindow.topPanel.CurrentInstrument == null)
                {
                    settingsScreen.DisableInstTab();
                }
                else
                {
                    settingsScreen.EnableInstTab();
                }
                settingsScreen.Owner = this;
                if (settingsScreen.ShowDialog() == true)
                {
                    if (settingsScreen.CBExternalGPS.IsChecked == true)
                    {
                        ExternalGPSPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ExternalGPSPanel.Visibility = Visibility.Hidden;
                    }
                }
                SettingsClicked = false;
            }
        }

        /// <summary>
        /// ConnectClicked guards against starting a second connect dialog while one is already
        /// open.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!ConnectClicked)
            {
                ConnectClicked = true;
                TvpModelMaster.Instance.vpSerial.ConnectWithDialog();
                ConnectClicked = false;
            }
        }
    }
}
