/*
 * Inserts an optional backward dash in front of a move. Prepare copies his evade states under
 * names built from the move, and Build needs those copies. Build adds a branch, a back-off and a
 * check state. The branch leads to the dash, a retreat, the check or the move's first state, and
 * the check leads on to the move.
 */
using System;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves
{
    /// <summary>
    /// A backward dash in front of a move: copies of his evade states, taken
    /// when the player is closer than the move wants, with a check after the
    /// landing before the move goes on.
    /// </summary>
    internal static class Band
    {
        /// <summary>
        /// State names are the move name plus a suffix, so a move called Slam gets Slam Band?, Slam
        /// Back Antic and so on.
        /// </summary>
        private static string Branch(string move) => move + " Band?";
        private static string Check(string move) => move + " Band Check?";
        private static string Antic(string move) => move + " Back Antic";
        private static string BackOff(string move) => move + " Back Off";
        private static string Back(string move) => move + " Back";
        public static string Skid(string move) => move + " Back Skid";

        public static void Prepare(Kit k, string move)
        {
            k.Copy(move, "Evade Antic", Antic(move));
            k.Copy(move, "Evade", Back(move));
            k.Copy(move, "Evade Skid", Skid(move));
        }

        /// <summary>
        /// With the player inside the given distance he backs off, or goes
        /// straight to the check when there is no room behind him; otherwise
        /// the move starts as it is.
        /// </summary>
        public static string Build(Kit k, string move, string first, Func<float> inside)
        {
            var route = Route.Start(k, move, Branch(move))
                .Gate("NO ROOM", Check(move), () => Mathf.Abs(k.DX) < inside() && !k.CanBackOut(inside()), "")
                .When("BACK OFF", BackOff(move), () => Mathf.Abs(k.DX) < inside(), "")
                .Continue(first, () => 1f, 99, 99)
                .Build();
            route.Forced = Brain.Practice.RouteOutcome;

            var b = k.New(move, BackOff(move));
            b.AddAction(new Do
            {
                What = "",
                Enter = () =>
                {
                    // He dashes when retreating is off or Evades passes for this distance.
                    // Otherwise he retreats, and RetreatThen names the check to go to afterwards.
                    if (!Brain.Retreating.On || Brain.Retreating.Evades(k, inside())) { k.Fsm.SendEvent("DASHES"); return; }
                    k.RetreatThen = Check(move);
                    k.Fsm.SendEvent("RETREAT");
                },
            });
            b.AddTransition("DASHES", Antic(move));
            b.AddTransition("RETREAT", Retreat.First);
            // Put first so that BandFrom holds the triggering distance before the antic's own
            // actions run.
            state(Antic(move)).InsertAction(0, new Do { What = "", Enter = () => k.BandFrom = inside() });
            k.Fsm.ChangeTransition(Antic(move), "FINISHED", Back(move));
            k.Fsm.ChangeTransition(Back(move), "FINISHED", Skid(move));
            // a dash that runs into an edge skids as well
            if (state(Back(move)).GetTransition("EDGE") != null) k.Fsm.ChangeTransition(Back(move), "EDGE", Skid(move));
            k.Fsm.ChangeTransition(Skid(move), "FINISHED", Check(move));
            var dust = k.Child("Pt DashDust");
            state(Skid(move)).AddAction(new Do
            {
                What = "",
                Exit = () => { if (dust != null && dust.GetComponent<ParticleSystem>() is ParticleSystem p) p.Stop(); },
            });

            var check = k.New(move, Check(move));
            check.AddAction(new Do
            {
                What = "",
                Enter = () =>
                {
                    // Both ways end in FINISHED, so the check always hands over to the move's
                    // first state.
                    if (Mathf.Abs(k.DX) >= inside()) { k.Fsm.SendEvent("FINISHED"); return; }
                    k.Fsm.SendEvent("FINISHED");
                },
            });
            check.AddTransition("FINISHED", first);
            Brain.Retreating.Then(k, check.Name);
            return route.BranchState;

            FsmState state(string name) => k.Fsm.MustGetState(name);
        }
    }
}
