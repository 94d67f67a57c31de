/*
 * Plays the boss's death as one coroutine and borrows another area's death scene to do it. Play
 * steps the private Steps enumerator by hand so that an exception or a scene change ends it. Steps
 * first draws his Evade frame off screen into a sprite (Draw, Render), holds the hero, lands the
 * final hit, and mutes the music and ambience. It then instantiates the scene prefab on the
 * camera, where Stand lays his sprite over her figure through the Figure component. Afterwards it
 * snaps to white, destroys the scene, fades to black, releases the hero and leaves the room. Want
 * asks Borrow for the prefab and the bundles it needs; Steps later fetches it by name.
 */
using System;
using System.Collections;
using System.Diagnostics;
using BossKit.Core;
using BossKit.World;
using UnityEngine;
using UnityEngine.Audio;
using Object = UnityEngine.Object;

namespace Bonemaster.World;

/// <summary>
/// Her death plays out in a borrowed death scene. His figure is drawn into it,
/// the screen goes to white and then to black, and Hornet is let go and taken
/// out of the room.
/// </summary>
internal static class HeartDeath
{
    /// <summary>
    /// Looked up through Borrow first and, failing that, among loaded prefabs by Find.
    /// </summary>
    public const string Prefab = "Memory Heart Death";

    // The bundle that the death scene is borrowed from.
    public const string File = "localpoolprefabs_assets_areacoralareamemory";

    /// <summary>
    /// The scene's child holding her figure; FigureSprite is the child under it whose sprite Stand
    /// replaces.
    /// </summary>
    private const string Child = "Hunter_Queen";

    private const string FigureSprite = "FQ Sprite";

    /// <summary>
    /// Picked through Sound.Pick and played when the music is cut.
    /// </summary>
    private const string Cry = "bone_hunter_sharp_04";
    private const string FinalHit = "Boss Death FinalHit";
    private const string FinalHitSound = "boss_death_pt_1";

    /// <summary>
    /// Seconds between the final hit and the shake; the corpse is asked for only after it.
    /// </summary>
    public const float Stagger = 0.2f;

    public const float CorpseHeld = 0.5f;
    /// <summary>
    /// With the prefab found, the death takes 0.2 + 7 + 3 + 3 + 2.5 = 15.7 seconds; without the
    /// prefab, the 7 is skipped and it takes 8.7.
    /// </summary>
    private const float SceneSeconds = 7f;
    private const float WhiteHold = 3f;
    private const float ToBlack = 3f;
    private const float BlackHold = 2.5f;

    // The other figures in the scene, switched off so that only hers plays.
    private static readonly string[] Others = { "Flower Queen", "Coral King", "Green Prince" };

    private const string AtmosMixer = "Atmos";
    private const string AtmosNone = "at None";
    private const string MusicMixer = "Music";
    private const string Silent = "Silent";
    private const string ActorsMixer = "Actors";
    private const string Off = "Off";
    /// <summary>
    /// Seconds passed to the snapshot transitions in Mix.
    /// </summary>
    private const float AtmosFade = .1f;
    private const float ActorsFade = 4f;

    /// <summary>
    /// Only the first frame of this clip on his animator is drawn.
    /// </summary>
    private const string PoseClip = "Evade";
    /// <summary>
    /// His drawn height is divided by this to get the share that Stand scales her effects by.
    /// </summary>
    private const float HerHeight = 6.14f;
    private const string Streams = "silk streams";
    private const string Cut = "initial cut";
    private const string Sparks = "Death Effects";

    public static void Want()
    {
        Borrow.Ask<GameObject>(Prefab, File,
            "animations_assets_areacoralareamemory_",
            "animations_assets_areamemory_",
            "heart_deaths.spriteatlas_", "beast_slash.spriteatlas_",
            "materials_assets_areacoralareamemory_",
            "materials_assets_areashellwood_",
            "sfxstatic_assets_areacoralareamemory_",
            "sfxstatic_assets_areamemory_",
            "sfxstatic_assets_silkshared_"
        );
    }

    // Debug builds say what the performance did at fixed points.
    [Conditional("DEBUG")]
    private static void Say(Action<string> note, string text) => note(text);

    /// <summary>
    /// Wraps Steps so that an exception inside it is logged, lets Hornet go, leaves the room and
    /// ends the coroutine instead of escaping. C# allows no yield return inside a try with a
    /// catch, so MoveNext is called by hand.
    /// </summary>
    public static IEnumerator Play(
        GameObject him, Func<GameObject> corpse, ResidentRoom room,
        Action<string> note)
    {
        var inner = Steps(him, corpse, room, note);
        var hero = HeroController.instance;
        while (true)
        {
            bool alive;
            try
            {
                alive = inner.MoveNext();
            }
            catch (Exception e)
            {
                BonemasterPlugin.Log.LogError($"heart death: {e}");
                alive = false;
                Hold(hero, false);
                room.Leave("Ant_Queen", "door_wakeOnGround", 0f, true);
            }
            // The step is yielded only after MoveNext succeeds, so Current always belongs to a
            // step that ran.
            if (!alive) yield break;
            yield return inner.Current;

            // Her room is gone before the end: let Hornet go and stop.
            if (GameManager.instance == null || GameManager.instance.sceneName != "Memory_Ant_Queen")
            {
                Hold(hero, false);
                BonemasterPlugin.Log.LogWarning(
                    "heart death: her room is gone before its end; stopped, Hornet let go");
                yield break;
            }
        }
    }

    /// <summary>
    /// The whole death in order. Each yield is a wait that Play passes on, and Play checks the
    /// scene after every one.
    /// </summary>
    private static IEnumerator Steps(
        GameObject him, Func<GameObject> corpse, ResidentRoom room,
        Action<string> note)
    {
        var hero = HeroController.instance;

        // Falls back to the origin when he is already gone; heroOnRight is then false and the
        // scene is not mirrored.
        var at = him != null ? him.transform.position : Vector3.zero;
        var heroOnRight = hero != null && him != null && hero.transform.position.x > at.x;

        // Best effort: a frame that can't be drawn leaves her figure as it is.
        Drawn figure = null;
        try
        {
            if (him != null) figure = Draw(him);
        }
        catch (Exception e)
        {
            BonemasterPlugin.Log.LogWarning("heart death: his drawing failed (" + e.Message + "); her figure stays");
        }
        // Held before the final hit: control is taken, gravity is locked, the hero is made
        // invulnerable and her velocity is zeroed.
        Hold(hero, true);

        // The pooled effect is used when there is one; the borrowed prefab is instantiated only
        // when the pool yields nothing.
        if (Pool.Spawn(FinalHit, at) == null
            && Borrow.Get<GameObject>(FinalHit) is { } hit)
            Object.Instantiate(hit, at, Quaternion.identity);
        Sound.Play(Borrow.Get<AudioClip>(FinalHitSound), at);
        yield return new WaitForSeconds(Stagger);

        // When corpse returns null, the shake is given him instead and no flash plays.
        var body = corpse();
        Shake.Do(GlobalSettings.Camera.BigShake, body != null ? body : him);
        if (body != null) body.GetComponent<SpriteFlash>()?.FlashBossFinalHit();

        // Zero seconds, so the music stops at once, while the ambience fades over AtmosFade.
        Mix(MusicMixer, Silent, 0f);

        // The third argument is the square root of 1 / Scale.K: a value of 4 gives 0.5 and 0.25
        // gives 2.
        Sound.Play(Sound.Pick(Cry), at, Mathf.Sqrt(1f / Bonemaster.Boss.Brain.Scale.K));
        Mix(AtmosMixer, AtmosNone, AtmosFade);

        if (hero != null) hero.ClearEffects();

        var borrowed = Borrow.Get<GameObject>(Prefab) ?? Find(Prefab);
        GameObject scene = null;
        if (borrowed != null)
        {
            if (GameCameras.instance != null) GameCameras.instance.HUDOut();
            scene = Object.Instantiate(borrowed);
            scene.name = "Bonemaster Heart Death";

            // The scene is centred on the camera and faces where Hornet stands.
            var cam = GameCameras.instance != null && GameCameras.instance.mainCamera != null
                ? GameCameras.instance.mainCamera.transform : null;
            if (cam != null)
                scene.transform.position = new Vector3(
                    cam.position.x, cam.position.y, scene.transform.position.z);
            // Abs keeps a prefab already mirrored from flipping twice. A scale x of -1 becomes 1,
            // or -1 when Hornet stands to his right.
            var s = scene.transform.localScale;
            scene.transform.localScale = new Vector3(
                Mathf.Abs(s.x) * (heroOnRight ? -1f : 1f), s.y, s.z);

            foreach (Transform child in scene.transform)
                if (Array.IndexOf(Others, child.name) >= 0) child.gameObject.SetActive(false);

            var hers = scene.transform.Find(Child);
            var sprite = hers != null ? hers.Find(FigureSprite) : null;
            // Her child is switched on in case the prefab keeps it off.
            if (hers != null) hers.gameObject.SetActive(true);

            // Stand runs only when her child, its sprite and his drawing all exist. Otherwise held
            // is false and her own figure plays.
            bool held = hers != null && sprite != null && figure != null && Stand(
                scene.transform, hers, sprite, figure);
            if (!held && figure != null) { Object.Destroy(figure.Pose.texture); Object.Destroy(figure.Pose); }

            Say(note, "Prefab at " + at.ToString("F0") + (heroOnRight ? ", flipped" : "")
                + (held ? "; child " + Child : " (her figure was not found in it)"));

            yield return new WaitForSeconds(SceneSeconds);
        }
        else
        {
            BonemasterPlugin.Log.LogWarning("heart death: " + Prefab
                + " is not loaded; straight to the white");
            if (figure != null) { Object.Destroy(figure.Pose.texture); Object.Destroy(figure.Pose); }
        }

        // A zero-second fade from white to white makes the screen white at once, so the scene is
        // destroyed behind it.
        ScreenFaderUtils.Fade(Color.white, Color.white, 0f);
        if (scene != null) Object.Destroy(scene);

        yield return new WaitForSeconds(WhiteHold);

        // The actors fade out over 4 of the 5.5 seconds spent going to and staying black.
        Mix(ActorsMixer, Off, ActorsFade);
        ScreenFaderUtils.Fade(Color.white, Color.black, ToBlack);
        yield return new WaitForSeconds(ToBlack + BlackHold);
        Say(note, "Black; Hornet back up on her feet");

        // The hero is released before Leave is called.
        Hold(hero, false);
        room.Leave("Ant_Queen", "door_wakeOnGround", 0f, true);
    }

    // Pixels per unit that his frame is drawn at.
    private const float DrawnPerUnit = 64f;

    /// <summary>
    /// What Draw hands Stand: his sprite, and its bounds relative to where the frame was placed.
    /// </summary>
    private sealed class Drawn
    {
        public Sprite Pose;                     // body set on his figure
        public Bounds Box;                      // of that sprite, unpositioned
    }

    /// <summary>
    /// Returns null when the clip is missing or empty, or when Render fails; Steps then leaves her
    /// figure as it is.
    /// </summary>
    private static Drawn Draw(GameObject him)
    {
        var animator = him.GetComponent<tk2dSpriteAnimator>();
        var clip = animator != null ? animator.GetClipByName(PoseClip) : null;
        if (clip == null || clip.frames.Length == 0)
        {
            BonemasterPlugin.Log.LogWarning("heart death: his Evade drawing is missing; her figure stays");
            return null;
        }
        var frame = clip.frames[0];
        // Scale.K is the size Render divides pixels per unit by, so the sprite comes out K times
        // the frame's drawn size.
        var pose = Render(frame.spriteCollection, frame.spriteId,
            Bonemaster.Boss.Brain.Scale.K, out var box);
        if (pose == null)
        {
            BonemasterPlugin.Log.LogWarning("heart death: his drawing could not be drawn; her figure stays");
            return null;
        }
        return new Drawn { Pose = pose, Box = box };
    }

    /// <summary>
    /// Draws one tk2d frame off screen into a sprite of its own.
    /// </summary>
    private static Sprite Render(
        tk2dSpriteCollectionData collection, int id, float size, out Bounds box)
    {
        // Set first so a failed render still hands back empty bounds.
        box = default;

        // A spare layer well clear of anything in her own rooms.
        var layer = -1;
        // Takes the highest unnamed layer from 31 down to 8, or 31 when all of them are named.
        for (var i = 31; i >= 8; i--)
            if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) { layer = i; break; }
        if (layer < 0) layer = 31;

        // Placed far from the room so only this frame sits in the capture camera's view.
        var at = new Vector3(5000f, 5000f, 0f);
        var go = new GameObject("Bonemaster Still") { layer = layer };
        go.transform.position = at;
        tk2dBaseSprite.AddComponent<tk2dSprite>(go, collection, id);
        // Without a MeshRenderer there is nothing to draw; Draw logs the null.
        if (go.GetComponent<MeshRenderer>() is not { } mr)
        {
            Object.Destroy(go);
            return null;
        }

        // The frame's own extent, relative to where it was placed.
        var raw = mr.bounds;
        box = new Bounds(raw.center - at, raw.size);

        // Two pixels of margin on each side: a frame 2.5 units wide gives ceil(160) + 4 = 164
        // pixels.
        var w = Mathf.CeilToInt(raw.size.x * DrawnPerUnit) + 4;
        var h = Mathf.CeilToInt(raw.size.y * DrawnPerUnit) + 4;

        var camGo = new GameObject("Bonemaster Still Camera");
        var cam = camGo.AddComponent<Camera>();
        // Disabled so it draws only on the explicit Render call below.
        cam.enabled = false;
        cam.orthographic = true;
        // Orthographic size is half the view height in units, so h pixels map to h / 64 units and
        // the view matches the texture one to one.
        cam.orthographicSize = h / DrawnPerUnit / 2f;
        cam.aspect = (float)w / h;
        cam.transform.position = new Vector3(raw.center.x, raw.center.y, -10);
        // Sees only the spare layer, on a fully transparent background.
        cam.cullingMask = 1 << layer;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0f, 0f, 0f, 0f);

        var target = new RenderTexture(w, h, 16, RenderTextureFormat.ARGBHalf);
        cam.targetTexture = target;
        cam.Render();

        // The active render texture is swapped only for ReadPixels, and the previous one is
        // restored.
        var previous = RenderTexture.active;
        RenderTexture.active = target;
        var capture = new Texture2D(w, h, TextureFormat.RGBAHalf, false);
        capture.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        capture.Apply();
        RenderTexture.active = previous;

        // The half-float capture is copied into an RGBA32 texture, which the sprite keeps; the
        // capture is destroyed below.
        var texture = new Texture2D(w, h, TextureFormat.RGBA32, false)
        {
            name = "Bonemaster figure",
            filterMode = FilterMode.Bilinear,
        };
        texture.SetPixels(capture.GetPixels());
        texture.Apply();

        cam.targetTexture = null;
        Object.Destroy(capture);
        target.Release();
        Object.Destroy(target);
        Object.Destroy(camGo);
        Object.Destroy(go);

        // The pivot is where the frame was placed, relative to the drawing's corner.
        var rx = w / DrawnPerUnit;
        var ry = h / DrawnPerUnit;
        var pivot = new Vector2(
            (at.x - (raw.center.x - rx / 2f)) / rx,
            (at.y - (raw.center.y - ry / 2f)) / ry);
        // With a size of 2, pixels per unit become 32, so a drawing 164 pixels wide spans 5.125
        // units.
        return Sprite.Create(
            texture, new Rect(0, 0, w, h), pivot, DrawnPerUnit / size);
    }

    /// <summary>
    /// Moves her sprite child so his drawing's centre sits on HerTorso, hands it his pose, and
    /// draws her effects in toward the torso. Returns false only when the child has no
    /// SpriteRenderer.
    /// </summary>
    private static bool Stand(
        Transform root, Transform hers, Transform sprite, Drawn figure)
    {
        if (sprite.GetComponent<SpriteRenderer>() == null) return false;

        // His box is in unscaled units, so it is multiplied by Scale.K and the sprite's own y
        // scale to measure it in the scene.
        var units = Bonemaster.Boss.Brain.Scale.K * Mathf.Abs(sprite.localScale.y);
        var height = figure.Box.size.y * units;

        // A drawn height of 3.07 gives a share of 0.5, halving the effects' offsets from the torso
        // and their scale.
        var share = height / HerHeight;
        // The x is negated because Figure always sets flipX, which mirrors the box's centre.
        var at = new Vector2(-figure.Box.center.x, figure.Box.center.y) * units;

        sprite.localPosition = new Vector3(
            HerTorso.x - at.x - hers.localPosition.x,
            HerTorso.y - at.y - hers.localPosition.y,
            sprite.localPosition.z);
        // His pose takes effect through Figure in LateUpdate, not here.
        sprite.gameObject.AddComponent<Figure>().Pose = figure.Pose;

        // Her streams, cut and sparks are pulled in toward her torso and scaled to his size.
        var drawn = 0;
        if (root.Find(Streams) is var streams && streams != null)
            foreach (Transform t in streams) { Toward(t, root, share); drawn++; }
        if (root.Find(Cut) is var cut && cut != null) { Toward(cut, root, share); drawn++; }
        if (hers.Find(Sparks) is var sparks && sparks != null)
            foreach (Transform t in sparks) { Toward(t, root, share); drawn++; }
        return true;
    }

    /// <summary>
    /// Moves t toward the torso in the root's space and scales it by share. With share 0.5, a point
    /// at (2.1, -0.7) moves to (1.1, -0.7), and its depth stays the same.
    /// </summary>
    private static void Toward(Transform t, Transform root, float share)
    {
        var local = root.InverseTransformPoint(t.position);
        var p = HerTorso + ((Vector2)local - HerTorso) * share;
        t.position = root.TransformPoint(new Vector3(p.x, p.y, local.z));
        t.localScale = new Vector3(
            t.localScale.x * share, t.localScale.y * share, t.localScale.z);
    }

    /// <summary>
    /// Uses the first loaded mixer with this name that has the snapshot; only when none has it is a
    /// warning logged.
    /// </summary>
    private static void Mix(string mixer, string snapshot, float seconds)
    {
        foreach (var candidate in Resources.FindObjectsOfTypeAll<AudioMixer>())
        {
            if (candidate == null || candidate.name != mixer) continue;
            if (candidate.FindSnapshot(snapshot) is { } found)
            {
                found.TransitionTo(seconds);
                return;
            }
        }
        BonemasterPlugin.Log.LogWarning(
            $"heart death: no mix \"{snapshot}\" in a mixer called {mixer}");
    }

    /// <summary>
    /// Reversible: releasing removes the gravity lock's unlock request and the lock itself, and
    /// ends invulnerability. Control is not handed back here.
    /// </summary>
    private static void Hold(HeroController hero, bool held)
    {
        if (hero == null) return;
        if (held)
        {
            hero.RelinquishControl();
            hero.AddLockStates(GlobalEnums.HeroLockStates.GravityLocked);
            hero.cState.invulnerable = true;
            if (hero.GetComponent<Rigidbody2D>() is { } rb) rb.linearVelocity = Vector2.zero;
        }
        else
        {
            hero.RemoveUnlockRequest(GlobalEnums.HeroLockStates.GravityLocked);
            hero.RemoveLockStates(GlobalEnums.HeroLockStates.GravityLocked);
            hero.cState.invulnerable = false;
        }
    }

    // A loaded prefab of that name that belongs to no scene.
    private static GameObject Find(string name)
    {
        // An object in no valid scene is a loaded asset rather than an instance placed in a room.
        foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            if (go != null && go.name == name && !go.scene.IsValid()) return go;
        return null;
    }

    // Her torso's place in the scene's own space.
    private static readonly Vector2 HerTorso = new(0.1f, -0.7f);

    /// <summary>
    /// Put on her sprite child; it lives and dies with the borrowed scene.
    /// </summary>
    private sealed class Figure : MonoBehaviour
    {
        public Sprite Pose;
        private SpriteRenderer r;

        // Holds his pose over whatever sprite is set on this renderer, every frame.
        private void LateUpdate()
        {
            // The renderer is looked up lazily and cached on first use.
            if (r == null) r = GetComponent<SpriteRenderer>();
            if (r == null || Pose == null) return;
            r.sprite = Pose;
            r.flipX = true;
        }

        /// <summary>
        /// The sprite and texture were made by Render and belong to nothing else, so destroying the
        /// scene frees them here.
        /// </summary>
        private void OnDestroy()
        {
            if (Pose == null) return;
            Destroy(Pose.texture);
            Destroy(Pose);
        }
    }
}
