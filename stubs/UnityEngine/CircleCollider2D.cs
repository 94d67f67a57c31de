/*
 * Stand-in for the Unity engine: UnityEngine.CircleCollider2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; }
    }
}
