/*
 * Stand-in for the game's own types: SceneAdditiveLoadConditional.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class SceneAdditiveLoadConditional : MonoBehaviour
{
    public bool loadAlt;
    public bool TryTestLoad() => default;
    public string sceneNameToLoad;
}
