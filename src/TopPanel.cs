/*
 * Holds the top panel's message text and instrument image and pushes both to the main window. The
 * text is one string of pieces separated by "#|#", each starting with a type letter; BuildHTML
 * rebuilds the window's topPanelMsgs list from it. A TopPanel can only be built once
 * TvpModelMaster.Instance has its database and main window, because the constructor shows message
 * 1 at once.
 */
using System;

namespace zenvaRex {
    public class TopPanel {
        public bool ImageDone { get; set; }

        /// <summary>
        /// Each piece starts with 'S' for a section header, 'H' for a heading, or any other letter
        /// for plain text.
        /// </summary>
        public string htmlChangeable { get; set; }

        public byte[] MainImage { get; set; }

        public string CurrentInstrument;
        public string CurrentInstrumentSerialNo;
        public bool languageChanged;

        public TopPanel() {
            languageChanged = false;
            DoTapBTMessage();
            ImageDone = false;
        }

        public void DoTapBTMessage() {
            htmlChangeable = "H" + TvpModelMaster.Instance.vpDB.GetMessage(1, false);
            BuildHTML();
        }
        /// <summary>
        /// Clears topPanelMsgs and adds one entry for each non-empty piece, dropping the type
        /// letter. Example: "HTitle#|#SPart#|#Xline" gives heading "Title", section header "Part"
        /// and plain "line"; a trailing "#|#" adds nothing.
        /// </summary>
        public void BuildHTML() {
            TvpModelMaster.Instance.mainWindow.topPanelMsgs.Clear();
            string[] messages = htmlChangeable.Split(new string[] { "#|#" }, StringSplitOptions.None);
            foreach (string msgbit in messages) {
                if (msgbit.Length > 0) {
                    TopPanelMsg topPanelMsg = new TopPanelMsg();
                    if (msgbit[0] == 'S') {
                        topPanelMsg.IsHeading = false;
                        topPanelMsg.IsSectionHeader = true;
                    }
                    else if (msgbit[0] == 'H') {
                        topPanelMsg.IsHeading = true;
                        topPanelMsg.IsSectionHeader = false;
                    }
                    else {
                        topPanelMsg.IsHeading = false;
                        topPanelMsg.IsSectionHeader = false;
                    }
                    topPanelMsg.ItemString = msgbit.Substring(1);
                    TvpModelMaster.Instance.mainWindow.topPanelMsgs.Add(topPanelMsg);
                }
            }
        }

        /// <summary>
        /// When no image rule matches, null is passed on to the window.
        /// </summary>
        public void UpdateInstrumentImage(string InstCode) {
            MainImage = TvpModelMaster.Instance.vpDB.getInstrumentImage(InstCode);
            TvpModelMaster.instance.mainWindow.UpdateInstImage(MainImage);
        }
    }

}
