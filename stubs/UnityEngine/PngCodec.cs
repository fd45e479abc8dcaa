// Stand-in for the Unity engine's image codec behind Texture2D.LoadImage and EncodeToPNG: 8-bit, non-interlaced PNG
// (grey, grey and alpha, RGB, RGBA and palette), written for this project. Rows run bottom-up, as in Unity.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static Color[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 8) return null;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return null;
            int colorType = 0, bitDepth = 0, interlace = 0;
            byte[] palette = null, alphas = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = ReadInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (start + length > data.Length) return null;
                if (type == "IHDR")
                {
                    width = ReadInt(data, start);
                    height = ReadInt(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                }
                else if (type == "PLTE") { palette = new byte[length]; Array.Copy(data, start, palette, 0, length); }
                else if (type == "tRNS") { alphas = new byte[length]; Array.Copy(data, start, alphas, 0, length); }
                else if (type == "IDAT") idat.Write(data, start, length);
                else if (type == "IEND") break;
                pos = start + length + 4;
            }
            if (bitDepth != 8 || interlace != 0 || width <= 0 || height <= 0) return null;
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (channels == 0) return null;
            byte[] raw;
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    z.CopyTo(output);
                    raw = output.ToArray();
                }
            }
            catch (InvalidDataException) { return null; }
            int stride = width * channels;
            if (raw.Length < (stride + 1) * height) return null;
            byte[] previous = new byte[stride], row = new byte[stride];
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, row, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0, b = previous[i], c = i >= channels ? previous[i - channels] : 0;
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    row[i] = (byte)(row[i] + predictor);
                }
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    Color32 c;
                    if (colorType == 0) c = new Color32(row[o], row[o], row[o], 255);
                    else if (colorType == 4) c = new Color32(row[o], row[o], row[o], row[o + 1]);
                    else if (colorType == 2) c = new Color32(row[o], row[o + 1], row[o + 2], 255);
                    else if (colorType == 6) c = new Color32(row[o], row[o + 1], row[o + 2], row[o + 3]);
                    else
                    {
                        int p = row[o] * 3;
                        if (palette == null || p + 2 >= palette.Length) return null;
                        c = new Color32(palette[p], palette[p + 1], palette[p + 2], alphas != null && row[o] < alphas.Length ? alphas[row[o]] : (byte)255);
                    }
                    pixels[(height - 1 - y) * width + x] = c;
                }
                byte[] swap = previous; previous = row; row = swap;
            }
            return pixels;
        }

        internal static byte[] Encode(Color[] pixels, int width, int height)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int o = y * (width * 4 + 1) + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            // Colour type 6 at 8 bits is always written, so every output carries alpha, whereas
            // Unity writes no alpha channel when it encodes an RGB24 texture.
            header[8] = 8; header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }
        private static void WriteInt(byte[] d, int o, int v) { BinaryPrimitives.WriteInt32BigEndian(d.AsSpan(o), v); }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in body) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFF));
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }
}
