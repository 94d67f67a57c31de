/*
 * Stand-in for the game's own types: PlayerData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class PlayerData
{
    public static PlayerData instance { get; set; }
    public bool GetBool(string boolName) => default;
    public static bool HasInstance { get; set; }
    public PlayerData() {  }
    public int CurrentMaxHealth { get; set; }
    public void SetBool(string boolName, bool value) {  }
    public int health;
}
