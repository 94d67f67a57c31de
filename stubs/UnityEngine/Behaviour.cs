/*
 * Stand-in for the Unity engine: UnityEngine.Behaviour — a component that can be enabled and disabled;
 * a script on an active object is told of it (OnEnable, OnDisable).
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A component with an enabled flag.</summary>
    public class Behaviour : Component
    {
        private bool on = true;

        /// <summary>Whether the component is enabled; a woken script on an active object gets OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && gameObject.activeInHierarchy)
                    mb.Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }
}
