using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;
using Maximinus;

namespace Boulder
{
    /// <summary>
    /// The start room, where the player appears beside the shop door, and the small area around
    /// the exit door. Both are carved into the level around Level.StartCell and Level.EndCell,
    /// upright for the current gravity, after the level is built and again after each rotation.
    /// </summary>
    public static class StartShopPos
    {
        /// <summary>
        /// The start room template, read from Levels/StartPos.
        /// </summary>
        public class Room
        {
            /// <summary>
            /// In cells. Level files keep a 9x5 soil area around their start for it.
            /// </summary>
            public Point Size;
            /// <summary>
            /// Icon of the start room, drawn by the warning that the world cannot be rotated there.
            /// </summary>
            public Texture2D Tex;
            /// <summary>
            /// Indexed [x, y]; only their base type is used.
            /// </summary>
            public Cell[,] Cells;
            /// <summary>
            /// The template cell laid on Level.StartCell.
            /// </summary>
            public Point Centre;
        }

        public static Room StartPos;

        /// <summary>
        /// Cells of the shop door and of the player's start, relative to Level.StartCell.
        /// </summary>
        public static Point OffsetDoor;
        public static Point OffsetChar;

        #region EXIT AREA
        /// <summary>
        /// Level files keep a 5x5 soil area around their end. The exit door stands on the bottom
        /// row, two cells below the end cell (SpecialItem places it 15 pixels below the end cell's
        /// top); that row stays soil so the door has a floor, and the four rows above are emptied.
        /// </summary>
        private static readonly Point ExitAreaSize = new Point(5, 5);
        private static readonly Point ExitAreaCentre = new Point(2, 2);
        private static Cell[,] exitArea;
        #endregion

        #region CARVE RECORD
        private struct CarvedCell
        {
            public Cell Cell;
            public BaseType Before;
        }

        /// <summary>
        /// Every cell the last carve changed, with the base type it had before, so that after a
        /// rotation the room that now lies sideways can be put back before the upright one is
        /// carved.
        /// </summary>
        private static readonly List<CarvedCell> carved = new List<CarvedCell>();

        /// <summary>
        /// Handed to Cell.ResetStartPosCell, which only reads its base type, to put a carved
        /// cell back.
        /// </summary>
        private static Cell restoreCell;
        #endregion

        #region CONTENT
        /// <summary>
        /// Runs first in ContentLoad, before the sprite sheets exist: it reads only the template
        /// file and the icon texture.
        /// </summary>
        public static void LoadContent()
        {
            // The template uses the level file format: its "start" is the player's cell and its
            // "end" is the shop door's cell, both given in the template's own cells.
            LevelData data = MaximinusGame.ContentManager.Load<LevelData>(Statics.Paths.Levels + "StartPos");
            CellInfo[,] infos = data.Clone;

            StartPos = new Room();
            StartPos.Size = data.dataSize;
            StartPos.Centre = new Point(data.dataSize.X / 2, data.dataSize.Y / 2);
            StartPos.Tex = MaximinusGame.ContentManager.Load<Texture2D>(Statics.Paths.Sprites + "startPosIcon");
            StartPos.Cells = new Cell[data.dataSize.X, data.dataSize.Y];
            for (int x = 0; x < data.dataSize.X; x++)
            {
                for (int y = 0; y < data.dataSize.Y; y++)
                {
                    StartPos.Cells[x, y] = new Cell(x, y, infos[x, y]);
                }
            }

            OffsetChar = data.startPos - StartPos.Centre;
            OffsetDoor = data.endPos - StartPos.Centre;

            // null stands for an empty cell in ResetStartPosCell.
            exitArea = new Cell[ExitAreaSize.X, ExitAreaSize.Y];
            Cell floor = new Cell(-1, -1, new CellInfo(BaseType.Soil, SolidType.Empty, LiquidType.Empty));
            for (int x = 0; x < ExitAreaSize.X; x++)
            {
                exitArea[x, ExitAreaSize.Y - 1] = floor;
            }

            restoreCell = new Cell(-1, -1, new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Empty));
        }
        #endregion

        #region INSERT
        /// <summary>
        /// Called while a level is built, before InsertStartAndEndPosIntoLevel(true): the cells of
        /// the previous carve belong to the grid that was thrown away.
        /// </summary>
        public static void Reset()
        {
            carved.Clear();
        }

        /// <summary>
        /// Carves the start room and the exit area upright for the current gravity, then places
        /// the doors on them. When loading, the grid was just built from the level data and holds
        /// no earlier carve; after a rotation (loading false) the previous carve, now lying
        /// sideways, is first put back as it was.
        /// </summary>
        public static void InsertStartAndEndPosIntoLevel(bool loading)
        {
            if (!loading)
            {
                // Backwards, so a cell carved twice ends with the type it had before both.
                for (int i = carved.Count - 1; i >= 0; i--)
                {
                    restoreCell.BaseType = carved[i].Before;
                    carved[i].Cell.ResetStartPosCell(restoreCell);
                }
            }
            carved.Clear();

            // The intro has no shop: only its exit is carved, as SpecialItem.Reset places only the
            // exit there.
            if (!Level.IsIntro)
            {
                Carve(Level.Instance.StartCell, StartPos.Cells, StartPos.Centre);
            }
            Carve(Level.Instance.EndCell, exitArea, ExitAreaCentre);

            SpecialItem.Reset();
        }

        /// <summary>
        /// Lays the template with its centre cell on centreCell, in level positions under the
        /// current gravity, so the template's bottom row is always the floor.
        /// </summary>
        private static void Carve(Cell centreCell, Cell[,] template, Point templateCentre)
        {
            Point centrePos = centreCell.RealPosInLevel;
            for (int x = 0; x <= template.GetUpperBound(0); x++)
            {
                for (int y = 0; y <= template.GetUpperBound(1); y++)
                {
                    Cell cell = Level.Instance.GetCell(centrePos.X + x - templateCentre.X, centrePos.Y + y - templateCentre.Y);
                    // The border cell is shared by every position outside the level and must
                    // stay as it is.
                    if (cell == Level.OutOfBorderCell) continue;

                    CarvedCell record;
                    record.Cell = cell;
                    // Carving cuts an elevator's links; put back, it would be a loose piece of
                    // track, so it comes back as empty ground.
                    record.Before = cell.BaseType == BaseType.Elevator ? BaseType.Empty : cell.BaseType;
                    carved.Add(record);

                    cell.ResetStartPosCell(template[x, y]);
                }
            }
        }
        #endregion
    }
}
