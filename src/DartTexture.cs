/*
 * Builds two textures procedurally in CPU byte arrays and uploads them: a dartboard face and a
 * small sign reading DARTS. Board colours each texel from its distance and angle to the centre,
 * giving rings, alternating sectors and wire lines. It then stamps the sector numbers through
 * DrawNumber from 3x5 digit bitmaps. Sign draws 5x7 capital bitmaps taken from Caps. The ring
 * radii and the Numbers order are the same ones Darts.Score uses to award points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameRoom;

internal static class DartTexture
{
    /// <summary>
    /// Sector values in standard dartboard order; sector k is centred at k*18 degrees, measured
    /// from +z toward +x, the same convention as Atan2(x, z) below.
    /// </summary>
    private static readonly int[] Numbers =
        [20, 1, 18, 4, 13, 6, 10, 15, 2, 17, 3, 19, 7, 16, 8, 11, 14, 9, 12, 5];

    public static Texture2D Board()
    {
        const int n = 512;

        // Sized for the full mip chain (512, 256, down to 1, ten levels), since the texture has
        // mipmaps and LoadRawTextureData expects every level; only the first n*n*4 bytes are
        // written, and Apply(true, ...) rebuilds the smaller levels from them.
        var bytes = 0;
        for (var size = n; size >= 1; size /= 2) bytes += size * size * 4;
        var px = new byte[bytes];

        // Half-width of the texture in board units; it equals 0.451/2, the radius beyond which
        // Darts.Score reports a miss, so the circle touches the texture edges.
        const float radius = 0.2255f;
        var cream = new Color32(232, 218, 182, 255);
        var dark = new Color32(22, 22, 22, 255);
        var red = new Color32(196, 28, 32, 255);
        var green = new Color32(20, 132, 60, 255);
        var wire = new Color32(190, 192, 196, 255);
        var empty = new Color32(14, 14, 14, 255);

        // Size of one texel in board units, about 0.00088; wire widths below are fractions of it,
        // so lines stay about one texel thick.
        var pixel = 2f * radius / n;

        for (var j = 0; j < n; j++)
        for (var i = 0; i < n; i++)
        {
            // Maps the texel centre into [-radius, radius]; for i = 0 this gives about -0.2251.
            var x = ((i + 0.5f) / n - 0.5f) * 2f * radius;
            var z = ((j + 0.5f) / n - 0.5f) * 2f * radius;
            var r = Mathf.Sqrt(x * x + z * z);

            Color32 c;
            // Rings from outside in: black corners beyond the circle, the dark number band beyond
            // 0.170, then the bullseye (0.00635) and the outer bull (0.0159).
            if (r > radius) c = new(0, 0, 0, 255);
            else if (r > 0.170f) c = empty;
            else if (r <= 0.00635f) c = red;
            else if (r <= 0.0159f) c = green;
            else
            {
                var ang = Mathf.Atan2(x, z) * Mathf.Rad2Deg;
                if (ang < 0f) ang += 360f;
                // Shifts by half a sector so each 18-degree sector is centred on its number; ang
                // 352 gives (361 % 360) / 18 = 0, sector 0, and ang 10 gives 19 / 18 = 1.
                var seg = (int)((ang + 9f) % 360f / 18f) % 20;

                var alt = seg % 2 == 0;
                // The double band (0.162 to 0.170) and the treble band (0.099 to 0.107) use red
                // and green, and the single areas use dark and cream; even sectors take the first
                // colour of each pair.
                c = r is >= 0.162f or >= 0.099f and <= 0.107f
                    ? (alt ? red : green)
                    : (alt ? dark : cream);

                // Degrees to the nearest sector boundary, turned into arc length at this radius,
                // so the radial wires keep a constant width instead of widening outward.
                var along = ((ang + 9f) % 18f + 18f) % 18f;
                var across = Mathf.Min(along, 18f - along) * Mathf.Deg2Rad * r;
                if (across < pixel * 0.9f && r > 0.0159f) c = wire;
            }

            // Circular wires at each ring edge, applied after the sector colour so they overwrite
            // it.
            foreach (var edge in new[] { 0.00635f, 0.0159f, 0.099f, 0.107f, 0.162f, 0.17f })
                if (Mathf.Abs(r - edge) < pixel * 0.8f) c = wire;

            // Row-major RGBA with j as the row, the order LoadRawTextureData reads level 0 in.
            var o = (j * n + i) * 4;
            px[o] = c.r;
            px[o + 1] = c.g;
            px[o + 2] = c.b;
            px[o + 3] = 255;
        }

        for (var k = 0; k < 20; k++)
        {
            var a = k * 18f * Mathf.Deg2Rad;
            // Label centres sit at radius 0.197, inside the dark band between 0.170 and the edge,
            // using the same sin/cos convention as the sector angles.
            var dx = Mathf.Sin(a) * 0.197f;
            var dz = Mathf.Cos(a) * 0.197f;
            // Inverse of the texel mapping above; for sector 0, dx = 0 and dz = 0.197 give ci =
            // 256 and cj of about 479.
            var ci = (int)((dx / (2f * radius) + 0.5f) * n);
            var cj = (int)((dz / (2f * radius) + 0.5f) * n);
            DrawNumber(px, n, Numbers[k], ci, cj, 5, new(240, 240, 235, 255));
        }

        var tex = new Texture2D(n, n, TextureFormat.RGBA32, true);
        tex.name = "GR_DartBoard";
        tex.anisoLevel = 4;
        tex.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(px));
        // Regenerates the mip levels from level 0, then marks the texture non-readable, so its
        // CPU-side copy is released.
        tex.Apply(true, true);
        // Keeps the texture from being freed by Resources.UnloadUnusedAssets when nothing
        // references it.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return tex;
    }

    /// <summary>
    /// 3x5 bitmaps indexed by digit value, read row by row with three characters per row; '1' marks
    /// a lit cell.
    /// </summary>
    private static readonly string[] Digits =
    {
        "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
        "111100111001111", "111100111101111", "111001010010010", "111101111101111", "111101111001111",
    };

    private static void DrawNumber(byte[] px, int n, int value, int ci, int cj, int scale, Color32 c)
    {
        var digits = value.ToString();
        // Each glyph takes three cells plus a one-cell gap, minus the trailing gap; at scale 5,
        // "20" is 35 wide and 25 tall, centred on (ci, cj).
        var w = digits.Length * 4 * scale - scale;
        var h = 5 * scale;
        var x0 = ci - w / 2;
        var y0 = cj + h / 2;

        for (var d = 0; d < digits.Length; d++)
        {
            var g = Digits[digits[d] - '0'];
            for (var row = 0; row < 5; row++)
            for (var col = 0; col < 3; col++)
            {
                if (g[row * 3 + col] != '1') continue;
                for (var sy = 0; sy < scale; sy++)
                for (var sx = 0; sx < scale; sx++)
                {
                    var x = x0 + d * 4 * scale + col * scale + sx;
                    // Glyph row 0 lands at the highest y, because texture rows count up from the
                    // bottom.
                    var y = y0 - row * scale - sy;
                    // Clips to the texture so a label near the edge cannot write past the base
                    // level.
                    if (x < 0 || y < 0 || x >= n || y >= n) continue;
                    var o = (y * n + x) * 4;
                    px[o] = c.r;
                    px[o + 1] = c.g;
                    px[o + 2] = c.b;
                    px[o + 3] = 255;
                }
            }
        }
    }

    /// <summary>
    /// 5x7 capital bitmaps with five characters per row; only the letters the sign uses are
    /// present, so any other letter would throw on lookup.
    /// </summary>
    private static readonly Dictionary<char, string> Caps = new()
    {
        ['D'] = "11110100011000110001100011000111110",
        ['A'] = "01110100011000111111100011000110001",
        ['R'] = "11110100011000111110101001001010001",
        ['T'] = "11111001000010000100001000010000100",
        ['S'] = "01111100001000001110000010000111110",
    };

    public static Texture2D Sign()
    {
        const int w = 256, h = 48;
        var px = new byte[w * h * 4];
        // Fills every pixel with the background colour before the lettering is drawn.
        for (var i = 0; i < w * h; i++) { px[i * 4] = 8; px[i * 4 + 1] = 2; px[i * 4 + 2] = 12; px[i * 4 + 3] = 255; }

        var word = "DARTS";
        var scale = 5;
        // Six cells per letter, minus one trailing gap: 5*6*5-5 = 145, so x0 = 55 and y0 =
        // (48-35)/2 = 6.
        var tw = word.Length * 6 * scale - scale;
        var x0 = (w - tw) / 2;
        var y0 = (h - 7 * scale) / 2;

        for (var l = 0; l < word.Length; l++)
        {
            var g = Caps[word[l]];
            for (var row = 0; row < 7; row++)
            for (var col = 0; col < 5; col++)
            {
                if (g[row * 5 + col] != '1') continue;
                for (var sy = 0; sy < scale; sy++)
                for (var sx = 0; sx < scale; sx++)
                {
                    var x = x0 + l * 6 * scale + col * scale + sx;
                    // Flipped like the digits so row 0 is at the top; there is no bounds check, as
                    // the centred word spans x 55..199 and y 6..40 inside 256x48.
                    var y = y0 + (6 - row) * scale + sy;
                    var o = (y * w + x) * 4;
                    px[o] = 255;
                    px[o + 1] = 80;
                    px[o + 2] = 230;
                    px[o + 3] = 255;
                }
            }
        }

        var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
        t.name = "GR_DartSign";
        t.LoadRawTextureData(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<byte>(px));
        // The texture has no mip chain, so only the non-readable flag takes effect.
        t.Apply(false, true);
        t.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return t;
    }
}
