/*
 * Stand-in for the Unity engine: UnityEngine.U2D.SpriteAtlas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name) => default;
    }
}
