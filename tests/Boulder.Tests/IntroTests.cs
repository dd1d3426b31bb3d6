using System;
using System.Collections.Generic;
using Boulder;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// The intro level LINTRO: the player starts in the office at row 18, the phone hangs at
    /// (36.5, 18.5), the vertical track runs down column 22 from row 17 to 84 and the horizontal
    /// one along row 84 from column 29 to 47; the player watches the miners' tunnel from the
    /// platform at (51, 89).
    /// </summary>
    [Collection("Game")]
    public class IntroTests
    {
        private readonly GameFixture game;

        public IntroTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// PLAY with nothing unlocked, as from a fresh save; progress is put back afterwards.
        /// </summary>
        private void PlayIntro(Action test)
        {
            game.ToMainMenu();
            int saved = Progression.NumberOfUnlockedLevels;
            Progression.NumberOfUnlockedLevels = 0;
            try
            {
                game.Tap(Keys.A);
                Assert.True(game.FramesUntil(() => Level.IsIntro && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f && Statics.UpdateGameplay, 2000), "PLAY did not start the intro");
                test();
            }
            finally { Progression.NumberOfUnlockedLevels = saved; }
        }

        private static void Teleport(int x, int y)
        {
            Statics.mainChar.PositionChangeTeleport = CameraBoulder.Instance.LevelPosToWorldPos(new Point(x, y)) + new Vector2(15, 16);
        }

        [Fact]
        public void IntroPlaysThroughByItselfIntoLevelZeroLeavingProgressAlone()
        {
            PlayIntro(() =>
            {
                game.Frames(2);
                Assert.True(game.Get(() => GUI.Instance.uiBoxSkipIntro.Shown), "no SKIP box");
                // Two minutes of play; the zombies walk on the level's worker threads, which the
                // per-frame sleep lets keep pace.
                Assert.True(game.FramesUntil(() => Intro.AllFinished, 7200, 6), "the intro did not finish");
                Assert.True(game.Get(() => Intro.phoneDialogFinished && Intro.cabin1Finished && Intro.cabin2Finished && Intro.moveToPlatform1Finished && Intro.V2RunAway && Intro.fallFinished));
                Assert.True(game.FramesUntil(() => Level.Instance.LevelNumber == 0 && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f, 2000), "level 0 did not start");
                Assert.Equal(0, Progression.NumberOfUnlockedLevels);
            });
        }

        [Fact]
        public void BSkipsTheIntroToLevelZero()
        {
            PlayIntro(() =>
            {
                game.Tap(Keys.B);
                Assert.Equal(0, game.Get(() => Menus.deferredLoadAndStartLevel));
                Assert.True(game.FramesUntil(() => Level.Instance.LevelNumber == 0 && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f, 2000), "level 0 did not start");
                Assert.Equal(0, Progression.NumberOfUnlockedLevels);
            });
        }

        [Fact]
        public void ResetLinksEachTrackBothWaysEndToEnd()
        {
            PlayIntro(() => game.Do(() =>
            {
                var down = new List<Point>();
                for (int y = 17; y <= 84; y++) down.Add(new Point(22, y));
                var right = new List<Point>();
                for (int x = 29; x <= 47; x++) right.Add(new Point(x, 84));
                foreach (List<Point> track in new[] { down, right })
                {
                    Cell first = Level.Instance.GetCell(track[0]), last = Level.Instance.GetCell(track[track.Count - 1]);
                    Assert.Equal(track, Walk(first, c => c.ElevatorCellNext));
                    track.Reverse();
                    Assert.Equal(track, Walk(last, c => c.ElevatorCellPrevious));
                }
            }));
        }

        private static List<Point> Walk(Cell from, Func<Cell, Cell> step)
        {
            var cells = new List<Point>();
            for (Cell c = from; c != null && cells.Count < 200; c = step(c)) cells.Add(c.RealPosInLevel);
            return cells;
        }

        [Fact]
        public void DialogShowsEachLineInTurnOnceTheLastHasFaded()
        {
            PlayIntro(() =>
            {
                // Beside the phone the ringing stops and the call starts; it is taken on from its
                // last but one line, as each step from line to line is the same.
                game.Do(() => Teleport(37, 18));
                Assert.True(game.FramesUntil(() => !Intro.PhoneRinging, 10));
                int first = Intro.PhoneDialogs.Length - 2;
                game.Do(() => Intro.PhoneDialogStatus = first);
                var seen = new List<int>();
                int shownFrames = 0;
                float transition = 0f;
                for (int frame = 0; frame < 600; frame++)
                {
                    var (finished, status, now) = game.Get(() => (Intro.phoneDialogFinished, Intro.PhoneDialogStatus, Intro.PhoneDialogChange.Transition));
                    if (finished) break;
                    if (seen.Count == 0 || seen[seen.Count - 1] != status)
                    {
                        if (seen.Count > 0)
                        {
                            // The new line may have been started on the frame the last one reached 0.
                            Assert.True(transition == 0f || now == 0f, "line " + status + " came before the last had faded");
                            Assert.True(shownFrames >= 60, "a line was fully shown only " + shownFrames + " frames");
                        }
                        seen.Add(status);
                        shownFrames = 0;
                    }
                    if (now == 1f) shownFrames++;
                    transition = now;
                    game.Frames(1);
                }
                Assert.Equal(new[] { first, first + 1 }, seen);
                Assert.True(game.Get(() => Intro.phoneDialogFinished && Intro.PhoneDialogChange.Transition == 0f), "the call did not end after the last line faded");
                Assert.True(shownFrames >= 60, "the last line was fully shown only " + shownFrames + " frames");
            });
        }

        [Fact]
        public void RunAwayStartsWhenAZombieReachesColumn51()
        {
            PlayIntro(() =>
            {
                // Straight to the watching stage, on the platform above the miners' tunnel.
                game.Do(() =>
                {
                    Intro.PhoneRinging = false;
                    Intro.phoneDialogFinished = Intro.elevator1Reached = Intro.cabin1CloseEnough = Intro.cabin1HoppedInto = Intro.cabin1Finished = true;
                    Intro.cabin1HoppedOutOf = Intro.cabin2Finished = Intro.moveToPlatform1Finished = Intro.V2watchingZombies = true;
                    Teleport(51, 89);
                });
                Assert.True(game.FramesUntil(() => Intro.V2RunAway, 3000), "no run-away");
                game.Locked(() =>
                {
                    int leftmost = int.MaxValue;
                    for (int x = 0; x < Level.Instance.DataSize.X; x++)
                        for (int y = 0; y < Level.Instance.DataSize.Y; y++)
                            if (Level.Instance.GetCell(x, y).AnyZombieAlive(false)) leftmost = Math.Min(leftmost, x);
                    Assert.InRange(leftmost, 50, 51);
                });
            });
        }
    }
}
