-- 1Comms.lua: instrument family 1: the reading of the instrument's answers
-- that the family's scripts share, loaded with require("1Comms").

local comms = {}

comms.PROMPT = "\r\n>"                  -- every answer ends with the prompt

-- The answer's lines, without the echoed command and unprompted $PV reports.
function comms.lines(reply)
  local t = {}
  for l in (reply or ""):gmatch("[^\r\n]+") do
    l = l:match("^%s*(.-)%s*$")
    if l ~= "" and not l:find("^[#$]") then t[#t + 1] = l end
  end
  return t
end

function comms.isOK(reply)
  for _, l in ipairs(comms.lines(reply)) do
    if l == "OK" then return true end
  end
  return false
end

function comms.split(text, sep)
  local t = {}
  for part in (text .. sep):gmatch("(.-)" .. sep) do t[#t + 1] = part end
  return t
end

-- Sends cmd and reads up to the prompt; the reply comes back at goodStep, a timeout at errorStep.
function comms.ask(cmd, timeout, goodStep, errorStep)
  ScriptSystem.ReadUntil(cmd .. "\r", comms.PROMPT, timeout, "Y", "Y", "Y", goodStep, errorStep)
end

return comms
