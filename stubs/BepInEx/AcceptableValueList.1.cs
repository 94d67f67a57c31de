/*
 * Stand-in for the BepInEx loader: BepInEx.Configuration.AcceptableValueList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace BepInEx.Configuration
{
    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) {  }
        public T[] AcceptableValues { get; set; }
    }
}
