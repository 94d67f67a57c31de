/*
 * Replaces a sprite's sheet with a repainted and optionally doubled copy, building the new pixels
 * on a worker thread. Begin reads the pixels back on the main thread, and a task then runs Paint
 * and the upscale. LateUpdate polls each job through Finish, which turns the result into a texture
 * and swaps it into every material copy. Each renderer's original material is replaced by a
 * per-instance copy with the chosen keywords. Finished sheets go to a static cache keyed by name,
 * size, Look and scale, so other instances reuse them until teardown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;

namespace BossKit.Core
{
	[DefaultExecutionOrder(32000)]
	internal sealed class Repaint : MonoBehaviour
	{
		/// <summary>
		/// Receives the sheet's pixels with its width and height and returns the new pixels; null
		/// leaves the colours as they are.
		/// </summary>
		public Func<Color32[], int, int, Color32[]> Paint { get; set; }

		/// <summary>
		/// When set, a sheet is started only once the renderer shows its material, rather than
		/// every sheet of the sprite collection being started at Start.
		/// </summary>
		public bool OnlyWorn { get; set; }

		/// <summary>
		/// Any value of 2 or more doubles the sheet; no larger factor is ever produced.
		/// </summary>
		public int Scale { get; set; } = 1;

		public string[] Keywords = Array.Empty<string>();

		public string Look = "repainted";

		private Renderer drawn;

		private readonly Dictionary<Material, Material> copies = new Dictionary<Material, Material>();

		private readonly Dictionary<Texture, Job> jobs = new Dictionary<Texture, Job>();

		private static readonly Dictionary<string, Texture2D> made = new Dictionary<string, Texture2D>();

		/// <summary>
		/// With neither a painter nor an upscale there is nothing to build, and only the material
		/// copy with its keywords is made.
		/// </summary>
		private bool Changes => Paint != null || Scale >= 2;

		static Repaint()
		{
			Kit.OnTeardown("repainted sheets", () => { foreach (Texture2D sheet in made.Values) Kit.DestroyMade(sheet); made.Clear(); });
		}

		private void Start()
		{
			if (!Changes || OnlyWorn) return;
			tk2dBaseSprite body = GetComponent<tk2dBaseSprite>();
			tk2dSpriteCollectionData collection = body?.Collection;
			if (collection == null || collection.materials == null) return;
			foreach (Material material in collection.materials)
			{
				if (material == null) continue;
				Texture sheet = material.mainTexture;
				if (sheet == null) continue;
				Begin(sheet);
			}
		}

		private void Begin(Texture sheet)
		{
			// Each instance keeps one job per sheet. A failed job stays in the map, so that sheet
			// is not tried again.
			if (jobs.ContainsKey(sheet)) return;
			int size = Scale >= 2 ? 2 : 1;
			Job job = new Job
			{
				Source = sheet,
				Size = size,
				Key = $"{sheet.name} {sheet.width}x{sheet.height} {Look} x{size}"
			};
			jobs[sheet] = job;
			// Another instance may already have built the same key, in which case no read-back or
			// task is needed.
			if (made.TryGetValue(job.Key, out Texture2D done) && done != null)
			{
				job.Done = done;
				return;
			}
			Color32[] px;
			int w;
			int h;
			try
			{
				px = GpuCopy.ReadNow(GpuCopy.Draw(sheet), GpuCopy.Encode(sheet));
				w = sheet.width;
				h = sheet.height;
			}
			catch (Exception e)
			{
				Kit.Log.LogWarning("repaint: " + sheet.name + " could not be read back (" + e.Message + "); it keeps its colours");
				return;
			}
			// Copied to a local so that a later change to Paint does not reach a task that is
			// already running.
			Func<Color32[], int, int, Color32[]> paint = Paint;
			job.Work = Task.Run(() =>
			{
				Color32[] paletted = paint != null ? paint(px, w, h) : px;
				if (size != 2)
				{
					return paletted;
				}
				return Upscale.Twice(paletted, w, h, 4);
			});
		}

		private void LateUpdate()
		{
			// Jobs are finished first, so a sheet completed this frame can be swapped in below.
			foreach (Job job in jobs.Values) Finish(job);
			if (drawn == null) drawn = GetComponent<Renderer>();
			if (drawn == null)
				return;

			Material original = drawn.sharedMaterial;
			// A renderer already showing one of this instance's copies needs nothing more.
			if (original == null || copies.ContainsValue(original)) return;
			if (!copies.TryGetValue(original, out Material copy))
			{
				copy = new Material(original)
				{
					name = original.name + " (" + Look + ")"
				};
				foreach (string keyword in Keywords)
				{
					copy.EnableKeyword(keyword);
				}
				copies[original] = copy;
				Texture sheet;
				if (Changes && (sheet = original.mainTexture) != null) Begin(sheet);
			}
			// Once swapped, the copy's texture is the finished sheet, which is not a key in jobs,
			// so this check stops matching.
			if (copy.mainTexture != null && jobs.TryGetValue(copy.mainTexture, out Job current) && current.Done != null) copy.mainTexture = current.Done;
			drawn.sharedMaterial = copy;
		}

		private void Finish(Job job)
		{
			if (job.Done != null || job.Work == null || !job.Work.IsCompleted) return;
			Task<Color32[]> done = job.Work;
			// Cleared so that a faulted task is reported only once.
			job.Work = null;
			if (done.IsFaulted || done.Result == null)
			{
				Kit.Log.LogWarning("repaint: " + job.Source.name + " could not be painted (" + done.Exception?.GetBaseException().Message + "); it keeps its colours");
				return;
			}
			// With Size 2 the texture is twice as wide and twice as high as the source, matching
			// the upscaled pixels.
			Texture2D sheet = new Texture2D(job.Source.width * job.Size, job.Source.height * job.Size, TextureFormat.RGBA32, false, false)
			{
				name = $"{job.Source.name} ({Look} x{job.Size})"
			};
			sheet.filterMode = job.Source.filterMode;
			sheet.wrapMode = job.Source.wrapMode;
			sheet.anisoLevel = job.Source.anisoLevel;
			// Keeps unused-asset unloading from dropping the shared sheet between uses.
			sheet.hideFlags = HideFlags.DontUnloadUnusedAsset;
			sheet.SetPixelData(done.Result, 0);
			sheet.Apply(updateMipmaps: false, makeNoLongerReadable: true);
			// Another instance may have finished the same key first; its sheet is kept and shared.
			if (made.TryGetValue(job.Key, out Texture2D first) && first != null && first != sheet)
			{
				Destroy(sheet);
				sheet = first;
			}
			job.Done = sheet;
			made[job.Key] = sheet;
			foreach (Material mat in copies.Values)
			{
				if (mat.mainTexture == job.Source) mat.mainTexture = sheet;
			}
		}

		/// <summary>
		/// Only the material copies belong to this instance; the sheets are shared and are
		/// destroyed by the teardown hook.
		/// </summary>
		private void OnDestroy()
		{
			foreach (Material mat in copies.Values)
			{
				if (mat != null) Destroy(mat);
			}
		}

		private sealed class Job
		{
			public Texture Source;

			public Task<Color32[]> Work;

			public Texture2D Done;

			public string Key = "";

			public int Size = 1;

			public readonly Stopwatch Clock = Stopwatch.StartNew();
		}
	}
}
