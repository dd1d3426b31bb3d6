// Stand-in for the maker's engine, which is not available: the 2D drawing helper.
using System.Text;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class Drawing2D
    {
        public readonly GraphicsDevice Device;
        public readonly SpriteBatch SpriteBatch;
        public readonly SpriteFontBase Font;
        public readonly Vector2 ScreenSize;
        public readonly Point ScreenSizePoint;
        public readonly Texture2D BlankTex;

        public Drawing2D(GraphicsDevice device, SpriteFontBase font, Point screenSize)
        {
            Device = device;
            SpriteBatch = new SpriteBatch(device);
            Font = font;
            ScreenSizePoint = screenSize;
            ScreenSize = new Vector2(screenSize.X, screenSize.Y);
            BlankTex = new Texture2D(device, 1, 1);
            BlankTex.SetData(new[] { Color.White });
        }

        public void FullScreenOverlay(Color color)
        {
            SpriteBatch.Draw(BlankTex, new Rectangle(0, 0, ScreenSizePoint.X, ScreenSizePoint.Y), color);
        }

        public void DrawString(string text, Vector2 pos, Color color, float scale)
        {
            Font.DrawText(SpriteBatch, text, pos, color, 0f, Vector2.Zero, new Vector2(scale));
        }

        /// <summary>
        /// The text over a copy of itself in shadowColor, shifted down-right by shadowOffset.
        /// </summary>
        public void DrawStringWithSelectEffect(string text, Vector2 pos, Color shadowColor, Color color, float scale, float shadowOffset)
        {
            Font.DrawText(SpriteBatch, text, pos + new Vector2(shadowOffset), shadowColor, 0f, Vector2.Zero, new Vector2(scale));
            Font.DrawText(SpriteBatch, text, pos, color, 0f, Vector2.Zero, new Vector2(scale));
        }

        public void DrawStringWithSelectEffect(StringBuilder text, Vector2 pos, Color shadowColor, Color color, float scale, float shadowOffset)
        {
            Font.DrawText(SpriteBatch, text, pos + new Vector2(shadowOffset), shadowColor, 0f, Vector2.Zero, new Vector2(scale));
            Font.DrawText(SpriteBatch, text, pos, color, 0f, Vector2.Zero, new Vector2(scale));
        }

        /// <summary>
        /// Whole pixels keep the flat sprites sharp.
        /// </summary>
        public static Vector2 RoundFloatPos(Vector2 pos)
        {
            return new Vector2((float)System.Math.Round(pos.X), (float)System.Math.Round(pos.Y));
        }
    }
}
