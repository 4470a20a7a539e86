/*
 * Plays a one-time cutscene in which Badeline appears beside the player and then vanishes, leaving
 * a Badeline boost above the room. When the event entity is added, it checks the level flag
 * RMCutsceneComplete and spawns the cutscene only if the flag is unset, setting the flag at once.
 * The cutscene waits for the player to land, walks them to the room's horizontal center and runs
 * the dialogue, whose triggers call BadelineAppears, BadelineVanishes and Ponder in that order.
 * OnEnd restores control, grants one dash, adds the boost and sets the flag again, which also
 * covers the skip path.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.ZalrotrasDSides
{
    [CustomEvent("ZalrotrasDSides/FinaleRememberedCutsceneManager")]
    internal class ZalrotrasDSidesFinaleRememberedEvent : Entity
    {
        public ZalrotrasDSidesFinaleRememberedEvent()
        {
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            var level = scene as Level;

            // this can be triggered by other things, don't just let it happen
            if (!ZalrotrasDSides.CheckLevelFlag(level, "RMCutsceneComplete"))
            {
                var cut = new ZalrotrasDSidesFinaleRememberedCutscene(fadeInOnSkip: true, endingChapterAfter: false);
                level.Add(cut);
                // Set right away rather than only in OnEnd, so a second trigger before the
                // cutscene finishes cannot spawn another one.
                ZalrotrasDSides.SetLevelFlag(level, "RMCutsceneComplete");
            }
        }
    }

    internal class ZalrotrasDSidesFinaleRememberedCutscene : CutsceneEntity
    {
        public Player player;

        /// <summary>
        /// Static, so it is shared across instances. OnEnd uses the null check to tell whether the
        /// dummy still needs removing, for example when the cutscene is skipped before
        /// BadelineVanishes runs.
        /// </summary>
        public static BadelineDummy badeline;

        public static BadelineBoost booster;

        public ZalrotrasDSidesFinaleRememberedCutscene(bool fadeInOnSkip = true, bool endingChapterAfter = false) : base(fadeInOnSkip, endingChapterAfter)
        {
        }

        public override void OnBegin(Level level)
        {
            this.player = base.Level.Tracker.GetEntity<Player>();
            this.player.StateMachine.State = 11;
            base.Add(new Coroutine(this.Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            player.StateMachine.Locked = true;
            player.ForceCameraUpdate = true;
            while (!player.OnGround())
            {
                yield return null;
            }
            yield return player.DummyWalkTo(base.Level.Bounds.Center.X);
            yield return Textbox.Say("zalrotras_dsides_remembered_or_not", new Func<IEnumerator>[]
            {
                BadelineAppears,
                BadelineVanishes,
                Ponder
            });
            base.EndCutscene(level, true);
        }

        private IEnumerator Ponder()
        {
            this.player.Facing = Facings.Right;
            yield return this.player.DummyWalkTo(this.player.Position.X + 16f);
            yield return 1.2f;
            this.player.Facing = Facings.Left;
            yield return this.player.DummyWalkTo(this.player.Position.X - 8f);
            yield return 0.1f;
        }

        private IEnumerator BadelineAppears()
        {
            this.player.Dashes = 1;
            base.Level.Add(badeline = new BadelineDummy(this.player.Position));
            this.Level.Displacement.AddBurst(player.Center, 0.5f, 8f, 32f, 0.5f);
            Audio.Play("event:/char/badeline/maddy_split", this.player.Position);
            badeline.Sprite.Scale.X = 1f;
            yield return badeline.FloatTo(this.player.Position + new Vector2(-16f, -16f), 1, false, false, false);

            this.player.Facing = Facings.Left;
            yield return null;
        }

        private IEnumerator BadelineVanishes()
        {
            yield return 0.5f;

            badeline.Vanish();
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            badeline = null;
            yield return 0.8f;
        }

        public static void AddBadelineBoost(Player player, Level level)
        {
            // Horizontally centered, 80 pixels above the room's top edge; with a bounds top of 0
            // and a center X of 160, this gives (160, -80).
            var start = new Vector2(level.Bounds.Center.X, level.Bounds.Top - 80);

            Vector2[] nodes = { start };

            booster = new BadelineBoost(nodes, false, false, false, false, false);

            level.Add(booster);
        }
        public override void OnEnd(Level level)
        {
            level.Session.Inventory.Dashes = 1;
            player.StateMachine.Locked = false;
            player.ForceCameraUpdate = false;

            AddBadelineBoost(player, level);

            player.Dashes = 1;
            player.Depth = 0;
            player.Active = true;
            player.Visible = true;
            player.StateMachine.State = 0;
            // Truncates the position to whole pixels after the scripted walks, so 161.7 becomes
            // 161.
            this.player.X = (int)this.player.X;
            this.player.Y = (int)this.player.Y;
            if (badeline != null)
            {
                badeline.RemoveSelf();
            }
            if (base.WasSkipped)
            {
                level.Camera.Position = this.player.CameraTarget;
            }
            ZalrotrasDSides.SetLevelFlag(level, "RMCutsceneComplete");
        }
    }

}
