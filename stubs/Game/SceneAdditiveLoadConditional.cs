/*
 * Stand-in for the game's own types: SceneAdditiveLoadConditional — decides whether a room's
 * extra scene (such as its battle) is loaded, or its alternative.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>A scene loaded beside the room on a condition.</summary>
public class SceneAdditiveLoadConditional : MonoBehaviour
{
    /// <summary>Set when the alternative is loaded in place of sceneNameToLoad.</summary>
    public bool loadAlt;
    /// <summary>
    /// Whether sceneNameToLoad is the scene to load: it names one and the alternative is not
    /// chosen. No further conditions are modelled here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryTestLoad() => !loadAlt && !string.IsNullOrEmpty(sceneNameToLoad);
    /// <summary>The scene loaded beside the room.</summary>
    public string sceneNameToLoad;
}
