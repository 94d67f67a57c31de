/*
 * Stand-in for the game's own types: FlingChildrenOnStart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class FlingChildrenOnStart : MonoBehaviour
{
}
