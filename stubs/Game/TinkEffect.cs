/*
 * Stand-in for the game's own types: TinkEffect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class TinkEffect : MonoBehaviour
{
}
