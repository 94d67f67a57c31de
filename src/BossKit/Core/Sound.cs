/*
 * Plays boss sounds in three ways: one-shots through the game's AudioEvent, one-shots with a
 * stoppable handle, and looping sources that borrow their routing from an existing source on the
 * Actors mixer group. Clips are found by name in an index of every loaded AudioClip, which is
 * rebuilt when the active scene changes. Misses are cached, so repeated lookups stay cheap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BossKit.Core
{
	internal static class Sound
	{
		/// <summary>
		/// Handle for a started sound. Player goes null once the sound is stopped or its playback
		/// callback runs, and Stop can be called any number of times.
		/// </summary>
		public sealed class Playing
		{
			public AudioSource Player;

			public void Stop()
			{
				if (Player != null) Player.Stop();
				Player = null;
			}

			public void FadeOut(float seconds)
			{
				if (Player == null) return;
				// A Fader already on the object is reused, so a second fade restarts from the
				// current volume.
				Fader fader = Player.GetComponent<Fader>() ?? Player.gameObject.AddComponent<Fader>();
				fader.Begin(this, Player, seconds);
			}
		}

		private sealed class Fader : MonoBehaviour
		{
			private Playing owner;

			private AudioSource source;

			private float from;

			private float t;

			private float seconds;

			public void Begin(Playing playing, AudioSource player, float over)
			{
				owner = playing;
				source = player;
				from = player.volume;
				t = 0f;
				// The floor keeps the division in Update from being a division by zero.
				seconds = Mathf.Max(0.01f, over);
				enabled = true;
			}

			private void Update()
			{
				// Fading ends when the handle was stopped or now points at another source.
				if (owner == null || source == null || owner.Player != source)
				{
					enabled = false;
					return;
				}
				t += Time.deltaTime;
				// Starting from 0.8 over 2 seconds, the volume is 0.4 after one second.
				source.volume = Mathf.Lerp(from, 0f, t / seconds);
				if (t < seconds) return;
				owner.Stop();
				enabled = false;
			}
		}

		private static AudioSource actors;

		private static readonly AudioSourceCurveType[] Curves = new AudioSourceCurveType[]
		{
			AudioSourceCurveType.CustomRolloff,
			AudioSourceCurveType.SpatialBlend,
			AudioSourceCurveType.Spread,
			AudioSourceCurveType.ReverbZoneMix
		};

		public static void Play(AudioClip clip, Vector3 at, float pitch = 1f, float volume = 1f)
		{
			if (clip == null)
			{
				return;
			}
			AudioEvent ev = default(AudioEvent);
			ev.Clip = clip;
			ev.PitchMin = pitch;
			ev.PitchMax = pitch;
			// Volumes above 1 play the clip again on the same source with the remainder, capped at
			// 1 more. A volume of 1.5 plays at 1 and at 0.5.
			ev.Volume = Mathf.Min(volume, 1f);
			AudioSource source = ev.SpawnAndPlayOneShot(at);
			if (volume > 1f && source != null)
			{
				source.PlayOneShot(clip, Mathf.Min(volume - 1f, 1f));
			}
		}

		public static Playing Start(AudioClip clip, Vector3 at, float pitch = 1f, float volume = 1f, float delay = 0f)
		{
			if (clip == null)
			{
				return null;
			}
			Playing live = new Playing();
			// Unlike in Play, the volume here is simply capped at 1.
			AudioEvent ev = new AudioEvent
			{
				Clip = clip,
				PitchMin = pitch,
				PitchMax = pitch,
				Volume = Mathf.Min(volume, 1f)
			};
			// The callback clears the handle so that it stops referring to a source that has
			// finished.
			live.Player = ev.SpawnAndPlayOneShot(null, at, delay, delegate
			{
				live.Player = null;
			});
			return live;
		}

		public static AudioSource Loop(AudioClip clip, GameObject on, float pitch = 1f, float volume = 1f, AudioSource like = null)
		{
			if (clip == null || on == null)
			{
				return null;
			}
			if (like == null)
			{
				// Without a template, the first source routed to the Actors group is copied, so
				// the loop mixes with other actor sounds.
				like = Actors();
			}
			AudioSource source = on.AddComponent<AudioSource>();
			if (like != null)
			{
				source.outputAudioMixerGroup = like.outputAudioMixerGroup;
				source.spatialBlend = like.spatialBlend;
				source.rolloffMode = like.rolloffMode;
				source.minDistance = like.minDistance;
				source.maxDistance = like.maxDistance;
				foreach (AudioSourceCurveType curve in Curves)
				{
					source.SetCustomCurve(curve, like.GetCustomCurve(curve));
				}
			}
			source.dopplerLevel = 0f;
			source.playOnAwake = false;
			source.clip = clip;
			source.loop = true;
			source.pitch = pitch;
			source.volume = Mathf.Clamp01(volume);
			// The new source keeps playing until the caller stops or removes it.
			source.Play();
			return source;
		}

		private static AudioSource Actors()
		{
			if (actors != null)
			{
				return actors;
			}
			foreach (AudioSource source in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None))
			{
				// A match is cached. When nothing matches, nothing is cached and the next call
				// searches again.
				if (source != null && source.outputAudioMixerGroup != null && source.outputAudioMixerGroup.name == "Actors")
				{
					return actors = source;
				}
			}
			return null;
		}

		private static readonly Dictionary<string, AudioClip> loaded = new Dictionary<string, AudioClip>();

		private static readonly HashSet<string> warned = new HashSet<string>();

		private static Dictionary<string, AudioClip> inMemory;

		private static int indexedScene = -1;

		private static float indexedAt;

		private static AudioClip InMemory(string name)
		{
			// The active scene's handle is the index key; with no scene loaded, 0 is used.
			int scene = (SceneManager.sceneCount > 0) ? SceneManager.GetActiveScene().handle : 0;
			if (inMemory == null || indexedScene != scene)
			{
				Index(scene);
			}
			if (loaded.TryGetValue(name, out AudioClip clip))
			{
				// Misses are cached as null. Within 10 seconds of the last index they are returned
				// as they are; after that, a repeated miss triggers a full re-index, so a clip
				// loaded later can be found. A name never asked for before only uses the current
				// index.
				if (clip != null || Time.realtimeSinceStartup - indexedAt < 10f)
				{
					return clip;
				}
			}
			if (loaded.ContainsKey(name))
			{
				Index(scene);
			}
			return loaded[name] = (inMemory.TryGetValue(name, out var found) && found != null) ? found : null;
		}

		private static void Index(int scene)
		{
			indexedScene = scene;
			indexedAt = Time.realtimeSinceStartup;
			loaded.Clear();
			inMemory = new Dictionary<string, AudioClip>();
			foreach (AudioClip clip in Resources.FindObjectsOfTypeAll<AudioClip>())
			{
				// When several clips share a name, the first one found is kept.
				if (clip != null && !inMemory.ContainsKey(clip.name))
				{
					inMemory[clip.name] = clip;
				}
			}
		}

		public static void Warm()
		{
			// Builds the index ahead of time, so the first real lookup doesn't pay for the scan.
			InMemory("");
		}

		public static AudioClip Loaded(string name)
		{
			AudioClip clip = InMemory(name);
			// Each missing name is warned about only once.
			if (clip == null && warned.Add(name))
			{
				Kit.Log.LogWarning("sound: " + name + " is not in memory; left out");
			}
			return clip;
		}

		public static AudioClip Pick(string pick, string fallback = null)
		{
			// BossKit.World.Borrow is tried first, then the in-memory index without a warning.
			// Only the fallback goes through Loaded and can log a warning.
			AudioClip clip = BossKit.World.Borrow.Get<AudioClip>(pick);
			if (clip != null)
			{
				return clip;
			}
			clip = InMemory(pick);
			if (clip != null)
			{
				return clip;
			}
			if (fallback == null)
			{
				return null;
			}
			return Loaded(fallback);
		}
	}
}
