/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSpriteCollectionData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions;
    public int GetSpriteIdByName(string name, int defaultValue) => default;
    public Material[] materials;
    public int GetSpriteIdByName(string name) => default;
}
