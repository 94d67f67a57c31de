/*
 * Stand-in for the Unity engine: UnityEngine.Shader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Shader : Object
    {
        public static int PropertyToID(string name) => default;
        public static Shader Find(string name) => default;
    }
}
