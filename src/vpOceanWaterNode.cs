/*
 * Defines plain data holders for a country entry and a local file record, plus an in-memory cache
 * that maps integer IDs to image bytes. The cache keeps its entries in a private list:
 * AddImageToCache appends and FindImage scans, so no call order is required and no entry is ever
 * removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using MoonSharp.Interpreter;
using System.Security.Cryptography;
using MessageBox = System.Windows.MessageBox;
using System.Net.Sockets;

namespace zenvaRex
{
    public class ACountry
    {
        private int id_cntry;
        public int Id_cntry { get => id_cntry; set => id_cntry = value; }
        private string language_cntry;
        public string Language_cntry { get => language_cntry; set => language_cntry = value; }
        private byte[] flag_cntry;
        public byte[] Flag_cntry { get => flag_cntry; set => flag_cntry = value; }
        private string countryCode_cntry;
        private string english_cntry;
        public string English_cntry { get => english_cntry; set => english_cntry = value; }
        public string CountryCode_cntry { get => countryCode_cntry; set => countryCode_cntry = value; }
        public ACountry() { }
    }

    public class ALocalFile
    {
        public DateTime Created { get; set; }
        public double Latitude { get; set; }
        public double longitude { get; set; }
        public string Filename { get; set; }
        public string SiteInfo { get; set; }
        public string SiteInfoUnicode { get; set; }
        public byte[] ThumbNail { get; set; }
        public string ExtrasVal1 { get; set; }
        public string ExtrasVal2 { get; set; }
        public string ExtrasVal3 { get; set; }
        public int ExtrasID1 { get; set; }
        public int ExtrasID2 { get; set; }
        public int ExtrasID3 { get; set; }
        public string InstName { get; set; }
        public string NickName { get; set; }
        public string SerialNo { get; set; }
    }

    public class InstrumentImageCache
    {
        /// <summary>
        /// Unordered and unindexed, so each lookup costs a full pass over every entry.
        /// </summary>
        private List<InstrumentImageCacheItem> TheCache;

        public InstrumentImageCache()
        {
            TheCache = new List<InstrumentImageCacheItem>();
        }

        /// <summary>
        /// Visits every item without stopping at a match, so with duplicate IDs the last one added
        /// wins; returns null when the ID is absent or the cache is empty.
        /// </summary>
        public byte[] FindImage(int theID)
        {
            byte[] theResult = null;
            foreach (var item in TheCache)
            {
                if (item.id == theID)
                {
                    theResult = item.theImageSourceData;
                }
            }
            return theResult;
        }

        /// <summary>
        /// Appends without checking for an existing ID: adding ID 5 twice keeps both, and
        /// FindImage(5) then returns the second array.
        /// </summary>
        public void AddImageToCache(int theID, byte[] theImageSource)
        {
            InstrumentImageCacheItem theItem = new InstrumentImageCacheItem();
            theItem.id = theID;
            theItem.theImageSourceData = theImageSource;
            TheCache.Add(theItem);
        }

    }

    /// <summary>
    /// Internal, so callers outside the assembly see only IDs and byte arrays, never the entries.
    /// </summary>
    internal class InstrumentImageCacheItem
    {
        public int id { get; set; }
        public byte[] theImageSourceData { get; set; }
        public InstrumentImageCacheItem() { }
    }
}
