// The host's part, which the game plays: it loads the mod through everest.yaml, then plays a
// map on the stand-in of the game's API, frame by frame, with the player's timed actions.
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// Map text drives it twice: Level.Load builds the level from the map's lines, and the lines
    /// starting with @ become timed actions that Play runs before the level's update for their
    /// frame.
    /// </summary>
    public class Host
    {
        public readonly Level Level;

        public int Frame;

        private readonly string[][] actions;

        public Host(string map)
        {
            this.Level = Level.Load(map);
            // A line "@30 move 40 8" is kept as {"@30", "move", "40", "8"}; a blank line splits to
            // {""}, which fails StartsWith and is dropped.
            this.actions = map.Split('\n').Select(l => l.Trim().Split(' ')).Where(w => w[0].StartsWith("@")).ToArray();
        }

        public static void Main(string[] args)
        {
            ModLoader.Load("everest.yaml");
            // The map path is the first argument; a second one caps the frames, else 1800 are
            // played.
            new Host(File.ReadAllText(args[0])).Play(args.Length > 1 ? int.Parse(args[1]) : 1800);
        }

        // Stops after that many frames, or when the area completes.
        public void Play(int frames)
        {
            for (; frames > 0 && !this.Level.Ended; frames--, this.Frame++)
            {
                Player player = this.Level.Tracker.GetEntity<Player>();
                // Cleared before each frame's actions, so a press or dash set by an action is seen
                // by that frame's Level.Update only.
                player.DashAttacking = Input.MenuConfirm.Pressed = Input.MenuCancel.Pressed = Input.Grab.Pressed = false;
                foreach (string[] action in this.actions.Where(a => a[0] == "@" + this.Frame))
                {
                    Console.WriteLine("frame " + this.Frame + ": " + string.Join(" ", action.Skip(1)));
                    this.Act(player, action[1], action.Skip(2).Select(float.Parse).ToArray());
                }
                this.Level.Update();
            }
        }

        // A dash lasts its one frame; pickup takes the holdable that the player touches.
        private void Act(Player player, string action, float[] numbers)
        {
            switch (action)
            {
                case "dash":
                    player.DashAttacking = true;
                    // So a dash also sets the position from its two numbers.
                    goto case "move";
                case "move":
                    player.Position = new Vector2(numbers[0], numbers[1]);
                    break;
                case "pickup":
                    // First throws when the player touches no holdable; if several touch, the
                    // first in Level.Entities order is taken.
                    this.Level.Entities.SelectMany(e => e.Components.OfType<Holdable>())
                        .First(h => (h.PickupCollider ?? h.Entity.Collider).Collide(h.Entity.Position, player)).Pickup(player);
                    break;
                case "throw":
                    // Holding is null when nothing is held, so a throw needs an earlier pickup.
                    player.Holding.Release(new Vector2(numbers[0], numbers[1]));
                    break;
                case "confirm":
                    Input.MenuConfirm.Pressed = true;
                    break;
                case "cancel":
                    Input.MenuCancel.Pressed = true;
                    break;
                case "grab":
                    Input.Grab.Pressed = true;
                    break;
                case "skip":
                    this.Level.Tracker.GetEntity<CutsceneEntity>().SkipCutscene();
                    break;
                default:
                    throw new ArgumentException("unknown action " + action);
            }
        }
    }
}
