// Part of the stand-in for Texture2D's image codecs: JPEG through the JpegLibrary package, which works in
// 8x8 blocks of one colour component; this side turns pixels into YCbCr blocks and back.
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using JpegLibrary;

namespace UnityEngine
{
	internal static class Jpeg
	{
		// Pixels are rows bottom up, as in a Texture2D; the file's rows go top down.
		internal static byte[] encode(Color32[] pixels, int width, int height, int quality)
		{
			JpegEncoder encoder = new JpegEncoder();
			encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetLuminanceTable(JpegElementPrecision.Precision8Bit, 0), quality));
			encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetChrominanceTable(JpegElementPrecision.Precision8Bit, 1), quality));
			encoder.SetHuffmanTable(true, 0, JpegStandardHuffmanEncodingTable.GetLuminanceDCTable());
			encoder.SetHuffmanTable(false, 0, JpegStandardHuffmanEncodingTable.GetLuminanceACTable());
			encoder.SetHuffmanTable(true, 1, JpegStandardHuffmanEncodingTable.GetChrominanceDCTable());
			encoder.SetHuffmanTable(false, 1, JpegStandardHuffmanEncodingTable.GetChrominanceACTable());
			encoder.AddComponent(0, 0, 0, 0, 1, 1);
			encoder.AddComponent(1, 1, 1, 1, 1, 1);
			encoder.AddComponent(2, 1, 1, 1, 1, 1);
			encoder.SetInputReader(new Reader(pixels, width, height));
			ArrayBufferWriter<byte> output = new ArrayBufferWriter<byte>();
			encoder.SetOutput(output);
			encoder.Encode();
			return output.WrittenSpan.ToArray();
		}

		// Null when the data is not a JPEG.
		internal static Color32[] decode(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null || data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8)
				return null;
			JpegDecoder decoder = new JpegDecoder();
			decoder.SetInput(data);
			decoder.Identify();
			Writer writer = new Writer(width = decoder.Width, height = decoder.Height, decoder.NumberOfComponents);
			decoder.SetOutputWriter(writer);
			decoder.Decode();
			return writer.pixels();
		}

		class Reader : JpegBlockInputReader
		{
			readonly Color32[] mPixels;
			readonly int mWidth, mHeight;

			public Reader(Color32[] pixels, int width, int height) { mPixels = pixels; mWidth = width; mHeight = height; }
			public override int Width => mWidth;
			public override int Height => mHeight;

			public override void ReadBlock(ref short block, int component, int x, int y)
			{
				for (int j = 0; j < 8; j++)
				{
					for (int i = 0; i < 8; i++)
					{
						Color32 c = mPixels[(mHeight - 1 - Math.Min(y + j, mHeight - 1)) * mWidth + Math.Min(x + i, mWidth - 1)];
						float value = component == 0 ? 0.299f * c.r + 0.587f * c.g + 0.114f * c.b
							: component == 1 ? 128f - 0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b
							: 128f + 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
						Unsafe.Add(ref block, j * 8 + i) = (short)Math.Round(value);
					}
				}
			}
		}

		class Writer : JpegBlockOutputWriter
		{
			readonly int mWidth, mHeight;
			readonly float[][] mComponents;

			public Writer(int width, int height, int components)
			{
				mWidth = width;
				mHeight = height;
				mComponents = new float[components][];
				for (int i = 0; i < components; i++)
					mComponents[i] = new float[width * height];
			}

			public override void WriteBlock(ref short block, int component, int x, int y)
			{
				for (int j = 0; j < 8 && y + j < mHeight; j++)
				{
					for (int i = 0; i < 8 && x + i < mWidth; i++)
						mComponents[component][(y + j) * mWidth + x + i] = Unsafe.Add(ref block, j * 8 + i);
				}
			}

			public Color32[] pixels()
			{
				Color32[] pixels = new Color32[mWidth * mHeight];
				for (int y = 0; y < mHeight; y++)
				{
					for (int x = 0; x < mWidth; x++)
					{
						int k = y * mWidth + x;
						float luma = mComponents[0][k];
						float cb = mComponents.Length > 2 ? mComponents[1][k] - 128f : 0f, cr = mComponents.Length > 2 ? mComponents[2][k] - 128f : 0f;
						pixels[(mHeight - 1 - y) * mWidth + x] = new Color32(channel(luma + 1.402f * cr), channel(luma - 0.344136f * cb - 0.714136f * cr), channel(luma + 1.772f * cb), 255);
					}
				}
				return pixels;
			}

			static byte channel(float value) => (byte)Mathf.Clamp(Mathf.RoundToInt(value), 0, 255);
		}
	}
}
