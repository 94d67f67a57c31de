/*
 * Stand-in for the Unity engine: UnityEngine.Animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public void Play(string stateName, int layer, float normalizedTime) {  }
        public static int StringToHash(string name) => default;
        public void Update(float dt) {  }
        public bool HasState(int layerIndex, int stateID) => default;
        public void Play(int stateNameHash, int layer, float normalizedTime) {  }
        public void Rebind() {  }
    }
}
