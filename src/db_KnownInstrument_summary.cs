/*
 * Row filled by GetAllKnownInstruments, with property names matching that query's column aliases.
 */
using System.Resources;

namespace zenvaRex {
    public class db_KnownInstrument_summary {
        public string InstSerial { get; set; }
        public string InstName { get; set; }
        public string InstCode { get; set; }
        public string Nickname { get; set; }
        public string AdDeviceName { get; set; }
        public string AdManuCompID { get; set; }
        public string AdService { get; set; }
    }
}
