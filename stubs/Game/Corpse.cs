/*
 * Stand-in for the game's own types: Corpse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class Corpse : MonoBehaviour
{
}
