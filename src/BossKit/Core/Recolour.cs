/*
 * Tints and desaturates what a renderer draws by swapping its shared material for a copy made for
 * the current colour setting. Sprite renderers whose material lacks the desaturation property just
 * get their colour set. Other renderers get a copy that either uses the shader's own desaturation,
 * fed each frame through a property block, or carries a copy of its main texture recoloured on the
 * CPU. Copies and recoloured sheets sit in static maps shared by every instance, and the teardown
 * hook destroys them all together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core
{
	/// <summary>
	/// Runs after other behaviours' LateUpdate, so its material swap and property block are the
	/// last ones written each frame.
	/// </summary>
	[DefaultExecutionOrder(32000)]
	internal sealed class Recolour : MonoBehaviour
	{
		/// <summary>
		/// 0 keeps the original colours and 1 is fully grey; the baked path clamps the value to
		/// that range.
		/// </summary>
		public float Desaturation = 1f;

		public Color Colour = Color.white;

		public static Action<string> Log = _ => { };

		private Renderer drawn;

		private MaterialPropertyBlock block;

		/// <summary>
		/// Tells whether the current copy uses the shader's desaturation. It is kept between frames
		/// because it is only recomputed when a copy is found or made.
		/// </summary>
		private bool shaderDesaturates;

		/// <summary>
		/// Keyed by the source material and Key, so each colour setting gets its own copy of each
		/// material.
		/// </summary>
		private static readonly Dictionary<(Material, int), Material> copies = new Dictionary<(Material, int), Material>();

		/// <summary>
		/// Every copy this class made, so a renderer already showing a copy is not copied again.
		/// </summary>
		private static readonly HashSet<Material> made = new HashSet<Material>();

		/// <summary>
		/// The original material each copy was made from.
		/// </summary>
		private static readonly Dictionary<Material, Material> origins = new Dictionary<Material, Material>();

		private static readonly Dictionary<(Texture, int), Texture2D> sheets = new Dictionary<(Texture, int), Texture2D>();

		private static readonly int CanDesaturate = Shader.PropertyToID("_CanDesaturate");

		private static readonly int Desaturate = Shader.PropertyToID("_Desaturation");

		private static readonly int ColorId = Shader.PropertyToID("_Color");

		/// <summary>
		/// Combines the desaturation in hundredths with the hash of the colour rounded to bytes.
		/// For example, 0.5 gives 50 * 1000003 = 50000150 plus the hash, so settings that round to
		/// the same values share a copy.
		/// </summary>
		private int Key => Mathf.RoundToInt(Desaturation * 100f) * 1000003 + ((Color32)Colour).GetHashCode();

		static Recolour()
		{
			Kit.OnTeardown("recoloured copies", () =>
			{
				foreach (Material copy in copies.Values) Kit.DestroyMade(copy);
				foreach (Texture2D sheet in sheets.Values) Kit.DestroyMade(sheet);
				copies.Clear();
				made.Clear();
				origins.Clear();
				sheets.Clear();
			});
		}

		private void LateUpdate()
		{
			if (drawn == null) drawn = GetComponent<Renderer>();
			if (drawn == null) return;
			if (drawn is SpriteRenderer flat && !flat.sharedMaterial.HasProperty(Desaturate))
			{
				flat.color = Colour;
				return;
			}
			Material original = drawn.sharedMaterial;
			// A renderer already showing a copy is traced back to its original, so the lookup runs
			// every frame and follows the current setting.
			if (original != null && origins.TryGetValue(original, out Material source)) original = source;
			if (original != null && !made.Contains(original))
			{
				if (!copies.TryGetValue((original, Key), out Material copy) || copy == null)
				{
					shaderDesaturates = original.HasProperty(Desaturate);
					copy = new Material(original)
					{
						name = original.name + " (recoloured)"
					};
					// Shaders with the desaturation property do the work on the GPU. Otherwise the
					// main texture is baked, and if baking fails the copy keeps the original
					// sheet.
					if (shaderDesaturates)
					{
						copy.EnableKeyword("CAN_DESATURATE");
					}
					else if (original.mainTexture is Texture sheet)
					{
						Texture2D recoloured = Baked(sheet);
						if (recoloured != null)
						{
							copy.mainTexture = recoloured;
						}
					}
					copies[(original, Key)] = copy;
					made.Add(copy);
					origins[copy] = original;
					Log("recolour: " + original.name + " (" + ((original.shader != null) ? original.shader.name : "no shader") + "): " + (shaderDesaturates ? "its shader's desaturation" : ((copy.mainTexture != original.mainTexture) ? "a recoloured copy of its sheet" : "NOT recoloured (its sheet could not be copied)")));
				}
				else
				{
					// A cached copy shows which path it took by whether the keyword is on.
					shaderDesaturates = copy.IsKeywordEnabled("CAN_DESATURATE");
				}
				drawn.sharedMaterial = copy;
			}
			if (shaderDesaturates)
			{
				if (block == null)
				{
					block = new MaterialPropertyBlock();
				}
				// Reads the existing block first so that values other code set on this renderer
				// survive.
				drawn.GetPropertyBlock(block);
				block.SetFloat(CanDesaturate, 1f);
				block.SetFloat(Desaturate, Desaturation);
				block.SetColor(ColorId, Colour);
				drawn.SetPropertyBlock(block);
			}
		}

		private Texture2D Baked(Texture source)
		{
			// A cached null means an earlier attempt failed, so null is returned without trying
			// again.
			if (sheets.TryGetValue((source, Key), out Texture2D done))
			{
				return done;
			}
			// Marks the sheet before the read-back, so a failure leaves null in the cache.
			sheets[(source, Key)] = null;
			try
			{
				Color32[] pixels = GpuCopy.ReadNow(GpuCopy.Draw(source), GpuCopy.Encode(source));
				Texture2D recoloured = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, false)
				{
					name = source.name + " (recoloured)"
				};
				recoloured.filterMode = source.filterMode;
				recoloured.wrapMode = source.wrapMode;
				recoloured.anisoLevel = source.anisoLevel;
				float amount = Mathf.Clamp01(Desaturation);
				// Transparent pixels are left as they are. Luma uses the Rec. 601 weights: opaque
				// red (255, 0, 0) with amount 1 and a white colour has luma 0.299 and becomes (76,
				// 76, 76).
				for (int i = 0; i < pixels.Length; i++)
				{
					Color32 px = pixels[i];
					if (px.a != 0)
					{
						float r = px.r / 255f;
						float g = px.g / 255f;
						float b = px.b / 255f;
						float luma = 0.299f * r + 0.587f * g + 0.114f * b;
						r = Mathf.Lerp(r, luma, amount) * Colour.r;
						g = Mathf.Lerp(g, luma, amount) * Colour.g;
						b = Mathf.Lerp(b, luma, amount) * Colour.b;
						pixels[i] = new Color32((byte)Mathf.RoundToInt(r * 255f), (byte)Mathf.RoundToInt(g * 255f), (byte)Mathf.RoundToInt(b * 255f), px.a);
					}
				}
				recoloured.SetPixelData(pixels, 0);
				// Uploads without mipmaps and drops the CPU-side copy of the pixels.
				recoloured.Apply(updateMipmaps: false, makeNoLongerReadable: true);
				sheets[(source, Key)] = recoloured;
				return recoloured;
			}
			catch (Exception e)
			{
				Log("recolour: " + source.name + " could not be copied (" + e.Message + ")");
				return null;
			}
		}
	}
}
