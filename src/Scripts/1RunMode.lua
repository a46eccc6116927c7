-- 1RunMode.lua: instrument family 1: back to running casts after a download.
-- A step machine: ReadUntil names its good and error steps, and ScriptSystem calls the procedure
-- (scriptFile, proc) again when the reply or the timeout comes. Only ScriptSystem is used.

local comms = require("1Comms")
local ask, isOK = comms.ask, comms.isOK

-- ScriptHelper.PutInRunModeInNotContinuous, from DownloadIndOff(true) after a download or a
-- stop (nextstep "10000"): #406 so that the instrument runs casts again.
function PutInRunModeInNotContinuous()
  local s = ScriptSystem
  if s.CheckNextStepIs("10000") then
    ask("#406", 3000, "10010", "10090")
  elseif s.CheckNextStepIs("10010") then
    s.nextstep = ""
    if isOK(s.CmdResult) then
      s.NotInterrupted()
      s.logStatusMsg("Run mode on")
    else
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("10090") then
    s.nextstep = ""
  end
end
