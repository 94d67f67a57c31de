/*
 * Stand-in for the game's own types: PersistentBoolItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PersistentBoolItem : MonoBehaviour
{
}
