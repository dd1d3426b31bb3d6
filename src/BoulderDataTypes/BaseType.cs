namespace BoulderDataTypes
{
    /// <summary>
    /// What fills a cell of the level grid. Several names are aliases of one value because the
    /// game code reaches the same kind of cell under different names: an empty cell is also
    /// Nothing and Null, the unminable border is also Ending and Obsidian, and the rock that
    /// grows back from cooled lava or a created block is plain Soil under the names Solid and Rocks.
    /// </summary>
    public enum BaseType
    {
        Empty,
        Nothing = Empty,
        Null = Empty,

        Soil,
        Solid = Soil,
        Rocks = Soil,

        Unbreakable,
        Ending = Unbreakable,
        Obsidian = Unbreakable,

        Coal,
        Gold,
        DiamondGreen,
        DiamondRed,
        DiamondBlue,
        DiamondViolet,

        Elevator,
        /// <summary>
        /// Only found in level data: Cell turns it into Empty holding a new zombie.
        /// </summary>
        ZombieCell,
        Grass,
        Water,
        Coral,
        HiddenTeleport,
    }
}
