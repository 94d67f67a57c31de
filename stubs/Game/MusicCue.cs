/*
 * Stand-in for the game's own types: MusicCue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class MusicCue : ScriptableObject
{
}
