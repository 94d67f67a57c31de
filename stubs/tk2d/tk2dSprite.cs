/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSprite — the plain sprite, a tk2dBaseSprite as it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The plain sprite.</summary>
public class tk2dSprite : tk2dBaseSprite
{
}
