/*
 * Helpers for the rest of the app: CRC-16 checks over byte arrays, strings and memory streams, an
 * XOR checksum, hex and UTF-16 text conversions, number and ASCII tests, message and
 * instrument-option lookups through TvpModelMaster.Instance.vpDB, alert display, logging and
 * folder helpers. DoAByteCRC is the shared per-byte step, and CheckCRC, Checksum and
 * CheckMemoryStreamCRC all seed it with 0xFFFF and feed their bytes in order. A text of the form
 * "M-<id>" is resolved to a stored message by getMsg or getMsgWithNumber, and the alert methods
 * pass their text through the latter. Debug output is appended to OceanDebug.txt in the user's
 * Personal folder, and log lines to vpLog.txt under TvpPlatformSpecific.ThisDataLocation().
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;

namespace zenvaRex {
    public class TvpUtility {
        /// <summary>
        /// Keeps only the text before the first NUL character, so "ab\0cd" gives "ab".
        /// </summary>
        public string TrimAtNull(string input) {
            int index = input.IndexOf('\0');
            if (index >= 0) {
                return input.Substring(0, index);
            } else {
                return input; // If there's no \0, simply return the original string
            }
        }
        /// <summary>
        /// Runs the CRC over all of aBytes and compares its high byte with nCS0 and its low byte
        /// with nCS1. For a CRC of 0x1234 the check passes only when nCS0 is 0x12 and nCS1 is 0x34.
        /// Along the way it appends a trace to OceanDebug.txt.
        /// </summary>
        public bool CheckCRC(byte[] aBytes, int nCS1, int nCS0) {
            byte[] newCheckSum = { 0xff, 0xff };
            ushort WorkCRC = 0xffff;
            bool bCheckOK = false;
            int ix;

            // Opened in append mode, so each call adds to the file. Every byte is logged as its
            // index, decimal value, hex value and character.
            using (StreamWriter OutputFile = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "OceanDebug.txt"), true)) {
                OutputFile.WriteLine(Encoding.ASCII.GetString(aBytes));
                OutputFile.WriteLine(" ");

                for (ix = 0; ix < aBytes.Length; ix++) {
                    WorkCRC = DoAByteCRC(aBytes[ix], WorkCRC);
                    OutputFile.WriteLine(ix + " " + aBytes[ix] + " " + aBytes[ix].ToString("X") + " " + Convert.ToChar(aBytes[ix]));
                }

                newCheckSum[1] = (byte)(WorkCRC & 0xFF);
                newCheckSum[0] = (byte)(WorkCRC / 256);
            }

            // On a mismatch both pairs (computed and expected) are appended in hex to the same
            // debug file.
            if (newCheckSum[0] == nCS0 && newCheckSum[1] == nCS1) {
                bCheckOK = true;
            } else {
                bCheckOK = false;
                using (StreamWriter OutputFile1 = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "OceanDebug.txt"), true)) {
                    OutputFile1.WriteLine("B01~~~~~~~~~~~~~~~~~~~ Checksum failed... " + newCheckSum[0].ToString("X") +
                        " " + nCS0.ToString("X"));
                    OutputFile1.WriteLine("B02~~~~~~~~~~~~~~~~~~~ Checksum failed... " + newCheckSum[1].ToString("X") +
                        " " + nCS1.ToString("X"));
                }

            }

            return bCheckOK;

        }
        public void WriteDebugFileMsg(string sMsg) {
            using (StreamWriter OutputFile = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "OceanDebug.txt"), true)) {
                OutputFile.WriteLine(sMsg);
            }
        }
        /// <summary>
        /// Treats the last two bytes of the stream as the checksum, low byte first, and runs the
        /// CRC over the bytes before them. A stream of exactly two bytes compares against the seed
        /// 0xFFFF, and a shorter one makes the indexing throw.
        /// </summary>
        public bool CheckMemoryStreamCRC(MemoryStream StreamBytes) {
            byte[] aBytes = StreamBytes.ToArray();
            byte[] newCheckSum = { 255, 255 };
            int nCS1;
            int nCS0;
            ushort WorkCRC = 65535;
            bool bCheckOK = false;
            int ix = 0;
            int nLen;

            nLen = aBytes.Length - 2;
            nCS0 = aBytes[aBytes.Length - 2];
            nCS1 = aBytes[aBytes.Length - 1];

            for (ix = 0; ix < nLen; ix++) {
                WorkCRC = DoAByteCRC(aBytes[ix], WorkCRC);
            }

            // This byte order is the reverse of CheckCRC's: here index 0 holds the low byte. So a
            // CRC of 0x1234 must be followed in the stream by 0x34 and then 0x12.
            newCheckSum[0] = (byte)(WorkCRC & 0xFF);
            newCheckSum[1] = (byte)(WorkCRC / 256);

            if (newCheckSum[0] == nCS0 && newCheckSum[1] == nCS1) {
                bCheckOK = true;
            } else {
                bCheckOK = false;
            }

            return bCheckOK;

        }

        /// <summary>
        /// Folds one byte into a running CRC-16, least significant bit first, for eight rounds.
        /// Each round shifts the CRC right and XORs in 40961 (0xA001, the bit-reversed form of
        /// polynomial 0x8005) when the data bit and the CRC's low bit differ.
        /// </summary>
        public UInt16 DoAByteCRC(byte data, UInt16 txCrc) {
            int x;

            for (x = 0; x <= 7; x++) {
                if (((data & 1) ^ (txCrc & 1)) != 0) {
                    txCrc >>= 1;
                    txCrc ^= 40961;
                } else {
                    txCrc >>= 1;
                }

                data >>= 1;
            }

            return txCrc;
        }

        /// <summary>
        /// XORs every ASCII byte together and returns two uppercase hex digits. For example "AB"
        /// gives 0x41 ^ 0x42 = 0x03, which returns "03", and an empty string returns "00".
        /// </summary>
        public string Compute_Simple_XOR_Checksum(string theData) {
            var data = Encoding.ASCII.GetBytes(theData);
            var checksum = 0x00;

            foreach (var singleByte in data) {
                checksum ^= singleByte;
            }

            return checksum.ToString("X2");
        }

        /// <summary>
        /// Splits the code into a three-character type and the option characters after it. Each
        /// option record of that type is checked against the character at its 1-based codePos.
        /// Matching messages are joined with " / ", or, in "H" mode, prefixed by the instrument
        /// name and separated by "#|#D".
        /// </summary>
        public string DecodeInstrumentToListOrHTML(string InstCode, string ListOrHTML) {
            string sInstType;
            string sOptions;
            string sResult = "";

            // Codes of three characters or fewer produce an empty result.
            if (InstCode.Length > 3) {
                sInstType = InstCode.Substring(0, 3);
                sOptions = InstCode.Substring(3);

                if (ListOrHTML == "H") {
                    var sInstName = TvpModelMaster.Instance.vpDB.getInstrumentName(InstCode);
                    sResult = "H" + sInstName;
                }

                List<dbR_instrument_lu_options> lstIo = TvpModelMaster.Instance.vpDB.GetInstrumentCode(sInstType);
                foreach (dbR_instrument_lu_options RecIO in lstIo) {
                    // codePos is 1-based within the options. For "ABC12", codePos 2 tests the
                    // character '2'.
                    if (sOptions.Substring(RecIO.codePos - 1, 1) == RecIO.codeVal) {
                        if (ListOrHTML == "H") {
                            sResult = sResult + "#|#D" + RecIO.TheMessage;
                        } else {
                            if (sResult.Length == 0) {
                                sResult += RecIO.TheMessage;
                            } else {
                                sResult = sResult + " / " + RecIO.TheMessage;
                            }
                        }
                    }
                }
            }

            return sResult;
        }

        /// <summary>
        /// Uses the invariant culture with NumberStyles.Number, which allows a sign, a decimal
        /// point, thousands separators and surrounding spaces but no exponent. So "1,234.5" returns
        /// true and "1e5" returns false.
        /// </summary>
        public bool IsNumeric(string sTheNumber) {
            return double.TryParse(sTheNumber, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// ASCII counts one byte per character, while UTF-8 needs two or more for any character
        /// above 0x7F. The counts therefore differ only when such a character is present.
        /// </summary>
        public bool IsUnicode(string input) {
            int asciiBytesCount = Encoding.ASCII.GetByteCount(input);
            int utf8BytesCount = Encoding.UTF8.GetByteCount(input);
            return asciiBytesCount != utf8BytesCount;
        }

        /// <summary>
        /// Characters outside ASCII come out as the encoder's replacement character, '?' by
        /// default.
        /// </summary>
        public string ConvertUnicodeToASCII(string unicodeString) {
            Encoding asciiEncoding = Encoding.ASCII;
            Encoding unicodeEncoding = Encoding.Unicode;

            byte[] unicodeBytes = unicodeEncoding.GetBytes(unicodeString);
            byte[] asciiBytes = Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes);

            char[] asciiChars = new char[asciiEncoding.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
            asciiEncoding.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

            return new string(asciiChars);
        }

        /// <summary>
        /// Reads pairs of hex digits as the bytes of little-endian UTF-16, so "4100" gives "A". An
        /// odd-length input makes the final Substring throw.
        /// </summary>
        public string ConvertUnicodeHexToString(string sString) {
            int NumberChars = sString.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2) {
                bytes[i / 2] = Convert.ToByte(sString.Substring(i, 2), 16);
            }
            return new string(Encoding.Unicode.GetChars(bytes));
        }

        /// <summary>
        /// Decodes hex pairs as ASCII text. Any parse failure is written to the console and gives
        /// an empty string.
        /// </summary>
        public static string ConvertHex(String hexString) {
            try {
                string ascii = string.Empty;

                byte[] data = new byte[hexString.Length / 2];
                for (int i = 0; i < hexString.Length; i += 2) {
                    data[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
                }

                ascii = Encoding.ASCII.GetString(data);
                return ascii;
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// "M-12" is replaced by stored message 12. "M-" alone is returned unchanged, and a
        /// non-numeric id makes Convert.ToInt32 throw.
        /// </summary>
        public string getMsg(string sMsg) {
            if (sMsg.Length > 2 && sMsg.Substring(0, 2) == "M-") {

                int nMsgId = Convert.ToInt32(sMsg.Substring(2));
                sMsg = TvpModelMaster.Instance.vpDB.GetMessage(nMsgId, false);
            }
            return sMsg;
        }

        /// <summary>
        /// Same as getMsg but passes true to GetMessage.
        /// </summary>
        public string getMsgWithNumber(string sMsg) {
            if (sMsg.Length > 2 && sMsg.Substring(0, 2) == "M-") {

                int nMsgId = Convert.ToInt32(sMsg.Substring(2));
                sMsg = TvpModelMaster.Instance.vpDB.GetMessage(nMsgId, true);
            }
            return sMsg;
        }

        public void logMsg(string sMsg) {
            LogAMessage(sMsg);
        }
        /// <summary>
        /// Calls DisplayAlert directly on the calling thread, without going through the dispatcher.
        /// </summary>
        public void NoMainThreadDoErrorMessage(string sMsg) {
            TvpModelMaster.Instance.mainWindow.DisplayAlert("Error", getMsgWithNumber(sMsg));
        }
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so a background caller waits until the UI thread has
        /// run the alert call.
        /// </summary>
        public void DoErrorMessage(string sMsg) {
            Application.Current.Dispatcher.Invoke(new Action(() => { TvpModelMaster.Instance.mainWindow.DisplayAlert("Error", getMsgWithNumber(sMsg)); })); ;
        }
        public void DoInfoMessage(string sMsg) {
            Application.Current.Dispatcher.Invoke(new Action(() => { TvpModelMaster.Instance.mainWindow.DisplayAlert("Information", getMsgWithNumber(sMsg)); })); ;
        }
        /// <summary>
        /// Prefixes a local-time stamp such as "31/12/2024 23:59:59" plus two spaces.
        /// AppendAllLines creates the file if it is missing.
        /// </summary>
        public void LogAMessage(string sMsg) {
            string[] WriteList = new string[1];

            WriteList[0] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss  ") + sMsg;
            File.AppendAllLines(Path.Combine(TvpPlatformSpecific.ThisDataLocation(), "vpLog.txt"), WriteList);
        }
        /// <summary>
        /// Starts a fresh log whose first line is the ClickOnce version. When the app is not
        /// network-deployed, CurrentDeployment throws InvalidDeploymentException and "Not Deployed"
        /// is logged instead.
        /// </summary>
        public void DeleteLogFile() {
            var sFullName = Path.Combine(TvpPlatformSpecific.ThisDataLocation(), "vpLog.txt");

            if (File.Exists(sFullName)) {
                File.Delete(sFullName);
            }
            string sDeploymentVersion;
            try {
                sDeploymentVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            } catch (InvalidDeploymentException) {
                sDeploymentVersion = "Not Deployed";
            }
            LogAMessage("App version: " + sDeploymentVersion);
        }

        /// <summary>
        /// Hex of the UTF-16 little-endian bytes with the dashes removed, so "A" becomes "4100".
        /// </summary>
        public string ConvertToUTF16Compressed(string sMsg) {
            return BitConverter.ToString(Encoding.Unicode.GetBytes(sMsg)).Replace("-", "");
        }

        /// <summary>
        /// Reverses ConvertToUTF16Compressed.
        /// </summary>
        public string ConvertFromUTF16Compressed(string sHex) {
            var sUpperHex = sHex.ToUpper();
            var NumberChars = sUpperHex.Length;
            // A length that leaves half a character (for example "41") is padded to "4100" so the
            // last character still decodes.
            if (NumberChars % 4 == 2) {
                sUpperHex = sUpperHex + "00";
                NumberChars = sUpperHex.Length;
            }
            byte[] byteArray = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2) {
                byteArray[i / 2] = Convert.ToByte(sUpperHex.Substring(i, 2), 16);
            }
            var sDecoded = new string(Encoding.Unicode.GetChars(byteArray));
            // Trim also removes white space at both ends of the decoded text.
            return sDecoded.Trim();
        }

        /// <summary>
        /// Encodes the text as ASCII before checking, so non-ASCII characters are hashed as the
        /// encoder's replacement byte.
        /// </summary>
        internal bool Checksum(string theData, int nCS1, int nCS0) {

            byte[] theBits = Encoding.ASCII.GetBytes(theData);
            return CheckCRC(theBits, nCS1, nCS0);

        }

        /// <summary>
        /// Creates the shared documents folder and the optional subfolder if they do not exist. An
        /// empty sSubDir returns the base folder.
        /// </summary>
        public string GetSharedDocsPath(string sSubDir) {
            var path = TvpPlatformSpecific.ThisSharedDocumentsPath();
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }
            if (sSubDir != "") {
                path = Path.Combine(path, sSubDir);
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
            }
            return path;

        }

        public string GetDownloadsPath() {
            return TvpPlatformSpecific.ThisDownloadsPath();
        }

        public void DeleteFile(string fPath) {
            File.Delete(fPath);
        }
        /// <summary>
        /// nPos is the 1-based option position after the three-character type, so nPos 1 reads
        /// index 3 of the whole code.
        /// </summary>
        public string GetInstrumentOption(string sWholeCode, int nPos) {
            string sInstType = sWholeCode.Substring(0, 3);
            string sCode = sWholeCode.Substring(nPos + 2, 1);
            return TvpModelMaster.Instance.vpDB.GetInstOptionMsgIdFromPosAndVal(sInstType, nPos, sCode);
        }
    }
}
