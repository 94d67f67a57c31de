/*
 * The scarf-green repaint that Shade hands to Repaint. Paint runs on Repaint's worker thread, so it
 * makes no engine calls: it works on the pixel array alone, in hue, saturation and value. Only his
 * scarf's olive is moved; a pixel is weighed by how near its hue is to the olive and by how much
 * colour it has, so his bone, his greys and his shadows keep theirs, and the edges of the band
 * fade rather than cut.
 */
using System;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>His scarf turned from the hunter's olive to green.</summary>
internal static class Scarf
{
    /// <summary>The hue of his scarf's olive, in degrees.</summary>
    private const float Olive = 60f;
    /// <summary>Hues this close to the olive are moved fully.</summary>
    private const float Band = 22f;
    /// <summary>Past the band, the move fades out over this many degrees more.</summary>
    private const float Fade = 10f;
    /// <summary>Saturation below which a pixel counts as grey and is left; it is moved fully from Grey + GreyFade.</summary>
    private const float Grey = 0.12f;
    private const float GreyFade = 0.1f;
    /// <summary>Value below which a pixel counts as black and is left; moved fully from Dark + DarkFade.</summary>
    private const float Dark = 0.04f;
    private const float DarkFade = 0.06f;

    /// <summary>How the olive is moved: its hue turned by Lean degrees, its saturation times Sat, its value times Gain.</summary>
    internal sealed class Grade
    {
        /// <summary>Degrees the olive's hue turns toward green.</summary>
        public readonly float Lean;
        /// <summary>Factor on its saturation.</summary>
        public readonly float Sat;
        /// <summary>Factor on its value: lower is deeper.</summary>
        public readonly float Gain;

        public Grade(float lean, float sat, float gain)
        {
            Lean = lean;
            Sat = sat;
            Gain = gain;
        }
    }

    /// <summary>
    /// Repaints the olive of a sheet of w by h pixels in place and hands the same array back.
    /// Transparent pixels and pixels far from the olive keep their colour.
    /// </summary>
    public static Color32[] Paint(Color32[] px, int w, int h, Grade g)
    {
        for (var i = 0; i < px.Length; i++)
        {
            var p = px[i];
            if (p.a == 0) continue;
            float r = p.r / 255f, gr = p.g / 255f, b = p.b / 255f;
            var (hue, sat, value) = ToHsv(r, gr, b);
            // The weight is the product of three ramps. With the defaults a hue of 60 and
            // saturation 0.5 weighs 1; a hue of 87 weighs 0.5; a grey of saturation 0.1 weighs 0.
            var off = Math.Abs(hue - Olive);
            var weight = Ramp((Band + Fade - off) / Fade) * Ramp((sat - Grey) / GreyFade) * Ramp((value - Dark) / DarkFade);
            if (weight <= 0f) continue;
            var (nr, ng, nb) = ToRgb(hue + g.Lean, Math.Min(1f, sat * g.Sat), Math.Min(1f, value * g.Gain));
            // The move is blended by the weight, so the band's edges fade into their neighbours.
            px[i] = new Color32(Byte(r + (nr - r) * weight), Byte(gr + (ng - gr) * weight), Byte(b + (nb - b) * weight), p.a);
        }
        return px;
    }

    private static float Ramp(float x) => x <= 0f ? 0f : x >= 1f ? 1f : x;

    private static byte Byte(float x) => (byte)MathF.Round(Ramp(x) * 255f);

    /// <summary>Hue in degrees from 0 to 360, saturation and value from 0 to 1.</summary>
    private static (float hue, float sat, float value) ToHsv(float r, float g, float b)
    {
        var max = Math.Max(r, Math.Max(g, b));
        var min = Math.Min(r, Math.Min(g, b));
        var d = max - min;
        if (d <= 0f) return (0f, 0f, max);
        float hue;
        if (max == r) hue = 60f * ((g - b) / d);
        else if (max == g) hue = 60f * ((b - r) / d + 2f);
        else hue = 60f * ((r - g) / d + 4f);
        if (hue < 0f) hue += 360f;
        return (hue, d / max, max);
    }

    /// <summary>Back from hue (any number of degrees, taken round the circle), saturation and value.</summary>
    private static (float r, float g, float b) ToRgb(float hue, float sat, float value)
    {
        hue = ((hue % 360f) + 360f) % 360f;
        var c = value * sat;
        var x = c * (1f - Math.Abs(hue / 60f % 2f - 1f));
        var m = value - c;
        var (r, g, b) = hue < 60f ? (c, x, 0f)
            : hue < 120f ? (x, c, 0f)
            : hue < 180f ? (0f, c, x)
            : hue < 240f ? (0f, x, c)
            : hue < 300f ? (x, 0f, c)
            : (c, 0f, x);
        return (r + m, g + m, b + m);
    }
}
