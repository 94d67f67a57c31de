/*
 * Stand-in for the Unity engine: UnityEngine.Rigidbody2D — no physics: velocity, gravity scale and body
 * type are plain values; position and rotation read and write the transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A 2D body's settings; nothing is simulated.</summary>
    public class Rigidbody2D : Component
    {
        /// <summary>The velocity; a plain value (nothing moves the body by it).</summary>
        public Vector2 linearVelocity { get; set; }

        /// <summary>The body's type.</summary>
        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        /// <summary>How much gravity would pull it.</summary>
        public float gravityScale { get; set; } = 1f;

        /// <summary>How its drawing would follow it between steps.</summary>
        public RigidbodyInterpolation2D interpolation { get; set; }

        /// <summary>Whether it takes part in physics.</summary>
        public bool simulated { get; set; } = true;

        /// <summary>Whether a kinematic body gets contacts.</summary>
        public bool useFullKinematicContacts { get; set; }

        /// <summary>The transform's world x and y.</summary>
        public Vector2 position
        {
            get
            {
                var p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>The transform's world turn about z, in degrees.</summary>
        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        /// <summary>Moves the body to the point (at once here).</summary>
        public void MovePosition(Vector2 p) => position = p;

        /// <summary>Turns the body to the angle (at once here).</summary>
        public void MoveRotation(float a) => rotation = a;
    }
}
