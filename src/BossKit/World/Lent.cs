/*
 * Lets a mod set one of the player's bool fields for a while, while saves keep writing the real
 * value. Lend first proves, once per field through Guard, that the save serializer's entry for
 * that field can be wrapped by Provider, which reads ForSave instead of the live value. It then
 * keeps the real value in a Loan and writes the lent one. The SetBool postfix sends the game's
 * writes to GameWrote, which updates the kept value; Write sets writing so the kit's own writes
 * are ignored. Init must patch before any field can be proven, and the CreateJsonObjects postfix
 * wraps proven fields again whenever the serializer is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BossKit.Core;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace BossKit.World;

/// <summary>
/// A PlayerData field lent for a while, and handed back unchanged.
///
/// While lent, the game reads the lent value, but the save writes the real one: the
/// save writer's entry for the field is wrapped so that it asks for the real value.
/// A write the game itself makes to a lent field becomes the value handed back.
///
/// A field is lent only once it is proven, on a record made for the purpose, that the
/// wrapped save serializes the real value and the plain one the value in the record.
/// A field that cannot be shown that way is not lent.
/// </summary>
internal static class Lent
{
    /// <summary>
    /// Record is the instance the loan belongs to, matched by reference. Real is what saves see and
    /// what Return writes back.
    /// </summary>
    private sealed class Loan
    {
        public PlayerData Record;
        public string Field = "";
        public bool Real;
    }

    // Read on every save, so swapped whole rather than edited in place.
    private static volatile Loan[] loans = Array.Empty<Loan>();
    /// <summary>
    /// Guards changes to loans and guarded. Find reads loans without it, relying on whole-array
    /// swaps.
    /// </summary>
    private static readonly object gate = new();
    /// <summary>
    /// Each field's proof result is cached, failures included, so a failing field is neither proven
    /// nor logged again.
    /// </summary>
    private static readonly Dictionary<string, bool> guarded = new();
    /// <summary>
    /// True during the kit's own SetBool, so the postfix doesn't take a lent value as the real one.
    /// </summary>
    private static bool writing;
    private static bool patched;

    public static void Init(Harmony harmony)
    {
        try
        {
            // If any patch fails, patched stays false and every later Lend returns false.
            harmony.PatchAll(typeof(LentPatches));
            patched = true;
        }
        catch (Exception e) { Kit.Log.LogError("lent: the game's save code is not as expected, so no room state will be lent: " + e.Message); }
    }

    /// <summary>Called when a SetBool changes a lent field: what the game wrote is what
    /// will be handed back.</summary>
    internal static void GameWrote(PlayerData record, string field, bool value)
    {
        // Example: a field lent true with Real false, which the game then sets true. Real becomes
        // true, so Return leaves it true.
        if (writing) return;
        var l = Find(record, field);
        if (l == null || l.Real == value) return;
        l.Real = value;
    }

    /// <summary>A save asked for this record, and a lend may need to hand it the save's own value</summary>
    internal static bool ForSave(object record, string field, bool live) { var l = Find(record as PlayerData, field); return l != null ? l.Real : live; }

    private static Loan Find(PlayerData record, string field)
    {
        foreach (var l in loans) if (ReferenceEquals(l.Record, record) && l.Field == field) return l;
        return null;
    }

    #region Lending

    /// <summary>
    /// Only loans on the current record count.
    /// </summary>
    public static bool IsLent(string field) => PlayerData.HasInstance && Find(PlayerData.instance, field) != null;

    /// <summary>Sets the field on the current record, keeping its real value to save and
    /// to hand back. False if the field cannot be lent.</summary>
    public static bool Lend(string field, bool value)
    {
        if (!Guard(field)) return false;
        var record = PlayerData.instance;
        lock (gate)
        {
            // A second Lend of the same field keeps the first Real. Example: real false,
            // Lend(true) then Lend(false), and Real stays false.
            if (Find(record, field) == null)
            {
                // Loans of any earlier record are dropped.
                var kept = new List<Loan>();
                // Loans of any other record are dropped without their real values being written
                // back.
                foreach (var l in loans) if (ReferenceEquals(l.Record, record)) kept.Add(l);
                // Real is read before Write changes the field.
                kept.Add(new Loan { Record = record, Field = field, Real = record.GetBool(field) });
                loans = kept.ToArray();
            }
        }
        Write(record, field, value);
        return true;
    }

    /// <summary>Ends the loan and puts the real value back.</summary>
    public static void Return(string field)
    {
        // With no record, or the record changed since lending, there is no loan to return and
        // nothing is written.
        if (!PlayerData.HasInstance) return;
        var record = PlayerData.instance;
        Loan l;
        lock (gate)
        {
            l = Find(record, field);
            if (l == null) return;
            var rest = new List<Loan>(loans);
            rest.Remove(l);
            loans = rest.ToArray();
        }
        // The loan is already gone, so saves see the live value from here on.
        Write(record, field, l.Real);
    }

    private static void Write(PlayerData record, string field, bool value)
    {
        writing = true;
        try { record.SetBool(field, value); }
        finally { writing = false; }
    }

    private static bool Guard(string field)
    {
        lock (gate)
        {
            if (guarded.TryGetValue(field, out var proven)) return proven;
            proven = false;
            try
            {
                if (!patched) throw new InvalidOperationException("save code not patched");
                // Serializer rebuilds the game's serializer first, so the wrap lands on the one
                // saves will use.
                if (!Hook(LentPatches.Serializer(), field)) throw new InvalidOperationException("the save writer has no entry called " + field);
                var record = new PlayerData();
                // A temporary loan the writer MUST see, or it proves nothing.
                Write(record, field, false);
                var held = loans;
                var list = new List<Loan>(held);
                // The temporary loan says true, so the wrapped save must write true even though
                // the record holds false.
                list.Add(new Loan { Record = record, Field = field, Real = true });
                loans = list.ToArray();
                string lent;
                try { lent = SaveDataUtility.SerializeSaveData(record); }
                finally { loans = held; }
                string plain = SaveDataUtility.SerializeSaveData(record);
                // The test is on text: compact JSON with the field's own name as key. Any other
                // layout or name fails the proof.
                proven = lent.Contains("\"" + field + "\":true") && plain.Contains("\"" + field + "\":false");
                if (!proven) throw new InvalidOperationException("the proof on a throwaway record failed");
            }
            catch (Exception e) { Kit.Log.LogError("lent: " + field + " will not be lent, because the save could not be kept clean: " + e.Message); }
            guarded[field] = proven;
            return proven;
        }
    }

    private static bool Hook(JsonSerializer serializer, string field)
    {
        // Without a serializer, or without an object contract for PlayerData, the field can't be
        // hooked.
        var contract = serializer?.ContractResolver.ResolveContract(typeof(PlayerData)) as JsonObjectContract;
        var prop = contract?.Properties.GetClosestMatchProperty(field);
        // Only bool entries with a value provider can be wrapped.
        if (prop?.ValueProvider == null || prop.PropertyType != typeof(bool)) return false;
        // An entry already wrapped isn't wrapped again, so repeated calls don't stack wrappers.
        if (prop.ValueProvider is Provider) return true;
        prop.ValueProvider = new Provider(prop.ValueProvider, field);
        return true;
    }

    internal static void Rehook(JsonSerializer serializer)
    {
        // Only proven fields are rewrapped. An error on one field is logged and the rest still
        // proceed.
        lock (gate)
            foreach (var kv in guarded)
                if (kv.Value) try { Hook(serializer, kv.Key); } catch (Exception e) { Kit.Log.LogError("lent: re-guarding " + kv.Key + ": " + e.Message); }
    }

    private sealed class Provider : IValueProvider
    {
        private readonly IValueProvider inner;
        private readonly string field;
        public Provider(IValueProvider inner, string field) { this.inner = inner; this.field = field; }
        /// <summary>
        /// Non-bool values pass through unchanged.
        /// </summary>
        public object GetValue(object target) { var raw = inner.GetValue(target); return raw is bool live ? ForSave(target, field, live) : raw; }
        /// <summary>
        /// Reading a save sets the field directly, with no loan involved.
        /// </summary>
        public void SetValue(object target, object value) => inner.SetValue(target, value);
    }

    #endregion
}

internal static class LentPatches
{
    /// <summary>
    /// The serializer the save writer will be handed, built afresh first.
    /// </summary>
    internal static JsonSerializer Serializer()
    {
        // Calling the game's own builder also fires the CreateJsonObjects postfix, so fields
        // already proven are wrapped on the new serializer.
        create.Invoke(null, null);
        return serializer();
    }

    [HarmonyPatch(typeof(SaveDataUtility), "CreateJsonObjects"), HarmonyPostfix]
    private static void CreateJsonObjects() => Lent.Rehook(serializer());

    /// <summary>
    /// Every bool the game sets, so a write to a lent field becomes the value handed back.
    /// </summary>
    [HarmonyPatch(typeof(PlayerData), "SetBool"), HarmonyPostfix]
    private static void SetBool(PlayerData __instance, string boolName, bool value) => Lent.GameWrote(__instance, boolName, value);

    /// <summary>
    /// Both members of the game's serializer code are resolved once, when this class is first used.
    /// </summary>
    private static readonly AccessTools.FieldRef<JsonSerializer> serializer = AccessTools.StaticFieldRefAccess<JsonSerializer>(AccessTools.Field(typeof(SaveDataUtility), "_serializer"));
    private static readonly MethodInfo create = AccessTools.Method(typeof(SaveDataUtility), "CreateJsonObjects");
}
