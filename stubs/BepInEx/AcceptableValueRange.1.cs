/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueRange — a setting's
 * values limited to a range, values outside it clamped to its ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    /// <summary>Values from MinValue to MaxValue; others are clamped.</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>The range from minValue to maxValue, both included.</summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
        /// <summary>The largest value taken.</summary>
        public T MaxValue { get; }
        /// <summary>The smallest value taken.</summary>
        public T MinValue { get; }
        /// <summary>The value, or the end of the range it lies beyond.</summary>
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
        /// <summary>Whether the value lies within the range.</summary>
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
        internal override string Describe() => "# Acceptable value range: From " + ConfigEntryBase.ToText(MinValue) + " to " + ConfigEntryBase.ToText(MaxValue);
    }
}
