/*
 * Spawns a jellyfish glider from a pad once the pad has been activated, and keeps one glider on
 * hand by making a new one whenever the last glider it made is no longer in the level. Activation
 * is stored as a session flag keyed by the entity ID and the current room name, so it lasts for
 * the rest of the session. A glider touching the pad turns the flag on. So does the player
 * touching it while carrying a glider. The `alwaysEnabled` option skips the flag. Rendering swaps
 * between two base images depending on whether the pad is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ZalrotrasDSides;

namespace Celeste.Mod.ZalrotrasDSides
{
    [CustomEntity("ZalrotrasDSides/JellySpawner")]
    public class JellySpawner : Entity
    {
        public bool bubble;
        public bool alwaysEnabled;
        /// <summary>
        /// The last glider this pad added. It starts null, so the first active update always spawns
        /// one.
        /// </summary>
        public Glider mark = null;
        public int ID;
        public Image enabledImage;
        public Image disabledImage;

        public JellySpawner(EntityData data, Vector2 offset) : base(offset) {
            Position += data.Position;

            MTexture texture_enabled = GFX.Game["objects/jellySpawner/base"];
            MTexture texture_disabled = GFX.Game["objects/jellySpawner/baseDisabled"];
            enabledImage = new Image(texture_enabled);
            disabledImage = new Image(texture_disabled);
            bubble = data.Bool("bubble");
            alwaysEnabled = data.Bool("alwaysEnabled");
            ID = data.ID;
            Depth = 1000;
            Collider = new Hitbox(24f, 24f, -12f, -12f);
            // The player check uses a 30x30 box, larger than the 24x24 collider that gliders are
            // tested against in Update.
            Add(new PlayerCollider(OnPlayer, null, new Hitbox(30f, 30f, -15f, -15f)));
        }

        private void OnPlayer(Player player) {
            Level level = ZalrotrasDSides.getLevelFromPlayer(player);
            // The exact type comparison means only a plain Glider counts; a subclass of Glider
            // held by the player does not activate the pad.
            if (player.Holding != null && player.Holding.Entity.GetType() == typeof(Glider) && !getFlag(level)) {
                setFlag(level);
            }
        }

        public void setFlag(Level level) {
            // The key joins the ID and the room name, for example "jellySpawner_5_a-01", so the
            // same ID in another room gets its own flag.
            level.Session.SetFlag("jellySpawner_" + ID.ToString() + "_" + level.Session.Level, true);
        }

        public bool getFlag(Level level) {
            return (level.Session.GetFlag("jellySpawner_" + ID.ToString() + "_" + level.Session.Level));
        }

        public bool isActive(Level level) {
            return getFlag(level) || alwaysEnabled;
        }

        public override void Update() {
            base.Update();
            Level level = SceneAs<Level>();
            List<Glider> gliders = ZalrotrasDSides.entitiesOfType<Glider>(level);
            if (gliders.Any(x => x.CollideCheck(this)) && !isActive(level)) {
                setFlag(level);
            }
            // When the marked glider has left the scene, or was never spawned, a replacement is
            // added at once. There is never more than one replacement per frame.
            if (!(gliders.Contains(mark)) && isActive(level)) {
                // Subtracting (0, -4) moves the glider 4 pixels down from the pad's centre.
                mark = new Glider(Position - new Vector2(0, -4), bubble, false);
                level.Add(mark);
            }
        }

        public override void Render() {
            base.Render();
            Image renderedImage = (isActive(SceneAs<Level>())) ? enabledImage : disabledImage;
            renderedImage.Position = Position;
            renderedImage.CenterOrigin();
            renderedImage.Render();
        }
    }
}
