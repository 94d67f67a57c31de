/*
 * Stand-in for the Unity engine: UnityEngine.DefaultExecutionOrder — a script type's place in each phase
 * of the frame step (lower first; 0 for scripts without it).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>Orders a script type's messages within each phase of a frame.</summary>
    public class DefaultExecutionOrder : Attribute
    {
        /// <summary>The place: lower runs first.</summary>
        internal readonly int order;

        /// <summary>Sets the place.</summary>
        public DefaultExecutionOrder(int order) => this.order = order;
    }
}
