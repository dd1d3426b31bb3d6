using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace BoulderDataTypes
{
    /// <summary>
    /// One level as stored in content: its number, the start and exit cells and the grid of cells.
    /// The file is text: the header lines "number N", "start X Y" and "end X Y", then one row of
    /// characters per grid line (row index = Y, column = X).
    /// </summary>
    public class LevelData
    {
        public int number;
        public Point dataSize;
        public Point startPos;
        public Point endPos;
        /// <summary>
        /// Indexed [x, y], dataSize.X by dataSize.Y.
        /// </summary>
        public CellInfo[,] cells;

        /// <summary>
        /// A new deep copy on every read: the level keeps one as its reset state, and the cached
        /// content must never share cells with a level being played.
        /// </summary>
        public CellInfo[,] Clone
        {
            get
            {
                CellInfo[,] copy = new CellInfo[dataSize.X, dataSize.Y];
                for (int x = 0; x < dataSize.X; x++)
                {
                    for (int y = 0; y < dataSize.Y; y++)
                    {
                        CellInfo source = cells[x, y];
                        CellInfo cell = new CellInfo(source.BaseType, source.SolidType, LiquidType.Empty);
                        for (int qx = 0; qx < 2; qx++)
                        {
                            for (int qy = 0; qy < 2; qy++)
                            {
                                cell.LiquidTypes[qx, qy] = source.LiquidTypes[qx, qy];
                            }
                        }
                        copy[x, y] = cell;
                    }
                }
                return copy;
            }
        }

        #region READ
        /// <summary>
        /// Parses a level file. The stream stays open: it belongs to the caller.
        /// </summary>
        public static LevelData Read(Stream stream)
        {
            LevelData level = new LevelData();
            bool hasNumber = false, hasStart = false, hasEnd = false;
            List<string> rows = new List<string>();

            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true))
            {
                string line;
                int lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    line = line.TrimEnd('\r', ' ', '\t');
                    // Blank lines carry nothing, before or after the grid.
                    if (line.Length == 0) continue;

                    string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    // Header lines come before the grid; once the first row is read, every line is a row.
                    if (rows.Count == 0 && words[0] == "number" && words.Length == 2)
                    {
                        level.number = ParseInt(words[1], lineNumber);
                        hasNumber = true;
                    }
                    else if (rows.Count == 0 && words[0] == "start" && words.Length == 3)
                    {
                        level.startPos = new Point(ParseInt(words[1], lineNumber), ParseInt(words[2], lineNumber));
                        hasStart = true;
                    }
                    else if (rows.Count == 0 && words[0] == "end" && words.Length == 3)
                    {
                        level.endPos = new Point(ParseInt(words[1], lineNumber), ParseInt(words[2], lineNumber));
                        hasEnd = true;
                    }
                    else
                    {
                        if (rows.Count > 0 && line.Length != rows[0].Length)
                        {
                            throw new InvalidDataException("Level file line " + lineNumber + ": row of " + line.Length +
                                " cells, the first row has " + rows[0].Length + ".");
                        }
                        rows.Add(line);
                    }
                }
            }

            if (!hasNumber || !hasStart || !hasEnd)
            {
                throw new InvalidDataException("Level file: the header needs the lines \"number N\", \"start X Y\" and \"end X Y\".");
            }
            if (rows.Count == 0)
            {
                throw new InvalidDataException("Level file: no grid.");
            }

            level.dataSize = new Point(rows[0].Length, rows.Count);
            if (!Inside(level.startPos, level.dataSize) || !Inside(level.endPos, level.dataSize))
            {
                throw new InvalidDataException("Level file: start or end is outside the " + level.dataSize.X + "x" + level.dataSize.Y + " grid.");
            }

            level.cells = new CellInfo[level.dataSize.X, level.dataSize.Y];
            for (int y = 0; y < level.dataSize.Y; y++)
            {
                for (int x = 0; x < level.dataSize.X; x++)
                {
                    level.cells[x, y] = CellFromChar(rows[y][x], x, y);
                }
            }
            return level;
        }

        private static int ParseInt(string word, int lineNumber)
        {
            int value;
            if (!int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new InvalidDataException("Level file line " + lineNumber + ": \"" + word + "\" is not a number.");
            }
            return value;
        }

        private static bool Inside(Point p, Point size)
        {
            return p.X >= 0 && p.Y >= 0 && p.X < size.X && p.Y < size.Y;
        }

        /// <summary>
        /// The legend of the level files. Boulders and liquids sit in empty cells, since only
        /// empty cells hold solids and liquids.
        /// </summary>
        private static CellInfo CellFromChar(char c, int x, int y)
        {
            switch (c)
            {
                case '.': return new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Empty);
                case '#': return new CellInfo(BaseType.Soil, SolidType.Empty, LiquidType.Empty);
                case 'X': return new CellInfo(BaseType.Unbreakable, SolidType.Empty, LiquidType.Empty);
                case 'c': return new CellInfo(BaseType.Coal, SolidType.Empty, LiquidType.Empty);
                case 'g': return new CellInfo(BaseType.Gold, SolidType.Empty, LiquidType.Empty);
                case '1': return new CellInfo(BaseType.DiamondGreen, SolidType.Empty, LiquidType.Empty);
                case '2': return new CellInfo(BaseType.DiamondRed, SolidType.Empty, LiquidType.Empty);
                case '3': return new CellInfo(BaseType.DiamondBlue, SolidType.Empty, LiquidType.Empty);
                case '4': return new CellInfo(BaseType.DiamondViolet, SolidType.Empty, LiquidType.Empty);
                case 'o': return new CellInfo(BaseType.Empty, SolidType.Boulder, LiquidType.Empty);
                case 'w': return new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Water);
                case 'l': return new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Lava);
                case 'a': return new CellInfo(BaseType.Empty, SolidType.Empty, LiquidType.Acid);
                case 'z': return new CellInfo(BaseType.ZombieCell, SolidType.Empty, LiquidType.Empty);
                case 'E': return new CellInfo(BaseType.Elevator, SolidType.Empty, LiquidType.Empty);
                case '"': return new CellInfo(BaseType.Grass, SolidType.Empty, LiquidType.Empty);
                default:
                    throw new InvalidDataException("Level file: unknown cell character '" + c + "' at x " + x + ", y " + y + ".");
            }
        }
        #endregion
    }
}
