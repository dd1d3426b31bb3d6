using System;
using System.Collections.Generic;
using Boulder;
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// Zombies in level 0 (L00): two, at (13, 19) in a pocket open to the right up to x 17 with
    /// soil at x 12, and at (26, 27). The player starts at (13, 50), more than 20 cells from
    /// both, so they do not come for him there. A fresh level's zombies rest for a second of
    /// game time before they may move, so right after StartLevel they are in their cells.
    /// </summary>
    [Collection("Game")]
    public class ZombieTests
    {
        private static readonly Point ZombieA = new Point(13, 19), ZombieB = new Point(26, 27);

        private readonly GameFixture game;

        public ZombieTests(GameFixture game) { this.game = game; }

        private static Cell At(Point p) { return Level.Instance.GetCell(p); }

        private static ZombieDynItem ZombieIn(Point p)
        {
            ZombieDynItem z;
            return At(p).GetZombie(out z) ? z : null;
        }

        private static void Teleport(Point p)
        {
            // The player's sprite centre, as Character.Reset places it in a cell.
            Statics.mainChar.PositionChangeTeleport = CameraBoulder.Instance.LevelPosToWorldPos(p) + new Vector2(15, 16);
        }

        [Fact]
        public void LevelStartsWithItsZombiesAliveInTheirCells()
        {
            game.StartLevel(0);
            game.Locked(() =>
            {
                Assert.Equal(2, DynamicItem.zombieItems.Count);
                foreach (Point p in new[] { ZombieA, ZombieB })
                {
                    Assert.True(ZombieIn(p) != null && ZombieIn(p).IsZombieAlive, "no live zombie at " + p);
                    Assert.Equal(Character.Type.ZombieBasic, ZombieIn(p).ZombieType);
                    Assert.Equal(BaseType.Empty, At(p).BaseType);
                }
            });
            // Two seconds on (stepped with the pauses that let the level's workers run), none has
            // been killed by the ground it stands in or fallen out of the level.
            game.FramesUntil(() => false, 120);
            game.Locked(() =>
            {
                int alive = 0;
                for (int x = 0; x < Level.Instance.DataSize.X; x++)
                    for (int y = 0; y < Level.Instance.DataSize.Y; y++)
                        if (Level.Instance.GetCell(x, y).AnyZombieAlive(false)) alive++;
                Assert.Equal(2, alive);
            });
        }

        [Fact]
        public void ANearZombieComesToThePlayerEatsHimLeavesARedTieZombieAndARespawns()
        {
            game.StartLevel(0);
            int deaths = game.Get(() => Level.Instance.DeathCount);
            Point where = new Point(16, 19);
            game.Do(() => Teleport(where));
            Assert.True(game.FramesUntil(() => Statics.mainChar.IsBeingZombiefied, 900), "the zombie did not come and eat him");
            Assert.True(game.Get(() => Statics.mainChar.Alive));
            Assert.True(game.FramesUntil(() => !Statics.mainChar.Alive, 180), "zombification did not end");
            Assert.Equal(deaths + 1, game.Get(() => Level.Instance.DeathCount));
            game.Locked(() =>
            {
                ZombieDynItem red = ZombieIn(Statics.mainChar.PosLevel);
                Assert.True(red != null && red.IsZombieAlive, "no zombie where he was");
                Assert.Equal(Character.Type.ZombieRedTie, red.ZombieType);
            });
            Assert.True(game.FramesUntil(() => GUI.Instance.uiBoxRespawn.Shown, 300), "no TRY AGAIN");
            game.Tap(Keys.A);
            Assert.True(game.Get(() => Statics.mainChar.Alive));
            Assert.Equal(new Point(13, 50), game.Get(() => Statics.mainChar.PosLevel));
        }

        [Fact]
        public void PickaxeHitAndExplosionKillAZombieCountedOnceAndTheDeadLeaveTheirCell()
        {
            game.StartLevel(0);
            // Soil beside zombie A keeps it still in its cell, against the soil at x 12.
            game.Locked(() => At(new Point(14, 19)).BaseType = BaseType.Soil);
            // The swing starts in the start room (the cell ahead is empty); at its fifth frame it
            // hits the cell ahead, so the player is put, facing right, left of zombie A just
            // before, 40 px from it.
            game.Hold(Keys.X);
            Assert.True(game.FramesUntil(() => Statics.mainChar.MainAnimFrameIndex >= 4, 30), "no swing");
            game.Release(Keys.X);
            game.Locked(() =>
            {
                Level.Instance.MineCell(new Point(12, 19), false, false);
                Teleport(new Point(12, 19));
            });
            Assert.True(game.FramesUntil(() => !ZombieIn(ZombieA).IsZombieAlive, 10), "the pickaxe did not kill it");
            // The rest of the swing goes on hitting the dead zombie's cell.
            game.Frames(10);
            Assert.Equal(1, game.Get(() => Level.Instance.KillCount));
            Assert.True(game.Get(() => Statics.mainChar.Alive));

            game.Locked(() =>
            {
                Cell b = At(ZombieB);
                Level.Instance.ExplosionAt(CameraBoulder.Instance.LevelPosToWorldPos(ZombieB) + new Vector2(20, 20), 1.5f, 0f, new List<Cell> { b }, false);
                Assert.False(ZombieIn(ZombieB).IsZombieAlive);
                // A second blast over the dead one.
                b.Destroy(true, false);
            });
            Assert.Equal(2, game.Get(() => Level.Instance.KillCount));

            // A dead zombie stays in its cell more than 120 frames, then leaves it.
            game.Frames(100);
            Assert.NotNull(game.Get(() => ZombieIn(ZombieA)));
            Assert.True(game.FramesUntil(() => ZombieIn(ZombieA) == null, 200), "the dead zombie stays");
        }

        [Fact]
        public void AFallingBoulderCrushesAZombieWithoutAKill()
        {
            game.StartLevel(0);
            game.Locked(() =>
            {
                At(new Point(14, 19)).BaseType = BaseType.Soil;
                Cell above = At(new Point(ZombieA.X, ZombieA.Y - 1));
                above.SolidIndex = DynamicItem.NewSolid(above, SolidType.Boulder, new Point(ZombieA.X, ZombieA.Y - 1));
            });
            Assert.True(game.FramesUntil(() => !ZombieIn(ZombieA).IsZombieAlive, 300), "not crushed");
            Assert.Equal(0, game.Get(() => Level.Instance.KillCount));
        }

        [Fact]
        public void ExitLocatorFindsTheFirstRingHoldingALiveZombieOrMinusOne()
        {
            game.StartLevel(0);
            game.Locked(() =>
            {
                Point start = Statics.mainChar.PosLevel;
                Func<Point, int> from = p => { Teleport(p); return ExitLocator.FindDistanceZombie(); };
                // A 4 below, on the ring's bottom row.
                Assert.Equal(4, from(new Point(13, 15)));
                // B on the corner of ring 6 (8.5 away) is found before A on ring 7 (7.3 away).
                Assert.Equal(8, from(new Point(20, 21)));
                // The dead are skipped: only B, on ring 13, 17.7 away.
                ZombieIn(ZombieA).KillExplosion();
                Assert.Equal(17, from(new Point(13, 15)));
                ZombieIn(ZombieB).KillExplosion();
                Assert.Equal(-1, from(new Point(13, 15)));
                Teleport(start);
            });
        }

        [Fact]
        public void ExitDoorRefusesWhileAnyZombieLivesAndEndsTheLevelOnceAllAreDead()
        {
            game.StartLevel(0);
            Action enterDoor = () =>
            {
                game.Do(() => Teleport(new Point(13, 50)));
                game.Frames(2);
                game.Do(() => Statics.mainChar.PositionChangeTeleport = SpecialItem.DoorEndPos);
            };

            enterDoor();
            Assert.True(game.FramesUntil(() => GUI.Instance.uiBoxZombiesRemaining.Shown, 60), "no YOU CAN NOT EXIT box");
            game.Frames(60);
            Assert.True(game.Get(() => GUI.Instance.uiBoxZombiesRemaining.Shown && !Menus.EndLevel.Transition.Shown && Statics.UpdateGameplay));
            // GUI keeps the box 180 frames.
            Assert.True(game.FramesUntil(() => !GUI.Instance.uiBoxZombiesRemaining.Shown, 180), "the box stays");

            // Zombie A, in range of the door, may have left its cell to come for the player.
            game.Locked(() => ((ZombieDynItem)DynamicItem.zombieItems[0]).KillExplosion());
            enterDoor();
            Assert.True(game.FramesUntil(() => GUI.Instance.uiBoxZombiesRemaining.Shown, 60), "one zombie left, yet no box");
            Assert.False(game.Get(() => Menus.EndLevel.Transition.Shown));

            game.Locked(() => ((ZombieDynItem)DynamicItem.zombieItems[1]).KillExplosion());
            enterDoor();
            Assert.True(game.FramesUntil(() => Menus.EndLevel.Transition.Shown, 60), "all dead, yet no end menu");
        }

        [Fact]
        public void ACellHoldsOneZombieTheLastAddedUnlessARedTieHoldsIt()
        {
            game.StartLevel(0);
            game.Locked(() =>
            {
                int a = ZombieIn(ZombieA).ID, b = ZombieIn(ZombieB).ID;
                Cell cell = new Cell(5, 5, new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Empty));
                ZombieDynItem z;
                Assert.False(cell.GetZombie(out z));
                Assert.True(cell.CanReceiveNewZombie(a));

                cell.ZombieChange(a, true);
                Assert.True(cell.CanReceiveNewZombie(a));
                Assert.False(cell.CanReceiveNewZombie(b));
                cell.ZombieChange(b, true);
                Assert.True(cell.GetZombie(out z) && z.ID == b);
                // Only the holder's leaving empties it.
                cell.ZombieChange(a, false);
                Assert.True(cell.GetZombie(out z) && z.ID == b);
                cell.ZombieChange(b, false);
                Assert.False(cell.GetZombie(out z));

                // The zombie a zombified player becomes keeps its cell.
                int red = new ZombieDynItem(cell, Character.Type.ZombieRedTie).ID;
                cell.ZombieChange(red, true);
                cell.ZombieChange(a, true);
                Assert.True(cell.GetZombie(out z) && z.ID == red);
                cell.ZombieChange(red, false);
                Assert.True(cell.CanReceiveNewZombie(a));
            });
        }
    }
}
