/*
 * Adds a counter move to the boss's state machine: Bind reads its settings, and Build adds the
 * pose, shatter and drop states and hooks into the existing idle and move-end states. A flag
 * rolled at the end of each other move arms the answer. The idle's update then sends the start
 * event once the phase's wait has passed and the hero is close. The pose makes him invincible and
 * ends either by a hit, which leads to the shatter, or by its timer, which leads to the drop. The
 * shatter hides his body and flings a copied chunk rig, which a coroutine tracks until every piece
 * breaks into chips. It also blinds a hero in reach once, then hands over to the emergence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// The Bonemaster's answer to a swing.
///
/// From his idle, with the hero close, he takes a guard pose behind the white
/// parry stance shine drawn from her own sheet.  A hit on the pose shatters him
/// instead: silhouette chips, his flung corpse-bone chunks and a burst of the
/// fight's grey dust, with a crack noise.  A hero standing in the shatter's mud
/// is blinded, and he comes back out of the dust through the emergence.
/// </summary>
internal sealed class BoneCounter : Part<Kit>
{
  /// <summary>
  /// The section under which every entry in Bind is stored.
  /// </summary>
  private const string Section = "Move: Bone Counter";

  /// <summary>What the idle sends to start the move.</summary>
  public const string Event = "COUNTER";

  /// <summary>First state of the move.</summary>
  public const string First = "Counter Pose";

  /// <summary>His guard drawing, held for the pose.</summary>
  private const string Pose = "Guard";

  /// <summary>His chunk rig's name.</summary>
  private const string Corpse = "Corpse Bone Hunter";

  /// <summary>The rig's scatter children, each a chunk and its pieces.</summary>
  private const string Chunks = "Chunks";

  /// <summary>How long a flung chunk flies before it may shatter once it rests.</summary>
  private const float ChunksFly = 0.5f;

  /// <summary>The longest a chunk rides on, landed or not.</summary>
  private const float ChunksLast = 1.2f;

  /// <summary>The speed below which a flung chunk counts as landed.</summary>
  private const float ChunkRests = 1f;

  /// <summary>The cloud of chips a landed chunk breaks into: its size, the share
  /// of the chips that go there, and how far they spread out and up.</summary>
  private static readonly Vector2 ChunkChipsSize = new Vector2(0.8f, 0.6f);
  private const float ChunkChipsShare = 0.6f;
  private const float ChunkChipsOut = 6f, ChunkChipsUp = 7f;

  /// <summary>The crack noise's loudness when a chunk breaks.</summary>
  private const float CrackVolume = 0.5f;

  /// <summary>The body's own box, for the chips when his drawing can't be read.</summary>
  private static readonly Vector2 BodySize = new Vector2(2.15f, 3.38f);

  /// <summary>Share of the pose's silhouette chips that cover the shatter, and
  /// how far they spread out and up.</summary>
  private const float ChipsCover = 0.7f;
  /// <summary>
  /// ChipsOut also caps the Within setting in Bind.
  /// </summary>
  private const float ChipsOut = 12f, ChipsRise = 10f;

  /// <summary>How high the chips sit over the floor, as a multiple of his height.</summary>
  private const float ChipsUp = 1.77f;

  /// <summary>How long the burst of falling dust runs at his feet (s).</summary>
  private const float DustSeconds = 0.3f;

  /// <summary>The falling dust burst's density at his feet on the shatter.</summary>
  private const float DustDensity = 4f;

  /// <summary>The mud wake's own per-second dust.</summary>
  private const float StirDensity = 2f;

  /// <summary>How long after the shatter the mud reaches the hero (s).</summary>
  private const float MudAfter = 0.1f;

  // The dig VFX under his feet, and the shine drawn from her own sheet.

  /// <summary>The falling grey burst at his feet.</summary>
  private const string DigDust = "Pt AmbushDust";

  /// <summary>The jagged rock burst at his feet.</summary>
  private const string DigRocks = "Pt AmbushRock";

  /// <summary>Her own library, whose "Parry Stance Flash" sheet the shine is cut from.</summary>
  private const string HerLibrary = "Knight";
  /// <summary>
  /// Looked up by name in her sheet during Build; a missing clip is only logged.
  /// </summary>
  private const string ShineClip = "Parry Stance Flash";
  private const string ShineSound = "hornet_parry_prepare";

  /// <summary>Where the shine sits on him, and its scale.</summary>
  private static readonly Vector3 ShineAt = new Vector3(-0.65f, -1.74f, -0.05f);
  /// <summary>
  /// Multiplies Vector2.one, so the shine is scaled evenly on both axes.
  /// </summary>
  private const float ShineScale = 1.3f;

  /// <summary>How many dig dust and rocks the stance throws up.</summary>
  private const int BlipDust = 6, BlipRocks = 6;

  /// <summary>The stance's bursts.</summary>
  private const float DustUp = 1f, DustOut = 1.5f, DustLife = 0.3f;
  /// <summary>
  /// The rocks fly higher and wider than the dust but live for a shorter time.
  /// </summary>
  private const float RocksUp = 2.5f, RocksOut = 3f, RocksLife = 0.25f;

  /// <summary>Where the move hands back to the fight.</summary>
  private const string Choose = "Check Range";

  /// <summary>
  /// When false, Build adds nothing, so the idle never sends the start event.
  /// </summary>
  private ConfigEntry<bool> on;

  /// <summary>First phase the answer may be made in.</summary>
  private ConfigEntry<int> fromPhase;

  /// <summary>How long into his idle the stance may first go up — a
  /// ", "-separated schedule, one entry per phase (last repeated past the end).</summary>
  /// <see cref="ReadyAfter"/>
  private ConfigEntry<string> readyAfter;

  /// <summary>How close the hero must be for the stance to go up.</summary>
  private ConfigEntry<float> within;
  /// <summary>
  /// How long the pose is held; a hit inside this window shatters him, and its end leads to Counter
  /// Drop.
  /// </summary>
  private ConfigEntry<float> stance;
  /// <summary>
  /// How long Counter Drop shows his idle drawing before the range check.
  /// </summary>
  private ConfigEntry<float> dropFor;

  /// <summary>How long the shatter holds before he emerges (s).</summary>
  private ConfigEntry<float> beat;

  /// <summary>The emergence's mark span (s).</summary>
  private ConfigEntry<float> mark;

  /// <summary>How far a pop keeps from the arena's inner walls.</summary>
  private ConfigEntry<float> margin;

  /// <summary>How far to the hero's side a pop starts.</summary>
  private ConfigEntry<float> beside;

  /// <summary>The share of his moves after which the answer is armed.</summary>
  private ConfigEntry<float> armChance;

  /// <summary>How far beside the shatter and how high over the floor its mud
  /// reaches the hero.</summary>
  private ConfigEntry<float> mudReach, mudHeight;

  /// <summary>
  /// Also names the state group in k.New and the MarkBegin entry. It is compared against LastMove,
  /// so this move's own end never re-rolls the arm.
  /// </summary>
  public override string Name => "Bone Counter";

  /// <summary>
  /// The ranges are enforced on the stored values. ShatterSeconds has a floor of MudAfter, so the
  /// shatter lasts at least as long as the mud's delay.
  /// </summary>
  public override void Bind(ConfigFile config)
  {
    on = config.Bind(Section, "Enabled", true, "");
    fromPhase = config.Bind(Section, "FromPhase", 1,
        new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
    armChance = config.Bind(Section, "ArmChance", 0.08f,
        new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
    within = config.Bind(Section, "Within", 6f,
        new ConfigDescription("", new AcceptableValueRange<float>(2f, ChipsOut)));
    // Kept as a string so each phase can have its own wait; ReadyAfter parses it.
    readyAfter = config.Bind(Section, "ReadyAfterSeconds", "0.15, 0.15", "");
    stance = config.Bind(Section, "StanceSeconds", 0.61f,
    new ConfigDescription("", new AcceptableValueRange<float>(0.2f, 3f)));
    dropFor = config.Bind(Section, "DropSeconds", 0.2f,
    new ConfigDescription("", new AcceptableValueRange<float>(0.05f, 1f)));
    beat = config.Bind(Section, "ShatterSeconds", 0.35f,
    new ConfigDescription("", new AcceptableValueRange<float>(MudAfter, 1f)));
    mark = config.Bind(Section, "MarkSeconds", 0.25f,
    new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 1.5f)));
    margin = config.Bind(Section, "WallMargin", 2.5f,
    new ConfigDescription("", new AcceptableValueRange<float>(1f, 5f)));
    beside = config.Bind(Section, "PopBeside", 3.5f,
    new ConfigDescription("", new AcceptableValueRange<float>(2f, 8f)));
    mudReach = config.Bind(Section, "MudReach", 6f,
    new ConfigDescription("", new AcceptableValueRange<float>(2f, 15f)));
    mudHeight = config.Bind(Section, "MudHeight", 7f,
    new ConfigDescription("", new AcceptableValueRange<float>(2f, 14f)));
  }

  public override void Build(Kit k)
  {
    if (!on.Value) return;
    // If the states can't be built, no entry is registered, so the event is never routed to a
    // missing state.
    if (!BuildStates(k)) return;
    k.Entry[Event] = First;
  }

  /// <summary>One ", "-separated schedule read against the current phase.</summary>
  private float ReadyAfter(int phase)
  {
    // Split on the comma alone; the space after it is trimmed later. A null value reads as empty,
    // which gives one empty entry that fails to parse and falls back to 0.15 s.
    string[] steps = (readyAfter.Value ?? "").Split(',');
    // With "0.15, 0.3", phase 1 takes entry 0, and phase 3 clamps to 2 and takes entry 1, so the
    // last entry repeats. Phases below 1 take entry 0.
    int i = Mathf.Clamp(phase, 1, Mathf.Max(1, steps.Length)) - 1;
    // An entry that isn't an invariant-culture float falls back to 0.15 s. For example, "0,15"
    // splits into "0" and "15", so phase 2 would wait 15 s.
    return i < steps.Length
      && float.TryParse(steps[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float v)
      ? v : 0.15f;
  }

  /// <summary>
  /// The answer's states: <c>Counter Pose</c> (the guard drawing, the parry
  /// shine, the dig dust and rocks at his feet, his flash, facing the hero),
  /// <c>Counter Shatter</c> when it is hit, which hands over to the emergence,
  /// and <c>Counter Drop</c> when it is not, back to the fight's range check.
  /// </summary>
  private bool BuildStates(Kit k)
  {
    // The emergence is built only if the Guard drawing exists. Its mark and margin are passed as
    // lambdas, so they are read from the settings when the emergence runs. Anchor picks where he
    // pops out, and Choose is where the emergence hands back.
    string emerged = k.Anim.GetClipByName(Pose) != null
      ? Emergence.Build(k, Name, "Counter", () => mark.Value, () => margin.Value,
      Anchor, Choose, StirDensity)
      : null;
    // A missing Guard drawing or a null from Emergence.Build both turn the move off.
    if (emerged == null)
    {
      BonemasterPlugin.Log.LogWarning("bone counter: no Guard or Dig Out drawings, or no Triple Slash; the move is off");
      return false;
    }

    // The shatter's dust and chips, and the silhouettes of the pose's drawings.
    GameObject dust = Bones.MarkDust(k.Self);
    GameObject chips = Bones.Chips(k.Self);
    // Keyed by sprite definition, so a frame repeated in the clip is traced only once. Definitions
    // whose silhouette can't be read are left out, and the shatter then falls back to a box.
    Dictionary<tk2dSpriteDefinition, Silhouette> shapes = new Dictionary<tk2dSpriteDefinition, Silhouette>();
    tk2dSpriteAnimationClip pose = k.Anim.GetClipByName(Pose);
    if (pose != null)
      foreach (tk2dSpriteAnimationFrame f in pose.frames)
      {
        tk2dSpriteDefinition def = f.spriteCollection.spriteDefinitions[f.spriteId];
        if (!shapes.ContainsKey(def))
        {
          Silhouette s = Silhouette.Of(def);
          if (s != null) shapes[def] = s;
        }
      }

    // The corpse chunk rig, copied and flung on the shatter.  If the rig is
    // gone, the body shatter still carries his chips.
    if (shapes.Count == 0)
      BonemasterPlugin.Log.LogWarning("bone counter: his pose's drawings could not be read; the shatter's chips cover his box");
    Transform corpseChunks = null;
    // The search includes inactive children and takes the first child named Chunks whose parent's
    // name starts with the rig name. The rig is only copied on the shatter, never moved.
    foreach (Transform t in k.Self.GetComponentsInChildren<Transform>(true))
      if (t.name == Chunks && t.parent != null && t.parent.name.StartsWith(Corpse))
      {
        corpseChunks = t;
        break;
      }
    if (corpseChunks == null)
      BonemasterPlugin.Log.LogWarning("bone counter: no corpse chunks on his body; he shatters into her chips alone");

    // Whether the answer is armed, and when his idle began.
    bool willCounter = Random.value < armChance.Value;
    // willCounter and idleAt are captured by the idle, move-end and pose closures and shared
    // between them. willCounter gets its own roll here, so the fight's first idle can be armed
    // too.
    float idleAt = 0f;

    // The ground-level bursts at his feet.
    ParticleSystem digDust = k.Child(DigDust)?.GetComponent<ParticleSystem>();
    // Either system may be null; Burst skips a null system.
    ParticleSystem digRocks = k.Child(DigRocks)?.GetComponent<ParticleSystem>();
    if (digDust == null || digRocks == null)
      BonemasterPlugin.Log.LogWarning("bone counter: no dig dust or rocks at his feet; the stance's tell is his bark alone");
    // Her parry stance flash, cut from her own library sheet.
    TkFx shine = TkFx.FromLibrary(HerLibrary, k.Self.transform, 1, "Counter Shine",
      k.Self.GetComponent<Renderer>());
    tk2dSpriteAnimationClip shineClip = shine.Clip(ShineClip, 0, -1);
    if (shineClip == null)
      BonemasterPlugin.Log.LogWarning("bone counter: no parry stance flash in Hornet's drawings; the stance has no shine");
    // May be null; the pose calls it with ?.
    SpriteFlash flash = k.Self.GetComponent<SpriteFlash>();

    FsmState poseState = k.New(Name, First);
    poseState.AddAction(new Do
    {
      What = "",
      Enter = () =>
      {
        // Disarming on entry means one roll gives at most one pose. A new arm comes only at the
        // end of another move.
        willCounter = false;

        k.FaceHero();
        // Stops any leftover slide so the guard holds in place.
        if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
        k.Play(Pose);
        k.Health.IsInvincible = true; // until the pose is left
        // While invincible, her hit lands on the guard. Both the blocked-hit and damage events
        // lead to the shatter, and StopGuard lifts the invincibility on exit or on interrupt.
        k.Health.InvincibleFromDirection = 0;
        Burst(digDust, BlipDust, DustUp, DustOut, DustLife);
        Burst(digRocks, BlipRocks, RocksUp, RocksOut, RocksLife);
        Picks.Say("counter-call", k.Voice(), k.Self.transform.position, 1f,
          "bone_hunter_yelp_01", k.PitchScale, k.Self);

        // The parry stance shine, on his facing.
        shine.Play(shineClip, k.Self.transform.TransformPoint(ShineAt), Vector2.one * ShineScale,
          k.FacingRight, 0f, null);
        flash?.flashFocusHeal();

        Picks.Play("counter-shine", k.Self.transform.position, 1f, ShineSound, 1f, k.Self);
      },
      Exit = StopGuard,
    });
    // The pose's timer; when it runs out without a hit, the pose goes to Counter Drop.
    poseState.AddAction(Steps.After(() => stance.Value));

    // The idle raises the stance once armed, once the phase's wait has passed,
    // and while the hero is close.
    FsmState idle = k.Fsm.MustGetState("Idle");
    idle.AddAction(new Do
    {
      What = "",
      Enter = () => { idleAt = Time.time; },
      Update = () =>
      {
        // Checked every idle frame, so ReadyAfter reparses the schedule each time.
        if (!willCounter || k.Phase < fromPhase.Value
          || Time.time - idleAt < ReadyAfter(k.Phase)) return;
        float w = within.Value;
        // Compares squared distances, so no square root is needed. With Within at 6, a hero at DX
        // 4 and DY 3 gives 25 < 36, and the event is sent.
        if (k.DX * k.DX + k.DY * k.DY < w * w) k.Fsm.SendEvent(Event);
      },
    });
    // Without this transition, the event sent from the idle would not lead to the pose.
    idle.AddTransition(Event, First);

    // Every other move's end rolls whether the answer is armed.
    k.MoveEnd.AddAction(new Do
    {
      What = "",
      Enter = () => { if (k.LastMove != Name) willCounter = Random.value < armChance.Value; },
    });

    // The catch: his pose shatters into chips, chunks and dust, and the mud
    // reaches the hero a moment later.
    float shatteredAt = 0f;
    Vector3 shatterAt = Vector3.zero;
    // Enter resets this flag, so Muddy acts once per shatter and never before one.
    bool muddied = true; // nothing to blind until he has shattered
    FsmState catchState = k.New(Name, "Counter Shatter");
    catchState.AddAction(new Do
    {
      What = "",
      Enter = () =>
      {
        shatteredAt = Time.time;
        muddied = false;
        // Kept for Muddy, which measures the hero against this spot after the body is hidden.
        Vector3 at = shatterAt = k.Self.transform.position;
        // Without an arena, the floor is taken as 3 units below him.
        float floor = k.Arena?.Floor ?? at.y - 3f;

        // His chunks, flung from a copy of the rig and tracked until they break.
        if (corpseChunks != null)
        {
          // A copy is flung, so the rig stays on his body for the next shatter.
          GameObject flung = Object.Instantiate(corpseChunks.gameObject, at, Quaternion.identity);
          // Absolute scale, so his facing's negative scale doesn't mirror the chunks.
          flung.transform.localScale = new Vector3(
            Mathf.Abs(k.Self.transform.lossyScale.x),
            Mathf.Abs(k.Self.transform.lossyScale.y), 1f);
          // Activated because the rig was found among children that may be inactive.
          flung.SetActive(true);
          Runner.Run(TrackChunks(flung));
        }

        // His silhouette in chips, from the current drawing, scaled with his
        // height — or, without it, one box at his position.
        float h = Mathf.Abs(k.Self.transform.localScale.y);
        // At a height of 1 with the floor at 0, the chips centre at y 1.77.
        Vector3 chipsAt = new Vector3(at.x, floor + ChipsUp * h, 0.002f);
        // The drawing shown at the moment of the hit is matched against the traced pose frames. If
        // nothing matches, the chips fill a BodySize box scaled by his height, 2.15 by 3.38 at
        // height 1.
        tk2dSpriteDefinition def = k.Self.GetComponent<tk2dSprite>()?.CurrentSprite;
        if (def != null && shapes.TryGetValue(def, out Silhouette shape))
          Bones.CoverShape(chips, k.Self.transform, shape, chipsAt, ChipsCover, 0f, ChipsOut, ChipsRise);
        else
          Bones.Cover(chips, chipsAt, BodySize * h, ChipsCover, 0f, ChipsOut, ChipsRise);

        // The grey dust burst, the crack and a small shake.
        Bones.Burst(dust, new Vector3(at.x, floor, 0.002f), DustSeconds, DustDensity, 0f);
        Picks.Play("counter-shatter", at, 1f, "hunter_cage_break", k.PitchScale, k.Self);
        Shake.Do("SmallShake", k.Self);

        // He is untouchable and hidden while shattered; the interrupt handler lifts the
        // untouchable state.
        Emergence.Untouchable(k, true);
        Renderer body = k.Self.GetComponent<MeshRenderer>();
        if (body != null) body.enabled = false;
      },
      Update = () =>
      {
        // Runs every frame after 0.1 s, but the flag lets it act only once. Exit also calls it, so
        // a shatter left early still blinds a hero in reach.
        if (Time.time - shatteredAt >= MudAfter) Muddy();
      },
      Exit = Muddy,
    });
    // The shatter's hold; its end hands over to the emergence.
    catchState.AddAction(Steps.After(() => beat.Value));
    // Unhit: he settles back to his idle drawing.
    FsmState drop = k.New(Name, "Counter Drop");
    drop.AddAction(new Do { What = "", Enter = () => k.Play("Idle") });
    drop.AddAction(Steps.After(() => dropFor.Value));

    // Both hit events lead to the shatter, so a hit that is blocked and one that deals damage end
    // the same way.
    poseState.AddTransition("BLOCKED HIT", catchState.Name);
    poseState.AddTransition("TOOK DAMAGE", catchState.Name); // either way: his guard broke under her hit
    poseState.AddTransition("FINISHED", drop.Name);
    catchState.AddTransition("FINISHED", emerged);
    drop.AddTransition("FINISHED", Choose);

    k.MarkBegin(Name, First, false);
    // If the fight breaks off mid-move, this lifts both immunities so he isn't left unhittable.
    k.OnInterrupt(() =>
    {
      StopGuard();
      Emergence.Untouchable(k, false);
    });

    // The chip and dust clouds clear with the boss.
    k.Health.OnDeath += LensCloud.ClearAll;
    return true;

    void StopGuard()
    {
      k.Health.IsInvincible = false;
    }

    // Once per shatter: a hero standing in its mud is blinded.
    void Muddy()
    {
      // Set before the checks, so a missing hero still uses up this shatter's one chance.
      if (muddied) return;
      muddied = true;
      HeroController hero = HeroController.instance;
      if (hero is null) return;
      Vector3 at = hero.transform.position;
      float floor = k.Arena?.Floor ?? shatterAt.y - 3f;
      // The hero is blinded if horizontally within MudReach and no higher than MudHeight over the
      // floor; anywhere below the floor also counts. With reach 6, a hero 5 units to the side and
      // 2 above the floor is blinded.
      if (Mathf.Abs(at.x - shatterAt.x) <= mudReach.Value && at.y - floor <= mudHeight.Value)
        Brain.Blinding.InHerFace(k);
    }

    // Where he pops out: beside the hero, on the other side if that runs into
    // the arena's walls.
    float Anchor()
    {
      // DX is the hero's offset from him, so this gives the hero's x.
      float heroX = k.Self.transform.position.x + k.DX;
      // A random side is tried first. Example: hero at 10, beside 3.5, side +1 gives 13.5. If
      // InnerRight is 15 and the margin is 2.5, 13.5 > 12.5, so it flips to 6.5. The flipped side
      // is not checked again.
      float side = Random.value < 0.5f ? -1f : 1f;
      float x = heroX + side * beside.Value;
      Arena arena = k.Arena;
      if (arena != null
        && (x < arena.InnerLeft + margin.Value || x > arena.InnerRight - margin.Value))
        x = heroX - side * beside.Value;
      return x;
    }

    // The flung chunks' own end of life and their shatter.
    IEnumerator TrackChunks(GameObject flung)
    {
      List<Transform> pieces = new List<Transform>();
      // Only the rig's direct children are tracked; each breaks as a whole.
      foreach (Transform c in flung.transform) pieces.Add(c);
      float since = 0f;
      while (flung != null && pieces.Count > 0)
      {
        since += Time.deltaTime;
        // Walks backwards, so RemoveAt doesn't skip the next piece.
        for (int i = pieces.Count - 1; i >= 0; i--)
        {
          Transform t = pieces[i];
          // A piece destroyed elsewhere is simply dropped from the list.
          if (t == null)
          {
            pieces.RemoveAt(i);
            continue;
          }
          // Past its flight and resting, or past its last moment: it breaks.
          bool landed = !(t.GetComponent<Rigidbody2D>() is Rigidbody2D rb)
                        || rb.linearVelocity.magnitude < ChunkRests;
          // A piece that has flown 0.6 s at speed 0.8 breaks. At 1.2 s every piece breaks,
          // whatever its speed. A piece without a Rigidbody2D counts as landed and breaks at 0.5
          // s.
          if (since >= ChunksLast || (since >= ChunksFly && landed))
          {
            Bones.Cover(chips, t.position, ChunkChipsSize,
              ChunkChipsShare, 0f, ChunkChipsOut, ChunkChipsUp);
            // The chips still appear if he is gone; only the sound needs him.
            if (k.Self != null)
              Picks.Play("counter-crumble", t.position, CrackVolume,
                "hunter_cage_break", Random.Range(1.2f, 1.35f), k.Self);
            Object.Destroy(t.gameObject);
            pieces.RemoveAt(i);
          }
        }

        // Each piece is checked once per frame.
        yield return null;
      }
      // The emptied rig root is removed once every piece has broken.
      if (flung != null) Object.Destroy(flung);
    }
  }

  /// <summary>Emits <paramref name="count"/> particles from a system, flung
  /// sideways by up to <paramref name="outMost"/> and up by up to
  /// <paramref name="upMost"/>.</summary>
  internal static void Burst(ParticleSystem ps, int count,
      float upMost, float outMost, float life)
  {
    // Plays the system, emits count particles with their own velocities, then stops emitting, so
    // only these particles come from this call. Particles already alive keep running.
    if (ps == null) return;
    ps.Play(true);
    var p = new ParticleSystem.EmitParams { startLifetime = life, applyShapeToPosition = true };
    for (int i = 0; i < count; i++)
    {
      // Sideways speed is anywhere in ±outMost, and upward speed is 30% to 100% of upMost. For the
      // stance's dust (up 1), that gives 0.3 to 1, so every particle rises.
      p.velocity = new Vector3(
          Random.Range(-outMost, outMost),
          Random.Range(0.3f, 1.0f) * upMost, 0f);
      ps.Emit(p, 1);
    }
    ps.Stop(true);
  }
}
