// Replacement for the app's servers (stubs/Server): plain PNG and MP3 drawing for pictures, captchas and voice.
using System.IO.Compression;
using System.Text;

namespace EllavioServer;

// Small PNG pictures written by hand (no image package): the captcha (its digits drawn with a 5x7
// font) and the placeholders behind the default avatar / circle image URLs. Files under
// http://api.example/v1/image/files/<name> are served from <datadir>/files, else drawn.
public static class Images
{
    public static string Url(string name) => "http://" + Router.Image + "/v1/image/files/" + name;

    public static void Register() => Router.AddRaw(Router.Image, "image/*", File);

    static async Task File(Call c)
    {
        var name = Path.GetFileName(c.Http.Request.Path.Value ?? "");
        var path = Path.Combine(c.Store.DataDir, "files", name);
        byte[] bytes;
        string type = "image/png";
        if (name.Length > 0 && System.IO.File.Exists(path))
        {
            bytes = await System.IO.File.ReadAllBytesAsync(path);
            type = name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                ? "image/jpeg" : "image/png";
        }
        else if (name.StartsWith("default_", StringComparison.OrdinalIgnoreCase) || name.StartsWith("circle_", StringComparison.OrdinalIgnoreCase))
        {
            bytes = Placeholder(name);
        }
        else
        {
            await R.Write(c.Http, R.Fail("文件不存在"), 404);
            return;
        }
        await R.Send(c.Http, bytes, type);
    }

    /// <summary>A 64x64 square in a colour taken from the name (blue-ish for men, pink-ish for women).</summary>
    public static byte[] Placeholder(string name)
    {
        uint h = 2166136261;
        foreach (var ch in name) h = (h ^ ch) * 16777619;
        byte r = (byte)(90 + h % 120), g = (byte)(90 + (h >> 8) % 120), b = (byte)(90 + (h >> 16) % 120);
        if (name.Contains("default_man")) (r, g, b) = (96, 150, 220);
        if (name.Contains("default_woman")) (r, g, b) = (230, 130, 170);
        const int size = 64;
        var px = new byte[size * size * 3];
        for (int i = 0; i < size * size; i++) { px[i * 3] = r; px[i * 3 + 1] = g; px[i * 3 + 2] = b; }
        return Png(size, size, px);
    }

    // 5x7 digits, one string per row, '#' = ink
    static readonly string[][] Font =
    {
        new[] { " ### ", "#   #", "#  ##", "# # #", "##  #", "#   #", " ### " }, // 0
        new[] { "  #  ", " ##  ", "  #  ", "  #  ", "  #  ", "  #  ", " ### " }, // 1
        new[] { " ### ", "#   #", "    #", "   # ", "  #  ", " #   ", "#####" }, // 2
        new[] { "#####", "   # ", "  #  ", "   # ", "    #", "#   #", " ### " }, // 3
        new[] { "   # ", "  ## ", " # # ", "#  # ", "#####", "   # ", "   # " }, // 4
        new[] { "#####", "#    ", "#### ", "    #", "    #", "#   #", " ### " }, // 5
        new[] { "  ## ", " #   ", "#    ", "#### ", "#   #", "#   #", " ### " }, // 6
        new[] { "#####", "    #", "   # ", "  #  ", " #   ", " #   ", " #   " }, // 7
        new[] { " ### ", "#   #", "#   #", " ### ", "#   #", "#   #", " ### " }, // 8
        new[] { " ### ", "#   #", "#   #", " ####", "    #", "   # ", " ##  " }, // 9
    };

    /// <summary>The captcha picture: the digits in dark ink on a light ground, with a little noise.</summary>
    public static byte[] Captcha(string digits)
    {
        const int scale = 4, pad = 8, gap = 6;
        int w = pad * 2 + digits.Length * 5 * scale + (digits.Length - 1) * gap;
        int h = pad * 2 + 7 * scale;
        var px = new byte[w * h * 3];
        var rnd = new Random(digits.GetHashCode());
        for (int i = 0; i < w * h; i++)
        {
            px[i * 3] = 238; px[i * 3 + 1] = 242; px[i * 3 + 2] = 248;
        }
        for (int n = 0; n < w * h / 25; n++)   // noise dots
        {
            int i = rnd.Next(w * h);
            px[i * 3] = (byte)rnd.Next(150, 220); px[i * 3 + 1] = (byte)rnd.Next(150, 220); px[i * 3 + 2] = (byte)rnd.Next(150, 220);
        }
        for (int d = 0; d < digits.Length; d++)
        {
            var glyph = Font[digits[d] - '0'];
            int x0 = pad + d * (5 * scale + gap), y0 = pad + rnd.Next(-3, 4);
            byte r = (byte)rnd.Next(20, 90), g = (byte)rnd.Next(20, 90), b = (byte)rnd.Next(60, 140);
            for (int gy = 0; gy < 7; gy++)
                for (int gx = 0; gx < 5; gx++)
                    if (glyph[gy][gx] == '#')
                        for (int sy = 0; sy < scale; sy++)
                            for (int sx = 0; sx < scale; sx++)
                            {
                                int x = x0 + gx * scale + sx, y = y0 + gy * scale + sy;
                                if (x < 0 || y < 0 || x >= w || y >= h) continue;
                                int i = (y * w + x) * 3;
                                px[i] = r; px[i + 1] = g; px[i + 2] = b;
                            }
        }
        return Png(w, h, px);
    }

    /// <summary>An 8-bit RGB PNG of the given pixels (row-major, 3 bytes each), with the text (if any) in an iTXt chunk.</summary>
    public static byte[] Png(int w, int h, byte[] rgb, string text = null)
    {
        var raw = new MemoryStream();
        for (int y = 0; y < h; y++)
        {
            raw.WriteByte(0); // filter: none
            raw.Write(rgb, y * w * 3, w * 3);
        }
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
        ihdr[8] = 8; ihdr[9] = 2; // 8 bits, RGB; compression, filter, interlace 0
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", z.ToArray());
        if (text != null) Chunk(png, "iTXt", Encoding.UTF8.GetBytes("Description\0\0\0\0\0" + text));
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4]; WriteBE(len, 0, (uint)data.Length); s.Write(len);
        var t = Encoding.ASCII.GetBytes(type); s.Write(t); s.Write(data);
        uint crc = Crc(Crc(0xFFFFFFFF, t), data) ^ 0xFFFFFFFF;
        var c = new byte[4]; WriteBE(c, 0, crc); s.Write(c);
    }

    static void WriteBE(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
    }

    static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    static uint Crc(uint crc, byte[] data)
    {
        foreach (var b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc;
    }
}
