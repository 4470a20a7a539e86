// Stand-in for the game's API: the mod loader. It loads a mod from its everest.yaml, then builds
// the classes whose [CustomEntity] and [CustomEvent] attributes name an entity or an event.
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public readonly string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            this.IDs = ids;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEventAttribute : Attribute
    {
        public readonly string[] IDs;

        public CustomEventAttribute(params string[] ids)
        {
            this.IDs = ids;
        }
    }
}

namespace Celeste.Mod
{
    public static class ModLoader
    {
        public static readonly Dictionary<string, Type> Entities = new Dictionary<string, Type>();

        public static readonly Dictionary<string, Type> Events = new Dictionary<string, Type>();

        // Loads the DLL that everest.yaml names, and the mod's dialog and gameplay images beside it.
        public static void Load(string everestYaml)
        {
            string root = Path.GetDirectoryName(Path.GetFullPath(everestYaml));
            string dll = File.ReadLines(everestYaml).Select(l => l.Trim().TrimStart('-').Trim())
                .First(l => l.StartsWith("DLL:")).Substring(4).Trim();
            foreach (Type type in Assembly.LoadFrom(Path.Combine(root, dll)).GetTypes())
            {
                foreach (CustomEntityAttribute entity in type.GetCustomAttributes(typeof(CustomEntityAttribute), false))
                {
                    entity.IDs.ToList().ForEach(id => Entities[id] = type);
                }
                foreach (CustomEventAttribute happening in type.GetCustomAttributes(typeof(CustomEventAttribute), false))
                {
                    happening.IDs.ToList().ForEach(id => Events[id] = type);
                }
            }
            // Only English.txt is read here; Everest loads the mod's dialog file for each
            // language.
            Dialog.Load(Path.Combine(root, "Dialog", "English.txt"));
            GFX.Game.Root = Path.Combine(root, "Graphics", "Atlases", "Gameplay");
            Console.WriteLine("loaded " + dll + ": " + string.Join(", ", Entities.Keys.Concat(Events.Keys)));
        }

        public static Entity CreateEntity(EntityData data, Vector2 offset)
        {
            Type type;
            // Only the (EntityData, Vector2) constructor is tried here; Everest also accepts other
            // constructor shapes and generator methods named in the attribute.
            return Entities.TryGetValue(data.Name, out type) ? (Entity)Activator.CreateInstance(type, data, offset) : null;
        }

        // Builds the event's class with (EventTrigger, Player, string), or with no arguments, and
        // adds it to the level.
        public static void TriggerEvent(EventTrigger trigger, Player player, string id)
        {
            Type type;
            if (Events.TryGetValue(id, out type))
            {
                ConstructorInfo full = type.GetConstructor(new[] { typeof(EventTrigger), typeof(Player), typeof(string) });
                trigger.Scene.Add((Entity)(full != null ? full.Invoke(new object[] { trigger, player, id }) : Activator.CreateInstance(type)));
            }
        }
    }
}

namespace Celeste
{
    public class EntityData
    {
        public string Name;

        public int ID;

        public Vector2 Position;

        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        // A map line: the entity's name, x, y, then key=value attributes; id= gives its ID.
        public static EntityData Parse(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            EntityData data = new EntityData { Name = words[0], Position = new Vector2(float.Parse(words[1]), float.Parse(words[2])) };
            foreach (string[] pair in words.Skip(3).Select(w => w.Split(new[] { '=' }, 2)))
            {
                data.Values[pair[0]] = pair[1];
            }
            data.ID = (int)data.Float("id");
            return data;
        }

        public string Attr(string key, string defaultValue = "")
        {
            string value;
            return this.Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool Bool(string key, bool defaultValue = false) => bool.Parse(this.Attr(key, defaultValue.ToString()));

        public float Float(string key, float defaultValue = 0f) => float.Parse(this.Attr(key, defaultValue.ToString()));
    }
}
