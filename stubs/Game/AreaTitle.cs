/*
 * Stand-in for the game's own types: AreaTitle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class AreaTitle : MonoBehaviour
{
}
