/*
 * Plays the queen's entrance for the abandoned theatre: lamps open at her spot, she drops in and
 * lands, roars with waves and a title, then her music machine starts and the player gets control
 * back. Due gates it on abandoned mode and on finding her. The routine depends on Room.Abandon
 * having filled Room.Lights and hidden her. done is called when she or the hero is missing, when
 * she is destroyed mid-fall, and at the normal end.
 */
using System.Collections;
using BossKit.Core;
using BossKit.Fight;
using BossKit.Lab;
using UnityEngine;

namespace Bonemaster.World
{
    internal static class Spotlight
    {
        static readonly Vector3 HerSpot = new Vector3(60f, 20.19f, 15.5f);
        const float DropFrom = 20f;
        const float FallSpeed = 40f;
        const string Fall = "Entry Fall";
        const string Land = "Jump Attack Land";
        const string Roar = "Roar";
        const string Sing = "Sing Loop";
        const float LandTime = 0.4167f;
        const float RoarAntic = 0.0833f;
        const float RoarTime = 2.5f;
        const string Lands = "carmelita_land";
        const string LandsHard = "false_knight_land_1st_time";
        const string Scream = "carmelita_scream";
        const string Rumble = "misc_rumble_impact";
        const string RoarPoint = "Roar Point";
        const string RoarWaves = "Roar Wave Emitter";
        const string HerMusic = "Music Start";

        /// <summary>
        /// Her() finds inactive objects by path, so this stays true after Abandon has hidden her.
        /// </summary>
        public static bool Due => Settings.Abandoned.Value && Room.Her() != null;

        [System.Diagnostics.Conditional("DEBUG")]
        static void Say(System.Action<string> note, string text) => note(text);

        public static IEnumerator Play(System.Action<string> note, System.Action done)
        {
            var hero = HeroController.instance;
            var her = Room.Her();
            if (hero == null || her == null) { done(); yield break; }
            if (!hero.controlReqlinquished) hero.RelinquishControl();
            if (GameCameras.instance != null) GameCameras.instance.HUDOut();
            Recording.Stop();
            var spot = her.transform.parent != null ? her.transform.parent.TransformPoint(HerSpot) : HerSpot;
            // Up returns how long the lamps take to open, and her drop waits that long.
            var openTime = Room.Lights.Up(spot.x);
            Sound.Play(Sound.Pick("city_spot_lamp_open", "city_spot_lamp_open"), new Vector3(spot.x, spot.y, 0f));
            yield return new WaitForSeconds(openTime);
            foreach (var machine in her.GetComponentsInChildren<PlayMakerFSM>(true)) machine.enabled = false;
            foreach (var part in her.GetComponentsInChildren<Collider2D>(true)) part.enabled = false;
            var damage = her.GetComponent<DamageHero>();
            if (damage != null) damage.enabled = false;
            her.transform.position = spot + Vector3.up * DropFrom;
            her.SetActive(true);
            foreach (var source in her.GetComponentsInChildren<AudioSource>(true)) source.Stop();
            var body = her.GetComponent<Rigidbody2D>();
            // Kinematic with zero velocity, so only the loop below moves her.
            if (body != null) { body.bodyType = RigidbodyType2D.Kinematic; body.linearVelocity = Vector2.zero; }
            var anim = her.GetComponent<tk2dSpriteAnimator>();
            Play(anim, Fall);
            // She falls at 40 units per second, clamped at spot.y, so the 20-unit drop takes about
            // 0.5 s. Her z is kept at spot.z.
            while (her != null && her.transform.position.y > spot.y)
            {
                her.transform.position = new Vector3(spot.x, Mathf.Max(spot.y, her.transform.position.y - FallSpeed * Time.deltaTime), spot.z);
                yield return null;
            }
            if (her == null) { done(); yield break; }
            Play(anim, Land);
            var at = new Vector3(spot.x, spot.y, 0f);
            Sound.Play(Sound.Pick(Lands, Lands), at);
            Sound.Play(Sound.Pick(LandsHard, LandsHard), at);
            Shake.Do("EnemyKillShake", her);
            yield return new WaitForSeconds(LandTime);
            Play(anim, Roar);
            yield return new WaitForSeconds(RoarAntic);
            var roarFrom = Find(her.transform, RoarPoint);
            // The roar comes from a "Roar Point" child if she has one, otherwise from her spot.
            var roarAt = roarFrom != null ? roarFrom.position : spot;
            // The wave emitter is looked up under the game cameras. START and END bracket the 2.5
            // s roar.
            var waves = GameManager.instance != null && GameManager.instance.gameCams != null
                ? GameManager.instance.gameCams.transform.Find(RoarWaves)?.gameObject : null;
            if (waves != null)
            {
                waves.transform.position = new Vector3(roarAt.x, roarAt.y, 0f);
                FSMUtility.SendEventToGameObject(waves, "START");
            }
            if (hero != null) FSMUtility.SendEventToGameObject(hero.gameObject, "ROAR ENTER");
            Sound.Play(Sound.Pick(Scream, Scream), new Vector3(roarAt.x, roarAt.y, 0f));
            Sound.Play(Sound.Pick(Rumble, Rumble), new Vector3(roarAt.x, roarAt.y, 0f));
            Title.ShowBig("BONEMASTER");
            yield return new WaitForSeconds(RoarTime);
            if (waves != null) FSMUtility.SendEventToGameObject(waves, "END");
            if (hero != null) FSMUtility.SendEventToGameObject(hero.gameObject, "ROAR EXIT");
            var music = System.Array.Find(her.GetComponents<PlayMakerFSM>(), m => m.FsmName == HerMusic);
            if (music != null) music.enabled = true;
            else BonemasterPlugin.Log.LogWarning("stage: Karmelita has no \"" + HerMusic + "\" machine; she sings unheard");
            Play(anim, Sing);
            if (hero != null && hero.controlReqlinquished) { hero.RegainControl(); hero.StartAnimationControl(); }
            if (GameCameras.instance != null) GameCameras.instance.HUDIn();
            done();
        }

        /// <summary>
        /// Restarts the clip from frame 0 even if it is already playing. A missing animator or clip
        /// is logged and skipped.
        /// </summary>
        static void Play(tk2dSpriteAnimator anim, string clip)
        {
            var found = anim != null ? anim.GetClipByName(clip) : null;
            if (found == null) { BonemasterPlugin.Log.LogWarning("stage: Karmelita has no " + clip); return; }
            anim.Play(found);
            anim.PlayFromFrame(0);
        }

        /// <summary>
        /// Depth-first search that includes inactive objects and the root itself, and returns the
        /// first name match.
        /// </summary>
        static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }
    }
}
