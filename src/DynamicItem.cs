/*
 * Moves solids, quarter-cell liquids and zombies on the level grid, one frame at a time. Each
 * constructed item registers itself in a static list, solids and liquids in items and zombies in
 * zombieItems, and its ID is its index there, which cells store in SolidIndex or LiquidIndexes.
 * Update first applies the lava-meets-water rule. If the item is at rest it then tries to fall,
 * else to slide, through ChangePos, which relinks it to the new cell at once and sets a pixel
 * offset back toward the old place. Later Updates shrink that offset by Speed while Draw adds it,
 * so the sprite glides; ResetAll empties both lists so IDs restart from zero.
 */
using System;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace Boulder
{
    // To be inherited
    public class DynamicItem
    {
        // ========================Common to all dynamic items========================
        //Static
        public static List<DynamicItem> items = new List<DynamicItem>();
        /// <summary>
        /// A zombie's ID indexes this list, never items.
        /// </summary>
        public static List<DynamicItem> zombieItems = new List<DynamicItem>();
        protected const int Speed = 2; // should be dividor of 40
        /// <summary>
        /// Number of Speed-sized steps in a full cell; with Speed 2 it also equals half a cell in
        /// pixels, the distance a liquid quarter travels per move.
        /// </summary>
        protected const int NbFramesByMovement = (Statics.MapCellSize / Speed);
        protected static Rectangle TexLiquid;
        // Common to all dynamic items
        public readonly int Size;
        public readonly Rectangle Tex;
        public readonly int ID;
        protected float rotation;

        /// <summary>
        /// ShouldSlide multiplies X by the chosen side. For a slide to the right, index 0 is the
        /// cell beside and index 1 the cell diagonally below it, and both must accept a solid.
        /// </summary>
        readonly static Point[] NeighborsOffsets = { new Point(1, 0), new Point(1, 1) }; // ATTENTION : ordre des éléments important !
        readonly bool IsSolidRatherThanLiquid;
        private SolidType solidType;
        private LiquidType liquidType;
        //Liquid only
        private Point subIndex;
        public readonly Color color;
        public readonly Color MapColor;
        public LiquidType LiquidType { get { return liquidType; } }

        public SolidType SolidType { get { return solidType; } }
        // Variables for internal use
        protected bool lastFrameOfMovement;
        protected int movementSens;
        /// <summary>
        /// Reassigned by ChangePos, so PosInLevel gives the cell the item is linked to even while
        /// its sprite is still gliding from the previous one.
        /// </summary>
        protected Cell MyParentCell;
        /// <summary>
        /// Pixel position of a liquid quarter inside its cell; stays zero for solids and zombies.
        /// </summary>
        protected Vector2 OffsetForSmallItems;
        /// <summary>
        /// Remaining pixel distance between the drawn sprite and its cell; while it is nonzero no
        /// new move is chosen.
        /// </summary>
        protected Point offset;
        protected Point PosInLevel { get { return MyParentCell.RealPosInLevel; } }

        public static void LoadContent()
        {
            TexLiquid = Textures.Sheet.SourceRectangle("water");
        }

        public static void ResetAll()
        {
            items.Clear();
            zombieItems.Clear();
        }

        /// <summary>
        /// Returns the new item's ID, or -1 for Empty, which creates nothing; any other solid type
        /// throws.
        /// </summary>
        public static int NewSolid(Cell MyParentCell, SolidType newSolidType, Point posInLevel)
        {
            switch (newSolidType)
            {
                case SolidType.Boulder: return (new BoulderDynItem(MyParentCell)).ID;
                case SolidType.Empty: return -1;
                default: throw new NotSupportedException();
            }
        }

        public static int NewZombie(Cell MyParentCell)
        {
            return new ZombieDynItem(MyParentCell, Character.Type.ZombieBasic).ID;
        }

        /// <summary>
        /// Builds one Liquid per non-empty quarter of a 2x2 cell and returns their IDs, with -1 for
        /// empty quarters. It counts the created ones in nbLiquids; for example Water at [0,1] and
        /// Lava at [1,1] give nbLiquids 2.
        /// </summary>
        public static int[,] NewLiquids(Cell MyParentCell, LiquidType[,] newLiquidTypes, out int nbLiquids)
        {
            nbLiquids = 0;
            int[,] liquidIndexes = new int[2, 2];
            for(int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    Point indexInParent = new Point(i, j);
                    switch (newLiquidTypes[i, j])
                    {
                        case LiquidType.Water:
                            liquidIndexes[i, j] = (new Liquid(MyParentCell, indexInParent, LiquidType.Water)).ID;
                            nbLiquids++; break;
                        case LiquidType.Lava:
                            liquidIndexes[i, j] = (new Liquid(MyParentCell, indexInParent, LiquidType.Lava)).ID;
                            nbLiquids++; break;
                        case LiquidType.Acid:
                            liquidIndexes[i, j] = (new Liquid(MyParentCell, indexInParent, LiquidType.Acid)).ID;
                            nbLiquids++; break;
                        case LiquidType.Empty:
                        default: liquidIndexes[i, j] = -1; break;
                    }
                }
            }
            return liquidIndexes;
        }

        /*  Use this constructor with _isSolidRatherThanLiquid_ true
         *  to call the constructor for Solids, and
         *  use this constructor with _isSolidRatherThanLiquid_ false
         *  to call the constructor for Liquids
         */

        //Constructor for solids and zombies
        public DynamicItem(Cell MyParentCell, Rectangle tex, SolidType solidType, Color MapColor)
            : this(MyParentCell, tex, true, solidType, LiquidType.Empty, new Point(-1, -1), Color.White, MapColor)
        {
        }

        //Constructor for liquids
        public DynamicItem(Cell MyParentCell, Rectangle tex, LiquidType liquidType, Point subIndex, Color color)
            : this(MyParentCell, tex, false, SolidType.Empty, liquidType, subIndex, color, Color.Transparent)
        { }

        private DynamicItem(Cell MyParentCell, Rectangle tex, bool isSolidRatherThanLiquid, SolidType solidType, LiquidType liquidType, Point subIndex, Color color, Color MapColor)
        {
            // The texture width is taken as a square size. The check further down requires it to
            // divide MapCellSize without exceeding it, otherwise construction throws before the
            // item is registered.
            Size = tex.Width;
            Tex = tex;
            rotation = 0;
            // Generic variables
            movementSens = Utils.RandomBool ? 1 : -1;
            this.MyParentCell = MyParentCell;
            OffsetForSmallItems = Vector2.Zero;
            offset = Point.Zero;
            // Variables for solids
            IsSolidRatherThanLiquid = isSolidRatherThanLiquid;
            this.solidType = solidType;
            // Variables for liquids
            this.liquidType = liquidType;
            this.subIndex = subIndex;
            this.color = color;
            // Variables for map preview
            this.MapColor = MapColor;
            // Variables for non intro
            LastFrameOfUpdate = -1;
            // Variables for optimizations
            if (!IsSolidRatherThanLiquid)
                UpdateOffsetLiquidItem();
            // Sprite centre, used as the draw origin and also added to the screen position, so
            // rotation and scaling pivot around the middle of the texture.
            OriginFloat = Vector2.One * Size / 2;
            if (Size > Statics.MapCellSize || Statics.MapCellSize % Size != 0)
                throw new Exception("texture size not correct : should be a divider of " + Statics.MapCellSize);
            // Variable for AboveWater
            AboveLiquid = new ObjDrawUpdateWithTransition(0.5f, false, false, false);
            // Managin static lists
            if (this.solidType != SolidType.Empty || this.liquidType != LiquidType.Empty)
            {
                // Registration is the last step, so the ID equals the list count before the add.
                // Items with a non-Empty solid or liquid type go to items; items with both types
                // Empty, as zombies are, go to zombieItems.
                ID = items.Count;
                items.Add(this);
            }
            else
            {
                ID = zombieItems.Count;
                zombieItems.Add(this);
            }
        }

        private readonly Vector2 OriginFloat;
        /// <summary>
        /// Set to -1 by the constructor to mark an item that has not been updated yet.
        /// </summary>
        private int LastFrameOfUpdate;

        virtual public Rectangle OutlineWorldCoord
        {
            get
            {
                return Rectangle.Empty;
            }
        }


        private void UpdateOffsetLiquidItem()
        {
            // Quarter (1,0) gives (MapCellSize / 2, 0), and quarter (1,1) gives half a cell on
            // both axes.
            OffsetForSmallItems = new Vector2(subIndex.X * Statics.MapCellSize / 2, subIndex.Y * Statics.MapCellSize / 2);
        }

        private bool HasNothingBelow { get
            {
                int yPos = PosInLevel.Y + 1;
                if (IsSolidRatherThanLiquid)
                    return Level.Instance.GetCell(PosInLevel.X, yPos).CanReceiveNewSolid;
                else
                {
                    // A bottom-row quarter falls into the top row of the cell below, in the same
                    // column; a top-row quarter falls into the bottom row of its own cell.
                    if (subIndex.Y == 1) // Case of the bottom item
                        return Level.Instance.GetCell(PosInLevel.X, yPos).CanReceiveNewLiquid(subIndex.X, 0);
                    else
                        return MyParentCell.CanReceiveNewLiquid(subIndex.X, subIndex.Y + 1);
                }
            }
        }

        private enum Direction { Down, Left, Right};
        private bool ShouldSlide(out Direction slideSens)
        {
            // Solids pick a fresh random side on each call. Liquids keep movementSens, which
            // ChangePos sets after each lateral move, so a liquid keeps flowing the same way until
            // it is blocked.
            int localMvmtSens = IsSolidRatherThanLiquid ? (Utils.RandomBool ? 1 : -1) : movementSens;
            // Somewhat complex alg to allow different tests on solid and liquids
            bool canSlide;
            BaseType baseTypeBelow;
            int newSubIndex, shift;
            foreach (int side in Statics.Sides)
            {
                //Special case of cells a floor under a main cell
                canSlide = false;
                if (IsSolidRatherThanLiquid)
                {
                    // Exception of coral
                    baseTypeBelow = Level.Instance.GetCell(PosInLevel.X, PosInLevel.Y + 1).BaseType;
                    // A boulder resting on a Water or Coral base never slides.
                    if (baseTypeBelow == BaseType.Water || baseTypeBelow == BaseType.Coral)
                    {
                        slideSens = Direction.Down;
                        return false;
                    }
                    // Two cells are tested to allow boulders to go through unit cells
                    canSlide =
                        Level.Instance.GetCell(PosInLevel.X + NeighborsOffsets[0].X * side * localMvmtSens,
                                               PosInLevel.Y + NeighborsOffsets[0].Y).CanReceiveNewSolid
                                               &&
                        Level.Instance.GetCell(PosInLevel.X + NeighborsOffsets[1].X * side * localMvmtSens,
                                            PosInLevel.Y + NeighborsOffsets[1].Y).CanReceiveNewSolid;
                }
                else // Liquid case
                {
                    // Steps the column by one quarter, and leaving the 0..1 range wraps into the
                    // neighbouring cell. For example, X 1 moving right gives 2, which becomes
                    // column 0 of the cell at X + 1; only the same row is tested.
                    newSubIndex = subIndex.X + side * localMvmtSens;
                    shift = 0;
                    // Specific case, changing cell
                    if (newSubIndex == -1)
                    {
                        newSubIndex += 2; shift--;
                    }
                    else if (newSubIndex == 2)
                    {
                        newSubIndex -= 2; shift++;
                    }
                    // Different test on newSubIndex and subIndex.Y ? Aka have to change Cell ?
                    canSlide = Level.Instance.GetCell(PosInLevel.X + shift, PosInLevel.Y).CanReceiveNewLiquid(newSubIndex, subIndex.Y);
                }
                if (canSlide)
                {
                    // The first side that passes wins; a product of 1 means Right and any other
                    // value means Left.
                    slideSens = (side * localMvmtSens == 1) ? Direction.Right : Direction.Left;
                    return true;
                }
            }
            slideSens = Direction.Down;
            return false;
        }

        /// <summary>
        /// Checks the four quarters that share an edge with this one: the vertical and horizontal
        /// partners inside the cell, the horizontal neighbour in the adjacent cell (left when X is
        /// 0, right otherwise), and the vertical neighbour in the cell above or below. It relies on
        /// subIndex, so it applies to liquids only.
        /// </summary>
        private bool TouchingAnyWaterCell
        {
            get
            {
                // From the up cell in contact with self
                if (IsThisLiquidWater(MyParentCell.LiquidIndexes[subIndex.X, (subIndex.Y + 1) % 2]))
                    return true;
                if (IsThisLiquidWater(MyParentCell.LiquidIndexes[(subIndex.X + 1) % 2, subIndex.Y]))
                    return true;
                // From the next cells
                if (IsThisLiquidWater(Level
                    .Instance
                    .GetCell(subIndex.X == 0 ? PosInLevel.X - 1 : PosInLevel.X + 1, PosInLevel.Y)
                    .LiquidIndexes[(subIndex.X + 1) % 2, subIndex.Y]))
                    return true;
                if (IsThisLiquidWater(Level
                    .Instance
                    .GetCell(PosInLevel.X, subIndex.Y == 0 ? PosInLevel.Y - 1 : PosInLevel.Y + 1)
                    .LiquidIndexes[subIndex.X, (subIndex.Y + 1) % 2]))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// -1 is an empty slot. Otherwise the index is looked up in items, which holds both solids
        /// and liquids, so the kind of item is checked as well.
        /// </summary>
        private bool IsThisLiquidWater(int liquidIndex)
        {
            if (liquidIndex == -1) return false;
            DynamicItem d = items[liquidIndex];
            return !d.IsSolidRatherThanLiquid && d.liquidType == LiquidType.Water;
        }

        /// <summary>
        /// Drives the darkening in Draw: its Transition blends colour intensity from 1 down to
        /// 0.77.
        /// </summary>
        protected ObjDrawUpdateWithTransition AboveLiquid;

        /// <summary>
        /// The frame guard keeps each item to one step per frame even if Update is called again in
        /// the same frame; without it the item would advance its offset twice.
        /// </summary>
        virtual public void Update()
        {
            // If this as already been updated, no reason to do it again
            if (MaximinusGame.CurrentFrame == LastFrameOfUpdate) return;
            LastFrameOfUpdate = MaximinusGame.CurrentFrame;
            // Special case of lava touching the contact
            if (!IsSolidRatherThanLiquid && liquidType == LiquidType.Lava && TouchingAnyWaterCell)
            {
                // The condition order matters: solids have subIndex (-1, -1), so
                // TouchingAnyWaterCell is evaluated only for liquids. Lava next to water turns its
                // parent cell into Rocks with scale 0 and returns, so it does not move this frame.
                MyParentCell.BaseType = BaseType.Rocks;
                MyParentCell.Scale = 0f;
                return;
            }
            // If not moving, test to move it
            if(offset == Point.Zero)
            {
                // A new move is chosen only after the previous glide has finished, and falling
                // takes priority over sliding.
                if (HasNothingBelow)
                {
                    // Fall
                    ChangePos(Direction.Down);
                }
                else
                {
                    // Fall lateral ?
                    Direction slideSens;
                    if (ShouldSlide(out slideSens))
                    {
                        ChangePos(slideSens);
                    }
                }
            }
            // If moving, do it
            if(offset.X != 0)
            {
                // Move towards 0
                if (Math.Abs(offset.X) > Speed)
                    offset.X -= Speed * Math.Sign(offset.X);
                else
                    offset.X = 0;
            }
            // Vertical offsets are only ever negative, because items only move down. The flag ends
            // true only on the frame the offset reaches zero: -2 becomes 0 and it stays true,
            // while -4 becomes -2 and it turns false. It is false whenever there is no vertical
            // offset.
            if ((lastFrameOfMovement = (offset.Y < 0)))
            {
                // Move towards 0
                if (offset.Y < (-Speed))
                    offset.Y += Speed;
                else
                    offset.Y = 0;
                if(lastFrameOfMovement)
                    lastFrameOfMovement = offset.Y == 0;
            }
        }

        /// <summary>
        /// Relinks the item to its target cell immediately and sets offset to the displacement back
        /// to the old position, so Draw keeps it visually in place while Update shrinks the offset
        /// to zero.
        /// </summary>
        private void ChangePos(Direction dir)
        {
            int newPosX = PosInLevel.X;
            int newPosY = PosInLevel.Y;
            Point newSubIndex = subIndex;

            // Only lateral moves change movementSens, so a liquid that falls keeps its last
            // horizontal direction.
            if (dir != Direction.Down) movementSens = (dir == Direction.Left ? -1 : 1);

            if (IsSolidRatherThanLiquid)
            {
                switch (dir)
                {
                    case Direction.Down: newPosY++; break;
                    case Direction.Left: newPosX--; break;
                    case Direction.Right: newPosX++; break;
                }

                // Adjust links
                MyParentCell.SolidIndex = -1;
                // The offset is old minus new position times the cell size, so a fall gives (0,
                // -MapCellSize) and a move left gives (+MapCellSize, 0).
                offset = new Point((Statics.MapCellSize * (PosInLevel.X - newPosX)), (Statics.MapCellSize * (PosInLevel.Y - newPosY)));
            }
            else
            {
                // Liquids move one quarter at a time and cross into the neighbouring cell when
                // they leave column or row 0..1. The offset is NbFramesByMovement pixels, half a
                // cell at Speed 2.
                switch (dir)
                {
                    case Direction.Down:
                        if (subIndex.Y == 1)
                        {
                            newSubIndex.Y = 0;
                            newPosY += 1;
                        }
                        else
                        {
                            newSubIndex.Y++;
                        }
                        offset = new Point(0, -NbFramesByMovement);
                        break;
                    case Direction.Right:
                        if (subIndex.X == 1)
                        {
                            newSubIndex.X = 0;
                            newPosX += 1;
                        }
                        else
                        {
                            newSubIndex.X++;
                        }
                        offset = new Point(-NbFramesByMovement, 0);
                        break;
                    case Direction.Left:
                        if (subIndex.X == 0)
                        {
                            newSubIndex.X = 1;
                            newPosX -= 1;
                        }
                        else
                        {
                            newSubIndex.X--;
                        }
                        offset = new Point(NbFramesByMovement, 0);
                        break;
                }

                // Adjust links
                if (MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] != -1)
                {
                    // On enlève l'eau de l'ancien emplacement ...
                    MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] = -1;
                    // The old slot is cleared and counted out before the new slot is filled below,
                    // so a move inside the same cell leaves NbLiquids unchanged.
                    MyParentCell.NbLiquids--;
                }
                subIndex = newSubIndex;
                UpdateOffsetLiquidItem();
            }
            MyParentCell = Level.Instance.GetCell(newPosX, newPosY);
            // Note : yes, this may set again to the same cell
            if (IsSolidRatherThanLiquid)
            {
                MyParentCell.SolidIndex = ID;
            }
            else
            {
                MyParentCell.LiquidIndexes[subIndex.X, subIndex.Y] = ID;
                MyParentCell.NbLiquids++;
            }
        }

        virtual public void Draw()
        {
            Draw(Tex);
        }

        protected void Draw(Rectangle srcTex)
        {
            // Adds the sprite centre, the cell's screen position, the remaining glide offset and
            // the quarter offset, then rounds the sum to whole pixels.
            Vector2 screenPos = Drawing2D.RoundFloatPos(OriginFloat + CameraBoulder.Instance.LevelPosToScreenPos(PosInLevel) + Utils.PointToVec2(offset) + OffsetForSmallItems);
            if (IsSolidRatherThanLiquid)
                screenPos.X -= 2; // because boulders are smaller than 40, this add a little displacement from the cell to the left, it lie more

            // A Transition of 0.5 gives 0.885; water is dimmed further by a constant factor.
            float colorIntensity = MathHelper.Lerp(1f, 0.77f, AboveLiquid.Transition);
            if (liquidType == LiquidType.Water) colorIntensity *= 0.7529412f;


            // Solids are drawn at 1/1.2 scale in White; liquids are drawn at full scale in their
            // tinted colour.
            MaximinusGame.Draw2D.SpriteBatch.Draw(
                Textures.Sheet.Texture,
                screenPos,
                srcTex,
                color * colorIntensity,
                rotation,
                OriginFloat,
                IsSolidRatherThanLiquid ? 1f / 1.2f : 1f,
                SpriteEffects.None,
                0
                );
        }

    }
}
