/*
 * The corpse's withered look: inside one drawing's box on its sheet, every drawn pixel loses most
 * of its colour, darkens and takes a dry, ashen cast, keeping its alpha. It works in place on the
 * pixel array and runs on a worker thread, so it makes no engine calls.
 */
using UnityEngine;

namespace Bonemaster.World
{
    /// <summary>
    /// Withers the pixels of one drawing on a sheet, for his corpse.
    /// </summary>
    internal static class Withered
    {
        // How much of a pixel's colour gives way to its grey: 0 keeps it, 1 leaves only grey.
        private const float Drain = 0.8f;
        // The share of brightness kept.
        private const float Dim = 0.7f;
        // The dry cast laid over the grey, per channel: a faded, brownish ash.
        private const float AshR = 1f, AshG = 0.93f, AshB = 0.8f;

        /// <summary>
        /// Withers columns x0 to x1 - 1 and rows row0 to row1 - 1, clamped to the sheet of w by h
        /// pixels, whose rows count from the bottom as the sheet stores them. Fully clear pixels
        /// are left alone.
        /// </summary>
        public static void Paint(Color32[] px, int w, int h, int x0, int x1, int row0, int row1)
        {
            // A box of 510..617 on a 600-wide sheet is clamped to 510..600.
            int left = System.Math.Max(0, x0), right = System.Math.Min(w, x1);
            int bottom = System.Math.Max(0, row0), top = System.Math.Min(h, row1);
            for (int y = bottom; y < top; y++)
            {
                for (int x = left; x < right; x++)
                {
                    int i = y * w + x;
                    Color32 c = px[i];
                    if (c.a == 0) continue;
                    // Grey by the usual luma weights; then the colour drains toward it, dims and
                    // takes the ash cast. For example, (200, 60, 40) comes out as (84, 60, 49).
                    float grey = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
                    px[i] = new Color32(Wither(c.r, grey, AshR), Wither(c.g, grey, AshG), Wither(c.b, grey, AshB), c.a);
                }
            }
        }

        /// <summary>One channel drained toward the grey, dimmed and cast; it never leaves 0..255.</summary>
        private static byte Wither(byte channel, float grey, float cast)
            => (byte)System.Math.Round((channel + (grey - channel) * Drain) * Dim * cast);
    }
}
