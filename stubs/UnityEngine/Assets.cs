// Stand-in of the Unity engine: the asset types (textures with a real small PNG codec, render texture,
// material, shader, text asset, font, audio and animation clips).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		bool alpha = true;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			alpha = format != TextureFormat.RGB24;
			Alloc(width, height);
		}

		void Alloc(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color[w * h];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(1, 1, 1, 1);
		}

		/// <summary>Pixels row by row from the bottom, as Unity.</summary>
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors)
		{
			if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels: wrong number of pixels");
			Array.Copy(colors, pixels, pixels.Length);
		}

		/// <summary>New size, contents undefined (blank here).</summary>
		public bool Resize(int w, int h) { Alloc(w, h); return true; }
		/// <summary>
		/// Unity's Apply uploads the changed pixels to the GPU. This stub has no GPU, so the body
		/// is empty and SetPixels or LoadImage take effect at once.
		/// </summary>
		public void Apply() { }

		/// <summary>Reads from RenderTexture.active; the stand-in has no renderer, so the area reads blank.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = destY; y < destY + (int)source.height && y < height; y++)
				for (int x = destX; x < destX + (int)source.width && x < width; x++)
					if (x >= 0 && y >= 0) pixels[y * width + x] = Color.black;
		}

		/// <summary>Decodes an 8-bit RGB/RGBA (or gray) non-interlaced PNG; false (texture unchanged) otherwise.</summary>
		public bool LoadImage(byte[] data)
		{
			Color[] px;
			int w, h;
			// Unity's LoadImage also reads JPG and PNGs of other bit depths. This stub decodes
			// only the PNG kinds Png.Decode accepts and returns false for the rest.
			if (!Png.Decode(data, out w, out h, out px)) return false;
			width = w;
			height = h;
			pixels = px;
			return true;
		}

		public byte[] EncodeToPNG() { return Png.Encode(width, height, pixels, alpha); }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Unity's Shader.Find gives null for an unknown name, but this stub always returns a new
		/// Shader carrying the name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		/// <summary>
		/// In this stub the shader is ignored and SetTexture stores nothing, unlike Unity, whose
		/// material keeps both.
		/// </summary>
		public Material(Shader shader) { }
		public void SetTexture(string propertyName, Texture texture) { }
	}

	public class TextAsset : Object
	{
		readonly byte[] bytes_;
		public TextAsset(byte[] bytes) { bytes_ = bytes; }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return Encoding.UTF8.GetString(bytes_); } }
	}

	public class Font : Object { }

	public class AudioClip : Object
	{
		/// <summary>
		/// Always 0 in this stub, while Unity gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}

	public class AnimationClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>PNG codec of 8-bit images, via zlib.</summary>
	static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public static bool Decode(byte[] data, out int w, out int h, out Color[] px)
		{
			w = h = 0;
			px = null;
			try
			{
				if (data == null || data.Length < 8) return false;
				for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
				int pos = 8, depth = 0, type = 0, interlace = 0;
				var idat = new MemoryStream();
				while (pos + 8 <= data.Length)
				{
					int len = BE(data, pos);
					string kind = Encoding.ASCII.GetString(data, pos + 4, 4);
					int body = pos + 8;
					if (kind == "IHDR")
					{
						w = BE(data, body);
						h = BE(data, body + 4);
						depth = data[body + 8];
						type = data[body + 9];
						interlace = data[body + 12];
					}
					else if (kind == "IDAT") idat.Write(data, body, len);
					else if (kind == "IEND") break;
					pos = body + len + 4;
				}
				int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
				if (depth != 8 || channels == 0 || interlace != 0 || w <= 0 || h <= 0) return false;
				idat.Position = 0;
				var raw = new MemoryStream();
				using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
				byte[] buf = raw.ToArray();
				int stride = w * channels;
				if (buf.Length < (stride + 1) * h) return false;
				var prev = new byte[stride];
				var cur = new byte[stride];
				px = new Color[w * h];
				for (int y = 0; y < h; y++)
				{
					int f = buf[y * (stride + 1)];
					Array.Copy(buf, y * (stride + 1) + 1, cur, 0, stride);
					Unfilter(f, cur, prev, channels);
					for (int x = 0; x < w; x++)
					{
						int o = x * channels;
						Color c;
						if (channels == 1) c = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, 1f);
						else if (channels == 2) c = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, cur[o + 1] / 255f);
						else c = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, channels == 4 ? cur[o + 3] / 255f : 1f);
						px[(h - 1 - y) * w + x] = c;   // PNG rows run top-down, Unity's bottom-up
					}
					var t = prev; prev = cur; cur = t;
				}
				return true;
			}
			catch (Exception) { px = null; return false; }
		}

		static void Unfilter(int f, byte[] cur, byte[] prev, int bpp)
		{
			for (int i = 0; i < cur.Length; i++)
			{
				int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
				switch (f)
				{
					case 1: cur[i] += (byte)a; break;
					case 2: cur[i] += (byte)b; break;
					case 3: cur[i] += (byte)((a + b) / 2); break;
					case 4:
						int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
						cur[i] += (byte)(pa <= pb && pa <= pc ? a : pb <= pc ? b : c);
						break;
				}
			}
		}

		public static byte[] Encode(int w, int h, Color[] px, bool alpha)
		{
			int channels = alpha ? 4 : 3, stride = w * channels;
			var raw = new byte[(stride + 1) * h];
			for (int y = 0; y < h; y++)
			{
				int row = y * (stride + 1);
				for (int x = 0; x < w; x++)
				{
					Color c = px[(h - 1 - y) * w + x];
					int o = row + 1 + x * channels;
					raw[o] = B(c.r); raw[o + 1] = B(c.g); raw[o + 2] = B(c.b);
					if (alpha) raw[o + 3] = B(c.a);
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			var png = new MemoryStream();
			png.Write(Signature, 0, 8);
			var ihdr = new byte[13];
			PutBE(ihdr, 0, w);
			PutBE(ihdr, 4, h);
			ihdr[8] = 8;
			ihdr[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte B(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

		static void Chunk(Stream s, string kind, byte[] body)
		{
			var head = new byte[8];
			PutBE(head, 0, body.Length);
			Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			PutBE(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		static uint[] table;
		static uint Crc(uint crc, byte[] b, int off, int len)
		{
			if (table == null)
			{
				var t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				table = t;
			}
			for (int i = off; i < off + len; i++) crc = table[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		static int BE(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }
		static void PutBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
	}
}
