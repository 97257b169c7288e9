// Stand-in for Unity's textures: a Color[] pixel store (row 0 at the bottom, as in Unity). There is no renderer,
// so ReadPixels reads a plain black screen; EncodeToPNG writes a real RGBA PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
	}

	public abstract class Texture : Object
	{
		public abstract int width { get; }
		public abstract int height { get; }
	}

	public class Texture2D : Texture
	{
		readonly int m_Width, m_Height;
		Color[] m_Pixels;

		public override int width { get { return m_Width; } }
		public override int height { get { return m_Height; } }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// Format and mip chain are ignored: pixels stay Color values and PNGs are always RGBA,
		/// while Unity keeps the format and drops alpha for RGB24.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
		}

		/// <summary>
		/// Out-of-range coordinates are always clamped here; Unity clamps or repeats them according
		/// to the wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			return m_Pixels[Index(x, y)];
		}

		public Color[] GetPixels()
		{
			return (Color[])m_Pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, m_Pixels, m_Pixels.Length);
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < m_Width && destY + y < m_Height)
						m_Pixels[(destY + y) * m_Width + destX + x] = Color.black;
		}

		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				for (int y = m_Height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < m_Width; x++)
					{
						Color c = m_Pixels[y * m_Width + x];
						z.Write(new[] { Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a) }, 0, 4);
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)m_Width);
			BigEndian(header, 4, (uint)m_Height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		int Index(int x, int y)
		{
			return Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);
		}

		static byte Byte(float v)
		{
			return (byte)Mathf.Round(Mathf.Clamp(v, 0f, 1f) * 255);
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			BigEndian(b, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
			data.CopyTo(b, 8);
			uint crc = 0xffffffff;
			for (int i = 4; i < b.Length - 4; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
			}
			BigEndian(b, b.Length - 4, ~crc);
			s.Write(b, 0, b.Length);
		}
	}
}
