// Stand-in for the game's API: the game's entities and components that the mod meets, plain.
// The player has no controls of its own: the host moves it, picks up and throws.
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Celeste
{
    public struct CollisionData
    {
    }

    public delegate void Collision(CollisionData data);

    public class Actor : Entity
    {
        private Vector2 remainder;

        public Actor(Vector2 position) : base(position)
        {
        }

        public bool MoveH(float moveH, Collision onCollide = null) => this.Move(new Vector2(moveH, 0f), onCollide);

        public bool MoveV(float moveV, Collision onCollide = null) => this.Move(new Vector2(0f, moveV), onCollide);

        public void MoveTowardsY(float targetY, float maxAmount) => this.MoveV(Calc.Approach(this.Y, targetY, maxAmount) - this.Y);

        public bool OnGround() => this.CollideCheck<Solid>(this.Position + new Vector2(0f, 1f));

        // Whole pixels along one axis, the rest kept for later; a Solid in the way stops the move
        // and calls onCollide.
        private bool Move(Vector2 amount, Collision onCollide)
        {
            this.remainder += amount;
            Vector2 move = new Vector2((float)Math.Round(this.remainder.X), (float)Math.Round(this.remainder.Y));
            this.remainder -= move;
            Vector2 step = new Vector2(Math.Sign(move.X), Math.Sign(move.Y));
            for (float left = Math.Abs(move.X + move.Y); left > 0f; left--)
            {
                if (this.CollideCheck<Solid>(this.Position + step))
                {
                    this.remainder = Vector2.Zero;
                    onCollide?.Invoke(new CollisionData());
                    return true;
                }
                this.Position += step;
            }
            return false;
        }
    }

    public class Solid : Entity
    {
        public Solid(Vector2 position, float width, float height, bool safe) : base(position)
        {
            this.Collider = new Hitbox(width, height);
        }
    }

    public class StateMachine
    {
        public bool Locked;

        public int State;
    }

    public class Follower : Component
    {
    }

    public class Leader
    {
        public readonly List<Follower> Followers = new List<Follower>();
    }

    public class Player : Actor
    {
        public enum IntroTypes
        {
            WakeUp
        }

        private Level level;

        public Holdable Holding;

        public bool DashAttacking;

        public bool Dead;

        public bool ForceCameraUpdate;

        public Vector2 Speed;

        public int Dashes = 1;

        public Facings Facing = Facings.Right;

        public readonly Leader Leader = new Leader();

        public readonly StateMachine StateMachine = new StateMachine();

        public Player(Vector2 position) : base(position)
        {
            this.Collider = new Hitbox(8f, 11f, -4f, -11f);
        }

        public Vector2 CameraTarget => this.Position - new Vector2(160f, 90f);

        public override void Added(Scene scene)
        {
            base.Added(scene);
            this.level = scene as Level;
        }

        // A bounce carries the player off until its speed runs out.
        public override void Update()
        {
            base.Update();
            this.MoveH(this.Speed.X * Engine.DeltaTime);
            this.MoveV(this.Speed.Y * Engine.DeltaTime);
            this.Speed = Calc.Approach(this.Speed, Vector2.Zero, 900f * Engine.DeltaTime);
        }

        public void PointBounce(Vector2 from) => this.Speed = (this.Center - from).SafeNormalize(220f);

        /// <summary>
        /// Only marks the player dead and returns nothing here; the game's Player.Die returns a
        /// dead body and the room restarts.
        /// </summary>
        public void Die(Vector2 direction)
        {
            if (!this.Dead)
            {
                Console.WriteLine("player died in " + this.level.Session.Level);
            }
            this.Dead = true;
        }

        public IEnumerator DummyWalkTo(float x)
        {
            while (this.X != x)
            {
                this.X = Calc.Approach(this.X, x, 64f * Engine.DeltaTime);
                yield return null;
            }
        }
    }

    public class PlayerCollider : Component
    {
        private readonly Action<Player> onCollide;

        private readonly Collider collider;

        // The last hitbox given is the area checked, else the entity's own.
        public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider area = null)
        {
            this.onCollide = onCollide;
            // Here the third collider replaces the second; in the game the third is the hitbox
            // used only while the player flies with a feather.
            this.collider = area ?? collider;
        }

        public override void Update()
        {
            Player player = this.Entity.Scene.Tracker.GetEntity<Player>();
            if (player != null && (this.collider ?? this.Entity.Collider).Collide(this.Entity.Position, player))
            {
                this.onCollide(player);
            }
        }
    }

    public class HoldableCollider : Component
    {
        private readonly Action<Holdable> onCollide;

        private readonly Collider collider;

        public HoldableCollider(Action<Holdable> onCollide, Collider collider = null)
        {
            this.onCollide = onCollide;
            this.collider = collider;
        }

        public override void Update()
        {
            foreach (Holdable hold in this.Entity.Scene.Entities.ToArray().SelectMany(e => e.Components.OfType<Holdable>()))
            {
                if ((this.collider ?? this.Entity.Collider).Collide(this.Entity.Position, hold.Entity))
                {
                    this.onCollide(hold);
                }
            }
        }
    }

    public class Holdable : Component
    {
        public Collider PickupCollider;

        public bool SlowFall;

        public bool SlowRun;

        public Action OnPickup;

        public Action<Vector2> OnRelease;

        public Action<Seeker> OnHitSeeker;

        public Func<Spring, bool> OnHitSpring;

        public Func<Vector2> SpeedGetter;

        public Func<HoldableCollider, bool> DangerousCheck;

        public Player Holder;

        /// <summary>
        /// cannotHoldDelay is ignored here, so a released holdable can be picked up again at once;
        /// in the game it delays the next pickup.
        /// </summary>
        public Holdable(float cannotHoldDelay = 0.1f)
        {
        }

        public bool IsHeld => this.Holder != null;

        public bool Dangerous(HoldableCollider hc) => this.DangerousCheck != null && this.DangerousCheck(hc);

        public bool HitSpring(Spring spring) => this.OnHitSpring != null && this.OnHitSpring(spring);

        public void HitSeeker(Seeker seeker) => this.OnHitSeeker?.Invoke(seeker);

        public void Pickup(Player player)
        {
            this.Holder = player;
            player.Holding = this;
            this.OnPickup?.Invoke();
        }

        public void Release(Vector2 force)
        {
            this.Holder.Holding = null;
            this.Holder = null;
            this.OnRelease?.Invoke(force);
        }

        // A held entity is carried above the player's head.
        public override void Update()
        {
            if (this.IsHeld)
            {
                this.Entity.Position = this.Holder.Position + new Vector2(0f, -16f);
            }
        }
    }

    /// <summary>
    /// This glider neither falls nor glides, having no update of its own; in the game it falls and
    /// slows the fall of the player holding it.
    /// </summary>
    public class Glider : Actor
    {
        public readonly Holdable Hold = new Holdable();

        public Glider(Vector2 position, bool bubble, bool tutorial) : base(position)
        {
            this.Collider = new Hitbox(8f, 10f, -4f, -10f);
            this.Add(this.Hold);
        }
    }

    /// <summary>
    /// This spring acts only on holdables; the game's spring also launches the player.
    /// </summary>
    public class Spring : Entity
    {
        public enum Orientations
        {
            Floor,
            WallLeft,
            WallRight
        }

        public readonly Orientations Orientation;

        public Spring(Vector2 position, Orientations orientation) : base(position)
        {
            this.Orientation = orientation;
            this.Collider = new Hitbox(16f, 16f, -8f, -8f);
            this.Add(new HoldableCollider(hold => hold.HitSpring(this)));
        }
    }

    /// <summary>
    /// This seeker never moves or attacks; in the game it chases the player.
    /// </summary>
    public class Seeker : Entity
    {
        public Seeker(Vector2 position) : base(position)
        {
            this.Collider = new Hitbox(12f, 12f, -6f, -6f);
            this.Add(new HoldableCollider(hold => hold.HitSeeker(this)));
        }
    }

    public interface IStrawberry
    {
        void OnCollect();
    }

    public class Strawberry : Entity, IStrawberry
    {
        public readonly bool Golden;

        public readonly Follower Follower = new Follower();

        private bool collected;

        public Strawberry(Vector2 position, bool golden) : base(position)
        {
            this.Golden = golden;
            this.Add(this.Follower);
        }

        public void OnCollect()
        {
            if (!this.collected)
            {
                this.collected = true;
                Console.WriteLine("strawberry collected");
                this.RemoveSelf();
            }
        }
    }

    public static class StrawberryRegistry
    {
        public static readonly List<Type> BerryTypes = new List<Type> { typeof(Strawberry) };

        public static ReadOnlyCollection<Type> GetBerryTypes() => BerryTypes.AsReadOnly();
    }

    public class AbsorbOrb : Entity
    {
        public AbsorbOrb(Vector2 position) : base(position)
        {
        }
    }

    public class AngryOshiro : Entity
    {
        public void StopControllingTime()
        {
        }
    }

    public class CassetteBlockManager : Entity
    {
        public void StopBlocks() => Console.WriteLine("cassette blocks stopped");
    }

    public class Poem : Entity
    {
        public float Alpha;

        public Poem(string text, int heartIndex, float heartAlpha)
        {
            Console.WriteLine("poem " + text.Replace('\n', ' '));
        }
    }

    public class BadelineDummy : Entity
    {
        public readonly Sprite Sprite = new Sprite(GFX.Game, "badeline");

        public BadelineDummy(Vector2 position) : base(position)
        {
            this.Add(this.Sprite);
        }

        public IEnumerator FloatTo(Vector2 target, int? turnAtEndTo, params bool[] settings)
        {
            while (this.Position != target)
            {
                this.Position = Calc.Approach(this.Position, target, 120f * Engine.DeltaTime);
                yield return null;
            }
        }

        public void Vanish() => this.RemoveSelf();
    }

    public class BadelineBoost : Entity
    {
        public BadelineBoost(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
        }

        public BadelineBoost(Vector2[] nodes, params bool[] settings) : base(nodes[0])
        {
        }
    }

    public class EventTrigger : Entity
    {
        public readonly string Event;

        private bool triggered;

        public EventTrigger(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.Event = data.Attr("event");
            this.Collider = new Hitbox(data.Float("width", 16f), data.Float("height", 16f));
        }

        // The player entering it fires its event through the mod loader, once.
        public override void Update()
        {
            Player player = this.Scene.Tracker.GetEntity<Player>();
            if (!this.triggered && player != null && this.CollideCheck(player))
            {
                this.triggered = true;
                ModLoader.TriggerEvent(this, player, this.Event);
            }
        }
    }

    public abstract class CutsceneEntity : Entity
    {
        public Level Level;

        public bool WasSkipped;

        /// <summary>
        /// Both arguments are ignored here; in the game fadeInOnSkip fades the screen back in after
        /// a skip.
        /// </summary>
        public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false)
        {
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            this.Level = scene as Level;
            this.OnBegin(this.Level);
        }

        public abstract void OnBegin(Level level);

        public abstract void OnEnd(Level level);

        public void EndCutscene(Level level, bool removeSelf = true)
        {
            this.OnEnd(level);
            if (removeSelf)
            {
                this.RemoveSelf();
            }
        }

        // As the pause menu skips it.
        public void SkipCutscene()
        {
            this.WasSkipped = true;
            this.EndCutscene(this.Level);
        }
    }
}
