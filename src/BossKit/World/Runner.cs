/*
 * Runs the kit's coroutines on one hidden object that survives scene loads, so waits can outlast
 * their scene.
 */
using System.Collections;
using UnityEngine;

namespace BossKit.World;

/// A hidden stand-in the kit's timed waits run on: a wait may outlast the scene it started in,
/// and a host's coroutines go when the scene does.
internal sealed class Runner : MonoBehaviour {
    private static Runner? instance;

    /// <summary>
    /// Created on first use and destroyed at kit teardown, after which the next call creates it
    /// again.
    /// </summary>
    public static Coroutine Run(IEnumerator routine) {
        if (instance == null) {
            var holder = new GameObject(Kit.Tag + " Runner") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(holder);
            instance = holder.AddComponent<Runner>();
            Kit.OnTeardown("runner", () => {
                if (instance != null) Destroy(instance.gameObject);
                instance = null;
            });
        }
        return instance.StartCoroutine(routine);
    }
}
