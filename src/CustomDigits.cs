using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    /// <summary>
    /// Draws numbers with the ten digit glyphs that sit side by side, 0 to 9, in one sheet region.
    /// </summary>
    public static class CustomDigits
    {
        private static Texture2D texture;
        private static Rectangle[] glyphs;

        public static void LoadContent(Texture2D sheet, Rectangle digitsRegion)
        {
            texture = sheet;
            glyphs = new Rectangle[10];
            int width = digitsRegion.Width / 10;
            for (int i = 0; i < 10; i++)
            {
                glyphs[i] = new Rectangle(digitsRegion.X + i * width, digitsRegion.Y, width, digitsRegion.Height);
            }
        }

        /// <summary>
        /// The number is centred on pos; a negative one gets no sign, as the counters never are.
        /// </summary>
        public static void Draw(int value, Vector2 pos, Color color, float scale)
        {
            string digits = System.Math.Abs(value).ToString();
            float glyphWidth = glyphs[0].Width * scale;
            Vector2 at = pos - new Vector2(glyphWidth * digits.Length / 2f, glyphs[0].Height * scale / 2f);
            foreach (char c in digits)
            {
                MaximinusGame.Draw2D.SpriteBatch.Draw(texture, at, glyphs[c - '0'], color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                at.X += glyphWidth;
            }
        }
    }
}
