/*
 * Maps progress u from 0 to 1 onto eased progress; each curve takes 0 to 0 and 1 to 1.
 */
using UnityEngine;

namespace BossKit.Core;

// Easing curves over u in 0..1.
static class Ease
{
    public static float Linear(float u) => u;
    public static float OutSine(float u) => Mathf.Sin(u * Mathf.PI / 2);
    public static float InSine(float u) => 1 - Mathf.Cos(u * Mathf.PI / 2);
    public static float InOutSine(float u) => -(Mathf.Cos(Mathf.PI * u) - 1) / 2;
    public static float OutQuad(float u) => 1 - (1 - u) * (1 - u);
    public static float InQuad(float u) => u * u;
    public static float OutCubic(float u) => 1 - Mathf.Pow(1 - u, 3);
    public static float InCubic(float u) => u * u * u;
    public static float OutQuint(float u) => 1 - Mathf.Pow(1 - u, 5);
    public static float InQuint(float u) => Mathf.Pow(u, 5);
    /// <summary>
    /// Overshoots past 1 before settling: at u 0.5 it gives about 1.088.
    /// </summary>
    public static float OutBack(float u) => 1 + 2.70158f * (u - 1) * (u - 1) * (u - 1) + 1.70158f * (u - 1) * (u - 1);
}
