/*
 * Stand-in for the game's own types: HeroControllerStates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class HeroControllerStates
{
    public bool wallSliding;
    public bool wallClinging;
    public bool invulnerable;
    public bool dead;
    public bool isSprinting;
    public bool transitioning;
}
