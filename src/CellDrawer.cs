using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;
using Maximinus;

namespace Boulder
{
    /// <summary>
    /// Draws what a cell is made of: its base type from the main sprite sheet, its liquid quarters
    /// and the boulder it holds. Positions are level positions under the current gravity, as
    /// Level's draw loops give them.
    /// </summary>
    public static class CellDrawer
    {
        #region CONTENT
        /// <summary>
        /// Sheet region of each base type, indexed by the enum value; Rectangle.Empty for the
        /// types that draw nothing (empty ground shows the backdrop).
        /// </summary>
        private static Rectangle[] baseTypeRects;

        public static void LoadContent()
        {
            int count = 0;
            foreach (BaseType type in Enum.GetValues(typeof(BaseType)))
            {
                count = Math.Max(count, (int)type + 1);
            }
            baseTypeRects = new Rectangle[count];

            baseTypeRects[(int)BaseType.Soil] = Textures.Sheet.SourceRectangle("cellSoil");
            baseTypeRects[(int)BaseType.Unbreakable] = Textures.Sheet.SourceRectangle("cellUnbreakable");
            baseTypeRects[(int)BaseType.Coal] = Textures.Sheet.SourceRectangle("cellCoal");
            baseTypeRects[(int)BaseType.Gold] = Textures.Sheet.SourceRectangle("cellGold");
            baseTypeRects[(int)BaseType.DiamondGreen] = Textures.Sheet.SourceRectangle("cellDiamondGreen");
            baseTypeRects[(int)BaseType.DiamondRed] = Textures.Sheet.SourceRectangle("cellDiamondRed");
            baseTypeRects[(int)BaseType.DiamondBlue] = Textures.Sheet.SourceRectangle("cellDiamondBlue");
            baseTypeRects[(int)BaseType.DiamondViolet] = Textures.Sheet.SourceRectangle("cellDiamondViolet");
            baseTypeRects[(int)BaseType.Elevator] = Textures.Sheet.SourceRectangle("cellElevator");
            baseTypeRects[(int)BaseType.Grass] = Textures.Sheet.SourceRectangle("cellGrass");
            // A hidden teleport lets the player through (Character ignores it in collisions) but
            // must look like the soil around it.
            baseTypeRects[(int)BaseType.HiddenTeleport] = baseTypeRects[(int)BaseType.Soil];
        }
        #endregion

        #region DRAW
        /// <summary>
        /// Draws the base type of the cell at (levelX, levelY), scaled by the cell's Scale around
        /// its centre (rock growing back from lava starts at 0), then its liquid quarters. A
        /// position outside the level gives the border cell, so the frame seems to go on past
        /// the level's edge.
        /// </summary>
        public static void Draw_Soil_And_Liquids(int levelX, int levelY)
        {
            Cell cell = Level.Instance.GetCell(levelX, levelY);

            Rectangle src = baseTypeRects[(int)cell.BaseType];
            float scale = cell.Scale;
            if (src != Rectangle.Empty && scale > 0)
            {
                Vector2 cellCentre = CameraBoulder.Instance.LevelPosToScreenPos(new Point(levelX, levelY)) + Vector2.One * Statics.MapCellSize / 2f;
                MaximinusGame.Draw2D.SpriteBatch.Draw(
                    Textures.Sheet.Texture,
                    cellCentre,
                    src,
                    Color.White,
                    0,
                    new Vector2(src.Width / 2f, src.Height / 2f),
                    scale,
                    SpriteEffects.None,
                    0
                );
            }

            // The update threads move liquids while this draws: each index is read once, and
            // every quarter is looked at rather than trusting NbLiquids of the same moment.
            int[,] liquids = cell.LiquidIndexes;
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    int index = liquids[x, y];
                    if (index != -1)
                    {
                        DynamicItem.items[index].Draw();
                    }
                }
            }
        }

        /// <summary>
        /// Draws the boulder the cell holds, if any. A falling or rolling boulder belongs to the
        /// cell it moves into and draws itself with its own offset toward the cell it left.
        /// </summary>
        public static void Draw_Solids(Cell cell)
        {
            int index = cell.SolidIndex;
            if (index != -1)
            {
                DynamicItem.items[index].Draw();
            }
        }
        #endregion
    }
}
