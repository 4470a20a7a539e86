/*
 * A Badeline boost placed from map data that stays in the level only once the level flag
 * RMCutsceneComplete is set; otherwise it removes itself as soon as it is added.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.ZalrotrasDSides
{
    [CustomEntity("ZalrotrasDSides/ZalrotrasDSidesFinaleRememberedCutsceneBackupBoost")]
    internal class ZalrotrasDSidesFinaleRememberedCutsceneBackupBoost : BadelineBoost
    {
        public ZalrotrasDSidesFinaleRememberedCutsceneBackupBoost(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            var level = scene as Level;
            if (!ZalrotrasDSides.CheckLevelFlag(level, "RMCutsceneComplete"))
            {
                this.RemoveSelf();
            }
        }
    }


}
