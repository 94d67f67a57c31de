/*
 * Stand-in for the Unity engine: UnityEngine.AnchoredJoint2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AnchoredJoint2D : Joint2D
    {
    }
}
