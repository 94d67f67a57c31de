/*
 * Stand-in for the game's own types: CorpseRegular.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class CorpseRegular : Corpse
{
}
