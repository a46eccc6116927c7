/*
 * Row shape for a downloaded file: its serial number, creation time, device, coordinates,
 * location, site text and image blob.
 */
using System;
using SQLite;

namespace zenvaRex {
    public class dbR_Files {
        public int SerNo { get; set; }
        public DateTime Created { get; set; }
        public int Device { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public string FileLocation { get; set; }
        public string SiteInfo { get; set; }
        public byte[] ImageBlob { get; set; }
    }
}
