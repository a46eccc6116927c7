-- 999Export.lua: the export script shared by every instrument family.
--
-- MainWindow.DoTheRealExport (for each checked file) and ScriptHelper.ExportAutoMode (after each
-- stored cast) call ExportFile(types, fileName, "F"):
--   types    the "|"-ended list of extensions built from the Export page's check boxes, e.g.
--            "vp2|asvp|cs2|" (vp2 VP, csv AML, car CARIS, sva ELAC, vel Hypack, asvp Kongsberg,
--            svp Reson simplified profile, log Reson velocity profile, pro Sonardyne PRO,
--            ssp Sonardyne SPI, cs2 CSV);
--   fileName the cast's .vp2 in the data folder;
--   the third argument is not used.
-- Each chosen format is written as <name>.<ext> into ScriptSystem.ExportFolder and added to
-- ScriptSystem.ExportFileList. Everything goes through ScriptSystem (ScriptHelper), and nothing
-- here touches ScriptSystem at load time.

-- Numbers are written with string.format, which is culture invariant (always ".").
local function F(dp, x)
    return string.format("%." .. dp .. "f", x)
end

-- The non-empty arguments joined by single spaces.
local function Words(...)
    local out = {}
    for _, w in ipairs({ ... }) do
        if w ~= "" then out[#out + 1] = w end
    end
    return table.concat(out, " ")
end

-- Reads the .vp2: the key=value header up to [DATA], then the tab
-- separated rows Time, Depth, Pressure, Sound Velocity, Temperature, Salinity, Density. Rows are
-- kept as MainWindow's LoadDataWithThinning keeps them: downcast only (deeper than the last
-- kept point plus 0.01 m) with sound velocity from 1400 to 1700 m/s, and a 0 m surface point
-- copying the first kept row put before it. Rows that do not parse (the column names and units
-- lines) are skipped.
local function ReadCast(fileName)
    local head, pts = {}, {}
    ScriptSystem.OpenTextInputFile(fileName)
    local line = ScriptSystem.InTextReadLine()
    while line ~= nil and line ~= "[DATA]" do
        local k, v = string.match(line, "^([^=]+)=(.*)$")
        if k ~= nil and head[k] == nil then head[k] = v end
        line = ScriptSystem.InTextReadLine()
    end
    local last = 0
    line = ScriptSystem.InTextReadLine()
    while line ~= nil do
        local f = {}
        for v in string.gmatch(line .. "\t", "([^\t]*)\t") do f[#f + 1] = v end
        local d, sv, t, s = tonumber(f[2]), tonumber(f[4]), tonumber(f[5]), tonumber(f[6])
        if d ~= nil and sv ~= nil and t ~= nil and s ~= nil
            and d > last and sv >= 1400 and sv <= 1700 then
            if last == 0 then
                pts[#pts + 1] = { d = 0, sv = sv, t = t, s = s }
                last = 0.01
            end
            if d > last then
                pts[#pts + 1] = { d = d, sv = sv, t = t, s = s }
                last = d + 0.01
            end
        end
        line = ScriptSystem.InTextReadLine()
    end
    ScriptSystem.CloseTextInputFile()
    return head, pts
end

-- Douglas-Peucker as MainWindow's douglas_peucker: the first and last points are kept, and a
-- span is split at the point farthest from its chord, the distance being measured along the
-- sound velocity axis (m/s) at that point's depth, while that distance exceeds the tolerance.
-- An explicit stack stands in for the recursion; the points kept are the same.
local function Thin(pts, tol)
    local n = #pts
    if n < 3 then return pts end
    local keep, stack = {}, { { 1, n } }
    while #stack > 0 do
        local span = table.remove(stack)
        local a, b = span[1], span[2]
        keep[a], keep[b] = true, true
        local pa, pb = pts[a], pts[b]
        local slope = (pb.sv - pa.sv) / (pb.d - pa.d)
        local maxDist, iMax = 0, 0
        for i = a + 1, b do
            local dist = math.abs(pa.sv + slope * (pts[i].d - pa.d) - pts[i].sv)
            if dist > maxDist then maxDist, iMax = dist, i end
        end
        if maxDist > tol and iMax < b then
            keep[iMax] = true
            stack[#stack + 1] = { a, iMax }
            stack[#stack + 1] = { iMax, b }
        end
    end
    local out = {}
    for i = 1, n do
        if keep[i] then out[#out + 1] = pts[i] end
    end
    return out
end

-- What the headers need, from the .vp2 header. DataStartTime may be yyyy/MM/dd HH:mm:ss,
-- yyyy-MM-dd HH:mm:ss or yyyyMMddHHmmss; a latitude or longitude of 999 means no position.
local function CastInfo(head)
    local c = {}
    local dg = string.gsub(head.DataStartTime or head.DateStartTime or "", "%D", "")
    if #dg < 14 then dg = "18000101000000" end
    c.Y, c.M, c.D = dg:sub(1, 4), dg:sub(5, 6), dg:sub(7, 8)
    c.h, c.m, c.s = dg:sub(9, 10), dg:sub(11, 12), dg:sub(13, 14)
    c.date = c.Y .. "/" .. c.M .. "/" .. c.D
    c.time = c.h .. ":" .. c.m .. ":" .. c.s
    local lat, lon = tonumber(head.Latitude), tonumber(head.Longitude)
    c.hasPos = lat ~= nil and lon ~= nil and lat ~= 999 and lon ~= 999
        and math.abs(lat) <= 90 and math.abs(lon) <= 180
    c.lat, c.lon = c.hasPos and lat or 0, c.hasPos and lon or 0
    -- Decimal degrees for text headers, empty when there is no position.
    c.latText = c.hasPos and F(6, lat) or ""
    c.lonText = c.hasPos and F(6, lon) or ""
    c.serial = head.SerialNumber or ""
    c.instrument = (head.DeviceType or "SVP") .. " " .. c.serial
    return c
end

local function DayOfYear(c)
    local y, m, d = tonumber(c.Y), tonumber(c.M), tonumber(c.D)
    local before = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334 }
    local doy = (before[m] or 0) + (d or 0)
    if m > 2 and y % 4 == 0 and (y % 100 ~= 0 or y % 400 == 0) then doy = doy + 1 end
    return doy
end

-- Signed degrees:minutes:seconds, e.g. -3.67352 with 3 degree digits gives -003:40:25.
local function Dms(x, degDigits)
    local secs = math.floor(math.abs(x) * 3600 + 0.5)
    return (x < 0 and "-" or "") .. string.format("%0" .. degDigits .. "d:%02d:%02d",
        math.floor(secs / 3600), math.floor(secs / 60) % 60, secs % 60)
end

-- One writer per format: each returns the header lines and a function turning one point into
-- its data row (columns and separators as that format's readers take them).
local Writers = {}

-- AML: AML Oceanographic style csv, a [Header] of key=value then a comma separated [Data] table.
Writers.csv = function(c, n)
    return { "[Header]", "Instrument=" .. c.instrument, "SerialNumber=" .. c.serial,
        "Date=" .. c.Y .. "-" .. c.M .. "-" .. c.D, "Time=" .. c.time,
        "Latitude=" .. c.latText, "Longitude=" .. c.lonText, "Points=" .. n, "[Data]",
        "Depth (m),Sound Velocity (m/s),Temperature (C),Salinity (PSU)" },
        function(p) return F(3, p.d) .. "," .. F(3, p.sv) .. "," .. F(3, p.t) .. "," .. F(3, p.s) end
end

-- CARIS HIPS SVP (version 2): depth and sound velocity, space separated, under a Section line
-- holding the cast's year-day, time and position in degrees:minutes:seconds.
Writers.car = function(c, n, outName)
    return { "[SVP_VERSION_2]", outName,
        "Section " .. c.Y .. "-" .. string.format("%03d", DayOfYear(c)) .. " " .. c.time .. " "
            .. Dms(c.lat, 2) .. " " .. Dms(c.lon, 3) },
        function(p) return F(2, p.d) .. " " .. F(2, p.sv) end
end

-- ELAC: header lines, then depth, sound velocity, temperature and salinity, space separated.
Writers.sva = function(c, n)
    return { "Sound velocity profile", "Instrument: " .. c.instrument,
        "Date: " .. c.date .. " " .. c.time, "Latitude: " .. c.latText,
        "Longitude: " .. c.lonText, "Points: " .. n,
        "Depth[m] Velocity[m/s] Temperature[C] Salinity[PSU]" },
        function(p) return F(2, p.d) .. " " .. F(2, p.sv) .. " " .. F(2, p.t) .. " " .. F(2, p.s) end
end

-- Hypack: FTP NEW 2, a COM comment with the cast's details, then depth and sound velocity.
Writers.vel = function(c, n)
    return { "FTP NEW 2", Words("COM", c.instrument, c.date, c.time, c.latText, c.lonText) },
        function(p) return F(2, p.d) .. " " .. F(2, p.sv) end
end

-- Kongsberg ASVP: ( SoundVelocity 1.0 0 yyyyMMddHHmm lat lon -1 0 0 source P count ), then
-- depth and sound velocity, space separated.
Writers.asvp = function(c, n)
    local source = string.gsub(c.instrument, "%s+", "_")
    return { "( SoundVelocity 1.0 0 " .. c.Y .. c.M .. c.D .. c.h .. c.m .. " "
        .. F(8, c.lat) .. " " .. F(8, c.lon) .. " -1 0 0 " .. source .. " P " .. n .. " )" },
        function(p) return F(2, p.d) .. " " .. F(2, p.sv) end
end

-- Reson simplified profile: one header line, then depth and sound velocity, space separated.
Writers.svp = function(c, n)
    return { Words(c.instrument, c.date, c.time, c.latText, c.lonText) },
        function(p) return F(2, p.d) .. " " .. F(2, p.sv) end
end

-- Reson velocity profile: header lines, then depth, sound velocity, temperature and salinity.
Writers.log = function(c, n)
    return { "Velocity profile", "Instrument: " .. c.instrument,
        "Date: " .. c.date, "Time: " .. c.time, "Latitude: " .. c.latText,
        "Longitude: " .. c.lonText, "Points: " .. n,
        "Depth(m) SoundVelocity(m/s) Temperature(C) Salinity(PSU)" },
        function(p) return F(3, p.d) .. " " .. F(3, p.sv) .. " " .. F(3, p.t) .. " " .. F(3, p.s) end
end

-- Sonardyne PRO: header lines, then depth, sound velocity, temperature and salinity, comma
-- separated.
Writers.pro = function(c, n)
    return { "Sound velocity profile", "Instrument," .. c.instrument,
        "Date," .. c.date, "Time," .. c.time, "Latitude," .. c.latText,
        "Longitude," .. c.lonText, "Points," .. n,
        "Depth(m),Velocity(m/s),Temperature(C),Salinity(PSU)" },
        function(p) return F(2, p.d) .. "," .. F(2, p.sv) .. "," .. F(2, p.t) .. "," .. F(2, p.s) end
end

-- Sonardyne SPI: header lines, then depth and sound velocity, tab separated.
Writers.ssp = function(c, n)
    return { "Sound velocity profile", "Instrument\t" .. c.instrument,
        "Date\t" .. c.date .. " " .. c.time, "Latitude\t" .. c.latText,
        "Longitude\t" .. c.lonText, "Points\t" .. n, "Depth(m)\tVelocity(m/s)" },
        function(p) return F(2, p.d) .. "\t" .. F(2, p.sv) end
end

-- CSV: key,value header lines, then a titled comma separated table.
Writers.cs2 = function(c, n)
    return { "Instrument," .. c.instrument, "Date," .. c.date, "Time," .. c.time,
        "Latitude," .. c.latText, "Longitude," .. c.lonText, "Points," .. n,
        "Depth (m),Sound Velocity (m/s),Temperature (C),Salinity (PSU)" },
        function(p) return F(3, p.d) .. "," .. F(3, p.sv) .. "," .. F(3, p.t) .. "," .. F(3, p.s) end
end

local function WriteFormat(ext, baseName, c, pts)
    local outName = baseName .. "." .. ext
    local header, row = Writers[ext](c, #pts, outName)
    ScriptSystem.OutputOpenFileLocalFolder(outName)
    for _, line in ipairs(header) do ScriptSystem.OutputWriteline(line) end
    for _, p in ipairs(pts) do ScriptSystem.OutputWriteline(row(p)) end
    ScriptSystem.OutputCloseFile()
    ScriptSystem.AddToExportFileList(outName)
end

local function DoExport(types, fileName)
    local baseName = string.gsub(fileName, "%.[^%.\\/]*$", "")
    local c, pts
    for ext in string.gmatch(types or "", "([^|]+)") do
        if ext == "vp2" then
            ScriptSystem.CopyDataFileToExportFolder(fileName)
            ScriptSystem.AddToExportFileList(fileName)
        elseif Writers[ext] ~= nil then
            if pts == nil then
                local head
                head, pts = ReadCast(fileName)
                c = CastInfo(head)
                -- DoingThinning() gives 1 when thinning is on (the toggle on its "On" side).
                if ScriptSystem.DoingThinning() == 1 then
                    pts = Thin(pts, ScriptSystem.GetThinningTolerance())
                end
            end
            if #pts == 0 then
                ScriptSystem.ErrorStop(ScriptSystem.getMsg("M-3291") .. " " .. fileName)
                return
            end
            WriteFormat(ext, baseName, c, pts)
        end
    end
end

-- The entry point. A Lua error is reported and, in auto mode, FinishUpAutoMode still follows
-- (the UDP export, the winch message and the wait for the next cast). The manual export's
-- closing message (M-65) is DoTheRealExport's.
function ExportFile(types, fileName, sFlag)
    local ok, err = pcall(DoExport, types, fileName)
    if not ok then
        ScriptSystem.ErrorStop(ScriptSystem.getMsg("M-3290") .. " " .. tostring(fileName) .. ": " .. tostring(err))
    end
    if ScriptSystem.IsAutoMode() == "Y" then
        ScriptSystem.FinishUpAutoMode(fileName)
    end
end
