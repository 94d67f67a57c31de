/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteCollectionData — a sheet's drawings, found
 * by index or by name, and its materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A collection of drawings sharing sheets.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
    /// <summary>The drawings, by sprite id.</summary>
    public tk2dSpriteDefinition[] spriteDefinitions;
    /// <summary>The id of the first drawing with the name, or defaultValue if none has it.</summary>
    public int GetSpriteIdByName(string name, int defaultValue)
    {
        if (spriteDefinitions != null)
            for (int i = 0; i < spriteDefinitions.Length; i++)
                if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        return defaultValue;
    }
    /// <summary>The collection's sheet materials.</summary>
    public Material[] materials;
    /// <summary>The id of the first drawing with the name, or 0 if none has it.</summary>
    public int GetSpriteIdByName(string name) => GetSpriteIdByName(name, 0);
}
