/*
 * Stand-in for the game's own types: HeroLight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class HeroLight : MonoBehaviour
{
    public float Alpha { get; set; }
}
