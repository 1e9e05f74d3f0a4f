// Stand-in for UnityEngine's textures and sprites: Texture2D holds a real colour array (8-bit formats rounded as the engine stores them); render textures hold settings only.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		/// <summary>
		/// The mipChain and linear arguments are ignored and no mip levels are kept, whereas Unity
		/// builds a mip chain when asked and treats the data as linear or sRGB.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			format = textureFormat;
			Reinitialize(width, height);
		}

		static Texture2D white;
		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null) { white = new Texture2D(4, 4); Array.Fill(white.pixels, Color.white); }
				return white;
			}
		}

		public bool Reinitialize(int width, int height)
		{
			base.width = width; base.height = height;
			pixels = new Color[width * height];
			return true;
		}
		public bool Resize(int width, int height) => Reinitialize(width, height);

		float Store(float v)
		{
			switch (format)
			{
				case TextureFormat.RHalf: case TextureFormat.RGHalf: case TextureFormat.RGBAHalf: return (float)(Half)v;
				case TextureFormat.RFloat: case TextureFormat.RGFloat: case TextureFormat.RGBAFloat: return v;
				default: return Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
			}
		}
		Color Stored(Color c) => new Color(Store(c.r), Store(c.g), Store(c.b), Store(c.a));

		/// <summary>
		/// Out-of-range coordinates are always clamped, whatever wrapMode says; Unity clamps or
		/// repeats them by the texture's wrap mode, and GetPixelBilinear here inherits the same
		/// clamping.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = Stored(color);
		}
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * width - 0.5f, fy = v * height - 0.5f;
			int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
			float tx = fx - x, ty = fy - y;
			Color bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx);
			Color top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}
		public Color[] GetPixels() => (Color[])pixels.Clone();
		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = Stored(colors[i]);
		}
		public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
		public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
		/// <summary>
		/// Both Apply overloads do nothing; unlike Unity, where pixel changes reach the GPU only on
		/// Apply, every read here already sees them.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		// Reads the active render target; render textures hold no pixels here, so the texture keeps its own.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

		public void LoadRawTextureData(byte[] data)
		{
			int bpp = format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
			for (int i = 0; i < pixels.Length && (i + 1) * bpp <= data.Length; i++)
			{
				int o = i * bpp;
				if (bpp == 1) pixels[i] = format == TextureFormat.Alpha8 ? new Color32(0, 0, 0, data[o]) : new Color32(data[o], 0, 0, 255);
				else if (bpp == 3) pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
				else if (format == TextureFormat.ARGB32) pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
				else if (format == TextureFormat.RFloat) pixels[i] = new Color(BitConverter.ToSingle(data, o), 0f, 0f, 1f);
				else pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
			}
		}

		public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
		{
			if (data is NativeArray<Color> c) SetPixels(c.ToArray());
			else LoadRawTextureData(MemoryMarshal.AsBytes(data.ToArray().AsSpan()).ToArray());
		}
		// The pixels in the byte layout of the texture's format, read as T.
		public NativeArray<T> GetRawTextureData<T>() where T : struct
		{
			var bytes = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 c = pixels[i];
				if (format == TextureFormat.RFloat) BitConverter.GetBytes(pixels[i].r).CopyTo(bytes, i * 4);
				else if (format == TextureFormat.ARGB32) { bytes[i * 4] = c.a; bytes[i * 4 + 1] = c.r; bytes[i * 4 + 2] = c.g; bytes[i * 4 + 3] = c.b; }
				else { bytes[i * 4] = c.r; bytes[i * 4 + 1] = c.g; bytes[i * 4 + 2] = c.b; bytes[i * 4 + 3] = c.a; }
			}
			return new NativeArray<T>(MemoryMarshal.Cast<byte, T>(bytes).ToArray(), Allocator.None);
		}

		// LoadImage: PNG files (8-bit, not interlaced) are decoded for real; other data leaves the texture unchanged and answers false.
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// Unity's LoadImage also decodes JPG data; here only PNG is decoded.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			int w = 0, h = 0, depth = 0, type = 0, lace = 0;
			var idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length;)
			{
				int len = data[p] << 24 | data[p + 1] << 16 | data[p + 2] << 8 | data[p + 3];
				string chunk = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				int d = p + 8;
				if (chunk == "IHDR")
				{
					w = data[d] << 24 | data[d + 1] << 16 | data[d + 2] << 8 | data[d + 3];
					h = data[d + 4] << 24 | data[d + 5] << 16 | data[d + 6] << 8 | data[d + 7];
					depth = data[d + 8]; type = data[d + 9]; lace = data[d + 12];
				}
				else if (chunk == "IDAT") idat.Write(data, d, len);
				p = d + len + 4;
			}
			int channels = type == 0 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (depth != 8 || lace != 0 || channels == 0) return false;
			idat.Position = 0;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
			byte[] b = raw.ToArray();
			int stride = w * channels;
			var prev = new byte[stride];
			var line = new byte[stride];
			Reinitialize(w, h);
			for (int y = 0; y < h; y++)
			{
				int f = b[y * (stride + 1)];
				for (int i = 0; i < stride; i++)
				{
					int x = b[y * (stride + 1) + 1 + i];
					int a = i >= channels ? line[i - channels] : 0, up = prev[i], c = i >= channels ? prev[i - channels] : 0;
					int pa = Math.Abs(up - c), pb = Math.Abs(a - c), pc = Math.Abs(a + up - 2 * c);
					int pred = f == 1 ? a : f == 2 ? up : f == 3 ? (a + up) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? up : c) : 0;
					line[i] = (byte)(x + pred);
				}
				for (int x = 0; x < w; x++)
				{
					int o = x * channels;
					byte r = line[o], g = channels >= 3 ? line[o + 1] : r, bl = channels >= 3 ? line[o + 2] : r;
					byte al = channels == 4 ? line[o + 3] : channels == 2 ? line[o + 1] : (byte)255;
					pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
				}
				(prev, line) = (line, prev);
			}
			return true;
		}
		/// <summary>
		/// Returns an empty array, unlike Unity, which encodes the pixels as JPG bytes.
		/// </summary>
		public byte[] EncodeToJPG() => new byte[0];
	}

	public struct RenderBuffer { }

	public struct RenderTextureDescriptor
	{
		public int width { get; set; }
		public int height { get; set; }
		public RenderTextureFormat colorFormat { get; set; }
		public int depthBufferBits { get; set; }
		public bool sRGB { get; set; }
		public bool enableRandomWrite { get; set; }
		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
		{
			this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
			sRGB = true; enableRandomWrite = false;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		bool created;
		public RenderTextureFormat format { get; set; }
		public int depth { get; set; }
		public bool enableRandomWrite { get; set; }
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public int antiAliasing { get; set; } = 1;
		public RenderBuffer colorBuffer => default;
		public RenderBuffer depthBuffer => default;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}
		/// <summary>
		/// Create only sets a flag and makes no pixel storage, whereas Unity allocates the texture
		/// on the GPU.
		/// </summary>
		public bool Create() => created = true;
		public bool IsCreated() => created;
		public void Release() => created = false;
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
		{
			var rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing };
			rt.Create();
			return rt;
		}
		public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		/// <summary>
		/// pixelsPerUnit is ignored, though Unity keeps it on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
		}
	}
}
