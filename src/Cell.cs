/*
 * Holds one level grid cell. It stores a base terrain type, a solid as an index into
 * DynamicItem.items, a 2x2 array of liquid indexes into the same list and, when Main.V2Zombies is
 * on, a zombie index into DynamicItem.zombieItems, with -1 marking each empty slot. The
 * constructor creates those items from a CellInfo. Update raises discovery near the main character
 * and then updates the zombie and the cell's items, while Destroy and ResetStartPosCell clear
 * them. RealPosInLevel turns the stored grid position into level coordinates under the current
 * gravity.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;

using Maximinus;

namespace Boulder
{
    public class Cell
    {
        /// <summary>
        /// Resolves ZombieID into the zombie object: -1 means no zombie, and any other value is
        /// used directly as an index into DynamicItem.zombieItems.
        /// </summary>
        public bool GetZombie(out ZombieDynItem z)
        {
            int i = ZombieID;
            if (i == -1)
            {
                z = null;
                return false;
            }
            z = (ZombieDynItem)DynamicItem.zombieItems[i];
            return true;
        }
        /// <summary>
        /// A cell holds at most one zombie, so a zombie may enter only a free cell or the one it
        /// already occupies.
        /// </summary>
        public bool CanReceiveNewZombie(int myZombieID)
        {
            if (ZombieID == -1 || ZombieID == myZombieID) return true;
            return false;
        }
        /// <summary>
        /// Adding overwrites the current occupant unless that occupant is a ZombieRedTie, which
        /// keeps the cell. Removing clears the slot only when newID matches the occupant, so a
        /// zombie leaving never erases another zombie that has since taken the cell.
        /// </summary>
        public void ZombieChange(int newID, bool isAdd)
        {
            if (isAdd)
            {
                if (ZombieID != -1)
                {
                    ZombieDynItem z;
                    if (GetZombie(out z) && z.ZombieType == Character.Type.ZombieRedTie) return;
                }
                ZombieID = newID;
            }
            else
            {
                if (ZombieID == newID) ZombieID = -1;
            }
        }
        /// <summary>
        /// false selects the next elevator cell and true the previous one.
        /// </summary>
        public Cell ElevatorCell(bool searchDir)
        {
            if (!searchDir) return ElevatorCellNext;
            return ElevatorCellPrevious;
        }
        public BaseType BaseType;
        public int SolidIndex;
        /// <summary>
        /// A 2x2 grid of sub-cell liquid item indexes, with -1 where empty. NbLiquids counts the
        /// entries that are not -1, and Destroy, Update and ResetStartPosCell keep it in step.
        /// </summary>
        public int[,] LiquidIndexes;
        private readonly Point Pos;
        public readonly Rectangle SourceRectangleOfMinableBaseType;

        /// <summary>
        /// Reveal ratio, where 0 means unseen. Map paints it by fading from black, and
        /// AnyZombieAlive can require it to be exactly 1.
        /// </summary>
        public float Discovered;
        public bool IsInRangeOfTntExplosion;
        public bool IsInRangeOfRPGExplosion;
        public int NbLiquids;
        /// <summary>
        /// For Soil and Coal cells, Update grows this back toward 1.
        /// </summary>
        public float Scale;
        private int ZombieID;
        public Cell ElevatorCellNext;
        public Cell ElevatorCellPrevious;

        public Cell(int X, int Y, CellInfo info)
        {
            BaseType = info.BaseType;
            Pos = new Point(X, Y);

            SolidIndex = DynamicItem.NewSolid(this, info.SolidType, Pos);
            LiquidIndexes = DynamicItem.NewLiquids(this, info.LiquidTypes, out NbLiquids);
            // With zombies enabled, a ZombieCell from the level data becomes an empty cell holding
            // a newly spawned zombie, registered through ZombieChange.
            if (Main.V2Zombies)
            {
                ZombieID = -1;
                if (BaseType == BoulderDataTypes.BaseType.ZombieCell)
                {
                    BaseType = BoulderDataTypes.BaseType.Empty;
                    ZombieChange(DynamicItem.NewZombie(this), true);
                }
            }
            Discovered = 0;
            IsInRangeOfTntExplosion = false;
            IsInRangeOfRPGExplosion = false;
            Scale = 1;

            // IsMinable reads BaseType after the ZombieCell conversion above.
            if (!IsMinable)
            {
                SourceRectangleOfMinableBaseType = Rectangle.Empty;
            }
        }

        public bool IsMinable
        {
            get
            {
                // Every type except Empty, Unbreakable and Elevator counts, including Soil, Coal,
                // Gold and the diamonds.
                return BaseType != BaseType.Empty && BaseType != BaseType.Unbreakable && BaseType != BaseType.Elevator;
            }
        }

        public bool CanReceiveNewSolid
        {
            get
            {
                // Only an empty base can take a solid, and only when it has none or its current
                // one is not Full.
                return BaseType == BaseType.Empty &&
                    ((SolidIndex == -1) || (DynamicItem.items[SolidIndex].SolidType != BoulderDataTypes.SolidType.Full));
            }
        }

        public bool CanReceiveNewLiquid(int subX, int subY)
        {
            // subX and subY index the 2x2 liquid grid, so each must be 0 or 1.
            return BaseType == BaseType.Empty && LiquidIndexes[subX, subY] == -1;
        }

        /// <summary>
        /// Rotates the stored position for the current gravity. With DataSize (10, 6) and Pos (2,
        /// 1), Right gives (6-1-1, 2) = (4, 2), Left gives (1, 10-1-2) = (1, 7) and Up gives (7,
        /// 4). Left and Right swap axes, as Map.MapSize does.
        /// </summary>
        public Point RealPosInLevel
        {
            get
            {
                Point rtn = Point.Zero;
                // The shared out-of-border cell is returned as stored, without rotation.
                if (this == Level.OutOfBorderCell) return Pos;

                switch (Level.Instance.DynamicGrav)
                {
                    case Level.DynamicGravity.Down:	 //no change
                    // ChangeGravity sets only the four gravities; any other value is unrotated.
                    default:
                        rtn = Pos;
                        break;
                    case Level.DynamicGravity.Right:
                        rtn = new Point(Level.Instance.DataSize.Y - 1 - Pos.Y, Pos.X);
                        break;
                    case Level.DynamicGravity.Left:
                        rtn = new Point(Pos.Y, Level.Instance.DataSize.X - 1 - Pos.X);
                        break;
                    case Level.DynamicGravity.Up:
                        rtn = new Point(Level.Instance.DataSize.X - 1 - Pos.X, Level.Instance.DataSize.Y - 1 - Pos.Y);
                        break;
                }
                return rtn;
            }
        }

        /// <summary>
        /// Mines the base at its rotated level position and removes water from the liquid grid.
        /// Lava is removed only when killLava is set, and other liquid types stay. It then forgets
        /// the solid and kills any zombie with an explosion.
        /// </summary>
        public void Destroy(bool collectMinerals, bool killLava)
        {
            if (IsMinable)
            {
                Level.Instance.MineCell(RealPosInLevel, collectMinerals, false);
            }

            // Any exception while reading liquid items is swallowed, so the solid and zombie steps
            // below still run.
            try
            {
                for (int X = 0; X < 2; X++)
                {
                    for (int Y = 0; Y < 2; Y++)
                    {
                        int i = LiquidIndexes[X, Y];
                        if (i != -1)
                        {
                            LiquidType type = DynamicItem.items[i].LiquidType;
                            if (type == BoulderDataTypes.LiquidType.Water || killLava && type == BoulderDataTypes.LiquidType.Lava)
                            {
                                LiquidIndexes[X, Y] = -1;
                                // Each removed liquid lowers NbLiquids, so Update's liquid scan
                                // stays accurate.
                                NbLiquids--;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            if (SolidIndex != -1)
            {
                SolidIndex = -1;
            }
            ZombieDynItem z;
            if (Main.V2Zombies && GetZombie(out z))
            {
                z.KillExplosion();
            }
        }

        /// <summary>
        /// X is the distance at or below which discovery reaches 1, and Y is the distance at which
        /// it falls to 0. Y also bounds the square checked before any distance is computed.
        /// </summary>
        private static readonly Vector2 discoverRange = new Vector2(16, 20);

        public void Update(int updateThreadID)
        {
            float d;
            // Skips the work once the cell is fully discovered, while the main character is dead,
            // or while WorldRotator.LaunchRatio is not exactly 1.
            if (Statics.mainChar.Alive && Discovered < 1 && WorldRotator.LaunchRatio == 1.0 &&
                Math.Abs(RealPosInLevel.X - Statics.mainChar.PosLevel.X) < discoverRange.Y &&
                Math.Abs(RealPosInLevel.Y - Statics.mainChar.PosLevel.Y) < discoverRange.Y)
            {
                d = Vector2.Distance(Statics.mainChar.PosLevel.PointToVec2(), RealPosInLevel.PointToVec2());
                // Linear falloff between 16 and 20. For example d = 18 gives 1 - 2/4 = 0.5, and d
                // = 12 gives 2 before clampRatio. Beyond 20 the raw value is negative, and
                // Math.Max keeps the stored value, so discovery never shrinks here.
                Discovered = Math.Max(Discovered, (1 - ((d - discoverRange.X) / (discoverRange.Y - discoverRange.X))));
                Discovered = Discovered.clampRatio();
            }
            ZombieDynItem zombi;
            if (Main.V2Zombies && GetZombie(out zombi))
                zombi.Update();

            // Non-empty cells never update solid or liquid items. Soil and Coal also drop any
            // solid or liquids left in them and regrow Scale by incrementRatio(30).
            if (BaseType != BoulderDataTypes.BaseType.Empty)
            {
                if (BaseType == BoulderDataTypes.BaseType.Soil || BaseType == BoulderDataTypes.BaseType.Coal)
                {
                    if (SolidIndex != -1) SolidIndex = -1;
                    if (NbLiquids != 0)
                    {
                        NbLiquids = 0;
                        for (int X = 0; X < 2; X++)
                        {
                            for (int Y = 0; Y < 2; Y++)
                            {
                                LiquidIndexes[X, Y] = -1;
                            }
                        }
                    }
                    if (Scale < 1)
                    {
                        Scale = Scale.incrementRatio(30);
                    }
                }
                return;
            }
            int index = SolidIndex;
            if (index != -1)
            {
                DynamicItem.items[index].Update();
            }
            // NbLiquids lets the grid scan be skipped when the cell holds no liquid.
            if (NbLiquids > 0)
            {
                foreach (int liquidIndex in LiquidIndexes)
                {
                    if (liquidIndex != -1)
                    {
                        DynamicItem.items[liquidIndex].Update();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the cell to the base type of template, or to empty when it is null, clearing
        /// solid, liquids and zombie.
        /// </summary>
        public void ResetStartPosCell(Cell template)
        {
            // Only the neighbours' back-links that still point at this cell are cleared, so a
            // neighbour already relinked elsewhere keeps its link.
            if (BaseType == BaseType.Elevator)
            {
                //unregister to mutual link
                if (ElevatorCellNext != null && ElevatorCellNext.ElevatorCellPrevious == this)
                    ElevatorCellNext.ElevatorCellPrevious = null;
                if (ElevatorCellPrevious != null && ElevatorCellPrevious.ElevatorCellNext == this)
                    ElevatorCellPrevious.ElevatorCellNext = null;
            }
            BaseType = template == null ? BoulderDataTypes.BaseType.Empty : template.BaseType;
            SolidIndex = -1;
            for (int X = 0; X < 2; X++)
            {
                for (int Y = 0; Y < 2; Y++)
                {
                    LiquidIndexes[X, Y] = -1;
                }
            }
            if (Main.V2Zombies)
            {
                ZombieID = -1;
            }
            NbLiquids = 0;
        }

        /// <summary>
        /// With mustBeVisibleOnMap set, only cells whose Discovered is exactly 1 can report a
        /// zombie. Map uses this to place its zombie icons.
        /// </summary>
        public bool AnyZombieAlive(bool mustBeVisibleOnMap)
        {
            if (!mustBeVisibleOnMap || Discovered == 1)
            {
                ZombieDynItem z;
                if (GetZombie(out z) && z.IsZombieAlive)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
