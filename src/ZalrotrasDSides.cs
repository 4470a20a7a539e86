/*
 * Static helpers that the mod's entities share for reading a level's state through its player: the
 * scene as a Level, its entities of one type, session flags and any golden strawberry following; a
 * reflection helper reaches instance fields of any visibility.
 */
using Monocle;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Celeste.Mod.ZalrotrasDSides
{
    public static class ZalrotrasDSides
    {
        // The number picks the sprite "heartgem" + N and the poem's style, so the order stays.
        public enum HeartTier
        {
            Blue,
            Red,
            Gold,
            White
        }

        public static Level getLevelFromPlayer(Player player)
        {
            // Null when the player's scene is not a Level, or when it has no scene.
            return player.Scene as Level;
        }

        public static List<T> entitiesOfType<T>(Level level) where T : Entity
        {
            return level.Entities.OfType<T>().ToList();
        }

        // Private fields too, so the player's level can be read.
        public static FieldInfo getField(object obj, string name)
        {
            // Null when the runtime type declares no such instance field; private fields of base
            // classes are not found.
            return obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static bool CheckLevelFlag(Level level, string flag)
        {
            return level.Session.GetFlag(flag);
        }

        public static void SetLevelFlag(Level level, string flag)
        {
            level.Session.SetFlag(flag, true);
        }

        public static bool PlayerHasGold(Player player)
        {
            return player.Leader.Followers.Any(follower => follower.Entity is Strawberry && ((Strawberry)follower.Entity).Golden);
        }
    }
}
