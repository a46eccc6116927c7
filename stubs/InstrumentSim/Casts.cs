// InstrumentSim: a stand-in for the sound velocity profiler instrument (a simulated profiler),
// which cannot be had. Start it with
//     dotnet run --project stubs/InstrumentSim -- <port> [castFolder]
// On Windows give the far end of a virtual null-modem pair (e.g. com0com); on Linux one end of a
// pty pair made with
//     socat -d -d pty,raw,echo=0,link=/tmp/vpA pty,raw,echo=0,link=/tmp/vpB
// (run the sim on /tmp/vpA, talk on /tmp/vpB).
//
// This file: the casts, kept as raw .pdb files in folders (one per UTC day) under the cast folder,
// in the layout that ScriptHelper's InputBinary* calls read, all little-endian:
//   start time UTC yyyyMMddHHmmss (14 ASCII bytes), latitude, longitude (single, 999 = none),
//   site info (40 bytes: ASCII zero padded, or bytes 1,1 then UTF-16LE), sample interval ms (Int16),
//   record count (Int16), then per record pressure dBar, temperature C, sound velocity m/s (single).
using System.Globalization;
using System.Text;

record CastInfo(string Folder, string Name, DateTime Start, long Size);

static class Casts
{
    public static string Root = "";
    const string StampFormat = "yyyyMMddHHmmss";

    /// <summary>Makes one cast from a simple water column and writes it; the seed varies the water.</summary>
    public static CastInfo Make(DateTime start, double lat, double lon, string site, int rate, int seed)
    {
        start = new DateTime(start.Ticks - start.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        var rnd = new Random(seed);
        double maxDepth = 15 + 45 * rnd.NextDouble();          // m
        double speed = 0.8 + 0.4 * rnd.NextDouble();           // m/s, fall rate
        double tSurf = 12 + 6 * rnd.NextDouble(), tBottom = tSurf - 3 - 5 * rnd.NextDouble();
        double thermocline = 8 + 15 * rnd.NextDouble();        // m
        int count = Math.Min(short.MaxValue, (int)(maxDepth / speed * rate) + 1);

        string folder = start.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        string name = "SV" + start.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + ".pdb";
        Directory.CreateDirectory(Path.Combine(Root, folder));
        string path = Path.Combine(Root, folder, name);
        using (var w = new BinaryWriter(File.Create(path)))   // BinaryWriter is always little-endian
        {
            w.Write(Encoding.ASCII.GetBytes(start.ToString(StampFormat, CultureInfo.InvariantCulture)));
            w.Write((float)lat);
            w.Write((float)lon);
            w.Write(SiteBytes(site));
            w.Write((short)(1000 / rate));
            w.Write((short)count);
            for (int i = 0; i < count; i++)
            {
                double z = 0.3 + speed * i / rate;                                     // depth, m
                double t = tBottom + (tSurf - tBottom) * 0.5 * (1 - Math.Tanh((z - thermocline) / 4))
                         + 0.004 * (rnd.NextDouble() - 0.5);
                double s = 34.8 + 0.4 * z / maxDepth;                                  // PSU
                w.Write((float)(z * 1.0056));                                          // dBar
                w.Write((float)t);
                w.Write((float)Mackenzie(t, s, z));
            }
        }
        return new CastInfo(folder, name, start, new FileInfo(path).Length);
    }

    /// <summary>Mackenzie (1981) sound speed in sea water, m/s: T in C, S in PSU, D in m.</summary>
    static double Mackenzie(double t, double s, double d) =>
        1448.96 + 4.591 * t - 5.304e-2 * t * t + 2.374e-4 * t * t * t + 1.340 * (s - 35) + 1.630e-2 * d
        + 1.675e-7 * d * d - 1.025e-2 * t * (s - 35) - 7.139e-13 * t * d * d * d;

    static byte[] SiteBytes(string site)
    {
        var b = new byte[40];
        if (site.All(c => c >= 0x20 && c < 0x7F))
            Encoding.ASCII.GetBytes(site, 0, Math.Min(site.Length, 40), b, 0);
        else
        {
            b[0] = 1; b[1] = 1;
            var u = Encoding.Unicode.GetBytes(site);
            Array.Copy(u, 0, b, 2, Math.Min(u.Length, 38));
        }
        return b;
    }

    /// <summary>All casts, oldest first, with the start time read from each file's header.</summary>
    public static List<CastInfo> List()
    {
        var list = new List<CastInfo>();
        foreach (var dir in Directory.GetDirectories(Root))
            foreach (var file in Directory.GetFiles(dir, "*.pdb"))
            {
                var head = new byte[14];
                using (var f = File.OpenRead(file))
                    if (f.Read(head, 0, 14) != 14) continue;
                if (DateTime.TryParseExact(Encoding.ASCII.GetString(head), StampFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var start))
                    list.Add(new CastInfo(Path.GetFileName(dir), Path.GetFileName(file), start, new FileInfo(file).Length));
            }
        return list.OrderBy(c => c.Start).ThenBy(c => c.Name).ToList();
    }

    /// <summary>The path of folder/name if the file exists, else null.</summary>
    public static string? PathOf(string folder, string name)
    {
        string path = Path.Combine(Root, folder, name);
        return File.Exists(path) ? path : null;
    }

    public static void Clear()
    {
        foreach (var dir in Directory.GetDirectories(Root))
        {
            foreach (var file in Directory.GetFiles(dir, "*.pdb")) File.Delete(file);
            if (!Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir);
        }
    }

    /// <summary>CRC-16 as TvpUtility.DoAByteCRC: reflected polynomial 0xA001, start 0xFFFF.</summary>
    public static ushort Crc(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (byte d in data)
        {
            int b = d;
            for (int i = 0; i < 8; i++, b >>= 1)
                crc = (((b ^ crc) & 1) != 0) ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }
}
