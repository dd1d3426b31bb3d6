/*
 * Plays level 0 through the shared GameFixture to check each tool end to end. A test resets the
 * level, equips or buys a tool, presses keys for counted frames, and then asserts on cells,
 * entities, money and GUI boxes. Game state is read and changed inside lambdas handed to game.Get,
 * game.Do and game.Locked, while Hold, Release, Tap and Frames drive input over time. The helpers
 * fix the input timing the tools need: hold B, aim, then release together; or hold E with the
 * arrows past the ring's dead time. Every test restarts level 0 first, because they all share one
 * running game.
 */
using System;
using System.Reflection;
using Boulder;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// The tools in level 0 (L00): the player starts at (13, 50), facing right, in the start room
    /// (x 8..16, rows 47..50, soil around it, unbreakable floor at row 51); the shop door is at
    /// (10, 50). Each test equips its tool with Tool.ChangeTool (the ring has its own tests) and
    /// uses it with B.
    /// </summary>
    [Collection("Game")]
    public class ToolTests
    {
        /// <summary>
        /// xUnit hands this fixture to every class in the "Game" collection, so a test starts from
        /// whatever the previous one left unless it restarts the level.
        /// </summary>
        private readonly GameFixture game;

        public ToolTests(GameFixture game) { this.game = game; }

        #region Helpers
        /// <summary>
        /// Cell lookup by level coordinates; every call to it here sits inside a lambda run through
        /// the fixture.
        /// </summary>
        private static Cell At(int x, int y) { return Level.Instance.GetCell(x, y); }

        /// <summary>
        /// Casts the ID to an index, which relies on Tool.Tools being laid out in Tool.ID order;
        /// the ring test checks that slot n equips (Tool.ID)n on the same basis.
        /// </summary>
        private static Tool T(Tool.ID id) { return Tool.Tools[(int)id]; }

        private static void Teleport(int x, int y)
        {
            // Requests a move to the world position of cell (x, y) plus a (20, 20) pixel offset;
            // callers set it inside game.Do or game.Locked and let frames pass before relying on
            // the new position.
            Statics.mainChar.PositionChangeTeleport = CameraBoulder.Instance.LevelPosToWorldPos(new Point(x, y)) + new Vector2(20, 20);
        }

        private void StartWith(Tool.ID id)
        {
            // The tool is equipped on the fresh level, after the restart; anything that resets the
            // held tool has to happen before ChangeTool, which is how the exit-locator test orders
            // its setup.
            game.StartLevel(0);
            game.Do(() => Tool.ChangeTool(id));
        }

        /// <summary>
        /// Holds B, points the stick while B is held, then lets both go on the same frame.
        /// Returns what the release frame took from the held tool's gauge.
        /// </summary>
        private float AimAndRelease(params Keys[] stick)
        {
            // Two frames with B alone let the tool enter its aiming state before a direction is
            // given; the RPG test checks for Aiming at this same point.
            game.Hold(Keys.B);
            game.Frames(2);
            // The stick goes down while B is still held, so the direction is taken during aiming.
            foreach (Keys k in stick) game.Hold(k);
            game.Frames(4);
            // Read on the last frame before the release, so the difference spans only the release
            // frame.
            float before = game.Get(() => Tool.Current.rateOfFire.RatioCurrent);
            game.Release(Keys.B);
            foreach (Keys k in stick) game.Release(k);
            game.Frames(1);
            // Any refill during that frame is netted out, which is why callers' ranges reach just
            // below the nominal cost. For the RPG, which refills a sixth per 60 frames, that is
            // about 0.003, so a third reads near 0.331. A refused shot reads 0.
            float spent = before - game.Get(() => Tool.Current.rateOfFire.RatioCurrent);
            game.Frames(1);
            return spent;
        }

        /// <summary>
        /// Buys all eight tools with the shop's own buttons; a new level's 5000 $ pays for them.
        /// </summary>
        private void BuyEveryTool()
        {
            // All shop input runs in one Do call with no frames between presses;
            // HandleInput(Vector2.Zero, d) moves the cursor in direction d.
            game.Do(() =>
            {
                Shop shop = Shop.Instance;
                Action<Vector2> stick = d => shop.HandleInput(Vector2.Zero, d);
                shop.Enable(Shop.Mode.Shop);
                // One step along Y and three to the left put the cursor on the first item. The
                // loop then walks two rows of four as a snake: buy, step right three times buying
                // each, step back along Y and buy, step left three times buying each. That makes
                // eight purchases.
                stick(Vector2.UnitY);
                for (int i = 0; i < 3; i++) stick(-Vector2.UnitX);
                foreach (Vector2 d in new[] { Vector2.Zero, Vector2.UnitX, Vector2.UnitX, Vector2.UnitX, -Vector2.UnitY, -Vector2.UnitX, -Vector2.UnitX, -Vector2.UnitX })
                {
                    // A zero entry buys where the cursor already is.
                    if (d != Vector2.Zero) stick(d);
                    shop.HandleInput(Buttons.A);
                }
                shop.HandleInput(Buttons.B);
            });
            // Starts at 1, so index 0 is not checked.
            for (int i = 1; i < Tool.Tools.Length; i++)
                Assert.True(game.Get(() => Shop.Instance.IsBought((Tool.ID)i)), (Tool.ID)i + " not bought");
            // Waits up to 60 frames for gameplay to resume after the shop closes.
            Assert.True(game.FramesUntil(() => Statics.UpdateGameplay, 60));
        }

        /// <summary>
        /// Opens the ring with E, holds the arrows, and closes it with the arrows still held.
        /// </summary>
        private void PickInRing(params Keys[] stick)
        {
            game.Hold(Keys.E);
            foreach (Keys k in stick) game.Hold(k);
            // The ring ignores the stick for its first 0.25 s, then the cursor glides out.
            game.Frames(24);
            // Releasing E while the arrows are still down closes the ring on the slot the cursor
            // reached; with no arrows, the cursor stays on the centre.
            game.Release(Keys.E);
            foreach (Keys k in stick) game.Release(k);
            game.Frames(2);
        }
        #endregion

        #region Tool ring
        [Fact]
        public void ToolRingWithNothingBoughtSaysTheBoxIsEmptyAndEquipsNothing()
        {
            game.StartLevel(0);
            game.Hold(Keys.E);
            game.Hold(Keys.Up);
            Assert.True(game.FramesUntil(() => GUI.Instance.uiBoxBagIsEmpty.Shown, 30), "no \"Your box is empty\"");
            // Gameplay stops updating while the ring is open.
            Assert.False(game.Get(() => Statics.UpdateGameplay));
            // Past the 0.25 s the ring ignores the stick: pointing at TNT, not bought.
            game.Frames(20);
            game.Release(Keys.E);
            game.Release(Keys.Up);
            game.Frames(2);
            // Closing on an unbought slot leaves the held tool at None.
            Assert.Equal(Tool.ID.None, game.Get(() => Tool.Current.Id));
        }

        [Fact]
        public void ToolRingEquipsTheBoughtToolDrawnWhereTheStickPoints()
        {
            game.StartLevel(0);
            BuyEveryTool();
            // Where GUI.ToolList draws each slot's icon, read from the ring itself.
            Vector2[] drawn = game.Get(() => (Vector2[])typeof(GUI.ToolList).GetField("itemPos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GUI.ToolList.Instance));
            Vector2 centre = new Vector2(640, 360);
            for (int slot = 1; slot < 9; slot++)
            {
                // Each offset component beyond 1 pixel becomes one arrow, so a diagonal slot gets
                // two keys and an axis slot one; an offset of (0, -100) gives Up alone.
                Vector2 offset = drawn[slot] - centre;
                var keys = new System.Collections.Generic.List<Keys>();
                if (offset.X > 1f) keys.Add(Keys.Right);
                if (offset.X < -1f) keys.Add(Keys.Left);
                if (offset.Y < -1f) keys.Add(Keys.Up);
                if (offset.Y > 1f) keys.Add(Keys.Down);
                PickInRing(keys.ToArray());
                Assert.Equal((Tool.ID)slot, game.Get(() => Tool.Current.Id));
                // The B hint shows the held tool's icon.
                Assert.Equal(T((Tool.ID)slot).iconRect, game.Get(() => GUI.Instance.uiBoxControlsB.TextureListHorizontal[0]));
            }
            // Closed at rest, on the centre, the ring keeps the current tool.
            PickInRing();
            // The loop ends on slot 8, the jetpack, so closing at rest must keep it.
            Assert.Equal(Tool.ID.Jetpack, game.Get(() => Tool.Current.Id));
        }
        #endregion

        #region Tools
        [Fact]
        public void TntExplodesAfterItsFuseClearingItsRadiusPayingMineralsAndKillingThePlayerInside()
        {
            StartWith(Tool.ID.TNT);
            int money = game.Get(() => Statics.mainChar.Money);
            // Gold two cells right of the player and one up, inside the blast, shows that mined
            // minerals are paid.
            game.Locked(() => At(15, 49).BaseType = BaseType.Gold);
            game.Tap(Keys.B);
            Assert.True(game.Get(() => PersistentEntities.TNT.Alive), "no TNT dropped");
            // The cells the TNT will reach are flagged as soon as it is dropped, before it
            // explodes.
            Assert.True(game.Get(() => At(15, 49).IsInRangeOfTntExplosion));
            Assert.False(game.Get(() => At(13, 53).IsInRangeOfTntExplosion));

            // The fuse burns 3 s.
            game.Frames(150);
            Assert.True(game.Get(() => PersistentEntities.TNT.Alive && At(15, 49).BaseType == BaseType.Gold), "exploded before its fuse");
            Assert.True(game.FramesUntil(() => !PersistentEntities.TNT.Alive, 60), "did not explode");
            game.Do(() =>
            {
                Assert.Equal(BaseType.Empty, At(15, 49).BaseType);
                // (13, 52) lies below the unbreakable floor, so the blast reaches through row 51
                // without breaking it, while (13, 53) and (13, 46) stay soil.
                Assert.Equal(BaseType.Empty, At(13, 52).BaseType);
                Assert.Equal(BaseType.Soil, At(13, 53).BaseType);
                Assert.Equal(BaseType.Soil, At(13, 46).BaseType);
                Assert.Equal(BaseType.Unbreakable, At(13, 51).BaseType);
                Assert.False(At(15, 49).IsInRangeOfTntExplosion);
                // Only the gold's value is added, so the soil cleared around it pays nothing.
                Assert.Equal(money + CellMineLogic.MineralValue(BaseType.Gold), Statics.mainChar.Money);
                Assert.False(Statics.mainChar.Alive);
            });
        }

        [Fact]
        public void RpgAimsWhileBIsHeldFiresOnReleaseAndExplodesWhereItHits()
        {
            StartWith(Tool.ID.RPG);
            // The cast gives access to status, which only the aim-and-release tools have.
            AimAndReleaseTool rpg = (AimAndReleaseTool)T(Tool.ID.RPG);
            int money = game.Get(() => Statics.mainChar.Money);
            game.Locked(() => At(13, 45).BaseType = BaseType.Gold);

            game.Hold(Keys.B);
            game.Frames(2);
            Assert.Equal(AimAndReleaseTool.Status.Aiming, game.Get(() => rpg.status));
            Assert.False(game.Get(() => PersistentEntities.ProjectileRPG.Alive));
            // Aimed up, the rocket meets the room's ceiling at (13, 46).
            game.Hold(Keys.Up);
            game.Frames(4);
            game.Release(Keys.B);
            game.Release(Keys.Up);
            game.Frames(1);
            Assert.True(game.Get(() => PersistentEntities.ProjectileRPG.Alive), "no rocket on release");
            Assert.True(game.FramesUntil(() => !PersistentEntities.ProjectileRPG.Alive, 60), "the rocket did not stop");
            game.Do(() =>
            {
                // The blast clears (12, 45), 1.41 cells from the hit, yet leaves (13, 44) and (15,
                // 46), which are two cells away.
                foreach (Point p in new[] { new Point(13, 46), new Point(13, 45), new Point(12, 45), new Point(14, 46) })
                    Assert.Equal(BaseType.Empty, At(p.X, p.Y).BaseType);
                Assert.Equal(BaseType.Soil, At(13, 44).BaseType);
                Assert.Equal(BaseType.Soil, At(15, 46).BaseType);
                // Unlike the TNT's flag, the RPG's range flag is still set after the blast.
                Assert.True(At(13, 45).IsInRangeOfRPGExplosion);
                Assert.Equal(money + CellMineLogic.MineralValue(BaseType.Gold), Statics.mainChar.Money);
                // Standing four rows below the hit, the player survives.
                Assert.True(Statics.mainChar.Alive);
            });
        }

        [Fact]
        public void ParachuteOpensInAFallAndBrakesItToASafeLanding()
        {
            StartWith(Tool.ID.Parachute);
            // A shaft from row 40 down into the start room at x 16.
            game.Locked(() => { for (int y = 40; y <= 46; y++) Level.Instance.MineCell(new Point(16, y), false, false); });
            // B goes down before the teleport and stays down through the whole fall.
            game.Hold(Keys.B);
            game.Frames(2);
            game.Do(() => Teleport(16, 40));
            Assert.True(game.FramesUntil(() => PersistentEntities.Parachute.Alive, 30), "the parachute did not open");
            // Free fall would be past 6 px a frame by now.
            game.Frames(20);
            // The speed must lie between 0 and 3.5 px a frame.
            Assert.InRange(game.Get(() => Statics.mainChar.VelocityY), 0f, 3.5f);
            Assert.True(game.FramesUntil(() => Statics.mainChar.HasFeetOnTheGround && !PersistentEntities.Parachute.Alive, 300), "did not land and fold");
            Assert.True(game.Get(() => Statics.mainChar.Alive));
            // He lands on row 50, just above the unbreakable floor, under the shaft.
            Assert.Equal(new Point(16, 50), game.Get(() => Statics.mainChar.PosLevel));
        }

        [Fact]
        public void WorldRotatorRefusesInTheStartRoomWithTheWarningAndTurnsTheLevelOutside()
        {
            StartWith(Tool.ID.WorldRotator);
            game.Tap(Keys.B);
            Assert.True(game.Get(() => WorldRotator.WarningRatio < 1f && GUI.Instance.uiBoxWarningRotation.Shown), "no warning");
            Assert.Equal(Level.DynamicGravity.Down, game.Get(() => Level.Instance.DynamicGrav));
            game.Frames(60);
            float warning = game.Get(() => WorldRotator.WarningRatio);
            game.Tap(Keys.B);
            // WarningRatio grows as the warning plays; a second tap sets it back below the value
            // read 60 frames in.
            Assert.True(game.Get(() => WorldRotator.WarningRatio) < warning, "the warning did not restart");

            game.Locked(() =>
            {
                // An empty cell over an unbreakable one gives the player ground at (30, 40),
                // outside the start room.
                At(30, 40).BaseType = BaseType.Empty;
                At(30, 41).BaseType = BaseType.Unbreakable;
                Teleport(30, 40);
            });
            game.Frames(2);
            game.Tap(Keys.B);
            // The turn pauses gameplay.
            Assert.False(game.Get(() => Statics.UpdateGameplay));
            // Facing right with the stick at rest: a quarter turn one way.
            Assert.True(game.FramesUntil(() => Level.Instance.DynamicGrav == Level.DynamicGravity.Right, 120), "the level did not turn");
            Assert.True(game.FramesUntil(() => WorldRotator.LaunchRatio >= 1f && Statics.UpdateGameplay, 120), "gameplay did not resume");
        }

        [Fact]
        public void BlockCreatorBuildsOnThePickedRingCellAndRefusesAFullOneForFree()
        {
            StartWith(Tool.ID.BlockCreator);
            // Down picks (13, 52), soil: refused, the gauge untouched.
            Assert.Equal(0f, AimAndRelease(Keys.Down));
            Assert.Equal(BaseType.Soil, game.Get(() => At(13, 52).BaseType));
            // Up picks (13, 48), empty; without aiming it would have been (15, 50).
            Assert.InRange(AimAndRelease(Keys.Up), 0.49f, 0.5f);
            Assert.Equal(BaseType.Solid, game.Get(() => At(13, 48).BaseType));
            Assert.Equal(BaseType.Empty, game.Get(() => At(15, 50).BaseType));
        }

        [Fact]
        public void ElevatorLaysATrackUpToAnUnbreakableCellAndItsCabinCarriesThePlayer()
        {
            StartWith(Tool.ID.Elevator);
            game.Locked(() =>
            {
                // Five empty cells end at an unbreakable one, which stops the track.
                for (int x = 14; x <= 18; x++) At(x, 50).BaseType = BaseType.Empty;
                At(19, 50).BaseType = BaseType.Unbreakable;
            });
            AimAndRelease(Keys.Right);
            // The builder dies once the track reaches (18, 50), beside the unbreakable cell.
            Assert.True(game.FramesUntil(() => At(18, 50).BaseType == BaseType.Elevator && !PersistentEntities.ElevatorBuilder.Alive, 200), "no track laid");
            game.Do(() =>
            {
                for (int x = 14; x <= 18; x++) Assert.Equal(BaseType.Elevator, At(x, 50).BaseType);
                Assert.Equal(BaseType.Unbreakable, At(19, 50).BaseType);
            });
            Assert.True(game.FramesUntil(() => PersistentEntities.ElevatorCabin.Alive, 30), "no cabin");

            game.Hold(Keys.Right);
            bool caught = game.FramesUntil(() => PersistentEntities.ElevatorHasCatchedCharacter, 120);
            bool carried = caught && game.FramesUntil(() => Statics.mainChar.PosLevel.X == 17, 60);
            // Right is released before the asserts, so a failure does not leave the key held for
            // later tests.
            game.Release(Keys.Right);
            Assert.True(caught, "the cabin did not take the player");
            Assert.True(carried, "the cabin did not carry the player along the track");
            Assert.True(game.Get(() => PersistentEntities.ElevatorHasCatchedCharacter));
        }

        [Fact]
        public void ExitLocatorShowsTheDistanceToTheNearestZombie()
        {
            game.StartLevel(0);
            // L00's own zombies may have walked by now: they die, and the one measured to rests in
            // a closed pocket dug at (13, 40), 10 cells above the player at (13, 50) and outside
            // the start area, which zombies leave. Making a zombie resets the held tool, so the
            // exit locator is taken after.
            game.Locked(() =>
            {
                // Killing the level's own zombies leaves the pocket's zombie as the only live one.
                foreach (DynamicItem z in DynamicItem.zombieItems) ((ZombieDynItem)z).KillExplosion();
                // Soil on all four sides of (13, 40) closes the pocket.
                foreach (Point p in new[] { new Point(12, 40), new Point(14, 40), new Point(13, 39), new Point(13, 41) })
                    At(p.X, p.Y).BaseType = BaseType.Soil;
                Cell pocket = At(13, 40);
                pocket.BaseType = BaseType.Empty;
                // NewZombie returns the ID that ZombieChange records in the cell.
                pocket.ZombieChange(DynamicItem.NewZombie(pocket), true);
                Tool.ChangeTool(Tool.ID.ExitLocator);
            });
            game.Tap(Keys.B);
            Assert.True(game.Get(() => T(Tool.ID.ExitLocator).Transition.Shown), "no panel");
            Assert.False(game.Get(() => Statics.UpdateGameplay));
            // Distance is private and must be 10, the rows from (13, 40) down to the player at
            // (13, 50).
            Assert.Equal(10, game.Get(() => (int)T(Tool.ID.ExitLocator).GetType().GetField("Distance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(T(Tool.ID.ExitLocator))));
        }

        [Fact]
        public void JetpackLiftsThePlayerWhileBIsHeld()
        {
            StartWith(Tool.ID.Jetpack);
            float y = game.Get(() => Statics.mainChar.Position.Y);
            game.Hold(Keys.B);
            // World Y falls as the player rises, so the lift must exceed 60 px within 60 frames.
            bool lifted = game.FramesUntil(() => Statics.mainChar.Position.Y < y - 60f, 60);
            // Read while B is still held.
            bool thrustSound = game.Get(() => AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.JetPackThrust]);
            game.Release(Keys.B);
            Assert.True(lifted, "the jetpack did not lift");
            Assert.True(thrustSound);
            Assert.True(game.Get(() => T(Tool.ID.Jetpack).rateOfFire.RatioCurrent) < 1f);
        }
        #endregion

        #region Rules
        [Fact]
        public void RateOfFireEmptiesPerShotRefillsOverTheReloadTimeAndAnEmptyGaugeRefusesTheShot()
        {
            StartWith(Tool.ID.RPG);
            AimAndReleaseTool rpg = (AimAndReleaseTool)T(Tool.ID.RPG);
            // The RPG's own gauge, kept so that later lambdas read it directly.
            Tool.RateOfFire gauge = rpg.rateOfFire;
            // Three shots of a third each, fired up at the room's ceiling (their blasts pushing
            // the player into the floor rather than into the shop door).
            for (int shot = 0; shot < 3; shot++)
            {
                Assert.InRange(AimAndRelease(Keys.Up), 1f / 3f - 0.01f, 1f / 3f + 0.001f);
                // Each rocket must finish, with status back to None, before the next shot.
                Assert.True(game.FramesUntil(() => rpg.status == AimAndReleaseTool.Status.None, 60));
            }

            // On an empty gauge, this fourth press only flashes: status stays None and the release
            // fires no rocket.
            game.Hold(Keys.B);
            game.Frames(2);
            Assert.True(game.Get(() => Tool.RateOfFire.LastFailTimeRatio) < 1f, "no red flash");
            Assert.Equal(AimAndReleaseTool.Status.None, game.Get(() => rpg.status));
            game.Release(Keys.B);
            game.Frames(2);
            Assert.False(game.Get(() => PersistentEntities.ProjectileRPG.Alive));

            // The whole gauge refills over the 6 s reload: a sixth a second.
            float ratio = game.Get(() => gauge.RatioCurrent);
            game.Frames(60);
            Assert.InRange(game.Get(() => gauge.RatioCurrent) - ratio, 1f / 6f - 0.002f, 1f / 6f + 0.002f);
            // Once the gauge allows a shot again, B aims as usual.
            Assert.True(game.FramesUntil(() => gauge.CanShoot(false), 120));
            game.Hold(Keys.B);
            game.Frames(2);
            Assert.Equal(AimAndReleaseTool.Status.Aiming, game.Get(() => rpg.status));
            game.Release(Keys.B);
        }

        [Fact]
        public void ExplosionReachesCellsStrictlyInsideItsRadiusLessATenthAndNeverOutsideTheLevel()
        {
            game.StartLevel(0);
            game.Do(() =>
            {
                // Distances from (13, 50): (14, 51) is 1.41, below 2 - 0.1; (15, 50) is 2, not
                // below 1.9; (15, 52) is 2.83, below 2.9 but not below 2.8; (16, 50) is 3, not
                // below 2.9.
                Point c = new Point(13, 50);
                Assert.True(Level.ExplosionTest(14, 51, c, 2f));
                Assert.False(Level.ExplosionTest(15, 50, c, 2f));
                Assert.True(Level.ExplosionTest(15, 52, c, 3f));
                Assert.False(Level.ExplosionTest(15, 52, c, 2.9f));
                Assert.False(Level.ExplosionTest(16, 50, c, 3f));
                // A cell on the level's edge is reached, but (-1, 0) is refused for lying outside
                // the level, even though it is only one cell from the centre.
                Assert.True(Level.ExplosionTest(0, 0, new Point(1, 1), 2f));
                Assert.False(Level.ExplosionTest(-1, 0, new Point(0, 0), 3f));
            });
        }
        #endregion
    }
}
