// Stand-in for the game's API: the level, its session, the save data and the game's services
// that the mod calls. Each sound, line of dialog, flag, teleport and completed area prints a line.
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Celeste
{
    public class Celeste
    {
        public static void Freeze(float time) => Engine.FreezeTimer = Math.Max(Engine.FreezeTimer, time);
    }

    public static class Tags
    {
        public const int Persistent = 1;

        public const int TransitionUpdate = 2;

        public const int FrozenUpdate = 4;
    }

    public enum Facings
    {
        Right = 1,
        Left = -1
    }

    public enum RumbleStrength
    {
        Medium,
        Strong
    }

    public enum RumbleLength
    {
        Medium
    }

    public enum Achievement
    {
        CSIDES
    }

    public enum AreaMode
    {
        Normal,
        BSide,
        CSide
    }

    public struct AreaKey
    {
        public int ID;

        public AreaMode Mode;
    }

    public static class Achievements
    {
        public static void Register(Achievement achievement) => Console.WriteLine("achievement " + achievement);
    }

    public static class GFX
    {
        public static Atlas Game = new Atlas();

        public static SpriteBank SpriteBank = new SpriteBank();
    }

    public static class Audio
    {
        public static void Play(string path, Vector2 position = default(Vector2)) => Console.WriteLine("sound " + path);

        public static void SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) => Console.WriteLine("music " + (path ?? "stopped"));

        public static void SetAmbience(string path, bool startPlaying = true) => Console.WriteLine("ambience " + (path ?? "stopped"));
    }

    public class SoundSource
    {
        public bool Playing = true;

        public void Stop() => this.Playing = false;

        /// <summary>
        /// Ignored here; the game sets the named FMOD parameter on the playing sound.
        /// </summary>
        public void Param(string name, float value)
        {
        }
    }

    public class SoundEmitter
    {
        public readonly SoundSource Source = new SoundSource();

        public static SoundEmitter Play(string path, Entity follow)
        {
            Audio.Play(path, follow.Position);
            return new SoundEmitter();
        }
    }

    // The host presses the buttons.
    public static class Input
    {
        public static readonly VirtualButton MenuConfirm = new VirtualButton();

        public static readonly VirtualButton MenuCancel = new VirtualButton();

        public static readonly VirtualButton Grab = new VirtualButton();

        /// <summary>
        /// Does nothing here; the game rumbles the gamepad.
        /// </summary>
        public static void Rumble(RumbleStrength strength, RumbleLength length)
        {
        }
    }

    public static class Dialog
    {
        public static readonly Dictionary<string, string> Language = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The game's dialog format: a line "KEY=" starts an entry, whose text follows on that line
        // and the lines below it; lines starting with # are comments.
        public static void Load(string path)
        {
            string key = null;
            foreach (string line in File.ReadLines(path).Select(l => l.Trim()).Where(l => !l.StartsWith("#")))
            {
                Match entry = Regex.Match(line, @"^(\w+)\s*=(.*)$");
                if (entry.Success)
                {
                    key = entry.Groups[1].Value;
                    Language[key] = entry.Groups[2].Value.Trim();
                }
                else if (key != null)
                {
                    Language[key] = (Language[key] + "\n" + line).Trim();
                }
            }
        }

        public static string Clean(string name) => Regex.Replace(Language[name], @"\{[^}]*\}", "").Trim();
    }

    public class Textbox
    {
        // Prints the dialog's lines and, at each {trigger N}, runs events[N] to its end.
        public static IEnumerator Say(string dialog, params Func<IEnumerator>[] events)
        {
            string[] parts = Regex.Split(Dialog.Language[dialog], @"\{trigger (\d+)\}");
            for (int i = 0; i < parts.Length; i++)
            {
                if (i % 2 == 1)
                {
                    IEnumerator routine = events[int.Parse(parts[i])]();
                    if (routine != null)
                    {
                        yield return routine;
                    }
                    continue;
                }
                foreach (string line in Regex.Replace(parts[i], @"\{[^}]*\}", "").Split('\n').Where(l => l.Trim().Length > 0))
                {
                    Console.WriteLine("dialog " + line.Trim());
                }
            }
        }
    }

    public class PlayerInventory
    {
        public int Dashes = 1;
    }

    public class Session
    {
        public AreaKey Area;

        public string Level = "";

        public int Deaths;

        public bool HeartGem;

        public bool UnlockedCSide;

        public PlayerInventory Inventory = new PlayerInventory();

        private readonly HashSet<string> flags = new HashSet<string>();

        public bool GetFlag(string flag) => this.flags.Contains(flag);

        public void SetFlag(string flag, bool setTo = true)
        {
            if (setTo ? this.flags.Add(flag) : this.flags.Remove(flag))
            {
                Console.WriteLine("flag " + flag + " " + setTo);
            }
        }

        public void UpdateLevelStartDashes()
        {
        }
    }

    public class ModeProperties
    {
        public string PoemID;
    }

    public class AreaData
    {
        public static readonly List<AreaData> Areas = new List<AreaData> { new AreaData() };

        public readonly ModeProperties[] Mode = { new ModeProperties(), new ModeProperties(), new ModeProperties() };

        public static AreaData Get(Scene scene) => Areas[((Level)scene).Session.Area.ID];
    }

    public class SaveData
    {
        public static SaveData Instance = new SaveData();

        public int UnlockedModes = 1;

        public int TotalHeartGemsInVanilla;

        public readonly List<AreaKey> HeartGems = new List<AreaKey>();

        public readonly List<string> Poem = new List<string>();

        public string Checkpoint;

        public void RegisterHeartGem(AreaKey area)
        {
            this.HeartGems.Add(area);
            Console.WriteLine("heart registered");
        }

        public void RegisterPoemEntry(string id) => this.Poem.Add(id);

        public void SetCheckpoint(AreaKey area, string level)
        {
            this.Checkpoint = level;
            Console.WriteLine("checkpoint " + level);
        }
    }

    public class FormationBackdrop
    {
        public bool Display;

        public float Alpha;
    }

    public class DisplacementRenderer
    {
        /// <summary>
        /// Draws nothing here; in the game it adds a ring of screen distortion.
        /// </summary>
        public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f, Func<float, float> alphaEaser = null, Func<float, float> radiusEaser = null)
        {
        }
    }

    public class ScreenWipe
    {
        public static Color WipeColor;

        public float Duration;

        /// <summary>
        /// Only registers itself as the level's wipe; it never animates or finishes, unlike the
        /// game's wipes.
        /// </summary>
        public ScreenWipe(Scene scene)
        {
            ((Level)scene).Wipe = this;
        }

        public void Cancel()
        {
        }
    }

    public class FadeWipe : ScreenWipe
    {
        public FadeWipe(Scene scene, bool wipeIn) : base(scene)
        {
        }
    }

    public class LevelEndingHook : Component
    {
        public readonly Action OnEnd;

        public LevelEndingHook(Action onEnd)
        {
            this.OnEnd = onEnd;
        }
    }

    public class Level : Scene
    {
        public Session Session = new Session();

        public Rectangle Bounds;

        public Camera Camera = new Camera();

        public bool CanRetry = true;

        public bool TimerStopped;

        public bool Completed;

        public bool Ended;

        public float Zoom = 1f;

        public Vector2 ZoomFocusPoint;

        public ScreenWipe Wipe;

        public FormationBackdrop FormationBackdrop = new FormationBackdrop();

        public DisplacementRenderer Displacement = new DisplacementRenderer();

        // A map: "room NAME WIDTH HEIGHT", then an entity a line (EntityData.Parse); lines that
        // start with # or @ are not the level's.
        public static Level Load(string map)
        {
            Level level = new Level();
            foreach (string line in map.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#' && l[0] != '@'))
            {
                string[] words = line.Split(' ');
                if (words[0] == "room")
                {
                    level.Session.Level = words[1];
                    level.Bounds = new Rectangle(0, 0, int.Parse(words[2]), int.Parse(words[3]));
                }
                else
                {
                    level.LoadEntity(EntityData.Parse(line));
                }
            }
            return level;
        }

        // The mod loader's entities first, then the few of the game's own that the jobs meet.
        public void LoadEntity(EntityData data)
        {
            Vector2 offset = new Vector2(this.Bounds.X, this.Bounds.Y);
            Vector2 at = data.Position + offset;
            Entity entity = ModLoader.CreateEntity(data, offset);
            switch (data.Name)
            {
                case "player":
                    entity = new Player(at);
                    break;
                case "solid":
                    entity = new Solid(at, data.Float("width", 8f), data.Float("height", 8f), false);
                    break;
                case "glider":
                    entity = new Glider(at, data.Bool("bubble"), false);
                    break;
                case "spring":
                    entity = new Spring(at, (Spring.Orientations)Enum.Parse(typeof(Spring.Orientations), data.Attr("orientation", "Floor")));
                    break;
                case "seeker":
                    entity = new Seeker(at);
                    break;
                case "eventTrigger":
                    entity = new EventTrigger(data, offset);
                    break;
                case "cassetteBlockManager":
                    entity = new CassetteBlockManager();
                    break;
                case "goldenBerry":
                    Strawberry berry = new Strawberry(at, true);
                    this.Tracker.GetEntity<Player>().Leader.Followers.Add(berry.Follower);
                    entity = berry;
                    break;
            }
            this.Add(entity ?? throw new ArgumentException("unknown entity " + data.Name));
        }

        /// <summary>
        /// Empty here, as is Flash; the game's Shake shakes the camera and its Flash flashes the
        /// screen.
        /// </summary>
        public void Shake()
        {
        }

        public void Flash(Color color)
        {
        }

        public void RegisterAreaComplete() => this.Completed = true;

        /// <summary>
        /// Ignores its arguments and ends at once, with none of the wipe or complete screen that
        /// the game shows; setting Ended stops Host's frame loop.
        /// </summary>
        public void CompleteArea(bool spotlightWipe = true, bool skipScreenWipe = false, bool skipCompleteScreen = false)
        {
            foreach (LevelEndingHook hook in this.Entities.SelectMany(e => e.Components).OfType<LevelEndingHook>().ToArray())
            {
                hook.OnEnd();
            }
            this.Ended = true;
            Console.WriteLine("area complete");
        }

        /// <summary>
        /// Only renames the room; the game moves the player into the new room and loads its
        /// entities, while here the old entities stay.
        /// </summary>
        public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType)
        {
            this.Session.Level = nextLevel;
            Console.WriteLine("teleport to " + nextLevel);
        }

        public IEnumerator ZoomTo(Vector2 screenSpaceFocusPoint, float zoom, float duration)
        {
            this.ZoomFocusPoint = screenSpaceFocusPoint;
            float from = this.Zoom;
            for (float p = 0f; p < 1f; p += Engine.DeltaTime / duration)
            {
                this.Zoom = from + (zoom - from) * p;
                yield return null;
            }
            this.Zoom = zoom;
        }

        public IEnumerator ZoomBack(float duration) => this.ZoomTo(this.ZoomFocusPoint, 1f, duration);
    }
}
