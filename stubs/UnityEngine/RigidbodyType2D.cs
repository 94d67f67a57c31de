/*
 * Stand-in for the Unity engine: UnityEngine.RigidbodyType2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Kinematic,
        Dynamic,
    }
}
