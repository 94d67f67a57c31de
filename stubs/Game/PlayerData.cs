/*
 * Stand-in for the game's own types: PlayerData — the player's record: health and the bool facts
 * the plug-in reads and lends, read and written by field name as the game does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
/// <summary>The player's record; the current one is instance.</summary>
public class PlayerData
{
    /// <summary>The current record, set by the host.</summary>
    public static PlayerData instance { get; set; }
    /// <summary>Whether there is a current record.</summary>
    public static bool HasInstance => instance != null;
    /// <summary>A fresh record.</summary>
    public PlayerData() {  }
    /// <summary>The health a full refill gives.</summary>
    public int CurrentMaxHealth { get; set; }
    /// <summary>The health now.</summary>
    public int health;
    /// <summary>Karmelita is beaten.</summary>
    public bool defeatedAntQueen;
    /// <summary>The Elegy is held.</summary>
    public bool hasNeedolinMemoryPowerup;

    /// <summary>The bool field of that name; false where there is none.</summary>
    public bool GetBool(string boolName) => BoolField(boolName)?.GetValue(this) is true;

    /// <summary>Sets the bool field of that name; a name with no such field changes nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBool(string boolName, bool value) => BoolField(boolName)?.SetValue(this, value);

    private static FieldInfo BoolField(string name)
    {
        var field = name == null ? null : typeof(PlayerData).GetField(name, BindingFlags.Public | BindingFlags.Instance);
        return field != null && field.FieldType == typeof(bool) ? field : null;
    }
}
