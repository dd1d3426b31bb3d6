using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Boulder;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// Exposes Main's own frame (Update then Draw) so tests step it with a fixed 1/60 s clock.
    /// </summary>
    public class SteppedMain : Main
    {
        // Textures made on loading threads wait for the window's thread to run them; Game.Tick
        // does that in the game's own loop, so a stepped frame does it too.
        private static readonly System.Reflection.MethodInfo runUiThreadQueue =
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        private TimeSpan total;

        public void Step()
        {
            runUiThreadQueue.Invoke(null, null);
            TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60);
            total += frame;
            GameTime time = new GameTime(total, frame);
            Update(time);
            Draw(time);
        }
    }

    /// <summary>
    /// One real game for the whole run, in a fresh save folder. The window and its GL context
    /// belong to one thread, so every call on the game runs there.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "boulder-tests-" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread gameThread;
        private SteppedMain game;
        private readonly HashSet<Keys> held = new HashSet<Keys>();

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            Utils.Input.KeyboardSource = () => new KeyboardState(new List<Keys>(held).ToArray());
            gameThread = new Thread(() =>
            {
                foreach (Action a in work.GetConsumingEnumerable()) a();
            }) { IsBackground = true };
            gameThread.Start();
            Do(() =>
            {
                game = new SteppedMain();
                game.RunOneFrame();
            });
            Assert.True(FramesUntil(() => MaximinusGame.ContentLoadFinished, 3000), "content did not load: " + MaximinusGame.ContentLoadString);
        }

        public void Do(Action action)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null) throw new Exception("on the game thread", failure);
        }

        public T Get<T>(Func<T> read)
        {
            T value = default(T);
            Do(() => value = read());
            return value;
        }

        public void Frames(int count)
        {
            Do(() => { for (int i = 0; i < count; i++) game.Step(); });
        }

        /// <summary>
        /// Steps frames until the condition holds, at most maxFrames; a short sleep per frame
        /// lets the level's worker threads (paced at 60 passes a second) keep up.
        /// </summary>
        public bool FramesUntil(Func<bool> condition, int maxFrames, int sleepMs = 2)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Get(condition)) return true;
                Frames(1);
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
            return Get(condition);
        }

        public void Hold(Keys key) { Do(() => held.Add(key)); }
        public void Release(Keys key) { Do(() => held.Remove(key)); }

        /// <summary>
        /// A press and release of one key, a few frames each, as a player taps it.
        /// </summary>
        public void Tap(Keys key)
        {
            Hold(key);
            Frames(3);
            Release(key);
            Frames(3);
        }

        public void Dispose()
        {
            work.CompleteAdding();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
