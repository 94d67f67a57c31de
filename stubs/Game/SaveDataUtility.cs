/*
 * Stand-in for the game's own types: SaveDataUtility — writes save data as compact JSON through
 * one Newtonsoft serializer, built by CreateJsonObjects and kept until it is built again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
/// <summary>The save writer.</summary>
public static class SaveDataUtility
{
    private static JsonSerializer _serializer;

    /// <summary>Builds a new serializer, with its own contract resolver, in place of the old one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void CreateJsonObjects()
    {
        _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver(),
            Formatting = Formatting.None,
        });
    }

    /// <summary>The save data as compact JSON, written by the current serializer (built first if there is none).</summary>
    public static string SerializeSaveData<T>(T saveData)
    {
        if (_serializer == null) CreateJsonObjects();
        using var writer = new StringWriter();
        _serializer.Serialize(writer, saveData);
        return writer.ToString();
    }
}
