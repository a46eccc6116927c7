-- 1Settings.lua: instrument family 1: what follows a connection, the
-- instrument's settings tab, and low-power sleep.
-- A procedure that waits for the instrument is a step machine: ReadUntil names its good and
-- error steps, and ScriptSystem calls the same procedure (scriptFile, proc) again when the
-- reply or the timeout comes. Only ScriptSystem is used; nothing runs at load time.

local comms = require("1Comms")
local lines, isOK, split, ask = comms.lines, comms.isOK, comms.split, comms.ask
local MIN_FIRMWARE = { 1, 0 }           -- older firmware can't be used
local WINCH_FIRMWARE = { 2, 0 }         -- first firmware that sends winch messages
local RATES = { "1", "2", "4", "5", "8", "10", "16", "20", "25", "50" }   -- samples per second

local shown = {}                        -- the settings as read: SITE, RATE
local siteBox, rateBox                  -- the settings form's edit box and combo box
local pending = {}                      -- the commands still to send on Save
local sent = {}                         -- the values that Save sends

-- True when the firmware text ("2.10") is at least version {major, minor}.
local function atLeast(firmware, version)
  local major, minor = (firmware or ""):match("(%d+)%.(%d+)")
  if major == nil then return false end
  major, minor = tonumber(major), tonumber(minor)
  return major > version[1] or (major == version[1] and minor >= version[2])
end

-- TvpSerial.ConnectWithDialog, after the port opens (nextstep "20"): #001 and the window state.
function PostConnection()
  local s = ScriptSystem
  if s.CheckNextStepIs("20") then
    s.scriptFile = "Settings"
    s.proc = "PostConnection"
    ask("#001", 3000, "30", "90")
  elseif s.CheckNextStepIs("30") then
    s.nextstep = ""
    -- <serial>,<instrument code>,<firmware>,<R|I>
    local f = split(lines(s.CmdResult)[1] or "", ",")
    local serial, code, firmware, state = f[1], f[2], f[3], f[4]
    if #f < 4 or serial == "" or not code:find("^001") then
      s.ErrorStop("M-5112")
      return
    end
    -- The decoder shows the name, options and picture only for a code it hasn't shown yet, and
    -- SetSelectedInstrumentSerialNo records the code as shown, so the decoder goes first.
    local after = "#|#D" .. s.getMsg("M-5101") .. ": " .. serial
    if s.CurrentInstrumentCode() ~= code then
      s.DecoderInstrumentToTopPanel(code, after)
    else
      s.UpdateTopPanelCompleteText(s.DecodeInstrumentCode(code) .. after)
    end
    s.SetSelectedInstrumentSerialNo(serial, code)
    s.ExternalGPSAllowed("Y")           -- family 1 takes a position with #407
    s.UpdateGPSPanel()
    s.SetDownloadToggleVisible(1)       -- both #402 (fast) and #403 (acknowledged blocks)
    s.DoSleepAvailability("1")          -- #408 low-power sleep
    s.DoSleepOnOff("1")                 -- awake now, so the sleep button is enabled
    s.WinchFirmware = atLeast(firmware, WINCH_FIRMWARE) and "N" or "Y"   -- "Y" shows the warning
    if atLeast(firmware, MIN_FIRMWARE) then
      s.SetDownloadAndRobotButtonsEnabled()
    else
      s.SetDownloadAndRobotButtonsDisabled()
      s.doBadFirmware()
    end
    if state == "R" then s.Interrupted() else s.NotInterrupted() end
    s.logStatusMsg("Connected: serial " .. serial .. ", code " .. code .. ", firmware " .. firmware)
  elseif s.CheckNextStepIs("90") then
    s.nextstep = ""
  end
end

-- SettingsScreen's instrument tab (into componentStackLayout): #010, then the form.
-- The caller sets no step, so any step but this procedure's own reply steps starts it.
function ReadSettingsFromInstrument()
  local s = ScriptSystem
  if s.CheckNextStepIs("1020") then
    s.nextstep = ""
    local values = {}                   -- SITE=<text>;RATE=<samples per second>
    for _, l in ipairs(lines(s.CmdResult)) do
      for _, pair in ipairs(split(l, ";")) do
        local key, value = pair:match("^%s*(%w+)=(.*)$")
        if key then values[key:upper()] = value end
      end
    end
    local rate = tonumber(values.RATE)
    s.DoSettingsBusy("Off")
    if values.SITE == nil or rate == nil then
      s.ErrorStop("M-5112")
      return
    end
    shown = { SITE = values.SITE, RATE = tostring(rate) }
    local choices, selected = {}, 0
    for i, r in ipairs(RATES) do
      choices[i] = r
      if r == shown.RATE then selected = i end
    end
    if selected == 0 then                -- a rate the list lacks is added to it
      choices[#choices + 1] = shown.RATE
      selected = #choices
    end
    s.addHeading("M-30", "hdInstrument")
    siteBox = s.addEditBox("M-5120", shown.SITE, "", "edSite", "", "")
    rateBox = s.addComboBox(choices, "M-5121", selected, "", "cbRate", "", "")   -- index from 1
    s.addButton("M-5122", "btSave", "Settings", "SaveSettingsClicked")
  elseif s.CheckNextStepIs("1090") then
    s.nextstep = ""
    s.DoSettingsBusy("Off")
  else
    s.scriptFile = "Settings"
    s.proc = "ReadSettingsFromInstrument"
    s.DoSettingsBusy(s.getMsg("M-5113"))
    ask("#010", 3000, "1020", "1090")
  end
end

-- The form's Save button (FormButton, which sets no step): queues #011 for each changed value
-- and #012 for the clock, then SaveSettings sends them one by one.
function SaveSettingsClicked()
  local s = ScriptSystem
  if siteBox == nil then return end
  local site = siteBox.xText
  if #site > 40 or site:find("[^ -~]") or site:find(";") then   -- 40 plain characters, no ';'
    siteBox.xError = s.getMsg("M-5124")
    return
  end
  siteBox.xError = ""
  local rate = rateBox.xText
  pending = {}
  if site ~= shown.SITE then pending[#pending + 1] = "#011;SITE=" .. site end
  if rate ~= "" and rate ~= shown.RATE then pending[#pending + 1] = "#011;RATE=" .. rate end
  pending[#pending + 1] = "#012"        -- the time is added when it is sent
  sent = { SITE = site, RATE = (rate ~= "") and rate or shown.RATE }
  s.scriptFile = "Settings"
  s.proc = "SaveSettings"
  s.nextstep = "1110"
  s.DoSettingsBusy(s.getMsg("M-5113"))
  SaveSettings()
end

function SaveSettings()
  local s = ScriptSystem
  if s.CheckNextStepIs("1120") then
    if not isOK(s.CmdResult) then
      s.nextstep = ""
      s.DoSettingsBusy("Off")
      s.ErrorStop("M-5111")
      return
    end
    table.remove(pending, 1)
  elseif s.CheckNextStepIs("1190") then
    s.nextstep = ""
    s.DoSettingsBusy("Off")
    return
  elseif not s.CheckNextStepIs("1110") then
    return
  end
  if #pending > 0 then
    local cmd = pending[1]
    if cmd == "#012" then cmd = cmd .. ";" .. os.date("!%Y/%m/%d %H:%M:%S") end   -- PC's UTC
    ask(cmd, 3000, "1120", "1190")
  else
    s.nextstep = ""
    shown = sent
    s.DoSettingsBusy("Off")
    s.ShowMsg("M-5123")
  end
end

-- btnBTLPSM_Click (nextstep "20"): low-power sleep on, then the button shows the state.
function DoLPSM()
  local s = ScriptSystem
  if s.CheckNextStepIs("20") then
    s.scriptFile = "Settings"
    s.proc = "DoLPSM"
    ask("#408;1", 3000, "30", "90")
  elseif s.CheckNextStepIs("30") then
    s.nextstep = ""
    if isOK(s.CmdResult) then
      s.DoSleepOnOff("0")               -- asleep: the button is disabled until it wakes
    else
      s.DoSleepOnOff("1")
      s.ErrorStop("M-5111")
    end
  elseif s.CheckNextStepIs("90") then
    s.nextstep = ""
  end
end
