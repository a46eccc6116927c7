/*
 * A settings dialog that fills its controls from localized messages and saved ini values when
 * constructed, and writes them back when OK passes validation. On open it lists countries for
 * choosing the language, rebuilds the GPS COM port combo from the serial ports currently present,
 * and restores the saved version-check mode, its date and the copied-graph and GPS options. The OK
 * handler checks the input, saves every value with SaveValueInIniFile and then pushes the GPS
 * settings into the main window. The instrument tab's content is built by running the "Settings"
 * script's ReadSettingsFromInstrument into the InstSettings panel, or by a bold notice when no
 * instrument family is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for SettingsScreen.xaml
    /// </summary>
    public partial class SettingsScreen : Window
    {
        /// <summary>
        /// Holds the notice shown on the instrument tab when no instrument family is set; a new
        /// TextBlock replaces it each time that case is hit.
        /// </summary>
        private TextBlock theNotice;

        private System.Collections.ObjectModel.ObservableCollection<ACountry> countryList;

        /// <summary>
        /// The list view gets this collection as its ItemsSource during construction, so assigning
        /// a new collection here later does not change what the list view shows.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ACountry> SSCountryList
        {
            get { return countryList; }
            set { countryList = value; }
        }

        public SettingsScreen()
        {
            // Must run first, because the named controls used below are only created by
            // InitializeComponent.
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            SystemTab.Header = TvpModelMaster.Instance.vpUtility.getMsg("M-112");
            InstrumentTab1.Header = TvpModelMaster.Instance.vpUtility.getMsg("M-30");

            this.sectionTitle.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3101");
            this.sectionTitle2.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3102");
            this.sectionTitle4.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3266");
            this.CBGraphCopied.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3267");
            this.sectionTitle5.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3268");
            this.sectionTitle6.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-4004");
            this.CBExternalGPS.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3269");
            this.EdtExternalGPSPortLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3270");
            this.EdtGPSBaudLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3271");
            this.EdtGPSNMEAIdLabel.Text = TvpModelMaster.Instance.vpUtility.getMsg("M-3272");
            this.NSWAlways.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3103");
            this.NSWNever.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3104");
            this.NSWAfter.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3105");
            this.sectionTitle3.Content = TvpModelMaster.Instance.vpUtility.getMsg("M-3106");
            this.Title = TvpModelMaster.Instance.vpUtility.getMsg("M-3107");

            // Shows the saved "CustomerMsg" ini value as read; an empty value leaves the text
            // empty.
            LastInfoMsg.Text = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CustomerMsg");

            SSCountryList = new System.Collections.ObjectModel.ObservableCollection<ACountry>();

            // The countries are copied into the observable collection so the list view is bound to
            // an ObservableCollection rather than to the returned List.
            List<ACountry> countries = TvpModelMaster.Instance.vpDB.GetCountries();

            foreach (ACountry country in countries)
            {
                SSCountryList.Add(country);
            }

            LanguageSelection.Visibility = Visibility.Visible;
            lvSSCountries.ItemsSource = SSCountryList;

            // An empty "Language" value leaves no country selected, and OK then stops with message
            // M-3007. A value that is not an integer makes Convert.ToInt32 throw.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("Language") != "")
            {
                int nLanguageId = Convert.ToInt32(TvpModelMaster.Instance.vpDB.GetValueFromIniFile("Language"));

                // The loop does not stop at the first match, so if two countries share an Id_cntry
                // the later one ends up selected.
                for (int z = 0; z < SSCountryList.Count; z++)
                {
                    if (SSCountryList[z].Id_cntry == nLanguageId)
                    {
                        lvSSCountries.SelectedItem = SSCountryList[z];
                    }
                }
            }

            String checkVers = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CheckLatestVers");

            String checkNewVersDate = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("CheckLatestVersDate");

            if (checkNewVersDate != "")
            {
                // "O" is the round-trip format that the OK handler uses when saving this value, so
                // the two stay compatible; text in any other format makes ParseExact throw.
                DateTime date = DateTime.ParseExact(checkNewVersDate, "O", CultureInfo.InvariantCulture);
                CheckNewVersAfter.SelectedDate = date;
            }
            else
            {
                // With no saved date the picker defaults to midnight one week from today, for
                // example the 8th when opened on the 1st.
                CheckNewVersAfter.SelectedDate = DateTime.Now.AddDays(7).Date;
            }
            // The picker is enabled only when "After" is the saved option below; CheckAfterEnabled
            // keeps it in step with later clicks.
            CheckNewVersAfter.IsEnabled = false;

            // Any value other than the three expected ones leaves every option unchecked; OK then
            // writes no CheckLatestVers value and the old one remains.
            if (checkVers == "Always")
            {
                NSWAlways.IsChecked = true;
            }
            if (checkVers == "Never")
            {
                NSWNever.IsChecked = true;
            }
            if (checkVers == "After")
            {
                NSWAfter.IsChecked = true;
                CheckNewVersAfter.IsEnabled = true;
            }
            // The ini value and the checkbox have opposite meanings: "yes" means hide the message
            // box, so the box is unchecked; any other value, including empty, checks it.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("HideCopiedMsgBox") == "yes")
            {
                CBGraphCopied.IsChecked = false;
            }
            else
            {
                CBGraphCopied.IsChecked = true;
            }

            // Only the exact value "yes" turns the external GPS on; empty or any other text leaves
            // it off.
            if (TvpModelMaster.Instance.vpDB.GetValueFromIniFile("ExternalGPSInd") == "yes")
            {
                CBExternalGPS.IsChecked = true;
            }
            else
            {
                CBExternalGPS.IsChecked = false;
            }

            string lastSelection = "";
            // If the combo already has items, the text it shows is preferred as the selection;
            // otherwise the saved "GPSComPort" is used.
            if (CmbExternalGPSComPort.Items.Count > 0)
            {
                lastSelection = CmbExternalGPSComPort.Text;
            }

            if (lastSelection == "")
            {
                lastSelection = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSComPort");
            }
            // The items are rebuilt from the ports that exist now. If the remembered port is
            // absent nothing is selected, and OK with external GPS on then reports M-3234.
            CmbExternalGPSComPort.Items.Clear();
            foreach (string comPort in SerialPort.GetPortNames())
            {
                CmbExternalGPSComPort.Items.Add(comPort);
                if (lastSelection == comPort)
                {
                    // The item just added is the last one, so its index is Count - 1.
                    CmbExternalGPSComPort.SelectedIndex = CmbExternalGPSComPort.Items.Count - 1;
                }
            }
            EdtGPSBaud.Text = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSBaud");
            EdtGPSNMEAId.Text = TvpModelMaster.Instance.vpDB.GetValueFromIniFile("GPSNMEAId");

            // The NMEA combo is editable and has no items, so the index is looked up among the
            // base sentences, as at start (-1 when the text is not one of them).
            TvpModelMaster.Instance.mainWindow.ExternalGpsChosenNmeaStringIndex = Array.IndexOf(TvpModelMaster.Instance.mainWindow.ExternalGpsBaseNmeaStrings, EdtGPSNMEAId.Text);

        }

        /// <summary>
        /// Tab index 0 is the system tab and 1 is the instrument tab, as in the handlers below.
        /// </summary>
        private void btnSoftwareSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsTabView.SelectedIndex = 0;
        }

        private void btnInstrumentSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsTabView.SelectedIndex = 1;
        }

        /// <summary>
        /// Selects the instrument tab and builds its content the same way SettingsTabChanged does,
        /// without depending on a tab selection event.
        /// </summary>
        private void ShowInstrumentTab(object sender, RoutedEventArgs e)
        {
            SettingsTabView.SelectedIndex = 1;

            // Clearing first keeps earlier notices or script output from piling up when the tab is
            // shown again.
            InstSettings.Children.Clear();

            // An empty family id means there is no instrument to read settings from, so message 33
            // is shown and no script runs.
            if (TvpModelMaster.Instance.vpScriptEngine.instrumentFamilyId == "")
            {
                theNotice = new TextBlock();
                theNotice.TextWrapping = TextWrapping.WrapWithOverflow;
                theNotice.Text = TvpModelMaster.Instance.vpDB.GetMessage(33, false);

                theNotice.FontWeight = FontWeights.Bold;

                theNotice.VerticalAlignment = VerticalAlignment.Stretch;
                theNotice.HorizontalAlignment = HorizontalAlignment.Center;

                InstSettings.Children.Add(theNotice);

                return;
            }
            else
            {
                // The helper gets its target panel and procedure names before the run, so these
                // assignments have to come before RunFunction_None.
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Settings";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.componentStackLayout = this.InstSettings;
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "ReadSettingsFromInstrument";
                TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "ReadSettingsFromInstrument";

                TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Settings", "ReadSettingsFromInstrument");
            }
        }

        private void ShowSystemTab(object sender, RoutedEventArgs e)
        {
            SettingsTabView.SelectedIndex = 0;
        }

        /// <summary>
        /// Checks every input before saving anything. Each failed check shows its own message and
        /// clears validated, so one click can raise several messages, and nothing is saved unless
        /// all checks pass.
        /// </summary>
        private void SettingLanguageClickOK(object sender, RoutedEventArgs e)
        {

            bool validated = true;
            ACountry selectedLanguage = (ACountry)lvSSCountries.SelectedItem;

            if (selectedLanguage == null)
            {
                TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3007"));
                validated = false;
            }
            // Port, baud and NMEA are checked only when external GPS is on; when it is off they
            // are saved below exactly as entered.
            if (CBExternalGPS.IsChecked == true)
            {
                if (CmbExternalGPSComPort.SelectedItem == null)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3234"));
                    validated = false;
                }
                else
                {
                    // The chosen port is passed with an empty second argument, and only the
                    // returned string "Error" fails this check.
                    if (TvpModelMaster.Instance.mainWindow.checkGPSAndInstrumentOnDifferentComPorts(CmbExternalGPSComPort.Text, "") == "Error")
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3254"));
                        validated = false;
                    }
                }
                if (EdtGPSBaud.Text.Length == 0)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3240"));
                    validated = false;
                }
                else
                {
                    Int32 baud;
                    // "9600" passes, while "96OO" or a number above Int32.MaxValue fails TryParse
                    // and shows M-3241.
                    if (!Int32.TryParse(EdtGPSBaud.Text, out baud))
                    {
                        TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3241"));
                        validated = false;
                    }
                }
                if (EdtGPSNMEAId.Text.Length == 0)
                {
                    TvpModelMaster.Instance.vpUtility.DoErrorMessage(TvpModelMaster.Instance.vpUtility.getMsg("M-3235"));
                    validated = false;
                }
            }

            if (validated == true)
            {
                // The new language takes effect at once and DoLanguageChange runs before the other
                // values are saved.
                TvpModelMaster.Instance.vpDB.LanguageId = selectedLanguage.Id_cntry;

                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("Language", selectedLanguage.Id_cntry.ToString());

                TvpModelMaster.Instance.mainWindow.DoLanguageChange();

                // If no option is checked, no CheckLatestVers value is written and the old one
                // remains.
                if (NSWAlways.IsChecked == true)
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CheckLatestVers", "Always");
                }
                if (NSWNever.IsChecked == true)
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CheckLatestVers", "Never");
                }
                if (NSWAfter.IsChecked == true)
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CheckLatestVers", "After");
                }
                // Inverted mapping again: a checked box means the message box is shown, so "no" is
                // stored for HideCopiedMsgBox.
                if (CBGraphCopied.IsChecked == true)
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("HideCopiedMsgBox", "no");
                }
                else
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("HideCopiedMsgBox", "yes");
                }
                // A cleared DatePicker saves the default the dialog opens with, one week from
                // today. The date is saved even when "After" is not the chosen option.
                DateTime chooseDate = CheckNewVersAfter.SelectedDate ?? DateTime.Now.AddDays(7).Date;
                // Saved in the round-trip "O" format that the constructor parses with ParseExact.
                String stDate = chooseDate.ToString("O", CultureInfo.InvariantCulture);
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("CheckLatestVersDate", stDate);

                if (CBExternalGPS.IsChecked == true)
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExternalGPSInd", "yes");
                }
                else
                {
                    TvpModelMaster.Instance.vpDB.SaveValueInIniFile("ExternalGPSInd", "no");
                }

                // These three are saved whether or not external GPS is on, so the fields come back
                // as they were next time.
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("GPSComPort", CmbExternalGPSComPort.Text);
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("GPSBaud", EdtGPSBaud.Text);
                TvpModelMaster.Instance.vpDB.SaveValueInIniFile("GPSNMEAId", EdtGPSNMEAId.Text);

                int baud;
                // The result of TryParse is ignored; baud is only used when external GPS is on,
                // and in that case the text has already passed the same parse.
                int.TryParse(EdtGPSBaud.Text, out baud);
                if (CBExternalGPS.IsChecked == true)
                {
                    TvpModelMaster.Instance.mainWindow.ExternalGPSInd = "yes";
                    TvpModelMaster.Instance.mainWindow.ExternalGpsBaud = baud;
                    TvpModelMaster.Instance.mainWindow.ExternalGpsComPort = CmbExternalGPSComPort.Text;
                    TvpModelMaster.Instance.mainWindow.ExternalGpsNmea = EdtGPSNMEAId.Text;
                    // Array.IndexOf gives -1 when the text is not one of the base NMEA strings,
                    // for example a custom id typed into the editable combo.
                    TvpModelMaster.Instance.mainWindow.ExternalGpsChosenNmeaStringIndex = Array.IndexOf(TvpModelMaster.Instance.mainWindow.ExternalGpsBaseNmeaStrings, EdtGPSNMEAId.Text);

                    // The main window's GPS fields are all set before OpenSerialPort,
                    // CheckInstrumentAndExternalGPS and ExternalGPSVisible are called.
                    TvpModelMaster.Instance.mainWindow.OpenSerialPort("N");

                    TvpModelMaster.Instance.mainWindow.CheckInstrumentAndExternalGPS();
                    TvpModelMaster.Instance.mainWindow.ExternalGPSVisible("Y");
                }
                else
                {
                    TvpModelMaster.Instance.mainWindow.ExternalGPSInd = "no";
                }

                // Setting DialogResult to true tells a caller that used ShowDialog that OK
                // succeeded.
                DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Returns 0 for text that does not parse, since TryParse sets its out value to 0 on
        /// failure: "42" gives 42, "abc" gives 0.
        /// </summary>
        private int StrToInt(string text)
        {
            int result;
            int.TryParse(text, out result);

            return result;
        }

        /// <summary>
        /// Hides the busy indicator that BusyOn showed; both are internal so other classes in the
        /// assembly can call them.
        /// </summary>
        internal void BusyOff()
        {
            this.BusyInd.BusyOff();
        }

        internal void BusyOn(string sMsg)
        {
            // Z-index 9999 puts the busy indicator above the other children of its panel before
            // the message is set and it is shown.
            Panel.SetZIndex(this.BusyInd, 9999);
            this.BusyInd.SetMessage(sMsg);
            this.BusyInd.BusyOn();
        }

        /// <summary>
        /// Enables the date picker only while "After" is checked, so the date can be edited just
        /// for that option.
        /// </summary>
        private void CheckAfterEnabled(object sender, RoutedEventArgs e)
        {
            if (NSWAfter.IsChecked == true)
            {
                CheckNewVersAfter.IsEnabled = true;
            }
            else
            {
                CheckNewVersAfter.IsEnabled = false;
            }
        }

        /// <summary>
        /// Moves the selection to the system tab so a disabled instrument tab is not left as the
        /// shown page.
        /// </summary>
        public void DisableInstTab()
        {
            InstrumentTab1.IsEnabled = false;
            SystemTab.IsSelected = true;
        }
        /// <summary>
        /// Enables the instrument tab and selects it, the reverse of DisableInstTab.
        /// </summary>
        public void EnableInstTab()
        {
            InstrumentTab1.IsEnabled = true;
            InstrumentTab1.IsSelected = true;
        }
        
        private void SettingsTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // first the selection changed is fired which sets all values, then every following changed event will be fired by the tab control
            // with a source-object, so we can stop from executing the code before everything was set correctly
            if (e.Source is TabControl)
            {
                // Only the instrument tab is rebuilt here; selecting the system tab does nothing
                // more.
                if (InstrumentTab1.IsSelected == true)
                {
                    // Cleared for the same reason as in ShowInstrumentTab, so content is not added
                    // a second time when the tab is reselected.
                    InstSettings.Children.Clear();

                    // The same empty-family check as in ShowInstrumentTab: message 33 is shown
                    // instead of running the settings script.
                    if (TvpModelMaster.Instance.vpScriptEngine.instrumentFamilyId == "")
                    {
                        theNotice = new TextBlock();
                        theNotice.TextWrapping = TextWrapping.WrapWithOverflow;
                        theNotice.Text = TvpModelMaster.Instance.vpDB.GetMessage(33, false);

                        theNotice.FontWeight = FontWeights.Bold;

                        theNotice.VerticalAlignment = VerticalAlignment.Stretch;
                        theNotice.HorizontalAlignment = HorizontalAlignment.Center;

                        InstSettings.Children.Add(theNotice);

                        return;
                    }
                    else
                    {
                        // The helper is pointed at InstSettings and the procedure names before
                        // RunFunction_None, as in ShowInstrumentTab.
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Settings";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.componentStackLayout = this.InstSettings;
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "ReadSettingsFromInstrument";
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "ReadSettingsFromInstrument";

                        TvpModelMaster.Instance.vpScriptEngine.RunFunction_None("Settings", "ReadSettingsFromInstrument");
                    }
                    return;
                }

            }
        }

    }
}
