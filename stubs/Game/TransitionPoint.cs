/*
 * Stand-in for the game's own types: TransitionPoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class TransitionPoint : MonoBehaviour
{
}
