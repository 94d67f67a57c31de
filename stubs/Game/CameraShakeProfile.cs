/*
 * Stand-in for the game's own types: CameraShakeProfile — how a camera shake runs, here only its
 * length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>A camera shake's settings.</summary>
public class CameraShakeProfile : ScriptableObject
{
    private float duration;
}
