/*
 * Throw builds a dust cloud as a particle system parented to the main camera at Spec.Depth, so it
 * stays fixed on screen while the world moves; it first clears any earlier cloud, because only one
 * is kept in the static showing field. Build scatters the puffs once and stores each one's resting
 * offset, size, opacity and turn rate in parallel arrays. LateUpdate then rewrites every particle
 * each frame through the In, Hold and Out phases, and destroys the cloud when Out ends or its
 * owner is destroyed. Grime and blink quads hang on the camera, a veil or tunnel quad hangs on the
 * cloud, and LateUpdate drives each through its own alpha setter. Generated textures and shared
 * materials are made lazily, cached in static fields and destroyed by the teardown that Hook
 * registers.
 */
using System.Collections.Generic;
using BossKit.Core;
using UnityEngine;

namespace BossKit.Fight
{
    /// <summary>
    /// A cloud for the whole view of the camera. It lives on the camera, so its puffs stay put on screen
    /// while the world moves behind them.
    ///
    /// Grime and a screen blink go on their own quads, also parented to the camera: the grime behind the
    /// puffs, the blink in front of everything, sized from the camera's own view. A see-through veil or a
    /// tunnel goes on a quad of its own just behind the puffs.
    /// </summary>
    internal sealed class LensCloud : MonoBehaviour
    {
        /// <summary>
        /// Settings for one cloud; Throw keeps this instance, not a copy, and LateUpdate reads its
        /// timing, tint and movement fields every frame.
        /// </summary>
        public sealed class Spec
        {
            /// <summary>
            /// Names the holder object and prefixes the names of its grime, blink and veil quads.
            /// </summary>
            public string Name = "Lens Cloud";
            /// <summary>A look: <see cref="GritLook" /> is made here, any other name is read from the Spray's
            /// materials.</summary>
            public string Material = "Particle_Lift_Dust";
            /// <summary>A look of its own to lay between the cloud and the world: <see cref="SpeckleLook" /> is
            /// made here; any other name is read from the Spray's materials, and unknown ones do nothing.</summary>
            public string Grime;
            /// <summary>How long the screen blink lasts; none at 0.</summary>
            public float Blink;
            /// <summary>
            /// The blink's largest alpha, held for the first 40% of Blink and then faded out.
            /// </summary>
            public float BlinkPeak = 0.85f;
            /// <summary>How much of the view the veil's clear gap lets through; no veil at 0.</summary>
            public float SeeThrough;
            /// <summary>The tunnel's opening, as a fraction of the view's height; no tunnel at 0.</summary>
            public float Tunnel;
            /// <summary>How many times wider the tunnel opens as it comes in and goes.</summary>
            public float TunnelOpen = 4f;
            /// <summary>The colour of the puffs, the veil and the blink.</summary>
            public Color Tint = new Color(0.38f, 0.27f, 0.16f, 1f);
            public string SortingLayer = "Over";
            /// <summary>
            /// Puffs draw at this order, the veil at one less, the grime at two less and the blink
            /// at one more.
            /// </summary>
            public int SortingOrder = -1;

            /// <summary>The point the cloud centres on, followed at <see cref="CentreFollow" />.</summary>
            public Transform Centre;
            /// <summary>
            /// Rate of the exponential follow in LateUpdate: each frame closes 1 − e^(−CentreFollow
            /// × frame time) of the gap, about 18% at 12 and 60 frames a second.
            /// </summary>
            public float CentreFollow = 12f;
            public Color GrimeTint = new Color(0.55f, 0.38f, 0.22f, 1f);
            /// <summary>
            /// Multiplies the grime's alpha, which otherwise follows the cloud's presence from 0 to
            /// 1.
            /// </summary>
            public float GrimeOpacity = 0.85f;

            /// <summary>
            /// Ordinary puffs; the system's capacity is this plus Veil when neither a veil nor a
            /// tunnel is set.
            /// </summary>
            public int Puffs = 60;
            /// <summary>extra heavy puffs at the middle, left out when there is a veil or a tunnel</summary>
            public int Veil = 6;
            /// <summary>Where the puffs sit, as a fraction of the view's height.</summary>
            public float Spread = 0.2f;
            /// <summary>
            /// A puff's base size as a fraction of the view's height, before SizeSpread and the
            /// shrink from 1.2 to 0.7 towards the edge.
            /// </summary>
            public float Size = 0.3f;
            /// <summary>
            /// Random spread of the size: 0.4 gives a factor from 0.6 to 1.4.
            /// </summary>
            public float SizeSpread = 0.4f;
            /// <summary>
            /// Each heavy puff's size as a fraction of the view's height; the see-through veil is
            /// 1.6 times this across.
            /// </summary>
            public float VeilSize = 0.65f;
            public float Opacity = 0.9f;
            /// <summary>
            /// Alpha of the heavy puffs, and the cover of the veil and the tunnel outside their
            /// clear parts.
            /// </summary>
            public float VeilOpacity = 0.55f;
            /// <summary>What the outer puffs keep of their opacity.</summary>
            public float Falloff = 0.25f;
            /// <summary>The veil's clear gap, as a fraction of the view's height.</summary>
            public float ClearRadius = 0.1f;
            /// <summary>
            /// Seconds to come in: presence rises linearly and puffs grow from PopFrom to full
            /// size.
            /// </summary>
            public float In = 0.15f;
            public float Hold = 0.45f;
            /// <summary>
            /// Seconds to fade; the cloud is destroyed once In + Hold + Out has passed, 2 s with
            /// the defaults.
            /// </summary>
            public float Out = 1.4f;
            public float PopFrom = 0.6f;
            /// <summary>
            /// Base turning speed in degrees per second; each puff takes 0.6 to 1.4 times it, odd
            /// ones backwards at 0.6 of that.
            /// </summary>
            public float Swirl = 20f;
            /// <summary>How far the puffs drift out, as a fraction of where they sit.</summary>
            public float SpreadOut = 0.35f;
            /// <summary>How far the whole cloud sinks by the end, as a fraction of the view's height.</summary>
            public float Sink = 0.12f;
            /// <summary>How far in front of the camera the cloud stands.</summary>
            public float Depth = 23.4f;
        }

        /// <summary>
        /// A material name that makes Look build the Grain texture instead of searching the Spray's
        /// materials.
        /// </summary>
        public const string GritLook = "lens grit";
        /// <summary>
        /// A grime name that makes MakeGrime use the generated Speckle texture.
        /// </summary>
        public const string SpeckleLook = "lens speckle";

        /// <summary>
        /// The tunnel quad's side as a multiple of the view's height, about 2.5 view widths at
        /// 16:9.
        /// </summary>
        private const float TunnelCover = 4.4f;
        /// <summary>
        /// How far the tunnel's edge strays in or out: up to 14% of its opening.
        /// </summary>
        private const float TunnelRag = 0.14f;
        /// <summary>
        /// Number of random edge offsets around the tunnel, blended smoothly between neighbours.
        /// </summary>
        private const int TunnelLobes = 11;

        /// <summary>
        /// The one cloud on screen; Throw clears it before making another, and LateUpdate and
        /// OnDestroy null it only when it still points at the ending cloud.
        /// </summary>
        private static LensCloud showing;
        /// <summary>
        /// Puff materials by look name, shared by every cloud and destroyed only at teardown.
        /// </summary>
        private static readonly Dictionary<string, Material> looks = new();
        private static Texture2D grain;
        private static Texture2D speckle;
        /// <summary>
        /// True once Hook has registered its callbacks; the teardown resets it so the next Throw
        /// registers again.
        /// </summary>
        private static bool hooked;

        private Spec S;
        private ParticleSystem ps;
        /// <summary>
        /// Buffer for GetParticles and SetParticles, sized to the particle count in Build.
        /// </summary>
        private ParticleSystem.Particle[] puffs = new ParticleSystem.Particle[0];
        /// <summary>
        /// Per-puff data indexed like the particles; home is the resting offset from the cloud's
        /// centre, before swirl, spread and sink.
        /// </summary>
        private Vector2[] home = new Vector2[0];
        private float[] size = new float[0];
        private float[] alpha = new float[0];
        private float[] turn = new float[0];
        /// <summary>
        /// Time.time when Build emitted the puffs; every phase counts from it.
        /// </summary>
        private float born;
        /// <summary>
        /// The view's size in world units at Spec.Depth, used for every size and offset given as a
        /// fraction of the view.
        /// </summary>
        private float height;
        private float width;
        /// <summary>
        /// When given and later destroyed, the cloud ends on its next frame.
        /// </summary>
        private GameObject owner;
        private Camera cam;
        private MeshRenderer grime;
        private MeshRenderer veil;
        private MeshRenderer blink;
        private Material veilMaterial;
        /// <summary>
        /// The veil quad's side at full size; Veil multiplies it by grow.
        /// </summary>
        private float veilAcross;

        /// <summary>
        /// Returns null and makes nothing without a main camera or a material for the look. Height
        /// and width are set before Build and the quad makers because they size everything from
        /// them.
        /// </summary>
        public static LensCloud Throw(Spec s, GameObject owner = null)
        {
            var cam = GameCameras.instance != null ? GameCameras.instance.mainCamera : null;
            if (cam == null) return null;
            var material = Look(s.Material);
            if (material == null)
            {
                Kit.Log.LogWarning($"lens cloud: no material {s.Material}; no cloud");
                return null;
            }

            // Hook runs on every Throw but registers its callbacks only once.
            ClearAll();
            Hook();

            var holder = new GameObject(s.Name);
            holder.transform.SetParent(cam.transform, false);
            holder.transform.localPosition = new Vector3(0, 0, s.Depth);
            var flashHolder = cam.transform.Find("Screen Flash");
            // Shares the layer of the camera's "Screen Flash" child when there is one, otherwise
            // layer 0; every quad takes the same layer.
            holder.layer = flashHolder != null ? flashHolder.gameObject.layer : 0;

            var lens = holder.AddComponent<LensCloud>();
            lens.S = s;
            lens.owner = owner;
            lens.cam = cam;
            // The perspective view's height at Depth is 2 × Depth × tan(fov / 2): with a 60° field
            // of view and Depth 23.4 that is about 27.0 units, and 48.0 wide at 16:9.
            lens.height = 2f * s.Depth * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            lens.width = lens.height * cam.aspect;
            lens.Build(material);
            lens.MakeGrime(holder.layer);
            lens.MakeVeil(holder.layer, material);
            lens.MakeBlink(holder.layer);
            // Placed straight at the centre, so LateUpdate's follow doesn't ease it in from the
            // middle.
            holder.transform.localPosition = lens.CentreAt();
            showing = lens;
            return lens;
        }

        public static void ClearAll()
        {
            // Does nothing with no cloud. Grime and blink are destroyed apart from the holder
            // because they hang on the camera; the veil goes with the holder.
            if (showing == null) return;
            if (showing.grime != null) { Destroy(showing.grime.sharedMaterial); Destroy(showing.grime.gameObject); }
            if (showing.blink != null) { Destroy(showing.blink.sharedMaterial); Destroy(showing.blink.gameObject); }
            Destroy(showing.gameObject);
            showing = null;
        }

        public static bool Showing => showing != null;

        /// <summary>Where in the view the centre stands; the view's middle with nothing to follow.</summary>
        private Vector3 CentreAt()
        {
            // The clamp keeps the centre on screen: a viewport x of 0.75 gives a quarter of the
            // width right of the middle, and 1.3 pins at half the width.
            if (S.Centre == null) return new Vector3(0, 0, S.Depth);
            var view = cam.WorldToViewportPoint(S.Centre.position);
            return new Vector3((Mathf.Clamp01(view.x) - 0.5f) * width,
                (Mathf.Clamp01(view.y) - 0.5f) * height, S.Depth);
        }

        /// <summary>Grime drawn on the view, in its own quad behind the puffs.</summary>
        private void MakeGrime(int layer)
        {
            // Null means no grime; a name with no texture logs a warning and makes nothing.
            if (S.Grime == null) return;
            var texture = S.Grime == SpeckleLook ? Speckle() : Spray.FindMaterial(S.Grime)?.mainTexture;
            var shader = Shader.Find("Sprites/Default");
            if (texture == null || shader == null)
            {
                Kit.Log.LogWarning($"lens cloud: no material {S.Grime}; no grime");
                return;
            }
            // A little farther than the puffs and two orders below them, so the grime lies behind
            // the puffs and the veil.
            grime = ScreenQuad(S.Name + " Grime", layer, S.Depth + 0.01f, S.SortingOrder - 2,
                new Material(shader) { name = "Lens Cloud Grime", mainTexture = texture });
            // Starts invisible; LateUpdate raises it with presence.
            Grime(0f);
        }

        /// <summary>A colour over the whole view, in front of everything.</summary>
        private void MakeBlink(int layer)
        {
            // At Blink 0 or less no quad is made, and Blink returns at once every frame.
            if (S.Blink <= 0f) return;
            var shader = Shader.Find("Sprites/Default");
            if (shader == null) return;
            // A little nearer than the puffs and one order above them, so the blink also covers
            // the cloud.
            blink = ScreenQuad(S.Name + " Flinch", layer, S.Depth - 0.01f, S.SortingOrder + 1,
                new Material(shader)
                { name = "Lens Cloud Flinch", mainTexture = Texture2D.whiteTexture });
            // Age 0 is before the peak time, so the blink starts at full BlinkPeak alpha.
            Blink(0f);
        }

        /// <summary>
        /// A camera-parented quad sized to the view at Depth, placed at the given depth and order.
        /// </summary>
        private MeshRenderer ScreenQuad(string name, int layer, float depth, int order, Material m)
        {
            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.name = name;
            var collider = quad.GetComponent<Collider>();
            // The quad never takes part in physics.
            if (collider != null) Destroy(collider);
            quad.layer = layer;
            quad.transform.SetParent(cam.transform, false);
            quad.transform.localPosition = new Vector3(0, 0, depth);
            quad.transform.localScale = new Vector3(width, height, 1f);
            var renderer = quad.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = m;
            renderer.sortingLayerName = S.SortingLayer;
            renderer.sortingOrder = order;
            return renderer;
        }

        /// <summary>
        /// a is the cloud's age in seconds: full strength until 40% of Blink, then a smooth fall to
        /// zero at Blink, where it stays. With Blink 0.5: full until 0.2 s; at 0.35 s the fade is
        /// halfway, alpha 0.5 × 0.85 = 0.425.
        /// </summary>
        private void Blink(float a)
        {
            if (blink == null) return;
            float peak = 0.4f * S.Blink;
            float shape = a < peak ? 1f : 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(peak, S.Blink, a));
            blink.sharedMaterial.color = new Color(S.Tint.r, S.Tint.g, S.Tint.b,
                Mathf.Clamp01(shape * S.BlinkPeak));
        }

        /// <summary>A see-through veil or a tunnel on a quad of its own, just behind the puffs.</summary>
        private void MakeVeil(int layer, Material dust)
        {
            // With neither set there is no veil; when both are set the tunnel is made.
            if (S.SeeThrough <= 0f && S.Tunnel <= 0f) return;
            var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.name = S.Name + " Veil";
            var collider = quad.GetComponent<Collider>();
            if (collider != null) Destroy(collider);
            quad.layer = layer;
            // Parented to the cloud, not the camera, so it follows the centre with the puffs.
            quad.transform.SetParent(transform, false);
            quad.transform.localPosition = new Vector3(0, 0, 0.005f);
            // A see-through veil is 1.6 × VeilSize view heights across: 1.04 with the default
            // 0.65.
            veilAcross = S.Tunnel > 0f ? TunnelCover * height : S.VeilSize * 1.6f * height;
            quad.transform.localScale = new Vector3(veilAcross, veilAcross, 1f);
            veil = quad.GetComponent<MeshRenderer>();
            // Uses the puff material's shader, so the veil blends as the puffs do.
            veilMaterial = new Material(dust.shader) { name = "Lens Cloud Veil" };
            veilMaterial.mainTexture = S.Tunnel > 0f ? TunnelGradient() : Gradient();
            veil.sharedMaterial = veilMaterial;
            veil.sortingLayerName = S.SortingLayer;
            veil.sortingOrder = S.SortingOrder - 1;
            // Starts transparent at full size and unsunk.
            Veil(0f, 1f, 0f);
        }

        /// <summary>The veil: see-through in the clear gap, the cloud's own falloff past it, faded out at the rim.</summary>
        private Texture2D Gradient()
        {
            // Each pixel's reach is its distance from the quad's centre in world units. Inside the
            // clear radius the cover is 1 − SeeThrough (0.3 at SeeThrough 0.7), between one and
            // two clear radii it blends smoothly into the cloud's falloff, and from 40% of the rim
            // out it fades to nothing.
            const int N = 128;
            var texture = new Texture2D(N, N, TextureFormat.RGBA32, false) { name = "Lens Cloud Veil" };
            texture.wrapMode = TextureWrapMode.Clamp;
            float rim = veilAcross * 0.5f;
            // The floor keeps the blend's range from collapsing when ClearRadius is 0.
            float clear = Mathf.Max(0.001f, S.ClearRadius * height);
            var pixels = new Color32[N * N];
            for (int j = 0; j < N; j++)
                for (int i = 0; i < N; i++)
                {
                    float reach = new Vector2((i + 0.5f) / N - 0.5f, (j + 0.5f) / N - 0.5f).magnitude * veilAcross;
                    // Matches the puffs' falloff: VeilOpacity at the middle, VeilOpacity × Falloff
                    // from half the view's height outwards.
                    float cloud = S.VeilOpacity * Mathf.Lerp(1f, S.Falloff, Mathf.Clamp01(reach / (0.5f * height)));
                    float cover = Mathf.Lerp(1f - S.SeeThrough, cloud,
                        Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(clear, 2f * clear, reach)));
                    float fade = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.4f * rim, rim, reach));
                    pixels[j * N + i] = new Color(1f, 1f, 1f, Mathf.Clamp01(cover * fade));
                }
            texture.SetPixels32(pixels);
            // Uploads the pixels and drops the CPU copy, so the texture can't be read back later.
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>The tunnel: clear inside a ragged opening, solid outside it.</summary>
        private Texture2D TunnelGradient()
        {
            // The fixed seed gives the same ragged outline every time.
            const int N = 512;
            var r = new System.Random(5);
            float[] lobe = new float[TunnelLobes];
            for (int i = 0; i < TunnelLobes; i++) lobe[i] = (float)r.NextDouble() * 2f - 1f;
            var texture = new Texture2D(N, N, TextureFormat.RGBA32, false) { name = "Lens Cloud Tunnel" };
            texture.wrapMode = TextureWrapMode.Clamp;
            // The opening's radius in world units; the floor keeps the ramp from collapsing at
            // tiny settings.
            float open = Mathf.Max(0.01f, S.Tunnel * height);
            var pixels = new Color32[N * N];
            for (int j = 0; j < N; j++)
                for (int i = 0; i < N; i++)
                {
                    float dx = (i + 0.5f) / N - 0.5f;
                    float dy = (j + 0.5f) / N - 0.5f;
                    float reach = new Vector2(dx, dy).magnitude * veilAcross;
                    // Maps the pixel's direction onto 0 to 11, one unit per lobe; adding 1 and
                    // taking % 1 turns Atan2's half turns either way into 0 to 1.
                    float angle = (Mathf.Atan2(dy, dx) / (2f * Mathf.PI) + 1f) % 1f * TunnelLobes;
                    int b = (int)angle;
                    // The last lobe blends into the first, so the outline closes.
                    float rag = Mathf.Lerp(lobe[b], lobe[(b + 1) % TunnelLobes], Mathf.SmoothStep(0f, 1f, angle - b));
                    float edge = open * (1f + TunnelRag * rag);
                    // Clear up to the edge, ramping smoothly to VeilOpacity at 1.5 times the edge
                    // and staying there.
                    float cover = S.VeilOpacity * Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(edge, edge * 1.5f, reach));
                    pixels[j * N + i] = new Color(1f, 1f, 1f, cover);
                }
            texture.SetPixels32(pixels);
            texture.Apply(false, true);
            return texture;
        }

        /// <summary>
        /// a is the alpha, grow multiplies the full side, and sink lowers the quad within the
        /// cloud; the tint's own alpha is not used.
        /// </summary>
        private void Veil(float a, float grow, float sink)
        {
            if (veil == null) return;
            veil.sharedMaterial.color = new Color(S.Tint.r, S.Tint.g, S.Tint.b, Mathf.Clamp01(a));
            veil.transform.localScale = new Vector3(veilAcross * grow, veilAcross * grow, 1f);
            veil.transform.localPosition = new Vector3(0f, -sink, 0.005f);
        }

        /// <summary>
        /// The grime tint's own alpha is not used; GrimeOpacity caps it instead.
        /// </summary>
        private void Grime(float a)
        {
            if (grime != null)
                grime.sharedMaterial.color = new Color(S.GrimeTint.r, S.GrimeTint.g, S.GrimeTint.b,
                    Mathf.Clamp01(a * S.GrimeOpacity));
        }

        /// <summary>A look's material, made once and kept by name.</summary>
        private static Material Look(string name)
        {
            // The null test makes a cached material that has since been destroyed get rebuilt,
            // since Unity's destroyed objects compare equal to null.
            if (looks.TryGetValue(name, out var found) && found != null) return found;
            var texture = name == GritLook ? Grain() : Spray.FindMaterial(name)?.mainTexture;
            var shader = Shader.Find("Sprites/Default");
            // Nothing is cached on failure, so a later call tries again.
            if (texture == null || shader == null) return null;
            var material = new Material(shader) { name = "Lens Cloud " + name, mainTexture = texture };
            looks[name] = material;
            return material;
        }

        /// <summary>A soft blob with a ragged edge of nine lobes, a little lighter towards that edge.</summary>
        private static Texture2D Grain()
        {
            // Reach is 1 at the middle of each side of the 64-pixel square. Nine random petal
            // radii from 0.55 to 1 are blended linearly around the circle; alpha falls from 1 to 0
            // over one pixel at that edge (N × 0.5 turns reach into pixels), and brightness rises
            // from 0.8 at the middle to 1 at the edge.
            if (grain != null) return grain;
            const int N = 64;
            // The fixed seed gives the same blob every time.
            var r = new System.Random(7);
            float[] petal = new float[9];
            for (int i = 0; i < 9; i++) petal[i] = 0.55f + 0.45f * (float)r.NextDouble();
            var pixels = new Color32[N * N];
            for (int j = 0; j < N; j++)
                for (int i = 0; i < N; i++)
                {
                    float dx = (i + 0.5f) / N - 0.5f;
                    float dy = (j + 0.5f) / N - 0.5f;
                    float reach = 2f * Mathf.Sqrt(dx * dx + dy * dy);
                    float angle = (Mathf.Atan2(dy, dx) / (2f * Mathf.PI) + 1f) % 1f * 9;
                    int b = (int)angle;
                    float edge = Mathf.Lerp(petal[b], petal[(b + 1) % 9], angle - b);
                    float alpha = Mathf.Clamp01((edge - reach) * N * 0.5f);
                    float light = Mathf.Lerp(0.8f, 1f, Mathf.Clamp01(reach / edge));
                    pixels[j * N + i] = new Color(light, light, light, alpha);
                }
            grain = new Texture2D(N, N, TextureFormat.RGBA32, false) { name = "Lens Grit" };
            grain.wrapMode = TextureWrapMode.Clamp;
            grain.SetPixels32(pixels);
            grain.Apply(false, true);
            return grain;
        }

        /// <summary>
        /// Small white specks over the view, thicker towards its edges and corners.
        /// </summary>
        private static Texture2D Speckle()
        {
            // Each of 2600 random spots is kept with a chance that rises from 5% within 0.25 of
            // the middle to certain beyond 0.85, so specks crowd the edges and corners.
            if (speckle != null) return speckle;
            const int W = 512, H = 288;
            var r = new System.Random(11);
            var pixels = new Color32[W * H];
            for (int n = 0; n < 2600; n++)
            {
                float x = (float)r.NextDouble(), y = (float)r.NextDouble();
                float toCorner = new Vector2((x - 0.5f) * 1.78f, y - 0.5f).magnitude;
                if (r.NextDouble() > Mathf.SmoothStep(0.05f, 1f, Mathf.InverseLerp(0.25f, 0.85f, toCorner))) continue;
                int centreX = (int)(x * W), centreY = (int)(y * H);
                // A disc of radius 1 to 4 pixels and alpha 150 to 254; later specks overwrite
                // earlier ones.
                int radius = 1 + r.Next(4);
                byte alpha = (byte)(150 + r.Next(105));
                for (int dy = -radius; dy <= radius; dy++)
                    for (int dx = -radius; dx <= radius; dx++)
                    {
                        // Dropping a random rim pixel now and then keeps the discs from being
                        // perfectly round.
                        if (dx * dx + dy * dy > radius * radius - r.Next(2)) continue;
                        int px = centreX + dx, py = centreY + dy;
                        // Parts of a speck past the texture's edges are clipped.
                        if (px < 0 || px >= W || py < 0 || py >= H) continue;
                        pixels[py * W + px] = new Color32(255, 255, 255, alpha);
                    }
            }
            speckle = new Texture2D(W, H, TextureFormat.RGBA32, false) { name = "Lens Speckle" };
            speckle.wrapMode = TextureWrapMode.Clamp;
            speckle.SetPixels32(pixels);
            speckle.Apply(false, true);
            return speckle;
        }

        private void Build(Material material)
        {
            ps = gameObject.AddComponent<ParticleSystem>();
            // Clears whatever the new system starts with before it is set up by hand.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // With a veil or tunnel the heavy middle puffs are left out and ordinary puffs are
            // kept off the clear gap.
            bool veiled = S.SeeThrough > 0f || S.Tunnel > 0f;
            int veilPuffs = veiled ? 0 : S.Veil;
            int total = S.Puffs + veilPuffs;

            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;  // spread and swirl move it as one
            // LateUpdate also resets each puff's remaining lifetime every frame.
            main.startLifetime = 60f;                       // nothing expires before the cloud is told to
            main.startSpeed = 0f;
            main.gravityModifier = 0f;
            // Capacity equals the puff count, so GetParticles never returns more puffs than the
            // per-puff arrays hold.
            main.maxParticles = total;
            main.scalingMode = ParticleSystemScalingMode.Local;
            var emission = ps.emission;
            // Emission and shape are off: every puff comes from Emit below.
            emission.enabled = false;
            var shape = ps.shape;
            shape.enabled = false;

            var renderer = GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sortingLayerName = S.SortingLayer;
            renderer.sortingOrder = S.SortingOrder;
            renderer.maxParticleSize = 5f;

            home = new Vector2[total]; size = new float[total]; alpha = new float[total]; turn = new float[total];
            ps.Play();
            for (int i = 0; i < total; i++)
            {
                // The first veilPuffs indices are the heavy puffs.
                bool heavy = i < veilPuffs;
                // Gaussian is standard normal, so ordinary puffs scatter with a spread of Spread ×
                // height (0.2 heights by default) and heavy ones at a quarter of it.
                var at = heavy ? Gaussian() * (S.Spread * 0.25f * height) : Gaussian() * (S.Spread * height);
                float reach = Mathf.Clamp01(at.magnitude / (0.5f * height));     // 1 at half the height, 0 at the middle
                size[i] = (heavy ? S.VeilSize
                    : S.Size * (1f + Random.Range(-S.SizeSpread, S.SizeSpread)) * Mathf.Lerp(1.2f, 0.7f, reach)) * height;
                if (veiled && !heavy) KeepOut(ref at, ref size[i]);

                home[i] = at;
                // With the defaults: 0.9 at the middle, 0.9 × 0.25 = 0.225 at half the height.
                alpha[i] = heavy ? S.VeilOpacity
                    : S.Opacity * Mathf.Lerp(1f, S.Falloff, reach);
                // not symmetric: every other puff turns back, and slower
                turn[i] = (i % 2 == 0 ? 1f : -0.6f) * S.Swirl * Random.Range(0.6f, 1.4f);
                // Emitted at PopFrom size and zero alpha; LateUpdate sets them from the first
                // frame.
                ps.Emit(new ParticleSystem.EmitParams
                {
                    position = at, startSize = size[i] * S.PopFrom, startColor = Colour(0, i),
                    rotation = Random.Range(0f, 360f), startLifetime = 60f, applyShapeToPosition = false,
                }, 1);
            }
            puffs = new ParticleSystem.Particle[total];
            born = Time.time;
        }

        /// <summary>Keep a puff off the veil's clear gap around the middle: it shrinks to the largest puff
        /// that fits past the gap, or is pushed just beyond the gap's edge and made small.</summary>
        private void KeepOut(ref Vector2 at, ref float puff)
        {
            // Treats a puff as reaching 0.45 of its size from its centre. With ClearRadius 0.1 the
            // gap is 0.1 and the margin 0.04 heights: a 0.3 puff 0.3 out keeps its size, 0.2 out
            // it shrinks to 0.1 / 0.45 ≈ 0.22, and 0.12 out it moves to 0.14 and shrinks to about
            // 0.089.
            float clear = S.ClearRadius * height;
            float gap = 0.04f * height;
            float reach = at.magnitude;
            if (reach - 0.45f * puff >= clear) return;      // nothing of this puff is ever drawn in the gap
            if (reach - clear >= gap)
            {
                puff = (reach - clear) / 0.45f;             // the largest puff that fits past the gap, same way
                return;
            }
            // A puff at the exact middle has no direction and is pushed straight up.
            at = (reach > 0.0001f ? at / reach : Vector2.up) * (clear + gap);
            puff = gap / 0.45f;
        }

        /// <summary>
        /// Scales the puff's own opacity by the presence a; the tint's own alpha is not used.
        /// </summary>
        private Color32 Colour(float a, int i) => new Color(S.Tint.r, S.Tint.g, S.Tint.b, Mathf.Clamp01(a * alpha[i]));

        /// <summary>
        /// Box–Muller: two independent standard normal values; the floor on u keeps the log finite
        /// and caps r at about 4.29.
        /// </summary>
        private static Vector2 Gaussian()
        {
            float u = Mathf.Max(1e-4f, Random.value), v = Random.value;
            float r = Mathf.Sqrt(-2f * Mathf.Log(u));
            return new Vector2(r * Mathf.Cos(2f * Mathf.PI * v), r * Mathf.Sin(2f * Mathf.PI * v));
        }

        private void LateUpdate()
        {
            // With the defaults In ends at 0.15 s, Hold at 0.6 s and the cloud is gone at 2.0 s.
            float age = Time.time - born, inEnd = S.In, holdEnd = S.In + S.Hold, gone = holdEnd + S.Out;
            // The second test catches an owner that was given and has since been destroyed:
            // Unity's == reports it null while the reference is still set. Without an owner only
            // the timeline ends the cloud.
            if (age >= gone || (owner == null && !ReferenceEquals(owner, null)))
            {
                // A newer cloud may already have replaced this one in showing.
                if (showing == this) showing = null;
                if (grime != null) { Destroy(grime.sharedMaterial); Destroy(grime.gameObject); }
                if (blink != null) { Destroy(blink.sharedMaterial); Destroy(blink.gameObject); }
                Destroy(gameObject);
                return;
            }

            Blink(age);
            float presence, scale = 1f, shrink = 0f;
            if (age < inEnd)
            {
                // The floor avoids dividing by zero when In is 0.
                float t = age / Mathf.Max(0.001f, S.In);
                presence = t;
                // Halfway through In, sin(π/4) ≈ 0.71, so scale is 0.6 + 0.4 × 0.71 ≈ 0.88.
                scale = Mathf.Lerp(S.PopFrom, 1f, Mathf.Sin(t * Mathf.PI / 2f));   // snaps out hard, then settles
            }
            else if (age < holdEnd) presence = 1f;
            else
            {
                float t = (age - holdEnd) / Mathf.Max(0.001f, S.Out);
                shrink = t;
                // Halfway through Out with the defaults (0.7 s in): presence 0.5, puffs 1.125
                // times their size and 1.175 times farther out, and the cloud sunk 0.12 × 0.25 =
                // 0.03 heights.
                presence = 1f - t * t * (3f - 2f * t);                             // holds, then lifts off slowly
                scale = 1f + 0.25f * t;
            }

            // Exponential smoothing scaled by frame time, so the follow speed doesn't depend on
            // frame rate.
            if (S.Centre != null)
                transform.localPosition = Vector3.Lerp(transform.localPosition, CentreAt(),
                    1f - Mathf.Exp(-S.CentreFollow * Time.deltaTime));
            Grime(presence);
            float grow = scale;
            if (S.Tunnel > 0f)
            {
                // At least 1, so the tunnel never closes past its set opening: with 4 it starts
                // four times wide, narrows on a sine ease during In and widens again along t
                // squared during Out.
                float open = Mathf.Max(1f, S.TunnelOpen);
                grow = age < inEnd ? Mathf.Lerp(open, 1f, Mathf.Sin(age / Mathf.Max(0.001f, S.In) * Mathf.PI / 2f))
                    : age < holdEnd ? 1f : Mathf.Lerp(1f, open, shrink * shrink);
            }
            // The tunnel stays fully opaque through In and Hold and follows presence only during
            // Out; it doesn't sink, while the see-through veil sinks with the puffs.
            Veil(S.Tunnel > 0f ? Mathf.Max(presence, age < holdEnd ? 1f : 0f) : presence, grow,
                S.Tunnel > 0f ? 0f : S.Sink * height * shrink * shrink);
            int drawn = ps.GetParticles(puffs);
            for (int i = 0; i < drawn && i < home.Length; i++)
            {
                float spin = turn[i] * age;
                // Rotates the home offset by spin degrees about the view axis, pushes it out by
                // SpreadOut and lowers it by the sink.
                Vector2 where = (Vector2)(Quaternion.Euler(0f, 0f, spin) * (Vector3)home[i])
                    * (1f + S.SpreadOut * shrink) + Vector2.down * (S.Sink * height * shrink * shrink);
                puffs[i].position = where;
                puffs[i].startSize = size[i] * scale;
                puffs[i].startColor = Colour(presence, i);
                puffs[i].remainingLifetime = 60f;
            }
            ps.SetParticles(puffs, drawn);
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            // Every scene unload removes the cloud.
            Kit.OnSceneUnloaded(_ => ClearAll());
            Kit.OnTeardown("lens clouds", () =>
            {
                ClearAll();
                // Only here are the cached materials and shared textures destroyed; hooked is
                // reset so the next Throw registers again.
                foreach (var material in looks.Values) Kit.DestroyMade(material);
                looks.Clear();
                Kit.DestroyMade(grain); Kit.DestroyMade(speckle);
                speckle = null;
                grain = null;
                hooked = false;
            });
        }

        private void OnDestroy()
        {
            // Runs for both LateUpdate's and ClearAll's destroy. The veil quad goes as a child,
            // but its material and generated texture belong to this cloud alone and are destroyed
            // here.
            if (showing == this) showing = null;
            if (grime != null) { Destroy(grime.sharedMaterial); Destroy(grime.gameObject); }   // not a child: it is parented to the camera
            if (blink != null) { Destroy(blink.sharedMaterial); Destroy(blink.gameObject); }
            if (veilMaterial != null)
            {
                Destroy(veilMaterial.mainTexture);
                Destroy(veilMaterial);
            }
        }
    }
}
