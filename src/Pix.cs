using System.Collections.Generic;
using UnityEngine;

namespace GameRoom
{
	/// <summary>
	/// The cabinet's 160x200 framebuffer, rows top-down, and the drawing the games use. Everything
	/// clips at the screen's edge. Text is a 3x5 pixel font on a 4 px advance, times scale.
	/// </summary>
	internal static class Pix
	{
		private const int W = 160, H = 200;

		public static readonly Color32[] Buf = new Color32[W * H];

		/// <summary>
		/// Glyph rows top-down, 3 cells each; characters not listed draw blank. Lowercase is
		/// drawn as capitals.
		/// </summary>
		private static readonly Dictionary<char, string> Font = new Dictionary<char, string>
		{
			['0'] = "111101101101111", ['1'] = "010110010010111", ['2'] = "111001111100111",
			['3'] = "111001111001111", ['4'] = "101101111001001", ['5'] = "111100111001111",
			['6'] = "111100111101111", ['7'] = "111001010010010", ['8'] = "111101111101111",
			['9'] = "111101111001111",
			['A'] = "010101111101101", ['B'] = "110101110101110", ['C'] = "011100100100011",
			['D'] = "110101101101110", ['E'] = "111100110100111", ['F'] = "111100110100100",
			['G'] = "011100101101011", ['H'] = "101101111101101", ['I'] = "111010010010111",
			['J'] = "001001001101010", ['K'] = "101101110101101", ['L'] = "100100100100111",
			['M'] = "101111111101101", ['N'] = "110101101101101", ['O'] = "010101101101010",
			['P'] = "110101110100100", ['Q'] = "010101101110011", ['R'] = "110101110101101",
			['S'] = "011100010001110", ['T'] = "111010010010010", ['U'] = "101101101101111",
			['V'] = "101101101101010", ['W'] = "101101111111101", ['X'] = "101101010101101",
			['Y'] = "101101010010010", ['Z'] = "111001010100111",
			['!'] = "010010010000010", ['.'] = "000000000000010", [':'] = "000010000010000",
			['+'] = "000010111010000", ['/'] = "001001010100100", ['>'] = "100010001010100"
		};

		public static Color32 C(int r, int g, int b)
		{
			return new Color32((byte)r, (byte)g, (byte)b, 255);
		}

		/// <summary>Scales the colour's brightness by f, clamped to 0..255.</summary>
		public static Color32 Shade(Color32 c, float f)
		{
			return new Color32(Clamp(c.r * f), Clamp(c.g * f), Clamp(c.b * f), c.a);
		}

		private static byte Clamp(float v)
		{
			return (byte)(v < 0f ? 0 : v > 255f ? 255 : (int)v);
		}

		public static void Clear(Color32 c)
		{
			for (int i = 0; i < Buf.Length; i++)
			{
				Buf[i] = c;
			}
		}

		public static void Dot(int x, int y, Color32 c)
		{
			if (x >= 0 && y >= 0 && x < W && y < H)
			{
				Buf[y * W + x] = c;
			}
		}

		public static void Rect(int x, int y, int w, int h, Color32 c)
		{
			int x0 = System.Math.Max(x, 0), y0 = System.Math.Max(y, 0);
			int x1 = System.Math.Min(x + w, W), y1 = System.Math.Min(y + h, H);
			for (int yy = y0; yy < y1; yy++)
			{
				for (int xx = x0; xx < x1; xx++)
				{
					Buf[yy * W + xx] = c;
				}
			}
		}

		/// <summary>A one-pixel outline inside x, y, w, h.</summary>
		public static void Frame(int x, int y, int w, int h, Color32 c)
		{
			Rect(x, y, w, 1, c);
			Rect(x, y + h - 1, w, 1, c);
			Rect(x, y, 1, h, c);
			Rect(x + w - 1, y, 1, h, c);
		}

		/// <summary>Width in pixels, without the gap after the last character.</summary>
		public static int TextWidth(string s, int scale = 1)
		{
			return s.Length == 0 ? 0 : (s.Length * 4 - 1) * scale;
		}

		/// <summary>Draws s with its top-left corner at x, y.</summary>
		public static void Text(int x, int y, string s, Color32 c, int scale = 1)
		{
			for (int i = 0; i < s.Length; i++)
			{
				string g;
				if (!Font.TryGetValue(char.ToUpperInvariant(s[i]), out g))
				{
					continue;
				}
				for (int cell = 0; cell < 15; cell++)
				{
					if (g[cell] == '1')
					{
						Rect(x + (i * 4 + cell % 3) * scale, y + cell / 3 * scale, scale, scale, c);
					}
				}
			}
		}

		/// <summary>Text centred across the screen.</summary>
		public static void TextC(int y, string s, Color32 c, int scale = 1)
		{
			Text((W - TextWidth(s, scale)) / 2, y, s, c, scale);
		}

		/// <summary>
		/// A framed box from y down with one centred line of text per entry, 9 px apart. It is at
		/// least 120 px wide, so a line blinking on and off doesn't resize it.
		/// </summary>
		public static void Banner(int y, Color32 colour, params (string, Color32)[] lines)
		{
			int w = 120;
			foreach ((string, Color32) line in lines)
			{
				w = System.Math.Max(w, TextWidth(line.Item1) + 16);
			}
			int h = lines.Length * 9 + 8;
			int x = (W - w) / 2;
			Rect(x, y, w, h, Shade(colour, 0.12f));
			Frame(x, y, w, h, colour);
			Frame(x + 2, y + 2, w - 4, h - 4, Shade(colour, 0.5f));
			for (int i = 0; i < lines.Length; i++)
			{
				TextC(y + 6 + i * 9, lines[i].Item1, lines[i].Item2);
			}
		}
	}
}
