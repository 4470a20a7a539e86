/*
 * Checks that the mod registers its IDs and dialog, and exercises two of its entities. The jelly
 * spawner, once woken, keeps a glider below itself and can be woken by a carried or a touching
 * glider. The backup boost remains only when the finale cutscene's flag is already set.
 */
using Celeste;
using Celeste.Mod;
using Example;
using Microsoft.Xna.Framework;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ModTests
    {
        [Fact]
        public void ModLoadsItsIdsAndDialog()
        {
            Play.Start("");
            // Six IDs in all, counting entity and event registrations together.
            Assert.Equal(6, ModLoader.Entities.Count + ModLoader.Events.Count);
            // Both cutscene dialogs must hold a "{trigger 2}" marker.
            Assert.Contains("{trigger 2}", Dialog.Language["zalrotra_dsides_summit_secret_boost"]);
            Assert.Contains("{trigger 2}", Dialog.Language["zalrotras_dsides_remembered_or_not"]);
        }

        [Fact]
        public void JellySpawnerKeepsOneGliderBelowItWhileAlwaysEnabled()
        {
            Host host = Play.Start("ZalrotrasDSides/JellySpawner 40 100 alwaysEnabled=true");
            host.Play(2);
            Glider glider = host.Level.Tracker.GetEntity<Glider>();
            // The glider appears 4 pixels below the spawner at (40, 100), and a new glider
            // replaces it within two frames of its removal.
            Assert.Equal(new Vector2(40f, 104f), glider.Position);
            glider.RemoveSelf();
            host.Play(2);
            Assert.NotSame(glider, host.Level.Entities.OfType<Glider>().Single());
        }

        [Fact]
        public void JellySpawnerWakesWhenAPlayerBringsAGliderOrAGliderTouchesIt()
        {
            // The player first stands under the spawner empty-handed, which must not wake it. At
            // frame 30 it fetches the room's glider, picks it up at frame 31 and carries it under
            // the spawner at frame 32.
            Host host = Play.Start("glider 100 168\nZalrotrasDSides/JellySpawner 40 100 id=7\n@1 move 40 115\n@30 move 100 168\n@31 pickup\n@32 move 58 115");
            host.Play(30);
            Assert.Single(host.Level.Entities.OfType<Glider>());
            host.Play(3);
            // The flag name joins the spawner's id, 7, with the room name, a-01.
            Assert.True(host.Level.Session.GetFlag("jellySpawner_7_a-01"));
            host.Play(2);
            Assert.Equal(2, host.Level.Entities.OfType<Glider>().Count());

            // A glider placed at (40, 110) already touching the spawner wakes it in the first
            // frame, with no player involved.
            host = Play.Start("glider 40 110\nZalrotrasDSides/JellySpawner 40 100 id=7");
            host.Play(1);
            Assert.True(host.Level.Session.GetFlag("jellySpawner_7_a-01"));
        }

        [Fact]
        public void BackupBoostStaysOnlyOnceTheCutsceneIsDone()
        {
            // The boost is kept only when RMCutsceneComplete is set before the first frame, the
            // same flag the finale cutscene test expects it to set.
            string map = "ZalrotrasDSides/ZalrotrasDSidesFinaleRememberedCutsceneBackupBoost 160 20";
            Host host = Play.Start(map);
            host.Play(1);
            Assert.Null(host.Level.Tracker.GetEntity<BadelineBoost>());
            host = Play.Start(map);
            host.Level.Session.SetFlag("RMCutsceneComplete");
            host.Play(1);
            Assert.NotNull(host.Level.Tracker.GetEntity<BadelineBoost>());
        }
    }
}
