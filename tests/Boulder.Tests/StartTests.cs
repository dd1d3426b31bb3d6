/*
 * Checks the title screen flow and saved progress. It covers claiming the pad, the credits, the
 * quit confirmation, the store button in trial mode, and how Progression saves and loads the
 * number of unlocked levels. Progress lives in save-data/save.dat under the fixture's save folder.
 * A save is written after Save returns, so tests wait frames for the file to appear. In trial mode
 * Save raises the count only in memory. Tests that turn trial off restore it to true in finally,
 * since the other tests expect trial.
 */
using System;
using System.IO;
using Boulder;
using Maximinus;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game) { this.game = game; }

        private string SaveFile { get { return Path.Combine(game.SaveFolder, "save-data", "save.dat"); } }

        /// <summary>
        /// Whichever test runs first has ToMainMenu claim the pad, and this test checks the claim
        /// succeeded and that content loading has finished.
        /// </summary>
        [Fact]
        public void ClaimingThePadOpensTheMainMenu()
        {
            // Whichever test comes first claims the pad in ToMainMenu, under its assertions.
            game.ToMainMenu();
            Assert.True(game.Get(() => Statics.input.PadIndexFound));
            Assert.True(game.Get(() => Menus.MainMenu.Transition.Shown && MaximinusGame.ContentLoadFinished));
        }

        [Fact]
        public void CreditsOpenAndBReturnsToTheMainMenu()
        {
            game.ToMainMenu();
            // Credits is the second row of the main menu.
            game.MenuDown(1);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Menus.Credits.Transition.Transition == 1f && !Menus.MainMenu.Transition.Shown, 120));
            game.Tap(Keys.B);
            Assert.True(game.FramesUntil(() => !Menus.Credits.Transition.Shown && Menus.MainMenu.Transition.Transition == 1f, 120), "B left no menu open");
        }

        [Fact]
        public void BackAsksToQuitAndNoReturnsToTheMainMenu()
        {
            game.ToMainMenu();
            game.Tap(Keys.Escape);
            Assert.True(game.FramesUntil(() => Menus.ConfirmQuit.Transition.Transition == 1f && !Menus.MainMenu.Transition.Shown, 120));
            // YES would end the shared game; NO is the second row.
            game.MenuDown(1);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => !Menus.ConfirmQuit.Transition.Shown && Menus.MainMenu.Transition.Transition == 1f, 120), "NO left no menu open");
        }

        [Fact]
        public void UnpaidStoreShowsUnlockAndYBuysNothing()
        {
            game.ToMainMenu();
            Assert.True(game.FramesUntil(() => Menus.PurchaseButtonMainMenu.Shown, 60));
            // Console output is captured around the Y tap so the store message can be checked;
            // finally restores the real writer even if the tap throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { game.Tap(Keys.Y); }
            finally { Console.SetOut(console); }
            Assert.Contains("store is not available", output.ToString());
            Assert.True(Trial.IsTrial);
            Assert.True(game.Get(() => Menus.PurchaseButtonMainMenu.Shown && Menus.MainMenu.Transition.Shown));
        }

        [Fact]
        public void ProgressWithoutASaveIsZero()
        {
            if (File.Exists(SaveFile)) File.Delete(SaveFile);
            // Setting -1 first shows that Load itself wrote the 0 when no file exists.
            Progression.NumberOfUnlockedLevels = -1;
            Progression.Load();
            Assert.Equal(0, Progression.NumberOfUnlockedLevels);
        }

        [Fact]
        public void ProgressIsWrittenOnlyOutsideTrialAndReadBack()
        {
            Progression.NumberOfUnlockedLevels = 0;
            Trial.IsTrial = false;
            try
            {
                // Saving level index 2 unlocks three levels, the index plus one.
                Progression.Save(2);
                Assert.Equal(3, Progression.NumberOfUnlockedLevels);
                Assert.True(game.FramesUntil(() => File.Exists(SaveFile), 300), "no save written");
                // An older level never lowers progress.
                Progression.Save(0);
                Assert.Equal(3, Progression.NumberOfUnlockedLevels);
            }
            finally { Trial.IsTrial = true; }
            // With trial back on, Save still raises the count in memory to 6, but after 30 frames
            // the file must still hold the single byte 3.
            Progression.Save(5);
            Assert.Equal(6, Progression.NumberOfUnlockedLevels);
            game.Frames(30);
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(SaveFile));
            Progression.NumberOfUnlockedLevels = -1;
            // Load reads the stored 3 back over the in-memory -1.
            Progression.Load();
            Assert.Equal(3, Progression.NumberOfUnlockedLevels);
            File.Delete(SaveFile);
        }

        [Fact]
        public void AFailedSaveEndsItsThreadAndTheNextUnlockIsWritten()
        {
            // Reads the private static _thread field so the test can watch the save's worker end.
            System.Reflection.FieldInfo saveThread = typeof(Progression).GetField("_thread", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            Progression.NumberOfUnlockedLevels = 0;
            Trial.IsTrial = false;
            try
            {
                // A folder where the save file goes makes the write fail.
                Directory.CreateDirectory(SaveFile);
                Progression.Save(1);
                object first = saveThread.GetValue(null);
                // The failed save must not leave its thread running.
                Assert.True(game.FramesUntil(() => !GameFixture.ThreadOf(first).IsAlive, 300), "the failed save's thread lives on");
                Directory.Delete(SaveFile);
                Progression.Save(3);
                Assert.True(game.FramesUntil(() => File.Exists(SaveFile), 300), "no save after a failed one");
                // The later save must still write its count, 4 for level index 3, after the
                // failure.
                Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(SaveFile));
            }
            finally
            {
                Trial.IsTrial = true;
                // Cleanup clears the blocking folder, the save file and its .tmp companion so
                // later tests start without a save.
                if (Directory.Exists(SaveFile)) Directory.Delete(SaveFile);
                File.Delete(SaveFile);
                File.Delete(SaveFile + ".tmp");
            }
        }
    }
}
