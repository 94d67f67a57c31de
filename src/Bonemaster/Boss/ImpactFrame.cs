/*
 * Stages an impact frame by copying pieces of a held scene in front of the camera, lifting
 * k.Self's and the hero's renderers onto that scene's sorting layer, and adding silhouette twins,
 * rim copies and optional bars. Begin builds everything as local lists that its local functions
 * capture, then publishes those functions through the one static State. Until then, and after End,
 * Light, White, Dark and CatchBones do nothing. A coroutine keeps new bone sprites caught and the
 * rims and copies following their bodies and the camera each frame. End clears the hooks, destroys
 * streaks that Blow tied to the frame, then runs the captured restore; Begin calls End first, so
 * only one frame is live.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BossKit.World;
using BossKit.Fight;

namespace Bonemaster.Boss;

/// <summary>
/// An impact frame borrowed from the heart death scene: its blanker and haze copied in front
/// of the camera, the fight's bones and the hero lifted onto the blanker's sorting layer and
/// drawn as flat silhouettes, with outline rims or letterbox bars if asked for.
/// <c>Light()</c>, <c>White()</c> and <c>Dark()</c> swap the colours; <c>Blow()</c> draws the
/// heart death's burst, slash streak and sound once at a spot.
/// </summary>
internal static class ImpactFrame
{
    /// <summary>
    /// Paths looked up under the held scene's root.
    /// </summary>
    private const string Blanker = "Black Blanker";
    private const string LightBlanker = "White Blanker";
    private const string Haze = "haze2 (1)";

    private const string Figure = "Hornet";
    /// <summary>
    /// Sorting orders on the blanker's layer, drawn low to high: blanker 20, haze 21, darkened
    /// extras 25, bone rims 29, bones 30, floored blanker 31, hero rims 32, hero 33, blow 34, bars
    /// 40. The floored blanker at 31 therefore hides bones below the floor but not the hero or its
    /// rims.
    /// </summary>
    private const int BlankerOrder = 20;
    private const int HazeOrder = 21;
    private const int BurstOrder = 25;
    private const int RimOrder = 29;
    private const int BoneOrder = 30;
    private const int FloorOrder = 31;
    private const int FigureRimOrder = 32;
    private const int FigureOrder = 33;
    private const int BarOrder = 40;
    /// <summary>
    /// Copies per outline ring, spaced evenly at 360 / 8 = 45 degrees apart.
    /// </summary>
    private const int Rim = 8;

    private const string Cut = "initial cut";
    private const string HitBurst = "ThreadedEnemy Hit Pt (4)";
    private const string Haze2 = "haze2";
    private const string DeathSlash = "death_slash";
    private const string Slash = "Audio Player Slash";

    private const int BlowOrder = 34;
    /// <summary>
    /// Lifetimes in seconds of the burst, the untied streak and the sound copy.
    /// </summary>
    private const float BlowLife = 0.5f;
    /// <summary>
    /// Degrees about the z axis applied to the streak copy.
    /// </summary>
    private const float StreakTurn = 90f;
    private const float StreakLife = 0.2f;
    private const float SlashLife = 4f;

    /// <summary>
    /// The live frame's hooks; every delegate is null while no frame is up. Blow takes a non-null
    /// Restore as the sign that a frame is up.
    /// </summary>
    private sealed class State
    {
        public System.Action Restore;
        public System.Action Catch;
        public System.Action<IEnumerable<GameObject>> Dark;
        public System.Action<Color, Color> Paint;
        public Color Light;
        /// <summary>
        /// Streak copies made while a frame is up; End destroys them, not a timer.
        /// </summary>
        public readonly List<GameObject> Tied = new List<GameObject>();
    }

    /// <summary>
    /// A single shared instance, so a second Begin must undo the first through End.
    /// </summary>
    private static readonly State now = new State();
    /// <summary>
    /// Ground colour used when the light blanker or its renderer is missing.
    /// </summary>
    private static readonly Color LightGrey = new Color(0.8019f, 0.8019f, 0.8019f, 1f);

    /// <summary>Gives silhouettes to the bone sprites that turned up since the last look.</summary>
    public static void CatchBones() => now.Catch?.Invoke();

    /// <summary>
    /// The dark colours: grounds black, the figure white; the given objects' renderers are
    /// lifted onto the frame's sorting layer.
    /// </summary>
    public static void Dark(IEnumerable<GameObject> lift) => now.Dark?.Invoke(lift);

    /// <summary>
    /// The starting colours: grounds in the light blanker's colour, the figure black.
    /// </summary>
    public static void Light() => now.Paint?.Invoke(now.Light, Color.black);

    /// <summary>
    /// All white: grounds and figure alike.
    /// </summary>
    public static void White() => now.Paint?.Invoke(Color.white, Color.white);

    /// <summary>
    /// The heart death's burst, slash streak and slash sound at the caster's spot, once, each
    /// as its flag says and as far as the scene holds it. While a frame is up the streak is
    /// tied to it and goes with it.
    /// </summary>
    public static void Blow(Vector3 at, bool burst, bool streak, bool sound)
    {
        // The scene is looked up on each call, so Blow works whether or not a frame is up.
        GameObject scene = Borrow.Get<GameObject>("Memory Heart Death");
        if (scene == null || (!burst && !streak && !sound))
        {
            return; // The scene is gone, or nothing to blow.
        }
        // With no blanker renderer the copies fall back to sorting layer ID 0, Unity's default
        // layer.
        int layer = scene.transform.Find(Blanker)?.GetComponent<SpriteRenderer>()?.sortingLayerID ?? 0;
        Transform cut = scene.transform.Find(Cut);
        // Found by full path; it must be the same child that the name check below keeps in the
        // copy.
        Transform burstPoint = scene.transform.Find("initial cut/ThreadedEnemy Hit Pt (4)");
        if (burst && cut != null && burstPoint != null)
        {
            // The whole cut at its world scale, placed so that its hit burst lands on the
            // caster's spot; every other child and the burst's haze come off.
            GameObject copy = Object.Instantiate(cut.gameObject);
            copy.name = "Impact initial cut";
            // The copy sits at the root, so its local scale is its world scale and it matches the
            // source's size.
            copy.transform.localScale = cut.lossyScale;
            // Example: if the burst sits 1.5 right of and 0.5 above the cut's pivot and the spot
            // is (10, 2), the pivot goes to (8.5, 1.5) and the burst lands on (10, 2).
            Vector3 lag = burstPoint.position - cut.position; // Where the burst sits against the pivot.
            copy.transform.position = new Vector3(at.x - lag.x, at.y - lag.y, 0f);
            // Destroy is deferred to the end of the frame, so removing children while walking them
            // does not upset the loop.
            foreach (Transform piece in copy.transform)
            {
                if (piece.name != HitBurst)
                {
                    Object.Destroy(piece.gameObject);
                    continue;
                }
                Transform haze = piece.Find(Haze2);
                if (haze != null)
                {
                    Object.Destroy(haze.gameObject);
                }
            }
            // The true flag includes inactive renderers, so pieces that are off in the scene are
            // re-sorted too.
            foreach (Renderer drawn in copy.GetComponentsInChildren<Renderer>(true))
            {
                drawn.sortingLayerID = layer;
                drawn.sortingOrder = BlowOrder; // Above the figure, under the bars.
            }
            copy.SetActive(true);
            // Gathered after activation, so only active systems are started; Play(false) starts
            // just the one system, as each child system comes up in the loop on its own.
            foreach (ParticleSystem blast in copy.GetComponentsInChildren<ParticleSystem>())
            {
                if (!blast.isPlaying)
                {
                    blast.Play(false);
                }
            }
            // Removed after BlowLife, 0.5 s, whether or not the particles have finished.
            Object.Destroy(copy, BlowLife);
        }
        else if (burst)
        {
            // A missing cut only warns; the streak and the sound still go ahead.
            BonemasterPlugin.Log.LogWarning("impact frame: the heart death's initial cut is not to hand; no burst drawn");
        }
        if (streak)
        {
            Transform slash = scene.transform.Find(DeathSlash);
            if (slash != null)
            {
                GameObject copy = Object.Instantiate(slash.gameObject);
                copy.name = "Impact death_slash";
                copy.transform.localScale = slash.lossyScale;
                copy.transform.SetPositionAndRotation(new Vector3(at.x, at.y, 0f), Quaternion.Euler(0f, 0f, StreakTurn));
                foreach (Renderer drawn in copy.GetComponentsInChildren<Renderer>(true))
                {
                    drawn.sortingLayerID = layer;
                    drawn.sortingOrder = BlowOrder;
                }
                // With every animator off, nothing drives the copy, and it stays as it was copied.
                foreach (Animator animator in copy.GetComponentsInChildren<Animator>(true))
                {
                    animator.enabled = false;
                }
                copy.SetActive(true);
                // While a frame is up the streak lasts until End; otherwise it is removed after
                // StreakLife, 0.2 s.
                if (now.Restore != null)
                {
                    now.Tied.Add(copy);
                }
                else
                {
                    Object.Destroy(copy, StreakLife);
                }
            }
        }
        if (sound)
        {
            Transform player = scene.transform.Find(Slash);
            if (player != null)
            {
                // The sound copy is only placed and timed; its sorting is left alone.
                GameObject copy = Object.Instantiate(player.gameObject);
                copy.name = "Impact Audio Player Slash";
                copy.transform.position = new Vector3(at.x, at.y, 0f);
                copy.SetActive(true);
                Object.Destroy(copy, SlashLife);
            }
        }
    }

    /// <summary>
    /// The impact frame down: the tied streaks destroyed, then the frame's own restore run,
    /// which puts the renderers and tints back and destroys the copies.
    /// </summary>
    public static void End()
    {
        // Taking the hook into a local lets every field be cleared before any undoing runs, so a
        // repeat End, such as the one Begin makes with no frame up, only clears.
        System.Action restore = now.Restore;
        now.Restore = null; // Cleared at once, the reverse being run below by us only.
        now.Catch = null;
        now.Dark = null;
        now.Paint = null;
        // Null checks cover streaks already destroyed elsewhere.
        foreach (GameObject kept in now.Tied)
        {
            if (kept != null)
            {
                Object.Destroy(kept);
            }
        }
        now.Tied.Clear();
        // The restore clears the ticker's up flag, so the coroutine ends on its next frame.
        restore?.Invoke();
    }

    /// <summary>Every piece from the held scene, and the ticker.</summary>
    public static bool Begin(Kit k, Borders borders, float width, float bar)
    {
        // Any earlier frame is torn down first, so state from two frames never mixes.
        End();
        GameObject scene = Borrow.Get<GameObject>("Memory Heart Death");
        Transform camera = GameCameras.instance != null && GameCameras.instance.mainCamera != null ? GameCameras.instance.mainCamera.transform : null;
        SpriteRenderer backing = scene != null ? scene.transform.Find(Blanker)?.GetComponent<SpriteRenderer>() : null;
        // Returns false having built nothing; the hooks stay null, so the colour calls have no
        // effect.
        if (backing == null || camera == null)
        {
            BonemasterPlugin.Log.LogWarning("impact frame: the heart death's blanker is not to hand; no impact frame");
            return false;
        }
        // Values the local functions capture.
        var frame = new
        {
            scene,
            camera,
            layer = backing.sortingLayerID,
            light = scene.transform.Find(LightBlanker)?.GetComponent<SpriteRenderer>()?.color ?? LightGrey,
        };
        // Ground renderers that Paint recolours.
        var grounds = new List<SpriteRenderer>();

        // The scene's pieces copied in front of the camera, keeping their offset from it; the
        // floored copy has its top edge pinned to the arena's floor instead.
        float floor = k.Arena is Arena arena ? arena.Floor : k.Self.transform.position.y;
        // Each copy with its offset from the camera; for anchored entries lag.y is a world height
        // rather than an offset.
        var made = new List<(GameObject spare, Vector2 lag, bool anchored)>();
        // Copies a piece to the root at world scale and takes its local position as its camera
        // offset. It puts the copy on the frame's layer at the given order, starts grounds in the
        // light colour, and places the copy at once, so it never shows at the scene's spot.
        void CopyPiece(string path, int order, bool ground, bool floored = false)
        {
            Transform held = scene.transform.Find(path);
            GameObject copy = Object.Instantiate(held.gameObject);
            copy.name = "Impact " + path;
            copy.transform.localScale = held.lossyScale;
            Vector2 lag = held.localPosition;
            SpriteRenderer piece = copy.GetComponent<SpriteRenderer>();
            if (piece != null)
            {
                piece.sortingLayerID = frame.layer;
                piece.sortingOrder = order;
                if (ground)
                {
                    piece.color = frame.light;
                    grounds.Add(piece); // Recoloured with each colour swap.
                }
                if (floored && piece.sprite != null)
                {
                    // The sprite's top edge is (centre.y + extents.y) times the y scale above the
                    // pivot. Example: with floor -4, centre 0, extent 5 and scale 2, the top is 10
                    // above, so the pivot goes to -14 and the top lands on -4.
                    lag.y = floor - (piece.sprite.bounds.center.y + piece.sprite.bounds.extents.y) * held.lossyScale.y;
                }
            }
            made.Add((copy, lag, floored));
            copy.transform.position = CameraSpot(made[made.Count - 1]);
            copy.SetActive(true);
        }

        // X always follows the camera, and y does unless the entry is anchored. Example: with the
        // camera at (12, 3), lag (0.5, -1) gives (12.5, 2, 0), and an anchored lag.y of -14 gives
        // (12.5, -14, 0).
        Vector3 CameraSpot((GameObject spare, Vector2 lag, bool anchored) spot) => new Vector3(camera.position.x + spot.lag.x, spot.anchored ? spot.lag.y : camera.position.y + spot.lag.y, 0f);

        // The blanker is copied twice: once behind everything as the backdrop, and once floored
        // above the bones.
        CopyPiece(Blanker, BlankerOrder, true);
        if (scene.transform.Find(Haze) != null)
        {
            CopyPiece(Haze, HazeOrder, false);
        }
        CopyPiece(Blanker, FloorOrder, true, floored: true); // Covers everything below the floor.

        // Letterbox bars, top and bottom, each a copy of the blanker stretched to the bar's height.
        var bars = new List<SpriteRenderer>();
        Camera mainCamera = GameCameras.instance != null ? GameCameras.instance.mainCamera : null;
        if (borders == Borders.Bars && mainCamera != null && backing.sprite != null)
        {
            // Half the visible height: the orthographic size, or for a perspective camera the
            // distance to z = 0 times tan of half the field of view. Example: z = -10 and 60
            // degrees give 10 × tan 30° ≈ 5.77.
            float halfScreen = mainCamera.orthographic ? mainCamera.orthographicSize : Mathf.Abs(frame.camera.position.z) * Mathf.Tan(0.5f * mainCamera.fieldOfView * Mathf.Deg2Rad);
            // Each bar takes a fraction of the full height, clamped to 0..1. Example: halfScreen 5
            // and bar 0.1 give a bar 1 high.
            float height = 2f * halfScreen * Mathf.Clamp01(bar);
            Transform blanker = frame.scene.transform.Find(Blanker);
            Bounds area = backing.sprite.bounds;
            // A sign of 1 places the top bar and -1 the bottom one.
            foreach (float sign in new[] { 1f, -1f })
            {
                GameObject strip = Object.Instantiate(blanker.gameObject);
                strip.name = "Impact Bar";
                // The y scale that makes the sprite as tall as the bar; the 0.01 floor avoids
                // dividing by zero. Example: a sprite 2 high and a bar 1 high give 0.5.
                float ratio = height / Mathf.Max(0.01f, area.size.y);
                strip.transform.localScale = new Vector3(blanker.lossyScale.x, ratio, blanker.lossyScale.z);
                var shade = strip.GetComponent<SpriteRenderer>();
                shade.sortingLayerID = frame.layer;
                shade.sortingOrder = BarOrder;
                shade.color = Color.black;
                bars.Add(shade);
                // The bar's centre sits at ±(halfScreen − height / 2) from the camera, corrected
                // for the sprite's own centre offset. Example: halfScreen 5 and height 1 centre
                // the top bar 4.5 up, so it spans 4 to 5.
                made.Add((strip, new Vector2(blanker.localPosition.x, sign * (halfScreen - 0.5f * height) - area.center.y * ratio), false));
                strip.transform.position = CameraSpot(made[made.Count - 1]);
                strip.SetActive(true);
            }
        }

        // The fight's figure and the hero lifted onto the blanker's sorting layer, their
        // tints kept for the restore.
        var lifted = new Dictionary<Renderer, (int layer, int order)>();
        // Original SpriteFlash mix colour and amount, put back by the restore.
        var mixed = new List<(SpriteFlash copy, Color colour, float amount)>();
        HeroController hero = HeroController.instance;
        // The hero entry is null without a HeroController instance and is skipped.
        foreach (GameObject body in new[] { k.Self, hero != null ? hero.gameObject : null })
        {
            if (body == null)
            {
                continue;
            }
            var mesh = body.GetComponent<MeshRenderer>();
            if (mesh != null)
            {
                lifted[mesh] = (mesh.sortingLayerID, mesh.sortingOrder);
                mesh.sortingLayerID = frame.layer;
                // k.Self draws at 30 with its bones and the hero at 33, above the floored blanker.
                mesh.sortingOrder = body == k.Self ? BoneOrder : FigureOrder;
                var tinted = body.GetComponent<SpriteFlash>();
                if (tinted != null)
                {
                    mixed.Add((tinted, tinted.ExtraMixColor, tinted.ExtraMixAmount));
                }
            }
        }

        // The scene's white silhouette material, and a black copy of it; the frame opens
        // light, so the silhouettes start black.
        Material white = scene.transform.Find(Figure)?.GetComponent<SpriteRenderer>()?.sharedMaterial;
        Material black = null;
        if (white == null)
        {
            BonemasterPlugin.Log.LogWarning("impact frame: the heart death's White Silhouette is not to hand; the bones stay under the blanker");
        }
        else
        {
            // A copy, so changing its flash colour leaves the scene's material untouched.
            black = new Material(white)
            {
                name = "Impact Black Silhouette",
            };
            black.SetColor("_FlashColor", Color.black);
        }
        var twins = new Dictionary<SpriteRenderer, SpriteRenderer>();
        var boneRims = new List<SpriteRenderer>();
        var raised = new Dictionary<Renderer, (int layer, int order)>();
        // Null when the white material is missing; Find then makes no twins at all.
        Material drawn = black; // What the twins show; swapped with each colour swap.
        Material rimmed = white; // What the rims show; swapped with it.
        // The frame opens light, so k.Self and the hero are fully mixed to black straight away.
        Mix(Color.black);

        // Outline rims for the figure and the hero: copies of each mesh shifted around a ring,
        // drawn in the silhouette colour opposite to the figure's.
        var rims = new List<(Transform body, Transform spare, Vector3 lag, MeshRenderer drawn, Material white, Material black)>();
        // Rims need both silhouette materials.
        if (borders == Borders.Outline && white != null && black != null)
        {
            foreach (GameObject body in new[] { k.Self, hero != null ? hero.gameObject : null })
            {
                if (body == null)
                {
                    continue;
                }
                var filter = body.GetComponent<MeshFilter>();
                if (filter == null)
                {
                    continue;
                }
                var source = body.GetComponent<MeshRenderer>();
                if (source == null || source.sharedMaterial == null)
                {
                    continue;
                }
                // Each body gets its own pair of rim materials carrying its texture, so the rim
                // keeps the body's shape; the restore destroys both.
                Texture texture = source.sharedMaterial.mainTexture;
                Material rimWhite = new Material(white)
                {
                    name = "Impact Rim White",
                    mainTexture = texture,
                };
                Material rimBlack = new Material(black)
                {
                    name = "Impact Rim Black",
                    mainTexture = texture,
                };
                for (int i = 0; i < Rim; i++)
                {
                    GameObject ring = new GameObject("Impact Rim");
                    MeshFilter ringFilter = ring.AddComponent<MeshFilter>();
                    // The body's mesh is shared, not copied, so the rim draws whatever mesh the
                    // body has at that moment.
                    ringFilter.sharedMesh = filter.sharedMesh;
                    var ringDrawn = ring.AddComponent<MeshRenderer>();
                    ringDrawn.sharedMaterial = rimWhite;
                    ringDrawn.sortingLayerID = frame.layer;
                    // Each rim sits one order under its body: 29 under k.Self's 30, and 32 under
                    // the hero's 33.
                    ringDrawn.sortingOrder = body == k.Self ? RimOrder : FigureRimOrder;
                    rims.Add((body.transform, ring.transform, Around(i), ringDrawn, rimWhite, rimBlack));
                }
            }
        }
        // Placed once now, so the new rims do not show at the origin until the first tick.
        foreach (var pair in rims)
        {
            if (pair.body != null && pair.spare != null)
            {
                pair.spare.SetPositionAndRotation(pair.body.position + pair.lag, pair.body.rotation);
                pair.spare.localScale = pair.body.lossyScale;
            }
        }
        // Cleared by the restore; the ticker stops when it sees false.
        bool up = true;

        // A point on a circle of radius width at i × 45°. Example: width 0.1 gives (0.1, 0, 0) for
        // i = 0 and about (0.0707, 0.0707, 0) for i = 1.
        Vector3 Around(int i) => width * new Vector3(Mathf.Cos(Mathf.PI * 2f * i / Rim), Mathf.Sin(Mathf.PI * 2f * i / Rim), 0f);

        // An amount of 1 makes the colour replace the sprite's own colours entirely.
        void Mix(Color colour)
        {
            foreach (var tinted in mixed)
            {
                if (tinted.copy != null)
                {
                    tinted.copy.ExtraMixColor = colour;
                    tinted.copy.ExtraMixAmount = 1f;
                }
            }
        }

        // A silhouette child on a bone sprite, following it through ImpactSilhouette.
        SpriteRenderer AddTwin(SpriteRenderer bone, Vector3 local, Material material, int order)
        {
            GameObject twin = new GameObject("Impact Silhouette");
            twin.transform.SetParent(bone.transform, false);
            twin.transform.localPosition = local;
            SpriteRenderer shown = twin.AddComponent<SpriteRenderer>();
            shown.sharedMaterial = material;
            shown.sortingLayerID = frame.layer;
            shown.sortingOrder = order;
            twin.AddComponent<ImpactSilhouette>().Source = bone;
            return shown;
        }

        // Every bone sprite of the fight's props gets a twin, and with outlines its rims;
        // the frame's own silhouettes are skipped.
        void Find()
        {
            if (drawn == null || k.Self == null)
            {
                return;
            }
            foreach (Prop prop in Prop.Of(k.Self))
            {
                foreach (SpriteRenderer drawing in prop.GetComponentsInChildren<SpriteRenderer>())
                {
                    if (!twins.ContainsKey(drawing) && drawing.GetComponent<ImpactSilhouette>() == null)
                    {
                        twins[drawing] = AddTwin(drawing, Vector3.zero, drawn, BoneOrder);
                        if (borders == Borders.Outline && rimmed != null)
                        {
                            for (int i = 0; i < Rim; i++)
                            {
                                // The world offset is turned into the bone's local space once, at
                                // adoption, so the ring starts at radius width; later changes to
                                // the bone's scale scale it as well.
                                boneRims.Add(AddTwin(drawing, drawing.transform.InverseTransformVector(Around(i)), rimmed, RimOrder));
                            }
                        }
                    }
                }
            }
        }

        // The frame's reverse: the tints and sorting states back, then the twins, rims and
        // copies destroyed with the materials made for them.
        void Restore()
        {
            up = false;
            foreach (var tinted in mixed)
            {
                if (tinted.copy != null)
                {
                    tinted.copy.ExtraMixColor = tinted.colour;
                    tinted.copy.ExtraMixAmount = tinted.amount;
                }
            }
            // Null checks cover renderers destroyed while the frame was up.
            foreach (var kept in lifted)
            {
                if (kept.Key != null)
                {
                    kept.Key.sortingLayerID = kept.Value.layer;
                    kept.Key.sortingOrder = kept.Value.order;
                }
            }
            foreach (var kept in raised)
            {
                if (kept.Key != null)
                {
                    kept.Key.sortingLayerID = kept.Value.layer;
                    kept.Key.sortingOrder = kept.Value.order;
                }
            }
            foreach (SpriteRenderer drawing in twins.Values)
            {
                if (drawing != null)
                {
                    Object.Destroy(drawing.gameObject);
                }
            }
            foreach (SpriteRenderer drawing in boneRims)
            {
                if (drawing != null)
                {
                    Object.Destroy(drawing.gameObject);
                }
            }
            foreach (var kept in rims)
            {
                if (kept.spare != null)
                {
                    Object.Destroy(kept.spare.gameObject);
                }
                if (kept.white != null)
                {
                    Object.Destroy(kept.white);
                }
                if (kept.black != null)
                {
                    Object.Destroy(kept.black);
                }
            }
            // Includes the backdrop, haze, floor and bar copies.
            foreach (var kept in made)
            {
                if (kept.spare != null)
                {
                    Object.Destroy(kept.spare);
                }
            }
            // Only the black material was made here; the white one belongs to the scene.
            if (black != null)
            {
                Object.Destroy(black);
            }
        }

        // The grounds in one colour, the figure in the other; a light figure shows the white
        // silhouettes with black rims, a dark one the reverse; the bars take the figure's colour.
        void Paint(Color ground, Color figureColour)
        {
            foreach (SpriteRenderer drawing in grounds)
            {
                if (drawing != null)
                {
                    drawing.color = ground;
                }
            }
            Mix(figureColour);
            // Example: white (grayscale 1) shows white twins with black rims; black (grayscale 0)
            // shows black twins with white rims.
            bool light = figureColour.grayscale > 0.5f;
            drawn = light ? white : black;
            rimmed = light ? black : white;
            foreach (SpriteRenderer drawing in twins.Values)
            {
                if (drawing != null)
                {
                    drawing.sharedMaterial = drawn;
                }
            }
            foreach (SpriteRenderer drawing in boneRims)
            {
                if (drawing != null)
                {
                    drawing.sharedMaterial = rimmed;
                }
            }
            foreach (var pair in rims)
            {
                if (pair.drawn != null)
                {
                    // Body rims switch between their own textured pair rather than the shared
                    // pair.
                    pair.drawn.sharedMaterial = light ? pair.black : pair.white;
                }
            }
            foreach (SpriteRenderer drawing in bars)
            {
                if (drawing != null)
                {
                    // Bars follow the figure colour: white while dark, black while light.
                    drawing.color = figureColour;
                }
            }
        }

        // The dark colours, and the given objects' renderers lifted onto the frame's layer,
        // their old states kept for the restore.
        void Darken(IEnumerable<GameObject> extra)
        {
            Paint(Color.black, Color.white);
            foreach (GameObject target in extra)
            {
                if (target == null)
                {
                    continue;
                }
                foreach (Renderer mesh in target.GetComponentsInChildren<Renderer>())
                {
                    // A renderer lifted twice keeps its first saved state, so the restore returns
                    // its true original.
                    if (!raised.ContainsKey(mesh))
                    {
                        raised[mesh] = (mesh.sortingLayerID, mesh.sortingOrder);
                        mesh.sortingLayerID = frame.layer;
                        mesh.sortingOrder = BurstOrder;
                    }
                }
            }
        }

        // The hooks are published only after everything is built.
        now.Catch = () => Find();
        now.Light = frame.light;
        now.Paint = (ground, figureColour) => { Paint(ground, figureColour); };
        now.Dark = (extra) => Darken(extra);
        now.Restore = () => Restore();
        Runner.Run(Ticker());
        return true;

        // The coroutine yields first, so its first pass comes a frame after Begin; it ends when up
        // is false or k.Self is gone.
        IEnumerator Ticker()
        {
            // Each frame: new bones caught, the rims following their bodies, the copies
            // following the camera.
            while (true)
            {
                yield return null;
                if (!up)
                {
                    yield break;
                }
                if (k.Self == null)
                {
                    // Losing k.Self tears the frame down, and End's restore also clears up.
                    End();
                    yield break;
                }
                Find();
                foreach (var pair in rims)
                {
                    if (pair.body != null && pair.spare != null)
                    {
                        pair.spare.SetPositionAndRotation(pair.body.position + pair.lag, pair.body.rotation);
                        pair.spare.localScale = pair.body.lossyScale;
                    }
                }
                foreach (var pair in made)
                {
                    // The camera check covers its transform being destroyed while the frame is up.
                    if (pair.spare != null && camera != null)
                    {
                        pair.spare.transform.position = CameraSpot(pair);
                    }
                }
            }
        }
    }

    /// <summary>
    /// None draws neither rims nor bars.
    /// </summary>
    internal enum Borders { None, Outline, Bars }
}
