/*
 * Stand-in for the game's own types: SaveDataUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public static class SaveDataUtility
{
    public static string SerializeSaveData<T>(T saveData) => default;
}
