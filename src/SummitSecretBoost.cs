/*
 * Runs a dialogue cutscene that holds the player at the spot where it began, while dialogue
 * triggers zoom the camera in and back out. OnBegin records the player's position and starts
 * Cutscene. Cutscene locks the player's state machine and starts LockMaddyHeight beside the
 * textbox. That coroutine rewrites the player's position every frame until the shared spin flag is
 * cleared, either by the third dialogue trigger or by OnEnd.
 */
using Monocle;
using System;
using System.Collections.Generic;
using System.Collections;
using Celeste.Mod.ZalrotrasDSides;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using System.Runtime.Remoting.Messaging;
using static Celeste.Textbox;

namespace Celeste.Mod.ZalrotrasDSides
{
    internal class SummitSecretBoost : CutsceneEntity
    {
        /// <summary>
        /// Shared between LockMaddyHeight's loop and the methods that stop it; once it is false,
        /// the pin coroutine finishes on its next frame.
        /// </summary>
        private bool spin = true;

        private Vector2 initialPosition = Vector2.Zero;

        public SummitSecretBoost(bool fadeInOnSkip = true, bool endingChapterAfter = false) : base(fadeInOnSkip, endingChapterAfter)
        {
        }

        public override void OnBegin(Level level)
        {
            var p = level.Tracker.GetEntity<Player>();
            // Captured before the coroutine starts, so the pin loop has a fixed target.
            initialPosition = p.Position;
            Add(new Coroutine(this.Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            Player player = base.Level.Tracker.GetEntity<Player>();
            player.StateMachine.Locked = true;
            player.ForceCameraUpdate = true;

            base.Add(new Coroutine(LockMaddyHeight(player)));

            // The three functions are dialogue triggers indexed 0, 1 and 2 in the order listed, so
            // the trigger numbers in the dialog entry must follow this order.
            yield return Textbox.Say("zalrotra_dsides_summit_secret_boost", new Func<IEnumerator>[]
            {
                ZoomIn,
                ResetZoom,
                UnlockMaddyHeight
            });

            base.EndCutscene(level, true);
        }

        public IEnumerator LockMaddyHeight(Player p)
        {
            while (spin)
            {
                p.Position = initialPosition;
                yield return null;
            }
            yield return 0;
        }

        public IEnumerator UnlockMaddyHeight()
        {
            spin = false;
            return null;
        }

        public IEnumerator ZoomIn()
        {
            var player = base.Level.Tracker.GetEntity<Player>();
            yield return base.Level.ZoomTo(player.Position - base.Level.Camera.Position + new Vector2(0f, -3f), 2f, 0.5f);
        }

        public IEnumerator ResetZoom()
        {
            yield return base.Level.ZoomBack(1.2f);
        }

        public override void OnEnd(Level level)
        {
            var p = level.Tracker.GetEntity<Player>();
            spin = false;
            p.StateMachine.Locked = false;
            p.ForceCameraUpdate = false;
            if (base.WasSkipped)
            {
                // On skip, the camera jumps straight to the player's camera target instead of
                // easing there.
                level.Camera.Position = p.CameraTarget;
            }
        }
    }
}
