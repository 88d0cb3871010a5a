// Stand-in of the Unity engine for headless runs: ImageConversion, a small real PNG encoder and decoder (8-bit RGB/RGBA, no interlace).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = Texture2D.HasAlpha(tex.format);
            int w = tex.width, h = tex.height, bpp = alpha ? 4 : 3;

            // Rows top to bottom, each led by filter byte 0 (None).
            var raw = new byte[(w * bpp + 1) * h];
            int o = 0;
            for (int row = 0; row < h; row++)
            {
                raw[o++] = 0;
                int src = (h - 1 - row) * w * 4;
                for (int x = 0; x < w; x++, src += 4)
                {
                    raw[o++] = tex.pixels[src];
                    raw[o++] = tex.pixels[src + 1];
                    raw[o++] = tex.pixels[src + 2];
                    if (alpha) raw[o++] = tex.pixels[src + 3];
                }
            }

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, w);
            PutInt(ihdr, 4, h);
            ihdr[8] = 8;                     // bit depth
            ihdr[9] = (byte)(alpha ? 6 : 2); // colour type RGBA / RGB
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", ZlibCompress(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>Replaces size and pixels of the texture with the PNG's; a PNG becomes ARGB32 as in the engine.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG data is accepted here; Unity's LoadImage also reads JPG data, which this
            // stub answers with false.
            if (data == null || data.Length < Signature.Length) return false;
            for (int i = 0; i < Signature.Length; i++)
                if (data[i] != Signature[i]) return false;

            int w = 0, h = 0, colorType = -1, bitDepth = 0, interlace = 0;
            var idat = new MemoryStream();
            int p = Signature.Length;
            while (p + 8 <= data.Length)
            {
                int len = GetInt(data, p);
                string type = Encoding.ASCII.GetString(data, p + 4, 4);
                int body = p + 8;
                if (len < 0 || body + len > data.Length) return false;
                if (type == "IHDR")
                {
                    w = GetInt(data, body);
                    h = GetInt(data, body + 4);
                    bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                p = body + len + 4; // skip the CRC
            }
            if (w <= 0 || h <= 0 || bitDepth != 8 || interlace != 0 || (colorType != 2 && colorType != 6)) return false;

            int bpp = colorType == 6 ? 4 : 3, stride = w * bpp;
            byte[] raw;
            try { raw = ZlibDecompress(idat.ToArray(), (stride + 1) * h); }
            catch (InvalidDataException) { return false; }
            if (raw == null) return false;

            // markNonReadable is ignored and the pixels stay readable in this stub, whereas in
            // Unity passing true makes the texture non-readable after loading.
            tex.format = TextureFormat.ARGB32;
            tex.Resize(w, h);
            var prev = new byte[stride];
            var cur = new byte[stride];
            for (int row = 0; row < h; row++)
            {
                int f = raw[row * (stride + 1)];
                Buffer.BlockCopy(raw, row * (stride + 1) + 1, cur, 0, stride);
                Unfilter(f, cur, prev, bpp);
                int dst = (h - 1 - row) * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    tex.pixels[dst] = cur[x * bpp];
                    tex.pixels[dst + 1] = cur[x * bpp + 1];
                    tex.pixels[dst + 2] = cur[x * bpp + 2];
                    tex.pixels[dst + 3] = bpp == 4 ? cur[x * bpp + 3] : (byte)255;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 1: add = a; break;
                    case 2: add = b; break;
                    case 3: add = (a + b) / 2; break;
                    case 4:
                        int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                        add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        break;
                    default: add = 0; break;
                }
                cur[i] = (byte)(cur[i] + add);
            }
        }

        static byte[] ZlibCompress(byte[] raw)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            using (var z = new DeflateStream(ms, CompressionMode.Compress, true))
                z.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            var adler = new byte[4];
            PutInt(adler, 0, (int)((b << 16) | a));
            ms.Write(adler, 0, 4);
            return ms.ToArray();
        }

        static byte[] ZlibDecompress(byte[] z, int expected)
        {
            if (z.Length < 2) return null;
            var result = new byte[expected];
            using (var d = new DeflateStream(new MemoryStream(z, 2, z.Length - 2), CompressionMode.Decompress))
            {
                int n = 0, r;
                while (n < expected && (r = d.Read(result, n, expected - n)) > 0) n += r;
                return n == expected ? result : null;
            }
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            PutInt(head, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint[] crcTable;

        static uint Crc(uint crc, byte[] buf, int off, int len)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = off; i < off + len; i++) crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void PutInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        static int GetInt(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
    }
}
