/*
 * The host's handle on the engine stand-in (no engine type): it steps frames, resets the engine, loads
 * scenes, presses keys, clicks GUI controls and reads the labels the GUI drew. A frame step runs:
 * pending Start calls, coroutines, one fixed step (FixedUpdate, then coroutines waiting for it),
 * Update, the animators, LateUpdate, OnGUI, then the end-of-frame destroys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    /// <summary>Drives the engine stand-in from a host (a test or an example loader).</summary>
    public static class Engine
    {
        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt = 1f / 60)
        {
            Time.Advance(dt);
            Input.NextFrame();
            GUILayout.NextFrame();
            foreach (var mb in MonoBehaviour.Ordered())
            {
                if (mb.started || !mb.Running) continue;
                mb.started = true;
                mb.Send("Start");
            }
            Coroutine.ResumeDue(false);
            Time.deltaTime = Time.fixedDeltaTime;
            Time.fixedTime += Time.fixedDeltaTime;
            Coroutine.FixedSteps++;
            Send("FixedUpdate");
            Coroutine.ResumeDue(true);
            Time.deltaTime = dt;
            Send("Update");
            foreach (var animator in Object.Live.Values.OfType<Animator>().ToList())
                if (animator.enabled && animator.gameObject.activeInHierarchy) animator.Update(dt);
            Send("LateUpdate");
            GUI.Labels.Clear();
            Send("OnGUI");
            Object.DestroyDue();
        }

        /// <summary>Runs n frames of dt seconds each.</summary>
        public static void Steps(int n, float dt = 1f / 60)
        {
            for (var i = 0; i < n; i++) Step(dt);
        }

        /// <summary>Wipes every object (no messages), the scenes and their event handlers, coroutines, time, keys, clicks and labels.</summary>
        public static void Reset()
        {
            foreach (var o in new List<Object>(Object.Live.Values)) o.destroyed = true;
            Object.Live.Clear();
            Object.Doomed.Clear();
            MonoBehaviour.All.Clear();
            Coroutine.Running.Clear();
            Coroutine.FixedSteps = 0;
            Time.Reset();
            Input.Reset();
            GUILayout.Reset();
            GUI.Labels.Clear();
            SceneManager.Reset();
        }

        /// <summary>Unloads the current scene, makes a new active scene named name, lets lay put objects into it, then raises sceneLoaded.</summary>
        public static void LoadScene(string name, Action<Scene> lay = null) => SceneManager.Load(name, lay);

        /// <summary>Holds the key down during the next frame step.</summary>
        public static void Press(KeyCode key) => Input.Press(key);

        /// <summary>Clicks the GUI toggles and buttons showing this text during the next frame step.</summary>
        public static void Click(string text) => GUILayout.Click(text);

        /// <summary>The texts of the labels and window titles drawn in the last frame.</summary>
        public static IReadOnlyList<string> Labels => GUI.Labels;

        /// <summary>Sends a phase's message to the started, running scripts in execution order.</summary>
        private static void Send(string message)
        {
            foreach (var mb in MonoBehaviour.Ordered())
                if (mb.started && mb.Running) mb.Send(message);
        }
    }
}
