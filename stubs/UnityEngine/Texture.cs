// Part of the stand-in for the Unity engine: textures as pixel arrays.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public partial class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	/// <summary>Pixels in rows from the bottom, readable at once (Apply uploads nothing).</summary>
	public partial class Texture2D : Texture
	{
		private Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }

		/// <summary>Coordinates outside the texture repeat.</summary>
		public Color GetPixel(int x, int y)
		{
			// Coordinates always repeat here, while in Unity the texture's wrap mode chooses
			// between clamping and repeating.
			x %= width;
			y %= height;
			return m_pixels[(y < 0 ? y + height : y) * width + (x < 0 ? x + width : x)];
		}

		public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, m_pixels.Length); }
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public void Apply() { }

		/// <summary>Bilinear between texel centres ((i + 0.5) / width), repeating past the edges.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		/// <summary>A blank (transparent) 8-bit RGBA PNG of that size.</summary>
		internal static byte[] BlankPng(int width, int height)
		{
			var data = new MemoryStream();
			using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
				z.Write(new byte[(width * 4 + 1) * height]);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8; // bits per channel
			header[9] = 6; // RGBA
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", data.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream s, string type, byte[] body)
		{
			var chunk = new byte[body.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(chunk, body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			body.CopyTo(chunk, 8);
			uint crc = 0xffffffffu;
			for (int i = 4; i < chunk.Length - 4; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
			}
			BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
			s.Write(chunk);
		}
	}

	public partial class RenderTexture : Texture { }
}
