/*
 * Stand-in for the Unity engine: UnityEngine.Transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; }
        public Transform Find(string name) => default;
        public void SetParent(Transform parent, bool worldPositionStays) {  }
        public Vector3 localPosition { get; set; }
        public Vector3 lossyScale { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 TransformPoint(Vector3 position) => default;
        public Transform parent { get; set; }
        public Quaternion localRotation { get; set; }
        public IEnumerator GetEnumerator() => default;
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {  }
        public Vector3 up { get; set; }
        public Vector3 InverseTransformPoint(Vector3 position) => default;
        public Vector3 TransformVector(Vector3 d) => default;
        public Vector3 InverseTransformVector(Vector3 d) => default;
        public Vector3 eulerAngles { get; set; }
        public Transform GetChild(int index) => default;
        public Vector3 InverseTransformDirection(Vector3 d) => default;
        public int childCount { get; set; }
        public Matrix4x4 localToWorldMatrix { get; set; }
        public bool IsChildOf(Transform parent) => default;
        public void Rotate(float xAngle, float yAngle, float zAngle) {  }
        public Vector3 TransformDirection(Vector3 d) => default;
        public Transform root { get; set; }
    }
}
