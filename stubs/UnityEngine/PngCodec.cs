// Part of the UnityEngine stand-in (no engine type): a small PNG reader and writer for Texture2D's
// LoadImage and EncodeToPNG, over System.IO.Compression.DeflateStream (the zlib wrapper is handled here).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_CrcTable;

        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            try
            {
                int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
                byte[] palette = null, paletteAlpha = null;
                var idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = ReadInt(data, pos);
                    string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                    int body = pos + 8;
                    if (len < 0 || body + len > data.Length) return false;
                    if (type == "IHDR")
                    {
                        width = ReadInt(data, body);
                        height = ReadInt(data, body + 4);
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                    }
                    else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, body, palette, 0, len); }
                    else if (type == "tRNS") { paletteAlpha = new byte[len]; Array.Copy(data, body, paletteAlpha, 0, len); }
                    else if (type == "IDAT") idat.Write(data, body, len);
                    else if (type == "IEND") break;
                    pos = body + len + 4;
                }
                // Only 8-bit, non-interlaced PNGs decode here, and anything else makes this reader
                // return false. Unity's Texture2D.LoadImage also reads other bit depths,
                // interlaced PNGs and JPG data.
                if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0) return false;
                int channels;
                switch (colorType)
                {
                    case 0: channels = 1; break;
                    case 2: channels = 3; break;
                    case 3: channels = 1; if (palette == null) return false; break;
                    case 4: channels = 2; break;
                    case 6: channels = 4; break;
                    default: return false;
                }
                byte[] raw = Inflate(idat.ToArray());
                int stride = width * channels;
                if (raw.Length < (stride + 1) * height) return false;
                var prev = new byte[stride];
                var cur = new byte[stride];
                pixels = new Color32[width * height];
                for (int y = 0; y < height; y++)
                {
                    int rowStart = y * (stride + 1);
                    Unfilter(raw[rowStart], raw, rowStart + 1, cur, prev, stride, channels);
                    for (int x = 0; x < width; x++)
                    {
                        int p = x * channels;
                        Color32 c;
                        switch (colorType)
                        {
                            case 0: c = new Color32(cur[p], cur[p], cur[p], 255); break;
                            case 2: c = new Color32(cur[p], cur[p + 1], cur[p + 2], 255); break;
                            case 3:
                                int idx = cur[p];
                                byte a = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] : (byte)255;
                                c = 3 * idx + 2 < palette.Length ? new Color32(palette[3 * idx], palette[3 * idx + 1], palette[3 * idx + 2], a) : new Color32(0, 0, 0, a);
                                break;
                            case 4: c = new Color32(cur[p], cur[p], cur[p], cur[p + 1]); break;
                            default: c = new Color32(cur[p], cur[p + 1], cur[p + 2], cur[p + 3]); break;
                        }
                        pixels[y * width + x] = c;
                    }
                    byte[] t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception)
            {
                pixels = null;
                return false;
            }
        }

        private static void Unfilter(byte filter, byte[] src, int offset, byte[] cur, byte[] prev, int stride, int bpp)
        {
            for (int i = 0; i < stride; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0;
                int b = prev[i];
                int c = i >= bpp ? prev[i - bpp] : 0;
                int predictor;
                switch (filter)
                {
                    case 0: predictor = 0; break;
                    case 1: predictor = a; break;
                    case 2: predictor = b; break;
                    case 3: predictor = (a + b) / 2; break;
                    case 4:
                        int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                        predictor = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
                        break;
                    default: throw new InvalidDataException("bad PNG filter");
                }
                cur[i] = (byte)(src[offset + i] + predictor);
            }
        }

        private static byte[] Inflate(byte[] zlib)
        {
            // skip the two-byte zlib header; the trailing Adler-32 is ignored by DeflateStream
            using (var input = new MemoryStream(zlib, 2, zlib.Length - 2))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                var buffer = new byte[8192];
                int n;
                while ((n = deflate.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, n);
                return output.ToArray();
            }
        }

        public static byte[] Encode(int width, int height, Color32[] topDownPixels)
        {
            var raw = new byte[(width * 4 + 1) * height];
            int k = 0;
            for (int y = 0; y < height; y++)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = topDownPixels[y * width + x];
                    raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
                }
            }
            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", Deflate(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] Deflate(byte[] raw)
        {
            var output = new MemoryStream();
            output.WriteByte(0x78);
            output.WriteByte(0x9C);
            using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            var adler = new byte[4];
            WriteInt(adler, 0, (int)((b << 16) | a));
            output.Write(adler, 0, 4);
            return output.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteInt(head, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc(body, 0, body.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(byte[] buf, int offset, int count, uint crc)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = 0; i < count; i++) crc = s_CrcTable[(crc ^ buf[offset + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static int ReadInt(byte[] b, int p) { return (b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3]; }

        private static void WriteInt(byte[] b, int p, int v)
        {
            b[p] = (byte)(v >> 24); b[p + 1] = (byte)(v >> 16); b[p + 2] = (byte)(v >> 8); b[p + 3] = (byte)v;
        }
    }
}
