/*
 * Stand-in for the Unity engine: UnityEngine.Rigidbody2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public Vector2 position { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public float gravityScale { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public float rotation { get; set; }
        public void MovePosition(Vector2 p) {  }
        public void MoveRotation(float a) {  }
        public bool simulated { get; set; }
        public bool useFullKinematicContacts { get; set; }
    }
}
