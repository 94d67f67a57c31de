/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueList — a setting's values
 * limited to a list, any other value replaced by the list's first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace BepInEx.Configuration
{
    /// <summary>Only the listed values; any other becomes the first of them.</summary>
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>The values taken, the first being the fallback.</summary>
        public AcceptableValueList(params T[] acceptableValues)
        {
            AcceptableValues = acceptableValues;
        }
        /// <summary>The values taken.</summary>
        public T[] AcceptableValues { get; }
        /// <summary>The value if listed, else the first listed value.</summary>
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];
        /// <summary>Whether the value is listed.</summary>
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(a => a.Equals(v));
        internal override string Describe() => "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(v => ConfigEntryBase.ToText(v)));
    }
}
