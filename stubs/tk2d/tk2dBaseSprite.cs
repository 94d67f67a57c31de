/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dBaseSprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dBaseSprite : MonoBehaviour
{
    public Color color { get; set; }
    public tk2dSpriteCollectionData Collection { get; set; }
    public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite => default;
    public Vector3 scale { get; set; }
    public tk2dSpriteDefinition CurrentSprite { get; set; }
    public int spriteId { get; set; }
    public tk2dSpriteDefinition GetCurrentSpriteDef() => default;
}
