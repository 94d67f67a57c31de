/*
 * Upscales an RGBA pixel buffer by 2x or 4x. Twice turns each band of source rows into
 * premultiplied floats and doubles it with edge-directed interpolation. It then realigns the band
 * with a half-pixel Lanczos shift, blurs and sharpens it, and unpremultiplies it into the shared
 * output array. Each worker task reuses one Band object and writes its own output rows. Prop4 runs
 * Twice twice, sharpens the whole 4x image with Sharpened, and rebuilds alpha near opaque source
 * edges from the alpha gradient. The kernels come from Lanczos3Shift and Gauss, normalized by
 * Weights, and the bands only read them.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace BossKit.Core
{
    /// <summary>
    /// Upscaling of a pixel buffer. Two routes:
    ///
    ///   - Twice: 2x. Edge-directed doubling -> Lanczos-3 half-pixel shift ->
    ///     Gaussian blur -> clamp-only unsharp -> unpremultiply.
    ///   - Prop4: 4x. Twice twice, a clamped unsharp, then alpha edges rebuilt
    ///     from the alpha gradient.
    ///
    /// Twice splits the buffer into 64-row bands that workers take turns on. A
    /// band's temporaries are built from its own source rows plus a margin, with
    /// reads clamped to the image edge.
    ///
    /// Everything here runs on premultiplied alpha (color stored times alpha), and
    /// colors are unpremultiplied at the end.
    /// </summary>
    internal static class Upscale
    {
        // Cubic midpoint taps.
        private static readonly float[] Cubic = { -1f / 16f, 9f / 16f, 9f / 16f, -1f / 16f };

        // Band height.
        private const int BandRows = 64;

        // Source rows a band reads beyond each of its edges.
        private const int Margin = 10;

        // Edge-directed doubling: when one direction's gradient sum is this many
        // times the other's, the cubic across the calmer direction is taken alone;
        // below that both cubics are blended by weight.
        private const double Threshold = 1.15;

        // Exponent on the gradient sums when both cubics are blended.
        private const int Power = 5;
        // Gaussian sigma of the blur.
        private const float Sigma = 1f;
        // Unsharp amount.
        private const float Amount = 1f;

        // Blur and clamp radius of the sharpening after 4x.
        private const int Fill = 2;

        /// <summary>2x the buffer, band by band across workers.</summary>
        public static Color32[] Twice(Color32[] px, int w, int h, int workers = 4)
        {
            // The output is 2w by 2h, row-major, and pixel (row, column) is at row * 2w + column.
            var output = new Color32[w * 2 * (h * 2)];

            // This is ceiling division: h = 100 gives (100 + 63) / 64 = 2 bands, and the last band
            // has 36 rows.
            int bands = (h + BandRows - 1) / BandRows;
            // Workers are capped at one fewer than the processor count and at the band count, and
            // never go below one. With 8 processors and 2 bands, a request for 4 becomes 2.
            int threads = Math.Max(1, Math.Min(bands, Environment.ProcessorCount - 1));
            workers = Mathf.Clamp(workers, 1, threads);
            // Both kernels are built once per call and sum to 1, so a flat area keeps its value
            // through each pass.
            var shift = Weights(Lanczos3Shift());
            var blur = Weights(Gauss(Sigma));

            // Bands are dealt round-robin, one task per worker, each with its own
            // band buffers.
            var tasks = new Task[workers];
            for (int t = 0; t < workers; t++)
            {
                // Task t takes bands t, t + workers, t + 2 * workers and so on. first and step are
                // copied into locals so each lambda captures its own values rather than the shared
                // loop variable.
                int first = t, step = workers;
                tasks[t] = Task.Run(() =>
                {
                    // Each task has its own Band, sized for a full band plus both margins, so band
                    // buffers are never shared between tasks.
                    var band = new Band(w, BandRows + 2 * Margin);
                    // Band s covers source rows [s * 64, min(h, (s + 1) * 64)), so the last band
                    // may be shorter.
                    for (int s = first; s < bands; s += step)
                        band.Run(px, w, h, s * BandRows, Math.Min(h, (s + 1) * BandRows), output, shift, blur);
                });
            }
            // Twice returns only after every band has written its rows. An exception in any band
            // comes out here, wrapped by WaitAll in an AggregateException.
            Task.WaitAll(tasks);
            return output;
        }

        /// <summary>4x: two doublings, sharpened, then alpha edges re-sharpened along the alpha gradient.</summary>
        public static Color32[] Prop4(Color32[] px, int w, int h, float sx, float sy, float edgePx = 2f)
        {
            int W = 4 * w, H = 4 * h;
            // The second doubling takes the first one's 2w by 2h result as its source. Sharpened
            // then runs with sigma 2 (Fill times Sigma) and a 5x5 clamp window (radius Fill).
            var up = Sharpened(Twice(Twice(px, w, h, 4), 2 * w, 2 * h, 4), W, H, Fill * Sigma, Fill);

            // Bilinear lookup of a per-source-pixel map at 4x pixel (Y, X), centered at (X + 0.5)
            // / 4 - 0.5 in source units. X = 0 gives -0.375, which floors to -1 and clamps,
            // returning the column-0 value. X = 2 gives 0.125, mixing columns 0 and 1 at 7:1.
            float Fine(float[] a, int Y, int X)
            {
                float S(int yy, int xx) { return a[Mathf.Clamp(yy, 0, h - 1) * w + Mathf.Clamp(xx, 0, w - 1)]; }
                float cx = (X + .5f) / 4f - .5f, cy = (Y + .5f) / 4f - .5f;
                int x0 = Mathf.FloorToInt(cx), y0 = Mathf.FloorToInt(cy);
                float fx = cx - x0, fy = cy - y0;
                return Mathf.Lerp(Mathf.Lerp(S(y0, x0), S(y0, x0 + 1), fx),
                                  Mathf.Lerp(S(y0 + 1, x0), S(y0 + 1, x0 + 1), fx), fy);
            }
            // A reads source alpha and Up reads 4x alpha, both scaled to [0, 1], with coordinates
            // clamped to their own image.
            float A(int yy, int xx) { return px[Mathf.Clamp(yy, 0, h - 1) * w + Mathf.Clamp(xx, 0, w - 1)].a / 255f; }
            float Up(int yy, int xx) { return up[Mathf.Clamp(yy, 0, H - 1) * W + Mathf.Clamp(xx, 0, W - 1)].a / 255f; }

            // The 4x alpha gradients below are divided by sx / 4 and sy / 4.
            float tx = sx / 4f, ty = sy / 4f;
            // These are coarse weight maps with one value per source pixel; Fine reads them
            // bilinearly at 4x.
            var finx = new float[w * h];
            var finl = new float[w * h];
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                {
                    // Central differences of the source alpha; at the border, the clamp makes one
                    // side repeat the pixel itself.
                    float gx = 0.5f * (A(y, x + 1) - A(y, x - 1));
                    float gy = 0.5f * (A(y + 1, x) - A(y - 1, x));
                    // bl is the highest alpha in the 3x3 neighborhood.
                    float bl = 0f;
                    for (int j = -1; j <= 1; ++j)
                        for (int i = -1; i <= 1; ++i)
                            bl = Mathf.Max(bl, A(y + j, x + i));
                    // ip ramps from 0 at bl = 0.8 to 1 at bl = 0.95, so only pixels with a
                    // near-opaque neighbor get their edges rebuilt.
                    float ip = Mathf.Clamp01((bl - .8f) / .15f);
                    finl[y * w + x] = ip;
                    // finx ramps from 0 at gradient magnitude 0.12 to 1 at 0.32 and is then
                    // multiplied by ip. It therefore never exceeds finl at the same pixel, and
                    // Fine's shared bilinear weights keep wx at or below wl too.
                    finx[y * w + x] = Mathf.Clamp01((Mathf.Sqrt(gx * gx + gy * gy) - .12f) / .2f) * ip;
                }

            var outPx = new Color32[W * H];
            for (int v = 0; v < H; ++v)
                for (int u = 0; u < W; ++u)
                {
                    // The color channels of up pass through unchanged; only alpha is replaced.
                    Color32 c = up[v * W + u];
                    float y = c.a / 255f;
                    // Central differences of the 4x alpha, rescaled per axis by tx and ty.
                    float gx = 0.5f * (Up(v, u + 1) - Up(v, u - 1)) / tx;
                    float gy = 0.5f * (Up(v + 1, u) - Up(v - 1, u)) / ty;
                    // m is floored at 1e-6 so a flat alpha area does not divide by zero. There, (y
                    // - 0.5) / m becomes huge and s clamps to 0 or 1.
                    float m = Mathf.Max(1e-6f, Mathf.Sqrt(gx * gx + gy * gy));
                    // s is a hard step at alpha 0.5, softened into a ramp. (y - 0.5) / m estimates
                    // the distance to the 0.5 contour, which is scaled by the constant and by 1 /
                    // edgePx. With y = 0.6, m = 0.25 and edgePx = 2: 0.1 / 0.25 = 0.4, times
                    // 2.0833333 is 0.8333, halved is 0.4167, so s = 0.9167.
                    float s = Mathf.Clamp01(.5f + (y - .5f) / m * 2.0833333f / edgePx);
                    float wx = Fine(finx, v, u), wl = Fine(finl, v, u);
                    // Where wx = 0, o is y; where wx = wl = 1, o is s; in between, wx blends the
                    // ramp in. The y * (1 - wl) term keeps the original alpha when it is higher
                    // and the pixel is away from near-opaque source pixels.
                    float o = Mathf.Max(wx * s + (1f - wx) * y, y * (1f - wl));
                    outPx[v * W + u] = new Color32(c.r, c.g, c.b, (byte)Mathf.Clamp(Mathf.RoundToInt(o * 255f), 0, 255));
                }
            return outPx;
        }

        //
        // image work below runs premultiplied (color stored times alpha)
        //

        private static Color32[] Sharpened(Color32[] px, int w, int h, float sigma, int r)
        {
            // Whole-image unsharp of px, run single-threaded over all w * h pixels. It
            // premultiplies, applies a separable Gaussian blur, and takes 2 times the pixel minus
            // its blur. Each channel is clamped to the min and max of a (2r + 1) square window of
            // the unblurred image before unpremultiplying.
            int n = w * h;
            var src = new float[n * 4];
            for (int k = 0; k < n; ++k)
            {
                float m = px[k].a / 255f;
                src[4 * k] = px[k].r / 255f * m;
                src[4 * k + 1] = px[k].g / 255f * m;
                src[4 * k + 2] = px[k].b / 255f * m;
                src[4 * k + 3] = m;
            }
            var g = Weights(Gauss(sigma));
            // half is the negative kernel radius. Sigma 2 gives CeilToInt(6) = 6 and 13 taps, so
            // reads run from y - 6 to y + 6, clamped to the image.
            int half = -(g.Length / 2);
            var blurred = new float[n * 4];
            var tmp = new float[n * 4];
            // The vertical pass writes into blurred, then the horizontal pass below writes into
            // tmp.
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                    for (int c = 0; c < 4; ++c)
                    {
                        float s = 0;
                        for (int i = 0; i < g.Length; ++i)
                            s += g[i] * src[((Mathf.Clamp(y + half + i, 0, h - 1)) * w + x) * 4 + c];
                        blurred[(y * w + x) * 4 + c] = s;
                    }
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                    for (int c = 0; c < 4; ++c)
                    {
                        float s = 0;
                        for (int i = 0; i < g.Length; ++i)
                            s += g[i] * blurred[(y * w + Mathf.Clamp(x + half + i, 0, w - 1)) * 4 + c];
                        tmp[(y * w + x) * 4 + c] = s;
                    }
            // The square-window min and max are computed separably. lo and hi hold each pixel's
            // range over x - r to x + r, and the loop after them takes the vertical range of
            // those.
            var lo = new float[n * 4]; var hi = new float[n * 4];
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                    for (int c = 0; c < 4; ++c)
                    {
                        float a = float.MaxValue, b = float.MinValue;
                        for (int i = -r; i <= r; ++i)
                        {
                            float v = src[(y * w + Mathf.Clamp(x + i, 0, w - 1)) * 4 + c];
                            if (v < a) a = v;
                            if (v > b) b = v;
                        }
                        lo[(y * w + x) * 4 + c] = a;
                        hi[(y * w + x) * 4 + c] = b;
                    }
            var outPx = new Color32[n];
            var q = new float[4];
            for (int y = 0; y < h; ++y)
                for (int x = 0; x < w; ++x)
                {
                    int k = y * w + x;
                    for (int c = 0; c < 4; ++c)
                    {
                        float low = float.MaxValue, high = float.MinValue;
                        for (int i = -r; i <= r; ++i)
                        {
                            int j = ((Mathf.Clamp(y + i, 0, h - 1)) * w + x) * 4 + c;
                            if (lo[j] < low) low = lo[j];
                            if (hi[j] > high) high = hi[j];
                        }
                        // With an amount of 1, u = src + (src - blur). Example: src 0.6 and blur
                        // 0.5 give 0.7; if the window's max is 0.65, the result is 0.65, so
                        // sharpening never overshoots nearby values.
                        float u = 2f * src[4 * k + c] - tmp[4 * k + c];
                        q[c] = u < low ? low : (u > high ? high : u);
                    }
                    float a = Mathf.Clamp01(q[3]);
                    // Alpha that would round to byte 0 keeps the original color bytes with alpha
                    // 0, instead of dividing by a near-zero alpha.
                    if (a <= .5f / 255f) { outPx[k] = new Color32(px[k].r, px[k].g, px[k].b, 0); continue; }
                    // Color is clamped to [0, a] before dividing, so unpremultiplied channels stay
                    // within [0, 1].
                    outPx[k] = new Color32(B(Mathf.Clamp(q[0], 0f, a) / a),
                                           B(Mathf.Clamp(q[1], 0f, a) / a),
                                           B(Mathf.Clamp(q[2], 0f, a) / a), B(a));
                }
            return outPx;
        }
        /// <summary>
        /// Rounds a [0, 1] value to a byte, clamping anything outside that range.
        /// </summary>
        private static byte B(float v) { return (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255); }

        //
        // the engine behind Twice, a band at a time
        //

        private sealed class Band
        {
            // Offsets the second doubling phase sums its gradients over.
            private static readonly (int Y, int X)[] Ring =
            {
                (0,0),(1,1),(1,-1),(-1,1),(-1,-1),(0,2),(0,-2),(2,0),(-2,0),
            };
            // The neighbors transparent pixels take colors from.
            private static readonly (int Y, int X)[] Cross = { (1, 0), (-1, 0), (0, 1), (0, -1) };

            /// <summary>
            /// Each buffer holds 4 floats per pixel (r, g, b, a) in row-major order. src is w wide,
            /// and a, b and c are 2w wide.
            /// </summary>
            private readonly float[] src;     // the band's source rows, plus the margins
            private readonly float[] a, b, c; // the band's double-size passes
            private readonly bool[] have;     // pixels holding a color
            /// <summary>
            /// grown marks pixels colored during the current growing step. It is kept apart from
            /// have so that a step reads only colors from earlier steps.
            /// </summary>
            private readonly bool[] grown;
            private readonly int w;           // source width, always the whole image's

            /// <summary>
            /// Sized for rows = 84 (64 plus a margin of 10 on each side); a shorter edge band uses
            /// only the front of each array.
            /// </summary>
            public Band(int width, int rows)
            {
                // Buffers sized for the tallest band, reused by every band.
                w = width;
                src = new float[width * rows * 4];
                a = new float[width * 2 * rows * 2 * 4];
                b = new float[a.Length]; c = new float[a.Length];
                have = new bool[a.Length / 4]; grown = new bool[a.Length / 4];
            }

            /// <summary>
            /// Doubles source rows [s0, s1), read with a margin on each side, into
            /// output rows [2*s0, 2*s1).
            /// </summary>
            public void Run(Color32[] px, int w0, int h0, int s0, int s1, Color32[] output,
                            float[] shift, float[] blur)
            {
                // fm is the first source row read and fr the number of rows read. For s0 = 64, s1
                // = 128 and h0 = 300, rows 54 to 137 are read and fr = 84; for the first band, fm
                // = 0 and only the lower margin exists.
                int fm = Math.Max(0, s0 - Margin);
                int fr = Math.Min(h0, s1 + Margin) - fm;
                // Band-local doubled size. All passes below work on dw by dh, with reads clamped
                // at the band's own top and bottom.
                int dw = w * 2, dh = fr * 2;
                Color32 k;
                int i, j;
                for (i = 0; i < fr; ++i)
                    for (j = 0; j < w; ++j)
                    {
                        // Source rows are premultiplied: each color channel is multiplied by
                        // alpha, and alpha is kept as it is.
                        k = px[(fm + i) * w + j];
                        int q = (i * w + j) * 4; float v = k.a / 255f;
                        src[q] = k.r / 255f * v; src[q + 1] = k.g / 255f * v; src[q + 2] = k.b / 255f * v; src[q + 3] = v;
                    }

                // 1. doubling, into a
                Dcci(fr, a);

                // 2. the Lanczos-3 half-pixel shift, vertical then horizontal
                Pass(a, b, dw, dh, shift, -3, true);
                // After this pass the shifted image is back in a, which Sharpen later uses as its
                // unsharpened input.
                Pass(b, a, dw, dh, shift, -3, false);

                // 3. the Gaussian blur, vertical then horizontal
                Pass(a, b, dw, dh, blur, -(blur.Length / 2), true);
                // The blurred copy goes to c, leaving a untouched for Sharpen.
                Pass(b, c, dw, dh, blur, -(blur.Length / 2), false);

                // 4. the clamp-only unsharp, premultiplied
                Sharpen(a, c, dw, dh);

                // 5. unpremultiply, growing colors into transparent pixels
                Unpremultiply(c, b, dw, dh);

                // 6. 8-bit, keeping the band's rows (the margins are not part of
                // this band's output)
                int r = 2 * (s0 - fm);
                // r skips the doubled upper margin. With s0 = 64 and fm = 54, r = 20 and count =
                // 128, so band rows 20 to 147 go to output rows 128 to 255.
                int count = 2 * (s1 - s0);
                for (int row = r; row < r + count; ++row)
                {
                    // Each band writes only its own output rows, so bands on different tasks never
                    // write the same element.
                    int o = (2 * fm + row) * dw;
                    for (j = 0; j < dw; ++j)
                    {
                        int q = (row * dw + j) * 4;
                        output[o + j] = new Color32(Byte(b[q]), Byte(b[q + 1]), Byte(b[q + 2]), Byte(b[q + 3]));
                    }
                }
            }

            /// <summary>
            /// Edge-directed doubling of band rows [0, rows) into d: source pixels go
            /// to the even positions, then the diagonal centers are interpolated from
            /// the source, then the remaining positions from d itself.
            /// </summary>
            private void Dcci(int rows, float[] d)
            {
                int dw = w * 2;
                int dh = rows * 2;
                // The whole used area is cleared because only the even-even positions are copied;
                // the two phases below fill the rest.
                Array.Clear(d, 0, dw * dh * 4);
                for (int py = 0; py < rows; py++)
                {
                    for (int px = 0; px < w; px++)
                    {
                        Array.Copy(src, (py * w + px) * 4, d, (2 * py * dw + 2 * px) * 4, 4);
                    }
                }

                // The nine pixel pairs of both diagonals, computed once.
                var d1 = new int[9];
                // d1 and d2 pair pixels one step apart along the anti-diagonal (up-right to
                // down-left). u1 and u2 pair pixels along the main diagonal, over the 3x3 of pairs
                // around the current source pixel.
                var d2 = new int[9];
                var u1 = new int[9];
                var u2 = new int[9];
                int z = 0;
                for (int j2 = -1; j2 <= 1; j2++)
                {
                    for (int i2 = -1; i2 <= 1; i2++)
                    {
                        d1[z] = Off(w, j2, i2 + 1);
                        d2[z] = Off(w, j2 + 1, i2);
                        u1[z] = Off(w, j2, i2);
                        u2[z] = Off(w, j2 + 1, i2 + 1);
                        z++;
                    }
                }
                // v0, the center, v1 and v2 run down the main diagonal at -1, 0, 1 and 2. v3 to
                // v6 run up the anti-diagonal from (2, -1) to (-1, 2). The cubic midpoint of
                // either line lands on the center of the source 2x2 block, which is the odd-odd
                // position being filled.
                int v0 = Off(w, -1, -1);
                int v1 = Off(w, 1, 1);
                int v2 = Off(w, 2, 2);
                int v3 = Off(w, 2, -1);
                int v4 = Off(w, 1, 0);
                int v5 = Off(w, 0, 1);
                int v6 = Off(w, -1, 2);

                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < w; i++)
                    {
                        // o is the diagonal center between source (j, i) and (j + 1, i + 1), at
                        // doubled position (2j + 1, 2i + 1).
                        int o = ((2 * j + 1) * dw + (2 * i + 1)) * 4;
                        // The precomputed offsets need rows j - 1 to j + 2 and columns i - 1 to i
                        // + 2 in range. Other pixels, including the last row and column, use
                        // clamped At lookups.
                        if (j >= 1 && j <= rows - 3 && i >= 1 && i <= w - 3)
                        {
                            int cr = (j * w + i) * 4;
                            float a1 = 0, b1 = 0;
                            for (int m = 0; m < 9; m++)
                            {
                                a1 += Diff(src, cr + d1[m], cr + d2[m]);
                                b1 += Diff(src, cr + u1[m], cr + u2[m]);
                            }
                            // The gradient sums are scaled by 255, putting them on an 8-bit scale
                            // before Choose raises them to the fifth power.
                            Choose(d, o, 255 * (double)a1, 255 * (double)b1, cr + v0, cr, cr + v1, cr + v2, cr + v3, cr + v4, cr + v5, cr + v6, src);
                        }
                        else
                        {
                            float a1 = 0; float b1 = 0;
                            for (int j2 = -1; j2 <= 1; j2++)
                            {
                                for (int i2 = -1; i2 <= 1; i2++)
                                {
                                    a1 += Diff(src, At(w, rows, j + j2, i + i2 + 1), At(w, rows, j + j2 + 1, i + i2));
                                    b1 += Diff(src, At(w, rows, j + j2, i + i2), At(w, rows, j + j2 + 1, i + i2 + 1));
                                }
                            }
                            Choose(d, o, 255 * (double)a1, 255 * (double)b1,
                                At(w, rows, j - 1, i - 1), At(w, rows, j, i), At(w, rows, j + 1, i + 1), At(w, rows, j + 2, i + 2),
                                At(w, rows, j + 2, i - 1), At(w, rows, j + 1, i), At(w, rows, j, i + 1), At(w, rows, j - 1, i + 2), src);
                        }
                    }
                }

                // Remaining positions, read straight off d itself.
                var s = new int[9]; var t = new int[9]; var k2 = new int[9]; var l = new int[9];
                // The second phase fills positions where row plus column is odd, between filled
                // pixels. s and t pair the horizontal neighbors of each Ring point, and k2 and l
                // pair its vertical neighbors.
                for (int n = 0; n < 9; n++)
                {
                    var off = Ring[n];
                    s[n] = Off(dw, off.Y, off.X - 1); t[n] = Off(dw, off.Y, off.X + 1); k2[n] = Off(dw, off.Y - 1, off.X); l[n] = Off(dw, off.Y + 1, off.X);
                }
                // The q taps run vertically and the p taps horizontally, at -3, -1, 1 and 3, so
                // each cubic is centered on the pixel being filled.
                int q0 = Off(dw, -3, 0); int q1 = Off(dw, -1, 0); int q2 = Off(dw, 1, 0); int q3 = Off(dw, 3, 0);
                int p0 = Off(dw, 0, -3); int p1 = Off(dw, 0, -1); int p2 = Off(dw, 0, 1); int p3 = Off(dw, 0, 3);
                // Starting i at 1 on even rows and at 0 on odd rows visits exactly the odd-sum
                // positions. In the interior, every tap and gradient read lands on an even-sum
                // position filled earlier, so writing d in place never feeds into other pixels of
                // this phase.
                for (int j = 0; j < dh; ++j)
                    for (int i = (j & 1) == 0 ? 1 : 0; i < dw; i += 2)
                    {
                        int o = (j * dw + i) * 4;
                        // The interior needs 3 pixels on each side, which is the reach of both the
                        // taps and the Ring pairs.
                        if (j >= 3 && j < dh - 3 && i >= 3 && i < dw - 3)
                        {
                            float a2 = 0, b2 = 0;
                            for (int k = 0; k < 9; k++) { a2 += Diff(d, o + s[k], o + t[k]); b2 += Diff(d, o + k2[k], o + l[k]); }
                            Choose(d, o, 255 * (double)a2, 255 * (double)b2, o + q0, o + q1, o + q2, o + q3, o + p0, o + p1, o + p2, o + p3, d);
                        }
                        else
                        {
                            float a2 = 0, b2 = 0;
                            foreach (var off in Ring)
                            {
                                int jj = off.Y, ii = off.X;
                                a2 += Diff(d, At(dw, dh, j + jj, i + ii - 1), At(dw, dh, j + jj, i + ii + 1));
                                b2 += Diff(d, At(dw, dh, j + jj - 1, i + ii), At(dw, dh, j + jj + 1, i + ii));
                            }
                            Choose(d, o, 255 * (double)a2, 255 * (double)b2,
                                At(dw, dh, j - 3, i), At(dw, dh, j - 1, i), At(dw, dh, j + 1, i), At(dw, dh, j + 3, i),
                                At(dw, dh, j, i - 3), At(dw, dh, j, i - 1), At(dw, dh, j, i + 1), At(dw, dh, j, i + 3), d);
                        }
                    }
            }

            /// <summary>
            /// Clamps (y, x) into a W by H image and returns the float index of that pixel's first
            /// channel.
            /// </summary>
            private static int At(int W, int H, int y, int x)
            {
                if (y < 0) y = 0; else if (y >= H) y = H - 1;
                if (x < 0) x = 0; else if (x >= W) x = W - 1;
                return (y * W + x) * 4;
            }
            /// <summary>
            /// Relative float index of a (dy, dx) step in a W-wide image. It is valid only where
            /// the step stays inside the image, which the interior tests ensure.
            /// </summary>
            private static int Off(int W, int dy, int dx) { return (dy * W + dx) * 4; }
            /// <summary>
            /// Sum of absolute channel differences, alpha included, between the pixels at float
            /// indices i and j.
            /// </summary>
            private static float Diff(float[] img, int i, int j)
            {
                float dr = img[i] - img[j], dg = img[i + 1] - img[j + 1], db = img[i + 2] - img[j + 2], da = img[i + 3] - img[j + 3];
                return (dr < 0 ? -dr : dr) + (dg < 0 ? -dg : dg) + (db < 0 ? -db : db) + (da < 0 ? -da : da);
            }
            /// <summary>
            /// Chooses between two cubic lines: g1 is the variation along the p line and g2 along
            /// the q line. With ratio = (1 + g1) / (1 + g2), the q cubic is used alone above 1.15
            /// and the p cubic alone below 1 / 1.15. Otherwise each cubic is weighted by 1 / (1 +
            /// its own line's variation to the fifth power). Example: g1 = 25.5 and g2 = 12.75 give
            /// a ratio of 1.93, so only q is used.
            /// </summary>
            private static void Choose(float[] d, int o, double g1, double g2, int q0, int q1, int q2, int q3, int p0, int p1, int p2, int p3, float[] from)
            {
                double ratio = (1 + g1) / (1 + g2);
                double wGood = 1.0 / (1 + Pow(g1));
                double wBad = 1.0 / (1 + Pow(g2));
                for (int c = 0; c < 4; c++)
                {
                    double good = Cubic[0] * from[q0 + c] + Cubic[1] * from[q1 + c] + Cubic[2] * from[q2 + c] + Cubic[3] * from[q3 + c];
                    double other = Cubic[0] * from[p0 + c] + Cubic[1] * from[p1 + c] + Cubic[2] * from[p2 + c] + Cubic[3] * from[p3 + c];
                    double v = ratio > Threshold ? good : (1.0 / ratio > Threshold ? other : (wGood * other + wBad * good) / (wGood + wBad));
                    d[o + c] = (float)v;
                }
            }
            /// <summary>
            /// Raises g to the power Power (5) by repeated multiplication.
            /// </summary>
            private static double Pow(double g) { double t = g; for (int i = 1; i < Power; ++i) t = t * g; return t; }

            /// <summary>
            /// One separable pass: taps starting at offset first, run vertically or
            /// horizontally, with reads clamped to the edges.
            /// </summary>
            private static void Pass(float[] from, float[] to, int W, int H, float[] taps, int first, bool vertical)
            {
                // In the vertical pass, ring holds the clamped row starts for the current output
                // row.
                int n = taps.Length;
                var ring = new int[n];
                for (int y = 0; y < H; ++y)
                {
                    if (vertical)
                    {
                        for (int j = 0; j < n; ++j) ring[j] = At(W, H, y + first + j, 0);
                        for (int x = 0; x < W; ++x)
                        {
                            float r = 0, g = 0, b = 0, a = 0;
                            int s = x * 4;
                            for (int j = 0; j < n; ++j)
                            {
                                int p = ring[j] + s;
                                float v = taps[j];
                                r += v * from[p]; g += v * from[p + 1]; b += v * from[p + 2]; a += v * from[p + 3];
                            }
                            int o = (y * W + x) * 4;
                            to[o] = r; to[o + 1] = g; to[o + 2] = b; to[o + 3] = a;
                        }
                        continue;
                    }
                    int row = y * W * 4;
                    for (int x = 0; x < W; ++x)
                    {
                        float r = 0, g = 0, b = 0, a = 0;
                        // Horizontal interior pixels skip the clamping; for a 6-tap kernel at
                        // first = -3, that covers x from 3 to W - 3.
                        bool interior = x + first >= 0 && x + first + n - 1 < W;
                        for (int j = 0; j < n; ++j)
                        {
                            int sx = x + first + j;
                            int q = row + (interior ? sx : (sx < 0 ? 0 : (sx >= W ? W - 1 : sx))) * 4;
                            float v = taps[j];
                            r += v * from[q]; g += v * from[q + 1]; b += v * from[q + 2]; a += v * from[q + 3];
                        }
                        int o = row + x * 4;
                        to[o] = r; to[o + 1] = g; to[o + 2] = b; to[o + 3] = a;
                    }
                }
            }

            /// <summary>
            /// Clamp-only unsharp: u plus Amount times (u - blurred), clamped to the
            /// range of u's 3x3 around the pixel, written over blurred.
            /// </summary>
            private static void Sharpen(float[] u, float[] blurred, int W, int H)
            {
                var S = new int[9];
                int n = 0;
                // S holds the offsets of the 3x3 neighborhood in row-major order.
                for (int i2 = -1; i2 <= 1; ++i2) for (int j2 = -1; j2 <= 1; ++j2) S[n++] = Off(W, i2, j2);
                var F = new int[9];
                for (int i = 0; i < H; ++i)
                    for (int j = 0; j < W; ++j)
                    {
                        int o = (i * W + j) * 4;
                        // F gets the 3x3 indices: direct offsets inside the image, clamped At
                        // lookups on the border rows and columns.
                        if (i >= 1 && i < H - 1 && j >= 1 && j < W - 1)
                            for (int k = 0; k < 9; ++k) F[k] = o + S[k];
                        else
                        {
                            int p = 0;
                            for (int i2 = -1; i2 <= 1; ++i2) for (int j2 = -1; j2 <= 1; ++j2) F[p++] = At(W, H, i + i2, j + j2);
                        }
                        for (int k = 0; k < 4; ++k)
                        {
                            // The range comes from u, the shifted image before the blur, so the
                            // result never leaves the span of its 3x3 neighbors.
                            float a = u[F[0] + k], b = a;
                            for (int t = 1; t < 9; ++t) { float v = u[F[t] + k]; if (v < a) a = v; else if (v > b) b = v; }
                            float value = u[o + k] + Amount * (u[o + k] - blurred[o + k]);
                            blurred[o + k] = value < a ? a : (value > b ? b : value);
                        }
                    }
            }

            /// <summary>
            /// Unpremultiplies p into o, then grows colors into transparent pixels
            /// from their colored neighbors, two steps out.
            /// </summary>
            private void Unpremultiply(float[] p, float[] o, int W, int H)
            {
                // Only the first W * H flags are cleared, which is enough for this band's size.
                Array.Clear(have, 0, W * H);
                for (int i = 0; i < W * H; ++i)
                {
                    int q = i * 4;
                    float y = Mathf.Clamp01(p[q + 3]);
                    o[q + 3] = y;
                    // Alpha below half a byte step counts as transparent; its color is zeroed and
                    // left for the growing steps.
                    if (y > .5f / 255f)
                    {
                        o[q] = Mathf.Clamp(p[q], 0f, y) / y;
                        o[q + 1] = Mathf.Clamp(p[q + 1], 0f, y) / y;
                        o[q + 2] = Mathf.Clamp(p[q + 2], 0f, y) / y;
                        have[i] = true;
                    }
                    else o[q] = o[q + 1] = o[q + 2] = 0f;
                }
                // Each step colors a transparent pixel with the average of its colored
                // 4-neighbors, so neighbors (1, 0, 0) and (0, 0, 1) give (0.5, 0, 0.5). New colors
                // enter have only after a step, so two steps reach exactly two pixels out. Pixels
                // further out keep color 0, and alpha is never changed.
                for (int pass = 0; pass < 2; ++pass)
                {
                    Array.Clear(grown, 0, W * H);
                    for (int i = 0; i < H; ++i)
                        for (int j = 0; j < W; ++j)
                        {
                            int k = i * W + j;
                            if (have[k]) continue;
                            float rr = 0, gg = 0, bb = 0;
                            int n = 0;
                            foreach (var (Y, X) in Cross)
                            {
                                int y = i + Y, x = j + X;
                                if (y < 0 || x < 0 || y >= H || x >= W || !have[y * W + x]) continue;
                                int q = (y * W + x) * 4;
                                rr += o[q]; gg += o[q + 1]; bb += o[q + 2]; ++n;
                            }
                            if (n == 0) continue;
                            int r = k * 4;
                            o[r] = rr / n; o[r + 1] = gg / n; o[r + 2] = bb / n;
                            grown[k] = true;
                        }
                    for (int t = 0; t < W * H; ++t) { if (grown[t]) have[t] = true; }
                }
            }

            /// <summary>
            /// Rounds a [0, 1] float to a byte, clamping anything outside that range.
            /// </summary>
            private static byte Byte(float v) { return (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255); }
        }

        /// <summary>
        /// Six taps for offsets -3 to 2, where tap i is Lanczos(-0.5 - i); summing pixel x + i with
        /// these taps gives the value at x - 0.5. Doubling puts source pixel k at position 2k,
        /// while 2x output pixel u is centered at source coordinate u / 2 - 0.25, which is doubled
        /// position u - 0.5, so the shift realigns the two grids.
        /// </summary>
        private static float[] Lanczos3Shift()
        {
            var a = new float[6];
            for (int i = -3; i <= 2; ++i) a[i + 3] = (float)Lanczos(-.5 - i, 3);
            return a;
        }
        /// <summary>
        /// Windowed sinc: a * sin(pi x) * sin(pi x / a) / (pi x)^2. It is 1 at x = 0 and 0 from |x|
        /// = a outward.
        /// </summary>
        private static double Lanczos(double x, int a)
        {
            if (Math.Abs(x) < 1e-9) return 1;
            if (Math.Abs(x) >= a) return 0;
            double m = Math.PI * x;
            return a * Math.Sin(m) * Math.Sin(m / a) / (m * m);
        }
        /// <summary>
        /// Unnormalized samples of exp(-i^2 / (2 sigma^2)) for |i| up to ceil(3 sigma); sigma 1
        /// gives 7 taps.
        /// </summary>
        private static float[] Gauss(float sigma)
        {
            int a = Mathf.CeilToInt(3 * sigma);
            var z = new float[2 * a + 1];
            for (int i = -a; i <= a; ++i) z[i + a] = Mathf.Exp(-i * i / (2 * sigma * sigma));
            return z;
        }
        /// <summary>
        /// Divides the array in place so that it sums to 1, and returns the same array.
        /// </summary>
        private static float[] Weights(float[] k)
        {
            float s = 0;
            foreach (var v in k) s += v;
            for (int i = 0; i < k.Length; ++i) k[i] /= s;
            return k;
        }
    }
}
