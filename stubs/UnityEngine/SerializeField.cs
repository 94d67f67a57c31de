/*
 * Stand-in for the Unity engine: UnityEngine.SerializeField.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }
}
