/*
 * Stand-in for the game's own types: ManagerSingleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class ManagerSingleton<T> : MonoBehaviour
{
    public static T Instance { get; set; }
}
