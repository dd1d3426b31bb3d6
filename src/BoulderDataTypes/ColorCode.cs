using Microsoft.Xna.Framework;

namespace BoulderDataTypes
{
    /// <summary>
    /// Colours of the minerals on the map. The diamonds follow their names (green, red, blue,
    /// violet) and the soil is a dull brown so that the minerals stand out on it.
    /// </summary>
    public static class ColorCode
    {
        public static readonly Color Soil = new Color(110, 74, 40);
        public static readonly Color Gold = new Color(255, 200, 30);
        public static readonly Color Diam1 = new Color(40, 220, 80);
        public static readonly Color Diam2 = new Color(230, 30, 40);
        public static readonly Color Diam3 = new Color(40, 120, 255);
        public static readonly Color Diam4 = new Color(170, 60, 230);
        public static readonly Color Coal = new Color(25, 25, 25);
    }
}
