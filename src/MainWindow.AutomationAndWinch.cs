/*
 * Drives the main window's automation mode and the winch, download, update and SD card panels
 * around it. The start button handler checks the export, thinning, UDP and winch settings and
 * records every failure as its own error message. Only when all of them pass does it call
 * StartAutoModeAsLoggerFirmwareIsOK, which copies the chosen export types, the folder and the
 * winch address into the shared script helper and sets TvpModelMaster.Instance.AutoModeActive. The
 * robot icon handler either stops automation or opens the setup tab, locking the winch options
 * when the helper reports a firmware or dongle problem. The other members save the window
 * placement to the ini file, insert newly stored files into the newest-first file list, ask a web
 * service for a newer version and a customer message, and return checkbox and text values to
 * callers as "Y"/"N", 1/0 or raw text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Text.RegularExpressions;
using MapControl;
using Ookii.Dialogs.Wpf;
using ScottPlot;
using ScottPlot.WPF;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Data;
using System.Text;
using System.Reflection.Emit;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;
using System.ComponentModel;
using ScottPlot.Plottable;
using System.Drawing;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //
        // Start Automation Button
        //
        private void StartAutomationBtnClicked(object sender, RoutedEventArgs e)
        {
            // Each check below clears ok instead of returning, so a single click shows a message
            // for every field that fails, not only the first one.
            bool ok = true;

            
            // With the first two export boxes ticked, validList ends as "vp2|csv|"; an empty
            // string means no file export is chosen.
            string validList = "";
            // The "ext|" list is built again in StartAutoModeAsLoggerFirmwareIsOK; both copies
            // must stay in the same order and use the same extensions.
            if (this.checkBoxVP.IsChecked == true)
            {
                validList += "vp2|";
            }
            if (this.checkBoxAML.IsChecked == true)
            {
                validList += "csv|";
            }
            if (this.checkBoxCARIS.IsChecked == true)
            {
                validList += "car|";
            }
            if (this.checkBoxELAC.IsChecked == true)
            {
                validList += "sva|";
            }
            if (this.checkBoxHypack.IsChecked == true)
            {
                validList += "vel|";
            }
            if (this.checkBoxKongsberg.IsChecked == true)
            {
                validList += "asvp|";
            }
            if (this.checkBoxResonSimplifiedProfile.IsChecked == true)
            {
                validList += "svp|";
            }
            if (this.checkBoxResonVelocityProfile.IsChecked == true)
            {
                validList += "log|";
            }
            if (this.checkBoxSonardynePRO.IsChecked == true)
            {
                validList += "pro|";
            }
            if (this.checkBoxSonardyneSPI.IsChecked == true)
            {
                validList += "ssp|";
            }
            if (this.checkBoxCSV.IsChecked == true)
            {
                validList += "cs2|";
            }
            // With UDP output on, the folder and extension file are checked when at least one file
            // export is also ticked; UDP output alone skips them. Without UDP output, the folder
            // is checked whenever a file export is ticked.
            if (this.checkBoxUDPKongsberg.IsChecked == true)
            {
                if (validList != "")
                {
                    if (!Directory.Exists(this.txtExportFolder.Text))
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3009");
                        ok = false;
                    }
                    // An empty extension path and a path that does not exist give different
                    // messages, and the else makes sure only one of the two can appear.
                    if (this.txtExtensionFile.Text.Length == 0)
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3120");
                        ok = false;
                    }
                    else
                    {
                        if (!File.Exists(this.txtExtensionFile.Text))
                        {
                            TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3121");
                            ok = false;
                        }
                    }
                }
            }
            else if (validList != "" && !Directory.Exists(this.txtExportFolder.Text))
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3009");
                ok = false;
            }

            // noExportSelected is set only when neither a file type nor UDP output is chosen; in
            // that case it stops the thinning checks from adding more messages.
            bool noExportSelected = false;
            if (validList == "")
            {
                if(this.checkBoxUDPKongsberg.IsChecked == false)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-86");
                    ok = false;
                    noExportSelected = true;
                }
            }

            // An empty tolerance is always refused. The numeric test and the 0.01 to 2 range test
            // run only while the data thinning toggle is unchecked, so with the toggle on any
            // non-empty text passes.
            if (!noExportSelected)
            {
                // Thinning Tolerance Box filled in?
                if (ThinningTolerance.Text.Length < 1)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3141");
                    ok = false;
                }
                else if (ToggleDataThinning.IsChecked == false)
                {
                    // Data Thinning Box contains a number?
                    if (!TvpModelMaster.Instance.vpUtility.IsNumeric(ThinningTolerance.Text))
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3141");
                        ok = false;
                    }
                    else
                    {
                        double ThinningToleranceVal = Convert.ToDouble(ThinningTolerance.Text);   
                        // Data thinning factor is in range?
                        if(ThinningToleranceVal<0.01 || ThinningToleranceVal>2)
                        {
                            TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3142");
                            ok = false;
                        }
                    }
                }
            }




            // Network card selected?
            if (this.checkBoxUDPKongsberg.IsChecked == true)
            {
                // A selected index of -1 means the card list has no selection.
                if (KongsbergNetworkCard.SelectedIndex == -1)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3136");
                    ok = false;
                }
            }



            // The winch checks run only when winch messages are on.
            if (this.WinchSendMsg.IsChecked == true)
            {
                // The regex allows digits only, so a sign or spaces are refused before TryParse
                // runs. A number too large for int fails TryParse and is refused too.
                if (Regex.IsMatch(this.WinchPort.Text, @"^\d+$"))
                {
                    // Example: "8080" passes both tests. "70000" matches the regex but is above
                    // 65535. "99999999999" matches the regex but overflows int, so TryParse fails.
                    // "-1" and " 80" already fail the regex.
                    int result = 0;
                    if (!int.TryParse(this.WinchPort.Text, out result) || result < 0 || result > 65535)
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3010");
                        ok = false;
                    }
                }
                else
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3010");
                    ok = false;
                }
                // The pause only has to be digits, with no upper bound checked. An empty field
                // fails because the + in the pattern needs at least one digit.
                if (!Regex.IsMatch(this.WinchPause.Text, @"^\d+$"))
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3011");
                    ok = false;
                }
                // This index later picks the winch address from ipAddresses, so it must not be -1
                // when the winch is used.
                if (cmbWinchNetworkCard.SelectedIndex == -1)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3137");
                    ok = false;
                }

                // The joggle send and reply texts are required only when the joggle option is
                // ticked. They are still copied into WinchJoggleSend and WinchJoggleReply further
                // down, whatever their state.
                if (this.WinchJoggleOption.IsChecked == true)
                {
                    if (this.WinchFailCommsMsg.Text.Length==0)
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-99991");
                        ok = false;
                    }
                    if (this.WinchFailCommsReply.Text.Length == 0)
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-99992");
                        ok = false;
                    }
                }

                // Winch messages are refused unless nBluetoothMonitorsLine is exactly 1, and this
                // condition is written to the log before the message appears.
                if (TvpModelMaster.Instance.vpSerial.nBluetoothMonitorsLine != 1)
                {
                    WriteToLog("WinchSendMsg.IsChecked == true  AND  TvpModelMaster.Instance.vpSerial.nBluetoothMonitorsLine != 1");
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3138");
                    ok = false;
                }
            }


            //
            // All Good so Start Automode Operation??
            //
            if (ok)
            {
                // Don't do this checking until error checking has completed
                if (this.WinchSendMsg.IsChecked == true)
                {
                    if (this.WinchTest.IsChecked == true)
                    {
                        // The winch test fields are checked only after every earlier check has
                        // passed, so these messages can appear only on their own. The UDP test
                        // then runs only if both fields are non-empty.
                        if (this.WinchTestOut.Text.Length == 0)
                        {
                            TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3231");
                            ok = false;
                        }
                        if (this.WinchTestIn.Text.Length == 0)
                        {
                            TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3232");
                            ok = false;
                        }

                        if (ok)
                        {
                            // The lookup and the parse rely on the earlier checks, which required
                            // a selected winch card and a digits-only port within 0 to 65535.
                            // Without those checks the index of -1 or a bad port text would throw
                            // here.
                            WinchIp = ipAddresses[this.cmbWinchNetworkCard.SelectedIndex];
                            WinchPortNo = int.Parse(this.WinchPort.Text);
                            // The result of DoUDPCheckWinch becomes ok, so a false result stops
                            // automation from starting and adds its own message.
                            ok = DoUDPCheckWinch();

                            if (!ok)
                            {
                                TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-3233");
                            }
                        }
                    }
                }
            }

            // The joggle texts are stored even when the winch is off, and WinchUDPWaitFor starts
            // out as the expected joggle reply.
            if (ok)
            {
                WinchJoggleSend=this.WinchFailCommsMsg.Text;
                WinchJoggleReply=this.WinchFailCommsReply.Text;
                WinchUDPWaitFor = WinchJoggleReply;

                StartAutoModeAsLoggerFirmwareIsOK();
            }

        }


        /// <summary>
        /// Applies the settings that StartAutomationBtnClicked has checked and switches the window
        /// into automation mode. It rebuilds the same export type list, saves the export
        /// preferences, turns the download method choice into the enhanced download toggle and
        /// passes the folder, types and UDP extension file to the script helper before it sets
        /// AutoModeActive. Because the method is public it can be called without those checks. In
        /// that case, whenever the winch option is ticked, it still needs a selected winch card and
        /// a numeric port, or the lookup or int.Parse will throw.
        /// </summary>
        public void StartAutoModeAsLoggerFirmwareIsOK()
        {
            string validList = "";
            if (this.checkBoxVP.IsChecked == true)
            {
                validList += "vp2|";
            }
            if (this.checkBoxAML.IsChecked == true)
            {
                validList += "csv|";
            }
            if (this.checkBoxCARIS.IsChecked == true)
            {
                validList += "car|";
            }
            if (this.checkBoxELAC.IsChecked == true)
            {
                validList += "sva|";
            }
            if (this.checkBoxHypack.IsChecked == true)
            {
                validList += "vel|";
            }
            if (this.checkBoxKongsberg.IsChecked == true)
            {
                validList += "asvp|";
            }
            if (this.checkBoxResonSimplifiedProfile.IsChecked == true)
            {
                validList += "svp|";
            }
            if (this.checkBoxResonVelocityProfile.IsChecked == true)
            {
                validList += "log|";
            }
            if (this.checkBoxSonardynePRO.IsChecked == true)
            {
                validList += "pro|";
            }
            if (this.checkBoxSonardyneSPI.IsChecked == true)
            {
                validList += "ssp|";
            }
            if (this.checkBoxCSV.IsChecked == true)
            {
                validList += "cs2|";
            }

            SaveExportPreferences();

            // Method index 0 turns enhanced download off, which makes DownloadWithAck return true;
            // any other index turns it on.
            if (this.AMDownloadMethod.SelectedIndex == 0)
            {
                this.ToggleEnhancedDownload.IsChecked = false;
            }
            else
            {
                this.ToggleEnhancedDownload.IsChecked = true;
            }

            // The flag is reset first, so a run without the winch never keeps it from an earlier
            // run.
            IsWinchJoggleOn = false;
            if (this.WinchSendMsg.IsChecked == true)
            {
                IsWinchJoggleOn = true;
                // This is the same lookup as in the winch test: the selected card index picks the
                // address entry in ipAddresses.
                WinchIp = ipAddresses[this.cmbWinchNetworkCard.SelectedIndex];
                WinchPortNo = int.Parse(this.WinchPort.Text);
            }
            // The helper gets the types in "ext|" form, for example "asvp|svp|". When UDP output
            // is off it gets an empty extension file path, so a path from an earlier run is not
            // kept.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.ExportFolder = this.txtExportFolder.Text;
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.AutoModeExportFileTypes = validList;
            if (this.checkBoxUDPKongsberg.IsChecked == true)
            {
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.AutoModeKongsbergUDPExtensionFile = this.txtExtensionFile.Text;
            }
            else
            {
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.AutoModeKongsbergUDPExtensionFile = "";
            }

            // The icon switches to the stop image and the automation row opens to 30 units;
            // btnRobotClicked reverses both while AutoModeActive is true.
            BitmapImage robotImage = new BitmapImage(new Uri("pack://application:,,,/Images/AutomateStop.png", UriKind.Absolute));
            btnRobotIcon.Source = robotImage;
            TPAuto.Height = new GridLength(30);
            // AutoModeActive is set only after the helper fields are filled, so anything that
            // reads the flag finds the export settings already in place.
            TvpModelMaster.Instance.AutoModeActive = true;
            this.MainTabView.SelectedIndex = 0;
        }



        //
        // Auto/Manual Mode Toggle Clicked (Robot Icon)
        //
        private void btnRobotClicked(object sender, RoutedEventArgs e)
        {
            // Works as a toggle. With automation active it stops it and hides the winch and
            // download method rows. Otherwise it only prepares and opens the setup tab, and
            // automation starts later from the start button.
            if (TvpModelMaster.Instance.AutoModeActive == true)
            {
                //
                // Stop Auto Mode
                //
                BitmapImage robotImage = new BitmapImage(new Uri("pack://application:,,,/Images/Automate.png", UriKind.Absolute));
                btnRobotIcon.Source = robotImage;
                TPAuto.Height = new GridLength(0);
                TvpModelMaster.Instance.AutoModeActive = false;

                // All seven winch and download method rows drop to zero height so they disappear
                // from the setup tab; the other branch gives them their heights back.
                ExportWinchHeader.Height = new GridLength(0);
                ExportWinchSpacing1.Height = new GridLength(0);
                ExportWinchDetail.Height = new GridLength(0);
                ExportWinchSpacing2.Height = new GridLength(0);
                RDAMDownloadMethodHeading.Height = new GridLength(0);
                RDAMDownloadMethodLabel.Height = new GridLength(0);
                RDAMDownloadMethod.Height = new GridLength(0);


                // Stopping also asks the script helper to stop its UDP messages, after
                // AutoModeActive is already false.
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.StopUDPMsg();
                this.MainTabView.SelectedIndex = 0;
            }
            else
            {
                PopNetworkCards();

                this.StartAutomationBtn.Visibility = Visibility.Visible;
                this.ExportBtn.Visibility = Visibility.Collapsed;

                // Auto heights let the winch header and detail rows size to their content, and the
                // fixed rows add 10 and 30 units of spacing.
                ExportWinchHeader.Height = new GridLength(0,GridUnitType.Auto);
                ExportWinchSpacing1.Height = new GridLength(10);
                ExportWinchDetail.Height = new GridLength(0, GridUnitType.Auto);
                ExportWinchSpacing2.Height = new GridLength(30);

                RDAMDownloadMethodHeading.Height = new GridLength(0, GridUnitType.Auto);
                RDAMDownloadMethodLabel.Height = new GridLength(20);
                RDAMDownloadMethod.Height = new GridLength(20);
                // The download method goes back to its first entry before LoadExportPreferences
                // runs.
                this.AMDownloadMethod.SelectedIndex = 0;

                // The winch controls are enabled first, and each check below can then disable
                // them. A firmware flag of "Y" or a dongle flag of "N" is enough on its own to
                // lock them, and each shows its own error panel.
                WinchJoggleCheckBox.IsEnabled = true;
                WinchJoggleOptionsPanel1.IsEnabled = true;

                if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.WinchFirmware == "Y")
                {
                    WinchFirmwareErrorPanel.Visibility = Visibility.Visible;
                    WinchJoggleCheckBox.IsEnabled = false;
                    WinchJoggleOptionsPanel1.IsEnabled = false;
                }
                else
                {
                    WinchFirmwareErrorPanel.Visibility = Visibility.Collapsed;
                }

                if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.WinchBTDongle == "N")
                {
                    WinchBTDongleErrorPanel.Visibility = Visibility.Visible;
                    WinchJoggleCheckBox.IsEnabled = false;
                    WinchJoggleOptionsPanel1.IsEnabled = false;
                }
                else
                {
                    WinchBTDongleErrorPanel.Visibility = Visibility.Collapsed;
                }

                LoadExportPreferences();


                //
                // Open Setup Tab
                //
                this.MainTabView.SelectedIndex = 3;
            }
        }


        //
        // Fix 22/05/24
        // Fix for ticket 2190. 
        // Date formating for the creation date wasn't saved into the tvpLocalFile item
        //

        //
        // When A File Is Stored, Update The App's File List with New Thumbnail
        //
        public void AddSingleRecordToFileList(string sVP2FileName)
        {
            // Looks the name up in the database and builds one list item for each matching record.
            // Each item is inserted into _LocalFiles and gets a map pin, then the chart is
            // refreshed and the graph file combo is moved to the same file name.
            foreach (ALocalFile rs in TvpModelMaster.Instance.vpDB.GetLocalFileByName(sVP2FileName))
            {

                TvpLocalFile tvpFileItem = new TvpLocalFile();
                tvpFileItem.sGraphImgFileName = "";
                // sFileDate and sFileTime keep Created as it is stored, while the sLocal pair
                // converts it with ToLocalTime first. Both pairs use a day/month/year date and a
                // 24-hour time.
                tvpFileItem.sFileDate = rs.Created.ToString("dd/MM/yyyy");     // Fix 22/05/24
                tvpFileItem.sFileTime = rs.Created.ToString("HH:mm:ss");
                tvpFileItem.Created = rs.Created;
                tvpFileItem.sLocalFileDate = rs.Created.ToLocalTime().ToString("dd/MM/yyyy");
                tvpFileItem.sLocalFileTime = rs.Created.ToLocalTime().ToString("HH:mm:ss");
                tvpFileItem.sDeviceSerialNo = rs.SerialNo;
                tvpFileItem.sSiteInfo = rs.SiteInfo;

                tvpFileItem.sDisplaySiteInfo = HexStringToUnicode(rs.SiteInfo);

                tvpFileItem.Latitude = rs.Latitude.ToString();
                tvpFileItem.Longitude = rs.longitude.ToString();
                tvpFileItem.FileName = rs.Filename;


                // An extras ID of 0 marks an empty slot, which shows as blank. Otherwise the
                // display text is the message looked up by that ID, then " : ", then the value, so
                // a message "X" with value "12" gives "X : 12".
                if (rs.ExtrasID1 != 0)
                {
                    tvpFileItem.ExtrasDisp1 = TvpModelMaster.Instance.vpDB.GetMessage(rs.ExtrasID1, false) + " : " + rs.ExtrasVal1;
                }
                else
                {
                    tvpFileItem.ExtrasDisp1 = "";
                }

                if (rs.ExtrasID2 != 0)
                {
                    tvpFileItem.ExtrasDisp2 = TvpModelMaster.Instance.vpDB.GetMessage(rs.ExtrasID2, false) + " : " + rs.ExtrasVal2;
                }
                else
                {
                    tvpFileItem.ExtrasDisp2 = "";
                }

                if (rs.ExtrasID3 != 0)
                {
                    tvpFileItem.ExtrasDisp3 = TvpModelMaster.Instance.vpDB.GetMessage(rs.ExtrasID3, false) + " : " + rs.ExtrasVal3;
                }
                else
                {
                    tvpFileItem.ExtrasDisp3 = "";
                }

                tvpFileItem.ExtrasID1 = rs.ExtrasID1;
                tvpFileItem.ExtrasID2 = rs.ExtrasID2;
                tvpFileItem.ExtrasID3 = rs.ExtrasID3;
                tvpFileItem.ExtrasVal1 = rs.ExtrasVal1;
                tvpFileItem.ExtrasVal2 = rs.ExtrasVal2;
                tvpFileItem.ExtrasVal3 = rs.ExtrasVal3;
                // isChecked is a string here, so new items start ticked as "True".
                tvpFileItem.isChecked = "True";
                tvpFileItem.ImageBlob = rs.ThumbNail;


                tvpFileItem.DateColumnWidth = 110;
                tvpFileItem.DateColumnWidth2 = 80;
                tvpFileItem.DateColumnWidth3 = 200;
                tvpFileItem.sDisplaySiteInfo = HexStringToUnicode(tvpFileItem.sSiteInfo);

                // The list is kept newest first: the new item goes in front of the first entry
                // that is older. Example: entries created at 10:00 and 09:00 and a new item at
                // 09:30 give i = 1 and the order 10:00, 09:30, 09:00. An item with the same time
                // goes after the existing entry, and an item older than all of them, or an empty
                // list, reaches the Add below.
                int i = 0;
                bool isDone = false;

                //
                //  Fix 21/05/24
                //  Files Not Saving Into Sorted Up Order
                //
                foreach (TvpLocalFile listedFile in _LocalFiles)
                {
                    if(listedFile.Created < tvpFileItem.Created)
                    {
                        _LocalFiles.Insert(i, tvpFileItem);

                        MapPinAdd(tvpFileItem);

                        isDone=true;
                        // The break leaves the foreach right after Insert, before the enumerator
                        // moves on over a collection that has changed, which standard .NET
                        // collections reject with an exception.
                        break;
                    }
                    i++;
                }
                if (isDone == false)
                {
                    _LocalFiles.Add(tvpFileItem);
                    MapPinAdd(tvpFileItem);
                }

                // The combo is searched after DoChartButtonClicked. If several entries share the
                // name the last one wins, and with no match the selection falls back to index 0.
                DoChartButtonClicked();

                int n = 0;
                int selindex = 0;
                foreach (TvpGraphFileItem gi in GraphComboFileList)
                {
                    if (gi.sFileName == sVP2FileName)
                    {
                        selindex = n;
                    }
                    n++;
                }

                GraphComboFile.SelectedIndex = selindex;
            }
        }

        //
        // Download Complete Thumbnail Clicked
        //
        private void btnThumbnail_Click(object sender, RoutedEventArgs e)
        {
            this.MainTabView.SelectedIndex = 5;
        }



        //
        // Check Download Status
        //
        public bool DownloadWithAck()
        {
            // Returns true only when the enhanced toggle is explicitly unchecked. A null IsChecked
            // is not equal to false, so it returns false, the same as a checked toggle.
            bool ret = false;
            if(this.ToggleEnhancedDownload.IsChecked==false)
            {
                ret = true;
            }

            return ret;
        }

        //
        // Download Method has Changed
        //
        private void DownloadToggleChanged(object sender, RoutedEventArgs e)
        {
            // Stores "1" when the toggle is checked and "0" otherwise, a null state included,
            // under DownloadMethodToggle.
            string sSave = "0";
            if (this.ToggleEnhancedDownload.IsChecked == true)
            {
                sSave = "1";
            }
            TvpModelMaster.Instance.vpDB.SaveValueInIniFile("DownloadMethodToggle", sSave);

        }

        //
        // Show Download Method Option?
        //
        public void SetDownloadToggleVisible(bool IsVisible)
        {
            if (IsVisible)
            {
                pnlDownloadMethodOption.Visibility = Visibility.Visible;
            }
            else
            {
                pnlDownloadMethodOption.Visibility = Visibility.Collapsed;
            }
        }

        //
        // Enable Download and Robot Buttons
        //
        public void SetDownloadAndRobotEnabled(bool IsEnabled)
        {
            this.btnDownload.IsEnabled = IsEnabled;
            this.btnRobot.IsEnabled = IsEnabled;
        }


        private void MainFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The window and the serial object each keep their own closing flag, and both are set
            // before any placement is written.
            bFormClosing = true;


            TvpModelMaster.Instance.vpSerial.bFormClosing = true;
            //
            // Save Position
            //
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                // Save the bounds that the WPF window will have when it is restored to normal.
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormTop", this.RestoreBounds.Top.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormLeft", this.RestoreBounds.Left.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormHeight", this.RestoreBounds.Height.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormWidth", this.RestoreBounds.Width.ToString());
                // FormMax records the state on its own, because in both branches the saved bounds
                // are the normal-size bounds.
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormMax", "Y");
            }
            else
            {
                // Save the WPF window in the normal state.
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormTop", this.Top.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormLeft", this.Left.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormHeight", this.Height.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormWidth", this.Width.ToString());
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("FormMax", "N");
            }
        }

        private void DoFormLocation(object sender, EventArgs e)
        {
            // An empty RestoreFormMax opens the window maximized, the same as "Y"; any other value
            // gives the normal state.
            if (RestoreFormMax == "")
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                if (RestoreFormMax == "Y")
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
            }
        }



        private void CheckLatestVersion()
        {
            // The request blocks the calling thread until the service answers. Any exception, such
            // as a network error, a short reply or a failed number parse, lands in the empty catch
            // and leaves the alerts as they were.
            string url = "https://updates.example/checkversno2.php?Resource=59&Msg=Y";
            string ServerVers = "";
            try
            {
                HttpWebResponse webResponse = (HttpWebResponse)WebRequest.Create(url).GetResponse();

                //
                // Read Response Data
                //
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    Stream st = webResponse.GetResponseStream();
                    StreamReader sr = null;
                    //
                    // No code page given, use the default encoding
                    //
                    if (string.IsNullOrWhiteSpace(webResponse.CharacterSet))
                    {
                        sr = new StreamReader(st);
                    }
                    else
                    {
                        sr = new StreamReader(st, Encoding.GetEncoding(webResponse.CharacterSet));
                    }
                    ServerVers = sr.ReadToEnd();
                    //Close the response object
                    webResponse.Close();
                    //Close the stream reader
                    sr.Close();
                }
                // If the status was not OK, ServerVers stays empty, the tag test fails and nothing
                // is shown. Otherwise the trimmed text between the first <body> and the next
                // </body> is split on commas. Field 0 is the version ID used for the download,
                // field 1 is the dotted version number, field 2 is not read, and fields 3 onward
                // hold the customer message.
                string startTag = "<body>";
                string endTag = "</body>";

                if (ServerVers.Contains(startTag) && ServerVers.Contains(endTag))
                {
                    int startIndex = ServerVers.IndexOf(startTag, 0) + startTag.Length;
                    int endIndex = ServerVers.IndexOf(endTag, startIndex);
                    string s = ServerVers.Substring(startIndex, endIndex - startIndex);


                    s = s.Trim();
                    string[] sVers = s.Split(',');

                    NewVersId = sVers[0];

                                string AllCustomerMsg = "";
                                // The message fields are joined again with ", " because the comma
                                // split also broke up the message; then '|' separates one message
                                // per language. Example: fields "Hi" and "all|Salut" join to "Hi,
                                // all|Salut", and LanguageId 2 picks "Salut".
                                for (int i = 3; i < sVers.Length; i++)
                                {
                                    if (AllCustomerMsg.Length > 0)
                                    {
                                        AllCustomerMsg += ", ";
                                    }
                                    AllCustomerMsg += sVers[i];
                                }
                                string[] sSplitCM = AllCustomerMsg.Split('|');

                                //
                                // Which message is it?
                                //
                                string sCustomerMsg = "";
                                // LanguageId counts from 1, and a language beyond the supplied
                                // messages gets an empty message.
                                if (sSplitCM.Length >= TvpModelMaster.Instance.vpDB.LanguageId)
                                {
                                    sCustomerMsg = sSplitCM[TvpModelMaster.Instance.vpDB.LanguageId - 1];
                                }
                                else
                                {
                                    sCustomerMsg = "";
                                }
                                //
                                // Check server message against stored message
                                //
                                string msgLastSaved = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CustomerMsg");
                                string msgLastSavedDisp = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CustomerMsgDisplay");
                                // A message that differs from the one last stored is always shown,
                                // whatever CustomerMsgDisplay holds. An unchanged message is shown
                                // only when CustomerMsgDisplay is "Yes". The stored message is
                                // updated only when it is shown, and all of this happens before
                                // and apart from the version comparison.
                                if (msgLastSaved != sCustomerMsg)
                                {
                                    msgLastSaved = sCustomerMsg;
                                    msgLastSavedDisp = "Yes";
                                }
                                //
                                // Display or not?
                                //
                                if (msgLastSavedDisp == "Yes")
                                {
                                    this.CustomerMsg.Text = msgLastSaved;
                                    this.InfoHeader.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-4005");
                                    this.CMNoMore.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4005");
                                    this.StartupCustomerMessage.Visibility = Visibility.Visible;

                                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CustomerMsg", msgLastSaved);
                                }

                    int[] serverVersNo = sVers[1].Split('.').Select(x => Int32.Parse(x)).ToArray();
                    int[] appVersNo = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.').Select(x => Int32.Parse(x)).ToArray();

                    if (serverVersNo[0] > appVersNo[0]
                    || (serverVersNo[0] == appVersNo[0] && serverVersNo[1] > appVersNo[1])
                    || (serverVersNo[0] == appVersNo[0] && serverVersNo[1] == appVersNo[1] && serverVersNo[2] > appVersNo[2])
                    || (serverVersNo[0] == appVersNo[0] && serverVersNo[1] == appVersNo[1] && serverVersNo[2] == appVersNo[2] && serverVersNo[3] > appVersNo[3])
                    )
                    {



                        //
                        // New Software Version Is Available
                        //
                        // Should we display the message, or has it been disabled?
                        //

                        bool DoDisplay = false;
                        // An unset value or "Always" shows the alert. "After" shows it only once
                        // today's date is strictly later than the saved date, which is stored in
                        // round-trip "O" format. Any other value, or "After" with no saved date,
                        // keeps the alert hidden.
                        string CheckLatestVers = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CheckLatestVers");
                        if (CheckLatestVers == "")
                        {
                            DoDisplay = true;
                        }
                        if (CheckLatestVers == "Always")
                        {
                            DoDisplay = true;
                        }

                        if (CheckLatestVers == "After")
                        {
                            string sVal = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CheckLatestVersDate");
                            if (sVal != "")
                            {
                                //
                                // Is today after the saved date?
                                //
                                DateTime dt4 = DateTime.ParseExact(sVal, "O", System.Globalization.CultureInfo.InvariantCulture);
                                if (DateTime.Now.Date > dt4)
                                {
                                    DoDisplay = true;
                                }
                            }
                        }

                        if (DoDisplay == true)
                        {
                                //
                                // Display Hyperlink to Download Website
                                //
                                NewVersLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3020");
                                NewVersLabel3.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3021");
                                NewVersionAlert.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void DownloadNVYesClicked(object sender, RoutedEventArgs e)
        {
            this.NewVersionAlert.Visibility = Visibility.Collapsed;
            // The version ID from field 0 of the server reply is added to the download address and
            // passed to Process.Start.
            Process.Start(@"https://updates.example/DoDownloadFile.php?Version=" + NewVersId);
        }

        private void DownloadNVNoClicked(object sender, RoutedEventArgs e)
        {
            this.NewVersionAlert.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns "Y" or "N"; a null IsChecked counts as "N", as in the other Y/N getters below.
        /// </summary>
        public string GetWinchSendMsg()
        {
            string ret = "";
            if (WinchSendMsg.IsChecked==true)
            {
                ret = "Y";
            }
            else
            {
                ret = "N";
            }
            return ret;
        }

        public string GetWinchPort()
        {
            // Returns the text as typed. The start button checks it only when winch messages are
            // on.
            return WinchPort.Text;
        }

        public string AutoKongsbergUDP()
        {
            string ret = "N";
            if (this.checkBoxUDPKongsberg.IsChecked == true)
            {
                ret = "Y";
            }
            return ret;
        }

        public string GetWinchPause()
        {
            return WinchPause.Text;
        }

        public string GetWinchMsg()
        {
            return WinchMsg.Text;
        }

        public string GetWinchAppendSerialNo()
        {
            string ret;
            if (WinchAppendSerialNo.IsChecked==true)
            {
                ret = "Y";
            }
            else
            {
                ret = "N";
            }
            return ret;
        }

        public string GetWinchAppendDepth()
        {
            string ret;
            if (WinchAppendDepth.IsChecked==true)
            {
                ret = "Y";
            }
            else
            {
                ret = "N";
            }
            return ret;
        }

        public string GetWinchSeperator()
        {
            return WinchSeperator.Text;
        }

        public string GetWinchEndMarker()
        {
            return WinchEndMarker.Text;
        }


        public void Interrupted()
        {
            InterruptedPanel.Visibility = Visibility.Visible;
        }

        public void NotInterrupted()
        {
            // Hidden rather than Collapsed, so the panel keeps its space in the layout and nothing
            // moves when it appears again.
            InterruptedPanel.Visibility = Visibility.Hidden;
        }


        private void btnDoDeleteAllClicked(object sender, RoutedEventArgs e)
        {
            // This only shows the confirmation panel with localized text; the card is cleared from
            // ClearSDCardYesClicked.
            ClearSDCardConfirmationLabelTextBlock.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3066");
            ClearSDCardConfirmationYes.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-91");
            ClearSDCardConfirmationNo.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-92");
            ClearSDCardConfirmation.Visibility = Visibility.Visible;
        }

        private void ClearSDCardYesClicked(object sender, RoutedEventArgs e)
        {

            this.ClearSDCardConfirmation.Visibility = Visibility.Collapsed;

            // The busy message appears first. The helper's script file, procedure, sub-procedure
            // and next step, here step 10, are all set before RunFunction_None starts the run.
            BusyOn(TvpModelMaster.Instance.vpUtility.getMsg("M-3067"));

            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "ClearSDCard";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "ClearSDCard";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Download", "ClearSDCard");       // Download

        }

        private void ClearSDCardNoClicked(object sender, RoutedEventArgs e)
        {
            this.ClearSDCardConfirmation.Visibility = Visibility.Collapsed;
        }


        public void HideSleepButton()
        {
            this.btnBTLPM.Visibility = Visibility.Collapsed;
            // Each sleep button method changes the button and its matching flag together, so
            // bSleepAvailable and bSleepEnabled follow its visibility and enabled state.
            bSleepAvailable = false;
        }

        public void ShowSleepButton()
        {
            this.btnBTLPM.Visibility = Visibility.Visible;
            bSleepAvailable = true;
        }

        public void EnableSleepButton()
        {
            this.btnBTLPM.IsEnabled = true;
            bSleepEnabled = true;
        }

        public void DisableSleepButton()
        {
            this.btnBTLPM.IsEnabled = false;
            bSleepEnabled = false;
        }


        private void btnBTLPSM_Click(object sender, RoutedEventArgs e)
        {
            // As with clearing the card, the helper fields are filled before the run starts, here
            // at step 20.
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Settings";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "DoLPSM";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "DoLPSM";
            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "20";
            TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Settings", "DoLPSM");
        }

        public int GetDebug1()
        {
            // Each debug getter returns 1 when its checkbox is ticked and 0 otherwise, a null
            // state included.
            int ret = 0;
            if (debug1.IsChecked == true)
            {
                ret = 1;
            }
            return ret;
        }
        public int GetDebug2()
        {
            int ret = 0;
            if (debug2.IsChecked == true)
            {
                ret = 1;
            }
            return ret;
        }
        public int GetDebug3()
        {
            int ret = 0;
            if (debug3.IsChecked == true)
            {
                ret = 1;
            }
            return ret;
        }



        private void DoDebug1(object sender, RoutedEventArgs e)
        {
            debug1Detail("e4bdal'amour du chien e4b896e7958c");
            debug1Detail("48656 狗的爱 26c64");
            debug1Detail("Hello World");
        }


        private void debug1Detail(string sString)
        {
            throw new InvalidOperationException("");
        }


        private void DoDebug2(object sender, RoutedEventArgs e)
        {
            DebugSalinity(12.329, 1471.137, 16);
            DebugSalinity(13.473, 1466.896, 15.322);
            DebugSalinity(13.801, 1465.695, 14.957);
        }


        private void AboutCloseClicked(object sender, RoutedEventArgs e)
        {
            this.AboutBox.Visibility = Visibility.Collapsed;
        }
    }
}
