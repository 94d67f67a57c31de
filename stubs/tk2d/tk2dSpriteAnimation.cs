/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteAnimation — a library of clips found by name
 * through a lookup that is built once and rebuilt by ValidateLookup when marked stale (isValid
 * false), so clips put into the array later are found only after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A library of clips, found by name.</summary>
public class tk2dSpriteAnimation : MonoBehaviour
{
    /// <summary>The clips.</summary>
    public tk2dSpriteAnimationClip[] clips;
    /// <summary>Whether the name lookup matches the clips.</summary>
    private bool isValid;
    private Dictionary<string, int> lookup;
    /// <summary>The first clip with the name, or null.</summary>
    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        ValidateLookup();
        return name != null && lookup.TryGetValue(name, out int i) && clips != null && i < clips.Length ? clips[i] : null;
    }
    /// <summary>Rebuilds the name lookup if it is stale.</summary>
    public void ValidateLookup()
    {
        if (isValid && lookup != null) return;
        lookup = new Dictionary<string, int>();
        if (clips != null)
            for (int i = 0; i < clips.Length; i++)
                if (clips[i]?.name != null && !lookup.ContainsKey(clips[i].name)) lookup[clips[i].name] = i;
        isValid = true;
    }
}
