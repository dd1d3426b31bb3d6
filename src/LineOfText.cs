using Microsoft.Xna.Framework;

namespace Boulder
{
    /// <summary>
    /// A text that a UIBoxBoulder draws inside itself, optionally over a shadow.
    /// </summary>
    public class LineOfText
    {
        public readonly string Text;
        public readonly bool Shadow;
        public readonly Color ShadowColor;
        public readonly Color Color;

        public LineOfText(string text, bool shadow, Color shadowColor, Color color)
        {
            Text = text;
            Shadow = shadow;
            ShadowColor = shadowColor;
            Color = color;
        }
    }
}
