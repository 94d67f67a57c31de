/*
 * Stand-in for the Unity engine: UnityEngine.Collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}
