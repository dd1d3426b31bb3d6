namespace BoulderDataTypes
{
    /// <summary>
    /// The stored description of one cell, from which the game builds its live Cell: a base type,
    /// a solid and a liquid per quarter.
    /// </summary>
    public class CellInfo
    {
        public BaseType BaseType;
        public SolidType SolidType;
        /// <summary>
        /// Indexed [x, y] over the 2x2 quarters of the cell, as DynamicItem.NewLiquids reads it.
        /// </summary>
        public LiquidType[,] LiquidTypes;

        /// <summary>
        /// Level files describe a cell's liquid as a whole, so the one liquid fills all four
        /// quarters.
        /// </summary>
        public CellInfo(BaseType baseType, SolidType solidType, LiquidType liquidType)
        {
            BaseType = baseType;
            SolidType = solidType;
            LiquidTypes = new LiquidType[2, 2];
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    LiquidTypes[x, y] = liquidType;
                }
            }
        }
    }
}
