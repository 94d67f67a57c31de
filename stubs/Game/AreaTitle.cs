/*
 * Stand-in for the game's own types: AreaTitle — the area title presenter, one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The area title presenter; its machine shows the title.</summary>
public class AreaTitle : ManagerSingleton<AreaTitle>
{
}
