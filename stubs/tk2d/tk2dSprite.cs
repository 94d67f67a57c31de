/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dSprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class tk2dSprite : tk2dBaseSprite
{
}
