/*
 * Turns a Spec, usually read from JSON, into a physics object that is drawn, made to hurt, and
 * then flown or held. Make places and builds the object, registers it in a static list and
 * launches it now or after a delay; Hold keeps it at an anchor until Release or ReleaseAt. While
 * it flies, FixedUpdate steers it, casts ahead for terrain and moves it. Wall, Parried and
 * HitHornet decide whether it breaks, sticks, bounces, runs along a floor or flies on. Every way
 * it can stop goes through End or Gone, and the static methods look up, cancel or clear a
 * thrower's shots through the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BossKit.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>A thrown thing, or a held one. One thing carries both because
/// they are the same object for most of them: it is made, it is seen, it can be
/// touched by the needle and it leaves its end somewhere. It is a component
/// a fight can reach for whenever it wants one.</summary>
internal sealed class Shot : MonoBehaviour
{
    /// <summary>
    /// Set once in Make and read everywhere after; specs made by With share their JObject fields,
    /// so those are not changed per shot.
    /// </summary>
    public Spec S;
    /// <summary>
    /// The thrower: it supplies sorting, the audio source near the loop, the catch target, and the
    /// key the static lookups filter on.
    /// </summary>
    public GameObject Owner;
    /// <summary>
    /// Units per second, moved by hand in FixedUpdate, not by the rigidbody.
    /// </summary>
    public Vector2 Velocity;

    /// <summary>
    /// Set when it lands on a floor with RunsOnFloor; from then on Steer changes nothing, so it
    /// keeps a flat, constant speed.
    /// </summary>
    private bool running;
    /// <summary>
    /// Set once the needle has sent it (Spent, Reverse or Deflect). After that, curve, pull, fall
    /// pull and catch-back stop, and any terrain it meets breaks it.
    /// </summary>
    private bool unpulled;
    /// <summary>
    /// Units from the thrower's position at which CatchBack catches, used when the thrower has no
    /// enabled collider.
    /// </summary>
    private const float CatchRadius = 2f;
    private Rigidbody2D body;
    private DamageHero hurt;
    private Collider2D box;
    private Transform drawing;
    /// <summary>
    /// The flight recipe started at launch; it is released when the shot sticks, fades or goes.
    /// </summary>
    private Recipe.Player fly;
    /// <summary>
    /// Seconds since launch or since the last Relaunch; Life, PullFrom, HomeFor, ReturnAfter and
    /// the stick stay are all measured against it.
    /// </summary>
    private float age;
    /// <summary>
    /// Seconds left before launch; Hold sets it to infinity, so a held shot never launches by
    /// itself.
    /// </summary>
    private float wait;
    /// <summary>
    /// Bounces still allowed, reset to Spec.Bounces by Relaunch.
    /// </summary>
    private int bounces;
    /// <summary>
    /// False while it waits or is held; Launch sets it and nothing clears it.
    /// </summary>
    private bool flying;
    private bool harmless;
    /// <summary>
    /// Once set, every later end path returns at once, so effects and the Ended event happen at
    /// most once.
    /// </summary>
    private bool ended;
    private bool stuck;
    /// <summary>
    /// Surface normal from the stick hit; Relaunch pushes the shot out along it.
    /// </summary>
    private Vector2 stuckNormal;
    private AudioSource loop;
    /// <summary>
    /// Read every LateUpdate while held; cleared by LetGo.
    /// </summary>
    private Func<Vector3> anchor;
    /// <summary>
    /// Unit direction of the throw, which Curve, Pull and CatchBack measure against; it stays right
    /// when the throw speed is zero.
    /// </summary>
    private Vector2 launchedAlong = Vector2.right;
    /// <summary>
    /// Age at which a stuck shot's stay is over; -1 while it is not stuck.
    /// </summary>
    private float until = -1f;
    /// <summary>
    /// -1 when not fading; otherwise seconds into the FadeOut.
    /// </summary>
    private float fade = -1f;
    /// <summary>
    /// Layer mask for the terrain cast in FixedUpdate.
    /// </summary>
    private const int Terrain = 256;
    /// <summary>
    /// Layer a Hittable shot is moved to in Build.
    /// </summary>
    private const int HittableLayer = 11;

    /// <summary>
    /// Every shot alive, across all throwers; OnDestroy removes entries, and the static methods
    /// iterate copies so a shot may end during the loop.
    /// </summary>
    private static readonly List<Shot> live = new List<Shot>();

    /// <summary>
    /// Raised at the hit point before the wall rule is chosen, so it fires for breaks, bounces,
    /// sticks and floor landings alike.
    /// </summary>
    public event Action<Shot, Vector2> HitTerrain;
    /// <summary>
    /// Raised only by CatchBack, just before a quiet End; a Return-path catch does not raise it.
    /// </summary>
    public event Action<Shot, Vector2> Caught;
    /// <summary>
    /// Raised by End, not by Gone, so vanishing offscreen or a cancelled wait reports no end.
    /// </summary>
    public event Action<Shot, Vector2> Ended;
    /// <summary>
    /// Raised whenever its damager reports hurting the hero, before any break.
    /// </summary>
    public event Action<Shot, Vector2> HitHero;

    public bool Stuck => stuck;
    public bool Running => running;
    /// <summary>
    /// True only between Hold and a release, and only while the shot has not ended.
    /// </summary>
    public bool Held => anchor != null && !flying && !ended;
    public bool Struck => unpulled;
    public bool Over => ended;

    public enum OnNeedle
    {
        /// <summary>
        /// Keeps its heading, tilted a few degrees, at the deflect speed, and becomes harmless.
        /// </summary>
        Deflect,
        /// <summary>Sent off the way the needle struck it, faster than it came.</summary>
        Reverse,
        /// <summary>
        /// Ends at once with the break recipe, sound and data.
        /// </summary>
        Break,
        /// <summary>Nothing more: it flies on as it was.</summary>
        Pass,
        /// <summary>It flies on the way it was going, at least at SpentSpeed,
        /// harmless from then on.</summary>
        Spent,
    }

    /// <summary>
    /// Only Home and Return are acted on in Steer; Arc changes nothing there and matters only to
    /// AimVelocity.
    /// </summary>
    public enum Path
    {
        /// <summary>Wherever it was aimed is where it is going.</summary>
        Straight,
        /// <summary>As straight is, and the world bends it downwards.</summary>
        Arc,
        /// <summary>Turns toward Hornet for HomeFor seconds, then goes straight on
        ///   in the turn it finished in.</summary>
        Home,
        /// <summary>Out for ReturnAfter seconds, and then back to its thrower,
        ///   who catches it.</summary>
        Return,
    }

    public enum OnWall
    {
        /// <summary>
        /// Ends where the cast hit, using the wall recipe and sound where given, else the break
        /// ones.
        /// </summary>
        Break,
        /// <summary>Stays where it landed for StickFor seconds, harmless.</summary>
        Stick,
        /// <summary>
        /// Reflects off the surface while bounces remain; after that it breaks as under Break.
        /// </summary>
        Bounce,
        /// <summary>
        /// No terrain cast is made at all, so it flies through everything until life, the needle or
        /// the hero end it.
        /// </summary>
        Pass,
    }

    /// <summary>What a shot is made of.</summary>
    public sealed class Spec
    {
        public OnNeedle Needle = OnNeedle.Deflect;
        /// <summary>
        /// Multiplier on the larger of current speed and Speed when it is deflected or reversed.
        /// </summary>
        public float DeflectSpeed = 2f;
        public float SpentSpeed = 40f;
        /// <summary>
        /// Added to the flight loop's pitch when a Spent parry keeps the loop playing.
        /// </summary>
        public float SpentPitchUp = 0.5f;

        /// <summary>
        /// Names the shot object and the drawing, cut, spot and recipe objects made for it, and
        /// appears in warnings.
        /// </summary>
        public string Name = "Shot";

        /// <summary>The image it is: a known library and clip, a picture cut out
        /// of the library, or a sprite Pictures makes. A shot with no picture
        /// flies unseen.</summary>
        public string Library;
        public string Clip;
        public string Sprite;
        /// <summary>
        /// Passed to Pictures.Make along with Sprite.
        /// </summary>
        public string Material;
        /// <summary>A clip of the library to cut a still picture out of instead of
        /// playing the clip.</summary>
        public string Cut;

        /// <summary>The corners of the rect Cut is taken from, in either order.</summary>
        public Vector2? CutFrom;
        public Vector2? CutTo;

        /// <summary>How bright a pixel has to be to be kept, and how little coloured.</summary>
        public float CutBright = 0.72f;
        public float CutSaturation = 0.38f;

        /// <summary>
        /// Scales the drawing only; the collider keeps Radius or Box as given.
        /// </summary>
        public float Scale = 1f;
        /// <summary>
        /// When null, renderers take the owner renderer's layer, and their order is two above the
        /// owner's.
        /// </summary>
        public string SortingLayer;
        public int? Order;
        /// <summary>
        /// When set, it replaces the spawn point's z, and Seat and Relaunch put the shot back at
        /// it.
        /// </summary>
        public float? Z;

        /// <summary>Turned to the direction it is going, with Mirrored flipping it
        /// upright when it goes left. Off, it only faces left or right.</summary>
        public bool FaceMotion = true;
        public bool Mirrored = true;

        /// <summary>
        /// Degrees added to the drawing's local rotation when it faces its motion.
        /// </summary>
        public float AngleOffset;
        /// <summary>
        /// Degrees per second the drawing turns; when nonzero, the body is no longer turned to face
        /// the motion.
        /// </summary>
        public float Spin;

        /// <summary>A looping sound that begins when it is thrown and stops the moment
        /// it stops being dangerous.</summary>
        public string FlyLoop;
        public float FlyLoopPitch = 1f;
        public float FlyLoopVolume = 1f;

        /// <summary>What plays on it while it flies, by a recipe's name; FlyData
        /// gives one inline instead.</summary>
        public string FlyRecipe;
        /// <summary>
        /// Played where it hits terrain, on a bounce or a break; StickRecipe takes its place for a
        /// stick.
        /// </summary>
        public string WallRecipe;
        public string BreakRecipe;
        /// <summary>What is left where the needle parries it.</summary>
        public string ParryRecipe;
        /// <summary>What sits where it stops under Stick, instead of WallRecipe.</summary>
        public string StickRecipe;
        /// <summary>
        /// Inline recipe data used only when no recipe name is given for the same moment.
        /// </summary>
        public JObject FlyData;
        public JObject WallData;
        public JObject BreakData;

        public string LaunchSound;
        public string WallSound;
        public string BreakSound;
        public float SoundVolume = 1f;
        /// <summary>
        /// Name of the shake profile looked up in ShakeOn; null means no shake.
        /// </summary>
        public string WallShake = "TinyShake";

        /// <summary>Its collider: a box where Box is given, a circle of Radius
        /// otherwise.</summary>
        public float Radius = 0.35f;
        /// <summary>
        /// Full size of the box; its shorter side, halved, also sets the terrain cast radius in
        /// place of Radius.
        /// </summary>
        public Vector2? Box;
        /// <summary>Whether the nail can hit it, rather than clash with it.</summary>
        public bool Hittable;
        /// <summary>What it does to Hornet when it touches her, and whether she can
        /// answer it with the needle at all.</summary>
        public int Damage = 1;
        /// <summary>
        /// Passed to Hurt.Make; Relaunch also turns clashing back on only when this is set and the
        /// shot is not Hittable.
        /// </summary>
        public bool Clashes = true;
        /// <summary>
        /// When off, touching the hero only raises HitHero and it flies on.
        /// </summary>
        public bool BreaksOnHero = true;

        public Path Path = Path.Straight;
        /// <summary>
        /// Launch speed for Fire and the default Release; AimVelocity also uses it as the
        /// horizontal speed for arcs.
        /// </summary>
        public float Speed = 20f;
        /// <summary>
        /// Steer clamps the speed to this on every step, after every other change.
        /// </summary>
        public float MaxSpeed = 60f;
        /// <summary>
        /// Seconds of flight before it breaks, or fades where FadeOut is set.
        /// </summary>
        public float Life = 4f;
        /// <summary>
        /// Multiplier on the world's 2D gravity, applied each step in Steer.
        /// </summary>
        public float Gravity;
        /// <summary>Added every second while it is flying, along its own direction.</summary>
        public float Accel;
        /// <summary>Added every second after PullFrom: x along the way it was
        /// launched, y upwards. Not once the needle has sent it.</summary>
        public Vector2 Pull;
        /// <summary>
        /// Age in seconds from which Pull and FallPull act and CatchBack may catch.
        /// </summary>
        public float PullFrom;
        /// <summary>Only while it is falling, straight down.</summary>
        public float FallPull;
        /// <summary>Caught by its thrower when it comes back to them after PullFrom -
        /// within the thrower's own collider where it has one, else within CatchRadius.</summary>
        public bool CatchBack;
        /// <summary>Degrees a second, turning its flight, mirrored for a leftward throw.</summary>
        public float Curve;
        /// <summary>Seconds over which Curve eases out to nothing.</summary>
        public float CurveEase;
        /// <summary>
        /// Degrees per second a Home shot may turn toward the hero.
        /// </summary>
        public float Turn = 120f;
        public float HomeFor = 1.2f;
        public float ReturnAfter = 0.5f;

        /// <summary>What becomes of it against terrain.</summary>
        public OnWall Wall = OnWall.Break;
        /// <summary>The clip it plays from where it stuck; left out, it keeps what
        /// it flew as.</summary>
        public string StickClip;
        /// <summary>
        /// Copied to the bounce counter at Make and Relaunch; it counts only under OnWall.Bounce.
        /// </summary>
        public int Bounces = 1;
        /// <summary>
        /// Share of velocity kept after each bounce: at 0.85, a 20 unit per second hit comes off at
        /// 17.
        /// </summary>
        public float BounceKeep = 0.85f;
        /// <summary>
        /// Seconds a stuck shot stays before it breaks or starts fading.
        /// </summary>
        public float StickFor = 1.2f;
        /// <summary>How far its tip goes into what it sticks in; negative leaves it
        /// where it hit.</summary>
        public float TipPast = -1f;
        /// <summary>
        /// Distance from the centre to the tip; TipAhead falls back to half of Length, then to
        /// Radius.
        /// </summary>
        public float Tip;
        /// <summary>
        /// When above zero, replaces TipAhead when the shot is seated under TipPast.
        /// </summary>
        public float StickTip;
        /// <summary>Added to its angle where it sticks with a StickClip, plus up to
        /// StickSpread either way.</summary>
        public float StickTurn;
        /// <summary>
        /// Half the width of the random range added to StickTurn.
        /// </summary>
        public float StickSpread;
        /// <summary>
        /// Turns the stuck shot by its flight angle instead of by the surface normal's angle.
        /// </summary>
        public bool StickKeepAngle;
        /// <summary>Its length, for how far its tip reaches; with Bite, how far it
        /// goes into what it sticks in.</summary>
        public float Length;
        /// <summary>
        /// With Length, the centre is seated Length/2 - Bite before the hit point: a Length of 2
        /// and a Bite of 0.3 puts it 0.7 back along its flight.
        /// </summary>
        public float Bite;

        /// <summary>The stick recipe plays at the hit point, turned the way it flew
        /// in; off, at the cast's centre, unturned.</summary>
        public bool DressTurned;

        /// <summary>Flipped when it sticks with a StickClip.</summary>
        public bool StickMirror;

        /// <summary>Landing on a floor, it runs along it instead of meeting it as a wall.</summary>
        public bool RunsOnFloor;
        /// <summary>
        /// Seconds of fading after its life or stay runs out; zero or less breaks it at once.
        /// </summary>
        public float FadeOut;

        /// <summary>Read from JSON, each field by its name with the first letter
        /// lowered; enums are read ignoring case.</summary>
        public static Spec FromJson(JObject j)
        {
            // Starts from the defaults, so any key missing from the JSON keeps its default value.
            var s = new Spec();
            // Reflects over every public instance field, so a new field on Spec is read with no
            // further code, as long as its type is handled below.
            foreach (var f in typeof(Spec).GetFields())
            {
                // "DeflectSpeed" is read from "deflectSpeed", for example.
                var key = char.ToLowerInvariant(f.Name[0]) + f.Name[1..];
                // Absent keys are skipped; a key present with an explicit JSON null is also
                // skipped.
                if (j[key] is null) continue;
                try
                {
                    // Vectors come only from arrays of at least two numbers, as in [1.5, 0.4]; any
                    // extra items are ignored, and a vector given in any other form is ignored
                    // without a warning.
                    if ((f.FieldType == typeof(Vector2?) || f.FieldType == typeof(Vector2)) && j[key] is JArray arr && arr.Count >= 2)
                    {
                        f.SetValue(s, new Vector2((float)arr[0]!, (float)arr[1]!));
                        continue;
                    }
                    // Enums are read from strings with case ignored, so "bounce" gives
                    // OnWall.Bounce; for nullable fields, a value present always sets them.
                    if (f.FieldType.IsEnum)
                        f.SetValue(s, Enum.Parse(f.FieldType, (string)j[key]!, true));
                    else if (f.FieldType == typeof(float))
                        f.SetValue(s, (float)j[key]!);
                    else if (f.FieldType == typeof(int))
                        f.SetValue(s, (int)j[key]!);
                    else if (f.FieldType == typeof(float?))
                        f.SetValue(s, (float)j[key]!);
                    else if (f.FieldType == typeof(int?))
                        f.SetValue(s, (int)j[key]!);
                    else if (f.FieldType == typeof(bool))
                        f.SetValue(s, (bool)j[key]!);
                    else if (f.FieldType == typeof(string))
                        f.SetValue(s, (string)j[key]!);
                    else if (f.FieldType == typeof(JObject) && j[key] is JObject obj)
                        f.SetValue(s, obj);
                }
                catch (Exception e) { Kit.Log.LogWarning($"shot: \"{key}\" unreadable ({e.Message})"); }
            }
            // A field whose value fails to convert was logged in the catch and keeps its default,
            // so one bad key never loses the whole spec.
            return s;
        }

        /// <summary>A copy with one thing changed - the spec comes full of fields and
        /// there is a great number of little differences between the ones a fight uses.</summary>
        public Spec With(Action<Spec> change)
        {
            // A shallow copy: value fields are independent, but the JObject fields still point to
            // the same objects as the original.
            var s = (Spec)MemberwiseClone();
            change(s);
            return s;
        }
    }

    /// <summary>Thrown in a direction, at once or after a delay.</summary>
    public static Shot Fire(Spec s, Vector3 from, Vector2 direction, GameObject owner, float delay = 0f)
    {
        // A direction of near zero length throws to the right rather than producing a NaN
        // velocity.
        var d = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector2.right;
        return Make(s, from, d * s.Speed, owner, delay);
    }

    /// <summary>Thrown at where something is rather than in a direction.</summary>
    public static Shot Aim(Spec s, Vector3 from, Vector3 target, GameObject owner, float delay = 0f) =>
        Make(s, from, AimVelocity(s, from, target), owner, delay);

    /// <summary>What a release at a point is measured by: the straight line, or for
    /// an arc the throw that lands on the point under its gravity.</summary>
    private static Vector2 AimVelocity(Spec s, Vector3 from, Vector3 target)
    {
        // Straight paths and gravity-free arcs simply head at the target at Speed.
        var d = (Vector2)(target - from);
        if (s.Path != Path.Arc || s.Gravity <= 0f) return (d.sqrMagnitude > 1e-6f ? d.normalized : Vector2.right) * s.Speed;
        // g is the downward pull Steer will apply, since Steer adds Physics2D.gravity * Gravity
        // each step.
        var g = s.Gravity * -Physics2D.gravity.y;
        // The horizontal speed is Speed, at least 1, signed toward the target, with a target
        // straight above or below counted as to the right.
        var vx = Mathf.Max(1f, s.Speed) * Mathf.Sign(d.x == 0f ? 1f : d.x);
        // Flight time is the horizontal distance over that speed, at least a quarter second so
        // close targets do not need huge vertical speeds.
        var t = Mathf.Max(0.25f, Mathf.Abs(d.x) / Mathf.Abs(vx));
        // Solves d.y = vy*t - g*t*t/2: with Speed 20, g 10 and d (10, 2), vx is 20, t is 0.5 and
        // vy is (2 + 1.25) / 0.5 = 6.5.
        return new Vector2(vx, (d.y + 0.5f * g * t * t) / t);
    }

    /// <summary>Held at an anchor, measured again each frame, until it is released.</summary>
    public static Shot Hold(Spec s, Func<Vector3> anchor, GameObject owner)
    {
        // An infinite delay keeps FixedUpdate's wait from ever launching it, so only a release
        // starts its flight.
        var shot = Make(s, anchor(), Vector2.zero, owner, float.PositiveInfinity);
        // Make as shown never returns null; the check is kept so the lines below never touch a
        // missing shot.
        if (shot == null) return null;
        shot.anchor = anchor;
        // Interpolation is off while held so the body shows exactly where LateUpdate places it
        // each frame.
        shot.body.interpolation = RigidbodyInterpolation2D.None;
        // Build hid the drawing until launch; a held shot has to be seen, and its loop plays while
        // it is held.
        shot.drawing.gameObject.SetActive(true);
        shot.StartLoop();
        return shot;
    }

    /// <summary>Let go of while held, flying the given way, at the given speed if
    /// there is one, else at the spec's.</summary>
    public void Release(Vector2 direction, float speed = -1f)
    {
        // A shot that was never held, or has already flown or ended, ignores the call.
        if (!Held) return;
        var d = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector2.right;
        // Only a positive speed overrides, so 0 and the default -1 both fall back to Spec.Speed.
        LetGo(d * (speed > 0f ? speed : S.Speed));
    }

    /// <summary>Let go of a held shot so it flies toward a point, aimed from where
    /// it is the moment it is let go.</summary>
    public void ReleaseAt(Vector3 target) { if (Held) { var v = AimVelocity(S, transform.position, target); LetGo(v); } }

    private void LetGo(Vector2 velocity)
    {
        // Keeps the last throw direction when released at zero speed.
        Velocity = velocity;
        if (velocity.sqrMagnitude > 1e-6f) launchedAlong = velocity.normalized;
        anchor = null;
        // Syncs the body to the last anchor position before interpolation resumes, so the first
        // flying step starts from the hand.
        body.position = transform.position;
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
        // Turned to match, unless it spins.
        if (S.FaceMotion && S.Spin == 0f && Velocity.sqrMagnitude > 1e-4f)
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);
        // Launch plays the launch sound and flight recipe; the loop started in Hold keeps playing
        // because StartLoop does nothing when a loop exists.
        Launch();
    }

    /// <summary>The place it is held at is measured after the fight has moved what it
    /// is held from this beat, so it reads where the hand is now.</summary>
    private void LateUpdate()
    {
        // Only a held shot follows its anchor; once flying or ended, the anchor is ignored.
        if (anchor is null || flying || ended) return;
        var p = anchor();
        transform.position = p;
        body.position = p;
    }

    /// <summary>Placed, registered and started, one way for all of them: launched
    /// at once, or after its delay.</summary>
    private static Shot Make(Spec s, Vector3 from, Vector2 velocity, GameObject owner, float delay)
    {
        // The shot starts on a fixed layer; Build may move it to HittableLayer.
        var g = new GameObject(s.Name) { layer = Hurt.Layer };
        // A Spec.Z replaces only the depth, keeping the given x and y.
        g.transform.position = s.Z is { } z ? new Vector3(from.x, from.y, z) : from;
        var shot = g.AddComponent<Shot>();
        shot.S = s;
        shot.Owner = owner;
        shot.Velocity = velocity;
        if (velocity.sqrMagnitude > 1e-6f) shot.launchedAlong = velocity.normalized;
        // Negative delays count as zero and launch at once.
        shot.wait = Mathf.Max(0f, delay);
        shot.bounces = s.Bounces;
        // Build runs before registering and launching, so the collider, damager and drawing all
        // exist when Launch enables them.
        shot.Build();
        live.Add(shot);
        if (shot.wait <= 0f) shot.Launch();
        else g.SetActive(true);
        return shot;
    }

    private void Build()
    {
        if (S.Box is { } size)
        {
            var boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.size = size;
            box = boxCollider;
        }
        else
        {
            var circle = gameObject.AddComponent<CircleCollider2D>();
            circle.radius = S.Radius;
            box = circle;
        }
        // The collider stays off until Launch; until then a waiting or held shot touches nothing.
        box.isTrigger = true;
        box.enabled = false;

        // Hurt.Make returns both the damager and the rigidbody, which the shot moves by hand from
        // then on.
        hurt = Hurt.Make(gameObject, S.Damage, S.Clashes, out body);
        body.interpolation = RigidbodyInterpolation2D.Interpolate;
        // Each clash direction becomes the side passed to Parried, which Reverse then throws
        // along.
        hurt.ClashEvents.OnClashUp.AddListener(() => Parried(Vector2.up));
        hurt.ClashEvents.OnClashDown.AddListener(() => Parried(Vector2.down));
        hurt.ClashEvents.OnClashLeft.AddListener(() => Parried(Vector2.left));
        hurt.ClashEvents.OnClashRight.AddListener(() => Parried(Vector2.right));
        hurt.OnDamagedHero.AddListener(HitHornet);
        // The damager is off until Launch or Relaunch, so a waiting or held shot cannot hurt the
        // hero.
        hurt.enabled = false;

        if (S.Hittable)
        {
            // A Hittable shot does not clash; ShotHit, pointed back at this shot, is added in
            // place of clashing.
            hurt.canClashTink = false;
            gameObject.layer = HittableLayer;
            var hit = gameObject.AddComponent<ShotHit>();
            Added.FillNulls(hit);
            hit.Shot = this;
        }

        // The picture lives on a child, so Turn can spin and flip it without turning the body or
        // its collider.
        var art = new GameObject(S.Name + " Drawing");
        art.transform.SetParent(transform, false);
        drawing = art.transform;

        var drawn = false;
        // First choice: an animated clip from a named library, with its first frame as the
        // starting sprite.
        if (S.Library != null && S.Clip != null)
        {
            var library = Library.Get(S.Library);
            var clip = library?.GetClipByName(S.Clip);
            if (clip != null && clip.frames.Length != 0)
            {
                tk2dBaseSprite.AddComponent<tk2dSprite>(art, clip.frames[0].spriteCollection, clip.frames[0].spriteId);
                var animator = art.AddComponent<tk2dSpriteAnimator>();
                animator.Library = library;
                var looped = Looping(clip);
                // Once-only clips are replaced by a looping copy so the animation keeps playing
                // for the whole flight.
                animator.Play(looped, 0f, looped.fps);
                drawn = true;
            }
        }

        // Second choice: a still cut from a library clip, tried only when no clip played and both
        // corners are given.
        if (!drawn && S.Cut != null && S.Library != null && S.CutFrom is { } cutFrom && S.CutTo is { } cutTo)
        {
            // The corners may come in any order; the min and max of each axis rebuild the rect.
            var rect = Rect.MinMaxRect(Mathf.Min(cutFrom.x, cutTo.x), Mathf.Min(cutFrom.y, cutTo.y), Mathf.Max(cutFrom.x, cutTo.x), Mathf.Max(cutFrom.y, cutTo.y));
            var keep = new Cutout.Keep { MinBright = S.CutBright, MaxSaturation = S.CutSaturation };
            var picture = Cutout.FromLibrary(S.Library, S.Cut, rect, keep, out var why);
            if (picture != null)
            {
                var cut = new GameObject(S.Name + " Cut");
                cut.transform.SetParent(art.transform, false);
                // Offset by minus the rect's centre within the drawing.
                cut.transform.localPosition = -(Vector3)rect.center;
                cut.AddComponent<SpriteRenderer>().sprite = picture;
            }
            else
            {
                Kit.Log.LogWarning($"shot: {S.Name}: no cutout ({why})");
            }
            // A failed cut still counts as drawn, so a sprite is not tried and the shot flies
            // unseen with only the warning.
            drawn = true;
        }

        // Third choice: a sprite from Pictures; with nothing set, the shot flies unseen with no
        // warning.
        if (!drawn)
        {
            if (S.Sprite != null)
            {
                var renderer = Pictures.Make(S.Sprite, S.Material, null, out var why);
                if (renderer != null) Pictures.Root(renderer).transform.SetParent(art.transform, false);
                else Kit.Log.LogWarning($"shot: {S.Name}: {why}");
            }
            else if (S.Library != null || S.Clip != null)
            {
                Kit.Log.LogWarning($"shot: {S.Name}: no clip {S.Clip} in {S.Library}");
            }
        }

        // Scale applies to the drawing root; Turn later sets its x and y signs but keeps this
        // size.
        art.transform.localScale = Vector3.one * S.Scale;
        var ownerArt = Owner != null ? Owner.GetComponent<Renderer>() : null;
        foreach (var r in art.GetComponentsInChildren<Renderer>(true))
        {
            if (S.SortingLayer != null) r.sortingLayerName = S.SortingLayer;
            else if (ownerArt != null) r.sortingLayerID = ownerArt.sortingLayerID;

            if (S.Order is { } order) r.sortingOrder = order;
            else if (ownerArt != null) r.sortingOrder = ownerArt.sortingOrder + 2;
        }
        // The drawing stays hidden until Launch or Hold shows it.
        art.SetActive(false);

        // The body is turned toward the throw from the start unless the shot spins; Turn then sets
        // the drawing's scale and offset to match.
        if (S.FaceMotion && S.Spin == 0f && Velocity.sqrMagnitude > 1e-4f)
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);
        Turn();
    }

    private void Launch()
    {
        flying = true;
        // Collider, damager and drawing are switched on together at launch.
        box.enabled = true;
        hurt.enabled = true;
        drawing.gameObject.SetActive(true);
        Sound(S.LaunchSound);
        StartLoop();
        if (S.FlyRecipe != null)
            fly = Recipe.Play(S.FlyRecipe, transform, Velocity.x >= 0f);
        else if (S.FlyData != null)
            fly = Recipe.PlayData(S.FlyData, transform, Velocity.x >= 0f, S.Name + " flight");
    }

    private void StartLoop()
    {
        // Only one loop per shot: a loop already started by Hold or kept through a Spent parry is
        // left alone.
        if (loop != null || string.IsNullOrEmpty(S.FlyLoop)) return;
        // The owner's first audio source, if any, is handed to the sound code along with the shot.
        var near = Owner != null ? Owner.GetComponentInChildren<AudioSource>() : null;
        loop = BossKit.Core.Sound.Loop(BossKit.Core.Sound.Pick(S.FlyLoop, S.FlyLoop), gameObject, S.FlyLoopPitch, S.FlyLoopVolume, near);
    }

    private void FixedUpdate()
    {
        // Ended shots may still get a frame before Destroy takes effect; nothing may run on them
        // then.
        if (ended) return;
        var dt = Time.fixedDeltaTime;

        if (!flying)
        {
            // Waiting shots count down in fixed time and launch on the step the wait reaches zero.
            wait -= dt;
            if (wait <= 0f) Launch();
            return;
        }

        age += dt;

        // A stuck shot sits still until its stay ends, then either starts fading or breaks with
        // the break recipe and data but no sound.
        if (stuck && fade < 0f)
        {
            if (age < until) return;
            if (S.FadeOut > 0f)
            {
                // Fading starts on the next step through the fade branch; fade is no longer
                // negative, so this branch is never entered again.
                fade = 0f;
                return;
            }
            End("its stay ended", S.BreakRecipe, null, true, S.BreakData);
            return;
        }

        // The fade branch runs before the life check, so a fading shot does nothing else until it
        // ends.
        if (fade >= 0f)
        {
            fade += dt;
            // Damps speed by 0.875 per sixtieth of a second: at a 0.02 second step, about 0.85 of
            // the speed is kept each step.
            Velocity *= Mathf.Pow(0.875f, dt * 60f);
            // Alpha falls from 1 to 0 over FadeOut seconds, after which the shot ends quietly with
            // no effects.
            Alpha(1f - fade / S.FadeOut);
            body.MovePosition(body.position + Velocity * dt);
            if (fade >= S.FadeOut) End("its life ran out", null, null, true, null);
            return;
        }

        // Running out of life breaks it with the break recipe and sound, or, where FadeOut is set,
        // makes it harmless and lets it drift out.
        if (age >= S.Life)
        {
            if (S.FadeOut > 0f)
            {
                fade = 0f;
                Harmless();
                fly?.Release();
                return;
            }
            End("its life ran out", S.BreakRecipe, S.BreakSound, true, null);
            return;
        }

        // Steer can end the shot through a catch, so the ended check must follow before it is
        // moved.
        Steer(dt);
        if (ended) return;

        // Faces the body along its motion; Spin leaves the body still and turns only the drawing
        // in Turn.
        if (S.FaceMotion && S.Spin == 0f && Velocity.sqrMagnitude > 1e-4f)
            body.MoveRotation(Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);

        var here = body.position;
        var step = Velocity * dt;
        var distance = step.magnitude;
        // Casts ahead only when it actually moves and the wall rule is not Pass.
        if (distance > 1e-5f && S.Wall != OnWall.Pass)
        {
            // The cast is 80% of the shorter half-extent of the collider, so it touches terrain
            // slightly later than the full shape would.
            var half = S.Box is { } b ? Mathf.Min(b.x, b.y) * 0.5f : S.Radius;
            // For a seated stick, the cast reaches further by the tip length less TipPast and the
            // cast radius: a tip of 1, TipPast 0.2 and cast radius 0.28 add 0.52, so the tip finds
            // the wall before the body does.
            var reach = S.Wall == OnWall.Stick && S.TipPast >= 0f ? Mathf.Max(0f, TipAhead() - S.TipPast - half * 0.8f) : 0f;
            var hit = Physics2D.CircleCast(here, half * 0.8f, step / distance, distance + reach, Terrain);
            if (hit.collider != null)
            {
                // The step is not taken; Wall places the shot itself by the rule for terrain.
                Wall(hit, here);
                return;
            }
        }

        body.MovePosition(here + step);

        var cam = GameCameras.instance != null ? GameCameras.instance.mainCamera : null;
        // A shot more than 45 units from the main camera (2025 is 45 squared) vanishes with no
        // effects and no Ended event.
        if (cam != null && ((Vector2)cam.transform.position - here).sqrMagnitude > 2025f)
            Gone();
    }

    private void Steer(float dt)
    {
        // A shot running along a floor gets no gravity, pull, curve, homing or clamp, so it keeps
        // its speed and flat course.
        if (running) return;

        if (S.Curve != 0f && !unpulled)
        {
            // The ease factor falls from 1 at launch to 0 at CurveEase: halfway it is 1 -
            // sin(45°), about 0.29; with no CurveEase, Curve never fades.
            var ease = S.CurveEase > 0f ? 1f - Mathf.Sin(Mathf.PI / 2f * Mathf.Clamp01(age / S.CurveEase)) : 1f;
            // The curve is mirrored for leftward throws, so a given Curve bends a left and a right
            // throw the same way relative to their thrower.
            var side = launchedAlong.x >= 0f ? 1f : -1f;
            Velocity = Quaternion.Euler(0f, 0f, S.Curve * side * ease * dt) * Velocity;
        }

        if (S.Gravity != 0f)
            Velocity += Physics2D.gravity * S.Gravity * dt;

        // Pull.x acts along the original throw direction, not the current one, so a positive
        // Pull.x speeds it away and a negative one draws it back.
        if (S.Pull != Vector2.zero && !unpulled && age >= S.PullFrom)
            Velocity += (launchedAlong * S.Pull.x + Vector2.up * S.Pull.y) * dt;

        if (S.FallPull != 0f && !unpulled && age >= S.PullFrom && Velocity.y < 0f)
            Velocity += Vector2.down * S.FallPull * dt;

        // Catches only a shot past PullFrom that is now moving against its throw direction and has
        // reached the thrower, so it cannot be caught on the way out.
        if (S.CatchBack && !unpulled && Owner != null && age > S.PullFrom && Vector2.Dot(Velocity, launchedAlong) < 0f && AtThrower(Owner))
        {
            Caught?.Invoke(this, body.position);
            End("caught by its thrower", null, null, true, null);
            return;
        }

        if (S.Accel != 0f && Velocity.sqrMagnitude > 1e-4f)
            Velocity += Velocity.normalized * S.Accel * dt;

        // Homing turns at most Turn degrees a second and stops turning after HomeFor seconds,
        // leaving the shot on its last heading.
        if (S.Path == Path.Home && age <= S.HomeFor && HeroController.instance != null)
        {
            Velocity = TurnToward(Velocity, (Vector2)HeroController.instance.transform.position - body.position, S.Turn * dt);
        }
        else if (S.Path == Path.Return && age >= S.ReturnAfter && Owner != null)
        {
            var back = (Vector2)Owner.transform.position - body.position;
            // Within one unit of the thrower's position, the Return path ends quietly with no
            // effects and without raising Caught.
            if (back.magnitude < 1f)
            {
                End("caught by its thrower", null, null, true, null);
                return;
            }
            // Turns up to 360 degrees a second toward the thrower and adds a push toward them each
            // second, equal to |Accel| or, when Accel is zero, Speed.
            Velocity = TurnToward(Velocity, back, 360f * dt) + back.normalized * Mathf.Abs(S.Accel == 0f ? S.Speed : S.Accel) * dt;
        }

        // With MaxSpeed 60, a velocity of (80, 0) is cut to (60, 0); direction is kept.
        if (Velocity.magnitude > S.MaxSpeed)
            Velocity = Velocity.normalized * S.MaxSpeed;
    }

    private bool AtThrower(GameObject owner)
    {
        var at = body.position;
        var col = owner.GetComponent<Collider2D>();
        // A disabled collider is ignored, and the catch falls back to distance from the thrower's
        // position.
        if (col is { } && col.enabled)
        {
            var bounds = col.bounds;
            // Expand grows the bounds' size by this amount, so each side moves out by one Radius.
            bounds.Expand(2f * S.Radius);
            // Tests at the bounds' own depth, so only x and y decide the catch.
            if (bounds.Contains(new Vector3(at.x, at.y, bounds.center.z))) return true;
        }
        // Within CatchRadius units of the thrower's position, the shot is caught even outside the
        // collider.
        return ((Vector2)owner.transform.position - at).sqrMagnitude < CatchRadius * CatchRadius;
    }

    private static Vector2 TurnToward(Vector2 v, Vector2 to, float maxDegrees)
    {
        // A zero velocity or target direction leaves the velocity as it is, since neither has an
        // angle.
        if (to.sqrMagnitude < 1e-6f || v.sqrMagnitude < 1e-6f) return v;
        var angle = Vector2.SignedAngle(v, to);
        // The signed angle is clamped to the step: a shot heading right with the target straight
        // up and 2 degrees allowed turns by 2 degrees, keeping its speed.
        return Quaternion.Euler(0f, 0f, Mathf.Clamp(angle, -maxDegrees, maxDegrees)) * v;
    }

    private void Update()
    {
        // Runs each rendered frame so the drawing's spin is smooth between fixed steps.
        if (!ended) Turn();
    }

    private void Turn()
    {
        // A stuck shot keeps the pose that Wall gave it.
        if (drawing == null || stuck) return;

        if (S.Spin != 0f)
        {
            drawing.Rotate(0f, 0f, S.Spin * Time.deltaTime);
            return;
        }

        if (!S.FaceMotion)
        {
            // Not facing motion, the picture only flips: x scale is -Scale going right and +Scale
            // going left.
            drawing.localScale = new Vector3((Velocity.x >= 0f ? -1f : 1f) * S.Scale, S.Scale, 1f);
            return;
        }

        if (!S.Mirrored)
        {
            // Facing motion without mirroring, a leftward shot is turned to its motion and shows
            // upside down.
            drawing.localScale = Vector3.one * S.Scale;
            drawing.localRotation = Quaternion.Euler(0f, 0f, S.AngleOffset);
            return;
        }

        var right = Velocity.x >= 0f;
        // x is always flipped; y is negated when going left, so the picture, turned by the body to
        // its motion, stays upright.
        drawing.localScale = new Vector3(-S.Scale, right ? S.Scale : -S.Scale, 1f);
        drawing.localRotation = Quaternion.Euler(0f, 0f, S.AngleOffset);
    }

    private void Wall(RaycastHit2D hit, Vector2 from)
    {
        // The cast's centroid is where the shrunken circle would stop, just off the surface, and
        // most outcomes place the shot there.
        var at = hit.centroid;
        HitTerrain?.Invoke(this, at);

        // After the needle has sent it, any terrain breaks it, whatever the wall rule.
        if (unpulled)
        {
            body.position = at;
            End("broke on the terrain after her needle sent it", S.WallRecipe ?? S.BreakRecipe, S.WallSound ?? S.BreakSound, false, S.WallData ?? S.BreakData);
            return;
        }

        // Only a surface facing mostly up (normal y above 0.7) counts as floor, and only the first
        // landing turns into running.
        if (S.RunsOnFloor && !running && hit.normal.y > 0.7f)
        {
            running = true;
            // Keeps the full speed but runs flat in the direction of its horizontal motion:
            // landing at (3, -4) runs at (5, 0).
            Velocity = new Vector2(Velocity.x >= 0f ? 1f : -1f, 0f) * Velocity.magnitude;
            // Lifted 0.05 along the normal so the next cast does not start inside the surface.
            body.position = at + hit.normal * 0.05f;
            ShakeOn();
            return;
        }

        if (S.Wall == OnWall.Bounce && bounces > 0)
        {
            bounces--;
            // A wall hit at (10, -5) on a floor with normal up comes off at (10, 5) times
            // BounceKeep.
            Velocity = Vector2.Reflect(Velocity, hit.normal) * S.BounceKeep;
            body.position = at + hit.normal * 0.05f;
            Dress(S.WallRecipe, at, S.WallData, 0f);
            Sound(S.WallSound);
            ShakeOn();
            return;
        }

        if (S.Wall == OnWall.Stick)
        {
            stuck = true;
            stuckNormal = hit.normal;
            // A shot that has stopped uses the surface's inward direction to seat and turn itself.
            var along = Velocity.sqrMagnitude > 1e-4f ? Velocity.normalized : -hit.normal;
            var angle = Mathf.Atan2(along.y, along.x) * Mathf.Rad2Deg;

            // Seated so the tip is TipPast into the surface: a tip of 1 with TipPast 0.2 puts the
            // centre 0.8 before the hit point along its flight.
            if (S.TipPast >= 0f)
                Seat(hit.point - along * ((S.StickTip > 0f ? S.StickTip : TipAhead()) - S.TipPast));
            else if (S.Bite > 0f && S.Length > 0f)
                Seat(hit.point - along * (S.Length * 0.5f - S.Bite));
            else
                body.position = at;

            // Zeroed and made harmless while it stays; until marks when the stay ends.
            Velocity = Vector2.zero;
            Harmless();
            until = age + S.StickFor;

            // A stick clip replaces the flying animation only when the drawing has an animator, so
            // a cut or sprite shot keeps its picture.
            if (S.StickClip != null && S.Library != null)
            {
                var clip = Library.Get(S.Library)?.GetClipByName(S.StickClip);
                if (clip != null && drawing.GetComponent<tk2dSpriteAnimator>() is { } animator)
                {
                    animator.Play(clip);
                    // Without TipPast the centre is moved onto the hit point itself, replacing the
                    // earlier placement.
                    if (S.TipPast < 0f) Seat(hit.point);
                    var turn = S.StickTurn + UnityEngine.Random.Range(-S.StickSpread, S.StickSpread);
                    // Turned by the surface normal's angle, or by the flight angle with
                    // StickKeepAngle, plus StickTurn and a random spread.
                    var facing = S.StickKeepAngle ? angle : Mathf.Atan2(hit.normal.y, hit.normal.x) * Mathf.Rad2Deg;
                    transform.rotation = Quaternion.Euler(0f, 0f, facing + turn);
                    if (S.Spin != 0f)
                        drawing.localRotation = Quaternion.Euler(0f, 0f, S.AngleOffset);
                    if (S.StickMirror)
                        drawing.localScale = new Vector3(-drawing.localScale.x, drawing.localScale.y, 1f);
                }
            }

            // With DressTurned the recipe sits on the hit point turned along the flight; otherwise
            // at the cast's centre with no turn.
            if (S.DressTurned)
                Dress(S.StickRecipe ?? S.WallRecipe, hit.point, S.WallData, angle);
            else
                Dress(S.StickRecipe ?? S.WallRecipe, at, S.WallData, 0f);
            Sound(S.WallSound);
            ShakeOn();
            // The flight recipe stops while stuck; Relaunch starts a new one.
            fly?.Release();
            return;
        }

        // Any case not handled above breaks at the cast's centre: no Bounce rule, or no bounces
        // left.
        body.position = at;
        ShakeOn();
        End("hit the terrain", S.WallRecipe ?? S.BreakRecipe, S.WallSound ?? S.BreakSound, false, S.WallData ?? S.BreakData);
    }

    /// <summary>
    /// Lets ShotHit send a needle hit through the same path as a clash.
    /// </summary>
    internal void NeedleHit(Vector2 side) => Parried(side);

    private void Parried(Vector2 side)
    {
        // Shots already ended, stuck, spent or faded answer the needle no more.
        if (ended || harmless) return;

        // The parry recipe plays before the rule is chosen, so it shows for every outcome,
        // including Pass.
        Dress(S.ParryRecipe, transform.position, null, 0f);

        if (S.Needle == OnNeedle.Break)
        {
            End("broken by the needle", S.BreakRecipe, S.BreakSound, false, S.BreakData);
            return;
        }

        if (S.Needle == OnNeedle.Pass) return;

        if (S.Needle == OnNeedle.Spent)
        {
            unpulled = true;
            // Keeps its own heading, or the throw direction if it had stopped, at no less than
            // SpentSpeed.
            var along = Velocity.sqrMagnitude > 1e-4f ? Velocity.normalized : launchedAlong;
            Velocity = along * Mathf.Max(Velocity.magnitude, S.SpentSpeed);
            // The flight loop keeps playing, pitched up.
            var kept = loop;
            loop = null;
            Harmless();
            loop = kept;
            if (loop != null) loop.pitch += S.SpentPitchUp;
            return;
        }

        // With speed 15, Speed 20 and DeflectSpeed 2, it leaves at 40.
        var speed = Mathf.Max(Velocity.magnitude, S.Speed) * S.DeflectSpeed;
        unpulled = true;

        if (S.Needle == OnNeedle.Reverse)
        {
            // Reverse throws along the clash side with up to 8 degrees of scatter, whichever way
            // the shot was going.
            Velocity = (Vector2)(Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-8f, 8f)) * side) * speed;
        }
        else
        {
            var heading = Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg;
            float tilt;
            // A shot within a degree of flat right is tilted 10–13 degrees counterclockwise; one
            // flat left is tilted the same amount clockwise, so both rise; any other heading is
            // tilted 5–10 degrees either way.
            if (Mathf.Abs(Mathf.DeltaAngle(heading, 0f)) <= 1f)
                tilt = UnityEngine.Random.Range(10f, 13f);
            else if (Mathf.Abs(Mathf.DeltaAngle(heading, 180f)) <= 1f)
                tilt = -UnityEngine.Random.Range(10f, 13f);
            else
                tilt = UnityEngine.Random.Range(5f, 10f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
            Velocity = (Vector2)(Quaternion.Euler(0f, 0f, tilt) * Velocity.normalized) * speed;
        }

        // From here on, it can hurt no one and cannot be parried again.
        Harmless();
    }

    private void HitHornet()
    {
        HitHero?.Invoke(this, body.position);
        // Breaking on the hero uses the break recipe, sound and data.
        if (S.BreaksOnHero && !ended)
            End("broke on Hornet", S.BreakRecipe, S.BreakSound, false, S.BreakData);
    }

    private void Alpha(float a)
    {
        // Sets alpha on both plain sprites and 2D Toolkit sprites under the drawing, clamped to
        // 0–1.
        if (drawing == null) return;
        foreach (var sr in drawing.GetComponentsInChildren<SpriteRenderer>())
        {
            var c = sr.color;
            c.a = Mathf.Clamp01(a);
            sr.color = c;
        }
        foreach (var sprite in drawing.GetComponentsInChildren<tk2dBaseSprite>())
        {
            var c = sprite.color;
            c.a = Mathf.Clamp01(a);
            sprite.color = c;
        }
    }

    private void Harmless()
    {
        // Stops the flight loop and disarms the shot: no damage, no clash, no collider. Relaunch
        // undoes each of these.
        if (loop != null) loop.Stop();
        harmless = true;
        hurt.damageDealt = 0;
        hurt.canClashTink = false;
        hurt.enabled = false;
        box.enabled = false;
    }

    private void End(string why, string recipe, string sound, bool quiet = false, JObject data = null)
    {
        // Repeated calls, as when a shot breaks on the hero in the same step it ends otherwise, do
        // nothing.
        if (ended) return;
        ended = true;
        Harmless();
        // Effects play where the body is now; callers that broke on terrain have already moved it
        // to the cast point, and the transform is brought to it first.
        transform.position = new Vector3(body.position.x, body.position.y, transform.position.z);
        Dress(recipe, transform.position, data, 0f);
        if (!quiet || sound != null) Sound(sound);
        fly?.Release();
        try
        {
            // A failing Ended handler is logged so the shot is still destroyed and not left
            // half-ended.
            Ended?.Invoke(this, transform.position);
        }
        catch (Exception e)
        {
            Kit.Log.LogError($"shot: {S.Name}: its end threw: {e}");
        }
        Destroy(gameObject);
    }

    private void Gone()
    {
        // Vanishes with no effects and no Ended event, for shots offscreen or cancelled before
        // launch.
        if (ended) return;
        ended = true;
        fly?.Release();
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Every shot leaves the shared list here, however it ended, including when its object is
        // destroyed by something else.
        live.Remove(this);
        if (fly != null) fly.Release();
    }

    private void Dress(string recipe, Vector3 at, JObject data = null, float turn = 0f)
    {
        // With neither a recipe name nor data, there is nothing to play.
        if (recipe == null && data == null) return;
        // A throwaway spot holds the recipe so it outlives the shot, and it is destroyed after six
        // seconds.
        var spot = new GameObject(S.Name + " Spot");
        spot.transform.position = at;
        var player = recipe != null
            ? Recipe.Play(recipe, spot.transform, Velocity.x >= 0f)
            : Recipe.PlayData(data, spot.transform, Velocity.x >= 0f, S.Name + " end");
        // The turn given here becomes the recipe's base turn.
        if (player != null) player.BaseTurn = turn;
        Destroy(spot, 6f);
    }

    private void Seat(Vector2 p)
    {
        body.position = p;
        // Moves body and transform together, putting depth at Z or at 0.
        transform.position = new Vector3(p.x, p.y, S.Z.GetValueOrDefault());
    }

    /// <summary>
    /// With Tip 0, Length 2 gives 1; with neither set, the radius is the tip.
    /// </summary>
    private float TipAhead() => S.Tip > 0f ? S.Tip : S.Length > 0f ? S.Length * 0.5f : S.Radius;

    private void Sound(string name)
    {
        if (string.IsNullOrEmpty(name)) return;
        // Names not known to Picks are passed on as the sound name itself, played at the shot with
        // the owner.
        Picks.Play(name, transform.position, S.SoundVolume, Picks.Has(name) ? null : name, 1f, Owner);
    }

    private void ShakeOn()
    {
        if (S.WallShake == null) return;
        var profile = Shake.Profile(S.WallShake);
        // An unknown profile name shakes nothing.
        if (profile is { }) Shake.Do(profile, this);
    }

    public static void CancelPending(GameObject owner)
    {
        // Iterates a copy, since ending a shot removes it from the list.
        foreach (var shot in live.ToArray())
        {
            // Only shots not yet flying are touched: ones still waiting and held ones.
            if (shot == null || shot.Owner != owner || shot.flying) continue;
            // A held shot breaks where it is held, with the break effects; a waiting one vanishes
            // unseen.
            if (shot.Held)
                shot.End("dropped (its holder was cut off)", shot.S.BreakRecipe, shot.S.BreakSound, false, shot.S.BreakData);
            else
                shot.Gone();
        }
    }

    public static void ClearAll(GameObject owner)
    {
        foreach (var shot in live.ToArray())
        {
            if (shot == null || shot.Owner != owner) continue;
            // Every shot of the thrower, flying or not, is disarmed and ended with no effects,
            // though Ended still fires.
            shot.Harmless();
            shot.End("cleared (its thrower is gone)", null, null, true, null);
        }
    }

    /// <summary>
    /// Shots already ended but not yet destroyed are not counted.
    /// </summary>
    public static int Count(GameObject owner) =>
        live.FindAll(s => s != null && s.Owner == owner && !s.ended).Count;

    /// <summary>
    /// Fading shots are left out, since Relaunch refuses them.
    /// </summary>
    public static List<Shot> StuckOf(GameObject owner) =>
        live.FindAll(s => s != null && s.Owner == owner && s.stuck && !s.ended && s.fade < 0f);

    public bool Relaunch(Vector2 velocity)
    {
        // Only a shot still stuck and not fading can be sent again; anything else returns false
        // and is left unchanged.
        if (ended || !stuck || fade >= 0f) return false;

        stuck = false;
        until = -1f;
        // Age restarts, so Life, PullFrom and the path timings count again from this throw.
        age = 0f;
        running = false;
        bounces = S.Bounces;
        Velocity = velocity;
        if (velocity.sqrMagnitude > 1e-6f) launchedAlong = velocity.normalized;

        var clearance = (S.Box is { } b ? Mathf.Min(b.x, b.y) * 0.5f : S.Radius) * 0.8f;
        // Pushed out along the stick normal by the cast radius plus a margin, so the first cast
        // does not start inside the surface.
        body.position += stuckNormal * (clearance + 0.05f);
        var angle = S.FaceMotion && S.Spin == 0f && velocity.sqrMagnitude > 1e-6f
            ? Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg
            : 0f;
        // Body and transform are set together so the pose is right on this frame rather than after
        // the next physics step.
        body.rotation = angle;
        transform.SetPositionAndRotation(new Vector3(body.position.x, body.position.y, S.Z.GetValueOrDefault()), Quaternion.Euler(0f, 0f, angle));

        // Where a stick clip replaced the animation, the flying clip plays again, looped as in
        // Build.
        if (S.StickClip != null && S.Library != null && S.Clip != null)
        {
            var clip = Library.Get(S.Library)?.GetClipByName(S.Clip);
            if (clip != null && drawing.GetComponent<tk2dSpriteAnimator>() is { } animator)
            {
                var looped = Looping(clip);
                animator.Play(looped, 0f, looped.fps);
            }
        }

        harmless = false;
        hurt.damageDealt = S.Damage;
        // Clashing returns only for a shot that clashes and is not Hittable, matching what Build
        // set up.
        hurt.canClashTink = S.Clashes && !S.Hittable;
        hurt.enabled = true;
        box.enabled = true;
        Sound(S.LaunchSound);
        // The loop stopped by Harmless plays again rather than a second one being made.
        if (loop != null) loop.Play();
        else StartLoop();

        // A new flight recipe, since the old one was released when the shot stuck.
        if (S.FlyRecipe != null)
            fly = Recipe.Play(S.FlyRecipe, transform, Velocity.x >= 0f);
        else if (S.FlyData != null)
            fly = Recipe.PlayData(S.FlyData, transform, Velocity.x >= 0f, S.Name + " flight");

        // Turn runs now that stuck is cleared, so the drawing's flip and offset follow the new
        // velocity at once.
        Turn();
        return true;
    }

    /// <summary>A clip that plays once is flown as a looping copy of itself.</summary>
    private static tk2dSpriteAnimationClip Looping(tk2dSpriteAnimationClip clip)
    {
        // Looping and ping-pong clips are used as they are; only once-only clips are copied,
        // keeping the library's clip unchanged.
        if (clip.wrapMode != tk2dSpriteAnimationClip.WrapMode.Once) return clip;
        return new tk2dSpriteAnimationClip
        {
            name = clip.name + " (shot)",
            fps = clip.fps,
            wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop,
            frames = clip.frames,
        };
    }
}
