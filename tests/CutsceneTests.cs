/*
 * Runs the mod's two cutscene events in the one-room level that Play.Start builds from a map
 * script. Each test drives the Host frame by frame and checks several outcomes: whether the player
 * is locked, the level's zoom, the camera, which entities remain and which lines were printed to
 * the captured console.
 */
using Celeste;
using Example;
using Microsoft.Xna.Framework;
using System;
using Xunit;

namespace Tests
{
    public class CutsceneTests
    {
        /// <summary>
        /// A map line placing an event trigger at (90, 152) that names the summit end event; the
        /// other tests add script lines after it.
        /// </summary>
        private const string Summit = "eventTrigger 90 152 event=ZalrotrasDSides/SummitDEndSceneEvent\n";

        [Fact]
        public void TheSummitEventHoldsThePlayerWhileTheLevelZoomsInAndBack()
        {
            Host host = Play.Start(Summit);
            Player player = host.Level.Tracker.GetEntity<Player>();
            float most = 1f;
            host.Play(2);
            // Each frame the player is pushed to x = 50, so finding it back at 100 shows the
            // cutscene is still pinning it. This is expected through frame 102 and from frame 103
            // on no longer.
            for (int frame = 2; frame < 120; frame++)
            {
                player.X = 50f;
                host.Play(1);
                most = Math.Max(most, host.Level.Zoom);
                // Zooming in takes 0.5 s and back 1.2 s: the third trigger comes after them.
                Assert.Equal(frame < 103, player.StateMachine.Locked && player.X == 100f);
            }
            // The highest zoom seen over the whole loop must be exactly 2, and the level must be
            // back at 1 afterwards, with three printed lines starting with "dialog".
            Assert.Equal(2f, most);
            Assert.Equal(1f, host.Level.Zoom);
            Assert.Equal(3, Play.Lines("dialog"));
        }

        [Fact]
        public void SkippingTheSummitEventFreesThePlayerAndSnapsTheCamera()
        {
            // "@10 skip" presses skip at frame 10. Two frames later the player must be unlocked,
            // the camera must sit on the player's target, and a move to x = 50 must stay put.
            Host host = Play.Start(Summit + "@10 skip");
            host.Play(12);
            Player player = host.Level.Tracker.GetEntity<Player>();
            Assert.False(player.StateMachine.Locked);
            Assert.Equal(player.CameraTarget, host.Level.Camera.Position);
            player.X = 50f;
            host.Play(1);
            Assert.Equal(50f, player.X);
        }

        [Fact]
        public void TheFinaleEventPlaysOnceAndLeavesABadelineBoost()
        {
            string trigger = " 152 event=ZalrotrasDSides/FinaleRememberedCutsceneManager\n";
            // The same finale event is placed twice, at x = 90 and at 150. The single added dummy
            // and the single dialog line show that it plays only once.
            Host host = Play.Start("eventTrigger 90" + trigger + "eventTrigger 150" + trigger);
            host.Play(600);
            Player player = host.Level.Tracker.GetEntity<Player>();
            Assert.Equal(new Vector2(168f, 168f), player.Position);
            Assert.Equal(new Vector2(160f, -80f), host.Level.Tracker.GetEntity<BadelineBoost>().Position);
            Assert.Null(host.Level.Tracker.GetEntity<BadelineDummy>());
            Assert.Equal(1, Play.Lines("added BadelineDummy"));
            Assert.Equal(1, Play.Lines("dialog Hey. Remember me?"));
            Assert.True(host.Level.Session.GetFlag("RMCutsceneComplete"));
            Assert.False(player.StateMachine.Locked || player.StateMachine.State != 0);
        }
    }
}
