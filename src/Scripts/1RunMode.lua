-- 1RunMode.lua: instrument family 1 (shared/design.md): back to running casts after a download.
-- A step machine: ReadUntil names its good and error steps, and ScriptSystem calls the procedure
-- (scriptFile, proc) again when the reply or the timeout comes. Only ScriptSystem is used.

local comms = require("1Comms")
local PROMPT, lines = comms.PROMPT, comms.lines

-- ScriptHelper.PutInRumModeInNotContinuous, from DownloadIndOff(true) after a download or a
-- stop (nextstep "10000"): #406 so that the instrument runs casts again.
function PutInRumModeInNotContinuous()
  local s = ScriptSystem
  if s.CheckNextStepIs("10000") then
    s.ReadUntil("#406\r", PROMPT, 3000, "Y", "Y", "Y", "10010", "10090")
  elseif s.CheckNextStepIs("10010") then
    local answer = table.concat(lines(s.CmdResult), " ")
    if answer == "OK" then
      s.NotInterrupted()
      s.logStatusMsg("Run mode on")
    elseif answer:find("ERR") then
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("10090") then
    s.ErrorStop("M-5110")
  end
end
