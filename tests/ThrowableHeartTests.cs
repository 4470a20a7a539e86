/*
 * Checks the mod's throwable heart: picking it up and throwing it, bouncing its thrower,
 * rebounding off walls and ceilings, springs and seekers. Each test picks the heart up through the
 * shared script line, then reads its Holdable component's speed, its tags and the printed sound
 * lines.
 */
using Celeste;
using Example;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using Xunit;

namespace Tests
{
    public class ThrowableHeartTests
    {
        // The player stands where it can pick the heart up without touching its body.
        private const string Heart = "ZalrotrasDSides/ZalrotrasDSidesThrowableHeart 120 100\n@1 move 130 112\n@2 pickup\n";

        [Fact]
        public void PickedUpItIsCarriedAndThrownWithALift()
        {
            Host host = Play.Start(Heart);
            // After the pickup at frame 2 the heart is held and motionless and carries the
            // Persistent tag.
            host.Play(4);
            Holdable hold = Play.Hold(host);
            Assert.True(hold.IsHeld);
            Assert.Equal(new Vector2(0f, 0f), hold.SpeedGetter());
            Assert.Equal(Tags.Persistent, hold.Entity.Tag & Tags.Persistent);
            hold.Release(new Vector2(1f, 0f));
            // Releasing with force (1, 0) gives speed (160, -64): 1 × 160 sideways and an upward
            // lift. The release also drops the Persistent tag.
            Assert.Equal(new Vector2(160f, -64f), hold.SpeedGetter());
            Assert.Equal(0, hold.Entity.Tag & Tags.Persistent);
        }

        [Fact]
        public void ItBouncesItsThrowerOnlyAfterATenthOfASecond()
        {
            // The throw with no force and the move onto the heart both happen at frame 3. No
            // bounce sound is heard by frame 8, one is heard by frame 12, and the player has been
            // moved off y = 105.
            Host host = Play.Start(Heart + "@3 throw 0 0\n@3 move 130 105");
            host.Play(8);
            Assert.Equal(0, Play.Lines("sound event:/game/general/crystalheart_bounce"));
            host.Play(4);
            Assert.Equal(1, Play.Lines("sound event:/game/general/crystalheart_bounce"));
            Assert.NotEqual(105f, host.Level.Tracker.GetEntity<Player>().Y);
        }

        [Fact]
        public void ThrownAtAWallItReboundsAtACeilingItStopsAndThenItFallsToTheFloor()
        {
            // A wall at x 150 to 158 and a ceiling at y 79 to 89 box the thrown heart. It must
            // reach x = 146 and come back from there, rise no higher than y = 94 and settle at y =
            // 163 above the floor at 168, with one bounce sound for the wall and one for the
            // ceiling.
            Host host = Play.Start(Heart + "solid 150 60 width=8 height=60\nsolid 100 79 width=50 height=10\n@3 throw 1 0");
            host.Play(4);
            Holdable hold = Play.Hold(host);
            float right = 0f;
            float top = 100f;
            for (int frame = 0; frame < 90; frame++)
            {
                host.Play(1);
                right = Math.Max(right, hold.Entity.X);
                top = Math.Min(top, hold.Entity.Y);
            }
            Assert.Equal(146f, right);
            Assert.True(hold.Entity.X < right);
            Assert.Equal(94f, top);
            Assert.Equal(163f, hold.Entity.Y);
            Assert.InRange(hold.SpeedGetter().Y, 0f, 30f);
            Assert.Equal(2, Play.Lines("sound event:/game/general/crystalheart_bounce"));
        }

        /// <summary>
        /// Each row gives the spring, the release force and the speed expected afterwards.
        /// </summary>
        [Theory]
        [InlineData(Spring.Orientations.Floor, 0.5f, 0.5f, 40f, -160f)]
        [InlineData(Spring.Orientations.Floor, 0.5f, -0.5f, 80f, -80f)]
        [InlineData(Spring.Orientations.WallLeft, -0.5f, 0.5f, 220f, -80f)]
        [InlineData(Spring.Orientations.WallLeft, 0.5f, 0.5f, 80f, 80f)]
        [InlineData(Spring.Orientations.WallRight, 0.5f, 0.5f, -220f, -80f)]
        [InlineData(Spring.Orientations.WallRight, -0.5f, 0.5f, -80f, 80f)]
        public void SpringsLaunchItUnlessItMovesAwayOrIsHeld(Spring.Orientations orientation, float forceX, float forceY, float speedX, float speedY)
        {
            Host host = Play.Start(Heart);
            host.Play(4);
            Holdable hold = Play.Hold(host);
            Spring spring = new Spring(hold.Entity.Position, orientation);
            // While the heart is held, a spring does not launch it.
            Assert.False(hold.HitSpring(spring));
            hold.Release(new Vector2(forceX, forceY));
            // A launch is expected exactly when the x speed differs from forceX × 160, the
            // release's own x speed. For example, the second row gives 0.5 × 160 = 80, which
            // equals the expected 80: the heart is moving up away from a floor spring, so it keeps
            // its speed of (80, -80).
            Assert.Equal(speedX != forceX * 160f, hold.HitSpring(spring));
            Assert.Equal(new Vector2(speedX, speedY), hold.SpeedGetter());
        }

        [Fact]
        public void ASeekerKillsThePlayerAndStopsALooseHeart()
        {
            // The heart is thrown right toward a seeker at (160, 96). Within 15 frames the player
            // is dead and the loose heart has stopped dead.
            Host host = Play.Start(Heart + "@3 throw 1 0\nseeker 160 96");
            host.Play(15);
            Assert.True(host.Level.Tracker.GetEntity<Player>().Dead);
            Assert.Equal(new Vector2(0f, 0f), Play.Hold(host).SpeedGetter());
        }
    }
}
