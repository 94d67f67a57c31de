/*
 * Stand-in for Silksong.FsmUtil's helpers: Silksong.FsmUtil.FsmUtil.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Silksong.FsmUtil
{
    public static class FsmUtil
    {
        public static void AddAction(this FsmState state, FsmStateAction action) {  }
        public static FsmEvent AddTransition(this FsmState state, string eventName, string toState) => default;
        public static FsmState MustGetState(this PlayMakerFSM fsm, string stateName) => default;
        public static void InsertAction(this FsmState state, int index, FsmStateAction action) {  }
        public static T GetFirstActionOfType<T>(this FsmState state) where T : FsmStateAction => default;
        public static bool ChangeTransition(this PlayMakerFSM fsm, string stateName, string eventName, string toState) => default;
        public static T[] GetActionsOfType<T>(this FsmState state) where T : FsmStateAction => default;
        public static FsmTransition GetTransition(this FsmState state, string eventName) => default;
        public static bool ChangeTransition(this FsmState state, string eventName, string toState) => default;
    }
}
