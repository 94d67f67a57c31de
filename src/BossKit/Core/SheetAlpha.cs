/*
 * Keeps a copy of a sheet's alpha channel for each texture instance ID. One lock guards the map,
 * so it can be written and read from different threads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core
{
	internal static class SheetAlpha
	{
		private sealed class Map
		{
			public byte[] A = Array.Empty<byte>();

			public int W, H;
		}

		private static readonly Dictionary<int, Map> maps = new Dictionary<int, Map>();

		private static readonly object gate = new object();

		public static void Set(int textureId, Color32[] px, int w, int h)
		{
			byte[] alpha = new byte[px.Length];
			for (int i = 0; i < px.Length; i++) alpha[i] = px[i].a;
			// A later Set for the same ID replaces the earlier map.
			lock (gate) maps[textureId] = new Map { A = alpha, W = w, H = h };
		}

		/// <summary>
		/// Returns the stored array itself, not a copy. On a miss it gives an empty array and a
		/// size of zero.
		/// </summary>
		public static bool TryGet(Texture sheet, out byte[] alpha, out int w, out int h)
		{
			lock (gate)
			{
				if (sheet != null && maps.TryGetValue(sheet.GetInstanceID(), out Map map))
				{
					alpha = map.A;
					w = map.W;
					h = map.H;
					return true;
				}
			}
			alpha = Array.Empty<byte>();
			w = h = 0;
			return false;
		}
	}
}
