namespace BoulderDataTypes
{
    /// <summary>
    /// The liquid in one quarter of a cell.
    /// </summary>
    public enum LiquidType
    {
        Empty,
        Nothing = Empty,

        Water,
        Lava,
        Acid,
    }
}
