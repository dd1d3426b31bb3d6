/*
 * Drives play in level 0 with simulated keys and direct edits to level state. It checks mining and
 * its payouts, boulder falls, liquid flow and reactions, deaths by acid, drowning, falling and
 * crushing, the pause menu actions, the exit door and progression, the map, and the HUD hints. The
 * helpers At, Put and Teleport edit cells and the player position in the current Level.Instance.
 * Tests that need a fresh level begin with game.StartLevel(0), so edits from earlier tests do not
 * leak into them. Menu rows are chosen by counting MenuDown presses from the top row.
 */
using System;
using Boulder;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// Play in level 0 (L00): the player starts at (13, 50) in the start room, which spans
    /// x 8..16 and rows 47..50 over an unbreakable floor; the shop door is at x 10.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture game;

        public PlayTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Always reads the current Level.Instance, so it follows reloads and level changes.
        /// </summary>
        private static Cell At(int x, int y) { return Level.Instance.GetCell(x, y); }

        private static void Put(int x, int y, LiquidType type)
        {
            Cell c = At(x, y);
            // Fills all four quarters of the cell with one liquid type. NewLiquids returns the new
            // liquid indexes and writes their count into c.NbLiquids through the out parameter.
            c.LiquidIndexes = DynamicItem.NewLiquids(c, new LiquidType[,] { { type, type }, { type, type } }, out c.NbLiquids);
        }

        private static void Teleport(int x, int y)
        {
            // The player's sprite centre, as Character.Reset places it in a cell.
            Statics.mainChar.PositionChangeTeleport = CameraBoulder.Instance.LevelPosToWorldPos(new Point(x, y)) + new Vector2(15, 18);
        }

        /// <summary>
        /// Enter opens the pause menu. The helper fails the test if the menu is not shown within 30
        /// frames.
        /// </summary>
        private void Pause()
        {
            game.Tap(Keys.Enter);
            Assert.True(game.FramesUntil(() => Menus.Pause.Transition.Shown, 30), "no pause menu");
        }

        [Fact]
        public void MineralsPayMoreTheRarerTheyAre()
        {
            BaseType[] order = { BaseType.Soil, BaseType.Coal, BaseType.Gold, BaseType.DiamondGreen, BaseType.DiamondRed, BaseType.DiamondBlue, BaseType.DiamondViolet };
            Assert.Equal(0, CellMineLogic.MineralValue(BaseType.Soil));
            Assert.Equal(0, CellMineLogic.MineralValue(BaseType.Grass));
            // Each mineral must be worth strictly more than the one before it in order, from Coal
            // up to DiamondViolet.
            for (int i = 1; i < order.Length; i++)
                Assert.True(CellMineLogic.MineralValue(order[i]) > CellMineLogic.MineralValue(order[i - 1]), order[i].ToString());
        }

        [Fact]
        public void PickaxeMinesAheadAboveAndBelowPayingTheMineralAndNotUnbreakable()
        {
            game.StartLevel(0);
            int money = game.Get(() => Statics.mainChar.Money);
            // Each tuple gives the direction key held during the swing, the target cell and the
            // type placed there. Keys.None swings ahead at x 14, beside the player standing at 13.
            var swings = new[]
            {
                (Keys.None, 14, 50, BaseType.Gold),
                (Keys.Up, 13, 49, BaseType.DiamondViolet),
                (Keys.None, 14, 50, BaseType.Unbreakable),
                (Keys.Down, 13, 51, BaseType.Coal),
            };
            foreach (var (key, x, y, type) in swings)
            {
                // The type is written just before the swing, so each swing hits a known type no
                // matter what the previous one left.
                game.Locked(() => At(x, y).BaseType = type);
                if (key != Keys.None) game.Hold(key);
                game.Tap(Keys.X);
                // The whole swing, so the next X starts a new one.
                game.Frames(20);
                if (key != Keys.None) game.Release(key);
                // Any breakable type must turn into Empty, while Unbreakable must still be there
                // after the swing.
                Assert.Equal(type == BaseType.Unbreakable ? type : BaseType.Empty, game.Get(() => At(x, y).BaseType));
                // The expected money adds MineralValue for every swing, including the unbreakable
                // one, so the payout must match that value exactly.
                money += CellMineLogic.MineralValue(type);
                Assert.Equal(money, game.Get(() => Statics.mainChar.Money));
            }
        }

        [Fact]
        public void BouldersFallIntoSpaceSlideOffEachOtherAndCrushThePlayer()
        {
            game.StartLevel(0);
            // Places a new boulder in the top row of the start room (row 47), above the shop door
            // column x 10.
            Action drop = () => game.Locked(() => At(10, 47).SolidIndex = DynamicItem.NewSolid(At(10, 47), SolidType.Boulder, new Point(10, 47)));
            drop();
            // The boulder must reach the floor row 50 within 600 frames and leave its start cell
            // empty.
            Assert.True(game.FramesUntil(() => At(10, 50).SolidIndex != -1, 600), "no fall");
            Assert.Equal(-1, game.Get(() => At(10, 47).SolidIndex));
            drop();
            // The second boulder lands on the first and must slide off to x 9 or x 11; (10, 49)
            // staying empty rules out stacking.
            Assert.True(game.FramesUntil(() => At(9, 50).SolidIndex != -1 || At(11, 50).SolidIndex != -1, 600), "no slide");
            Assert.Equal(-1, game.Get(() => At(10, 49).SolidIndex));

            int deaths = game.Get(() => Level.Instance.DeathCount);
            // A boulder dropped over the player at x 13 must kill them and add exactly one to the
            // death count.
            game.Locked(() => At(13, 47).SolidIndex = DynamicItem.NewSolid(At(13, 47), SolidType.Boulder, new Point(13, 47)));
            Assert.True(game.FramesUntil(() => !Statics.mainChar.Alive, 600), "not crushed");
            Assert.Equal(deaths + 1, game.Get(() => Level.Instance.DeathCount));
        }

        [Fact]
        public void WaterFlowsIntoDugSpaceAndLavaMeetingWaterTurnsToRock()
        {
            game.StartLevel(0);
            // The bottom of the water pocket at rows 30..32 is (7, 32).
            game.Do(() => Level.Instance.MineCell(new Point(7, 33), false, false));
            // The cell dug under the pocket must receive liquid within 600 frames.
            Assert.True(game.FramesUntil(() => At(7, 33).NbLiquids > 0, 600), "water did not flow down");
            game.Locked(() =>
            {
                // Lava at x 10 next to water at x 11 must turn the lava cell into Rocks.
                Put(10, 50, LiquidType.Lava);
                Put(11, 50, LiquidType.Water);
            });
            Assert.True(game.FramesUntil(() => At(10, 50).BaseType == BaseType.Rocks, 600), "lava did not turn to rock");
            // After the reaction, the rock cell must lose all its liquid and its Scale must settle
            // back at 1.
            Assert.True(game.FramesUntil(() => At(10, 50).NbLiquids == 0 && At(10, 50).Scale == 1f, 120));
        }

        [Fact]
        public void AcidBurnsAndAnEmptyO2BarDrownsThePlayer()
        {
            game.StartLevel(0);
            // Acid across x 12..14 covers the player at x 13 and must kill them within 60 frames.
            game.Locked(() => { for (int x = 12; x <= 14; x++) Put(x, 50, LiquidType.Acid); });
            Assert.True(game.FramesUntil(() => !Statics.mainChar.Alive, 60), "acid did not burn");

            // A second fresh level, so the acid death does not affect the drowning check.
            game.StartLevel(0);
            // The whole start room, so the water has nowhere to flow and the player stays under.
            game.Locked(() => { for (int x = 8; x <= 16; x++) for (int y = 47; y <= 50; y++) Put(x, y, LiquidType.Water); });
            Assert.True(game.FramesUntil(() => Statics.mainChar.swimTransition.Shown, 60), "not swimming");
            float o2 = game.Get(() => Statics.mainChar.oxygenRemaining);
            game.Frames(5);
            // Five frames under water must lower the oxygen.
            Assert.True(game.Get(() => Statics.mainChar.oxygenRemaining) < o2, "O2 does not drain");
            // Nearly empties the O2 bar so drowning happens within the 60-frame wait.
            game.Do(() => Statics.mainChar.oxygenRemaining = 0.01f);
            Assert.True(game.FramesUntil(() => !Statics.mainChar.Alive, 60), "did not drown");
        }

        [Fact]
        public void ALongFallKills()
        {
            game.StartLevel(0);
            game.Do(() =>
            {
                // A shaft from row 30 down into the start room, 20 rows of fall.
                for (int y = 30; y <= 46; y++) Level.Instance.MineCell(new Point(16, y), false, false);
                // Puts the player at the top of the shaft, 20 rows above the start room floor at
                // row 50.
                Teleport(16, 30);
            });
            Assert.True(game.FramesUntil(() => !Statics.mainChar.Alive, 240), "survived the fall");
            // The player must have landed on the floor row before dying, so the death comes from
            // the landing.
            Assert.Equal(50, game.Get(() => Statics.mainChar.PosLevel.Y));
        }

        [Fact]
        public void SuicideCountsADeathAndAAfterTryAgainRespawnsAtTheStart()
        {
            game.StartLevel(0);
            Point start = game.Get(() => Statics.mainChar.PosLevel);
            int deaths = game.Get(() => Level.Instance.DeathCount);
            game.Do(() => Teleport(15, 50));
            Pause();
            // The second pause row is the suicide action, and confirming it must kill the player
            // and count one death.
            game.MenuDown(1);
            game.Tap(Keys.A);
            Assert.False(game.Get(() => Statics.mainChar.Alive));
            Assert.Equal(deaths + 1, game.Get(() => Level.Instance.DeathCount));
            // A tap right after death must not respawn the player, because the TRY AGAIN box is
            // not shown yet.
            game.Tap(Keys.A);
            Assert.False(game.Get(() => Statics.mainChar.Alive || GUI.Instance.uiBoxRespawn.Shown));
            Assert.True(game.FramesUntil(() => GUI.Instance.uiBoxRespawn.Shown, 300), "no TRY AGAIN");
            game.Tap(Keys.A);
            Assert.True(game.Get(() => Statics.mainChar.Alive));
            Assert.Equal(start, game.Get(() => Statics.mainChar.PosLevel));
        }

        /// <summary>
        /// Row 3 of the pause menu opens a restart confirmation: NO, the second row, keeps the same
        /// Level object; YES reloads the level from its file.
        /// </summary>
        [Fact]
        public void RestartLevelNoGoesOnAndYesReloadsTheLevel()
        {
            game.StartLevel(0);
            Level first = game.Get(() => Level.Instance);
            game.Do(() => first.MineCell(new Point(2, 2), false, false));
            Pause();
            game.MenuDown(2);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Menus.ConfirmRestartLevel.Transition.Shown, 30));
            game.MenuDown(1);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Statics.UpdateGameplay, 120));
            // The same instance proves NO returned to play without rebuilding the level.
            Assert.Same(first, game.Get(() => Level.Instance));

            Pause();
            game.MenuDown(2);
            game.Tap(Keys.A);
            // The first tap opens the confirmation and the second picks YES, the first row.
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Level.Instance != first && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f, 2000), "not reloaded");
            Assert.Equal(BaseType.Soil, game.Get(() => At(2, 2).BaseType));
        }

        [Fact]
        public void PauseMainMenuYesReturnsToTheTitleMenu()
        {
            game.StartLevel(0);
            Pause();
            game.MenuDown(3);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Menus.ConfirmMainMenu.Transition.Shown, 30));
            // YES, the first row, must clear Level.Instance and bring back the fully shown title
            // menu after the fade.
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Level.Instance == null && Menus.MainMenu.Transition.Transition == 1f && Main.fadeToBlackChange.Transition == 0f, 300));
        }

        /// <summary>
        /// Kills every zombie through its own code, then puts the player on the floor in the
        /// exit door.
        /// </summary>
        private void EnterExitDoor()
        {
            game.Locked(() =>
            {
                // The cast expects every entry in zombieItems to be a ZombieDynItem.
                foreach (DynamicItem z in DynamicItem.zombieItems) ((ZombieDynItem)z).KillExplosion();
            });
            game.Do(() => Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos);
        }

        [Fact]
        public void ExitDoorEndsTheLevelUnlocksTheNextAndNextLevelKeepsMoneyAndTools()
        {
            game.StartLevel(0);
            // Progress is set to 0 so the exit must raise it to exactly 1.
            Progression.NumberOfUnlockedLevels = 0;
            game.Do(() =>
            {
                Statics.mainChar.Money = 1234;
                Tool.ChangeTool(Tool.ID.Parachute);
            });
            EnterExitDoor();
            Assert.True(game.FramesUntil(() => Menus.EndLevel.Transition.Transition == 1f, 120), "no CONGRATULATIONS");
            Assert.Equal(1, Progression.NumberOfUnlockedLevels);
            game.Tap(Keys.A);
            // NEXT LEVEL, the first row, must load level 1 and keep the money and the chosen tool
            // from level 0.
            Assert.True(game.FramesUntil(() => Level.Instance.LevelNumber == 1 && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f, 2000), "next level not loaded");
            Assert.Equal(Tool.ID.Parachute, game.Get(() => Tool.Current.Id));
            Assert.Equal(1234, game.Get(() => Statics.mainChar.Money));
        }

        [Fact]
        public void ExitOfTheLastLevelShowsToBeContinuedAndLeadsToTheMainMenu()
        {
            game.StartLevel(Level.NbLevels - 1);
            EnterExitDoor();
            // On the last level the end menu is EndLastLevel, and the usual EndLevel menu must not
            // appear.
            Assert.True(game.FramesUntil(() => Menus.EndLastLevel.Transition.Transition == 1f, 120), "no end menu");
            Assert.False(game.Get(() => Menus.EndLevel.Transition.Shown));
            // Finishing the last level unlocks all NbLevels levels.
            Assert.Equal(Level.NbLevels, Progression.NumberOfUnlockedLevels);
            game.Tap(Keys.A);
            Assert.True(game.FramesUntil(() => Level.Instance == null && Menus.MainMenu.Transition.Transition == 1f, 300));
        }

        [Fact]
        public void MapOpensWithQClosesWithBOrQAndCellsAreDiscoveredAroundThePlayer()
        {
            game.StartLevel(0);
            // Cells around the player become fully discovered, while a far cell at (20, 5) stays
            // at 0.
            Assert.True(game.FramesUntil(() => At(13, 50).Discovered == 1f, 60));
            Assert.Equal(0f, game.Get(() => At(20, 5).Discovered));
            // Opens the map once per closing key, checking that gameplay stops while it is open
            // and resumes after it closes.
            foreach (Keys close in new[] { Keys.B, Keys.Q })
            {
                game.Tap(Keys.Q);
                Assert.True(game.FramesUntil(() => Map.Instance.Transition == 1f, 60), "map did not open");
                Assert.False(game.Get(() => Statics.UpdateGameplay));
                game.Tap(close);
                Assert.True(game.FramesUntil(() => !Map.Instance.Shown && Map.Instance.Transition == 0f, 120), close + " did not close the map");
                Assert.True(game.Get(() => Statics.UpdateGameplay));
            }
        }

        [Fact]
        public void HudHintsShowDuringPlayAndBOnlyWithATool()
        {
            game.StartLevel(0);
            game.Frames(2);
            Assert.True(game.Get(() => GUI.Instance.uiBoxMoney.Shown && GUI.Instance.uiBoxControlsX.Shown && GUI.Instance.uiBoxControlsMap.Shown && GUI.Instance.uiBoxControlsBag.Shown));
            // The B hint is hidden until a tool is equipped.
            Assert.False(game.Get(() => GUI.Instance.uiBoxControlsB.Shown));
            game.Do(() => Tool.ChangeTool(Tool.ID.Parachute));
            game.Frames(2);
            Assert.True(game.Get(() => GUI.Instance.uiBoxControlsB.Shown));
            Pause();
            game.Frames(2);
            // While paused, the X and B action hints must both be hidden.
            Assert.False(game.Get(() => GUI.Instance.uiBoxControlsX.Shown || GUI.Instance.uiBoxControlsB.Shown));
        }
    }
}
