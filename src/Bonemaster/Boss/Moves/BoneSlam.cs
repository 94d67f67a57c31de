/*
 * Runs a boss attack in which he crouches, leaps toward the arena's middle and hangs just under
 * the top of the view while charging. He then dives straight down, strikes the floor and rises
 * again. BuildStates splices the animation clips it needs and chains seven PlayMaker states from
 * the antic to the kit's move end, each driven by delegates on one shared Slam object that carries
 * positions, effects and flags from state to state. Frame watches on the charge clip tilt him
 * while he hangs. The landing starts a coroutine that raises bone rows from a named pattern,
 * flashes impact frames by a configured rhythm, then breaks the bones and plays the eruption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

/// <summary>
/// Move overrides below give its name, event, first state, pick weights and ranges; config entries
/// are read live on each attack rather than cached.
/// </summary>
internal sealed class BoneSlam : Move
{
	/// <summary>
	/// One instance is made per BuildStates call and reused on every attack, so each Enter method
	/// must reset whatever the previous attack left behind.
	/// </summary>
	private sealed class Slam
	{
		public Kit k;

		/// <summary>
		/// Pivot height when the antic began; later used to stand him back up and to set the crouch
		/// height.
		/// </summary>
		public float standY;

		/// <summary>
		/// Arena centre x, the leap's horizontal target; the build-time default stays in use only
		/// when no arena is known.
		/// </summary>
		public float middle;

		public float floorY;

		public BoneSlam move;

		/// <summary>
		/// Index of the final charge drawing, the frame at which the lean is complete and the
		/// charge flares.
		/// </summary>
		public int last;

		/// <summary>
		/// World y of the top of the camera view at his depth, or NaN when no main camera was
		/// found.
		/// </summary>
		public float viewTop;

		public float size;

		public ParticleSystem landDust;

		/// <summary>
		/// Height the hang settles at, computed once per leap by HangHeight.
		/// </summary>
		public float hangY;

		/// <summary>
		/// Velocity integrated by hand each fixed step, since the body is kinematic while airborne
		/// and gets no gravity.
		/// </summary>
		public Vector2 flying;

		public GameObject streak;

		/// <summary>
		/// True while interpolation is forced off; smoothing then holds the value to restore.
		/// </summary>
		public bool unsmoothed;

		public RigidbodyInterpolation2D smoothing;

		public bool hanging;

		/// <summary>
		/// Set once the hang has settled on hangY; FlyHang then holds vertical speed at zero.
		/// </summary>
		public bool stopped;

		public GameObject chips;

		public FallTrail trail;

		/// <summary>
		/// Pivot height during the strike, floor plus 2.04 times his absolute y scale.
		/// </summary>
		public float struckY;

		public GameObject burst;

		public GameObject dust;

		public GameObject rocks;

		public bool crouching;

		/// <summary>
		/// Height he is pinned to while crouching.
		/// </summary>
		public float heldY;

		public GameObject tearEffect;

		public GameObject tearChips;

		public float riseFor;

		public MeshRenderer drawn;

		public string spearLayer;

		public int spearOrder;

		public int ownLayer;

		public int ownOrder;

		/// <summary>
		/// Guards Flare so the charged cue plays once per hang.
		/// </summary>
		public bool flared;

		public Recipe.Player glint;

		public Sound.Playing whine;

		public Recipe.Player charging;

		public CameraShakeProfile rumble;

		/// <summary>
		/// Behind draws him on the spear bones' layer and order; otherwise restores the layer id
		/// and order saved at build. Does nothing when he has no renderer or no spear layer was
		/// found.
		/// </summary>
		internal void SortBehind(bool behind)
		{
			if (drawn != null && spearLayer != null)
			{
				if (behind)
				{
					drawn.sortingLayerName = spearLayer;
					drawn.sortingOrder = spearOrder;
				}
				else
				{
					drawn.sortingLayerID = ownLayer;
					drawn.sortingOrder = ownOrder;
				}
			}
		}

		/// <summary>
		/// Ends the glint and charge whine, then plays the charged visual and sound. Reached either
		/// from the last charge frame or from StopCharge with fade, whichever comes first.
		/// </summary>
		internal void Flare()
		{
			if (!flared)
			{
				flared = true;
				if (glint != null)
				{
					glint.Stop();
				}
				glint = null;
				whine?.Stop();
				whine = null;
				Recipe.Play("bonemaster.slam.charged", k.Self.transform, k.FacingRight);
				Picks.Play("slam-charged", k.Self.transform.position, 1f, "hero_nail_art_charge_complete", 1f, k.Self);
			}
		}

		/// <summary>
		/// With fade, flares first so the charged cue plays even if the last charge frame was never
		/// reached, then fades the charge effect over ChargeFade seconds; without fade, everything
		/// stops at once. Either way the whine and rumble end and charging is cleared.
		/// </summary>
		internal void StopCharge(bool fade = false)
		{
			if (fade)
			{
				Flare();
				charging?.FadeOut(ChargeFade);
			}
			else
			{
				charging?.Stop();
				if (glint != null)
				{
					glint.Stop();
				}
				glint = null;
			}
			charging = null;
			whine?.Stop();
			whine = null;
			if (rumble != null)
			{
				Shake.Stop(rumble);
			}
		}

		/// <summary>
		/// Stops him, records standY and reads the arena. Within FaceMiddleFrom of the centre he
		/// faces the hero; otherwise he faces the centre by negating x scale. Example: x 140,
		/// middle 148.5 gives toMiddle 8.5, so if facing left he flips to face right.
		/// </summary>
		internal void EnterAntic()
		{
			if (k.Body != null)
			{
				k.Body.linearVelocity = Vector2.zero;
			}
			standY = k.Self.transform.position.y;
			Arena arena = k.Arena;
			if (arena != null)
			{
				middle = 0.5f * (arena.InnerLeft + arena.InnerRight);
				floorY = arena.Floor;
			}
			float toMiddle = middle - k.Self.transform.position.x;
			if (Mathf.Abs(toMiddle) < FaceMiddleFrom)
			{
				k.FaceHero();
			}
			else if (k.FacingRight != toMiddle > 0f)
			{
				Vector3 localScale = k.Self.transform.localScale;
				k.Self.transform.localScale = new Vector3(0f - localScale.x, localScale.y, localScale.z);
			}
			k.Play(Crouch);
			Picks.Say("slam-call", k.Voice(), k.Self.transform.position, 1f, "bone_hunter_call_04", k.PitchScale, k.Self);
		}

		internal float AnticSeconds()
		{
			return move.antic.Value;
		}

		/// <summary>
		/// Projects the top-centre of the viewport at the distance between camera and boss along z.
		/// </summary>
		internal float ViewTop()
		{
			Camera mainCamera = GameCameras.instance != null ? GameCameras.instance.mainCamera : null;
			if (mainCamera == null)
			{
				return float.NaN;
			}
			float z = k.Self.transform.position.z - mainCamera.transform.position.z;
			return mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 1f, z)).y;
		}

		/// <summary>
		/// Tilt in degrees for charge frame i. One step: 57 on every frame in wind-up mode, else 0.
		/// Two steps: 45 on every frame in wind-up mode; in thrust mode 0 until the last frame,
		/// then 45. Three steps: the last LeanAt threshold reached picks from Lean, so frames 0–1
		/// give 0, 2–3 give 30 and 4 onward give 60.
		/// </summary>
		internal float LeanFor(int i)
		{
			bool windUp = move.turnAt.Value == TurnAtWindUp;
			if (move.turnSteps.Value == 1)
			{
				return windUp ? 57f : 0f;
			}
			if (move.turnSteps.Value == 2)
			{
				if (!windUp && i < last)
				{
					return 0f;
				}
				return HalfTurn;
			}
			float lean = 0f;
			if (move.turnSteps.Value >= 3)
			{
				for (int j = 0; j < LeanAt.Length; j++)
				{
					if (i >= LeanAt[j])
					{
						lean = Lean[j];
					}
				}
			}
			return lean;
		}

		/// <summary>
		/// Without a view, hangs NoViewHang above standY. Otherwise takes the highest blade tip
		/// over all charge tilts, back offset times sine plus up offset times cosine, scaled by
		/// size, and keeps it ViewMargin under the view top. Example: tilt 45 at size 1 gives
		/// 2·0.707 + 1.43·0.707 ≈ 2.43, so hangY ≈ viewTop − 2.53.
		/// </summary>
		internal float HangHeight()
		{
			if (float.IsNaN(viewTop))
			{
				return standY + NoViewHang;
			}
			float reach = 0f;
			for (int i = 0; i <= last; i++)
			{
				float angle = LeanFor(i) * ((float)Math.PI / 180f);
				reach = Mathf.Max(reach, (BladeBack * Mathf.Sin(angle) + BladeUp * Mathf.Cos(angle)) * size);
			}
			return viewTop - ViewMargin - reach;
		}

		/// <summary>
		/// Makes the body kinematic, then launches so hand-integrated flight peaks at hangY.
		/// </summary>
		internal void EnterLeap()
		{
			k.Play(Leap);
			Picks.Play("slam-leap", k.Self.transform.position, 1f, "bone_hunter_jump", k.PitchScale, k.Self);
			if (landDust != null)
			{
				landDust.Play(true);
				landDust.Emit(TakeoffDust);
			}
			if (k.Body != null)
			{
				k.Body.bodyType = RigidbodyType2D.Kinematic;
				viewTop = ViewTop();
				hangY = HangHeight();
				float startY = k.Self.transform.position.y;
				float gravity = FallGravity();
				float fixedDeltaTime = Time.fixedDeltaTime;
				// Root of v² − g·dt·v − 2·g·h = 0: the continuous rise v²/2g less the half step
				// lost to stepwise integration, with h at least 0.5. Example: g·dt 1.2, g 60, h 10
				// gives v ≈ 0.5·(1.2 + 69.29) ≈ 35.25.
				float upSpeed = 0.5f * (gravity * fixedDeltaTime + Mathf.Sqrt(gravity * fixedDeltaTime * gravity * fixedDeltaTime + 8f * gravity * Mathf.Max(0.5f, hangY - startY)));
				// Whole fixed steps until the upward speed is spent; the example gives ceil(29.4)
				// = 30 steps.
				float riseTime = Mathf.Ceil(upSpeed / (gravity * fixedDeltaTime)) * fixedDeltaTime;
				// Extra drift time from FlyHang scaling x by HangBrake each step, a geometric tail
				// of HangBrake/(1 − HangBrake) steps, so x arrives at the middle after rise plus
				// brake.
				float brakeTime = fixedDeltaTime * HangBrake / (1f - HangBrake);
				flying = new Vector2((middle - k.Self.transform.position.x) / Mathf.Max(0.1f, riseTime + brakeTime), upSpeed);
				k.Body.linearVelocity = flying;
				// The streak starts 2.36 scaled units below his pivot.
				k.StreakAlong(streak, flying, 2.36f, k.Self.transform.position + Vector3.down * 2.36f * size);
			}
		}

		/// <summary>
		/// Subtracts gravity before applying, matching the integration that EnterLeap's launch
		/// speed was solved for.
		/// </summary>
		internal void FlyLeap()
		{
			if (k.Body != null)
			{
				flying.y -= FallGravity() * Time.fixedDeltaTime;
				k.Body.linearVelocity = flying;
			}
		}

		/// <summary>
		/// Sends FINISHED to enter the hang once vertical speed is no longer upward.
		/// </summary>
		internal void CheckApex()
		{
			if (flying.y <= 0f)
			{
				k.Fsm.SendEvent("FINISHED");
			}
		}

		/// <summary>
		/// Sets body rotation and transform together so the kinematic body and its drawing agree.
		/// </summary>
		internal void Turn(float z)
		{
			if (k.Body != null)
			{
				k.Body.rotation = z;
			}
			k.Self.transform.rotation = Quaternion.Euler(0f, 0f, z);
		}

		/// <summary>
		/// Mirrors the tilt by facing: positive z when facing left, negative when facing right.
		/// </summary>
		internal float TurnSign()
		{
			if (!k.FacingRight)
			{
				return 1f;
			}
			return -1f;
		}

		/// <summary>
		/// Acts only on a real change: turning off saves the current interpolation before forcing
		/// None, and turning on restores it, so repeated calls never overwrite the saved value with
		/// None.
		/// </summary>
		internal void Smooth(bool on)
		{
			if (k.Body != null && on == unsmoothed)
			{
				if (!on)
				{
					smoothing = k.Body.interpolation;
				}
				k.Body.interpolation = (on ? smoothing : RigidbodyInterpolation2D.None);
				unsmoothed = !on;
			}
		}

		/// <summary>
		/// Moves transform and body by one fixed step of v at once, used to start the dive on the
		/// entry frame itself.
		/// </summary>
		internal void Nudge(Vector2 v)
		{
			Vector2 step = v * Time.fixedDeltaTime;
			k.Self.transform.position += (Vector3)step;
			if (k.Body != null)
			{
				k.Body.position += step;
			}
		}

		/// <summary>
		/// Resets the per-hang flags, snaps onto hangY when within SpotSnap and zeroes vertical
		/// speed, then starts the charge clip, effects, whine, rumble and optional crest tells.
		/// </summary>
		internal void EnterHang()
		{
			k.FaceHero();
			hanging = true;
			flared = false;
			stopped = false;
			if (k.Body != null && Mathf.Abs(k.Body.position.y - hangY) < SpotSnap)
			{
				float snap = hangY - k.Body.position.y;
				k.Body.position += new Vector2(0f, snap);
				k.Self.transform.position += new Vector3(0f, snap, 0f);
				flying.y = 0f;
				stopped = true;
			}
			k.Play(Charge);
			charging = Recipe.Play("bonemaster.slam.charge", k.Self.transform, k.FacingRight);
			glint = Recipe.Play("bonemaster.slam.glint", k.Self.transform, k.FacingRight);
			whine = Sound.Start(Sound.Pick("hero_nail_art_charge_initiate", "hero_nail_art_charge_initiate"), k.Self.transform.position, 1f, 0.9f, 0f);
			if (rumble != null)
			{
				Shake.Do(rumble, k.Self);
			}
			if (move.crestTell.Value)
			{
				move.TellCrests(k, chips);
			}
		}

		/// <summary>
		/// Horizontal speed decays by HangBrake each step. More than StopOver above hangY he falls
		/// under gravity. Closer, speed shrinks by the constant deceleration v²/(2·above) that
		/// would stop exactly at hangY. Example: above 1, down 10, dt 0.02 gives 10 − 50·0.02 = 9;
		/// the next move of 0.18 stays short of 1, so braking continues.
		/// </summary>
		internal void FlyHang()
		{
			if (k.Body != null)
			{
				float fixedDeltaTime = Time.fixedDeltaTime;
				flying.x *= HangBrake;
				float above = k.Body.position.y - hangY;
				float downSpeed = 0f - flying.y;
				if (stopped)
				{
					flying.y = 0f;
				}
				else if (above > StopOver)
				{
					flying.y -= FallGravity() * fixedDeltaTime;
				}
				else if (above <= 0.001f || downSpeed <= 0f)
				{
					flying.y = 0f;
					stopped = true;
				}
				else
				{
					float braked = Mathf.Max(0f, downSpeed - downSpeed * downSpeed / (2f * above) * fixedDeltaTime);
					// A step that would reach or pass the spot lands exactly on it instead.
					if (braked * fixedDeltaTime >= above || braked <= 0f)
					{
						braked = above / fixedDeltaTime;
						stopped = true;
					}
					flying.y = 0f - braked;
				}
				k.Body.linearVelocity = flying;
			}
		}

		/// <summary>
		/// Clearing this stops ChargeFrame from tilting him once the hang state has ended.
		/// </summary>
		internal void ExitHang()
		{
			hanging = false;
		}

		internal float ChargeSeconds()
		{
			return move.charge.Value;
		}

		/// <summary>
		/// Runs as the fall state's exit and on interrupt, so a trail never outlives the dive.
		/// </summary>
		internal void StopTrail()
		{
			trail?.Stop();
			trail = null;
		}

		/// <summary>
		/// Ends the charge with a flare, tilts 57 degrees, rereads the floor, sorts him behind the
		/// spears and disables interpolation for the hand-driven dive.
		/// </summary>
		internal void EnterFall()
		{
			StopCharge(fade: true);
			k.Play(Strike);
			Turn(TurnSign() * 57f);
			Arena arena = k.Arena;
			if (arena != null)
			{
				floorY = arena.Floor;
			}
			SortBehind(behind: true);
			if (k.Body != null)
			{
				k.Body.bodyType = RigidbodyType2D.Kinematic;
			}
			Smooth(on: false);
			Nudge(new Vector2(0f, 0f - move.fall.Value));
			Picks.Play("slam-dive", k.Self.transform.position, 1f, "bone_hunter_dive", k.PitchScale, k.Self);
			k.Say(k.Lines?.Large);
			if (streak != null)
			{
				streak.SetActive(false);
				// Toggling off then on restarts the streak effect from its beginning.
				streak.SetActive(true);
			}
			switch (move.fallLook.Value)
			{
			case FallSmear:
				trail = FallTrail.Smear(k.Self, Vector2.down, SmearCopies, SmearTail, SmearNarrow, SmearAlpha);
				break;
			case FallEchoes:
				trail = FallTrail.Echoes(k.Self, EchoEvery, EchoLife, EchoAlpha);
				break;
			default:
				trail = null;
				break;
			}
		}

		/// <summary>
		/// Constant dive speed from config, reapplied each fixed step.
		/// </summary>
		internal void FlyFall()
		{
			if (k.Body != null)
			{
				k.Body.linearVelocity = new Vector2(0f, 0f - move.fall.Value);
			}
		}

		/// <summary>
		/// Ends the fall at the same height EnterLand pins him to. Example: floor 18 and y scale
		/// 1.2 give 18 + 2.448 = 20.448.
		/// </summary>
		internal void CheckFloor()
		{
			if (k.Self.transform.position.y <= floorY + 2.04f * Mathf.Abs(k.Self.transform.localScale.y))
			{
				k.Fsm.SendEvent("FINISHED");
			}
		}

		/// <summary>
		/// Keeps x and z; moves both transform and body so they never disagree.
		/// </summary>
		internal void PlaceAt(float y)
		{
			Vector3 position = k.Self.transform.position;
			k.Self.transform.position = new Vector3(position.x, y, position.z);
			if (k.Body != null)
			{
				k.Body.position = new Vector2(position.x, y);
			}
		}

		/// <summary>
		/// Returns him to dynamic physics with gravity scale 2 and restores interpolation.
		/// </summary>
		internal void Release()
		{
			if (k.Body != null)
			{
				k.Body.bodyType = RigidbodyType2D.Dynamic;
				k.Body.gravityScale = 2f;
				Smooth(on: true);
			}
		}

		/// <summary>
		/// Freezes him on the final dive drawing at struckY and plays three impact sounds at the
		/// floor point beneath him.
		/// </summary>
		internal void EnterLand()
		{
			if (k.Body != null)
			{
				k.Body.linearVelocity = Vector2.zero;
				k.Body.bodyType = RigidbodyType2D.Kinematic;
			}
			k.Anim.PlayFromFrame(Strike, DiveDrawings.Length - 1);
			struckY = floorY + 2.04f * Mathf.Abs(k.Self.transform.localScale.y);
			PlaceAt(struckY);
			Vector3 floorAt = new Vector3(k.Self.transform.position.x, floorY);
			Picks.Play("slam-land", floorAt, 1f, "bone_hunter_land", ImpactPitch * k.PitchScale, k.Self);
			Picks.Play("slam-hit", floorAt, 1f, HitSound, HitPitch, k.Self);
			Picks.Play("slam-bone", floorAt, 1f, BoneHitSound, 1f, k.Self);
			// Ends any frame still running before beginning a new one.
			ImpactFrame.End();
			// An unknown border name falls back to Bars.
			if (!Enum.TryParse<ImpactFrame.Borders>(move.borders.Value, out var border))
			{
				border = ImpactFrame.Borders.Bars;
			}
			// Whether the frame began; the coroutine flashes beats only when it did.
			bool explained = ImpactFrame.Begin(k, border, move.borderWidth.Value, move.barShare.Value);
			if (move.freeze.Value > 0f && GameManager.instance != null)
			{
				GameManager.instance.StartCoroutine(GameManager.instance.FreezeMoment(0f, move.freeze.Value, move.freezeEase.Value, 0f));
			}
			ImpactFrame.Blow(floorAt, move.blowBurst.Value, move.blowStreak.Value, move.blowSlash.Value);
			// The two side bursts are passed on so dark beats can act on them.
			GameObject[] bursts = Impact(k, burst, dust, rocks);
			Recipe.Play("bonemaster.slam.impact", k.Self.transform, k.FacingRight);
			Runner.Run(move.Frame(k, explained, bursts, chips, dust));
		}

		/// <summary>
		/// Each fixed step during the land state re-pins him, holding the strike height against
		/// physics.
		/// </summary>
		internal void HoldStruck()
		{
			PlaceAt(struckY);
		}

		/// <summary>
		/// Fired by the frame watch at the Land clip's second frame; only the first call per crouch
		/// stands him up at standY and restores his sorting.
		/// </summary>
		internal void StandUp()
		{
			if (crouching)
			{
				crouching = false;
				SortBehind(behind: false);
				heldY = standY;
				PlaceAt(heldY);
			}
		}

		/// <summary>
		/// Straightens him and sets the crouch height midway between strike and stand. Example:
		/// struck 20.448, stand 20 gives 20.224.
		/// </summary>
		internal void EnterCrouch()
		{
			Turn(0f);
			crouching = true;
			k.Play(Land);
			heldY = 0.5f * (struckY + standY);
			PlaceAt(heldY);
			if (tearEffect != null)
			{
				tearEffect.SetActive(false);
				tearEffect.SetActive(true);
			}
			Bones.Cover(tearChips, new Vector3(k.Self.transform.position.x, floorY + 0.5f, 0.002f), TearChipsSize, TearChipsCover, 0f, TearChipsOut, TearChipsUp);
			if (landDust != null)
			{
				Transform transform = landDust.transform;
				Vector3 position = transform.position;
				// Shifts the dust emitter by the crouch offset only for this burst, then puts it
				// back.
				transform.position = position + new Vector3(0f, standY - heldY, 0f);
				landDust.Play(true);
				landDust.Emit(ImpactDust);
				transform.position = position;
			}
		}

		internal void HoldCrouch()
		{
			PlaceAt(heldY);
		}

		/// <summary>
		/// Restores sorting if the crouch ends before the frame watch stood him up.
		/// </summary>
		internal void ExitCrouch()
		{
			if (crouching)
			{
				crouching = false;
				SortBehind(behind: false);
			}
		}

		internal float RecoverSeconds()
		{
			return move.recover.Value;
		}

		/// <summary>
		/// Physics returns first, then the recover clip plays for riseFor seconds.
		/// </summary>
		internal void EnterRise()
		{
			Release();
			k.Play(Recover);
		}

		internal float RiseSeconds()
		{
			return riseFor;
		}

		/// <summary>
		/// Undoes the attack after a cut: clamps him UnderRoof scaled units below a known roof (NaN
		/// means none), stops charge and trail, resets sort, tilt and physics, ends the impact
		/// frame and breaks any crest tip bones.
		/// </summary>
		internal void Interrupted()
		{
			Arena arena = k.Arena;
			if (arena != null && !float.IsNaN(arena.Roof))
			{
				Vector3 position = k.Self.transform.position;
				float highest = arena.Roof - UnderRoof * size;
				if (position.y > highest)
				{
					k.Self.transform.position = new Vector3(position.x, highest, position.z);
					if (k.Body != null)
					{
						k.Body.position = new Vector2(position.x, highest);
					}
				}
			}
			StopCharge();
			StopTrail();
			SortBehind(behind: false);
			Turn(0f);
			Release();
			ImpactFrame.End();
			foreach (Prop prop in Prop.Of(k.Self))
			{
				if (prop.S.Name == TipBone)
				{
					prop.Break("the slam was cut short");
				}
			}
		}
	}

	/// <summary>
	/// Binds one charge-clip frame index to the shared Slam; the watch for frame j calls OnFrame
	/// when that frame shows.
	/// </summary>
	private sealed class ChargeFrame
	{
		public int frame;

		public Slam slam;

		/// <summary>
		/// Tilts only during the hang, since the charge clip is not tied to it; the last frame also
		/// flares.
		/// </summary>
		internal void OnFrame()
		{
			if (slam.hanging)
			{
				slam.Turn(slam.TurnSign() * slam.LeanFor(frame));
				if (frame == slam.last)
				{
					slam.Flare();
				}
			}
		}
	}

	public const string FirstState = "Slam Antic";

	private const string Crouch = "Antic";

	private const string Recover = "Recover";

	private const string Rise = "Jump Up";

	private const string Leap = "Slam Leap";

	private const string LeapDrawing = "BH_jump0000";

	private const float FaceMiddleFrom = 0.5f;

	private const float UnderRoof = 2.4f;

	private const float BladeBack = 2f;

	private const float BladeUp = 1.43f;

	private const float ViewMargin = 0.1f;

	private const float StopOver = 1.5f;

	private const float NoViewHang = 9.1f;

	private const float SpotSnap = 0.15f;

	private const string Strike = "Slam Strike";

	private const string Land = "Slam Crouch";

	private const string OutOfFloor = "BH_jump0005";

	private const string EmergeEffect = "Emerge Effect";

	private static readonly Vector2 TearChipsSize = new Vector2(1.4f, 1f);

	private const float HandBelow = 1.14f;

	private const float ShaftShows = 0.9f;

	private const float StrikeHold = 0.4f;

	private const float TearChipsCover = 0.6f;

	private const float TearChipsOut = 9f;

	private const float TearChipsUp = 11f;

	private const string ChargeRumble = "SmallRumble";

	/// <summary>
	/// Three drawings looped, seven frames in all; last is therefore 6.
	/// </summary>
	private static readonly string[] ChargeDrawings = new string[] { "BH_air_antic0000", "BH_air_antic0001", "BH_air_antic0002", "BH_air_antic0003", "BH_air_antic0001", "BH_air_antic0002", "BH_air_antic0003" };

	private const float ChargeFade = 0.08f;

	/// <summary>
	/// Per-step multiplier on horizontal hang speed.
	/// </summary>
	private const float HangBrake = 0.78f;

	private static readonly string[] DiveDrawings = new string[] { "air_attack0000", "air_attack0001", "air_attack0002", "air_attack0003" };

	private const float BreakSpread = 0.017f;

	private const float BreakVolume = 0.6f;

	private const float BoneClipSpeed = 1.75f;

	private const float BoneStandAt = 0.3f;

	private const string Charge = "Slam Charge";

	private const float DiveTurn = 90f;

	private const float HalfTurn = 45f;

	/// <summary>
	/// Frame thresholds paired by index with the Lean angles for three turn steps.
	/// </summary>
	private static readonly int[] LeanAt = new int[] { 2, 4 };

	private static readonly float[] Lean = new float[] { 30f, 60f };

	private const string TurnAtWindUp = "wind-up";

	private const string TurnAtThrust = "thrust";

	private const int ImpactDust = 24;

	private const int TakeoffDust = 24;

	private const float ImpactPitch = 0.75f;

	private const string HitSound = "false_knight_land";

	private const string HitFile = "sfxstatic_assets_enemyheavy";

	private const string BoneHitSound = "bone_boulder_ground_impact";

	private const string BoneHitFile = "sfxstatic_assets_areabone";

	private const float HitPitch = 0.9f;

	private const float BurstAhead = 3.97f;

	private const float BurstUp = 0.23f;

	private const float BurstSize = 1.5f;

	private const float BurstLead = 0.067f;

	private const float DustEvery = 4f;

	private const float DustDown = 0.26f;

	private const float DustSize = 1.5f;

	private const float DustDensity = 2f;

	private ConfigEntry<float> antic;

	private ConfigEntry<float> charge;

	private ConfigEntry<float> fall;

	private ConfigEntry<float> recover;

	private ConfigEntry<float> freeze;

	private ConfigEntry<float> freezeEase;

	private ConfigEntry<int> damage;

	private ConfigEntry<int> turnSteps;

	private ConfigEntry<bool> leapStretch;

	private ConfigEntry<string> pattern;

	private ConfigEntry<string> rhythm;

	private ConfigEntry<string> fallLook;

	private ConfigEntry<string> turnAt;

	private ConfigEntry<string> borders;

	private ConfigEntry<float> borderWidth;

	private ConfigEntry<float> barShare;

	private const float SmearTail = 7f;

	private const float SmearNarrow = 0.75f;

	private const float SmearAlpha = 0.25f;

	private const float EchoEvery = 0.033f;

	private const float EchoLife = 0.12f;

	private const float EchoAlpha = 0.6f;

	private const int SmearCopies = 24;

	private const string FallStreak = "streak";

	private const string FallSmear = "smear";

	private const string FallEchoes = "echoes";

	private ConfigEntry<bool> crestTell;

	private ConfigEntry<bool> blowBurst;

	private ConfigEntry<bool> blowStreak;

	private ConfigEntry<bool> blowSlash;

	private const int Rocks = 18;

	private const float CrestShows = 3f;

	private const float MinShows = 0.6f;

	private const float TipShows = 0.9f;

	private const string TipBone = "Slam Tip";

	private static readonly Vector2 SmallTellSize = new Vector2(1f, 0.35f);

	private const float SmallTellCover = 1f;

	private const float SmallTellOut = 3f;

	private const float SmallTellUp = 7f;

	private const float EruptWidth = 1.1f;

	private const float EruptShare = 0.7f;

	private const float EruptUp = 22f;

	private const float EruptSmall = 0.6f;

	private const float EruptOut = 4f;

	private const float RiseDustSize = 0.7f;

	private const float RiseDustLife = 2.5f;

	private const float RiseMin = 2.5f;

	private const float RiseMax = 5f;

	private const float RiseSpread = 0.8f;

	private const float RiseLonger = 1.5f;

	private const string PatternBone = "Slam Bone";

	public override string Name => "Bone Slam";

	protected override string Section => "Move: Bone Slam";

	public override string Event => "SLAM";

	public override string First => FirstState;

	protected override string DefaultWeights => "0, 0.05";

	protected override Ranges In => Ranges.Close | Ranges.Far;

	protected override int MaxInARow => 1;

	protected override int ForcedAfter => 9;

	/// <summary>
	/// Requests the two borrowed impact clips by sound and file name, then binds every tunable.
	/// Pattern accepts only names found in SlamPatterns.All.
	/// </summary>
	protected override void BindMore(ConfigFile config)
	{
		Borrow.Ask<AudioClip>(HitSound, HitFile);
		Borrow.Ask<AudioClip>(BoneHitSound, BoneHitFile);
		antic = config.Bind(Section, "AnticSeconds", 0.3f, new ConfigDescription("", new AcceptableValueRange<float>(0.15f, 1f)));
		charge = config.Bind(Section, "ChargeSeconds", 0.72f, new ConfigDescription("", new AcceptableValueRange<float>(0.2f, 1.2f)));
		fall = config.Bind(Section, "FallSpeed", 50f, new ConfigDescription("", new AcceptableValueRange<float>(25f, 80f)));
		string[] allowedValues = Array.ConvertAll(SlamPatterns.All, (SlamPatterns.Pattern p) => p.Name);
		pattern = config.Bind(Section, "Pattern", "gaps", new ConfigDescription("", new AcceptableValueList<string>(allowedValues)));
		recover = config.Bind(Section, "RecoverSeconds", 0.6f, new ConfigDescription("", new AcceptableValueRange<float>(0.2f, 1.5f)));
		damage = config.Bind(Section, "Damage", 2, new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
		crestTell = config.Bind(Section, "CrestTell", true, "");
		freeze = config.Bind(Section, "ImpactFreeze", 0.35f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
		freezeEase = config.Bind(Section, "ImpactFreezeEase", 0.1f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.5f)));
		rhythm = config.Bind(Section, "ImpactRhythm", "white 2, light 3, dark 3, light 2, dark 12", new ConfigDescription(""));
		blowBurst = config.Bind(Section, "ImpactBurst", false, new ConfigDescription(""));
		borders = config.Bind(Section, "ImpactBorders", "Bars", new ConfigDescription("", new AcceptableValueList<string>(Enum.GetNames(typeof(ImpactFrame.Borders)))));
		borderWidth = config.Bind(Section, "ImpactBorderWidth", 0.12f, new ConfigDescription("", new AcceptableValueRange<float>(0.02f, 0.5f)));
		barShare = config.Bind(Section, "ImpactBarShare", 0.1f, new ConfigDescription("", new AcceptableValueRange<float>(0.02f, 0.3f)));
		blowStreak = config.Bind(Section, "ImpactStreak", false, new ConfigDescription(""));
		blowSlash = config.Bind(Section, "ImpactSlash", false, new ConfigDescription(""));
		leapStretch = config.Bind(Section, "LeapStretch", true, "");
		turnSteps = config.Bind(Section, "TurnSteps", 2, new ConfigDescription("", new AcceptableValueRange<int>(1, 3)));
		turnAt = config.Bind(Section, "TurnAt", TurnAtWindUp, new ConfigDescription("", new AcceptableValueList<string>(TurnAtWindUp, TurnAtThrust)));
		fallLook = config.Bind(Section, "FallLook", FallStreak, new ConfigDescription("", new AcceptableValueList<string>(FallStreak, FallSmear, FallEchoes)));
	}

	/// <summary>
	/// Returns false without adding states when any needed clip cannot be built or found.
	/// </summary>
	protected override bool BuildStates(Kit k)
	{
		bool dive = Clips.Splice(k.Self, Strike, 12f, false, new Clips.Segment
		{
			Drawings = DiveDrawings,
			Fps = 12f
		}) != null;
		bool tuck = Clips.Splice(k.Self, Land, 12f, false, new Clips.Segment
		{
			Drawings = new string[] { OutOfFloor, "BH_antic0002" },
			Fps = 12f
		}) != null;
		// LeapStretch builds a one-drawing leap clip; otherwise the leap reuses the Rise clip.
		tk2dSpriteAnimationClip leap = (leapStretch.Value ? Clips.Splice(k.Self, Leap, 12f, true, new Clips.Segment
		{
			Drawings = new string[] { LeapDrawing },
			Fps = 12f
		}) : Clips.Splice(k.Self, Leap, 12f, false, new Clips.Segment
		{
			Clip = Rise
		}));
		bool leaps = leap != null;
		// Spreads the charge drawings over the charge time. Example: 7 drawings over 0.72 s gives
		// about 9.72 fps.
		float chargeFps = ChargeDrawings.Length / Mathf.Max(0.1f, charge.Value);
		bool charged = Clips.Splice(k.Self, Charge, chargeFps, false, new Clips.Segment
		{
			Drawings = ChargeDrawings,
			Fps = chargeFps
		}) != null;
		tk2dSpriteAnimationClip recoverClip = k.Anim.GetClipByName(Recover);
		if (k.Anim.GetClipByName(Crouch) == null || !charged || !dive || !tuck || !leaps || recoverClip == null)
		{
			BonemasterPlugin.Log.LogWarning("bone slam: his crouch, dive, tuck or recover drawings are missing; the move is off");
			return false;
		}
		// Prepares drawings at each distinct pattern scale.
		foreach (float scale in Sizes())
		{
			SharpDrawing.Prepare(Bones.Drawings, scale, scale);
		}
		Slam slam = new Slam();
		slam.k = k;
		slam.move = this;
		slam.landDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
		slam.streak = k.Child("ADash Effect");
		slam.burst = Bones.Hers(k.Self, "Kick Slam");
		slam.dust = Bones.Hers(k.Self, "Pt Kick Slam");
		slam.rocks = Bones.Hers(k.Self, "Pt Grind/Pt SlamRock (1)");
		slam.chips = Bones.Chips(k.Self);
		slam.drawn = k.Self.GetComponent<MeshRenderer>();
		(slam.spearLayer, slam.spearOrder) = Bones.SpearSorting();
		slam.ownLayer = ((slam.drawn != null) ? slam.drawn.sortingLayerID : 0);
		slam.ownOrder = ((slam.drawn != null) ? slam.drawn.sortingOrder : 0);
		slam.charging = null;
		slam.glint = null;
		slam.whine = null;
		slam.rumble = Shake.Profile(ChargeRumble);
		slam.flared = false;
		slam.standY = 0f;
		// Placeholder centre and floor, overwritten by EnterAntic whenever an arena exists.
		slam.middle = 148.5f;
		slam.floorY = 18f;
		slam.size = Mathf.Abs(slam.k.Self.transform.localScale.y);
		FsmState anticState = k.New(Name, First);
		FsmUtil.AddAction(anticState, new Do
		{
			What = "",
			Enter = slam.EnterAntic
		});
		FsmUtil.AddAction(anticState, Steps.After(slam.AnticSeconds));
		slam.flying = Vector2.zero;
		slam.hangY = 0f;
		slam.viewTop = float.NaN;
		slam.stopped = false;
		slam.last = ChargeDrawings.Length - 1;
		FsmState leapState = k.New(Name, "Slam Leap");
		FsmUtil.AddAction(leapState, new Do
		{
			What = "",
			Enter = slam.EnterLeap,
			FixedUpdate = slam.FlyLeap,
			Update = slam.CheckApex
		});
		slam.smoothing = RigidbodyInterpolation2D.None;
		slam.unsmoothed = false;
		slam.hanging = false;
		// One watch per charge frame index.
		for (int j = 0; j < ChargeDrawings.Length; j++)
		{
			ChargeFrame watch = new ChargeFrame();
			watch.slam = slam;
			watch.frame = j;
			FrameWatch.On(watch.slam.k.Self).Frame(Charge, watch.frame, watch.OnFrame);
		}
		FsmState hangState = k.New(Name, "Slam Hang");
		FsmUtil.AddAction(hangState, new Do
		{
			What = "",
			Enter = slam.EnterHang,
			FixedUpdate = slam.FlyHang,
			Exit = slam.ExitHang
		});
		FsmUtil.AddAction(hangState, Steps.After(slam.ChargeSeconds));
		slam.trail = null;
		FsmState fallState = k.New(Name, "Slam Fall");
		FsmUtil.AddAction(fallState, new Do
		{
			What = "",
			Enter = slam.EnterFall,
			FixedUpdate = slam.FlyFall,
			Update = slam.CheckFloor,
			Exit = slam.StopTrail
		});
		slam.struckY = 0f;
		FsmState landState = k.New(Name, "Slam Land");
		FsmUtil.AddAction(landState, new Do
		{
			What = "",
			Enter = slam.EnterLand,
			FixedUpdate = slam.HoldStruck
		});
		// The strike is held a fixed StrikeHold seconds before crouching.
		FsmUtil.AddAction(landState, Steps.After(() => StrikeHold));
		slam.tearEffect = k.Child(EmergeEffect);
		slam.tearChips = Bones.Chips(k.Self);
		slam.heldY = 0f;
		slam.crouching = false;
		FrameWatch.On(slam.k.Self).Frame(Land, 1, slam.StandUp);
		FsmState crouchState = k.New(Name, "Slam Crouch");
		FsmUtil.AddAction(crouchState, new Do
		{
			What = "",
			Enter = slam.EnterCrouch,
			FixedUpdate = slam.HoldCrouch,
			Exit = slam.ExitCrouch
		});
		FsmUtil.AddAction(crouchState, Steps.After(slam.RecoverSeconds));
		// Length of the recover clip in seconds. Example: 10 frames at 12 fps gives about 0.83 s.
		slam.riseFor = recoverClip.frames.Length / recoverClip.fps;
		FsmState riseState = k.New(Name, "Slam Rise");
		FsmUtil.AddAction(riseState, new Do
		{
			What = "",
			Enter = slam.EnterRise
		});
		FsmUtil.AddAction(riseState, Steps.After(slam.RiseSeconds));
		// States run in a fixed chain, each leaving on FINISHED: antic, leap, hang, fall, land,
		// crouch, rise, then the kit's move end.
		FsmUtil.AddTransition(anticState, "FINISHED", leapState.Name);
		FsmUtil.AddTransition(leapState, "FINISHED", hangState.Name);
		FsmUtil.AddTransition(hangState, "FINISHED", fallState.Name);
		FsmUtil.AddTransition(fallState, "FINISHED", landState.Name);
		FsmUtil.AddTransition(landState, "FINISHED", crouchState.Name);
		FsmUtil.AddTransition(crouchState, "FINISHED", riseState.Name);
		FsmUtil.AddTransition(riseState, "FINISHED", k.MoveEnd.Name);
		k.MarkBegin(Name, First);
		k.OnInterrupt(slam.Interrupted);
		return true;
	}

	/// <summary>
	/// Parses ImpactRhythm as comma-separated "kind count" pairs, case-insensitive. Items with
	/// another kind, extra words or a count of zero or less are skipped. Example: "White 2, grey 3,
	/// dark 4" gives (white, 2) and (dark, 4). When nothing survives, it warns and uses light 4,
	/// dark 8.
	/// </summary>
	private List<(string, int)> Beats()
	{
		List<(string, int)> beats = new List<(string, int)>();
		foreach (string beat in rhythm.Value.Split(','))
		{
			string[] words = beat.Trim().ToLowerInvariant().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length != 2 || (words[0] != "light" && words[0] != "dark" && words[0] != "white") || !int.TryParse(words[1], out var count) || count <= 0)
			{
				continue;
			}
			beats.Add((words[0], count));
		}
		if (beats.Count == 0)
		{
			BonemasterPlugin.Log.LogWarning("bone slam: ImpactRhythm \"" + rhythm.Value + "\" reads as no beats; light 4, dark 8");
			beats.Add(("light", 4));
			beats.Add(("dark", 8));
		}
		return beats;
	}

	/// <summary>
	/// Raises the bone rows and catches them into the frame. Each beat sets a tone and then waits
	/// its count of rendered frames. Stops early, ending the frame, if the boss object is gone.
	/// </summary>
	private IEnumerator Frame(Kit k, bool framed, GameObject[] bursts, GameObject chips, GameObject dust)
	{
		Rows(k);
		ImpactFrame.CatchBones();
		float stepAt = Time.fixedTime;
		List<(string, int)> beats = Beats();
		for (int i = 0; i < beats.Count; i++)
		{
			if (k.Self == null)
			{
				ImpactFrame.End();
				yield break;
			}
			if (framed)
			{
				if (beats[i].Item1 == "dark")
				{
					ImpactFrame.Dark(bursts);
				}
				else if (beats[i].Item1 == "white")
				{
					ImpactFrame.White();
				}
				else
				{
					ImpactFrame.Light();
				}
			}
			bool last = i == beats.Count - 1;
			// The final beat also waits until fixed time has moved past the coroutine's start, so
			// it holds for as long as fixed time stands still.
			for (int j = 0; j < beats[i].Item2 || (last && Time.fixedTime <= stepAt); j++)
			{
				yield return null;
			}
		}
		ImpactFrame.End();
		if (k.Self == null)
		{
			yield break;
		}
		// Breaks the pattern rows and tip tells once the frame is over.
		foreach (Prop prop in Prop.Of(k.Self))
		{
			if (prop.S.Name == PatternBone || prop.S.Name == TipBone)
			{
				prop.Break("the impact frame ended");
			}
		}
		Arena arena = k.Arena;
		if (arena != null)
		{
			Erupt(k, arena, chips, dust);
			// Break sounds run left then right, one per crest, BreakSpread seconds apart with
			// random pitch from 0.9 to 1.15.
			List<float> crossings = Crossings(arena, crests: true);
			for (int i = 0; i < crossings.Count; i++)
			{
				if (k.Self == null)
				{
					break;
				}
				Picks.Play("slam-break", new Vector3(crossings[i], arena.Floor + 1f, 0f), BreakVolume, "hunter_cage_break", UnityEngine.Random.Range(0.9f, 1.15f), k.Self);
				yield return new WaitForSeconds(BreakSpread);
			}
		}
	}

	/// <summary>
	/// For every bone showing at least MinShows, covers its visible height with chips at its
	/// crossing x and plays a rising dust puff. Crests reaching CrestShows get the full upward
	/// throw and dust size; smaller bones get EruptSmall of each.
	/// </summary>
	private void Erupt(Kit k, Arena arena, GameObject chips, GameObject dust)
	{
		SlamPatterns.Pattern layout = SlamPatterns.Named(pattern.Value) ?? SlamPatterns.All[0];
		float middle = 0.5f * (arena.InnerLeft + arena.InnerRight);
		(int, SlamPatterns.Bone[])[] sides = new (int, SlamPatterns.Bone[])[]
		{
			(-1, layout.Left),
			(1, layout.Right)
		};
		for (int i = 0; i < sides.Length; i++)
		{
			var (side, bones) = sides[i];
			for (int j = 0; j < bones.Length; j++)
			{
				SlamPatterns.Bone bone = bones[j];
				if (!Shows(bone, MinShows))
				{
					continue;
				}
				float height = Bones.PointFrom(bone.Lean, faceRight: false, bone.Scale).y - bone.Sunk;
				float x = middle + side * bone.Crosses;
				bool crest = height >= CrestShows;
				Bones.Cover(chips, new Vector3(x, arena.Floor + height * 0.5f, 0.002f), new Vector2(EruptWidth, height), EruptShare, 0f, EruptOut, crest ? EruptUp : EruptUp * EruptSmall);
				GameObject puff = Bones.Play(dust, new Vector3(x, arena.Floor - DustDown * RiseDustSize, k.Self.transform.position.z - 0.01f), side > 0, crest ? RiseDustSize : RiseDustSize * EruptSmall, RiseDustLife);
				Rising(puff);
			}
		}
	}

	/// <summary>
	/// Makes the particles last RiseLonger times as long and drift upward in world space. Does
	/// nothing when no effect was spawned.
	/// </summary>
	private static void Rising(GameObject fx)
	{
		if (fx == null)
		{
			return;
		}
		foreach (ParticleSystem system in fx.GetComponentsInChildren<ParticleSystem>(includeInactive: true))
		{
			ParticleSystem.MainModule main = system.main;
			main.startLifetimeMultiplier *= RiseLonger;
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = system.velocityOverLifetime;
			velocityOverLifetime.enabled = true;
			velocityOverLifetime.space = ParticleSystemSimulationSpace.World;
			velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(-RiseSpread, RiseSpread);
			velocityOverLifetime.y = new ParticleSystem.MinMaxCurve(RiseMin, RiseMax);
			velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(0f, 0f);
		}
	}

	/// <summary>
	/// Two bursts sit BurstAhead·BurstSize ≈ 5.96 units either side of him. Floor dust is spread in
	/// equal slots about DustEvery wide. Example: a width of 30 gives round(7.5) = 8 puffs at 3.75
	/// spacing, the first 1.875 in. Without an arena it returns two empty entries.
	/// </summary>
	private static GameObject[] Impact(Kit k, GameObject burst, GameObject dust, GameObject rocks)
	{
		GameObject[] bursts = new GameObject[2];
		Arena arena = k.Arena;
		if (arena == null)
		{
			return bursts;
		}
		Vector3 position = k.Self.transform.position;
		float z = position.z - 0.01f;
		for (int i = 0; i < 2; i++)
		{
			bool right = i == 1;
			bursts[i] = Bones.Play(burst, new Vector3(position.x + (right ? 1f : -1f) * BurstAhead * BurstSize, arena.Floor + BurstUp * BurstSize, z), right, BurstSize, 1f, 0, 1f, 0f, BurstLead);
		}
		int count = Mathf.Max(1, Mathf.RoundToInt((arena.InnerRight - arena.InnerLeft) / DustEvery));
		float spacing = (arena.InnerRight - arena.InnerLeft) / count;
		for (int j = 0; j < count; j++)
		{
			float x = arena.InnerLeft + (j + 0.5f) * spacing;
			Bones.Play(dust, new Vector3(x, arena.Floor - DustDown * DustSize, z), x > position.x, DustSize, 2.5f, 0, DustDensity);
		}
		Bones.Play(rocks, new Vector3(position.x, arena.Floor, position.z + 0.02f), k.FacingRight, 1f, 2f, Rocks);
		return bursts;
	}

	/// <summary>
	/// For crest bones, raises a harmless sharp tip along the bone's lean, sunk by the visible
	/// height less TipShows so only the top part rises above the floor. Lean is mirrored by the
	/// side's flip, and back is true on the right side unless flipped. Smaller crossings get chip
	/// tells held through the charge plus the time to fall 10.24 units.
	/// </summary>
	private void TellCrests(Kit k, GameObject chips)
	{
		Arena arena = k.Arena;
		if (arena == null)
		{
			return;
		}
		SlamPatterns.Pattern layout = SlamPatterns.Named(pattern.Value) ?? SlamPatterns.All[0];
		float middle = 0.5f * (arena.InnerLeft + arena.InnerRight);
		(int, SlamPatterns.Bone[], bool)[] sides = new (int, SlamPatterns.Bone[], bool)[]
		{
			(-1, layout.Left, layout.FlipLeft),
			(1, layout.Right, layout.FlipRight)
		};
		for (int i = 0; i < sides.Length; i++)
		{
			var (side, bones, flip) = sides[i];
			for (int j = 0; j < bones.Length; j++)
			{
				SlamPatterns.Bone bone = bones[j];
				if (!Shows(bone, MinShows) || !Shows(bone, CrestShows))
				{
					continue;
				}
				float lean = (flip ? (0f - bone.Lean) : bone.Lean);
				bool back = (side > 0) ^ flip;
				float angle = (back ? (0f - lean) : lean) * ((float)Math.PI / 180f);
				Vector2 up = new Vector2(0f - Mathf.Sin(angle), Mathf.Cos(angle));
				float reach = (Bones.PointFrom(bone.Lean, faceRight: false, bone.Scale).y - bone.Sunk - TipShows) / Mathf.Max(0.1f, up.y);
				Vector2 at = new Vector2(middle + side * bone.At - up.x * reach, arena.Floor - bone.Sunk - up.y * reach);
				Prop.Raise(Bones.Spear.With(s =>
				{
					s.Name = TipBone;
					s.Damage = 0;
					s.HurtsStanding = false;
					s.Scale = bone.Scale;
					s.Sharp = true;
					s.StandAt = BoneStandAt;
					s.RiseFrom = 0f;
					s.Stand = -1f;
					s.Quiet = true;
					s.KeepShakes = false;
					s.Lean = lean;
				}), at.x, at.y, k.Self, back, arena.Floor - at.y);
			}
		}
		List<float> crossings = Crossings(arena, crests: false);
		// Example: charge 0.72 and fall 50 give 0.72 + 0.205 ≈ 0.925 s.
		float hold = charge.Value + 10.240001f / Mathf.Max(1f, fall.Value);
		foreach (float x in crossings)
		{
			Bones.Cover(chips, new Vector3(x, arena.Floor + SmallTellSize.y * 0.5f, 0.002f), SmallTellSize, SmallTellCover, hold, SmallTellOut, SmallTellUp);
		}
		Picks.Play("slam-tips", new Vector3(middle, arena.Floor), 1f, "bone_worm_antic_1", 1f, k.Self);
	}

	/// <summary>
	/// Distinct bone scales across both sides, in first-seen order.
	/// </summary>
	private IEnumerable<float> Sizes()
	{
		SlamPatterns.Pattern layout = SlamPatterns.Named(pattern.Value) ?? SlamPatterns.All[0];
		HashSet<float> seen = new HashSet<float>();
		foreach (SlamPatterns.Bone bone in layout.Left)
		{
			if (seen.Add(bone.Scale))
			{
				yield return bone.Scale;
			}
		}
		foreach (SlamPatterns.Bone bone in layout.Right)
		{
			if (seen.Add(bone.Scale))
			{
				yield return bone.Scale;
			}
		}
	}

	/// <summary>
	/// Visible height is the drawing's point height at that lean and scale less how far the bone is
	/// sunk.
	/// </summary>
	private static bool Shows(SlamPatterns.Bone b, float atLeast)
	{
		return Bones.PointFrom(b.Lean, faceRight: false, b.Scale).y - b.Sunk >= atLeast;
	}

	/// <summary>
	/// X positions of bones that show at least MinShows, with crests chosen to be either those
	/// reaching CrestShows or those below it.
	/// </summary>
	private List<float> Crossings(Arena arena, bool crests)
	{
		SlamPatterns.Pattern layout = SlamPatterns.Named(pattern.Value) ?? SlamPatterns.All[0];
		float middle = 0.5f * (arena.InnerLeft + arena.InnerRight);
		List<float> crossings = new List<float>();
		(int, SlamPatterns.Bone[])[] sides = new (int, SlamPatterns.Bone[])[]
		{
			(-1, layout.Left),
			(1, layout.Right)
		};
		for (int i = 0; i < sides.Length; i++)
		{
			var (side, bones) = sides[i];
			for (int j = 0; j < bones.Length; j++)
			{
				SlamPatterns.Bone bone = bones[j];
				if (Shows(bone, MinShows) && Shows(bone, CrestShows) == crests)
				{
					crossings.Add(middle + side * bone.Crosses);
				}
			}
		}
		return crossings;
	}

	/// <summary>
	/// Raises one row per side from the bones that show at least 0.6, damaging by the Damage entry.
	/// Each bone takes its own lean (mirrored when flipped), scale, position and sink, and only the
	/// first bone carries the rise sound.
	/// </summary>
	private void Rows(Kit k)
	{
		Arena arena = k.Arena;
		if (arena == null)
		{
			return;
		}
		SlamPatterns.Pattern layout = SlamPatterns.Named(pattern.Value) ?? SlamPatterns.All[0];
		float middle = 0.5f * (arena.InnerLeft + arena.InnerRight);
		(int, SlamPatterns.Bone[], bool)[] sides = new (int, SlamPatterns.Bone[], bool)[]
		{
			(-1, layout.Left, layout.FlipLeft),
			(1, layout.Right, layout.FlipRight)
		};
		for (int side = 0; side < sides.Length; side++)
		{
			var (direction, bones, flip) = sides[side];
			SlamPatterns.Bone[] shown = Array.FindAll(bones, (SlamPatterns.Bone b) => Shows(b, 0.6f));
			Prop.Spec spec = Bones.Spear.With(s =>
			{
				s.Name = PatternBone;
				s.Damage = damage.Value;
				s.ClipSpeed = BoneClipSpeed;
				s.Scale = 2f;
				s.Sharp = true;
				s.HurtShape = Bones.Drawings[1];
			});
			PropRow.Spec rowSpec = new PropRow.Spec
			{
				Name = "Bone Slam " + layout.Name + " " + ((direction > 0) ? "right" : "left"),
				Count = shown.Length,
				Spacing = 1f,
				Delay = 0f,
				WallMargin = 0f,
				At = (int i) => shown[i].At,
				FacingBack = flip,
				SoundEvery = 3,
				ShakeEvery = shown.Length + 1,
				Each = (int i, Prop.Spec s) => s.With(b =>
				{
					b.Lean = (flip ? (0f - shown[i].Lean) : shown[i].Lean);
					b.Scale = shown[i].Scale;
					b.RiseSound = ((i == 0) ? "carmelita_large_spikes_kkck_up" : null);
					b.RiseBeat = ((i == 0) ? "slam-rise" : null);
					b.StandAt = BoneStandAt;
					b.RiseFrom = 0.3f;
					b.Stand = -1f;
				}),
				Sink = (int i, float _) => shown[i].Sunk
			};
			PropRow.Raise(spec, rowSpec, middle, arena.Floor, direction, k.Self, arena.InnerLeft, arena.InnerRight);
		}
	}

	/// <summary>
	/// Twice the magnitude of the project's 2D gravity, used for the hand-integrated leap and hang.
	/// </summary>
	internal static float FallGravity()
	{
		return 2f * (0f - Physics2D.gravity.y);
	}
}
