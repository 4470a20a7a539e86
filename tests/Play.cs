/*
 * The shared harness for the tests. Its static constructor walks up from the test binaries' folder
 * to the mod's everest.yaml and loads the mod once for the whole run. Start then resets the
 * engine, save and chapter state and builds a fresh room with a floor and a player ahead of the
 * test's own map lines. Every test shares these statics and the console, so the assembly turns off
 * parallel tests.
 */
using Celeste;
using Celeste.Mod;
using Example;
using Monocle;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Plays a room through the example's host, with the mod loaded as the game loads it, and
    // keeps what the stand-in prints.
    public static class Play
    {
        public static StringWriter Screen;

        static Play()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // If no parent folder holds the file, GetDirectoryName eventually returns null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "everest.yaml")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            ModLoader.Load(Path.Combine(dir, "everest.yaml"));
        }

        public static Host Start(string map)
        {
            // A new writer for each Start, so Lines only counts what the current host printed.
            Console.SetOut(Screen = new StringWriter());
            Engine.TimeRate = 1f;
            Engine.FreezeTimer = 0f;
            SaveData.Instance = new SaveData();
            AreaData.Areas[0].Mode[0].PoemID = null;
            // Room a-01 is 320 by 180, with a floor from y = 168 to 180 and the player standing on
            // it at (100, 168).
            return new Host("room a-01 320 180\nsolid 0 168 width=320 height=12\nplayer 100 168\n" + map);
        }

        /// <summary>
        /// Counts printed lines beginning with the given text; an empty prefix counts every line.
        /// </summary>
        public static int Lines(string start) => Screen.ToString().Split('\n').Count(l => l.StartsWith(start));

        /// <summary>
        /// The first Holdable on any entity in the level; First throws if there is none.
        /// </summary>
        public static Holdable Hold(Host host) => host.Level.Entities.Select(e => e.Get<Holdable>()).First(h => h != null);
    }
}
