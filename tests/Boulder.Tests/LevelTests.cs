/*
 * Checks how levels load and behave. It covers parsing level text into LevelData, rejecting
 * malformed files, rules every shipped level file must keep, the menu path into a level, where the
 * start room and both doors end up, how cells map under each gravity, and how the camera converts
 * and follows positions. The parsing and shipped-file tests read streams directly. The other tests
 * drive the one running game held by the shared GameFixture, so each puts the game into the state
 * it needs before asserting.
 */
using System;
using System.IO;
using System.Text;
using Boulder;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// In xUnit, all classes in the "Game" collection share one GameFixture instance and never run
    /// in parallel with each other, so game state carries over from test to test.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture game;

        public LevelTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// Wraps the text as a UTF-8 stream so LevelData.Read parses it exactly as it would a level
        /// file on disk.
        /// </summary>
        private static LevelData Read(string text)
        {
            return LevelData.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public void LevelFileIsReadAndEachCloneIsAnIndependentCopy()
        {
            // Header lines come first, then the grid, one text line per row; the assertions show
            // cells are indexed [column, row]. For example, 'g' sits in row 1 ("X.gX") at column
            // 2, so it becomes cells[2, 1] = Gold. The 'w' at [2, 2] fills both checked quarters
            // of that cell with water.
            LevelData data = Read("number 3\nstart 1 1\nend 2 1\n\nXXXX\nX.gX\nXowX\nXXXX\n");
            Assert.Equal(3, data.number);
            Assert.Equal(new Point(4, 4), data.dataSize);
            Assert.Equal(new Point(1, 1), data.startPos);
            Assert.Equal(new Point(2, 1), data.endPos);
            Assert.Equal(BaseType.Gold, data.cells[2, 1].BaseType);
            Assert.Equal(SolidType.Boulder, data.cells[1, 2].SolidType);
            Assert.All(new[] { data.cells[2, 2].LiquidTypes[0, 0], data.cells[2, 2].LiquidTypes[1, 1] }, l => Assert.Equal(LiquidType.Water, l));

            // Each read of Clone yields a new array, and the edits to a below show the copy goes
            // down to each cell and its liquid array. Neither b nor data.cells sees them.
            CellInfo[,] a = data.Clone, b = data.Clone;
            a[2, 2].LiquidTypes[0, 1] = LiquidType.Lava;
            a[2, 1].BaseType = BaseType.Soil;
            Assert.NotSame(a[2, 1], data.cells[2, 1]);
            Assert.Equal(LiquidType.Water, b[2, 2].LiquidTypes[0, 1]);
            Assert.Equal(LiquidType.Water, data.cells[2, 2].LiquidTypes[0, 1]);
            Assert.Equal(BaseType.Gold, b[2, 1].BaseType);
        }

        /// <summary>
        /// Each malformed file must fail with InvalidDataException. Assert.Throws checks the exact
        /// type, so a crash with another exception type, or a parse that returns data, fails the
        /// case.
        /// </summary>
        [Theory]
        [InlineData("number 0\nstart 1 1\nend 1 1\nXXX\nX.\nXXX\n")]      // short row
        [InlineData("number 0\nstart 1 1\nend 1 1\nXXX\nX?X\nXXX\n")]     // unknown cell
        [InlineData("number 0\nstart 1 1\nXXX\nX.X\nXXX\n")]              // no end line
        [InlineData("number zero\nstart 1 1\nend 1 1\nXXX\nX.X\nXXX\n")]  // not a number
        [InlineData("number 0\nstart 1 5\nend 1 1\nXXX\nX.X\nXXX\n")]     // start outside
        [InlineData("number 0\nstart 1 1\nend 1 1\n")]                    // no grid
        public void BadLevelFileThrows(string text)
        {
            Assert.Throws<InvalidDataException>(() => Read(text));
        }

        /// <summary>
        /// Applies four rules to every shipped level L00 up to NbLevels-1: a closed unbreakable
        /// frame, an exit above the start, at least one zombie cell, and a strictly larger grid
        /// than the level before.
        /// </summary>
        [Fact]
        public void ShippedLevelsAreFramedClimbUpwardHoldZombiesAndGrow()
        {
            // Starting at 0 means level 0 only needs a non-empty grid; from then on each level's
            // cell count must exceed the previous one.
            int previousCells = 0;
            for (int n = 0; n < Level.NbLevels; n++)
            {
                LevelData data;
                // Reads the copies placed in the test output folder; "00" pads the number, so n =
                // 7 opens L07.txt.
                using (FileStream file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", "Levels", "L" + n.ToString("00") + ".txt")))
                    data = LevelData.Read(file);
                Point size = data.dataSize;
                // The number written in the file must match its index, since levels are loaded and
                // unlocked by that index.
                Assert.Equal(n, data.number);
                for (int x = 0; x < size.X; x++)
                    Assert.True(data.cells[x, 0].BaseType == BaseType.Unbreakable && data.cells[x, size.Y - 1].BaseType == BaseType.Unbreakable, "L" + n + " frame");
                for (int y = 0; y < size.Y; y++)
                    Assert.True(data.cells[0, y].BaseType == BaseType.Unbreakable && data.cells[size.X - 1, y].BaseType == BaseType.Unbreakable, "L" + n + " frame");
                // Rows count down the text, so a smaller end Y puts the exit higher than the
                // start.
                Assert.True(data.endPos.Y < data.startPos.Y, "L" + n + " exit below start");
                bool zombie = false;
                // foreach over a 2D array visits every cell, so this finds a zombie cell anywhere
                // in the grid.
                foreach (CellInfo c in data.cells) zombie |= c.BaseType == BaseType.ZombieCell;
                Assert.True(zombie, "L" + n + " has no zombie");
                Assert.True(size.X * size.Y > previousCells, "L" + n + " not larger");
                previousCells = size.X * size.Y;
            }
        }

        [Fact]
        public void PlayOpensLevelChoiceSkippingLockedRowsAndAStartsTheLevel()
        {
            game.ToMainMenu();
            Progression.NumberOfUnlockedLevels = 2;
            game.Tap(Keys.A);
            // Waits up to 120 frames for the level choice menu to finish sliding in before moving
            // the pointer.
            Assert.True(game.FramesUntil(() => Menus.ChooseLevel.Transition.Transition == 1f, 120));
            // The pointer starts on the highest unlocked level (2), below the locked 7..3.
            game.MenuDown(1);
            game.Tap(Keys.A);
            // The load bar and the fade to black must both reach full before loading; the next
            // wait checks they both fall back to 0 once the level is loaded.
            Assert.True(game.FramesUntil(() => Main.loadBarChange.Transition == 1f && Main.fadeToBlackChange.Transition == 1f, 300), "no load bar");
            Assert.True(game.FramesUntil(() => Level.Instance != null && Level.Instance.Loaded && Main.fadeToBlackChange.Transition == 0f && Main.loadBarChange.Transition == 0f, 2000));
            // One row down from the starting pointer must be level 1, which confirms the pointer's
            // starting row and the order of the rows.
            Assert.Equal(1, game.Get(() => Level.Instance.LevelNumber));
        }

        [Fact]
        public void LevelStartsInItsCarvedStartRoomWithBothDoorsPlaced()
        {
            game.StartLevel(0);
            game.Do(() =>
            {
                Level level = Level.Instance;
                CameraBoulder cam = CameraBoulder.Instance;
                Point start = level.StartCell.RealPosInLevel, end = level.EndCell.RealPosInLevel;
                // The player must stand exactly at the start cell plus OffsetChar.
                Point player = start + StartShopPos.OffsetChar;
                Assert.Equal(player, Statics.mainChar.PosLevel);
                // Spans the whole start room width: it starts Centre.X cells left of the start
                // cell and runs Size.X cells, and every cell on the player's row must be empty.
                for (int x = start.X - StartShopPos.StartPos.Centre.X; x < start.X - StartShopPos.StartPos.Centre.X + StartShopPos.StartPos.Size.X; x++)
                    Assert.Equal(BaseType.Empty, level.GetCell(x, player.Y).BaseType);
                // The player must stand on something, so the cell under them cannot be empty.
                Assert.NotEqual(BaseType.Empty, level.GetCell(player.X, player.Y + 1).BaseType);
                // The shop door's world position is turned into a level cell and compared with
                // start + OffsetDoor, allowing up to one cell of slack on each axis.
                Point shopDoor = cam.WorldPosToLevelPos(SpecialItem.DoorShopPos) - (start + StartShopPos.OffsetDoor);
                Assert.True(Math.Abs(shopDoor.X) <= 1 && Math.Abs(shopDoor.Y) <= 1, "shop door at " + shopDoor);
                // The end cell is carved out, and the cell two rows below it must still be soil.
                Assert.Equal(BaseType.Empty, level.GetCell(end).BaseType);
                Assert.Equal(BaseType.Soil, level.GetCell(end.X, end.Y + 2).BaseType);
                Point exitDoor = cam.WorldPosToLevelPos(SpecialItem.DoorEndPos) - end;
                // The exit door may sit on the end cell or one row below it, never above it.
                Assert.True(Math.Abs(exitDoor.X) <= 1 && exitDoor.Y >= 0 && exitDoor.Y <= 1, "exit door at " + exitDoor);
            });
        }

        /// <summary>
        /// A Cell object keeps its identity while RealPosInLevel is recomputed for each gravity.
        /// Each ChangeGravity(true) turns one step, through Right, Up, Left and back to Down.
        /// </summary>
        [Fact]
        public void CellsMapThroughEachGravityAndOutsideIsTheBorderCell()
        {
            game.StartLevel(0);
            game.Locked(() =>
            {
                Level level = Level.Instance;
                Point size = level.DataSize;
                Cell cell = level.GetCell(3, 5);
                // For a grid of, say, 20 x 60, cell (3, 5) becomes (54, 3), then (16, 54), then
                // (5, 16), then (3, 5) again.
                Point[] expected =
                {
                    new Point(size.Y - 1 - 5, 3),                 // Right
                    new Point(size.X - 1 - 3, size.Y - 1 - 5),    // Up
                    new Point(5, size.X - 1 - 3),                 // Left
                    new Point(3, 5),                              // Down
                };
                foreach (Point p in expected)
                {
                    level.ChangeGravity(true);
                    Assert.Equal(p, cell.RealPosInLevel);
                    // GetCell on the rotated position must return the same object, so lookups
                    // follow the rotation.
                    Assert.Same(cell, level.GetCell(p));
                }
                Assert.Equal(Level.DynamicGravity.Down, level.DynamicGrav);
                // Indices outside the grid, including TileInvalid, return the single shared
                // OutOfBorderCell rather than throwing.
                Assert.Same(Level.OutOfBorderCell, level.GetCell(-1, 0));
                Assert.Same(Level.OutOfBorderCell, level.GetCell(size.X, 0));
                Assert.Same(Level.OutOfBorderCell, level.GetCell(CameraBoulder.TileInvalid));
                // Sideways, width and height swap: a column past the old height is outside, a
                // row past the old width is inside.
                level.ChangeGravity(false);
                // ChangeGravity(false) turns the other way, so from Down one step lands on Left.
                Assert.Equal(Level.DynamicGravity.Left, level.DynamicGrav);
                Assert.Same(Level.OutOfBorderCell, level.GetCell(size.Y, 0));
                Assert.NotSame(Level.OutOfBorderCell, level.GetCell(size.Y - 1, size.X - 1));
                // Turns back to Down so the level is left in its normal orientation.
                level.ChangeGravity(true);
            });
        }

        /// <summary>
        /// Cells are 40 pixels square. Conversion floors instead of truncating, so world x -1 maps
        /// to cell -1, not 0, and -41 maps to -2. The screen is 1280 x 720 with the focus at its
        /// centre.
        /// </summary>
        [Fact]
        public void CameraConvertsPositionsFlooringNegativeOnes()
        {
            game.Do(() =>
            {
                CameraBoulder cam = CameraBoulder.Instance;
                Assert.Equal(new Point(-1, -1), cam.WorldPosToLevelPos(new Point(-1, -40)));
                Assert.Equal(new Point(-2, 0), cam.WorldPosToLevelPos(new Point(-41, 39)));
                Assert.Equal(new Point(1, 2), cam.WorldPosToLevelPos(new Point(40, 80)));
                Assert.Equal(new Point(-1, 1), cam.WorldPosToLevelPos(new Vector2(-0.5f, 40f)));
                Assert.Equal(new Vector2(80, 120), cam.LevelPosToWorldPos(new Point(2, 3)));
                Assert.Equal(cam.WorldToScreenPos(new Vector2(80, 120)), cam.LevelPosToScreenPos(new Point(2, 3)));
                Assert.Equal(new Vector2(640, 360), cam.WorldToScreenPos(Drawing2D.RoundFloatPos(cam.Focus)));
                Assert.Equal(cam.FrustrumRectangle.Location, cam.limitTL);
                // limitTL and limitBR are the inclusive corners of the 1280 x 720 view, hence the
                // 1279 and 719.
                Assert.Equal(cam.limitTL + new Point(1279, 719), cam.limitBR);
            });
        }

        /// <summary>
        /// After a large teleport the camera eases toward the player instead of snapping, unless
        /// SkipNextTransition is set.
        /// </summary>
        [Fact]
        public void CameraGlidesAfterThePlayerAndJumpsWhenTold()
        {
            game.StartLevel(0);
            float before = game.Get(() => CameraBoulder.Instance.Focus.Y);
            // An empty pocket 21 rows above the start room.
            game.Do(() => Statics.mainChar.PositionChangeTeleport = CameraBoulder.Instance.LevelPosToWorldPos(new Point(8, 28)) + new Vector2(20, 18));
            game.Frames(1);
            float glided = game.Get(() => CameraBoulder.Instance.Focus.Y), target = game.Get(() => Statics.mainChar.Position.Y);
            // In one frame the focus must move at least a pixel but cover no more than 30% of the
            // gap. If before were 2000 and target 1160, glided would have to lie in 1748..1999.
            Assert.InRange(glided, target + (before - target) * 0.7f, before - 1f);
            game.Do(() => CameraBoulder.Instance.SkipNextTransition = true);
            game.Frames(1);
            // With the skip set, the focus lands on the player's Y in the same frame while X stays
            // at 640, and the flag clears itself after that one use.
            Assert.Equal(game.Get(() => new Vector2(640, Statics.mainChar.Position.Y)), game.Get(() => CameraBoulder.Instance.Focus));
            Assert.False(game.Get(() => CameraBoulder.Instance.SkipNextTransition));
        }
    }
}
