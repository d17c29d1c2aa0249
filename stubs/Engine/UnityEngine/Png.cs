// Stand-in for the Unity engine: the PNG writer behind Texture2D.EncodeToPNG.
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	internal static class Png
	{
		static uint[] _crcTable;

		static uint Crc(byte[] data, int start, int count)
		{
			if (_crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
				_crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = start; i < start + count; i++) crc = _crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static void BigEndian(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

		static void Chunk(Stream s, string type, byte[] data)
		{
			BigEndian(s, (uint)data.Length);
			byte[] buf = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
			data.CopyTo(buf, 4);
			s.Write(buf, 0, buf.Length);
			BigEndian(s, Crc(buf, 0, buf.Length));
		}

		internal static byte[] Encode(int width, int height, Color[] pixels)
		{
			MemoryStream ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream hdr = new MemoryStream();
			BigEndian(hdr, (uint)width); BigEndian(hdr, (uint)height);
			hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);	// 8-bit RGBA
			Chunk(ms, "IHDR", hdr.ToArray());
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)	// rows top first; the texture's row 0 is the bottom
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}
	}
}
