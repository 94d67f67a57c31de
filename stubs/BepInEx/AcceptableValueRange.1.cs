/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public AcceptableValueRange(T minValue, T maxValue) {  }
        public T MaxValue { get; set; }
        public T MinValue { get; set; }
    }
}
