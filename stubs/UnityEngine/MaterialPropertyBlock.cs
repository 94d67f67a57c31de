/*
 * Stand-in for the Unity engine: UnityEngine.MaterialPropertyBlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        public MaterialPropertyBlock() {  }
        public void SetFloat(int id, float v) {  }
        public void SetColor(int id, Color v) {  }
    }
}
