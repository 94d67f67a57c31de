/*
 * Starts, stops and looks up camera shakes by name through the main camera's shake manager.
 * Profiles are found by reflection among the static members of GlobalSettings.Camera. Shortened
 * clones a profile with a new duration and caches each clone by name and length.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BossKit.Core
{
	internal static class Shake
	{
		private static readonly Dictionary<(string, float), CameraShakeProfile> shortened = new Dictionary<(string, float), CameraShakeProfile>();

		public static void Do(CameraShakeProfile profile, UnityEngine.Object source)
		{
			if (profile == null)
			{
				return;
			}
			// Does nothing while there is no shake manager.
			GlobalSettings.Camera.MainCameraShakeManager?.DoShake(profile, source, false, true, true);
		}

		public static void Stop(CameraShakeProfile profile)
		{
			if (profile == null)
			{
				return;
			}
			GlobalSettings.Camera.MainCameraShakeManager?.CancelShake(profile);
		}

		public static CameraShakeProfile Profile(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			// A property of that name wins over a field. A member that is missing, or is not a
			// profile, gives null.
			object raw = typeof(GlobalSettings.Camera).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) ?? typeof(GlobalSettings.Camera).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
			return raw as CameraShakeProfile;
		}

		/// <summary>
		/// Returns false when the name does not resolve, so callers can tell whether a shake was
		/// started.
		/// </summary>
		public static bool Do(string name, UnityEngine.Object source)
		{
			CameraShakeProfile profile = Profile(name);
			if (profile == null)
			{
				return false;
			}
			Do(profile, source);
			return true;
		}

		public static CameraShakeProfile Shortened(string name, float seconds)
		{
			CameraShakeProfile profile = Profile(name);
			// A length of zero or less returns the stored profile unchanged.
			if (profile == null || seconds <= 0f)
			{
				return profile;
			}
			// A destroyed clone compares equal to null and is rebuilt. The length is matched
			// exactly, so 0.5 and 0.50001 make separate clones.
			if (shortened.TryGetValue((name, seconds), out CameraShakeProfile done) && done != null)
			{
				return done;
			}
			FieldInfo length = typeof(CameraShakeProfile).GetField("duration", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (length == null || length.FieldType != typeof(float))
			{
				Kit.Log.LogWarning("shake: no duration field on a camera profile; " + name + " plays at its own length");
				return profile;
			}
			// The clone keeps every other setting, and its name shows the length, as in "(0.5 s)".
			CameraShakeProfile cut = UnityEngine.Object.Instantiate(profile);
			cut.name = string.Format("{0} ({1:0.##} s)", profile.name, seconds);
			cut.hideFlags = HideFlags.DontUnloadUnusedAsset;
			length.SetValue(cut, seconds);
			shortened[(name, seconds)] = cut;
			return cut;
		}
	}
}
