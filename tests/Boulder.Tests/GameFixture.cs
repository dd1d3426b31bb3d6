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

        #region Helpers that take the game somewhere
        /// <summary>
        /// Steps frames until the menu's selection can move again (its 0.2 s slide), after each
        /// tap of Down.
        /// </summary>
        public void MenuDown(int times)
        {
            for (int i = 0; i < times; i++)
            {
                Tap(Keys.Down);
                Frames(12);
            }
        }

        /// <summary>
        /// From any state to the main menu over the title. The first test to get here claims the
        /// pad with A, as a player does; later ones drop the level as MAIN MENU ? YES does.
        /// </summary>
        public void ToMainMenu()
        {
            ReleaseAll();
            if (!Get(() => Statics.input.PadIndexFound))
            {
                Tap(Keys.A);
                Assert.True(Get(() => Statics.input.PadIndexFound), "key A did not claim the pad");
            }
            else
            {
                Do(() =>
                {
                    CloseEverything();
                    if (Level.Instance == null)
                    {
                        Menus.MainMenu.Enable();
                    }
                    else
                    {
                        Menus.deferredMainMenu = true;
                        Main.fadeToBlackChange.Shown = true;
                    }
                });
            }
            Assert.True(FramesUntil(() => Level.Instance == null && Menus.MainMenu.Transition.Transition == 1f && Main.fadeToBlackChange.Transition == 0f, 600), "the main menu did not open");
        }

        /// <summary>
        /// From any state to a fresh load of level number, with gameplay running. It loads as
        /// Menus does once the screen is black, but without the fades: the tests of LEVEL CHOICE,
        /// NEXT LEVEL and RESTART take those.
        /// </summary>
        public void StartLevel(int number)
        {
            if (!Get(() => Statics.input.PadIndexFound)) ToMainMenu();
            ReleaseAll();
            Do(() =>
            {
                CloseEverything();
                Main.fadeToBlackChange.ForceResetWithoutTransition(false);
                Main.loadBarChange.ForceResetWithoutTransition(false);
                Menus.deferredLoadAndStartLevel = -1;
            });
            // The game starts one load per menu action, behind a black screen: a load begun by an
            // earlier test (restart, next level, level choice) ends before this one starts.
            Assert.True(FramesUntil(() => { Thread load = LoadThread(); return load == null || !load.IsAlive; }, 2000), "an earlier load did not end");
            Do(() =>
            {
                // The title may have opened its menu while that load ended.
                CloseEverything();
                Level.LoadData(number);
                new Level();
            });
            Assert.True(FramesUntil(() => Level.Instance != null && Level.Instance.Loaded && Level.Instance.LevelNumber == number
                && Main.fadeToBlackChange.Transition == 0f && Statics.UpdateGameplay, 2000), "level " + number + " did not start");
            // One frame of play, so the camera is on the player.
            Frames(1);
        }

        /// <summary>
        /// Runs on the game thread holding every cell-update worker's lock, as Menus does to drop
        /// a level, so a test can change cells without racing the workers.
        /// </summary>
        public void Locked(Action action)
        {
            Do(() =>
            {
                foreach (object o in Level.UpdateThread.Locks_LevelInstance) Monitor.Enter(o);
                try { action(); }
                finally { foreach (object o in Level.UpdateThread.Locks_LevelInstance) Monitor.Exit(o); }
            });
        }

        private static readonly System.Reflection.FieldInfo levelLoadThread = typeof(Level).GetField("loadThread", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo managedThreadThread = typeof(Maximinus.Threading.ManagedThread).GetField("thread", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        // The thread of the level's latest load, which ends once that load has finished.
        private static Thread LoadThread()
        {
            return ThreadOf(levelLoadThread.GetValue(null));
        }

        // The system thread under a ManagedThread, or null for none.
        internal static Thread ThreadOf(object managed)
        {
            return managed == null ? null : (Thread)managedThreadThread.GetValue(managed);
        }

        // Keys left down by a failed test would fire their releases into the next one.
        private void ReleaseAll()
        {
            Do(() => held.Clear());
            Frames(2);
        }

        private static void CloseEverything()
        {
            foreach (Menus m in new[] { Menus.Pause, Menus.ConfirmQuit, Menus.ConfirmRestartLevel, Menus.ConfirmMainMenu, Menus.MainMenu, Menus.EndLevel, Menus.EndLastLevel, Menus.ChooseLevel, Menus.Credits })
                m.Transition.ForceResetWithoutTransition(false);
            Map.Instance.ForceResetWithoutTransition(false);
            Shop.Instance.ForceResetWithoutTransition(false);
            GUI.ToolList.Instance.ForceResetWithoutTransition(false);
            Menus.deferredRestartLevel = Menus.deferredMainMenu = Menus.DontResetMoneyAndTools = false;
        }
        #endregion

        public void Dispose()
        {
            work.CompleteAdding();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
