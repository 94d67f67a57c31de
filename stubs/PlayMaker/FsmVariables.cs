/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.FsmVariables — a machine's
 * variables, one array per kind, found by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A machine's named variables.</summary>
    public class FsmVariables
    {
        public FsmBool[] BoolVariables { get; set; } = [];
        public FsmFloat[] FloatVariables { get; set; } = [];
        public FsmString[] StringVariables { get; set; } = [];
        public FsmGameObject[] GameObjectVariables { get; set; } = [];

        /// <summary>The variable of that name, or null.</summary>
        public FsmBool FindFsmBool(string n) => Find(BoolVariables, n);
        /// <summary>The variable of that name, or null.</summary>
        public FsmFloat FindFsmFloat(string n) => Find(FloatVariables, n);
        /// <summary>The variable of that name, or null.</summary>
        public FsmString FindFsmString(string n) => Find(StringVariables, n);
        /// <summary>The variable of that name, or null.</summary>
        public FsmGameObject FindFsmGameObject(string n) => Find(GameObjectVariables, n);

        private static T Find<T>(T[] all, string n) where T : NamedVariable => Array.Find(all ?? [], v => v != null && v.Name == n);

        /// <summary>The variables for a machine copy (see <see cref="Fsm"/>).</summary>
        internal FsmVariables Copy(Dictionary<NamedVariable, NamedVariable> twins) => new()
        {
            BoolVariables = Twins(BoolVariables, twins),
            FloatVariables = Twins(FloatVariables, twins),
            StringVariables = Twins(StringVariables, twins),
            GameObjectVariables = Twins(GameObjectVariables, twins),
        };

        private static T[] Twins<T>(T[] all, Dictionary<NamedVariable, NamedVariable> twins) where T : NamedVariable
            => Array.ConvertAll(all ?? [], v => (T)Fsm.Twin(v, twins));
    }
}
