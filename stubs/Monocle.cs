// Stand-in for the game's API: its engine library, plain, with only what the mod, the example and
// the tests call. A scene runs 60 frames a second; nothing is drawn, as there is no renderer.
using Celeste;
using Microsoft.Xna.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Monocle
{
    public static class Engine
    {
        public static float RawDeltaTime = 1f / 60f;

        public static float DeltaTime;

        public static float TimeRate = 1f;

        public static float FreezeTimer;
    }

    public static class Calc
    {
        public static float Approach(float val, float target, float maxMove)
        {
            return val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);
        }

        public static Vector2 Approach(Vector2 val, Vector2 target, float maxMove)
        {
            Vector2 left = target - val;
            return left.Length() <= maxMove ? target : val + left.SafeNormalize(maxMove);
        }

        public static Vector2 SafeNormalize(this Vector2 vec, float length)
        {
            float now = vec.Length();
            return now == 0f ? Vector2.Zero : vec * (length / now);
        }
    }

    public static class Ease
    {
        public static float CubeIn(float t) => t * t * t;

        public static float CubeOut(float t) => 1f - CubeIn(1f - t);
    }

    public class Scene
    {
        public readonly List<Entity> Entities = new List<Entity>();

        public readonly Tracker Tracker;

        public bool Frozen;

        public event Action OnEndOfFrame;

        private readonly List<Entity> adding = new List<Entity>();

        private readonly List<Entity> removing = new List<Entity>();

        public Scene()
        {
            this.Tracker = new Tracker(this);
        }

        public void Add(Entity entity)
        {
            // Unlike Monocle, where an added entity joins Entities only at the next UpdateLists,
            // here it is listed at once; the printed line is what the tests count.
            this.Entities.Add(entity);
            this.adding.Add(entity);
            Console.WriteLine("added " + entity.GetType().Name + " at " + entity.Position);
        }

        public void Remove(Entity entity) => this.removing.Add(entity);

        // Between frames: new entities get Added, then all of them Awake; removed ones leave.
        public void UpdateLists()
        {
            while (this.adding.Count + this.removing.Count > 0)
            {
                Entity[] added = this.adding.ToArray();
                this.adding.Clear();
                foreach (Entity entity in added)
                {
                    entity.Added(this);
                }
                foreach (Entity entity in added)
                {
                    entity.Awake(this);
                }
                Entity[] removed = this.removing.ToArray();
                this.removing.Clear();
                foreach (Entity entity in removed.Where(this.Entities.Remove))
                {
                    entity.Scene = null;
                    Console.WriteLine("removed " + entity.GetType().Name);
                }
            }
        }

        // One frame: while frozen, only the entities tagged FrozenUpdate run.
        public void Update()
        {
            Engine.DeltaTime = Engine.RawDeltaTime * Engine.TimeRate;
            this.UpdateLists();
            if (Engine.FreezeTimer > 0f)
            {
                Engine.FreezeTimer -= Engine.RawDeltaTime;
            }
            else
            {
                foreach (Entity entity in this.Entities.ToArray())
                {
                    if (entity.Active && (!this.Frozen || (entity.Tag & Tags.FrozenUpdate) != 0))
                    {
                        entity.Update();
                    }
                }
            }
            this.UpdateLists();
            Action endOfFrame = this.OnEndOfFrame;
            this.OnEndOfFrame = null;
            endOfFrame?.Invoke();
        }
    }

    public class Tracker
    {
        private readonly Scene scene;

        public Tracker(Scene scene)
        {
            this.scene = scene;
        }

        /// <summary>
        /// Finds an entity of any type. Monocle's Tracker only keeps types marked Tracked and fails
        /// when asked for any other type.
        /// </summary>
        public T GetEntity<T>() where T : Entity => this.scene.Entities.OfType<T>().FirstOrDefault();
    }

    public class Entity
    {
        public Vector2 Position;

        public Scene Scene;

        public Collider Collider;

        public readonly List<Component> Components = new List<Component>();

        public bool Active = true;

        public bool Visible = true;

        public int Depth;

        public int Tag;

        public Entity()
        {
        }

        public Entity(Vector2 position)
        {
            this.Position = position;
        }

        public float X
        {
            get => this.Position.X;
            set => this.Position.X = value;
        }

        public float Y
        {
            get => this.Position.Y;
            set => this.Position.Y = value;
        }

        public Vector2 Center => this.Collider == null ? this.Position
            : this.Position + this.Collider.Position + new Vector2(this.Collider.Width / 2f, this.Collider.Height / 2f);

        public float CenterY => this.Center.Y;

        public virtual void Added(Scene scene)
        {
            this.Scene = scene;
        }

        public virtual void Awake(Scene scene)
        {
        }

        public virtual void Update()
        {
            foreach (Component component in this.Components.ToArray().Where(c => c.Active))
            {
                component.Update();
            }
        }

        public virtual void Render()
        {
        }

        public void Add(Component component)
        {
            this.Components.Add(component);
            component.Entity = this;
        }

        public T Get<T>() where T : Component => this.Components.OfType<T>().FirstOrDefault();

        public void RemoveSelf() => this.Scene?.Remove(this);

        public void AddTag(int tag) => this.Tag |= tag;

        public void RemoveTag(int tag) => this.Tag &= ~tag;

        public T SceneAs<T>() where T : Scene => this.Scene as T;

        public bool CollideCheck(Entity other) => this.Collider != null && this.Collider.Collide(this.Position, other);

        public bool CollideCheck<T>(Vector2 at) where T : Entity
        {
            return this.Collider != null && this.Scene.Entities.OfType<T>().Any(e => e != this && this.Collider.Collide(at, e));
        }
    }

    public class Component
    {
        public Entity Entity;

        public bool Active = true;

        public virtual void Update()
        {
        }

        public void RemoveSelf() => this.Entity.Components.Remove(this);
    }

    public class Collider
    {
        public float Width;

        public float Height;

        public Vector2 Position;

        // Whether this shape, placed at the given point, overlaps the other entity's collider.
        public bool Collide(Vector2 at, Entity other)
        {
            Collider them = other.Collider;
            if (them == null)
            {
                return false;
            }
            Vector2 a = at + this.Position;
            Vector2 b = other.Position + them.Position;
            return a.X < b.X + them.Width && b.X < a.X + this.Width && a.Y < b.Y + them.Height && b.Y < a.Y + this.Height;
        }
    }

    public class Hitbox : Collider
    {
        public Hitbox(float width, float height, float x = 0f, float y = 0f)
        {
            this.Width = width;
            this.Height = height;
            this.Position = new Vector2(x, y);
        }
    }

    public class Coroutine : Component
    {
        public bool UseRawDeltaTime;

        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        private float waitTimer;

        public Coroutine(IEnumerator functionCall)
        {
            this.stack.Push(functionCall);
        }

        // A float waits that many seconds, an IEnumerator runs nested to its end, anything else
        // waits one frame. When the routine ends, the coroutine leaves its entity.
        public override void Update()
        {
            // Nested routines start and end within the same frame until a wait is reached.
            // Monocle's Coroutine takes one step a frame, so entering or leaving a nested routine
            // costs a frame there.
            if (this.waitTimer > 0f)
            {
                this.waitTimer -= this.UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
                return;
            }
            while (this.stack.Count > 0)
            {
                IEnumerator now = this.stack.Peek();
                if (!now.MoveNext())
                {
                    this.stack.Pop();
                }
                else if (now.Current is IEnumerator)
                {
                    this.stack.Push((IEnumerator)now.Current);
                }
                else
                {
                    this.waitTimer = now.Current is float ? (float)now.Current : 0f;
                    return;
                }
            }
            this.RemoveSelf();
        }
    }

    public class MTexture
    {
        public readonly byte[] Data;

        public MTexture(byte[] data)
        {
            this.Data = data;
        }
    }

    public class Atlas
    {
        public string Root;

        // The PNG of that name under the atlas's folder.
        public MTexture this[string path] => new MTexture(File.ReadAllBytes(Path.Combine(this.Root, path + ".png")));
    }

    public class SpriteBank
    {
        /// <summary>
        /// Any id gives a blank Sprite on the game atlas. Monocle's SpriteBank builds the sprite
        /// from its XML data and throws for an unknown id.
        /// </summary>
        public Sprite Create(string id) => new Sprite(GFX.Game, id);
    }

    public class Image : Component
    {
        public Vector2 Position;

        public Vector2 Scale = new Vector2(1f, 1f);

        public MTexture Texture;

        public Image(MTexture texture)
        {
            this.Texture = texture;
        }

        public void CenterOrigin()
        {
        }

        public void Render()
        {
        }
    }

    public class Sprite : Image
    {
        public Action<string> OnLoop;

        private readonly Dictionary<string, float> delays = new Dictionary<string, float>();

        private string playing;

        private float timer;

        /// <summary>
        /// The atlas and path are ignored and Texture stays null, whereas Monocle loads the
        /// sprite's frames from the atlas.
        /// </summary>
        public Sprite(Atlas atlas, string path) : base(null)
        {
        }

        public void AddLoop(string id, string path, float delay) => this.delays[id] = delay;

        public void Play(string id)
        {
            this.playing = id;
            this.timer = 0f;
        }

        // With no frames to count, an animation comes round after eight of its frame delays.
        public override void Update()
        {
            float delay;
            if (this.playing != null && (this.timer += Engine.DeltaTime) >= 8f * (this.delays.TryGetValue(this.playing, out delay) ? delay : 0.1f))
            {
                this.timer = 0f;
                this.OnLoop?.Invoke(this.playing);
            }
        }
    }

    public class Camera
    {
        public Vector2 Position;
    }

    public class VirtualButton
    {
        public bool Pressed;
    }
}
