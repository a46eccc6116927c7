/*
 * A dialog for choosing the instrument to connect to and showing its serial settings. The caller
 * fills TheInstruments and sets the shown texts through the Upd setters. Choosing an instrument in
 * ConnectInstrument copies that family's baud rate, data bits, parity, stop bits and flow control
 * into their combos, and its character delay into ConnectChar. It also records the family's ID and
 * acknowledgement leftover for the caller to read. Any button ends the dialog and records its
 * name.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for Connect.xaml: the port and serial settings of the instrument to
    /// connect to. Choosing an instrument fills its family's settings from instrument_lu_family.
    /// </summary>
    public partial class Connect : Window
    {
        /// <summary>
        /// Must be in the same order as ConnectInstrument's items, because InstrumentChanged maps
        /// SelectedIndex straight into this list.
        /// </summary>
        public List<dbR_instrument_lu_family> TheInstruments { get; set; }
        public int ConnectAckLeft { get; set; }
        /// <summary>
        /// Stays "" until an instrument is chosen; afterwards it holds the chosen family's ID as
        /// text.
        /// </summary>
        public string LastFamilyID { get; set; } = "";
        /// <summary>
        /// Holds the x:Name of the button that ended the dialog, or "" if none was clicked.
        /// </summary>
        public string theButtonThatWasClicked { get; set; } = "";

        public Connect()
        {
            InitializeComponent();
            // CenterOwner needs an owner; without one the modal dialog can also end up behind the
            // (then disabled) main window.
            Window main = Application.Current?.MainWindow;
            // No owner is set when there is no main window, when this dialog is itself the main
            // window, or when the main window is hidden.
            if (main != null && main != this && main.IsVisible)
            {
                Owner = main;
            }
        }

        /// <summary>
        /// These setters let the caller put its own text, for example translated text, on the
        /// labels (Text) and on the options and buttons (Content).
        /// </summary>
        public void UpdcntInstrumentLbl(string sText) { cntInstrumentLbl.Text = sText; }
        public void UpdcntComPortLbl(string sText) { cntComPortLbl.Text = sText; }
        public void UpdcntBaudLbl(string sText) { cntBaudLbl.Text = sText; }
        public void UpdcntDataBitLbl(string sText) { cntDataBitLbl.Text = sText; }
        public void UpdcntParityLbl(string sText) { cntParityLbl.Text = sText; }
        public void UpdcntStopBitsLbl(string sText) { cntStopBitsLbl.Text = sText; }
        public void UpdcntFlowControlLbl(string sText) { cntFlowControlLbl.Text = sText; }
        public void UpdcntCharDelayLbl(string sText) { cntCharDelayLbl.Text = sText; }
        public void UpdcntCBNone(string sText) { cntCBNone.Content = sText; }
        public void UpdcntCBOdd(string sText) { cntCBOdd.Content = sText; }
        public void UpdcntCBEven(string sText) { cntCBEven.Content = sText; }
        public void UpdcntCB2None(string sText) { cntCB2None.Content = sText; }
        public void UpdcntCB2XonXoff(string sText) { cntCB2XonXoff.Content = sText; }
        public void UpdcntCB2RTS(string sText) { cntCB2RTS.Content = sText; }
        public void UpdcntCB2RTSXOXO(string sText) { cntCB2RTSXOXO.Content = sText; }
        public void UpdbtnConnectOK(string sText) { btnConnectOK.Content = sText; }
        public void UpdbtnConnectCancel(string sText) { btnConnectCancel.Content = sText; }
        public void UpdbtnNoInstrument(string sText) { btnNoInstrument.Content = sText; }

        private void InstrumentChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing when no list is set, when nothing is selected (-1), or when the combo
            // has more items than there are families.
            if (TheInstruments == null || ConnectInstrument.SelectedIndex < 0 || ConnectInstrument.SelectedIndex >= TheInstruments.Count)
            {
                return;
            }
            dbR_instrument_lu_family theInstrument = TheInstruments[ConnectInstrument.SelectedIndex];
            SelectItem(ConnectBaud, theInstrument.baud);
            SelectItem(ConnectData, theInstrument.databits);
            SelectItem(ConnectParity, theInstrument.parity);
            SelectItem(ConnectStop, theInstrument.stopbits);
            SelectItem(ConnectFlow, theInstrument.flowcontrol);
            // The character delay is copied as free text rather than matched against combo items.
            ConnectChar.Text = theInstrument.charDelay;
            ConnectAckLeft = theInstrument.DownloadAckBytesLeftOver;
            LastFamilyID = theInstrument.ID.ToString();
        }

        /// <summary>
        /// Parity and flow control items keep their English word in Tag, since their shown text is
        /// translated; the other items are matched on their text.
        /// </summary>
        private static void SelectItem(ComboBox theCombo, string sValue)
        {
            // The loop does not stop at the first match, so the last matching item wins; if
            // nothing matches, the combo keeps its earlier selection.
            foreach (ComboBoxItem theItem in theCombo.Items)
            {
                if ((theItem.Tag ?? theItem.Content).ToString() == sValue)
                {
                    theCombo.SelectedItem = theItem;
                }
            }
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            theButtonThatWasClicked = ((Button)sender).Name;
            // Every button except Cancel, including btnNoInstrument, gives true, so the caller
            // must check theButtonThatWasClicked to tell OK from No Instrument.
            DialogResult = theButtonThatWasClicked != "btnConnectCancel";
        }
    }
}
