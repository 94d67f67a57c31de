/*
 * Does the loader's part and no more: points the loader's paths at a folder of its own, adds the
 * plug-in to a GameObject (its Awake runs), steps frames, loads the scenes the game would on the
 * way to the fight, then destroys the plug-in (its OnDestroy runs).
 */
using System;
using System.IO;
using Bonemaster;
using UnityEngine;

namespace Example
{
    /// <summary>Starts the plug-in as the loader would.</summary>
    public static class Program
    {
        public static void Main()
        {
            string home = Path.Combine(Path.GetTempPath(), "bonemaster-example");
            BepInEx.Paths.ConfigPath = Path.Combine(home, "config");
            BepInEx.Paths.PluginPath = Path.Combine(home, "plugins");
            Directory.CreateDirectory(BepInEx.Paths.ConfigPath);
            Directory.CreateDirectory(BepInEx.Paths.PluginPath);
            Console.WriteLine("loader: config in " + BepInEx.Paths.ConfigPath);

            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            Console.WriteLine("loader: adding the plug-in");
            manager.AddComponent<BonemasterPlugin>();
            Engine.Steps(3);

            foreach (string scene in new[] { "Menu_Title", "Ant_Queen", "Memory_Ant_Queen" })
            {
                Console.WriteLine("game: loading " + scene);
                Engine.LoadScene(scene);
                Engine.Steps(30);
            }

            Console.WriteLine("loader: destroying the plug-in");
            UnityEngine.Object.Destroy(manager);
            Engine.Step();
            Console.WriteLine("loader: done");
        }
    }
}
