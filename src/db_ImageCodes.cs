/*
 * One InstImages rule with up to three position/value tests; a position of -999 skips its test.
 * Rules are applied in Sequence order.
 */
using System.Resources;

namespace zenvaRex {
    public class db_ImageCodes {
        public int id { get; set; }
        public int FamilyCode { get; set; }
        public int Sequence { get; set; }
        public int Code1Pos { get; set; }
        public int Code1Val { get; set; }
        public int Code2Pos { get; set; }
        public int Code2Val { get; set; }
        public int Code3Pos { get; set; }
        public int Code3Val { get; set; }
    }
}
