/*
 * The kit's own sounds, shipped as plain 16-bit PCM .wav files in a sounds folder beside the
 * plug-in. Load makes each file a clip named after it and keeps it loaded, so Sound, Picks and the
 * recipes find it by name like any clip of the game's. A file that is not 16-bit PCM is logged and
 * left out. Teardown destroys the clips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// The kit's own sound files, loaded as clips.
/// </summary>
internal static class Pack
{
    /// <summary>The folder beside the plug-in that holds the files.</summary>
    private const string Folder = "sounds";

    private static readonly List<AudioClip> clips = new();
    private static bool hooked;

    /// <summary>
    /// Loads every .wav in the sounds folder under dir, each as a clip named after its file
    /// without the extension: "sounds/pogo-buzz.wav" is the clip "pogo-buzz".
    /// </summary>
    public static void Load(string dir)
    {
        var folder = Path.Combine(dir, Folder);
        if (!Directory.Exists(folder)) { Kit.Log.LogWarning($"pack: no {Folder} folder in {dir}; the kit has no sounds of its own"); return; }
        if (!hooked)
        {
            hooked = true;
            Kit.OnTeardown("pack", () => { foreach (var c in clips) Kit.DestroyMade(c); clips.Clear(); hooked = false; });
        }
        foreach (var file in Directory.GetFiles(folder, "*.wav"))
        {
            try { clips.Add(Read(file)); }
            catch (Exception e) { Kit.Log.LogWarning($"pack: {Path.GetFileName(file)} left out ({e.Message})"); }
        }
    }

    /// <summary>
    /// A RIFF WAVE file's "fmt " and "data" chunks made into a clip; other chunks are skipped.
    /// Samples become floats by dividing by 32768, so 16384 plays at half scale.
    /// </summary>
    private static AudioClip Read(string file)
    {
        using var r = new BinaryReader(File.OpenRead(file));
        if (Tag(r) != "RIFF") throw new InvalidDataException("not a RIFF file");
        r.ReadInt32();
        if (Tag(r) != "WAVE") throw new InvalidDataException("not a WAVE file");
        int format = 0, channels = 0, rate = 0, bits = 0;
        float[]? samples = null;
        while (samples == null && r.BaseStream.Length - r.BaseStream.Position >= 8)
        {
            string id = Tag(r);
            int size = r.ReadInt32();
            long next = r.BaseStream.Position + size + (size & 1); // chunks are padded to an even length
            if (id == "fmt ")
            {
                format = r.ReadInt16();
                channels = r.ReadInt16();
                rate = r.ReadInt32();
                r.ReadInt32(); // bytes per second
                r.ReadInt16(); // block size
                bits = r.ReadInt16();
            }
            else if (id == "data")
            {
                // The format chunk comes first in a well-formed file, so it is known here.
                if (format != 1 || bits != 16 || channels < 1) throw new InvalidDataException($"not 16-bit PCM (format {format}, {bits} bits, {channels} channels)");
                samples = new float[size / 2];
                for (int i = 0; i < samples.Length; i++) samples[i] = r.ReadInt16() / 32768f;
            }
            r.BaseStream.Position = next;
        }
        if (samples == null) throw new InvalidDataException("no sound in it");
        var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples.Length / channels, channels, rate, false);
        clip.SetData(samples, 0);
        // Kept through the game's unloading of unused assets, since no scene holds it.
        clip.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        return clip;
    }

    private static string Tag(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));
}
