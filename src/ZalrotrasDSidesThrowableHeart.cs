/*
 * Makes a holdable crystal heart that the player can pick up and throw. While loose it falls under
 * its own gravity and friction. It bounces the player on contact and reacts to springs and
 * seekers. The Holdable component sends pickup, release, spring and seeker events to the handlers
 * here, and all of them share the Speed vector that Update integrates. Awake runs after
 * construction and builds the collider, the player contact check, the sprite and the tier. Those
 * parts depend on the scene's session and tracker.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ZalrotrasDSides;

namespace Celeste.Mod.ZalrotrasDSides {
    [CustomEntity("ZalrotrasDSides/ZalrotrasDSidesThrowableHeart")]
    partial class ZalrotrasDSidesThrowableHeart : Actor {
        Sprite sprite;
        ZalrotrasDSides.HeartTier tier;
        float bounceSfxDelay;
        /// <summary>
        /// This counts down in Update. While it is above zero, OnPlayer ignores contact, so a
        /// freshly thrown heart cannot bounce its thrower.
        /// </summary>
        float bounceImmunityDelay = 0;
        Holdable Hold;
        Collision onCollideH;
        Collision onCollideV;
        public Vector2 Speed;
        Player player;

        public ZalrotrasDSidesThrowableHeart(EntityData data, Vector2 position) : base(position) {
            Position += data.Position;
            Depth = 100;
            Speed = Vector2.Zero;

            Add(Hold = new Holdable(0.1f));
            Hold.PickupCollider = new Hitbox(16f, 16f, -8f, -8f);
            Hold.SlowFall = false;
            Hold.SlowRun = false;
            Hold.OnPickup = OnPickup;
            Hold.OnRelease = OnRelease;
            Hold.OnHitSeeker = HitSeeker;
            Hold.OnHitSpring = HitSpring;
            // The holdable reads the current velocity through this getter rather than keeping its
            // own copy.
            Hold.SpeedGetter = () => Speed;

            // The collision callbacks are stored once so that MoveH and MoveV reuse the same
            // delegate every frame.
            onCollideH = OnCollideH;
            onCollideV = OnCollideV;
            // The heart keeps updating during room transitions.
            Tag = Tags.TransitionUpdate;
        }
        float hardVerticalHitSoundCooldown;

        public override void Update() {
            base.Update();
            hardVerticalHitSoundCooldown -= Engine.DeltaTime;
            bounceSfxDelay -= Engine.DeltaTime;
            bounceImmunityDelay -= Engine.DeltaTime;

            float gravity = 800f;
            // Near the top of an arc, when vertical speed is 30 or less, gravity is halved to 400.
            // This gives a short hang before the heart falls toward its limit of 200.
            if (Math.Abs(Speed.Y) <= 30f) {
                gravity *= 0.5f;
            }
            Speed.Y = Calc.Approach(Speed.Y, 200f, gravity * Engine.DeltaTime);
            float friction = 350f;
            if (Speed.Y > 0f) {
                // A held heart is kept from falling; a loose one falls.
                if (Hold.IsHeld) {
                    Speed.Y = 0f;
                }
                // Horizontal friction drops from 350 to 175 while the heart is moving downward, so
                // thrown hearts carry further in the air.
                friction *= 0.5f;
            }
            Speed.X = Calc.Approach(Speed.X, 0f, friction * Engine.DeltaTime);
            MoveH(Speed.X * Engine.DeltaTime, onCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            Collider = new Hitbox(8f, 10f, -4f, -5f);
            Add(new PlayerCollider(OnPlayer));
            Level level = scene as Level;
            player = scene.Tracker.GetEntity<Player>();

            tier = ZalrotrasDSides.HeartTier.Blue;
            // The tier depends on session deaths. Zero deaths gives Gold, 1 to 9 deaths gives Red,
            // and 10 or more gives Blue.
            if (level.Session.Deaths == 0) {
                tier = ZalrotrasDSides.HeartTier.Gold;
            } else if (level.Session.Deaths < 10 ) {
                tier = ZalrotrasDSides.HeartTier.Red;
            } else {
                tier = ZalrotrasDSides.HeartTier.Blue;
            }

            sprite = new Sprite(GFX.Game, "objects/crystalHeart/idle");
            sprite.AddLoop("idle", "", 0.1f);
            sprite.Play("idle");
            sprite.CenterOrigin();
            // Each time the idle loop repeats, it plays the heart pulse sound and a displacement
            // ripple at the heart's position.
            sprite.OnLoop = delegate (string anim) {
            	Audio.Play("event:/game/general/crystalheart_pulse", Position);
            	level.Displacement.AddBurst(Position, 0.35f, 8f, 48f);
            };
            Add(sprite);
        }

        public bool HitSpring(Spring spring) {
            if (!Hold.IsHeld) {
                // A floor spring only launches a heart that is not rising. It halves horizontal
                // speed and sends the heart up at 160. Returning true tells the spring the hit was
                // handled.
                if (spring.Orientation == Spring.Orientations.Floor && Speed.Y >= 0f) {
                    Speed.X *= 0.5f;
                    Speed.Y = -160f;
                    return true;
                }
                if (spring.Orientation == Spring.Orientations.WallLeft && Speed.X <= 0f) {
                    // Wall springs first pull the heart toward 5 pixels below the spring's centre,
                    // moving at most 4 pixels. They then throw it sideways at 220 with a small
                    // lift of 80.
                    MoveTowardsY(spring.CenterY + 5f, 4f);
                    Speed.X = 220f;
                    Speed.Y = -80f;
                    return true;
                }
                if (spring.Orientation == Spring.Orientations.WallRight && Speed.X >= 0f) {
                    MoveTowardsY(spring.CenterY + 5f, 4f);
                    Speed.X = -220f;
                    Speed.Y = -80f;
                    return true;
                }
            }
            return false;
        }

        public void HitSeeker(Seeker seeker) {
            if (!Hold.IsHeld) {
                Speed = Vector2.Zero;
            }
            // The player is killed no matter whether the heart is held, with a direction from the
            // seeker toward the heart scaled to length 120.
            player.Die((Center - seeker.Center).SafeNormalize(120f));
        }

        void OnPickup() {
            Speed = Vector2.Zero;
            // While held, the heart is persistent so it follows the player into the next room.
            // Release clears this again.
            AddTag(Tags.Persistent);
        }

        void OnRelease(Vector2 force) {
            RemoveTag(Tags.Persistent);
            // A purely sideways throw gets an upward component. A force of (1, 0) becomes (1,
            // -0.4) and then a speed of (160, -64).
            if (force.X != 0f && force.Y == 0f) {
                force.Y = -0.4f;
            }
            bounceImmunityDelay = 0.1f;
            Speed = force * 160f;
        }

        public void OnPlayer(Player player) {
            if ((Scene as Level).Frozen) {
            	return;
            }
            if (Hold.IsHeld) {
            	return;
            }
            if (bounceImmunityDelay > 0f) {
            	return;
            }
            // The sound is limited to once every 0.1 seconds, but the bounce below still applies
            // on every contact frame.
            if (bounceSfxDelay <= 0f) {
            	Audio.Play("event:/game/general/crystalheart_bounce", Position);
            	bounceSfxDelay = 0.1f;
            }
            player.PointBounce(Center);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        }
    }
}
