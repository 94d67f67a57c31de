/*
 * A static data table with no logic: thirteen SlamPatterns.Bone values and a scale for the bones
 * of his wake.
 */
using BossKit.Fight;

namespace Bonemaster.Boss
{
    /// <summary>
    /// The bones of his wake, nearest first, and the scale they are laid out at.
    /// </summary>
    internal static class WakeLayout
    {
        public const float Scale = 1.0f;

        /// <summary>
        /// Down the rows the first value rises from 1.226 to 11.263, the second from 1.062 to 4.062
        /// and the fourth from 1 to 10.4. The third stays -12 and the fifth stays 1.
        /// </summary>
        public static readonly SlamPatterns.Bone[] Bones =
        {
            new SlamPatterns.Bone(1.226f, 1.062f, -12f, 1f, 1f),
            new SlamPatterns.Bone(2.350f, 1.412f, -12f, 2.05f, 1f),
            new SlamPatterns.Bone(3.421f, 1.746f, -12f, 3.05f, 1f),
            new SlamPatterns.Bone(4.438f, 2.062f, -12f, 4f, 1f),
            new SlamPatterns.Bone(5.402f, 2.362f, -12f, 4.9f, 1f),
            new SlamPatterns.Bone(6.312f, 2.646f, -12f, 5.75f, 1f),
            new SlamPatterns.Bone(7.169f, 2.912f, -12f, 6.55f, 1f),
            new SlamPatterns.Bone(7.972f, 3.162f, -12f, 7.3f, 1f),
            new SlamPatterns.Bone(8.722f, 3.396f, -12f, 8f, 1f),
            new SlamPatterns.Bone(9.418f, 3.612f, -12f, 8.65f, 1f),
            new SlamPatterns.Bone(10.060f, 3.812f, -12f, 9.25f, 1f),
            new SlamPatterns.Bone(10.703f, 4.012f, -12f, 9.85f, 1f),
            new SlamPatterns.Bone(11.263f, 4.062f, -12f, 10.4f, 1f),
        };
    }
}
