/*
 * Stand-in for the Unity engine: UnityEngine.FixedJoint2D.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class FixedJoint2D : AnchoredJoint2D
    {
    }
}
