/*
 * Reads a scale pair at time t from a JSON key list, using the last key at or before t and the
 * first key after it.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;

namespace BossKit.Core
{
    /// <summary>
    /// A keyed stretch, read at a time: the sx/sy pair eased linearly between the keys around t, held at
    /// the first or last key outside them.
    /// </summary>
    internal static class Keys
    {
        public static Vector2 Axis(JArray keys, float t)
        {
            JObject before = null, after = null;
            foreach (var k in keys.OfType<JObject>())
            {
                // The scan stops at the first later key, so keys must rise in t; a key with no t
                // counts as 0.
                if (((float?)k["t"] ?? 0f) <= t) before = k; else { after = k; break; }
            }
            before = before ?? after;
            if (before == null) return Vector2.one;
            Vector2 a = new Vector2((float?)before["sx"] ?? 1f, (float?)before["sy"] ?? 1f);
            if (after == null || after == before) return a;
            Vector2 b = new Vector2((float?)after["sx"] ?? a.x, (float?)after["sy"] ?? a.y);
            // With keys at t 0 (sx 1) and t 2 (sx 3), t 0.5 gives u 0.25 and sx 1.5.
            float u = Mathf.InverseLerp((float?)before["t"] ?? 0f, (float?)after["t"] ?? 0f, t);
            return Vector2.Lerp(a, b, u);
        }
    }
}
