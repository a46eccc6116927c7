// InstrumentSim: a stand-in for the sound velocity profiler instrument (a simulated profiler),
// which cannot be had. Start it with
//     dotnet run --project stubs/InstrumentSim -- <port> [castFolder]
// On Windows give the far end of a virtual null-modem pair (e.g. com0com); on Linux one end of a
// pty pair made with
//     socat -d -d pty,raw,echo=0,link=/tmp/vpA pty,raw,echo=0,link=/tmp/vpB
// (run the sim on /tmp/vpA, talk on /tmp/vpB). Without castFolder the casts go to a new temporary folder.
//
// This file: the instrument's serial protocol. Commands end with \r (or \n); each is echoed as
// received (with its terminator), answered, and closed by the prompt "\r\n>".
using System.Collections.Concurrent;
using System.Globalization;
using System.IO.Ports;
using System.Text;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: InstrumentSim <port> [castFolder]");
    return 1;
}
Casts.Root = args.Length > 1 ? Path.GetFullPath(args[1]) : Directory.CreateTempSubdirectory("InstrumentSim").FullName;
Directory.CreateDirectory(Casts.Root);
var sim = new Sim(args[0]);
sim.Run();
return 0;

class Sim
{
    const byte Ack = 0x06, Nak = 0x15, Eot = 0x04, Etx = 0x03;
    const string Prompt = "\r\n>";
    readonly SerialPort port;
    readonly BlockingCollection<byte> input = new();
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    string site = "Harbour mouth";
    const int Block = 258;                     // #403 block size incl. its CRC
    int rate = 4;                              // samples per second
    double lat = 50.42784, lon = -3.67352;
    TimeSpan clockOffset = TimeSpan.Zero;      // set by #012
    bool running, stoppedRun;
    DateTime nextCast;
    int seed = 1;

    DateTime Now => DateTime.UtcNow + clockOffset;

    public Sim(string portName)
    {
        port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { Handshake = Handshake.None };
        port.Open();
        var reader = new Thread(() =>
        {
            var buf = new byte[4096];
            try
            {
                while (true)
                {
                    int n = port.BaseStream.Read(buf, 0, buf.Length);
                    for (int i = 0; i < n; i++) input.Add(buf[i]);
                }
            }
            catch (Exception e) { Console.Error.WriteLine("port closed: " + e.Message); Environment.Exit(2); }
        }) { IsBackground = true };
        reader.Start();
    }

    public void Run()
    {
        var today = DateTime.UtcNow.Date;
        var todayCast = DateTime.UtcNow.AddMinutes(-10);
        foreach (var start in new[] { today.AddDays(-1).AddHours(10.25), today.AddDays(-1).AddHours(14).AddMinutes(40),
                                      todayCast < today ? today : todayCast })
            Casts.Make(start, lat, lon, site, rate, seed++);
        Console.WriteLine($"InstrumentSim on {port.PortName}, casts in {Casts.Root}:");
        foreach (var c in Casts.List()) Console.WriteLine($"  {c.Folder}/{c.Name} {c.Start:yyyy-MM-dd HH:mm:ss} {c.Size} bytes");

        var line = new List<byte>();
        while (true)
        {
            int wait = running ? Math.Max(0, (int)(nextCast - DateTime.UtcNow).TotalMilliseconds) : Timeout.Infinite;
            if (!input.TryTake(out byte b, wait))
            {
                if (running) ReportNewCast();
                continue;
            }
            if (b == '\r' || b == '\n')
            {
                if (line.Count > 0) Command(line.ToArray(), b);
                line.Clear();
            }
            else if (b == Etx) line.Clear();   // a break: drop the partial line
            else if (b >= 0x20 && line.Count < 1024) line.Add(b);
        }
    }

    void Send(byte[] bytes) => port.Write(bytes, 0, bytes.Length);
    void Send(string text) => Send(Encoding.UTF8.GetBytes(text));
    void Answer(string text) => Send(text + Prompt);
    int Take(int ms) => input.TryTake(out byte b, ms) ? b : -1;

    void Command(byte[] raw, byte terminator)
    {
        string cmd = Encoding.UTF8.GetString(raw);
        Console.WriteLine("<- " + cmd);
        if (running) { running = false; stoppedRun = true; Console.WriteLine("   run stopped"); }
        Send(raw.Append(terminator).ToArray());          // the echo, byte for byte
        int semi = cmd.IndexOf(';');
        string code = semi < 0 ? cmd : cmd[..semi], arg = semi < 0 ? "" : cmd[(semi + 1)..];
        string[] fields = arg.Split(';');
        switch (code)
        {
            case "#001":
                Answer($"51234,0011,2.10,{(stoppedRun ? "R" : "I")}");
                stoppedRun = false;
                break;
            case "#010": Answer($"SITE={site};RATE={rate}"); break;
            case "#011": Answer(SetKey(arg) ? "OK" : "ERR"); break;
            case "#012":
                if (DateTime.TryParseExact(arg, "yyyy/MM/dd HH:mm:ss", Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var t))
                {
                    clockOffset = t - DateTime.UtcNow;
                    Answer("OK");
                }
                else Answer("ERR");
                break;
            case "#400": ListCasts(arg); break;
            case "#402": SendWhole(Casts.PathOf(fields[0], fields.ElementAtOrDefault(1) ?? "")); break;
            case "#403": SendAcked(Casts.PathOf(fields[0], fields.ElementAtOrDefault(1) ?? "")); break;
            case "#404":
                var path = Casts.PathOf(fields[0], fields.ElementAtOrDefault(1) ?? "");
                if (path == null) { Answer("ERR"); break; }
                File.Delete(path);
                var dir = Path.GetDirectoryName(path)!;
                if (!Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir);
                Answer("OK");
                break;
            case "#405": Casts.Clear(); Answer("OK"); break;
            case "#406":
                running = true;
                nextCast = DateTime.UtcNow.AddSeconds(4);
                Answer("OK");
                break;
            case "#407": Answer(SetPosition(arg) ? "OK" : "ERR"); break;
            case "#408":
                if (arg is "0" or "1") { Answer("OK"); Console.WriteLine("   asleep: " + (arg == "1")); }
                else Answer("ERR");
                break;
            default: Answer("ERR"); break;
        }
    }

    bool SetKey(string arg)
    {
        int eq = arg.IndexOf('=');
        if (eq < 0) return false;
        string key = arg[..eq].Trim().ToUpperInvariant(), value = arg[(eq + 1)..];
        if (key == "SITE") { site = value; return true; }
        if (key == "RATE" && int.TryParse(value, Inv, out int r) && r >= 1 && r <= 50) { rate = r; return true; }
        return false;
    }

    // $PVRMC,hhmmss.sss,A,ddmm.mmmm,N,dddmm.mmmm,W,,,ddMMyy,,,,*XX
    bool SetPosition(string sentence)
    {
        var f = sentence.Split('*')[0].Split(',');
        if (f.Length < 7 || f[0] != "$PVRMC" || !double.TryParse(f[3], NumberStyles.Float, Inv, out double latDdmm)
            || !double.TryParse(f[5], NumberStyles.Float, Inv, out double lonDdmm)) return false;
        static double Deg(double v) => Math.Floor(v / 100) + (v - 100 * Math.Floor(v / 100)) / 60;
        lat = Deg(latDdmm) * (f[4] == "S" ? -1 : 1);
        lon = Deg(lonDdmm) * (f[6] == "W" ? -1 : 1);
        Console.WriteLine($"   position {lat:F5} {lon:F5}");
        return true;
    }

    void ListCasts(string arg)
    {
        DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
        if (arg != "")
        {
            var d = arg.Split(';');
            if (!DateTime.TryParseExact(d[0], "yyyy/MM/dd", Inv, DateTimeStyles.None, out from)
                || !DateTime.TryParseExact(d.Length > 1 ? d[1] : d[0], "yyyy/MM/dd", Inv, DateTimeStyles.None, out to))
            { Answer("ERR"); return; }
        }
        var lines = Casts.List().Where(c => c.Start.Date >= from && c.Start.Date <= to)
            .Select(c => $"{c.Folder},{c.Name},{c.Start.ToString("yyyy/MM/dd", Inv)},{c.Start.ToString("HH:mm:ss", Inv)},{c.Size}");
        Answer(string.Join("\r\n", lines));
    }

    /// <summary>#402: the file, its CRC low byte first, the prompt. A 0x03 from the host stops it.</summary>
    void SendWhole(string? path)
    {
        if (path == null) { Answer("ERR"); return; }
        var file = File.ReadAllBytes(path);
        ushort crc = Casts.Crc(file);
        for (int at = 0; at < file.Length; at += 512)
        {
            if (input.TryTake(out byte b) && b == Etx) { Console.WriteLine("   stopped by 0x03"); Send(Prompt); return; }
            Send(file[at..Math.Min(file.Length, at + 512)]);
        }
        Send(new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) });
        Send(Prompt);
        Console.WriteLine($"   sent {file.Length} bytes, CRC {crc:X4}");
    }

    /// <summary>#403, as vpCommsDataHelper.ReadBytesWithAck reads it: ACK and the block size (high
    /// first); after the host's ACK, block 0; then ACK n asks for block n+1, NAK n for block n again,
    /// EOT stops. Each block is its payload then the payload's CRC (low first); the payloads together
    /// are the file then the file's CRC. The prompt follows the host's ACK of the last block.</summary>
    void SendAcked(string? path)
    {
        if (path == null) { Answer("ERR"); return; }
        var file = File.ReadAllBytes(path);
        ushort crc = Casts.Crc(file);
        var payload = file.Concat(new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }).ToArray();
        int size = Block - 2, blocks = (payload.Length + size - 1) / size;
        Send(new[] { Ack, (byte)(Block >> 8), (byte)(Block & 0xFF) });
        int b;
        do b = Take(30000); while (b >= 0 && b != Ack);
        if (b < 0) { Console.WriteLine("   no ACK from the host, gave up"); return; }
        void SendBlock(int n)
        {
            var part = payload[(n * size)..Math.Min(payload.Length, (n + 1) * size)];
            ushort c = Casts.Crc(part);
            Send(part.Concat(new[] { (byte)(c & 0xFF), (byte)(c >> 8) }).ToArray());
        }
        SendBlock(0);
        while (true)
        {
            b = Take(60000);
            if (b < 0) { Console.WriteLine("   host went quiet, gave up"); return; }
            if (b == Eot) { Console.WriteLine("   EOT, stopped"); return; }
            if (b != Ack && b != Nak) continue;
            int hi = Take(2000), lo = Take(2000);
            if (hi < 0 || lo < 0) continue;
            int n = hi * 256 + lo;
            if (b == Nak) { if (n < blocks) SendBlock(n); }
            else if (n + 1 < blocks) SendBlock(n + 1);
            else if (n + 1 == blocks) break;
        }
        Send(Prompt);
        Console.WriteLine($"   sent {file.Length} bytes in {blocks} blocks of {Block}, CRC {crc:X4}");
    }

    /// <summary>While running: a new cast every few seconds, reported as $PVCST with the XOR of every
    /// character before '*' ('$' included), as ScriptHelper.ChecksumCheck checks it.</summary>
    void ReportNewCast()
    {
        var c = Casts.Make(Now, lat, lon, site, rate, seed++);
        string body = $"$PVCST,{c.Folder},{c.Name},{c.Size}";
        int checksum = 0;
        foreach (char ch in body) checksum ^= ch;
        Send($"{body}*{checksum:X2}\r\n");
        Console.WriteLine($"-> {body}*{checksum:X2}");
        nextCast = DateTime.UtcNow.AddSeconds(5);
    }
}
