/*
 * Row of instrument_lu_family as read by GetAllInstrumentsFromDB; the serial link settings are
 * held as strings.
 */
using System.Resources;

namespace zenvaRex {
    public class dbR_instrument_lu_family {
        public int ID { get; set; }
        public string Description { get; set; }
        public string baud { get; set; }
        public string stopbits { get; set; }
        public string parity { get; set; }
        public string databits { get; set; }
        public string flowcontrol { get; set; }
        public string charDelay { get; set; }
        public int DownloadAckBytesLeftOver { get; set; }
    }
}
