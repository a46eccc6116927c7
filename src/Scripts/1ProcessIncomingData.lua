-- 1ProcessIncomingData.lua: instrument family 1: unprompted $PV lines, run
-- mode and the external position.
-- A procedure that waits for the instrument is a step machine: ReadUntil names its good and
-- error steps, and ScriptSystem calls the same procedure (scriptFile, proc) again when the
-- reply or the timeout comes. Only ScriptSystem is used; nothing runs at load time.

local comms = require("1Comms")
local isOK, ask = comms.isOK, comms.ask

-- vpCommsDataHelper, for each "$PV" line while no read is pending. In auto mode a finished cast
-- ($PVCST,<folder>,<name>,<size>*XX) is handed on: vpCommsDataHelper then runs
-- Download.DownloadAutoFile(folder, name), which takes the size from downloadNumBytes.
function processIncomingMsg(line)
  local s = ScriptSystem
  if line:find("^%$PVCST,") and s.ChecksumCheck(line) == "Y" and s.IsAutoMode() == "Y" then
    local folder, name, size = line:match("^%$PVCST,([^,]+),([^,]+),(%d+)%*")
    if folder ~= nil then
      s.downloadNumFiles = 1
      s.downloadNumBytes = tonumber(size)
      s.SetLastFileDateTime(os.date("!%Y/%m/%d %H:%M:%S"))   -- when it was reported, UTC
      s.PrepareForDownload(folder, name)
      return
    end
  end
  s.logStatusMsg(line)
end

-- MainWindow.RunMode (the Run button; no step set): #406, the instrument runs casts again.
function PutInRunMode()
  local s = ScriptSystem
  if s.CheckNextStepIs("620") then
    s.nextstep = ""
    if isOK(s.CmdResult) then
      s.NotInterrupted()
    else
      s.Interrupted()                   -- still stopped: the Run button stays offered
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("690") then
    s.nextstep = ""
    s.Interrupted()
  else
    s.scriptFile = "ProcessIncomingData"
    s.proc = "PutInRunMode"
    ask("#406", 3000, "620", "690")
  end
end

-- UpdateGPSFromExternal_Click (nextstep "20"): #407 with the $PVRMC sentence that the window
-- built, then the window shows when the instrument's position was set.
function SendGPSData()
  local s = ScriptSystem
  if s.CheckNextStepIs("20") then
    local cmd = s.GetGPSCommand()
    if cmd == nil or not cmd:find("^#407;%$PVRMC,") then
      s.ErrorStop("M-5111")
      return
    end
    s.scriptFile = "ProcessIncomingData"
    s.proc = "SendGPSData"
    ask(cmd, 3000, "30", "90")
  elseif s.CheckNextStepIs("30") then
    s.nextstep = ""
    if isOK(s.CmdResult) then
      s.UpdateGPSTimeOnInstrument()
    else
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("90") then
    s.nextstep = ""
  end
end
