-- 1Download.lua: instrument family 1: the download tab's filter, the cast
-- list, downloads (manual and auto mode), delete, clear card, and the raw cast (.bin) to .vp2.
-- A procedure that waits for the instrument is a step machine: ReadUntil/ReadBytes name its
-- good and error steps, and ScriptSystem calls the same procedure (scriptFile, proc) again when
-- the reply or the timeout comes. Only ScriptSystem is used; nothing runs at load time.

local comms = require("1Comms")
local lines, isOK, split, ask = comms.lines, comms.isOK, comms.split, comms.ask
local HEADER_BYTES = 66                 -- raw cast: time 14, position 8, site 40, interval 2, count 2
local NO_POSITION = 999
local DEPTH_LATITUDE = 45               -- for depth when the cast has no position

local dpFrom, dpTo                      -- the filter's date pickers
local listFrom, listTo                  -- UTC "yyyy/MM/dd HH:mm:ss" limits of the list; nil: all
local dl = {}                           -- the cast being downloaded
local deleteFailed = false

---------------------------------------------------------------------------- the filter screen

local function addButtons()             -- MainWindow.ADownloadButtonIsClicked maps them back
  local s = ScriptSystem
  s.AddDWBGButton("M-72", 0, 1)         -- today
  s.AddDWBGButton("M-73", 0, 2)         -- yesterday
  s.AddDWBGButton("M-71", 1, 1)         -- the pickers' dates
  s.AddDWBGButton("M-79", 1, 2)         -- all
end

-- The pickers' labels and empty dates, and the top panel, in the current language.
local function refreshFilterScreen()
  local s = ScriptSystem
  local today = os.date("%Y-%m-%d")
  if dpFrom ~= nil then
    dpFrom.xLabel = s.getMsg("M-5140")
    dpTo.xLabel = s.getMsg("M-5141")
    if dpFrom.xText == "" then dpFrom.xText = today end
    if dpTo.xText == "" then dpTo.xText = today end
  end
  local code = s.CurrentInstrumentCode()
  if code ~= nil and code ~= "" then
    s.UpdateTopPanelCompleteText(s.DecodeInstrumentCode(code) .. "#|#D" .. s.getMsg("M-5101")
      .. ": " .. (s.GetSelectedInstrumentSerialNo() or ""))
  end
end

-- MainWindow.DoDownloadFilterPage, after connecting (componentStackLayout: DownloadFilterPanel).
function SetupFilterScreen()
  local s = ScriptSystem
  local today = os.date("%Y-%m-%d")
  dpFrom = s.addDatePickerBox("M-5140", today, "", "dpFrom", "", "")
  dpTo = s.addDatePickerBox("M-5141", today, "", "dpTo", "", "")
  s.DWBGRSize("DBGR0", "40")
  s.DWBGRSize("DBGR1", "40")
  s.DWBGRSize("DBGR2", "0")
  s.DWBGRSize("DBGR3", "0")
  s.DWBGCSize("DBGC0", "*")             -- two centred columns of buttons
  s.DWBGCSize("DBGC1", "130")
  s.DWBGCSize("DBGC2", "130")
  s.DWBGCSize("DBGC3", "*")
  s.DWBGCSize("DBGC4", "0")
  s.DWBGCSize("DBGC5", "0")
  addButtons()
end

-- The download tab is shown.
function UpdateFilterScreen()
  refreshFilterScreen()
end

-- The language changed while connected. The buttons' captions are what ADownloadButtonIsClicked
-- matches, and no call renames them, so new ones are laid over the old ones.
function UpdateDownloadFilterScreenLabels()
  refreshFilterScreen()
  addButtons()
end

---------------------------------------------------------------------------- the cast list

-- "yyyy/MM/dd HH:mm:ss" from DownloadYYYYMMDDutc* and DownloadHHMMSSutc* (whose separators
-- follow the PC's culture, and whose hour may have one digit).
local function utcText(day, time)
  day = day:gsub("%D", "/")
  time = time:gsub("%D", ":")
  if #time == 7 then time = "0" .. time end
  return day .. " " .. time
end

local function startList(cmd)
  local s = ScriptSystem
  s.ClearDownloads()
  s.BusyInd(s.getMsg("M-5113"))
  s.scriptFile = "Download"
  s.proc = "ListFiles"
  ask(cmd, 10000, "420", "490")
end

-- The casts of local days fromDay..toDay (dates as DateTime.Parse reads them).
local function listDays(fromDay, toDay)
  local s = ScriptSystem
  s.DownloadLocalFrom(fromDay, "00:00:00")
  s.DownloadLocalTo(toDay, "23:59:59")
  listFrom = utcText(s.DownloadYYYYMMDDutcFrom, s.DownloadHHMMSSutcFrom)
  listTo = utcText(s.DownloadYYYYMMDDutcTo, s.DownloadHHMMSSutcTo)
  if listFrom > listTo then listFrom, listTo = listTo, listFrom end
  startList("#400;" .. listFrom:sub(1, 10) .. ";" .. listTo:sub(1, 10))
end

-- The four buttons (MainWindow.ADownloadButtonIsClicked; no step set).
function GetFilesToday()
  local today = os.date("%Y-%m-%d")
  listDays(today, today)
end

function GetFilesYesterday()
  local yesterday = os.date("%Y-%m-%d", os.time() - 86400)
  listDays(yesterday, yesterday)
end

function GetFilesFilter()
  if dpFrom == nil or dpFrom.xText == "" or dpTo.xText == "" then
    ScriptSystem.ErrorStop("M-78")
    return
  end
  listDays(dpFrom.xText, dpTo.xText)
end

function GetFilesAll()
  listFrom, listTo = nil, nil
  startList("#400")
end

-- #400's answer: one <folder>,<name>,<yyyy/MM/dd>,<HH:mm:ss>,<size> a line. The instrument lists
-- whole UTC days, so casts outside the local days asked for are left out.
function ListFiles()
  local s = ScriptSystem
  if s.CheckNextStepIs("420") then
    s.nextstep = ""
    local refused = false
    for _, l in ipairs(lines(s.CmdResult)) do
      local f = split(l, ",")
      if #f == 5 then
        local start = f[3] .. " " .. f[4]
        if listFrom == nil or (start >= listFrom and start <= listTo) then
          s.AddFileDesc(f[3], f[4], f[5], f[2], f[1])
        end
      elseif l == "ERR" then
        refused = true
      end
    end
    s.BusyInd("Off")
    if refused then s.ErrorStop("M-5111") end
  elseif s.CheckNextStepIs("490") then
    s.nextstep = ""
    -- a timeout: vpCommsDataHelper has told the user and hides the busy indicator itself
  end
end

-- btnDoDownloadClicked: an estimate of the download time, and whether to ask first.
function calcdownloadtime()
  local s = ScriptSystem
  local bytesPerSecond, secondsPerFile = 10000, 2     -- 2: #402, one stream
  if s.downloadtype == 1 then
    bytesPerSecond, secondsPerFile = 6000, 4          -- 1: #403, blocks acknowledged one by one
  end
  s.downloadsecs = s.downloadNumBytes / bytesPerSecond + s.downloadNumFiles * secondsPerFile
  s.downloadDoWarning = (s.downloadsecs > 60) and "Yes" or "No"
end

---------------------------------------------------------------------------- .bin to .vp2

-- "yyyy/MM/dd HH:mm:ss.fff", secs after the start (the C# text's separators follow the culture).
local function rowTime(t, secs)
  local d = ScriptSystem.DateTimeSplitAndTickTimeToString(t.y, t.mo, t.d, t.h, t.mi, t.s, secs)
  d = d:gsub("%D", "")
  return d:sub(1, 4) .. "/" .. d:sub(5, 6) .. "/" .. d:sub(7, 8) .. " " .. d:sub(9, 10) .. ":"
    .. d:sub(11, 12) .. ":" .. d:sub(13, 14) .. "." .. d:sub(15, 17)
end

-- Turns Data/Raw/<binName> (the raw cast) into Data/<vp2Name>,
-- fills the thumbnail points, and returns what the file list stores; nil if it can't be read.
function ConvertBinToVp2(binName, vp2Name)
  local s = ScriptSystem
  s.InputBinaryOpenFile(binName)
  local stamp = s.InputBinaryReadString(14)             -- start, UTC yyyyMMddHHmmss
  local t = {}
  t.y, t.mo, t.d, t.h, t.mi, t.s = stamp:match("^(%d%d%d%d)(%d%d)(%d%d)(%d%d)(%d%d)(%d%d)$")
  if t.y == nil then
    s.InputBinaryCloseFile()
    return nil
  end
  for k, v in pairs(t) do t[k] = tonumber(v) end
  if t.mo < 1 or t.mo > 12 or t.d < 1 or t.d > 31 or t.h > 23 or t.mi > 59 or t.s > 59 then
    s.InputBinaryCloseFile()
    return nil
  end
  local lat = s.InputBinaryReadSingle()
  local lon = s.InputBinaryReadSingle()
  local hasPosition = math.abs(lat) <= 90 and math.abs(lon) <= 180   -- 999: none
  local site = s.InputBinaryReadSiteInfo(40)
  local unicode = s.SiteInfoIsUniCode
  if unicode == "Y" then                                -- UTF-16 hex, as ConvertToUTF16Compressed
    site = s.ConvertToUTF16Compressed(s.ConvertUnicodeHexToString(site))
  else
    site = s.TrimStringAtFirstNull(site)
  end
  local interval = s.InputBinaryReadSmallInt() / 1000  -- seconds between records
  local count = s.InputBinaryReadSmallInt()
  local depthLatitude = hasPosition and lat or DEPTH_LATITUDE

  local rows, maxDepth = {}, 0
  s.NewThumbnail()
  for i = 0, count - 1 do
    if s.InputBinaryEOF then break end
    local pressure = s.InputBinaryReadSingle()         -- dBar
    local temperature = s.InputBinaryReadSingle()      -- C
    local velocity = s.InputBinaryReadSingle()         -- m/s
    local depth = s.CalcDepth(pressure, depthLatitude)
    local salinity = s.CalcSalinity(temperature, pressure, velocity)
    local density = s.CalcDensity(temperature, pressure, salinity)
    if depth > maxDepth then maxDepth = depth end       -- NaN never is
    s.AddPointToThumbnailList(velocity, depth)
    rows[#rows + 1] = string.format("%s\t%.3f\t%.3f\t%.3f\t%.3f\t%.3f\t%.3f", rowTime(t, i * interval),
      depth, pressure, velocity, temperature, salinity, density)
  end
  s.InputBinaryCloseFile()

  local function position(v) return hasPosition and string.format("%.5f", v) or tostring(NO_POSITION) end
  local header = {
    "DeviceType=SVP",
    "SerialNumber=" .. (s.GetSelectedInstrumentSerialNo() or ""),
    "InstrumentCode=" .. (s.CurrentInstrumentCode() or ""),
    string.format("DataStartTime=%04d/%02d/%02d %02d:%02d:%02d", t.y, t.mo, t.d, t.h, t.mi, t.s),
    "Latitude=" .. position(lat),
    "Longitude=" .. position(lon),
    "SiteInfo=" .. site,
    "SiteInfoType=" .. ((unicode == "Y") and "Unicode" or "ASCII"),
    string.format("MaxDepthM=%.3f", maxDepth),
    "RowCount=" .. #rows,
    "[COLUMNS]", "Time=", "Depth=m", "Pressure=dBar", "Sound Velocity=m/s", "Temperature=C",
    "Salinity=PSU", "Density=kg/m3",
    "[DATA]",
    "Time\tDepth\tPressure\tSound Velocity\tTemperature\tSalinity\tDensity",
    "\tm\tdBar\tm/s\tC\tPSU\tkg/m3",
  }
  s.OutputOpenFile(vp2Name)
  for _, l in ipairs(header) do s.OutputWriteline(l) end
  for _, l in ipairs(rows) do s.OutputWriteline(l) end
  s.OutputCloseFile()

  return { lat = hasPosition and lat or NO_POSITION, lon = hasPosition and lon or NO_POSITION,
           site = site, unicode = unicode, maxDepth = maxDepth, rows = #rows, start = t }
end

---------------------------------------------------------------------------- downloads

local function downloadFailed(msg)
  ScriptSystem.ErrorStop(msg)
  ScriptSystem.DownloadIndOff(true)     -- ends the series; the instrument runs casts again
end

-- #403 (acknowledged blocks) or #402 (one stream) into Data/Raw/<name>.bin.
local function startDownload(folder, name, size)
  local s = ScriptSystem
  local base = name:gsub("%.[^.]*$", "")
  dl = { size = tonumber(size) or 0, bin = base .. ".bin", vp2 = base .. ".vp2" }
  if dl.size < HEADER_BYTES then
    downloadFailed("M-5143")
    return
  end
  s.NoFileFromReadByte("N")             -- the bytes go to the file
  local where = ";" .. folder .. ";" .. name .. "\r"
  if s.RequestedDownloadWithAck() == 1 then
    s.ReadBytesWithAck("#403" .. where, dl.size, "20", "90", dl.bin)
  else
    s.ReadBytes("#402" .. where, dl.size, 10000, "Y", "Y", "20", "90", dl.bin)
  end
end

-- The cast arrived (its CRC checked by vpCommsDataHelper): to .vp2, then stored. SaveFileDetailsToDb lists
-- it, sends "DownloadFile"/"Done" (the next file) and, in auto mode, exports it.
local function downloadReply()
  local s = ScriptSystem
  if s.CheckNextStepIs("20") then
    local info = ConvertBinToVp2(dl.bin, dl.vp2)
    if info == nil then
      downloadFailed("M-5143")
      return
    end
    local t = info.start
    s.StoreMaxDepth(info.maxDepth)
    s.DoChartPicAndSaveFileDetailsToDb(info.lat, info.lon, dl.vp2, info.site,
      106, string.format("%.3f", info.maxDepth), 105, tostring(info.rows), 0, "",
      t.y, t.mo, t.d, t.h, t.mi, t.s, info.unicode)
  elseif s.CheckNextStepIs("90") then
    -- A failed read (AckStop, a bad checksum) has already stopped the download in
    -- vpCommsDataHelper (StopDownload: DownloadIndOff(true), the instrument runs casts again),
    -- and this step may come on its timer thread: only the message here.
    s.ErrorStop("M-5144")
  end
end

-- MainWindow.DoNextFile (nextstep "10"), one selected file of the list.
function DownloadAFile(folder, name, size)
  local s = ScriptSystem
  if s.CheckNextStepIs("10") then
    if s.DoStopClicked() == "Y" then    -- Stop pressed between two files
      s.bDoStop = false
      s.DownloadIndOff(true)
      return
    end
    startDownload(folder, name, size)
  else
    downloadReply()
  end
end

-- vpCommsDataHelper in auto mode (nextstep "10"), for the cast that processIncomingMsg handed on
-- with its size in downloadNumBytes.
function DownloadAutoFile(folder, name)
  local s = ScriptSystem
  if s.CheckNextStepIs("10") then
    s.PrepareForDownload("", "")        -- so that the next line doesn't start it again
    startDownload(folder, name, s.downloadNumBytes)
  else
    downloadReply()
  end
end

---------------------------------------------------------------------------- delete and clear

-- DeleteYesClicked (nextstep "10"): #404 for each file, from FilesToDeleteIndex down to 0.
function DeleteAFile()
  local s = ScriptSystem
  if s.CheckNextStepIs("10") then
    deleteFailed = false
  elseif s.CheckNextStepIs("20") then
    local i = s.FilesToDeleteIndex
    if isOK(s.CmdResult) then
      s.DoneDeletingAFiles(s.FilesToDeleteGetIndex(i))
    else
      deleteFailed = true
    end
    s.FilesToDeleteIndex = i - 1
  elseif s.CheckNextStepIs("90") then
    -- a timeout: vpCommsDataHelper has told the user and hides the busy indicator itself
    return
  else
    return
  end
  local i = s.FilesToDeleteIndex
  if i >= 0 then
    ask("#404;" .. s.FilesToDeleteGetDir(i) .. ";" .. s.FilesToDeleteGetFilename(i), 5000, "20", "90")
  else
    s.DoneDeletingAllFiles()
    if deleteFailed then s.ErrorStop("M-5111") end
  end
end

-- ClearSDCardYesClicked (nextstep "10"): #405.
function ClearSDCard()
  local s = ScriptSystem
  if s.CheckNextStepIs("10") then
    ask("#405", 30000, "20", "90")
  elseif s.CheckNextStepIs("20") then
    if isOK(s.CmdResult) then
      s.DoneClearingSDCard()
    else
      s.BusyInd("Off")
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("90") then
    -- a timeout: vpCommsDataHelper has told the user and hides the busy indicator itself
  end
end
