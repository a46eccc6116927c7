/*
 * Receives and interprets bytes from a serial instrument link in one of four read modes, while
 * subclasses do the actual sending through SendSomeData and SendByteArray. A caller starts a read
 * with ReadUntil, ReadBytes or ReadBytesWithAck. Each records the command, the expected size or
 * the search text, arms the one-shot TimeOutTimer and sends the command. Every later chunk passed
 * to ReceivedSomeData is matched against that mode's state, and on completion vpStatus is set and
 * the stored callback is called. ReadUntil gathers text up to a marker, ReadBytes counts echo,
 * data, checksum and prompt bytes and then writes a file, and ReadBytesWithAck runs a block
 * handshake with per-block checks, acknowledgements and retries. With no read pending, complete
 * text lines go to script functions; OnTimeoutTimer handles silence, and StopDownload ends a
 * transfer and resets the main window's indicators on the UI dispatcher.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace zenvaRex
{
    public abstract class vpCommsDataHelper
    {
        #region "Fields"
        /// <summary>
        /// The standard ASCII ACK, NAK and EOT control codes, sent as single bytes or one-character
        /// strings in the acknowledged block protocol.
        /// </summary>
        public char Ack = (char)0x06;
        public char Nak = (char)0x15;
        public char Eot = (char)0x04;
        /// <summary>
        /// Step 3 of an acknowledged read waits until the tail buffer holds this many bytes plus 3
        /// before it runs the final check.
        /// </summary>
        public int _BytesLeftAfterAck;
        #endregion

        #region Read Bytes with Ack
        /// <summary>
        /// Holds the assembled result: the file bytes in ReadBytes mode, or the concatenated block
        /// payloads in ReadBytesAck mode.
        /// </summary>
        MemoryStream InputBytesStream = new MemoryStream();
        /// <summary>
        /// Per-step buffer for ReadBytesAck mode: the command echo and handshake in step 1, one
        /// block in step 2 and the tail in step 3. It is replaced with a new stream whenever a step
        /// or block finishes.
        /// </summary>
        MemoryStream BlockInputBytesStream = new MemoryStream();
        /// <summary>
        /// Running count of all bytes seen in ReadBytes mode, including the command echo, used to
        /// find where file data starts and ends inside a chunk.
        /// </summary>
        int readByteCounter;
        /// <summary>
        /// Progress flags for ReadBytes mode, in wire order: echo done, file done, checksum bytes 1
        /// and 2 seen, then the three trailing prompt bytes. The last flag ends the read.
        /// </summary>
        bool bDoneCmd;
        bool bDoneFile;
        bool bDoneCS1;
        bool bDoneCS2;
        bool bDoneCRLFPrompt1;
        bool bDoneCRLFPrompt2;
        bool bDoneCRLFPrompt3;
        private int nBlockEnd;
        /// <summary>
        /// Offset and count of file bytes within the current chunk; nWriteFrom is -1 while the
        /// chunk is still inside the command echo.
        /// </summary>
        int nWriteFrom;
        int nWriteCount;
        /// <summary>
        /// Length of the command echo plus the expected file size, which is the byte position where
        /// the file data ends.
        /// </summary>
        int nCmdAndFileLength;
        /// <summary>
        /// True while StopDownload is resending 0x03; during that time ReceivedSomeData gathers the
        /// reply into _residual instead of stopping again.
        /// </summary>
        bool bWaiting03;
        /// <summary>
        /// The two checksum bytes read after the file data in ReadBytes mode; they stay 0 when
        /// NoFileFromReadByte skips them.
        /// </summary>
        byte cs1;
        byte cs2;
        /// <summary>
        /// Block number of the outgoing reply, and its high and low bytes as sent after Ack or Nak.
        /// </summary>
        public int AckOutwardBlockNo;
        public int AckOutwardBlockNo1;
        public int AckOutwardBlockNo2;
        /// <summary>
        /// Index of the block expected next; it runs from 0 to AckExpectedNumBlocks.
        /// </summary>
        public int AckInwardBlockNo;
        /// <summary>
        /// Index of the last block that passed its check, used when a retry re-acknowledges.
        /// </summary>
        public int nLastDoneInwardBlockNo;
        /// <summary>
        /// Block count and last-block size derived in step 1 from the block size the instrument
        /// returns.
        /// </summary>
        public int AckExpectedNumBlocks;
        public int AckExpectedSizeOfLastBlock;
        public int AckBlockSize;
        /// <summary>
        /// Handshake stage: 1 waits for the block size reply, 2 receives blocks, 3 waits for the
        /// tail, and AckStop sets 0.
        /// </summary>
        public int AckStepNo;
        /// <summary>
        /// Retries for the current block; reset to 0 after every good block.
        /// </summary>
        public int AckRetryCount;
        public string LastInstrumentPath;
        private string ReadBytesFileName;
        /// <summary>
        /// While true, incoming chunks are thrown away and only push back the end of clearing.
        /// </summary>
        public bool bClearingInputData;
        System.Threading.Timer FinishedClearingInputData;
        /// <summary>
        /// Set by StopDownload; while it is set, step 2 sends Eot and completes instead of
        /// acknowledging the next block.
        /// </summary>
        private bool bStopDownload;

        #endregion Read Bytes with Ack

        #region Members
        /// <summary>
        /// When true, a ReadBytes reply carries no checksum bytes, and the data is decoded into
        /// LastResult instead of being written to a file.
        /// </summary>
        public bool NoFileFromReadByte;
        private string _residual;
        private string _thisAckData;
        private bool _timedOut;
        public delegate void PostClearInputData();
        public delegate void ProgressBarUpdates(int numToAdd);
        private PostClearInputData thePostClearInputData;

        /// <summary>
        /// Starts discarding input: a one-shot timer ends clearing after 1 s, and each chunk that
        /// arrives meanwhile pushes the end out to 5 s from then.
        /// </summary>
        public void ClearInputData()
        {
            bClearingInputData = true;
            FinishedClearingInputData = new System.Threading.Timer(FinishedClearingData, null, 1000, System.Threading.Timeout.Infinite);
        }


        /// <summary>
        /// Timer callback, so it runs on a thread-pool thread; the post-clear hook is therefore run
        /// through the UI dispatcher.
        /// </summary>
        public void FinishedClearingData(object state)
        {
            bClearingInputData = false;
            Application.Current.Dispatcher.Invoke(new Action(() => { PostClearingdata(); }));
        }
        public void PostClearingdata()
        {
            // Calls the hook only when one is set; nothing happens otherwise.
            thePostClearInputData?.Invoke();
        }

        /// <summary>
        /// Set true by OnTimeoutTimer when a read gives up, and cleared each time a chunk is
        /// handled outside ReadBytesAck mode.
        /// </summary>
        public Boolean TimedOut
        {
            get { return _timedOut; }
            set { _timedOut = value; }
        }

        public void SetReadModeToNone()
        {
            _vpReadMode = VpCommsReadMode.None;
        }
        public VpCommsReadMode GetCurrentReadMode()
        {
            return _vpReadMode;
        }


        // Public Methods
        public String Residual
        {
            get { return _residual; }
            set { _residual = value; }
        }

        /// <summary>
        /// Empties the text buffer that ReadUntil and line handling build up.
        /// </summary>
        public void ClearResidual()
        {
            _residual = "";
        }

        /// <summary>
        /// Call this method when the instrument connection has received some bytes
        /// This will perform the required action using the current mode
        /// </summary>
        /// <param name="bytes">Bytes received from the instrument</param>
        public void ReceivedSomeData(Byte[] bytes)
        {
            // The main window is told about every chunk, even ones then ignored while the winch
            // joggle runs.
            TvpModelMaster.Instance.mainWindow.DoButtons("Data");
            if (TvpModelMaster.Instance.mainWindow.bDoingJoggleWinch)
            {
                return;
            }


            // A stop request from the script stops the transfer on the first chunk that arrives.
            // If StopDownload is already resending 0x03, later chunks are gathered until the
            // prompt appears.
            if (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoStop)
            {
                if (!bWaiting03)
                {
                    // The timeout is disarmed before stopping, so OnTimeoutTimer cannot also act
                    // on this read.
                    TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    StopDownload(true);
                    TvpModelMaster.Instance.vpScriptEngine.scriptHelper.bDoStop = false;
                    return;
                }
                else
                {
                    if (bytes.Length != 0)
                    {
                        foreach (Byte b in bytes)
                        {
                            // Each byte becomes the char with the same code 0 to 255, so the text
                            // keeps one char per received byte.
                            _residual += ((char)b).ToString();
                        }
                    }
                    // The prompt is a carriage return and line feed followed by ">".
                    if (_residual.Contains("\r\n>"))
                    {
                        bWaiting03 = false;
                        return;
                    }
                }
            }
            else
            {
                if (bClearingInputData)
                {
                    // Restarts the one-shot clear timer at 5 s and drops the chunk, so clearing
                    // ends only after 5 s with no data.
                    FinishedClearingInputData.Change(5000, 0);
                    return;
                }

                // An empty chunk changes no state and leaves the timeout running.
                if (bytes.Length == 0)
                {
                }
                else
                {
                    #region Read Bytes with Ack
                    //===================================
                    if (_vpReadMode == VpCommsReadMode.ReadBytesAck)
                    {
                        // While acknowledged block reads are running, the serial link writes
                        // each message whole (CharDelay 99999).
                        TvpModelMaster.Instance.vpSerial.CharDelay = 99999;
                        foreach (Byte b in bytes)
                        {
                            BlockInputBytesStream.WriteByte(b);
                        }

                        // The steps are tested in the order 3, 2, 1. A step change made while
                        // handling one chunk is therefore not handled again in the same call.
                        if (AckStepNo == 3)                     //  === get the final Eot
                        {
                            // Reached after the last block has been acknowledged; the tail must
                            // hold at least _BytesLeftAfterAck + 3 bytes before the final check
                            // runs.
                            if (BlockInputBytesStream.Length >= _BytesLeftAfterAck + 3)
                            {
                                TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                // The check runs over every payload byte received, which is
                                // _vpNumBytes + 2 bytes, so the two extra bytes after the data
                                // take part in it.
                                if (TvpModelMaster.Instance.vpUtility.CheckMemoryStreamCRC(InputBytesStream))
                                {
                                    if (File.Exists(System.IO.Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), ReadBytesFileName)))
                                    {
                                        // Any earlier file of the same name is removed before the
                                        // new one is created.
                                        File.Delete(System.IO.Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), ReadBytesFileName));
                                    }
                                    InputBytesStream.Position = 0;
                                    // Trims the two extra bytes so only the requested _vpNumBytes
                                    // reach the file; for 1000 requested bytes the stream holds
                                    // 1002 and is cut to 1000.
                                    InputBytesStream.SetLength(_vpNumBytes);
                                    using (var InputOutputBytesStream = new System.IO.FileStream(System.IO.Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), ReadBytesFileName), FileMode.Create, FileAccess.Write))
                                    {
                                        // The second argument of CopyTo is the copy buffer size,
                                        // not a byte limit; the limit comes from the SetLength
                                        // above.
                                        InputBytesStream.CopyTo(InputOutputBytesStream, _vpNumBytes);
                                    }
                                    AckStop(0);
                                }
                                else
                                {
                                    // step 3 - the final receive of expected blockno
                                    AckStop(2);
                                }
                            }
                        }
                        if (AckStepNo == 2)                     // == start getting the blocks
                        {
                            // Every block is AckBlockSize bytes except the last, whose size was
                            // worked out in step 1.
                            bool bSpecialLastBlock = false;
                            int nActualBlockSize = AckBlockSize;
                            if (AckInwardBlockNo + 1 == AckExpectedNumBlocks)
                            {
                                nActualBlockSize = AckExpectedSizeOfLastBlock;
                                bSpecialLastBlock = true;
                            }

                            // Console trace of block index, expected size, buffered length and UTC
                            // time for each chunk.
                            System.Console.WriteLine(AckInwardBlockNo.ToString() + " " + nActualBlockSize.ToString() + " " + BlockInputBytesStream.Length.ToString() + " " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                            // When more than a block is buffered, only the trailing
                            // nActualBlockSize bytes are kept. With a 258-byte block and 260 bytes
                            // buffered, the first 2 bytes are dropped.
                            if (BlockInputBytesStream.Length > nActualBlockSize)
                            {
                                long start = BlockInputBytesStream.Length - nActualBlockSize;
                                byte[] data = new byte[nActualBlockSize];
                                Buffer.BlockCopy(BlockInputBytesStream.GetBuffer(), (int)start, data, 0, nActualBlockSize);
                                BlockInputBytesStream = new MemoryStream();
                                BlockInputBytesStream.Write(data, 0, data.Length);
                            }
                            // Acts only on an exact fill; a shorter buffer waits for more chunks
                            // or the timeout.
                            if (BlockInputBytesStream.Length == nActualBlockSize )
                            {
                                TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                // Each block ends in 2 check bytes; the utility's check on the
                                // whole block decides between accepting the block and retrying it.
                                if (TvpModelMaster.Instance.vpUtility.CheckMemoryStreamCRC(BlockInputBytesStream))
                                {
                                    BlockInputBytesStream.Position = 0;
                                    // Only the payload, the block minus its 2 check bytes, is
                                    // appended to the result, and the progress bar is advanced by
                                    // the same count.
                                    CopyXBytesStream(BlockInputBytesStream, InputBytesStream, nActualBlockSize - 2);
                                    if (theProgressBarUpdate != null)
                                    {
                                        theProgressBarUpdate((Int32)BlockInputBytesStream.Length - 2);
                                    }
                                    BlockInputBytesStream = new MemoryStream();
                                    if (bStopDownload)
                                    {
                                        SendSomeData(Eot.ToString());
                                        AckStop(0);
                                    }
                                    else
                                    {
                                        // The reply is Ack followed by the block number high byte
                                        // first; block 300 gives 300 / 256 = 1 and 300 % 256 = 44.
                                        AckOutwardBlockNo = AckInwardBlockNo % 65536;
                                        AckOutwardBlockNo1 = AckOutwardBlockNo / 256;
                                        AckOutwardBlockNo2 = AckOutwardBlockNo % 256;
                                        Byte[] buffer = new Byte[3];
                                        buffer[0] = (byte)this.Ack;
                                        buffer[1] = (byte)AckOutwardBlockNo1;
                                        buffer[2] = (byte)AckOutwardBlockNo2;
                                        nLastDoneInwardBlockNo = AckInwardBlockNo;
                                        AckInwardBlockNo++;
                                        AckRetryCount = 0;
                                        // After the final block the next chunk is handled by step
                                        // 3; the Ack below is still sent for that block.
                                        if (AckInwardBlockNo == AckExpectedNumBlocks)
                                        {
                                            AckStepNo = 3;
                                        }

                                        // The timeout is armed before the Ack is sent, so a silent
                                        // instrument leads to a retry through OnTimeoutTimer.
                                        TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
                                        SendByteArray(buffer);
                                    }
                                }
                                else
                                {
                                    // A failed block check goes through DoAckRetry, which counts
                                    // the attempt and either re-acknowledges or stops with code 4.
                                    DoAckRetry();
                                }
                            }
                        }
                        if (AckStepNo == 1)                     // Waiting for the  length command
                        {
                            // Step 1 waits for the echoed command plus exactly 3 bytes: Ack, then
                            // the block size high and low bytes. Only an exact length match moves
                            // on; otherwise the timeout decides.
                            if (BlockInputBytesStream.Length == _lastCommand.Length + 3)
                            {
                                TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                BlockInputBytesStream.Position = _lastCommand.Length;
                                int nAck = BlockInputBytesStream.ReadByte();
                                int nAckNo1 = BlockInputBytesStream.ReadByte();
                                int nAckNo2 = BlockInputBytesStream.ReadByte();

                                if (nAck == this.Ack)
                                {
                                    AckBlockSize = nAckNo1 * 256 + nAckNo2;

                                    int nPayloadPerBlock = AckBlockSize - 2;
                                    // Each block carries AckBlockSize - 2 payload bytes, and the
                                    // payloads cover the data plus 2 extra bytes. With 1000 bytes
                                    // and a 258-byte block: 1002 / 256 = 3 full blocks with 234
                                    // left over, so 4 blocks with a last block of 234 + 2 = 236
                                    // bytes.
                                    this.AckExpectedNumBlocks = (this._vpNumBytes + 2) / nPayloadPerBlock;
                                    this.AckExpectedSizeOfLastBlock = (this._vpNumBytes + 2) % nPayloadPerBlock;
                                    if (AckExpectedSizeOfLastBlock != 0)
                                    {
                                        AckExpectedNumBlocks++;
                                        AckExpectedSizeOfLastBlock = AckExpectedSizeOfLastBlock + 2;
                                    }
                                    else
                                    {
                                        // When the payload divides evenly, the last block is a
                                        // full block and the count is not raised.
                                        AckExpectedSizeOfLastBlock = AckBlockSize;
                                    }
                                    BlockInputBytesStream = new MemoryStream();
                                    AckStepNo = 2;
                                    string sOut = "";
                                    AckInwardBlockNo = 0;
                                    nLastDoneInwardBlockNo = AckInwardBlockNo;
                                    AckRetryCount = 0;
                                    sOut = sOut + this.Ack.ToString();
                                    // A single Ack starts the block transfer, block 0 comes next,
                                    // and the last good block number is also 0.
                                    SendSomeData(sOut);
                                    // Blocks the handling thread for 1 s before the block timeout
                                    // is armed.
                                    System.Threading.Tasks.Task.Delay(1000).Wait();
                                    TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
                                }
                                else
                                {
                                    // Any reply other than Ack ends the read with stop code 1.
                                    AckStop(1);
                                }
                                return;
                            }

                        }
                    }
                    else //other read modes 
                    	//=========================
                    	{
                        // Outside ReadBytesAck mode, any chunk counts as activity: the timeout is
                        // stopped here and restarted at the end only if the read is still waiting.
                        TimedOut = false;
                        TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Boolean bContinueDataWait = true;
                        if (_vpReadMode == VpCommsReadMode.ReadUntil)
                        {
                            foreach (Byte b in bytes)
                            {
                                _residual += ((char)b).ToString();
                            }

                            // Listeners get the whole accumulated text, not just the new chunk.
                            if (OnReceivedData != null) OnReceivedData(_residual);

                            // With no marker set, text only accumulates until the timeout.
                            if (_vpReadParam != null)
                            {
                                int i = -1;
                                // When the marker must end the text, its last occurrence is taken
                                // and must reach the end of _residual; "OK>" matches "...OK>" but
                                // not "...OK>x".
                                if (_srchMustBeAtEnd)
                                {
                                    i = _residual.LastIndexOf(_vpReadParam, StringComparison.Ordinal);
                                }
                                else
                                {
                                    i = _residual.IndexOf(_vpReadParam, StringComparison.Ordinal);
                                }
                                if (i > -1)
                                {
                                    if (_srchMustBeAtEnd)
                                    {
                                        if (i + _vpReadParam.Length != _residual.Length)
                                        {
                                            i = -1;
                                        }
                                    }
                                }
                                if (i > -1)
                                {
                                    _vpReadMode = VpCommsReadMode.None;
                                    int nFrom = 0;
                                    int nTo = i;
                                    // The result starts at the first echo of the command, either
                                    // after it or including it; with no echo found it starts at
                                    // the beginning of _residual.
                                    int j = _residual.IndexOf(_lastCommand, StringComparison.Ordinal);
                                    if (j > -1)
                                    {
                                        if (_truncateLastCommand)
                                        {
                                            nFrom = j + _lastCommand.Length;
                                        }
                                        else
                                        {
                                            nFrom = j;
                                        }
                                    }
                                    // The result ends either before the marker or after it; for
                                    // command "ver", marker ">" and both truncations,
                                    // "ver\r\n1.2\r\n>" yields "\r\n1.2\r\n".
                                    if (!_truncateReadParam)
                                    {
                                        nTo = nTo + _vpReadParam.Length;
                                    }
                                    _readResult = _residual.Substring(nFrom, nTo - nFrom);
                                    // Text after the marker stays in _residual for the next read,
                                    // whatever the truncation settings.
                                    _residual = _residual.Substring(i + _vpReadParam.Length);
                                    _vpStatus = VpCommsStatus.Completed;
                                    bContinueDataWait = false;
                                    if (theReadUntilCallback != null)
                                    {
                                        theReadUntilCallback();
                                    }
                                }
                            }
                        }
                        else if (_vpReadMode == VpCommsReadMode.ReadBytes)
                        {
                            // The bytes after the file are cs1, cs2 and three prompt bytes. These
                            // blocks continue that sequence from a state left by an earlier call,
                            // one position per byte of this chunk. They are tested latest state
                            // first, so a flag set by one block is not counted again by a block
                            // below it in the same call.
                            if (bDoneCRLFPrompt2 == true && bDoneCRLFPrompt3 == false)
                            {
                                if (bytes.Length != 0)
                                {
                                    bDoneCRLFPrompt3 = true;
                                }
                            }
                            if (bDoneCRLFPrompt1 == true && bDoneCRLFPrompt2 == false)
                            {
                                if (bytes.Length != 0)
                                {
                                    bDoneCRLFPrompt2 = true;
                                }
                                if (bytes.Length > 1)
                                {
                                    bDoneCRLFPrompt3 = true;
                                }
                            }
                            if (bDoneCS2 == true && bDoneCRLFPrompt1 == false)
                            {
                                if (bytes.Length != 0)
                                {
                                    bDoneCRLFPrompt1 = true;
                                }
                                if (bytes.Length > 1)
                                {
                                    bDoneCRLFPrompt2 = true;
                                }
                                if (bytes.Length > 2)
                                {
                                    bDoneCRLFPrompt3 = true;
                                }
                            }
                            if (bDoneCS1 == true && bDoneCS2 == false && bytes.Length != 0)
                            {
                                // A chunk arriving just after cs1 begins with cs2, and any bytes
                                // after it are prompt bytes.
                                cs2 = bytes[0];
                                bDoneCS2 = true;
                                if (bytes.Length > 1)
                                {
                                    bDoneCRLFPrompt1 = true;
                                }
                                if (bytes.Length > 2)
                                {
                                    bDoneCRLFPrompt2 = true;
                                }
                                if (bytes.Length > 3)
                                {
                                    bDoneCRLFPrompt3 = true;
                                }
                            }
                            // The file ended in an earlier call, so this chunk begins with cs1; it
                            // is exclusive with the counting branch below, which handles the chunk
                            // where the file ends.
                            if (bDoneFile)
                            {
                                if (!bDoneCS1)
                                {
                                    if (bytes.Length != 0)
                                    {
                                        cs1 = bytes[0];
                                        bDoneCS1 = true;
                                    }
                                    if (bytes.Length > 1)
                                    {
                                        cs2 = bytes[1];
                                        bDoneCS2 = true;
                                    }
                                    if (bytes.Length > 2)
                                    {
                                        bDoneCRLFPrompt1 = true;
                                    }
                                    if (bytes.Length > 3)
                                    {
                                        bDoneCRLFPrompt2 = true;
                                    }
                                    if (bytes.Length > 4)
                                    {
                                        bDoneCRLFPrompt3 = true;
                                    }
                                }
                            }
                            else
                            {
                                // Example: a 5-byte command with 3 bytes already seen and a
                                // 10-byte chunk gives 13 seen, so file data starts at offset 5 - 3
                                // = 2 in this chunk.
                                int nBytesSeen = readByteCounter + bytes.Length;
                                if (bDoneCmd)
                                {
                                    nWriteFrom = 0;
                                }
                                else
                                {
                                    if (nBytesSeen > _lastCommand.Length)
                                    {
                                        // start for getting file bytes
                                        bDoneCmd = true;
                                        nWriteFrom = _lastCommand.Length - readByteCounter;
                                    }
                                    else
                                    {
                                        nWriteFrom = -1;
                                        // When the echo ends exactly at the chunk's end, nothing
                                        // is written now and the next chunk starts at offset 0.
                                        if (nBytesSeen == _lastCommand.Length)
                                        {
                                            bDoneCmd = true;
                                        }
                                    }
                                }
                                if (nWriteFrom >= 0)
                                {
                                    // The file ends inside this chunk. Example: a 5-byte command
                                    // and 100 data bytes give an end of 105; with 100 seen and a
                                    // 10-byte chunk, 110 - 105 = 5 bytes overrun, so 5 are
                                    // written, cs1 and cs2 are at 5 and 6, and the prompt bytes at
                                    // 7 to 9 finish the read.
                                    if (nBytesSeen > nCmdAndFileLength)
                                    {
                                        nWriteCount = bytes.Length - (nBytesSeen - nCmdAndFileLength) - nWriteFrom;
                                        bDoneFile = true;
                                        // Without checksum bytes, both checksum flags are set and
                                        // cs1 and cs2 stay 0. The three bytes after the data are
                                        // counted as prompt bytes, starting at the position cs1
                                        // would have had.
                                        if (NoFileFromReadByte) // special case - the checksum bytes are not read
                                        {
                                            int nCS1pos = nWriteFrom + nWriteCount;
                                            int nCS2pos = nCS1pos + 1;
                                            int nCrLfPromptpos1 = nCS2pos + 1;
                                            bDoneCS1 = true;
                                            bDoneCS2 = true;
                                            if (nCS1pos < bytes.Length)
                                            {
                                                bDoneCRLFPrompt1 = true;
                                            }
                                            if (nCS2pos < bytes.Length)
                                            {
                                                bDoneCRLFPrompt2 = true;
                                            }
                                            if (nCrLfPromptpos1 < bytes.Length)
                                            {
                                                bDoneCRLFPrompt3 = true;
                                            }
                                        }
                                        else
                                        {
                                            int nCS1pos = nWriteFrom + nWriteCount;
                                            int nCS2pos = nCS1pos + 1;
                                            int nCrLfPromptpos1 = nCS2pos + 1;
                                            int nCrLfPromptpos2 = nCrLfPromptpos1 + 1;
                                            int nCrLfPromptpos3 = nCrLfPromptpos2 + 1;
                                            if (nCS1pos < bytes.Length)
                                            {
                                                cs1 = bytes[nCS1pos];
                                                bDoneCS1 = true;
                                            }
                                            if (nCS2pos < bytes.Length)
                                            {
                                                cs2 = bytes[nCS2pos];
                                                bDoneCS2 = true;
                                            }
                                            if (nCrLfPromptpos1 < bytes.Length)
                                            {
                                                bDoneCRLFPrompt1 = true;
                                            }
                                            if (nCrLfPromptpos2 < bytes.Length)
                                            {
                                                bDoneCRLFPrompt2 = true;
                                            }
                                            if (nCrLfPromptpos3 < bytes.Length)
                                            {
                                                bDoneCRLFPrompt3 = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The whole rest of the chunk is file data.
                                        nWriteCount = bytes.Length - nWriteFrom;
                                    }
                                    InputBytesStream.Write(bytes, nWriteFrom, nWriteCount);
                                    if (theProgressBarUpdate != null)
                                    {
                                        theProgressBarUpdate(nWriteCount);
                                    }
                                }
                                // Counts every byte, including echo and trailing bytes, so the
                                // offsets above line up on the next chunk.
                                readByteCounter += bytes.Length;
                            }

                            // The third prompt byte completes the read: the data is checked and
                            // saved, or decoded into LastResult, and then the callback is called.
                            if (bDoneCRLFPrompt3)
                            {
                                bContinueDataWait = false;
                                var fileOutput = InputBytesStream.ToArray();
                                // Trace lines are appended to a debug text file in the user's
                                // personal documents folder at each completion stage.
                                String path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(path, "OceanDebug.txt"), true))
                                {
                                    sw.WriteLine("A01~~~~~~~~~~~~~~~~~~~ docPath = " + path);
                                }
                                if (NoFileFromReadByte == false)
                                {
                                    using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(path, "OceanDebug.txt"), true))
                                    {
                                        sw.WriteLine("A02~~~~~~~~~~~~~~~~~~~ NoFileFromByte = False");
                                    }
                                    // A file is written only when a file name was given with the
                                    // read.
                                    if (ReadBytesFileName != "")
                                    {
                                        using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(path, "OceanDebug.txt"), true))
                                        {
                                            sw.WriteLine("A03~~~~~~~~~~~~~~~~~~~ ReadBytesFileName != empty string");
                                        }
                                        // The received file bytes are checked against the two
                                        // checksum bytes that followed them.
                                        if (TvpModelMaster.Instance.vpUtility.CheckCRC(fileOutput, cs1, cs2))
                                        {
                                            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(path, "OceanDebug.txt"), true))
                                            {
                                                sw.WriteLine("A04~~~~~~~~~~~~~~~~~~~ Checksum Passed");
                                            }
                                            File.WriteAllBytes(System.IO.Path.Combine(TvpPlatformSpecific.ThisDataRawLocation(), ReadBytesFileName), fileOutput);
                                            _vpStatus = VpCommsStatus.Completed;
                                            _residual = "";
                                            _vpReadMode = VpCommsReadMode.None;
                                        }
                                        else
                                        {
                                            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(path, "OceanDebug.txt"), true))
                                            {
                                                sw.WriteLine("A05~~~~~~~~~~~~~~~~~~~ Checksum Failed");
                                            }
                                            // A failed check sets the error state, stops the
                                            // transfer, shows message M-77 and turns off the
                                            // download indicator.
                                            _vpStatus = VpCommsStatus.ErrorState;
                                            bContinueDataWait = false;
                                            TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 003");
                                            StopDownload(true);
                                            TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 003 Done");
                                            TvpModelMaster.Instance.vpUtility.DoErrorMessage("M-77");
                                            TvpModelMaster.Instance.mainWindow.DownloadIndOff(true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Decodes the collected bytes with the platform default
                                    // encoding.
                                    LastResult = System.Text.Encoding.Default.GetString(fileOutput);
                                    _vpStatus = VpCommsStatus.Completed;
                                    _residual = "";
                                    _vpReadMode = VpCommsReadMode.None;
                                }
                                // The stream is disposed here; the next ReadBytes or
                                // ReadBytesWithAck call creates a new one.
                                InputBytesStream.Dispose();
                                if (theReadBytesCallback != null)
                                {
                                    theReadBytesCallback();
                                }
                            }
                        }
                        else
                        {
                            // no read pending: handle incoming lines
                            foreach (Byte b in bytes)
                            {
                                _residual += ((char)b).ToString();
                            }
                            // Line handling never restarts the timeout.
                            bContinueDataWait = false;
                            int nIndex;
                            do
                            {
                                // Each complete line is handled in turn until a line starts a
                                // read. A partial line stays in _residual until more data arrives.
                                nIndex = _residual.IndexOf("\r\n");
                                if (nIndex > -1)
                                {
                                    string sCommandLine;
                                    sCommandLine = _residual.Substring(0, nIndex);
                                    if (_residual.Length > (nIndex + 2))
                                    {
                                        _residual = _residual.Substring(nIndex + 2);
                                    }
                                    else
                                    {
                                        _residual = "";

                                    }
                                    // Lines of 4 characters or fewer are dropped, and one leading
                                    // ">" prompt is removed before the check below.
                                    if (sCommandLine.Length > 4)
                                    {
                                        if (sCommandLine.Substring(0, 1) == ">")
                                        {
                                            sCommandLine = sCommandLine.Substring(1);
                                        }
                                        // Lines starting with "$PV" go to the script function
                                        // processIncomingMsg.
                                        if (sCommandLine.Substring(0, 3) == "$PV")
                                        {
                                            TvpModelMaster.Instance.vpScriptEngine.RunFunctionS_None("ProcessIncomingData", "processIncomingMsg", sCommandLine);
                                        }
                                        // While an auto-download folder is set, every kept line,
                                        // not only "$PV" lines, sets the script to step 10 of
                                        // DownloadAutoFile and runs it.
                                        if (TvpModelMaster.Instance.FileToAutoDownloadFolder != "")
                                        {
                                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.scriptFile = "Download";
                                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.proc = "DownloadAutoFile";
                                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.subProc = "DownloadAutoFile";
                                            TvpModelMaster.Instance.vpScriptEngine.scriptHelper.nextstep = "10";
                                            TvpModelMaster.Instance.vpScriptEngine.RunFunctionSS_None("Download", "DownloadAutoFile", TvpModelMaster.Instance.FileToAutoDownloadFolder, TvpModelMaster.Instance.FileToAutoDownloadFile);
                                        }
                                    }
                                }
                            } while (nIndex > -1 && _vpReadMode == VpCommsReadMode.None);
                        }
                        // A read still waiting gets a fresh TimeOutMs window, so the timeout
                        // measures silence between chunks, not total time.
                        if (bContinueDataWait)
                        {
                            TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
                        }
                    }
                    #endregion Read Bytes with Ack

                }

            }

        }



        /// <summary>
        /// Copies at most the given number of bytes in pieces of up to 32768 bytes; it stops early
        /// when the input runs out, and a count of 0 or less copies nothing.
        /// </summary>
        public static void CopyXBytesStream(Stream input, Stream output, int bytes)
        {
            byte[] buffer = new byte[32768];
            int read;
            while (bytes > 0 &&
                   (read = input.Read(buffer, 0, Math.Min(buffer.Length, bytes))) > 0)
            {
                output.Write(buffer, 0, read);
                bytes -= read;
            }
        }

        /// <summary>
        /// Ends an acknowledged read. Stop code 0 marks it Completed; the codes used here, 1 for a
        /// bad handshake, 2 for a failed final check and 4 for exhausted retries, mark it Timeout
        /// and call StopDownload.
        /// </summary>
        public void AckStop(int StopCode)
        {
            TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // LastResult is cleared, so an acknowledged read leaves no text result; the data goes
            // only to the file.
            LastResult = "";
            _vpReadMode = VpCommsReadMode.None;
            if (StopCode == 0)
            {
                vpStatus = VpCommsStatus.Completed;
            }
            else
            {
                vpStatus = VpCommsStatus.Timeout;
                TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 001");
                StopDownload(true);
                TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 001 Done");
            }
            AckStepNo = 0;
            // Blocks the calling thread for 1 s before the completion callback runs.
            System.Threading.Thread.Sleep(1000);
            if (theReadBytesCallback != null)
            {
                theReadBytesCallback();
            }
        }

        /// <summary>
        /// Each retry raises AckRetryCount here and again in doRealAckRetry. From 0: 1 then 2 for
        /// the first resend, 3 then 4 for the second, and the third call reaches 5 and stops with
        /// code 4.
        /// </summary>
        public void DoAckRetry()
        {
            AckRetryCount++;
            if (AckRetryCount < 4)
            {
                // When the winch joggle is on, a UDP joggle must succeed before the block is
                // re-requested; otherwise the read stops with code 4.
                if (TvpModelMaster.Instance.mainWindow.IsWinchJoggleOn)
                {
                    TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (TvpModelMaster.Instance.mainWindow.DoUDPJoggleWinch())
                    {
                        doRealAckRetry();
                    }
                    else
                    {
                        AckStop(4);
                    }
                    return;
                }
                {
                    doRealAckRetry();
                }
            }
            else
            {
                AckStop(4);
            }
        }

        /// <summary>
        /// Empties the block buffer and sends a 3-byte reply, block number high byte first: Ack
        /// with the last good block number when nothing of the block is buffered, else Nak with the
        /// current block number.
        /// </summary>
        public void doRealAckRetry()
        {
            BlockInputBytesStream = new MemoryStream();
            AckRetryCount++;
            // This second count, with a limit of 6, also ends the read with stop code 4 when
            // exceeded.
            if (AckRetryCount < 6)
            {
                Byte[] buffer = new Byte[3];
                if (BlockInputBytesStream.Length == 0)
                {
                    AckOutwardBlockNo = nLastDoneInwardBlockNo % 65536;
                    AckOutwardBlockNo1 = nLastDoneInwardBlockNo / 256;
                    AckOutwardBlockNo2 = nLastDoneInwardBlockNo % 256;
                    buffer[0] = (byte)this.Ack;
                }
                else
                {
                    AckOutwardBlockNo = AckInwardBlockNo % 65536;
                    AckOutwardBlockNo1 = AckOutwardBlockNo / 256;
                    AckOutwardBlockNo2 = AckOutwardBlockNo % 256;
                    buffer[0] = (byte)this.Nak;
                }
                buffer[1] = (byte)AckOutwardBlockNo1;
                buffer[2] = (byte)AckOutwardBlockNo2;

                // The timeout is armed again before sending, so a silent retry leads to another
                // attempt from OnTimeoutTimer.
                TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
                BlockInputBytesStream = new MemoryStream();
                SendByteArray(buffer);
            }
            else
            {
                AckStop(4);
            }

        }




        /// <summary>
        /// Removes and returns up to nNumBytes characters from the front of Residual. For "ABCDE"
        /// and 2 it returns "AB" and leaves "CDE"; a count at or above the length returns
        /// everything and clears it.
        /// </summary>
        public string NextCharsFromResidual(int nNumBytes)
        {
            String sNextChars = "";
            if (Residual.Length > nNumBytes)
            {
                sNextChars = Residual.Substring(0, nNumBytes);
                this.Residual = Residual.Remove(0, nNumBytes);
            }
            else
            {
                sNextChars = Residual;
                this.ClearResidual();
            }
            return sNextChars;
        }


        /// <summary>
        /// Calls the pending read-bytes callback if one is set.
        /// </summary>
        private void DoPostClearInputDataAfterDownload()
        {
            if (theReadBytesCallback != null)
            {
                theReadBytesCallback();
            }
        }


        /// <summary>
        /// Timer callback on a thread-pool thread, so main-window calls go through the UI
        /// dispatcher. The timer is stopped first so it cannot fire again while this runs.
        /// </summary>
        private void OnTimeoutTimer(object state)
        {
            bool bDelayUpdateToMainWindow = false;
            TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (_vpReadMode == VpCommsReadMode.ReadBytesAck)
            {
                // During block transfer, a silent period under 4 retries goes through DoAckRetry,
                // which re-acknowledges or stops.
                if (AckStepNo == 2)
                {
                    if (AckRetryCount < 4)
                    {
                        bDelayUpdateToMainWindow = true;
                        DoAckRetry();
                    }
                }
                // During the handshake, a timeout only extends the wait without resending. With
                // the 20000 ms set by ReadBytesWithAck this allows 4 extra windows, 100 s in all,
                // before the give-up path below.
                if (AckStepNo == 1)
                {
                    if (AckRetryCount < 4)
                    {
                        bDelayUpdateToMainWindow = true;
                        TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
                        AckRetryCount++;
                    }
                }
            }
            // Reached for ReadUntil and ReadBytes timeouts, and for acknowledged reads whose
            // retries are used up or whose step is 0 or 3.
            if (bDelayUpdateToMainWindow == false)
            {
                if (_vpReadMode == VpCommsReadMode.ReadUntil)
                {
                    // When the script helper's redo call returns true, nothing more is done here;
                    // otherwise the read fails with Timeout and the main window's indicators are
                    // reset.
                    if (!TvpModelMaster.Instance.vpScriptEngine.scriptHelper.RedoLastReadUntil())
                    {
                        _vpStatus = VpCommsStatus.Timeout;
                        _vpReadMode = VpCommsReadMode.None;
                        if (theReadUntilCallback != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => theReadUntilCallback()));
                        }
                        TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            TvpModelMaster.Instance.mainWindow.BusyOff();
                            TvpModelMaster.Instance.mainWindow.DownloadIndOff(false);
                        }));
                        return;
                    }
                }
                else
                {
                    // Every mode other than ReadUntil ends here. Unless the script helper redoes
                    // the read, it raises DataReadTimeout, sets TimedOut, stops the transfer and
                    // shows "Download failed".
                    if (!TvpModelMaster.Instance.vpScriptEngine.scriptHelper.RedoLastReadBytes())
                    {
                        _vpStatus = VpCommsStatus.Timeout;
                        if (DataReadTimeout != null) DataReadTimeout("No serial data arrived in time");
                        _vpReadMode = VpCommsReadMode.None;
                        TimedOut = true;
                        TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 002");
                        StopDownload(true);
                        TvpModelMaster.Instance.vpUtility.DoInfoMessage("Download failed");
                        TvpModelMaster.Instance.vpUtility.WriteDebugFileMsg("HHHHH 002 Done");
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            TvpModelMaster.Instance.mainWindow.BusyOff();
                        }));
                    }
                }
            }
        }
        #endregion
        #region Members, enums etc.



        /// <summary>
        /// Result of the current read: Waiting is set by ReadUntil, Idle by the byte reads, and
        /// Completed, Timeout or ErrorState when a read ends.
        /// </summary>
        public enum VpCommsStatus
        {
            Idle,
            Waiting,
            Timeout,
            ErrorState,
            Completed
        }

        /// <summary>
        /// Chooses how ReceivedSomeData treats each chunk; None means incoming data is handled as
        /// text lines.
        /// </summary>
        public enum VpCommsReadMode
        {
            None,
            ReadUntil,
            ReadBytes,
            ReadBytesAck
        }
        #endregion Members, enums etc.

        #region Constructor-related methods and readonly data

        /// <summary>
        /// The timer is created disarmed; a read method arms it before it sends its command.
        /// </summary>
        public vpCommsDataHelper()
        {
            TimeOutTimer = new System.Threading.Timer(OnTimeoutTimer, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            _vpReadMode = VpCommsReadMode.None;
            _residual = "";
        }
        #endregion Constructor-related methods and readonly data

        #region Fields

        private VpCommsReadMode _vpReadMode;
        private VpCommsStatus _vpStatus;
        /// <summary>
        /// Marker searched for by ReadUntil; the byte reads set it to "", and a null value skips
        /// the search.
        /// </summary>
        private String _vpReadParam;
        /// <summary>
        /// The command last sent; its echo is found in the reply and its length gives where data
        /// starts.
        /// </summary>
        private String _lastCommand;
        /// <summary>
        /// Expected data size; step 1 derives the block plan from it and step 3 trims the result to
        /// it.
        /// </summary>
        private int _vpNumBytes;
        private Boolean _truncateLastCommand;
        private Boolean _truncateReadParam;
        private Boolean _srchMustBeAtEnd;
        /// <summary>
        /// Backing fields for TimeOutMs and TimeOutTimer.
        /// </summary>
        int _timeOutMs;
        System.Threading.Timer _timeOutTimer;
        public delegate void ReadUntilCallback();
        private ReadUntilCallback theReadUntilCallback;
        public ProgressBarUpdates theProgressBarUpdate;
        public delegate void ReadBytesCallback();
        private ReadBytesCallback theReadBytesCallback;
        private Encoding encoding = Encoding.GetEncoding("iso-8859-1");
        private string _commandCompleteStep = "";
        private string _commandTimeoutStep = "";


        #endregion Fields


        /// <summary>
        /// Holds the ReadUntil result, or the decoded bytes of a ReadBytes read without a file;
        /// AckStop clears it.
        /// </summary>
        private String _readResult;
        public String LastResult
        {
            get { return _readResult; }
            set { _readResult = value; }
        }

        /// <summary>
        /// Disarms the timeout without changing the read mode or status.
        /// </summary>
        internal void ScriptEnd()
        {
            TimeOutTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// All of the work runs synchronously on the UI thread. In ReadBytes mode, 0x03 is resent
        /// every 125 ms until a line end is seen or 2 seconds pass. bWaiting03 lets
        /// ReceivedSomeData gather the reply during that time. In ReadBytesAck mode, EOT is sent once.
        /// </summary>
        public void StopDownload( Boolean SendTerminateChar)
        {
            // Set before the dispatcher call and cleared at its end, so the block handler sees the
            // stop while the terminator is being sent.
            bStopDownload = true;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (SendTerminateChar)
                {
                    String sTerminateChar = "";
                    // The terminator is a single 0x03 character.
                    sTerminateChar = sTerminateChar + "" + ((char)0x03);

                    if (_vpReadMode == VpCommsReadMode.ReadBytes)
                    {
                        // Resends 0x03 every 125 ms until the script helper reports a line end,
                        // for at most 2 s, which is about 16 sends.
                        System.DateTime dtGiveUp = System.DateTime.Now.AddSeconds(2);
                        TvpModelMaster.Instance.vpScriptEngine.scriptHelper.GotCrLf = false;
                        bWaiting03 = true;
                        while (TvpModelMaster.Instance.vpScriptEngine.scriptHelper.GotCrLf == false && System.DateTime.Now < dtGiveUp)
                        {
                            SendSomeData(sTerminateChar);
                            System.Threading.Thread.Sleep(125);
                        }
                        bWaiting03 = false;
                    }
                    else if (_vpReadMode == VpCommsReadMode.ReadBytesAck)
                    {
                        SendSomeData(Eot.ToString());
                    }
                    // The read mode is cleared only when a terminator was requested; the
                    // indicators below are reset either way.
                    _vpReadMode = VpCommsReadMode.None;
                }
            bStopDownload = false;
            TvpModelMaster.Instance.mainWindow.DownloadIndOff(true);
            TvpModelMaster.Instance.mainWindow.BusyOff();
            }));
        }


        #region Methods

        public abstract void SendSomeData(string sSendMsg);
        public abstract void SendByteArray(byte[] aSendMsg);


        public event Action<string> DataReadTimeout;

        /// <summary>
        /// Starts a text read. bNoMore makes the marker valid only at the end of the buffered text,
        /// and the truncate flags drop the command echo and the marker from the result. The mode
        /// and timer are set before the send, so any reply handled after it is matched in ReadUntil
        /// mode.
        /// </summary>
        public void ReadUntil(String sCommand, String sLookFor, int timeOutMs, Boolean bClearResidualFirst, Boolean bTruncateCommand, Boolean bTruncateLookFor, Boolean bNoMore, ReadUntilCallback passedInReadUntilCallback)
        {
            _vpReadParam = sLookFor;
            _lastCommand = sCommand;
            _truncateLastCommand = bTruncateCommand;
            _truncateReadParam = bTruncateLookFor;
            _srchMustBeAtEnd = bNoMore;
            _vpStatus = VpCommsStatus.Waiting;
            if (bClearResidualFirst)
            {
                _residual = "";
            }
            theReadUntilCallback = passedInReadUntilCallback;
            TimeOutMs = timeOutMs;

            TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
            _vpReadMode = VpCommsReadMode.ReadUntil;
            SendSomeData(sCommand);
        }



        /// <summary>
        /// Starts an acknowledged block read into the named file with a fixed 20000 ms timeout,
        /// beginning at step 1, which waits for the echoed command and the block size.
        /// </summary>
        public void ReadBytesWithAck(String sCommand, int nNumBytes, ReadBytesCallback passedInReadAckBytesCallback, String sFileName)
        {
            InputBytesStream = new MemoryStream();
            BlockInputBytesStream = new MemoryStream();
            readByteCounter = 0;
            cs1 = 0x00;
            cs2 = 0x00;
            ReadBytesFileName = sFileName;
            _vpReadMode = VpCommsReadMode.ReadBytesAck;
            _vpReadParam = "";
            _vpNumBytes = nNumBytes;
            _lastCommand = sCommand;
            theReadBytesCallback = passedInReadAckBytesCallback;
            vpStatus = VpCommsStatus.Idle;

            TimeOutMs = 20000;
            TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
            AckStepNo = 1;
            AckRetryCount = 0;
            _thisAckData = "";
            System.Console.WriteLine(System.DateTime.Now.ToString());
            SendSomeData(sCommand);
        }
        /// <summary>
        /// Starts a counted read of nNumBytes bytes after the command echo, followed by two
        /// checksum bytes and three prompt bytes. The reply is saved to sFileName, or decoded into
        /// LastResult when NoFileFromReadByte is set.
        /// </summary>
        public void ReadBytes(String sCommand, int nNumBytes, Boolean bTruncateCommand, int timeOutMs, Boolean bClearResidualFirst, ReadBytesCallback passedInReadBytesCallback, String sFileName)
        {
            InputBytesStream = new MemoryStream();
            readByteCounter = 0;
            // Every progress flag is cleared, because ReceivedSomeData relies on them to resume
            // across chunk boundaries.
            bDoneCmd = false;
            bDoneFile = false;
            bDoneCS1 = false;
            bDoneCS2 = false;
            bDoneCRLFPrompt1 = false;
            bDoneCRLFPrompt2 = false;
            bDoneCRLFPrompt3 = false;
            cs1 = 0x00;
            cs2 = 0x00;
            ReadBytesFileName = sFileName;
            // The file data ends after the echoed command plus nNumBytes bytes; a 5-character
            // command with 100 bytes gives 105.
            nCmdAndFileLength = sCommand.Length + nNumBytes;
            _vpReadMode = VpCommsReadMode.ReadBytes;
            _vpReadParam = "";
            _vpNumBytes = nNumBytes;
            if (bTruncateCommand)
            {
                _vpNumBytes = _vpNumBytes + sCommand.Length;
            }
            _lastCommand = sCommand;
            _truncateLastCommand = bTruncateCommand;
            _truncateReadParam = false;
            if (bClearResidualFirst)
            {
                _residual = "";
            }
            theReadBytesCallback = passedInReadBytesCallback;
            vpStatus = VpCommsStatus.Idle;
            TimeOutMs = timeOutMs;
            TimeOutTimer.Change(TimeOutMs, System.Threading.Timeout.Infinite);
            SendSomeData(sCommand);
        }

        #endregion Methods

        #region Events

        public event Action OnCommandComplete;
        /// <summary>
        /// Raised on each ReadUntil chunk with the whole buffered text.
        /// </summary>
        public event Action<String> OnReceivedData;
        public event Action<String> OnReceivedDataNewBit;
        #endregion Events

        #region Additional Properties


        /// <summary>
        /// One-shot timer shared by all read modes; every arm uses TimeOutMs as the due time with
        /// periodic firing off.
        /// </summary>
        public System.Threading.Timer TimeOutTimer
        {
            get { return _timeOutTimer; }
            set { _timeOutTimer = value; }
        }
        #endregion Additional Properties

        /// <summary>
        /// Timeout in milliseconds used each time the timer is rearmed: the caller's value for
        /// ReadUntil and ReadBytes, 20000 for acknowledged reads.
        /// </summary>
        public int TimeOutMs
        {
            get { return _timeOutMs; }
            set { _timeOutMs = value; }
        }
        public VpCommsStatus vpStatus
        {
            get { return _vpStatus; }
            set { _vpStatus = value; }
        }

    }
    
}
