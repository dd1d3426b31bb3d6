using System;
using System.IO;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// The engine stand-in's rules that the menus, doors, animations and saves rest on.
    /// </summary>
    [Collection("Game")]
    public class EngineTests
    {
        private readonly GameFixture game;

        public EngineTests(GameFixture game) { this.game = game; }

        private static GameTime At(double seconds, double elapsed = 1.0 / 60)
        {
            return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(elapsed));
        }

        private class Counted : ObjDrawUpdateWithTransition
        {
            public int ShownCalls, HideCalls;
            public Counted() : base(0.5f, false, false, false) { }
            protected override void OnShown() { ShownCalls++; }
            protected override void OnHide() { HideCalls++; }
        }

        [Fact]
        public void TransitionMovesTowardShownAtItsRateAndCallsBackOnChangeOnly()
        {
            Counted t = new Counted();
            GameTime step = At(0, 0.125);
            t.Update(step);
            Assert.Equal(0f, t.Transition);
            t.Shown = true;
            t.Shown = true;
            t.Update(step);
            Assert.Equal(0.25f, t.Transition, 4);
            for (int i = 0; i < 4; i++) t.Update(step);
            Assert.Equal(1f, t.Transition);
            t.Shown = false;
            t.Update(step);
            Assert.Equal(0.75f, t.Transition, 4);
            t.ForceResetWithoutTransition(true);
            Assert.True(t.Shown);
            Assert.Equal(1f, t.Transition);
            Assert.Equal(1, t.ShownCalls);
            Assert.Equal(1, t.HideCalls);
        }

        [Fact]
        public void TimerRunsOnGameTimeAndStops()
        {
            Maximinus.Timer timer = new Maximinus.Timer(true);
            Assert.False(timer.Started);
            Assert.False(timer.IsFinished(At(100)));
            Assert.Equal(0, timer.ElapsedRatio(At(100)));
            timer.Reset(At(10), 2);
            Assert.Equal(0.5, timer.ElapsedRatio(At(11)), 4);
            Assert.False(timer.IsFinished(At(11.9)));
            Assert.True(timer.IsFinished(At(12)));
            Assert.Equal(1, timer.ElapsedRatio(At(20)));
            timer.Stop();
            Assert.False(timer.IsFinished(At(20)));
            Assert.Equal(0f, Maximinus.Timer.Ratio(At(3), 4, 2));
            Assert.Equal(0.5f, Maximinus.Timer.Ratio(At(5), 4, 2), 4);
        }

        [Fact]
        public void AnimationStepsOncePerFrameByTimeAndSpeedAndFinishes()
        {
            Animation2DPlayer player = default(Animation2DPlayer);
            Animation2D once = null, loop = null;
            GameTime tick = At(0, 0.125);
            // Each draw is on a new game frame; the second draw in the same frame must not advance.
            Action<float, bool> draw = (speed, twice) =>
            {
                game.Frames(1);
                game.Do(() =>
                {
                    SpriteBatch batch = MaximinusGame.Draw2D.SpriteBatch;
                    batch.Begin();
                    player.Draw(tick, batch, Vector2.Zero, null, speed, 0f, SpriteEffects.None, 0f, Color.White);
                    if (twice) player.Draw(tick, batch, Vector2.Zero, null, speed, 0f, SpriteEffects.None, 0f, Color.White);
                    batch.End();
                });
            };
            game.Do(() =>
            {
                Layer[] layers = { new Layer(MaximinusGame.Draw2D.BlankTex), new Layer(MaximinusGame.Draw2D.BlankTex), new Layer(MaximinusGame.Draw2D.BlankTex) };
                once = new Animation2D(layers, 0.125f, false);
                loop = new Animation2D(layers, 0.125f, true);
            });
            player.PlayAnimation(once);
            draw(1f, true);
            Assert.Equal(1, player.FrameIndex);
            draw(0f, false);
            Assert.Equal(1, player.FrameIndex);
            draw(1f, false);
            Assert.False(player.IsFinished);
            draw(1f, false);
            Assert.True(player.IsFinished);
            Assert.Equal(2, player.FrameIndex);

            player.PlayAnimation(loop);
            for (int i = 0; i < 4; i++) draw(1f, false);
            Assert.Equal(1, player.FrameIndex);
            Assert.False(player.IsFinished);
            player.PlayAnimation(loop);
            Assert.Equal(4, player.TotalFramesPlayed);
            player.ReplayAnimation(loop);
            Assert.Equal(0, player.TotalFramesPlayed);
        }

        [Fact]
        public void StorageReadsBackWhatItSavedAndThrowsWithoutASave()
        {
            Storage.Initialize("engine-test");
            try
            {
                int size;
                Assert.ThrowsAny<IOException>(() => Storage.Load(1, out size));
                Storage.Save(new byte[] { 7, 9 });
                Assert.Equal(new byte[] { 7, 9 }, Storage.Load(2, out size));
                Assert.Equal(2, size);
                Assert.Throws<InvalidDataException>(() => Storage.Load(3, out size));
                Assert.True(File.Exists(Path.Combine(game.SaveFolder, "engine-test", "save.dat")));
            }
            finally { Storage.Initialize("save-data"); }
        }
    }
}
