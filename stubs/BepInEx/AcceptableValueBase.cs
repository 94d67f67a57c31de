/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueBase — a rule on which
 * values a setting takes, which entries run every value through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    /// <summary>A rule on a setting's values.</summary>
    public abstract class AcceptableValueBase
    {
        /// <summary>The nearest value the rule takes.</summary>
        public abstract object Clamp(object value);
        /// <summary>Whether the rule takes the value as it is.</summary>
        public abstract bool IsValid(object value);
        /// <summary>The rule as a comment line of the .cfg file.</summary>
        internal abstract string Describe();
    }
}
