/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.NamedVariable — the base of the
 * machine variables: a name, and whether the field refers to a machine variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker
{
    /// <summary>A machine variable, or an action field that may name one.</summary>
    public abstract class NamedVariable
    {
        /// <summary>The name the machine finds it by.</summary>
        public string Name { get; set; }
        /// <summary>Set when the field refers to a machine variable; with no name, it refers to none.</summary>
        public bool UseVariable { get; set; }

        internal NamedVariable Clone() => (NamedVariable)MemberwiseClone();
    }
}
