/*
 * Checks the mod's heart entity in the played room. Dashing into it collects it, while walking
 * into it bounces the player. The death count picks which get sound plays. A golden berry can send
 * the player to a gold room, and an end-level heart shows a poem. Outcomes are read from SaveData,
 * the session, the level and the lines printed to the captured console.
 */
using Celeste;
using Example;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace Tests
{
    public class HeartTests
    {
        /// <summary>
        /// The heart at (200, 150); tests append its options, such as endLevel=true, before the
        /// newline.
        /// </summary>
        private const string Heart = "ZalrotrasDSides/ZalrotrasDSidesHeart 200 150 ";

        [Fact]
        public void DashingIntoTheHeartCollectsItAndCompletesTheArea()
        {
            // Dash at frame 5 toward the heart, confirm at frame 200. After 180 frames the heart
            // is saved but the level is still running; by frame 480 it has ended, with the golden
            // berry counted once and the music stopped once.
            Host host = Play.Start("goldenBerry 100 150\n" + Heart + "endLevel=true\n@5 dash 200 160\n@200 confirm");
            host.Play(180);
            Assert.Single(SaveData.Instance.HeartGems);
            Assert.False(host.Level.Ended);
            host.Play(300);
            Assert.True(host.Level.Ended);
            Assert.Equal(1, Play.Lines("strawberry collected"));
            Assert.Equal(1, Play.Lines("music stopped"));
        }

        [Fact]
        public void TouchingTheHeartWithoutADashBouncesThePlayer()
        {
            // A plain move onto the heart must not leave the player at the target point, must play
            // the bounce sound once and must neither register the heart nor add an absorb orb.
            Host host = Play.Start(Heart + "\n@5 move 210 156");
            host.Play(30);
            Assert.NotEqual(new Vector2(210f, 156f), host.Level.Tracker.GetEntity<Player>().Position);
            Assert.Equal(1, Play.Lines("sound event:/game/general/crystalheart_bounce"));
            Assert.Equal(0, Play.Lines("heart registered") + Play.Lines("added AbsorbOrb"));
        }

        /// <summary>
        /// Nine deaths still give red and ten give blue, so the red-to-blue step lies between 9 and
        /// 10; zero deaths gives gold.
        /// </summary>
        [Theory]
        [InlineData(0, "gold")]
        [InlineData(9, "red")]
        [InlineData(10, "blue")]
        public void TheTierComesFromTheDeaths(int deaths, string tier)
        {
            Host host = Play.Start(Heart + "\n@5 dash 200 160");
            host.Level.Session.Deaths = deaths;
            host.Play(10);
            Assert.Equal(1, Play.Lines("sound event:/game/general/crystalheart_" + tier + "_get"));
        }

        [Fact]
        public void AGoldenBerryTakesThePlayerToTheGoldRoomUnlessGrabIsPressed()
        {
            // The script ends at "@200 ", so appending "confirm" or "grab" picks the choice made
            // at frame 200.
            string map = "goldenBerry 100 150\ncassetteBlockManager 0 0\n" + Heart + "teleportOnGold=true\n@5 dash 200 160\n@200 ";
            // Confirming moves the session to room gold00, removes the cassette block manager and
            // leaves the level neither frozen nor ended, with the time rate back at 1.
            Host host = Play.Start(map + "confirm");
            host.Play(300);
            Assert.Equal("gold00", host.Level.Session.Level);
            Assert.Null(host.Level.Tracker.GetEntity<CassetteBlockManager>());
            Assert.False(host.Level.Frozen || host.Level.Ended);
            Assert.Equal(1f, Engine.TimeRate);

            // Without a cassette manager in the room, the teleport must still happen.
            host = Play.Start(map.Replace("cassetteBlockManager 0 0\n", "") + "confirm");
            host.Play(300);
            Assert.Equal("gold00", host.Level.Session.Level);

            // Grab instead ends the level, saves gold00 as the checkpoint and keeps the session in
            // a-01.
            host = Play.Start(map + "grab");
            host.Play(500);
            Assert.True(host.Level.Ended);
            Assert.Equal("gold00", SaveData.Instance.Checkpoint);
            Assert.Equal("a-01", host.Level.Session.Level);
        }

        [Fact]
        public void AnEndLevelHeartWithNoPoemOfItsOwnShowsTheChaptersPoem()
        {
            // The {n} in the entry leaves nothing in the printed line, hence the double space in
            // "poem Up  we go".
            Dialog.Language["poem_zd"] = "Up {n} we go";
            Host host = Play.Start(Heart + "endLevel=true\n@5 dash 200 160");
            // Set after Start, because Start resets the chapter's PoemID to null.
            AreaData.Areas[0].Mode[0].PoemID = "zd";
            host.Play(200);
            Assert.Equal(1, Play.Lines("poem Up  we go"));
            Assert.Equal(new[] { "zd" }, SaveData.Instance.Poem);

            // Without endLevel=true the same heart prints no poem, even with the chapter poem set.
            host = Play.Start(Heart + "\n@5 dash 200 160");
            AreaData.Areas[0].Mode[0].PoemID = "zd";
            host.Play(200);
            Assert.Equal(0, Play.Lines("poem"));
        }
    }
}
