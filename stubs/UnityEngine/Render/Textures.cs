// Stand-ins for UnityEngine's textures (Texture, Texture2D, RenderTexture, Cubemap): sizes and pixels held in memory.
using System;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum CubemapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class RenderTexture : Texture { }

	public class Texture2D : Texture
	{
		static Texture2D mBlack, mWhite;
		Color[] mPixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
		/// <summary>
		/// Format and both flags are ignored: pixels keep full Color, so an RGB24 texture keeps
		/// alpha, which Unity's drops.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) { Resize(width, height); }

		public static Texture2D blackTexture => mBlack ?? (mBlack = flat(new Color(0f, 0f, 0f, 0f)));
		public static Texture2D whiteTexture => mWhite ?? (mWhite = flat(new Color(1f, 1f, 1f, 1f)));
		static Texture2D flat(Color color)
		{
			Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			Array.Fill(texture.mPixels, color);
			return texture;
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			mPixels = new Color[width * height];
			return true;
		}

		int index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
				return Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1);
			return ((y % height + height) % height) * width + (x % width + width) % width;
		}

		public void SetPixel(int x, int y, Color color) { mPixels[index(x, y)] = color; }
		internal override Object memberwiseCopy()
		{
			Texture2D copy = (Texture2D)base.memberwiseCopy();
			copy.mPixels = (Color[])mPixels.Clone();
			return copy;
		}
		public Color[] GetPixels() => (Color[])mPixels.Clone();
		public void SetPixels(Color[] colors) { mPixels = (Color[])colors.Clone(); }
		public Color32[] GetPixels32() => Array.ConvertAll(mPixels, c => (Color32)c);
		public void SetPixels32(Color32[] colors) { mPixels = Array.ConvertAll(colors, c => (Color)c); }

		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(mPixels[index(x0, y0)], mPixels[index(x0 + 1, y0)], fx);
			Color top = Color.Lerp(mPixels[index(x0, y0 + 1)], mPixels[index(x0 + 1, y0 + 1)], fx);
			return Color.Lerp(bottom, top, fy);
		}

		// Nothing is drawn here, so the screen that ReadPixels reads is blank.
		public void Apply() { }
		public void ReadPixels(Rect source, int destX, int destY) { }

		// PNG through the BigGustave package; rows go top down in the file, bottom up here.
		public byte[] EncodeToPNG()
		{
			BigGustave.PngBuilder builder = BigGustave.PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = mPixels[y * width + x];
					builder.SetPixel(new BigGustave.Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
				}
			}
			return builder.Save();
		}

		public byte[] EncodeToJPG(int quality) => Jpeg.encode(GetPixels32(), width, height, quality);

		// Reads a JPEG or PNG into this texture at the image's size; anything else is refused, as Unity refuses what it can't read.
		public bool LoadImage(byte[] data)
		{
			Color32[] jpeg = Jpeg.decode(data, out int jpegWidth, out int jpegHeight);
			if (jpeg != null)
			{
				Resize(jpegWidth, jpegHeight);
				SetPixels32(jpeg);
				return true;
			}
			BigGustave.Png png;
			try { png = BigGustave.Png.Open(data); }
			catch (Exception) { return false; }
			Resize(png.Width, png.Height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					BigGustave.Pixel p = png.GetPixel(x, height - 1 - y);
					mPixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			}
			return true;
		}
	}

	public class Cubemap : Texture
	{
		public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = width; height = width; }
		/// <summary>
		/// A new blank array every call, as no faces are stored, whereas Unity returns the face's
		/// pixels.
		/// </summary>
		public Color[] GetPixels(CubemapFace face) => new Color[width * height];
	}
}
