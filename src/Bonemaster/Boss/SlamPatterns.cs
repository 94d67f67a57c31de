/*
 * Holds a fixed table of ground-slam patterns and looks them up by name. Each pattern is a name
 * plus a flip flag and an array of timed bones for each side. Bones are immutable values whose
 * Scale multiplies the shared base of 2 by their own Size. Nothing here spawns or schedules bones:
 * callers fetch a Pattern through Named and read its arrays.
 */
namespace Bonemaster.Boss
{
    /// <summary>Named ground-slam programs: timed bones for the left and the right side.</summary>
    internal static class SlamPatterns
    {
        /// <summary>
        /// Base multiplier shared by every bone. Bone.Scale returns this times the bone's Size, so
        /// changing it rescales all patterns at once: 2 for a default bone and 0.6 for a bone of
        /// Size 0.30.
        /// </summary>
        public const float Scale = 2;

        /// <summary>The pattern of that name, or null.</summary>
        public static Pattern Named(string name)
        {
            // Linear, case-sensitive search through All in declaration order. The first entry
            // whose Name matches wins, so a duplicate name later in the table would never be
            // returned. A null or unknown name matches nothing, because every declared name is
            // non-null, and falls through to null.
            foreach (var p in All) if (p.Name == name) return p;
            // Callers must handle null, since no default pattern is substituted.
            return null;
        }

        /// <summary>
        /// An immutable record of one bone in a pattern. As a readonly struct, its fields are set
        /// once in the constructor and can't be reassigned on any copy.
        /// </summary>
        internal readonly struct Bone
        {
            /// <summary>
            /// Across the table, At runs from 0.049 to 14.549. Within a side it usually rises bone
            /// by bone, but not always: in swell, 3.492 follows 4.119 and 7.511 follows 7.924.
            /// Consumers therefore can't assume the arrays are sorted by At.
            /// </summary>
            public readonly float At;
            /// <summary>
            /// Values in the table stay between 0.384 and 9.734. Sickle's left side falls steadily
            /// from 9.655 to 3.826, while its right side rises from 2.655 to a peak of 7.186.
            /// </summary>
            public readonly float Sunk;
            /// <summary>
            /// May be negative or zero, including -0f in crown, which compares equal to 0f. Values
            /// range from -31.25 in ribcage to 62.73 in sunburst, and every lean in ribcage is
            /// negative.
            /// </summary>
            public readonly float Lean;
            /// <summary>
            /// Unlike At, this climbs strictly within every side in the table. It starts at 1.2 in
            /// every pattern except swell, which starts at 1.1. In crown it equals At for every
            /// bone, e.g. Bone(3.6f, 6.521f, 0f, 3.6f).
            /// </summary>
            public readonly float Crosses;
            /// <summary>
            /// Optional per-bone multiplier that defaults to 1 when the constructor's last argument
            /// is omitted. Only gaps and swell pass it, with values from 0.30 to 1.0, so a gaps
            /// bone of Size 0.95 scales to 1.9.
            /// </summary>
            public readonly float Size;
            /// <summary>
            /// Arguments come in the order at, sunk, lean, crosses, size, matching the columns of
            /// every entry in All.
            /// </summary>
            public Bone(float at, float sunk, float lean, float crosses, float size = 1)
            { At = at; Sunk = sunk; Lean = lean; Crosses = crosses; Size = size; }

            /// <summary>
            /// Computed on each read rather than stored: SlamPatterns.Scale times Size. A default
            /// bone gives 2, and a swell bone of Size 0.40 gives 0.8.
            /// </summary>
            public float Scale => SlamPatterns.Scale * Size;
        }

        /// <summary>
        /// One named program with separate bone arrays for the left and right sides. The two sides
        /// are independent and may differ in length, as in sickle, which has 13 bones on the left
        /// and 10 on the right.
        /// </summary>
        internal sealed class Pattern
        {
            public readonly string Name;
            /// <summary>
            /// Set per side in the constructor. In the table only ribcage sets them, and it sets
            /// both to true.
            /// </summary>
            public readonly bool FlipLeft, FlipRight;
            /// <summary>
            /// These arrays are the ones built in All, and Named returns the Pattern holding them
            /// directly, so every caller sees the same instances.
            /// </summary>
            public readonly Bone[] Left, Right;
            public Pattern(string name, bool flipLeft, Bone[] left, bool flipRight, Bone[] right)
            { Name = name; FlipLeft = flipLeft; Left = left; FlipRight = flipRight; Right = right; }
        }

        /// <summary>
        /// Declaration order is the lookup order for Named. Each entry passes name, left flip, left
        /// bones, right flip, right bones, so the first false belongs to the left array and the one
        /// after its closing brace to the right. Most patterns give both sides nearly identical
        /// bones. Sunburst's sides match except for the last bone, and crown's sides match from the
        /// eighth bone onward.
        /// </summary>
        public static readonly Pattern[] All = {
            new Pattern("sickle", false,
                new[] {
                    new Bone(0.157f, 9.655f, 8.0f, 1.2f),
                    new Bone(0.496f, 9.636f, 8.0f, 1.850f),
                    new Bone(1.205f, 9.572f, 8.0f, 2.550f),
                    new Bone(1.923f, 9.464f, 7.98f, 3.250f),
                    new Bone(2.652f, 9.311f, 7.94f, 3.950f),
                    new Bone(3.448f, 9.099f, 7.84f, 4.700f),
                    new Bone(4.319f, 8.819f, 7.63f, 5.500f),
                    new Bone(5.276f, 8.461f, 7.24f, 6.350f),
                    new Bone(6.390f, 7.989f, 6.50f, 7.300f),
                    new Bone(7.684f, 7.378f, 5.16f, 8.350f),
                    new Bone(9.172f, 6.596f, 2.84f, 9.500f),
                    new Bone(10.987f, 5.497f, -1.42f, 10.85f),
                    new Bone(13.084f, 3.826f, -9.41f, 12.45f),
                }, false,
                new[] {
                    new Bone(0.827f, 2.655f, 8.0f, 1.2f),
                    new Bone(2.110f, 3.762f, 9.65f, 2.750f),
                    new Bone(3.191f, 4.683f, 12.16f, 4.200f),
                    new Bone(4.095f, 5.434f, 14.99f, 5.550f),
                    new Bone(4.874f, 6.050f, 18.08f, 6.850f),
                    new Bone(5.522f, 6.514f, 21.21f, 8.050f),
                    new Bone(6.088f, 6.856f, 24.41f, 9.200f),
                    new Bone(6.591f, 7.079f, 27.65f, 10.30f),
                    new Bone(7.049f, 7.186f, 30.90f, 11.35f),
                    new Bone(7.463f, 7.183f, 33.96f, 12.30f),
                }),
            new Pattern("crown", false,
                new[] {
                    new Bone(1.2f, 9.66f, 0f, 1.2f),
                    new Bone(1.95f, 9.66f, 0f, 1.95f),
                    new Bone(2.65f, 9.3f, 0f, 2.65f),
                    new Bone(3.6f, 6.521f, 0f, 3.6f),
                    new Bone(4.65f, 9.66f, 0f, 4.65f),
                    new Bone(5.35f, 9.66f, 0f, 5.35f),
                    new Bone(6.05f, 9.587f, 0f, 6.05f),
                    new Bone(7.25f, 4.246f, -0f, 7.25f),
                    new Bone(8.3f, 9.66f, -0f, 8.3f),
                    new Bone(9f, 9.66f, -0f, 9f),
                    new Bone(9.7f, 9.66f, -0f, 9.7f),
                    new Bone(10.75f, 5.411f, -0f, 10.75f),
                    new Bone(11.8f, 9.66f, -0f, 11.8f),
                    new Bone(12.5f, 9.66f, -0f, 12.5f),
                    new Bone(13.2f, 9.66f, -0f, 13.2f),
                }, false,
                new[] {
                    new Bone(1.2f, 9.66f, 0f, 1.2f),
                    new Bone(1.9f, 9.66f, 0f, 1.9f),
                    new Bone(2.6f, 9.514f, 0f, 2.6f),
                    new Bone(3.55f, 6.366f, 0f, 3.55f),
                    new Bone(4.6f, 9.66f, 0f, 4.6f),
                    new Bone(5.3f, 9.66f, 0f, 5.3f),
                    new Bone(6f, 9.66f, 0f, 6.0f),
                    new Bone(7.25f, 4.246f, -0f, 7.25f),
                    new Bone(8.3f, 9.66f, -0f, 8.3f),
                    new Bone(9f, 9.66f, -0f, 9f),
                    new Bone(9.7f, 9.66f, -0f, 9.7f),
                    new Bone(10.75f, 5.411f, -0f, 10.75f),
                    new Bone(11.8f, 9.66f, -0f, 11.8f),
                    new Bone(12.5f, 9.66f, -0f, 12.5f),
                    new Bone(13.2f, 9.66f, -0f, 13.2f),
                }),
            new Pattern("sunburst", false,
                new[] {
                    new Bone(0.523f, 2.822f, 13.5f, 1.2f),
                    new Bone(1.124f, 3.062f, 30.11f, 2.900f),
                    new Bone(1.525f, 3.360f, 42.92f, 4.650f),
                    new Bone(1.770f, 3.628f, 52.22f, 6.450f),
                    new Bone(1.909f, 3.829f, 58.47f, 8.150f),
                    new Bone(1.991f, 3.974f, 62.73f, 9.700f),
                }, false,
                new[] {
                    new Bone(0.523f, 2.822f, 13.5f, 1.2f),
                    new Bone(1.124f, 3.062f, 30.11f, 2.900f),
                    new Bone(1.525f, 3.360f, 42.92f, 4.650f),
                    new Bone(1.770f, 3.628f, 52.22f, 6.450f),
                    new Bone(1.909f, 3.829f, 58.47f, 8.150f),
                    new Bone(1.989f, 3.969f, 62.61f, 9.650f),
                }),
            new Pattern("ribcage", true,
                new[] {
                    new Bone(2.786f, 8.997f, -10f, 1.2f),
                    new Bone(3.824f, 8.759f, -11.45f, 2.05f),
                    new Bone(4.889f, 8.407f, -12.99f, 2.95f),
                    new Bone(5.922f, 7.998f, -14.520f, 3.85f),
                    new Bone(7.085f, 7.463f, -16.310f, 4.9f),
                    new Bone(8.251f, 6.85f, -18.190f, 6f),
                    new Bone(9.459f, 6.127f, -20.24f, 7.2f),
                    new Bone(10.686f, 5.288f, -22.460f, 8.5f),
                    new Bone(11.944f, 4.289f, -24.93f, 9.95f),
                    new Bone(13.221f, 3.081f, -27.75f, 11.600f),
                    new Bone(14.433f, 1.642f, -30.910f, 13.45f),
                }, true,
                new[] {
                    new Bone(2.786f, 8.997f, -10f, 1.2f),
                    new Bone(3.824f, 8.759f, -11.45f, 2.05f),
                    new Bone(4.889f, 8.407f, -12.99f, 2.95f),
                    new Bone(5.978f, 7.973f, -14.610f, 3.9f),
                    new Bone(7.139f, 7.437f, -16.4f, 4.95f),
                    new Bone(8.355f, 6.792f, -18.360f, 6.1f),
                    new Bone(9.557f, 6.065f, -20.41f, 7.3f),
                    new Bone(10.776f, 5.221f, -22.630f, 8.6f),
                    new Bone(12.067f, 4.183f, -25.19f, 10.1f),
                    new Bone(13.328f, 2.967f, -28.01f, 11.75f),
                    new Bone(14.549f, 1.481f, -31.250f, 13.65f),
                }),
            new Pattern("ripple", false,
                new[] {
                    new Bone(0.049f, 9.066f, 7.24f, 1.2f),
                    new Bone(1.985f, 3.374f, 11.96f, 2.7f),
                    new Bone(2.718f, 8.812f, 7.64f, 3.9f),
                    new Bone(3.717f, 9.69f, 6.08f, 4.75f),
                    new Bone(4.239f, 8.301f, 8.3f, 5.45f),
                    new Bone(5.895f, 4.314f, 11.85f, 6.8f),
                    new Bone(6.833f, 9.189f, 7.24f, 8f),
                    new Bone(7.717f, 9.691f, 6.08f, 8.75f),
                    new Bone(8.212f, 8.485f, 8.3f, 9.45f),
                    new Bone(9.659f, 4.912f, 11.96f, 10.7f),
                    new Bone(10.623f, 8.899f, 7.85f, 11.85f),
                    new Bone(11.674f, 9.698f, 6.04f, 12.7f),
                    new Bone(12.15f, 8.814f, 8.07f, 13.4f),
                }, false,
                new[] {
                    new Bone(0.049f, 9.066f, 7.24f, 1.2f),
                    new Bone(1.945f, 3.321f, 11.99f, 2.65f),
                    new Bone(2.660f, 8.633f, 7.85f, 3.85f),
                    new Bone(3.674f, 9.698f, 6.04f, 4.7f),
                    new Bone(4.195f, 8.499f, 8.07f, 5.4f),
                    new Bone(5.895f, 4.314f, 11.85f, 6.8f),
                    new Bone(6.833f, 9.189f, 7.24f, 8f),
                    new Bone(7.717f, 9.691f, 6.08f, 8.75f),
                    new Bone(8.212f, 8.485f, 8.3f, 9.45f),
                    new Bone(9.7f, 4.976f, 11.92f, 10.75f),
                    new Bone(10.689f, 9.033f, 7.64f, 11.9f),
                    new Bone(11.674f, 9.698f, 6.04f, 12.7f),
                    new Bone(12.150f, 8.814f, 8.07f, 13.4f),
                }),
            new Pattern("spires", false,
                new[] {
                    new Bone(0.519f, 9.734f, 4, 1.2f),
                    new Bone(1.156f, 9.596f, 4.43f, 1.9f),
                    new Bone(1.848f, 9.355f, 4.9f, 2.65f),
                    new Bone(2.549f, 9.057f, 5.37f, 3.4f),
                    new Bone(3.308f, 8.691f, 5.86f, 4.2f),
                    new Bone(4.174f, 8.230f, 6.42f, 5.1f),
                    new Bone(5.153f, 7.665f, 7.04f, 6.1f),
                    new Bone(6.252f, 6.988f, 7.72f, 7.2f),
                    new Bone(7.530f, 6.157f, 8.5f, 8.450f),
                    new Bone(9f, 5.154f, 9.37f, 9.85f),
                    new Bone(10.787f, 3.886f, 10.39f, 11.5f),
                }, false,
                new[] {
                    new Bone(0.519f, 9.734f, 4, 1.2f),
                    new Bone(1.11f, 9.609f, 4.4f, 1.85f),
                    new Bone(1.755f, 9.39f, 4.84f, 2.55f),
                    new Bone(2.455f, 9.099f, 5.3f, 3.3f),
                    new Bone(3.212f, 8.739f, 5.8f, 4.1f),
                    new Bone(4.077f, 8.283f, 6.36f, 5f),
                    new Bone(5.055f, 7.724f, 6.98f, 6f),
                    new Bone(6.151f, 7.052f, 7.66f, 7.1f),
                    new Bone(7.427f, 6.226f, 8.44f, 8.35f),
                    new Bone(8.893f, 5.228f, 9.31f, 9.75f),
                    new Bone(10.622f, 4.005f, 10.3f, 11.35f),
                }),
            new Pattern("gaps", false,
                new[] {
                    new Bone(1.038f, 1.155f, 8f, 1.2f),
                    new Bone(2.946f, 1.098f, 8f, 3.1f, 0.95f),
                    new Bone(4.358f, 0.397f, 6f, 4.4f, 0.30f),
                    new Bone(5.010f, 0.414f, 5.47f, 5.05f, 0.30f),
                    new Bone(6.296f, 1.098f, 8f, 6.45f, 0.95f),
                    new Bone(8.246f, 1.098f, 8f, 8.4f, 0.95f),
                    new Bone(9.704f, 0.384f, 6.87f, 9.75f, 0.30f),
                    new Bone(11.146f, 1.098f, 8f, 11.3f, 0.95f),
                    new Bone(13.058f, 1.191f, 2, 13.10f, 0.95f),
                    new Bone(14.072f, 2.226f, 2, 14.15f, 0.30f),
                }, false,
                new[] {
                    new Bone(1.038f, 1.155f, 8f, 1.2f),
                    new Bone(2.946f, 1.098f, 8f, 3.1f, 0.95f),
                    new Bone(4.403f, 0.412f, 6.51f, 4.450f, 0.30f),
                    new Bone(5.052f, 0.414f, 6.56f, 5.1f, 0.30f),
                    new Bone(6.296f, 1.098f, 8f, 6.45f, 0.95f),
                    new Bone(8.246f, 1.098f, 8f, 8.4f, 0.95f),
                    new Bone(9.704f, 0.384f, 6.87f, 9.75f, 0.30f),
                    new Bone(11.146f, 1.098f, 8f, 11.3f, 0.95f),
                    new Bone(13.058f, 1.191f, 2, 13.10f, 0.95f),
                    new Bone(14.072f, 2.226f, 2, 14.15f, 0.30f),
                }),
            new Pattern("swell", false,
                new[] {
                    new Bone( 0.154f, 2.816f, 24,   1.1f, 0.40f),   new Bone( 2.369f, 1.088f, 12,   2.6f,  1.0f),   new Bone( 3.377f, 3.558f, 7.57f, 3.85f, 0.50f),
                    new Bone( 4.119f, 3.139f, 6.01f, 4.45f, 0.40f), new Bone( 3.492f, 3.163f, 24, 4.9f, 0.45f),    new Bone( 6.075f, 1.530f, 12, 6.4f,  1.0f),
                    new Bone( 7.116f, 3.538f, 7.79f, 7.60f, 0.50f), new Bone( 7.924f, 3.100f, 6.01f, 8.25f, 0.40f), new Bone( 7.511f, 2.783f, 24,   8.75f,  0.40f),
                    new Bone( 9.781f, 1.972f, 12, 10.2f, 1.0f),     new Bone(11.027f, 3.184f, 7.57f, 11.45f, 0.45f), new Bone(11.707f, 3.259f, 6.01f, 12.05f, 0.40f),
                    new Bone(12.230f, 3.043f, 6, 12.55f, 0.40f),    new Bone(12.731f, 3.032f, 6, 13.05f, 0.40f),    new Bone(13.550f, 3.161f, 0, 13.55f, 0.40f),
                    new Bone(14.050f, 3.124f, 0, 14.05f, 0.40f),
                }, false,
                new[] {
                    new Bone( 0.154f, 2.816f, 24,   1.1f, 0.40f),   new Bone( 2.369f, 1.088f, 12,   2.6f,  1.0f),   new Bone( 3.377f, 3.558f, 7.57f, 3.85f, 0.50f),
                    new Bone( 4.176f, 3.085f, 6,    4.50f, 0.40f),  new Bone( 3.567f, 3.105f, 24,   4.95f, 0.45f),  new Bone( 6.075f, 1.530f, 12, 6.4f,  1.0f),
                    new Bone( 7.116f, 3.538f, 7.79f, 7.60f, 0.50f), new Bone( 7.924f, 3.100f, 6.01f, 8.25f, 0.40f), new Bone( 7.511f, 2.783f, 24,   8.75f,  0.40f),
                    new Bone( 9.781f, 1.972f, 12, 10.2f, 1.0f),     new Bone(10.913f, 3.557f, 7.79f, 11.40f, 0.50f), new Bone(11.707f, 3.259f, 6.01f, 12.05f, 0.40f),
                    new Bone(12.230f, 3.043f, 6, 12.55f, 0.40f),    new Bone(12.731f, 3.032f, 6, 13.05f, 0.40f),    new Bone(13.550f, 3.161f, 0, 13.55f, 0.40f),
                    new Bone(14.050f, 3.124f, 0, 14.05f, 0.40f),
                }),
        };
    }

}
