/*
 * Stand-in for the Unity engine: UnityEngine.BoxCollider2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; }
    }
}
