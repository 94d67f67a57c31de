/*
 * Stand-in for the Unity engine: UnityEngine.Transform — an object's place: parent and children, local
 * position, rotation and scale, and the world values they give (the parent's scale, then rotation,
 * then translation applied to the local ones). Rotations go through Quaternion.Euler and Quaternion *
 * Vector3 only, composed here as 3x3 matrices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>The position, rotation, scale and hierarchy of a GameObject.</summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = new Vector3(1f, 1f, 1f);
        [NonSerialized] private Transform above;
        [NonSerialized] private readonly List<Transform> kids = new List<Transform>();

        /// <summary>The children, in order.</summary>
        internal IReadOnlyList<Transform> Children => kids;

        /// <summary>The parent, or null for a root; setting it keeps the world position.</summary>
        public Transform parent { get => above; set => SetParent(value, true); }

        /// <summary>The topmost ancestor (itself for a root).</summary>
        public Transform root => above is null ? this : above.root;

        /// <summary>How many children it has.</summary>
        public int childCount => kids.Count;

        /// <summary>The child at the index.</summary>
        public Transform GetChild(int index) => kids[index];

        /// <summary>The children, in order.</summary>
        public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();

        /// <summary>True when it is the given transform or one of its descendants.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t.above)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>The descendant at the path of child names separated by '/', or null.</summary>
        public Transform Find(string name)
        {
            var at = this;
            foreach (var part in name.Split('/'))
            {
                at = at.kids.FirstOrDefault(k => k.gameObject.name == part);
                if (at is null) return null;
            }
            return at;
        }

        /// <summary>Moves it under a new parent (null for a root of its scene), keeping its world place if worldPositionStays, else its local values.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, above) || (parent is not null && parent.IsChildOf(this))) return;
            var position = this.position;
            var rotation = WorldRotation();
            var scale = lossyScale;
            var scene = root.gameObject.sceneHandle;
            GameObject.Reactivate(gameObject, () =>
            {
                Detach();
                if (parent is null) gameObject.sceneHandle = scene;
                else Attach(parent);
            });
            if (!worldPositionStays) return;
            localPos = above is null ? position : above.InverseTransformPoint(position);
            localRot = above is null ? rotation.ToRotation() : above.WorldRotation().Transposed().Times(rotation).ToRotation();
            var by = above is null ? new Vector3(1f, 1f, 1f) : above.lossyScale;
            localScl = new Vector3(Over(scale.x, by.x), Over(scale.y, by.y), Over(scale.z, by.z));
        }

        private static float Over(float a, float b) => b == 0f ? a : a / b;

        /// <summary>Puts it last among the parent's children, with no messages; the caller deals with activity.</summary>
        internal void Attach(Transform parent)
        {
            above = parent;
            parent.kids.Add(this);
        }

        /// <summary>Takes it from its parent, with no messages.</summary>
        internal void Detach()
        {
            above?.kids.Remove(this);
            above = null;
        }

        /// <summary>The position relative to the parent.</summary>
        public Vector3 localPosition { get => localPos; set => localPos = value; }

        /// <summary>The rotation relative to the parent.</summary>
        public Quaternion localRotation { get => localRot; set => localRot = value; }

        /// <summary>The scale relative to the parent.</summary>
        public Vector3 localScale { get => localScl; set => localScl = value; }

        /// <summary>The position in the world.</summary>
        public Vector3 position
        {
            get => above is null ? localPos : above.TransformPoint(localPos);
            set => localPos = above is null ? value : above.InverseTransformPoint(value);
        }

        /// <summary>The rotation in the world.</summary>
        public Quaternion rotation
        {
            get => above is null ? localRot : WorldRotation().ToRotation();
            set => localRot = above is null ? value : above.WorldRotation().Transposed().Times(Basis.Of(value)).ToRotation();
        }

        /// <summary>The world rotation as Euler angles in degrees, each from 0 to 360.</summary>
        public Vector3 eulerAngles
        {
            get => WorldRotation().Euler();
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>The world scale, as far as a scale can stand for the world matrix (its diagonal once the world rotation is taken out).</summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = WorldRotation().Transposed().Times(WorldLinear());
                return new Vector3(s.m00, s.m11, s.m22);
            }
        }

        /// <summary>The world direction of its local y axis.</summary>
        public Vector3 up => WorldRotation().Apply(new Vector3(0f, 1f, 0f));

        /// <summary>The local-to-world matrix: the world rotation and scale, then the world position.</summary>
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = WorldLinear();
                var p = position;
                return new Matrix4x4
                {
                    m00 = m.m00, m01 = m.m01, m02 = m.m02, m03 = p.x,
                    m10 = m.m10, m11 = m.m11, m12 = m.m12, m13 = p.y,
                    m20 = m.m20, m21 = m.m21, m22 = m.m22, m23 = p.z,
                    m33 = 1f,
                };
            }
        }

        /// <summary>Sets the world position and rotation.</summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Turns it by Euler angles (degrees) about its own axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localRot = Basis.Of(localRot).Times(Basis.Of(Quaternion.Euler(xAngle, yAngle, zAngle))).ToRotation();

        /// <summary>A local point in the world.</summary>
        public Vector3 TransformPoint(Vector3 position) => Add(WorldLinear().Apply(position), this.position);

        /// <summary>A world point in local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var at = this.position;
            return WorldLinear().Inverse().Apply(new Vector3(position.x - at.x, position.y - at.y, position.z - at.z));
        }

        /// <summary>A local vector in the world (rotated and scaled).</summary>
        public Vector3 TransformVector(Vector3 d) => WorldLinear().Apply(d);

        /// <summary>A world vector in local space (rotated and scaled back).</summary>
        public Vector3 InverseTransformVector(Vector3 d) => WorldLinear().Inverse().Apply(d);

        /// <summary>A local direction in the world (rotated only).</summary>
        public Vector3 TransformDirection(Vector3 d) => WorldRotation().Apply(d);

        /// <summary>A world direction in local space (rotated back only).</summary>
        public Vector3 InverseTransformDirection(Vector3 d) => WorldRotation().Transposed().Apply(d);

        private static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        /// <summary>The world rotation: the parents' rotations, then its own.</summary>
        private Basis WorldRotation() => above is null ? Basis.Of(localRot) : above.WorldRotation().Times(Basis.Of(localRot));

        /// <summary>The world matrix without translation: the parents', then its own rotation and scale.</summary>
        private Basis WorldLinear()
        {
            var own = Basis.Of(localRot).Times(Basis.Scale(localScl));
            return above is null ? own : above.WorldLinear().Times(own);
        }

        /// <summary>A 3x3 matrix (row, column).</summary>
        private struct Basis
        {
            public float m00, m01, m02, m10, m11, m12, m20, m21, m22;

            /// <summary>The rotation matrix of a quaternion, its columns the turned axes.</summary>
            public static Basis Of(Quaternion q)
            {
                var x = q * new Vector3(1f, 0f, 0f);
                var y = q * new Vector3(0f, 1f, 0f);
                var z = q * new Vector3(0f, 0f, 1f);
                return new Basis { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z };
            }

            public static Basis Scale(Vector3 s) => new Basis { m00 = s.x, m11 = s.y, m22 = s.z };

            public Basis Times(Basis b) => new Basis
            {
                m00 = m00 * b.m00 + m01 * b.m10 + m02 * b.m20,
                m01 = m00 * b.m01 + m01 * b.m11 + m02 * b.m21,
                m02 = m00 * b.m02 + m01 * b.m12 + m02 * b.m22,
                m10 = m10 * b.m00 + m11 * b.m10 + m12 * b.m20,
                m11 = m10 * b.m01 + m11 * b.m11 + m12 * b.m21,
                m12 = m10 * b.m02 + m11 * b.m12 + m12 * b.m22,
                m20 = m20 * b.m00 + m21 * b.m10 + m22 * b.m20,
                m21 = m20 * b.m01 + m21 * b.m11 + m22 * b.m21,
                m22 = m20 * b.m02 + m21 * b.m12 + m22 * b.m22,
            };

            public Vector3 Apply(Vector3 v) => new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);

            public Basis Transposed() => new Basis { m00 = m00, m01 = m10, m02 = m20, m10 = m01, m11 = m11, m12 = m21, m20 = m02, m21 = m12, m22 = m22 };

            /// <summary>The inverse; a singular matrix (a zero scale) gives zeros.</summary>
            public Basis Inverse()
            {
                var c00 = m11 * m22 - m12 * m21;
                var c01 = m12 * m20 - m10 * m22;
                var c02 = m10 * m21 - m11 * m20;
                var det = m00 * c00 + m01 * c01 + m02 * c02;
                if (det == 0f) return default;
                var k = 1f / det;
                return new Basis
                {
                    m00 = c00 * k, m01 = (m02 * m21 - m01 * m22) * k, m02 = (m01 * m12 - m02 * m11) * k,
                    m10 = c01 * k, m11 = (m00 * m22 - m02 * m20) * k, m12 = (m02 * m10 - m00 * m12) * k,
                    m20 = c02 * k, m21 = (m01 * m20 - m00 * m21) * k, m22 = (m00 * m11 - m01 * m10) * k,
                };
            }

            /// <summary>
            /// The Euler angles (degrees, 0 to 360) of a rotation matrix, in the engine's order: about z, then x,
            /// then y (the matrix is Ry·Rx·Rz).
            /// </summary>
            public Vector3 Euler()
            {
                const float toDegrees = 180f / MathF.PI;
                var x = MathF.Asin(Math.Clamp(-m12, -1f, 1f));
                float y, z;
                if (MathF.Abs(m12) < 0.9999f)
                {
                    y = MathF.Atan2(m02, m22);
                    z = MathF.Atan2(m10, m11);
                }
                else
                {
                    y = MathF.Atan2(-m20, m00);
                    z = 0f;
                }
                return new Vector3(Turn(x * toDegrees), Turn(y * toDegrees), Turn(z * toDegrees));
            }

            private static float Turn(float degrees)
            {
                var d = degrees % 360f;
                return d < 0f ? d + 360f : d;
            }

            /// <summary>The quaternion of a rotation matrix.</summary>
            public Quaternion ToRotation()
            {
                var e = Euler();
                return Quaternion.Euler(e.x, e.y, e.z);
            }
        }
    }
}
