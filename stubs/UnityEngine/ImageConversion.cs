// Stand-in for the Unity engine: ImageConversion, a real PNG encoder for Texture2D (zlib from System.IO.Compression).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3, w = tex.width, h = tex.height;
            var raw = new byte[(w * channels + 1) * h];
            int at = 0;
            // PNG rows run from the top; texture rows from the bottom.
            for (int y = h - 1; y >= 0; y--)
            {
                raw[at++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.GetPixel(x, y);
                    raw[at++] = c.r;
                    raw[at++] = c.g;
                    raw[at++] = c.b;
                    if (alpha) raw[at++] = c.a;
                }
            }
            return Png(w, h, alpha, raw);
        }

        static byte[] blank;
        static int blankWidth, blankHeight;

        // A blank opaque black RGB image, as a capture of a screen nothing draws on.
        internal static byte[] BlankPng(int width, int height)
        {
            if (blank == null || blankWidth != width || blankHeight != height)
            {
                blank = Png(width, height, false, new byte[(width * 3 + 1) * height]);
                blankWidth = width;
                blankHeight = height;
            }
            return blank;
        }

        static byte[] Png(int width, int height, bool alpha, byte[] raw)
        {
            var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(0), (uint)width);
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            Chunk(output, "IHDR", header);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            Chunk(output, "IDAT", packed.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var length = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(length, (uint)data.Length);
            output.Write(length, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            output.Write(typeAndData, 0, typeAndData.Length);
            var crc = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(typeAndData));
            output.Write(crc, 0, 4);
        }

        static uint[] crcTable;

        // CRC-32 (polynomial 0xEDB88320) as PNG chunks carry it.
        static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
