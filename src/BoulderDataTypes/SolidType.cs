namespace BoulderDataTypes
{
    /// <summary>
    /// The solid a cell may hold. The boulder is the only solid; it fills the cell, hence Full.
    /// </summary>
    public enum SolidType
    {
        Empty,
        Nothing = Empty,

        Boulder,
        Full = Boulder,
    }
}
