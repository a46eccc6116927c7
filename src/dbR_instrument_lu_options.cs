/*
 * Row returned by GetInstrumentCode: option position, value and translated text.
 */
using System.Resources;

namespace zenvaRex {
    public class dbR_instrument_lu_options {
        public int codePos { get; set; }
        public string codeVal { get; set; }
        public string TheMessage { get; set; }
    }
}
