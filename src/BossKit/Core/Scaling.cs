/*
 * Scales a spawned object's effects by a size factor: the size, speed and gravity of its
 * particles, and the pitch of its audio sources and random audio events.
 */
using System.Reflection;
using UnityEngine;

namespace BossKit.Core
{
	internal static class Scaling
	{
		/// <summary>
		/// Pitch falls with the square root of size: scale 4 gives 0.5 and scale 0.25 gives 2.
		/// Scales under 0.05 count as 0.05, so the highest pitch is about 4.47.
		/// </summary>
		public static float PitchFor(float scale) => Mathf.Pow(1f / Mathf.Max(0.05f, scale), 0.5f);

		public static int Particles(GameObject root, float by)
		{
			int scaled = 0;
			foreach (ParticleSystem particles in root.GetComponentsInChildren<ParticleSystem>(true))
			{
				var main = particles.main;
				// Systems in Hierarchy mode already follow the transform's scale, so multiplying
				// them as well would scale them twice.
				if (main.scalingMode == ParticleSystemScalingMode.Hierarchy) continue;
				main.startSizeMultiplier *= by;
				main.startSpeedMultiplier *= by;
				main.gravityModifierMultiplier *= by;
				scaled++;
			}
			return scaled;
		}

		public static int Pitch(GameObject root, float by)
		{
			int scaled = 0;
			foreach (Component player in root.GetComponentsInChildren<Component>(true))
			{
				if (player == null)
				{
					continue;
				}
				if (player is AudioSource source)
				{
					source.pitch *= by;
					scaled++;
					continue;
				}
				// Other components are matched by their type name and reached through reflection.
				if (player.GetType().Name != "PlayRandomAudioEvent") continue;
				FieldInfo field = player.GetType().GetField("audioEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (field == null) continue;
				object ev = field.GetValue(player);
				foreach (string name in new string[] { "PitchMin", "PitchMax" })
				{
					FieldInfo end = ev.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (end != null && end.FieldType == typeof(float)) end.SetValue(ev, (float)end.GetValue(ev) * by);
				}
				// When the event is a value type, GetValue returned a boxed copy, so writing it
				// back is what keeps the new pitch range.
				field.SetValue(player, ev);
				scaled++;
			}
			return scaled;
		}
	}
}
