/*
 * Stand-in for the game's own types: CameraShakeProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class CameraShakeProfile : ScriptableObject
{
}
