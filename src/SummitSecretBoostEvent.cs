/*
 * A map event that reads the player's private level field through a helper and, when that resolves
 * to a Level, adds the secret boost cutscene to it.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.ZalrotrasDSides
{
    [CustomEvent("ZalrotrasDSides/SummitDEndSceneEvent")]
    internal class SummitSecretBoostEvent : Entity
    {
        public SummitSecretBoostEvent(EventTrigger trigger, Player player, string eventID)
        {
            var level = ZalrotrasDSides.getField(player, "level").GetValue(player) as Level;

            if (level != null)
            {
                level.Add(new SummitSecretBoost());
            }
        }
    }
}
