/*
 * A crystal heart whose colour tier follows the session's death count. A dash attack or a
 * dangerous held item collects it; any other player contact bounces the player off. Awake picks
 * the tier and sprite and, for a level-ending heart without its own poem text, loads the area's
 * poem. Collect starts CollectRoutine on raw delta time. The routine collects carried berries,
 * plays the tier's sound, slows and freezes the game, saves the heart, shows the poem and waits
 * for a button. It then either teleports the player to gold00, when ZalrotrasDSides.PlayerHasGold
 * holds, or completes the area. The collected flag set in Collect stops both entry points from
 * starting the routine twice.
 */
using Celeste.Mod.ZalrotrasDSides;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Celeste.Mod.ZalrotrasDSides
{
    [CustomEntity("ZalrotrasDSides/ZalrotrasDSidesHeart")]
    internal class ZalrotrasDSidesHeart : Entity
    {
        /// <summary>
        /// Takes effect only together with the gold check, and only when grab was not the button
        /// that closed the poem.
        /// </summary>
        private bool teleportOnGold = false;

        private bool collected = false;

        /// <summary>
        /// Empty means no poem screen, unless Awake fills it from the area's poem for a
        /// level-ending heart.
        /// </summary>
        private string collectText = "";

        private bool completeArea = false;

        private SoundEmitter sfx;

        private Poem poem;

        private Sprite sprite;

        private ZalrotrasDSides.HeartTier tier;

        private HoldableCollider holdableCollider;

        /// <summary>
        /// Counts down every frame in Update; a bounce plays its sound only at or below zero, which
        /// limits the sound to once every 0.1 seconds.
        /// </summary>
        private float bounceSfxDelay;
        public ZalrotrasDSidesHeart(EntityData data, Vector2 position) : base(position)
        {
            this.completeArea = data.Bool("endLevel", false);
            this.collectText = data.Attr("poem", "");
            this.teleportOnGold = data.Bool("teleportOnGold", false);
            this.Position += data.Position;

            Add(holdableCollider = new HoldableCollider(OnHoldable));
        }

        public override void Update()
        {
            base.Update();
            this.bounceSfxDelay -= Engine.DeltaTime;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            base.Collider = new Hitbox(16f, 16f, -8f, -8f);
            base.Add(new PlayerCollider(this.OnPlayer));
            var level = scene as Level;



            this.tier = ZalrotrasDSides.HeartTier.Blue;
            // Zero deaths gives Gold, 1 to 9 gives Red, and 10 or more gives Blue; White is never
            // chosen here.
            if (level.Session.Deaths == 0)
            {
                this.tier = ZalrotrasDSides.HeartTier.Gold;
            }
            else if (level.Session.Deaths < 10)
            {
                this.tier = ZalrotrasDSides.HeartTier.Red;
            }
            else
            {
                this.tier = ZalrotrasDSides.HeartTier.Blue;
            }
            // The tier's integer value picks the sprite, so each tier's number must match a
            // heartgem sprite name in the sprite bank.
            base.Add(sprite = GFX.SpriteBank.Create("heartgem" + ((int)this.tier).ToString()));

            sprite.Play("spin");
            sprite.OnLoop = delegate (string anim)
            {
                Audio.Play("event:/game/general/crystalheart_pulse", this.Position);
                level.Displacement.AddBurst(this.Position, 0.35f, 8f, 48f, 0.25f);
            };
            // An explicit poem attribute wins; the area's poem is used only for a level-ending
            // heart, and a missing poem ID leaves the text empty.
            if (collectText.Length == 0 && completeArea)
            {
                AreaKey area = (base.Scene as Level).Session.Area;
                string poemID = AreaData.Get(base.Scene as Level).Mode[(int)area.Mode].PoemID;
                if (!string.IsNullOrEmpty(poemID))
                {
                    collectText = Dialog.Clean("poem_" + poemID);
                }
            }
        }

        public void OnPlayer(Player player)
        {
            if (this.collected || (base.Scene as Level).Frozen)
                return;

            if (player.DashAttacking)
            {
                this.Collect(player);
                return;
            }

            if (bounceSfxDelay <= 0f)
            {
                Audio.Play("event:/game/general/crystalheart_bounce", Position);
                bounceSfxDelay = 0.1f;
            }
            // Contact without a dash attack pushes the player back from the heart's center instead
            // of collecting it.
            player.PointBounce(base.Center);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        }

        private bool shouldShowPoem()
        {
            return collectText.Length != 0;
        }

        private void Collect(Player player)
        {
            // Any AngryOshiro in the scene is told to stop controlling time before the routine
            // changes the time rate.
            base.Scene?.Tracker?.GetEntity<AngryOshiro>()?.StopControllingTime();
            Coroutine coroutine = new Coroutine(CollectRoutine(player));
            // Raw delta time keeps the routine running while Engine.TimeRate is eased toward zero
            // below.
            coroutine.UseRawDeltaTime = true;
            base.Add(coroutine);
            // Set in the same call that queues the coroutine, so both OnPlayer and OnHoldable see
            // it on their next check.
            collected = true;
        }

        private void RegisterAsCollected(Level level, string poemID)
        {
            level.Session.HeartGem = true;
            level.Session.UpdateLevelStartDashes();
            // Read before registering, so a change from under 3 to 3 or more can be detected and
            // flag the C-side as newly unlocked.
            int unlockedModes = SaveData.Instance.UnlockedModes;
            SaveData.Instance.RegisterHeartGem(level.Session.Area);
            if (!string.IsNullOrEmpty(poemID))
            {
                SaveData.Instance.RegisterPoemEntry(poemID);
            }

            if (unlockedModes < 3 && SaveData.Instance.UnlockedModes >= 3)
            {
                level.Session.UnlockedCSide = true;
            }

            if (SaveData.Instance.TotalHeartGemsInVanilla >= 24)
            {
                Achievements.Register(Achievement.CSIDES);
            }
        }

        private IEnumerator CollectRoutine(Player player)
        {
            var playerHasGold = ZalrotrasDSides.PlayerHasGold(player);
            bool hitGrab = false;

            if (this.completeArea)
            {
                Audio.SetMusic(null, true, true);
                Audio.SetAmbience(null, true);
            }

            // Only a level-ending heart collects plain Strawberry followers here; they are copied
            // into a separate list before any OnCollect call, so the loop does not enumerate the
            // follower collection while it changes.
            if (this.completeArea)
            {
                var followers = player.Leader.Followers;
                List<Strawberry> strawbs = new List<Strawberry>();

                foreach (Follower follower in followers)
                {
                    if (follower.Entity is Strawberry)
                    {
                        strawbs.Add(follower.Entity as Strawberry);
                    }
                }
                foreach (Strawberry item in strawbs)
                {
                    item.OnCollect();
                }
            }

            Level level = ZalrotrasDSides.getLevelFromPlayer(player);

            {
                // Every heart collects followers whose exact type is in the strawberry registry
                // and that implement IStrawberry.
                var followers = player.Leader.Followers;
                List<IStrawberry> strawbs = new List<IStrawberry>();

                ReadOnlyCollection<System.Type> berryTypes = StrawberryRegistry.GetBerryTypes();
                foreach (Follower follower in followers)
                {
                    if (berryTypes.Contains(follower.Entity.GetType()) && follower.Entity is IStrawberry)
                    {
                        strawbs.Add(follower.Entity as IStrawberry);
                    }
                }
                foreach (IStrawberry item in strawbs)
                {
                    item.OnCollect();
                }
            }
            AreaKey area = level.Session.Area;
            string poemID = AreaData.Get(level).Mode[(int)area.Mode].PoemID;
            // Retry stays disabled from here unless the gold branch turns it back on.
            level.CanRetry = false;
            string sfxSoundName = "event:/game/general/crystalheart_blue_get";
            switch (this.tier)
            {
                case ZalrotrasDSides.HeartTier.Blue:
                    sfxSoundName = "event:/game/general/crystalheart_blue_get";
                    break;

                case ZalrotrasDSides.HeartTier.Red:
                    sfxSoundName = "event:/game/general/crystalheart_red_get";
                    break;

                case ZalrotrasDSides.HeartTier.Gold:
                    sfxSoundName = "event:/game/general/crystalheart_gold_get";
                    break;

                case ZalrotrasDSides.HeartTier.White:
                    sfxSoundName = "event:/new_content/game/10_farewell/fakeheart_get";
                    break;
            }

            sfx = SoundEmitter.Play(sfxSoundName, this);
            Add(new LevelEndingHook(delegate
            {
                sfx.Source.Stop();
            }));



            // A depth of -2000000 draws the heart, and later the player, above nearly everything
            // during the flash.
            base.Depth = -2000000;
            yield return null;
            Celeste.Freeze(0.2f);
            yield return null;
            Engine.TimeRate = 0.5f;
            player.Depth = -2000000;
            for (int i = 0; i < 10; i++)
            {
                base.Scene.Add(new AbsorbOrb(Position));
            }

            level.Shake();
            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
            level.Flash(Color.White);
            level.FormationBackdrop.Display = true;
            level.FormationBackdrop.Alpha = 1f;
            Visible = false;

            // For two real seconds the time rate eases down by 0.25 per second, so starting from
            // 0.5 it reaches zero at about the two-second mark.
            for (float p = 0f; p < 2f; p += Engine.RawDeltaTime)
            {
                Engine.TimeRate = Calc.Approach(Engine.TimeRate, 0f, Engine.RawDeltaTime * 0.25f);
                yield return null;
            }
            yield return null;

            if (player.Dead)
                yield return 100.0f;

            Engine.TimeRate = 1f;
            // While the level is frozen, the FrozenUpdate tag keeps this entity and its routine
            // updating.
            base.Tag = Tags.FrozenUpdate;
            level.Frozen = true;
            RegisterAsCollected(level, poemID);
            if (shouldShowPoem())
            {
                poem = new Poem(collectText, (int)this.tier, (this.tier == ZalrotrasDSides.HeartTier.Gold) ? 1f : 0.6f);
                poem.Alpha = 0f;
                base.Scene.Add(poem);
                for (float p = 0f; p < 1f; p += Engine.RawDeltaTime)
                {
                    poem.Alpha = Ease.CubeOut(p);
                    yield return null;
                }
            }
            // Waits for confirm, cancel or grab. The assignment inside the condition is evaluated
            // last, so hitGrab is true only when grab ended the wait and neither confirm nor
            // cancel was pressed that frame.
            while (!Input.MenuConfirm.Pressed && !Input.MenuCancel.Pressed && !(hitGrab = Input.Grab.Pressed))
            {
                yield return null;
            }
            sfx.Source.Param("end", 1f);
            level.FormationBackdrop.Display = false;
            if (poem != null)
            {
                for (float p = 0f; p < 1f; p += Engine.RawDeltaTime * 2f)
                {
                    poem.Alpha = Ease.CubeIn(1f - p);
                    yield return null;
                }
                poem.RemoveSelf();
            }

            // With teleportOnGold set and gold held, pressing confirm leads to the teleport, while
            // pressing grab completes the area normally.
            bool teleportToGoldRoom = teleportOnGold && playerHasGold && !hitGrab;

            if (teleportToGoldRoom)
            {
                level.Frozen = false;
                level.CanRetry = true;
                level.FormationBackdrop.Display = false;
                Engine.TimeRate = 1f;
                // Deferred to the end of the frame, where any cassette block manager is stopped
                // and removed before the player is moved to gold00 with a one-second fade in from
                // black.
                level.OnEndOfFrame += delegate
                {
                    CassetteBlockManager entity = level.Tracker.GetEntity<CassetteBlockManager>();
                    if (entity != null)
                    {
                        entity.StopBlocks();
                        entity.Active = false;
                        entity.RemoveSelf();
                    }

                    level.TeleportTo(player, "gold00", Player.IntroTypes.WakeUp);
                    if (level.Wipe != null)
                    {
                        level.Wipe.Cancel();
                    }
                    new FadeWipe(level, wipeIn: true)
                    {
                        Duration = 1f
                    };
                    ScreenWipe.WipeColor = Color.Black;
                };
            }
            else
            {
                level.TimerStopped = true;
                level.RegisterAreaComplete();

                // Even when grab declined the teleport, the save checkpoint is still set to gold00
                // for a player holding gold.
                if (teleportOnGold && playerHasGold)
                {
                    SaveData.Instance.SetCheckpoint(level.Session.Area, "gold00");
                }

                FadeWipe fadeWipe = new FadeWipe(level, wipeIn: false);
                fadeWipe.Duration = 3.25f;
                // Yielding the duration waits out the 3.25-second fade before CompleteArea, which
                // is told to skip its own screen wipe.
                yield return fadeWipe.Duration;

                level.CompleteArea(spotlightWipe: false, skipScreenWipe: true, skipCompleteScreen: false);
            }
            base.RemoveSelf();
        }

        public void OnHoldable(Holdable h)
        {
            var player = base.Scene.Tracker.GetEntity<Player>();
            // Only a held item that is dangerous to this collider collects the heart, and only
            // while a player exists to credit.
            bool dangerous = h.Dangerous(this.holdableCollider);
            if (!this.collected && player != null && dangerous)
            {
                this.Collect(player);
            }
        }
    }
}
